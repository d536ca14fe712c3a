/*
 * Lets one text field drive a list of other TMP input fields at once. On the first change of an
 * edit it saves the current text of every target field. Each valid evaluated value is then written
 * into all targets, and their onValueChanged listeners are invoked. When editing ends, a valid
 * value is pushed through their onEndEdit, while an invalid one restores the saved texts. Its own
 * text is cleared afterwards and one frame after enabling.
 */
using B83.ExpressionParser;
using System.Collections.Generic;
using System;
using TMPro;
using UnityEngine;

public class ManualInputMenu_InputField_Multiple : MonoBehaviour
{
    [SerializeField]
    private TMP_InputField inputField;

    public List<TMP_InputField> fields = new List<TMP_InputField>();
    public List<string> previousValues = new List<string>();

    private bool changing;

    public TMP_InputField InputField
    {
        get
        {
            if (inputField == null)
            {
                inputField = gameObject.GetComponentInChildren<TMP_InputField>();
            }

            return inputField;
        }
    }

    public virtual void UpdateValue()
    {
        inputField.SetTextWithoutNotify("");
    }

    virtual protected void OnEnable()
    {
        StartCoroutine(DelayedUpdate());
        Listen(true);
    }

    virtual protected void OnDisable()
    {
        Listen(false);
    }

    virtual protected System.Collections.IEnumerator DelayedUpdate()
    {
        yield return new WaitForEndOfFrame();
        UpdateValue();
    }

    virtual protected void Listen(bool listen)
    {
        if (listen)
        {
            InputField.onValueChanged.AddListener(OnValueChanged);
            InputField.onEndEdit.AddListener(OnEndEdit);
        }
        else
        {
            InputField.onValueChanged.RemoveListener(OnValueChanged);
            InputField.onEndEdit.RemoveListener(OnEndEdit);
        }
    }

    virtual protected void OnValueChanged(string text)
    {
        if (!changing)
        {
            foreach (TMP_InputField f in fields)
            {
                // previousValues is filled in the same order as fields, so restoring by index
                // matches each saved text to its field.
                previousValues.Add(f.text);
            }

            changing = true;
        }

        float value;
        bool successful = TryCalculateValue(text, out value);

        if (successful)
        {
            foreach (TMP_InputField f in fields)
            {
                // The text is set without notify and the event is invoked directly. Listeners
                // therefore receive the evaluated number, e.g. "2" for "1+1", rather than the raw
                // expression.
                f.SetTextWithoutNotify(value.ToString());
                f.onValueChanged.Invoke(value.ToString());
            }
        }
    }

    virtual protected void OnEndEdit(string text)
    {
        if (!changing)
        {
            return;
        }

        float value;
        bool successful = TryCalculateValue(text, out value);

        if (successful)
        {
            foreach (TMP_InputField f in fields)
            {
                f.SetTextWithoutNotify(value.ToString());
                f.onEndEdit.Invoke(value.ToString());
            }
        }
        else
        {
            // Invalid final text puts back the text each field showed before the edit began.
            for (int i = 0; i < previousValues.Count; i++)
            {
                fields[i].text = previousValues[i];
            }
        }

        // Emptied so that the next edit takes a fresh snapshot.
        previousValues.Clear();

        changing = false;

        UpdateValue();
    }

    virtual protected bool TryCalculateValue(string expression, out float value)
    {
        try
        {
            ExpressionParser parser = new ExpressionParser();
            value = (float)parser.Evaluate(expression);
        }
        catch (Exception)
        {
            value = 0;
            return false;
        }

        return true;
    }
}

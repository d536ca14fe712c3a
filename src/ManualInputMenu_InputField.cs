/*
 * Connects one text field to one component of a Transform's local position, Euler rotation or
 * scale. The component is chosen by valueType and axis, which Awake tries to read from the parent
 * and own GameObject names. Typed text is evaluated as an arithmetic expression and written to the
 * target on every change. ValueChanged fires at the start of an edit and ValueSet when it ends,
 * after which the text is rewritten from the Transform.
 */
using B83.ExpressionParser;
using System.Collections;
using System.Reflection;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.Events;

public delegate void ManualInputMenuEventHandler();

public enum ValueType
{
    Position,
    Rotation,
    Scale
}

public class ManualInputMenu_InputField : MonoBehaviour
{
    [SerializeField]
    private TMP_InputField inputField;

    public ValueType valueType;
    public Axis axis;

    private Transform objectToManipulate;

    private bool changing;

    public TMP_InputField InputField
    {
        get
        {
            if(inputField == null)
            {
                inputField = gameObject.GetComponentInChildren<TMP_InputField>();
            }

            return inputField;
        }
    }

    public event ManualInputMenuEventHandler ValueChanged;

    public event ManualInputMenuEventHandler ValueSet;

    public virtual void Initialize(Transform objectToManipulate)
    {
        this.objectToManipulate = objectToManipulate;
        UpdateValue();
    }

    public virtual void UpdateValue()
    {
        if(objectToManipulate == null)
        {
            return;
        }

        Type t = typeof(Transform);
        // The property name is built from the enum text: Position gives localPosition and Scale
        // gives localScale. Rotation becomes localEulerAngles, so the value read is always a
        // Vector3.
        string valueString = "local" + valueType.ToString();
        valueString = valueString.Replace("Rotation", "EulerAngles");
        PropertyInfo propInfo = t.GetProperty(valueString);
        Vector3 valueVector = (Vector3)propInfo.GetValue(objectToManipulate);
        // (int)axis indexes the Vector3, so only axis values 0 to 2 can be read.
        float value = valueVector[(int)axis];
        // Writing without notify keeps this refresh from re-entering OnValueChanged and applying
        // the value again.
        InputField.SetTextWithoutNotify(value.ToString());
    }

    public virtual void SetPropertyValue(float val)
    {
        if(objectToManipulate == null)
        {
            return;
        }

        Type t = typeof(Transform);
        string valueString = "local" + valueType.ToString();
        valueString = valueString.Replace("Rotation", "EulerAngles");
        PropertyInfo propInfo = t.GetProperty(valueString);
        bool isQuaternion = propInfo.PropertyType == typeof(Quaternion);
        Vector3 valueVector = (Vector3)propInfo.GetValue(objectToManipulate);

        // If the axis index is outside 0 to 2, the vector is left as read and written back
        // unchanged.
        try
        {
            valueVector[(int)axis] = val;
        }
        catch
        {
        }

        propInfo.SetValue(objectToManipulate, valueVector);
    }

    virtual protected void Awake()
    {
        GetInputFieldTypeFromNames();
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

    virtual protected void GetInputFieldTypeFromNames()
    {
        try
        {
            // Enum.Parse is case sensitive here. If either name does not match, the values set in
            // the inspector are kept; for example, a parent named "Scale" selects ValueType.Scale.
            valueType = (ValueType)Enum.Parse(typeof(ValueType), transform.parent.name);
            axis = (Axis)Enum.Parse(typeof(Axis), transform.name);
        }
        catch
        {
        }
    }

    virtual protected IEnumerator DelayedUpdate()
    {
        yield return new WaitForEndOfFrame();
        UpdateValue();
    }

    virtual protected void Listen(bool listen)
    {
        if(listen)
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
        // ValueChanged is raised only once per edit, because the flag stays set until OnEndEdit.
        if(!changing)
        {
            if(ValueChanged != null)
            {
                ValueChanged();
            }
            
            changing = true;
        }

        // Text that fails to evaluate yields 0, and that 0 is applied to the target at once.
        float value = CalculateValue(text);
        SetPropertyValue(value);
    }

    virtual protected void OnEndEdit(string text)
    {
        // Ending an edit without any typed change does nothing, so no ValueSet is raised.
        if(!changing)
        {
            return;
        }
        float value = CalculateValue(text);
        SetPropertyValue(value);

        if (ValueSet != null)
        {
            ValueSet();
        }

        changing = false;

        // Rewrites the text with the value actually stored, so an entry like "1+1" is shown as
        // "2".
        UpdateValue();
    }

    virtual protected float CalculateValue(string expression)
    {
        float output = 0;

        try
        {
            ExpressionParser parser = new ExpressionParser();
            output = (float)parser.Evaluate(expression);
        }
        catch (Exception)
        {
        }

        return output;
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

using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// Reports a click of any button under this object, inactive ones included, through
/// ButtonClicked. Listeners are added on enable and removed on disable.
/// </summary>
public class CanvasListener : MonoBehaviour
{
    /// <summary>
    /// The listener added to each button, kept so the same one can be removed.
    /// </summary>
    protected Dictionary<Button, UnityAction> buttonListeners = new Dictionary<Button, UnityAction>();

    protected virtual void OnEnable()
    {
        foreach (Button button in GetComponentsInChildren<Button>(true))
        {
            if (!buttonListeners.ContainsKey(button))
            {
                UnityAction listener = () => ButtonClicked(button);
                buttonListeners.Add(button, listener);
                button.onClick.AddListener(listener);
            }
        }
    }

    protected virtual void OnDisable()
    {
        foreach (KeyValuePair<Button, UnityAction> pair in buttonListeners)
        {
            if (pair.Key != null)
            {
                pair.Key.onClick.RemoveListener(pair.Value);
            }
        }
        buttonListeners.Clear();
    }

    public virtual void ButtonClicked(Button button)
    {
    }
}

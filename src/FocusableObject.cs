using UnityEngine;

public delegate void FocusableObjectEventHandler(object sender, FocusableObjectEventArgs e);

public class FocusableObjectEventArgs : System.EventArgs
{
    public GameObject interactingObject;
}

/// <summary>
/// An object that one interactor (a controller) at a time can focus. A focus by another interactor
/// takes it over; an unfocus counts only from the interactor that holds it.
/// </summary>
public class FocusableObject : MonoBehaviour
{
    protected GameObject focusingObject;

    public event FocusableObjectEventHandler FocusableObjectFocused;

    public event FocusableObjectEventHandler FocusableObjectUnfocused;

    public virtual bool IsFocused()
    {
        return !ReferenceEquals(focusingObject, null);
    }

    public virtual void Focus(GameObject interactingObject)
    {
        if (interactingObject == null || ReferenceEquals(focusingObject, interactingObject))
        {
            return;
        }

        focusingObject = interactingObject;
        OnFocused(interactingObject);
    }

    /// <summary>
    /// Null unfocuses whoever holds the focus.
    /// </summary>
    public virtual void Unfocus(GameObject interactingObject)
    {
        if (!IsFocused() || (interactingObject != null && !ReferenceEquals(focusingObject, interactingObject)))
        {
            return;
        }

        GameObject previous = focusingObject;
        focusingObject = null;
        OnUnfocused(previous);
    }

    protected virtual void OnFocused(GameObject interactingObject)
    {
        if (FocusableObjectFocused != null)
        {
            FocusableObjectFocused(this, new FocusableObjectEventArgs() { interactingObject = interactingObject });
        }
    }

    protected virtual void OnUnfocused(GameObject interactingObject)
    {
        if (FocusableObjectUnfocused != null)
        {
            FocusableObjectUnfocused(this, new FocusableObjectEventArgs() { interactingObject = interactingObject });
        }
    }
}

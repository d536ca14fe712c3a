using UnityEngine;

/// <summary>
/// One row of a ListManager, showing one value.
/// </summary>
public class ListItem : MonoBehaviour
{
    protected object value;

    public virtual void SetValue(object value)
    {
        this.value = value;
    }
}

/*
 * Lists the children of one TransformableObject; assigning the property rebuilds the items
 * immediately, and with no object the list is empty.
 */
using System.Collections.Generic;

public class ListManager_TransformableHierarchy : ListManager
{
    private TransformableObjects.TransformableObject transformableObject;

    public TransformableObjects.TransformableObject TransformableObject
    {
        get{ return transformableObject; }
        set
        {
            transformableObject = value;
            UpdateItems();
        }
    }

    protected override List<object> GetAllValues()
    {
        List<object> values = new List<object>();

        if(transformableObject != null)
        {
            // Copies the children into a new list, so changes the base class makes to the list
            // leave the children collection untouched.
            values = new List<object>(transformableObject.children);
        }

        return values;
    }
}

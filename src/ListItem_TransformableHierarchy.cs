/*
 * Represents one TransformableObject as a row in a hierarchy list. Each row carries its own
 * ListManager_TransformableHierarchy, which lists that object's children, so the rows nest.
 * Dropping a row onto another list moves the row under that list's item container and makes the
 * dropped object a child of that list's object.
 */
using TransformableObjects;
using UnityEngine;
using UnityEngine.EventSystems;
using TMPro;
using UnityEngine.UI;

public class ListItem_TransformableHierarchy : ListItem
{
    public TransformableObject transformableObject;
    public TextMeshProUGUI nameText;

    public UIDraggableItem uIDraggableItem;
    public LayoutGroup itemLayoutGroup;

    private int paddingIncrease = 20;

    public override void SetValue(object value)
    {
        base.SetValue(value);

        transformableObject = (TransformableObject)value;
        nameText.text = transformableObject.name;
        // Assigning the property makes the nested manager rebuild its items at once from this
        // object's children.
        GetComponent<ListManager_TransformableHierarchy>().TransformableObject = transformableObject;
    }

    public virtual void OnSelectTransformableButtonPressed()
    {
        Debug.Log(string.Format("{0} selected", transformableObject), transformableObject);
    }

    private void OnEnable()
    {
        if(uIDraggableItem == null)
        {
            // Falls back to the first UIDraggableItem in the children when none was assigned; it
            // must exist, because the next line subscribes to it.
            uIDraggableItem = GetComponentInChildren<UIDraggableItem>();
        }
        uIDraggableItem.DraggableItemDropped += UIDraggableItem_DraggableItemDropped;
    }

    private void OnDisable()
    {
        uIDraggableItem.DraggableItemDropped -= UIDraggableItem_DraggableItemDropped;
    }

    private void UIDraggableItem_DraggableItemDropped(object sender, UIDraggableItemEventArgs e)
    {
        // Finds the nearest list manager at or above the drop target; drops anywhere else change
        // nothing.
        ListManager_TransformableHierarchy listManager = e.target.GetComponentInParent<ListManager_TransformableHierarchy>();
        if(listManager != null)
        {
            // The UI row is moved first, then the model object is reparented to the target list's
            // object.
            transform.parent = listManager.listItemParent;
            Debug.Log(string.Format("{0} item dropped in {1}", transformableObject, listManager.TransformableObject), transformableObject);
            transformableObject.SetParent(listManager.TransformableObject);
        }
    }
}

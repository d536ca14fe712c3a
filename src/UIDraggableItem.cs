using UnityEngine;
using UnityEngine.EventSystems;

public delegate void UIDraggableItemEventHandler(object sender, UIDraggableItemEventArgs e);

public class UIDraggableItemEventArgs : System.EventArgs
{
    /// <summary>
    /// What the pointer was on when the drag ended.
    /// </summary>
    public GameObject target;
}

/// <summary>
/// A UI element that can be dragged with a pointer: it follows the pointer's hit while dragged,
/// goes back to its place at the end, and reports what it was dropped on (not itself).
/// </summary>
public class UIDraggableItem : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
{
    protected Vector3 startLocalPosition;

    public event UIDraggableItemEventHandler DraggableItemDropped;

    public virtual void OnBeginDrag(PointerEventData eventData)
    {
        startLocalPosition = transform.localPosition;
    }

    public virtual void OnDrag(PointerEventData eventData)
    {
        if (eventData.pointerCurrentRaycast.isValid)
        {
            transform.position = eventData.pointerCurrentRaycast.worldPosition;
        }
    }

    public virtual void OnEndDrag(PointerEventData eventData)
    {
        transform.localPosition = startLocalPosition;

        GameObject target = eventData.pointerCurrentRaycast.gameObject;
        if (target == null)
        {
            return;
        }

        for (Transform t = target.transform; t != null; t = t.parent)
        {
            if (t == transform)
            {
                return;
            }
        }

        if (DraggableItemDropped != null)
        {
            DraggableItemDropped(this, new UIDraggableItemEventArgs() { target = target });
        }
    }
}

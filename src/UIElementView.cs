/*
 * Replays pointer and drag events from this UI element on other clients. Each handler, when its
 * matching public flag is set, publishes the local actor number and the event name; receivers
 * prefix the name with "Force", look up the public method of that name by reflection and call it
 * with a fresh PointerEventData, which runs the matching ExecuteEvents handler up the hierarchy.
 * Tables from the local player are ignored.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.EventSystems;
using BeamNetworking;
using NetBase;
using System.Reflection;

public class UIElementView : NetworkBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler, IPointerUpHandler, IPointerClickHandler, IBeginDragHandler, IDragHandler, IEndDragHandler
{
    /// <summary>
    /// Per-event switches; a cleared flag stops that event from being sent, but incoming events are
    /// still replayed.
    /// </summary>
    public bool PointerEnter = true;
    public bool PointerExit = true;
    public bool PointerDown = true;
    public bool PointerUp = true;
    public bool PointerClick = true;
    public bool BeginDrag = true;
    public bool Drag = true;
    public bool EndDrag = true;

    protected override string PROP_KEY_ID => "uiev";

    public void OnPointerEnter(PointerEventData eventData)
    {
        if(PointerEnter) SendState("PointerEnter", eventData);
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        if (PointerExit) SendState("PointerExit", eventData);
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        if(PointerDown) SendState("PointerDown", eventData);
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        if(PointerUp) SendState("PointerUp", eventData);
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        if (PointerClick) SendState("PointerClick", eventData);
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        if(BeginDrag) SendState("BeginDrag", eventData);
    }

    public void OnDrag(PointerEventData eventData)
    {
        if(Drag) SendState("Drag", eventData);
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        if(EndDrag) SendState("EndDrag", eventData);
    }

    protected virtual void SendState(string eventName, PointerEventData eventData)
    {
        // Only events whose pointerId is above zero are published; others stay local.
        if (eventData.pointerId > 0)
        {
            // Hashtable
            Hashtable content = new Hashtable();
            content.Add("sender", BeamNetwork.LocalPlayer.ActorNumber);
            // The name must match a Force method suffix, since ReceiveState builds the method name
            // from it.
            content.Add("name", eventName);

            // Set the prop value to the object view
            SetProperties(content);
        }
    }

    /// <summary>
    /// Names that match no public method are ignored, because GetMethod then returns null.
    /// </summary>
    protected override void ReceiveState(Hashtable content)
    {
        // Get owner ID
        int sender = (int)content["sender"];

        // Check if from other client
        if (sender != BeamNetwork.LocalPlayer.ActorNumber)
        {
            // Prop
            string eventName = "Force" + (string)content["name"];

            // Get method
            MethodInfo method = GetType().GetMethod(eventName);

            // Call method
            if (method != null)
            {
                // A new event data bound to the current EventSystem is used, so position and other
                // pointer details from the sender are not carried over.
                PointerEventData eventData = new PointerEventData(EventSystem.current);
                if (debugging) Debug.Log(name + " - Calling Method - " + method.Name, this);

                // Example: a received name of PointerClick resolves to ForcePointerClick, which
                // raises IPointerClickHandler on this object or its nearest ancestor that handles
                // it.
                method.Invoke(this, new object[] { eventData });
            }
        }
    }

    #region Forcefull calls

    /// <summary>
    /// Each Force method is public so GetType().GetMethod, which searches public members, can find
    /// it by name.
    /// </summary>
    public void ForcePointerEnter(PointerEventData eventData)
    {
        ExecuteEvents.ExecuteHierarchy<IPointerEnterHandler>(gameObject, eventData, ExecuteEvents.pointerEnterHandler);
    }

    public void ForcePointerExit(PointerEventData eventData)
    {
        ExecuteEvents.ExecuteHierarchy<IPointerExitHandler>(gameObject, eventData, ExecuteEvents.pointerExitHandler);
    }

    public void ForcePointerDown(PointerEventData eventData)
    {
        ExecuteEvents.ExecuteHierarchy<IPointerDownHandler>(gameObject, eventData, ExecuteEvents.pointerDownHandler);
    }

    public void ForcePointerUp(PointerEventData eventData)
    {
        ExecuteEvents.ExecuteHierarchy<IPointerUpHandler>(gameObject, eventData, ExecuteEvents.pointerUpHandler);
    }

    public void ForcePointerClick(PointerEventData eventData)
    {
        ExecuteEvents.ExecuteHierarchy<IPointerClickHandler>(gameObject, eventData, ExecuteEvents.pointerClickHandler);
    }

    public void ForceBeginDrag(PointerEventData eventData)
    {
        ExecuteEvents.ExecuteHierarchy<IBeginDragHandler>(gameObject, eventData, ExecuteEvents.beginDragHandler);
    }

    public void ForceDrag(PointerEventData eventData)
    {
        ExecuteEvents.ExecuteHierarchy<IDragHandler>(gameObject, eventData, ExecuteEvents.dragHandler);
    }

    public void ForceEndDrag(PointerEventData eventData)
    {
        ExecuteEvents.ExecuteHierarchy<IEndDragHandler>(gameObject, eventData, ExecuteEvents.endDragHandler);
    }

    #endregion
}

using UnityEngine;
using VRTK;

namespace InteractionSystem
{
    /// <summary>
    /// A controller's pointer that can hold an interactable at a distance along its forward
    /// direction. Starting a hold raises the start event once; every frame of the hold raises the
    /// grab event.
    /// </summary>
    public class InteractionPointer : MonoBehaviour
    {
        public event ObjectInteractEventHandler InteractionPointerStartGrabInteractableObject;
        public event ObjectInteractEventHandler InteractionPointerGrabInteractableObject;

        /// <summary>
        /// The distance along the pointer at which the held object is kept.
        /// </summary>
        public float CurrentLength;

        protected VRTK_InteractableObject heldObject;

        /// <summary>
        /// Holds the interactable at length along the pointer.
        /// </summary>
        public virtual void ForceGrabWithPointer(VRTK_InteractableObject interactable, float length)
        {
            if (interactable == null)
            {
                return;
            }

            CurrentLength = length;
            heldObject = interactable;
            HoldObject();

            InteractionPointerStartGrabInteractableObject?.Invoke(this, SetEventArgs(interactable.gameObject));
        }

        protected virtual void Update()
        {
            // A destroyed object ends the hold.
            if (heldObject == null)
            {
                heldObject = null;
                return;
            }

            HoldObject();
            InteractionPointerGrabInteractableObject?.Invoke(this, SetEventArgs(heldObject.gameObject));
        }

        protected virtual void HoldObject()
        {
            heldObject.transform.position = transform.position + transform.forward * CurrentLength;
        }

        protected virtual ObjectInteractEventArgs SetEventArgs(GameObject target)
        {
            ObjectInteractEventArgs e = new ObjectInteractEventArgs();
            e.target = target;
            return e;
        }
    }
}

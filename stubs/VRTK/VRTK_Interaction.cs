// Stand-in for the VRTK library (stubs/VRTK): interactable objects, touch, grab, use and snap drop zones.
using System.Collections.Generic;
using UnityEngine;

namespace VRTK
{
    public struct InteractableObjectEventArgs
    {
        public GameObject interactingObject;
    }

    public delegate void InteractableObjectEventHandler(object sender, InteractableObjectEventArgs e);

    public struct ObjectInteractEventArgs
    {
        public GameObject target;
    }

    public delegate void ObjectInteractEventHandler(object sender, ObjectInteractEventArgs e);

    /// <summary>
    /// An object that controllers touch and grab and that snap drop zones hold. A grab or a snap
    /// saves the previous state (parent, kinematic), which release or unsnap restores.
    /// While grabbed it sits under the grabber's attach point, keeping its world pose.
    /// </summary>
    public class VRTK_InteractableObject : MonoBehaviour
    {
        public event InteractableObjectEventHandler InteractableObjectTouched;
        public event InteractableObjectEventHandler InteractableObjectUntouched;
        public event InteractableObjectEventHandler InteractableObjectGrabbed;
        public event InteractableObjectEventHandler InteractableObjectUngrabbed;
        public event InteractableObjectEventHandler InteractableObjectSnappedToDropZone;
        public event InteractableObjectEventHandler InteractableObjectUnsnappedFromDropZone;

        protected readonly List<GameObject> touchingObjects = new List<GameObject>();
        protected VRTK_InteractGrab grabber;
        protected VRTK_SnapDropZone storedSnapDropZone;

        protected Transform previousParent;
        protected bool previousKinematic;
        protected bool previousIsGrabbable;

        private bool storedKinematic;

        /// <summary>The Rigidbody's isKinematic; kept here while the object has no Rigidbody.</summary>
        public bool isKinematic
        {
            get
            {
                Rigidbody body = GetComponent<Rigidbody>();
                return body != null ? body.isKinematic : storedKinematic;
            }
            set
            {
                storedKinematic = value;
                Rigidbody body = GetComponent<Rigidbody>();
                if (body != null)
                {
                    body.isKinematic = value;
                }
            }
        }

        public bool IsGrabbed() => grabber != null;

        public GameObject GetGrabbingObject() => grabber != null ? grabber.gameObject : null;

        public bool IsInSnapDropZone() => storedSnapDropZone != null;

        public VRTK_SnapDropZone GetStoredSnapDropZone() => storedSnapDropZone != null ? storedSnapDropZone : null;

        public void GetPreviousState(out Transform parent, out bool kinematic, out bool grabbable)
        {
            parent = previousParent;
            kinematic = previousKinematic;
            grabbable = previousIsGrabbable;
        }

        public void OverridePreviousState(Transform parent, bool kinematic, bool grabbable)
        {
            previousParent = parent;
            previousKinematic = kinematic;
            previousIsGrabbable = grabbable;
        }

        public virtual void StartTouching(VRTK_InteractTouch toucher)
        {
            if (!touchingObjects.Contains(toucher.gameObject))
            {
                touchingObjects.Add(toucher.gameObject);
                InteractableObjectTouched?.Invoke(this, new InteractableObjectEventArgs { interactingObject = toucher.gameObject });
            }
        }

        public virtual void StopTouching(VRTK_InteractTouch toucher)
        {
            if (touchingObjects.Remove(toucher.gameObject))
            {
                InteractableObjectUntouched?.Invoke(this, new InteractableObjectEventArgs { interactingObject = toucher.gameObject });
            }
        }

        /// <summary>Grabbed by the given controller: leaves any drop zone, saves the state, turns kinematic and goes under the attach point.</summary>
        public virtual void Grabbed(VRTK_InteractGrab grabbingObject)
        {
            if (storedSnapDropZone != null)
            {
                storedSnapDropZone.ForceUnsnap();
            }
            SaveCurrentState();
            isKinematic = true;
            grabber = grabbingObject;
            // Parenting under the attach point is the only grab mechanic in this stub; the library
            // hands the attaching of a grabbed object to a separate grab attach script.
            transform.SetParent(grabber.controllerAttachPoint != null ? grabber.controllerAttachPoint.transform : grabber.transform);
            InteractableObjectGrabbed?.Invoke(this, new InteractableObjectEventArgs { interactingObject = grabbingObject.gameObject });
        }

        /// <summary>Released: restores the saved state.</summary>
        public virtual void Ungrabbed(VRTK_InteractGrab grabbingObject)
        {
            if (grabber == null || grabber != grabbingObject)
            {
                return;
            }
            grabber = null;
            RestoreState();
            InteractableObjectUngrabbed?.Invoke(this, new InteractableObjectEventArgs { interactingObject = grabbingObject.gameObject });
        }

        /// <summary>Snapped into (state true) or unsnapped from (false) the zone.</summary>
        public virtual void ToggleSnapDropZone(VRTK_SnapDropZone snapDropZone, bool state)
        {
            if (state)
            {
                SaveCurrentState();
                isKinematic = true;
                // The object jumps to the zone's pose at once here, whereas the library's snap
                // drop zone can move it there over a set snap duration.
                transform.position = snapDropZone.transform.position;
                transform.rotation = snapDropZone.transform.rotation;
                storedSnapDropZone = snapDropZone;
                InteractableObjectSnappedToDropZone?.Invoke(this, new InteractableObjectEventArgs { interactingObject = snapDropZone.gameObject });
            }
            else if (storedSnapDropZone == snapDropZone)
            {
                storedSnapDropZone = null;
                RestoreState();
                InteractableObjectUnsnappedFromDropZone?.Invoke(this, new InteractableObjectEventArgs { interactingObject = snapDropZone.gameObject });
            }
        }

        /// <summary>
        /// Unlike the library, which also saves the isGrabbable flag here, this stub has no
        /// grabbable flag, so previousIsGrabbable changes only through OverridePreviousState.
        /// </summary>
        protected virtual void SaveCurrentState()
        {
            previousParent = transform.parent;
            previousKinematic = isKinematic;
        }

        protected virtual void RestoreState()
        {
            if (transform.parent != previousParent)
            {
                transform.SetParent(previousParent);
            }
            isKinematic = previousKinematic;
        }
    }

    /// <summary>A controller's touch: the interactable it currently touches.</summary>
    public class VRTK_InteractTouch : MonoBehaviour
    {
        protected GameObject touchedObject;

        public GameObject GetTouchedObject() => touchedObject != null ? touchedObject : null;

        /// <summary>Touches the interactable on obj (or its parents), leaving any other touched one.</summary>
        public virtual void ForceTouch(GameObject obj)
        {
            // Touches start only through ForceTouch in this stub; the library's touch component
            // also begins and ends them from collider triggers.
            VRTK_InteractableObject interactable = obj != null ? obj.GetComponentInParent<VRTK_InteractableObject>() : null;
            if (interactable == null || touchedObject == interactable.gameObject)
            {
                return;
            }
            ForceStopTouching();
            touchedObject = interactable.gameObject;
            interactable.StartTouching(this);
        }

        public virtual void ForceStopTouching()
        {
            GameObject touched = GetTouchedObject();
            touchedObject = null;
            if (touched != null)
            {
                VRTK_InteractableObject interactable = touched.GetComponent<VRTK_InteractableObject>();
                if (interactable != null)
                {
                    interactable.StopTouching(this);
                }
            }
        }
    }

    /// <summary>A controller's grab: holds the touched interactable at its attach point.</summary>
    public class VRTK_InteractGrab : MonoBehaviour
    {
        public Rigidbody controllerAttachPoint;

        protected GameObject grabbedObject;

        protected virtual void Awake()
        {
            if (controllerAttachPoint == null)
            {
                controllerAttachPoint = GetComponent<Rigidbody>();
                if (controllerAttachPoint == null)
                {
                    controllerAttachPoint = gameObject.AddComponent<Rigidbody>();
                    controllerAttachPoint.isKinematic = true;
                }
            }
        }

        public GameObject GetGrabbedObject() => grabbedObject != null ? grabbedObject : null;

        /// <summary>Grabs the touched interactable, taking it from another hand that holds it.</summary>
        public virtual void AttemptGrab()
        {
            VRTK_InteractTouch touch = GetComponent<VRTK_InteractTouch>();
            GameObject touched = touch != null ? touch.GetTouchedObject() : null;
            // No grabbable check is made here, unlike the library, which refuses to grab objects
            // not marked as grabbable.
            if (touched == null || GetGrabbedObject() != null)
            {
                return;
            }
            VRTK_InteractableObject interactable = touched.GetComponent<VRTK_InteractableObject>();
            if (interactable == null)
            {
                return;
            }
            GameObject otherHand = interactable.GetGrabbingObject();
            if (otherHand != null)
            {
                otherHand.GetComponent<VRTK_InteractGrab>().ForceRelease();
            }
            grabbedObject = touched;
            interactable.Grabbed(this);
        }

        public virtual void ForceRelease()
        {
            GameObject grabbed = GetGrabbedObject();
            grabbedObject = null;
            VRTK_InteractableObject interactable = grabbed != null ? grabbed.GetComponent<VRTK_InteractableObject>() : null;
            if (interactable != null)
            {
                interactable.Ungrabbed(this);
            }
        }
    }

    /// <summary>A controller's use action; nothing is ever in use here.</summary>
    public class VRTK_InteractUse : MonoBehaviour
    {
        /// <summary>
        /// Empty here; the library's version stops using whatever object the controller is
        /// currently using.
        /// </summary>
        public virtual void ForceStopUsing()
        {
        }
    }

    /// <summary>A zone holding at most one interactable, snapped to its pose.</summary>
    public class VRTK_SnapDropZone : MonoBehaviour
    {
        protected VRTK_InteractableObject currentSnappedObject;

        public GameObject GetCurrentSnappedObject() => currentSnappedObject != null ? currentSnappedObject.gameObject : null;

        /// <summary>Snaps the interactable of obj here, after releasing it and taking it out of any zone.</summary>
        public virtual void ForceSnap(GameObject obj)
        {
            VRTK_InteractableObject interactable = obj != null ? obj.GetComponentInParent<VRTK_InteractableObject>() : null;
            if (interactable == null || interactable == currentSnappedObject)
            {
                return;
            }
            ForceUnsnap();
            GameObject grabbing = interactable.GetGrabbingObject();
            if (grabbing != null)
            {
                grabbing.GetComponent<VRTK_InteractGrab>().ForceRelease();
            }
            VRTK_SnapDropZone other = interactable.GetStoredSnapDropZone();
            if (other != null)
            {
                other.ForceUnsnap();
            }
            currentSnappedObject = interactable;
            interactable.ToggleSnapDropZone(this, true);
        }

        public virtual void ForceUnsnap()
        {
            VRTK_InteractableObject interactable = currentSnappedObject;
            currentSnappedObject = null;
            if (interactable != null)
            {
                interactable.ToggleSnapDropZone(this, false);
            }
        }
    }
}

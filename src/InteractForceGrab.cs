using UnityEngine;
using VRTK;

/// <summary>
/// Lets a controller grab an interactable on command, e.g. the network copy of a remote hand
/// repeating that hand's grab.
/// </summary>
public class InteractForceGrab : MonoBehaviour
{
    /// <summary>
    /// The interactable this controller was last told to grab.
    /// </summary>
    protected VRTK_InteractableObject forceGrabbed;

    /// <summary>
    /// Puts the interactable at this controller's position plus offset, then touches and grabs it.
    /// </summary>
    public virtual void ForceGrab(VRTK_InteractableObject interactable, Vector3 offset)
    {
        interactable.transform.position = transform.position + offset;

        GetComponent<VRTK_InteractTouch>().ForceTouch(interactable.gameObject);
        GetComponent<VRTK_InteractGrab>().AttemptGrab();
        forceGrabbed = interactable;
    }

    /// <summary>
    /// Releases the interactable if this controller holds it.
    /// </summary>
    public virtual void StopForceGrab(VRTK_InteractableObject interactable)
    {
        if (interactable != null && interactable == forceGrabbed)
        {
            if (interactable.IsGrabbed())
            {
                GetComponent<VRTK_InteractGrab>().ForceRelease();
            }
            forceGrabbed = null;
        }
    }
}

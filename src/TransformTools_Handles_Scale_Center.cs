using TransformableObjects;
using UnityEngine;
using VRTK;

/// <summary>
/// Uniform scale handle: the amount depends on how far the controller has moved since the grab, not
/// on the handle pose.
/// </summary>
public class TransformTools_Handles_Scale_Center : TransformTools_Handles_Base
{
    protected Transform controllerAttachPoint;
    protected Vector3 initialGrabPoint;

    protected override void OnHandleGrabbed(object sender, InteractableObjectEventArgs args)
    {
        // The grab point has to be set before the base grab runs, because listeners notified there
        // may call GetDelta.
        controllerAttachPoint = args.interactingObject.GetComponent<VRTK_InteractGrab>().controllerAttachPoint.transform;
        initialGrabPoint = controllerAttachPoint.position;
    
        base.OnHandleGrabbed(sender, args);
    }

    protected override void OnHandleUngrabbed(object sender, InteractableObjectEventArgs args)
    {
        base.OnHandleUngrabbed(sender, args);

        controllerAttachPoint = null;
        initialGrabPoint = Vector3.zero;
    }

    public override TransformData GetDelta()
    {
        if (initial == null)
        {
            return null;
        }

        // Only the distance is used, not the direction; for example 0.1 moved in any direction
        // adds 0.1 to every position component. The result is the full handle pose in its local
        // space, not a difference.
        float dist = Vector3.Distance(initialGrabPoint, controllerAttachPoint.position);

        TransformData delta = new TransformData(handleObject, true);

        delta.position += dist * Vector3.one;
        
        return delta;
    }
}

/*
 * Moves the object by the handle's positional delta from its initial pose, optionally also
 * applying the handle's rotation delta.
 */
namespace TransformableObjects
{
    public class TransformTool_Standard : TransformTool_Base
    {
        public bool followRotation;

        protected override void UpdateMoveObjectTransform()
        {
            var delta = grabbedHandle.GetDelta();

            var res = new TransformData(initial);
            res.position += delta.position;

            if (followRotation)
            {
                // The delta is multiplied on the left, so it is applied on top of the initial
                // rotation.
                res.rotation = delta.rotation * res.rotation;
            }
             
            res.ApplyTo(transformable, false);
        }
    }
}

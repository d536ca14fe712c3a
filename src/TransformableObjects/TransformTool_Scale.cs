/*
 * Scales the object from its initial scale by a handle drag, converting the drag offset into the
 * tool's local axes.
 */
using UnityEngine;

namespace TransformableObjects
{
    public class TransformTool_Scale : TransformTool_Base
    {
        float multiplier = 3.33333f;

        protected override void UpdateMoveObjectTransform()
        {
            var delta = grabbedHandle.GetDelta();

            var res = new TransformData(initial);
            var _delta = transform.InverseTransformVector(delta.position);
            // Each local axis gets the factor 1 + offset × 3.33333, so an offset of 0.3 roughly
            // doubles that axis.
            res.scale = Vector3.Scale(initial.scale, ((_delta * multiplier) + Vector3.one));

            res.ApplyTo(transformable, false);
        }
    }
}

/*
 * Lets handles drag an empty proxy transform instead of the object. On release, it moves the
 * object to the proxy's pose and records the change as an undoable command. The proxy is created
 * on activation, kept aligned with the tool through FollowObject, and destroyed on deactivation.
 */
using UnityEngine;

namespace TransformableObjects
{
    public class TransformTool_Origin : TransformTool_Base
    {
        protected Transform fake;

        public override void Activate()
        {
            if (fake == null)
            {
                fake = TransformHelpers.CreateEmptyTransformCopy(transformable, "[Origin]");
            }

            // Handles are retargeted before base.Activate, so they already drive the proxy when
            // the base activation runs.
            foreach (var handle in handles)
            {
                handle.transformable = fake;
            }

            base.Activate();
        }

        public override void Deactivate()
        {
            base.Deactivate();

            // Destroying the proxy lets the next Activate build a fresh copy from the object's
            // transform at that moment.
            if (fake != null)
            {
                Destroy(fake.gameObject);
                fake = null;
            }
        }

        protected override void OnHandleGrabbed(object sender, TransformToolsEventArgs e)
        {
            base.OnHandleGrabbed(sender, e);
        }

        protected override void OnHandleUngrabbed(object sender, TransformToolsEventArgs e)
        {
            // The object is moved to the proxy's pose before the base handler runs, so anything
            // the base handler reads from the transformable already sees the dragged pose.
            TransformHelpers.MoveOnlyParent(transformable, fake.position, fake.rotation, fake.lossyScale);
            base.OnHandleUngrabbed(sender, e);
        }

        protected override void UpdateMoveObjectTransform()
        {
            // During a drag only the proxy moves; this override leaves the object where it is
            // until release.
            var delta = grabbedHandle.GetDelta();

            (initial + delta).ApplyTo(fake, false);
        }

        protected override void FollowObject()
        {
            TransformHelpers.CopyGlobalTransform(transform, fake, true, true, false);
        }

        protected override void OnCommandExecuted(TransformToolUndoRedoCommand command)
        {
            base.OnCommandExecuted(command);
        }

        protected override TransformToolUndoRedoCommand SetCommand()
        {
            // The recorded move is the object's current pose minus initial.
            return new OriginTransformToolUndoRedoCommand(this, transformable, new TransformData(transformable.transform, false) - initial);
        }
    }

    public class OriginTransformToolUndoRedoCommand : TransformToolUndoRedoCommand
    {
        public OriginTransformToolUndoRedoCommand(TransformTool_Base sender, Transform transformable, TransformData move)
            : base(sender, transformable, move) { }

        public override void Execute()
        {
            // Both directions are relative: Execute adds the stored move to the current pose and
            // Undo subtracts it, so they reverse each other only when applied in sequence.
            var exec = new TransformData(transformable, false) + move;
            TransformHelpers.MoveOnlyParent(transformable, exec.position, exec.rotation, exec.scale);
        }

        public override void Undo()
        {
            var exec = new TransformData(transformable, false) - move;
            TransformHelpers.MoveOnlyParent(transformable, exec.position, exec.rotation, exec.scale);
        }
    }
}

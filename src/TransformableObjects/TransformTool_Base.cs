/*
 * Drives a transformable object from a set of handles and reports each drag. Initialize must run
 * first: it points every listed handle at the object and subscribes to its grab and release
 * events. A grab records the handle and the object's world pose. Each Update then applies that
 * pose plus the handle's delta. A matching release raises the stop event and a command holding the
 * net change, then clears both fields.
 */
using System.Collections.Generic;
using UnityEngine;

namespace TransformableObjects
{
    /// <summary>
    /// Base for the transform tools: while one of its handles is held, the object takes the pose it
    /// had at the grab plus the handle's change; otherwise the tool follows the object. Each release
    /// is reported as one undoable command.
    /// </summary>
    public class TransformTool_Base : MonoBehaviour
    {
        public Transform transformable;
        public List<TransformTools_Handles_Base> handles = new List<TransformTools_Handles_Base>();

        protected TransformTools_Handles_Base grabbedHandle;

        /// <summary>
        /// The object's world pose at the grab; null while nothing is held.
        /// </summary>
        protected TransformData initial;

        public event TransformToolsEventHandler ObjectStartMoving;

        public event TransformToolsEventHandler ObjectStopMoving;

        public event TransformToolUndoRedoCommandEventHandler CommandExecuted;

        public virtual void Initialize(Transform transformable)
        {
            this.transformable = transformable;

            foreach (TransformTools_Handles_Base handle in handles)
            {
                handle.transformable = transformable;
                // Unsubscribing first keeps a repeated Initialize from adding the same handler
                // twice, which would raise every event twice.
                handle.HandleGrabbed -= OnHandleGrabbed;
                handle.HandleUngrabbed -= OnHandleUngrabbed;
                handle.HandleGrabbed += OnHandleGrabbed;
                handle.HandleUngrabbed += OnHandleUngrabbed;
            }
        }

        public virtual void Activate()
        {
            gameObject.SetActive(true);
        }

        public virtual void Deactivate()
        {
            gameObject.SetActive(false);
        }

        protected virtual void OnHandleGrabbed(object sender, TransformToolsEventArgs e)
        {
            grabbedHandle = (TransformTools_Handles_Base)sender;
            initial = new TransformData(transformable, false);

            OnObjectStartMoving(e);
        }

        /// <summary>
        /// Only the release of the held handle counts: the stop event first, then the command.
        /// </summary>
        protected virtual void OnHandleUngrabbed(object sender, TransformToolsEventArgs e)
        {
            // A release from another handle, or while nothing is held, is ignored so it cannot end
            // the current drag.
            if (grabbedHandle == null || !ReferenceEquals(sender, grabbedHandle))
            {
                return;
            }

            OnObjectStopMoving(e);
            OnCommandExecuted(SetCommand());

            // SetCommand reads initial, so both fields are cleared only after the command is
            // raised.
            grabbedHandle = null;
            initial = null;
        }

        protected virtual void Update()
        {
            // Nothing moves until Initialize has supplied an object.
            if (transformable == null)
            {
                return;
            }

            if (grabbedHandle != null)
            {
                UpdateMoveObjectTransform();
            }
            else
            {
                FollowObject();
            }
        }

        /// <summary>
        /// The object is set from the fixed grab pose each frame, so the result depends only on the
        /// latest delta, never on earlier frames.
        /// </summary>
        protected virtual void UpdateMoveObjectTransform()
        {
            (initial + grabbedHandle.GetDelta()).ApplyTo(transformable, false);
        }

        protected virtual void FollowObject()
        {
            // Only world position and rotation are copied, so the tool keeps its own scale
            // whatever the object's scale.
            TransformHelpers.CopyGlobalTransform(transform, transformable, true, true, false);
        }

        protected virtual TransformToolUndoRedoCommand SetCommand()
        {
            // The command carries the net change, current pose minus grab pose: grabbed at x 1 and
            // released at x 3 gives a position change of 2.
            return new TransformToolUndoRedoCommand(this, transformable, new TransformData(transformable, false) - initial);
        }

        protected virtual void OnCommandExecuted(TransformToolUndoRedoCommand command)
        {
            if (CommandExecuted != null)
            {
                CommandExecuted(command);
            }
        }

        protected virtual void OnObjectStartMoving(TransformToolsEventArgs e)
        {
            if (ObjectStartMoving != null)
            {
                ObjectStartMoving(this, e);
            }
        }

        protected virtual void OnObjectStopMoving(TransformToolsEventArgs e)
        {
            if (ObjectStopMoving != null)
            {
                ObjectStopMoving(this, e);
            }
        }
    }
}

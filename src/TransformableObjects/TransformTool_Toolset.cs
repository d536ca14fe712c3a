/*
 * Groups several sub-tools over one object and presents them as a single tool. It initializes and
 * activates each sub-tool, relays their start and stop events, and re-issues their commands under
 * its own name. While one sub-tool drags, the other sub-tools' game objects are hidden, and they
 * are shown again when it stops. The toolset itself moves nothing; each frame it only follows the
 * object.
 */
using System.Collections.Generic;
using UnityEngine;

namespace TransformableObjects
{
    public class TransformTool_Toolset : TransformTool_Base
    {
        public List<TransformTool_Base> toolset;

        public override void Initialize(Transform transformable)
        {
            // base.Initialize is not called; only the transformable is stored and passed on to
            // each sub-tool.
            this.transformable = transformable;

            foreach (var tool in toolset)
            {
                tool.Initialize(transformable);
            }
        }

        public override void Activate()
        {
            TransformHelpers.CopyGlobalTransform(transform, transformable, true, true, false);

            gameObject.SetActive(true);

            foreach (var tool in toolset)
            {
                tool.Activate();
                tool.ObjectStartMoving += OnObjectStartMoving;
                tool.ObjectStopMoving += OnObjectStopMoving;
                // Sub-tool commands are wrapped rather than forwarded, so listeners see the
                // toolset as the sender.
                tool.CommandExecuted += OnSubToolCommandExecuted;
            }
        }

        public override void Deactivate()
        {
            foreach (var tool in toolset)
            {
                tool.Deactivate();
                tool.ObjectStartMoving -= OnObjectStartMoving;
                tool.ObjectStopMoving -= OnObjectStopMoving;
                tool.CommandExecuted -= OnSubToolCommandExecuted;
            }

            gameObject.SetActive(false);
        }

        protected virtual void OnObjectStartMoving(object sender, TransformToolsEventArgs e)
        {
            if (sender is TransformTool_Base subTool)
            {
                // With a single sub-tool there is nothing else to hide.
                if (toolset.Count > 1)
                {
                    foreach (var tool in toolset)
                    {
                        if (tool != subTool)
                        { tool.gameObject.SetActive(false); }
                    }
                }
            }

            OnObjectStartMoving(e);
        }

        protected virtual void OnObjectStopMoving(object sender, TransformToolsEventArgs e)
        {
            OnObjectStopMoving(e);

            if (sender is TransformTool_Base subTool)
            {
                if (toolset.Count > 1)
                {
                    foreach (var tool in toolset)
                    {
                        if (tool != subTool)
                        { tool.gameObject.SetActive(true); }
                    }
                }
            }
        }

        protected virtual void OnSubToolCommandExecuted(TransformToolUndoRedoCommand command)
        {
            // Only the move is kept. The wrapper is a plain TransformToolUndoRedoCommand, so the
            // overridden Execute and Undo of a sub-tool command such as
            // OriginTransformToolUndoRedoCommand are not carried over.
            TransformToolUndoRedoCommand __command = new TransformToolUndoRedoCommand(this, transformable, command.move);
            OnCommandExecuted(__command);
        }

        protected override void Update()
        {
            // Replaces the base Update, so the toolset only follows the object and never runs a
            // drag update of its own.
            FollowObject();
        }

        protected override void UpdateMoveObjectTransform()
        { }
    }
}

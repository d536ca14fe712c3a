/*
 * Connects a manual-input menu to the transform-tool events. The first value change after an idle
 * period snapshots the object and raises a start. A final set raises a stop and an undoable
 * command. The menu manager is found lazily and hooked up only while the tool is active.
 */
using UnityEngine;

namespace TransformableObjects
{
    public class TransformTool_ManualInput : TransformTool_Base
    {
        protected ManualInputMenuManager manualInputMenuManager;

        public override void Activate()
        {
            base.Activate();

            if (manualInputMenuManager == null)
            {
                // Passing true also searches inactive children, so a hidden menu is still found.
                // The result is cached for later activations.
                manualInputMenuManager = GetComponentInChildren<ManualInputMenuManager>(true);
            }

            manualInputMenuManager.Initialize(transformable);

            manualInputMenuManager.ValueChanged += ManualInputMenuManager_ValueChanged;
            manualInputMenuManager.ValueSet += ManualInputMenuManager_ValueSet;
        }

        public override void Deactivate()
        {
            manualInputMenuManager.ValueChanged -= ManualInputMenuManager_ValueChanged;
            manualInputMenuManager.ValueSet -= ManualInputMenuManager_ValueSet;

            base.Deactivate();
        }

        private void ManualInputMenuManager_ValueChanged()
        {
            // A non-null snapshot means an edit is already in progress, so later changes raise
            // nothing until the value is set.
            if (initial != null)
                return;

            initial = new TransformData(transformable, false);
            OnObjectStartMoving(new TransformToolsEventArgs());
        }

        private void ManualInputMenuManager_ValueSet()
        {
            if (initial == null)
                return;

            OnObjectStopMoving(new TransformToolsEventArgs());
            OnCommandExecuted(SetCommand());

            initial = null;
        }

        protected override void UpdateMoveObjectTransform() { }

        /// <summary>
        /// Overridden as empty, so this tool does no per-frame drag update of its own.
        /// </summary>
        protected override void Update() { }
    }
}

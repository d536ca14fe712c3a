/*
 * Delegate for undoable transform commands, plus event argument types carrying nothing or one
 * transform tool.
 */
using TransformableObjects;

public delegate void TransformToolUndoRedoCommandEventHandler(TransformToolUndoRedoCommand command);

public class TransformToolsEventArgs : System.EventArgs
{
}

public class TransformToolsManagerEventArgs : System.EventArgs
{
    public TransformTool_Base transformTool;
}

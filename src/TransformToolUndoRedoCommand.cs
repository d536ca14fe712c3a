using UnityEngine;
using TransformableObjects;

/// <summary>
/// One recorded tool step: move holds the change that Execute adds to the object's current
/// transform.
/// </summary>
public class TransformToolUndoRedoCommand : UndoRedoCommand
{
    public Transform transformable;
    public TransformData move;

    public TransformToolUndoRedoCommand(TransformTool_Base sender, Transform transformable, TransformData move) : base(sender)
    {
        this.transformable = transformable;
        this.move = move;
    }

    public override void Execute()
    {
        TransformData transformableTransform = new TransformData(transformable);
        transformableTransform += move;
        transformableTransform.ApplyTo(transformable);
    }

    /// <summary>
    /// Builds a difference between the current transform and move (position and scale subtracted,
    /// rotation as inverse of move times current) and applies it as world values, as Execute does.
    /// </summary>
    public override void Undo()
    {
        TransformData transformableTransform = new TransformData(transformable);

        TransformData before = move;

        TransformData moveInverted = new TransformData();
        moveInverted.position = (transformableTransform.position - before.position);
        moveInverted.rotation = (Quaternion.Inverse(before.rotation) * transformableTransform.rotation);
        moveInverted.scale = (transformableTransform.scale - before.scale);

        TransformData undo = new TransformData(transformable) - move;

        moveInverted.ApplyTo(transformable, false);
    }
}

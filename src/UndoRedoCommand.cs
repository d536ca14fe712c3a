/// <summary>
/// An action that can be done again and undone; sender is what issued it.
/// </summary>
public abstract class UndoRedoCommand
{
    public object sender;

    public UndoRedoCommand(object sender)
    {
        this.sender = sender;
    }

    public abstract void Execute();

    public abstract void Undo();
}

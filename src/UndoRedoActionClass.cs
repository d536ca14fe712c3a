using System.Collections.Generic;

/// <summary>
/// Undo history: Undo and Redo only move through the list and return the command to run; the
/// caller runs it.
/// </summary>
public class UndoRedoActionClass<T> where T : UndoRedoCommand
{
    protected List<T> commands = new List<T>();

    protected int done = 0; // commands done; those after can be redone

    /// <summary>
    /// Records a command that was just done; whatever could be redone is dropped.
    /// </summary>
    public virtual void Add(T command)
    {
        commands.RemoveRange(done, commands.Count - done);
        commands.Add(command);
        done = commands.Count;
    }

    public virtual bool CanUndo()
    {
        return done > 0;
    }

    public virtual T Undo()
    {
        done--;
        return commands[done];
    }

    public virtual bool CanRedo()
    {
        return done < commands.Count;
    }

    public virtual T Redo()
    {
        done++;
        return commands[done - 1];
    }
}

/*
 * Owns the transform tools for the TransformableObject found on this object or its parents and
 * switches them with that object's selection. On selection it creates a fresh undo history, moves
 * the tools holder beside the object and activates the starting tool. On unselection it drops the
 * history, parks the current tool under the holder and brings the holder back under this object.
 * Tools report commands into the history, and Undo and Redo replay them only while the object is
 * selected and tools are toggleable.
 */
using System.Collections.Generic;
using TransformableObjects;
using UnityEngine;

public delegate void TransformToolsManagerEventHandler(TransformToolsManagerEventArgs e);

public class TransformToolsManager : MonoBehaviour
{
    private TransformableObject transformable;
    public Transform toolsHolder;
    public TransformTool_Base startingTool;

    public List<TransformTool_Base> allTools = new List<TransformTool_Base>();

    /// <summary>
    /// When false, a tool can still become current but is not activated, and Undo and Redo are
    /// refused.
    /// </summary>
    [SerializeField]
    private bool toggleable = true;

    public TransformTool_Base currentTool;
    private TransformTool_Base lastTool;

    protected UndoRedoActionClass<TransformToolUndoRedoCommand> history;

    public event TransformToolsManagerEventHandler TransformToolsActivated;

    public event TransformToolsManagerEventHandler TransformToolsDeactivated;

    public bool Toggleable
    {
        get
        {
            return toggleable;
        }
        set
        {
            // A new value applies at once to the current tool, activating or deactivating it;
            // setting the same value does nothing.
            if (toggleable != value)
            {
                toggleable = value;

                if (currentTool != null)
                {
                    if (value)
                    {
                        currentTool.Activate();
                    }
                    else
                    {
                        currentTool.Deactivate();
                    }
                }
            }
        }
    }

    public TransformableObject Transformable
    {
        get
        {
            // Found lazily on this object or its parents and cached; the setter replaces the
            // cached object.
            if (transformable == null)
            {
                transformable = GetComponentInParent<TransformableObject>();
            }

            return transformable;
        }

        set
        {
            transformable = value;
        }
    }

    public virtual void Pause()
    {
        // A second Pause keeps the tool remembered by the first, and nothing is remembered when no
        // tool is current.
        if (lastTool == null && currentTool != null)
        {
            lastTool = currentTool;
            DeactivateTransformTool(currentTool);
        }
    }

    public virtual void Resume()
    {
        // The remembered tool is restored only if no other tool became current meanwhile; the
        // memory is cleared in either case.
        if (lastTool != null && currentTool == null)
        {
            ActivateTransformTool(lastTool);
        }

        lastTool = null;
    }

    public virtual void ActivateTransformTool(TransformTool_Base newTool)
    {
        if (currentTool != newTool)
        {
            // DeactivateTransformTool ignores a null current tool, so the first activation needs
            // no special case.
            DeactivateTransformTool(currentTool);

            // The tool is aligned with the transformable before it is activated.
            newTool.transform.CopyLocalTransform(Transformable.transform, true, true, false);

            if (Toggleable)
            {
                newTool.Activate();
            }

            currentTool = newTool;

            if (TransformToolsActivated != null)
            {
                TransformToolsActivated(new TransformToolsManagerEventArgs()
                {
                    transformTool = currentTool
                });
            }
        }
    }

    public virtual void DeactivateTransformTool(TransformTool_Base tool)
    {
        // Only the current tool is deactivated; passing any other tool, or null, leaves state
        // unchanged.
        if (tool != null && currentTool == tool)
        {
            if (Toggleable)
            {
                tool.Deactivate();
            }

            // Parked under the holder at its local origin, ready for the next activation.
            tool.gameObject.transform.parent = toolsHolder;
            tool.transform.ResetLocal(true, true, true);

            currentTool = null;
        }
    }

    private void OnEnable()
    {
        foreach (TransformTool_Base t in allTools)
        {
            t.Initialize(Transformable.transform);
            t.ObjectStartMoving += new TransformToolsEventHandler(OnObjectStartMoving);
            t.ObjectStopMoving += new TransformToolsEventHandler(OnObjectStopMoving);
            t.CommandExecuted += new TransformToolUndoRedoCommandEventHandler(OnCommandExecuted);
        }
        Transformable.TransformableObjectSelected += new TransformableObjectEventHandler(TransformableObject_TransformableObjectSelected);
        Transformable.TransformableObjectUnselected += new TransformableObjectEventHandler(TransformableObject_TransformableObjectUnselected);

        // When this component enables with the object already selected, the Selected event has
        // already passed, so the selection setup runs here.
        if (Transformable.IsSelected())
        {
            InitializeUndoRedo();

            toolsHolder.SetParent(Transformable.transform.parent, false);
            ActivateTransformTool(startingTool);
        }
    }

    private void OnDisable()
    {
        if (allTools != null)
        {
            foreach (TransformTool_Base t in allTools)
            {
                // Destroyed tools compare equal to null in Unity, so they are skipped.
                if (t != null)
                {
                    t.ObjectStartMoving -= new TransformToolsEventHandler(OnObjectStartMoving);
                    t.ObjectStopMoving -= new TransformToolsEventHandler(OnObjectStopMoving);
                    t.CommandExecuted -= new TransformToolUndoRedoCommandEventHandler(OnCommandExecuted);
                }
            }
        }

        Transformable.TransformableObjectSelected -= new TransformableObjectEventHandler(TransformableObject_TransformableObjectSelected);
        Transformable.TransformableObjectUnselected -= new TransformableObjectEventHandler(TransformableObject_TransformableObjectUnselected);
    }

    private void OnDestroy()
    {
        lastTool = null;

        if (currentTool != null)
        {
            Destroy(currentTool.gameObject);
            currentTool = null;
        }

        // The holder may be parented under the transformable's parent rather than this object, so
        // it is destroyed explicitly.
        if (toolsHolder != null)
        {
            Destroy(toolsHolder.gameObject);
        }
    }

    private void TransformableObject_TransformableObjectSelected(object sender, TransformableObjectEventArgs e)
    {
        InitializeUndoRedo();

        toolsHolder.SetParent(Transformable.transform.parent, false);
        ActivateTransformTool(startingTool);
    }

    private void TransformableObject_TransformableObjectUnselected(object sender, TransformableObjectEventArgs e)
    {
        DeinitializeUndoRedo();

        DeactivateTransformTool(currentTool);
        toolsHolder.SetParent(transform, false);
        // Clearing lastTool stops a later Resume from reactivating a tool after unselection.
        lastTool = null;
    }

    protected virtual TransformTool_Base GetTransformTool(string name)
    {
        foreach (TransformTool_Base tool in allTools)
        {
            // The tool name is the part of the type name after the first underscore, e.g.
            // "Tool_Rotate_X" gives "Rotate". A type name without an underscore throws here.
            string toolName = tool.GetType().Name.Split('_')[1];
            if (name == toolName)
            {
                return tool;
            }
        }

        return null;
    }

    protected virtual void OnObjectStartMoving(object sender, TransformToolsEventArgs e)
    {
    }

    protected virtual void OnObjectStopMoving(object sender, TransformToolsEventArgs e)
    {
    }

    protected virtual void OnCommandExecuted(TransformToolUndoRedoCommand command)
    {
        history.Add(command);
    }

    protected virtual void InitializeUndoRedo()
    {
        history = new UndoRedoActionClass<TransformToolUndoRedoCommand>();
    }

    protected virtual void DeinitializeUndoRedo()
    {
        history = null;
    }

    public virtual void Undo()
    {
        if (Transformable.IsSelected() && Toggleable && history != null)
        {
            if (history.CanUndo())
            {
                // The history hands back the command it stepped back over, and that command
                // reverses itself on the transformable.
                history.Undo().Undo();
            }
        }
    }

    public virtual void Redo()
    {
        if (Transformable.IsSelected() && Toggleable && history != null)
        {
            if (history.CanRedo())
            {
                // Re-applies the command's stored move through Execute.
                history.Redo().Execute();
            }
        }
    }

    public virtual bool CanUndo()
    {
        // Uses the same guard as Undo, so a caller can enable an undo control exactly when Undo
        // would act.
        return Transformable.IsSelected() && Toggleable && history != null && history.CanUndo();
    }

    public virtual bool CanRedo()
    {
        return Transformable.IsSelected() && Toggleable && history != null && history.CanRedo();
    }
}

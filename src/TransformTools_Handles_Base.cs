/*
 * Wraps a VRTK interactable object as a grab handle for a transform tool. Touching tints the
 * handle. Grabbing records the handle object's pose so GetDelta can report how far it has moved,
 * then raises HandleGrabbed. Releasing raises HandleUngrabbed, forgets the recorded pose and snaps
 * the handle object back under this transform at its local origin.
 */
using TransformableObjects;
using UnityEngine;
using VRTK;

public delegate void TransformToolsEventHandler(object sender, TransformToolsEventArgs args);

public class TransformTools_Handles_Base : MonoBehaviour
{
    public VRTK_InteractableObject interactable;
    public Transform transformable;

    /// <summary>
    /// Color.clear means no default color: the handle keeps its current color when untouched or
    /// made grabbable.
    /// </summary>
    public Color defaultColor = Color.clear;
    public Color touchColor = Color.yellow;

    protected TransformData initial;

    public Transform handleObject
    {
        get
        {
            return interactable.transform;
        }
    }

    public event TransformToolsEventHandler HandleGrabbed;
    
    public event TransformToolsEventHandler HandleUngrabbed;

    public virtual TransformData GetDelta()
    {
        // Outside a grab there is no reference pose, so null is returned.
        if(initial == null)
        {
            return null;
        }

        // The delta is measured from the pose recorded at grab time, using TransformData
        // subtraction.
        return new TransformData(handleObject) - initial;
    }

    public virtual void SetHandleGrabbable(bool grabbable)
    {
        // All child colliders are switched, so a handle that is not grabbable can be neither
        // touched nor grabbed; it is tinted grey.
        EnableHandleColliders(grabbable);

        if (grabbable)
        {
            if (defaultColor != Color.clear)
            {
                SetHandleColor(defaultColor);
            }
        }
        else
        {
            SetHandleColor(Color.grey);
        }
    }

    virtual protected void Awake()
    {
        InitializeHandle();
    }

    virtual protected void OnDisable()
    {
    }

    virtual protected void InitializeHandle()
    {
        if(interactable == null)
        {
            interactable = GetComponentInChildren<VRTK_InteractableObject>();
        }

        interactable.InteractableObjectTouched += new InteractableObjectEventHandler(OnHandleTouched);
        interactable.InteractableObjectUntouched += new InteractableObjectEventHandler(OnHandleUntouched);
        interactable.InteractableObjectGrabbed += new InteractableObjectEventHandler(OnHandleGrabbed);
        interactable.InteractableObjectUngrabbed += new InteractableObjectEventHandler(OnHandleUngrabbed);

        ResetHandleTransform();
    }

    virtual protected void SetHandleColor(Color c)
    {
        ColorSetter.SetColorRecursive(this.gameObject, c);
    }

    virtual protected void ResetHandleTransform()
    {
        transform.localPosition = Vector3.zero;
        transform.localScale = Vector3.one;
        // The handle object is re-parented under this transform and reset, so a released handle
        // returns to the handle's origin.
        handleObject.parent = transform;
        handleObject.ResetLocal(true,true,true);
    }

    virtual protected void EnableHandleColliders(bool enable)
    {
        Collider[] cols = gameObject.GetComponentsInChildren<Collider>();

        for(int i = 0; i < cols.Length; i++)
        {
            cols[i].enabled = enable;
        }
    }

    virtual protected void OnHandleTouched(object sender, InteractableObjectEventArgs args)
    {
        SetHandleColor(touchColor);
    }

    virtual protected void OnHandleUntouched(object sender, InteractableObjectEventArgs args)
    {
        if (defaultColor != Color.clear)
        {
            SetHandleColor(defaultColor);
        }
    }

    virtual protected void OnHandleGrabbed(object sender, InteractableObjectEventArgs args)
    {
        // The pose is stored before the event is raised, so listeners can call GetDelta at once.
        initial = new TransformData(handleObject);

        OnHandleGrabbed(SetTransformToolsEventArgs());
    }

    virtual protected void OnHandleUngrabbed(object sender, InteractableObjectEventArgs args)
    {
        // The event is raised before initial is cleared, so listeners can still read the final
        // delta.
        OnHandleUngrabbed(SetTransformToolsEventArgs());

        initial = null;

        ResetHandleTransform();
    }

    virtual protected void OnHandleGrabbed(TransformToolsEventArgs e)
    {
        if (HandleGrabbed != null)
        {
            HandleGrabbed(this, e);
        }
    }

    virtual protected void OnHandleUngrabbed(TransformToolsEventArgs e)
    {
        if (HandleUngrabbed != null)
        {
            HandleUngrabbed(this, e);
        }
    }

    virtual protected TransformToolsEventArgs SetTransformToolsEventArgs()
    {
        // Subclasses can override this to put data into the event arguments; here they carry
        // nothing.
        return new TransformToolsEventArgs();
    }
}

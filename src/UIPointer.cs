/*
 * Extends the VRTK UI pointer with two options. One lets the linked pointer decide when it is
 * active. The other copies the straight renderer's reach into maximumLength. After each base
 * LateUpdate it moves an optional test cursor to the current UI raycast hit.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using VRTK;

public class UIPointer : VRTK_UIPointer
{
    /// <summary>
    /// Casts between int and the inherited enum, so the mode can be read or set as a plain number.
    /// </summary>
    public int ActivationMode { get { return (int)activationMode; } set { activationMode = (ActivationMethods)value; } }
    public bool activeWithPointer = false;
    public bool usePointerRendererLength = false;

    [Header("FOR TESTING")]
    public GameObject cursorObject;

    protected VRTK_Pointer pointer;
    protected VRTK_StraightPointerRenderer straightPointerRenderer;

    protected override void Awake()
    {
        base.Awake();
        pointer = GetComponent<VRTK_Pointer>();
        straightPointerRenderer = GetComponent<VRTK_StraightPointerRenderer>();
    }

    protected override void LateUpdate()
    {
        // Copied before base.LateUpdate so the base raycast uses the renderer's length in the same
        // frame.
        if ( usePointerRendererLength && straightPointerRenderer != null )
        {
            maximumLength = straightPointerRenderer.maximumLength;
        }

        base.LateUpdate();
        UpdateShowCursor();
    }

    public override bool PointerActive()
    {
        // When enabled, the linked pointer's state replaces the base activation rule; if no
        // VRTK_Pointer sits on this object, the base rule is used.
        if ( activeWithPointer && pointer != null )
        {
            return pointer.IsPointerActive();
        }
        return base.PointerActive();
    }

    private void UpdateShowCursor()
    {
        if ( cursorObject != null && pointerEventData != null )
        {
            // Green means the current raycast hit something valid, red that it did not; the cursor
            // still moves to the raycast's world position either way.
            Color cursorColor = pointerEventData.pointerCurrentRaycast.isValid ? Color.green : Color.red;
            ColorSetter.SetColorRecursive(cursorObject, cursorColor, null, true);
            cursorObject.transform.position = pointerEventData.pointerCurrentRaycast.worldPosition;
        }
    }

}

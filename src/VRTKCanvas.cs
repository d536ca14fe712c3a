using UnityEngine;
using UnityEngine.UI;
using VRTK;

//World space canvas using the VRTK raycaster, with an optional collider for teleportation

public class VRTKCanvas : VRTK_UICanvas
{
    public bool createCollider;

    /// <summary>
    /// Sets up a world space canvas: swaps in the VRTK raycaster, optionally adds a trigger
    /// collider with a kinematic rigidbody, then builds the draggable panel and activator.
    /// </summary>
    protected override void SetupCanvas()
    {
        Canvas canvas = GetComponent<Canvas>();
        if (canvas == null || canvas.renderMode != RenderMode.WorldSpace)
        {
            VRTK_Logger.Error(VRTK_Logger.GetCommonMessage(VRTK_Logger.CommonMessageKeys.REQUIRED_COMPONENT_MISSING_FROM_GAMEOBJECT, "VRTK_UICanvas", "Canvas", "the same", " that is set to `Render Mode = World Space`"));
            return;
        }

        RectTransform rectTransform = canvas.GetComponent<RectTransform>();
        Vector2 size = rectTransform.sizeDelta;

        //Replace Graphic Raycaster with VRTK version
        GraphicRaycaster graphicRaycaster = canvas.gameObject.GetComponent<GraphicRaycaster>();
        VRTK_UIGraphicRaycaster2 vrtkRaycaster = canvas.gameObject.GetComponent<VRTK_UIGraphicRaycaster2>();
        if (vrtkRaycaster == null)
        {
            vrtkRaycaster = canvas.gameObject.AddComponent<VRTK_UIGraphicRaycaster2>();
        }

        // Settings are copied only from an enabled raycaster, which is then disabled so the two
        // raycasters never both run on the canvas.
        if (graphicRaycaster != null && graphicRaycaster.enabled)
        {
            vrtkRaycaster.ignoreReversedGraphics = graphicRaycaster.ignoreReversedGraphics;
            vrtkRaycaster.blockingObjects = graphicRaycaster.blockingObjects;

            //The blocking mask is not publicly accessible, so copy it via reflection
            vrtkRaycaster.GetType().GetField("m_BlockingMask", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(vrtkRaycaster, graphicRaycaster.GetType().GetField("m_BlockingMask", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(graphicRaycaster));

            graphicRaycaster.enabled = false;
        }


        //Only create collider & rigidbody for teleportation when requested.
        if (createCollider)
        {
            //Add collider matching the canvas size and adjust it to be the UI-element interaction surface at its center facing away
            if (canvas.gameObject.GetComponent<BoxCollider>() == null)
            {
                Vector2 pivot = rectTransform.pivot;
                // Dividing by the z scale keeps the world thickness at 0.1; with a z scale of 0.01
                // the local thickness is 10.
                float thickness = 0.1f / rectTransform.localScale.z;

                canvasBoxCollider = canvas.gameObject.AddComponent<BoxCollider>();
                canvasBoxCollider.size = new Vector3(size.x, size.y, thickness);
                // Moves the box centre from the pivot to the middle of the rect. With width 200
                // and pivot x 0.25 the centre x is 100 - 50 = 50. The z offset puts the box just
                // behind the canvas face.
                canvasBoxCollider.center = new Vector3(size.x/2 - size.x * pivot.x, size.y/2 - size.y * pivot.y, thickness/2);
                canvasBoxCollider.isTrigger = true;

            }

            if (canvas.gameObject.GetComponent<Rigidbody>() == null)
            {
                canvasRigidBody = canvas.gameObject.AddComponent<Rigidbody>();
                // A kinematic body lets trigger events happen without physics moving the canvas.
                canvasRigidBody.isKinematic = true;
            }
        }

        draggablePanelCreation = StartCoroutine(CreateDraggablePanel(canvas, size));
        CreateActivator(canvas, size);
    }
}

/*
 * Stretches this object as a line between a handle's transformable and an endpoint object. It
 * refreshes the line every LateUpdate and once more when the handle is released. It subscribes to
 * the handle's grab events while enabled, so handle must be assigned before OnEnable.
 */
using UnityEngine;

public class HandleLineObject: MonoBehaviour
{
    public TransformTools_Handles_Base handle;
    public GameObject endpoint;

    public float width = 0.005f;

    private bool moving;

    private void OnEnable()
    {
        Listen(true);
    }

    private void OnDisable()
    {
        Listen(false);
    }

    private void Listen(bool listen)
    {
        if(listen)
        {
            handle.HandleGrabbed += new TransformToolsEventHandler(OnHandleGrabbed);
            handle.HandleUngrabbed += new TransformToolsEventHandler(OnHandleUngrabbed);
        }
        else
        {
            // Removing a newly built delegate works because delegates compare equal by target and
            // method.
            handle.HandleGrabbed -= new TransformToolsEventHandler(OnHandleGrabbed);
            handle.HandleUngrabbed -= new TransformToolsEventHandler(OnHandleUngrabbed);
        }
    }

    private void OnHandleGrabbed(object sender, TransformToolsEventArgs e)
    {
        moving = true;
    }

    private void OnHandleUngrabbed(object sender, TransformToolsEventArgs e)
    {
        moving = false;
        UpdateObject();
    }

    virtual protected void LateUpdate()
    {
        UpdateObject();
    }

    virtual protected void UpdateObject()
    {
        if(handle == null ||
            endpoint == null ||
            handle.transformable == null)
        {
            return;
        }

        gameObject.transform.position = (handle.transformable.position + endpoint.transform.position) / 2;

        // Both points are taken into the handle's local space, so the Y scale is the distance as
        // the handle measures it. For example, points 2 units apart under a handle scaled 2 give a
        // local distance of 1.
        Vector3 a = handle.transform.InverseTransformPoint(handle.transformable.position);
        Vector3 b = handle.transform.InverseTransformPoint(endpoint.transform.position);
        gameObject.transform.localScale = new Vector3(width,
            Vector3.Distance(a, b),
            width);
    }
}

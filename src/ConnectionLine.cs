/*
 * Each frame, stretches a line between two GameObjects onto whichever of three visuals is present
 * and enabled or active: a LineRenderer, an XRLineRenderer, or a GameObject scaled to act as a
 * segment. Both ends are pulled inward by offset along the connecting direction.
 */
using UnityEngine;
using UnityEngine.XR;
using Unity.XRTools.Rendering;

public class ConnectionLine : MonoBehaviour
{
    public GameObject point1;
    public GameObject point2;
    public float offset = 0.05f;
    public float width = 0.025f;

    public LineRenderer lineRenderer;
    public XRLineRenderer XRLineRenderer;
    public GameObject lineGameObject;

    private GameObject[] points;
    /// <summary>
    /// The array is built once on first access, so later reassignments of point1 or point2 are not
    /// seen.
    /// </summary>
    public GameObject[] Points
    {
        get
        {
            if (points == null)
            {
                points = new GameObject[] { point1, point2 };
            }
            return points;
        }
    }

    protected virtual void Update()
    {
        UpdateLine();
    }

    protected virtual void UpdateLine()
    {
        // Check all points have been assigned
        foreach (GameObject point in Points)
        {
            if (point == null)
            {
                return;
            }
        }

        Vector3 newVector = Points[1].transform.position - Points[0].transform.position;
        // Example: points one unit apart on x with offset 0.05 give ends at 0.05 and 0.95.
        // Coincident points normalize to zero, so both ends equal the point.
        Vector3 p1 = Points[0].transform.position + (newVector.normalized * offset);
        Vector3 p2 = Points[1].transform.position - (newVector.normalized * offset);

        if (lineRenderer != null && lineRenderer.enabled)
        {
            lineRenderer.SetPosition(0, p1);
            lineRenderer.SetPosition(1, p2);
            lineRenderer.startWidth = width;
            lineRenderer.endWidth = width;
        }

        if (XRLineRenderer != null && XRLineRenderer.enabled)
        {
            XRLineRenderer.SetPosition(0, p1);
            XRLineRenderer.SetPosition(1, p2);
            XRLineRenderer.widthStart = width;
            XRLineRenderer.widthEnd = width;
        }

        if (lineGameObject != null && lineGameObject.activeInHierarchy)
        {
            lineGameObject.transform.position = (Vector3.Lerp(p1, p2, 0.5f));
            // LookRotation needs a nonzero direction, so the previous rotation is kept when the
            // points coincide.
            if (!SharedMethods.AlmostEquals(newVector, Vector3.zero))
            {
                lineGameObject.transform.rotation = Quaternion.LookRotation(newVector);
            }
            // Width sets x and y; z spans the shortened length along the local z axis that
            // LookRotation aimed at newVector.
            lineGameObject.transform.SetGlobalScale(new Vector3(width, width, Vector3.Distance(p1, p2)));
        }
    }
}

/*
 * Tracks which CollisionDetector objects touch this object and drives an outline highlight from
 * that set. Adding a new detector turns on the highlight in primaryColliderColor, and removing the
 * last one clears it. Awake looks up the highlighter once. The highlight calls, OnEnable and
 * OnDisable all use it, so a QuickOutlineHighlighter must sit on the same GameObject.
 */
using System.Collections.Generic;
using UnityEngine;

public class CollisionDetection : MonoBehaviour
{
    public List<CollisionDetector> collidingObjects = new List<CollisionDetector>();

    // Visual feedback variables

    public Color primaryColliderColor = Color.red;
    private QuickOutlineHighlighter highlighter;

    public virtual void AddCollidingObject(CollisionDetector collidingObject)
    {
        // Null and duplicate detectors are ignored. Each detector is listed at most once, and
        // adding one that is already listed does not highlight again.
        if(collidingObject != null && !collidingObjects.Contains(collidingObject))
        {
            collidingObjects.Add(collidingObject);
            SetPrimaryHighlight();
        }
    }

    public virtual void RemoveCollidingObject(CollisionDetector collidingObject)
    {
        if (collidingObject != null && collidingObjects.Contains(collidingObject))
        {
            collidingObjects.Remove(collidingObject);

            if(collidingObjects.Count == 0)
            {
                Unhighlight();
            }
        }
    }

    public virtual void SetPrimaryHighlight()
    {
        highlighter.Highlight(primaryColliderColor);
    }

    public virtual void Unhighlight()
    {
        highlighter.Unhighlight();
    }

    virtual protected void Awake()
    {
        if (highlighter == null)
        {
            highlighter = GetComponent<QuickOutlineHighlighter>();
        }
    }

    virtual protected void OnEnable()
    {
        highlighter.Initialise(primaryColor: Color.red);
        highlighter.Unhighlight();
    }

    virtual protected void OnDisable()
    {
        highlighter.Unhighlight();
        StopCollidingWithAll();
    }

    virtual protected void StopCollidingWithAll()
    {
    }
}

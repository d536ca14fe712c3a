using UnityEngine;

/// <summary>
/// Tells each CollisionDetection it starts touching that it is touched by this detector, and when
/// the last of its colliders leaves, that it is not any more.
/// </summary>
public class CollisionDetector : ComponentCollisionTracker<CollisionDetection>
{
    private void OnEnable()
    {
        ComponentCollisionEnter += OnCollisionDetectionEnter;
        ComponentCollisionExit += OnCollisionDetectionExit;
    }

    private void OnDisable()
    {
        ComponentCollisionEnter -= OnCollisionDetectionEnter;
        ComponentCollisionExit -= OnCollisionDetectionExit;
    }

    protected virtual void OnCollisionDetectionEnter(object sender, ComponentCollisionTrackerEventArgs<CollisionDetection> e)
    {
        e.collidingObject.AddCollidingObject(this);
    }

    protected virtual void OnCollisionDetectionExit(object sender, ComponentCollisionTrackerEventArgs<CollisionDetection> e)
    {
        e.collidingObject.RemoveCollidingObject(this);
    }
}

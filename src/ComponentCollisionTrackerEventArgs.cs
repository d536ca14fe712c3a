using UnityEngine;

/// <summary>
/// Names the component that a ComponentCollisionTracker started or stopped touching.
/// </summary>
public class ComponentCollisionTrackerEventArgs<T> where T : MonoBehaviour
{
    public T collidingObject;
}

public delegate void ComponentCollisionTrackerEventHandler<T>(object sender, ComponentCollisionTrackerEventArgs<T> e) where T : MonoBehaviour;

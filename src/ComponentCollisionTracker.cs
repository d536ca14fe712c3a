using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A general class for tracking when we collide into a gameobject with a certain component
/// C# doesn't support generic events, so we cannot subscribe to one of these directly.
/// So we must write a class that inherits from comppnent collision tracker, and give that class the type we want.
/// </summary>
/// <typeparam name="T"> The component type we want to track collisions with</typeparam>
public class ComponentCollisionTracker<T> : MonoBehaviour where T : MonoBehaviour
{
    /// <summary>
    /// Happens when the first collider pertaining to an object that has the component is triggered
    /// </summary>
    public ComponentCollisionTrackerEventHandler<T> ComponentCollisionEnter;

    /// <summary>
    /// Happens when the last collider pertaining to an object that has the component is exited
    /// </summary>
    public ComponentCollisionTrackerEventHandler<T> ComponentCollisionExit;

    // A list of all the gameobjects we are currently colliding with, with the colliders we are colliding with them through
    public Dictionary<T, List<Collider>> collidingObjects = new Dictionary<T, List<Collider>>();

    protected void OnComponentCollisionEnter(ComponentCollisionTrackerEventArgs<T> e)
    {
        if (ComponentCollisionEnter != null)
            ComponentCollisionEnter(this, e);
    }

    protected void OnComponentCollisionExit(ComponentCollisionTrackerEventArgs<T> e)
    {
        if (ComponentCollisionExit != null)
            ComponentCollisionExit(this, e);
    }

    protected virtual void OnTriggerEnter(Collider other)
    {
        ProcessColliderEnter(other);
    }

    protected virtual void OnTriggerStay(Collider other)
    {
        // Stay re-runs the enter logic every physics step, so a collider that was already
        // overlapping when Enter was missed still gets recorded. The Contains checks keep repeated
        // calls from adding duplicates.
        ProcessColliderEnter(other);
    }

    protected virtual void OnTriggerExit(Collider other)
    {
        ProcessColliderExit(other);
    }

    /// <summary>
    /// Processes a collider enter, checking if it contains our component
    /// </summary>
    /// <param name="other">The other collider</param>
    protected virtual void ProcessColliderEnter(Collider other)
    {
        T comp = GetCollidingComponent(other);
        if (comp != null)
        {
            // If this is a new object, add it to the dict
            if (!collidingObjects.ContainsKey(comp))
            {
                // One entry per component, holding every collider through which it is currently
                // touched.
                collidingObjects.Add(comp, new List<Collider>());
                OnComponentCollisionEnter(GetEventArgs(comp));
            }
            // Only add the new collider to this list if it's a new collider for this object
            // This can happen if the collider that triggered this event is a child collider of this comp's gameobject
            if (!collidingObjects[comp].Contains(other))
            {
                collidingObjects[comp].Add(other);
            }
        }
    }

    /// <summary>
    /// Processes a trigger exit, removing the component from the list if it's the only collider touching it
    /// </summary>
    /// <param name="other">The other collider</param>
    protected virtual void ProcessColliderExit(Collider other)
    {
        T comp = GetCollidingComponent(other);

        if (comp != null)
        {
            // Exits for colliders that were never recorded are ignored. This way an unmatched exit
            // cannot drop an object that is still touched through other colliders.
            if (collidingObjects.ContainsKey(comp) && collidingObjects[comp].Contains(other))
            {
                collidingObjects[comp].Remove(other);
                // Remove the object from the list if it is the last collider related to this object that we're touching
                if (collidingObjects[comp].Count == 0)
                {
                    collidingObjects.Remove(comp);
                    OnComponentCollisionExit(GetEventArgs(comp));
                }
            }
        }
    }

    /// <summary>
    /// Returns the relevant component for the relevant collider if it has it
    /// </summary>
    /// <param name="collider">The collider</param>
    /// <returns>The component</returns>
    protected virtual T GetCollidingComponent(Collider collider)
    {
        if (collider == null)
            return null;
        // Searches the collider's own object first, then its ancestors. Child colliders therefore
        // resolve to the same component and share one entry.
        return collider.GetComponentInParent<T>();
    }

    /// <summary>
    /// Initialize the event arg to send to subscribers
    /// </summary>
    protected virtual ComponentCollisionTrackerEventArgs<T> GetEventArgs(T collidingObject)
    {
        return new ComponentCollisionTrackerEventArgs<T>
        {
            collidingObject = collidingObject
        };
    }
}

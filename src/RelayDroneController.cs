/*
 * Base for components that drive a RelayDrone; they track their own control flag, and disabling
 * one releases the drone if it is being controlled.
 */
using UnityEngine;
using VRTK;

public abstract class RelayDroneController : MonoBehaviour
{
    public RelayDrone drone;

    protected bool controlling = false;

    public virtual void TakeControl()
    {
        controlling = true;
    }

    public virtual void ReleaseControl()
    {
        controlling = false;
    }

    protected virtual void OnDisable()
    {
        if(drone.controlling)
        {
            drone.ReleaseControl();
        }
    }
}

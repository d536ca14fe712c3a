/*
 * Raises onIsMine or onIsNotMine to match whether this client owns the BeamView. It fires once on
 * enable, based on IsMine, and again on each owner change by comparing the new owner with the
 * local player. Owner-change callbacks are registered only while the component is enabled.
 */
using BeamNetworking;
using UnityEngine;
using UnityEngine.Events;
using Hashtable = System.Collections.Hashtable;

public class OwnershipEvents : MonoBehaviourBeam, IOnBeamViewOwnerChange
{
    public UnityEvent onIsMine;
    public UnityEvent onIsNotMine;

    private void OnEnable()
    {
        beamView.AddCallbackTarget(this);

        if (beamView.IsMine)
        {
            onIsMine.Invoke();
        }
        else
        {
            onIsNotMine.Invoke();
        }
    }

    protected virtual void OnDisable()
    {
        beamView.RemoveCallbackTarget(this);
    }

    /// <summary>
    /// A change between two other players also raises onIsNotMine, so listeners can see it
    /// repeated.
    /// </summary>
    public void OnOwnerChange(Player newOwner, Player previousOwner)
    {
        if (newOwner == BeamNetwork.LocalPlayer)
        {
            onIsMine.Invoke();
        }
        else
        {
            onIsNotMine.Invoke();
        }
    }
}

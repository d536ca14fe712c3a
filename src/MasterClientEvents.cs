/*
 * Raises one of two UnityEvents telling whether the local client is the master client: once on
 * enable and again after each master-client switch, so listeners can toggle master-only behavior.
 */
using UnityEngine;
using BeamNetworking;
using UnityEngine.Events;

public class MasterClientEvents : MonoBehaviourBeamCallbacks
{
    public UnityEvent onIsMasterClient;
    public UnityEvent onIsNotMasterClient;

    public override void OnEnable()
    {
        base.OnEnable();

        if (BeamNetwork.IsMasterClient)
        {
            onIsMasterClient.Invoke();
        }
        else
        {
            onIsNotMasterClient.Invoke();
        }
    }

    public override void OnMasterClientSwitched(Player newMasterClient)
    {
        base.OnMasterClientSwitched(newMasterClient);

        if (BeamNetwork.IsMasterClient)
        {
            onIsMasterClient.Invoke();
        }
        else
        {
            onIsNotMasterClient.Invoke();
        }
    }
}

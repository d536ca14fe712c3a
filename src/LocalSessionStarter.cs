using UnityEngine;
using BeamNetworking;

/// <summary>
/// Starts a session alone: offline mode, then a room as soon as the master connection is reported.
/// </summary>
public class LocalSessionStarter : MonoBehaviourBeamCallbacks
{
    public bool startOnEnable = true;

    public override void OnEnable()
    {
        base.OnEnable();

        // Start instantly since we're offline anyways
        if (startOnEnable)
        {
            StartLocalSession();
        }
    }

    public void StartLocalSession()
    {
        BeamNetwork.OfflineMode = true;
    }

    public override void OnConnectedToMaster()
    {
        // In offline mode this callback fires right away, so the room is created during the same
        // enable.
        base.OnConnectedToMaster(); // this fires instantly since we're OfflineMode

        BeamNetwork.CreateRoom("MyRoom");
    }
}

/*
 * Mirrors whether this GameObject is active across clients. When the owning client enables or
 * disables it, a table with the local actor number and the active flag is published, and other
 * clients apply that flag with SetActive. ReceiveState ignores tables whose sender is the local
 * player.
 */
using UnityEngine;
using System.Collections;
using BeamNetworking;
using NetBase;

public class ActiveView : NetworkBehaviour
{
    /// <summary>
    /// Hashtable key for the active flag; SendActive writes it and ReceiveState reads it, so both
    /// must use the same value.
    /// </summary>
    protected string activeKey = "act";

    protected override string PROP_KEY_ID => "actv";

    private void OnEnable()
    {
        // Only the owner publishes; other clients change the object through ReceiveState instead.
        if (nref.IsBeamView && nref.GetBeamView().IsMine)
        {
            SendActive(true);
        }
    }

    private void OnDisable()
    {
        if (nref.IsBeamView && nref.GetBeamView() != null && nref.GetBeamView().IsMine)
        {
            SendActive(false);
        }
    }

    protected virtual void SendActive(bool active)
    {
        // Debug
        if (debugging) Debug.Log(name + " - SendActive - sender: " + BeamNetwork.LocalPlayer.ActorNumber + " active = " + active, this);

        // Hashtable
        Hashtable content = new Hashtable();
        content.Add("sender", BeamNetwork.LocalPlayer.ActorNumber);
        content.Add(activeKey, active);

        // Set the prop value to the object view
        SetProperties(content);
    }

    protected override void ReceiveState(Hashtable content)
    {
        // Get owner ID
        int sender = (int)content["sender"];

        // Debug
        if (debugging) Debug.Log(name + " - ReceiveState - sender: " + sender + " local: " + BeamNetwork.LocalPlayer.ActorNumber, this);

        // Check if from other client
        if (sender != BeamNetwork.LocalPlayer.ActorNumber)
        {
            // Prop
            bool active = (bool)content[activeKey];

            // Debug
            if (debugging) Debug.Log(name + " - ReceiveState - active = " + active, this);

            // Disable this graphic
            if (gameObject.activeInHierarchy != active)
            {
                // Only a differing state is applied, so a matching one leaves the object
                // untouched.
                gameObject.SetActive(active);
            }
        }
    }
}

/*
 * Mirrors enabled flags of paired components: each link pairs a local component read on the owner
 * with a network component written on other clients. Each frame the owner compares every local
 * component's enabled state with the last value it sent and publishes a change as the link's list
 * index plus the flag; receivers apply that flag to the network component at that index.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using BeamNetworking;
using NetBase;

[System.Serializable]
public class MonoActiveViewLink
{
    public MonoBehaviour local;
    public MonoBehaviour network;
}

public class MonoActiveView : NetworkBehaviour
{
    public List<MonoActiveViewLink> monos = new List<MonoActiveViewLink>();

    /// <summary>
    /// Last sent flag per link, keyed by the link object; a link missing here is always sent on its
    /// first check.
    /// </summary>
    protected Dictionary<MonoActiveViewLink, bool> monosActive = new Dictionary<MonoActiveViewLink, bool>();

    protected string monoKey = "mono";
    protected string activeKey = "mact";

    protected override string PROP_KEY_ID => "mactv";

    private void Update()
    {
        // Check if our beamview
        if (nref.IsBeamView && nref.GetBeamView() != null && nref.GetBeamView().IsMine)
        {
            // Loop mono's
            for (int i = 0; i < monos.Count; i++)
            {
                MonoActiveViewLink mono = monos[i];
                // Example: a local component going from enabled to disabled is stored as false and
                // sent once; later frames match and send nothing.
                if (!monosActive.ContainsKey(mono) || monosActive[mono] != mono.local.enabled)
                {
                    monosActive[mono] = mono.local.enabled;

                    // Send
                    SendActive(i, mono.local.enabled);
                }
            }

        }
    }

    protected virtual void SendActive(int monoID, bool active)
    {
        // Debug
        if (debugging) Debug.Log(name + " - SendActive - sender: " + BeamNetwork.LocalPlayer.ActorNumber + ", Mono: " + monoID + ", active: " + active, this);

        // Hashtable
        Hashtable content = new Hashtable();
        content.Add("sender", BeamNetwork.LocalPlayer.ActorNumber);
        content.Add(monoKey, monoID);
        content.Add(activeKey, active);

        // Set the prop value to the object view
        SetProperties(content);
    }

    protected override void ReceiveState(Hashtable content)
    {
        // Get sender ID
        int sender = (int)content["sender"];

        // Check if from other client
        if (sender != BeamNetwork.LocalPlayer.ActorNumber)
        {
            // Prop
            int monoID = (int)content[monoKey];
            bool active = (bool)content[activeKey];

            // Debug
            if (debugging) Debug.Log(name + " - ReceiveState - sender: " + sender + ", Mono: " + monoID + ", active: " + active, this);

            // Mono
            MonoActiveViewLink mono = monos[monoID];
            // The index is a position in monos, so sender and receiver need links in the same
            // order.
            if (mono.network.enabled != active)
            {
                mono.network.enabled = active;
            }
        }
    }
}

using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using BeamNetworking;
using NetBase;

/// <summary>
/// Keeps the enabled flags of trackedComponents equal on all clients, with one bool per list index.
/// </summary>
[RequireComponent(typeof(BeamView))]
public class ComponentsEnabledView : NetworkBehaviour
{
    protected BeamView pv;

    public List<MonoBehaviour> trackedComponents = new List<MonoBehaviour>();

    /// <summary>
    /// The list must have the same order and length on every client, or SetState indexes the wrong
    /// components or goes out of range.
    /// </summary>
    protected bool[] currentState;
    protected bool[] networkState;

    protected string enabledKey = "ena";

    protected override string PROP_KEY_ID => "cev";

    protected override void Awake()
    {
        base.Awake();

        pv = GetComponent<BeamView>();

        // Check if mine
        if (pv.IsMine)
        {
            // Init state
            currentState = GetState();
            // Both names point to the same array. That is fine because GetState always builds a
            // new array.
            networkState = currentState;

            // Send
            SendState();
        }
    }

    protected virtual void Update()
    {
        // Polled every frame, since a component's enabled flag raises no change event.
        CheckState();
    }

    protected virtual bool[] GetState()
    {
        bool[] state = new bool[trackedComponents.Count];
        for (int i = 0; i < trackedComponents.Count; i++)
        {
            state[i] = trackedComponents[i].enabled;
        }

        return state;
    }

    protected virtual void SetState(bool[] state)
    {
        for (int i = 0; i < trackedComponents.Count; i++)
        {
            trackedComponents[i].enabled = state[i];
        }
    }

    protected virtual void SendState()
    {
        // Hashtable
        Hashtable content = new Hashtable();

        // Define properties
        content.Add(enabledKey, networkState);

        // Set the prop value to the object view
        SetProperties(content);
    }

    protected override void ReceiveState(Hashtable content)
    {
        // Recieve properties
        networkState = (bool[])content[enabledKey];
    }

    protected virtual void CheckState()
    {
        // The owner sends only when a flag changes. Other clients keep pushing the last received
        // state until their components match it.
        if (pv.IsMine)
        {
            // Check for difference
            currentState = GetState();
            if (!SameState(currentState, networkState))
            {
                networkState = currentState;
                SendState();
            }
        }
        else
        {
            currentState = GetState();
            if (networkState != null && !SameState(currentState, networkState))
            {
                SetState(networkState);
            }
        }
    }

    protected static bool SameState(bool[] first, bool[] second)
    {
        // Two nulls count as equal. Null against an array counts as different; CheckState skips a
        // non-owner that has received nothing yet, so it does not call SetState.
        if (first == null || second == null) return first == second;
        return first.SequenceEqual(second);
    }
}

/*
 * Mirrors an object's transform parent across clients as a NetworkReference. When the parent
 * changes locally, the new reference is cached and, on the owner, sent as a string with the local
 * actor number; other clients parse it and reparent, with NetworkReference.INVALID meaning no
 * parent.
 */
using UnityEngine;
using System.Collections;
using NetBase;
using BeamNetworking;

public class ParentView : NetworkBehaviour
{
    protected string parentKey = "parent";

    /// <summary>
    /// Last known parent; both local changes and received values update it, so repeats are skipped.
    /// </summary>
    protected NetworkReference parent;

    protected override string PROP_KEY_ID => "parentv";

    protected virtual void OnTransformParentChanged()
    {
        // Get parent
        NetworkReference currentParent = CurrentParent();

        // Check difference
        if(currentParent == parent)
        {
            return;
        }

        parent = currentParent;

        // Check if owner
        if(nref.GetBeamView() != null && nref.GetBeamView().IsMine)
        {
            // Update
            SendParent(currentParent);
        }

        SetPropertyKey();
    }

    protected virtual NetworkReference CurrentParent()
    {
        // Get parent
        Transform parentTransform = transform.parent;
        // The transform's parent, possibly null, is turned into a NetworkReference for comparison
        // with the cached one.
        return NetworkReference.FromTransform(parentTransform);
    }

    protected virtual void SendParent(NetworkReference parent)
    {
        // Debug
        if (debugging) Debug.Log(name + " - SendActive - sender: " + BeamNetwork.LocalPlayer.ActorNumber + " parent = " + parent, this);

        // Hashtable
        Hashtable content = new Hashtable();
        content.Add("sender", BeamNetwork.LocalPlayer.ActorNumber);
        // The reference travels as its string form; ReceiveState turns it back with
        // NetworkReference.FromString.
        content.Add(parentKey, parent.ToString());

        // Set the prop value to the object view
        SetProperties(content);
    }

    protected override void ReceiveState(Hashtable content)
    {
        // Get owner ID
        int sender = (int)content["sender"];

        // Check if from other client
        if (sender != BeamNetwork.LocalPlayer.ActorNumber)
        {
            // Prop
            NetworkReference parentID = NetworkReference.FromString((string)content[parentKey]);

            // Debug
            if (debugging) Debug.Log(name + " - ReceiveState - parentID = " + parentID, this);

            // Set parent
            if (parentID != parent)
            {
                SetParent(parentID);
                // Cached after reparenting so later changes compare against the received parent.
                parent = parentID;
            }
        }
    }

    protected virtual void SetParent(NetworkReference parent)
    {
        // Check if space
        if (parent == NetworkReference.INVALID)
        {
            // An INVALID reference detaches the object to the scene root.
            transform.parent = null;
            return;
        }

        // Find object
        transform.parent = parent.FindObject().transform;
    }
}

/*
 * Mirrors the focus and unfocus of a FocusableObject across the network. Local focus events reach
 * ObjectFocused and ObjectUnfocused through Listen. When the interacting controller belongs to
 * this peer, the handlers send an RPC to the other peers carrying that controller's view ID. A
 * focus also makes this peer take ownership of this view first. Each receiver resolves the ID to
 * the controller's BeamView and forces that controller's InteractTransform to select or unselect
 * the object, so remote copies show the same selection. OnEnable registers the callback targets,
 * sets the ownership option and subscribes. OnDisable undoes these steps in reverse order.
 */
using BeamNetworking;
using UnityEngine;

public class FocusableObjectView : MonoBehaviourBeam, IOnBeamViewOwnerChange
{
    [HideInInspector]
    public FocusableObject focusableObject;
    public bool debugging = false;

    /// <summary>
    /// Falls back to a FocusableObject on the same GameObject when none was assigned. Because Awake
    /// runs before OnEnable, Listen sees this value.
    /// </summary>
    public virtual void Awake()
    {
        if(focusableObject == null)
        {
            focusableObject = GetComponent<FocusableObject>();
        }
    }

    public virtual void OnEnable()
    {
        beamView.AddCallbackTarget(this);
        BeamNetwork.AddCallbackTarget(this);
        // Set on every enable, before listening starts, so it is in place before this peer calls
        // TransferOwnership in ObjectFocused.
        beamView.OwnershipTransfer = OwnershipOption.Takeover;
        Listen(true);
    }

    public virtual void OnDisable()
    {
        Listen(false);
        beamView.RemoveCallbackTarget(this);
        BeamNetwork.RemoveCallbackTarget(this);
    }

    /// <summary>
    /// Only logs, and only for requests aimed at this view; no ownership decision is made here.
    /// </summary>
    public void OnOwnershipRequest(BeamView targetView, Player requestingPlayer)
    {
        if (targetView == beamView && requestingPlayer != null)
        {
            if(debugging)
                Debug.Log(focusableObject.name + " - Ownership Requested", this);
        }
    }

    public void OnOwnershipTransfered(BeamView targetView, Player previousOwner)
    {

    }

    public void OnOwnerChange(Player newOwner, Player previousOwner)
    {
        if(debugging)
            Debug.Log(name + " - Ownership Changed", this);
    }

    /// <summary>
    /// Subscribing and unsubscribing are paired across OnEnable and OnDisable, so toggling the
    /// component does not stack handlers. With no FocusableObject it does nothing.
    /// </summary>
    protected virtual void Listen(bool listen)
    {
        if (focusableObject != null)
        {
            if (listen)
            {
                focusableObject.FocusableObjectFocused += ObjectFocused;
                focusableObject.FocusableObjectUnfocused += ObjectUnfocused;
            }
            else
            {
                focusableObject.FocusableObjectFocused -= ObjectFocused;
                focusableObject.FocusableObjectUnfocused -= ObjectUnfocused;
            }
        }
    }

    protected virtual void ObjectFocused(object sender, FocusableObjectEventArgs e)
    {
        BeamView viewOfInteractingObject = NetworkUtilities.GetBeamView(e.interactingObject);
        // Only the peer that owns the interacting controller reacts, so each focus is broadcast
        // once; the other peers learn of it through the RPC instead.
        if (viewOfInteractingObject.IsMine == true)
        {
            if(!beamView.IsMine)
            {
                // Ownership is taken before the RPC goes out, so this peer owns the view that
                // announces the focus.
                beamView.TransferOwnership(BeamNetwork.LocalPlayer);
            }

            SendActionRPC("Focused", viewOfInteractingObject.ViewID.ToString(), true);  

        }
    }

    protected virtual void ObjectUnfocused(object sender, FocusableObjectEventArgs e)
    {
        BeamView viewOfInteractingObject = NetworkUtilities.GetBeamView(e.interactingObject);
        if (viewOfInteractingObject.IsMine == true)
        {
            SendActionRPC("Unfocused", viewOfInteractingObject.ViewID.ToString(), true);
        }
    }

    protected virtual void SendActionRPC(string action, string ID, bool local)
    {
        // The action is appended to a fixed prefix, for example "Focused" becomes
        // "RPC_IO_Focused", so every action passed in must match one of the BeamRPC methods below.
        string method = "RPC_IO_" + action;

        if(debugging)
            Debug.Log(name + " - Sending " + method + " ID: " + ID, focusableObject);

        // Sent to others only, because the sending peer has already handled the focus locally.
        beamView.RPC(method, RpcTarget.Others, ID, local);
    }

    [BeamRPC]
    private void RPC_IO_Focused(string controllerID, bool local)
    {
        BeamView remoteControllerView = NetworkUtilities.FindPV(controllerID);

        // Skips IDs that do not resolve to a view, and views owned by this peer, whose selection
        // the local interaction already performed.
        if (remoteControllerView != null && !remoteControllerView.IsMine)
        {
            if(debugging)
                Debug.Log(name + " - Received: Focused by " + remoteControllerView.name, focusableObject);

            remoteControllerView.GetComponentInChildren<TransformableObjects.InteractTransform>().ForceSelect(focusableObject.gameObject);
        }
    }

    [BeamRPC]
    private void RPC_IO_Unfocused(string controllerID, bool local)
    {
        BeamView remoteControllerView = NetworkUtilities.FindPV(controllerID);

        if (remoteControllerView != null && !remoteControllerView.IsMine)
        {
            if(debugging)
                Debug.Log(name + " - Received: Unfocused by " + remoteControllerView.name, focusableObject);

            remoteControllerView.GetComponentInChildren<TransformableObjects.InteractTransform>().ForceUnselect();
        }
    }
}

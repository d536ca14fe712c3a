/*
 * Mirrors selection of a TransformableObject across clients through its BeamView. A select or
 * unselect made by this client's controller is sent to the others, which force the same action on
 * that controller's copy. Selecting an object owned elsewhere takes ownership and pauses view
 * synchronization until ownership arrives. The selected color comes from the selecting player's
 * tshirtColor property. Unlike IOView, this handles no physics or snapping, and an ownership
 * request is only logged.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using BeamNetworking;
using TransformableObjects;

public class TOView : MonoBehaviourBeam, IOnBeamViewOwnerChange
{
    /// <summary>
    /// Pending resume conditions for WaitToResumeTracking; kept across disable so OnEnable can
    /// restart the wait.
    /// </summary>
    protected List<System.Func<bool>> resumeConditions = new List<System.Func<bool>>();

    [HideInInspector]
    public TransformableObject interactableObject;

    public bool debugging = false;
    protected int pauses = 0;
    protected Coroutine trackingCoroutine;

    public virtual void Awake()
    {
        if (interactableObject == null)
        {
            interactableObject = GetComponent<TransformableObject>();
        }
    }

    public virtual void OnEnable()
    {
        beamView.AddCallbackTarget(this);
        BeamNetwork.AddCallbackTarget(this);

        beamView.OwnershipTransfer = OwnershipOption.Takeover;
        Listen(true);

        // Deactivation stops the wait, so a suspension still pending starts it again.
        if (resumeConditions.Count > 0)
            trackingCoroutine = StartCoroutine(WaitToResumeTracking(resumeConditions[0]));
    }

    public virtual void OnDisable()
    {
        Listen(false);
        beamView.RemoveCallbackTarget(this);
        BeamNetwork.RemoveCallbackTarget(this);
        trackingCoroutine = null;
    }

    // IBeamOwnershipCallbacks
    // ------------------
    public void OnOwnershipRequest(BeamView targetView, Player requestingPlayer)
    {
        if (targetView == beamView && requestingPlayer != null)
        {
            if (debugging) Debug.Log(interactableObject.name + " - Ownership Requested", this);
        }
    }

    public void OnOwnershipTransfered(BeamView targetView, Player previousOwner) { }

    public void OnOwnerChange(Player newOwner, Player previousOwner)
    {
        if (debugging) Debug.Log(name + " - Ownership Changed", this);
    }

    // Listening
    // ------------------
    protected virtual void Listen(bool listen)
    {
        if (interactableObject != null)
        {
            if (listen)
            {
                interactableObject.TransformableObjectSelected += ObjectGrabbed;
                interactableObject.TransformableObjectUnselected += ObjectDropped;
            }
            else
            {
                interactableObject.TransformableObjectSelected -= ObjectGrabbed;
                interactableObject.TransformableObjectUnselected -= ObjectDropped;
            }
        }
    }

    protected virtual void ObjectGrabbed(object sender, TransformableObjectEventArgs e)
    {
        var cpv = NetworkUtilities.GetBeamView(e.interactingObject);

        // Only the selecting client reports. Selections forced by RPC_IO_Grabbed arrive here with
        // a remote controller and are not echoed.
        if (cpv.IsMine)
        {
            if (!beamView.IsMine)
            {
                // The color is set and applied before ownership moves, and synchronization stays
                // paused until this client owns the view.
                SetSelectedColor(cpv);
                interactableObject.UpdateObjectColor();
                SuspendTracking(() => beamView.IsMine);
                beamView.TransferOwnership(BeamNetwork.LocalPlayer);
            }

            // Unlike IOView's grab, no hand offset is sent, and the bool is always true.
            SendActionRPC("Grabbed", cpv.ViewID.ToString(), true);
        }
    }

    protected virtual void ObjectDropped(object sender, TransformableObjectEventArgs e)
    {
        var cpv = NetworkUtilities.GetBeamView(e.interactingObject);

        if (cpv.IsMine)
        {
            SendActionRPC("Dropped", cpv.ViewID.ToString(), true);
        }
    }

    // ------------------
    protected virtual void SendActionRPC(string action, string ID, bool local)
    {
        // The RPC_IO_ prefix means "Grabbed" calls this class's RPC_IO_Grabbed; RpcTarget.Others
        // excludes the sender.
        string rpc = "RPC_IO_" + action;
        if (debugging) Debug.Log(name + " - Sending " + rpc + " ID: " + ID, interactableObject);
        beamView.RPC(rpc, RpcTarget.Others, ID, local);
    }

    [BeamRPC]
    void RPC_IO_Grabbed(string controllerID, bool local)
    {
        var cpv = NetworkUtilities.FindPV(controllerID);

        // Skipped when the controller view is unknown or belongs to this client.
        if (cpv != null && !cpv.IsMine)
        {
            if (debugging) Debug.Log(name + " - Received: Grabbed by " + cpv.name, interactableObject);
            // The receiver colors the selection after the selecting player, then forces it on that
            // player's controller.
            SetSelectedColor(cpv);
            cpv.GetComponentInChildren<InteractTransform>().ForceSelect(interactableObject.gameObject);
        }
    }

    [BeamRPC]
    void RPC_IO_Dropped(string controllerID, bool local)
    {
        var cpv = NetworkUtilities.FindPV(controllerID);

        if (cpv != null && !cpv.IsMine)
        {
            if (debugging) Debug.Log(name + " - Received: Dropped by " + cpv.name, interactableObject);
            // ForceUnselect receives no object, so it ends whatever that controller has selected.
            cpv.GetComponentInChildren<InteractTransform>().ForceUnselect();
        }
    }

    // ------------------
    protected virtual void SetSelectedColor(BeamView cpv)
    {
        // Only the hue comes from the owner's tshirtColor, and the current alpha is kept: a shirt
        // of (1, 0, 0, 1) with alpha 0.5 gives (1, 0, 0, 0.5). The property is cast to a float
        // array.
        var color = SharedMethods.ToColor((float[])cpv.Owner.CustomProperties["tshirtColor"]);
        color.a = interactableObject.selectedColor.a;
        interactableObject.selectedColor = color;
    }

    // ------------------
    public virtual void SuspendTracking(System.Func<bool> ResumeCondition)
    {
        // A running wait picks up the new condition; only a call made while no wait is running
        // starts the coroutine.
        resumeConditions.Add(ResumeCondition);

        if (trackingCoroutine == null)
        {
            trackingCoroutine = StartCoroutine(WaitToResumeTracking(ResumeCondition));
        }
    }

    protected IEnumerator WaitToResumeTracking(System.Func<bool> ResumeCondition)
    {
        if (debugging) Debug.Log(interactableObject.name + " - Pause Tracking", this);

        beamView.Synchronization = ViewSynchronization.Off;

        // Resumes with UnreliableOnChange once every queued condition has held; synchronization is
        // off for at least one frame.
        while (resumeConditions.Count > 0)
        {
            resumeConditions.RemoveAll(r => r());
            yield return null;
        }

        if (debugging) Debug.Log(interactableObject.name + " - Resume Tracking", this);

        beamView.Synchronization = ViewSynchronization.UnreliableOnChange;
        trackingCoroutine = null;
    }
}

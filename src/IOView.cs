/*
 * Keeps a VRTK interactable object's grab, release, snap and unsnap state in step between clients
 * through its BeamView. Local VRTK events become RPCs to the other clients. They are sent by the
 * client whose controller acted, or by the view's owner for snaps, and receivers replay them by
 * forcing the same action on their copy. The owner restores the kinematic setting read in Awake,
 * while every other client keeps the object kinematic. While ownership changes hands,
 * SuspendTracking queues resume conditions, and one coroutine keeps view synchronization off until
 * all of them hold.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using BeamNetworking;
using VRTK;

public class IOView : MonoBehaviourBeam, IOnBeamViewOwnerChange
{
    /// <summary>
    /// Conditions queued by SuspendTracking; synchronization stays off while any remains, and the
    /// list survives disable so OnEnable can restart the wait.
    /// </summary>
    protected List<System.Func<bool>> resumeConditions = new List<System.Func<bool>>();
    /// <summary>
    /// How long a non-owner keeps an unconfirmed local snap, in BeamNetwork.Time units, before
    /// WaitForSnapConfirmation unsnaps it.
    /// </summary>
    public float confirmSnapWaitTime = 0.5f;

    [HideInInspector]
    public VRTK_InteractableObject interactableObject;

    public bool debugging = false;
    protected bool wasKinematic;
    protected int pauses = 0;
    protected Coroutine trackingCoroutine;

    /// <summary>
    /// Zone named by the owner's last Snapped RPC and cleared by Unsnapped; null means no snap is
    /// currently reported.
    /// </summary>
    protected VRTK_SnapDropZone networkDropZone;
    protected Coroutine unsnapCoroutine;

    public virtual void Awake()
    {
        if (interactableObject == null)
            interactableObject = GetComponent<VRTK_InteractableObject>();

        // Read before Start or any ownership change touches the flag, so this is the setting
        // owners restore; with no Rigidbody it stays false. interactableObject must be assigned or
        // found on this object by now, or this line throws.
        var rigidbody = interactableObject.GetComponent<Rigidbody>();
        if (rigidbody != null)
            wasKinematic = rigidbody.isKinematic;
    }

    public virtual void OnEnable()
    {
        beamView.AddCallbackTarget(this);
        BeamNetwork.AddCallbackTarget(this);

        beamView.OwnershipTransfer = OwnershipOption.Takeover;
        ListenToInteractableObject(true);

        // Deactivation stops the wait, so a suspension still pending starts it again.
        if (resumeConditions.Count > 0)
            trackingCoroutine = StartCoroutine(WaitToResumeTracking(resumeConditions[0]));
    }

    private void Start()
    {
        // The owner restores the original physics setting, and other clients start kinematic so
        // local physics does not move their copy.
        if (beamView.IsMine)
            SetKinematic(wasKinematic);
        else
            SetKinematic(true);
    }

    public virtual void OnDisable()
    {
        ListenToInteractableObject(false);
        beamView.RemoveCallbackTarget(this);
        BeamNetwork.RemoveCallbackTarget(this);
        // Only the handle is cleared; queued resume conditions stay, so OnEnable or the next
        // SuspendTracking starts a new wait.
        trackingCoroutine = null;
    }

    // IBeamOwnershipCallbacks
    // ------------------
    public void OnOwnershipRequest(BeamView targetView, Player requestingPlayer)
    {
        // Another player is asking for this view, so synchronization pauses until the view reports
        // that player as its owner.
        if (targetView == beamView && requestingPlayer != null)
        {
            if (debugging) Debug.Log(interactableObject.name + " - Ownership Requested", this);

            //disable tracking until ownership succeeds
            SuspendTracking(() => targetView.Owner == requestingPlayer);
        }
    }

    public void OnOwnershipTransfered(BeamView targetView, Player previousOwner) { }

    public void OnOwnerChange(Player newOwner, Player previousOwner)
    {
        if (debugging) Debug.Log(name + " - Ownership Changed", this);

        // A null new owner leaves the kinematic state as it is; otherwise the owner is matched to
        // the local player by actor number.
        if (newOwner != null)
        {
            if (newOwner.ActorNumber == BeamNetwork.LocalPlayer.ActorNumber) 
                SetKinematic(wasKinematic);
            else
                SetKinematic(true);
        }
    }

    protected virtual void SetKinematic(bool kinematic)
    {
        if (debugging) Debug.Log(interactableObject.name + " - SetKinematic(" + kinematic + ")", this);

        // While grabbed or snapped, VRTK holds a saved state that it restores later. The new
        // kinematic value therefore goes into that saved state, with the stored parent and toggle
        // kept, instead of being written now and overwritten.
        if (interactableObject.IsGrabbed() || interactableObject.IsInSnapDropZone())
        {
            if (debugging) Debug.Log(interactableObject.name + " - Overriding Previous State", this);

            interactableObject.GetPreviousState(out Transform parent, out bool toggleable, out bool toggle);
            interactableObject.OverridePreviousState(parent, kinematic, toggle);
        }
        else
        {
            if (debugging) Debug.Log(interactableObject.name + " - Setting Kinematic", this);

            interactableObject.isKinematic = kinematic;
        }
    }

    // Listen to VRTK
    // ------------------
    protected virtual void ListenToInteractableObject(bool listen)
    {
        if(interactableObject != null)
        {
            if (listen)
            {
                interactableObject.InteractableObjectGrabbed += ObjectGrabbed;
                interactableObject.InteractableObjectUngrabbed += ObjectDropped;
                interactableObject.InteractableObjectSnappedToDropZone += ObjectSnapped;
                interactableObject.InteractableObjectUnsnappedFromDropZone += ObjectUnsnapped;
            }
            else
            {
                interactableObject.InteractableObjectGrabbed -= ObjectGrabbed;
                interactableObject.InteractableObjectUngrabbed -= ObjectDropped;
                interactableObject.InteractableObjectSnappedToDropZone -= ObjectSnapped;
                interactableObject.InteractableObjectUnsnappedFromDropZone -= ObjectUnsnapped;
            }
        }
    }

    // ------------------
    protected virtual void ObjectGrabbed(object sender, InteractableObjectEventArgs e)
    {
        if (debugging) Debug.Log(name + " - Object Grabbed", interactableObject);

        GameObject grabbedby = e.interactingObject;
        var controller = NetworkUtilities.GetBeamView(grabbedby);

        // Only the client whose controller grabbed reports it. A grab forced by RPC_IO_Grabbed
        // also raises this event, but with a remote controller, so it is not echoed back.
        if (controller.IsMine)
        {
            if (!beamView.IsMine)
            {
                //disable tracking until ownership succeeds
                SuspendTracking(() => beamView.IsMine);
                beamView.TransferOwnership(BeamNetwork.LocalPlayer);
            }

            // Sends the object's offset from the hand: an object at (1, 2, 0) held by a hand at
            // (1, 1, 0) gives (0, 1, 0). Receivers convert it with ToV3 and pass it to ForceGrab.
            SendGrabbed(controller.ViewID.ToString(), transform.position - grabbedby.transform.position);
        }
    }

    protected virtual void ObjectDropped(object sender, InteractableObjectEventArgs e)
    {
        if (debugging) Debug.Log(name + " - Object Dropped", interactableObject);

        var controller = NetworkUtilities.GetBeamView(e.interactingObject);

        if (controller.IsMine)
        {
            SendActionRPC("Dropped", controller.ViewID.ToString(), true);
        }
    }

    protected virtual void ObjectSnapped(object sender, InteractableObjectEventArgs e)
    {
        VRTK_SnapDropZone vrtkDropZone = e.interactingObject.GetComponent<VRTK_SnapDropZone>();
        if (debugging) Debug.Log(name + " - Object Snapped", interactableObject);

        // Only the owner announces snaps, with the zone's network ID; the bool it sends is always
        // true here.
        if (beamView.IsMine)
        {
            string zoneID = NetworkUtilities.GetID(vrtkDropZone.gameObject);
            SendActionRPC("Snapped", zoneID, beamView.IsMine);
        }
        else
        {
            // On a non-owner, a snap to the reported zone (such as one forced by RPC_IO_Snapped)
            // needs no action. A different zone means the local snap came first or went to another
            // zone.
            if (vrtkDropZone != networkDropZone )
            {
                if (networkDropZone == null)
                {
                    //This means the local system has snapped before the system that really owns this object - that behavior applys when I pick an object up while it is being dragged and-or dropped
                    if (unsnapCoroutine != null) StopCoroutine(unsnapCoroutine);
                    // Restarting instead of adding timers means only the latest unconfirmed snap
                    // is timed.
                    unsnapCoroutine = StartCoroutine(WaitForSnapConfirmation());
                    return;
                }

                // SuperDropZone's overload is told which object to release. The object then moves
                // to the zone the owner reported.
                if (vrtkDropZone is SuperDropZone superDropZone)
                    superDropZone.ForceUnsnap(interactableObject);
                else
                    vrtkDropZone.ForceUnsnap();

                networkDropZone.ForceSnap(interactableObject.gameObject);
            }
        }
    }

    protected virtual void ObjectUnsnapped(object sender, InteractableObjectEventArgs e)
    {
        if (debugging) Debug.Log(name + " - Object Unsnapped", interactableObject);

        if (beamView.IsMine)
        {
            string zoneID = NetworkUtilities.GetID(e.interactingObject.GetComponent<VRTK_SnapDropZone>().gameObject);
            SendActionRPC("Unsnapped", zoneID, beamView.IsMine);
        }
    }

    // ------------------
    protected virtual void SendGrabbed(string ID, Vector3 position)
    {
        if (debugging) Debug.Log(name + " - SendGrabbed ID: " + ID, interactableObject);
        beamView.RPC("RPC_IO_Grabbed", RpcTarget.OthersBuffered, ID, SharedMethods.ToFA(position));
    }

    protected virtual void SendActionRPC(string action, string ID, bool local)
    {
        // The action selects the receiving method by name, so "Dropped" calls RPC_IO_Dropped; each
        // action passed here needs a matching [BeamRPC] method taking a string and a bool.
        string rpc = "RPC_IO_" + action;
        if (debugging) Debug.Log(name + " - Sending " + rpc + " ID: " + ID, interactableObject);
        beamView.RPC(rpc, RpcTarget.OthersBuffered, ID, local);
    }

    [BeamRPC]
    void RPC_IO_Grabbed(string controllerID, float[] position)
    {
        var controller = NetworkUtilities.FindPV(controllerID);

        // Ignored if the controller view is unknown or is this client's own, since the local grab
        // already happened.
        if (controller != null && !controller.IsMine)
        {
            if (debugging) Debug.Log(name + " - Received: Grabbed by " + controller.name, interactableObject);
            controller.GetComponentInChildren<InteractForceGrab>().ForceGrab(interactableObject, SharedMethods.ToV3(position));
        }
    }

    [BeamRPC]
    void RPC_IO_Dropped(string controllerID, bool local)
    {
        var controller = NetworkUtilities.FindPV(controllerID);

        if (controller != null && !controller.IsMine)
        {
            if (debugging) Debug.Log(name + " - Received: Dropped by " + controller.name, interactableObject);
            controller.GetComponentInChildren<InteractForceGrab>().StopForceGrab(interactableObject);
            controller.GetComponentInChildren<VRTK_InteractGrab>().ForceRelease();
        }
    }

    [BeamRPC]
    void RPC_IO_Snapped(string ID, bool local)
    {
        if (!beamView.IsMine)
        {
            // The owner has confirmed a snap, so a pending timeout must not unsnap the object.
            if (unsnapCoroutine != null)
            {
                StopCoroutine(unsnapCoroutine);
                unsnapCoroutine = null;
            }

            // Stored so ObjectSnapped can tell a matching local snap from one to correct. The ID
            // must resolve to an object with a VRTK_SnapDropZone.
            networkDropZone = NetworkUtilities.GetObjectFromID(ID).GetComponent<VRTK_SnapDropZone>();
            if (debugging) Debug.Log(name + " - Received: Snapped to " + networkDropZone.name, networkDropZone);

            if (interactableObject.IsInSnapDropZone())
            {
                var localDropZone = interactableObject.GetStoredSnapDropZone();
                // A copy already in the reported zone stays; a copy in any other zone is released
                // first.
                if (localDropZone != null && localDropZone != networkDropZone)
                {
                    if (localDropZone is SuperDropZone superDropZone)
                        superDropZone.ForceUnsnap(interactableObject);
                    else
                        localDropZone.ForceUnsnap();
                }
            }

            // ForceSnap raises ObjectSnapped here, which then does nothing because the zone equals
            // networkDropZone.
            networkDropZone.ForceSnap(gameObject);
        }
    }

    [BeamRPC]
    void RPC_IO_Unsnapped(string ID, bool local)
    {
        if (!beamView.IsMine)
        {
            // This local only names the zone for logging; the copy is released from whatever zone
            // it holds, whichever ID was sent.
            var networkDropZone = NetworkUtilities.GetObjectFromID(ID).GetComponent<VRTK_SnapDropZone>();
            if (debugging) Debug.Log(name + " - Received: Unsnapped from " + networkDropZone.name, interactableObject);

            if (interactableObject.IsInSnapDropZone())
            {
                var localDropZone = interactableObject.GetStoredSnapDropZone();
                if (localDropZone != null)
                {
                    if (localDropZone is SuperDropZone superDropZone)
                        superDropZone.ForceUnsnap(interactableObject);
                    else
                        localDropZone.ForceUnsnap();
                }
            }
            
            // With no reported zone, the next local snap on this client starts the confirmation
            // timer again.
            this.networkDropZone = null;
        }
    }

    // ------------------
    public virtual void SuspendTracking(System.Func<bool> ResumeCondition)
    {
        // Every condition is queued, but only a call made while no wait is running starts the
        // coroutine; later calls extend the same wait.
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

        // Each frame drops the conditions that now hold and resumes only when none remain. For
        // example, an ownership request queues owner == requester and a grab queues IsMine, and
        // both clear once this client owns the view. Synchronization stays off for at least one
        // frame even if all conditions already hold.
        while (resumeConditions.Count > 0)
        {
            resumeConditions.RemoveAll(r => r());
            yield return null;
        }

        if (debugging) Debug.Log(interactableObject.name + " - Resume Tracking", this);

        beamView.Synchronization = ViewSynchronization.UnreliableOnChange;
        trackingCoroutine = null;
    }

    protected IEnumerator WaitForSnapConfirmation()
    {
        if (debugging) Debug.Log(interactableObject.name + " - Waiting for snap confirmation", this);

        double startTime = BeamNetwork.Time;
        double waited = 0;

        // Polls network time each frame; with 0.5 the loop ends on the first frame at least half a
        // second after the snap.
        while (waited < confirmSnapWaitTime)
        {
            waited = BeamNetwork.Time - startTime;
            yield return null;
        }

        if (debugging) Debug.Log(interactableObject.name + " - Snap not confirmed", this);

        interactableObject.GetStoredSnapDropZone()?.ForceUnsnap();
    }
}

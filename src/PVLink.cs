/*
 * Keeps a group of BeamViews owned by the same player as this object's BeamView. Adding a view
 * sets its transfer mode from the request flag and, if this client owns the link, hands that view
 * over. When this view or any linked view passes to the local player, OnOwnerChange claims the
 * next view not yet owned. Each resulting change callback then claims another, until the whole
 * group has moved. Ownership requests for any view in the group are granted to the requester.
 */
using BeamNetworking;
using System.Collections.Generic;
using UnityEngine;
using Hashtable = System.Collections.Hashtable;

public class PVLink : MonoBehaviourBeam, IOnBeamViewOwnerChange, IBeamOwnershipCallbacks
{
    [Header("Link Settings")]
    public List<BeamView> linkedObjects = new List<BeamView>();
    public bool request;

    private PVLink linkedTo;
    public PVLink LinkedTo { get { return linkedTo; } set { linkedTo = value; } }

    protected int ownerActorNumber = -1;

    public bool debugging;

    public virtual void AddLinkedObject(GameObject linkedObject)
    {
        if (linkedObject != null)
        {
            AddLinkedObject(linkedObject.GetComponent<BeamView>());
        }
    }

    public virtual void RemoveLinkedObject(GameObject linkedObject)
    {
        if (linkedObject != null)
        {
            RemoveLinkedObject(linkedObject.GetComponent<BeamView>());
        }
    }

    public virtual void AddLinkedObject(BeamView linkedObject)
    {
        if (linkedObject != null)
        {
            // The block runs only when AddListValue returns true.
            if (SharedMethods.AddListValue(linkedObjects, linkedObject, true))
            {
                if (request)
                {
                    linkedObject.OwnershipTransfer = OwnershipOption.Request;
                }
                else
                {
                    linkedObject.OwnershipTransfer = OwnershipOption.Takeover;
                }

                // Only the client that owns the link pushes ownership. Other clients just set the
                // mode and listen.
                if (linkedObject.Owner != beamView.Owner && beamView.Owner == BeamNetwork.LocalPlayer)
                {
                    linkedObject.TransferOwnership(beamView.Owner);
                }

                // Registers this link so ownership changes on the added view reach OnOwnerChange.
                linkedObject.AddCallbackTarget(this);
            }
        }
    }

    public virtual void RemoveLinkedObject(BeamView linkedObject)
    {
        if (linkedObject != null)
        {
            if (linkedObjects.Remove(linkedObject))
            {
                linkedObject.RemoveCallbackTarget(this);
            }
        }
    }

    public void OnOwnerChange(Player newOwner, Player previousOwner)
    {
        if (debugging)
        {
            Debug.Log(name + " - OnOwnerChange", this);
        }

        if (newOwner != null)
        {
            if (newOwner == BeamNetwork.LocalPlayer)
            {
                // The link's own view is claimed first. Linked views follow once that change
                // arrives.
                if (beamView.Owner != newOwner)
                {
                    if (request)
                    {
                        beamView.RequestOwnership();
                    }
                    else
                    {
                        beamView.TransferOwnership(newOwner);
                    }
                }
                else
                {
                    foreach (BeamView pv in linkedObjects)
                    {
                        if (pv != null)
                        {
                            if (pv.Owner != newOwner)
                            {
                                if (request)
                                {
                                    pv.RequestOwnership();
                                }
                                else
                                {
                                    pv.TransferOwnership(newOwner);
                                }
                                // Only one view is claimed per callback. Example: if linked views
                                // A and B are held remotely, taking the link claims A, and A's
                                // change callback then claims B.
                                break;
                            }

                        }
                    }
                }
            }
        }
    }

    public void OnOwnershipRequest(BeamView targetView, Player requestingPlayer)
    {
        if (requestingPlayer != null)
        {
            // Requests for views outside the group are not answered here.
            if (targetView == beamView || linkedObjects.Contains(targetView))
            {
                targetView.TransferOwnership(requestingPlayer);
            }
        }
    }

    public void OnOwnershipTransfered(BeamView targetView, Player previousOwner)
    {
    }


    #region Attachment Callbacks

    protected virtual void OnEnable()
    {
        if (request)
        {
            // The mode is set on this view only. Linked views get theirs in AddLinkedObject.
            beamView.OwnershipTransfer = OwnershipOption.Request;
        }
        else
        {
            beamView.OwnershipTransfer = OwnershipOption.Takeover;
        }

        // The view supplies owner-change callbacks, and BeamNetwork supplies ownership requests.
        // OnDisable removes all of them.
        beamView.AddCallbackTarget(this);
        BeamNetwork.AddCallbackTarget(this);

        foreach (BeamView pv in linkedObjects)
        {
            if (pv != null)
            {
                pv.AddCallbackTarget(this);
            }
        }
    }

    protected virtual void OnDisable()
    {
        beamView.RemoveCallbackTarget(this);
        BeamNetwork.RemoveCallbackTarget(this);

        foreach (BeamView pv in linkedObjects)
        {
            if (pv != null)
            {
                pv.RemoveCallbackTarget(this);
            }
        }
    }

    #endregion

    protected virtual void IsParented()
    {
        var b = GetComponentInParent<BeamView>() != null;
    }

    /// <summary>
    /// The parameter hides the beamView field, so only the view passed in is changed.
    /// </summary>
    protected virtual void PauseTracking(BeamView beamView)
    {
        beamView.Synchronization = ViewSynchronization.Off;
    }

    protected virtual void ResumeTracking(BeamView beamView)
    {
        // Resuming always sets UnreliableOnChange, whatever mode the view had before pausing.
        beamView.Synchronization = ViewSynchronization.UnreliableOnChange;
    }
}

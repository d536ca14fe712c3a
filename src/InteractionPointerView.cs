/*
 * Syncs pointer grabs for one controller hand between clients. On the owning client,
 * OnControllerReady binds the matching local controller's InteractionPointer and subscribes to its
 * grab-start event; each grab of an object carrying a BeamView sends that view's ID and the
 * pointer's current length by RPC to others. On other clients the RPC makes the network
 * controller's pointer force-grab the same object at that length. OnEnable hides the network
 * controller for the owner, and OnDisable unsubscribes and clears the local references.
 */
using UnityEngine;
using VRTK;
using BeamNetworking;
using InteractionSystem;

public class InteractionPointerView : MonoBehaviourBeam
{
    [Header ("Controller Settings")]
    public SDK_BaseController.ControllerHand controllerHand;
    public GameObject networkController;
    public GameObject localController;

    [Header ("FOR TESTING")]
    public bool debugging;

    /// <summary>
    /// Set only on the owning client by OnControllerReady and cleared by OnDisable; Listen does
    /// nothing while it is null.
    /// </summary>
    protected InteractionPointer localInteractionPointer;
    /// <summary>
    /// Read from networkController in Awake; grabs received by RPC go through it on non-owning
    /// clients.
    /// </summary>
    protected InteractionPointer networkInteractionPointer;

    protected virtual void Awake()
    {
        // Setup network controller
        networkInteractionPointer = networkController.GetComponent<InteractionPointer>();
    }

    public virtual void OnControllerReady(VRTK_ControllerReference controllerReference)
    {
        // Check if matching hand, if mine and if not already set up
        if (controllerReference.hand == controllerHand && beamView.IsMine && localController != controllerReference.scriptAlias)
        {
            // Setup local controller
            localController = controllerReference.scriptAlias;
            // The pointer component must be read before Listen, which subscribes only when it is
            // non-null.
            localInteractionPointer = localController.GetComponent<InteractionPointer>();

            // Start Defined listening
            Listen(true);

            // Set beam reference to prevent parenting
            localController.GetOrAddComponent<BeamViewReference>().beamView = beamView;
        }
    }

    public virtual void OnEnable()
    {
        // IF it is us deactivate the network object
        if (beamView.IsMine)
        {
            // The owner uses its own local controller, so the mirrored network copy is hidden.
            networkController.SetActive(false);
        }
        else if (networkController != gameObject && networkController.GetComponent<BeamViewReference>() == null)
        {
            // IF network object is not local object -> parenting issue
            // ELSE set the beam view reference to prevent parenting
            networkController.AddComponent<BeamViewReference>().beamView = beamView;
        }
    }

    public virtual void OnDisable()
    {
        // Remove listening
        if (beamView != null && beamView.IsMine)
        {
            // Unsubscribe before clearing the reference, otherwise Listen would find null and
            // leave the handlers attached.
            Listen(false);

            // Clearing localController lets OnControllerReady set up again, since it skips a
            // controller equal to the current one.
            localController = null;
            localInteractionPointer = null;
        }
    }

    protected virtual void Listen(bool listen)
    {
        // Add or remove listeners
        if (listen)
        {
            if (localInteractionPointer != null)
            {
                localInteractionPointer.InteractionPointerStartGrabInteractableObject += OnInteractionPointerStartGrabInteractableObject;
                localInteractionPointer.InteractionPointerGrabInteractableObject += OnInteractionPointerGrabInteractableObject;
            }
        }
        else
        {
            if (localInteractionPointer != null)
            {
                localInteractionPointer.InteractionPointerStartGrabInteractableObject -= OnInteractionPointerStartGrabInteractableObject;
                localInteractionPointer.InteractionPointerGrabInteractableObject -= OnInteractionPointerGrabInteractableObject;
            }
        }
    }

    private void OnInteractionPointerStartGrabInteractableObject(object sender, ObjectInteractEventArgs e)
    {
        // Check if not null
        BeamView targetBeamView = e.target.GetComponent<BeamView>();
        // Objects without a BeamView cannot be named by ID on other clients, so they are not sent.
        if (targetBeamView != null && BeamNetwork.IsConnected)
        {
            // Log
            if (debugging) Debug.Log(name + " - OnInteractionPointerStartGrabInteractableObject - " + targetBeamView.ViewID + " - " + localInteractionPointer.CurrentLength, this);

            // Update network
            beamView.RPC("RPC_OnInteractionPointerStartGrabInteractableObject", RpcTarget.OthersBuffered, targetBeamView.ViewID, localInteractionPointer.CurrentLength);
        }
    }

    private void OnInteractionPointerGrabInteractableObject(object sender, ObjectInteractEventArgs e)
    {
    }

    [BeamRPC]
    protected virtual void RPC_OnInteractionPointerStartGrabInteractableObject(int ID, float length)
    {
        // Check if not mine and if not null
        if (!beamView.IsMine && networkInteractionPointer != null)
        {
            if (debugging) Debug.Log(name + " - RPC_OnInteractionPointerStartGrabInteractableObject - " + ID, this);

            // Forcefully grab the object with the network pointer
            BeamView targetBeamView = BeamView.Find(ID);
            // A view that cannot be found leaves the grab undone.
            if (targetBeamView != null)
            {
                networkInteractionPointer.ForceGrabWithPointer(targetBeamView.GetComponent<VRTK_InteractableObject>(), length);
            }
        }
    }
}

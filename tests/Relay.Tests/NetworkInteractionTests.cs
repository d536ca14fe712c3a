/*
 * Checks the networked interaction views in both directions: what Ann's local VRTK actions send to
 * a remote player, and how RPCs from that player are replayed on Ann's copies. Join puts Ann in
 * the workspace as master and Bob in the same room with his user object; Remote registers a prefab
 * at run time and has Bob instantiate it, so Ann holds a copy owned by him. Join must run before
 * Remote(path), since it sets remote and theirs. Sent traffic is read from the remote's
 * ReceivedRpcs, Log and ViewOwners, and each Engine.Step delivers pending messages both ways.
 */
using System;
using System.Collections;
using System.Linq;
using BeamNetworking;
using InteractionSystem;
using TransformableObjects;
using UnityEngine;
using VRTK;
using Xunit;

public class NetworkInteractionTests : EngineTest
{
    /// <summary>
    /// Set by Join: Bob's client.
    /// </summary>
    RemotePlayer remote;
    /// <summary>
    /// Set by Join: Ann's copy of Bob's user object, whose hands and network pointers the RPCs
    /// name.
    /// </summary>
    GameObject theirs;

    /// <summary>
    /// "Ann" (master, actor 1) in the example's workspace, and Bob, whose user is the example's
    /// "NetworkUser" prefab.
    /// </summary>
    void Join()
    {
        LauncherTests.EnterWorkspace("R");
        remote = LauncherTests.Remote("Bob", "R");
        // Bob's red shirt; a selection by Bob later takes this colour with the object's own alpha.
        remote.SetCustomProperties(new Hashtable { ["tshirtColor"] = new float[] { 1f, 0f, 0f, 1f } });
        // The first returned ID is the root view's; the step delivers the instantiation to Ann.
        int id = remote.Instantiate(RelayScenes.UserPrefabPath, Vector3.zero, Quaternion.identity)[0];
        Engine.Step();
        theirs = BeamView.Find(id).gameObject;
    }

    /// <summary>The local copy of a prefab that the remote player instantiates.</summary>
    GameObject Remote(string path, params Type[] components)
    {
        // The prefab is built and registered under path here, so both clients resolve the same
        // path to the same parts.
        GameObject prefab = Engine.CreatePrefab(path);
        prefab.AddComponent<BeamView>();
        foreach (Type type in components)
        {
            prefab.AddComponent(type);
        }
        Resources.Register(path, prefab);
        int id = remote.Instantiate(path, Vector3.zero, Quaternion.identity)[0];
        Engine.Step();
        return BeamView.Find(id).gameObject;
    }

    /// <summary>
    /// Rigidbody lets the tests read kinematic state, next to the interactable and its IOView.
    /// </summary>
    static readonly Type[] Cube = { typeof(Rigidbody), typeof(VRTK_InteractableObject), typeof(IOView) };

    /// <summary>The workspace's right controller script alias.</summary>
    static GameObject Hand => VRTK_DeviceFinder.GetControllerRightHand();

    /// <summary>The view ID of a hand ("LeftHand", "RightHand") of a user.</summary>
    static string HandID(GameObject user, string hand) => ID(user.transform.Find(hand).gameObject).ToString();

    /// <summary>
    /// Ann's own user object.
    /// </summary>
    static GameObject Mine => NetworkUser.localUserInstance.gameObject;

    static void Grab(GameObject hand, GameObject obj)
    {
        // The touch comes first because the grab acts on the touched object.
        hand.GetComponent<VRTK_InteractTouch>().ForceTouch(obj);
        hand.GetComponent<VRTK_InteractGrab>().AttemptGrab();
    }

    static int ID(GameObject obj) => obj.GetComponent<BeamView>().ViewID;

    /// <summary>
    /// Arguments of each received RPC with that name, in arrival order.
    /// </summary>
    object[][] Rpcs(string method) => remote.ReceivedRpcs.Where(r => r.method == method).Select(r => r.args).ToArray();

    [Fact]
    public void IOViewSendsGrabDropSnapAndUnsnapAndReplaysTheRemoteOnes()
    {
        Join();
        GameObject cube = Remote("Cube", Cube);
        VRTK_InteractableObject io = cube.GetComponent<VRTK_InteractableObject>();
        VRTK_SnapDropZone zone = new GameObject("Zone").AddComponent<VRTK_SnapDropZone>();
        // Hand at (1,0,0) and cube at (1,2,3) make the sent offset cube minus hand, (0,2,3).
        Hand.transform.position = new Vector3(1f, 0f, 0f);
        cube.transform.position = new Vector3(1f, 2f, 3f);

        Grab(Hand, cube);
        Assert.Same(Hand.transform, cube.transform.parent);
        zone.ForceSnap(cube);
        Assert.Null(cube.transform.parent);
        zone.ForceUnsnap();
        Engine.Step();

        // Grabbing moved ownership to Ann, actor 1.
        Assert.Equal(1, remote.ViewOwners[ID(cube)]);
        object[] grabbed = Rpcs("RPC_IO_Grabbed").Single();
        Assert.Equal(HandID(Mine, "RightHand"), grabbed[0]);
        Assert.Equal(new float[] { 0f, 2f, 3f }, grabbed[1]);
        Assert.Equal(HandID(Mine, "RightHand"), Rpcs("RPC_IO_Dropped").Single()[0]);
        // Zones are named by their hierarchy path.
        Assert.Equal("/Zone", Rpcs("RPC_IO_Snapped").Single()[0]);
        Assert.Equal("/Zone", Rpcs("RPC_IO_Unsnapped").Single()[0]);

        // Bob's right hand grabs it at the hand plus the offset, drops it, and his snap and unsnap follow.
        Transform theirHand = theirs.transform.Find("RightHand");
        theirHand.position = new Vector3(0f, 1f, 0f);
        // Ownership goes to Bob first, so his RPCs are replayed as the owner's.
        remote.TransferOwnership(ID(cube), remote.ActorNumber);
        remote.RPC(ID(cube), "RPC_IO_Grabbed", RpcTarget.OthersBuffered, HandID(theirs, "RightHand"), new float[] { 0f, 0f, 2f });
        Engine.Step();
        Assert.Equal(theirHand.Find("NetworkPointer").gameObject, io.GetGrabbingObject());
        Assert.Same(theirHand.Find("NetworkPointer"), cube.transform.parent);
        // Bob's hand at (0,1,0) plus the offset (0,0,2) places the cube at (0,1,2), under the
        // hand's NetworkPointer.
        Assert.Equal(new Vector3(0f, 1f, 2f), cube.transform.position);

        remote.RPC(ID(cube), "RPC_IO_Dropped", RpcTarget.OthersBuffered, HandID(theirs, "RightHand"), true);
        remote.RPC(ID(cube), "RPC_IO_Snapped", RpcTarget.OthersBuffered, "/Zone", true);
        Engine.Step();
        Assert.Null(io.GetGrabbingObject());
        Assert.Equal(zone, io.GetStoredSnapDropZone());
        remote.RPC(ID(cube), "RPC_IO_Unsnapped", RpcTarget.OthersBuffered, "/Zone", true);
        Engine.Step();
        Assert.False(io.IsInSnapDropZone());
        // Replaying Bob's RPCs sends nothing back, so Ann's one grab is still the only one.
        Assert.Single(Rpcs("RPC_IO_Grabbed"));
        Assert.False(Logged("Error"));
    }

    [Fact]
    public void IOViewKeepsNonOwnersKinematicAndGivesTheOwnerItsStartingState()
    {
        Join();
        GameObject cube = Remote("Cube", Cube);
        VRTK_InteractableObject io = cube.GetComponent<VRTK_InteractableObject>();
        VRTK_SnapDropZone zone = new GameObject("Zone").AddComponent<VRTK_SnapDropZone>();
        Engine.Step();
        // A copy Ann does not own is kept kinematic.
        Assert.True(io.isKinematic);

        // Taken from Bob's hand: owned here while grabbed, so the release restores the start.
        remote.RPC(ID(cube), "RPC_IO_Grabbed", RpcTarget.OthersBuffered, HandID(theirs, "LeftHand"), new float[3]);
        Engine.Step();
        Grab(Hand, cube);
        Assert.True(cube.GetComponent<BeamView>().IsMine);
        // Reactivating while owned brings back the owner's UnreliableOnChange sync.
        cube.SetActive(false);
        cube.SetActive(true);
        Engine.Step();
        Assert.Equal(ViewSynchronization.UnreliableOnChange, cube.GetComponent<BeamView>().Synchronization);
        Hand.GetComponent<VRTK_InteractGrab>().ForceRelease();
        // The owner's release restores the cube's non-kinematic starting state.
        Assert.False(io.isKinematic);

        // Given back while snapped: the unsnap leaves it kinematic.
        zone.ForceSnap(cube);
        // Once Bob owns it again, Ann's unsnap leaves it kinematic.
        remote.TransferOwnership(ID(cube), remote.ActorNumber);
        Engine.Step();
        zone.ForceUnsnap();
        Assert.True(io.isKinematic);
    }

    [Fact]
    public void IOViewCorrectsANonOwnersSnapOrUndoesItUnconfirmed()
    {
        Join();
        GameObject cube = Remote("Cube", Cube);
        VRTK_InteractableObject io = cube.GetComponent<VRTK_InteractableObject>();
        VRTK_SnapDropZone ownerZone = new GameObject("OwnerZone").AddComponent<VRTK_SnapDropZone>();
        SuperDropZone localZone = new GameObject("LocalZone").AddComponent<SuperDropZone>();

        // No zone from the owner: undone after confirmSnapWaitTime on the network clock.
        localZone.ForceSnap(cube);
        // Snapping and unsnapping another object must not count as a confirmation for the cube.
        VRTK_InteractableObject other = new GameObject("Other").AddComponent<VRTK_InteractableObject>();
        ownerZone.ForceSnap(other.gameObject);
        localZone.ForceUnsnap(other);
        // At 0.4 s the snap still stands, and by 0.6 s it has been undone.
        Engine.RunSeconds(0.4f);
        Assert.Equal(localZone, io.GetStoredSnapDropZone());
        Engine.RunSeconds(0.2f);
        Assert.False(io.IsInSnapDropZone());

        // Confirmed by the owner in time: kept; a later snap elsewhere goes back to the owner's zone.
        ownerZone.ForceSnap(cube);
        // The owner's RPC names OwnerZone, matching Ann's snap, so it is kept.
        remote.RPC(ID(cube), "RPC_IO_Snapped", RpcTarget.OthersBuffered, "/OwnerZone", true);
        Engine.RunSeconds(1f);
        Assert.Equal(ownerZone, io.GetStoredSnapDropZone());
        // A later local snap elsewhere is sent back to the owner's zone, and LocalZone stays
        // empty.
        localZone.ForceSnap(cube);
        Assert.Equal(ownerZone, io.GetStoredSnapDropZone());
        Assert.Null(localZone.GetCurrentSnappedObject());
        // As a non-owner, Ann sends no snap RPCs.
        Assert.Empty(Rpcs("RPC_IO_Snapped"));
    }

    [Fact]
    public void TOViewSelectsWithTheGrabbersColourAndSkipsLocalControllers()
    {
        Join();
        GameObject box = Remote("Box", typeof(TransformableObject), typeof(TOView));
        TransformableObject to = box.GetComponent<TransformableObject>();
        // Blue at alpha 0.5; Ann sets no shirt colour, and her selection comes out white at the
        // same alpha.
        to.selectedColor = new Color(0f, 0f, 1f, 0.5f);

        Hand.GetComponent<InteractTransform>().ForceSelect(box);
        // Selecting takes ownership.
        Assert.True(box.GetComponent<BeamView>().IsMine);
        Assert.Equal(new Color(1f, 1f, 1f, 0.5f), to.selectedColor);
        // Deactivated while the transfer is pending: syncing resumes once it is active again.
        box.SetActive(false);
        box.SetActive(true);
        Engine.Step();
        Assert.Equal(ViewSynchronization.UnreliableOnChange, box.GetComponent<BeamView>().Synchronization);
        Hand.GetComponent<InteractTransform>().ForceUnselect();
        Engine.Step();
        // Select and unselect go out as the grab and drop RPCs.
        Assert.Equal(HandID(Mine, "RightHand"), Rpcs("RPC_IO_Grabbed").Single()[0]);
        Assert.Single(Rpcs("RPC_IO_Dropped"));

        // An RPC naming Ann's own hand is skipped, so nothing is selected.
        remote.RPC(ID(box), "RPC_IO_Grabbed", RpcTarget.Others, HandID(Mine, "RightHand"), true);
        Engine.Step();
        Assert.False(to.IsSelected());

        remote.RPC(ID(box), "RPC_IO_Grabbed", RpcTarget.Others, HandID(theirs, "LeftHand"), true);
        Engine.Step();
        Assert.True(to.IsSelected());
        // Bob's red shirt with the object's 0.5 alpha.
        Assert.Equal(new Color(1f, 0f, 0f, 0.5f), to.selectedColor);
        remote.RPC(ID(box), "RPC_IO_Dropped", RpcTarget.Others, HandID(theirs, "LeftHand"), true);
        Engine.Step();
        Assert.False(to.IsSelected());
        Assert.Single(Rpcs("RPC_IO_Grabbed"));
        Assert.False(Logged("Error"));
    }

    [Fact]
    public void FocusableObjectViewSendsOnlyTheLocalFocusAfterTakingOwnership()
    {
        Join();
        FocusableObject a = Remote("Focusable", typeof(FocusableObject), typeof(FocusableObjectView)).GetComponent<FocusableObject>();
        FocusableObject b = Remote("Focusable", typeof(FocusableObject), typeof(FocusableObjectView)).GetComponent<FocusableObject>();

        // Each of Bob's hands focuses its own object.
        remote.RPC(ID(a.gameObject), "RPC_IO_Focused", RpcTarget.Others, HandID(theirs, "LeftHand"), true);
        remote.RPC(ID(b.gameObject), "RPC_IO_Focused", RpcTarget.Others, HandID(theirs, "RightHand"), true);
        Engine.Step();
        Assert.True(a.IsFocused() && b.IsFocused());
        remote.RPC(ID(a.gameObject), "RPC_IO_Unfocused", RpcTarget.Others, HandID(theirs, "LeftHand"), true);
        Engine.Step();
        Assert.False(a.IsFocused());
        Assert.True(b.IsFocused());
        // Replayed focus sends nothing back.
        Assert.Empty(remote.ReceivedRpcs);

        Hand.GetComponent<InteractTransform>().ForceSelect(a.gameObject);
        Hand.GetComponent<InteractTransform>().ForceUnselect();
        Engine.Step();
        // A local select and unselect send one focus and one unfocus.
        Assert.Equal(new[] { "RPC_IO_Focused", "RPC_IO_Unfocused" }, remote.ReceivedRpcs.Select(r => r.method));
        Assert.Equal(HandID(Mine, "RightHand"), remote.ReceivedRpcs[0].args[0]);
        // The log entry just before the first Rpc is the ownership change, so ownership is taken
        // before sending.
        Assert.StartsWith("Owner", remote.Log[remote.Log.FindIndex(l => l.StartsWith("Rpc")) - 1]);
        Assert.False(Logged("Error"));
    }

    [Fact]
    public void InteractionPointerViewSendsTheOwnersPointerGrabAndReplaysTheRemoteOne()
    {
        Join();
        GameObject target = Remote("Target", typeof(VRTK_InteractableObject));
        InteractionPointer pointer = Hand.GetComponent<InteractionPointer>();
        Transform myHand = Mine.transform.Find("RightHand");

        // A repeated ready event subscribes nothing twice.
        myHand.GetComponent<InteractionPointerView>().OnControllerReady(new VRTK_ControllerReference(Hand));
        // A plain object without a view sends nothing, so only the target's grab with its 2.5
        // length goes out.
        pointer.ForceGrabWithPointer(new GameObject("Plain").AddComponent<VRTK_InteractableObject>(), 1f);
        pointer.ForceGrabWithPointer(target.GetComponent<VRTK_InteractableObject>(), 2.5f);
        Engine.Step();
        object[] sent = remote.ReceivedRpcs.Single(r => r.method == "RPC_OnInteractionPointerStartGrabInteractableObject" && r.viewID == ID(myHand.gameObject)).args;
        Assert.Equal(new object[] { ID(target), 2.5f }, sent);
        Assert.Single(Rpcs("RPC_OnInteractionPointerStartGrabInteractableObject"));
        Assert.Equal(myHand.GetComponent<BeamView>(), pointer.GetComponent<BeamViewReference>().beamView);
        // Ann's own network pointer stays inactive.
        Assert.False(myHand.Find("NetworkPointer").gameObject.activeSelf);

        // Bob's right hand grabs: only its network pointer takes the object, at the same length.
        GameObject right = theirs.transform.Find("RightHand/NetworkPointer").gameObject;
        GameObject left = theirs.transform.Find("LeftHand/NetworkPointer").gameObject;
        right.transform.position = new Vector3(0f, 1f, 0f);
        int leftHolds = 0;
        left.GetComponent<InteractionPointer>().InteractionPointerGrabInteractableObject += (s, e) => leftHolds++;
        Assert.Equal(theirs.transform.Find("RightHand").GetComponent<BeamView>(), right.GetComponent<BeamViewReference>().beamView);
        int rightID = int.Parse(HandID(theirs, "RightHand"));
        // An unknown view ID (999) is ignored without logging an error.
        remote.RPC(rightID, "RPC_OnInteractionPointerStartGrabInteractableObject", RpcTarget.OthersBuffered, 999, 1f);
        remote.RPC(rightID, "RPC_OnInteractionPointerStartGrabInteractableObject", RpcTarget.OthersBuffered, ID(target), 3f);
        Engine.Step();
        // The target lands at the pointer's position plus its forward direction times the length
        // 3.
        Assert.Equal(right.transform.position + right.transform.forward * 3f, target.transform.position);
        Assert.Equal(0, leftHolds);
        Assert.False(Logged("Error"));
    }

    static GameObject Ground(string name, Vector3 position, bool bodyObject)
    {
        GameObject ground = new GameObject(name);
        ground.transform.position = position;
        ground.AddComponent<BoxCollider>().size = new Vector3(4f, 1f, 4f);
        ground.AddComponent<TransformableObject>();
        if (bodyObject)
        {
            ground.AddComponent<TransformingPlayerBodyObject>();
            // A fixed ID matching the 7 that the stand RPCs carry.
            ground.AddComponent<BeamView>().ViewID = 7;
        }
        return ground;
    }

    [Fact]
    public void StandingPlayersLockTheObjectUntilTheLastOneLeaves()
    {
        Join();
        Transform playArea = VRTK_DeviceFinder.PlayAreaTransform();
        TransformableObject ground = Ground("Ground", playArea.position + new Vector3(0f, -0.5f, 0f), true).GetComponent<TransformableObject>();
        Ground("Bare", playArea.position + new Vector3(10f, -0.5f, 0f), false);
        Engine.Step();
        // Ann stands on it, which locks it.
        Assert.False(ground.isTransformable);

        remote.RPC(ID(theirs), "RPC_StartStandingOnTransformableGround", RpcTarget.Others, 7);
        remote.RPC(ID(theirs), "RPC_StartStandingOnTransformableGround", RpcTarget.Others, 7);
        // Ann steps 10 units along x onto Bare while Bob still stands on Ground.
        playArea.position += new Vector3(10f, 0f, 0f);
        Engine.Step();
        Assert.False(ground.isTransformable);
        remote.RPC(ID(theirs), "RPC_StopStandingOnTransformableGround", RpcTarget.Others, 7);
        Engine.Step();
        // Bob's two starts count as one player, so a single stop unlocks it once Ann has left.
        Assert.True(ground.isTransformable);

        // Ann's own start and stop each go out once, carrying the ground's view ID 7.
        Assert.Equal(7, Rpcs("RPC_StartStandingOnTransformableGround").Single()[0]);
        Assert.Equal(7, Rpcs("RPC_StopStandingOnTransformableGround").Single()[0]);
        Assert.False(Logged("Error"));
    }

    [Fact]
    public void NetworkTeleporterTeleportsToMarkersAndHandsButNotPointers()
    {
        LauncherTests.EnterWorkspace("R");
        VRTK_SDKManager sdk = VRTK_SDKManager.instance;
        VRTK_SDKSetup setup = VRTK_SDKManager.GetLoadedSDKSetup();
        Transform playArea = VRTK_DeviceFinder.PlayAreaTransform();
        Vector3 start = playArea.position;
        VRTK_DestinationMarker hand = VRTK_DeviceFinder.GetControllerLeftHand().AddComponent<VRTK_DestinationMarker>();
        VRTK_DestinationMarker marker = new GameObject("Marker").AddComponent<VRTK_DestinationMarker>();
        VRTK_Pointer pointer = new GameObject("Pointer").AddComponent<VRTK_Pointer>();
        // The teleporter takes up the markers there are when a setup loads.
        sdk.UnloadSDKSetup();
        sdk.LoadSDKSetup(setup);

        // A pointer's destination leaves the play area where it was.
        pointer.OnDestinationMarkerSet(new DestinationMarkerEventArgs { destinationPosition = new Vector3(9f, 0f, 9f) });
        Assert.Equal(start, playArea.position);
        marker.OnDestinationMarkerSet(new DestinationMarkerEventArgs { destinationPosition = new Vector3(1f, 0f, 2f) });
        Assert.Equal(new Vector3(1f, 0f, 2f), playArea.position);
        hand.OnDestinationMarkerSet(new DestinationMarkerEventArgs { destinationPosition = new Vector3(3f, 0f, 4f) });
        Assert.Equal(new Vector3(3f, 0f, 4f), playArea.position);
    }
}

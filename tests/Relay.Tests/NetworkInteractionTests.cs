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
    RemotePlayer remote;

    /// <summary>The local client (master, actor 1) and a remote player in one room.</summary>
    void Join()
    {
        RelayServer.Start("127.0.0.1", 1300);
        BeamNetwork.ConnectToMaster("127.0.0.1", 1300);
        Engine.Step();
        BeamNetwork.SetPlayerCustomProperties(new Hashtable { ["tshirtColor"] = new float[] { 0f, 1f, 0f, 1f } });
        BeamNetwork.CreateRoom("R");
        Engine.Step();
        remote = new RemotePlayer("Remote");
        remote.SetCustomProperties(new Hashtable { ["tshirtColor"] = new float[] { 1f, 0f, 0f, 1f } });
        remote.Connect("127.0.0.1", 1300);
        remote.JoinRoom("R");
        Engine.Step();
    }

    /// <summary>The local copy of a prefab that the remote player instantiates.</summary>
    GameObject Remote(string path, params Type[] components)
    {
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

    static readonly Type[] Cube = { typeof(Rigidbody), typeof(VRTK_InteractableObject), typeof(IOView) };
    static readonly Type[] RemoteHand = { typeof(VRTK_InteractTouch), typeof(VRTK_InteractGrab), typeof(InteractForceGrab), typeof(InteractTransform) };

    /// <summary>A local controller's script alias with a scene view owned here.</summary>
    static GameObject Hand(int viewID)
    {
        GameObject hand = new GameObject("Hand" + viewID);
        hand.AddComponent<VRTK_ControllerEvents>();
        hand.AddComponent<VRTK_InteractTouch>();
        hand.AddComponent<VRTK_InteractGrab>();
        hand.AddComponent<InteractTransform>();
        hand.AddComponent<BeamView>().ViewID = viewID;
        return hand;
    }

    static void Grab(GameObject hand, GameObject obj)
    {
        hand.GetComponent<VRTK_InteractTouch>().ForceTouch(obj);
        hand.GetComponent<VRTK_InteractGrab>().AttemptGrab();
    }

    static int ID(GameObject obj) => obj.GetComponent<BeamView>().ViewID;

    object[][] Rpcs(string method) => remote.ReceivedRpcs.Where(r => r.method == method).Select(r => r.args).ToArray();

    [Fact]
    public void IOViewSendsGrabDropSnapAndUnsnapAndReplaysTheRemoteGrab()
    {
        Join();
        GameObject cube = Remote("Cube", Cube);
        GameObject remoteHand = Remote("RemoteHand", RemoteHand);
        VRTK_SnapDropZone zone = new GameObject("Zone").AddComponent<VRTK_SnapDropZone>();
        GameObject hand = Hand(5);
        hand.transform.position = new Vector3(1f, 0f, 0f);
        cube.transform.position = new Vector3(1f, 2f, 3f);

        Grab(hand, cube);
        Assert.Same(hand.transform, cube.transform.parent);
        zone.ForceSnap(cube);
        Assert.Null(cube.transform.parent);
        zone.ForceUnsnap();
        Engine.Step();

        Assert.Equal(1, remote.ViewOwners[ID(cube)]);
        object[] grabbed = Rpcs("RPC_IO_Grabbed").Single();
        Assert.Equal("5", grabbed[0]);
        Assert.Equal(new float[] { 0f, 2f, 3f }, grabbed[1]);
        Assert.Equal("5", Rpcs("RPC_IO_Dropped").Single()[0]);
        Assert.Equal("/Zone", Rpcs("RPC_IO_Snapped").Single()[0]);
        Assert.Equal("/Zone", Rpcs("RPC_IO_Unsnapped").Single()[0]);

        remoteHand.transform.position = new Vector3(0f, 1f, 0f);
        remote.TransferOwnership(ID(cube), remote.ActorNumber);
        remote.RPC(ID(cube), "RPC_IO_Grabbed", RpcTarget.OthersBuffered, ID(remoteHand).ToString(), new float[] { 0f, 0f, 2f });
        Engine.Step();

        Assert.Equal(remoteHand, cube.GetComponent<VRTK_InteractableObject>().GetGrabbingObject());
        Assert.Equal(new Vector3(0f, 1f, 2f), cube.transform.position);
        Assert.Same(remoteHand.transform, cube.transform.parent);
        Assert.Single(Rpcs("RPC_IO_Grabbed"));
    }

    [Fact]
    public void IOViewKeepsNonOwnersKinematicAndGivesTheOwnerItsStartingState()
    {
        Join();
        GameObject cube = Remote("Cube", Cube);
        GameObject remoteHand = Remote("RemoteHand", RemoteHand);
        VRTK_InteractableObject io = cube.GetComponent<VRTK_InteractableObject>();
        VRTK_SnapDropZone zone = new GameObject("Zone").AddComponent<VRTK_SnapDropZone>();
        GameObject hand = Hand(5);
        Engine.Step();
        Assert.True(io.isKinematic);

        // Taken from the remote hand: owned here while grabbed, so the release restores the start.
        remote.RPC(ID(cube), "RPC_IO_Grabbed", RpcTarget.OthersBuffered, ID(remoteHand).ToString(), new float[3]);
        Engine.Step();
        Grab(hand, cube);
        Assert.True(cube.GetComponent<BeamView>().IsMine);
        hand.GetComponent<VRTK_InteractGrab>().ForceRelease();
        Assert.False(io.isKinematic);

        // Given back while snapped: the unsnap leaves it kinematic.
        zone.ForceSnap(cube);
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
        VRTK_InteractableObject other = new GameObject("Other").AddComponent<VRTK_InteractableObject>();
        ownerZone.ForceSnap(other.gameObject);
        localZone.ForceUnsnap(other);
        Engine.RunSeconds(0.4f);
        Assert.Equal(localZone, io.GetStoredSnapDropZone());
        Engine.RunSeconds(0.2f);
        Assert.False(io.IsInSnapDropZone());

        // Confirmed by the owner in time: kept; a later snap elsewhere goes back to the owner's zone.
        ownerZone.ForceSnap(cube);
        remote.RPC(ID(cube), "RPC_IO_Snapped", RpcTarget.OthersBuffered, "/OwnerZone", true);
        Engine.RunSeconds(1f);
        Assert.Equal(ownerZone, io.GetStoredSnapDropZone());
        localZone.ForceSnap(cube);
        Assert.Equal(ownerZone, io.GetStoredSnapDropZone());
        Assert.Null(localZone.GetCurrentSnappedObject());
        Assert.Empty(Rpcs("RPC_IO_Snapped"));
    }

    [Fact]
    public void TOViewSelectsWithTheGrabbersColourAndSkipsLocalControllers()
    {
        Join();
        GameObject box = Remote("Box", typeof(TransformableObject), typeof(TOView));
        GameObject remoteHand = Remote("RemoteHand", RemoteHand);
        TransformableObject to = box.GetComponent<TransformableObject>();
        to.selectedColor = new Color(0f, 0f, 1f, 0.5f);
        GameObject hand = Hand(5);

        hand.GetComponent<InteractTransform>().ForceSelect(box);
        Assert.True(box.GetComponent<BeamView>().IsMine);
        Assert.Equal(new Color(0f, 1f, 0f, 0.5f), to.selectedColor);
        hand.GetComponent<InteractTransform>().ForceUnselect();
        Engine.Step();
        Assert.Equal("5", Rpcs("RPC_IO_Grabbed").Single()[0]);
        Assert.Single(Rpcs("RPC_IO_Dropped"));

        remote.RPC(ID(box), "RPC_IO_Grabbed", RpcTarget.Others, "5", true);
        Engine.Step();
        Assert.False(to.IsSelected());

        remote.RPC(ID(box), "RPC_IO_Grabbed", RpcTarget.Others, ID(remoteHand).ToString(), true);
        Engine.Step();
        Assert.True(to.IsSelected());
        Assert.Equal(new Color(1f, 0f, 0f, 0.5f), to.selectedColor);
        remote.RPC(ID(box), "RPC_IO_Dropped", RpcTarget.Others, ID(remoteHand).ToString(), true);
        Engine.Step();
        Assert.False(to.IsSelected());
        Assert.Single(Rpcs("RPC_IO_Grabbed"));
    }

    [Fact]
    public void FocusableObjectViewSendsOnlyTheLocalFocusAfterTakingOwnership()
    {
        Join();
        GameObject obj = Remote("Focusable", typeof(FocusableObject), typeof(FocusableObjectView));
        GameObject remoteHand = Remote("RemoteHand", RemoteHand);
        GameObject hand = Hand(5);

        remote.RPC(ID(obj), "RPC_IO_Focused", RpcTarget.Others, ID(remoteHand).ToString(), true);
        Engine.Step();
        Assert.True(obj.GetComponent<FocusableObject>().IsFocused());
        remote.RPC(ID(obj), "RPC_IO_Unfocused", RpcTarget.Others, ID(remoteHand).ToString(), true);
        Engine.Step();
        Assert.False(obj.GetComponent<FocusableObject>().IsFocused());
        Assert.Empty(remote.ReceivedRpcs);

        hand.GetComponent<InteractTransform>().ForceSelect(obj);
        hand.GetComponent<InteractTransform>().ForceUnselect();
        Engine.Step();
        Assert.Equal(new[] { "RPC_IO_Focused", "RPC_IO_Unfocused" }, remote.ReceivedRpcs.Select(r => r.method));
        Assert.StartsWith("Owner", remote.Log[remote.Log.FindIndex(l => l.StartsWith("Rpc")) - 1]);
    }

    [Fact]
    public void InteractionPointerViewSendsTheOwnersPointerGrabAndReplaysTheRemoteOne()
    {
        Join();
        VRTK_SDKManager sdk = new GameObject("SDK").AddComponent<VRTK_SDKManager>();
        sdk.scriptAliasRightController = new GameObject("Right");
        InteractionPointer pointer = sdk.scriptAliasRightController.AddComponent<InteractionPointer>();
        GameObject prefab = Engine.CreatePrefab("PointerView");
        prefab.AddComponent<BeamView>();
        InteractionPointerView pv = prefab.AddComponent<InteractionPointerView>();
        pv.controllerHand = SDK_BaseController.ControllerHand.Right;
        pv.networkController = new GameObject("Net");
        pv.networkController.transform.SetParent(prefab.transform);
        pv.networkController.AddComponent<InteractionPointer>();
        Resources.Register("PointerView", prefab);
        GameObject mine = BeamNetwork.Instantiate("PointerView", Vector3.zero, Quaternion.identity);
        int theirsID = remote.Instantiate("PointerView", Vector3.zero, Quaternion.identity)[0];
        GameObject target = Remote("Target", typeof(VRTK_InteractableObject));
        GameObject theirs = BeamView.Find(theirsID).gameObject;
        VRTK_ControllerReference right = new VRTK_ControllerReference(sdk.scriptAliasRightController);

        mine.GetComponent<InteractionPointerView>().OnControllerReady(right);
        mine.GetComponent<InteractionPointerView>().OnControllerReady(right);
        theirs.GetComponent<InteractionPointerView>().OnControllerReady(right);
        pointer.ForceGrabWithPointer(new GameObject("Plain").AddComponent<VRTK_InteractableObject>(), 1f);
        pointer.ForceGrabWithPointer(target.GetComponent<VRTK_InteractableObject>(), 2.5f);
        Engine.Step();
        Assert.Equal(new object[] { ID(target), 2.5f }, Rpcs("RPC_OnInteractionPointerStartGrabInteractableObject").Single());
        Assert.Equal(mine.GetComponent<BeamView>(), pointer.GetComponent<BeamViewReference>().beamView);
        Assert.False(mine.transform.Find("Net").gameObject.activeSelf);

        GameObject net = theirs.transform.Find("Net").gameObject;
        Assert.Equal(theirs.GetComponent<BeamView>(), net.GetComponent<BeamViewReference>().beamView);
        remote.RPC(ID(theirs), "RPC_OnInteractionPointerStartGrabInteractableObject", RpcTarget.OthersBuffered, 999, 1f);
        remote.RPC(ID(theirs), "RPC_OnInteractionPointerStartGrabInteractableObject", RpcTarget.OthersBuffered, ID(target), 3f);
        Engine.Step();
        Assert.Equal(net.transform.position + net.transform.forward * 3f, target.transform.position);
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
            ground.AddComponent<BeamView>().ViewID = 7;
        }
        return ground;
    }

    [Fact]
    public void StandingPlayersLockTheObjectUntilTheLastOneLeaves()
    {
        Join();
        GameObject feet = new GameObject("Feet");
        feet.AddComponent<TransformingPlayerBodyPhysics>();
        TransformableObject ground = Ground("Ground", new Vector3(0f, -0.5f, 0f), true).GetComponent<TransformableObject>();
        Ground("Bare", new Vector3(10f, -0.5f, 0f), false);
        GameObject me = new GameObject("Me");
        me.AddComponent<BeamView>().ViewID = 6;
        me.AddComponent<TransformingPlayerBodyView>();
        GameObject them = Remote("Body", typeof(TransformingPlayerBodyView));
        Assert.False(ground.isTransformable);

        remote.RPC(ID(them), "RPC_StartStandingOnTransformableGround", RpcTarget.Others, 7);
        remote.RPC(ID(them), "RPC_StartStandingOnTransformableGround", RpcTarget.Others, 7);
        feet.transform.position = new Vector3(10f, 0f, 0f);
        Engine.Step();
        Assert.False(ground.isTransformable);
        remote.RPC(ID(them), "RPC_StopStandingOnTransformableGround", RpcTarget.Others, 7);
        Engine.Step();
        Assert.True(ground.isTransformable);

        Assert.Equal(7, Rpcs("RPC_StartStandingOnTransformableGround").Single()[0]);
        Assert.Equal(7, Rpcs("RPC_StopStandingOnTransformableGround").Single()[0]);
        Assert.False(Logged("Error"));
    }

    [Fact]
    public void NetworkTeleporterTeleportsToMarkersAndHandsButNotPointers()
    {
        VRTK_SDKManager sdk = new GameObject("SDK").AddComponent<VRTK_SDKManager>();
        sdk.scriptAliasLeftController = new GameObject("Left");
        VRTK_DestinationMarker hand = sdk.scriptAliasLeftController.AddComponent<VRTK_DestinationMarker>();
        VRTK_DestinationMarker marker = new GameObject("Marker").AddComponent<VRTK_DestinationMarker>();
        VRTK_Pointer pointer = new GameObject("Pointer").AddComponent<VRTK_Pointer>();
        VRTK_SDKSetup setup = new GameObject("Setup").AddComponent<VRTK_SDKSetup>();
        Transform playArea = (setup.actualBoundaries = new GameObject("PlayArea")).transform;
        new GameObject("Teleporter").AddComponent<NetworkTeleporter>();
        sdk.LoadSDKSetup(setup);

        pointer.OnDestinationMarkerSet(new DestinationMarkerEventArgs { destinationPosition = new Vector3(9f, 0f, 9f) });
        Assert.Equal(Vector3.zero, playArea.position);
        marker.OnDestinationMarkerSet(new DestinationMarkerEventArgs { destinationPosition = new Vector3(1f, 0f, 2f) });
        Assert.Equal(new Vector3(1f, 0f, 2f), playArea.position);
        hand.OnDestinationMarkerSet(new DestinationMarkerEventArgs { destinationPosition = new Vector3(3f, 0f, 4f) });
        Assert.Equal(new Vector3(3f, 0f, 4f), playArea.position);
    }
}

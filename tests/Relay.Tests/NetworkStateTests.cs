/*
 * Tests for the networked state components, run against a local relay server. Each test first puts
 * the local client and a scripted remote player in one room. It then spawns prefabs on one side or
 * both, and checks two things: the room properties the owner publishes, and how the other copy
 * reacts when the remote publishes. Room properties are hashtables keyed by a component prefix
 * plus a view ID or a scene path. The remote field records every update, RPC and ownership change
 * from the moment it connects, so the counts in the asserts include everything since Room ran.
 */
using System;
using System.Collections;
using BeamNetworking;
using NetBase;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

public class NetworkStateTests : EngineTest
{
    /// <summary>
    /// xUnit makes a new test-class instance for each test, so each test gets a fresh remote whose
    /// records start empty.
    /// </summary>
    readonly RemotePlayer remote = new RemotePlayer("Remote");

    // The local client and the remote in one room; with remoteFirst the remote creates it, runs it, then the local client joins.
    void Room(Action remoteFirst = null)
    {
        RelayServer.Start("127.0.0.1", 1300);
        remote.Connect("127.0.0.1", 1300);
        // With remoteFirst, the remote creates the room and runs the callback before the local
        // client connects. Anything it instantiates or publishes there is already in the room when
        // the local client joins, which is how the late-joiner cases are set up.
        if (remoteFirst != null) { remote.CreateRoom("R"); remoteFirst(); }
        BeamNetwork.ConnectToMaster("127.0.0.1", 1300);
        // Each step lets the preceding connect or room request go through before the next call
        // relies on it.
        Engine.Step();
        if (remoteFirst == null) BeamNetwork.CreateRoom("R"); else BeamNetwork.JoinRoom("R");
        Engine.Step();
        // In the default order the local client creates the room and is actor 1, so the remote is
        // actor 2. The tests' IDs follow from this: local views are 1001, 1002… and remote views
        // are 2001, 2002….
        if (remoteFirst == null) { remote.JoinRoom("R"); Engine.Step(); }
    }

    /// <summary>
    /// The BeamView is added before build runs, so every component the callback adds sits beside a
    /// view. Registering the prefab by name lets both the local Instantiate and the remote's
    /// Instantiate find it.
    /// </summary>
    static GameObject Prefab(string name, Action<GameObject> build)
    {
        GameObject p = Engine.CreatePrefab(name);
        p.AddComponent<BeamView>();
        build(p);
        Resources.Register(name, p);
        return p;
    }

    static GameObject Child(GameObject parent, string name)
    {
        var c = new GameObject(name);
        c.transform.SetParent(parent.transform);
        return c;
    }

    GameObject Spawn(string prefab) => BeamNetwork.Instantiate(prefab, Vector3.zero, Quaternion.identity);

    /// <summary>
    /// The step lets the local client create its copy of the remote's object. That copy is then
    /// looked up by the first returned ID, which belongs to the root view.
    /// </summary>
    GameObject RemoteSpawn(string prefab)
    {
        int[] ids = remote.Instantiate(prefab, Vector3.zero, Quaternion.identity);
        Engine.Step();
        return BeamView.Find(ids[0]).gameObject;
    }

    // The remote publishes a state as src/'s views do, with itself as sender unless pairs say otherwise.
    void Publish(string key, params object[] pairs)
    {
        // Pairs are read as key then value, and they are written after sender, so passing "sender"
        // overrides it. Two frames are run so the change arrives and is applied before the caller
        // asserts.
        var content = new Hashtable { { "sender", remote.ActorNumber } };
        for (int i = 0; i < pairs.Length; i += 2) content[pairs[i]] = pairs[i + 1];
        remote.SetRoomProperties(new Hashtable { { key, content } });
        Engine.Run(2);
    }

    /// <summary>
    /// Reads the latest content stored under the key as the remote sees the room properties, so it
    /// reflects what the local owner last published.
    /// </summary>
    Hashtable Published(string key) => (Hashtable)remote.RoomProperties[key];

    /// <summary>
    /// For example, Key("actv", go) on a view with ViewID 1001 gives "actv_1001", the same key the
    /// late-joiner test writes by hand.
    /// </summary>
    static string Key(string id, GameObject go) => id + "_" + go.GetComponent<BeamView>().ViewID;

    [Fact]
    public void ActiveViewSharesTheOwnersActiveState()
    {
        Room();
        Prefab("P", p => p.AddComponent<ActiveView>());
        GameObject mine = Spawn("P");
        mine.SetActive(false);
        Assert.Equal(false, Published(Key("actv", mine))["act"]);

        // This copy is owned by the remote, so here the local side only applies published states.
        GameObject theirs = RemoteSpawn("P");
        Publish(Key("actv", theirs), "act", false);
        Assert.False(theirs.activeSelf);
        Publish(Key("actv", theirs), "act", true);
        Assert.True(theirs.activeSelf);
        // Mine sent twice, the remote twice: the non-owner's enable and disable sent nothing.
        Assert.Equal(4, remote.RoomPropertyUpdates.Count);
    }

    [Fact]
    public void ActiveViewIgnoresItsOwnSenderAndServesLateJoiners()
    {
        Prefab("P", p => p.AddComponent<ActiveView>());
        // The prefab is registered before Room so that the remote can instantiate it inside the
        // callback. Because the remote created the room as actor 1, its view is 1001.
        Room(() => { remote.Instantiate("P", Vector3.zero, Quaternion.identity); Publish("actv_1001", "act", false); });
        GameObject theirs = BeamView.Find(1001).gameObject;
        // The state was published before the local client joined, yet the test expects it to be
        // applied on join.
        Assert.False(theirs.activeSelf);

        // An update that names this client as sender is its own echo: ignored.
        Publish("actv_1001", "sender", BeamNetwork.LocalPlayer.ActorNumber, "act", true);
        Assert.False(theirs.activeSelf);
    }

    [Fact]
    public void MonoActiveViewDrivesEachLinksNetworkComponent()
    {
        Room();
        Prefab("M", p =>
        {
            // Each link pairs a local and a network EventTrigger on the same object. The "mono"
            // value sent with an update is the link's index.
            var v = p.AddComponent<MonoActiveView>();
            for (int i = 0; i < 2; i++) v.monos.Add(new MonoActiveViewLink { local = p.AddComponent<EventTrigger>(), network = p.AddComponent<EventTrigger>() });
        });
        MonoActiveView mine = Spawn("M").GetComponent<MonoActiveView>();
        Engine.Step();
        mine.monos[1].local.enabled = false;
        Engine.Step();
        // One update per link at the start, then one for the changed link, by its index.
        Assert.Equal(3, remote.RoomPropertyUpdates.Count);
        Assert.Equal(1, Published(Key("mactv", mine.gameObject))["mono"]);
        Assert.Equal(false, Published(Key("mactv", mine.gameObject))["mact"]);

        MonoActiveView theirs = RemoteSpawn("M").GetComponent<MonoActiveView>();
        // The update names link 1, so only that link's network component is switched. Its local
        // component and all of link 0 stay as they were.
        Publish(Key("mactv", theirs.gameObject), "mono", 1, "mact", false);
        Assert.True(theirs.monos[0].network.enabled);
        Assert.False(theirs.monos[1].network.enabled);
        Assert.True(theirs.monos[1].local.enabled);
    }

    [Fact]
    public void ComponentsEnabledViewPushesTheOwnersFlags()
    {
        Room();
        // The two tracked components are matched by index with the "ena" bool array, so the
        // array's order must follow trackedComponents.
        Prefab("C", p => p.AddComponent<ComponentsEnabledView>().trackedComponents.AddRange(new MonoBehaviour[] { p.AddComponent<EventTrigger>(), p.AddComponent<EventTrigger>() }));
        var mine = Spawn("C").GetComponent<ComponentsEnabledView>();
        Engine.Run(2);
        mine.trackedComponents[0].enabled = false;
        Engine.Run(2);
        // Sent on Awake and on the change only.
        Assert.Equal(2, remote.RoomPropertyUpdates.Count);
        Assert.Equal(new[] { false, true }, Published(Key("cev", mine.gameObject))["ena"]);

        // Nothing received yet: nothing applied, nothing thrown.
        var theirs = RemoteSpawn("C").GetComponent<ComponentsEnabledView>();
        Engine.Run(2);
        Assert.False(Logged("Error"));
        Assert.True(theirs.trackedComponents[0].enabled);

        // e.g. the array {false, true} disables component 0 and leaves component 1 enabled.
        Publish(Key("cev", theirs.gameObject), "ena", new[] { false, true });
        Assert.False(theirs.trackedComponents[0].enabled);
        // Kept applied until the components match.
        theirs.trackedComponents[0].enabled = true;
        Engine.Step();
        Assert.False(theirs.trackedComponents[0].enabled);
        // Three updates: the owner's two plus this Publish. The non-owner's re-apply wrote nothing
        // back.
        Assert.Equal(3, remote.RoomPropertyUpdates.Count);
    }

    [Fact]
    public void ParentViewRepeatsTheOwnersReparenting()
    {
        Room();
        GameObject holder = null, shelf = null, loose = null;
        Engine.Build(() =>
        {
            holder = new GameObject("Holder");
            // The holder gets a fixed ViewID, 5, so its ID string is "5". Shelf has no view and is
            // identified by its path instead.
            holder.AddComponent<BeamView>().ViewID = 5;
            holder.AddComponent<VRTK.VRTK_InteractTouch>();
            holder.AddComponent<VRTK.VRTK_InteractGrab>();
            shelf = new GameObject("Shelf");
            loose = new GameObject("Loose");
            loose.AddComponent<ParentView>();
        });
        Prefab("Pa", p => { p.AddComponent<ParentView>(); p.AddComponent<VRTK.VRTK_InteractableObject>(); });
        GameObject mine = Spawn("Pa");
        // A grab holds the object under the controller, and the release takes it back.
        holder.GetComponent<VRTK.VRTK_InteractTouch>().ForceTouch(mine);
        holder.GetComponent<VRTK.VRTK_InteractGrab>().AttemptGrab();
        // Grabbing reparents the object under the holder, and the parent is published as the
        // holder's view ID.
        Assert.Equal("5", Published(Key("parentv", mine))["parent"]);
        holder.GetComponent<VRTK.VRTK_InteractGrab>().ForceRelease();
        Assert.Equal("", Published(Key("parentv", mine))["parent"]);
        mine.transform.parent = shelf.transform;
        // A parent without a BeamView is published as its scene path, and no parent is published
        // as the empty string.
        Assert.Equal("/Shelf", Published(Key("parentv", mine))["parent"]);
        mine.transform.parent = null;
        Assert.Equal("", Published(Key("parentv", mine))["parent"]);

        GameObject theirs = RemoteSpawn("Pa");
        // The remote publishes "5" for its own copy, and the local copy is moved under the object
        // whose view ID is 5.
        Publish(Key("parentv", theirs), "parent", "5");
        Assert.Same(holder.transform, theirs.transform.parent);
        Publish(Key("parentv", theirs), "parent", "");
        Assert.Null(theirs.transform.parent);

        // Without a BeamView the key holds the path, which follows the move.
        Publish("parentv_/Loose", "parent", "/Shelf");
        Assert.Same(shelf.transform, loose.transform.parent);
        // After the move, the key is built from the new path "/Shelf/Loose", so an update still
        // keyed by the old path would not match.
        Publish("parentv_/Shelf/Loose", "parent", "");
        Assert.Null(loose.transform.parent);
    }

    [Fact]
    public void UIElementViewReplaysPointerEventsWithAPositiveId()
    {
        Room();
        GameObject panel = null;
        int clicks = 0, drags = 0;
        Engine.Build(() =>
        {
            panel = new GameObject("Panel");
            // Panel has no BeamView, so its key is "uiev_" plus its path, "/Panel".
            panel.AddComponent<UIElementView>();
            var trigger = panel.AddComponent<EventTrigger>();
            var click = new EventTrigger.Entry { eventID = EventTriggerType.PointerClick };
            click.callback.AddListener(d => clicks++);
            var drag = new EventTrigger.Entry { eventID = EventTriggerType.BeginDrag };
            drag.callback.AddListener(d => drags++);
            trigger.triggers.AddRange(new[] { click, drag });
        });
        ExecuteEvents.Execute(panel, new PointerEventData(null) { pointerId = 1 }, ExecuteEvents.pointerClickHandler);
        // The drag uses pointerId 0. As the single update and the "PointerClick" name show, only
        // the click with the positive ID is published.
        ExecuteEvents.Execute(panel, new PointerEventData(null) { pointerId = 0 }, ExecuteEvents.beginDragHandler);
        Engine.Run(2);
        Assert.Equal("PointerClick", Published("uiev_/Panel")["name"]);
        Assert.Equal(1, remote.RoomPropertyUpdates.Count);
        Assert.Equal(1, clicks);

        Publish("uiev_/Panel", "name", "BeginDrag");
        // Two drags: the local one with ID 0 plus the replay of the remote's "BeginDrag". The
        // replay published nothing, so the count is only the remote's own update.
        Assert.Equal(2, drags);
        Assert.Equal(2, remote.RoomPropertyUpdates.Count);
    }

    [Fact]
    public void ButtonsViewClicksTheSameButtonOnTheOthersOnce()
    {
        Room();
        Prefab("B", p => { p.AddComponent<ButtonsView>(); Child(Child(p, "Panel"), "Ok").AddComponent<Button>(); });
        GameObject canvas = Spawn("B");
        Button ok = canvas.transform.Find("Panel/Ok").GetComponent<Button>();
        int clicks = 0;
        ok.onClick.AddListener(() => clicks++);
        ExecuteEvents.Execute(ok.gameObject, new PointerEventData(null), ExecuteEvents.pointerClickHandler);
        // The RPC carries the button's path relative to the spawned canvas, "Panel/Ok", so the
        // other side can find the same button under its own copy.
        Assert.Equal(("RPC_NetworkCanvas_ButtonClicked", "Panel/Ok"), (remote.ReceivedRpcs[0].method, remote.ReceivedRpcs[0].args[0]));

        remote.RPC(remote.ReceivedRpcs[0].viewID, "RPC_NetworkCanvas_ButtonClicked", RpcTarget.Others, "Panel/Ok");
        Engine.Step();
        Assert.Equal(2, clicks);
        // Replaying the remote's RPC clicked the button locally a second time without sending
        // another RPC.
        Assert.Single(remote.ReceivedRpcs);
    }

    /// <summary>
    /// Each link prefab holds three views, root, A and B. When the remote spawns it in a default
    /// room they become 2001, 2002 and 2003. With request set, the children use Request transfer,
    /// otherwise Takeover.
    /// </summary>
    static void LinkPrefab(string name, bool request) => Prefab(name, p =>
    {
        var link = p.AddComponent<PVLink>();
        link.request = request;
        foreach (string child in new[] { "A", "B" })
        {
            var view = Child(p, child).AddComponent<BeamView>();
            view.OwnershipTransfer = request ? OwnershipOption.Request : OwnershipOption.Takeover;
            link.linkedObjects.Add(view);
        }
    });

    [Fact]
    public void PVLinkLinkedViewsFollowTheLinksOwner()
    {
        Room();
        LinkPrefab("L", false);
        // The local client asks for child B of a remote-owned link. All three views end up with
        // actor 1, so taking one linked view brings along the link and the other views.
        RemoteSpawn("L").transform.Find("B").GetComponent<BeamView>().RequestOwnership();
        Assert.Equal(new[] { 1, 1, 1 }, new[] { remote.ViewOwners[2001], remote.ViewOwners[2002], remote.ViewOwners[2003] });
    }

    [Fact]
    public void PVLinkRequestsOneViewPerOwnerChangeAndGrantsRequests()
    {
        Room();
        LinkPrefab("LR", true);
        Prefab("V", p => { });
        RemoteSpawn("LR");
        // Giving the link's root to the local client makes the link request exactly one linked
        // view, 2002. The next transfer triggers a request for 2003.
        remote.TransferOwnership(2001, 1);
        Engine.Step();
        Assert.Equal((2002, 1), Assert.Single(remote.OwnershipRequests));
        remote.TransferOwnership(2002, 1);
        Engine.Step();
        Assert.Equal((2003, 1), remote.OwnershipRequests[1]);

        // The link's owner hands a newly linked view over, once, and grants requests for the link and its views.
        PVLink mine = Spawn("LR").GetComponent<PVLink>();
        GameObject view = RemoteSpawn("V");
        // Adding the same view twice leaves three linked objects, A, B and the new one, so a
        // duplicate is not added again.
        mine.AddLinkedObject(view);
        mine.AddLinkedObject(view);
        Assert.Equal(3, mine.linkedObjects.Count);
        Assert.Equal(1, remote.ViewOwners[2004]);
        remote.RequestOwnership(2004);
        remote.RequestOwnership(1001);
        Engine.Step();
        // Both the newly linked view and the link's own root, 1001, are granted to the requesting
        // remote, actor 2.
        Assert.Equal(new[] { 2, 2 }, new[] { remote.ViewOwners[2004], remote.ViewOwners[1001] });

        // A link owned elsewhere hands nothing over.
        RemoteSpawn("LR").GetComponent<PVLink>().AddLinkedObject(Spawn("V"));
        // The link's copy here is owned by the remote, so the locally spawned view, 1004 after the
        // first link's 1001–1003, stays with actor 1.
        Assert.Equal(1, remote.ViewOwners[1004]);
    }

    [Fact]
    public void OwnershipAndMasterClientEventsFireOnEnableAndAfterEachChange()
    {
        // Passing an empty callback makes the remote create the room, so the local client starts
        // as neither master nor owner of view 5.
        Room(() => { });
        int[] n = new int[4];
        Engine.Build(() =>
        {
            var go = new GameObject("O");
            go.AddComponent<BeamView>().ViewID = 5;
            var owner = go.AddComponent<OwnershipEvents>();
            owner.onIsMine.AddListener(() => n[0]++);
            owner.onIsNotMine.AddListener(() => n[1]++);
            var master = go.AddComponent<MasterClientEvents>();
            master.onIsMasterClient.AddListener(() => n[2]++);
            master.onIsNotMasterClient.AddListener(() => n[3]++);
        });
        // Order is isMine, isNotMine, isMaster, isNotMaster. On enable only the "not" events fire,
        // once each.
        Assert.Equal(new[] { 0, 1, 0, 1 }, n);
        remote.TransferOwnership(5, BeamNetwork.LocalPlayer.ActorNumber);
        Engine.Step();
        // The room's creator leaves, and the test expects the local client's onIsMasterClient to
        // fire once.
        remote.LeaveRoom();
        Engine.Step();
        Assert.Equal(new[] { 1, 1, 1, 1 }, n);
    }

    [Fact]
    public void NetworkUtilitiesResolveViewIdsAndPaths()
    {
        GameObject viewed = null, inner = null, hand = null;
        Engine.Build(() =>
        {
            viewed = new GameObject("Viewed");
            viewed.AddComponent<BeamView>().ViewID = 7;
            inner = Child(new GameObject("7"), "Inner");
            hand = new GameObject("Hand");
            hand.AddComponent<BeamViewReference>().beamView = viewed.GetComponent<BeamView>();
        });
        // A viewed object yields its ViewID, and an object with a BeamViewReference yields the
        // referenced view's ID. Any other object yields its absolute path, so Inner under an
        // object named "7" gives "/7/Inner".
        Assert.Equal(new[] { "7", "7", "/7/Inner" }, new[] { NetworkUtilities.GetID(viewed), NetworkUtilities.GetID(hand), NetworkUtilities.GetID(inner) });
        // The bare "7" resolves to the view with ID 7, not to the object named "7". Unknown IDs
        // and unknown paths give null.
        Assert.Same(viewed, NetworkUtilities.GetObjectFromID("7"));
        Assert.Same(inner, NetworkUtilities.GetObjectFromID("/7/Inner"));
        Assert.Null(NetworkUtilities.GetObjectFromID("8"));
        Assert.Null(NetworkUtilities.GetObjectFromID("/7/Outer"));
        Assert.Same(viewed, NetworkReference.FromString("7").FindObject());
        Assert.Same(inner, NetworkReference.FromTransform(inner.transform).FindObject());
    }
}

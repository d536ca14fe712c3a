/*
 * Checks an assortment of relay utilities, each against a small scene that static builders
 * assemble. Covered here are drone control and viewing, networked drone RPCs, the recent-projects
 * list, recursive colouring, EventTrigger helpers, behaviour-free coroutines, grid division,
 * trigger-based collision outlining and connection lines. Engine.Step and Engine.Run advance
 * frames so that component callbacks fire before the assertions run. Every instance gets its own
 * temporary folder, so the tests that need real directories do not clash. Dispose removes that
 * folder.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BeamNetworking;
using Unity.XRTools.Rendering;
using UniColliderInterpolator;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

public class UtilityTests : EngineTest
{
    /// <summary>
    /// Exposes the protected controlling flag and counts ReleaseControl calls, so tests can see
    /// which controllers were released.
    /// </summary>
    public class Ctl : RelayDroneController
    {
        public int released;
        public bool On => controlling;
        public override void ReleaseControl() { base.ReleaseControl(); released++; }
    }

    /// <summary>
    /// A GUID in the folder name keeps each test instance's folders apart. Folders creates
    /// subfolders under it.
    /// </summary>
    readonly string dir = Path.Combine(Path.GetTempPath(), "relay-" + Guid.NewGuid());

    public override void Dispose()
    {
        // The folder only exists if a test called Folders, so it is checked before the recursive
        // delete.
        if (Directory.Exists(dir)) Directory.Delete(dir, true);
    }

    /// <summary>
    /// Creates a MeshRenderer object, optionally parented and coloured. Renderers never given a
    /// colour read back as Color.clear.
    /// </summary>
    static Renderer R(string name, GameObject parent = null, Color? c = null)
    {
        var g = new GameObject(name);
        if (parent != null) g.transform.SetParent(parent.transform);
        var r = g.AddComponent<MeshRenderer>();
        if (c.HasValue) ColorSetter.SetColor(r, c.Value);
        return r;
    }

    static Color C(GameObject g) => ColorSetter.GetColor(g.GetComponent<Renderer>());

    /// <summary>
    /// The first controller is enabled and the second is disabled, so tests can check that only the
    /// enabled one takes control but both are released. The more callback lets a caller add
    /// networking components inside the same Build.
    /// </summary>
    static RelayDrone Drone(out Ctl on, out Ctl off, Action<GameObject> more = null)
    {
        RelayDrone d = null; Ctl a = null, b = null;
        Engine.Build(() =>
        {
            var g = new GameObject("Drone");
            d = g.AddComponent<RelayDrone>();
            d.droneColorIndicator = R("Col", g).gameObject;
            d.droneControllingIndicator = R("Ctl", g).gameObject;
            d.viewCamera = new GameObject("Cam").AddComponent<Camera>();
            // The camera and the on-screen controlling indicator start inactive, so the tests can
            // see the drone and the viewers switch them on.
            d.viewCamera.gameObject.SetActive(false);
            d.onScreenColorIndicator = new GameObject("S1").AddComponent<Image>();
            d.onScreenControllingIndicator = new GameObject("S2").AddComponent<Image>();
            d.onScreenControllingIndicator.gameObject.SetActive(false);
            a = g.AddComponent<Ctl>(); b = g.AddComponent<Ctl>();
            a.drone = b.drone = d; b.enabled = false;
            d.controllers.AddRange(new[] { a, b });
            more?.Invoke(g);
        });
        on = a; off = b;
        return d;
    }

    static DroneViewer Viewer(RelayDrone d)
    {
        var v = new GameObject("V").AddComponent<DroneViewer>();
        // The RawImage must exist before Initialize, because the test expects it to receive the
        // camera's target texture.
        v.rawImage = v.gameObject.AddComponent<RawImage>();
        v.Initialize(d);
        return v;
    }

    [Fact]
    public void DroneIsTakenReleasedAndViewed()
    {
        var d = Drone(out var on, out _);
        d.TakeControl();
        Assert.True(d.controlling && on.On && d.onScreenControllingIndicator.gameObject.activeSelf);
        // A locally controlled drone with no network component shows red, and a released drone
        // shows white.
        Assert.Equal(Color.red, C(d.droneControllingIndicator));
        d.ReleaseControl();
        Assert.False(d.controlling || on.On || d.onScreenControllingIndicator.gameObject.activeSelf);
        Assert.Equal(Color.white, C(d.droneControllingIndicator));

        var v = Viewer(d);
        Assert.True(d.viewCamera.gameObject.activeSelf);
        Assert.Same(d.viewCamera.targetTexture, v.rawImage.texture);
        // Enabling and disabling the viewer switches the drone camera along with it.
        v.enabled = false;
        Assert.False(d.viewCamera.gameObject.activeSelf);
        v.enabled = true;
        Assert.True(d.viewCamera.gameObject.activeSelf);
    }

    [Fact]
    public void DroneControlColourAndViewRules()
    {
        var d = Drone(out var on, out var off);
        // The first drone built here gets hue 0.85 and the next gets 0.7, so colours follow
        // creation order.
        Assert.Equal(Color.HSVToRGB(0.85f, 1, 1), C(d.droneColorIndicator));
        var d2 = Drone(out _, out _);
        Assert.Equal(Color.HSVToRGB(0.7f, 1, 1), d2.onScreenColorIndicator.color);

        var seen = new List<bool>();
        d.ControlTaken += () => seen.Add(d.controlling);
        d.TakeControl();
        // A second TakeControl while already controlling must not raise ControlTaken again. seen
        // records the flag as true when the event fired.
        d.TakeControl();
        Assert.Equal(new[] { true }, seen);
        Assert.True(on.On);
        Assert.False(off.On);
        d.ReleaseControl();
        // ReleaseControl reaches the disabled controller too, which counts one release.
        Assert.Equal(1, off.released);

        d.TakeControl();
        // Disabling the active controller is expected to release the drone.
        on.enabled = false;
        Assert.False(d.controlling);

        var v1 = Viewer(d);
        // Initializing v1 twice must not count it twice. Otherwise the camera would stay on after
        // v2 is disabled.
        v1.Initialize(d);
        var v2 = Viewer(d);
        v1.enabled = false;
        Assert.True(d.viewCamera.gameObject.activeSelf);
        v2.enabled = false;
        Assert.False(d.viewCamera.gameObject.activeSelf);
    }

    static RemotePlayer Remote(string nick, float[] tshirt)
    {
        var p = new RemotePlayer(nick);
        // The colour is set before connecting, so the player joins room R already carrying it.
        p.CustomProperties["tshirtColor"] = tshirt;
        p.Connect("127.0.0.1", 5055);
        p.JoinRoom("R");
        Engine.Run(2);
        return p;
    }

    [Fact]
    public void NetworkRelayDroneShowsTheControllersColourToAll()
    {
        RelayServer.Start("127.0.0.1", 5055);
        // The local player carries blue (0, 0, 1, 1). Remotes B and C carry green and white.
        BeamNetwork.SetPlayerCustomProperties(new Hashtable { { "tshirtColor", new float[] { 0, 0, 1, 1 } } });
        BeamNetwork.ConnectToMaster("127.0.0.1", 5055);
        Engine.Run(2);
        BeamNetwork.CreateRoom("R");
        Engine.Run(2);
        var b = Remote("B", new float[] { 0, 1, 0, 1 });
        NetworkRelayDrone n = null;
        var d = Drone(out _, out _, g =>
        {
            // A fixed view ID of 7 lets the remote players address RPCs to this drone.
            g.AddComponent<BeamView>().ViewID = 7;
            n = g.AddComponent<NetworkRelayDrone>();
            n.drone = g.GetComponent<RelayDrone>();
        });

        d.TakeControl();
        Assert.Equal(Color.blue, C(d.droneControllingIndicator));
        // Taking control locally shows the local blue and sends RPC_OnControlTaken with actor
        // number 1, the room creator.
        Assert.Equal((7, "RPC_OnControlTaken", 1), (b.ReceivedRpcs[0].viewID, b.ReceivedRpcs[0].method, (int)b.ReceivedRpcs[0].args[0]));
        d.ReleaseControl();
        Assert.Equal("RPC_OnControlReleased", b.ReceivedRpcs[1].method);

        // A remote take arrives as a buffered RPC carrying B's actor number. The drone then
        // records B as controller and shows B's green on both indicators.
        b.RPC(7, "RPC_OnControlTaken", RpcTarget.AllBuffered, b.ActorNumber);
        Engine.Step();
        Assert.True(d.controlling && d.onScreenControllingIndicator.gameObject.activeSelf);
        Assert.Equal(b.ActorNumber, n.controller);
        Assert.Equal(Color.green, C(d.droneControllingIndicator));
        Assert.Equal(Color.green, d.onScreenControllingIndicator.color);
        b.RPC(7, "RPC_OnControlReleased", RpcTarget.AllBuffered, b.ActorNumber);
        Engine.Step();
        Assert.False(d.controlling);
        // A controller value of -1 means nobody controls the drone.
        Assert.Equal(-1, n.controller);
        Assert.Equal(Color.white, C(d.droneControllingIndicator));

        var c = Remote("C", new float[] { 1, 1, 1, 1 });
        // C joins after the fact and still receives all four buffered RPCs in their original
        // order.
        Assert.Equal(new[] { "RPC_OnControlTaken", "RPC_OnControlReleased", "RPC_OnControlTaken", "RPC_OnControlReleased" },
            c.ReceivedRpcs.Select(r => r.method));
    }

    string[] Folders(params string[] names)
    {
        foreach (var n in names) Directory.CreateDirectory(Path.Combine(dir, n));
        // Returns full paths in argument order, so f[i] matches names[i].
        return names.Select(n => Path.Combine(dir, n)).ToArray();
    }

    static string[] Recents() => RecentProjectsManager.GetRecents().Select(p => p.projectFolder).ToArray();

    [Fact]
    public void RecentProjectsAreKeptNewestFirst()
    {
        var f = Folders("a", "b");
        RecentProjectsManager.AddProjectToRecents(new RelayProject(f[0]));
        RecentProjectsManager.AddProjectToRecents(new RelayProject(f[1]));
        Assert.Equal(new[] { f[1], f[0] }, Recents());
        // PlayerPrefs stores the list under "rcntprjcts" as the folders joined with "|", newest
        // first.
        Assert.Equal(f[1] + "|" + f[0], PlayerPrefs.GetString("rcntprjcts"));
    }

    [Fact]
    public void RecentProjectsMoveToFrontDropDuplicatesAndMissingFolders()
    {
        var f = Folders("a", "b");
        // Adding a, b, a yields [a, b]: re-adding moves a project to the front without duplicating
        // it.
        foreach (var i in new[] { 0, 1, 0 }) RecentProjectsManager.AddProjectToRecents(new RelayProject(f[i]));
        Assert.Equal(new[] { f[0], f[1] }, Recents());
        Directory.Delete(f[0]);
        // Reading the list drops a folder that no longer exists and rewrites the stored string to
        // match.
        Assert.Equal(new[] { f[1] }, Recents());
        Assert.Equal(f[1], PlayerPrefs.GetString("rcntprjcts"));
    }

    [Fact]
    public void ColorSetterColoursASubtreeAndRestoresBlocks()
    {
        var p = R("P", null, Color.blue).gameObject;
        // Mid has no colour and sits between P and A, so recursion has to pass through an
        // uncoloured level.
        var a = R("A", R("Mid", p).gameObject, Color.yellow).gameObject;
        var s = R("S", p).gameObject;
        var sc = R("SC", s).gameObject;
        // The blocks are snapshotted before recolouring so they can be restored afterwards.
        var blocks = p.GetPropertyBlocksRecursive();
        // Excluding S also skips its child SC, so both stay clear.
        p.SetColorRecursive(Color.red, new List<GameObject> { s });
        Assert.Equal(Color.red, C(p));
        Assert.Equal(Color.red, C(a));
        Assert.Equal(Color.clear, C(s));
        Assert.Equal(Color.clear, C(sc));
        p.SetPropertyBlocksRecursive(blocks);
        Assert.Equal(Color.blue, C(p));
        Assert.Equal(Color.yellow, C(a));
    }

    [Fact]
    public void ColorSetterKeepsAlphasAndLeavesClearAlone()
    {
        var p = R("P").gameObject;
        var a = R("A", p, new Color(0, 0, 1, 0.5f)).gameObject;
        var b = R("B", p, new Color(0, 1, 0, 0.2f)).gameObject;
        // With false, each renderer keeps its own alpha. A gets (1, 0, 0, 0.5), and P, which had
        // no colour, gets alpha 0.
        p.SetColorRecursive(Color.red, null, false);
        Assert.Equal(new Color(1, 0, 0, 0.5f), C(a));
        Assert.Equal(new Color(1, 0, 0, 0.2f), C(b));
        Assert.Equal(new Color(1, 0, 0, 0), C(p));
        ColorSetter.SetColor(p.GetComponent<Renderer>(), Color.clear);
        // SetAlphaRecursive leaves Color.clear renderers alone and sets the alpha on the others.
        p.SetAlphaRecursive(0.3f);
        Assert.Equal(Color.clear, C(p));
        Assert.Equal(new Color(1, 0, 0, 0.3f), C(b));
    }

    [Fact]
    public void EventTriggerListenersAreAddedAndRemoved()
    {
        var t = new GameObject("T").AddComponent<EventTrigger>();
        int n = 0;
        UnityAction<BaseEventData> f = _ => n++;
        t.AddListener(EventTriggerType.PointerClick, f);
        t.OnPointerClick(new PointerEventData(null));
        t.RemoveListener(EventTriggerType.PointerClick, f);
        t.OnPointerClick(new PointerEventData(null));
        // Only the click made before removal counted, so n is 1.
        Assert.Equal(1, n);
    }

    [Fact]
    public void EventTriggerReusesEntriesAndChecksArguments()
    {
        var t = new GameObject("T").AddComponent<EventTrigger>();
        int n = 0;
        UnityAction<BaseEventData> f = _ => n++, g = _ => n += 10;
        t.AddListener(EventTriggerType.PointerClick, f);
        t.AddListener(EventTriggerType.PointerClick, g);
        // Removing from Drag, which has no entry, must not add one, so a single PointerClick entry
        // holds both listeners.
        t.RemoveListener(EventTriggerType.Drag, f);
        Assert.Single(t.triggers);
        t.OnPointerClick(null);
        // Both listeners fire on one click: 1 + 10 = 11. A null event data is accepted.
        Assert.Equal(11, n);
        Assert.Throws<ArgumentNullException>(() => ((EventTrigger)null).AddListener(EventTriggerType.Drag, f));
        Assert.Throws<ArgumentNullException>(() => t.AddListener(EventTriggerType.Drag, null));
        Assert.Throws<ArgumentNullException>(() => t.RemoveListener(EventTriggerType.Drag, null));
        Assert.Throws<ArgumentNullException>(() => ((EventTrigger)null).RemoveAllListeners());
    }

    /// <summary>
    /// Adds 1 at once, then adds 2 after one yielded frame.
    /// </summary>
    static IEnumerator Steps(List<int> l)
    {
        l.Add(1);
        yield return null;
        l.Add(2);
    }

    [Fact]
    public void CoroutinesRunWithoutABehaviourOnARenewedRunner()
    {
        var l = new List<int>();
        Steps(l).RunCoroutine();
        // RunCoroutine runs up to the first yield immediately, and the rest runs on the next step.
        Assert.Equal(new[] { 1 }, l);
        Engine.Step();
        Assert.Equal(new[] { 1, 2 }, l);

        var old = GameObject.Find("[CoroutineRunner]");
        // Destroying the runner object forces the next RunCoroutine to create a new one.
        UnityEngine.Object.DestroyImmediate(old);
        Steps(l).RunCoroutine();
        Engine.Step();
        Assert.Equal(new[] { 1, 2, 1, 2 }, l);
        Assert.NotNull(GameObject.Find("[CoroutineRunner]"));
    }

    [Fact]
    public void BoundsDividerCoversTheBounds()
    {
        // Bounds from (0, 0, 0) to (3, 1, 0) with step 1 give points from min − 0.5 to max + 0.5.
        // That makes x −0.5..3.5 (5 points) and y −0.5..1.5 (3 points), while z has size 0 and
        // gives 1 point. The index is x·3 + y + z, so y varies fastest here: p[1] is the next y
        // and p[3] the next x.
        BoundsDivider.Divide(new Bounds(new Vector3(1.5f, 0.5f, 0), new Vector3(3, 1, 0)), 1, out var p, out int x, out int y, out int z);
        Assert.Equal((5, 3, 1), (x, y, z));
        Assert.Equal(15, p.Length);
        Assert.Equal(new Vector3(-0.5f, -0.5f, 0), p[0]);
        Assert.Equal(new Vector3(-0.5f, 0.5f, 0), p[1]);
        Assert.Equal(new Vector3(0.5f, -0.5f, 0), p[3]);
        Assert.Equal(new Vector3(3.5f, 1.5f, 0), p[14]);

        // A decimal edge: every counted point is visited, up to the plane x = -1.9.
        BoundsDivider.Divide(new Bounds(new Vector3(-2, 0, 0), new Vector3(0.1f, 0.1f, 0.1f)), 0.1f, out p, out x, out y, out z);
        Assert.Equal((3, 3, 3), (x, y, z));
        // Unwritten array slots would stay at zero, so finding no zero shows all 27 points were
        // filled.
        Assert.DoesNotContain(Vector3.zero, p);
        Near(new Vector3(-2.1f, -0.1f, -0.1f), p[0]);
        Near(new Vector3(-1.9f, 0.1f, 0.1f), p[26]);
    }

    static CollisionDetector Detector(float x, float width)
    {
        var g = new GameObject("D");
        g.transform.position = new Vector3(x, 0, 0);
        var box = g.AddComponent<BoxCollider>();
        box.isTrigger = true;
        box.size = new Vector3(width, 1, 1);
        return g.AddComponent<CollisionDetector>();
    }

    /// <summary>
    /// Child unit boxes sit at each x under one parent, so a detector can touch several colliders
    /// that belong to the same target.
    /// </summary>
    static CollisionDetection Target(out QuickOutlineHighlighter h, params float[] xs)
    {
        var g = new GameObject("T");
        h = g.AddComponent<QuickOutlineHighlighter>();
        foreach (float x in xs)
        {
            var c = new GameObject("C");
            c.transform.SetParent(g.transform);
            c.transform.position = new Vector3(x, 0, 0);
            c.AddComponent<BoxCollider>();
        }
        return g.AddComponent<CollisionDetection>();
    }

    [Fact]
    public void CollisionDetectionOutlinesWhileTouched()
    {
        Target(out var h, 0);
        // A detector of width 1 at x = 0 overlaps the child at the origin.
        var d = Detector(0, 1);
        Engine.Step();
        Assert.True(h.outlined);
        d.transform.position = new Vector3(5, 0, 0);
        Engine.Step();
        Assert.False(h.outlined);
    }

    [Fact]
    public void CollisionDetectionCountsEachDetectorOnceUntilItsLastColliderLeaves()
    {
        // The children are unit boxes at 0 and 3. d1 spans −0.5..3.5 and touches both, while d2
        // spans 2.5..3.5 and touches only the child at 3.
        var t = Target(out var h, 0, 3);
        var d1 = Detector(1.5f, 4);
        var d2 = Detector(3, 1);
        int enters = 0, exits = 0;
        d1.ComponentCollisionEnter += (s, e) => enters++;
        d1.ComponentCollisionExit += (s, e) => exits++;
        // Two frames let the trigger contacts register.
        Engine.Run(2);
        // d1 enters only once even though two colliders touch, and its per-target set holds both
        // colliders.
        Assert.Equal(1, enters);
        Assert.Equal(2, d1.collidingObjects[t].Count);
        Assert.Equal(new[] { d1, d2 }, t.collidingObjects);

        // At x = 0, d1 spans −2..2 and still touches the child at 0, so losing one collider is not
        // an exit.
        d1.transform.position = Vector3.zero;
        Engine.Step();
        Assert.Equal(0, exits);
        d1.transform.position = new Vector3(9, 0, 0);
        Engine.Step();
        Assert.Equal(1, exits);
        // The outline stays on while d2 still touches the target.
        Assert.True(h.outlined);
        d2.transform.position = new Vector3(-9, 0, 0);
        Engine.Step();
        Assert.False(h.outlined);
    }

    static ConnectionLine Line(out LineRenderer lr, out XRLineRenderer xr)
    {
        var l = new GameObject("L").AddComponent<ConnectionLine>();
        l.point1 = new GameObject("P1");
        l.point2 = new GameObject("P2");
        l.point2.transform.position = new Vector3(2, 0, 0);
        // With the points at 0 and 2 and an offset of 0.5, the line should run from 0.5 to 1.5.
        l.offset = 0.5f;
        l.width = 0.1f;
        l.lineRenderer = lr = new GameObject("LR").AddComponent<LineRenderer>();
        l.XRLineRenderer = xr = new GameObject("XR").AddComponent<XRLineRenderer>();
        l.lineGameObject = new GameObject("LG");
        return l;
    }

    /// <summary>
    /// Compares positions within 1e-4 to absorb float error from the transforms.
    /// </summary>
    static void Near(Vector3 e, Vector3 a) => Assert.True(Vector3.Distance(e, a) < 1e-4f, $"{e} != {a}");

    [Fact]
    public void ConnectionLineSpansThePointsLessTheOffset()
    {
        var l = Line(out var lr, out var xr);
        Engine.Step();
        Near(new Vector3(0.5f, 0, 0), lr.GetPosition(0));
        Near(new Vector3(1.5f, 0, 0), xr.GetPosition(1));
        Assert.Equal(0.1f, lr.startWidth);
        Assert.Equal(0.1f, xr.widthEnd);
        var lg = l.lineGameObject.transform;
        // The line object sits at the midpoint (1, 0, 0), faces along the line, and is scaled
        // (width, width, length). The length is 2 − 2·0.5 = 1.
        Near(new Vector3(1, 0, 0), lg.position);
        Near(Vector3.right, lg.rotation * Vector3.forward);
        Near(new Vector3(0.1f, 0.1f, 1), lg.lossyScale);
    }

    [Fact]
    public void ConnectionLineSkipsMissingOrOffRenderersAndKeepsRotationForOnePoint()
    {
        var l = Line(out var lr, out var xr);
        Engine.Step();
        // When the points coincide there is no direction, so the rotation from the previous frame
        // is expected to remain.
        l.point2.transform.position = Vector3.zero;
        Engine.Step();
        var lg = l.lineGameObject.transform;
        Near(Vector3.zero, lg.position);
        Near(Vector3.right, lg.rotation * Vector3.forward);
        Near(Vector3.zero, xr.GetPosition(1));

        // With the line renderer disabled, the XR renderer gone and the line object inactive, an
        // update must touch none of them and log no error.
        lr.enabled = false;
        l.XRLineRenderer = null;
        l.lineGameObject.SetActive(false);
        l.point2.transform.position = new Vector3(0, 4, 0);
        Engine.Step();
        Near(Vector3.zero, lr.GetPosition(1));
        Near(Vector3.zero, lg.position);
        Assert.DoesNotContain(Engine.Logs, s => s.StartsWith("Error"));
    }
}

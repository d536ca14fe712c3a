/*
 * Tests for the transform tools that move, turn and scale a TransformableObject. Rig builds the
 * object, a manager holding every tool (each with handle grips), a manual-input menu, and a
 * controller that selects the object. Grab, Drag and Release drive the handles by moving the
 * controller, and Near and Pose check the resulting pose within small tolerances. Helpers read the
 * fields Rig sets, so each test except the hierarchy test calls Rig first. The covered areas are
 * tool switching, pause and toggle, undo and redo, each tool's effect, world-space moves on turned
 * and nested objects, handle colours and deltas, typed input, and hierarchy drag and drop.
 */
using System.Collections.Generic;
using TMPro;
using TransformableObjects;
using UnityEngine;
using UnityEngine.EventSystems;
using VRTK;
using Xunit;

public class TransformToolTests : EngineTest
{
    /// <summary>
    /// The standard handle type, used by every tool except scale.
    /// </summary>
    static readonly System.Type S = typeof(TransformTools_Handles_Standard);
    TransformableObject obj;
    TransformToolsManager mgr;
    GameObject hand;
    TransformTool_Base tr, ro, st, sc, og, mi;
    TransformTool_Toolset ts;
    TransformTool_Toolset_Voodoo vd;

    /// <summary>
    /// SetParent with false keeps the local values, so a new child sits at its parent's local
    /// origin. A null parent leaves the object at the scene root.
    /// </summary>
    static GameObject Go(string name, Transform parent, params System.Type[] types)
    {
        GameObject g = new GameObject(name, types);
        g.transform.SetParent(parent, false);
        return g;
    }

    // An inactive tool with one handle (and grabbable grip) per handle type.
    static T Tool<T>(Transform parent, params System.Type[] handles) where T : TransformTool_Base
    {
        T t = Go(typeof(T).Name, parent, typeof(T)).GetComponent<T>();
        foreach (System.Type h in handles)
        {
            GameObject g = Go(h.Name, t.transform, h);
            // The grip is what the controller touches and grabs. Its renderer gets the handle
            // colours, and its collider is switched with grabbability.
            Go("Grip", g.transform, typeof(VRTK_InteractableObject), typeof(MeshRenderer), typeof(BoxCollider));
            t.handles.Add(g.GetComponent<TransformTools_Handles_Base>());
        }
        // Tools start inactive, so only the manager's activation makes one visible.
        t.gameObject.SetActive(false);
        return t;
    }

    // An object at (1,2,3), scale 2, with a child, every tool and a controller that selects it.
    void Rig()
    {
        Engine.Build(() =>
        {
            obj = Go("Obj", null, typeof(TransformableObject)).GetComponent<TransformableObject>();
            obj.transform.position = new Vector3(1, 2, 3);
            obj.transform.localScale = 2 * Vector3.one;
            Go("Kid", obj.transform).transform.localPosition = Vector3.forward;
            mgr = Go("Tools", obj.transform, typeof(TransformToolsManager)).GetComponent<TransformToolsManager>();
            Transform h = mgr.toolsHolder = Go("Holder", mgr.transform).transform;
            tr = Tool<TransformTool_Translate>(h, S);
            ro = Tool<TransformTool_Rotate>(h, S);
            st = Tool<TransformTool_Standard>(h, S);
            // The scale tool has an axis handle at index 0 and a centre handle at index 1, the
            // order the handle test relies on.
            sc = Tool<TransformTool_Scale>(h, typeof(TransformTools_Handles_Scale_Axis), typeof(TransformTools_Handles_Scale_Center));
            og = Tool<TransformTool_Origin>(h, S);
            ts = Tool<TransformTool_Toolset>(h);
            // The toolset's member tools are children of the toolset, so its activation and theirs
            // are tested together.
            ts.toolset = new List<TransformTool_Base> { Tool<TransformTool_Translate>(ts.transform, S), Tool<TransformTool_Rotate>(ts.transform, S) };
            vd = Tool<TransformTool_Toolset_Voodoo>(h);
            vd.voodooDoll = Go("Doll", vd.transform, typeof(VoodooDoll), typeof(CustomFollow)).GetComponent<VoodooDoll>();
            // The voodoo doll's doll transform is the copy that the test later moves directly.
            vd.voodooDoll.doll = Go("Mini", vd.voodooDoll.transform).transform;
            vd.toolset = new List<TransformTool_Base> { Tool<TransformTool_Translate>(vd.transform, S) };
            mi = Tool<TransformTool_ManualInput>(h);
            ManualInputMenuManager menu = Go("Menu", mi.transform, typeof(ManualInputMenuManager)).GetComponent<ManualInputMenuManager>();
            menu.originVisualizer = Go("Origin", menu.transform, typeof(CustomFollow));
            // This gives fields at paths such as "Position/X" or "Scale/Z" under Menu, which F
            // looks up by those names.
            foreach (string kind in new[] { "Position", "Rotation", "Scale" })
            {
                Transform group = Go(kind, menu.transform).transform;
                foreach (string axis in new[] { "X", "Y", "Z" })
                {
                    Go(axis, group, typeof(ManualInputMenu_InputField), typeof(TMP_InputField));
                }
            }
            // The All field drives the three scale fields together.
            ManualInputMenu_InputField_Multiple all = Go("All", menu.transform, typeof(ManualInputMenu_InputField_Multiple), typeof(TMP_InputField)).GetComponent<ManualInputMenu_InputField_Multiple>();
            all.fields.AddRange(new[] { F("Scale/X"), F("Scale/Y"), F("Scale/Z") });
            mgr.allTools.AddRange(new[] { tr, ro, st, sc, og, ts, vd, mi });
            // The starting tool is what selection activates, as the first test checks.
            mgr.startingTool = tr;
            hand = Go("Hand", null, typeof(VRTK_InteractTouch), typeof(VRTK_InteractGrab), typeof(InteractTransform));
        });
        // Selection comes after Build and is followed by a step, so the manager has started before
        // it reacts to the select.
        hand.GetComponent<InteractTransform>().ForceSelect(obj.gameObject);
        Engine.Step();
    }

    /// <summary>
    /// e.g. F("Scale/Z") finds the TMP_InputField at Menu/Scale/Z under the manual-input tool.
    /// </summary>
    TMP_InputField F(string path) => mi.transform.Find("Menu/" + path).GetComponent<TMP_InputField>();

    // The controller grabs the handle where its grip is, moves by `by`, turns by `yaw` and holds.
    void Grab(TransformTools_Handles_Base h, Vector3 by, float yaw = 0)
    {
        // The hand starts at the grip with no rotation, so the whole move is measured from the
        // grab. Yaw is then set outright rather than added.
        hand.transform.position = h.handleObject.position;
        hand.transform.rotation = Quaternion.identity;
        hand.GetComponent<VRTK_InteractTouch>().ForceTouch(h.handleObject.gameObject);
        hand.GetComponent<VRTK_InteractGrab>().AttemptGrab();
        hand.transform.position += by;
        hand.transform.rotation = Quaternion.Euler(0, yaw, 0);
        // Two frames let the tool apply the held move before the caller asserts.
        Engine.Run(2);
    }

    void Release()
    {
        hand.GetComponent<VRTK_InteractGrab>().ForceRelease();
        Engine.Step();
    }

    void Drag(TransformTools_Handles_Base h, Vector3 by, float yaw = 0)
    {
        Grab(h, by, yaw);
        Release();
    }

    static void Near(Vector3 expected, Vector3 actual)
    {
        // Distances are compared within 0.001 so that float error from the tools' math passes.
        Assert.True(Vector3.Distance(expected, actual) < 0.001f, expected + " != " + actual);
    }

    void Pose(Vector3 position, float yaw, Vector3 scale)
    {
        Near(position, obj.transform.position);
        // Only turns about Y are checked, within 0.1°, against the given yaw. Scale is compared as
        // localScale.
        Assert.True(Quaternion.Angle(Quaternion.Euler(0, yaw, 0), obj.transform.rotation) < 0.1f, obj.transform.eulerAngles.ToString());
        Near(scale, obj.transform.localScale);
    }

    /// <summary>
    /// P and Two are the object's starting position and scale from Rig. X is a 0.3 step along world
    /// X.
    /// </summary>
    static readonly Vector3 P = new Vector3(1, 2, 3), X = new Vector3(0.3f, 0, 0), Two = 2 * Vector3.one;

    [Fact]
    public void SelectingActivatesTheStartingToolBesideTheObject()
    {
        Rig();

        Assert.True(tr.gameObject.activeSelf);
        // While a tool is shown, the holder is unparented and placed at the object. Its unit lossy
        // scale shows the tools are not scaled with the object's scale of 2.
        Assert.Null(mgr.toolsHolder.parent);
        Near(P, tr.transform.position);
        Near(Vector3.one, tr.transform.lossyScale);

        hand.GetComponent<InteractTransform>().ForceUnselect();

        Assert.False(tr.gameObject.activeSelf);
        Assert.Null(mgr.currentTool);
        // After unselecting, the holder is back under the manager and no tool is current.
        Assert.Same(mgr.transform, mgr.toolsHolder.parent);
    }

    [Fact]
    public void ManagerSwitchesPausesResumesAndToggles()
    {
        Rig();
        int activated = 0;
        mgr.TransformToolsActivated += e => activated++;

        mgr.ActivateTransformTool(tr);
        // Activating the tool that is already current raises no event.
        Assert.Equal(0, activated);
        mgr.ActivateTransformTool(ro);
        // Deactivating a tool that is not current leaves the current one alone.
        mgr.DeactivateTransformTool(tr);
        Assert.Equal(1, activated);
        Assert.Same(ro, mgr.currentTool);
        Assert.False(tr.gameObject.activeSelf);

        mgr.Pause();
        Assert.Null(mgr.currentTool);
        Assert.False(ro.gameObject.activeSelf);
        mgr.Resume();
        Assert.Same(ro, mgr.currentTool);

        mgr.Pause();
        // A tool activated while paused becomes current. The second Pause and the Resume both keep
        // it current.
        mgr.ActivateTransformTool(tr);
        mgr.Pause();
        Assert.Same(tr, mgr.currentTool);
        mgr.Resume();
        Assert.Same(tr, mgr.currentTool);
        mgr.DeactivateTransformTool(tr);
        mgr.Resume();
        // Deactivating the current tool while paused means Resume has nothing to restore.
        Assert.Null(mgr.currentTool);

        mgr.ActivateTransformTool(ro);
        mgr.Toggleable = false;
        // With Toggleable off the tool is hidden but stays current, and turning it back on shows
        // it again.
        Assert.False(ro.gameObject.activeSelf);
        Assert.Same(ro, mgr.currentTool);
        mgr.Toggleable = true;
        Assert.True(ro.gameObject.activeSelf);
    }

    [Fact]
    public void UndoAndRedoRestoreAndRepeatEachToolsChangeOnlyWhileSelectedAndToggleable()
    {
        Rig();
        Transform kid = obj.transform.Find("Kid");
        TransformData after = null;
        // Each pass drags one tool's handle 0.3 along X with a 90° yaw. The toolset is driven
        // through its rotate member, toolset[1].
        foreach (var (tool, handle) in new[] { (tr, tr.handles[0]), (ro, ro.handles[0]), (sc, sc.handles[0]), (og, og.handles[0]), ((TransformTool_Base)ts, ts.toolset[1].handles[0]) })
        {
            mgr.ActivateTransformTool(tool);
            Engine.Step();
            TransformData before = new TransformData(obj.transform);
            Vector3 kidAt = kid.position;
            Drag(handle, X, 90);
            after = new TransformData(obj.transform);

            mgr.Undo();
            Pose(before.position, before.rotation.eulerAngles.y, before.scale);
            // Undo also puts the child back at its world position, so undo restores the whole
            // hierarchy and not only the object's own values.
            Near(kidAt, kid.position);
            mgr.Redo();
            Pose(after.position, after.rotation.eulerAngles.y, after.scale);
        }

        mgr.Toggleable = false;
        // Undo does nothing while the tools are not toggleable, and nothing while the object is
        // unselected. Both checks are covered by the single pose assert below.
        mgr.Undo();
        mgr.Toggleable = true;
        hand.GetComponent<InteractTransform>().ForceUnselect();
        mgr.Undo();
        Pose(after.position, after.rotation.eulerAngles.y, after.scale);
        hand.GetComponent<InteractTransform>().ForceSelect(obj.gameObject);
        // Selecting again starts with an empty history.
        Assert.False(mgr.CanUndo());

        // Enabled while the object is already selected: the tools come with a history.
        hand.GetComponent<InteractTransform>().ForceUnselect();
        mgr.enabled = false;
        hand.GetComponent<InteractTransform>().ForceSelect(obj.gameObject);
        mgr.enabled = true;
        Engine.Step();
        Drag(tr.handles[0], X);
        mgr.Undo();
        // Undo returns to the pose of the earlier loop, so history was still recorded for a
        // selection made while the manager was disabled.
        Pose(after.position, after.rotation.eulerAngles.y, after.scale);
    }

    [Fact]
    public void EachToolChangesTheObjectByItsRule()
    {
        Rig();
        Drag(tr.handles[0], X);
        Pose(P + X, 0, Two);

        mgr.ActivateTransformTool(ro);
        Drag(ro.handles[0], Vector3.zero, 90);
        Pose(P + X, 90, Two);
        // Rotation is reset by hand after each turning tool so that the next Pose can expect yaw
        // 0.
        obj.transform.rotation = Quaternion.identity;

        mgr.ActivateTransformTool(st);
        Drag(st.handles[0], X, 90);
        // Without followRotation the standard tool moves the object but ignores the 90° yaw.
        Pose(P + 2 * X, 0, Two);
        ((TransformTool_Standard)st).followRotation = true;
        Drag(st.handles[0], X, 90);
        Pose(P + 3 * X, 90, Two);
        obj.transform.rotation = Quaternion.identity;

        mgr.ActivateTransformTool(sc);
        Drag(sc.handles[0], X);
        // With scale 2, a 0.3 drag on the X axis handle gives an X scale of 4. Y and Z keep 2.
        Pose(P + 3 * X, 0, new Vector3(4, 2, 2));
        obj.transform.localScale = Two;

        mgr.ActivateTransformTool(og);
        Transform kid = obj.transform.Find("Kid");
        Vector3 kidAt = kid.position;
        Grab(og.handles[0], X);
        // While held, the origin tool does not move the object. On release it moves by X while the
        // child keeps its world position.
        Near(P + 3 * X, obj.transform.position);
        Release();
        Near(P + 4 * X, obj.transform.position);
        Near(kidAt, kid.position);

        mgr.ActivateTransformTool(ts);
        Grab(ts.toolset[0].handles[0], X);
        // Grabbing one member of the toolset hides the other members until release.
        Assert.False(ts.toolset[1].gameObject.activeSelf);
        Release();
        Assert.True(ts.toolset[1].gameObject.activeSelf);
        Near(P + 5 * X, obj.transform.position);

        mgr.ActivateTransformTool(vd);
        Grab(vd.toolset[0].handles[0], X);
        Near(P + 6 * X, obj.transform.position);
        Release();
        vd.voodooDoll.doll.position += X;
        Engine.Step();
        // After release, moving the doll by hand no longer moves the object.
        Near(P + 6 * X, obj.transform.position);

        mgr.ActivateTransformTool(mi);
        Engine.Step();
        F("Position/X").Type("1+4");
        // The typed text is evaluated as an expression, so "1+4" sets X to 5.
        Assert.Equal(5f, obj.transform.position.x, 4);
        F("All").Type("3");
        Pose(new Vector3(5, 2, 3), 0, 3 * Vector3.one);
        mgr.Undo();
        Pose(new Vector3(5, 2, 3), 0, Two);
        // Undo reverses the typed inputs in reverse order, first the scale, then the position back
        // to P + 6X.
        mgr.Undo();
        Near(P + 6 * X, obj.transform.position);
    }

    [Fact]
    public void ToolsTakeTheHandsWorldMoveOnTurnedAndNestedObjectsAndHoldStill()
    {
        Rig();
        Vector3 left = new Vector3(-0.25f, 0, 0);
        mgr.ActivateTransformTool(ts);
        Grab(ts.toolset[0].handles[0], left);
        for (int i = 0; i < 3; i++)
        {
            Engine.Step();
            // Over several held frames the object stays at one offset from the grab, so the move
            // does not add up each frame.
            Near(P + left, obj.transform.position);
        }
        Release();

        obj.transform.position = P;
        obj.transform.rotation = Quaternion.Euler(0, 60, 0);
        mgr.ActivateTransformTool(tr);
        Engine.Step();
        Drag(tr.handles[0], X);
        // On an object turned by 60°, a world-X drag moves it along world X and keeps the turn.
        Pose(P + X, 60, Two);
        mgr.ActivateTransformTool(sc);
        Engine.Step();
        Drag(sc.handles[0], 0.15f * obj.transform.right);
        // A 0.15 drag along the object's turned right axis raises its X scale from 2 to 3.
        Pose(P + X, 60, new Vector3(3, 2, 2));

        Transform parent = new GameObject("Parent").transform;
        parent.localScale = Two;
        obj.transform.SetParent(parent);
        obj.transform.rotation = Quaternion.identity;
        mgr.ActivateTransformTool(tr);
        Engine.Step();
        Drag(tr.handles[0], X);
        // Under a parent scaled by 2, the object still moves by the hand's world move, not twice
        // it. Undo returns it.
        Near(P + 2 * X, obj.transform.position);
        mgr.Undo();
        Near(P + X, obj.transform.position);
    }

    [Fact]
    public void HandlesGiveDeltasOnlyWhileGrabbedColourAndDrawLines()
    {
        Rig();
        TransformTools_Handles_Base h = tr.handles[0], center = sc.handles[1];
        Renderer grip = h.handleObject.GetComponent<Renderer>();
        hand.GetComponent<VRTK_InteractTouch>().ForceTouch(grip.gameObject);
        // Touching the grip shows touchColor. Stopping the touch leaves a visible colour.
        Assert.Equal(h.touchColor, ColorSetter.GetColor(grip));
        hand.GetComponent<VRTK_InteractTouch>().ForceStopTouching();
        Assert.NotEqual(Color.clear, ColorSetter.GetColor(grip));
        h.SetHandleGrabbable(false);
        Assert.Equal(Color.grey, ColorSetter.GetColor(grip));
        Assert.False(grip.GetComponent<Collider>().enabled);
        h.SetHandleGrabbable(true);
        // Ungrabbable shows grey with the collider off. Making it grabbable again turns the
        // collider back on and, as checked here, leaves grey. After defaultColor changes, the grip
        // shows blue.
        Assert.Equal(Color.grey, ColorSetter.GetColor(grip));
        Assert.True(grip.GetComponent<Collider>().enabled);
        h.defaultColor = Color.blue;
        h.SetHandleGrabbable(true);
        Assert.Equal(Color.blue, ColorSetter.GetColor(grip));

        // A handle gives no delta unless it is grabbed.
        Assert.Null(h.GetDelta());
        Grab(h, X);
        Near(X, h.GetDelta().position);
        Release();
        Assert.Null(h.GetDelta());

        mgr.ActivateTransformTool(sc);
        Assert.Null(center.GetDelta());
        Grab(center, X);
        // The centre scale handle turns a 0.3 move along X into 0.3 on every axis, a uniform
        // scale.
        Near(0.3f * Vector3.one, center.GetDelta().position);
        Release();

        mgr.ActivateTransformTool(tr);
        HandleLineObject line = null;
        Engine.Build(() =>
        {
            line = Go("Line", null, typeof(HandleLineObject)).GetComponent<HandleLineObject>();
            line.handle = h;
            line.endpoint = Go("End", null);
        });
        line.endpoint.transform.position = obj.transform.position + 2 * Vector3.right;
        tr.transform.localScale = 0.5f * Vector3.one;
        Engine.Step();
        // With the endpoint 2 units to the right and the tool scaled 0.5, the test expects the
        // line at the midpoint and a Y scale of 4.
        Near(obj.transform.position + Vector3.right, line.transform.position);
        Assert.Equal(4f, line.transform.localScale.y, 3);
    }

    [Fact]
    public void ManualInputFieldsShowAndSetTheirAxisAndMultipleRestoresOnFailure()
    {
        Rig();
        mgr.ActivateTransformTool(mi);
        Engine.Step();
        ManualInputMenu_InputField field = F("Position/Y").GetComponent<ManualInputMenu_InputField>();
        Assert.Equal(ValueType.Position, field.valueType);
        Assert.Equal(Axis.Y, field.axis);
        // Fields show the current value on activation, e.g. the starting scale of 2 as "2".
        Assert.Equal("2", F("Scale/Z").text);

        int changed = 0;
        field.ValueChanged += () => changed++;
        List<float> seen = new List<float>();
        F("Position/Y").onValueChanged.AddListener(t => seen.Add(obj.transform.localPosition.y));
        F("Position/Y").Type("2*3");
        // Three listener calls for three typed characters: "2" gives 2, "2*" gives 0, and "2*3"
        // gives 6. ValueChanged fires once.
        Assert.Equal(new[] { 2f, 0f, 6f }, seen);
        Assert.Equal(1, changed);
        F("Rotation/Y").Type("-90");
        Assert.Equal(obj.transform.localEulerAngles.y.ToString(), F("Rotation/Y").text);
        // The field shows the angle the object reports back, not the typed "-90".
        Assert.NotEqual("-90", F("Rotation/Y").text);

        F("All").Type("3");
        F("All").Type("5*");
        // "5*" fails to evaluate, so every scale field returns to "3" and the scale stays 3.
        Assert.Equal("3", F("Scale/Y").text);
        Near(3 * Vector3.one, obj.transform.localScale);
    }

    [Fact]
    public void HierarchyListNestsRowsAndADropReparentsObjectAndRow()
    {
        TransformableObject a = null, b = null, c = null;
        ListManager_TransformableHierarchy list = null;
        GameObject row = Engine.CreatePrefab("Row");
        // Each row has a draggable name and its own hierarchy list, so rows can nest rows for
        // deeper children.
        row.AddComponent<ListItem_TransformableHierarchy>().nameText = Go("Name", row.transform, typeof(TextMeshProUGUI), typeof(UIDraggableItem)).GetComponent<TextMeshProUGUI>();
        ListManager_TransformableHierarchy sub = row.AddComponent<ListManager_TransformableHierarchy>();
        // The sub-list uses the same row prefab, so nesting repeats at every level.
        sub.listItemParent = Go("Content", row.transform).transform;
        sub.listItemPrefab = row;
        Engine.Build(() =>
        {
            a = Go("A", null, typeof(TransformableObject)).GetComponent<TransformableObject>();
            b = Go("B", a.transform, typeof(TransformableObject)).GetComponent<TransformableObject>();
            c = Go("C", a.transform, typeof(TransformableObject)).GetComponent<TransformableObject>();
            Go("D", b.transform, typeof(TransformableObject));
            list = Go("List", null, typeof(ListManager_TransformableHierarchy)).GetComponent<ListManager_TransformableHierarchy>();
            list.listItemParent = Go("Content", list.transform).transform;
            list.listItemPrefab = row;
        });
        list.TransformableObject = a;
        Engine.Step();

        Transform rowB = list.listItemParent.GetChild(0), rowC = list.listItemParent.GetChild(1);
        Assert.Equal(2, list.listItemParent.childCount);
        Assert.Equal("B", rowB.Find("Name").GetComponent<TextMeshProUGUI>().text);
        Assert.Equal("C", rowC.Find("Name").GetComponent<TextMeshProUGUI>().text);
        // Only A's direct children, B and C, get top-level rows. D appears inside B's row.
        Assert.Equal("D", rowB.Find("Content").GetChild(0).Find("Name").GetComponent<TextMeshProUGUI>().text);

        // Ending C's drag over B's name drops C onto B.
        rowC.GetComponentInChildren<UIDraggableItem>().OnEndDrag(new PointerEventData(null) { pointerCurrentRaycast = new RaycastResult { gameObject = rowB.Find("Name").gameObject } });
        Assert.Same(b.transform, c.transform.parent);
        Assert.Contains(c, b.children);
        // The drop reparents C under B, adds C to b.children, and moves C's row into B's Content.
        Assert.Same(rowB.Find("Content"), rowC.parent);
    }
}

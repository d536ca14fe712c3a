using System.Collections.Generic;
using TMPro;
using TransformableObjects;
using UnityEngine;
using UnityEngine.EventSystems;
using VRTK;
using Xunit;

public class TransformToolTests : EngineTest
{
    static readonly System.Type S = typeof(TransformTools_Handles_Standard);
    TransformableObject obj;
    TransformToolsManager mgr;
    GameObject hand;
    TransformTool_Base tr, ro, st, sc, og, mi;
    TransformTool_Toolset ts;
    TransformTool_Toolset_Voodoo vd;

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
            Go("Grip", g.transform, typeof(VRTK_InteractableObject), typeof(MeshRenderer), typeof(BoxCollider));
            t.handles.Add(g.GetComponent<TransformTools_Handles_Base>());
        }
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
            sc = Tool<TransformTool_Scale>(h, typeof(TransformTools_Handles_Scale_Axis), typeof(TransformTools_Handles_Scale_Center));
            og = Tool<TransformTool_Origin>(h, S);
            ts = Tool<TransformTool_Toolset>(h);
            ts.toolset = new List<TransformTool_Base> { Tool<TransformTool_Translate>(ts.transform, S), Tool<TransformTool_Rotate>(ts.transform, S) };
            vd = Tool<TransformTool_Toolset_Voodoo>(h);
            vd.voodooDoll = Go("Doll", vd.transform, typeof(VoodooDoll), typeof(CustomFollow)).GetComponent<VoodooDoll>();
            vd.voodooDoll.doll = Go("Mini", vd.voodooDoll.transform).transform;
            vd.toolset = new List<TransformTool_Base> { Tool<TransformTool_Translate>(vd.transform, S) };
            mi = Tool<TransformTool_ManualInput>(h);
            ManualInputMenuManager menu = Go("Menu", mi.transform, typeof(ManualInputMenuManager)).GetComponent<ManualInputMenuManager>();
            menu.originVisualizer = Go("Origin", menu.transform, typeof(CustomFollow));
            foreach (string kind in new[] { "Position", "Rotation", "Scale" })
            {
                Transform group = Go(kind, menu.transform).transform;
                foreach (string axis in new[] { "X", "Y", "Z" })
                {
                    Go(axis, group, typeof(ManualInputMenu_InputField), typeof(TMP_InputField));
                }
            }
            ManualInputMenu_InputField_Multiple all = Go("All", menu.transform, typeof(ManualInputMenu_InputField_Multiple), typeof(TMP_InputField)).GetComponent<ManualInputMenu_InputField_Multiple>();
            all.fields.AddRange(new[] { F("Scale/X"), F("Scale/Y"), F("Scale/Z") });
            mgr.allTools.AddRange(new[] { tr, ro, st, sc, og, ts, vd, mi });
            mgr.startingTool = tr;
            hand = Go("Hand", null, typeof(VRTK_InteractTouch), typeof(VRTK_InteractGrab), typeof(InteractTransform));
        });
        hand.GetComponent<InteractTransform>().ForceSelect(obj.gameObject);
        Engine.Step();
    }

    TMP_InputField F(string path) => mi.transform.Find("Menu/" + path).GetComponent<TMP_InputField>();

    // The controller grabs the handle where its grip is, moves by `by`, turns by `yaw` and holds.
    void Grab(TransformTools_Handles_Base h, Vector3 by, float yaw = 0)
    {
        hand.transform.position = h.handleObject.position;
        hand.transform.rotation = Quaternion.identity;
        hand.GetComponent<VRTK_InteractTouch>().ForceTouch(h.handleObject.gameObject);
        hand.GetComponent<VRTK_InteractGrab>().AttemptGrab();
        hand.transform.position += by;
        hand.transform.rotation = Quaternion.Euler(0, yaw, 0);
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
        Assert.True(Vector3.Distance(expected, actual) < 0.001f, expected + " != " + actual);
    }

    void Pose(Vector3 position, float yaw, Vector3 scale)
    {
        Near(position, obj.transform.position);
        Assert.True(Quaternion.Angle(Quaternion.Euler(0, yaw, 0), obj.transform.rotation) < 0.1f, obj.transform.eulerAngles.ToString());
        Near(scale, obj.transform.localScale);
    }

    static readonly Vector3 P = new Vector3(1, 2, 3), X = new Vector3(0.3f, 0, 0), Two = 2 * Vector3.one;

    [Fact]
    public void SelectingActivatesTheStartingToolBesideTheObject()
    {
        Rig();

        Assert.True(tr.gameObject.activeSelf);
        Assert.Null(mgr.toolsHolder.parent);
        Near(P, tr.transform.position);
        Near(Vector3.one, tr.transform.lossyScale);

        hand.GetComponent<InteractTransform>().ForceUnselect();

        Assert.False(tr.gameObject.activeSelf);
        Assert.Null(mgr.currentTool);
        Assert.Same(mgr.transform, mgr.toolsHolder.parent);
    }

    [Fact]
    public void ManagerSwitchesPausesResumesAndToggles()
    {
        Rig();
        int activated = 0;
        mgr.TransformToolsActivated += e => activated++;

        mgr.ActivateTransformTool(tr);
        Assert.Equal(0, activated);
        mgr.ActivateTransformTool(ro);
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
        mgr.ActivateTransformTool(tr);
        mgr.Pause();
        Assert.Same(tr, mgr.currentTool);
        mgr.Resume();
        Assert.Same(tr, mgr.currentTool);
        mgr.DeactivateTransformTool(tr);
        mgr.Resume();
        Assert.Null(mgr.currentTool);

        mgr.ActivateTransformTool(ro);
        mgr.Toggleable = false;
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
            Near(kidAt, kid.position);
            mgr.Redo();
            Pose(after.position, after.rotation.eulerAngles.y, after.scale);
        }

        mgr.Toggleable = false;
        mgr.Undo();
        mgr.Toggleable = true;
        hand.GetComponent<InteractTransform>().ForceUnselect();
        mgr.Undo();
        Pose(after.position, after.rotation.eulerAngles.y, after.scale);
        hand.GetComponent<InteractTransform>().ForceSelect(obj.gameObject);
        Assert.False(mgr.CanUndo());
    }
}

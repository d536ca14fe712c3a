/*
 * Checks the VRTK-based interface layer in the engine harness, which covers UI item placement and
 * focus, canvas raycasting, pointers, controller listeners, radial menus, desktop player hints and
 * zoom, pausing and helper utilities. Workspace builds the example scene and caches the SDK
 * manager, UI manager, controller aliases and desktop input, so tests that read those fields must
 * call it first. LoadVR then swaps in a headset setup to test the VR-only paths. Key and held keys
 * drive the desktop player, whose E key shows up as button one on the right controller.
 */
using System;
using InteractionSystem;
using UnityEngine;
using UnityEngine.UI;
using VRTK;
using Xunit;
using static RelayScenes;

public class VRInterfaceTests : EngineTest
{
    VRTK_SDKManager sdk;
    GameObject left, right;
    DesktopPlayerInput input;
    VRTKUIManager ui;

    // The example's workspace (desktop player loaded, UI manager wired); extra is built with it.
    void Workspace(Action extra = null)
    {
        // The extra objects are built inside the same Build, so they are present when the
        // workspace starts.
        Engine.Build(() => { BuildWorkspace(); extra?.Invoke(); });
        Engine.Step();
        sdk = VRTK_SDKManager.instance;
        ui = VRTKUIManager.instance;
        left = sdk.scriptAliasLeftController;
        right = sdk.scriptAliasRightController;
        input = UnityEngine.Object.FindObjectOfType<DesktopPlayerInput>();
    }

    // A headset setup (neither desktop player nor sim system), loaded as VRTK loads one.
    VRTK_SDKSetup LoadVR()
    {
        // The headset setup is placed under the SDK manager, which is where the manager's setups
        // are placed in these tests.
        var s = Node("Vive", sdk.transform).AddComponent<VRTK_SDKSetup>();
        s.systemSDKInfo.type = typeof(SDK_BaseSystem);
        s.headsetType = SDK_BaseHeadset.HeadsetType.HTCVive;
        s.actualBoundaries = Node("Area", s.transform);
        // The boundaries are moved off the origin so the confinement test can see something follow
        // them.
        s.actualBoundaries.transform.position = new Vector3(4f, 0f, 0f);
        sdk.LoadSDKSetup(s);
        return s;
    }

    static VRTKUIItem Item(string name, string canvas, bool forceFocus = false)
    {
        // Items go under the named canvas of [VRTKUIManager], or stay at the root when canvas is
        // null.
        var item = Node(name, canvas == null ? null : GameObject.Find("/[VRTKUIManager]/" + canvas).transform, false).AddComponent<VRTKUIItem>();
        item.forceFocus = forceFocus;
        return item;
    }

    // A user pressing then releasing a desktop key.
    static void Key(KeyCode key)
    {
        // Two frames in each state make sure the held key and its release are each polled.
        Input.SetKey(key, true);
        Engine.Run(2);
        Input.SetKey(key, false);
        Engine.Run(2);
    }

    // The controllers' events are destroyed while listened to, then replaced while listener is off.
    void ReplaceControllerEvents(Behaviour listener)
    {
        // The events are destroyed while the listener is enabled, and the new ones are added while
        // it is disabled. Re-enabling must then hook the new components.
        foreach (GameObject hand in new[] { left, right }) UnityEngine.Object.DestroyImmediate(hand.GetComponent<VRTK_ControllerEvents>());
        listener.enabled = false;
        foreach (GameObject hand in new[] { left, right }) hand.AddComponent<VRTK_ControllerEvents>();
        listener.enabled = true;
        Engine.Step();
        left.GetComponent<VRTK_ControllerEvents>().buttonOnePressed = true;
        Engine.Step();
    }

    static bool Pressed(GameObject alias) => alias.GetComponent<VRTK_ControllerEvents>().buttonOnePressed;

    [Fact]
    public void OverlayItemsPauseTheDesktopPlayerUntilTheLastCloses()
    {
        VRTKUIItem a = null, b = null;
        Workspace(() => { a = Item("A", "OverlayCanvas"); b = Item("B", "OverlayCanvas"); });

        a.gameObject.SetActive(true);
        b.gameObject.SetActive(true);
        Input.SetKey(KeyCode.E, true);
        Engine.Run(2);
        // With overlay items open, the cursor shows and the held E no longer reaches the right
        // controller.
        Assert.True(a.IsOpen && Cursor.visible);
        Assert.False(Pressed(right));

        a.gameObject.SetActive(false);
        Engine.Run(2);
        // Closing one of two overlay items is not enough to resume the desktop player.
        Assert.False(Pressed(right));
        b.gameObject.SetActive(false);
        Engine.Run(2);
        // E is still held, so once the last item closes, the right controller registers the press
        // and the cursor locks again.
        Assert.True(Pressed(right));
        Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
    }

    [Fact]
    public void WorldSpaceItemsOpenOneAtATimeUnlessForcingFocus()
    {
        VRTKUIItem a = null, b = null, f = null;
        Workspace(() => { a = Item("A", "WorldSpaceCanvas"); b = Item("B", "WorldSpaceCanvas"); f = Item("F", "WorldSpaceCanvas", true); });
        // World-space items default to priority 1. The look-at-desktop message is an overlay item
        // with priority 100.
        Assert.Equal((VRTKUIItemLocation.WorldSpace, 1), (b.location, b.priority));
        Assert.Equal((VRTKUIItemLocation.Overlay, 100), (ui.lookAtDesktopMessage.location, ui.lookAtDesktopMessage.priority));

        a.gameObject.SetActive(true);
        // a is already open after activation, so opening it again returns false.
        Assert.False(ui.OpenItem(a));
        b.gameObject.SetActive(true);
        // b is turned off straight away because a occupies the single world-space slot.
        Assert.False(b.gameObject.activeSelf);
        f.gameObject.SetActive(true);
        // F forces focus, so it replaces a instead of being refused.
        Assert.Equal(new[] { f }, ui.openWorldSpaceItems);
        Assert.False(a.gameObject.activeSelf);
    }

    [Fact]
    public void InVRAFocusForcingOverlayItemBlocksInputUntilItCloses()
    {
        VRTKUIItem either = null, o = null;
        Workspace(() => { o = Item("O", "OverlayCanvas", true); either = Item("E", null); });
        either.location = VRTKUIItemLocation.Either;
        either.gameObject.SetActive(true);
        // With the desktop player, an Either item is placed in the overlay.
        Assert.Contains(either, ui.openOverlayItems);
        either.gameObject.SetActive(false);

        VRTK_SDKSetup vr = LoadVR();
        either.gameObject.SetActive(true);
        Assert.Contains(either, ui.openWorldSpaceItems);
        o.gameObject.SetActive(true);
        Assert.True(ui.lookAtDesktopMessage.gameObject.activeSelf && ui.solitaryConfinement.activeSelf);
        // In VR, a focus-forcing overlay item shows the look-at-desktop message and puts the
        // confinement at the boundaries (4, 0, 0). It also disables the controller events.
        Assert.True(vr.actualBoundaries.transform.position == ui.solitaryConfinement.transform.position);
        Assert.False(left.GetComponent<VRTK_ControllerEvents>().enabled);

        o.gameObject.SetActive(false);
        Assert.False(ui.lookAtDesktopMessage.gameObject.activeSelf || ui.solitaryConfinement.activeSelf);
        Assert.True(left.GetComponent<VRTK_ControllerEvents>().enabled);
    }

    [Fact]
    public void WorldSpaceCanvasGetsTheVRTKRaycasterAndASizedTrigger()
    {
        // m_BlockingMask is non-public, so it is read and written by reflection to check that the
        // mask is copied.
        var mask = typeof(GraphicRaycaster).GetField("m_BlockingMask", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
        GameObject menu = null;
        GraphicRaycaster old = null;
        Engine.Build(() =>
        {
            menu = Node("Menu", null);
            menu.AddComponent<Canvas>().renderMode = RenderMode.WorldSpace;
            var rect = menu.AddComponent<RectTransform>();
            rect.sizeDelta = new Vector2(200f, 100f);
            rect.pivot = new Vector2(0.25f, 0.5f);
            rect.localScale = new Vector3(1f, 1f, 0.01f);
            old = menu.AddComponent<GraphicRaycaster>();
            old.ignoreReversedGraphics = false;
            old.blockingObjects = GraphicRaycaster.BlockingObjects.ThreeD;
            mask.SetValue(old, (LayerMask)5);
            menu.AddComponent<VRTKCanvas>().createCollider = true;
            // Flat is not a world-space canvas, so it is expected to log the VRTK_UICanvas message
            // and get no raycaster.
            Node("Flat", null).AddComponent<Canvas>().gameObject.AddComponent<VRTKCanvas>();
        });

        var vrtk = menu.GetComponent<VRTK_UIGraphicRaycaster2>();
        // The original raycaster is disabled, and its settings carry over to the VRTK one:
        // reversed graphics are still not ignored, and blocking stays ThreeD with mask 5.
        Assert.False(old.enabled || vrtk.ignoreReversedGraphics);
        Assert.Equal((GraphicRaycaster.BlockingObjects.ThreeD, 5), (vrtk.blockingObjects, ((LayerMask)mask.GetValue(vrtk)).value));
        var box = menu.GetComponent<BoxCollider>();
        Assert.True(box.isTrigger && menu.GetComponent<Rigidbody>().isKinematic);
        // A 200×100 rect with pivot x 0.25 spans −50..150, so the centre is x = 50. The depth of
        // 10 (0.1 in world under the 0.01 scale) is centred at z = 5.
        Assert.True(box.size == new Vector3(200f, 100f, 10f) && box.center == new Vector3(50f, 0f, 5f));
        Assert.True(Logged("VRTK_UICanvas needs a Canvas component on the same GameObject that is set to `Render Mode = World Space`"));
        Assert.Null(GameObject.Find("Flat").GetComponent<VRTK_UIGraphicRaycaster2>());
    }

    [Fact]
    public void UIPointerFollowsItsPointerAndColoursTheCursor()
    {
        var go = Node("Pointer", null);
        var beam = go.AddComponent<VRTK_Pointer>();
        go.AddComponent<VRTK_StraightPointerRenderer>().maximumLength = 3f;
        var p = go.AddComponent<UIPointer>();
        p.activationMode = VRTK_UIPointer.ActivationMethods.AlwaysOn;
        p.activeWithPointer = p.usePointerRendererLength = true;
        p.cursorObject = Node("Cursor", null);
        var cursor = p.cursorObject.AddComponent<MeshRenderer>();
        var panel = Node("Panel", null);
        panel.AddComponent<BoxCollider>().transform.position = new Vector3(0f, 0f, 2f);
        Engine.Step();
        // Because activeWithPointer is set, the UI pointer stays inactive until the beam is
        // toggled on.
        Assert.False(p.PointerActive());

        beam.Toggle(true);
        Engine.Step();
        Assert.Equal(Color.green, ColorSetter.GetColor(cursor));
        // The beam hits the front face of the unit box at z 2, which is z 1.5, and a hit colours
        // the cursor green.
        Assert.True(p.cursorObject.transform.position == new Vector3(0f, 0f, 1.5f));

        panel.transform.position = new Vector3(0f, 0f, 5f);
        Engine.Step();
        Assert.Equal(Color.red, ColorSetter.GetColor(cursor));
        // At z 5 the panel lies beyond the 3 m beam, so the cursor sits at the beam's end and
        // turns red.
        Assert.True(p.cursorObject.transform.position == new Vector3(0f, 0f, 3f));
    }

    [Fact]
    public void PressAnywhereElseFiresOnlyAwayFromTheObject()
    {
        Workspace();
        int fired = 0;
        var panel = Node("Panel", null);
        var button = Node("Button", panel.transform);
        button.AddComponent<VRTK_InteractableObject>();
        button.AddComponent<BoxCollider>().transform.position = new Vector3(0f, 0f, 2f);
        panel.AddComponent<VRTKUIButtonPressAnywhereElse>().ControllerInteractedWithNotMe.AddListener(() => fired++);
        Engine.Step();
        Key(KeyCode.E);
        // Pressing with nothing touched counts as pressing away from the object.
        Assert.Equal(1, fired);

        right.GetComponent<VRTK_InteractTouch>().ForceTouch(button);
        Key(KeyCode.E);
        right.GetComponent<VRTK_InteractTouch>().ForceStopTouching();
        right.AddComponent<VRTK_UIPointer>().activationMode = VRTK_UIPointer.ActivationMethods.AlwaysOn;
        Key(KeyCode.Mouse0);
        // Neither a press while touching the button nor a UI-pointer click counts as pressing
        // elsewhere.
        Assert.Equal(1, fired);

        ReplaceControllerEvents(panel.GetComponent<VRTKUIButtonPressAnywhereElse>());
        // After the events are replaced, the left button one press reaches the listener through
        // the new components.
        Assert.Equal(2, fired);
    }

    [Fact]
    public void ButtonListenerReachesItsEventsUntilDisabled()
    {
        Workspace();
        int presses = 0, moves = 0;
        var l = Node("Listener", null).AddComponent<VRTKControllerButtonListener>();
        l.buttonListeners.Add(new ButtonListener { buttonAlias = VRTK_ControllerEvents.ButtonAlias.ButtonOnePress, startEvent = true, buttonPressed = new ControllerInteractionEvent() });
        l.buttonListeners[0].buttonPressed.AddListener((s, e) => presses++);
        l.axisListeners.Add(new AxisListener { buttonType = SDK_BaseController.ButtonTypes.Touchpad, axisType = VRTK_ControllerEvents.AxisType.Axis, axisChanged = new ControllerInteractionEvent() });
        l.axisListeners[0].axisChanged.AddListener((s, e) => moves++);
        Engine.Step();
        l.Listen();
        // E presses the right controller's button one and the left one is set directly, giving 2
        // presses. The touchpad change gives 1 move.
        Key(KeyCode.E);
        left.GetComponent<VRTK_ControllerEvents>().buttonOnePressed = true;
        right.GetComponent<VRTK_ControllerEvents>().touchpadAxis = Vector2.one;
        Engine.Step();
        Assert.Equal((2, 1), (presses, moves));

        l.enabled = false;
        Key(KeyCode.E);
        // With the listener disabled, neither a press nor moving the axis back to zero is counted.
        right.GetComponent<VRTK_ControllerEvents>().touchpadAxis = Vector2.zero;
        Engine.Step();
        Assert.Equal((2, 1), (presses, moves));

        l.enabled = true;
        Engine.Step();
        ReplaceControllerEvents(l);
        Assert.Equal(3, presses);
    }

    static RadialMenuManager Radial(params string[] names)
    {
        // The prefab holds a RadialMenu under Ring. Initialize is expected to create one child per
        // menu name, which Menu then finds by that name.
        var prefab = Engine.CreatePrefab("RadialMenu");
        Node("Ring", prefab.transform).AddComponent<RadialMenu>();
        var m = Node("Menus", null).AddComponent<RadialMenuManager>();
        m.radialMenuPrefab = prefab;
        m.interactableObject = Node("Cube", null).AddComponent<VRTK_InteractableObject>();
        m.interactableObject.transform.position = new Vector3(1f, 2f, 3f);
        foreach (string name in names)
        {
            m.menus.Add(new RadialMenuObject { menuName = name });
        }
        m.Initialize();
        return m;
    }

    static RadialMenu Menu(RadialMenuManager m, string name) => m.transform.Find(name).GetComponentInChildren<RadialMenu>();

    [Fact]
    public void RadialMenusCycleOnTheMenuButton()
    {
        Workspace();
        var m = Radial("Tools", "Colours");
        int opened = 0;
        m.RadialMenuOpened += s => opened++;
        m.AddButtonToMenu("Colours", new VRTK_RadialMenu.RadialMenuButton());
        Assert.Single(Menu(m, "Colours").buttons);
        // On the desktop player, the menus get an IndependentRadialMenuController.
        Assert.NotNull(Menu(m, "Tools").GetComponent<IndependentRadialMenuController>());

        Key(KeyCode.E);
        // The first E shows Tools at the interactable's position (1, 2, 3).
        Assert.True(Menu(m, "Tools").isShown && m.transform.position == new Vector3(1f, 2f, 3f));
        Key(KeyCode.E);
        Assert.True(Menu(m, "Colours").isShown && !Menu(m, "Tools").isShown);
        Key(KeyCode.E);
        Assert.False(Menu(m, "Colours").isShown);
        // Successive presses go Tools, then Colours, then closed, and RadialMenuOpened was raised
        // once in that sequence.
        Assert.Equal(1, opened);

        Assert.Throws<NullReferenceException>(() => m.AddButtonToMenu("Nope", null));
        // An unknown menu name logs this message, and the call then throws.
        Assert.True(Logged("No menu by the name of \"Nope\" was found"));
    }

    [Fact]
    public void RadialMenuInAHeadsetMountsOnThePressingController()
    {
        Workspace();
        LoadVR();
        var m = Radial("Tools");
        // Under a headset setup, the menus get a ControllerTouchpadRadialMenuController instead.
        Assert.NotNull(Menu(m, "Tools").GetComponent<ControllerTouchpadRadialMenuController>());
        left.GetComponent<VRTK_ControllerEvents>().buttonOnePressed = true;
        Engine.Step();
        // Pressing button one on the left controller parents the menu to that controller at a
        // fixed local offset.
        Assert.True(m.transform.parent == left.transform && m.transform.localPosition == new Vector3(0f, 0.0093f, -0.0494f));
        Assert.True(Menu(m, "Tools").isShown);
    }

    [Fact]
    public void DesktopPlayerTipsListTheKeysAndZoomSwapsTheMultipliers()
    {
        Workspace();
        var tips = UnityEngine.Object.FindObjectOfType<DesktopPlayerControlTips>();
        var zoom = UnityEngine.Object.FindObjectOfType<DesktopPlayerZoom>();
        var cam = input.GetComponentInChildren<Camera>();
        Assert.Equal("Toggle Control Hints: <b>M</b>", tips.hintText.text);
        Key(KeyCode.M);
        // M expands the hints from the single toggle line to the full key list, ending with the
        // zoom key.
        Assert.Contains("Move Player: <b>WASD</b>", tips.hintText.text);
        Assert.EndsWith("Toggle Zoom: <b>LeftControl</b>", tips.hintText.text);

        Key(KeyCode.LeftControl);
        // Zoom mode sets move to 1 and the field of view to 50, and moves the camera 0.25 forward.
        Assert.Equal((1f, 50f), (input.playerMoveMultiplier, cam.fieldOfView));
        Assert.True(cam.transform.localPosition == new Vector3(0f, 1.6f, 0.25f));
        Input.mouseScrollDelta = new Vector2(0f, 10f);
        Engine.Step();
        Input.mouseScrollDelta = Vector2.zero;
        // A scroll of 10 leaves currentZoom at 0.5.
        Assert.Equal(0.5f, zoom.currentZoom);

        Key(KeyCode.LeftControl);
        Engine.Run(10);
        // After the toggle back and ten frames, the multipliers (5, 5, 2), the 60° view and the
        // camera position are restored.
        Assert.Equal((5f, 5f, 2f, 60f), (input.playerMoveMultiplier, input.playerRotationMultiplier, input.playerSprintMultiplier, cam.fieldOfView));
        Assert.True(cam.transform.localPosition == new Vector3(0f, 1.6f, 0f));

        input.enabled = false;
        Key(KeyCode.LeftControl);
        // With the desktop input disabled, the zoom key has no effect.
        Assert.False(zoom.zoomMode);
        zoom.enabled = false;
        Engine.Step();
        // A disabled zoom component, or a zoom key of None, removes the zoom line from the hints.
        Assert.DoesNotContain("Zoom", tips.hintText.text);
        zoom.enabled = true;
        zoom.toggleZoomKey = KeyCode.None;
        Engine.Step();
        Assert.DoesNotContain("Zoom", tips.hintText.text);
    }

    [Fact]
    public void PauserStopsTheDesktopPlayerAndBothControllers()
    {
        Workspace();
        VRTK_Pauser.PauseInput(true);
        Input.SetKey(KeyCode.E, true);
        Engine.Run(2);
        // While paused, the held E does not press the right button, and grabbing is disabled on
        // the left.
        Assert.False(Pressed(right) || left.GetComponent<VRTK_InteractGrab>().enabled);
        VRTK_Pauser.PauseInput(false);
        Engine.Run(2);
        // E is still held, so unpausing lets the press through.
        Assert.True(Pressed(right));
    }

    [Fact]
    public void UtilitiesTellSimulatorsHandsAndDistances()
    {
        Workspace();
        Assert.True(VRTKUtilities.IsCurrentSDKSimulator());
        Assert.False(VRTKUtilities.IsSDKSimulator(null));
        Assert.Equal(right, VRTKUtilities.GetOtherController(VRTK_SDKManager.GetLoadedSDKSetup().actualLeftController));
        Assert.Equal(left, VRTKUtilities.GetOtherController(right));
        Assert.Null(VRTKUtilities.GetOtherController(input.gameObject));
        // The point is 3 m from the headset, which the desktop player keeps at (0, 1.6, 0).
        Assert.Equal(3f, new Vector3(0f, 1.6f, 3f).DistanceToHeadset(), 4);
        var box = Node("Box", null).AddComponent<BoxCollider>();
        // The closest point on the unit box at the origin toward (0, 0, 5) is on its front face,
        // (0, 0, 0.5).
        Assert.True(box.TrueClosestPoint(new Vector3(0f, 0f, 5f)) == new Vector3(0f, 0f, 0.5f));

        var sim = Node("Sim", sdk.transform).AddComponent<VRTK_SDKSetup>();
        sim.systemSDKInfo.type = typeof(SDK_SimSystem);
        var simInput = Node("Input", sim.transform).AddComponent<SDK_InputSimulator>();
        sdk.LoadSDKSetup(sim);
        Assert.True(VRTKUtilities.IsCurrentSDKSimulator());
        VRTK_Pauser.PauseInput(true);
        // With a simulator setup loaded, pausing also disables the SDK_InputSimulator.
        Assert.False(simInput.enabled);
        LoadVR();
        Assert.False(VRTKUtilities.IsCurrentSDKSimulator());
    }
}

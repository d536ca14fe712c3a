// The engine's part of the start: it registers the launcher (build index 0) and the workspace (1)
// scenes, as RelaySceneIndex says, and builds them from src/'s components, wired as the scenes would
// wire them. The tests build the same scenes through this class.
using System;
using BeamNetworking;
using InteractionSystem;
using TMPro;
using TransformableObjects;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using VRTK;

public static class RelayScenes
{
    /// <summary>
    /// The example's own relay setting: the relay stand-in listens here.
    /// </summary>
    public const string RelayAddress = "127.0.0.1";
    public const int RelayPort = 1300;

    public const string UserPrefabPath = "NetworkUser";

    /// <summary>
    /// The scenes' "FOR TESTING" debugging flags, so the launcher and user manager log their steps.
    /// </summary>
    public static bool debugging;

    /// <summary>
    /// Registers the user prefab and both scenes, then loads the launcher.
    /// </summary>
    public static void Start()
    {
        Resources.Register(UserPrefabPath, BuildUserPrefab());
        SceneManager.RegisterScene(RelaySceneIndex.LAUNCHER, "Launcher", BuildLauncher);
        SceneManager.RegisterScene(RelaySceneIndex.WORKSPACE, "Workspace", BuildWorkspace);
        SceneManager.LoadScene(RelaySceneIndex.LAUNCHER);
    }

    /// <summary>
    /// A user pressing a button: the pointer click reaches the button's handlers.
    /// </summary>
    public static void Press(string path)
    {
        ExecuteEvents.Execute(GameObject.Find(path), new PointerEventData(EventSystem.current), ExecuteEvents.pointerClickHandler);
    }

    public static GameObject Node(string name, Transform parent, bool active = true)
    {
        GameObject node = new GameObject(name);
        node.transform.SetParent(parent, false);
        node.SetActive(active);
        return node;
    }

    static TextMeshProUGUI Text(string name, Transform parent)
    {
        return Node(name, parent).AddComponent<TextMeshProUGUI>();
    }

    static Button Button(string name, Transform parent, UnityAction onClick)
    {
        Button button = Node(name, parent).AddComponent<Button>();
        if (onClick != null)
        {
            button.onClick.AddPersistentListener(onClick);
        }
        return button;
    }

    /// <summary>
    /// The launcher: SceneLoader with its LoadingPage (kept across loads), NetworkLauncher with the
    /// start and join-room pages, the rooms list with its hidden template row and the create page.
    /// </summary>
    public static void BuildLauncher()
    {
        SceneLoader sceneLoader = Node("SceneLoader", null).AddComponent<SceneLoader>();
        LoadingPage loadingPage = Node("LoadingPage", sceneLoader.transform, false).AddComponent<LoadingPage>();
        loadingPage.statusText = Text("Status", loadingPage.transform);
        sceneLoader.loadingPage = loadingPage;

        GameObject canvas = Node("Launcher", null);
        canvas.AddComponent<Canvas>();
        NetworkLauncher launcher = canvas.AddComponent<NetworkLauncher>();
        launcher.debugging = debugging;
        launcher.loadingPage = loadingPage;
        launcher.feedbackText = Text("Feedback", canvas.transform);

        launcher.startPage = Node("StartPage", canvas.transform).AddComponent<UIPager>();
        Button("LocalSessionButton", launcher.startPage.transform, launcher.StartLocalSession);
        Button("ConnectButton", launcher.startPage.transform, launcher.Connect);
        Button("QuitButton", launcher.startPage.transform, launcher.CloseApplication);

        launcher.joinRoomPage = Node("JoinRoomPage", canvas.transform, false).AddComponent<UIPager>();

        RoomsList roomsList = Node("RoomsList", launcher.joinRoomPage.transform).AddComponent<RoomsList>();
        roomsList.feedbackText = Text("Feedback", roomsList.transform);
        roomsList.onButtonPressed.AddPersistentListener(launcher.JoinRoom);
        roomsList.demoListItem = Node("RoomRow", Node("Rows", roomsList.transform).transform).AddComponent<RoomsListItem>();
        roomsList.demoListItem.nameText = Text("Name", roomsList.demoListItem.transform);
        roomsList.demoListItem.gameObject.AddComponent<Button>().onClick.AddPersistentListener(roomsList.demoListItem.OnButtonPressed);

        CreateRoomPage createRoomPage = Node("CreateRoomPage", launcher.joinRoomPage.transform).AddComponent<CreateRoomPage>();
        createRoomPage.inputField = Node("RoomName", createRoomPage.transform).AddComponent<TMP_InputField>();
        createRoomPage.inputField.gameObject.AddComponent<Image>();
        createRoomPage.createButton = Button("CreateButton", createRoomPage.transform, null);
    }

    /// <summary>
    /// The networked user: BeamView, NetworkUser, NetworkVRTKAvatar with its avatar objects and
    /// TransformingPlayerBodyView; each hand is a networked object of its own.
    /// </summary>
    public static GameObject BuildUserPrefab()
    {
        GameObject user = Engine.CreatePrefab("NetworkUser");
        GameObject playArea = Node("PlayArea", user.transform);
        GameObject headset = Node("Headset", user.transform);
        GameObject headsetCamera = Node("HeadsetCamera", headset.transform);
        GameObject leftHand = Node("LeftHand", user.transform);
        GameObject rightHand = Node("RightHand", user.transform);

        user.AddComponent<BeamView>();
        user.AddComponent<NetworkUser>();
        NetworkVRTKAvatar avatar = user.AddComponent<NetworkVRTKAvatar>();
        avatar.playArea = playArea;
        avatar.headset = headset;
        avatar.headsetCamera = headsetCamera;
        avatar.leftController = leftHand;
        avatar.rightController = rightHand;
        user.AddComponent<TransformingPlayerBodyView>();
        AddPointerView(leftHand, SDK_BaseController.ControllerHand.Left);
        AddPointerView(rightHand, SDK_BaseController.ControllerHand.Right);
        user.AddComponent<ControllerReadyWiring>();
        return user;
    }

    /// <summary>
    /// One hand's BeamView and InteractionPointerView, with the network controller in the hand that
    /// replays the hand's pointer grabs, grabs, selections and focuses.
    /// </summary>
    static void AddPointerView(GameObject hand, SDK_BaseController.ControllerHand controllerHand)
    {
        hand.AddComponent<BeamView>();
        InteractionPointerView view = hand.AddComponent<InteractionPointerView>();
        view.controllerHand = controllerHand;
        view.networkController = Node("NetworkPointer", hand.transform);
        view.networkController.AddComponent<InteractionPointer>();
        view.networkController.AddComponent<VRTK_InteractTouch>();
        view.networkController.AddComponent<VRTK_InteractGrab>();
        view.networkController.AddComponent<InteractForceGrab>();
        view.networkController.AddComponent<InteractTransform>();
    }

    /// <summary>
    /// The workspace: NetworkUserManager with the user prefab and two spawn points, the VRTK SDK
    /// manager with its controller script aliases and the desktop player setup loaded, the player's
    /// teleporter and the UI manager.
    /// </summary>
    public static void BuildWorkspace()
    {
        VRTK_SDKManager sdkManager = Node("[VRTK_SDKManager]", null).AddComponent<VRTK_SDKManager>();
        sdkManager.scriptAliasLeftController = BuildScriptAlias("LeftController", sdkManager.transform);
        sdkManager.scriptAliasRightController = BuildScriptAlias("RightController", sdkManager.transform);

        VRTK_SDKSetup setup = Node("DesktopPlayer", sdkManager.transform).AddComponent<VRTK_SDKSetup>();
        setup.systemSDKInfo.type = typeof(SDK_DesktopPlayerSystem);
        setup.headsetType = SDK_BaseHeadset.HeadsetType.Simulator;
        setup.actualBoundaries = Node("PlayArea", setup.transform);
        setup.actualHeadset = Node("Camera", setup.actualBoundaries.transform);
        setup.actualHeadset.transform.localPosition = new Vector3(0f, 1.6f, 0f);
        setup.actualHeadset.AddComponent<Camera>();
        setup.actualLeftController = Node("LeftHand", setup.actualBoundaries.transform);
        setup.actualRightController = Node("RightHand", setup.actualBoundaries.transform);
        DesktopPlayerInput input = setup.actualBoundaries.AddComponent<DesktopPlayerInput>();
        DesktopPlayerZoom zoom = setup.actualBoundaries.AddComponent<DesktopPlayerZoom>();
        setup.actualBoundaries.AddComponent<TransformingPlayerBodyPhysics>();
        DesktopPlayerControlTips tips = Node("ControlTips", setup.transform).AddComponent<DesktopPlayerControlTips>();
        tips.inputSimulator = input;
        tips.zoom = zoom;
        tips.hintText = Text("Hints", tips.transform);
        BuildUIManager(sdkManager);
        sdkManager.LoadSDKSetup(setup);
        Node("Teleporter", null).AddComponent<NetworkTeleporter>();

        NetworkUserManager userManager = Node("NetworkUserManager", null).AddComponent<NetworkUserManager>();
        userManager.debugging = debugging;
        userManager.userPrefab = Resources.Load<GameObject>(UserPrefabPath);
        userManager.spawnPoints = new Transform[]
        {
            Node("SpawnPoint1", userManager.transform).transform,
            Node("SpawnPoint2", userManager.transform).transform
        };
        userManager.spawnPoints[0].position = new Vector3(0f, 0f, -2f);
        userManager.spawnPoints[1].position = new Vector3(2f, 0f, 0f);
        userManager.spawnPoints[1].rotation = Quaternion.Euler(0f, -90f, 0f);
    }

    /// <summary>
    /// The workspace's UI manager: the overlay and world-space canvases, the simulator UI and desktop
    /// cameras, the hidden look-at-desktop message and confinement; each setup load calls
    /// OnSimulatorLoaded or OnVRLoaded, as the scene wires them.
    /// </summary>
    public static VRTKUIManager BuildUIManager(VRTK_SDKManager sdkManager)
    {
        VRTKUIManager ui = Node("[VRTKUIManager]", null).AddComponent<VRTKUIManager>();
        ui.simulatorUICamera = Node("SimulatorUICamera", ui.transform);
        ui.simulatorUICamera.AddComponent<Camera>();
        ui.desktopCamera = Node("DesktopCamera", ui.transform);
        ui.desktopCamera.AddComponent<Camera>();
        ui.overlayCanvas = Node("OverlayCanvas", ui.transform).AddComponent<Canvas>();
        ui.worldSpaceCanvas = Node("WorldSpaceCanvas", ui.transform).AddComponent<Canvas>();
        ui.worldSpaceCanvas.renderMode = RenderMode.WorldSpace;
        ui.worldSpaceCanvas.gameObject.AddComponent<CustomFollow_VRTKHeadset>().enabled = false;
        ui.lookAtDesktopMessage = Node("LookAtDesktopMessage", ui.overlayCanvas.transform, false).AddComponent<VRTKUIItem>();
        ui.solitaryConfinement = Node("SolitaryConfinement", ui.transform);
        sdkManager.LoadedSetupChanged += (sender, e) =>
        {
            if (VRTKUtilities.IsSDKSimulator(e.currentSetup))
            {
                ui.OnSimulatorLoaded(e.currentSetup);
            }
            else if (e.currentSetup != null)
            {
                ui.OnVRLoaded(e.currentSetup);
            }
        };
        return ui;
    }

    static GameObject BuildScriptAlias(string name, Transform parent)
    {
        GameObject alias = Node(name, parent);
        alias.AddComponent<VRTK_ControllerEvents>();
        alias.AddComponent<VRTK_InteractTouch>();
        alias.AddComponent<VRTK_InteractGrab>();
        alias.AddComponent<VRTK_InteractUse>();
        alias.AddComponent<InteractionPointer>();
        alias.AddComponent<InteractTransform>();
        return alias;
    }
}

/// <summary>
/// What the scene wires to "a hand is ready": once the user starts with a setup loaded, each
/// InteractionPointerView of its hands gets OnControllerReady for both controller script aliases.
/// </summary>
public class ControllerReadyWiring : MonoBehaviour
{
    void Start()
    {
        foreach (GameObject controller in new[] { VRTK_DeviceFinder.GetControllerLeftHand(), VRTK_DeviceFinder.GetControllerRightHand() })
        {
            if (controller != null && VRTK_SDKManager.GetLoadedSDKSetup() != null)
            {
                foreach (InteractionPointerView view in GetComponentsInChildren<InteractionPointerView>())
                {
                    view.OnControllerReady(new VRTK_ControllerReference(controller));
                }
            }
        }
    }
}

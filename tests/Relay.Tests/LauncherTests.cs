/*
 * Drives the launcher scene through its buttons and the engine clock, then checks the pages,
 * status texts and network state that result. Connect, EnterWorkspace and Remote are shared
 * helpers that NetworkInteractionTests also uses: Connect starts the relay and scenes and presses
 * Connect, EnterWorkspace goes on into a room and waits for the workspace, and Remote adds a
 * second user straight through the relay. The order inside Connect matters: relay, scenes, two
 * frames so the launcher instance exists, then its fields, then the press. Most checks follow an
 * Engine.Step or Engine.RunSeconds, because presses only start the work.
 */
using BeamNetworking;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class LauncherTests : EngineTest
{
    /// <summary>
    /// Hierarchy paths that RelayScenes.Press looks up in the launcher scene.
    /// </summary>
    const string ConnectButton = "/Launcher/StartPage/ConnectButton";
    const string CreateButton = "/Launcher/JoinRoomPage/CreateRoomPage/CreateButton";

    /// <summary>
    /// The relay at the example's setting, and the launcher (as "Ann") pressing Connect to address:port.
    /// </summary>
    internal static NetworkLauncher Connect(string address = RelayScenes.RelayAddress, int port = RelayScenes.RelayPort)
    {
        // The relay always listens at the example's own address and port, whatever the arguments
        // are, so passing another address tests a failed connect to a running relay.
        RelayServer.Start(RelayScenes.RelayAddress, RelayScenes.RelayPort);
        RelayScenes.Start();
        // Two frames let the scene start up, so NetworkLauncher.instance is set before it is read.
        Engine.Run(2);
        NetworkLauncher launcher = NetworkLauncher.instance;
        // These fields are read when Connect is pressed, so they must be set first; "Ann" later
        // appears as the nickname and as the userID property.
        launcher.userID = "Ann";
        launcher.serverAddress = address;
        launcher.port = port;
        // Press returns before the connection completes; callers step the engine, and the loading
        // page already shows "Connecting to network".
        RelayScenes.Press(ConnectButton);
        return launcher;
    }

    /// <summary>
    /// Connects, then creates (or joins) the room through the launcher and waits for the workspace.
    /// </summary>
    internal static void EnterWorkspace(string room, bool join = false)
    {
        NetworkLauncher launcher = Connect();
        // One step finishes connecting, so the launcher is in the lobby before the room call.
        Engine.Step();
        if (join) launcher.JoinRoom(room); else launcher.CreateRoom(room);
        // One second covers the scene loader's delay, so the workspace scene is active when this
        // returns.
        Engine.RunSeconds(1f);
    }

    /// <summary>
    /// Another user: joins the room on the relay, or creates it.
    /// </summary>
    internal static RemotePlayer Remote(string name, string room)
    {
        // Remote starts the relay itself, so it can run before Connect, as when Bob's room has to
        // be listed on Ann's first lobby update.
        RemotePlayer remote = new RemotePlayer(name);
        RelayServer.Start(RelayScenes.RelayAddress, RelayScenes.RelayPort);
        remote.Connect(RelayScenes.RelayAddress, RelayScenes.RelayPort);
        // JoinRoom returns false when the room is missing, so the first user creates it and later
        // ones join; for example, Dee joins Cy's "Room B" and its count becomes 2.
        if (!remote.JoinRoom(room)) remote.CreateRoom(room);
        return remote;
    }

    /// <summary>
    /// Looked up on each access, so it finds the field in whichever launcher scene is loaded.
    /// </summary>
    static TMP_InputField RoomName => GameObject.Find("/Launcher/JoinRoomPage/CreateRoomPage/RoomName").GetComponent<TMP_InputField>();

    [Fact]
    public void LocalSessionLoadsTheWorkspaceWithTheLocalUser()
    {
        RelayScenes.Start();
        Engine.Run(2);
        LoadingPage loadingPage = SceneLoader.instance.loadingPage;

        // The press shows the loading page at once; the workspace follows only after the engine
        // has run.
        RelayScenes.Press("/Launcher/StartPage/LocalSessionButton");
        Assert.True(loadingPage.gameObject.activeSelf);
        Engine.RunSeconds(1f);

        Assert.Equal(RelaySceneIndex.WORKSPACE, SceneManager.GetActiveScene().buildIndex);
        Assert.Equal("Local Session", BeamNetwork.CurrentRoom.Name);
        Assert.False(loadingPage.gameObject.activeSelf);
        Assert.Equal("Local User", NetworkUser.localUserInstance.name);
    }

    [Fact]
    public void LocalSessionStarterCreatesItsRoomOnEnable()
    {
        // AddComponent runs OnEnable at once, so the room exists without stepping.
        new GameObject("Starter").AddComponent<LocalSessionStarter>();

        Assert.Equal("MyRoom", BeamNetwork.CurrentRoom.Name);
    }

    [Fact]
    public void ConnectPublishesTheUserAndOpensTheJoinPageIgnoringASecondPress()
    {
        NetworkLauncher launcher = Connect();
        Assert.Equal("Connecting to network", launcher.loadingPage.statusText.text);
        // The second press comes before the first connection completes; the asserts show it logs
        // no error and leaves a single consistent page state.
        RelayScenes.Press(ConnectButton);
        Engine.Step();

        Assert.False(Logged("Error"));
        Assert.True(launcher.joinRoomPage.gameObject.activeSelf);
        Assert.False(launcher.startPage.gameObject.activeSelf);
        Assert.False(launcher.loadingPage.gameObject.activeSelf);
        Assert.Equal("Ann", BeamNetwork.NickName);
        Assert.Equal("Ann", BeamNetwork.LocalPlayer.CustomProperties["userID"]);
    }

    [Fact]
    public void AWrongAddressShowsTheFailedConnect()
    {
        // Only the address differs from the relay's, so this step reports the connect failure with
        // its reason.
        NetworkLauncher launcher = Connect("127.0.0.2");
        Engine.Step();

        Assert.Equal("Failed to connect to network - ExceptionOnConnect", launcher.feedbackText.text);
        Assert.False(launcher.loadingPage.gameObject.activeSelf);
        Assert.False(BeamNetwork.IsConnected);
    }

    [Fact]
    public void RoomsListKeepsOneRowPerListedRoom()
    {
        RemotePlayer bob = Remote("Bob", "Room A");
        NetworkLauncher launcher = Connect();
        Engine.Step();
        RoomsList list = GameObject.Find("/Launcher/JoinRoomPage/RoomsList").GetComponent<RoomsList>();
        Assert.Equal("Room A", Assert.Single(list.listItems).nameText.text);

        RemotePlayer cy = Remote("Cy", "Room B");
        Engine.Step();
        // Keys stay in the order the rooms appeared.
        Assert.Equal(new[] { "Room A", "Room B" }, launcher.rooms.Keys);
        Assert.Equal(2, list.listItems.Count);
        // The template row stays hidden while real rows exist.
        Assert.False(list.demoListItem.gameObject.activeSelf);

        // A room empties when its last user leaves, and its row and key go away.
        bob.LeaveRoom();
        Engine.Step();
        Assert.Equal("Room B", Assert.Single(list.listItems).item.Name);
        Assert.Equal(new[] { "Room B" }, launcher.rooms.Keys);
        Assert.Equal("", list.feedbackText.text);

        RemotePlayer dee = Remote("Dee", "Room B");
        Engine.Step();
        // A new player updates the existing row's count instead of adding a row.
        Assert.Equal(2, Assert.Single(list.listItems).item.PlayerCount);

        cy.LeaveRoom();
        dee.LeaveRoom();
        Engine.Step();
        Assert.Empty(list.listItems);
        // With no rooms listed, the list shows this feedback instead of rows.
        Assert.Equal("No network sessions found", list.feedbackText.text);
    }

    [Fact]
    public void ATypedRoomNameCreatesTheRoomAndLeadsIntoTheWorkspace()
    {
        NetworkLauncher launcher = Connect();
        // Two frames, unlike one step, also let the create page fill in its suggested name.
        Engine.Run(2);

        RoomName.Type("Mine");
        RelayScenes.Press(CreateButton);
        // The status text is set at the press, before the room exists.
        Assert.Equal("Creating Mine", launcher.loadingPage.statusText.text);
        Engine.RunSeconds(1f);

        Assert.Equal("Mine", BeamNetwork.CurrentRoom.Name);
        Assert.Equal(RelaySceneIndex.WORKSPACE, SceneManager.GetActiveScene().buildIndex);
        Assert.Equal("Ann", NetworkUser.localUserInstance.name);
    }

    [Fact]
    public void CreatePageSuggestsANameAfterTheListedRoomsAndRefusesABlankOne()
    {
        Remote("Bob", "Room A");
        NetworkLauncher launcher = Connect();
        Engine.Run(2);
        // With Bob's one room listed, the suggested name is "Network Session 2".
        Assert.Equal("Network Session 2", RoomName.text);

        // A name of only spaces counts as blank: the field turns red and nothing is created.
        RoomName.Type("   ");
        RelayScenes.Press(CreateButton);
        Engine.Step();

        Assert.Equal(Color.red, RoomName.GetComponent<Image>().color);
        Assert.False(launcher.loadingPage.gameObject.activeSelf);
        Assert.False(BeamNetwork.InRoom);
    }

    [Fact]
    public void PressingARowJoinsThatRoomAndLeadsIntoTheWorkspace()
    {
        Remote("Bob", "Room A");
        NetworkLauncher launcher = Connect();
        Engine.Step();

        // Rows are clones of the row template; the only one is Bob's "Room A", so PlayerList holds
        // Bob and Ann.
        RelayScenes.Press("/Launcher/JoinRoomPage/RoomsList/Rows/RoomRow(Clone)");
        Assert.Equal("Joining Room A", launcher.loadingPage.statusText.text);
        Engine.RunSeconds(1f);

        Assert.Equal("Room A", BeamNetwork.CurrentRoom.Name);
        Assert.Equal(2, BeamNetwork.PlayerList.Length);
        Assert.Equal(RelaySceneIndex.WORKSPACE, SceneManager.GetActiveScene().buildIndex);
    }

    [Fact]
    public void AFailedCreateAndAFailedJoinShowTheirFeedback()
    {
        Remote("Bob", "Room A");
        NetworkLauncher launcher = Connect();
        Engine.Step();

        // The relay refuses a duplicate name, and the launcher shows its reason after "Failed to
        // create session".
        RoomName.Type("Room A");
        RelayScenes.Press(CreateButton);
        Engine.Step();
        Assert.Equal("Failed to create session - A room named 'Room A' already exists", launcher.feedbackText.text);
        Assert.False(launcher.loadingPage.gameObject.activeSelf);

        launcher.JoinRoom("Gone");
        Engine.Step();
        Assert.Equal("Failed to join session - Room 'Gone' does not exist", launcher.feedbackText.text);
        Assert.False(launcher.loadingPage.gameObject.activeSelf);
        // Neither failure leaves the launcher scene.
        Assert.Equal(RelaySceneIndex.LAUNCHER, SceneManager.GetActiveScene().buildIndex);
    }

    [Fact]
    public void BackToTheLauncherDisconnectsAndShowsTheStartPageAndQuitQuits()
    {
        EnterWorkspace("Room A");
        Assert.True(BeamNetwork.InRoom);

        // Loading the launcher scene from the workspace disconnects and resets the launcher to its
        // start page.
        SceneLoader.instance.LoadScene(RelaySceneIndex.LAUNCHER);
        Engine.RunSeconds(1f);

        Assert.False(BeamNetwork.IsConnected);
        Assert.False(BeamNetwork.InRoom);
        NetworkLauncher launcher = NetworkLauncher.instance;
        Assert.True(launcher.startPage.gameObject.activeSelf);
        Assert.False(launcher.joinRoomPage.gameObject.activeSelf);

        RelayScenes.Press("/Launcher/StartPage/QuitButton");
        Assert.True(Application.quitRequested);
    }

    [Fact]
    public void SceneLoaderSkipsTheActiveSceneUnlessForcedAndPausesTheQueueWhileLoading()
    {
        RelayScenes.Start();
        Engine.Run(2);
        SceneLoader loader = SceneLoader.instance;
        NetworkLauncher launcher = NetworkLauncher.instance;

        // Without force, the active scene is not reloaded: the same launcher instance stays and
        // the message queue keeps running.
        loader.LoadScene(RelaySceneIndex.LAUNCHER, "Again");
        Engine.RunSeconds(1f);
        Assert.False(loader.loadingPage.gameObject.activeSelf);
        Assert.True(BeamNetwork.IsMessageQueueRunning);
        Assert.Same(launcher, NetworkLauncher.instance);

        // A forced load shows its status and pauses the message queue at once.
        loader.LoadScene(RelaySceneIndex.LAUNCHER, "Reloading", true);
        Assert.Equal("Reloading", loader.loadingPage.statusText.text);
        Assert.False(BeamNetwork.IsMessageQueueRunning);
        // Just short of the loader's delay, the old scene is still up and the loading page is
        // still shown.
        Engine.RunSeconds(loader.delay - 0.1f);
        Assert.True(loader.loadingPage.gameObject.activeSelf);
        Assert.True(launcher != null);

        Engine.RunSeconds(0.2f);
        // Unity's == reports the destroyed old launcher as null, and the reloaded scene provides a
        // new instance.
        Assert.True(launcher == null);
        Assert.NotNull(NetworkLauncher.instance);
        Assert.False(loader.loadingPage.gameObject.activeSelf);
        Assert.True(BeamNetwork.IsMessageQueueRunning);
    }
}

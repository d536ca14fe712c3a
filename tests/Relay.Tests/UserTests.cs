/*
 * Checks the networked user lifecycle by driving the engine harness frame by frame. Entering a
 * workspace creates the local user, and remote players spawn avatars that are linked to them
 * through the "usr" player property. The manager's events, lookups and list follow users until
 * they leave. Engine.Step runs between actions because destruction and property delivery only show
 * after a frame. Unity objects are compared with ==, so a destroyed one reads as null.
 */
using System.Collections;
using BeamNetworking;
using UnityEngine;
using VRTK;
using Xunit;

public class UserTests : EngineTest
{
    [Fact]
    public void TheLocalUserSpawnsAtItsPointPublishesItsViewAndIsRemoved()
    {
        LauncherTests.EnterWorkspace("Room A");
        NetworkUserManager manager = NetworkUserManager.instance;
        NetworkUser user = manager.localUser;
        // With a single player in the room, the expected spawn is the first point.
        Vector3 spawn = manager.spawnPoints[0].position;

        Assert.Same(NetworkUser.localUserInstance, user);
        // Assert.True with == is used because Unity's Vector3 == compares approximately.
        Assert.True(spawn == user.transform.position);
        // The local player's "usr" custom property must carry the view ID of its own avatar.
        Assert.Equal(user.BeamView.ViewID, BeamNetwork.LocalPlayer.CustomProperties["usr"]);
        // Moving the user away first proves that RespawnLocalUser puts it back rather than leaving
        // it in place.
        user.transform.position = Vector3.one;
        manager.RespawnLocalUser();
        Assert.True(spawn == user.transform.position);

        // Disabling the manager is expected to destroy the local user within one frame.
        manager.enabled = false;
        Engine.Step();
        Assert.True(user == null);

        manager.enabled = true;
        manager.CreateLocalUser();
        user = manager.localUser;
        // Leaving the room is a second way to remove the user, so one is created again first.
        BeamNetwork.LeaveRoom();
        Engine.Step();
        Assert.True(user == null);
    }

    [Fact]
    public void TheSpawnPointWrapsAroundThePlayerCount()
    {
        LauncherTests.Remote("Bob", "Room A");
        LauncherTests.Remote("Cy", "Room A");
        LauncherTests.EnterWorkspace("Room A", true);

        // Bob and Cy joined first, so the local player is third and is still expected at the first
        // spawn point.
        Assert.Equal(3, BeamNetwork.PlayerList.Length);
        Assert.True(NetworkUserManager.instance.spawnPoints[0].position == NetworkUser.localUserInstance.transform.position);
    }

    [Fact]
    public void ARemoteAvatarAndItsPropertyRegisterTheUserUntilItLeaves()
    {
        LauncherTests.EnterWorkspace("Room A");
        NetworkUserManager manager = NetworkUserManager.instance;
        NetworkUser created = null, destroyed = null;
        manager.UserCreated += e => created = e.user;
        manager.UserDestroyed += e => destroyed = e.user;

        RemotePlayer bob = LauncherTests.Remote("Bob", "Room A");
        // Instantiate returns the new view IDs, and the first one belongs to the avatar root.
        int id = bob.Instantiate(RelayScenes.UserPrefabPath, Vector3.zero, Quaternion.identity)[0];
        // Publishing the avatar's view ID under "usr" is what ties the avatar to Bob's player
        // entry.
        bob.SetCustomProperties(new Hashtable { { "usr", id } });
        Engine.Step();

        Player player = BeamNetwork.CurrentRoom.GetPlayer(bob.ActorNumber);
        NetworkUser user = manager.GetUser(player);
        Assert.Equal("Bob", user.name);
        Assert.Same(user, created);
        Assert.Equal(new[] { user }, manager.allUsers);

        bob.LeaveRoom();
        Engine.Step();
        Assert.True(user == null);
        // Assert.Same still works on the destroyed reference, so the UserDestroyed handler must
        // have received this user.
        Assert.Same(user, destroyed);
        Assert.Null(manager.GetUser(player));
        Assert.Empty(manager.allUsers);
    }

    [Fact]
    public void TheAvatarFollowsTheDevicesOnlyForItsOwner()
    {
        GameObject lone = new GameObject("Avatar");
        lone.AddComponent<VRTKAvatar>();
        // A VRTKAvatar that is not under a network user is expected to leave its object inactive.
        Assert.False(lone.activeSelf);

        LauncherTests.EnterWorkspace("Room A");
        NetworkVRTKAvatar mine = NetworkUser.localUserInstance.GetComponent<NetworkVRTKAvatar>();
        RemotePlayer bob = LauncherTests.Remote("Bob", "Room A");
        int id = bob.Instantiate(RelayScenes.UserPrefabPath, new Vector3(5f, 0f, 5f), Quaternion.identity)[0];
        Engine.Step();
        NetworkVRTKAvatar theirs = BeamView.Find(id).GetComponent<NetworkVRTKAvatar>();

        VRTK_SDKSetup setup = VRTK_SDKManager.GetLoadedSDKSetup();
        setup.actualBoundaries.transform.position = new Vector3(1f, 0.5f, 3f);
        Engine.Step();

        Vector3 head = setup.actualHeadset.transform.position;
        Assert.True(head == mine.headset.transform.position);
        // The play area is expected under the headset in x and z, at the height of the moved
        // boundaries (0.5).
        Assert.True(new Vector3(head.x, 0.5f, head.z) == mine.playArea.transform.position);
        Assert.True(setup.actualLeftController.transform.position == mine.leftController.transform.position);
        Assert.True(setup.actualRightController.transform.position == mine.rightController.transform.position);
        // Bob's avatar keeps its spawn position (5, 0, 5) and does not follow the local devices.
        Assert.True(new Vector3(5f, 0f, 5f) == theirs.headset.transform.position);

        VRTK_SDKManager.instance.UnloadSDKSetup();
        // Unloading the SDK setup is expected to disable the local avatar, because it has no
        // devices left to follow.
        Assert.False(mine.enabled);
    }
}

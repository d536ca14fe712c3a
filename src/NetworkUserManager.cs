/*
 * Singleton that spawns this client's user with BeamNetwork.Instantiate and tracks remote users by
 * actor number. After spawning, the local client publishes the new object's view ID as a player
 * custom property under userKey. Other clients read that property in OnPlayerPropertiesUpdate,
 * resolve it to a NetworkUser, store it and raise UserCreated. Updates for the local player are
 * skipped, so allUsersDict and allUsers hold only remote users. When a player leaves, their user
 * is unlisted, UserDestroyed fires and the object is destroyed. Leaving the room or disabling the
 * manager destroys the local user.
 */
using BeamNetworking;
using System.Collections.Generic;
using UnityEngine;
using Hashtable = System.Collections.Hashtable;


/// <summary>
/// A sample object manager that manages the active local user and active remote users
/// in the scene.
/// </summary>
public class NetworkUserManager : MonoBehaviourBeamCallbacks
{
    public const byte USER_CREATED = 175;
    public const byte USER_DESTROYED = 176;

    public static NetworkUserManager instance;

    /// <summary>
    /// Keyed by Player.ActorNumber. An entry is written only when another player's userKey property
    /// arrives.
    /// </summary>
    protected Dictionary<int, NetworkUser> allUsersDict = new Dictionary<int, NetworkUser>();

    [Header("Local User")]
    public NetworkUser localUser;

    [Header("All Users")]
    public List<NetworkUser> allUsers;

    [Header("User Spawning")]
    public string resourcesPath = "";
    public GameObject userPrefab;
    public Transform[] spawnPoints;

    public bool autoCreateUser = true;
    public bool dontDestroyOnLoad;

    /// <summary>
    /// Last spawn pose. RespawnLocalUser reuses it to put the local user back.
    /// </summary>
    protected Vector3 pos = Vector3.zero;
    protected Quaternion rot = Quaternion.identity;

    private string userKey = "usr";

    [Header("FOR TESTING")]
    public bool debugging;

    public event NetworkUserManagerEventHandler UserCreated;
    public event NetworkUserManagerEventHandler UserDestroyed;

    public virtual void CreateLocalUser()
    {
        // The guard checks NetworkUser.localUserInstance, which NetworkUser.Awake sets, not the
        // localUser field.
        if (NetworkUser.localUserInstance != null)
        {
            return;
        }

        if (debugging)
        {
            Debug.Log(name + " - CreateLocalUser", gameObject);
        }

        string path = GetUserPrefabPath();
        GameObject _user;

        // Without spawn points, pos and rot keep their previous values, which start at the origin
        // with no rotation.
        if (spawnPoints != null && spawnPoints.Length > 0)
        {
            // The player count includes the local player. For example, 3 players and 2 spawn
            // points give (3 - 1) % 2 = 0, the first point.
            int index = (BeamNetwork.PlayerList.Length - 1) % spawnPoints.Length;

            pos = spawnPoints[index].position;
            rot = spawnPoints[index].rotation;
        }

        // The path is resourcesPath followed by the prefab's name. For example, "Users/" and
        // "Avatar" give "Users/Avatar".
        _user = BeamNetwork.Instantiate(path, pos, rot);

        if (dontDestroyOnLoad)
        {
            DontDestroyOnLoad(_user);
        }

        localUser = _user.GetComponent<NetworkUser>();

        // This view ID is what other clients use to find the spawned object.
        int beamViewID = BeamView.Get(_user).ViewID;
        SendUserCreated(beamViewID);
    }

    public virtual void DestroyLocalUser()
    {
        if (localUser != null)
        {
            BeamNetwork.Destroy(localUser.gameObject);
        }
    }

    public virtual void RespawnLocalUser()
    {
        if (localUser != null)
        {
            localUser.gameObject.transform.position = pos;
            localUser.gameObject.transform.rotation = rot;
        }
    }

    public virtual NetworkUser GetUser(Player player)
    {
        if (allUsersDict.ContainsKey(player.ActorNumber))
        {
            return allUsersDict[player.ActorNumber];
        }

        return null;
    }

    protected virtual void Awake()
    {
        if (instance != null && instance != this)
        {
            Destroy(gameObject);
            return;
        }

        instance = this;

        if (debugging)
        {
            Debug.Log(name + " - Awake", gameObject);
        }
    }

    protected virtual void Start()
    {
        if (BeamNetwork.InRoom)
        {
            if (autoCreateUser)
            {
                CreateLocalUser();
            }
            // Runs even when autoCreateUser is off. It moves localUser only if one is set.
            RespawnLocalUser();
        }
    }

    public override void OnDisable()
    {
        // Disabling the manager removes the local user from the network as well.
        DestroyLocalUser();
    }

    protected virtual string GetUserPrefabPath()
    {
        return resourcesPath + userPrefab.name;
    }

    protected virtual void SendUserCreated(int beamViewID)
    {
        if (debugging)
        {
            Debug.Log(name + " - SendUserCreated", gameObject);
        }

        var ht = new Hashtable();
        // One key holds one int. Republishing replaces the previous value.
        ht[userKey] = beamViewID;

        BeamNetwork.SetPlayerCustomProperties(ht);
    }

    protected virtual void OnUserCreated(int player, int beamViewID)
    {
        var user = BeamView.Find(beamViewID).gameObject.GetComponent<NetworkUser>();

        if (debugging)
        {
            Debug.Log(name + " - OnUserCreated", user.gameObject);
        }

        // A later property update for the same actor replaces the stored user.
        allUsersDict[player] = user;

        SharedMethods.AddListValue(allUsers, user, true);

        UserCreated?.Invoke(SetUserEventArgs(user));
    }

    protected virtual NetworkUserManagerEventArgs SetUserEventArgs(NetworkUser user)
    {
        return new NetworkUserManagerEventArgs
        {
            user = user
        };
    }

    public override void OnJoinedRoom()
    {
    }

    public override void OnLeftRoom()
    {
        DestroyLocalUser();
    }

    public override void OnPlayerLeftRoom(Player otherPlayer)
    {
        // The user list, the event and the destroy happen only when a user was recorded. The
        // dictionary entry is removed in either case.
        var user = GetUser(otherPlayer);
        if (user != null)
        {
            allUsers.Remove(user);
            UserDestroyed?.Invoke(SetUserEventArgs(user));
            BeamNetwork.Destroy(user.gameObject);
        }
        allUsersDict.Remove(otherPlayer.ActorNumber);
        base.OnPlayerLeftRoom(otherPlayer);
    }

    /// <summary>
    /// Callback when custom player properties are changed.  If a new user is created (targetPlayer != local player), 
    /// Fire event so other objects can be notifed to do something with the current NetworkUser.
    /// </summary>
    public override void OnPlayerPropertiesUpdate(Player targetPlayer, Hashtable changedProps)
    {
        // The local player's own property changes are ignored. Its user is reached through
        // localUser instead.
        if (targetPlayer != BeamNetwork.LocalPlayer)
        {
            if (changedProps.ContainsKey(userKey))
            {
                // The value is cast to int, the type SendUserCreated wrote.
                OnUserCreated(targetPlayer.ActorNumber, (int)changedProps[userKey]);
            }
        }
    }
}

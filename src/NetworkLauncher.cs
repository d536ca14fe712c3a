/*
 * Singleton that runs the launcher's connection flow over BeamNetwork. Connect starts a master
 * connection and shows the loading page. OnConnectedToMaster publishes the user info, then creates
 * "Local Session" in offline mode or opens the join page. CreateRoom and JoinRoom both end in
 * OnJoinedRoom, which loads the workspace scene through SceneLoader. Failure callbacks close the
 * loading page and write a message into feedbackText. OnRoomListUpdate maintains the rooms
 * dictionary that CreateRoomPage counts when naming new rooms.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using BeamNetworking;
using TMPro;

public class NetworkLauncher : MonoBehaviourBeamCallbacks
{
    public static NetworkLauncher instance;

    [Header("UI")]
    public UIPager startPage;
    public UIPager joinRoomPage;
    public TextMeshProUGUI feedbackText;

    [Header("Loading Page")]
    public LoadingPage loadingPage;

    [Space(15f, order = 2)]
    [Header("User Info", order = 3)]
    public string userID;
    public Color tshirtColor = Color.white;

    [Header("Network Info")]
    public int port = 1300;
    public string serverAddress;

    public string version;
    public string roomID;
   
    /// <summary>
    /// Keyed by RoomInfo.Name and filled only by OnRoomListUpdate.
    /// </summary>
    public Dictionary<string, RoomInfo> rooms = new Dictionary<string, RoomInfo>();

    [Header("FOR TESTING")]
    public bool debugging;
    public bool testing;
    private string testRoomID = "testroom";

    protected bool skipSetup = false;
    /// <summary>
    /// True from Connect until OnConnectedToMaster or OnDisconnected. It blocks repeat Connect
    /// calls and decides whether a disconnect is reported as a failure.
    /// </summary>
    private bool isConnecting;
 
    private void GetApplicationVersion()
    {
        // Example: an application version of "1.2" gives "v1.2".
        version = "v" + Application.version;
    }

    /// <summary>
    /// Unity calls OnValidate in the Editor, so version is refreshed only there, when inspector
    /// values change.
    /// </summary>
    private void OnValidate()
    {
        GetApplicationVersion();
    }

    protected virtual void Awake()
    {
        // A second launcher destroys its own GameObject and returns before the debug log. The
        // first instance keeps the static reference.
        if (instance != null && instance != this)
        {
            Destroy(gameObject);
            return;
        }

        instance = this;

        if (debugging)
        {
            Debug.Log(gameObject.name + " - Awake");
        }
    }

    public override void OnEnable()
    {
        base.OnEnable();

        feedbackText.text = string.Empty;
        loadingPage.Close();

        // Enabling the launcher drops any live connection, so the flow always restarts from the
        // start page.
        if (BeamNetwork.IsConnected)
        {
            Disconnect();
        }

        startPage.OpenPage();
    }

    public virtual void CloseApplication()
    {
        Application.Quit();
    }

    /// <summary>
    /// Only switches BeamNetwork to offline mode and sets the name. The room is then created from
    /// OnConnectedToMaster, which checks OfflineMode.
    /// </summary>
    public void StartLocalSession()
    {
        feedbackText.text = string.Empty;

        userID = "Local User";
        
        BeamNetwork.OfflineMode = true;
    }

    public void Connect()
    {
        feedbackText.text = string.Empty;

        // While an attempt is pending, further calls only clear the feedback text.
        if (isConnecting)
        {
            return;
        }

        if (debugging)
        {
            Debug.Log(gameObject.name + " - Connect");
        }

        isConnecting = true;

        BeamNetwork.ConnectToMaster(serverAddress, port);

        loadingPage.Open("Connecting to network");
    }

    /// <summary>
    /// Publishes userID both as a custom player property and as the nickname, and tshirtColor as a
    /// property (the colour others show for this user), so other clients and
    /// NetworkUser object names can read it.
    /// </summary>
    protected virtual void SetUserInfo()
    {
        // System.Collections.Hashtable, which the custom-property call takes.
        var ht = new Hashtable();
        ht.Add("userID", userID);
        // Colour is sent as four floats in r, g, b, a order. For example, white becomes {1, 1, 1,
        // 1}.
        ht.Add("tshirtColor", new float[] { tshirtColor.r, tshirtColor.g, tshirtColor.b, tshirtColor.a });

        BeamNetwork.LocalPlayer.SetCustomProperties(ht);
        BeamNetwork.NickName = userID;

        if (debugging)
        {
            Debug.Log(gameObject.name + " - Set User Nickname to " + BeamNetwork.NickName);
        }
    }

    public void CreateRoom(string roomID)
    {
        if (debugging)
        {
            Debug.Log(gameObject.name + " - CreateRoom - " + roomID);
        }

        // Rooms are open and listed, hold at most 15 players, and keep their cached data when a
        // player leaves.
        RoomOptions roomOptions = new RoomOptions()
        {
            IsOpen = true,
            IsVisible = true,
            MaxPlayers = 15,
            CleanupCacheOnLeave = false
        };

        // The room ID is recorded before the request is sent, whether or not creation later
        // succeeds.
        this.roomID = roomID;
        BeamNetwork.CreateRoom(roomID, roomOptions);

        loadingPage.Open("Creating " + roomID);
    }

    public void JoinRoom(RoomInfo room)
    {
        // Uses the room's Name, the same key the rooms dictionary uses.
        JoinRoom(room.Name);
    }

    public void JoinRoom(string roomID)
    {
        feedbackText.text = string.Empty;

        this.roomID = roomID;

        if (debugging)
        {
            Debug.Log(gameObject.name + " - JoinRoom - " + roomID);
        }

        BeamNetwork.JoinRoom(roomID);

        loadingPage.Open("Joining " + roomID);
    }

    public void Disconnect()
    {
        feedbackText.text = string.Empty;

        if (debugging)
        {
            Debug.Log(gameObject.name + " - Disconnect");
        }

        BeamNetwork.Disconnect();
    }

    public override void OnConnectedToMaster()
    {
        // User info is published on reaching the master, before any room is created or joined.
        SetUserInfo();

        // The attempt is over, so a later disconnect no longer counts as a connection failure.
        isConnecting = false;
        loadingPage.Close();

        if (BeamNetwork.OfflineMode)
        {
            CreateRoom("Local Session");
        }
        else
        {
            joinRoomPage.OpenPage();
        }
    }

    public override void OnCreatedRoom()
    {
        if (debugging)
        {
            Debug.Log(gameObject.name + " - OnCreatedRoom - " + BeamNetwork.CurrentRoom.Name);
        }
    }

    public override void OnCreateRoomFailed(short returnCode, string message)
    {
        if (debugging)
        {
            Debug.Log(gameObject.name + " - OnCreateRoomFailed - " + message);
        }

        loadingPage.Close();

        feedbackText.text = "Failed to create session - " + message;
    }

    public override void OnJoinedRoom()
    {
        if (debugging)
        {
            Debug.Log(gameObject.name + " - OnJoinedRoom - " + BeamNetwork.CurrentRoom.Name);
        }

        loadingPage.Close();
        // This page closes first, and SceneLoader then opens its own loading page with the new
        // status.
        SceneLoader.instance.LoadScene(RelaySceneIndex.WORKSPACE, "Loading Relay Workspace");
    }

    public override void OnJoinRoomFailed(short returnCode, string message)
    {
        if (debugging)
        {
            Debug.Log(gameObject.name + " - OnJoinRoomFailed - " + message, this);
        }

        loadingPage.Close();

        feedbackText.text = "Failed to join session - " + message;
    }

    public override void OnLeftRoom()
    {
        if (debugging)
        {
            Debug.Log(gameObject.name + " - OnLeftRoom", this);
        }

        loadingPage.Close();
    }

    public override void OnDisconnected(DisconnectCause cause)
    {
        if (debugging)
        {
            Debug.Log(gameObject.name + " - OnDisconnected", this);
        }

        // This is the only callback here that checks loadingPage for null before closing it.
        if (loadingPage != null)
        {
            loadingPage.Close();

        }

        // A disconnect is reported only while a connection attempt is pending. The Disconnect call
        // in OnEnable, for example, leaves feedbackText empty.
        if (isConnecting)
        {
            feedbackText.text = "Failed to connect to network - " + cause.ToString();
            isConnecting = false;
        }
        
    }

    public override void OnPlayerEnteredRoom(Player newPlayer)
    {
        if (debugging)
        {
            Debug.Log(gameObject.name + " - OnPlayerEnteredRoom - " + newPlayer.NickName, this);
        }
    }

    public override void OnPlayerLeftRoom(Player otherPlayer)
    {
        if (debugging)
        {
            Debug.Log(gameObject.name + " - OnPlayerLeftRoom - " + otherPlayer.NickName, this);
        }
    }

    public override void OnPlayerPropertiesUpdate(Player targetPlayer, Hashtable changedProps)
    {
        if (debugging)
        {
            Debug.Log(gameObject.name + " - OnPlayerPropertiesUpdate", this);
        }

        // The base class still receives the update after logging.
        base.OnPlayerPropertiesUpdate(targetPlayer, changedProps);
    }

    public override void OnRoomPropertiesUpdate(Hashtable propertiesThatChanged)
    {
        if (debugging)
        {
            Debug.Log(gameObject.name + " - OnRoomPropertiesUpdate", this);
        }

        base.OnRoomPropertiesUpdate(propertiesThatChanged);
    }

    /// <summary>
    /// Called when the list of available rooms is updated.
    /// </summary>
    /// <param name="roomList">The updated list of rooms.</param>
    public override void OnRoomListUpdate(List<RoomInfo> roomList)
    {
        //Iterate through the list
        foreach (RoomInfo info in roomList)
        {
            //If the dictionary contains a value for the matching key
            if (rooms.ContainsKey(info.Name))
            {
                //and indicates that the room has been removed, remove it
                if (info.RemovedFromList)
                {
                    rooms.Remove(info.Name);
                }
                //Otherwise update the values
                else
                {
                    rooms[info.Name] = info;
                }
            }
            //Otherwise, if there is no match in the dictionary and the room has NOT been removed, add it
            else if (!info.RemovedFromList)
            {
                rooms[info.Name] = info;
            }
        }

        if (debugging)
        {
            // Example: rooms "A" and "B" log " - A\n - B\n", in dictionary enumeration order.
            string roomString = "";
            foreach (KeyValuePair<string, RoomInfo> item in rooms)
            {
                roomString = roomString + " - " + item.Key + "\n";
            }
            Debug.Log(gameObject.name + " - OnRoomListUpdate\nRooms:\n" + roomString, this);
        }

    }

    private void OnGUI()
    {
       
    }

}

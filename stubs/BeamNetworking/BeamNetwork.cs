// Stand-in for the networking library's client (stubs/BeamNetworking), a small working replacement: connection, rooms, callbacks, instantiation, RPC routing.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace BeamNetworking
{
    /// <summary>
    /// The local client. Online it talks to a RelayServer of this process; what the server sends is
    /// queued and dispatched once a frame by a hidden handler while IsMessageQueueRunning. In offline
    /// mode everything happens locally and at once.
    /// </summary>
    public static class BeamNetwork
    {
        private static bool offline, connected, loadingLevel;
        private static RelayServer server;
        private static RelayClient conn;
        private static Room room;
        private static Player localPlayer = new Player(-1, "", null, true);
        private static int lastSubId;
        private static BeamNetworkHandler handler;
        private static readonly Queue<RelayMsg> queue = new Queue<RelayMsg>();
        private static readonly List<object> targets = new List<object>();
        /// <summary>Owners set by ownership changes, applied to views that register later.</summary>
        internal static readonly Dictionary<int, int> knownOwners = new Dictionary<int, int>();

        /// <summary>While false nothing incoming is dispatched.</summary>
        public static bool IsMessageQueueRunning { get; set; } = true;

        /// <summary>When a scene finishes loading while this is set, it is cleared and the message queue runs again.</summary>
        public static bool loadingLevelAndPausedNetwork
        {
            get { return loadingLevel; }
            set
            {
                loadingLevel = value;
                if (value) EnsureHandler();
            }
        }

        public static bool AutomaticallySyncScene { get; set; }

        public static double Time => UnityEngine.Time.time;

        public static bool IsConnected => offline || connected;
        public static bool InRoom => room != null;
        public static Room CurrentRoom => room;
        public static Player LocalPlayer => localPlayer;
        public static bool IsMasterClient => offline || (room != null && room.MasterClientId == localPlayer.ActorNumber);

        public static Player[] PlayerList =>
            room == null ? new Player[0] : room.Players.Values.OrderBy(p => p.ActorNumber).ToArray();

        public static string NickName
        {
            get { return localPlayer.NickName; }
            set { localPlayer.NickName = value ?? ""; }
        }

        /// <summary>Setting it connects at once and calls OnConnectedToMaster; clearing it drops the offline room.</summary>
        public static bool OfflineMode
        {
            get { return offline; }
            set
            {
                if (value == offline) return;
                if (value && conn != null)
                {
                    Debug.LogError("BeamNetwork: can't start offline mode while connected");
                    return;
                }
                offline = value;
                if (value)
                {
                    EnsureHandler();
                    Call<IConnectionCallbacks>(t => t.OnConnectedToMaster());
                }
                else
                {
                    ClearRoom();
                }
            }
        }

        /// <summary>Connects to the RelayServer listening there; completes (or fails) on a later frame.</summary>
        public static bool ConnectToMaster(string address, int port)
        {
            if (offline || conn != null)
            {
                Debug.LogError("BeamNetwork: ConnectToMaster while " + (offline ? "offline" : "connected"));
                return false;
            }
            EnsureHandler();
            var c = new RelayClient();
            c.Deliver = m => { if (conn == c) Enqueue(m); };
            conn = c;
            server = RelayServer.Find(address, port);
            if (server == null)
            {
                Enqueue(new RelayMsg { Kind = MsgKind.Disconnected, Code = (short)DisconnectCause.ExceptionOnConnect });
            }
            else
            {
                server.Connect(c);
            }
            return true;
        }

        /// <summary>Leaves the room (OnLeftRoom), then disconnects (OnDisconnected).</summary>
        public static void Disconnect()
        {
            if (offline)
            {
                offline = false;
            }
            else if (conn != null)
            {
                var s = server;
                var c = conn;
                conn = null;
                server = null;
                connected = false;
                queue.Clear();
                s?.Disconnect(c);
            }
            else
            {
                return;
            }
            LeaveLocal();
            Call<IConnectionCallbacks>(t => t.OnDisconnected(DisconnectCause.DisconnectByClientLogic));
        }

        public static bool CreateRoom(string roomName, RoomOptions roomOptions = null) => Enter(roomName, roomOptions, true);

        public static bool JoinRoom(string roomName) => Enter(roomName, null, false);

        private static bool Enter(string roomName, RoomOptions options, bool create)
        {
            if (offline && room == null)
            {
                room = new Room { Name = roomName, MasterClientId = 1 };
                localPlayer.ActorNumber = 1;
                room.Add(localPlayer);
                lastSubId = 0;
                Call<IMatchmakingCallbacks>(t => t.OnCreatedRoom());
                Call<IMatchmakingCallbacks>(t => t.OnJoinedRoom());
                return true;
            }
            if (!connected || room != null)
            {
                Debug.LogError("BeamNetwork: " + (create ? "CreateRoom" : "JoinRoom") + " needs a master connection and no room");
                return false;
            }
            if (create) server.Create(conn, roomName, options, localPlayer.NickName, localPlayer.CustomProperties);
            else server.Join(conn, roomName, localPlayer.NickName, localPlayer.CustomProperties);
            return true;
        }

        public static bool LeaveRoom()
        {
            if (room == null) return false;
            if (!offline)
            {
                queue.Clear();
                server?.LeaveRoom(conn);
            }
            LeaveLocal();
            return true;
        }

        private static void LeaveLocal()
        {
            if (room == null) return;
            ClearRoom();
            Call<IMatchmakingCallbacks>(t => t.OnLeftRoom());
        }

        private static void ClearRoom()
        {
            room?.Remove(localPlayer.ActorNumber);
            room = null;
            localPlayer.ActorNumber = -1;
            knownOwners.Clear();
        }

        public static bool SetPlayerCustomProperties(Hashtable customProperties) => localPlayer.SetCustomProperties(customProperties);

        internal static bool SetPlayerProperties(Player p, Hashtable props)
        {
            if (props == null) return false;
            if (room == null || p.room != room)
            {
                // Outside a room the local player's properties are kept and sent when it enters one.
                if (p.IsLocal) BeamData.Merge(p.CustomProperties, props);
                return p.IsLocal;
            }
            if (p.IsLocal || offline) BeamData.Merge(p.CustomProperties, props);
            if (offline)
            {
                var changed = (Hashtable)BeamData.Copy(props);
                Call<IInRoomCallbacks>(t => t.OnPlayerPropertiesUpdate(p, changed));
            }
            else
            {
                server?.SetPlayerProps(conn, p.ActorNumber, props);
            }
            return true;
        }

        internal static bool SetRoomProperties(Room r, Hashtable props)
        {
            if (props == null || r != room) return false;
            BeamData.Merge(r.CustomProperties, props);
            if (offline)
            {
                var changed = (Hashtable)BeamData.Copy(props);
                Call<IInRoomCallbacks>(t => t.OnRoomPropertiesUpdate(changed));
            }
            else
            {
                server?.SetRoomProps(conn, props);
            }
            return true;
        }

        /// <summary>
        /// Instantiates the Resources prefab with its view IDs and owner set before Awake, here and
        /// (buffered) on the other clients.
        /// </summary>
        public static GameObject Instantiate(string prefabName, Vector3 position, Quaternion rotation)
        {
            if (room == null)
            {
                Debug.LogError("BeamNetwork: Instantiate of " + prefabName + " needs a room");
                return null;
            }
            var prefab = Resources.Load<GameObject>(prefabName);
            int count = prefab == null ? 0 : prefab.GetComponentsInChildren<BeamView>(true).Length;
            if (count == 0)
            {
                Debug.LogError("BeamNetwork: no prefab with a BeamView at Resources path " + prefabName);
                return null;
            }
            var ids = new int[count];
            for (int i = 0; i < count; i++) ids[i] = localPlayer.ActorNumber * 1000 + ++lastSubId;
            if (!offline) server?.Instantiate(conn, new RelayMsg { Name = prefabName, Pos = position, Rot = rotation, ViewIDs = ids });
            return Spawn(prefab, position, rotation, ids, localPlayer.ActorNumber);
        }

        private static GameObject Spawn(GameObject prefab, Vector3 position, Quaternion rotation, int[] ids, int owner)
        {
            GameObject go = null;
            Engine.Build(() =>
            {
                go = UnityEngine.Object.Instantiate(prefab, position, rotation) as GameObject;
                var views = go.GetComponentsInChildren<BeamView>(true);
                for (int i = 0; i < views.Length && i < ids.Length; i++) views[i].Setup(ids[i], owner, go);
            });
            return go;
        }

        /// <summary>Destroys a networked object here and on the others (owner, master client or offline only).</summary>
        public static void Destroy(GameObject targetGo)
        {
            if (targetGo == null) return;
            var views = targetGo.GetComponentsInChildren<BeamView>(true);
            if (room != null && !offline && views.Length > 0)
            {
                if (views[0].OwnerActorNr != localPlayer.ActorNumber && !IsMasterClient)
                {
                    Debug.LogError("BeamNetwork: can't destroy " + targetGo.name + ", it is neither owned here nor is this the master client");
                    return;
                }
                server?.Destroy(conn, views.Select(v => v.ViewID).ToArray());
            }
            foreach (var v in views) v.Unregister();
            UnityEngine.Object.Destroy(targetGo);
        }

        public static void LoadLevel(int levelNumber)
        {
            EnsureHandler();
            SceneManager.LoadScene(levelNumber);
        }

        public static void AddCallbackTarget(object target)
        {
            if (target != null && !targets.Contains(target)) targets.Add(target);
        }

        public static void RemoveCallbackTarget(object target) => targets.Remove(target);

        /// <summary>Host API: drops the local client's state without callbacks (for tests).</summary>
        public static void Reset()
        {
            if (conn != null) server?.Disconnect(conn);
            conn = null;
            server = null;
            offline = connected = loadingLevel = false;
            room = null;
            localPlayer = new Player(-1, "", null, true);
            lastSubId = 0;
            queue.Clear();
            targets.Clear();
            knownOwners.Clear();
            BeamView.ClearAll();
            IsMessageQueueRunning = true;
            AutomaticallySyncScene = false;
        }

        internal static void Call<T>(Action<T> callback) where T : class
        {
            targets.RemoveAll(t => t is UnityEngine.Object o && o == null);
            foreach (var t in targets.ToArray())
            {
                if (t is T x) Safe(t, () => callback(x));
            }
        }

        /// <summary>Runs one callback; like the engine, an exception is logged and the others still run.</summary>
        internal static void Safe(object target, Action call)
        {
            if (target is UnityEngine.Object o && o == null) return;
            try
            {
                call();
            }
            catch (Exception e)
            {
                Debug.LogError(e.ToString());
            }
        }

        internal static void Rpc(BeamView view, string method, RpcTarget target, object[] args)
        {
            bool local = target == RpcTarget.AllBuffered;
            if (offline)
            {
                if (local) view.Invoke(method, args);
                return;
            }
            if (room == null)
            {
                Debug.LogError("BeamNetwork: RPC " + method + " needs a room");
                return;
            }
            server?.Rpc(conn, new RelayMsg { ViewID = view.ViewID, Name = method, Args = (object[])BeamData.Copy(args) }, target != RpcTarget.Others);
            if (local) view.Invoke(method, args);
        }

        internal static void SendOwner(BeamView view, int actor)
        {
            if (!offline) server?.Owner(conn, view.ViewID, actor);
        }

        internal static void SendOwnerRequest(BeamView view)
        {
            if (!offline && room != null) server?.RequestOwner(conn, view.ViewID);
        }

        private static void Enqueue(RelayMsg m)
        {
            queue.Enqueue(m);
            EnsureHandler();
        }

        private static void EnsureHandler()
        {
            if (handler != null) return;
            var go = new GameObject("BeamNetworkHandler");
            go.hideFlags = HideFlags.HideInHierarchy;
            UnityEngine.Object.DontDestroyOnLoad(go);
            handler = go.AddComponent<BeamNetworkHandler>();
        }

        internal static void OnSceneLoaded()
        {
            if (!loadingLevel) return;
            loadingLevel = false;
            IsMessageQueueRunning = true;
        }

        /// <summary>Dispatches what was queued before this call, as long as the queue runs.</summary>
        internal static void Dispatch()
        {
            for (int n = queue.Count; n > 0 && queue.Count > 0 && IsMessageQueueRunning; n--)
            {
                var m = queue.Dequeue();
                try
                {
                    Handle(m);
                }
                catch (Exception e)
                {
                    Debug.LogError("BeamNetwork: handling " + m + " threw " + e);
                }
            }
        }

        private static void Handle(RelayMsg m)
        {
            switch (m.Kind)
            {
                case MsgKind.Connected:
                    connected = true;
                    Call<IConnectionCallbacks>(t => t.OnConnectedToMaster());
                    return;
                case MsgKind.Disconnected:
                    conn = null;
                    server = null;
                    connected = false;
                    queue.Clear();
                    LeaveLocal();
                    Call<IConnectionCallbacks>(t => t.OnDisconnected((DisconnectCause)m.Code));
                    return;
                case MsgKind.RoomList:
                    if (room == null) Call<ILobbyCallbacks>(t => t.OnRoomListUpdate(m.Rooms));
                    return;
                case MsgKind.CreateFailed:
                    Call<IMatchmakingCallbacks>(t => t.OnCreateRoomFailed(m.Code, m.Text));
                    return;
                case MsgKind.JoinFailed:
                    Call<IMatchmakingCallbacks>(t => t.OnJoinRoomFailed(m.Code, m.Text));
                    return;
                case MsgKind.Joined:
                    room = new Room { Name = m.Info.Name, CustomProperties = m.Info.CustomProperties, MasterClientId = m.Master };
                    localPlayer.ActorNumber = m.Actor;
                    foreach (var p in m.Players) room.Add(p.actor == m.Actor ? localPlayer : new Player(p.actor, p.nick, p.props, false));
                    lastSubId = 0;
                    knownOwners.Clear();
                    if (m.Created) Call<IMatchmakingCallbacks>(t => t.OnCreatedRoom());
                    Call<IMatchmakingCallbacks>(t => t.OnJoinedRoom());
                    return;
            }

            if (room == null) return;
            var player = room.GetPlayer(m.Actor);
            BeamView view = BeamView.Find(m.ViewID);
            switch (m.Kind)
            {
                case MsgKind.PlayerEntered:
                    var entered = new Player(m.Actor, m.Name, m.Props, false);
                    room.Add(entered);
                    Call<IInRoomCallbacks>(t => t.OnPlayerEnteredRoom(entered));
                    break;
                case MsgKind.PlayerLeft:
                    var left = room.Remove(m.Actor);
                    if (left != null) Call<IInRoomCallbacks>(t => t.OnPlayerLeftRoom(left));
                    break;
                case MsgKind.MasterSwitched:
                    room.MasterClientId = m.Actor;
                    Call<IInRoomCallbacks>(t => t.OnMasterClientSwitched(player));
                    break;
                case MsgKind.RoomProps:
                    BeamData.Merge(room.CustomProperties, m.Props);
                    Call<IInRoomCallbacks>(t => t.OnRoomPropertiesUpdate(m.Props));
                    break;
                case MsgKind.PlayerProps:
                    if (player == null) break;
                    BeamData.Merge(player.CustomProperties, m.Props);
                    Call<IInRoomCallbacks>(t => t.OnPlayerPropertiesUpdate(player, m.Props));
                    break;
                case MsgKind.Instantiate:
                    var prefab = Resources.Load<GameObject>(m.Name);
                    if (prefab == null) Debug.LogError("BeamNetwork: received instantiation of unknown prefab " + m.Name);
                    else Spawn(prefab, m.Pos, m.Rot, m.ViewIDs, m.Actor);
                    break;
                case MsgKind.Destroy:
                    foreach (int id in m.ViewIDs) knownOwners.Remove(id);
                    var target = m.ViewIDs.Select(BeamView.Find).FirstOrDefault(v => v != null);
                    if (target == null) break;
                    var root = target.instantiationRoot != null ? target.instantiationRoot : target.gameObject;
                    foreach (var v in root.GetComponentsInChildren<BeamView>(true)) v.Unregister();
                    UnityEngine.Object.Destroy(root);
                    break;
                case MsgKind.Rpc:
                    if (view == null) Debug.LogWarning("BeamNetwork: RPC " + m.Name + " for unknown view " + m.ViewID);
                    else view.Invoke(m.Name, m.Args);
                    break;
                case MsgKind.Owner:
                    knownOwners[m.ViewID] = m.Actor;
                    if (view != null) view.SetOwner(m.Actor);
                    break;
                case MsgKind.OwnerRequest:
                    if (view == null || !view.IsMine) break;
                    if (view.OwnershipTransfer == OwnershipOption.Takeover) view.TransferOwnership(m.Actor);
                    else if (view.OwnershipTransfer == OwnershipOption.Request)
                        Call<IBeamOwnershipCallbacks>(t => t.OnOwnershipRequest(view, player));
                    break;
            }
        }
    }

    /// <summary>Hidden DontDestroyOnLoad behaviour that dispatches the incoming messages once a frame.</summary>
    internal class BeamNetworkHandler : MonoBehaviour
    {
        private void Awake() => SceneManager.sceneLoaded += SceneLoaded;

        private void OnDestroy() => SceneManager.sceneLoaded -= SceneLoaded;

        private void SceneLoaded(Scene scene, LoadSceneMode mode) => BeamNetwork.OnSceneLoaded();

        private void Update() => BeamNetwork.Dispatch();
    }
}

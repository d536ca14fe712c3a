// Stand-in for the networking library's relay server (stubs/BeamNetworking), host API: a client of the relay that the host drives to play another user.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace BeamNetworking
{
    /// <summary>
    /// A real client of a RelayServer without a scene: it keeps its own view state (owners per view
    /// ID) and logs what reached it. Its calls are processed by the server at once; what they send
    /// to the local client is dispatched on the local client's next frame.
    /// </summary>
    public class RemotePlayer
    {
        private readonly RelayClient conn = new RelayClient();
        private RelayServer server;
        private int lastSubId;

        public RemotePlayer(string nickName)
        {
            NickName = nickName;
            conn.Deliver = Receive;
        }

        public string NickName { get; private set; }
        public Hashtable CustomProperties { get; } = new Hashtable();
        public int ActorNumber => conn.Actor;
        public bool IsConnected => server != null;
        public bool InRoom => RoomName != null;
        public string RoomName { get; private set; }
        public int MasterClientId { get; private set; }
        public bool IsMasterClient => InRoom && MasterClientId == ActorNumber;
        public Hashtable RoomProperties { get; } = new Hashtable();
        /// <summary>Nicknames of the room's players by actor number, this one included.</summary>
        public Dictionary<int, string> Players { get; } = new Dictionary<int, string>();
        /// <summary>The owner's actor number per view ID, as far as this client knows.</summary>
        public Dictionary<int, int> ViewOwners { get; } = new Dictionary<int, int>();
        /// <summary>The lobby's room list while in no room.</summary>
        public Dictionary<string, RoomInfo> Rooms { get; } = new Dictionary<string, RoomInfo>();

        public List<(int viewID, string method, object[] args)> ReceivedRpcs { get; } = new List<(int, string, object[])>();
        public List<(int actor, Hashtable props)> PlayerPropertyUpdates { get; } = new List<(int, Hashtable)>();
        public List<Hashtable> RoomPropertyUpdates { get; } = new List<Hashtable>();
        public List<(int viewID, int requester)> OwnershipRequests { get; } = new List<(int, int)>();
        public List<(string prefabPath, int[] viewIDs, int owner)> Instantiations { get; } = new List<(string, int[], int)>();
        public List<int> DestroyedViews { get; } = new List<int>();
        /// <summary>Every message that reached this client, as text.</summary>
        public List<string> Log { get; } = new List<string>();
        /// <summary>Why the last connect, create or join failed.</summary>
        public string LastError { get; private set; }

        public bool Connect(string address, int port)
        {
            if (server != null) return true;
            server = RelayServer.Find(address, port);
            if (server == null)
            {
                LastError = DisconnectCause.ExceptionOnConnect.ToString();
                return false;
            }
            server.Connect(conn);
            return true;
        }

        public void Disconnect()
        {
            server?.Disconnect(conn);
            server = null;
            ClearRoom();
        }

        public bool CreateRoom(string roomName, RoomOptions options = null)
        {
            server?.Create(conn, roomName, options, NickName, CustomProperties);
            return InRoom;
        }

        public bool JoinRoom(string roomName)
        {
            server?.Join(conn, roomName, NickName, CustomProperties);
            return InRoom;
        }

        public void LeaveRoom()
        {
            if (!InRoom) return;
            ClearRoom();
            server.LeaveRoom(conn);
        }

        public void SetCustomProperties(Hashtable props)
        {
            BeamData.Merge(CustomProperties, props);
            if (InRoom) server.SetPlayerProps(conn, ActorNumber, props);
        }

        public void SetRoomProperties(Hashtable props)
        {
            if (InRoom) server.SetRoomProps(conn, props);
        }

        /// <summary>Instantiates the Resources prefab on the others; returns its view IDs (actor * 1000 + n).</summary>
        public int[] Instantiate(string prefabPath, Vector3 position, Quaternion rotation)
        {
            var prefab = Resources.Load<GameObject>(prefabPath);
            int count = prefab == null ? 0 : prefab.GetComponentsInChildren<BeamView>(true).Length;
            if (!InRoom || count == 0) return null;
            var ids = Enumerable.Range(0, count).Select(i => ActorNumber * 1000 + ++lastSubId).ToArray();
            Instantiations.Add((prefabPath, ids, ActorNumber));
            foreach (int id in ids) ViewOwners[id] = ActorNumber;
            server.Instantiate(conn, new RelayMsg { Name = prefabPath, Pos = position, Rot = rotation, ViewIDs = (int[])ids.Clone() });
            return ids;
        }

        /// <summary>Sends an RPC to a view; the "local part" of All targets is recorded in ReceivedRpcs.</summary>
        public void RPC(int viewID, string method, RpcTarget target, params object[] args)
        {
            if (!InRoom) return;
            args = args ?? new object[0];
            bool toMaster = target == RpcTarget.MasterClient;
            if (target == RpcTarget.All || target == RpcTarget.AllBuffered || (toMaster && IsMasterClient))
            {
                ReceivedRpcs.Add((viewID, method, (object[])BeamData.Copy(args)));
            }
            if (toMaster && IsMasterClient) return;
            bool buffered = target == RpcTarget.AllBuffered || target == RpcTarget.OthersBuffered || target == RpcTarget.AllBufferedViaServer;
            bool toSelf = target == RpcTarget.AllViaServer || target == RpcTarget.AllBufferedViaServer;
            server.Rpc(conn, new RelayMsg { ViewID = viewID, Name = method, Args = (object[])BeamData.Copy(args) }, toSelf, toMaster, buffered);
        }

        public void TransferOwnership(int viewID, int actor)
        {
            if (!InRoom) return;
            ViewOwners[viewID] = actor;
            server.Owner(conn, viewID, actor);
        }

        /// <summary>Asks the view's owner; a Takeover view is handed over by the owner's client, a Request view goes to its callbacks.</summary>
        public void RequestOwnership(int viewID)
        {
            if (InRoom) server.RequestOwner(conn, viewID);
        }

        private void ClearRoom()
        {
            RoomName = null;
            MasterClientId = 0;
            RoomProperties.Clear();
            Players.Clear();
            ViewOwners.Clear();
        }

        private void Receive(RelayMsg m)
        {
            Log.Add(m.ToString());
            switch (m.Kind)
            {
                case MsgKind.Disconnected:
                    server = null;
                    ClearRoom();
                    break;
                case MsgKind.RoomList:
                    if (InRoom) break;
                    foreach (var r in m.Rooms)
                    {
                        if (r.RemovedFromList) Rooms.Remove(r.Name);
                        else Rooms[r.Name] = r;
                    }
                    break;
                case MsgKind.CreateFailed:
                case MsgKind.JoinFailed:
                    LastError = m.Text;
                    break;
                case MsgKind.Joined:
                    Rooms.Clear();
                    RoomName = m.Name;
                    MasterClientId = m.Master;
                    lastSubId = 0;
                    BeamData.Merge(RoomProperties, m.Info.CustomProperties);
                    foreach (var p in m.Players) Players[p.actor] = p.nick;
                    break;
                case MsgKind.PlayerEntered:
                    Players[m.Actor] = m.Name;
                    break;
                case MsgKind.PlayerLeft:
                    Players.Remove(m.Actor);
                    break;
                case MsgKind.MasterSwitched:
                    MasterClientId = m.Actor;
                    break;
                case MsgKind.Nick:
                    Players[m.Actor] = m.Name;
                    break;
                case MsgKind.RoomProps:
                    BeamData.Merge(RoomProperties, m.Props);
                    RoomPropertyUpdates.Add(m.Props);
                    break;
                case MsgKind.PlayerProps:
                    if (m.Actor == ActorNumber) BeamData.Merge(CustomProperties, m.Props);
                    PlayerPropertyUpdates.Add((m.Actor, m.Props));
                    break;
                case MsgKind.Instantiate:
                    Instantiations.Add((m.Name, m.ViewIDs, m.Actor));
                    foreach (int id in m.ViewIDs) ViewOwners[id] = m.Actor;
                    break;
                case MsgKind.Destroy:
                    DestroyedViews.AddRange(m.ViewIDs);
                    foreach (int id in m.ViewIDs) ViewOwners.Remove(id);
                    break;
                case MsgKind.Rpc:
                    ReceivedRpcs.Add((m.ViewID, m.Name, m.Args));
                    break;
                case MsgKind.Owner:
                    ViewOwners[m.ViewID] = m.Actor;
                    break;
                case MsgKind.OwnerRequest:
                    OwnershipRequests.Add((m.ViewID, m.Actor));
                    break;
            }
        }
    }
}

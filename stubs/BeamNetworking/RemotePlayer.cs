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

        private readonly string nickName;

        public RemotePlayer(string nickName)
        {
            this.nickName = nickName;
            conn.Deliver = Receive;
        }

        public Hashtable CustomProperties { get; } = new Hashtable();
        public int ActorNumber => conn.Actor;
        public bool InRoom { get; private set; }
        public Hashtable RoomProperties { get; } = new Hashtable();
        /// <summary>The owner's actor number per view ID, as far as this client knows.</summary>
        public Dictionary<int, int> ViewOwners { get; } = new Dictionary<int, int>();

        public List<(int viewID, string method, object[] args)> ReceivedRpcs { get; } = new List<(int, string, object[])>();
        public List<Hashtable> RoomPropertyUpdates { get; } = new List<Hashtable>();
        public List<(int viewID, int requester)> OwnershipRequests { get; } = new List<(int, int)>();
        /// <summary>Every message that reached this client, as text.</summary>
        public List<string> Log { get; } = new List<string>();

        public bool Connect(string address, int port)
        {
            if (server != null) return true;
            server = RelayServer.Find(address, port);
            if (server == null) return false;
            server.Connect(conn);
            return true;
        }

        public bool CreateRoom(string roomName)
        {
            server?.Create(conn, roomName, null, nickName, CustomProperties);
            return InRoom;
        }

        public bool JoinRoom(string roomName)
        {
            server?.Join(conn, roomName, nickName, CustomProperties);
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
            foreach (int id in ids) ViewOwners[id] = ActorNumber;
            server.Instantiate(conn, new RelayMsg { Name = prefabPath, Pos = position, Rot = rotation, ViewIDs = (int[])ids.Clone() });
            return ids;
        }

        /// <summary>Sends an RPC to a view; the "local part" of AllBuffered is recorded in ReceivedRpcs.</summary>
        public void RPC(int viewID, string method, RpcTarget target, params object[] args)
        {
            if (!InRoom) return;
            args = args ?? new object[0];
            if (target == RpcTarget.AllBuffered) ReceivedRpcs.Add((viewID, method, (object[])BeamData.Copy(args)));
            server.Rpc(conn, new RelayMsg { ViewID = viewID, Name = method, Args = (object[])BeamData.Copy(args) }, target != RpcTarget.Others);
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
            InRoom = false;
            RoomProperties.Clear();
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
                case MsgKind.Joined:
                    InRoom = true;
                    lastSubId = 0;
                    BeamData.Merge(RoomProperties, m.Info.CustomProperties);
                    break;
                case MsgKind.RoomProps:
                    BeamData.Merge(RoomProperties, m.Props);
                    RoomPropertyUpdates.Add(m.Props);
                    break;
                case MsgKind.PlayerProps:
                    if (m.Actor == ActorNumber) BeamData.Merge(CustomProperties, m.Props);
                    break;
                case MsgKind.Instantiate:
                    foreach (int id in m.ViewIDs) ViewOwners[id] = m.Actor;
                    break;
                case MsgKind.Destroy:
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

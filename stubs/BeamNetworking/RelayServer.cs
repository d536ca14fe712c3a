// Stand-in for the networking library's relay server (stubs/BeamNetworking), a plain in-process stand-in: rooms, lobby, properties, buffered events, ownership.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace BeamNetworking
{
    internal enum MsgKind
    {
        Connected, Disconnected, RoomList, Joined, CreateFailed, JoinFailed, PlayerEntered, PlayerLeft,
        MasterSwitched, RoomProps, PlayerProps, Instantiate, Destroy, Rpc, Owner, OwnerRequest
    }

    /// <summary>One message from the server to a client (or kept in a room's buffer).</summary>
    internal class RelayMsg
    {
        public MsgKind Kind;
        public int Sender, Actor, ViewID, Master;
        public short Code;
        public bool Created;
        public string Name, Text;
        public int[] ViewIDs;
        public object[] Args;
        public Hashtable Props;
        public Vector3 Pos;
        public Quaternion Rot;
        public RoomInfo Info;
        public List<RoomInfo> Rooms;
        public List<(int actor, string nick, Hashtable props)> Players;

        public RelayMsg Copy()
        {
            var c = (RelayMsg)MemberwiseClone();
            c.Args = (object[])BeamData.Copy(Args);
            c.Props = (Hashtable)BeamData.Copy(Props);
            c.ViewIDs = (int[])ViewIDs?.Clone();
            return c;
        }

        public override string ToString() =>
            (Kind + " actor " + Actor + (ViewID != 0 ? " view " + ViewID : "") + " " + Name + " " + Text).Trim();
    }

    /// <summary>Copies and merges of what travels over the network.</summary>
    internal static class BeamData
    {
        public static object Copy(object value)
        {
            switch (value)
            {
                case Hashtable h:
                    var t = new Hashtable();
                    foreach (DictionaryEntry e in h) t[e.Key] = Copy(e.Value);
                    return t;
                case object[] a when a.GetType() == typeof(object[]):
                    return Array.ConvertAll(a, Copy);
                case Array a:
                    return a.Clone();
                default:
                    return value;
            }
        }

        /// <summary>Sets each key to a copy of its value; a null value removes the key.</summary>
        public static void Merge(Hashtable target, Hashtable changes)
        {
            if (changes == null) return;
            foreach (DictionaryEntry e in changes)
            {
                if (e.Value == null) target.Remove(e.Key);
                else target[e.Key] = Copy(e.Value);
            }
        }
    }

    /// <summary>The server's end of one client connection.</summary>
    internal class RelayClient
    {
        public Action<RelayMsg> Deliver;
        public ServerRoom Room;
        public int Actor = -1;
    }

    internal class ServerRoom
    {
        public string Name;
        public int MaxPlayers, NextActor = 1;
        public bool IsOpen, IsVisible, CleanupCacheOnLeave, Removed;
        public Hashtable Props = new Hashtable();
        public readonly SortedDictionary<int, (RelayClient client, string nick, Hashtable props)> Members = new();
        /// <summary>Instantiations, buffered RPCs and ownership changes, replayed in order to joiners.</summary>
        public readonly List<RelayMsg> Buffer = new List<RelayMsg>();
        public readonly Dictionary<int, int> Owners = new Dictionary<int, int>();

        public int Master => Members.Count > 0 ? Members.Keys.First() : 0;
        public bool Full => MaxPlayers > 0 && Members.Count >= MaxPlayers;
        public bool Listed => !Removed && IsOpen && IsVisible && !Full;

        public RoomInfo Info() => new RoomInfo
        {
            Name = Name, PlayerCount = Members.Count, RemovedFromList = !Listed, CustomProperties = (Hashtable)BeamData.Copy(Props)
        };
    }

    /// <summary>
    /// The relay: listens under an address and port in this process; clients reach it through
    /// BeamNetwork.ConnectToMaster or RemotePlayer.Connect. Every call is processed at once.
    /// </summary>
    public class RelayServer
    {
        public const short GameIdAlreadyExists = 32766, GameFull = 32765, GameClosed = 32764, GameDoesNotExist = 32758, OperationNotAllowed = -3;

        private static readonly Dictionary<string, RelayServer> servers = new Dictionary<string, RelayServer>();
        private readonly Dictionary<string, ServerRoom> rooms = new Dictionary<string, ServerRoom>();
        private readonly List<RelayClient> clients = new List<RelayClient>();

        /// <summary>Starts listening under address:port (or returns the server already there).</summary>
        public static RelayServer Start(string address, int port)
        {
            string key = address + ":" + port;
            if (!servers.TryGetValue(key, out var s))
            {
                servers[key] = s = new RelayServer();
            }
            return s;
        }

        /// <summary>Stops every server; their clients are disconnected.</summary>
        public static void StopAll()
        {
            foreach (var s in servers.Values.ToList())
            {
                foreach (var c in s.clients.ToList())
                {
                    c.Deliver(new RelayMsg { Kind = MsgKind.Disconnected, Code = (short)DisconnectCause.DisconnectByServerLogic });
                }
                s.clients.Clear();
                s.rooms.Clear();
            }
            servers.Clear();
        }

        internal static RelayServer Find(string address, int port) =>
            servers.TryGetValue(address + ":" + port, out var s) ? s : null;

        internal void Connect(RelayClient c)
        {
            clients.Add(c);
            c.Deliver(new RelayMsg { Kind = MsgKind.Connected });
            SendLobby(c);
        }

        internal void Disconnect(RelayClient c)
        {
            Leave(c);
            clients.Remove(c);
        }

        internal void LeaveRoom(RelayClient c)
        {
            Leave(c);
            SendLobby(c);
        }

        internal void Create(RelayClient c, string name, RoomOptions options, string nick, Hashtable props)
        {
            if (string.IsNullOrEmpty(name)) name = Guid.NewGuid().ToString("N");
            if (c.Room != null || rooms.ContainsKey(name))
            {
                c.Deliver(new RelayMsg
                {
                    Kind = MsgKind.CreateFailed,
                    Code = c.Room != null ? OperationNotAllowed : GameIdAlreadyExists,
                    Text = c.Room != null ? "Already in a room" : "A room named '" + name + "' already exists"
                });
                return;
            }
            options = options ?? new RoomOptions();
            var r = new ServerRoom
            {
                Name = name, MaxPlayers = options.MaxPlayers, IsOpen = options.IsOpen, IsVisible = options.IsVisible,
                CleanupCacheOnLeave = options.CleanupCacheOnLeave
            };
            rooms[name] = r;
            Enter(c, r, nick, props, true);
        }

        internal void Join(RelayClient c, string name, string nick, Hashtable props)
        {
            rooms.TryGetValue(name ?? "", out var r);
            var (code, text) = c.Room != null ? (OperationNotAllowed, "Already in a room")
                : r == null ? (GameDoesNotExist, "Room '" + name + "' does not exist")
                : !r.IsOpen ? (GameClosed, "Room '" + name + "' is closed")
                : r.Full ? (GameFull, "Room '" + name + "' is full")
                : ((short)0, null);
            if (text != null)
            {
                c.Deliver(new RelayMsg { Kind = MsgKind.JoinFailed, Code = code, Text = text });
                return;
            }
            Enter(c, r, nick, props, false);
        }

        private void Enter(RelayClient c, ServerRoom r, string nick, Hashtable props, bool created)
        {
            c.Room = r;
            c.Actor = r.NextActor++;
            r.Members[c.Actor] = (c, nick, (Hashtable)BeamData.Copy(props) ?? new Hashtable());
            c.Deliver(new RelayMsg
            {
                Kind = MsgKind.Joined, Created = created, Actor = c.Actor, Master = r.Master, Name = r.Name, Info = r.Info(),
                Players = r.Members.Select(m => (m.Key, m.Value.nick, (Hashtable)BeamData.Copy(m.Value.props))).ToList()
            });
            foreach (var m in r.Buffer.ToList()) c.Deliver(m.Copy());
            // Players who join later still receive the others' player properties.
            foreach (var m in r.Members.Where(m => m.Key != c.Actor && m.Value.props.Count > 0))
                c.Deliver(new RelayMsg { Kind = MsgKind.PlayerProps, Sender = m.Key, Actor = m.Key, Props = (Hashtable)BeamData.Copy(m.Value.props) });
            ToRoom(r, c.Actor, new RelayMsg { Kind = MsgKind.PlayerEntered, Actor = c.Actor, Name = nick, Props = props });
            Lobby(r);
        }

        private void Leave(RelayClient c)
        {
            var r = c.Room;
            if (r == null) return;
            int actor = c.Actor, oldMaster = r.Master;
            r.Members.Remove(actor);
            c.Room = null;
            c.Actor = -1;
            if (r.Members.Count == 0)
            {
                r.Removed = true;
                rooms.Remove(r.Name);
            }
            else
            {
                if (r.CleanupCacheOnLeave)
                {
                    foreach (var m in r.Buffer.Where(m => m.Sender == actor).ToList())
                    {
                        r.Buffer.Remove(m);
                        if (m.Kind == MsgKind.Instantiate) DestroyViews(r, actor, m.ViewIDs);
                    }
                }
                ToRoom(r, 0, new RelayMsg { Kind = MsgKind.PlayerLeft, Actor = actor });
                if (oldMaster == actor) ToRoom(r, 0, new RelayMsg { Kind = MsgKind.MasterSwitched, Actor = r.Master });
            }
            Lobby(r);
        }

        internal void SetRoomProps(RelayClient c, Hashtable props)
        {
            if (c.Room == null || props == null) return;
            BeamData.Merge(c.Room.Props, props);
            ToRoom(c.Room, 0, new RelayMsg { Kind = MsgKind.RoomProps, Sender = c.Actor, Props = props });
        }

        internal void SetPlayerProps(RelayClient c, int actor, Hashtable props)
        {
            if (c.Room == null || props == null || !c.Room.Members.TryGetValue(actor, out var m)) return;
            BeamData.Merge(m.props, props);
            ToRoom(c.Room, 0, new RelayMsg { Kind = MsgKind.PlayerProps, Sender = c.Actor, Actor = actor, Props = props });
        }

        internal void Instantiate(RelayClient c, RelayMsg m)
        {
            if (c.Room == null) return;
            m.Kind = MsgKind.Instantiate;
            m.Sender = m.Actor = c.Actor;
            c.Room.Buffer.Add(m);
            foreach (int id in m.ViewIDs) c.Room.Owners[id] = c.Actor;
            ToRoom(c.Room, c.Actor, m);
        }

        internal void Destroy(RelayClient c, int[] viewIDs)
        {
            if (c.Room != null) DestroyViews(c.Room, c.Actor, viewIDs);
        }

        private void DestroyViews(ServerRoom r, int exceptActor, int[] ids)
        {
            r.Buffer.RemoveAll(m => ids.Contains(m.ViewID) || (m.ViewIDs != null && m.ViewIDs.Intersect(ids).Any()));
            foreach (int id in ids) r.Owners.Remove(id);
            ToRoom(r, exceptActor, new RelayMsg { Kind = MsgKind.Destroy, ViewIDs = ids });
        }

        /// <summary>Delivers an RPC to the others, keeping it for joiners when buffered.</summary>
        internal void Rpc(RelayClient c, RelayMsg m, bool buffered)
        {
            var r = c.Room;
            if (r == null) return;
            m.Kind = MsgKind.Rpc;
            m.Sender = c.Actor;
            if (buffered) r.Buffer.Add(m);
            ToRoom(r, c.Actor, m);
        }

        internal void Owner(RelayClient c, int viewID, int actor)
        {
            var r = c.Room;
            if (r == null) return;
            r.Owners[viewID] = actor;
            r.Buffer.RemoveAll(m => m.Kind == MsgKind.Owner && m.ViewID == viewID);
            var msg = new RelayMsg { Kind = MsgKind.Owner, Sender = c.Actor, ViewID = viewID, Actor = actor };
            r.Buffer.Add(msg);
            ToRoom(r, c.Actor, msg);
        }

        /// <summary>Passes an ownership request to the view's owner (the master client for scene views and left owners).</summary>
        internal void RequestOwner(RelayClient c, int viewID)
        {
            var r = c.Room;
            if (r == null) return;
            int owner = r.Owners.TryGetValue(viewID, out int o) && r.Members.ContainsKey(o) ? o : r.Master;
            if (owner != c.Actor && r.Members.TryGetValue(owner, out var m))
            {
                m.client.Deliver(new RelayMsg { Kind = MsgKind.OwnerRequest, Sender = c.Actor, ViewID = viewID, Actor = c.Actor });
            }
        }

        private static void ToRoom(ServerRoom r, int exceptActor, RelayMsg m)
        {
            foreach (var member in r.Members.ToList())
            {
                if (member.Key != exceptActor) member.Value.client.Deliver(m.Copy());
            }
        }

        /// <summary>Tells the clients in the lobby (connected, in no room) about a room's change.</summary>
        private void Lobby(ServerRoom r)
        {
            foreach (var c in clients.Where(c => c.Room == null).ToList())
            {
                c.Deliver(new RelayMsg { Kind = MsgKind.RoomList, Rooms = new List<RoomInfo> { r.Info() } });
            }
        }

        private void SendLobby(RelayClient c)
        {
            c.Deliver(new RelayMsg { Kind = MsgKind.RoomList, Rooms = rooms.Values.Where(r => r.Listed).Select(r => r.Info()).ToList() });
        }
    }
}

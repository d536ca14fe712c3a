// Stand-in for the networking library's client (stubs/BeamNetworking), a small working replacement: players, rooms, options, enums and callback interfaces.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace BeamNetworking
{
    public enum RpcTarget { Others, AllBuffered, OthersBuffered }

    public enum OwnershipOption { Fixed, Takeover, Request }

    public enum ViewSynchronization { Off, UnreliableOnChange }

    public enum DisconnectCause { ExceptionOnConnect, DisconnectByServerLogic, DisconnectByClientLogic }

    [AttributeUsage(AttributeTargets.Method)]
    public class BeamRPCAttribute : Attribute { }

    public interface IConnectionCallbacks
    {
        void OnConnectedToMaster();
        void OnDisconnected(DisconnectCause cause);
    }

    public interface IMatchmakingCallbacks
    {
        void OnCreatedRoom();
        void OnCreateRoomFailed(short returnCode, string message);
        void OnJoinedRoom();
        void OnJoinRoomFailed(short returnCode, string message);
        void OnLeftRoom();
    }

    public interface IInRoomCallbacks
    {
        void OnPlayerEnteredRoom(Player newPlayer);
        void OnPlayerLeftRoom(Player otherPlayer);
        void OnRoomPropertiesUpdate(Hashtable propertiesThatChanged);
        void OnPlayerPropertiesUpdate(Player targetPlayer, Hashtable changedProps);
        void OnMasterClientSwitched(Player newMasterClient);
    }

    public interface ILobbyCallbacks
    {
        void OnRoomListUpdate(List<RoomInfo> roomList);
    }

    public interface IBeamOwnershipCallbacks
    {
        void OnOwnershipRequest(BeamView targetView, Player requestingPlayer);
        void OnOwnershipTransfered(BeamView targetView, Player previousOwner);
    }

    public interface IOnBeamViewOwnerChange
    {
        void OnOwnerChange(Player newOwner, Player previousOwner);
    }

    /// <summary>A player of the local client's room; one instance per actor, so == compares.</summary>
    public class Player
    {
        internal Room room;

        internal Player(int actorNumber, string nickName, Hashtable properties, bool isLocal)
        {
            ActorNumber = actorNumber;
            NickName = nickName ?? "";
            IsLocal = isLocal;
            if (properties != null) BeamData.Merge(CustomProperties, properties);
        }

        public int ActorNumber { get; internal set; }
        public string NickName { get; internal set; }
        public Hashtable CustomProperties { get; } = new Hashtable();
        public bool IsLocal { get; }

        /// <summary>Merges the properties through the server; every client in the room gets the update.</summary>
        public bool SetCustomProperties(Hashtable propertiesToSet) => BeamNetwork.SetPlayerProperties(this, propertiesToSet);
    }

    /// <summary>A room as the lobby lists it.</summary>
    public class RoomInfo
    {
        public string Name { get; internal set; }
        public int PlayerCount { get; internal set; }
        public bool RemovedFromList { get; internal set; }
        public Hashtable CustomProperties { get; internal set; } = new Hashtable();
    }

    /// <summary>The room the local client is in.</summary>
    public class Room : RoomInfo
    {
        public Dictionary<int, Player> Players { get; } = new Dictionary<int, Player>();
        public int MasterClientId { get; internal set; }

        public Player GetPlayer(int actorNumber) => Players.TryGetValue(actorNumber, out var p) ? p : null;

        /// <summary>Merges the properties; every client in the room, this one too, gets OnRoomPropertiesUpdate.</summary>
        public bool SetCustomProperties(Hashtable propertiesToSet) => BeamNetwork.SetRoomProperties(this, propertiesToSet);

        internal void Add(Player p)
        {
            p.room = this;
            Players[p.ActorNumber] = p;
            PlayerCount = Players.Count;
        }

        internal Player Remove(int actor)
        {
            if (!Players.Remove(actor, out var p)) return null;
            p.room = null;
            PlayerCount = Players.Count;
            return p;
        }
    }

    public class RoomOptions
    {
        public bool IsOpen = true;
        public bool IsVisible = true;
        /// <summary>0 means no limit.</summary>
        public int MaxPlayers;
        /// <summary>When set, a leaving player's instantiated objects and buffered RPCs are removed.</summary>
        public bool CleanupCacheOnLeave = true;
    }

    /// <summary>A MonoBehaviour with the BeamView of its object or of a parent.</summary>
    public class MonoBehaviourBeam : MonoBehaviour
    {
        private BeamView cachedBeamView;

        public BeamView beamView
        {
            get
            {
                if (cachedBeamView == null) cachedBeamView = BeamView.Get(this);
                return cachedBeamView;
            }
        }
    }

    /// <summary>Registers itself for the network callbacks while enabled.</summary>
    public class MonoBehaviourBeamCallbacks : MonoBehaviourBeam, IConnectionCallbacks, IMatchmakingCallbacks, IInRoomCallbacks, ILobbyCallbacks
    {
        public virtual void OnEnable() { BeamNetwork.AddCallbackTarget(this); }
        public virtual void OnDisable() { BeamNetwork.RemoveCallbackTarget(this); }
        public virtual void OnConnectedToMaster() { }
        public virtual void OnDisconnected(DisconnectCause cause) { }
        public virtual void OnCreatedRoom() { }
        public virtual void OnCreateRoomFailed(short returnCode, string message) { }
        public virtual void OnJoinedRoom() { }
        public virtual void OnJoinRoomFailed(short returnCode, string message) { }
        public virtual void OnLeftRoom() { }
        public virtual void OnPlayerEnteredRoom(Player newPlayer) { }
        public virtual void OnPlayerLeftRoom(Player otherPlayer) { }
        public virtual void OnRoomPropertiesUpdate(Hashtable propertiesThatChanged) { }
        public virtual void OnPlayerPropertiesUpdate(Player targetPlayer, Hashtable changedProps) { }
        public virtual void OnMasterClientSwitched(Player newMasterClient) { }
        public virtual void OnRoomListUpdate(List<RoomInfo> roomList) { }
    }
}

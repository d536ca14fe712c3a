// Stand-in for the networking library's client (stubs/BeamNetworking), a small working replacement: the network view of an object.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace BeamNetworking
{
    /// <summary>
    /// Identifies an object on every client by its view ID: instantiated views get actor * 1000 + n,
    /// scene views are numbered below 1000 by the host and belong to the master client.
    /// </summary>
    public class BeamView : MonoBehaviour
    {
        private static readonly Dictionary<int, BeamView> views = new Dictionary<int, BeamView>();

        public OwnershipOption OwnershipTransfer = OwnershipOption.Fixed;
        public ViewSynchronization Synchronization = ViewSynchronization.UnreliableOnChange;

        private int viewID;
        private int ownerActor;
        /// <summary>The root of the network instantiation this view came with, destroyed as a whole.</summary>
        internal GameObject instantiationRoot;
        private readonly List<object> callbackTargets = new List<object>();

        public int ViewID
        {
            get { return viewID; }
            set
            {
                Unregister();
                viewID = value;
                Register();
            }
        }

        /// <summary>The owner's actor number; 0 for a scene view nobody took over.</summary>
        public int OwnerActorNr => ownerActor;

        public Player Owner
        {
            get
            {
                if (BeamNetwork.OfflineMode) return BeamNetwork.LocalPlayer;
                var room = BeamNetwork.CurrentRoom;
                if (room == null) return null;
                return room.GetPlayer(ownerActor == 0 ? room.MasterClientId : ownerActor);
            }
        }

        /// <summary>Owned here; the master client controls scene views and views whose owner left.</summary>
        public bool IsMine
        {
            get
            {
                if (BeamNetwork.OfflineMode) return true;
                var room = BeamNetwork.CurrentRoom;
                if (room == null) return false;
                if (ownerActor == BeamNetwork.LocalPlayer.ActorNumber) return true;
                return BeamNetwork.IsMasterClient && (ownerActor == 0 || room.GetPlayer(ownerActor) == null);
            }
        }

        public static BeamView Find(int viewID) => views.TryGetValue(viewID, out var v) && v != null ? v : null;

        public static BeamView Get(Component component) => component == null ? null : Get(component.gameObject);

        /// <summary>The BeamView on the object or on its nearest parent that has one (active or not).</summary>
        public static BeamView Get(GameObject gameObject)
        {
            for (var t = gameObject != null ? gameObject.transform : null; t != null; t = t.parent)
            {
                var v = t.GetComponent<BeamView>();
                if (v != null) return v;
            }
            return null;
        }

        internal static void ClearAll() => views.Clear();

        private void Awake() => Register();

        private void OnDestroy() => Unregister();

        internal void Setup(int id, int owner, GameObject root)
        {
            ownerActor = owner;
            instantiationRoot = root;
            ViewID = id;
        }

        private void Register()
        {
            if (viewID == 0) return;
            views[viewID] = this;
            if (BeamNetwork.knownOwners.TryGetValue(viewID, out int owner)) ownerActor = owner;
        }

        internal void Unregister()
        {
            if (viewID != 0 && views.TryGetValue(viewID, out var v) && ReferenceEquals(v, this)) views.Remove(viewID);
        }

        public void AddCallbackTarget(object target)
        {
            if (target != null && !callbackTargets.Contains(target)) callbackTargets.Add(target);
        }

        public void RemoveCallbackTarget(object target) => callbackTargets.Remove(target);

        public void TransferOwnership(Player newOwner)
        {
            if (newOwner != null) TransferOwnership(newOwner.ActorNumber);
        }

        /// <summary>Changes the owner here at once and on the others through the server.</summary>
        public void TransferOwnership(int newOwnerId)
        {
            if (!BeamNetwork.InRoom) return;
            BeamNetwork.SendOwner(this, newOwnerId);
            SetOwner(newOwnerId);
        }

        /// <summary>Takeover takes the view; Request asks its owner, whose callback targets decide; Fixed does nothing.</summary>
        public void RequestOwnership()
        {
            if (OwnershipTransfer == OwnershipOption.Takeover) TransferOwnership(BeamNetwork.LocalPlayer);
            else if (OwnershipTransfer == OwnershipOption.Request && !IsMine) BeamNetwork.SendOwnerRequest(this);
        }

        internal void SetOwner(int actor)
        {
            var previous = Owner;
            ownerActor = actor;
            BeamNetwork.knownOwners[viewID] = actor;
            var now = Owner;
            if (previous == now) return;
            foreach (var t in callbackTargets.ToArray())
            {
                if (t is IOnBeamViewOwnerChange c) BeamNetwork.Safe(t, () => c.OnOwnerChange(now, previous));
            }
            BeamNetwork.Call<IBeamOwnershipCallbacks>(c => c.OnOwnershipTransfered(this, previous));
        }

        /// <summary>Calls the [BeamRPC] methods of that name on the MonoBehaviours of this object.</summary>
        public void RPC(string methodName, RpcTarget target, params object[] parameters) =>
            BeamNetwork.Rpc(this, methodName, target, parameters ?? new object[0]);

        internal void Invoke(string method, object[] args)
        {
            bool found = false;
            foreach (var mb in GetComponents<MonoBehaviour>())
            {
                MethodInfo mi = null;
                for (var t = mb.GetType(); mi == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                {
                    mi = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(m => m.Name == method && m.GetParameters().Length == args.Length
                            && Attribute.IsDefined(m, typeof(BeamRPCAttribute), true));
                }
                if (mi == null) continue;
                found = true;
                try
                {
                    mi.Invoke(mb, (object[])BeamData.Copy(args));
                }
                catch (TargetInvocationException e)
                {
                    Debug.LogError("RPC " + method + " on " + name + " threw: " + e.InnerException);
                }
                catch (ArgumentException e)
                {
                    Debug.LogError("RPC " + method + " on " + name + " got wrong arguments: " + e.Message);
                }
            }
            if (!found) Debug.LogError("RPC " + method + " not found on " + name + " (view " + viewID + ")");
        }
    }
}

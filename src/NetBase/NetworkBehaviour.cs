using UnityEngine;
using System.Collections;
using BeamNetworking;

namespace NetBase
{
    /// <summary>
    /// Shares a state as a room property whose key is made of PROP_KEY_ID and the object's
    /// reference, so every client, later joiners included, gets it through ReceiveState. The
    /// callback registration lives from Awake to OnDestroy, so inactive objects still receive.
    /// </summary>
    public abstract class NetworkBehaviour : MonoBehaviourBeam, IInRoomCallbacks
    {
        protected NetworkReference nref;

        [Header("FOR TESTING")]
        public bool debugging;

        /// <summary>
        /// The room property key this state is published under.
        /// </summary>
        protected string propertyKey;

        protected abstract string PROP_KEY_ID { get; }

        protected virtual void Awake()
        {
            SetPropertyKey();
            BeamNetwork.AddCallbackTarget(this);

            // Late joiners take what was published before they came.
            if (BeamNetwork.InRoom && BeamNetwork.CurrentRoom.CustomProperties[propertyKey] is Hashtable content)
            {
                ReceiveState(content);
            }
        }

        protected virtual void OnDestroy()
        {
            BeamNetwork.RemoveCallbackTarget(this);
        }

        /// <summary>
        /// Publishes content as the room property under this object's key; does nothing outside
        /// a room.
        /// </summary>
        protected void SetProperties(Hashtable content)
        {
            if (BeamNetwork.InRoom)
            {
                BeamNetwork.CurrentRoom.SetCustomProperties(new Hashtable { { propertyKey, content } });
            }
        }

        /// <summary>
        /// Recomputes the reference and the key, e.g. after a parent change moved the object's
        /// path.
        /// </summary>
        protected void SetPropertyKey()
        {
            nref = NetworkReference.FromTransform(transform);
            propertyKey = PROP_KEY_ID + "_" + nref;
        }

        protected abstract void ReceiveState(Hashtable content);

        public virtual void OnRoomPropertiesUpdate(Hashtable propertiesThatChanged)
        {
            if (propertiesThatChanged[propertyKey] is Hashtable content)
            {
                if (debugging) Debug.Log(name + " - OnRoomPropertiesUpdate - " + propertyKey, this);
                ReceiveState(content);
            }
        }

        public virtual void OnPlayerEnteredRoom(Player newPlayer) { }

        public virtual void OnPlayerLeftRoom(Player otherPlayer) { }

        public virtual void OnPlayerPropertiesUpdate(Player targetPlayer, Hashtable changedProps) { }

        public virtual void OnMasterClientSwitched(Player newMasterClient) { }
    }
}

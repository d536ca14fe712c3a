using UnityEngine;
using BeamNetworking;

namespace NetBase
{
    /// <summary>
    /// Names an object the same way on every client: the view ID when the object has its own
    /// BeamView, else its hierarchy path (the rule of NetworkUtilities.GetID).
    /// </summary>
    public class NetworkReference
    {
        /// <summary>
        /// The reference to nothing, e.g. no parent.
        /// </summary>
        public static readonly NetworkReference INVALID = new NetworkReference("");

        protected string id;

        protected NetworkReference(string id)
        {
            this.id = id ?? "";
        }

        public static NetworkReference FromTransform(Transform transform)
        {
            if (transform == null)
            {
                return INVALID;
            }

            BeamView view = transform.GetComponent<BeamView>();
            if (view != null)
            {
                return new NetworkReference(view.ViewID.ToString());
            }

            return new NetworkReference(SharedMethods.GetPath(transform.gameObject));
        }

        public static NetworkReference FromString(string id)
        {
            return new NetworkReference(id);
        }

        public override string ToString()
        {
            return id;
        }

        /// <summary>
        /// True when the ID is a view ID.
        /// </summary>
        public bool IsBeamView => int.TryParse(id, out _);

        /// <summary>
        /// The view this ID names, or null when it is a path or the view is gone.
        /// </summary>
        public BeamView GetBeamView()
        {
            return int.TryParse(id, out int viewID) ? BeamView.Find(viewID) : null;
        }

        public GameObject FindObject()
        {
            return NetworkUtilities.GetObjectFromID(id);
        }

        public static bool operator ==(NetworkReference first, NetworkReference second)
        {
            if (ReferenceEquals(first, second)) return true;
            if (first is null || second is null) return false;
            return first.id == second.id;
        }

        public static bool operator !=(NetworkReference first, NetworkReference second)
        {
            return !(first == second);
        }

        public override bool Equals(object obj)
        {
            return obj is NetworkReference other && other.id == id;
        }

        public override int GetHashCode()
        {
            return id.GetHashCode();
        }
    }
}

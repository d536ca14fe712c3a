// Stand-in for the game engine's UnityEngine API (stubs/UnityEngine): Transform hierarchy and math, RectTransform.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public partial class Transform : Component, IEnumerable
    {
        [SerializeField] internal Vector3 m_LocalPosition;
        [SerializeField] internal Quaternion m_LocalRotation = Quaternion.identity;
        [SerializeField] internal Vector3 m_LocalScale = Vector3.one;
        internal Transform m_Parent;
        internal readonly List<Transform> m_Children = new List<Transform>();

        protected Transform() { }

        public Vector3 localPosition { get => m_LocalPosition; set => m_LocalPosition = value; }
        public Quaternion localRotation { get => m_LocalRotation; set => m_LocalRotation = value.normalized; }
        public Vector3 localScale { get => m_LocalScale; set => m_LocalScale = value; }
        public Vector3 localEulerAngles { get => m_LocalRotation.eulerAngles; set => m_LocalRotation = Quaternion.Euler(value); }

        public Vector3 position
        {
            get => HasParent ? m_Parent.TransformPoint(m_LocalPosition) : m_LocalPosition;
            set => m_LocalPosition = HasParent ? m_Parent.InverseTransformPoint(value) : value;
        }
        public Quaternion rotation
        {
            get => HasParent ? m_Parent.rotation * m_LocalRotation : m_LocalRotation;
            set => m_LocalRotation = (HasParent ? Quaternion.Inverse(m_Parent.rotation) * value : value).normalized;
        }
        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
        public Vector3 lossyScale => HasParent ? Vector3.Scale(m_Parent.lossyScale, m_LocalScale) : m_LocalScale;
        public Vector3 forward { get => rotation * Vector3.forward; set => rotation = Quaternion.LookRotation(value); }
        public Vector3 right => rotation * Vector3.right;

        bool HasParent => (object)m_Parent != null;

        static Vector3 Unscale(Vector3 v, Vector3 s)
            => new Vector3(s.x != 0f ? v.x / s.x : 0f, s.y != 0f ? v.y / s.y : 0f, s.z != 0f ? v.z / s.z : 0f);

        public Vector3 TransformPoint(Vector3 p)
        {
            Vector3 v = m_LocalPosition + m_LocalRotation * Vector3.Scale(m_LocalScale, p);
            return HasParent ? m_Parent.TransformPoint(v) : v;
        }
        public Vector3 InverseTransformPoint(Vector3 p)
        {
            Vector3 v = HasParent ? m_Parent.InverseTransformPoint(p) : p;
            return Unscale(Quaternion.Inverse(m_LocalRotation) * (v - m_LocalPosition), m_LocalScale);
        }
        public Vector3 TransformVector(Vector3 d)
        {
            Vector3 v = m_LocalRotation * Vector3.Scale(m_LocalScale, d);
            return HasParent ? m_Parent.TransformVector(v) : v;
        }
        public Vector3 InverseTransformVector(Vector3 d)
        {
            Vector3 v = HasParent ? m_Parent.InverseTransformVector(d) : d;
            return Unscale(Quaternion.Inverse(m_LocalRotation) * v, m_LocalScale);
        }
        public Vector3 TransformDirection(Vector3 d) => rotation * d;

        // ---- hierarchy ----
        public Transform parent { get => m_Parent; set => SetParent(value, true); }
        public Transform root { get { Transform t = this; while ((object)t.m_Parent != null) t = t.m_Parent; return t; } }
        public int childCount => m_Children.Count;
        public Transform GetChild(int index)
        {
            if (index < 0 || index >= m_Children.Count) throw new IndexOutOfRangeException("Transform child out of bounds");
            return m_Children[index];
        }
        public IEnumerator GetEnumerator() => m_Children.ToArray().GetEnumerator();

        public bool IsChildOf(Transform p)
        {
            for (Transform t = this; (object)t != null; t = t.m_Parent)
                if (ReferenceEquals(t, p)) return true;
            return false;
        }

        public void SetParent(Transform p) => SetParent(p, true);

        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (Object.IsNull(p)) p = null;
            if (ReferenceEquals(p, m_Parent) || m_Destroyed) return;
            if (p != null && p.IsChildOf(this))
            {
                Debug.LogError($"Cannot make {p.name} the parent of {name}: it is one of its children.");
                return;
            }
            bool wasLive = gameObject.live;
            Vector3 wp = position, ws = lossyScale;
            Quaternion wr = rotation;
            LinkParent(p);
            if (worldPositionStays)
            {
                position = wp;
                rotation = wr;
                m_LocalScale = p != null ? Unscale(ws, p.lossyScale) : ws;
            }
            if (gameObject.live != wasLive) Engine.SetLive(gameObject, !wasLive);
            foreach (Transform t in Subtree()) Engine.SendIfLive(t.gameObject, "OnTransformParentChanged");
        }

        // Moves in the hierarchy without messages or pose keeping; an unparented object keeps its scene.
        internal void LinkParent(Transform p)
        {
            GameObject oldRoot = gameObject.rootObject;
            if (HasParent) m_Parent.m_Children.Remove(this);
            m_Parent = p;
            if (p != null) p.m_Children.Add(this);
            else if (!ReferenceEquals(oldRoot, gameObject))
            {
                gameObject.m_Scene = oldRoot.m_Scene;
                gameObject.m_IsAsset = oldRoot.m_IsAsset;
            }
        }

        internal List<Transform> Subtree()
        {
            var list = new List<Transform> { this };
            for (int i = 0; i < list.Count; i++) list.AddRange(list[i].m_Children);
            return list;
        }

        public Transform Find(string path)
        {
            Transform t = this;
            foreach (string part in path.Split('/'))
            {
                if (part.Length == 0) continue;
                t = t.m_Children.Find(c => c.gameObject.name == part);
                if (t == null) return null;
            }
            return t;
        }

        public void SetSiblingIndex(int index)
        {
            // A transform without a parent is left where it is in this stub. In Unity,
            // SetSiblingIndex also reorders root objects within their scene.
            if (!HasParent) return;
            m_Parent.m_Children.Remove(this);
            m_Parent.m_Children.Insert(Mathf.Clamp(index, 0, m_Parent.m_Children.Count), this);
        }

        // Swaps this transform for a new one of type T (RectTransform), keeping pose, parent and children.
        internal T ReplaceWith<T>() where T : Transform
        {
            var n = (T)Activator.CreateInstance(typeof(T), true);
            n.m_GameObject = gameObject;
            n.m_LocalPosition = m_LocalPosition;
            n.m_LocalRotation = m_LocalRotation;
            n.m_LocalScale = m_LocalScale;
            n.m_Parent = m_Parent;
            if (HasParent) m_Parent.m_Children[m_Parent.m_Children.IndexOf(this)] = n;
            n.m_Children.AddRange(m_Children);
            foreach (Transform c in m_Children) c.m_Parent = n;
            gameObject.m_Components[0] = n;
            gameObject.m_Transform = n;
            Engine.s_Components[Engine.s_Components.IndexOf(this)] = n;
            m_Destroyed = true;
            return n;
        }
    }

    public partial class RectTransform : Transform
    {
        [SerializeField] Vector2 m_SizeDelta = new Vector2(100f, 100f);
        [SerializeField] Vector2 m_Pivot = new Vector2(0.5f, 0.5f);
        public Vector2 sizeDelta { get => m_SizeDelta; set => m_SizeDelta = value; }
        public Vector2 pivot { get => m_Pivot; set => m_Pivot = value; }
    }
}

// Stand-in for the game engine's UnityEngine API (stubs/UnityEngine): GameObject and Component.
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public sealed partial class GameObject : Object
    {
        internal readonly List<Component> m_Components = new List<Component>();
        internal Transform m_Transform;
        internal bool m_ActiveSelf = true;
        internal SceneData m_Scene;   // meaningful on roots
        internal bool m_IsAsset;      // meaningful on roots

        public GameObject(string name) : this(name, Type.EmptyTypes) { }
        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            Type tt = Array.Exists(components ?? Type.EmptyTypes, t => typeof(RectTransform).IsAssignableFrom(t)) ? typeof(RectTransform) : typeof(Transform);
            Init(tt);
            m_IsAsset = Engine.s_CreatingAsset;
            m_Scene = m_IsAsset ? null : Engine.CreationScene;
            foreach (Type t in components ?? Type.EmptyTypes)
                if (!typeof(Transform).IsAssignableFrom(t)) AddComponent(t);
        }

        GameObject(bool raw) { }

        void Init(Type transformType)
        {
            m_Transform = (Transform)Activator.CreateInstance(transformType, true);
            m_Transform.m_GameObject = this;
            m_Components.Add(m_Transform);
            Engine.s_Objects.Add(this);
            Engine.s_Components.Add(m_Transform);
        }

        internal static GameObject CreateRaw(string name, Type transformType)
        {
            var go = new GameObject(true) { name = name };
            go.Init(transformType);
            return go;
        }

        public Transform transform => m_Transform;
        public GameObject gameObject => this;
        public bool activeSelf => m_ActiveSelf;
        public bool activeInHierarchy => m_ActiveSelf && ((object)m_Transform.m_Parent == null || m_Transform.m_Parent.gameObject.activeInHierarchy);
        internal GameObject rootObject => m_Transform.root.gameObject;
        internal bool isAsset => rootObject.m_IsAsset;
        internal bool live => !m_Destroyed && activeInHierarchy && !isAsset;
        public Scene scene => new Scene(isAsset ? null : rootObject.m_Scene);

        public void SetActive(bool value)
        {
            if (m_ActiveSelf == value) return;
            bool was = live;
            m_ActiveSelf = value;
            if (live != was) Engine.SetLive(this, !was);
        }

        // ---- components ----
        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            if (m_Destroyed) return null;
            if (typeof(Transform).IsAssignableFrom(type))
            {
                if (type == typeof(RectTransform) && !(m_Transform is RectTransform)) return m_Transform.ReplaceWith<RectTransform>();
                return null;
            }
            if (type.IsAbstract || !typeof(Component).IsAssignableFrom(type))
            {
                Debug.LogError($"Cannot add component of type {type.Name}.");
                return null;
            }
            // Unity's RequireComponent can name up to three types and adds each one that is
            // missing; this stub reads only m_Type0, so a second or third required type is not
            // added.
            foreach (RequireComponent rc in type.GetCustomAttributes(typeof(RequireComponent), true))
                if (rc.m_Type0 != null && GetComponent(rc.m_Type0) == null) AddComponent(rc.m_Type0);
            Component c = AttachRaw(type);
            if (live) Engine.Activate(c);
            return c;
        }

        internal Component AttachRaw(Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            c.m_GameObject = this;
            InitSerializedDefaults(c, type, 0);
            m_Components.Add(c);
            Engine.s_Components.Add(c);
            return c;
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public Component GetComponent(Type type)
        {
            foreach (Component c in m_Components)
                if (type.IsInstanceOfType(c)) return c;
            return null;
        }
        public T[] GetComponents<T>()
        {
            var list = new List<T>();
            GetComponents(list);
            return list.ToArray();
        }
        public void GetComponents<T>(List<T> results)
        {
            results.Clear();
            foreach (Component c in m_Components)
                if (c is T t) results.Add(t);
        }

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            T[] all = GetComponentsInChildren<T>(includeInactive);
            return all.Length > 0 ? all[0] : default;
        }
        public Component GetComponentInChildren(Type type, bool includeInactive = false)
        {
            var list = new List<Component>();
            Collect(m_Transform, type, includeInactive, list);
            return list.Count > 0 ? list[0] : null;
        }
        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var list = new List<Component>();
            Collect(m_Transform, typeof(T), includeInactive, list);
            return list.ConvertAll(c => (T)(object)c).ToArray();
        }

        static void Collect(Transform t, Type type, bool includeInactive, List<Component> list)
        {
            if (!includeInactive && !t.gameObject.activeInHierarchy) return;
            foreach (Component c in t.gameObject.m_Components)
                if (type.IsInstanceOfType(c)) list.Add(c);
            foreach (Transform child in t.m_Children) Collect(child, type, includeInactive, list);
        }

        public T GetComponentInParent<T>(bool includeInactive = false)
        {
            T[] all = GetComponentsInParent<T>(includeInactive);
            return all.Length > 0 ? all[0] : default;
        }
        public T[] GetComponentsInParent<T>(bool includeInactive = false)
        {
            var list = new List<T>();
            for (Transform t = m_Transform; (object)t != null; t = t.m_Parent)
            {
                if (!includeInactive && !t.gameObject.activeInHierarchy) continue;
                foreach (Component c in t.gameObject.m_Components)
                    if (c is T x) list.Add(x);
            }
            return list.ToArray();
        }

        // ---- search ----
        /// <summary>Finds an active object by name, or by "/"-separated path ("/a/b" from a root).</summary>
        public static GameObject Find(string name)
        {
            if (name == null) return null;
            bool rooted = name.StartsWith("/");
            string[] parts = name.Trim('/').Split('/');
            foreach (GameObject go in Engine.s_Objects)
            {
                if (!go.live) continue;
                Transform t = go.m_Transform;
                int i = parts.Length - 1;
                while (i >= 0 && (object)t != null && t.gameObject.name == parts[i]) { t = t.m_Parent; i--; }
                if (i < 0 && (!rooted || (object)t == null)) return go;
            }
            return null;
        }
    }

    public partial class Component : Object
    {
        internal GameObject m_GameObject;
        internal bool m_Awoken, m_EnableSent, m_Started, m_Queued;

        public GameObject gameObject => m_GameObject;
        public Transform transform => m_GameObject.m_Transform;
        public override string name { get => (object)m_GameObject == null ? "" : m_GameObject.name; set => m_GameObject.name = value; }

        public T GetComponent<T>() => m_GameObject.GetComponent<T>();
        public T[] GetComponents<T>() => m_GameObject.GetComponents<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => m_GameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => m_GameObject.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>(bool includeInactive = false) => m_GameObject.GetComponentInParent<T>(includeInactive);
    }
}

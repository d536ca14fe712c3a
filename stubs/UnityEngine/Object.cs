// Stand-in for the game engine's UnityEngine API (stubs/UnityEngine): Object, destruction, Instantiate's copying.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    /// <summary>
    /// This lacks Unity's DontUnloadUnusedAsset flag and its combined DontSave and HideAndDontSave
    /// values.
    /// </summary>
    [Flags]
    public enum HideFlags
    {
        None = 0,
        HideInHierarchy = 1,
        HideInInspector = 2,
        DontSaveInEditor = 4,
        NotEditable = 8,
        DontSaveInBuild = 16
    }

    public partial class Object
    {
        internal bool m_Destroyed, m_Destroying;
        string m_Name = "";

        public virtual string name { get => m_Name; set => m_Name = value ?? ""; }
        public HideFlags hideFlags { get; set; }
        public override string ToString() => $"{name} ({GetType().FullName})";

        internal static bool IsNull(Object o) => (object)o == null || o.m_Destroyed;
        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            return an || bn ? an && bn : ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !IsNull(o);

        // ---- destruction ----
        public static void Destroy(Object obj)
        {
            if (IsNull(obj)) return;
            if (!Engine.s_PendingDestroy.Contains(obj)) Engine.s_PendingDestroy.Add(obj);
        }
        public static void DestroyImmediate(Object obj) => Engine.DestroyNow(obj);

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (IsNull(go)) return;
            if ((object)go.transform.m_Parent != null)
            {
                Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects or components on root GameObjects.");
                return;
            }
            if (!go.m_IsAsset) go.m_Scene = SceneManager.s_DontDestroy;
        }

        // ---- search ----
        public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T));
        public static Object FindObjectOfType(Type type)
        {
            Object[] all = FindObjectsOfType(type);
            return all.Length > 0 ? all[0] : null;
        }
        public static T[] FindObjectsOfType<T>(bool includeInactive = false) where T : Object
            => Array.ConvertAll(FindObjectsOfType(typeof(T), includeInactive), o => (T)o);
        /// <summary>Scene objects (not assets) in creation order; inactive ones only when asked.</summary>
        public static Object[] FindObjectsOfType(Type type, bool includeInactive = false)
        {
            var found = new List<Object>();
            foreach (GameObject go in Engine.s_Objects.ToArray())
            {
                if (go.m_Destroyed || go.isAsset || !includeInactive && !go.live) continue;
                if (type.IsInstanceOfType(go)) found.Add(go);
                foreach (Component c in go.m_Components)
                    if (!c.m_Destroyed && type.IsInstanceOfType(c)) found.Add(c);
            }
            return found.ToArray();
        }

        // ---- Instantiate ----
        public static Object Instantiate(Object original, Transform parent) => Clone(original, parent, false, null, null);
        public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace)
            => Clone(original, parent, instantiateInWorldSpace, null, null);
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
            => Clone(original, null, true, position, rotation);
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent)
            => Clone(original, parent, true, position, rotation);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Instantiate((Object)original, parent);
        public static T Instantiate<T>(T original, Transform parent, bool worldSpace) where T : Object
            => (T)Instantiate((Object)original, parent, worldSpace);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
            => (T)Instantiate((Object)original, position, rotation);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
            => (T)Instantiate((Object)original, position, rotation, parent);

        static Object Clone(Object original, Transform parent, bool worldSpace, Vector3? position, Quaternion? rotation)
        {
            if (IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject srcGo = original as GameObject ?? (original as Component)?.gameObject;
            if (srcGo == null)
            {
                // An object with no GameObject gets a shallow MemberwiseClone here, so its
                // reference-type fields stay shared with the original. Unity copies such objects
                // through its serializer instead.
                Object copy = (Object)original.MemberwiseClone();
                copy.name = original.name + "(Clone)";
                return copy;
            }

            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            var pairs = new List<(Component src, Component dst)>();
            GameObject root = CloneObject(srcGo.transform, null, map, pairs);
            root.name = srcGo.name + "(Clone)";
            Func<Object, Object> remap = o => (object)o != null && map.TryGetValue(o, out Object r) ? r : o;
            foreach (var (src, dst) in pairs) CopyFields(src, dst, src.GetType(), remap, 0);

            Transform t = root.transform, st = srcGo.transform;
            root.m_Scene = Engine.CreationScene;
            if (parent != null) t.LinkParent(parent);
            if (position.HasValue) { t.position = position.Value; t.rotation = rotation.Value; }
            else if (parent == null || worldSpace) { t.position = st.position; t.rotation = st.rotation; }
            Engine.SetLive(root, true);
            return map[original];
        }

        static GameObject CloneObject(Transform src, Transform parent, Dictionary<Object, Object> map, List<(Component, Component)> pairs)
        {
            GameObject go = GameObject.CreateRaw(src.gameObject.name, src.GetType());
            go.m_ActiveSelf = src.gameObject.m_ActiveSelf;
            go.hideFlags = src.gameObject.hideFlags;
            map[src.gameObject] = go;
            if (parent != null) go.transform.LinkParent(parent);
            foreach (Component c in src.gameObject.m_Components)
            {
                if (c.m_Destroyed) continue;
                Component n = c is Transform ? go.transform : go.AttachRaw(c.GetType());
                map[c] = n;
                pairs.Add((c, n));
            }
            foreach (Transform child in src.m_Children.ToArray()) CloneObject(child, go.transform, map, pairs);
            return go;
        }

        // ---- serialized field copying (Unity's rules) ----
        static readonly Dictionary<Type, FieldInfo[]> s_Fields = new Dictionary<Type, FieldInfo[]>();

        static FieldInfo[] SerializedFields(Type type)
        {
            if (s_Fields.TryGetValue(type, out FieldInfo[] cached)) return cached;
            var list = new List<FieldInfo>();
            for (Type t = type; t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || (f.Attributes & FieldAttributes.NotSerialized) != 0 || !IsSerializable(f.FieldType)) continue;
                    if (f.IsPublic || f.IsDefined(typeof(SerializeField)) || IsStubAutoProperty(f)) list.Add(f);
                }
            }
            return s_Fields[type] = list.ToArray();
        }

        // Engine-side stand-ins keep their inspector values in auto-properties.
        static bool IsStubAutoProperty(FieldInfo f)
        {
            if (f.DeclaringType.Assembly != typeof(Object).Assembly || !f.Name.StartsWith("<") || !f.IsDefined(typeof(CompilerGeneratedAttribute))) return false;
            PropertyInfo p = f.DeclaringType.GetProperty(f.Name.Substring(1, f.Name.IndexOf('>') - 1), BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly);
            return p != null && p.GetSetMethod() != null;
        }

        static bool IsSerializable(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string)) return true;
            if (typeof(Delegate).IsAssignableFrom(t) || t.IsPointer || t.IsInterface || t.IsAbstract && !typeof(Object).IsAssignableFrom(t)) return false;
            if (typeof(Object).IsAssignableFrom(t) || typeof(UnityEventBase).IsAssignableFrom(t)) return true;
            // Arrays or lists whose elements are themselves arrays or lists pass this check,
            // although Unity's serializer skips such nested collections.
            if (t.IsArray) return t.GetArrayRank() == 1 && IsSerializable(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsSerializable(t.GetGenericArguments()[0]);
            if (t.Assembly == typeof(Object).Assembly && t.IsValueType) return true;
            if (t.Assembly == typeof(object).Assembly) return false;
            return t.IsDefined(typeof(SerializableAttribute), false);
        }

        // As the engine's serializer does, a new component's serialized events, plain serializable
        // classes, lists, arrays and strings are never null.
        internal static void InitSerializedDefaults(object target, Type type, int depth)
        {
            foreach (FieldInfo f in SerializedFields(type))
            {
                Type t = f.FieldType;
                if (f.GetValue(target) != null || typeof(Object).IsAssignableFrom(t) || t.IsValueType || depth > 3) continue;
                object value = t == typeof(string) ? "" : t.IsArray ? Array.CreateInstance(t.GetElementType(), 0)
                    : t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes) != null ? Activator.CreateInstance(t, true) : null;
                if (value == null) continue;
                if (!(value is string) && !(value is Array) && !(value is IList) && !(value is UnityEventBase)) InitSerializedDefaults(value, t, depth + 1);
                f.SetValue(target, value);
            }
        }

        static void CopyFields(object src, object dst, Type type, Func<Object, Object> remap, int depth)
        {
            foreach (FieldInfo f in SerializedFields(type)) f.SetValue(dst, CopyValue(f.GetValue(src), remap, depth));
        }

        static object CopyValue(object v, Func<Object, Object> remap, int depth)
        {
            switch (v)
            {
                case null: return null;
                case Object o: return remap(o);
                case UnityEventBase e: return e.CloneForInstantiate(remap);
                case string _: return v;
            }
            Type t = v.GetType();
            if (t.IsPrimitive || t.IsEnum || depth > 10 || t.IsValueType && t.Assembly == typeof(Object).Assembly) return v;
            if (v is Array a)
            {
                Array n = Array.CreateInstance(t.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) n.SetValue(CopyValue(a.GetValue(i), remap, depth + 1), i);
                return n;
            }
            if (v is IList l && t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList n = (IList)Activator.CreateInstance(t);
                foreach (object e in l) n.Add(CopyValue(e, remap, depth + 1));
                return n;
            }
            object copy = t.IsValueType ? v : t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes) != null
                ? Activator.CreateInstance(t, true) : RuntimeHelpers.GetUninitializedObject(t);
            CopyFields(v, copy, t, remap, depth + 1);
            return copy;
        }
    }
}

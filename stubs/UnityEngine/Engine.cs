// Stand-in for the game engine's UnityEngine API (stubs/UnityEngine): the host-driven frame loop, messages and lifecycle.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    /// <summary>Host API: drives frames, builds scenes, creates prefab assets and resets the world.</summary>
    public static partial class Engine
    {
        /// <summary>Fixed frame step; Time.deltaTime returns it.</summary>
        public static float deltaTime = 0.02f;
        /// <summary>Every Debug.* message: "Log: msg", "Warning: msg", "Error: msg".</summary>
        public static List<string> Logs = new List<string>();
        public static bool EchoLogs = true;

        internal static readonly List<GameObject> s_Objects = new List<GameObject>();
        internal static readonly List<Component> s_Components = new List<Component>();
        internal static readonly List<Object> s_PendingDestroy = new List<Object>();
        internal static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
        static readonly List<Component> s_Deferred = new List<Component>();
        static int s_BuildDepth;
        internal static bool s_CreatingAsset, s_InStep;
        internal static int s_Phase, s_Serial;
        internal static double s_Time;

        internal static SceneData CreationScene => SceneManager.s_Loading ?? SceneManager.s_Active;

        // ---- host API ----
        public static void Run(int frames) { for (int i = 0; i < frames; i++) Step(); }
        public static void RunSeconds(float seconds) => Run((int)Math.Ceiling(seconds / deltaTime - 1e-4));

        public static void Step()
        {
            if (s_InStep) throw new InvalidOperationException("Engine.Step called from inside a frame.");
            s_InStep = true;
            s_Serial++;
            s_Components.RemoveAll(c => c.m_Destroyed);
            try
            {
                s_Phase = 1;
                foreach (MonoBehaviour mb in Behaviours())
                    if (Runnable(mb) && !mb.m_Started) { mb.m_Started = true; Send(mb, "Start"); }
                s_Phase = 2;
                foreach (MonoBehaviour mb in Behaviours())
                    if (Runnable(mb) && mb.m_Started) Send(mb, "Update");
                s_Phase = 3;
                RunCoroutines(false);
                s_Phase = 4;
                foreach (MonoBehaviour mb in Behaviours())
                    if (Runnable(mb) && mb.m_Started) Send(mb, "LateUpdate");
                s_Phase = 5;
                foreach (Component c in s_Components.ToArray())
                {
                    if (!(c is Camera cam) || cam.m_Destroyed || !cam.enabled || !cam.gameObject.live || Camera.onPreRender == null) continue;
                    foreach (Delegate d in Camera.onPreRender.GetInvocationList())
                        Invoke(d, cam);
                }
                s_Phase = 6;
                RunCoroutines(true);
                s_Phase = 7;
                Physics.StepTriggers();
                s_Phase = 8;
                while (s_PendingDestroy.Count > 0) DestroyNow(s_PendingDestroy[0]);
                s_Phase = 9;
                SceneManager.LoadPending();
            }
            finally
            {
                s_Phase = 10;
                s_Time += deltaTime;
                Input.EndFrame();
                s_InStep = false;
                s_Phase = 0;
            }
        }

        static List<MonoBehaviour> Behaviours()
        {
            var list = new List<MonoBehaviour>();
            foreach (Component c in s_Components)
                if (c is MonoBehaviour mb) list.Add(mb);
            return list;
        }

        static bool Runnable(MonoBehaviour mb) => !mb.m_Destroyed && mb.m_Awoken && mb.enabled && mb.gameObject.live;

        /// <summary>Runs build with Awake/OnEnable held back for what it creates, then awakens them.</summary>
        public static void Build(Action build)
        {
            s_BuildDepth++;
            try
            {
                build();
            }
            finally
            {
                if (--s_BuildDepth == 0)
                {
                    while (s_Deferred.Count > 0)
                    {
                        Component[] list = s_Deferred.ToArray();
                        s_Deferred.Clear();
                        foreach (Component c in list)
                        {
                            c.m_Queued = false;
                            if (!c.m_Destroyed && c.gameObject.live) Activate(c);
                        }
                    }
                }
            }
        }

        /// <summary>An asset GameObject: in no scene, gets no messages; Instantiate makes live copies.</summary>
        public static GameObject CreatePrefab(string name)
        {
            s_CreatingAsset = true;
            try { return new GameObject(name); }
            finally { s_CreatingAsset = false; }
        }

        /// <summary>Destroys everything without messages and clears all engine state.</summary>
        public static void Reset()
        {
            foreach (GameObject go in s_Objects) go.m_Destroyed = true;
            foreach (Component c in s_Components) c.m_Destroyed = true;
            s_Objects.Clear();
            s_Components.Clear();
            s_PendingDestroy.Clear();
            s_Coroutines.Clear();
            s_Deferred.Clear();
            s_BuildDepth = 0;
            s_CreatingAsset = false;
            s_Time = 0;
            deltaTime = 0.02f;
            Physics.s_Pairs.Clear();
            SceneManager.ResetAll();
            Resources.s_Assets.Clear();
            Input.ResetAll();
            PlayerPrefs.DeleteAll();
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;
            Application.quitRequested = false;
            Application.version = "1.0";
            Logs.Clear();
            Camera.onPreRender = null;
        }

        // ---- messages ----
        static readonly Dictionary<(Type, string), MethodInfo> s_Messages = new Dictionary<(Type, string), MethodInfo>();

        static MethodInfo FindMessage(Type type, string name)
        {
            if (s_Messages.TryGetValue((type, name), out MethodInfo found)) return found;
            for (Type t = type; found == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    ParameterInfo[] p = m.GetParameters();
                    // Only parameterless methods match, plus a one-parameter method whose name
                    // begins with OnTrigger and that takes a Collider. Messages with other
                    // arguments, such as OnCollisionEnter(Collision) or OnApplicationPause(bool),
                    // are never found in this stub, while Unity calls them with their argument.
                    if (m.Name == name && (p.Length == 0 || p.Length == 1 && p[0].ParameterType.IsAssignableFrom(typeof(Collider)) && name.StartsWith("OnTrigger")))
                    {
                        found = m;
                        break;
                    }
                }
            return s_Messages[(type, name)] = found;
        }

        /// <summary>Calls the message method by name on a script; exceptions are logged, as the engine does.</summary>
        internal static void Send(Component c, string message, object arg = null)
        {
            if (!(c is MonoBehaviour)) return;
            MethodInfo m = FindMessage(c.GetType(), message);
            if (m == null) return;
            try
            {
                // A message method written as an IEnumerator (such as an IEnumerator Start) is
                // only called here, and the returned enumerator is dropped, so none of its body
                // runs. Unity instead starts such a Start as a coroutine.
                m.Invoke(c, m.GetParameters().Length == 0 ? null : new[] { arg });
            }
            catch (TargetInvocationException e)
            {
                LogException(e.InnerException);
            }
        }

        internal static void SendIfLive(GameObject go, string message, object arg = null)
        {
            if (!go.live) return;
            foreach (Component c in go.m_Components.ToArray())
                if (!c.m_Destroyed && c.m_Awoken) Send(c, message, arg);
        }

        internal static void Invoke(Delegate d, params object[] args)
        {
            if (d == null) return;
            foreach (Delegate h in d.GetInvocationList())
            {
                try { h.DynamicInvoke(args); }
                catch (TargetInvocationException e) { LogException(e.InnerException); }
            }
        }

        internal static void LogException(Exception e) => Log("Error", e.ToString());

        internal static void Log(string kind, object message)
        {
            string line = kind + ": " + (message?.ToString() ?? "Null");
            Logs.Add(line);
            if (EchoLogs) Console.WriteLine(line);
        }

        // ---- lifecycle ----
        /// <summary>The component's object became (or is) live: Awake once, then OnEnable when enabled.</summary>
        internal static void Activate(Component c)
        {
            if (!c.m_Awoken)
            {
                if (s_BuildDepth > 0)
                {
                    if (!c.m_Queued) { c.m_Queued = true; s_Deferred.Add(c); }
                    return;
                }
                c.m_Awoken = true;
                Send(c, "Awake");
                if (c.m_Destroyed || !c.gameObject.live) return;
            }
            if (c is MonoBehaviour mb && mb.enabled && !mb.m_EnableSent)
            {
                mb.m_EnableSent = true;
                Send(mb, "OnEnable");
            }
        }

        internal static void Deactivate(Component c)
        {
            if (!c.m_EnableSent) return;
            c.m_EnableSent = false;
            Send(c, "OnDisable");
        }

        /// <summary>go's liveness flipped: walks its active subtree with Awake/OnEnable or OnDisable.</summary>
        internal static void SetLive(GameObject go, bool nowLive)
        {
            var objs = new List<GameObject>();
            CollectActive(go.transform, objs, true);
            foreach (GameObject g in objs)
            {
                if (g.m_Destroyed || g.live != nowLive) continue;
                if (!nowLive) StopCoroutines(g, null);
                foreach (Component c in g.m_Components.ToArray())
                {
                    if (c.m_Destroyed) continue;
                    if (!nowLive) Deactivate(c);
                    else if (g.live) Activate(c);
                }
            }
        }

        static void CollectActive(Transform t, List<GameObject> list, bool first)
        {
            if (!first && !t.gameObject.m_ActiveSelf) return;
            list.Add(t.gameObject);
            foreach (Transform child in t.m_Children) CollectActive(child, list, false);
        }

        // ---- destruction ----
        internal static void DestroyNow(Object o)
        {
            s_PendingDestroy.Remove(o);
            if (Object.IsNull(o) || o.m_Destroying) return;
            switch (o)
            {
                case GameObject go:
                    DestroyGameObject(go);
                    break;
                case Transform t:
                    Debug.LogError($"Can't destroy Transform component of '{t.name}'. Destroy the game object instead.");
                    break;
                case Component c:
                    c.m_Destroying = true;
                    if (c is MonoBehaviour mb) StopCoroutines(null, mb);
                    Deactivate(c);
                    if (c.m_Awoken) Send(c, "OnDestroy");
                    c.gameObject.m_Components.Remove(c);
                    c.m_Destroyed = true;
                    break;
                default:
                    o.m_Destroyed = true;
                    break;
            }
        }

        static void DestroyGameObject(GameObject go)
        {
            List<Transform> subtree = go.transform.Subtree();
            foreach (Transform t in subtree) t.gameObject.m_Destroying = true;
            foreach (Transform t in subtree)
            {
                StopCoroutines(t.gameObject, null);
                foreach (Component c in t.gameObject.m_Components.ToArray()) Deactivate(c);
            }
            foreach (Transform t in subtree)
                foreach (Component c in t.gameObject.m_Components.ToArray())
                    if (!c.m_Destroyed && c.m_Awoken) Send(c, "OnDestroy");
            Transform p = go.transform.m_Parent;
            if ((object)p != null) p.m_Children.Remove(go.transform);
            foreach (Transform t in subtree)
            {
                t.gameObject.m_Destroyed = true;
                foreach (Component c in t.gameObject.m_Components) c.m_Destroyed = true;
                s_Objects.Remove(t.gameObject);
            }
        }

        // ---- coroutines ----
        internal const int WaitFrame = 0, WaitSeconds = 1, WaitEndOfFrame = 2, WaitInner = 3;

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (!owner.gameObject.live)
            {
                Debug.LogError($"Coroutine couldn't be started because the the game object '{owner.name}' is inactive!");
                return null;
            }
            var co = new Coroutine { m_Owner = owner, m_Root = routine };
            co.m_Stack.Push(routine);
            s_Coroutines.Add(co);
            Advance(co);
            return co;
        }

        internal static void StopCoroutines(GameObject go, MonoBehaviour owner)
        {
            foreach (Coroutine co in s_Coroutines)
                if (ReferenceEquals(co.m_Owner, owner) || (object)go != null && ReferenceEquals(co.m_Owner.m_GameObject, go)) co.Stop();
        }

        static void RunCoroutines(bool endOfFrame)
        {
            foreach (Coroutine co in s_Coroutines.ToArray())
            {
                if (co.m_Done) continue;
                bool ready = endOfFrame
                    ? co.m_Wait == WaitEndOfFrame && s_Serial >= co.m_ReadyStep
                    : co.m_Wait == WaitFrame && s_Serial >= co.m_ReadyStep
                      || co.m_Wait == WaitSeconds && s_Serial >= co.m_ReadyStep && s_Time >= co.m_Until - 1e-6
                      || co.m_Wait == WaitInner && co.m_Inner.m_Done;
                if (ready) Advance(co);
            }
            s_Coroutines.RemoveAll(c => c.m_Done);
        }

        static void Advance(Coroutine co)
        {
            while (!co.m_Done)
            {
                IEnumerator top = co.m_Stack.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception e)
                {
                    LogException(e);
                    co.Stop();
                    return;
                }
                if (co.m_Done) return;
                if (!more)
                {
                    co.m_Stack.Pop();
                    if (co.m_Stack.Count > 0) continue;
                    co.Stop();
                    foreach (Coroutine waiter in s_Coroutines.ToArray())
                        if (!waiter.m_Done && waiter.m_Wait == WaitInner && ReferenceEquals(waiter.m_Inner, co)) Advance(waiter);
                    return;
                }
                co.m_ReadyStep = s_Serial + 1;
                switch (top.Current)
                {
                    case WaitForSeconds w:
                        co.m_Wait = WaitSeconds;
                        co.m_Until = s_Time + w.m_Seconds;
                        return;
                    case WaitForEndOfFrame _:
                        co.m_Wait = WaitEndOfFrame;
                        if (s_InStep && s_Phase < 6) co.m_ReadyStep = s_Serial;
                        return;
                    case Coroutine inner:
                        if (inner.m_Done) continue;
                        co.m_Wait = WaitInner;
                        co.m_Inner = inner;
                        return;
                    case IEnumerator nested:
                        co.m_Stack.Push(nested);
                        continue;
                    default:
                        co.m_Wait = WaitFrame;
                        return;
                }
            }
        }
    }
}

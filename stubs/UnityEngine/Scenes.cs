// Stand-in for the game engine's UnityEngine.SceneManagement API (stubs/UnityEngine): scenes the host registers and loads.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    /// <summary>
    /// Only Single is declared in this stub. Unity also has Additive.
    /// </summary>
    public enum LoadSceneMode { Single = 0 }

    internal sealed class SceneData
    {
        internal readonly int buildIndex;
        internal readonly string name;
        internal bool isLoaded = true;
        internal SceneData(int buildIndex, string name) { this.buildIndex = buildIndex; this.name = name; }
    }

    public partial struct Scene : IEquatable<Scene>
    {
        internal readonly SceneData m_Data;
        internal Scene(SceneData data) { m_Data = data; }

        public int buildIndex => m_Data?.buildIndex ?? -1;
        public string name => m_Data?.name;
        public bool isLoaded => m_Data != null && m_Data.isLoaded;

        public static bool operator ==(Scene a, Scene b) => a.m_Data == b.m_Data;
        public static bool operator !=(Scene a, Scene b) => a.m_Data != b.m_Data;
        public bool Equals(Scene o) => m_Data == o.m_Data;
        public override bool Equals(object o) => o is Scene s && Equals(s);
        public override int GetHashCode() => m_Data?.GetHashCode() ?? 0;
        public override string ToString() => name;
    }

    public static partial class SceneManager
    {
        internal static SceneData s_Active, s_Loading, s_DontDestroy;
        internal static readonly List<SceneData> s_Loaded = new List<SceneData>();
        static readonly Dictionary<int, (string name, Action build)> s_Registered = new Dictionary<int, (string, Action)>();
        static int? s_Pending;

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
        public static event UnityAction<Scene> sceneUnloaded;
        public static event UnityAction<Scene, Scene> activeSceneChanged;

        static SceneManager() => ResetAll();

        internal static void ResetAll()
        {
            s_Registered.Clear();
            s_Loaded.Clear();
            s_Pending = null;
            s_Loading = null;
            s_Active = new SceneData(-1, "Untitled");
            s_Loaded.Add(s_Active);
            s_DontDestroy = new SceneData(-1, "DontDestroyOnLoad");
            sceneLoaded = null;
            sceneUnloaded = null;
            activeSceneChanged = null;
        }

        /// <summary>Host API: what loading buildIndex builds (run inside Engine.Build).</summary>
        public static void RegisterScene(int buildIndex, string name, Action build) => s_Registered[buildIndex] = (name, build);

        public static Scene GetActiveScene() => new Scene(s_Active);

        /// <summary>Loads at the end of the current frame, or at once when called between frames.</summary>
        public static void LoadScene(int sceneBuildIndex)
        {
            if (!s_Registered.ContainsKey(sceneBuildIndex))
            {
                Debug.LogError($"Scene with build index {sceneBuildIndex} couldn't be loaded because it has not been registered.");
                return;
            }
            // Outside a frame step this stub loads the scene at once, before LoadScene returns.
            // Unity states that LoadScene does not load immediately and that the scene loads in
            // the next frame.
            if (Engine.s_InStep) s_Pending = sceneBuildIndex;
            else Load(sceneBuildIndex);
        }

        internal static void LoadPending()
        {
            if (s_Pending == null) return;
            int index = s_Pending.Value;
            s_Pending = null;
            Load(index);
        }

        static void Load(int index)
        {
            var (name, build) = s_Registered[index];
            SceneData old = s_Active;
            foreach (GameObject go in Engine.s_Objects.ToArray())
                if ((object)go.transform.m_Parent == null && !go.m_IsAsset && s_Loaded.Contains(go.m_Scene)) Engine.DestroyNow(go);
            SceneData[] unloaded = s_Loaded.ToArray();
            s_Loaded.Clear();
            foreach (SceneData s in unloaded)
            {
                s.isLoaded = false;
                Engine.Invoke(sceneUnloaded, new Scene(s));
            }
            var scene = new SceneData(index, name);
            s_Loaded.Add(scene);
            s_Active = scene;
            s_Loading = scene;
            try { Engine.Build(build ?? (() => { })); }
            finally { s_Loading = null; }
            Engine.Invoke(sceneLoaded, new Scene(scene), LoadSceneMode.Single);
            Engine.Invoke(activeSceneChanged, new Scene(old), new Scene(scene));
        }
    }
}

// Stand-in for the game engine's UnityEngine API (stubs/UnityEngine): Time, Input, KeyCode, Cursor, Application, PlayerPrefs, Debug, Resources, attributes.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static partial class Time
    {
        public static float deltaTime => Engine.deltaTime;
        public static float time => (float)Engine.s_Time;
    }

    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Clear = 12, Return = 13, Pause = 19, Escape = 27, Space = 32,
        Quote = 39, Comma = 44, Minus = 45, Period = 46, Slash = 47,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        Semicolon = 59, Equals = 61, LeftBracket = 91, Backslash = 92, RightBracket = 93, BackQuote = 96,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Delete = 127,
        Keypad0 = 256, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9,
        KeypadEnter = 271,
        UpArrow = 273, DownArrow, RightArrow, LeftArrow, Insert, Home, End, PageUp, PageDown,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12, F13, F14, F15,
        RightShift = 303, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt,
        Mouse0 = 323, Mouse1, Mouse2, Mouse3, Mouse4, Mouse5, Mouse6
    }

    /// <summary>Input that the host sets: keys, axes, mouse.</summary>
    public static partial class Input
    {
        static readonly HashSet<KeyCode> s_Held = new HashSet<KeyCode>(), s_Down = new HashSet<KeyCode>();
        static readonly Dictionary<string, float> s_Axes = new Dictionary<string, float>();

        public static Vector2 mouseScrollDelta { get; set; }

        public static bool GetKey(KeyCode key) => s_Held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => s_Down.Contains(key);
        /// <summary>
        /// An axis name that was never set reads as 0 here. Unity throws an ArgumentException for
        /// an axis that is not set up in its input settings.
        /// </summary>
        public static float GetAxis(string axisName) => s_Axes.TryGetValue(axisName, out float v) ? v : 0f;

        /// <summary>Host API: presses or releases a key; a press reads as "down" until the end of the next Step.</summary>
        public static void SetKey(KeyCode key, bool pressed)
        {
            if (pressed && s_Held.Add(key)) s_Down.Add(key);
            else if (!pressed) s_Held.Remove(key);
        }

        /// <summary>Host API: the value GetAxis(name) returns (e.g. "Mouse X", "Mouse Y").</summary>
        public static void SetAxis(string axisName, float value) => s_Axes[axisName] = value;

        internal static void EndFrame()
        {
            s_Down.Clear();
        }

        internal static void ResetAll()
        {
            s_Held.Clear();
            EndFrame();
            s_Axes.Clear();
            mouseScrollDelta = Vector2.zero;
        }
    }

    public enum CursorLockMode { None = 0, Locked = 1 }

    public static partial class Cursor
    {
        public static CursorLockMode lockState { get; set; }
        public static bool visible { get; set; } = true;
    }

    public static partial class Application
    {
        /// <summary>
        /// This is a settable property with a fixed default. In Unity it is read-only and comes
        /// from the player settings.
        /// </summary>
        public static string version { get; set; } = "1.0";
        /// <summary>
        /// This is always false in this stub, while Unity returns true when running inside the
        /// Editor.
        /// </summary>
        public static bool isEditor => false;
        /// <summary>Host-visible: set by Quit().</summary>
        public static bool quitRequested { get; set; }
        /// <summary>
        /// This only records the request in quitRequested. Unity shuts down the running player and
        /// ignores the call in the Editor.
        /// </summary>
        public static void Quit() => quitRequested = true;
    }

    /// <summary>In-memory preferences.</summary>
    public static partial class PlayerPrefs
    {
        static readonly Dictionary<string, string> s_Values = new Dictionary<string, string>();
        public static string GetString(string key, string defaultValue = "") => s_Values.TryGetValue(key, out string v) ? v : defaultValue;
        public static void SetString(string key, string value) => s_Values[key] = value;
        public static void DeleteAll() => s_Values.Clear();
    }

    /// <summary>Messages go to Engine.Logs and, while Engine.EchoLogs, to the console.</summary>
    public static partial class Debug
    {
        public static void Log(object message) => Engine.Log("Log", message);
        /// <summary>
        /// The context argument is ignored here. Unity uses it to link the console message to that
        /// object in the Editor.
        /// </summary>
        public static void Log(object message, Object context) => Engine.Log("Log", message);
        public static void LogWarning(object message) => Engine.Log("Warning", message);
        public static void LogError(object message) => Engine.Log("Error", message);
    }

    /// <summary>Assets by path, registered by the host.</summary>
    public static partial class Resources
    {
        internal static readonly Dictionary<string, Object> s_Assets = new Dictionary<string, Object>();
        public static void Register(string path, Object asset) => s_Assets[path] = asset;
        public static Object Load(string path) => s_Assets.TryGetValue(path, out Object o) && o != null ? o : null;
        public static T Load<T>(string path) where T : Object => Load(path) as T;
    }

    // ---- attributes ----
    public abstract partial class PropertyAttribute : Attribute
    {
        public int order { get; set; }
    }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public partial class HeaderAttribute : PropertyAttribute
    {
        public readonly string header;
        public HeaderAttribute(string header) { this.header = header; }
    }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public partial class SpaceAttribute : PropertyAttribute
    {
        public readonly float height;
        public SpaceAttribute(float height) { this.height = height; }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public partial class TooltipAttribute : PropertyAttribute
    {
        public readonly string tooltip;
        public TooltipAttribute(string tooltip) { this.tooltip = tooltip; }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed partial class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed partial class HideInInspector : Attribute { }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed partial class ExecuteInEditMode : Attribute { }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed partial class RequireComponent : Attribute
    {
        public Type m_Type0;
        public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
    }
}

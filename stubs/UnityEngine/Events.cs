// Stand-in for the game engine's UnityEngine.Events API (stubs/UnityEngine): UnityAction and UnityEvent.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    /// <summary>
    /// Holds two lists of calls: persistent ones (what the inspector wires; stub-only
    /// AddPersistentListener stands for that wiring; Instantiate keeps them) and runtime ones
    /// (AddListener). Invoke calls the persistent ones first, then the runtime ones.
    /// </summary>
    [Serializable]
    public abstract partial class UnityEventBase
    {
        readonly List<Delegate> m_Persistent = new List<Delegate>();
        readonly List<Delegate> m_Runtime = new List<Delegate>();

        protected void AddCall(Delegate call)
        {
            if (call != null) m_Runtime.Add(call);
        }

        protected void RemoveCall(Delegate call) => m_Runtime.RemoveAll(d => d.Equals(call));

        protected void AddPersistentCall(Delegate call)
        {
            if (call != null) m_Persistent.Add(call);
        }

        /// <summary>Removes the runtime listeners; the persistent ones stay, as in the engine.</summary>
        public void RemoveAllListeners() => m_Runtime.Clear();

        /// <summary>
        /// The calls to make now, taken before any is made, so listeners added or removed during
        /// Invoke take effect from the next Invoke. Calls on destroyed engine objects are skipped.
        /// </summary>
        protected List<Delegate> PrepareInvoke()
        {
            var calls = new List<Delegate>(m_Persistent.Count + m_Runtime.Count);
            foreach (Delegate d in m_Persistent) if (!(d.Target is Object o) || o != null) calls.Add(d);
            foreach (Delegate d in m_Runtime) if (!(d.Target is Object o) || o != null) calls.Add(d);
            return calls;
        }

        /// <summary>
        /// Instantiate's copy: a new event of the same type with the persistent listeners, each
        /// rebound to remap(target) when its target is an engine object. Runtime listeners are not copied.
        /// </summary>
        internal UnityEventBase CloneForInstantiate(Func<Object, Object> remap)
        {
            var copy = (UnityEventBase)Activator.CreateInstance(GetType(), true);
            foreach (Delegate d in m_Persistent)
            {
                Delegate call = d;
                if (d.Target is Object target && !d.Method.IsStatic)
                {
                    Object mapped = remap(target);
                    if (!ReferenceEquals(mapped, null) && !ReferenceEquals(mapped, target))
                    {
                        call = Delegate.CreateDelegate(d.GetType(), mapped, d.Method);
                    }
                }
                copy.m_Persistent.Add(call);
            }
            return copy;
        }
    }

    [Serializable]
    public partial class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => AddCall(call);
        public void RemoveListener(UnityAction call) => RemoveCall(call);
        public void AddPersistentListener(UnityAction call) => AddPersistentCall(call);

        public void Invoke()
        {
            foreach (UnityAction call in PrepareInvoke()) call();
        }
    }

    [Serializable]
    public partial class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => AddCall(call);
        public void RemoveListener(UnityAction<T0> call) => RemoveCall(call);
        public void AddPersistentListener(UnityAction<T0> call) => AddPersistentCall(call);

        public void Invoke(T0 arg0)
        {
            foreach (UnityAction<T0> call in PrepareInvoke()) call(arg0);
        }
    }

    [Serializable]
    public partial class UnityEvent<T0, T1> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1> call) => AddCall(call);

        public void Invoke(T0 arg0, T1 arg1)
        {
            foreach (UnityAction<T0, T1> call in PrepareInvoke()) call(arg0, arg1);
        }
    }
}

// Stand-in for the game engine's UnityEngine API (stubs/UnityEngine): Behaviour, MonoBehaviour, coroutines and yield instructions.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public partial class Behaviour : Component
    {
        [SerializeField] bool m_Enabled = true;

        public bool enabled
        {
            get => m_Enabled;
            set
            {
                if (m_Enabled == value) return;
                m_Enabled = value;
                if (m_GameObject == null || !m_GameObject.live) return;
                if (value) Engine.Activate(this);
                else Engine.Deactivate(this);
            }
        }

        public bool isActiveAndEnabled => m_Enabled && m_GameObject != null && m_GameObject.live;
    }

    public partial class MonoBehaviour : Behaviour
    {
        /// <summary>Runs the routine to its first yield now, then on with the frame loop.</summary>
        public Coroutine StartCoroutine(IEnumerator routine) => Engine.StartCoroutine(this, routine);

        public void StopCoroutine(Coroutine routine) => routine?.Stop();

        public void StopCoroutine(IEnumerator routine)
        {
            foreach (Coroutine co in Engine.s_Coroutines)
                if (ReferenceEquals(co.m_Owner, this) && ReferenceEquals(co.m_Root, routine)) co.Stop();
        }
    }

    public partial class YieldInstruction { }

    public sealed partial class Coroutine : YieldInstruction
    {
        internal MonoBehaviour m_Owner;
        internal IEnumerator m_Root;
        internal readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
        internal bool m_Done;
        internal int m_Wait, m_ReadyStep;
        internal double m_Until;
        internal Coroutine m_Inner;

        internal Coroutine() { }

        internal void Stop()
        {
            m_Done = true;
            m_Stack.Clear();
        }
    }

    public sealed partial class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_Seconds;
        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }

    public sealed partial class WaitForEndOfFrame : YieldInstruction { }
}

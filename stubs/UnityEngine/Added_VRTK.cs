// Stand-in for the game engine's UnityEngine API (stubs/UnityEngine): scene object enumeration that the VRTK stand-in needs.
using System.Collections.Generic;

namespace UnityEngine
{
    public static partial class Engine
    {
        /// <summary>Every T on a scene object, active or not, in creation order; never on assets or destroyed objects.</summary>
        internal static List<T> FindSceneComponentsEvenInactive<T>() where T : Component
        {
            var found = new List<T>();
            foreach (GameObject go in s_Objects.ToArray())
            {
                if (go.m_Destroyed || go.isAsset) continue;
                foreach (Component c in go.m_Components)
                    if (!c.m_Destroyed && c is T t) found.Add(t);
            }
            return found;
        }
    }
}

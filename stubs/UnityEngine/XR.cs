// Stand-in for the game engine's UnityEngine.XR API (stubs/UnityEngine): only the namespace, which ConnectionLine imports.
namespace UnityEngine.XR
{
    internal static class XRNamespace
    {
    }
}

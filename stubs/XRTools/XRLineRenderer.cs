// Stand-in for the XR line renderer (stubs/XRTools, Unity.XRTools.Rendering): a line through its positions.
using UnityEngine;

namespace Unity.XRTools.Rendering
{
    /// <summary>A line through its positions (two by default), drawn widthStart wide at the start and widthEnd at the end.</summary>
    public partial class XRLineRenderer : MonoBehaviour
    {
        [SerializeField] Vector3[] m_Positions = new Vector3[2];

        public float widthStart { get; set; } = 1f;
        public float widthEnd { get; set; } = 1f;

        public void SetPosition(int index, Vector3 position) => m_Positions[index] = position;

        public Vector3 GetPosition(int index) => m_Positions[index];
    }
}

// Stand-in for the game engine's UnityEngine API (stubs/UnityEngine): colours, textures, renderers and their property blocks.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    [Serializable]
    public partial struct Color : IEquatable<Color>
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public Color(float r, float g, float b) : this(r, g, b, 1f) { }

        public static Color red => new Color(1f, 0f, 0f);
        public static Color green => new Color(0f, 1f, 0f);
        public static Color blue => new Color(0f, 0f, 1f);
        public static Color white => new Color(1f, 1f, 1f);
        public static Color yellow => new Color(1f, 0.921568632f, 0.0156862754f);
        public static Color cyan => new Color(0f, 1f, 1f);
        public static Color grey => new Color(0.5f, 0.5f, 0.5f);
        public static Color clear => new Color(0f, 0f, 0f, 0f);

        /// <summary>Equal when the four channels, taken as a 4D vector, lie closer than 1e-5 (as the engine compares).</summary>
        public static bool operator ==(Color x, Color y)
        {
            float dr = x.r - y.r, dg = x.g - y.g, db = x.b - y.b, da = x.a - y.a;
            return dr * dr + dg * dg + db * db + da * da < 9.99999944E-11f;
        }
        public static bool operator !=(Color x, Color y) => !(x == y);


        /// <summary>Hue, saturation and value in [0, 1] to an opaque RGB colour.</summary>
        public static Color HSVToRGB(float H, float S, float V)
        {
            if (S <= 0f) return new Color(V, V, V);
            float h = (H - (float)Math.Floor(H)) * 6f;
            int sector = (int)h;
            float f = h - sector, p = V * (1f - S), q = V * (1f - S * f), t = V * (1f - S * (1f - f));
            switch (sector)
            {
                case 0: return new Color(V, t, p);
                case 1: return new Color(q, V, p);
                case 2: return new Color(p, V, t);
                case 3: return new Color(p, q, V);
                case 4: return new Color(t, p, V);
                default: return new Color(V, p, q);
            }
        }

        public bool Equals(Color o) => r.Equals(o.r) && g.Equals(o.g) && b.Equals(o.b) && a.Equals(o.a);
        public override bool Equals(object o) => o is Color c && Equals(c);
        public override int GetHashCode() => HashCode.Combine(r, g, b, a);
        public override string ToString() => FormattableString.Invariant($"RGBA({r:F3}, {g:F3}, {b:F3}, {a:F3})");
    }

    public partial class Texture : Object
    {
    }

    /// <summary>A render target; nothing of it is kept here.</summary>
    public partial class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth) { }

        public bool Create() => true;
        public void Release() { }
    }

    /// <summary>Per-renderer values that override the material's, here colours by property name.</summary>
    public partial class MaterialPropertyBlock
    {
        internal readonly Dictionary<string, Color> m_Colors = new Dictionary<string, Color>();

        public void Clear() => m_Colors.Clear();
        public void SetColor(string name, Color value) => m_Colors[name] = value;
        /// <summary>The colour set under name, or Color.clear when none is.</summary>
        public Color GetColor(string name) => m_Colors.TryGetValue(name, out Color c) ? c : Color.clear;

        internal void CopyTo(MaterialPropertyBlock dest)
        {
            if (ReferenceEquals(dest, this)) return;
            dest.Clear();
            foreach (KeyValuePair<string, Color> p in m_Colors) dest.m_Colors[p.Key] = p.Value;
        }
    }

    public partial class Renderer : Component
    {
        readonly MaterialPropertyBlock m_Block = new MaterialPropertyBlock();

        public bool enabled { get; set; } = true;

        /// <summary>Fills dest with a copy of this renderer's block (its old content is dropped).</summary>
        public void GetPropertyBlock(MaterialPropertyBlock dest) => m_Block.CopyTo(dest);

        /// <summary>Keeps a copy of properties (null clears the block).</summary>
        public void SetPropertyBlock(MaterialPropertyBlock properties)
        {
            if (properties == null) m_Block.Clear();
            else properties.CopyTo(m_Block);
        }
    }

    public partial class MeshRenderer : Renderer
    {
    }

    /// <summary>A polyline through positionCount points (two by default).</summary>
    public partial class LineRenderer : Renderer
    {
        [SerializeField] Vector3[] m_Positions = new Vector3[2];

        public float startWidth { get; set; } = 1f;
        public float endWidth { get; set; } = 1f;

        public int positionCount
        {
            get => m_Positions.Length;
            set => Array.Resize(ref m_Positions, Math.Max(0, value));
        }

        public void SetPosition(int index, Vector3 position)
        {
            if (index < 0 || index >= m_Positions.Length) Debug.LogError($"LineRenderer.SetPosition index {index} out of bounds.");
            else m_Positions[index] = position;
        }

        public Vector3 GetPosition(int index) => m_Positions[index];
    }
}

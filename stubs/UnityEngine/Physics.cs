// Stand-in for the game engine's UnityEngine API (stubs/UnityEngine): colliders, triggers, raycasts and Camera.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public partial class Collider : Component
    {
        [SerializeField] bool m_Enabled = true;
        public bool enabled { get => m_Enabled; set => m_Enabled = value; }
        public bool isTrigger;

        /// <summary>World-space axis-aligned bounds.</summary>
        public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);

        public Rigidbody attachedRigidbody
        {
            get
            {
                for (Transform t = transform; (object)t != null; t = t.m_Parent)
                    foreach (Component c in t.gameObject.m_Components)
                        if (c is Rigidbody rb && !rb.m_Destroyed) return rb;
                return null;
            }
        }

        /// <summary>
        /// Colliders other than BoxCollider are never hit in this stub, because this base method
        /// always reports a miss; in Unity every collider shape can take a ray.
        /// </summary>
        internal virtual bool Raycast(Vector3 origin, Vector3 direction, float maxDistance, out RaycastHit hit)
        {
            hit = default;
            return false;
        }

        internal bool live => !m_Destroyed && m_Enabled && m_GameObject.live;
    }

    public partial class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;

        public override Bounds bounds
        {
            get
            {
                Transform t = transform;
                Vector3 ex = t.TransformVector(new Vector3(size.x * 0.5f, 0f, 0f));
                Vector3 ey = t.TransformVector(new Vector3(0f, size.y * 0.5f, 0f));
                Vector3 ez = t.TransformVector(new Vector3(0f, 0f, size.z * 0.5f));
                Vector3 e = new Vector3(Math.Abs(ex.x) + Math.Abs(ey.x) + Math.Abs(ez.x),
                    Math.Abs(ex.y) + Math.Abs(ey.y) + Math.Abs(ez.y), Math.Abs(ex.z) + Math.Abs(ey.z) + Math.Abs(ez.z));
                return new Bounds(t.TransformPoint(center), e * 2f);
            }
        }

        // Slab test in the box's local space; the ray parameter is the same in both spaces.
        internal override bool Raycast(Vector3 origin, Vector3 direction, float maxDistance, out RaycastHit hit)
        {
            hit = default;
            Transform t = transform;
            Vector3 o = t.InverseTransformPoint(origin) - center;
            Vector3 d = t.InverseTransformVector(direction);
            float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity;
            int axis = -1;
            for (int i = 0; i < 3; i++)
            {
                float h = Math.Abs(size[i]) * 0.5f;
                if (Math.Abs(d[i]) < 1e-9f)
                {
                    if (Math.Abs(o[i]) > h) return false;
                    continue;
                }
                float t1 = (-h - o[i]) / d[i], t2 = (h - o[i]) / d[i];
                if (t1 > t2) (t1, t2) = (t2, t1);
                if (t1 > tmin) { tmin = t1; axis = i; }
                tmax = Math.Min(tmax, t2);
                if (tmin > tmax) return false;
            }
            if (axis < 0 || tmin < 0f || tmin > maxDistance) return false;
            Vector3 n = Vector3.zero;
            n[axis] = d[axis] > 0f ? -1f : 1f;
            hit = new RaycastHit { point = origin + direction * tmin, distance = tmin, normal = t.TransformDirection(n).normalized, collider = this };
            return true;
        }
    }

    public partial class Rigidbody : Component
    {
        public bool isKinematic;
    }

    public partial struct RaycastHit
    {
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public Collider collider { get; internal set; }
    }

    public static partial class Physics
    {
        internal static readonly HashSet<(Collider, Collider)> s_Pairs = new HashSet<(Collider, Collider)>();

        /// <summary>Nearest hit among enabled box colliders on active objects (triggers included).</summary>
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity)
        {
            hitInfo = default;
            bool found = false;
            direction = direction.normalized;
            if (direction == Vector3.zero) return false;
            // Every live collider is tested here with no layer filtering. Unity's overload without
            // a mask uses the default raycast layers, which skip the Ignore Raycast layer.
            foreach (Component c in Engine.s_Components)
                if (c is Collider col && col.live && col.Raycast(origin, direction, maxDistance, out RaycastHit h) && (!found || h.distance < hitInfo.distance))
                {
                    hitInfo = h;
                    found = true;
                }
            return found;
        }

        // Frame step 7: trigger enter/stay/exit between overlapping colliders, at least one a trigger.
        internal static void StepTriggers()
        {
            var cols = new List<Collider>();
            foreach (Component c in Engine.s_Components)
                if (c is Collider col && col.live) cols.Add(col);
            var now = new List<(Collider, Collider)>();
            for (int i = 0; i < cols.Count; i++)
                for (int j = i + 1; j < cols.Count; j++)
                {
                    Collider a = cols[i], b = cols[j];
                    // Pairs get trigger messages here even when neither collider has a Rigidbody.
                    // Unity sends trigger messages only when at least one of the two objects has a
                    // Rigidbody or a CharacterController.
                    if (!a.isTrigger && !b.isTrigger || ReferenceEquals(a.m_GameObject, b.m_GameObject)) continue;
                    Rigidbody ra = a.attachedRigidbody;
                    if (ra != null && ReferenceEquals(ra, b.attachedRigidbody)) continue;
                    // Overlap is judged by the two world axis-aligned bounds, so rotated boxes can
                    // touch here while their real shapes do not. Unity tests the colliders' actual
                    // shapes.
                    if (a.bounds.Intersects(b.bounds)) now.Add((a, b));
                }
            var old = new HashSet<(Collider, Collider)>(s_Pairs);
            s_Pairs.Clear();
            foreach (var p in now)
            {
                s_Pairs.Add(p);
                Notify(p.Item1, p.Item2, old.Remove(p) ? "OnTriggerStay" : "OnTriggerEnter");
            }
            foreach (var p in old) Notify(p.Item1, p.Item2, "OnTriggerExit");
        }

        static void Notify(Collider a, Collider b, string message)
        {
            SendTo(a, b, message);
            SendTo(b, a, message);
        }

        static void SendTo(Collider self, Collider other, string message)
        {
            if (self.m_Destroyed) return;
            Engine.SendIfLive(self.m_GameObject, message, other);
            Rigidbody rb = self.attachedRigidbody;
            if (rb != null && !ReferenceEquals(rb.m_GameObject, self.m_GameObject)) Engine.SendIfLive(rb.m_GameObject, message, other);
        }
    }

    public partial class Camera : Behaviour
    {
        public delegate void CameraCallback(Camera cam);
        /// <summary>Called for every enabled camera on an active object in the frame's render step.</summary>
        public static CameraCallback onPreRender;

        public float fieldOfView = 60f;
        public RenderTexture targetTexture;
    }
}

using UnityEngine;

namespace TransformableObjects
{
    /// <summary>
    /// A position, rotation and scale, read from a Transform in world space unless local is asked
    /// for; also used as the difference between two such poses.
    /// </summary>
    public class TransformData
    {
        public Vector3 position;
        public Quaternion rotation;
        public Vector3 scale;

        public TransformData()
        {
            position = Vector3.zero;
            rotation = Quaternion.identity;
            scale = Vector3.zero;
        }

        public TransformData(Transform t) : this(t, false) { }

        /// <summary>
        /// With local false the world position, rotation and lossyScale are read.
        /// </summary>
        public TransformData(Transform t, bool local)
        {
            position = local ? t.localPosition : t.position;
            rotation = local ? t.localRotation : t.rotation;
            scale = local ? t.localScale : t.lossyScale;
        }

        public TransformData(TransformData copy)
        {
            position = copy.position;
            rotation = copy.rotation;
            scale = copy.scale;
        }

        /// <summary>
        /// Adds the change d: position and scale add, and d's rotation is applied on top.
        /// </summary>
        public static TransformData operator +(TransformData x, TransformData d)
        {
            return new TransformData()
            {
                position = x.position + d.position,
                rotation = d.rotation * x.rotation,
                scale = x.scale + d.scale
            };
        }

        /// <summary>
        /// The change that leads from b to a, so that b + (a - b) gives a.
        /// </summary>
        public static TransformData operator -(TransformData a, TransformData b)
        {
            return new TransformData()
            {
                position = a.position - b.position,
                rotation = a.rotation * Quaternion.Inverse(b.rotation),
                scale = a.scale - b.scale
            };
        }

        /// <summary>
        /// With local false the values are written as world position, rotation and scale.
        /// </summary>
        public void ApplyTo(Transform t, bool local = false)
        {
            if (local)
            {
                t.localPosition = position;
                t.localRotation = rotation;
                t.localScale = scale;
            }
            else
            {
                t.position = position;
                t.rotation = rotation;
                t.SetGlobalScale(scale);
            }
        }
    }
}

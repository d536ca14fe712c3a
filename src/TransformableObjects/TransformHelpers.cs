using System.Collections.Generic;
using UnityEngine;

namespace TransformableObjects
{
    public static class TransformHelpers
    {
        /// <summary>
        /// Gives target the world values of source that are asked for.
        /// </summary>
        public static void CopyGlobalTransform(Transform target, Transform source, bool position, bool rotation, bool scale)
        {
            target.CopyGlobalTransform(source, position, rotation, scale);
        }

        /// <summary>
        /// A new empty object beside the original (same parent) with the same world pose and scale.
        /// </summary>
        public static Transform CreateEmptyTransformCopy(Transform original, string name)
        {
            Transform copy = new GameObject(name).transform;
            copy.SetParent(original.parent, false);
            copy.localPosition = original.localPosition;
            copy.localRotation = original.localRotation;
            copy.localScale = original.localScale;

            return copy;
        }

        /// <summary>
        /// Moves, rotates and scales t in world space while its children keep their world poses, so
        /// only t's own pivot changes.
        /// </summary>
        public static void MoveOnlyParent(Transform t, Vector3 position, Quaternion rotation, Vector3 scale)
        {
            List<TransformData> childPoses = new List<TransformData>();
            for (int i = 0; i < t.childCount; i++)
            {
                childPoses.Add(new TransformData(t.GetChild(i), false));
            }

            new TransformData() { position = position, rotation = rotation, scale = scale }.ApplyTo(t, false);

            for (int i = 0; i < childPoses.Count; i++)
            {
                childPoses[i].ApplyTo(t.GetChild(i), false);
            }
        }
    }
}

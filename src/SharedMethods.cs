using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Small helpers shared across the project: collections, hierarchy paths, conversions and
/// transform copies.
/// </summary>
public static class SharedMethods
{
    #region Collections

    /// <summary>
    /// Adds the value, or with unique set only when the list does not hold it yet. Returns whether
    /// it was added.
    /// </summary>
    public static bool AddListValue<T>(this List<T> list, T value, bool unique)
    {
        if (unique && list.Contains(value))
        {
            return false;
        }

        list.Add(value);
        return true;
    }

    /// <summary>
    /// Adds the key, or replaces its value when it is already there.
    /// </summary>
    public static void AddDictionaryValue<K, V>(this Dictionary<K, V> dictionary, K key, V value)
    {
        dictionary[key] = value;
    }

    #endregion

    #region Paths

    /// <summary>
    /// The "/"-path from the scene root, with a leading "/", e.g. "/Root/Child", which
    /// GameObject.Find resolves.
    /// </summary>
    public static string GetPath(GameObject gameObject)
    {
        Transform current = gameObject.transform;
        string path = "/" + current.name;
        while (current.parent != null)
        {
            current = current.parent;
            path = "/" + current.name + path;
        }

        return path;
    }

    /// <summary>
    /// The path of child below root, e.g. "Panel/Button", which root.Find resolves. Empty when
    /// child is root.
    /// </summary>
    public static string GetPathTo(Transform root, Transform child)
    {
        string path = "";
        for (Transform current = child; current != null && current != root; current = current.parent)
        {
            path = path.Length == 0 ? current.name : current.name + "/" + path;
        }

        return path;
    }

    #endregion

    #region Conversions

    public static float[] ToFA(Vector3 vector)
    {
        return new float[] { vector.x, vector.y, vector.z };
    }

    public static Vector3 ToV3(float[] values)
    {
        return new Vector3(values[0], values[1], values[2]);
    }

    /// <summary>
    /// Reads r, g, b and an optional alpha; with three values the colour is opaque.
    /// </summary>
    public static Color ToColor(this float[] values)
    {
        return new Color(values[0], values[1], values[2], values.Length > 3 ? values[3] : 1f);
    }

    /// <summary>
    /// True when no component differs by more than a small tolerance.
    /// </summary>
    public static bool AlmostEquals(Vector3 first, Vector3 second, float tolerance = 0.0001f)
    {
        return Mathf.Abs(first.x - second.x) <= tolerance
            && Mathf.Abs(first.y - second.y) <= tolerance
            && Mathf.Abs(first.z - second.z) <= tolerance;
    }

    #endregion

    #region Scene search

    /// <summary>
    /// Every T on the scene objects, active or not (assets excluded).
    /// </summary>
    public static T[] FindEvenInactiveComponents<T>() where T : Component
    {
        return System.Array.ConvertAll(Object.FindObjectsOfType(typeof(T), true), found => (T)found);
    }

    #endregion

    #region Transforms

    /// <summary>
    /// Copies the chosen local values of source onto target.
    /// </summary>
    public static void CopyLocalTransform(this Transform target, Transform source, bool position, bool rotation, bool scale)
    {
        if (position) target.localPosition = source.localPosition;
        if (rotation) target.localRotation = source.localRotation;
        if (scale) target.localScale = source.localScale;
    }

    /// <summary>
    /// Sets the chosen local values back to zero position, no rotation and unit scale.
    /// </summary>
    public static void ResetLocal(this Transform target, bool position, bool rotation, bool scale)
    {
        if (position) target.localPosition = Vector3.zero;
        if (rotation) target.localRotation = Quaternion.identity;
        if (scale) target.localScale = Vector3.one;
    }

    /// <summary>
    /// Copies the chosen world values of source onto target.
    /// </summary>
    public static void CopyGlobalTransform(this Transform target, Transform source, bool position, bool rotation, bool scale = false)
    {
        if (position) target.position = source.position;
        if (rotation) target.rotation = source.rotation;
        if (scale) target.SetGlobalScale(source.lossyScale);
    }

    /// <summary>
    /// Sets the local scale that gives this world scale under the current parent (the parent's
    /// rotation is taken as unskewed).
    /// </summary>
    public static void SetGlobalScale(this Transform target, Vector3 worldScale)
    {
        Vector3 parentScale = target.parent != null ? target.parent.lossyScale : Vector3.one;
        target.localScale = new Vector3(
            parentScale.x != 0f ? worldScale.x / parentScale.x : worldScale.x,
            parentScale.y != 0f ? worldScale.y / parentScale.y : worldScale.y,
            parentScale.z != 0f ? worldScale.z / parentScale.z : worldScale.z);
    }

    public static T GetOrAddComponent<T>(this GameObject gameObject) where T : Component
    {
        T component = gameObject.GetComponent<T>();
        if (component == null)
        {
            component = gameObject.AddComponent<T>();
        }

        return component;
    }

    #endregion
}

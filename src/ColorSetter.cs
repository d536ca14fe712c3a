/*
 * Static extension helpers that read and write the "_Color" entry of each Renderer's
 * MaterialPropertyBlock on a GameObject and, for the recursive variants, on every descendant
 * reached through the transform hierarchy. Each recursive method walks depth-first and skips any
 * object listed in stopAt together with its whole subtree, since recursion never descends past it.
 * GetPropertyBlocksRecursive captures the current blocks into a Renderer-keyed dictionary that
 * SetPropertyBlocksRecursive can later write back, so a caller can snapshot, recolor, then
 * restore.
 */
using System.Collections.Generic;
using UnityEngine;

public static class ColorSetter
{
    /// <summary>
    /// Each renderer gets a new block filled from its current one, and recursive calls share the
    /// same d, so the whole subtree lands in one dictionary. Returns null, not an empty dictionary,
    /// when parent is null or listed in stopAt.
    /// </summary>
    public static Dictionary<Renderer, MaterialPropertyBlock> GetPropertyBlocksRecursive(this GameObject parent, List<GameObject> stopAt = null, Dictionary<Renderer, MaterialPropertyBlock> d = null)
    {
        if (stopAt == null)
            stopAt = new List<GameObject> { };
        if ((parent == null) || stopAt.Contains(parent))
            return null;
        if (d == null)
            d = new Dictionary<Renderer, MaterialPropertyBlock>();

        Renderer[] renderers = parent.GetComponents<Renderer>();
        foreach (Renderer r in renderers)
        {
            MaterialPropertyBlock m = new MaterialPropertyBlock();
            r.GetPropertyBlock(m);
            d.AddDictionaryValue(r, m);
        }

        int count = parent.transform.childCount;
        for (int i = 0; i < count; i++)
        {
            GetPropertyBlocksRecursive(parent.transform.GetChild(i).gameObject, stopAt, d);
        }
        return d;
    }

    public static void SetPropertyBlocksRecursive(this GameObject parent, Dictionary<Renderer, MaterialPropertyBlock> newLayers, List<GameObject> stopAt = null)
    {
        if (stopAt == null)
            stopAt = new List<GameObject> { };
        if ((parent == null) || stopAt.Contains(parent))
            return;

        Renderer[] renderers = parent.GetComponents<Renderer>();
        foreach (Renderer r in renderers)
        {
            // Renderers absent from newLayers, or mapped to null, keep whatever block they already
            // have.
            if (newLayers.TryGetValue(r, out MaterialPropertyBlock m) && (m != null))
            {
                r.SetPropertyBlock(m);
            }
        }

        int count = parent.transform.childCount;
        for (int i = 0; i < count; i++)
        {
            SetPropertyBlocksRecursive(parent.transform.GetChild(i).gameObject, newLayers, stopAt);
        }
    }

    /// <summary>
    /// With alpha false, each renderer keeps its own existing alpha while only r, g and b change.
    /// </summary>
    public static void SetColorRecursive(this GameObject parent, Color color, List<GameObject> stopAt = null, bool alpha = true)
    {
        if (stopAt == null)
            stopAt = new List<GameObject> { };
        if ((parent == null) || stopAt.Contains(parent))
            return;
        parent.SetColor(color, alpha);
        int count = parent.transform.childCount;
        for (int i = 0; i < count; i++)
        {
            SetColorRecursive(parent.transform.GetChild(i).gameObject, color, stopAt, alpha);
        }
    }

    public static void SetAlphaRecursive(this GameObject parent, float alpha, List<GameObject> stopAt = null)
    {
        if (stopAt == null)
            stopAt = new List<GameObject> { };
        if ((parent == null) || stopAt.Contains(parent))
            return;
        Renderer[] r = parent.GetComponents<Renderer>();
        if (r != null)
        {
            foreach (Renderer component in r)
            {
                Color oldColor = GetColor(component);
                // GetColor returns Color.clear both for a null renderer and for a stored color
                // equal to clear, so such renderers are left untouched rather than gaining an
                // alpha. Example: (1, 0, 0, 1) with alpha 0.5 becomes (1, 0, 0, 0.5).
                if (oldColor != Color.clear)
                {
                    Color newCol = new Color(oldColor.r, oldColor.g, oldColor.b, alpha);
                    SetColor(component, newCol);
                }
            }
        }
        int count = parent.transform.childCount;
        for (int i = 0; i < count; i++)
        {
            SetAlphaRecursive(parent.transform.GetChild(i).gameObject, alpha, stopAt);
        }
    }

    /// <summary>
    /// Sets the color of a GameObject 
    /// </summary>
    /// <param name="g">The GameObject</param>
    /// <param name="c">The color to set</param>
    /// <param name="alpha">If true, the alpha will be set. If false, it will be kept</param>
    public static void SetColor(this GameObject g, Color c, bool alpha = true)
    {
        if (g != null)
        {
            Renderer[] r = g.GetComponents<Renderer>();
            foreach (Renderer component in r)
            {
                SetColor(component, c, alpha);
            }
        }

    }

    public static void SetColor(Renderer r, Color c, bool alpha = true)
    {
        if (r != null)
        {
            // The existing block is read first so other properties it holds survive the write;
            // SetPropertyBlock is skipped when the stored color already equals c.
            MaterialPropertyBlock propBlock = new MaterialPropertyBlock();
            r.GetPropertyBlock(propBlock);
            Color oldColor = propBlock.GetColor("_Color");
            if (oldColor != c)
            {
                // Remove alpha component if necessary
                if (!alpha)
                    c.a = oldColor.a;
                propBlock.SetColor("_Color", c);
                r.SetPropertyBlock(propBlock);
            }
        }
    }

    /// <summary>
    /// Reads only the property block, not the material's own color.
    /// </summary>
    public static Color GetColor(Renderer r)
    {
        if (r != null)
        {
            MaterialPropertyBlock propBlock = new MaterialPropertyBlock();
            r.GetPropertyBlock(propBlock);
            Color c = propBlock.GetColor("_Color");
            if (c != Color.clear)
                return c;
        }
        return Color.clear;
    }
}

using UnityEngine;

/// <summary>
/// Puts an outline of a colour around the object and takes it off again.
/// </summary>
public class QuickOutlineHighlighter : MonoBehaviour
{
    /// <summary>
    /// Whether the outline shows now, and in which colour.
    /// </summary>
    public bool outlined;
    public Color outlineColor = Color.red;

    /// <summary>
    /// The colour a later Highlight falls back on when it is never given another.
    /// </summary>
    public Color primaryColor = Color.red;

    public virtual void Initialise(Color? primaryColor = null)
    {
        if (primaryColor.HasValue)
        {
            this.primaryColor = primaryColor.Value;
        }
        outlineColor = this.primaryColor;
    }

    public virtual void Highlight(Color color)
    {
        outlineColor = color;
        outlined = true;
    }

    public virtual void Unhighlight()
    {
        outlined = false;
    }
}

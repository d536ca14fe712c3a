using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// Short visual effects for UI elements, run on the shared coroutine runner.
/// </summary>
public static class CustomTweeners
{
    public static Color highlightColor = Color.red;
    public static float highlightDuration = 0.5f;

    /// <summary>
    /// Flashes the field's Image in the highlight colour, then sets its own colour back.
    /// </summary>
    public static void HighlightInputField(TMP_InputField field)
    {
        Image image = field.GetComponent<Image>();
        if (image != null)
        {
            HighlightImage(image).RunCoroutine();
        }
    }

    private static IEnumerator HighlightImage(Image image)
    {
        Color original = image.color;
        image.color = highlightColor;

        yield return new WaitForSeconds(highlightDuration);

        if (image != null)
        {
            image.color = original;
        }
    }
}

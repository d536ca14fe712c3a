using UnityEngine;
using TMPro;

/// <summary>
/// The page shown while something loads, with a line that says what.
/// </summary>
public class LoadingPage : MonoBehaviour
{
    public TextMeshProUGUI statusText;

    public virtual void Open(string status)
    {
        if (statusText != null)
        {
            statusText.text = status;
        }
        gameObject.SetActive(true);
    }

    public virtual void Close()
    {
        gameObject.SetActive(false);
    }
}

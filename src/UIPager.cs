using UnityEngine;

/// <summary>
/// One page of a set of sibling pages: opening it hides the others.
/// </summary>
public class UIPager : MonoBehaviour
{
    public virtual void OpenPage()
    {
        Transform parent = transform.parent;
        if (parent != null)
        {
            for (int i = 0; i < parent.childCount; i++)
            {
                UIPager page = parent.GetChild(i).GetComponent<UIPager>();
                if (page != null && page != this)
                {
                    page.gameObject.SetActive(false);
                }
            }
        }

        gameObject.SetActive(true);
    }
}

using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Shows a list of values as rows: one copy of listItemPrefab (an asset, or an inactive template
/// under listItemParent) per value, under listItemParent.
/// </summary>
public abstract class ListManager : MonoBehaviour
{
    public Transform listItemParent;
    public GameObject listItemPrefab;

    /// <summary>
    /// Replaces every row under listItemParent (the template excepted) with fresh rows for the
    /// current values, in their order.
    /// </summary>
    public virtual void UpdateItems()
    {
        List<GameObject> oldRows = new List<GameObject>();
        for (int i = 0; i < listItemParent.childCount; i++)
        {
            GameObject row = listItemParent.GetChild(i).gameObject;
            if (row != listItemPrefab && row.GetComponent<ListItem>() != null)
            {
                oldRows.Add(row);
            }
        }

        foreach (GameObject row in oldRows)
        {
            // Taken out of the list at once; the object itself goes at the end of the frame.
            row.SetActive(false);
            Destroy(row);
        }

        foreach (object value in GetAllValues())
        {
            GameObject row = Instantiate(listItemPrefab, listItemParent);
            row.SetActive(true);
            row.GetComponent<ListItem>().SetValue(value);
        }
    }

    protected abstract List<object> GetAllValues();
}

/*
 * Builds a room list from clones of a hidden template row. On enable it fills the list from the
 * rooms cached in NetworkLauncher.instance, then applies each lobby update by room name. A row's
 * button press is passed on through onButtonPressed with its RoomInfo.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using BeamNetworking;

public class RoomsList : MonoBehaviour, ILobbyCallbacks
{
    public List<RoomsListItem> listItems = new List<RoomsListItem>();
    public RoomsListItem demoListItem;
    public TextMeshProUGUI feedbackText;

    public RoomInfoUnityEvent onButtonPressed;

    private void OnEnable()
    {
        // The template stays hidden; only its active clones serve as rows.
        demoListItem.gameObject.SetActive(false);
        CreateAllItems();

        BeamNetwork.AddCallbackTarget(this);
    }

    private void OnDisable()
    {
        // Rows are destroyed on disable, so the next enable rebuilds them from the cached rooms.
        BeamNetwork.RemoveCallbackTarget(this);

        DestroyAllItems();
    }

    private void CreateAllItems()
    {
        foreach (RoomInfo room in GetValues())
        {
            CreateListItem(room);
        }
        UpdateFeedbackText();
    }

    private List<RoomInfo> GetValues()
    {
        List<RoomInfo> rooms = new List<RoomInfo>();
        foreach (KeyValuePair<string, RoomInfo> kvp in NetworkLauncher.instance.rooms)
        {
            rooms.Add(kvp.Value);
        }
        return rooms;
    }

    private void DestroyAllItems()
    {
        foreach (var item in listItems)
        {
            Destroy(item.gameObject);
        }

        listItems.Clear();
    }

    public void OnRoomListUpdate(List<RoomInfo> roomList)
    {
        foreach (RoomInfo room in roomList)
        {
            var findMatch = listItems.Find(li => li.item.Name == room.Name);

            // Updates are incremental. A matched room is refreshed, or its row is destroyed if it
            // is flagged RemovedFromList. An unmatched room gets a new row unless it is flagged
            // removed.
            if (findMatch != null)
            {
                //Update or Kill
                if (room.RemovedFromList)
                {
                    listItems.Remove(findMatch);
                    Destroy(findMatch.gameObject);
                }
                else
                {
                    findMatch.Initialize(room);
                }
            }
            else if (!room.RemovedFromList)
            {
                //New Room
                CreateListItem(room);
            }
        }

        UpdateFeedbackText();
    }

    private void CreateListItem(RoomInfo itemValue)
    {
        // Clones sit beside the template under its parent and are activated, since the template is
        // inactive.
        var newListItem = Instantiate(demoListItem.gameObject, demoListItem.transform.parent).GetComponent<RoomsListItem>();
        newListItem.gameObject.SetActive(true);

        newListItem.Initialize(itemValue);
        newListItem.onButtonPressed.AddListener(OnButtonPressed);

        listItems.Add(newListItem);
    }

    public void OnButtonPressed(RoomInfo project)
    {
        onButtonPressed?.Invoke(project);
    }

    private void UpdateFeedbackText()
    {
        // Shows a message only when no rows exist and clears it otherwise.
        if (listItems.Count == 0)
        {
            feedbackText.text = "No network sessions found";
        }
        else
        {
            feedbackText.text = string.Empty;
        }
    }
}

/*
 * Shows one room's name, and when OnButtonPressed runs, raises onButtonPressed with the RoomInfo
 * last set by Initialize.
 */
using UnityEngine;
using TMPro;
using BeamNetworking;

public class RoomsListItem : MonoBehaviour
{
    public RoomInfo item;
    public TextMeshProUGUI nameText;

    public RoomInfoUnityEvent onButtonPressed;

    public void Initialize(RoomInfo item)
    {
        this.item = item;

        nameText.text = item.Name;
    }

    public void OnButtonPressed()
    {
        onButtonPressed?.Invoke(item);
    }
}

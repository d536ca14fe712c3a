/*
 * Drives a room-creation form. While the form is enabled, the input field's end-edit event and the
 * button's click are wired to their handlers. At the end of the frame after enabling, a blank
 * field can be filled with a generated name. The same field text serves two uses: trimmed, it
 * becomes the launcher's userID, and untrimmed, it is the room name passed to
 * NetworkLauncher.CreateRoom once it passes validation.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using BeamNetworking;
using TMPro;
using UnityEngine.Events;

[System.Serializable]
public class RoomInfoUnityEvent : UnityEvent<RoomInfo>
{
}

public class CreateRoomPage : MonoBehaviour
{
    public TMP_InputField inputField;
    public Button createButton;

    public bool generate = true;

    public void OnUserIDEntered(string userID)
    {
        // Only the stored userID is trimmed. inputField.text keeps its spaces, so CreateRoom
        // receives the untrimmed text.
        userID = userID.Trim();
        NetworkLauncher.instance.userID = userID;
    }

    public void OnCreateButtonPressed()
    {
        if (ValidateInput())
        {
            NetworkLauncher.instance.CreateRoom(inputField.text);
        }
    }

    /// <summary>
    /// Handlers are added here and removed in OnDisable, so re-enabling the page does not register
    /// them twice.
    /// </summary>
    private void OnEnable()
    {
        Listen(true);

        StartCoroutine(WaitToSetInputFields());
    }

    private void OnDisable()
    {
        Listen(false);
    }

    private void Listen(bool listen)
    {
        if (listen)
        {
            inputField.onEndEdit.AddListener(OnUserIDEntered);
            createButton.onClick.AddListener(OnCreateButtonPressed);
        }
        else
        {
            inputField.onEndEdit.RemoveListener(OnUserIDEntered);
            createButton.onClick.RemoveListener(OnCreateButtonPressed);
        }
    }

    /// <summary>
    /// Waits until the end of the frame, so the field is read after this frame's updates rather
    /// than during OnEnable.
    /// </summary>
    private IEnumerator WaitToSetInputFields()
    {
        yield return new WaitForEndOfFrame();

        SetInputFields();
    }

    private void SetInputFields()
    {
        string roomName = inputField.text;

        // A field that already has text is left alone. Setting generate to false turns off filling
        // entirely.
        if (string.IsNullOrWhiteSpace(roomName) && generate)
        {
            // Example: with 2 entries in NetworkLauncher.rooms, the field becomes "Network Session
            // 3".
            roomName = string.Format("Network Session {0}", NetworkLauncher.instance.rooms.Count + 1);
            inputField.text = roomName;
            // Assigning text in code does not raise onEndEdit, so the handler is called directly
            // to keep userID in step with the field.
            OnUserIDEntered(roomName);
        }
    }

    private bool ValidateInput()
    {
        bool valid = true;

        // Whitespace-only text counts as empty. It is highlighted and blocks room creation.
        if (string.IsNullOrWhiteSpace(inputField.text))
        {
            valid = false;
            CustomTweeners.HighlightInputField(inputField);
        }

        return valid;
    }
}

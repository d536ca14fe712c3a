/*
 * Forwards controller button and axis events to Inspector-configured UnityEvents. On enable, a
 * coroutine tries the left and right controllers at the end of each frame. Matching events are
 * subscribed and each subscribed VRTK_ControllerEvents is recorded in a list. On disable, the same
 * handlers are unsubscribed, and the list drops entries that were handled or have been destroyed.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using VRTK;

/// <summary>
/// Serializable so the Inspector can show and edit the listener with the sender and event arguments
/// VRTK passes.
/// </summary>
[System.Serializable]
public class ControllerInteractionEvent : UnityEvent<object, ControllerInteractionEventArgs> { }

[System.Serializable]
public class ButtonListener
{
    public VRTK_ControllerEvents.ButtonAlias buttonAlias;
    /// <summary>
    /// Passed straight through as the start flag of the VRTK alias subscription, and must match on
    /// unsubscribe for the handler to be removed.
    /// </summary>
    public bool startEvent;
    public ControllerInteractionEvent buttonPressed;
}

[System.Serializable]
public class AxisListener
{
    public SDK_BaseController.ButtonTypes buttonType;
    public VRTK_ControllerEvents.AxisType axisType;
    public ControllerInteractionEvent axisChanged;
}

//Polls for a controller every frame until it is found
public class VRTKControllerButtonListener : MonoBehaviour
{
    public List<ButtonListener> buttonListeners = new List<ButtonListener>();
    public List<AxisListener> axisListeners = new List<AxisListener>();

    /// <summary>
    /// Controller event components that currently have the handlers attached; Listen skips any
    /// already here so handlers are not added twice.
    /// </summary>
    private List<VRTK_ControllerEvents> listened = new List<VRTK_ControllerEvents>();

    void OnEnable()
    {
        StartCoroutine(WaitAndListen());
    }

    private void OnDisable()
    {
        Unlisten();
    }

    IEnumerator WaitAndListen()
    {
        // The loop ends after the first frame in which any controller gets subscribed.
        while (listened.Count == 0)
        {
            // Waiting first gives the device finder a frame to report controllers before the first
            // lookup.
            yield return new WaitForEndOfFrame();
            Listen();
        }
    }

    public virtual void Listen()
    {
        foreach(GameObject go in new GameObject[] { VRTK_DeviceFinder.GetControllerLeftHand(), VRTK_DeviceFinder.GetControllerRightHand() })
        {
            if (go != null)
            {
                VRTK_ControllerEvents events = go.GetComponentInChildren<VRTK_ControllerEvents>();
                if (events != null)
                {
                    if (listened.Contains(events))
                    {
                        //Already listened to, ignore
                        return;
                    }

                    foreach(ButtonListener bl in buttonListeners)
                    {
                        // The handler is the UnityEvent's Invoke method, so unsubscribing with the
                        // same alias and flag removes this exact delegate.
                        events.SubscribeToButtonAliasEvent(bl.buttonAlias, bl.startEvent, bl.buttonPressed.Invoke);
                    }
                    foreach(AxisListener al in axisListeners)
                    {
                        events.SubscribeToAxisAliasEvent(al.buttonType, al.axisType, al.axisChanged.Invoke);
                    }
                    listened.Add(events);
                }
            }
        }
        return;
    }

    public virtual void Unlisten()
    {
        // Iterates a copy because entries are removed from listened inside the loop.
        List<VRTK_ControllerEvents> tmp = new List<VRTK_ControllerEvents>(listened);
        for (int i = 0; i < tmp.Count; i++)
        {
            VRTK_ControllerEvents go = tmp[i];
            // A destroyed component compares equal to null in Unity, so removed controllers are
            // skipped here and dropped after the loop.
            if (go != null) //Null if deleted
            {
                VRTK_ControllerEvents events = go.GetComponentInChildren<VRTK_ControllerEvents>();
                if (events != null)
                {
                    foreach (ButtonListener bl in buttonListeners)
                    {
                        events.UnsubscribeToButtonAliasEvent(bl.buttonAlias, bl.startEvent, bl.buttonPressed.Invoke);
                    }
                    foreach (AxisListener al in axisListeners)
                    {
                        events.UnsubscribeToAxisAliasEvent(al.buttonType, al.axisType, al.axisChanged.Invoke);
                    }
                    listened.Remove(events);
                }
            }

        }
        // Clears entries whose components were destroyed, so a later Listen can subscribe afresh.
        listened.RemoveAll(events => events == null);
    }
}

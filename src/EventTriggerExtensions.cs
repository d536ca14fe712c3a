/*
 * Extension methods that add and remove UnityAction listeners on an EventTrigger per event type,
 * creating the matching Entry on the first add. A null trigger or callback throws
 * ArgumentNullException; removing for a type with no entry does nothing.
 */
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

public static class EventTriggerExtensions
{
    public static void AddListener(this EventTrigger eventTrigger, EventTriggerType triggerType, UnityAction<BaseEventData> call)
    {
        // Validation
        if (eventTrigger == null)
        {
            throw new ArgumentNullException("eventTrigger");
        }
        if (call == null)
        {
            throw new ArgumentNullException("call");
        }

        // Get entry
        var entry = eventTrigger.triggers.Find(e => e.eventID == triggerType);
        if (entry == null)
        {
            // The new entry is added to triggers so later calls for the same type reuse it.
            entry = new EventTrigger.Entry { eventID = triggerType };
            eventTrigger.triggers.Add(entry);
        }

        // Add listener
        entry.callback.AddListener(call);
    }

    public static void RemoveListener(this EventTrigger eventTrigger, EventTriggerType triggerType, UnityAction<BaseEventData> call)
    {
        // Validation
        if (eventTrigger == null)
        {
            throw new ArgumentNullException("eventTrigger");
        }
        if (call == null)
        {
            throw new ArgumentNullException("call");
        }

        // Get entry
        var entry = eventTrigger.triggers.Find(e => e.eventID == triggerType);
        // Removal only empties callbacks; the entry itself stays in the list.
        entry?.callback.RemoveListener(call);
    }

    public static void RemoveAllListeners(this EventTrigger eventTrigger)
    {
        // Validation
        if (eventTrigger == null)
        {
            throw new ArgumentNullException("eventTrigger");
        }

        // Remove listeners
        foreach (var entry in eventTrigger.triggers)
        {
            // Clears the callbacks of every entry but keeps the entries in the list.
            entry?.callback.RemoveAllListeners();
        }
    }

    public static void RemoveAllListeners(this EventTrigger eventTrigger, EventTriggerType triggerType)
    {
        // Validation
        if (eventTrigger == null)
        {
            throw new ArgumentNullException("eventTrigger");
        }

        // Remove listeners
        var entry = eventTrigger.triggers.Find(e => e.eventID == triggerType);
        entry?.callback.RemoveAllListeners();
    }
}

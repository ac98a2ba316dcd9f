/*
 * Lets an EventTrigger take a listener typed for PointerEventData by wrapping it in a new entry
 * that casts the event data; the cast throws for events carrying other data, and every call adds
 * another entry.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

public static class ExtensionMethods
{
    public static void AddListener(
        this EventTrigger trigger,
        EventTriggerType eventType,
        Action<PointerEventData> listener)
    {
        EventTrigger.Entry entree = new EventTrigger.Entry();
        entree.eventID = eventType;
        entree.callback.AddListener(data => {
            listener((PointerEventData)data);
        });
        trigger.triggers.Add(entree);
    }
}

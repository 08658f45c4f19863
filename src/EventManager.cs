using System.Collections.Generic;
using UnityEngine.Events;

/// <summary>
/// Named cues: MusicHandler triggers them, Main listens. A name nobody listens to passes unheard.
/// </summary>
public static class EventManager {
    static Dictionary<string, UnityAction> events = new Dictionary<string, UnityAction>();

    public static void StartListening(string eventName, UnityAction listener)
    {
        UnityAction thisEvent;
        events.TryGetValue(eventName, out thisEvent);
        events[eventName] = thisEvent + listener;
    }

    public static void TriggerEvent(string eventName)
    {
        UnityAction thisEvent;
        if (events.TryGetValue(eventName, out thisEvent))
        {
            thisEvent();
        }
    }
}

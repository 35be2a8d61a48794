/*
 * Registry of named EventDelegate components kept on this GameObject. GetEventDelegate returns the
 * existing delegate for a name or creates one. This way listeners and dispatchers share the same
 * event no matter which asks first.
 */
using System.Collections.Generic;
using UnityEngine;

public class EventDelegateCreator : MonoBehaviour {

    public static EventDelegateCreator instance;

	private List<EventDelegate> eventDelegates = new List<EventDelegate>();

    private void Awake()
    {
        instance = this;
    }

    public void RemoveEventDelegate(string eventName)
    {
        // Looked up without creating it, so a name never registered leaves nothing behind.
        EventDelegate evDelegate = eventDelegates.Find(d => d.GetEventName() == eventName);
        if (evDelegate == null)
        {
            return;
        }
        // The component stays attached along with its callbacks. A later GetEventDelegate for this
        // name creates a new, empty one.
        eventDelegates.Remove(evDelegate);
    }

    public EventDelegate GetEventDelegate(string eventName)
    {
        foreach (EventDelegate eventDelegate in eventDelegates)
        {
            if (eventDelegate.GetEventName() == eventName)
            {
                return eventDelegate;
            }
        }
        return CreateEventDelegate(eventName);
    }

    private EventDelegate CreateEventDelegate(string eventName)
    {
        EventDelegate eDelegate = gameObject.AddComponent<EventDelegate>();
        eDelegate.SetEventName(eventName);

        eventDelegates.Add(eDelegate);
        return eDelegate;
    }
}

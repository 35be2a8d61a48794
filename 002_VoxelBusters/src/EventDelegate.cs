/*
 * A named event. Callbacks register in a list, and DispatchEvent calls them in list order, either
 * all in one frame or one per frame as a coroutine. The isDispatching flag holds back Unregister
 * so the list is not changed while it is being enumerated.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class EventDelegate : MonoBehaviour {

    private List<System.Action> callbacks = new List<System.Action>();
	
    private string eventName;

    private bool isDispatching = false;

    public string GetEventName()
    {
        return this.eventName;
    }

    public void SetEventName(string newEventName)
    {
        this.eventName = newEventName;
    }

    //callback is a function reference
    public void Register(System.Action callback, int position = -1)
    {
        // A negative position appends the callback; otherwise it is inserted at that index, which
        // must not exceed the current count.
        if (position < 0)
        {
            callbacks.Add(callback);
        }
        else
        {
            callbacks.Insert(position, callback);
        }
    }

    public void Unregister(System.Action callback)
    {
        StartCoroutine(WaitUnregister(callback));
    }

    /// <summary>
    /// Runs to completion immediately when no dispatch is in progress; otherwise it waits frame by
    /// frame, because removing during the foreach would invalidate the enumerator. Only the first
    /// matching registration is removed.
    /// </summary>
    private IEnumerator WaitUnregister(System.Action callback)
    {
        while (this.isDispatching)
        {
            yield return null;
        }

        callbacks.Remove(callback);
    }

    // Trigger the function reference to callback
    public void DispatchEvent(bool asynchronous = false, System.Action dispatchCallback = null)
    {
        if (asynchronous)
        {
            StartCoroutine(DispatchEventAsynchronous(dispatchCallback));
        }
        else
        {
            isDispatching = true;
            foreach (System.Action callback in callbacks)
            {
                callback();
            }
            isDispatching = false;
        }
    }

    private IEnumerator DispatchEventAsynchronous(System.Action dispatchCallback)
    {
        isDispatching = true;
        foreach (System.Action callback in callbacks)
        {
            callback();
            yield return null;
        }
        isDispatching = false;
        if (dispatchCallback != null)
        {
            dispatchCallback();
        }
    }

    public bool IsDispatching()
    {
        return isDispatching;
    }
}

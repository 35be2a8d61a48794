/*
 * Base class for per-screen logic. Awake subscribes EnableCallback and DisableCallback, which
 * subclasses override, to events named from targetScreen's hash code plus _enable or _disable.
 * Without a targetScreen nothing is registered and awaken stays false.
 */
using UnityEngine;
using UnityEngine.UI;

public class ScreenLogic : MonoBehaviour {
    [SerializeField]
    public UIScreen targetScreen;

    protected bool awaken;
    protected bool started;

    protected virtual void Awake() {
        if (targetScreen == null) {
            return;
        }

        EventDelegateCreator eventDelegateCreator = FindObjectOfType<EventDelegateCreator>();

        eventDelegateCreator.GetEventDelegate(targetScreen.GetHashCode() + "_enable").Register(EnableCallback);
        eventDelegateCreator.GetEventDelegate(targetScreen.GetHashCode() + "_disable").Register(DisableCallback);

        awaken = true;
    }

    protected virtual void Start() {
        started = true;
    }

    public virtual void EnableCallback() {

    }

    public virtual void DisableCallback() {

    }
}

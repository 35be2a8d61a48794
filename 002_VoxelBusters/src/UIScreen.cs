using UnityEngine;

/// <summary>
/// A menu screen. Showing and hiding it raise GetHashCode() + "_enable" / "_disable", which the
/// ScreenLogic targeting it listens for.
/// </summary>
public class UIScreen : MonoBehaviour
{
	void OnEnable()
	{
		DispatchScreenEvent("_enable");
	}

	void OnDisable()
	{
		DispatchScreenEvent("_disable");
	}

	void DispatchScreenEvent(string suffix)
	{
		// The creator is gone while the scene unloads.
		EventDelegateCreator eventDelegateCreator = FindObjectOfType<EventDelegateCreator>();
		if (eventDelegateCreator != null)
			eventDelegateCreator.GetEventDelegate(GetHashCode() + suffix).DispatchEvent();
	}
}

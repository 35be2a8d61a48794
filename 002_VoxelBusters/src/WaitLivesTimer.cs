/*
 * A lives refill timer that publishes itself as a static instance and starts a fresh countdown
 * whenever the "lives_changed" event finds no lives left.
 */
using UnityEngine;

public class WaitLivesTimer : Timer {
	public static WaitLivesTimer instance;

	LivesController livesController;

	void Awake () {
		instance = this;
	}

	protected override void Start () {
		base.Start ();

		livesController = FindObjectOfType<LivesController> ();

		FindObjectOfType<EventDelegateCreator> ().GetEventDelegate ("lives_changed").Register (LivesChangedCallback);
	}

	/// <summary>
	/// Each change that leaves zero or fewer lives restarts the countdown from zero instead of
	/// continuing the old one.
	/// </summary>
	public void LivesChangedCallback () {
		if (livesController.GetAmount () <= 0) {
			StartCountdown (false);
		}
	}
}

/*
 * Ties the inherited countdown to the lives amount: each change stops it while lives remain, and
 * starts it once they reach zero, without restarting one already running.
 */
using UnityEngine;

public class LivesCooldownTimer : Timer {
	private LivesController livesController;

	protected override void Start() {
		base.Start();

		livesController = FindObjectOfType<LivesController>();
		livesController.GetCurrencyChangedDelegate().Register(LivesChangedCallback);
	}

	public void LivesChangedCallback() {
		if (livesController.GetAmount() > 0) {
			StopCountdown(false);
		} else {
			if (!IsCountdownStarted()) {
				Debug.Log("Lives reached 0, start lives cooldown");
				StartCountdown(false, false);
			}
		}
	}
}

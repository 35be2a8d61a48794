/*
 * Stops the inherited countdown and sets it back to zero each time the end_game event fires.
 */
using UnityEngine;

public class LevelTimer : Timer {
	protected override void Start() {
		base.Start();

		EventDelegateCreator eventCreator = FindObjectOfType<EventDelegateCreator>();

		eventCreator.GetEventDelegate("end_game").Register(EndGameDelegate);
	}

	public void EndGameDelegate() {
		Debug.Log("Stop game timer");
		StopCountdown(false);
		SetCountdownTimer(0);
	}
}

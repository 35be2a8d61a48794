/*
 * Counts elapsed seconds up toward countTimerTo in steps of countdownInterval. The elapsed value
 * and the running flag are saved through SaveGame under keys built from this component's ToString,
 * so a countdown carries over between sessions. Start restores that state, can add time since the
 * last play, and resumes the CountDown coroutine if it was running. StartCountdown and
 * StopCountdown switch that single coroutine on and off. When the target is reached, a timer that
 * is not endless clamps to the target and dispatches its own "countdown_reached_" event.
 * Subclasses overriding Start must call base.Start, because the other members use the fields it
 * sets.
 */
using UnityEngine;
using System;
using System.Collections;

public class Timer : MonoBehaviour {
	/// <summary>
	/// Seconds between coroutine ticks, so the saved value advances in jumps of about this size.
	/// </summary>
	public float countdownInterval = 10f;
	public int countTimerTo;
	public bool endlessTimer;
	/// <summary>
	/// Elapsed seconds, not remaining seconds. GetCountdownLeft subtracts it from countTimerTo.
	/// </summary>
	protected float countdownTimer;
	protected bool countdownStarted;
	public bool startOnFirstTime;
	public bool addUnfocusTime;
	public bool addTimeBetweenPlays;
	protected IEnumerator countDown;
	protected ApplicationController applicationController;
	protected EventDelegate countdownReachedEventDelegate;
	public bool started;

	protected virtual void Start () {
		applicationController = FindObjectOfType<ApplicationController> ();

		// The key includes this component's ToString, which contains the GameObject name, so each
		// timer object gets its own event and save keys.
		countdownReachedEventDelegate = FindObjectOfType<EventDelegateCreator> ().GetEventDelegate ("countdown_reached_" + this);

		countDown = CountDown ();

		countdownTimer = SaveGame.instance.LoadKeyValueFloat ("countdownTimer_" + this, 0f);

		if (addTimeBetweenPlays) {
			countdownTimer += FindObjectOfType<ApplicationController> ().GetTimeSinceLastPlay ();
		}

		// A saved value already at or past the target is clamped to the target, and the running
		// flag is cleared.
		if (GetCountdownLeft () <= 0) {
			StopCountdown ();
			SetCountdownTimer (countTimerTo);
		} else {
			SetCountdownTimer (countdownTimer);
		}

		// Resumes if the timer was running when last saved, or on the first play when
		// startOnFirstTime is set.
		if (SaveGame.instance.LoadKeyValueInt ("countdownStarted_" + this, 0) == 1 || (applicationController.GetTimesPlayed () == 1 && startOnFirstTime)) {
			StartCountdown (true);
		}

		started = true;
	}

	public EventDelegate GetCountdownReachedEventDelegate () {
		return countdownReachedEventDelegate;
	}

	public void StartCountdown (bool continueOldTimer, bool dispatchEvent = false) {
		// Stopping first resets the flag and the coroutine. It can also dispatch the reached event
		// for the interrupted run.
		StopCountdown (dispatchEvent);

		countdownStarted = true;
		SaveGame.instance.SetKeyValue ("countdownStarted_" + this, 1);

		// Continuing reloads the saved elapsed time. Otherwise the count restarts from zero.
		if (continueOldTimer) {
			// Start has already added the time away (addTimeBetweenPlays) to the saved value.
			countdownTimer = SaveGame.instance.LoadKeyValueFloat ("countdownTimer_" + this, 0f);
		} else {
			SetCountdownTimer (0f);
		}

		// The enumerator made in Start is reused, so a restart continues it from its last yield
		// rather than creating a new one.
		StartCoroutine (countDown);
	}

	public void StopCountdown (bool dispatchEvent = false) {
		countdownStarted = false;
		SaveGame.instance.SetKeyValue ("countdownStarted_" + this, 0);

		StopCoroutine (countDown);

		if (dispatchEvent) {
			countdownReachedEventDelegate.DispatchEvent ();
		}
	}

	public void AddCountdownTimer (float howMuch) {
		countdownTimer += howMuch;

		SaveGame.instance.SetKeyValue ("countdownTimer_" + this, countdownTimer);
	}

	public void SetCountdownTimer (float timerValue) {
		countdownTimer = timerValue;

		SaveGame.instance.SetKeyValue ("countdownTimer_" + this, countdownTimer);
	}

	public bool IsCountdownStarted () {
		return countdownStarted;
	}

	public float GetCountdownTimer () {
		return countdownTimer;
	}

	/// <summary>
	/// With countTimerTo 600 and 650 elapsed, this returns -50, or 50 when forcePositive is set.
	/// </summary>
	public float GetCountdownLeft (bool forcePositive = false) {
		if (forcePositive) {
			return Mathf.Abs (countTimerTo - countdownTimer);
		}

		return countTimerTo - countdownTimer;
	}

	public string GetCountdownLeftFormatted (bool showZeroHours = true, bool showSeconds = true, bool showAsSeconds = false, bool showDecimals = false, bool showZeroes = true) {
		float timeToFormat = 0f;

		// Endless timers show the elapsed time. Others show the time remaining.
		if (endlessTimer) {
			timeToFormat = countdownTimer;
		} else {
			timeToFormat = countTimerTo - countdownTimer;
		}

		if (showAsSeconds) {
			if (showDecimals) {
				return timeToFormat.ToString ("0.00");
			}
			return timeToFormat.ToString ("0");
		}

		// For example, 3725 s gives 1 hour, 125 s left over, 2 minutes and 5 seconds. Because the
		// minutes exceed 1, seconds are dropped, and the result is "01h 02m ".
		int hours = Mathf.FloorToInt (timeToFormat / 3600f);
		float mins = (timeToFormat % 3600f) / 60f;
		int minsModeled = Mathf.FloorToInt (mins);
		int secondsModeled = Mathf.FloorToInt ((mins % 1f) * 60f);

		string hoursString = String.Empty;

		if (hours > 0 || showZeroHours) {
			if (hours < 10 && showZeroes) {
				hoursString += "0";
			}
			hoursString += hours.ToString () + "h ";
		}

		string minsString = String.Empty;

		// Zero minutes are left out entirely. For example, 5 s gives "00h 05s".
		if (minsModeled > 0) {
			if (minsModeled < 10 && showZeroes) {
				minsString += "0";
			}
			minsString += minsModeled.ToString () + "m ";
		}

		string secondsString = String.Empty;
		// Seconds appear only while both hours and minutes are at most 1. For example, 65 s gives
		// "00h 01m 05s".
		if (hours > 1 || minsModeled > 1) {
			showSeconds = false;
		}

		if (showSeconds) {
			if (secondsModeled < 10 && showZeroes) {
				secondsString += "0";
			}
			secondsString += secondsModeled.ToString () + "s";
		}

		return hoursString + minsString + secondsString;
	}

	/// <summary>
	/// Adds the seconds since the saved "lastPlayTime" to the elapsed value. If no time is saved,
	/// the elapsed value resets to zero.
	/// </summary>
	void AddTimeSinceLastPlay() {
		string lastPlayTimeString = SaveGame.instance.LoadKeyValueString ("lastPlayTime", String.Empty);
		DateTime now = DateTime.UtcNow;

		if (lastPlayTimeString.Length > 0) {
			// A time that no longer reads adds nothing.
			DateTime lastPlayTime;
			if (ApplicationController.TryParseSavedTime (lastPlayTimeString, out lastPlayTime)) {
				float timeDelta = (float) (now - lastPlayTime).TotalSeconds;
				countdownTimer += timeDelta;
			}
		} else {
			countdownTimer = 0f;
		}
	}

	/// <summary>
	/// Only timers with addUnfocusTime count the time the app spent in the background.
	/// </summary>
	void OnApplicationFocus (bool isFocused) {
		if (!addUnfocusTime) {
			return;
		}

		StartCoroutine (WaitFrameBeforeUnfocus (isFocused));
	}

	/// <summary>
	/// Waits one frame before reading ApplicationController's unfocus data. Time is added only when
	/// focus returns while the countdown is running.
	/// </summary>
	IEnumerator WaitFrameBeforeUnfocus (bool isFocused) {
		yield return null;

		if (!applicationController.GetHasUnfocused()) {
			yield break;
		}

		if (IsCountdownStarted () && applicationController != null && isFocused) {
			Debug.Log ("Adding " + applicationController.GetLastUnfocusDuration() + " secs to " + this);
			countdownTimer += applicationController.GetLastUnfocusDuration ();
		}
	}

	IEnumerator CountDown () {
		while (true) {
			yield return new WaitForSeconds (countdownInterval);

			// Each tick adds the interval plus one frame's time. For example, with a 10 s interval
			// and 0.016 s frames, each tick adds 10.016.
			countdownTimer += Time.deltaTime + countdownInterval;

			SaveGame.instance.SetKeyValue ("countdownTimer_" + this, countdownTimer);
		
			// Endless timers keep counting past the target and never fire the event here.
			if (countdownTimer >= countTimerTo && !endlessTimer) {
				StopCountdown ();
				SetCountdownTimer (countTimerTo);
				countdownReachedEventDelegate.DispatchEvent ();
			}
		}
	}
}

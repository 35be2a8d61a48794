/*
 * Schedules a local notification for the daily gift when the app quits or loses focus, and cancels
 * it when focus returns. The delay comes from the countdown left on DailyGiftTimer. Receiving the
 * notification, launching from it, or calling LoadingReady all claim the gift through DailyGift.
 */
using UnityEngine;

public class DailyGiftNotification : LocalNotification {

	DailyGiftTimer dailyGiftTimer;

	public int minTimeToNotification = 3600;

	protected override void Awake () {
		base.Awake ();

		dailyGiftTimer = FindObjectOfType<DailyGiftTimer> ();
	}

	// Cancel and schedule notification depending on daily gift timer state
	void OnApplicationQuit () {
		HandleNotification (true);
	}

	void OnApplicationFocus (bool isFocused) {
		HandleNotification (!isFocused);
	}

	void HandleNotification (bool isQuitting) {
		// Quit and focus events in the first two seconds after startup are ignored.
		if (Time.time < 2) {
			return;
		}

		if (isQuitting) {
			int nextSeconds = Mathf.CeilToInt (dailyGiftTimer.GetCountdownLeft (false));

			// The delay is at least minTimeToNotification: with 1200 seconds left and the default
			// 3600, the notification fires after 3600 seconds.
			if (nextSeconds < minTimeToNotification) {
				nextSeconds = minTimeToNotification;
			}

			CreateNotification (nextSeconds);
		}
		else {
			// The id is saved before CancelNotification and put back after it, so it holds the
			// value it had before the call.
			string notificationBackup = currentNotificationId;
			CancelNotification ();
			currentNotificationId = notificationBackup;
		}
	}

	protected override void ReceiveNotificationInstance (VoxelBusters.NativePlugins.CrossPlatformNotification notification) {
		Debug.Log ("Daily gift notification");

		FindObjectOfType<DailyGift> ().GetDailyGift ();
	}

	protected override void LaunchNotificationInstance (VoxelBusters.NativePlugins.CrossPlatformNotification notification) {
		Debug.Log ("Launched from daily gift notification!");

		ReceiveNotificationInstance (notification);
	}

	public void LoadingReady () {
		// Unregisters itself first, so later fade_last_moment events don't claim the gift again.
		EventDelegateCreator.instance.GetEventDelegate ("fade_last_moment").Unregister (LoadingReady);

		FindObjectOfType<DailyGift> ().GetDailyGift ();
	}
}

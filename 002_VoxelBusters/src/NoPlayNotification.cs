using UnityEngine;
using VoxelBusters.NativePlugins;


/// <summary>
/// Schedules a reminder when the app loses focus or quits and withdraws it on return.
/// notifyTimeOnNotPlaying is in seconds.
/// </summary>
public class NoPlayNotification : LocalNotification {
	public UIScreen notificationScreen;
	public int notifyTimeOnNotPlaying = 172800; // forty-eight hours;

	private LivesController livesController;

	protected override void Awake() {
		base.Awake();

		livesController = FindObjectOfType<LivesController>();
	}

	void OnApplicationQuit() {
		HandleNotification(true);
	}
	
	void OnApplicationFocus(bool isFocused) {
		HandleNotification(!isFocused);
	}

	private void HandleNotification(bool isQuitting) {
		// This condition is needed for editor, it'll mess up the CurrentNotificationId otherwise 
		if (Time.time < 2) {
			return;
		}

		if (isQuitting) {
			CreateNotification(notifyTimeOnNotPlaying);
		} else {
			// This is needed because NotifPlay sets and unsets this when not playing on app focus and quitting events
			string currentCachedNotificationId = currentNotificationId;
			
			CancelNotification();
			
			currentNotificationId = currentCachedNotificationId;
		}
	}

	protected override void ReceiveNotificationInstance(CrossPlatformNotification notification) {
		Debug.Log("No-play notification");
		livesController.AddAmount(CurrencyAmounts.livesFromNoPlayNotification, true);
	}
	
	protected override void LaunchNotificationInstance(CrossPlatformNotification notification) {
		Debug.Log("Launched from no-play notification");
		ReceiveNotificationInstance(notification);
	}
}

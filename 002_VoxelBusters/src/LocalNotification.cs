/*
 * Base component for one named local notification, scheduled through the native plugin and tracked
 * by an id saved under notificationId_ plus the name. Awake subscribes to the plugin's receive and
 * launch events and looks up the event delegate notification_ plus the name. Start reloads the
 * saved id so that an incoming notification can be matched to this instance. A matching
 * notification waits until the UI reports ready, then runs the subclass hook and dispatches that
 * delegate. The player's allow setting, stored as 1 or 0, gates scheduling, and turning it off
 * cancels any pending notification.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using VoxelBusters.NativePlugins;

public class LocalNotification : MonoBehaviour {
	public static LocalNotification instance;

	// Notification text
	public string notificationTitle = string.Empty;
	public string notificationTickerText = string.Empty;              
	public string notificationBody = string.Empty;
	public string notificationSoundName = string.Empty;

	private CrossPlatformNotification currentNotification;
	protected string currentNotificationId;
	
	private bool allowNotifications;

	private EventDelegate notificationDelegate;

	public string notificationName;

	private SaveGame saveGame;

	private bool showingNotification;

	protected virtual void Awake() {
		instance = this;
		
		saveGame = FindObjectOfType<SaveGame>();
		
		allowNotifications = GetAllowNotifications();
		
		// Events for handling local received notifications
		NotificationService.DidReceiveLocalNotificationEvent += ReceivedNotification;
		NotificationService.DidLaunchWithLocalNotificationEvent += LaunchedFromLocalNotification;
		
		// Cancel current local notification
		CancelNotification();

		notificationDelegate = FindObjectOfType<EventDelegateCreator>().GetEventDelegate("notification_" + notificationName);
	}
	
	void Start() {
		// Get notification ID if one was scheduled
		currentNotificationId = SaveGame.instance.LoadKeyValueString("notificationId_" + notificationName);
	}

	/// <summary>
	/// Unsubscribes from both static plugin events so a destroyed instance is no longer called.
	/// </summary>
	void OnDestroy() {
		NotificationService.DidReceiveLocalNotificationEvent -= ReceivedNotification;
		NotificationService.DidLaunchWithLocalNotificationEvent -= LaunchedFromLocalNotification;
	}

	protected bool IsOwnNotification(CrossPlatformNotification notification) {
		if (notification.GetNotificationID() == currentNotificationId) {
			return true;
		}
		return false;
	}

	public bool ShowingNotification() {
		return showingNotification;
	}

	public void FakeTrigger() {
		// Passes a fresh empty notification to the subclass hook, then dispatches the delegate as
		// a real receipt would, but with no id check and no wait for the UI.
		ReceiveNotificationInstance(new CrossPlatformNotification()); // This fake one is needed only for NoPlayNotification, in other cases it's null and it's OK.

		notificationDelegate.DispatchEvent();
	}

    public void ReceivedNotification (CrossPlatformNotification notification) 
    {
        Debug.Log("Received local notification ID: " + notification.GetNotificationID() + " - own ID: " + currentNotificationId);
		
		// Every instance hears every local notification; only the one whose saved id matches goes
		// on to handle it.
		if (!IsOwnNotification(notification)) {
			return;
		}

		showingNotification = true;

		StartCoroutine(WaitUIReadyBeforeReceive(notification));
    }

	private System.Collections.IEnumerator WaitUIReadyBeforeReceive(CrossPlatformNotification notification) {
		// Polls once per frame until UIController reports ready, so the hook and the event never
		// run before the UI is built.
		while (!UIController.instance.uiReady) {
			yield return null;
		}

		ReceiveNotificationInstance(notification);
		
		notificationDelegate.DispatchEvent();
	}

    private void LaunchedFromLocalNotification (CrossPlatformNotification notification) 
    {
        Debug.Log("Launched from local notification ID: " + notification.GetNotificationID() + " - own ID: " + currentNotificationId);
		
		if (!IsOwnNotification(notification)) {
			return;
		}
		
		showingNotification = true;
		
		StartCoroutine(WaitUIReadyBeforeLaunch(notification));
    }

	/// <summary>
	/// Same wait as for a received notification, but it ends in the launch hook instead.
	/// </summary>
	private System.Collections.IEnumerator WaitUIReadyBeforeLaunch(CrossPlatformNotification notification) {
		while (!UIController.instance.uiReady) {
			yield return null;
		}

		LaunchNotificationInstance(notification);
		
		notificationDelegate.DispatchEvent();
	}



	public bool GetAllowNotifications() {
		// A missing key reads as 1, so notifications stay allowed until the player turns them off.
		int allowNotifications = saveGame.LoadKeyValueInt("allowNotifications", 1);

		if (allowNotifications == 1) {
			return true;
		}
		
		return false;
	}
	
	/// <summary>
	/// Empty hooks for subclasses; the base class does nothing when its notification arrives.
	/// </summary>
	protected virtual void ReceiveNotificationInstance(CrossPlatformNotification notification) {
	}
	
	protected virtual void LaunchNotificationInstance(CrossPlatformNotification notification) {
	}

	public void SetAllowNotifications(bool doAllow) {
		allowNotifications = doAllow;
		
		if (allowNotifications) {
			SaveGame.instance.SetKeyValue("allowNotifications", 1);
		} else {
			SaveGame.instance.SetKeyValue("allowNotifications", 0);
			CancelNotification();
		}
	}
	
	/*
	 * Schedule notification
	 */
	public void CreateNotification(int timeToNotification) {
		if (!allowNotifications) {
			return;
		}
		
		// Cancelling first keeps at most one pending notification per instance; the new id is then
		// saved so Start in a later session can recognise it.
		CancelNotification();
		
        currentNotification = CreateNotification(timeToNotification, eNotificationRepeatInterval.NONE);
        
		currentNotificationId = NPBinding.NotificationService.ScheduleLocalNotification(currentNotification);

		SaveGame.instance.SetKeyValue("notificationId_" + notificationName, currentNotificationId);
		
		Debug.Log("Notification created for " + notificationName + " - ID: " + currentNotificationId + " - Time: " + timeToNotification);
    }
	
	/*
	 * Cancel current notification
	 */
	public void CancelNotification() {
		// With no id, nothing is scheduled and there is nothing to cancel.
		if (string.IsNullOrEmpty(currentNotificationId)) {
			return;
		}
		
		NPBinding.NotificationService.CancelLocalNotification(currentNotificationId);
		currentNotification = null;
		currentNotificationId = string.Empty;
	}
	
    
    /// <summary>
    /// Builds, but does not schedule, a notification from the inspector text fields, with empty
    /// user data and an empty iOS alert action.
    /// </summary>
    private CrossPlatformNotification CreateNotification (long fireAfterSeconds, eNotificationRepeatInterval repeatInterval)
    {
        // Get scheduled date
      	System.DateTime fireDate = System.DateTime.Now.AddSeconds(fireAfterSeconds);
        
        // Create user info dictionary
		IDictionary userInfo   = new Dictionary<string, string>();
		userInfo["data"]       = string.Empty;
        

        // Set iOS specific properties
        CrossPlatformNotification.iOSSpecificProperties iOSProperties   	= new CrossPlatformNotification.iOSSpecificProperties();
		iOSProperties.HasAction            = true;
		iOSProperties.AlertAction   = string.Empty;
        
        // Set android specific properties
        CrossPlatformNotification.AndroidSpecificProperties androidProperties   = new CrossPlatformNotification.AndroidSpecificProperties();
		androidProperties.ContentTitle        = notificationTitle;
		androidProperties.TickerText          = notificationTickerText;

        // Create notification content
      	CrossPlatformNotification notification = new CrossPlatformNotification()
        {
            AlertBody                       = notificationBody,
            FireDate                        = fireDate,
            RepeatInterval                  = repeatInterval,
            UserInfo                        = userInfo,
            iOSProperties                   = iOSProperties,
            AndroidProperties               = androidProperties,
            SoundName                       = notificationSoundName
        };
        
        return notification;
    }
}

using UnityEngine;
using VoxelBusters.NativePlugins;

/// <summary>
/// Tracks game-services sign-in, the auto-login opt-out and which account was last signed in.
/// </summary>
public class LoginController : MonoBehaviour {
	public delegate void AuthCallback();
	
	public static LoginController instance;
		
	public bool autoLogin;
	
	private EventDelegate authenticationEventDelegate;
	private string lastUserIdentifier;
	private string currentUserIdentifier;
	
	private bool loggedInOnce = false;

	// Opt out if user doesn't like gamecenter or want's autologin disabled
	private bool autoLoginOptOut = false;
	
	void Awake() {
		instance = this;

		// Keep auto login disabled if the user has opted out before
		if (FindObjectOfType<SaveGame>().LoadKeyValueInt("autoLoginOptOut", 0) == 1) {
			autoLoginOptOut = true;
		}
	}

	void Start() {
		// Get ID of last user that was logged in last time game quit
		lastUserIdentifier = SaveGame.instance.LoadKeyValueString("lastUserIdentifier");

		authenticationEventDelegate = FindObjectOfType<EventDelegateCreator>().GetEventDelegate("authenticate");

		// Check if game services available
		if (!IsGameServicesAvailable()) {
			Debug.LogError("Game services not available");
			return;
		}
	}

	// This should be called only on login button press
	// or on app startup with autoLogin set to true
	public void Login() {
		if (IsAuthenticated()) {
			Debug.Log("Already authenticated. Last user: " + lastUserIdentifier + " - Current user: " + currentUserIdentifier);
			loggedInOnce = true;
		}
		else if (autoLogin && !autoLoginOptOut) {
			Debug.Log("Starting authentication");

			AuthenticateUser(() => {
				Debug.Log("Authentication completed. Last user: " + lastUserIdentifier + " - Current user: " + currentUserIdentifier);
				loggedInOnce = true;
			}, true);
		}
	}

	public string UserIdentifier() {
		return NPBinding.GameServices.LocalUser.Identifier;
	}

	public bool IsGameServicesAvailable() {
		return NPBinding.GameServices.IsAvailable();
	}

	public bool IsAuthenticated() {
		return NPBinding.GameServices.LocalUser.IsAuthenticated;
	}
	
	
	/*
	 * Login user
	 */
	public void AuthenticateUser(AuthCallback authCallback, bool optOutOnFail=false) {
		// On success the opt-out is cleared and the caller's callback runs before "authenticate"
		// is dispatched. A failure with optOutOnFail saves the opt-out, so later Login calls skip
		// authenticating. A failure without it does nothing, and the callback never runs.
		NPBinding.GameServices.LocalUser.Authenticate((success, error) => {
			if (success) {
				Debug.Log("User has opted in to auto login");
				SaveGame.instance.SetKeyValue("autoLoginOptOut", 0);
				autoLoginOptOut = false;
				currentUserIdentifier = NPBinding.GameServices.LocalUser.Identifier;
				authCallback();
				authenticationEventDelegate.DispatchEvent();
			} else if (optOutOnFail) {
				Debug.Log("User has opted out from auto login");
				SaveGame.instance.SetKeyValue("autoLoginOptOut", 1);
				autoLoginOptOut = true;
			}
		});
	}
	
	// Check if different user
	public bool UserHasChanged() {
		// Compares against the identifier saved at the last quit or loss of focus.
		if (currentUserIdentifier == lastUserIdentifier) {
			return false;
		}
		
		return true;
	}

	void OnApplicationQuit() {
		HandleQuitting();
	}

	void OnApplicationFocus(bool isFocused) {
		// Until a Login has completed, focus changes neither refresh nor save the identifier.
		if (!loggedInOnce) {
			return;
		}

		// We have an issue on iOS - on app pause the currentUserID  variable isn't retrieved properly.
		// On resume, if the account hasn't changed yet, let's grab it, otherwise
		// - it'll be the previous accounts ID
		if (isFocused) {
			currentUserIdentifier = NPBinding.GameServices.LocalUser.Identifier;
		} else {
			// On iOS onApplicationQuit isn't called, so, I need to handle the game quit here.
			// However, this 'else' branch is called whenever the application loses focus
			HandleQuitting();
		}
	}

	// Keep lastUserIdentifier updated so that
	// if the app is closed unexpectedly, it'll have the proper value
	// for the account used last time
	void HandleQuitting() {
		// Without a sign-in this session the identifier is empty: the last user's stays.
		if (!IsAuthenticated()) {
			return;
		}
		lastUserIdentifier = NPBinding.GameServices.LocalUser.Identifier;
		SaveGame.instance.SetKeyValue("lastUserIdentifier", lastUserIdentifier);
		SaveGame.instance.Save();
		Debug.Log("Last user identifier: " + lastUserIdentifier);
	}
}

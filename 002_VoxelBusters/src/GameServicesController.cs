using UnityEngine;
using VoxelBusters.NativePlugins;

/// <summary>
/// Wraps native game services for leaderboards and achievements, signing the user in first when a
/// UI is opened.
/// </summary>
public class GameServicesController : MonoBehaviour {
	private delegate void AchievemntsLoadedCallback();
	
	LoginController loginController;
	
	// Leaderboards
	private string currentLeaderboard;
	private eLeaderboardTimeScope currentTimeScope;
	
	// Achievements
	private Achievement[] achievementsList;
	
	void Awake() {
		loginController = FindObjectOfType<LoginController>();
		
		// Achievements load now if already signed in; otherwise they load once the "authenticate"
		// event fires.
		if (loginController.IsAuthenticated()) {
			LoadAchievements();
		} else {
			FindObjectOfType<EventDelegateCreator>().GetEventDelegate("authenticate").Register(AuthenticateCallback);
		}
	}
	
	#region LEADERBOARDS
	/*
	 * Open leaderboard screen (if not authenticated, auth and open)
	 */
	public void OpenLeaderboard(string leaderboardID, eLeaderboardTimeScope timeScope=eLeaderboardTimeScope.ALL_TIME) {
		// Kept in fields because DoOpenLeaderboard may run later, as the authentication callback.
		currentLeaderboard = leaderboardID;
		currentTimeScope = timeScope;
		
		if (loginController.IsAuthenticated()) {
			DoOpenLeaderboard();
		} else {
			loginController.AuthenticateUser(DoOpenLeaderboard);
		}
	}
	// Open leaderboard
	
	// Callback for normal login flow (not auto)
	public void AuthenticateCallback() {
		LoadAchievements();
	}
	
	private void DoOpenLeaderboard() {
		Debug.Log("@" + this + " Opening leaderboard " + currentLeaderboard + " - Timescope: " + currentTimeScope);
		
		NPBinding.GameServices.ShowLeaderboardUIWithGlobalID(currentLeaderboard, currentTimeScope, (error) => {});
	}
	
	/*
	 * Report leaderboard score
	 * 
	 * @param leaderboardID The leaderboard to report the score
	 * @param score The score to be reported
	 */
	public void ReportLeaderboardScore(string leaderboardID, int score) {
		NPBinding.GameServices.ReportScoreWithGlobalID(leaderboardID, score, (_success, _error) => {});
	}
	#endregion
	
	#region ACHIEVEMENTS
	public void ShowAchievementsUI() {
		Debug.Log("ASDLSADLJKSDAJKLASKJLDJSKLDASJAKLDJKALSDJKLASDJKLSD");
		
		if (loginController.IsAuthenticated()) {
			DoShowAchievementsUI();
		} else {
			loginController.AuthenticateUser(DoShowAchievementsUI);
		}
	}
	
	private void DoShowAchievementsUI() {
		Debug.Log("@" + this + " Showing achievements UI");
		
		NPBinding.GameServices.ShowAchievementsUI((_error) => {});
	}
	
	/*
	 * Report achievement progress. Checks if the given value is better than
	 * the one currently on the server
	 * 
	 * @param achievementID The achievement to be reported
	 * @param status The progress to be reported (i.e. points scored) on the server
	 */
	public void ReportAchievementProgress(string achievementID, int pointsTillNow) {
		// Reports made while signed out are dropped, not queued.
		if (!loginController.IsAuthenticated()) {
			return;
		}
		
		Debug.Log("@" + this + " achievement progress so far: " + GetAchievementsPoints(achievementID) + " - trying to report: " + pointsTillNow);
		
		// Only values above the cached points are sent. The cache is not refreshed after a report,
		// so every value above the loaded one is sent again.
		if (GetAchievementsPoints(achievementID) < pointsTillNow) {
			Debug.Log("@" + this + " reporting...");
			
			NPBinding.GameServices.ReportProgressWithGlobalID(achievementID, pointsTillNow , (status, error) => {});
		}
	}
	
	/*
	 * Load all achievements and their progress and store them on the
	 * 'achievementsList' member
	 * 
	 * @private
	 */
	private void LoadAchievements(AchievemntsLoadedCallback successCallback = null) {
		// On error the previous list is kept and successCallback is not called.
		NPBinding.GameServices.LoadAchievements((achievements, error) => {
			if (error != null) {
				Debug.Log("@" + this + " Error loading achievements: " + error);
				return;
			} else {
				achievementsList = achievements;
				Debug.Log("@" + this + " Loaded achievements");
			}
			
			if (successCallback != null) {
				successCallback();
			}
		});
	}
	
	/*
	 * Get achievement progress
	 * 
	 * @param achievementID The achievement identifier
	 * @return The achievement status (i.e. score)
	 */
	public int GetAchievementsPoints(string achievementID) {
		// Returns 0 both before achievements have loaded and for an unknown ID, so callers cannot
		// tell these apart from zero progress.
		if (achievementsList == null) {
			return 0;
		}
		
		foreach(Achievement achievement in achievementsList) {
			if (achievement.GlobalIdentifier == achievementID) {
				return achievement.PointsScored;
			}
		}
		return 0; // Not found
	}
	#endregion
}

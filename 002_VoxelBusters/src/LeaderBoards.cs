/*
 * Turns game events into leaderboard reports and opens leaderboard screens through the game
 * services controller. On end_game it sums every level's best completion percent into one total
 * score. On player_win it reports the selected level's best time in milliseconds to that level's
 * own board. Per-level board names are built from a zero-based level index, and all opening goes
 * through the services controller, which signs the user in first when needed.
 */
using UnityEngine;
using VoxelBusters.NativePlugins;

public class LeaderBoards : MonoBehaviour {
	private GameServicesController gameServicesController;
	private LevelController levelController;

	public static LeaderBoards instance;

	void Awake() {
		instance = this;
		gameServicesController = FindObjectOfType<GameServicesController>();
		levelController = FindObjectOfType<LevelController>();
		EventDelegateCreator eventCreator = FindObjectOfType<EventDelegateCreator>();

		eventCreator.GetEventDelegate("end_game").Register(EndGameCallback);
		eventCreator.GetEventDelegate("player_win").Register(WinGameCallback);
	}

	// Get leaderboard name for the given level object
	private string GetLeveLeaderboardName(int levelIndex) {
		// Board names are one-based: level index 0 gives leaderboardLevel1CompletionTime.
		levelIndex++;
		return "leaderboardLevel" + levelIndex + "CompletionTime";
	}

	public void EndGameCallback() {
		// Report total completed
		int totalCompleted = 0;
		foreach(LevelObject levelObject in levelController.GetLevelObjects()) {
			// Each percent is cut to an int before adding, so levels at 50.7 and 33.9 give 50 + 33
			// = 83.
			totalCompleted += (int)levelObject.GetCompletePercentBest();
		}
		
		Debug.Log("@" + this + " Reporting total complete progress " + totalCompleted);
		gameServicesController.ReportLeaderboardScore("leaderboardTotalCompletion", totalCompleted);
	}

	public void WinGameCallback() {	
		ReportLeaderboard(levelController.GetSelectedLevelObject());
	}

	private void ReportLeaderboard(LevelObject levelObject) {
		Debug.Log("@" + this + " Should report best time? " + levelObject.IsLevelTimeBest());
		// Report best time
		if (levelObject.IsLevelTimeBest()) {
			// Seconds become whole milliseconds: a best time of 12.3456 reports 12345.
			int completionTime = (int)(levelObject.GetLevelTimeBest() * 1000);
			string leaderboardName = GetLeveLeaderboardName(levelObject.levelIndex);

			Debug.Log("@" + this + " Reporting level time " + completionTime + " - leaderboard: " + leaderboardName);

			gameServicesController.ReportLeaderboardScore(leaderboardName, completionTime);
		}
	}
	
	public void OpenTotalCompletedLeaderboard() {
		DoOpenTotalCompletedLeaderboard();
	}
	
	private void DoOpenTotalCompletedLeaderboard() {
		gameServicesController.OpenLeaderboard("leaderboardTotalCompletion");
	}
	
	public void OpenLevelTimeLeaderboard(LevelObject levelObject) {
		string leaderboardName = GetLeveLeaderboardName(levelObject.levelIndex);
		
		Debug.Log("@" + this + " Opening level time leaderboard: " + leaderboardName);

		gameServicesController.OpenLeaderboard(leaderboardName);
	}
	
	public void OpenCurrentLevelTimeLeaderboard() {
		DoOpenCurrentLevelTimeLeaderboard();
	}
	
	public void DoOpenCurrentLevelTimeLeaderboard() {
		string leaderboardName = GetLeveLeaderboardName(levelController.GetSelectedLevelObject().levelIndex);
		
		Debug.Log("@" + this + " Opening current level time leaderboard: " + leaderboardName);
		
		gameServicesController.OpenLeaderboard(leaderboardName);
	}
}

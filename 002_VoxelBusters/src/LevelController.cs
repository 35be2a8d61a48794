/*
 * Keeps the ordered levels found among its child objects. It tracks the current level, which is
 * the first one not completed, and the selected level, and it totals the best completion times. It
 * listens to "player_win" and "player_loose" to update the selected level and recompute progress.
 * It fires "select_level" when the selection changes, and GameController answers that by starting
 * a new game. Start sets started, which CharactersController waits for.
 */
using UnityEngine;

public class LevelController : MonoBehaviour
{
	public static LevelController instance;

	//Self set
	public LevelObject[] levelObjects { get; private set; }
	public int totalLevelsCompleted { get; private set; }
	public float totalCompletedTime { get; private set; }
	LevelObject currentLevelObject;
	LevelObject selectedLevelObject;
	EventDelegate selectLevelEventDelegate;

	bool playerWonLastRound;

	public bool started = false;

	void Awake()
	{
		instance = this;
		levelObjects = GetComponentsInChildren<LevelObject>();

		EventDelegateCreator eventDelegateCreator = FindObjectOfType<EventDelegateCreator>();
		selectLevelEventDelegate = eventDelegateCreator.GetEventDelegate("select_level");

		eventDelegateCreator.GetEventDelegate("player_win").Register(LevelCompletedCallback, 0);
		eventDelegateCreator.GetEventDelegate("player_loose").Register(PlayerLooseCallback, 0);
	}

	void Start()
	{
		RefreshCurrentLevelObject();
		// The first selection fires no event, so loading the scene does not start a game.
		SetSelectedLevelObject(currentLevelObject, false);

		totalCompletedTime = 0;
		foreach (LevelObject levelObject in levelObjects)
		{
			float bestlevelTime = levelObject.GetLevelTimeBest();
			// -1 marks a level with no best time, and such levels are left out of the total.
			if (bestlevelTime != -1)
				totalCompletedTime += bestlevelTime;
		}

		started = true;
	}

	public void LevelCompletedCallback()
	{
		playerWonLastRound = true;
		selectedLevelObject.PlayerWin();

		RefreshCurrentLevelObject();

		totalCompletedTime = 0;
		foreach (LevelObject levelObject in levelObjects)
		{
			float bestlevelTime = levelObject.GetLevelTimeBest();
			if (bestlevelTime != -1)
				totalCompletedTime += bestlevelTime;
		}
	}
	
	public void PlayerLooseCallback()
	{
		playerWonLastRound = false;
		selectedLevelObject.PlayerLoose();
	}
	
	public void RefreshCurrentLevelObject()
	{
		totalLevelsCompleted = 0;

		foreach (LevelObject levelObject in levelObjects)
		{
			// Counts completed levels only up to the first gap. For example, with completion true,
			// true, false, true the count is 2, so levels[2] becomes current.
			if (levelObject.IsLevelCompleted())
				totalLevelsCompleted++;
			else
				break;
		}

		if (totalLevelsCompleted < levelObjects.Length)
		{
			SetCurrentLevelObject(levelObjects[totalLevelsCompleted]);
		} else
		{
			// When every level is completed, the last level stays current.
			SetCurrentLevelObject(levelObjects[levelObjects.Length - 1]);
		}
	}

	public LevelObject[] GetLevelObjects()
	{
		return levelObjects;
	}

	public LevelObject GetCurrentLevelObject()
	{
		return currentLevelObject;
	}

	void SetCurrentLevelObject(LevelObject levelObject)
	{
		currentLevelObject = levelObject;
	}

	public void SetSelectedLevelObject(LevelObject levelObject, bool dispatchEvent = true)
	{
		selectedLevelObject = levelObject;

		if (dispatchEvent)
			selectLevelEventDelegate.DispatchEvent();
	}

	public void SetNextSelectedLevelObject()
	{
		// This dispatches "select_level", so GameController starts a new game on the next level.
		SetSelectedLevelObject(selectedLevelObject.nextLevelObject);
	}
	
	public LevelObject GetSelectedLevelObject()
	{
		return selectedLevelObject;
	}
	
	public bool PlayerWonLastRound()
	{
		return playerWonLastRound;
	}
}

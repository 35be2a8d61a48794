/*
 * Runs the life of a round and the loading screen between rounds. A "select_level" event calls
 * NewGame, which runs FadeScreenWhileLoading. That coroutine covers the screen, showing a splash
 * with a random character's sound on the first load. It then runs a loading callback, waits for
 * loadingCallbackReady and keeps the cover up for at least two seconds. Finally it fades out and
 * runs an optional last-moment callback. Rounds end through PlayerLoose or CompleteLevel, which
 * ignore calls when no game is started; otherwise they play a sound, fire their event, call
 * EndGame and post analytics.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class GameController : MonoBehaviour
{
	UIController uiController;
	LevelController levelController;
	SoundController soundController;

	public delegate void LoadingCallback();
	
	public int gamesPlayed { get; private set; }
	/// <summary>
	/// Counts NewGame calls, while gamesPlayed counts StartGame calls, which include restarts.
	/// </summary>
	int gameStartedTimes;
	public bool doneFirstLoading { get; private set; }
	int gameLaunchedByAccount;

	bool gameStarted;

	public AudioClip playerWinSound;
	public AudioClip playerLooseSound;

	//Event delegates
	EventDelegate createGameEventDelegate;
	EventDelegate startGameEventDelegate;
	EventDelegate endGameEventDelegate;
	EventDelegate playerLooseDelegate;
	EventDelegate playerWinDelegate;
	EventDelegate stopPlayingDelegate;

	EventDelegate startFade;
	EventDelegate fadeLastMoment;

	public bool lastGameWon { get; private set; }
	public GameObject fadeScreenObject;

	public static GameController instance;

	/// <summary>
	/// A handshake flag. FadeScreenWhileLoading clears it before running the loading callback, then
	/// waits until that callback or SetLoadingCallbackReady sets it true.
	/// </summary>
	bool loadingCallbackReady;

	bool lastGameWasSuicide = false;

	public bool LastGameWasSuicide()
	{
		return lastGameWasSuicide;
	}

	float currentGameStartTime;
	float lastGameDuration;
	public float LastGameDuration()
	{
		return lastGameDuration;
	}

	void Awake()
	{
		instance = this;
		uiController = FindObjectOfType<UIController>();
		levelController = FindObjectOfType<LevelController>();
		soundController = FindObjectOfType<SoundController>();

		EventDelegateCreator eventDelegateCreator = FindObjectOfType<EventDelegateCreator>();

		//Create event delegate objects
		createGameEventDelegate = eventDelegateCreator.GetEventDelegate("create_game");
		startGameEventDelegate = eventDelegateCreator.GetEventDelegate("start_game");
		endGameEventDelegate = eventDelegateCreator.GetEventDelegate("end_game");
		playerLooseDelegate = eventDelegateCreator.GetEventDelegate("player_loose");
		playerWinDelegate = eventDelegateCreator.GetEventDelegate("player_win");
		stopPlayingDelegate = eventDelegateCreator.GetEventDelegate("stop_playing");
		startFade = eventDelegateCreator.GetEventDelegate("fade_in");
		fadeLastMoment = eventDelegateCreator.GetEventDelegate("fade_last_moment");

		//Register current level selection
		eventDelegateCreator.GetEventDelegate("select_level").Register(LevelSelectCallback, -1);

		gamesPlayed = SaveGame.instance.LoadKeyValueInt("gamesPlayed");
		gameStartedTimes = SaveGame.instance.LoadKeyValueInt("gameStartedTimes", 0);
	}

	public void LevelSelectCallback()
	{
		Debug.Log("Level selected, starting new game");
		NewGame();
	}

	public void PlayerLoose(bool suicided)
	{
		// Returns when no round is running, so a second death or a death after a win is not
		// counted again.
		if (!gameStarted)
			return;
		
		lastGameWasSuicide = suicided;

		soundController.PlaySound(playerLooseSound);
		// Measured from currentGameStartTime, which StartGame or the fade's last-moment callback
		// sets.
		lastGameDuration = Time.time - currentGameStartTime;
		lastGameWon = false;

		//Dispatch events
		playerLooseDelegate.DispatchEvent();

		// The event fires before EndGame, so "player_loose" listeners such as LevelController
		// still see IsGameStarted as true.
		EndGame();

		// Read after the events have fired, so the selected level's own PlayerLoose handling has
		// already run.
		LevelObject levelObject = levelController.GetSelectedLevelObject();

		GameCharacter currentCharacter = CharactersController.instance.GetCurrentGameCharacter();

		//Post event
		AnalyticsController.instance.CustomEvent("player_die", new Dictionary<string, object>
		{
			{"diamonds", LivesController.instance.GetAmount()},
			{"level_index", levelObject.levelIndex},
			{"attempts", levelObject.GetAttempts()},
			{"games_played", gamesPlayed},
			{"source_level_diamonds", PickableController.diamondsCollectedLastLife},
			{"death_position", LimbController.lastDeathPosition},
			{"game_character", currentCharacter.characterName},
		});

	}

	public void CompleteLevel()
	{
		if (!gameStarted)
			return;

		// Follows the same order as PlayerLoose: duration first, then "player_win", which
		// LevelController uses to record the win and refresh progress, then EndGame.
		lastGameDuration = Time.time - currentGameStartTime;

		soundController.PlaySound(playerWinSound);
		lastGameWon = true;

		//Dispatch events
		playerWinDelegate.DispatchEvent();

		EndGame();

		LevelObject levelObject = levelController.GetSelectedLevelObject();

		GameCharacter currentCharacter = CharactersController.instance.GetCurrentGameCharacter();

		//Post event
		AnalyticsController.instance.CustomEvent("level_complete", new Dictionary<string, object>
		{
			{"diamonds", FindObjectOfType<LivesController>().GetAmount()},
			{"level_index", levelObject.levelIndex},
			{"attempts", levelObject.GetAttempts()},
			{"games_played", gamesPlayed},
			{"source_level_diamonds", PickableController.diamondsCollectedLastLife},
			{"game_character", currentCharacter.characterName}, 
		});
	}

	public void StopPlaying()
	{
		// Cleared immediately, so GameInitialized reads false for the whole fade.
		gameInitialized = false;
		StartCoroutine(FadeScreenWhileLoading(LoadingCallbackStopPlaying));
	}

	void LoadingCallbackStopPlaying()
	{
		uiController.SwitchScreen(uiController.mainScreen);
		WorldController.instance.ClearWorld();
		stopPlayingDelegate.DispatchEvent();
		// Does nothing if the round has already ended.
		EndGame();

		loadingCallbackReady = true;
	}

	public void EndGame()
	{
		if (!gameStarted)
			return;

		SetGameStarted(false);
		endGameEventDelegate.DispatchEvent();
	}

	public void RestartGame()
	{
		// Reuses the loaded world without the fade screen, and StartGame counts this as another
		// game and another attempt.
		WorldController.instance.ResetWorld(false);
		StartGame();
	}

	bool gameInitialized;
	public bool GameInitialized()
	{
		return gameInitialized;
	}

	public void NewGame()
	{
		gameInitialized = true;

		// Saved right away, so the count survives even if loading never finishes.
		gameStartedTimes++;
		SaveGame.instance.SetKeyValue("gameStartedTimes", gameStartedTimes);

		StartCoroutine(FadeScreenWhileLoading(LoadingCallbackStartGame, LoadingCallbackStartGameLastMoment));
		// The coroutine has already yielded at least once at this point, so the loading callback
		// runs on a later frame, after this event.
		createGameEventDelegate.DispatchEvent();
	}

	void LoadingCallbackStartGame()
	{
		StartCoroutine(DoLoadingCallbackStartGame());
	}

	IEnumerator DoLoadingCallbackStartGame()
	{
		WorldController.instance.ResetWorld(true);

		// Polls every frame until WorldController reports the level as built.
		while (!WorldController.instance.levelReady)
			yield return null;

		StartGame();
		// StartGame marks the game as started and fires start_game, then this clears the flag so
		// play stays paused behind the cover. LoadingCallbackStartGameLastMoment sets it again and
		// restarts the timer once the cover is gone.
		SetGameStarted(false);
		loadingCallbackReady = true;
	}

	void LoadingCallbackStartGameLastMoment()
	{
		currentGameStartTime = Time.time;
		SetGameStarted(true);
	}

	public void StartGame()
	{
		gamesPlayed++;
		SaveGame.instance.SetKeyValue("gamesPlayed", gamesPlayed);

		// Every start, including restarts, adds one attempt to the selected level.
		levelController.GetSelectedLevelObject().AddAttempts(1);

		uiController.CloseCurrentWindow();
		uiController.SwitchScreen(uiController.gameScreen);

		currentGameStartTime = Time.time;

		SetGameStarted(true);
	}

	public void StartNextLevel()
	{
		//do all the things needed for a new level
		WorldController.instance.ClearWorld();
		levelController.SetNextSelectedLevelObject();
	}

	void SetGameStarted(bool isStarted)
	{
		gameStarted = isStarted;

		if (isStarted)
			startGameEventDelegate.DispatchEvent();
	}

	
	public bool IsGameStarted()
	{
		return gameStarted;
	}

	public int GetGamesPlayed()
	{
		return gamesPlayed;
	}

	public int GetGameStartedTimes()
	{
		return gameStartedTimes;
	}

	public IEnumerator FadeScreenWhileLoading(LoadingCallback loadingCallback, LoadingCallback lastMomentCallback = null, bool startFadedIn = false)
	{
		float startTime = 0;

		// The first load resets startTime after its splash, so the extra 2 s only affects later
		// loads in the first launch. Those loads then hold the cover for at least 4 s.
		if (ApplicationController.instance.GetTimesPlayed() == 1)
		{
			startTime = Time.time + 2;
		} else
		{
			startTime = Time.time;
		}	

		CanvasGroup canvasGroup = fadeScreenObject.GetComponent<CanvasGroup>();
		// Index 1 is taken because GetComponentsInChildren returns the root object's own
		// CanvasGroup first.
		CanvasGroup contentsGroup = fadeScreenObject.GetComponentsInChildren<CanvasGroup>(true)[1];

		fadeScreenObject.SetActive(true);

		Animation splashAnimation = null;

		// Only the first load shows the splash. The cover is fully shown at once, then its
		// contents fade in over about one second.
		if (!doneFirstLoading)
		{
			splashAnimation = fadeScreenObject.GetComponentInChildren<Animation>();
			bool animationStarted = false;

			//Fast alpha set (don't ask me why)
			canvasGroup.alpha = 1;
			contentsGroup.alpha = 0;

			//Select a random character
			GameCharacter[] gameCharacters = CharactersController.instance.gameCharacters;
			// The integer Random.Range excludes its upper bound, so any character can be picked.
			GameCharacter randomCharacter = gameCharacters[Random.Range(0, gameCharacters.Length)];

			// Uses the first death sound of the chosen character's first LimbController, inactive
			// ones included.
			AudioClip randomSound = randomCharacter.characterObject.GetComponentsInChildren<LimbController>(true)[0].characterDeathSounds[0];
			
			float colorTimer = 0;
			while (colorTimer < 1)
			{
				colorTimer += Time.deltaTime;

				if (colorTimer < 1)
				{		
					float newAlpha = Mathf.Lerp(0, 1, colorTimer);
					
					contentsGroup.alpha = newAlpha;

					// At the halfway point of the fade-in (timer ≥ 0.5 s), the sound and the
					// "Loading Splash" animation start once.
					if (!animationStarted && colorTimer >= 0.5f)
					{
						//Play sound
						SoundController.instance.PlaySound(randomSound);
						
						//Start animation
						splashAnimation = fadeScreenObject.GetComponentInChildren<Animation>();
						splashAnimation.Play("Loading Splash");

						animationStarted = true;
					}
				}
				else
					contentsGroup.alpha = 1;
				
				yield return null;
			}
			
			// Restarts the minimum-time clock once the splash fade-in has finished.
			startTime = Time.time;
			
			doneFirstLoading = true;
		} else
		{
			canvasGroup.alpha = 0;

			// Later loads fade the cover in at 3 alpha per second, about a third of a second,
			// unless startFadedIn shows it at once.
			if (!startFadedIn)
			{
				while (true)
				{
					//Not first time loading
					float newAlpha = canvasGroup.alpha + 3 * Time.deltaTime;
					if (newAlpha > 1)
						newAlpha = 1;

					canvasGroup.alpha = newAlpha;

					if (canvasGroup.alpha >= 1)
					{
						canvasGroup.alpha = 1;
						// Waits one more frame at full cover before loading begins.
						yield return null;	
						break;
					}
					else
						yield return null;
				}
			} else
			{
				canvasGroup.alpha = 1;
			}
		}

		if (splashAnimation != null)
		{
			// Waits for the splash animation to end; later loads never have one.
			while(splashAnimation.isPlaying)
				yield return null;
		}

		//Start loading
		loadingCallbackReady = false;
		loadingCallback();

		//Dispatch events
		Debug.Log("Dispatch start fade event");
		startFade.DispatchEvent();

		// No timeout here: the coroutine waits until the flag is set.
		while (!loadingCallbackReady)
			yield return null;

		float totalTime = Time.time - startTime;
		// Keeps the cover up for at least 2 s from startTime. For example, if loading finished 0.5
		// s in, this waits 1.5 s more.
		if (totalTime < 2)
			yield return new WaitForSeconds(2 - totalTime);

		if (LoginController.instance != null)
		{
			LoginController loginController = FindObjectOfType<LoginController>();
			// Login is triggered on every load, just before the cover lifts, if a LoginController
			// exists.
			loginController.Login();
		}

		while (true)
		{
			// Fades out at 3 alpha per second.
			canvasGroup.alpha -= 3 * Time.deltaTime;

			if (canvasGroup.alpha <= 0)
			{
				canvasGroup.alpha = 0;
				break;
			}
			else
				yield return null;
		}

		// Runs only once the cover is fully transparent, so a new round's timer starts when the
		// level becomes visible.
		if (lastMomentCallback != null)
			lastMomentCallback();

		//Dispatch events
		Debug.Log("Dispatch fade last moment event");
		fadeLastMoment.DispatchEvent();

		fadeScreenObject.SetActive(false);
	}

	public void SetLoadingCallbackReady(bool newLoadingCallbackReady)
	{
		loadingCallbackReady = newLoadingCallbackReady;
	}
}

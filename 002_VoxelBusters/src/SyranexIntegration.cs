using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class SyranexIntegration : MonoBehaviour 
{
	public Button AskCurrencyGoalButton;
	public GameObject gameScreen;
	public GameObject controlArrows;

	bool useSpawnPosition;
	Vector3 spawnPosition;
	IEnumerator recordSpawnPosition;

	public UIScreen mathLabScreen;
	public GameObject backButton;

	void Start()
	{
		// Syranex objects may not exist yet, so hooking them waits in a coroutine.
		StartCoroutine(WaitSyranex());

		EventDelegateCreator.instance.GetEventDelegate("limbcontroller_die").Register(LimbcontrollerDieCallback, -1);
		EventDelegateCreator.instance.GetEventDelegate("limbcontroller_spawn").Register(LimbcontrollerSpawnCallback, -1);
		EventDelegateCreator.instance.GetEventDelegate("start_game").Register(StartGameCallback, -1);

		backButton.SetActive(false);
	}

	public void StartGameCallback()
	{
		useSpawnPosition = false;

		backButton.SetActive(true);
	}

	void GiveUpCallback()
	{
		// A round given up outside a game (the learning shop, the example scene) leaves the screens as they are.
		if(!GameController.instance.IsGameStarted())
			return;

		GameController.instance.PlayerLoose(false);

		gameScreen.SetActive(true);
		UIController.instance.SwitchScreen(UIController.instance.gameScreen);
	}

	/// <summary>
	/// Records the position every 5 seconds, so a death in the first 5 seconds after game start
	/// revives at the default spawn.
	/// </summary>
	IEnumerator RecordSpawnPosition()
	{
		while(true)
		{
			yield return new WaitForSeconds(5);

			useSpawnPosition = true;

			spawnPosition = LimbController.currentLimbController.transform.position;
		}
	}

	public void LimbcontrollerSpawnCallback()
	{
		// Applied on every spawn, including revives.
		LimbController.currentLimbController.preventPlayerLoose = true;
		LimbController.currentLimbController.graceTime = 2f;

		// A suicide leaves the last spawn's recorder running; one recorder at a time.
		if(recordSpawnPosition != null)
			StopCoroutine(recordSpawnPosition);
		recordSpawnPosition = RecordSpawnPosition();
		StartCoroutine(recordSpawnPosition);
	}

	public void LimbcontrollerDieCallback()
	{
		// Suicide deaths skip the revive question.
		if(LimbController.currentLimbController.lastWasSuicide)
			return;

		StopCoroutine(recordSpawnPosition);

		gameScreen.SetActive(false);
		controlArrows.SetActive(false);

		AskCurrencyGoalQuestion();
	}

	IEnumerator WaitSyranex()
	{
		while(SyranexRewardSystem.INSTANCE == null)
		{
			yield return null;
		}

		SyranexRewardSystem.INSTANCE.giveUpEvent += GiveUpCallback;

		SyranexRewardSystem.INSTANCE.RewardEvent += CollectReward;

		SyranexRegistration.INSTANCE.ShowSyranex();
	}

	// The reward system outlives this scene: a reward after a scene load must not reach this one too.
	void OnDestroy()
	{
		if(SyranexRewardSystem.INSTANCE == null)
			return;
		SyranexRewardSystem.INSTANCE.giveUpEvent -= GiveUpCallback;
		SyranexRewardSystem.INSTANCE.RewardEvent -= CollectReward;
	}

	/// <summary>
	/// During a game the reward revives the player; outside a game it is added as lives.
	/// </summary>
	void CollectReward(string rewardId, int rewardAmount)
	{
		if(GameController.instance.IsGameStarted())
		{
			gameScreen.SetActive(true);
			controlArrows.SetActive(true);

			if(useSpawnPosition)
				WorldController.instance.SpawnPlayer(true, spawnPosition);
			else
				WorldController.instance.SpawnPlayer(false, new Vector3());
		}
		else
			LivesController.instance.AddAmount(rewardAmount, true);

		// Disabled at 80 or more, the same goal passed in AskCurrencyGoalQuestion.
		AskCurrencyGoalButton.interactable = !(LivesController.instance.GetAmount() >= 80f);
	}

	public void AskSingleQuestion()
	{
		SyranexUI.Instance.gameObject.SetActive(true);
		SyranexRewardSystem.INSTANCE.StartWithSingleQuestions("gameover", 10, false);
	}

	public void AskCurrencyGoalQuestion()
	{
		SyranexUI.Instance.gameObject.SetActive(true);
		int currentLives = (int) LivesController.instance.GetAmount();
		int questionCurrencyValue = 10;
		
		
		// Debug builds raise each question's value from 10 to 1000.
		if (Debug.isDebugBuild)
			questionCurrencyValue = 1000;
		
		// Goal of 80, starting from the current lives.
		SyranexRewardSystem.INSTANCE.StartWithTargetCurrencyGoal("revive", 80, currentLives, questionCurrencyValue, " to revive", true);
	}
	
	public void OpenShop()
	{
		SyranexUI.Instance.gameObject.SetActive(true);
		SyranexShop.INSTANCE.OpenShop();
	}

	public void BackToMathlab()
	{
		SyranexUI.Instance.gameObject.SetActive(true);

		UIController.instance.SwitchScreen(mathLabScreen);
		SyranexMathlab.Instance.ShowMathlabPanel();
	}
}

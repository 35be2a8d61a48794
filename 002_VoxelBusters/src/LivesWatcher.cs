using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class LivesWatcher: MonoBehaviour {

	public GameObject noLivesPanel;

	public GameObject waitPanel;

	private LivesController livesController;

	private UIController uiController;

	private AdDisplayer adDisplayer;

	private void Start() {
		livesController = FindObjectOfType<LivesController>();
		uiController = FindObjectOfType<UIController>();
		adDisplayer = FindObjectOfType<AdDisplayer>();
		IAPController.iapPurchase += ProductPurchased;
		StartCoroutine(WaitToRegister());
	}

	/// <summary>
	/// Registration waits until the timer has started and the menu is up (the first fade puts up the
	/// main screen); a pending flag saved earlier, or a wait that ended while the game was closed (the
	/// timer then starts stopped), brings the wait panel back after a restart.
	/// </summary>
	private IEnumerator WaitToRegister() {
		// Register to Wait Timer to change the mode when it's finished
		while (!WaitLivesTimer.instance.started || !uiController.uiReady) {
			yield return null;
		}
		FindObjectOfType<WaitLivesTimer>().GetCountdownReachedEventDelegate().Register(WaitTimeReachedCallback, -1);
		if (SaveGame.instance.LoadKeyValueInt("livesWatcher_pending", 0) == 1 || !WaitLivesTimer.instance.IsCountdownStarted()) {
			WaitTimeReachedCallback();
		}
	}

	public void ClickShowVideo() {
		adDisplayer.DisplayAd(new AdDisplayer.AdCallbackSuccess(VideoShown), null, "rewardedVideo");
	}

	private void VideoShown() {
		// Both paths refill lives to the controller's default value.
		livesController.AddAmount((int) livesController.defaultValue, true);
		uiController.ShowPreviousScreen();
	}

	public void ClickWaitLives() {
		livesController.AddAmount((int) livesController.defaultValue, true);
		uiController.ShowPreviousScreen();
		// Only the wait path clears the pending flag.
		SaveGame.instance.SetKeyValue("livesWatcher_pending", 0);
	}

	private void ProductPurchased(string productIdentifier) {
		int tier = System.Array.IndexOf(new string[] { "qs.tfh.diamonds_small", "qs.tfh.diamonds_medium", "qs.tfh.diamonds_large" }, productIdentifier);
		livesController.AddAmount(CurrencyAmounts.livesFromPurchases[tier], true);
		uiController.ShowPreviousScreen();
	}

	private void OnDestroy() {
		IAPController.iapPurchase -= ProductPurchased;
	}

	/// UI

	public void ShowNoLivesPanel() {
		uiController.SwitchScreen(uiController.noLivesScreen);
		noLivesPanel.SetActive(true);
		waitPanel.SetActive(false);
	}

	public void ShowWaitPanel() {
		uiController.SwitchScreen(uiController.noLivesScreen);
		noLivesPanel.SetActive(false);
		waitPanel.SetActive(true);
	}

	public void WaitTimeReachedCallback() {
		if (livesController.GetAmount() <= 0) {
			Debug.Log("Wait timer finished");
			ShowWaitPanel();
			// The flag lets the wait panel show again on the next launch until the player collects
			// the lives.
			SaveGame.instance.SetKeyValue("livesWatcher_pending", 1);
		}
	}
}

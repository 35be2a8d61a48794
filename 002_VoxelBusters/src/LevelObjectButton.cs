/*
 * Drives one entry in the level list, switching it between a play state and a locked state. Awake
 * binds child buttons and texts by hierarchy order and formats the price. Start finds the
 * controllers that the click handlers use, so clicks depend on Start having run. Buying deducts
 * the price from LivesController, throws the lock away with physics, marks the level purchased,
 * and asks MainScreenLogic to refresh this entry and the next.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class LevelObjectButton: MonoBehaviour {
	
	public GameObject levelObjectItem;

	public LevelObject levelObject {
		get;
		private set;
	}

	private int buyPrice;

	private Button playButton;

	private Button lockedButton;

	private Button leaderboardButton;

	private Text levelCompleteText;

	private Text levelTimeText;

	private Text priceText;

	private LevelController levelController;

	private LivesController livesController;

	private LevelObjectButtonSounds levelObjectButtonSounds;

	private IEnumerator throwLockedButton;

	public int index;

	private void Awake() {
		levelObject = GetComponent<LevelObject>();
		if (levelObject == null) {
			// Without its own LevelObject component, the entry takes the one at index from
			// LevelController.
			levelObject = LevelController.instance.levelObjects[index];
		}
		buyPrice = CurrencyAmounts.levelCost;
		if (levelObjectItem == null) {
			levelObjectItem = gameObject;
		}
		Button[] buttons = levelObjectItem.GetComponentsInChildren<Button>(true);
		// Relies on child order: the first button plays, the second is the lock, and the third
		// opens the leaderboard; the texts below likewise take completion first and time second.
		playButton = buttons[0];
		lockedButton = buttons[1];
		leaderboardButton = buttons[2];
		leaderboardButton.onClick.AddListener(ClickOpenLeaderboard);
		priceText = lockedButton.GetComponentInChildren<Text>();
		int levelCost = CurrencyAmounts.levelCost;
		// Integer division gives the whole thousands and the hundreds digit, and the tens are
		// dropped: 2500 becomes "2.5k", 3000 becomes "3k", 2550 also becomes "2.5k", and 500
		// becomes "0.5k".
		int levelCostK = Mathf.FloorToInt(levelCost / 1000);
        int levelCostRemain = Mathf.FloorToInt((levelCost - levelCostK * 1000) / 100);
		string levelCostString = string.Empty;
		if (levelCostRemain == 0) {
			levelCostString = levelCostK.ToString() + "k";
		} else {
			levelCostString = levelCostK.ToString() + "." + levelCostRemain.ToString() + "k";
		}
		priceText.text = levelCostString;
		Text[] texts = levelObjectItem.GetComponentsInChildren<Text>(true);
		levelCompleteText = texts[0];
		levelTimeText = texts[1];
		playButton.onClick.AddListener(() => SelectLevel());
		lockedButton.onClick.AddListener(() => BuyLevel());
	}

	public void ClickOpenLeaderboard() {
		LeaderBoards.instance.OpenLevelTimeLeaderboard(levelObject);
	}

	private void Start() {
		levelController = FindObjectOfType<LevelController>();
		livesController = FindObjectOfType<LivesController>();
		levelObjectButtonSounds = FindObjectOfType<LevelObjectButtonSounds>();
	}
	
	private void SelectLevel() {
		Debug.Log("Selecting level " + levelObject);
		levelController.SetSelectedLevelObject(levelObject);
		levelObjectButtonSounds.PlaySelectLevelSound();
	}

	private void SelectLevelCannot() {
		Debug.Log("Selecting unreachable locked level");
		levelObjectButtonSounds.PlayCannotBuyNoReachSound();
	}

	public void BuyLevel() {
		if (livesController.GetAmount() < buyPrice) {
			levelObjectButtonSounds.PlayCannotBuyNoMoneySound();
			levelObjectButtonSounds.PlayHeartBounceOnceAnimation();
		} else {
			Debug.Log("Buying level " + levelObject);
			levelObjectButtonSounds.PlayBuyLevelSound();
			// The price is deducted before the analytics event, so that event's diamonds value is
			// the balance after the purchase.
			livesController.AddAmount(-buyPrice, true);
			// Throw locked button
			throwLockedButton = ThrowLockedButton();
			StartCoroutine(throwLockedButton);
			levelController.GetCurrentLevelObject().SetLevelPurchased();
			levelController.RefreshCurrentLevelObject();
			MainScreenLogic.instance.UpdateSingleLevelButton(this);
			int nextLevelIndex = (levelObject.levelIndex + 1);
			// The next entry is refreshed too when one exists; the last level has none.
			if (nextLevelIndex < levelController.levelObjects.Length) {
				LevelObjectButton nextLevelButton = MainScreenLogic.instance.levelObjectButtons[nextLevelIndex];
				MainScreenLogic.instance.UpdateSingleLevelButton(nextLevelButton);
			}
			AnalyticsController.instance.CustomEvent("buy_level", new Dictionary<string, object> {  
				{ "diamonds", livesController.GetAmount() },
				{ "level_index", levelObject.levelIndex },
				{ "games_played", FindObjectOfType<GameController>().GetGamesPlayed() },
			});
		}
	}

	private IEnumerator ThrowLockedButton() {
		// Hides the price, frees the lock to fall under physics with a random upward push, and
		// hides it after 3 seconds.
		priceText.transform.parent.gameObject.SetActive(false);
		Rigidbody2D lockedButtonRb = lockedButton.GetComponent<Rigidbody2D>();
		lockedButtonRb.isKinematic = false;
		lockedButtonRb.AddForce(new Vector2(Random.Range(-2000, 2000), Random.Range(5000, 10000)));
		lockedButtonRb.AddTorque(Random.Range(100, 200));
		yield return new WaitForSeconds(3);
		lockedButton.gameObject.SetActive(false);
		// Clearing the field tells DeactivateButtons that the throw is over.
		throwLockedButton = null;
	}

	public LevelObject GetLevelObject() {
		return levelObject;
	}

	private void DeactivateButtons() {
		playButton.gameObject.SetActive(false);
		// While a throw is running the lock stays visible, so a refresh during those 3 seconds
		// doesn't cut its flight short.
		if (throwLockedButton == null) {
			lockedButton.gameObject.SetActive(false);
		}
		levelCompleteText.gameObject.SetActive(false);
		levelTimeText.transform.parent.gameObject.SetActive(false);
	}

	public void ShowPlayButton() {
		DeactivateButtons();
		playButton.gameObject.SetActive(true);
		if (leaderboardButton != null) {
			leaderboardButton.gameObject.SetActive(true);
		}
		UpdateLevelInfo();
	}

	private void UpdateLevelInfo() {
		levelCompleteText.gameObject.SetActive(true);
		levelCompleteText.text = levelObject.GetCompletePercentBest().ToString() + "%";
		if (levelObject.IsLevelCompleted()) {
			float levelTime = levelObject.GetLevelTimeBest();
			// A best time of -1 is treated as no time, which leaves the time row hidden by
			// DeactivateButtons; other times show with two decimals, so 12.3456 appears as
			// "12.35".
			if (levelTime != -1) {
				levelTimeText.transform.parent.gameObject.SetActive(true);
				levelTimeText.text = levelTime.ToString("0.00");
			}
		}
	}


	public void ShowLockedButton(bool isPurchaseable) {
		DeactivateButtons();
		lockedButton.gameObject.SetActive(true);
		if (leaderboardButton != null) {
			leaderboardButton.gameObject.SetActive(false);
		}
		if (isPurchaseable) {
			// Listeners are replaced rather than added, so repeated calls don't stack handlers on
			// the lock: it buys when purchasable and otherwise plays the cannot-reach sound.
			lockedButton.onClick.RemoveAllListeners();
			lockedButton.onClick.AddListener(BuyLevel);
			priceText.transform.parent.gameObject.SetActive(true);
		} else {
			lockedButton.onClick.RemoveAllListeners();
			lockedButton.onClick.AddListener(SelectLevelCannot);
			priceText.transform.parent.gameObject.SetActive(false);
		}
	}
}

/*
 * Counts end_game events across sessions and, after a lost round, may offer extra lives for
 * watching a rewarded video. The count is saved on every end_game. The offer appears only once the
 * count exceeds livesOfferAfterDeaths, the video is ready, and either the ad cooldown has passed
 * or no video has played yet. Showing it switches to the offer screen and stores the lives reward
 * as currentCallback, which OfferCallback runs when the ad finishes.
 */
using UnityEngine;
using UnityEngine.UI;

public class SpecialSuggestions : MonoBehaviour {
	public delegate void CurrentCallback();

	public GameObject livesOfferGameObject;

	public Text livesOfferAmountText;
	
	private int deathCount = 0;
	private float timeSinceLastVideo = 0;
	private bool offerShown = false;
	private AdDisplayer adDisplayer;
	public int livesOfferAfterDeaths = 20;

	public AudioClip offerAppearSound;

	private LivesController livesController;
	private UIController uiController;
	private SoundController soundController;
	private LevelController levelController;
	
	public CurrentCallback currentCallback;

	void Awake() {
		adDisplayer = FindObjectOfType<AdDisplayer>();
		livesController = FindObjectOfType<LivesController>();
		uiController = FindObjectOfType<UIController>();
		soundController = FindObjectOfType<SoundController>();
		levelController = FindObjectOfType<LevelController>();

		deathCount = SaveGame.instance.LoadKeyValueInt("offers_deathCount", 0);

		FindObjectOfType<EventDelegateCreator>().GetEventDelegate("end_game").Register(ShowOfferIfCan);
	}
	
	public void ShowOfferIfCan() {
		// If offer has already been shown, continue doing its own thing
		if (offerShown) {
			// While an offer is open, further end_game events are not counted.
			return;
		}

		// Increment death counter
		deathCount++;
		// The count goes up before the win check, so won rounds are counted too.
		SaveGame.instance.SetKeyValue("offers_deathCount", deathCount);

		// Get time since last video ad
		timeSinceLastVideo = adDisplayer.GetTimeSinceLastVideo();

		// Always reset gameobjects
		livesOfferGameObject.SetActive(false);

		// Don't show offer when level's won
		if (levelController.PlayerWonLastRound()) {
			return;
		}

		// Check if ad is ready
		if (!adDisplayer.IsReady("rewardedVideo")) {
			return;
		}

		// A time of -1 counts as no video played yet, so the cooldown check is skipped.
		if (adDisplayer.GetTimeSinceLastVideo() > adDisplayer.CurrentCooldown() || timeSinceLastVideo == -1) {
			// Strictly greater: with the default of 20, the offer comes on the 21st counted game.
			if (deathCount > livesOfferAfterDeaths) {
				ShowOfferLives();
			}
		}
	}

	private void ShowOfferLives() {
		soundController.PlaySound(offerAppearSound);

		offerShown = true;
		
		deathCount = 0;
		SaveGame.instance.SetKeyValue("offers_deathCount", 0);
		
		livesOfferAmountText.text = "+" + CurrencyAmounts.livesFromOffer;
		
		uiController.SwitchScreen(uiController.offerScreen);
		
		livesOfferGameObject.SetActive(true);
		
		currentCallback = LivesOfferCallback;
	}

	public void ClickShowVideo() {
		adDisplayer.DisplayAd(OfferCallback, CloseOffer, "rewardedVideo");
	}
	
	public void OfferCallback() {
		// Runs whichever reward ShowOfferLives stored, then closes the offer.
		currentCallback();
		CloseOffer();
	}
	
	public void LivesOfferCallback() {
		Debug.Log("Rewarding lives");

		livesController.AddAmount(CurrencyAmounts.livesFromOffer);
	}
	
	public void CloseOffer() {
		Debug.Log("Closing offer");

		offerShown = false;

		uiController.ShowPreviousScreen();
	}

}

/*
 * Lets the player spend the currency held by LivesController on a gift, which gives a random
 * unbought basic character for free and selects it. The current screen is hidden while the
 * earn-character effect plays. When EarnCharacterEffectCreator raises its done event, the handler
 * returns to the previous screen. The event subscription made in Awake is removed in OnDestroy.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;

public class DailyGiftScreen : MonoBehaviour {
	
	ScrollSnap scrollSnap;

	public Text priceText;

	public bool lastCharacterFromGiftScreen;

	bool getNextCharacterEffect;

	void Awake () {
		priceText.text = CurrencyAmounts.currencyRequiredForPrize.ToString ();

		EarnCharacterEffectCreator.CharacterEffectDoneEvent += CharacterEffectDoneCallback;
	}

	void OnDestroy () {
		EarnCharacterEffectCreator.CharacterEffectDoneEvent -= CharacterEffectDoneCallback;
	}

	public void ClickGiftButton () {
		// With too little currency, nothing is spent and the games-played counter is kept.
		if (LivesController.instance.GetAmount () < CurrencyAmounts.currencyRequiredForPrize) {
			return;
		}

		LivesController.instance.AddAmount (-CurrencyAmounts.currencyRequiredForPrize);

		GameCharacter[] charactersLeft = CharactersController.instance.GetUnboughtCharactersBasic ();

		// If no unbought characters remain, the price has already been deducted and only the
		// counter reset follows.
		if (charactersLeft.Length > 0) {
			// The int overload of Random.Range excludes its upper bound, so index stays between 0
			// and Length-1.
			int index = Random.Range (0, charactersLeft.Length);

			GameCharacter characterWon = charactersLeft [index];

			Debug.Log ("Win character " + characterWon);

			getNextCharacterEffect = true;
			UIController.instance.currentScreen.gameObject.SetActive (false);
			lastCharacterFromGiftScreen = true;

			CharactersController.instance.BuyCharacterFree (characterWon);
			CharactersController.instance.SelectCharacter (characterWon);
		}

		// Reset games played to reset daily gift counter
		GamesPlayed.instance.SetAmount (0, true);
	}

	public void CharacterEffectDoneCallback () {
		// Both flags must be set, so character effects started elsewhere don't switch screens.
		if (getNextCharacterEffect && lastCharacterFromGiftScreen) {
			UIController.instance.SwitchScreen (UIController.instance.previousScreen);

			getNextCharacterEffect = false;
			lastCharacterFromGiftScreen = false;
		}
	}
}

/*
 * Drives one tile of the character selection grid. Initialize binds the tile to a character from
 * CharactersController by its place in the hierarchy, fills in the name, image and price, and
 * wires the button listeners. Refresh then switches the tile between a bought look, an
 * unaffordable look and an affordable look. Buying and selecting go through CharactersController,
 * sounds come from CharacterScreenItemSounds, and a select returns to the previous screen through
 * UIController. Initialize must run before Refresh or either click handler, because they all use
 * the controllers and the character that it stores.
 */
using UnityEngine;
using System;
using UnityEngine.UI;

public class CharacterScreenItem : MonoBehaviour {
	CharactersController charactersController;
	UIController uiController;
	LivesController livesController;
	CharacterScreenItemSounds characterScreenItemSounds;
	public GameObject revealedInfoContainer;
	public GameObject silhouetteInfoContainer;
	public Button buyButtonImage;
	public Button buyButton;
	public Button selectButton;
	public Button silhouetteDisplayButton;
	public Button silhouetteDescriptionButton;
	public RawImage shadeImage;
	public Text priceText;
	public Text basicCharacterPriceText;
	public Text nameText;
	public Text descriptionText;
	public Text unlockLevelText;
	public Image displayImage;
	public RawImage lockImage;
	public GameObject specialCharacterIndicator;
	public GameObject prizeMachineIndicator;
	public Button prizeMachineIndicatorButton;
	public Animation specialCharacterPriceAnimation;
	public Animation priceMachinePriceAnimation;
	Animation priceAnimation;
	bool affordCharacterRefreshDone;
	bool hasAwaken;
	int characterIndex;
	GameCharacter gameCharacter;
	int originalShadeIndex;
	bool buyButtonSelects;
	/// <summary>
	/// Counts tiles that have woken. It is shared by all tiles and only ever increases.
	/// </summary>
	public static int characterScreenItemsCounter;
	/// <summary>
	/// Counts tiles that finished Initialize for a character that was not bought at that time. A
	/// bought character returns before this count is incremented.
	/// </summary>
	public static int characterScreenItemsReady;
	bool started;
	bool characterBoughtUpdateDone;
	bool unboughtCharacterUpdateDone;

	void Awake () {
		characterScreenItemsCounter += 1;
	}

	public void Initialize () {
		charactersController = FindObjectOfType<CharactersController> ();
		uiController = FindObjectOfType<UIController> ();
		livesController = FindObjectOfType<LivesController> ();
		characterScreenItemSounds = FindObjectOfType<CharacterScreenItemSounds> ();

		// Saves the shade's starting position among its siblings, so Refresh can put it back after
		// it has been raised to the top.
		originalShadeIndex = shadeImage.transform.GetSiblingIndex ();

		// The tile's own sibling index plus four times its parent's sibling index. For example,
		// the third tile (index 2) under the fourth group (index 3) gives 2 + 3 × 4 = 14. This
		// assumes four tiles per group.
		characterIndex = transform.GetSiblingIndex() + ((transform.parent.GetSiblingIndex()) * 4);
		gameCharacter = charactersController.gameCharacters [characterIndex];

		gameObject.name = gameCharacter.characterName;
		nameText.text = gameCharacter.characterName.ToUpper ();
		displayImage.sprite = gameCharacter.displayImage;

		// Ordinary characters, which are neither special nor free, show the basic price, and their
		// prize machine indicator also tries to buy.
		if (!gameCharacter.isSpecialCharacter && !gameCharacter.isFreeCharacter) {
			specialCharacterIndicator.SetActive (false);
			basicCharacterPriceText.text = CurrencyAmounts.basicCharacterPrice.ToString ();
			prizeMachineIndicatorButton.onClick.AddListener (ClickBuyCharacter);
		}

		if (gameCharacter.isSpecialCharacter) {
			specialCharacterIndicator.SetActive (true);
		}

		// Owned characters get the large image button wired to select. Other characters have both
		// buy buttons cleared first, so that each holds only the buy listener.
		if (gameCharacter.CharacterBought () || gameCharacter.initiallyBought) {
			buyButtonImage.onClick.AddListener (ClickSelectCharacter);
			buyButtonSelects = true;
		} else {
			buyButton.onClick.RemoveAllListeners ();
			buyButton.onClick.AddListener (ClickBuyCharacter);

			buyButtonImage.onClick.RemoveAllListeners ();
			buyButtonImage.onClick.AddListener (ClickBuyCharacter);

			buyButtonSelects = false;
		}

		selectButton.onClick.AddListener (ClickSelectCharacter);
		unlockLevelText.text = gameCharacter.unlockLevel.ToString ();

		// A character already bought stops here. Its priceAnimation stays unset, which is safe
		// only because Refresh's bought branch never touches it.
		if (gameCharacter.CharacterBought ()) {
			return;
		}

		int price = gameCharacter.ActualPrice ();

		// A zero price shows a centered "FREE!" and hides the first RawImage under the price
		// text's parent, including inactive ones, which is presumably the currency icon.
		if (price == 0) {
			priceText.alignment = TextAnchor.MiddleCenter;
			priceText.text = "FREE!";
			Vector3 priceTextPosition = priceText.transform.localPosition;
			priceTextPosition.x = 0f;
			priceText.transform.localPosition = priceTextPosition;
			priceText.transform.parent.GetComponentsInChildren<RawImage> (true)[0].gameObject.SetActive (false);
		} else {
			priceText.text = price.ToString ();
		}

		if (gameCharacter.isSpecialCharacter) {
			priceAnimation = specialCharacterPriceAnimation;
		} else {
			priceAnimation = priceMachinePriceAnimation;
		}

		// The price animation stays off until Refresh finds that the player can afford the
		// character.
		priceAnimation.enabled = false;

		silhouetteDisplayButton.onClick.AddListener (characterScreenItemSounds.PlayCannotBuySound);
		silhouetteDescriptionButton.onClick.AddListener (characterScreenItemSounds.PlayCannotBuySound);

		characterScreenItemsReady++;
	}

	public int CharacterIndex () {
		return characterIndex;
	}

	/// <summary>
	/// Called repeatedly. The flags make the bought and unbought layout changes run once each,
	/// while the affordability check runs on every call.
	/// </summary>
	public void Refresh () {
		if (gameCharacter.characterBought || gameCharacter.initiallyBought) {
			// The bought layout is final, so later calls do nothing.
			if (characterBoughtUpdateDone) {
				return;
			}

			characterBoughtUpdateDone = true;

			if (shadeImage.gameObject.activeSelf) {
				shadeImage.gameObject.SetActive (false);
			}

			if (!selectButton.gameObject.activeSelf) {
				selectButton.gameObject.SetActive (true);
			}

			if (lockImage.gameObject.activeSelf) {
				lockImage.gameObject.SetActive (false);
			}

			if (buyButton.gameObject.activeSelf) {
				buyButton.gameObject.SetActive (false);
			}

			if (prizeMachineIndicator.gameObject.activeSelf) {
				prizeMachineIndicator.SetActive (false);
			}

			if (!buyButtonSelects) {
				buyButtonImage.onClick.RemoveAllListeners ();
				buyButtonImage.onClick.AddListener (ClickSelectCharacter);
				buyButtonSelects = true;
			}
		} else {
			if (!unboughtCharacterUpdateDone) {
				unboughtCharacterUpdateDone = true;

				if (!shadeImage.gameObject.activeSelf) {
					shadeImage.gameObject.SetActive (true);
				}

				// Special and free characters keep a direct buy button. Ordinary characters show
				// the prize machine indicator in its place.
				if (gameCharacter.isSpecialCharacter || gameCharacter.isFreeCharacter) {
					if (prizeMachineIndicator.gameObject.activeSelf) {
						prizeMachineIndicator.SetActive (false);
					}

					if (!buyButton.gameObject.activeSelf) {
						buyButton.gameObject.SetActive (true);
					}
				} else {
					if (buyButton.gameObject.activeSelf) {
						buyButton.gameObject.SetActive (false);
					}

					if (!prizeMachineIndicator.gameObject.activeSelf) {
						prizeMachineIndicator.SetActive (true);
					}
				}
			}

			// Affordable means the lives amount is at least the price. For example, 5 lives and a
			// price of 5 counts as affordable.
			if (livesController.GetAmount () >= gameCharacter.ActualPrice ()) {
				// On the first switch to affordable, the shade goes back under the other elements
				// and the price animation is enabled. The animation is restarted whenever it is
				// not playing.
				if (!affordCharacterRefreshDone) {
					shadeImage.transform.SetSiblingIndex (originalShadeIndex);

					priceAnimation.enabled = true;
				}

				affordCharacterRefreshDone = true;

				if (!priceAnimation.isPlaying) {
					priceAnimation.Play ();
				}
			} else {
				// Nothing to undo unless the tile was showing the affordable look.
				if (!affordCharacterRefreshDone) {
					return;
				}

				affordCharacterRefreshDone = false;

				priceAnimation.Stop ();

				// Resets the scale that the price animation may have left on the button, then
				// raises the shade to the top so it is drawn over the tile.
				buyButton.transform.localScale = Vector3.one;
				shadeImage.transform.SetAsLastSibling ();
			}
		}
	}

	public void ClickBuyCharacter () {
		Debug.Log ("Trying to buy character");

		// If the player cannot afford the character, the handler gives feedback and spends
		// nothing.
		if (livesController.GetAmount () < gameCharacter.ActualPrice ()) {
			characterScreenItemSounds.PlayCannotBuySound ();
			characterScreenItemSounds.PlayHeartBounceOnceAnimation ();
			return;
		}

		// Buys the character by its unique index, then selects it right away. This path does not
		// go back to the previous screen.
		charactersController.BuyCharacter (gameCharacter.uniqueIndex);
		charactersController.SelectCharacter (gameCharacter);
	}

	public void ClickSelectCharacter () {
		Debug.Log ("Selecting character");

		charactersController.SelectCharacter (gameCharacter);

		characterScreenItemSounds.PlaySelectCharacterSound ();

		uiController.ShowPreviousScreen ();
	}
}

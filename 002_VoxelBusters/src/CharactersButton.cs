/*
 * Shows the currently selected character's image on this button. It refreshes the image when the
 * "select_character" event from EventDelegateCreator fires.
 */
using UnityEngine;
using UnityEngine.UI;

public class CharactersButton : MonoBehaviour {
	CharactersController charactersController;
	Image image;

	void Start () {
		charactersController = FindObjectOfType<CharactersController> ();

		image = GetComponent<Image> ();

		// Registering in Start lets a later character selection update the sprite without polling.
		FindObjectOfType<EventDelegateCreator> ().GetEventDelegate ("select_character").Register (SelectCharacterCallback);

		SetCharacterSprite ();
	}

	void SelectCharacterCallback () {
		SetCharacterSprite ();
	}

	void SetCharacterSprite () {
		int characterIndex = charactersController.GetCurrentCharacterIndex ();

		image.sprite = charactersController.GetCharacterByIndex (characterIndex).displayImage;
	}
}

/*
 * Shows an EarnCharacter popup whenever the "buy_character" event fires. It fills the popup with
 * the last bought character from CharactersController, raises CharacterEffectDoneEvent once the
 * popup reports it is done, and hides the popup parent after all its children are gone.
 */
using UnityEngine;
using System.Collections;

public class EarnCharacterEffectCreator : MonoBehaviour {
	public Transform effectParent;
	public GameObject effectPrefab;
	bool createEffect = true;
	CharactersController charactersController;
	public EarnCharacter currentEffect { get; private set; }

	public delegate void CharacterEffectDelegate ();
	/// <summary>
	/// Static, so every listener shares one delegate no matter which creator raises it.
	/// </summary>
	public static CharacterEffectDelegate CharacterEffectStartedEvent;
	public static CharacterEffectDelegate CharacterEffectDoneEvent;

	void Awake () {
		charactersController = FindObjectOfType<CharactersController> ();

		EventDelegateCreator eventDelegateCreator = FindObjectOfType<EventDelegateCreator> ();

		eventDelegateCreator.GetEventDelegate ("buy_character").Register (BuyCharacterCallback);
	}

	public void BuyCharacterCallback () {
		// When SetCreateEffect(false) has been called, buys produce no popup.
		if (!createEffect) {
			return;
		}

		effectParent.gameObject.SetActive (true);

		GameObject newEffect = Instantiate (effectPrefab);

		// Passing false keeps local values, and the next two lines then center the popup and set
		// it to unit scale.
		newEffect.transform.SetParent (effectParent, false);
		newEffect.transform.localPosition = Vector3.zero;
		newEffect.transform.localScale = Vector3.one;

		newEffect.SetActive (true);

		// Relies on CharactersController having recorded the purchase before the event reaches
		// this handler.
		int index = charactersController.GetLastBoughtCharacterIndex ();

		string characterName = charactersController.GetCharacterByIndex (index).characterName;
		Sprite displayImage = charactersController.GetCharacterByIndex (index).displayImage;

		currentEffect = newEffect.GetComponent<EarnCharacter> ();
		currentEffect.DoAnimation (displayImage, characterName);

		StartCoroutine (WaitEffectDone ());
	}

	IEnumerator WaitEffectDone () {
		// Also ends if the popup is destroyed before it sets effectDone.
		while (currentEffect != null && !currentEffect.effectDone) {
			yield return null;
		}

		CharacterEffectDoneEvent.Invoke ();

		StartCoroutine (WaitEffectDestroyed ());
	}

	IEnumerator WaitEffectDestroyed () {
		// Waits until every child of the parent is gone, including other popups, before hiding the
		// parent.
		while (effectParent.transform.childCount > 0) {
			yield return null;
		}

		effectParent.gameObject.SetActive (false);
	}

	public void SetCreateEffect (bool newCreateEffect) {
		createEffect = newCreateEffect;
	}
}

/*
 * Shows or hides a notification badge and bounce on the characters button whenever some unbought
 * character is affordable. The check runs each time the object is enabled.
 */
using UnityEngine;
using System.Collections;

public class CharactersButtonAttention : MonoBehaviour {
	public GameObject notificationObject;
	ApplicationController applicationController;
	bool instancesDone;
	LivesController livesController;
	CharactersController charactersController;
	Animation bounceAnimation;

	/// <summary>
	/// On the first enable the controllers may not exist yet, so the coroutine fetches them and
	/// runs the check itself.
	/// </summary>
	void OnEnable () {
		if (!instancesDone) {
			StartCoroutine (GetInstances ());
			return;
		}

		ShowNotification ();
	}
	
	/// <summary>
	/// Waits frame by frame until both singletons are set, first LivesController and then
	/// CharactersController.
	/// </summary>
	IEnumerator GetInstances () {
		while (LivesController.instance == null) {
			yield return null;
		}

		livesController = LivesController.instance;


		while (CharactersController.instance == null) {
			yield return null;
		}

		charactersController = CharactersController.instance;

		bounceAnimation = GetComponent<Animation> ();

		instancesDone = true;

		ShowNotification ();
	}

	void ShowNotification () {
		// If the game has never been started, the badge is left as it is.
		if (GameController.instance.GetGameStartedTimes () == 0) {
			return;
		}

		bool showNotification = false;

		// One unbought character whose price is no more than the current lives is enough to show
		// the badge.
		for (int i = 0; i < charactersController.GameCharacters ().Length; i++) {
			if (!charactersController.IsCharacterBought (i) && livesController.GetAmount () >= charactersController.GetPrice(i)) {
				showNotification = true;
				break;
			}
		}

		if (showNotification) {
			notificationObject.SetActive (true);
			bounceAnimation.Play ();
		} else {
			notificationObject.SetActive (false);
			bounceAnimation.Stop ();
			// Resets the scale that the stopped bounce may have left.
			transform.localScale = Vector3.one;
		}
	}
}

/*
 * Offers a one-time promotional currency gift on a first launch that falls inside a date window.
 * Start checks the launch count, a saved claim flag under giftName, and the current UTC time
 * against dateStart and dateEnd. If all checks pass, a coroutine waits until the UI is ready and
 * then opens giftScreen. Claiming saves the flag, adds giftAmount and returns to the main screen.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class DateBasedGift : MonoBehaviour {

	public string dateStart;
	public string dateEnd;

	public int giftAmount;
	public string giftName;

	public string giftTextString;

	public UIScreen giftScreen;
	public Text giftText;
	public Button giftButton;

	public bool onFirstLaunch;

	void Awake () {
		giftButton.onClick.AddListener (ClickGiftButton);
		giftText.text = giftTextString;
	}

	void Start () {
		// If one time launched already don't get promotional gift
		if (ApplicationController.instance.GetTimesPlayed () > 1) {
			return;
		}

		// If already picked up this gift already don't get again
		if (SaveGame.instance.LoadKeyValueInt (giftName, 0) == 1) {
			return;
		}

		DateTime nowDate = DateTime.UtcNow;

		DateTime dateS;
		// If a string fails to parse, the variable is left as DateTime.MinValue.
		DateTime.TryParse (dateStart, out dateS);

		DateTime dateE;
		DateTime.TryParse (dateEnd, out dateE);

		// The window excludes the start instant and includes the end instant.
		if (nowDate > dateS && nowDate <= dateE) {
			OpenGiftScreen ();
		}
	}

	void OpenGiftScreen () {
		StartCoroutine (WaitUIReady ());
	}

	IEnumerator WaitUIReady () {
		while (!UIController.instance.uiReady) {
			yield return null;
		}

		Debug.Log ("Opening date based gift screen");

		UIController.instance.SwitchScreen (giftScreen);
	}

	void ClickGiftButton () {
		Debug.Log ("Claiming date based gift");

		SaveGame.instance.SetKeyValue (giftName, 1);
		LivesController.instance.AddAmount (giftAmount);
		UIController.instance.SwitchScreen (UIController.instance.mainScreen);
	}
}

/*
 * Lets the Escape key, which is the Android back key in Unity, click this object's Button while
 * the object stays enabled.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class BackButton : MonoBehaviour {
	bool active;

	void OnEnable () {
		active = true;
		StartCoroutine (WaitBackKey ());
	}

	void OnDisable () {
		active = false;
	}

	IEnumerator WaitBackKey () {
		// The short wait means that an Escape press in the same moment the object is enabled does
		// not click the button at once.
		yield return new WaitForSeconds (0.3f);

		while (active) {
			if (Input.GetKeyDown (KeyCode.Escape)) {
				GetComponent<Button> ().onClick.Invoke ();
			}

			yield return null;
		}
	}
}

/*
 * Each time this component is enabled, it hides targetGameObject, shows it again after
 * displayDelay seconds and plays playOnDisplay through SoundController.
 */
using UnityEngine;
using System.Collections;

public class DelayDisplay : MonoBehaviour {
	
	public GameObject targetGameObject;
	public float displayDelay = 1.2f;

	public AudioClip playOnDisplay;

	void OnEnable () {
		StartCoroutine (WaitEnable ());
	}
	
	IEnumerator WaitEnable() {
		targetGameObject.SetActive (false);
		
		yield return new WaitForSeconds (displayDelay);
		
		targetGameObject.SetActive (true);

		SoundController.instance.PlaySound (playOnDisplay, 1f, false, 1f);
	}
}

/*
 * Hides targetObjects while GameController reports at most playTimesToShow game starts and shows
 * them afterward, checking again on each enable; with a value of 2, they stay hidden through the
 * second start.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class HideElementPlayTime : MonoBehaviour {

	public int playTimesToShow;
	
	public GameObject[] targetObjects;

	private bool started;

	private void Start() {
		started = true;
	}

	private void OnEnable() {
		// If the controller does not exist yet, the check is retried once Start has run.
		if (GameController.instance == null) {
			StartCoroutine(WaitStarted());
			return;
		}
		if (GameController.instance.GetGameStartedTimes() <= playTimesToShow) {
			foreach (GameObject targetObject in targetObjects) {
				targetObject.SetActive(false);
			}
		} else {
			foreach (GameObject targetObject in targetObjects) {
				targetObject.SetActive(true);
			}
		}
	}

	private IEnumerator WaitStarted() {
		for (;;) {
			if (started) {
				break;
			} else {
				yield return null;
			}
		}
		OnEnable();
	}
}

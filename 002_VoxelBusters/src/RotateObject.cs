/*
 * Spins the object around its z axis at rotationVelocity degrees per second while the component is
 * enabled.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class RotateObject: MonoBehaviour {

	public float rotationVelocity;

	private IEnumerator rotate;

	private bool awaken;

	private void Awake() {
		rotate = Rotate();
		awaken = true;
	}

	private void OnEnable() {
		if (!awaken) {
			Awake();
		}
		// The same enumerator is restarted each time, so the rotation resumes rather than a new
		// coroutine being created on every enable.
		StartCoroutine(rotate);
	}

	private void OnDisable() {
		StopCoroutine(rotate);
	}

	private IEnumerator Rotate() {
		for (;;) {
			Vector3 newAngles = gameObject.transform.eulerAngles;
			newAngles.z += rotationVelocity * Time.deltaTime;
			gameObject.transform.eulerAngles = newAngles;
			yield return null;
		}
	}
}

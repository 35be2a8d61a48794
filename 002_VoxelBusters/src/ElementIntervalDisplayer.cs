using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

public class ElementIntervalDisplayer : MonoBehaviour {

	GridLayoutGroup gridLayoutGroup;

	public GameObject[] elementsToShow;

	List<GameObject> activatedElements = new List<GameObject> ();
		
	public float waitInterval = 0.25f;

	public AudioClip playOnDisplay;

	void Awake () {
		gridLayoutGroup = GetComponent <GridLayoutGroup> ();
	}

	void OnEnable () {
		StartCoroutine (WaitBeforeShow ());
	}

	IEnumerator WaitBeforeShow () {
		// Waiting two frames lets the grid lay out first. Disabling it then keeps the elements'
		// positions while they appear one by one.
		yield return null;
		yield return null;

		gridLayoutGroup.enabled = false;

		// A reveal cut short by disabling left its remaining elements hidden: they are revealed
		// again with the active ones.
		List<GameObject> unrevealedElements = new List<GameObject> (activatedElements);
		activatedElements.Clear ();

		foreach (GameObject element in elementsToShow) {
			if (element == null) {
				continue;
			}

			// Only elements active at this moment, or left hidden by a reveal cut short, are revealed.
			// Other inactive ones stay hidden.
			if (element.activeSelf || unrevealedElements.Contains (element)) {
				element.gameObject.SetActive (false);

				activatedElements.Add (element);
			}
		}

		StartCoroutine (Interval ());
	}

	IEnumerator Interval () {
		int counter = 0;

		foreach (GameObject element in activatedElements) {
			element.SetActive (true);

			// Pitch rises 0.2 per element: 1, 1.2, 1.4.
			SoundController.instance.PlaySound (playOnDisplay, 1 + counter * 0.2f, false, 1f);

			counter++;

			yield return new WaitForSeconds (waitInterval);
		}

		gridLayoutGroup.enabled = true;
		activatedElements.Clear ();
	}
}

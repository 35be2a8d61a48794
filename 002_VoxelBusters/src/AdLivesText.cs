/*
 * Writes the lives reward for watching an ad as "+N" into this object's Text once, then removes
 * only this component and leaves the Text in place.
 */
using UnityEngine;
using UnityEngine.UI;

public class AdLivesText : MonoBehaviour {

	void Awake () {
		GetComponent<Text> ().text = "+" + CurrencyAmounts.livesFromAd;
		Destroy (this);
	}
}

/*
 * Keeps a Text showing a Currency's amount, or "∞" when the currency is infinite, and updates it
 * through the currency's change delegate.
 */
using UnityEngine;
using UnityEngine.UI;

public class CurrencyText : MonoBehaviour {
	public Currency targetCurrency;
	public string targetCurrencyName;
	Text currencyText;

	void Start () {
		if (targetCurrency != null) {
			targetCurrency.GetCurrencyChangedDelegate().Register (CurrencyChangedCallback);
		} else {
			// With no currency assigned, the component searches by name. If several currencies
			// share the name, the last one found wins.
			Currency[] currencies = FindObjectsOfType<Currency> ();

			foreach (Currency loopCurrency in currencies) {
				if (loopCurrency.currencyName == targetCurrencyName) {
					targetCurrency = loopCurrency;
				}
			}

			if (targetCurrency != null) {
				targetCurrency.GetCurrencyChangedDelegate().Register (CurrencyChangedCallback);
			}
		}

		// Without a currency there is nothing to show.
		if (targetCurrency == null) {
			Debug.LogError ("Could not find target currency for " + gameObject);
			return;
		}

		currencyText = GetComponent<Text> ();

		UpdateText ();
	}

	public void CurrencyChangedCallback () {
		UpdateText ();
	}

	void UpdateText () {
		// Checks for infinite first, so an infinite currency never shows a number.
		if (targetCurrency.IsInfinite ()) {
			currencyText.text = "∞";
		} else {
			currencyText.text = targetCurrency.GetAmount ().ToString ();
		}
	}
}

/*
 * Turns a large currency gain into the EarnCurrency reward effect. On each lives_changed event, a
 * last change of at least earnAmountThreshold is taken back from LivesController and handed to a
 * new effect instance, which pays it out again in pieces. WaitEffect keeps waitingEffect set until
 * that effect reports effectEnded, and changes reported in the meantime are ignored.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class EarnCurrencyEffectCreator: MonoBehaviour {
	
	public GameObject effectPrefab;

	public Transform effectParent;

	private LivesController livesController;

	private bool waitingEffect;

	private bool createEffect = true;

	// Min amounts to activate the effect
	public int earnAmountThreshold = 10;

	[Tooltip("Destination where animated small currency will go to")]
	public Transform smallCurrencyTarget;
    
	private void Awake() {
		livesController = GameObject.FindObjectOfType<LivesController>();
		EventDelegateCreator eventDelegateCreator = GameObject.FindObjectOfType<EventDelegateCreator>();
		eventDelegateCreator.GetEventDelegate("lives_changed").Register(GetLivesCallback, -1);
		eventDelegateCreator.GetEventDelegate("start_game").Register(StartGameCallback, -1);
		eventDelegateCreator.GetEventDelegate("end_game").Register(EndGameCallback, 0);
	}

	public void StartGameCallback() {

	}

	public void EndGameCallback() {

	}

	public void GetLivesCallback() {
		if (!createEffect || waitingEffect) {
			return;
		}
		int lastChangeAmount = (int) livesController.GetLastChange();
		// With the default threshold of 10, a gain of 12 plays the effect while a gain of 5 stays
		// as it is.
		if (lastChangeAmount < earnAmountThreshold) {
			return;
		}
		// Throw back the earned amount
		livesController.AddAmount(-lastChangeAmount, true);
		GameObject effect = GameObject.Instantiate(effectPrefab);
		effect.transform.SetParent(effectParent, false);
		effect.transform.localPosition = Vector3.zero;
		effect.transform.localScale = Vector3.one;
		effect.SetActive(true);
		// Started before DoAnimation. WaitEffect runs up to its first yield at once, so
		// waitingEffect is already set when StartCoroutine returns.
		StartCoroutine(WaitEffect(effect));
		effect.GetComponent<EarnCurrency>().DoAnimation(lastChangeAmount, smallCurrencyTarget);
	}

	public void SetCreateEffec(bool newCreateEffect) {
		// Disabling is refused while an effect is pending; enabling always applies.
		if (waitingEffect && !newCreateEffect) {
			return;
		}
		createEffect = newCreateEffect;
	}

	private IEnumerator WaitEffect(GameObject effectObject) {
		waitingEffect = true;
		SetCreateEffec(false);
		EarnCurrency effect = effectObject.GetComponent<EarnCurrency>();
		for (;;) {
			if (effect.effectEnded) {
				break;
			} else {
				yield return null;	
			}
		}
		waitingEffect = false;
		SetCreateEffec(true);
	}
}

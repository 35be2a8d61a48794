/*
 * Plays a reward effect for an earned currency amount and pays that amount out again in pieces.
 * DoAnimation fades the panel in, and AnimateCurrency waits for that fade before shaking and
 * enlarging the currency, while ExplodeText grows the "+amount" label and then allows a click. The
 * click starts AnimateEnd, which throws each small currency body and hands it to LerpToTarget.
 * Each LerpToTarget credits its share to LivesController and bumps a shared destroy counter, and
 * AnimateEnd waits for that counter before setting effectEnded and destroying the object.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class EarnCurrency: MonoBehaviour, IPointerClickHandler {
	
	private SoundController soundController;

	public AudioClip earnSound;

	public AudioClip smallCurrencySound;

	public GameObject currencyGameObject;

	public GameObject smallCurrencyContainer;

	private Transform smallCurrencyTarget;

	public Text earnText;

	/// <summary>
	/// Set only after every piece has been credited; the creator of this effect polls it.
	/// </summary>
	public bool effectEnded {
		get;
		private set;
	}

	private bool startEffectsDone = false;

	private bool endAnimationStarted = false;

	private Rigidbody2D[] smallCurrencyBodies;

	private CanvasGroup canvasGroup;

	private bool backgroundFaded = false;

	private int currencyEarned;

	private bool endClicked;

	private LivesController livesController;

	private int smallCurrenciesDestroyed;

	private void Awake() {
		soundController = GameObject.FindObjectOfType<SoundController>();
		livesController = GameObject.FindObjectOfType<LivesController>();
		earnText.transform.localScale = Vector3.zero;
		smallCurrencyBodies = smallCurrencyContainer.GetComponentsInChildren<Rigidbody2D>(true);
		canvasGroup = GetComponentInChildren<CanvasGroup>();
		canvasGroup.alpha = 0;
	}

	public void DoAnimation(int newCurrencyEarned, Transform newSmallCurrencyTarget) {
		currencyEarned = newCurrencyEarned;
		smallCurrencyTarget = newSmallCurrencyTarget;
		// Set earned text
		earnText.text = "+" + currencyEarned.ToString();
		// Shift the text a bit on X
		Vector3 earnTextPos = earnText.transform.position;
		earnTextPos.x += 1f;
		earnText.transform.position = earnTextPos;
		// Fade panel
		StartCoroutine(FadeBackground(true));
		// Animates currency brick
		StartCoroutine(AnimateCurrency());
	}

	public void OnPointerClick(PointerEventData eventData) {
		// Clicks count only after ExplodeText has finished, and only the first one ends the
		// effect.
		if (startEffectsDone && !endClicked) {
			Debug.Log("Close earn animation");
			endClicked = true;
			StartCoroutine(AnimateEnd());
		}
	}

	private IEnumerator FadeBackground(bool fadeIn) {
		float t = 0, start = 0, end = 0;
		if (fadeIn) {
			start = 0;
			end = 1f;
		} else {
			start = 1;
			end = 0;
			canvasGroup.blocksRaycasts = false;
		}
		for (;;) {
			canvasGroup.alpha = Mathf.Lerp(start, end, t);
			// A speed of 2 means a fade-in goes from alpha 0 to 1 in about half a second.
			t += Time.deltaTime * 2f;
			yield return null;
			if ((fadeIn && t >= end) || (!fadeIn && t <= end)) {
				canvasGroup.alpha = end;
				break;
			}
		}
		backgroundFaded = true;
	}

	private IEnumerator AnimateEnd() {
		if (endAnimationStarted) {
			yield break;
		} else {
			endAnimationStarted = true;
		}
		int counter = 0;
		int totalAmount = 0;
		foreach (Rigidbody2D rb in smallCurrencyBodies) {
			rb.transform.SetParent(transform.root);
			Vector3 currentPosition = rb.transform.position;
			currentPosition.x += Random.Range(-20, 20);
			currentPosition.y += Random.Range(-20, 20);
			rb.transform.position = currentPosition;
			rb.gameObject.SetActive(true);
			rb.isKinematic = false;
			Vector2 newForce = new Vector2(Random.Range(20000f, 21000f), Random.Range(12000f, 24000f));
			if (Random.Range(0, 2) == 1) {
				newForce.x *= -1;
			}
			rb.AddForce(newForce);
			rb.AddTorque(Random.Range(-100, 100));
			soundController.PlaySound(smallCurrencySound, 1, false);
			// Each piece gets an equal integer share and the last takes the remainder, so the
			// shares sum to currencyEarned: 25 over 4 bodies pays 6, 6, 6 and 7.
			int amount = (currencyEarned / smallCurrencyBodies.Length);
			if (counter == (smallCurrencyBodies.Length - 1)) {
				amount = (currencyEarned - totalAmount);
			}
			totalAmount += amount;
			StartCoroutine(LerpToTarget(rb.gameObject, amount));
			counter++;
			yield return new WaitForSeconds(0.05f);
		}
		StartCoroutine(FadeBackground(false));

		// Destroying this object stops the LerpToTarget coroutines it runs, so it first waits
		// until every piece has been credited and destroyed.
		while (smallCurrenciesDestroyed < smallCurrencyBodies.Length) {
			yield return null;
		}

		effectEnded = true;
		yield return new WaitForSeconds(3f);
		gameObject.transform.localScale = Vector3.zero;
		Destroy(gameObject);
	}

	private IEnumerator LerpToTarget(GameObject smallCurrencyObject, int addLives) {
		yield return new WaitForSeconds(0.3f);
		// After 0.3 seconds of free flight the piece stops reacting to physics so it can be moved
		// directly.
		smallCurrencyObject.GetComponent<Rigidbody2D>().isKinematic = true;
		Vector3 startPosition = smallCurrencyObject.transform.position;
		Vector3 startScale = smallCurrencyObject.transform.localScale;
		float t = 0;
		for (;;) {
			// t rises by 2 per second and the loop ends once it passes 0.5, so the flight takes
			// about a quarter second; by then the position has reached the target, while the scale
			// has shrunk three quarters of the way.
			smallCurrencyObject.transform.position = Vector3.Lerp(startPosition, smallCurrencyTarget.position, t * 2f);
			smallCurrencyObject.transform.localScale = Vector3.Lerp(startScale, Vector3.zero, t * 1.5f);
			t += Time.deltaTime * 2;
			if (t > 0.5) {
				break;
			}
			yield return null;
		}
		livesController.AddAmount(addLives, true);
		Destroy(smallCurrencyObject);
		smallCurrenciesDestroyed++;
	}

	private IEnumerator AnimateCurrency() {
		while (!backgroundFaded) {
			yield return null;
		}
		
		float t = 0;
		Vector3 originalPosition = currencyGameObject.transform.position;
		// Jitters within 3 units of the start position. With two yields per step, t advances by
		// one frame's time every two frames, so at 60 fps the 0.25 threshold takes about half a
		// second.
		for (;;) {
			float newX = Random.Range(-3f,3f);
			float newY = Random.Range(-3f,3f);
			Vector3 newPosition = originalPosition;
			newPosition.x += newX;
			newPosition.y += newY;
			currencyGameObject.transform.position = newPosition;
			if (t >= 0.25f) {
				break;
			}
			t += Time.deltaTime;
			yield return null;
			yield return null;
		}

		t = 0;
		Vector3 originalScale = currencyGameObject.transform.localScale;
		Vector3 bigScale = originalScale * 1.75f;
		StartCoroutine(ExplodeText());
		soundController.PlaySound(earnSound, 1, false);
		for (;;) {
			// Moves a fraction of the remaining gap each frame, so the scale approaches 1.75 times
			// the original without reaching it; at 60 fps about 87 percent of the gap closes in
			// the half second.
			currencyGameObject.transform.localScale = Vector3.Lerp(currencyGameObject.transform.localScale, bigScale, Time.deltaTime * 4);
			Vector3 newRotation = currencyGameObject.transform.localEulerAngles;
			newRotation.z -= 10 * Time.deltaTime;
			currencyGameObject.transform.localEulerAngles = newRotation;
			if (t >= 0.5f) {
				break;
			}
			t += Time.deltaTime;
			yield return null;
		}
	}

	private IEnumerator ExplodeText() {
		float t = 0;
		Vector3 bigScale = Vector3.one;
		for (;;) {
			earnText.transform.localScale = Vector3.Lerp(earnText.transform.localScale, bigScale, Time.deltaTime * 8);
			if (t >= 0.5f) {
				break;
			}
			t += Time.deltaTime;
			yield return null;
		}
		startEffectsDone = true;
	}
}

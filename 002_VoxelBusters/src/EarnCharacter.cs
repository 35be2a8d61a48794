/*
 * Runs the "character earned" popup. DoAnimation sets the sprite and name, starts confetti and
 * fades the canvas group in. After the fade-in finishes, ClickClose flings the child rigidbodies,
 * fades out and destroys the popup.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class EarnCharacter : MonoBehaviour {
	SoundController soundController;
	public AudioClip earnSound;
	public AudioClip closeSound;
	bool startEffectsDone;
	bool endAnimationStarted;
	CanvasGroup canvasGroup;
	public Image characterImage;
	public Text characterText;
	bool endClicked;
	ParticleSystem confettiParticles;
	/// <summary>
	/// Set shortly before destruction. EarnCharacterEffectCreator polls it.
	/// </summary>
	public bool effectDone { get; private set; }

	/// <summary>
	/// Starts fully transparent. The confetti is the first ParticleSystem among the children,
	/// including inactive ones.
	/// </summary>
	void Awake () {
		soundController = FindObjectOfType<SoundController> ();
		canvasGroup = GetComponentInChildren<CanvasGroup> ();
		canvasGroup.alpha = 0f;
		confettiParticles = GetComponentsInChildren<ParticleSystem> (true)[0];
	}

	public void DoAnimation (Sprite characterSprite, string characterName) {
		characterImage.sprite = characterSprite;
		characterText.text = characterName.ToUpper ();

		confettiParticles.gameObject.SetActive (true);

		StartCoroutine (FadeBackground (true));
	}

	public void ClickClose () {
		// Ignored until the fade-in has finished, and ignored after the first accepted click.
		if (!startEffectsDone || endClicked) {
			return;
		}

		Debug.Log ("Close animation");

		endClicked = true;

		soundController.PlaySound (closeSound);

		StartCoroutine (AnimateEnd ());
	}

	/// <summary>
	/// t grows by twice the frame time. A full 0 to 1 fade therefore takes about half a second, and
	/// Lerp clamps any overshoot.
	/// </summary>
	IEnumerator FadeBackground (bool fadeIn) {
		float t = 0f;
		float start = 0f;
		float end = 0f;

		if (fadeIn) {
			start = 0f;
			end = 1f;
		} else {
			start = 1f;
			end = 0f;
			// Once fading out, the popup stops catching clicks.
			canvasGroup.blocksRaycasts = false;
		}
		
		while (true) {
			canvasGroup.alpha = Mathf.Lerp (start, end, t);

			t += Time.deltaTime * 2f;

			yield return null;

			if ((fadeIn && t >= end) || (!fadeIn && t <= end)) {
				canvasGroup.alpha = end;
				break;
			}
		}

		// Only a completed fade-in plays the earn sound and enables closing.
		if (fadeIn) {
			soundController.PlaySound (earnSound);
			startEffectsDone = true;
		}
	}

	IEnumerator AnimateEnd () {
		if (endAnimationStarted) {
			yield break;
		}

		endAnimationStarted = true;

		confettiParticles.gameObject.SetActive (false);

		// Each child body becomes dynamic and gets an upward push of 500 to 600. It also gets a
		// sideways push of 60 to 200, whose direction is chosen by a coin flip, and a torque from
		// -100 to 99.
		foreach (Rigidbody2D rb in gameObject.GetComponentsInChildren<Rigidbody2D>()) {
			rb.isKinematic = false;

			Vector2 newForce = new Vector2 (Random.Range (60f, 200f), Random.Range (500f, 600f));

			if (Random.Range (0, 2) == 1) {
				newForce.x *= -1f;
			}

			rb.AddForce (newForce);
			rb.AddTorque (Random.Range (-100, 100));
		}

		yield return new WaitForSeconds (1f);

		StartCoroutine (FadeBackground (false));
		
		// effectDone turns true about one second after the close, as the fade-out begins.
		effectDone = true;

		yield return new WaitForSeconds (3f);

		// The popup shrinks to zero scale three seconds later, then is destroyed.
		gameObject.transform.localScale = Vector3.zero;

		Destroy (gameObject);
	}
}

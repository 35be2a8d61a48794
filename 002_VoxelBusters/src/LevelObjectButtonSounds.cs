/*
 * Plays the level list's feedback clips through the SoundController found in Awake, one clip per
 * method, and runs the heart bounce animation.
 */
using UnityEngine;

public class LevelObjectButtonSounds: MonoBehaviour {
	
	public AudioClip buyLevelSound;

	public AudioClip selectLevelSound;

	public AudioClip cannotPlaySound;

	public AudioClip cannotBuyNoMoneySound;

	public AudioClip cannotBuyNoReachSound;

	public Animation heartBounceOnceAnimation;

	private SoundController soundController;
	
	private static UIButtonSounds instance;

	public static UIButtonSounds Instance {
		get {
			if (instance == null) {
				instance = new UIButtonSounds();
			}
			return instance;
		}
	}

	/// <summary>
	/// Every Play method depends on this lookup, so none can work before Awake has run.
	/// </summary>
	private void Awake() {
		soundController = FindObjectOfType<SoundController>();
	}

	public void PlayCannotPlaySound() {
		soundController.PlaySound(cannotPlaySound);
	}

	public void PlayCannotBuyNoMoneySound() {
		soundController.PlaySound(cannotBuyNoMoneySound);
	}

	public void PlayCannotBuyNoReachSound() {
		soundController.PlaySound(cannotBuyNoReachSound);
	}

	public void PlaySelectLevelSound() {
		soundController.PlaySound(selectLevelSound);
	}

	public void PlayBuyLevelSound() {
		soundController.PlaySound(buyLevelSound);
	}

	public void PlayHeartBounceOnceAnimation() {
		// A bounce that is already playing is left to finish, so repeated failed purchases don't
		// restart it.
		if (heartBounceOnceAnimation.isPlaying) {
			return;
		}
		heartBounceOnceAnimation.Play("Heart Bounce Once");
	}
}

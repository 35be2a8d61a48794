/*
 * Holds the clips and heart animation used by character tiles and plays them through the scene's
 * SoundController, which it finds in Awake.
 */
using UnityEngine;

public class CharacterScreenItemSounds : MonoBehaviour {
	public AudioClip buySound;
	public AudioClip cannotBuySound;
	public AudioClip selectCharacterSound;
	public Animation heartBounceOnceAnimation;
	SoundController soundController;
	static CharacterScreenItemSounds instance;

	public static CharacterScreenItemSounds Instance
	{
		get
		{
			if (instance == null)
			{
				instance = new CharacterScreenItemSounds ();
			}
			return instance;
		}
	}

	void Awake () {
		soundController = FindObjectOfType<SoundController> ();
	}

	public void PlayBuySound () {
		soundController.PlaySound (buySound);
	}

	public void PlayCannotBuySound () {
		soundController.PlaySound (cannotBuySound);
	}

	public void PlaySelectCharacterSound () {
		soundController.PlaySound (selectCharacterSound);
	}

	/// <summary>
	/// Ignores calls while the bounce is playing, so repeated failed buys do not restart it
	/// mid-animation.
	/// </summary>
	public void PlayHeartBounceOnceAnimation () {
		if (heartBounceOnceAnimation.isPlaying) {
			return;
		}

		heartBounceOnceAnimation.Play ("Heart Bounce Once");
	}
}

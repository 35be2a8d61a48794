/*
 * Keeps the button's icon in step with the music setting. It refreshes on every music_toggle event
 * and on each enable, reading soundController inherited from UIButton.
 */
using UnityEngine;

public class MusicButton: UIButton {

	public Sprite musicOnButton;

	public Sprite musicOffButton;

	protected override void Awake() {
		FindObjectOfType<EventDelegateCreator>().GetEventDelegate("music_toggle").Register(ToggleCallback, -1);
		base.Awake();
	}

	protected override void OnEnable() {
		base.OnEnable();
		DetermineIcon();
	}

	private void DetermineIcon() {
		if (soundController.musicOn) {
			SetIcon(musicOnButton);
		} else {
			SetIcon(musicOffButton);
		}
	}

	public void ToggleCallback() {
		DetermineIcon();
	}
}

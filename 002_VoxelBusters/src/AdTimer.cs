/*
 * Restarts the inherited countdown toward the ad displayer's current cooldown each time a rewarded
 * video is watched, and at start when the times-played count is exactly 1.
 */
using UnityEngine;

public class AdTimer : Timer {
	protected override void Start() {
		base.Start();

		FindObjectOfType<EventDelegateCreator>().GetEventDelegate("ad_watched_rewardedVideo").Register(AdWatched);

		if (ApplicationController.instance.GetTimesPlayed() == 1) {
			countTimerTo = AdDisplayer.instance.CurrentCooldown();
			StartCountdown(false, false);
		}
	}

	public void AdWatched() {
		countTimerTo = AdDisplayer.instance.CurrentCooldown();
		StartCountdown(false, false);
	}
}

/*
 * Wraps Unity Ads video playback and keeps viewing statistics. DisplayAd checks readiness, records
 * and saves the start time, shows the ad and dispatches an ad_watched_ event. Later, the
 * ShowResult callback counts finished views, measures their duration and calls the caller's
 * success or fail delegate. The saved view count selects the cooldown, and the saved start time
 * lets GetTimeSinceLastVideo work across restarts.
 */
using UnityEngine;
using UnityEngine.Advertisements;
using System;

public class AdDisplayer : MonoBehaviour {

    public delegate void AdCallbackSuccess();
    public delegate void AdCallbackFail();

    public static AdDisplayer instance;

    /// <summary>
    /// Cooldowns indexed by the number of finished videos so far; the last entry applies to every
    /// later video.
    /// </summary>
    public int[] cooldowns = new int[] { 600, 600, 1800};

    private int videosTotal;
    private int videosSession;

    private DateTime lastVideoStartTime;
    private bool hasLastVideoStartTime;

    private float lastVideoDuration;

    private EventDelegateCreator eventDelegateCreator;

    /// <summary>
    /// The index is the lifetime count of finished videos, clamped to the last entry. With the
    /// default array, 0 or 1 views give 600 and 2 or more give 1800. The array needs at least one
    /// entry.
    /// </summary>
    public int CurrentCooldown()
    {
        if (videosTotal >= cooldowns.Length) {
            return cooldowns[cooldowns.Length - 1];
        }
        return cooldowns[videosTotal];
    }

    private void Awake()
    {
        instance = this;

        videosTotal = SaveGame.instance.LoadKeyValueInt("videosTotal", 0);
        videosSession = 0;

        string lastVideoStartTimeString = SaveGame.instance.LoadKeyValueString("AdDisplayer_lastVideoStartTime", string.Empty);
        // A time that no longer reads counts as none.
        if (ApplicationController.TryParseSavedTime(lastVideoStartTimeString, out lastVideoStartTime))
        {
            hasLastVideoStartTime = true;
        }

        Debug.Log("Video watched last time: " + lastVideoStartTime);

        eventDelegateCreator = FindObjectOfType<EventDelegateCreator>();
    }

    public float GetLastVideoDuration()
    {
        return this.lastVideoDuration;
    }

    /// <summary>
    /// Returns the seconds since the last ad was started (not finished), or -1 when no start time
    /// is known.
    /// </summary>
    public float GetTimeSinceLastVideo()
    {
        DateTime now = DateTime.UtcNow;
        if (hasLastVideoStartTime)
        {
            return (float)(now - lastVideoStartTime).TotalSeconds;
        }
        return -1;
    }

    /// <summary>
    /// Returns false without showing anything when the placement isn't ready. A true result only
    /// means the ad was requested; the outcome arrives later through the callbacks.
    /// </summary>
    public bool DisplayAd(AdCallbackSuccess adCallbackSuccess, AdCallbackFail adCallbackFail, string videoType = "rewardedVideo")
    {
        if (!IsReady(videoType))
        {
            return false;
        }

        ShowOptions options = new ShowOptions
        {
            resultCallback = result =>
            {
                switch (result)
                {
                    case ShowResult.Finished:
                        Debug.Log("Successfully showed ad");
                        // Only a finished view counts. Skipped and failed views go to the fail
                        // delegate and leave the counters unchanged.
                        videosTotal++;
                        SaveGame.instance.SetKeyValue("videosTotal", videosTotal);
                        SaveGame.instance.Save();

                        videosSession++;

                        // Calculate how long the video was shown
                        lastVideoDuration = (float)(DateTime.UtcNow - lastVideoStartTime).TotalSeconds;

                        if (adCallbackSuccess != null)
                        {
                            adCallbackSuccess();
                        }
                        break;
                    case ShowResult.Skipped:
                        Debug.Log("Ad skipped");
                        if (adCallbackFail != null)
                        {
                            adCallbackFail();
                        }
                        break;
                    case ShowResult.Failed:
                        Debug.Log("Failed to show ad");
                        if (adCallbackFail != null)
                        {
                            adCallbackFail();
                        }
                        break;
                }
            }
        };

        // The start time is recorded before Show so the Finished branch can subtract it. It is
        // saved in round-trip format for the next session's Awake.
        lastVideoStartTime = DateTime.UtcNow;
        SaveGame.instance.SetKeyValue("AdDisplayer_lastVideoStartTime", lastVideoStartTime.ToString("o"));
        hasLastVideoStartTime = true;

        Advertisement.Show(videoType, options);

        // This event is sent right after the ad is requested, whatever the ShowResult turns out to
        // be.
        EventDelegate eventDelegate = eventDelegateCreator.GetEventDelegate("ad_watched_" + videoType);
        eventDelegate.DispatchEvent();

        return true;
    }

    public bool IsReady(string videoType) {
        Debug.Log(videoType + " ads ready: " + Advertisement.IsReady(videoType));
        return Advertisement.IsReady(videoType);
    }
}

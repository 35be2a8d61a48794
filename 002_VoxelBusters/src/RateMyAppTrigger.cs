/*
 * Shows a review prompt through a RateMyApp component and stores a "review_asked" save value so
 * that Start skips all of it once a prompt has been recorded. After the current level object
 * exists, a level index above 1 asks right away. Otherwise the component waits for a player_win on
 * selected level 1, then asks on the next stop_playing event. ReviewAsked is the single place that
 * records the prompt and removes the stop_playing hook.
 */
using System.Collections;
using VoxelBusters.NativePlugins;
using UnityEngine;

public class RateMyAppTrigger : MonoBehaviour {
    public bool reviewAsked = false;

    RateMyApp rateMyApp;

    void Start() {
        // Only ask review once
        if (SaveGame.instance.LoadKeyValueInt("review_asked", 0) == 1)
            return;
     
        StartCoroutine(WaitLevelController());
    }

    IEnumerator WaitLevelController() {
        // Polls once per frame, because both branches below read the current level's levelIndex.
        while (LevelController.instance.GetCurrentLevelObject() == null)
            yield return null;

        rateMyApp = FindObjectOfType<RateMyApp>();

        // Example: an index of 2 asks now, while 0 or 1 defers to the win and stop events.
        if (LevelController.instance.GetCurrentLevelObject().levelIndex > 1) {
            AskReview();
        } else {
            EventDelegateCreator.instance.GetEventDelegate("player_win").Register(PlayerWinCallback);
        }
    }

    public void PlayerWinCallback() {
        // Only a win on selected level 1 arms stop_playing and removes this handler; wins
        // elsewhere leave it registered.
        if (LevelController.instance.GetSelectedLevelObject().levelIndex == 1) {
            EventDelegateCreator.instance.GetEventDelegate("stop_playing").Register(StopPlayingCallback);
            EventDelegateCreator.instance.GetEventDelegate("player_win").Unregister(PlayerWinCallback);
        }
    }

    void AskReview() {
        if (reviewAsked)
            return;

        // When this returns false, nothing is saved, so a later session can try again.
        if (!rateMyApp.AskForReview()) // if not at a point where it should be asked
            return;

        ReviewAsked();
    }

    public void StopPlayingCallback() {
        if (reviewAsked)
            return;

        Debug.Log("Asking for review after level completion");
        // Unlike AskReview, this skips RateMyApp's own timing check.
        rateMyApp.AskForReviewNow();

        ReviewAsked();
    }

    void ReviewAsked() {
        Debug.Log("Review asked");
        SaveGame.instance.SetKeyValue("review_asked", 1);
        reviewAsked = true;
        EventDelegateCreator.instance.GetEventDelegate("stop_playing").Unregister(StopPlayingCallback);
    }
}

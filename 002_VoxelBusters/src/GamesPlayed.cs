/*
 * Counts played games as a Currency: each end_game event adds one, but only when the last game
 * lasted longer than minLifeDuration and was not a suicide.
 */
using UnityEngine;

public class GamesPlayed : Currency {

    public float minLifeDuration = 4;

    public static GamesPlayed instance;

    protected override void Awake() {
        base.Awake();
        instance = this;

        EventDelegateCreator eventDelegateCreator = FindObjectOfType<EventDelegateCreator>();
        eventDelegateCreator.GetEventDelegate("end_game").Register(EndGameCallback);
    }

    void EndGameCallback() {
        // The comparison is strict, so a game exactly minLifeDuration long does not count.
        if (GameController.instance.LastGameDuration() > minLifeDuration && !GameController.instance.LastGameWasSuicide()) {
            AddAmount(1, true);
        }
    }
}

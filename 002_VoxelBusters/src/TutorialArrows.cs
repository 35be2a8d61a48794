/*
 * Shows the tutorial arrow container when the "start_game" delegate fires and hides it on
 * "end_game". The registrations are made in Awake, so the object must be awake before those events
 * fire.
 */
using UnityEngine;

public class TutorialArrows : MonoBehaviour
{
    public GameObject tutorialArrowContainer;
    float pointerDown = 0f;
    int pointersDown = 0;
    public float removePressSeconds = 5;

    private void Awake()
    {
        EventDelegateCreator eventDelegator = FindObjectOfType<EventDelegateCreator>();
        eventDelegator.GetEventDelegate("start_game").Register(StartGameCallback);
        eventDelegator.GetEventDelegate("end_game").Register(EndGameCallback);
    }

    public void StartGameCallback()
    {
        tutorialArrowContainer.SetActive(true);
    }

    public void EndGameCallback()
    {
        tutorialArrowContainer.SetActive(false);
    }
}

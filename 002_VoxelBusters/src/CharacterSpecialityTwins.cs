/*
 * Once per round, when a new character appears after start_game, clones its whole GameObject under
 * the same parent 1.5 units to the right and sets the static LimbController.lives to 2.
 * duplicationDone ignores repeated start_game events until end_game clears it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CharacterSpecialityTwins : CharacterSpeciality {

    private LimbController lastLimbcontroller;
    private bool duplicationDone;

    public override void Activate()
    {
        base.Activate();
        EventDelegateCreator.instance.GetEventDelegate("start_game").Register(GameStartedCallback, -1);
        EventDelegateCreator.instance.GetEventDelegate("end_game").Register(GameEndedCallback, -1);
    }

    public void GameStartedCallback()
    {
        if (duplicationDone)
        {
            return;
        }
        duplicationDone = true;
        StartCoroutine(WaitNewCharacter());
    }

    public void GameEndedCallback()
    {
        duplicationDone = false;
    }

    public override void Deactivate()
    {
        base.Deactivate();
        EventDelegateCreator.instance.GetEventDelegate("start_game").Unregister(GameStartedCallback);
        EventDelegateCreator.instance.GetEventDelegate("end_game").Unregister(GameEndedCallback);
    }

    private IEnumerator WaitNewCharacter()
    {
        while (LimbController.currentLimbController == null || LimbController.currentLimbController == lastLimbcontroller)
        {
            yield return null;
        }

        if (!specialityActivated)
        {
            yield break;
        }

        lastLimbcontroller = LimbController.currentLimbController;
        // Instantiate copies the object with all its components and children. The clone is then
        // parented like the original so the offset below uses the same local space.
        GameObject duplicate = Instantiate(lastLimbcontroller.gameObject);
        duplicate.transform.SetParent(lastLimbcontroller.transform.parent);

        Vector3 newPosition = lastLimbcontroller.transform.localPosition;
        newPosition.x += 1.5f;

        duplicate.transform.localPosition = newPosition;
        // Static, so the value applies game-wide rather than per clone.
        LimbController.lives = 2;
    }
}

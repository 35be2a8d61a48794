/*
 * When a new character appears after start_game and the power is still active, multiplies its
 * press-fly force by pressFlyForceFactor. With factor 2, a force of (10, -30) becomes (20, -60).
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CharacterSpecialityNinja : CharacterSpeciality {

    private LimbController lastLimbcontroller;
    public float pressFlyForceFactor = 2f;

	public override void Activate()
    {
        base.Activate();
        EventDelegateCreator.instance.GetEventDelegate("start_game").Register(GameStartedCallback, -1);
    }

    public void GameStartedCallback()
    {
        StartCoroutine(WaitNewCharacter());
    }

    public override void Deactivate()
    {
        base.Deactivate();
        EventDelegateCreator.instance.GetEventDelegate("start_game").Unregister(GameStartedCallback);
    }

    private IEnumerator WaitNewCharacter()
    {
        // Only a controller different from the last one changed passes, so a character is never
        // multiplied twice.
        while (LimbController.currentLimbController == null || LimbController.currentLimbController == lastLimbcontroller)
        {
            yield return null;
        }

        if (!specialityActivated)
        {
            yield break;
        }

        lastLimbcontroller = LimbController.currentLimbController;
        lastLimbcontroller.pressFlyForce *= pressFlyForceFactor;

    }
}

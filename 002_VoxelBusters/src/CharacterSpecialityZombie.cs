/*
 * When a new character appears after start_game and the power is still active, multiplies the
 * gravityScale of each of its Rigidbody2D bodies by gravityScaleFactor; a scale of 1 with factor
 * 1.5 becomes 1.5.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CharacterSpecialityZombie : CharacterSpeciality
{
    private LimbController lastLimbcontroller;
    public float gravityScaleFactor = 1.5f;

    public override void Activate()
    {
        base.Activate();
        EventDelegateCreator.instance.GetEventDelegate("start_game").Register(GameStartedCallback, -1);
    }

    public void GameStartedCallback()
    {
        // Each start_game starts another waiting coroutine. When several wait, the first to resume
        // sets lastLimbcontroller and the rest keep waiting, so the character is scaled only once.
        StartCoroutine(WaitNewCharacter());
    }

    public override void Deactivate()
    {
        base.Deactivate();
        EventDelegateCreator.instance.GetEventDelegate("start_game").Unregister(GameStartedCallback);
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


        Rigidbody2D[] rbs = LimbController.currentLimbController.GetComponentsInChildren<Rigidbody2D>();

        foreach (Rigidbody2D rb in rbs)
        {
            rb.gravityScale *= gravityScaleFactor;
        }
    }
}

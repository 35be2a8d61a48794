/*
 * While active, gives every active Collider2D of each new character the assigned PhysicsMaterial2D
 * after start_game, and clears those colliders' material on end_game. The colliders field links
 * the two: the coroutine fills it and the end handler walks it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CharacterSpecialityMaterial : CharacterSpeciality
{

    private LimbController lastLimbcontroller;
    public PhysicsMaterial2D material;
    private Collider2D[] colliders;

    public override void Activate()
    {
        base.Activate();
        EventDelegateCreator.instance.GetEventDelegate("start_game").Register(GameStartedCallback, -1);
        EventDelegateCreator.instance.GetEventDelegate("end_game").Register(EndGameCallback, -1);
    }

    public void GameStartedCallback()
    {
        StartCoroutine(WaitNewCharacter());
    }

    public void EndGameCallback()
    {
        // Nothing was set yet when the game ends before the new character was found.
        if (colliders == null)
        {
            return;
        }

        // Restore default material (this is persistent across the app, so we remove it at some point)
        foreach(Collider2D c in colliders)
        {
            // Unity's overloaded null check also matches colliders destroyed since they were
            // stored, so those are skipped.
            if(c == null)
            {
                continue;
            }
            // With no shared material, the collider falls back to its Rigidbody2D's material or
            // the physics default.
            c.sharedMaterial = null;
            Debug.Log("COLL " + c);
        }
    }

    public override void Deactivate()
    {
        base.Deactivate();
        EventDelegateCreator.instance.GetEventDelegate("start_game").Unregister(GameStartedCallback);
        EventDelegateCreator.instance.GetEventDelegate("end_game").Unregister(EndGameCallback);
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
        // Stored so EndGameCallback resets exactly these colliders. Inactive ones are excluded
        // because the include-inactive flag is not passed.
        colliders = lastLimbcontroller.GetComponentsInChildren<Collider2D>();
        foreach (Collider2D collider in colliders)
        {
            collider.sharedMaterial = material;
        }


    }
}

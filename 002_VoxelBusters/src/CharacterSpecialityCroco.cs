/*
 * Once per round, when a new character appears after start_game, randomly lengthens or shortens
 * each of its Rigidbody2D bodies except the first one found. The inflated flag ignores repeated
 * start_game events until end_game clears it. lastLimbcontroller makes the wait hold out for a
 * character other than the last one changed.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CharacterSpecialityCroco : CharacterSpeciality
{
    private LimbController lastLimbcontroller;
    private bool inflated;
    /// <summary>
    /// Minimum and maximum of the random factor. With 1.5 and 2, a limb grows to 150 to 200 percent
    /// or shrinks to about 50 to 67 percent.
    /// </summary>
    public Vector2 inflateFactor = new Vector2(1.5f, 2f);


    public override void Activate()
    {
        base.Activate();
        EventDelegateCreator.instance.GetEventDelegate("start_game").Register(GameStartedCallback, -1);
        EventDelegateCreator.instance.GetEventDelegate("end_game").Register(GameEndedCallback, -1);
    }

    public override void Deactivate()
    {
        base.Deactivate();
        EventDelegateCreator.instance.GetEventDelegate("start_game").Unregister(GameStartedCallback);
        EventDelegateCreator.instance.GetEventDelegate("end_game").Unregister(GameEndedCallback);
    }

    public void GameEndedCallback()
    {
        inflated = false;
    }

    public void GameStartedCallback()
    {
        if (inflated)
        {
            return;
        }
        inflated = true;
        StartCoroutine(WaitNewCharacter());
    }

    private IEnumerator WaitNewCharacter()
    {
        // Waits until a controller exists that differs from the one already changed.
        while(LimbController.currentLimbController == null || LimbController.currentLimbController == lastLimbcontroller)
        {
            yield return null;
        }


        // Checked after the wait, so a deactivation during the wait cancels the change.
        if (!specialityActivated)
        {
            yield break;
        }

        lastLimbcontroller = LimbController.currentLimbController;
        Rigidbody2D[] rbs = LimbController.currentLimbController.GetComponentsInChildren<Rigidbody2D>();

        int counter = 0;

        foreach (Rigidbody2D rb in rbs)
        {
            counter++;

            // The first Rigidbody2D in GetComponentsInChildren order keeps its scale; that is the
            // root's own body if it has one.
            if(counter == 1)
            {
                continue;
            }

            Vector3 newScale = rb.gameObject.transform.localScale;
            // Make the limb longer or shorter
            if(Random.Range(0,2) == 0)
            {
                newScale *= Random.Range(inflateFactor.x, inflateFactor.y);
            } else
            {
                newScale /= Random.Range(inflateFactor.x, inflateFactor.y);
            }

            rb.gameObject.transform.localScale = newScale;

        }
    }
}

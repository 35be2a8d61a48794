/*
 * While active, each start_game sets the global Physics2D.gravity to newGravity. Once a new
 * character appears, it gives that character the configured press-fly force, gravity-shift flag
 * and starting rotation, and optionally scales each body's gravity. Activate records the gravity
 * in effect at that moment and Deactivate puts it back. Because the gravity is global, it stays
 * changed across rounds until Deactivate.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

// Set horizontalGravityShift to true in inspector for a horizontal gravity player
public class CharacterSpecialityGravityChange : CharacterSpeciality
{
    private LimbController lastLimbcontroller;
    private Vector2 originalGravity;
    /// <summary>
    /// The default points up, the reverse of Unity's default of (0, -9.81).
    /// </summary>
    public Vector2 newGravity = new Vector2(0, 9.81f);
    public Vector2 newPressFlyForce = new Vector2(10, -30);
    public int initialRotation = 180;
    public bool horizontalGravityShift;
    public float gravityScaleFactor = 1f;

	public override void Activate()
    {
        base.Activate();
        EventDelegateCreator.instance.GetEventDelegate("start_game").Register(GameStartedCallback, -1);
        // Captured after base.Activate has deactivated any previous power. If that power also
        // changed gravity, it has already restored gravity, so the value stored here is the
        // restored one.
        originalGravity = Physics2D.gravity;
    }

    public void GameStartedCallback()
    {
        if (!specialityActivated)
        {
            return;
        }
        Physics2D.gravity = newGravity;
        StartCoroutine(WaitNewCharacter());
    }

    public override void Deactivate()
    {
        base.Deactivate();
        Physics2D.gravity = originalGravity;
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
        lastLimbcontroller.pressFlyForce = newPressFlyForce;
        lastLimbcontroller.horizontalGravityShift = horizontalGravityShift;
        // The default of 180 degrees on z turns the character upside down.
        lastLimbcontroller.transform.localRotation = Quaternion.Euler(new Vector3(0, 0, initialRotation));

        // A factor of exactly 1 skips the loop. A factor of 0.5 halves each body's gravityScale.
        if(gravityScaleFactor != 1f)
        {
            Rigidbody2D[] rbs = lastLimbcontroller.GetComponentsInChildren<Rigidbody2D>();
            foreach (Rigidbody2D rb in rbs)
            {
                rb.gravityScale *= gravityScaleFactor;
            }
        }
    }
}

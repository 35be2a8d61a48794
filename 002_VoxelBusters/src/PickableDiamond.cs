/*
 * Implements a collectible diamond. On pickup it counts itself, plays a sound whose pitch rises
 * for quick successive pickups, flies toward the flyTarget while shrinking, then adds one life and
 * hides. pickingUp stops a second pickup from starting another flight.
 */
using System.Collections;
using UnityEngine;

public class PickableDiamond : Pickable
{
    private ParticleSystem idleParticleSystem;

    public AudioClip playOnPick;

    private bool pickingUp;

    protected override void Awake()
    {
        base.Awake();
        idleParticleSystem = GetComponentInChildren<ParticleSystem>();
    }

    private void OnBecameVisible()
    {
        idleParticleSystem.Play();
    }

    private void OnBecameInvisible()
    {
        idleParticleSystem.Stop();
    }

    protected override void Pickup()
    {
        base.Pickup();
        if(!pickingUp)
        {
            // Counted once per diamond picked up.
            PickableController.diamondsCollectedLastLife++;
            StartCoroutine(FlyToTarget());
        }
    }

    protected override void Deactivate()
    {
        base.Deactivate();
        idleParticleSystem.Stop();
        StopAllCoroutines();
    }

    IEnumerator FlyToTarget()
    {
        pickingUp = true;
        float pitch = 1f;
        // Pickups less than 1 s apart raise the pitch by 0.1 per streak step; for example, pickUps
        // of 2 gives pitch 1.2, and a longer gap resets the count to 0.
        if (Time.time - Pickable.lastPickUpTime < 1)
        {
            Pickable.pickUps++;
            pitch += Pickable.pickUps * 0.1f;
        }
        else
        {
            Pickable.pickUps = 0;
        }

        SoundController.instance.PlaySound(playOnPick, pitch, false, 1f);
        Pickable.lastPickUpTime = Time.time;

        var timer = 0f;
        while (true)
        {
            // The flyTarget position is converted as screen coordinates each frame, so the
            // destination follows the camera.
            var newPosition = Camera.main.ScreenToWorldPoint(pickableController.flyTarget.transform.position);
            transform.position = Vector3.Lerp(originalPosition, newPosition, timer * 2);
            transform.localScale = Vector3.Lerp(Vector3.one, Vector3.zero, timer * 2);
            // The timer rises at twice real time and the lerp uses timer × 2, so the flight lasts
            // about 0.25 s.
            timer += Time.deltaTime * 2;
            if (timer > 0.5f)
            {
                break;
            }
            yield return null;
        }

        // The life is added only once the flight has finished.
        LivesController.instance.AddAmount(1, true);
        pickingUp = false;
        Deactivate();
    }
}

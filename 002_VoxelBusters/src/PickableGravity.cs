/*
 * Acts as a pickup that sets the character's gravity direction from the sign of gravityScale,
 * plays a sound and hides itself. Activate restarts its idle particles.
 */
using UnityEngine;

public class PickableGravity : Pickable
{
    public AudioClip playOnPick;
    public float gravityScale = 1f;

    private ParticleSystem idleParticleSystem;
    
    protected override void Awake()
    {
        base.Awake();
        idleParticleSystem = GetComponentInChildren<ParticleSystem>();
    }

    protected override void Pickup()
    {
        // Only the sign matters: a positive value gives normal gravity, while zero or a negative
        // value flips it.
        WorldController.instance.character.GetComponent<LimbController>().SetGravity(gravityScale);
        SoundController.instance.PlaySound(playOnPick, 1f, false, 1f);
        base.Pickup();
        Deactivate();
    }

    public override void Activate()
    {
        base.Activate();
        idleParticleSystem.Play();
    }

    protected override void Deactivate()
    {
        StopAllCoroutines();
        transform.localScale = Vector3.zero;
        idleParticleSystem.Stop();
        base.Deactivate();
    }
}

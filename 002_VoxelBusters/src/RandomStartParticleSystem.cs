/*
 * Shows a pooled particle system from HazardParticleSystems over this object while it is visible
 * and stops it when hidden. The emission rate is scaled by the object's longer side only when the
 * system is first fetched.
 */
using UnityEngine;

public class RandomStartParticleSystem : MonoBehaviour
{
    private ParticleSystem lavaParticles;

    private void OnBecameVisible()
    {
        // Later appearances reuse the same system and only reposition it; the emission rate is not
        // recalculated.
        if(lavaParticles != null)
        {
            lavaParticles.Play();
            lavaParticles.transform.position = transform.position;
            lavaParticles.transform.localScale = transform.localScale;
            return;
        }
        else
        {
            lavaParticles = HazardParticleSystems.instance.GetParticleSystem();
            lavaParticles.transform.position = transform.position;
            lavaParticles.transform.localScale = transform.localScale;
        }

        var emissionRate = lavaParticles.emissionRate;
        if (transform.localScale.x > transform.localScale.y)
        {
            // For example, an x scale of four base block sizes doubles the rate; square blocks
            // keep the rate unchanged.
            emissionRate *= transform.localScale.x / JSONLevelGenerator.BASE_WORLD_BLOCK_SIZE / 2;
        }
        else if (transform.localScale.y > transform.localScale.x)
        {
            emissionRate *= transform.localScale.y / JSONLevelGenerator.BASE_WORLD_BLOCK_SIZE / 2;
        }
        lavaParticles.emissionRate = emissionRate;
        lavaParticles.Play();
    }

    private void OnBecameInvisible()
    {
        if (lavaParticles != null)
        {
            lavaParticles.Stop();
        }
    }
}

/*
 * Keeps a small pool of hazard particle systems built from the current JSON level's prefab. On
 * reset_world it destroys the old pool and instantiates the level's prefab once as a template. It
 * reads the template's start lifetime and emission rate, then clones it numberOfParticleSystems
 * times, parking each clone at (100, 100, 100). GetParticleSystem hands the pool out in turn and
 * re-randomises each system's lifetime and rate within 15% of the template. On stop_playing the
 * pool is destroyed and replaced by empty slots, so callers get null until the next reset.
 */
using System;
using UnityEngine;

public class HazardParticleSystems : MonoBehaviour {

    public static HazardParticleSystems instance;

    public ParticleSystem[] particleSystems;
    int particleSystemIndex = 0;

    public int numberOfParticleSystems = 5;

    float startLife;
    float emissionRate;

    void Awake() {
        instance = this;

        // The array is sized once from the inspector value; every later rebuild reuses
        // numberOfParticleSystems.
        particleSystems = new ParticleSystem[numberOfParticleSystems];
    }

    void Start() {
        // This uses the static EventDelegateCreator.instance, so it must already be set when Start
        // runs.
        EventDelegateCreator.instance.GetEventDelegate("reset_world").Register(ResetWorldCallback);
        EventDelegateCreator.instance.GetEventDelegate("stop_playing").Register(StopPlayingCallback);
    }

    public void ResetWorldCallback() {
        foreach (ParticleSystem item in particleSystems) {
            if (item != null) {
                Destroy(item.gameObject);
            }
        }

        int jsonIndex = JSONLevelGenerator.instance.currentJsonIndex;
        GameObject jsonPS = JSONLevelGenerator.instance.particleSystems[jsonIndex];

        // The level entry is a GameObject, so one copy is made to reach its ParticleSystem; it
        // serves only as a template and is destroyed after cloning.
        GameObject tempPSGO = Instantiate(jsonPS);
        ParticleSystem tempPS = tempPSGO.GetComponent<ParticleSystem>();

        startLife = tempPS.startLifetime;
        emissionRate = tempPS.emissionRate;

        for (int i = 0; i < numberOfParticleSystems; i++) {
            ParticleSystem ps = Instantiate(tempPS);
            ps.transform.position = Vector3.one * 100;

            SetParameters(ps);

            particleSystems[i] = ps;
        }

        Destroy(tempPSGO);
    }

    void SetParameters(ParticleSystem particleSystem) {
        // For example, a template lifetime of 2 gives a value between 1.7 and 2.3.
        particleSystem.startLifetime = UnityEngine.Random.Range(startLife * 0.85f, startLife * 1.15f);
        particleSystem.emissionRate = UnityEngine.Random.Range(emissionRate * 0.85f, emissionRate * 1.15f);
    }

    public void StopPlayingCallback() {
        foreach (ParticleSystem item in particleSystems) {
            if (item != null) {
                Destroy(item.gameObject);
            }
        }

        particleSystems = new ParticleSystem[numberOfParticleSystems];
    }

    public ParticleSystem GetParticleSystem() {
        ParticleSystem currentPS = particleSystems[particleSystemIndex];
        // The index wraps to zero after the last slot, so with five systems the sixth call returns
        // the first one again.
        particleSystemIndex++;

        if (particleSystemIndex >= particleSystems.Length) {
            particleSystemIndex = 0;
        }

        // Slots are null before the first reset_world and after stop_playing, and null is then
        // returned as is.
        if (currentPS != null) {
            SetParameters(currentPS);
        }

        return currentPS;
    }
}

/*
 * Drives a character built from child Limb objects: it applies input forces to them, handles their
 * hits, and runs death and lives. Awake gathers limbs and particle systems, starts the
 * TouchWatcher input coroutine and dispatches the spawn event. Limbs report back through HitBlock,
 * HitHazard and HitFinish. Die scatters the limbs and lowers the shared lives; WaitBeforeLoose
 * then waits 0.75 s, dispatches the die event, and reports the loss to GameController once no
 * lives remain. The static fields currentLimbController, lives, godMode and lastDeathPosition are
 * shared across controllers.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class LimbController : MonoBehaviour
{
    /// <summary>
    /// Points to whichever controller ran Awake last.
    /// </summary>
    public static LimbController currentLimbController;

    public Vector2 pressFlyForce = new Vector2(10f, 30f);
    public float maxForce = 1000;
    private float soundVelocityLimit = 5f;
    private float soundVelocityMaxVolume = 10f;
    private float hitSoundInterval = 0.15f;
    public bool keepPressedToFly;
    public bool horizontalGravityShift;
    public bool resetVelocityOnForce;
    public Transform startPosition;
    public AudioClip[] characterDeathSounds;
    public AudioClip[] characterHitSounds;

    private float lastHitSoundTime;
    private ParticleSystem hitParticles;
    private float hitParticlesVelocityLimit = 5f;
    private float lastVelocity;

    private ParticleSystem deathParticles;
    private ParticleSystem moveParticles;

    private IEnumerator controllerLoop;

    public static Vector3 lastDeathPosition;
    
    public static bool godMode;
    public static int lives;
    public bool preventPlayerLoose;

    /// <summary>
    /// Filled only in Awake, so LimbsLeft returns the count found at spawn.
    /// </summary>
    protected List<Limb> limbs = new List<Limb>();
    public bool firstActionDone { get; private set; }
    public bool isDead { get; protected set; }

    /// <summary>
    /// Fetched once and then shared by every controller.
    /// </summary>
    private static EventDelegate limbcontrollerSpawnEventDelegate;
    private static EventDelegate limbcontrollerDieEventDelegate;

    private int gravitySign = 1;

    private float spawnTime;
    public float graceTime;

    public bool lastWasSuicide { get; private set; }

    protected virtual void Awake()
    {
        currentLimbController = this;

        var limbList = GetComponentsInChildren<Limb>();
        foreach (Limb currentLimb in limbList)
        {
            limbs.Add(currentLimb);
        }

        // Children with MoveParticles and HitParticles are required here; DeathExplosion is
        // optional.
        moveParticles = GetComponentInChildren<MoveParticles>().GetComponent<ParticleSystem>();

        hitParticles = GetComponentInChildren<HitParticles>().GetComponent<ParticleSystem>();

        var deathEx = GetComponentInChildren<DeathExplosion>();
        if(deathEx != null)
        {
            deathParticles = deathEx.GetComponent<ParticleSystem>();
        }

        controllerLoop = TouchWatcher();
        StartCoroutine(controllerLoop);

        // Each new controller resets the shared lives to 1.
        lives = 1;

        if (limbcontrollerSpawnEventDelegate == null)
        {
            limbcontrollerSpawnEventDelegate = EventDelegateCreator.instance.GetEventDelegate("limbcontroller_spawn");
            limbcontrollerDieEventDelegate = EventDelegateCreator.instance.GetEventDelegate("limbcontroller_die");
        }
        limbcontrollerSpawnEventDelegate.DispatchEvent(false);
        // Starts the grace window that Die checks.
        spawnTime = Time.time;
    }

    public virtual void HitHazard(Limb hitLimb, WorldBlock worldBlock, Vector3 collisionPoint)
    {
        // godMode blocks hazard deaths, while Die still lets a suicide through.
        if (isDead || godMode) return;
        Die(false);
    }

    public virtual void HitFinish()
    {
        if (isDead) return;
        FindObjectOfType<GameController>().CompleteLevel();
    }

    public virtual void HitBlock(Vector2 relativeVelocity, Vector3 collisionPoint)
    {
        if (isDead) return;
        
        if (relativeVelocity.magnitude > hitParticlesVelocityLimit)
        {
            hitParticles.transform.localPosition = collisionPoint;

            // For example, a speed of 12 gives size 0.4; a speed of 18 or more clamps to 0.6.
            var particleSize = Mathf.Clamp(relativeVelocity.magnitude / 30, 0f, 0.6f);
            hitParticles.startSize = particleSize;

            if (!hitParticles.isPlaying)
            {
                hitParticles.Play();
            }
        }

        // Particles are not throttled, but sounds are limited to one per 0.15 s; the timestamp
        // updates even when the hit is too soft to play a sound.
        if (Time.time - lastHitSoundTime < hitSoundInterval) return;
        
        lastHitSoundTime = Time.time;
        if (relativeVelocity.magnitude > soundVelocityLimit)
        {
            // For example, a speed of 10 gives (10 - 5) / 10 = 0.5; a speed of 15 or more gives
            // full volume.
            var newVolume = (relativeVelocity.magnitude - soundVelocityLimit) / soundVelocityMaxVolume;
            if (newVolume > 1)
            {
                newVolume = 1f;
            }
            else if (newVolume < 0)
            {
                newVolume = 0;
            }
            int randHitSound = Random.Range(0, characterHitSounds.Length);
            SoundController.instance.PlaySound(characterHitSounds[randHitSound], 1f, false, newVolume);
        }
    }

    public virtual void Die(bool suicided)
    {
        if (isDead || (godMode && !suicided))
        {
            return;
        }

        // if grace have not passed
        if (Time.time - spawnTime <= graceTime)
        {
            return;
        }

        // Reached only after the grace time; a death during grace leaves isDead false, so a later
        // hit can still kill.
        lastWasSuicide = suicided;
        isDead = true;

        // isDead and lastWasSuicide are already set if this returns early.
        if(transform == null)
        {
            return;
        }

        int randDeathSound = Random.Range(0, characterDeathSounds.Length);
        SoundController.instance.PlaySound(characterDeathSounds[randDeathSound], 1f, false, 1f);

        // Stored statically and in local space, so it remains readable after this controller is
        // gone.
        lastDeathPosition = transform.localPosition;

        if (deathParticles != null)
        {
            deathParticles.Play();
        }

        var layer = LayerMask.NameToLayer("Dead Player");
        // Each limb loses its joints, stops reporting collisions, moves to the Dead Player layer
        // and receives a random impulse of up to 200 on each axis.
        foreach (var limb in limbs)
        {
            limb.DisconnectAllJoints();
            limb.Deactivate();
            limb.gameObject.layer = layer;
            var explosionForce = new Vector3(Random.Range(-200, 200), Random.Range(-200, 200), 0);
            limb.AddForce(explosionForce);
        }

        lives--;

        // A suicide drops lives to 0 whatever they were, so the loss path below always follows.
        if (suicided)
        {
            lives = 0;
        }

        // With lives left, the camera is told to follow each other controller found, so when there
        // are several, the last call decides.
        if (lives > 0)
        {
            var limbControllerList = FindObjectsOfType<LimbController>();
            foreach (LimbController curLimbController in limbControllerList)
            {
                if (curLimbController.Equals(this))
                {
                    continue;
                }

                FindObjectOfType<CameraFollow>().StartFollowing(curLimbController.transform);
            }
        }

        StartCoroutine(WaitBeforeLoose(suicided));
    }

    IEnumerator WaitBeforeLoose(bool suicided)
    {
        // Input stops at once; the particle components are stopped now and destroyed after the
        // delay.
        StopCoroutine(controllerLoop);
        moveParticles.Stop();
        hitParticles.Stop();

        yield return new WaitForSeconds(0.75f);

        Destroy(moveParticles);
        Destroy(hitParticles);

        limbcontrollerDieEventDelegate.DispatchEvent(false);

        // preventPlayerLoose holds back the loss except after a suicide, and the loss is reported
        // only when lives have run out.
        if (suicided || !preventPlayerLoose)
        {
            if (lives <= 0)
            {
                GameController.instance.PlayerLoose(suicided);
            }
        }
    }

    IEnumerator TouchWatcher()
    {
        // Computed once when the coroutine starts, using integer division.
        float screenWidthHalf = Screen.width / 2;
        while (true)
        {
            // After this one-frame wait the loop goes on to the input checks; AddForceAllLimbs
            // itself ignores forces until the game has started.
            if(!GameController.instance.IsGameStarted())
            {
                yield return null;
            }
            if (keepPressedToFly)
            {
                if (Input.GetMouseButton(0))
                {
                    if (!firstActionDone)
                    {
                        firstActionDone = true;
                        DoneFirstAction();
                    }

                    var force = pressFlyForce;
                    // Runs from 0 at the screen centre to 1 at either edge; for example, with
                    // half-width 500 and the mouse at x 800, the ratio is 0.6.
                    var ratioFromMiddle = (Mathf.Abs(Input.mousePosition.x - screenWidthHalf) / screenWidthHalf);
                    // In shift mode the vertical part scales with the ratio and presses on the
                    // right push down; otherwise the horizontal part scales and presses on the
                    // left push left. For example, force (10, 30) at ratio 0.6 on the right gives
                    // (6, 30 × gravitySign).
                    if(horizontalGravityShift)
                    {
                        force.y *= ratioFromMiddle;
                        force.x *= gravitySign;
                        if (Input.mousePosition.x > screenWidthHalf)
                        {
                            force.y *= -1;
                        }
                    }
                    else
                    {
                        force.x *= ratioFromMiddle;
                        force.y *= gravitySign;
                        if (Input.mousePosition.x < screenWidthHalf)
                        {
                            force.x *= -1;
                        }
                    }

                    // Multiplying by deltaTime × 60 keeps the force per second close to what it is
                    // at 60 fps, where the factor is 1.
                    AddForceAllLimbs(force * Time.deltaTime * 60);
                    yield return null;
                }
                else
                {
                    // Releasing the press turns off move emission; AddForceAllLimbs turns it back
                    // on.
                    moveParticles.enableEmission = false;
                }
            }

            yield return null;
        }
    }
    
    public void AddForceAllLimbs(Vector3 addForce)
    {
        if(!GameController.instance.IsGameStarted())
        {
            return;
        }
        
        // The force is shared among the limb count plus one, then capped per limb at maxForce; for
        // example, three limbs and (10, 30) give each limb (2.5, 7.5).
        var finalForce = addForce / (limbs.Count + 1);
        finalForce = Vector3.ClampMagnitude(finalForce, maxForce);
        foreach (var limb in limbs)
        {
            limb.AddForce(finalForce, resetVelocityOnForce);
            moveParticles.enableEmission = true;
        }
    }

    public void DoneFirstAction()
    {
        foreach (var limb in limbs)
        {
            limb.SetActive(true);
        }

        // The first press also unfreezes the limbs and starts the level countdown.
        FindObjectOfType<LevelTimer>().StartCountdown(false, false);
    }

    public void SetGravity(float gravityScale)
    {
        foreach (var limb in limbs)
        {
            // Only the sign of gravityScale is taken over each limb's own size, zero counting as
            // -1; so does gravitySign.
            limb.rb.gravityScale = Mathf.Abs(limb.rb.gravityScale) * (gravityScale > 0 ? 1 : -1);
        }

        if (gravityScale > 0)
        {
            gravitySign = 1;
        }
        else
        {
            gravitySign = -1;
        }
    }

    /// <summary>
    /// Returns the count taken in Awake, which includes dead limbs.
    /// </summary>
    public int LimbsLeft()
    {
        return limbs.Count;
    }
}

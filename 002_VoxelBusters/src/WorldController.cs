/*
 * Runs the play world's lifecycle. ResetWorld can clear and rebuild the selected level; a
 * coroutine then waits for JSONLevelGenerator to finish, resets the level and spawns the character
 * for the camera to follow, setting levelReady and worldStarted. On end_game the living character
 * becomes a ragdoll, and its kept pieces join characterBodyParts, capped at maxCharacterBodyParts.
 * On stop_playing the world also clears the tiles and restores the default background.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class WorldController : MonoBehaviour
{
    private LevelController levelController;
    private CharactersController charactersController;
    private CameraFollow cameraFollow;
    public bool levelReady;
    private bool worldStarted;
    public static WorldController instance;
    public Sprite defaultBackground;
    /// <summary>
    /// Ragdoll pieces left from earlier deaths, oldest first.
    /// </summary>
    private List<GameObject> characterBodyParts = new List<GameObject>();
        public int maxCharacterBodyParts = 5;

        // Ragdoll character
        public GameObject character { get; private set; }

        private EventDelegate resetWorldEventDelegate;

        private void Awake()
        {
            instance = this;

            levelController = FindObjectOfType<LevelController>();
            charactersController = FindObjectOfType<CharactersController>();
            cameraFollow = FindObjectOfType<CameraFollow>();

            // The creator is found directly because its Awake, which sets instance, may not have
            // run yet.
            EventDelegateCreator eventDelegateCreator = FindObjectOfType<EventDelegateCreator>();
            eventDelegateCreator.GetEventDelegate("end_game").Register(GameEndCallback, -1);
            eventDelegateCreator.GetEventDelegate("stop_playing").Register(StopPlayingCallback, -1);
            resetWorldEventDelegate = eventDelegateCreator.GetEventDelegate("reset_world");

            // Background image
            BackgroundImage.instance.SetImage(defaultBackground);
        }

        /// <summary>
        /// StopAllCoroutines ends WaitBodySleep loops from earlier deaths and any pending
        /// WaitCreateLevel before DeactivateCharacter starts new ones.
        /// </summary>
        public void GameEndCallback()
        {
            // Stop all coroutines
            StopAllCoroutines();

            DeactivateCharacter();

			// Clear character body parts
			while (characterBodyParts.Count > maxCharacterBodyParts) {
				// Trimming counts the parts just added and removes the oldest first. With 9 kept
				// parts and a cap of 5, the four oldest are destroyed, which can include pieces of
				// the body that just fell.
				GameObject.Destroy(characterBodyParts[0]);
				characterBodyParts.RemoveAt(0);
			}

            worldStarted = false;
        }

        private void StopPlayingCallback()
        {
            GameEndCallback();
            ClearWorld();
            BackgroundImage.instance.SetImage(defaultBackground);
        }

        public void ResetWorld(bool createNewWorld)
        {
            levelReady = false;

            // With false, the existing tiles stay and only the level state and player are reset.
            if (createNewWorld)
            {
                Debug.Log("Resetting world");
                ClearWorld();
            }

            cameraFollow.StopFollowing();

            LevelObject levelObject = levelController.GetSelectedLevelObject();

            if (createNewWorld)
            {
                Debug.Log("Creating level");
                // Create the level again
                levelObject.CreateLevel();
            }

            // Override possible custom set background
            BackgroundImage.instance.SetImage(JSONLevelGenerator.instance.tilemap.backgroundSprite);

            // The background comes from the tilemap chosen by the last GenerateLevel. If
            // generation has already finished, StartCoroutine runs WaitCreateLevel to the end
            // right here, so the player spawns before reset_world listeners run.
            StartCoroutine(WaitCreateLevel());

            resetWorldEventDelegate.DispatchEvent(false, null);
        }

        /// <summary>
        /// Polls once per frame until the generator clears creatingLevel, then resets the level and
        /// spawns the player.
        /// </summary>
        private IEnumerator WaitCreateLevel()
        {
            JSONLevelGenerator generator = FindObjectOfType<JSONLevelGenerator>();

            // Wait for the level to be created
            while (generator.creatingLevel)
            {
                yield return null;
            }

            LevelObject levelObject = levelController.GetSelectedLevelObject();
            levelObject.ResetLevel();

            SpawnPlayer();

            levelReady = true;
            worldStarted = true;
        }

        /// <summary>
        /// Each call instantiates a new character without removing an earlier one. The override
        /// position is used only when the flag is true.
        /// </summary>
        public void SpawnPlayer(bool useStartPositionOverride = false, UnityEngine.Vector3 startPositionOverride = new UnityEngine.Vector3())
        {
			LevelObject levelObject = levelController.GetSelectedLevelObject();

            GameObject characterObject = charactersController.GetCurrentCharacter();
            
			Vector3 spawnPosition = Vector3.zero;

			if (useStartPositionOverride)
			{
				spawnPosition = startPositionOverride;
			}
			else
			{
				spawnPosition = levelObject.GetStartPosition().position;
			}

			// Offset so that character does not spawn on ground
			spawnPosition.y += 0.2f;

            character = Instantiate(characterObject, spawnPosition, Quaternion.identity);
            character.transform.SetParent(levelObject.GetLevelContainer().transform);

            cameraFollow.StartFollowing(character.transform);
        }

        public void ClearWorld()
        {
            cameraFollow.StopFollowing();

            // Destroy tile container
            if (JSONLevelGenerator.instance.tileContainer != null)
            {
                // Destroy takes effect at the end of the frame.
                Destroy(JSONLevelGenerator.instance.tileContainer);
            }
        }

        private void DeactivateCharacter()
        {
            // Every LimbController in the scene is processed, and character ends up pointing at
            // the last one found.
            LimbController[] limbControllers = FindObjectsOfType<LimbController>();
            foreach (LimbController limbController in limbControllers)
            {
                character = limbController.gameObject;
                // Deactivate controller
                Destroy(character.GetComponent<LimbController>());

                // Enable ragdoll behaviour
                int counter = 0;
                Rigidbody2D[] rigidbodies2D = character.GetComponentsInChildren<Rigidbody2D>();
                Transform levelContainer = levelController.GetSelectedLevelObject().GetLevelContainer().transform;

                foreach (Rigidbody2D rb in rigidbodies2D)
                {
                    counter++;
                    // Keep the first four parts, randomly remove most of the rest
                    if (counter > 4 && Random.Range(0, 10) < 7) {
                        Destroy(rb.gameObject);
                    } else {
                        rb.sleepMode = RigidbodySleepMode2D.StartAwake;
                        characterBodyParts.Add(rb.gameObject);
                        // Kept parts move under the level container and into characterBodyParts,
                        // so GameEndCallback caps them.
                        rb.gameObject.transform.SetParent(levelContainer);
                    }
                }

                // Destroy limbs
                Limb[] limbs = character.GetComponentsInChildren<Limb>();
                foreach (Limb limb in limbs)
                {
                    Destroy(limb);
                }

                // Disable physic joints
                HingeJoint2D[] joints = character.GetComponentsInChildren<HingeJoint2D>();
                foreach (HingeJoint2D j in joints)
                {
                    j.enabled = false;
                }

                // Wait character to fall asleep and set rigidbodies to CD none and interpolate none
                StartCoroutine(WaitBodySleep(rigidbodies2D));
            }
        }

        // Wait character to fall asleep and set rigidbodies to CD none and interpolate none
        private IEnumerator WaitBodySleep(Rigidbody2D[] rbs)
        {
            while (true)
            {
                // The first rigidbody still there decides when the whole body counts as asleep.
                Rigidbody2D first = System.Array.Find(rbs, rb => rb != null);
                // The loop also ends when every rigidbody has been destroyed; destroyed entries
                // are skipped.
                if (first == null || !first.IsAwake())
                {
                    foreach (Rigidbody2D rb in rbs)
                    {
                        if (rb == null)
                        {
                            continue;
                        }

                        rb.interpolation = RigidbodyInterpolation2D.None;
                        rb.collisionDetectionMode = CollisionDetectionMode2D.Discrete;
                    }
                    break;
                }
                yield return null;
            }
        }

        public GameObject GetCharacter()
        {
            return character;
        }

        public void KillPlayer()
        {
            // Needs the character to still carry its LimbController, which DeactivateCharacter
            // destroys.
            character.GetComponent<LimbController>().Die(true);
        }

        public bool WorldStarted() {
            return this.worldStarted;
        }
}

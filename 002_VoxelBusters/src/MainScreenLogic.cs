/*
 * Sets each level-select button on the main screen to a playable or locked state. Awake stores
 * this instance in the static field and collects the buttons once, inactive ones included.
 * EnableCallback updates the buttons at once if the base class has started. Otherwise a coroutine
 * polls each frame and calls EnableCallback again. A level is playable when it is completed, when
 * it is the first level, when levels are forced on, or when the previous level is completed.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class MainScreenLogic : ScreenLogic
{
    public static MainScreenLogic instance;
    public GameObject levelObjectButtonsContainer;
    public Animation heartBounceAnimation;
    private LevelObject currentLevelObject;
    public bool forceEnableLevels = false;
    public LevelObjectButton[] levelObjectButtons { get; private set; }

    protected override void Awake()
    {
        base.Awake();
        instance = this;
        levelObjectButtons = levelObjectButtonsContainer.GetComponentsInChildren<LevelObjectButton>(true);
    }

    public override void EnableCallback()
    {
        Debug.Log("Main screen enable!");
        if (started) {
            UpdateLevelButtons();
        } else {
            StartCoroutine(WaitStart());
        }
    }

    private IEnumerator WaitStart()
    {
        while (!started) {
            yield return null;
        }
        // Now that started is true, this call takes the update branch.
        EnableCallback();
    }

    public void UpdateLevelButtons()
    {
        Debug.Log("Updating level select items");
        foreach (LevelObjectButton button in levelObjectButtons) {
            UpdateSingleLevelButton(button);
        }
    }

    public void UpdateSingleLevelButton(LevelObjectButton levelObjectButton)
    {
        var levelObject = levelObjectButton.levelObject;
        var index = levelObject.levelIndex;
        if (levelObject.IsLevelCompleted() || index == 0 || forceEnableLevels) {
            levelObjectButton.ShowPlayButton();
        } else if (!levelObject.IsLevelCompleted()) {
            // index is at least 1 here, because index 0 was handled by the first branch.
            var previousLevelObject = LevelController.instance.levelObjects[index - 1];
            if (previousLevelObject.IsLevelCompleted()) {
                levelObjectButton.ShowPlayButton();
            } else {
                float attempts = previousLevelObject.GetAttempts();
                // The locked button gets true only when the current, uncompleted previous level
                // has more than 3 attempts: 4 attempts gives true, 3 gives false.
                if (attempts > 3 && LevelController.instance.GetCurrentLevelObject() == previousLevelObject && !previousLevelObject.IsLevelCompleted()) {
                    levelObjectButton.ShowLockedButton(true);
                } else {
                    levelObjectButton.ShowLockedButton(false);
                }
            }
        }
    }

    /// <summary>
    /// Only sets the flag; the buttons change on the next UpdateLevelButtons.
    /// </summary>
    public void SetForceEnableLevels()
    {
        forceEnableLevels = true;
    }
}

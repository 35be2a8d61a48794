/*
 * Tracks one level's saved progress and its per-round results. Awake creates LevelMeter components
 * keyed by levelIndex for completion percent, best percent and best time. Start loads the
 * completed and played-before flags from SaveGame and creates the attempts meter. On a win or a
 * loss, SetLevelMeters measures how far the character got, from the start block or from the last
 * milestone, and turns that into a percent of MilestoneBlock.totalDistance, raising best values as
 * it goes. CreateLevel rebuilds the level through JSONLevelGenerator, and a coroutine waits for
 * generation to finish before it locates the start block.
 */
using System.Collections;
using UnityEngine;

public class LevelObject : MonoBehaviour
{
    public int levelIndex;
    [HideInInspector] public bool usesJSON;

    private GameObject levelContainer;
    private Transform startPosition;
    public LevelObject nextLevelObject;

    private LevelMeter completePercent;
    private LevelMeter completePercentBest;
    private bool isBestCompletePercent;
    private bool levelJustCompleted;

    private LevelTimer levelTimer;
    private LevelMeter levelTimeBest;
    private bool isLevelTimeBest;

    private LevelMeter attempts;

    private bool levelCompleted;
    private bool playedBefore;

    private MilestoneBlock currentMilestone;

    private string saveKey;

    private void Awake()
    {
        // Meter names start with levelIndex as it stands at Awake, so each level keeps its own
        // saved values.
        completePercent = LevelMeter.CreateComponent(gameObject, levelIndex + "_completePercent", 0);
        completePercentBest = LevelMeter.CreateComponent(gameObject, levelIndex + "_completePercentBest", 0);

        levelTimer = FindObjectOfType<LevelTimer>();
        // A default of -1 marks that no best time exists yet; SetLevelMeters checks for it.
        levelTimeBest = LevelMeter.CreateComponent(gameObject, levelIndex + "_levelTimeBest", -1);
    }

    public void Start()
    {
        if (SaveGame.instance.LoadKeyValueInt(levelIndex + "_completed", 0) == 1)
        {
            levelCompleted = true;
        }
        if (SaveGame.instance.LoadKeyValueInt(levelIndex + "_playedBefore", 0) == 1)
        {
            playedBefore = true;
        }

        // Created in Start rather than Awake, so the attempt methods work only after Start has
        // run.
        attempts = LevelMeter.CreateComponent(gameObject, levelIndex + "_attempts", 0);
    }

    public void PlayerLoose()
    {
        SetLevelMeters(false);
    }

    public void PlayerWin()
    {
        // Completion is set first because it raises levelJustCompleted, which lets SetLevelMeters
        // report 100 instead of capping at 99; the percent is then forced to 100 anyway.
        SetLevelCompleted(true);
        SetLevelMeters(true);

        SetAttempts(0);
        SetCompletePercent(100);
    }

    public void SetLevelCompleted(bool isCompleted)
    {
        levelCompleted = isCompleted;
        // Stays true until ResetRoundLevelMeters clears it.
        levelJustCompleted = true;
        Debug.Log("Setting level completed: " + this + " " + isCompleted);
        if (isCompleted)
        {
            SaveGame.instance.SetKeyValue(levelIndex + "_completed", 1);
        }
        else
        {
            SaveGame.instance.SetKeyValue(levelIndex + "_completed", 0);
        }
    }

    public void SetLevelPurchased()
    {
        // A purchased level is saved as completed and also raises levelJustCompleted.
        SetLevelCompleted(true);
    }

    public bool IsLevelCompleted()
    {
        return levelCompleted;
    }

    public bool IsPlayedBefore()
    {
        return playedBefore;
    }

    public void SetLevelMeters(bool playerWon)
    {
        if (playerWon)
        {
            var roundTime = GetLevelTime();
            Debug.Log("Best time: " + GetLevelTimeBest() + " - Current time: " + roundTime);
            isLevelTimeBest = false;
            var levelTimeBest = GetLevelTimeBest();
            // With the stored -1, the first win always becomes the best; after that, only a lower
            // time replaces it.
            if(levelTimeBest == -1 || roundTime < levelTimeBest)
            {
                Debug.Log("Setting best time!");
                isLevelTimeBest = true;
                SetLevelTimeBest(roundTime);
            }
        }

        var travelled = 0f;
        var charPos = WorldController.instance.GetCharacter().transform.position;
        // Without a milestone, progress is the straight-line distance from the start block, so
        // UpdateStartPosition must have found one.
        if (currentMilestone == null)
        {
            travelled = Vector3.Distance(startPosition.position, charPos);
        }
        else
        {
            // With a milestone, progress is its stored distance from the start plus the
            // straight-line distance from it to the character.
            travelled = currentMilestone.GetDistanceFromStart();
            travelled += Vector3.Distance(currentMilestone.transform.position, charPos);
        }

        Debug.Log("Travelled: " + travelled + " - Total: " + MilestoneBlock.totalDistance + " - Milestone: " + currentMilestone);

        // For example, travelling 45.2 of a total of 100 gives 45.2, which rounds up to 46.
        var roundCompletePercent = Mathf.CeilToInt(travelled / MilestoneBlock.totalDistance * 100);
        // A run that reaches or passes the total without a completion is held at 99, so only a
        // finished level shows 100.
        if (roundCompletePercent >= 100)
        {
            if (levelJustCompleted)
            {
                roundCompletePercent = 100;
            }
            else
            {
                roundCompletePercent = 99;
            }
        }

        isBestCompletePercent = false;
        // The comparison is made before SetCompletePercent raises the best; afterwards the two
        // values would be equal.
        if (roundCompletePercent > GetCompletePercentBest())
        {
            isBestCompletePercent = true;
        }
        SetCompletePercent(roundCompletePercent);
    }

    public void ResetRoundLevelMeters()
    {
        levelJustCompleted = false;
        // Resetting to 0 leaves the best untouched, because SetCompletePercent only ever raises
        // it.
        SetCompletePercent(0);
        currentMilestone = null;
    }

    public void UpdateStartPosition()
    {
        // The first START block found is used; if there is none, the previous startPosition is
        // kept and an error is logged.
        var allTerminalBlocks = levelContainer.GetComponentsInChildren<TerminalBlock>();
        foreach (TerminalBlock terminalBlock in allTerminalBlocks)
        {
            if (terminalBlock.blockType == TerminalBlock.TerminalType.START)
            {
                startPosition = terminalBlock.transform;
                return;
            }
        }

        Debug.LogError("Could not find start position block " + this);
    }

    public Transform GetStartPosition()
    {
        return startPosition;
    }

    public void DestroyLevel()
    {
        Destroy(levelContainer);
    }

    public void CreateLevel()
    {
        // The old container is destroyed before the generator builds the new one.
        DestroyLevel();

        var jsonLevelGenerator = FindObjectOfType<JSONLevelGenerator>();
        // The generator receives this object's sibling index, not levelIndex.
        jsonLevelGenerator.GenerateLevel(transform.GetSiblingIndex());
        // The container is taken straight away, while the start position lookup waits in the
        // coroutine until generation is done.
        levelContainer = jsonLevelGenerator.GetTileContainer();

        StartCoroutine(WaitCreateLevel());
    }

    IEnumerator WaitCreateLevel()
    {
        var generator = FindObjectOfType<JSONLevelGenerator>();
        // Polls once per frame until the generator clears creatingLevel.
        while (generator.creatingLevel)
        {
            yield return null;
        }

        // Clears any milestone that belonged to the previous build.
        currentMilestone = null;
        UpdateStartPosition();
    }

    public void ResetLevel()
    {
        ResetRoundLevelMeters();
    }

    public GameObject GetLevelContainer()
    {
        return levelContainer;
    }

    public void SetMilestone(MilestoneBlock milestone)
    {
        currentMilestone = milestone;
    }

    public float GetAttempts()
    {
        return attempts.GetAmount();
    }

    public void SetAttempts(float newAmount)
    {
        attempts.SetAmount(newAmount, true);
    }

    public void AddAttempts(int amount)
    {
        attempts.AddAmount(amount, true);
    }

    public float GetCompletePercent()
    {
        return completePercent.GetAmount();
    }

    public void SetCompletePercent(float newAmount)
    {
        completePercent.SetAmount(newAmount, true);
        // The best value only rises; a lower value leaves it as it is.
        if (newAmount > completePercentBest.GetAmount())
        {
            SetCompletePercentBest(newAmount);
        }
    }

    public float GetCompletePercentBest()
    {
        return completePercentBest.GetAmount();
    }

    public void SetCompletePercentBest(float newAmount)
    {
        completePercentBest.SetAmount(newAmount, true);
    }

    public bool IsBestCompletePercent()
    {
        return isBestCompletePercent;
    }

    public float GetLevelTime()
    {
        return levelTimer.GetCountdownLeft(true);
    }

    public float GetLevelTimeBest()
    {
        return levelTimeBest.GetAmount();
    }

    public void SetLevelTimeBest(float newAmount)
    {
        levelTimeBest.SetAmount(newAmount, true);
    }

    public bool IsLevelTimeBest()
    {
        return isLevelTimeBest;
    }
}

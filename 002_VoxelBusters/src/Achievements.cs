/*
 * Turns game events into achievement reports. In Start it subscribes to the player_loose,
 * player_win, freeze_block and buy_character events and loads the saved death and freeze counters.
 * Each callback checks its own condition and calls ReportAchievementProgress with a progress of
 * 100. The counters are written back to SaveGame on every increment.
 */
using UnityEngine;

public class Achievements : MonoBehaviour
{

    private GameServicesController gameServicesController;
    private LevelController levelController;

    private int deaths;
    private int freezes;

    /// <summary>
    /// The controllers are looked up here so they already exist before Start registers callbacks
    /// that use them.
    /// </summary>
    void Awake()
    {
        gameServicesController = FindObjectOfType<GameServicesController>();
        levelController = FindObjectOfType<LevelController>();
    }

    // Use this for initialization
    void Start()
    {
        // Registration happens in Start, after every scene object's Awake has run, so
        // EventDelegateCreator.instance has already been set.
        EventDelegateCreator.instance.GetEventDelegate("player_loose").Register(PlayerLooseCallback);
        EventDelegateCreator.instance.GetEventDelegate("player_win").Register(PlayerWinCallback);
        EventDelegateCreator.instance.GetEventDelegate("freeze_block").Register(FreezeBlockCallback);
        EventDelegateCreator.instance.GetEventDelegate("buy_character").Register(BuyCharacterCallback);


        deaths = SaveGame.instance.LoadKeyValueInt("achievement_deaths", 0);
        freezes = SaveGame.instance.LoadKeyValueInt("achievement_freezes", 0);
    }

    public void PlayerWinCallback()
    {
        LevelObject levelObject = levelController.GetSelectedLevelObject();
        if (levelObject.levelIndex == 0)
        {
            gameServicesController.ReportAchievementProgress("achievementBabySteps", 100);
        }

        // The time check is nested, so it is only reached once at least 9 levels are complete.
        if (LevelController.instance.totalLevelsCompleted >= 9)
        {
            gameServicesController.ReportAchievementProgress("achievementEverythingClear", 100);
            // 7 minutes
            if (LevelController.instance.totalCompletedTime <= 420)
            {
                gameServicesController.ReportAchievementProgress("achievementLuckyNumber7", 100);
            }
        }

        if (LimbController.currentLimbController.LimbsLeft() == 2)
        {
            gameServicesController.ReportAchievementProgress("achievementWannaPieceOfMe", 100);
        }
    }

    public void PlayerLooseCallback()
    {
        deaths++;
        SaveGame.instance.SetKeyValue("achievement_deaths", deaths);

        // Only the highest tier reached is reported for each death, and it is reported again on
        // every later death. At 5200 deaths the 5000 branch runs and the 500 branch does not.
        if (deaths >= 50000)
        {
            gameServicesController.ReportAchievementProgress("achievement50000Deaths", 100);
        }
        else if (deaths >= 5000)
        {
            gameServicesController.ReportAchievementProgress("achievement5000Deaths", 100);
        }
        else if (deaths >= 500)
        {
            gameServicesController.ReportAchievementProgress("achievement500Deaths", 100);
        }
    }

    public void FreezeBlockCallback()
    {
        freezes++;
        SaveGame.instance.SetKeyValue("achievement_freezes", freezes);
        if (freezes >= 100)
        {
            gameServicesController.ReportAchievementProgress("achievement100Frozen", 100);
        }
    }

    public void BuyCharacterCallback()
    {
        // This uses equality, not a threshold, so a report fires only on a purchase callback where
        // the total is exactly 10 or 20. At 11 nothing is reported.
        if (GameCharacter.charactersBoughtTotal == 10)
        {
            gameServicesController.ReportAchievementProgress("achievement10Characters", 100);
        }
        else if (GameCharacter.charactersBoughtTotal == 20)
        {
            gameServicesController.ReportAchievementProgress("achievement20Characters", 100);
        }
    }
}

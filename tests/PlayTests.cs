using System;
using System.IO;
using System.Linq;
using Host;
using UnityEngine;
using Xunit;

// J2 (playing a level end to end), J3 (level locks and buying past a stuck level) and J4 (pickups), through the host's
// scene and typed commands; then the rules they rest on: the progress percent, the best time and the unlock rule.
public class PlayTests : GameDataTest
{
    static string Run(string line) => Commands.Run(line);
    static LevelObject Level(int i) => LevelController.instance.levelObjects[i];
    static GameObject Character => WorldController.instance.character;

    /// <summary>Runs frames until the condition holds (at most 20 s of game time).</summary>
    new static void Until(Func<bool> done)
    {
        for (int i = 0; i < 600 && !done(); i++) Engine.Frame();
        Assert.True(done());
    }

    static bool Shown(string name) => Engine.SceneObjects().Any(g => g.name == name && g.activeInHierarchy);

    /// <summary>Starts the game, waits for the menu, opens the first level and waits until its fade has cleared.</summary>
    static void PlayFirstLevel()
    {
        Scene.Start();
        Scene.Settle();
        Run("click Level1 Play");
        Until(() => GameController.instance.IsGameStarted());
    }

    [Fact]
    public void J2_PlayALevel()
    {
        PlayFirstLevel();
        var level = Level(0);
        var timer = UnityEngine.Object.FindObjectOfType<LevelTimer>();
        Assert.True(Vector3.Distance(new Vector3(2.56f, -3.64f, 0), Character.transform.position) < 0.01f);
        Assert.Contains("screen GameScreen (current)", Show());
        Run("wait 0.5");
        Assert.False(timer.IsCountdownStarted());

        // Fly right and let go: the character lands short of the lava and stays there (it does not slide on). A short hop
        // past the first milestone, over the lava: it dies there and the revive question opens; declining it shows the
        // loss, with the progress past the milestone saved under the level's keys.
        var milestone = UnityEngine.Object.FindObjectsOfType<MilestoneBlock>().OrderBy(m => m.transform.position.x).First();
        int milestonePercent = Mathf.CeilToInt(milestone.GetDistanceFromStart() / MilestoneBlock.totalDistance * 100);
        Run("touch 1920 100");
        Assert.True(timer.IsCountdownStarted());
        Run("wait 0.3");
        Run("release");
        Run("wait 2");
        Assert.InRange(Character.transform.position.x, 5, 7.04f);
        Assert.False(Character.GetComponent<LimbController>().isDead);
        Run("touch 1920 100");
        Run("wait 0.2");
        Run("release");
        Until(() => Character.GetComponent<LimbController>().isDead);
        Assert.InRange(Character.transform.position.x, 7.04f, 9.6f);
        Until(() => Shown("NoButton"));
        Run("click NoButton");
        string loss = Show();
        Assert.Contains("Level Number: Level 1", loss);
        float percent = level.GetCompletePercent();
        Assert.InRange(percent, milestonePercent, 99);
        Assert.Contains("Complete: " + percent + "%", loss);
        Assert.Contains("Record!", loss);
        Assert.Equal(percent, SaveGame.instance.LoadKeyValueFloat("0_completePercentBest"));
        Assert.False(level.IsLevelCompleted());

        // Restart, then give up (after the spawn's grace time) before the first touch: the character stays at the start.
        Run("click RestartButton");
        Assert.Contains("GiveUpButton", Show());
        Run("wait 2.1");
        Assert.True(milestone); // the restart keeps the level's tiles
        Run("click GiveUpButton");
        Run("wait 1");
        Assert.Contains("Complete: 2%", Show());

        // Restart and fly to the finish: the win shows the time, the level is completed with its best time saved.
        Run("click RestartButton");
        Run("touch 1920 100");
        Until(() => !GameController.instance.IsGameStarted());
        Run("release");
        string win = Show();
        Assert.True(level.IsLevelCompleted());
        Assert.Equal(100, level.GetCompletePercent());
        float best = level.GetLevelTimeBest();
        Assert.InRange(best, 1, 5);
        Assert.Contains("Level Time: " + best.ToString("0.00"), win);
        Assert.Contains("Best time!", win);
        Assert.Contains("NextLevelButton", win);
        Assert.Equal(1, SaveGame.instance.LoadKeyValueInt("0_completed"));

        // The next level is built from its own map; back to the menu, where the next level's button is open.
        Run("click NextLevelButton");
        Until(() => GameController.instance.IsGameStarted());
        Assert.Same(Level(1), LevelController.instance.GetSelectedLevelObject());
        Assert.Equal(30.43f, MilestoneBlock.totalDistance, 2);
        Run("click GameBackButton");
        Run("key Escape"); // pressed again while the fade covers the game
        Until(() => UIController.instance.currentScreen == UIController.instance.mainScreen && !Shown("LoadingScreen"));
        Assert.Empty(Engine.Exceptions);
        string menu = Show();
        Assert.Contains("Level1 Complete: 100%", menu);
        Assert.Contains("Level1 Time: " + best.ToString("0.00"), menu);
        Assert.Contains("Level2 Play", menu);
        Assert.Contains("Level3 Locked", menu);
        Assert.Empty(UnityEngine.Object.FindObjectsOfType<LimbController>());

        // A pickup of a variation that the level's tilemap lacks is left out of the level.
        var tilemap = JSONLevelGenerator.instance.tilemaps[0];
        tilemap.pickableVariations = tilemap.pickableVariations.Take(1).ToArray();
        Run("click Level1 Play");
        Until(() => GameController.instance.IsGameStarted());
        Assert.Single(UnityEngine.Object.FindObjectsOfType<Pickable>());
    }

    [Fact]
    public void J3_BuyPastAStuckLevel()
    {
        PlayFirstLevel();
        // Four attempts on the first level: the first round and three restarts, each given up.
        for (int i = 0; i < 4; i++)
        {
            if (i > 0) Run("click RestartButton");
            Run("wait 2.1");
            Run("click GiveUpButton");
            Run("wait 1");
        }
        Assert.Equal(4, Level(0).GetAttempts());
        Run("click MenuButton");
        Until(() => !Shown("LoadingScreen"));
        var menu = Show();
        Assert.Contains("Level2 Price: 10k", menu);
        Assert.DoesNotContain("Level3 Price", menu);

        // Not enough diamonds: the lock bounces the heart and nothing is bought.
        var heart = UIController.instance.mainScreen.transform.Find("Heart").GetComponent<Animation>();
        Run("click Level2 Locked");
        Assert.True(heart.isPlaying);
        Assert.Equal(500, LivesController.instance.GetAmount());
        Assert.False(Level(0).IsLevelCompleted());

        // With enough: the stuck level is completed for the price and the buttons refresh.
        LivesController.instance.AddAmount(CurrencyAmounts.levelCost, false);
        Run("click Level2 Locked");
        Assert.Equal(500, LivesController.instance.GetAmount());
        Assert.True(Level(0).IsLevelCompleted());
        Assert.Same(Level(1), LevelController.instance.GetCurrentLevelObject());
        Run("wait 3");
        menu = Show();
        Assert.Contains("Lives: 500", menu);
        Assert.Contains("Level2 Play", menu);
        Assert.DoesNotContain("Level2 Locked", menu);
        Assert.Contains("Level3 Locked", menu);
        Assert.DoesNotContain("Level3 Price", menu);
    }

    [Fact]
    public void J4_Pickups()
    {
        PlayFirstLevel();
        Assert.Contains("Game Lives: 500", Show());
        var limbs = Character.GetComponentsInChildren<Rigidbody2D>();
        // Along the ceiling through the diamond, then the gravity pickup.
        Run("touch 1920 100");
        Until(() => LivesController.instance.GetAmount() == 501);
        Assert.Contains("Game Lives: 501", Show());
        Assert.All(limbs, rb => Assert.True(rb.gravityScale > 0));
        Until(() => limbs[0].gravityScale < 0);
        Assert.All(limbs, rb => Assert.Equal(-1, rb.gravityScale));
        Run("release");
        Assert.Equal(501, LivesController.instance.GetAmount());
    }

    [Fact]
    public void ProgressPercentCountsFromTheLastMilestoneAndOnlyAWinMakesAHundred()
    {
        PlayFirstLevel();
        var level = Level(0);
        var start = level.GetStartPosition().position;
        var milestones = UnityEngine.Object.FindObjectsOfType<MilestoneBlock>().OrderBy(m => m.transform.position.x).ToArray();
        float total = MilestoneBlock.totalDistance;
        float Percent(Vector3 at, MilestoneBlock passed = null)
        {
            level.ResetRoundLevelMeters();
            level.SetMilestone(passed);
            Character.transform.position = at;
            level.SetLevelMeters(false);
            return level.GetCompletePercent();
        }

        // The milestones chain from the start to the finish.
        Assert.Equal(Vector3.Distance(start, milestones[0].transform.position), milestones[0].GetDistanceFromStart(), 3);
        Assert.Equal(milestones[0].GetDistanceFromStart() + Vector3.Distance(milestones[0].transform.position, milestones[1].transform.position), milestones[1].GetDistanceFromStart(), 3);
        Assert.Equal(14.93f, total, 2);

        Assert.Equal(Mathf.CeilToInt(3 / total * 100), Percent(start + new Vector3(3, 0, 0)));
        Assert.True(level.IsBestCompletePercent());
        Assert.Equal(Mathf.CeilToInt((milestones[1].GetDistanceFromStart() + 1) / total * 100), Percent(milestones[1].transform.position + new Vector3(1, 0, 0), milestones[1]));
        float best = level.GetCompletePercentBest();
        // A shorter round is not a record and keeps the best.
        Assert.Equal(Mathf.CeilToInt((milestones[0].GetDistanceFromStart() + 1) / total * 100), Percent(milestones[0].transform.position + new Vector3(0, 1, 0), milestones[0]));
        Assert.False(level.IsBestCompletePercent());
        Assert.Equal(best, level.GetCompletePercentBest());
        // Past the whole distance without winning: 99.
        Assert.Equal(99, Percent(milestones[1].transform.position + new Vector3(10, 0, 0), milestones[1]));
        level.PlayerWin();
        Assert.Equal(100, level.GetCompletePercent());
        Assert.Equal(0, level.GetAttempts());
    }

    [Fact]
    public void BestTimeIsKeptOnlyWhenLower()
    {
        PlayFirstLevel();
        var level = Level(0);
        var timer = UnityEngine.Object.FindObjectOfType<LevelTimer>();
        Assert.Equal(-1, level.GetLevelTimeBest());
        foreach (var (time, expectedBest, isBest) in new[] { (5f, 5f, true), (7f, 5f, false), (5f, 5f, false), (3.5f, 3.5f, true) })
        {
            timer.SetCountdownTimer(time);
            level.PlayerWin();
            Assert.Equal(expectedBest, level.GetLevelTimeBest());
            Assert.Equal(isBest, level.IsLevelTimeBest());
        }
        Assert.Equal(3.5f, SaveGame.instance.LoadKeyValueFloat("0_levelTimeBest"));
        Assert.True(level.IsLevelCompleted());

        // A best time won with no best-time marker assigned still shows the result.
        UnityEngine.Object.FindObjectOfType<GameScreenLogic>().timerTextBest = null;
        timer.SetCountdownTimer(2f);
        GameController.instance.CompleteLevel();
        Assert.Contains("NextLevelButton", Show());
    }

    [Fact]
    public void ALevelOpensWhenTheOneBeforeIsCompletedOrIsBoughtPastAfterThreeAttempts()
    {
        Scene.Start();
        Scene.Settle();
        var menu = MainScreenLogic.instance;
        string State()
        {
            LevelController.instance.RefreshCurrentLevelObject();
            menu.UpdateLevelButtons();
            string shown = Show();
            return string.Concat(Enumerable.Range(1, 3).Select(i => shown.Contains("Level" + i + " Play") ? "P" : shown.Contains("Level" + i + " Price") ? "$" : "L"));
        }

        Assert.Equal("PLL", State());
        Level(0).AddAttempts(3);
        Assert.Equal("PLL", State());
        Level(0).AddAttempts(1);
        Assert.Equal("P$L", State());
        // Attempts on a level that is not the current one offer nothing.
        Level(1).AddAttempts(4);
        Assert.Equal("P$L", State());
        Level(0).SetLevelCompleted(true);
        Assert.Equal("PP$", State());
        Level(1).SetLevelCompleted(true);
        Assert.Equal("PPP", State());
        // A completed level stays open even when the one before it is not.
        Level(0).SetLevelCompleted(false);
        Assert.Equal("PPP", State());
        Level(1).SetLevelCompleted(false);
        Level(0).SetAttempts(0);
        Assert.Equal("PLL", State());
    }
}

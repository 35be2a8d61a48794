/*
 * Checks that game services, notifications, the review prompt and analytics work through the
 * host's scene, reading back what the host's services recorded: authentication, views, scores,
 * achievements, scheduled notifications, prompts and events. Each test resets the engine in the
 * constructor and often relaunches with Scene.Start and Scene.Settle, while PlayerPrefs carry
 * state from one launch to the next. Sign-in happens during Settle, so a setting that must affect
 * it goes between Start and Settle. Run returns the commands' output, because some checks read it.
 */
using System;
using System.IO;
using System.Linq;
using Host;
using UnityEngine;
using UnityEngine.Analytics;
using VoxelBusters.NativePlugins;
using Xunit;

// J12 game services, J14 come-back notification, J15 rate-the-app prompt, J16 analytics, through the host's scene,
// and the rules they rest on.
public class ServicesTests : GameDataTest
{
    public ServicesTests()
    {
        // xUnit makes a new instance for every test, so each one starts from a reset engine.
        Engine.Reset();
    }

    public override void Dispose()
    {
        // Puts back the debug flag that the timed-report test sets, so it does not carry into
        // other tests.
        Debug.isDebugBuild = false;
        base.Dispose();
    }

    /// <summary>
    /// Joins the outputs of all commands so a caller can look for a message in any of them.
    /// </summary>
    static string Run(params string[] lines) => string.Concat(lines.Select(Commands.Run));

    static void Launch() { Scene.Start(); Scene.Settle(); }

    /// <summary>Plays the level from the menu: a held touch flies the character right to the finish.</summary>
    static void WinLevel(int n) => Run("click Level" + n + " Play", "wait 1", "touch 1500 300", "wait 9", "release");

    /// <summary>Plays Level1 and falls into a hazard; the revive question is declined; back to the menu.</summary>
    static void LoseLevel1() => Run("click Level1 Play", "wait 1", "touch 300 300", "wait 4", "release", "wait 3", "click NoButton", "wait 1", "click MenuButton", "wait 3");

    static float Lives => LivesController.instance.GetAmount();

    [Fact]
    public void J12_SignsInAfterTheFadeReportsTheWinAndOpensTheServiceViews()
    {
        Scene.Start();
        var services = NPBinding.GameServices;
        // Not signed in before Settle; signing in happens once the scene has settled.
        Assert.False(services.LocalUser.IsAuthenticated);
        Scene.Settle();
        Assert.True(services.LocalUser.IsAuthenticated);

        Run("click LeaderboardButton", "click Level1 Leaderboard", "click AchievementsButton");
        // Views are recorded in the order opened: the overall leaderboard, level 1's leaderboard,
        // then achievements.
        Assert.Equal(new[] { "leaderboard leaderboardTotalCompletion ALL_TIME", "leaderboard leaderboardLevel1CompletionTime ALL_TIME", "achievements" }, services.ViewsShown);

        WinLevel(1);
        float best = LevelController.instance.levelObjects[0].GetLevelTimeBest();
        Assert.InRange(best, 1, 10);
        // The best time is reported in whole milliseconds: 3.2456 s becomes 3245.
        Assert.Equal(new long[] { (int)(best * 1000) }, services.Scores["leaderboardLevel1CompletionTime"]);
        Assert.Equal(new long[] { 100 }, services.Scores["leaderboardTotalCompletion"]);
        Assert.Equal(100, services.AchievementProgress["achievementBabySteps"]);
        // Only the first-win achievement is reported here.
        Assert.DoesNotContain("achievementWannaPieceOfMe", services.AchievementProgress.Keys);

        Run("quit");
        // Quitting stores the signed-in player's identifier.
        Assert.Equal("local-player", PlayerPrefs.GetString("lastUserIdentifier"));

        // A later launch whose sign-in is declined keeps the last signed-in player.
        Scene.Start();
        // Set after Start but before Settle, so that the sign-in during Settle is declined.
        GameServices.PlayerAcceptsSignIn = false;
        Scene.Settle();
        Run("quit");
        Assert.Equal("local-player", PlayerPrefs.GetString("lastUserIdentifier"));
    }

    [Fact]
    public void J14_ComeBackNotificationIsRescheduledOnLeavingOutlivesTheRunAndPaysLivesWhenItArrivesOrOpensTheGame()
    {
        Launch();
        bool ComeBack(CrossPlatformNotification n) => n.AlertBody == "Free diamonds are waiting for you";
        Run("focus false");
        var first = NotificationService.Scheduled.Single(ComeBack);
        // The come-back notification is set for 48 hours after leaving.
        Assert.InRange((first.FireDate - DateTime.Now).TotalHours, 47.9, 48);
        Run("focus true");
        // Coming back cancels it, and leaving again schedules a new one with a new id.
        Assert.DoesNotContain(NotificationService.Scheduled, ComeBack);
        Run("focus false");
        Assert.NotEqual(first.GetNotificationID(), NotificationService.Scheduled.Single(ComeBack).GetNotificationID());

        float lives = Lives;
        Assert.Contains("1 notification(s) arrived", Run("notify 3600")); // the daily gift's; the come-back one is 48 h away
        Assert.Equal(lives, Lives);
        // Without an argument, notify delivers the rest, here the come-back notification; its
        // lives are paid on the next focus.
        Assert.Contains("1 notification(s) arrived", Run("notify"));
        Run("focus true");
        Assert.Equal(lives + CurrencyAmounts.livesFromNoPlayNotification, Lives);
        // Both notifications were delivered, so none is left.
        Assert.Empty(NotificationService.Scheduled);

        // Scheduled again at quit, it is still there at the next start, which is opened from it (the gain is tapped).
        Run("quit");
        Launch();
        Assert.Contains("1 notification(s) arrived", Run("launch", "wait 1.5", "click EarnEffect(Clone)", "wait 1.5"));
        // Opening the game from the notification pays its lives a second time.
        Assert.Equal(lives + 2 * CurrencyAmounts.livesFromNoPlayNotification, Lives);
    }

    [Fact]
    public void J15_AsksForAReviewOnceAfterTheSecondLevelIsWon()
    {
        // Marks level 1 complete, so level 2 can be played.
        PlayerPrefs.SetInt("0_completed", 1);
        Launch();
        WinLevel(2);
        // No prompt during the win itself; it comes on returning to the menu.
        Assert.Equal(0, RateMyApp.PromptsShown);
        Run("click MenuButton", "wait 3");
        Assert.Equal(1, RateMyApp.PromptsShown);
        // The review_asked flag records that the prompt was shown.
        Assert.Equal(1, PlayerPrefs.GetInt("review_asked"));

        // Level 3 is the current one now, where the plugin would be asked at launch; the prompt was already shown.
        Launch();
        Assert.Equal(2, LevelController.instance.GetCurrentLevelObject().levelIndex);
        // After the relaunch, no prompt is recorded.
        Assert.Equal(0, RateMyApp.PromptsShown);
    }

    [Fact]
    public void PastTheSecondLevelTheReviewIsAskedAtLaunchIfItWasNotYet()
    {
        PlayerPrefs.SetInt("0_completed", 1);
        // Two levels complete make level 3 current at launch, and the prompt comes right away
        // since none was shown before.
        PlayerPrefs.SetInt("1_completed", 1);
        Launch();
        Assert.Equal(2, LevelController.instance.GetCurrentLevelObject().levelIndex);
        Assert.Equal(1, RateMyApp.PromptsShown);
        Assert.Equal(1, PlayerPrefs.GetInt("review_asked"));
    }

    [Fact]
    public void J16_ADeathSendsItsEventWithTheVersionAndThePlayerId()
    {
        Launch();
        LoseLevel1();
        var die = Analytics.Events.Single(e => e.Name == "player_die");
        Assert.Equal(0, die.Data["level_index"]);
        Assert.Equal(Application.version, die.Data["app_version"]);
        string pid = PlayerPrefs.GetString("pid");
        // The id is four digits and three two-digit groups joined by colons, a dash, then 18
        // uppercase letters or digits.
        Assert.Matches("^\\d{4}:\\d\\d:\\d\\d:\\d\\d-[A-Z0-9]{18}$", pid);
        Assert.Equal(pid, die.Data["pid"]);

        // The player id is kept across launches.
        Launch();
        var characters = CharactersController.instance;
        characters.BuyCharacterFree(characters.GetCharacterByIndex(1));
        // The same id is sent after a relaunch, read back from PlayerPrefs.
        Assert.Equal(pid, Analytics.Events.Single(e => e.Name == "buy_character_free").Data["pid"]);
    }

    [Fact]
    public void DeclinedSignInIsRememberedUntilAServiceButtonSignsInAndLoadsTheEarnedAchievements()
    {
        Scene.Start();
        GameServices.PlayerAcceptsSignIn = false;
        Scene.Settle();
        Assert.False(NPBinding.GameServices.LocalUser.IsAuthenticated);
        // The declined sign-in is remembered in autoLoginOptOut.
        Assert.Equal(1, PlayerPrefs.GetInt("autoLoginOptOut"));

        // Next launch the player would accept, but the game does not ask by itself.
        Scene.Start();
        var services = NPBinding.GameServices;
        // Achievement progress already held by the service before Settle, expected to be loaded
        // once signed in.
        services.AchievementProgress["achievementBabySteps"] = 100;
        Scene.Settle();
        Assert.False(services.LocalUser.IsAuthenticated);
        Run("click LeaderboardButton");
        Assert.True(services.LocalUser.IsAuthenticated);
        Assert.Equal(new[] { "leaderboard leaderboardTotalCompletion ALL_TIME" }, services.ViewsShown);
        // Signing in through a button clears the opt-out.
        Assert.Equal(0, PlayerPrefs.GetInt("autoLoginOptOut"));
        Assert.Equal(100, UnityEngine.Object.FindObjectOfType<GameServicesController>().GetAchievementsPoints("achievementBabySteps"));
    }

    [Fact]
    public void DeathsAndCharacterPurchasesReachTheirAchievementTiers()
    {
        PlayerPrefs.SetInt("achievement_deaths", 499);
        Launch();
        var services = NPBinding.GameServices;
        LoseLevel1();
        // 499 stored deaths plus this one reach 500 and complete the tier.
        Assert.Equal(100, services.AchievementProgress["achievement500Deaths"]);
        Assert.Equal(500, PlayerPrefs.GetInt("achievement_deaths"));

        // The purchase count is static and outlives the test, so it is saved here and restored in
        // finally.
        int bought = GameCharacter.charactersBoughtTotal;
        try
        {
            var characters = CharactersController.instance;
            GameCharacter.charactersBoughtTotal = 8;
            characters.BuyCharacterFree(characters.GetCharacterByIndex(1));
            // 8 plus this purchase is 9, below the tier; the next one reaches 10.
            Assert.DoesNotContain("achievement10Characters", services.AchievementProgress.Keys);
            characters.BuyCharacterFree(characters.GetCharacterByIndex(2));
            Assert.Equal(100, services.AchievementProgress["achievement10Characters"]);
        }
        finally { GameCharacter.charactersBoughtTotal = bought; }
    }

    [Fact]
    public void NotificationsFollowTheAllowSettingAndPayOnlyForTheirOwnId()
    {
        Launch();
        UnityEngine.Object.FindObjectOfType<NoPlayNotification>().SetAllowNotifications(false);
        Run("focus false");
        Assert.DoesNotContain(NotificationService.Scheduled, n => n.AlertBody == "Free diamonds are waiting for you");

        // Another app's notification (an id the game never saved) pays nothing.
        float lives = Lives;
        // A notification with an id the game never saved, which fires at once.
        NPBinding.NotificationService.ScheduleLocalNotification(new CrossPlatformNotification { AlertBody = "other", FireDate = DateTime.Now });
        Run("notify 60", "focus true");
        Assert.Equal(lives, Lives);
    }

    [Fact]
    public void TimedReportsFollowTheIntervalsAcrossLaunchesAndDebugBuildsSendNothing()
    {
        Launch();
        Time.timeScale = 120; // four game seconds a frame: the minutes pass quickly
        // Engine time is scaled by 120: 2.35 × 120 = 282 game seconds, under the 300 of five
        // minutes.
        Engine.Run(2.35f);  // < 5 min
        Assert.DoesNotContain(Analytics.Events, e => e.Name == "timed_report");
        // 2.6 × 120 = 312 s passes five minutes, sending the first report.
        Engine.Run(0.25f);  // 5 min
        var report = Analytics.Events.Single(e => e.Name == "timed_report");
        Assert.Equal(1, report.Data["characters_bought"]);
        Assert.Equal(1, report.Data["times_launched"]);
        // 7.35 × 120 = 882 s, before the next report at 300 + 600 = 900 s; another 0.25 reaches
        // 912 s.
        Engine.Run(4.75f);  // the next one 10 min later
        Assert.Single(Analytics.Events, e => e.Name == "timed_report");
        Engine.Run(0.25f);
        Assert.Equal(2, Analytics.Events.Count(e => e.Name == "timed_report"));
        // The interval index advanced once per report sent.
        Assert.Equal(2, PlayerPrefs.GetInt("intervalMinutesIndex"));

        // Next launch goes on with the 20-minute interval; a debug build sends nothing.
        Launch();
        Time.timeScale = 120;
        // 9.75 × 120 = 1170 s, under the 1200 s of the 20-minute interval.
        Engine.Run(9.75f);
        Assert.DoesNotContain(Analytics.Events, e => e.Name == "timed_report");
        Debug.isDebugBuild = true;
        Engine.Run(0.5f);
        // Another 0.5 reaches 1230 s: the interval elapses and the index advances, but a debug
        // build sends no event.
        Assert.Empty(Analytics.Events);
        Assert.Equal(3, PlayerPrefs.GetInt("intervalMinutesIndex"));
    }
}

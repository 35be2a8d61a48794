using System;
using System.Globalization;
using System.IO;
using System.Linq;
using Host;
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.Purchasing;
using VoxelBusters.NativePlugins;
using Xunit;

// J5-J11, J13, J17 through the host's scene: lives and their wait, the daily gift, the prize machine, the date-based
// gift, the character shop, the ad offer, buying diamonds, sharing rewards, settings and navigation; then the rules
// they rest on (currency, timers across a restart, ownership).
public class EconomyTests : GameDataTest
{
    /// <summary>
    /// Captured at construction so Dispose can undo the ko-KR and en-US switches made by J5 and the
    /// timer test.
    /// </summary>
    readonly CultureInfo culture = CultureInfo.CurrentCulture;

    public EconomyTests()
    {
        Engine.Reset();
    }

    public override void Dispose()
    {
        // SystemInfo is static, so J17's "Sony Xperia T" model would otherwise reach later tests
        // in the same process.
        SystemInfo.deviceModel = "Generic Phone";
        CultureInfo.CurrentCulture = culture;
        base.Dispose();
    }

    /// <summary>
    /// Joins each command's output, so a call ending in "show" returns the screen text as a string;
    /// J11 reads a typed command's refusal the same way.
    /// </summary>
    static string Run(params string[] lines) => string.Concat(lines.Select(Commands.Run));
    static void Launch() { Scene.Start(); Scene.Settle(); }
    static float Lives => LivesController.instance.GetAmount();
    /// <summary>
    /// Matches by name and activeInHierarchy, so an object whose parent is hidden counts as
    /// inactive.
    /// </summary>
    static bool Active(string name) => Engine.SceneObjects().Any(g => g.name == name && g.activeInHierarchy);

    /// <summary>A big gain shows the diamond brick; once it has grown, a tap pays it out piece by piece.</summary>
    static void Collect() => Run("wait 1.5", "click EarnEffect(Clone)", "wait 1.5");

    /// <summary>A player who has launched the game before (the ad cooldown of the first launch is not running).</summary>
    static void Returning(int gamesStarted = 0)
    {
        // A nonzero count marks a launch that is not the first.
        PlayerPrefs.SetInt("timesPlayed", 1);
        PlayerPrefs.SetInt("gameStartedTimes", gamesStarted);
    }

    /// <summary>The game is closed (its quit saves the time) and opened again the given seconds later.</summary>
    static void Relaunch(double secondsAway)
    {
        // The quit writes lastPlayTime first and the next line overwrites it; Relaunch(600) stores
        // a time ten minutes back, so the launch counts ten minutes away.
        Run("quit");
        // DateTime.ToString follows CultureInfo.CurrentCulture, which is why the tests switch
        // cultures around quits and launches.
        PlayerPrefs.SetString("lastPlayTime", DateTime.UtcNow.AddSeconds(-secondsAway).ToString());
        Launch();
    }

    /// <summary>The sprite a menu button shows.</summary>
    static string IconOf(string button) => Engine.SceneObjects().Single(g => g.name == button).GetComponent<UnityEngine.UI.Image>().sprite.name;

    [Fact]
    public void J5_OutOfLivesTheWaitAndTheAdRefill()
    {
        CultureInfo.CurrentCulture = new CultureInfo("ko-KR");
        Returning();
        Launch();
        // Empties the balance, which starts both the wait timer and the cooldown display.
        Run("call LivesController.AddAmount -500");
        Assert.True(WaitLivesTimer.instance.IsCountdownStarted());
        Assert.True(UnityEngine.Object.FindObjectOfType<LivesCooldownTimer>().IsCountdownStarted());

        string panel = Run("call LivesWatcher.ShowNoLivesPanel", "show");
        Assert.Contains("screen NoLivesScreen (current)", panel);
        Assert.Contains("Wait Time: 30m", panel);
        Assert.Contains("WaitLivesButton (off), WatchAdButton,", panel);

        Run("click WatchAdButton");
        // One rewarded video is recorded, and the game returns to the main screen before the
        // payout.
        Assert.Equal(new[] { "rewardedVideo" }, Advertisement.Shown);
        Assert.Same(UIController.instance.mainScreen, UIController.instance.currentScreen);
        Collect();
        // A refill of 500, seen only after Collect.
        Assert.Equal(500, Lives);

        // Out again; the half hour passes.
        Run("call LivesController.AddAmount -500");
        // 1790 seconds plus the 11 waited make 1801, past the 30m shown at 581, so the collect
        // button replaces the wait.
        WaitLivesTimer.instance.AddCountdownTimer(1790);
        string wait = Run("wait 11", "show");
        Assert.Contains("screen NoLivesScreen (current)", wait);
        Assert.Contains("buttons: CollectLivesButton", wait);
        Run("click CollectLivesButton");
        Collect();
        Assert.Equal(500, Lives);
        // The pending refill flag is cleared once collected.
        Assert.Equal(0, PlayerPrefs.GetInt("livesWatcher_pending"));

        // The device's language changes before the next launch: the time of the last ad still reads.
        CultureInfo.CurrentCulture = new CultureInfo("en-US");
        // The saved ad time was written under ko-KR and is now read under en-US; any parse failure
        // would show in Engine.Exceptions.
        Launch();
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void J6_DailyGiftItsCooldownButtonAndItsNotification()
    {
        Launch();
        Run("click DailyGiftButton");
        Collect();
        // 500 at start plus a 1000 gift.
        Assert.Equal(1500, Lives);
        string menu = Run("show");
        Assert.Contains("Daily Gift Time: 5m", menu);
        Assert.Contains("DailyGiftButton (off)", menu);
        Assert.Contains("DailyGiftButton is not interactable", Run("click DailyGiftButton"));

        bool Gift(CrossPlatformNotification n) => n.AlertBody == "Come and get your diamonds!";
        // Losing focus schedules the gift notification an hour ahead; 3590 to 3600 leaves room for
        // elapsed time. Regaining focus cancels it.
        Run("focus false");
        Assert.InRange((NotificationService.Scheduled.Single(Gift).FireDate - DateTime.Now).TotalSeconds, 3590, 3600);
        Run("focus true");
        Assert.DoesNotContain(NotificationService.Scheduled, Gift);

        // 360 seconds passes the 5m cooldown shown at 615; the second gift pays 300, making 1800.
        DailyGiftTimer.instance.AddCountdownTimer(360); // the six minutes pass
        Run("wait 1.1", "click DailyGiftButton");
        Collect();
        Assert.Equal(1800, Lives);

        // A button whose cooldown text has no display object of its own comes back too.
        UnityEngine.Object.FindObjectOfType<DailyGift>().dailygiftTimerButtons[0].timerCooldownDisplay = null;
        DailyGiftTimer.instance.AddCountdownTimer(720);
        Assert.DoesNotContain("DailyGiftButton (off)", Run("wait 1.1", "show"));
    }

    [Fact]
    public void J7_PrizeMachineTradesAThousandForARandomBasicCharacter()
    {
        Launch();
        var bar = UnityEngine.Object.FindObjectOfType<WinPrizeBarButton>();
        Assert.Equal(0.5f, bar.fillBarImage.fillAmount);
        Assert.Contains("PrizeButton (off)", Run("show"));
        Run("call LivesController.AddAmount 500");
        Collect();
        Assert.Equal(1f, bar.fillBarImage.fillAmount);

        // The machine costs 1000, leaving a balance of 0 at 649.
        Assert.Contains("Prize Price: 1000", Run("click PrizeButton", "show"));
        string effect = Run("click PrizeMachineButton", "wait 1", "show");
        Assert.Equal(0, Lives);
        var won = CharactersController.instance.GetCurrentGameCharacter();
        Assert.Contains(won.characterName, new[] { "Blip", "Nova" });
        Assert.True(won.CharacterBought());
        Assert.Contains("Character Name: " + won.characterName.ToUpper(), effect);
        Assert.Equal(0, GamesPlayed.instance.GetAmount());
        Run("click CloseEffectButton", "wait 1.5");
        Assert.Same(UIController.instance.mainScreen, UIController.instance.currentScreen);
    }

    [Fact]
    public void J8_DateBasedGiftOpensOnTheFirstLaunchInsideItsWindowAndPaysOnce()
    {
        // Its window (a past promotion in the scene) moved around today, before the first frame.
        static void LaunchInsideTheWindow()
        {
            Scene.Start();
            var gift = UnityEngine.Object.FindObjectOfType<DateBasedGift>();
            // The window is set between Scene.Start and Settle, before the first frame reads it,
            // as UTC day strings one day either side of today.
            gift.dateStart = DateTime.UtcNow.AddDays(-1).ToString("yyyy-MM-dd");
            gift.dateEnd = DateTime.UtcNow.AddDays(1).ToString("yyyy-MM-dd");
            Scene.Settle();
        }
        LaunchInsideTheWindow();
        string screen = Run("show");
        Assert.Contains("screen GiftScreen (current)", screen);
        Assert.Contains("Gift Text: Merry Christmas! Here are 2000 diamonds.", screen);
        Run("click ClaimGiftButton");
        Assert.Same(UIController.instance.mainScreen, UIController.instance.currentScreen);
        Collect();
        // 500 plus the 2000 gift.
        Assert.Equal(2500, Lives);

        // Resetting the first-launch count must not reopen a gift that was already claimed.
        PlayerPrefs.SetInt("timesPlayed", 0); // even as a first launch again, the claimed gift stays claimed
        LaunchInsideTheWindow();
        Assert.DoesNotContain("GiftScreen", Run("show"));
    }

    [Fact]
    public void J9_CharacterShopBuysSelectsAndSpawnsTheCharacter()
    {
        Returning(gamesStarted: 1);
        Launch();
        // Shown because an affordable character, the free Ghost, is waiting.
        Assert.True(Active("Characters Notification")); // the free one
        Assert.Contains("Ghost Price: FREE!", Run("click CharactersButton", "wait 0.5", "show"));
        Run("click Ghost Buy", "wait 1", "click CloseEffectButton", "wait 1.5");
        Assert.Equal(500, Lives);

        // At 500 the King cannot be bought: the balance is unchanged, character 6 stays unowned
        // and the heart animation plays.
        Run("click King Buy");
        Assert.Equal(500, Lives);
        Assert.False(CharactersController.instance.IsCharacterBought(6));
        Assert.True(UnityEngine.Object.FindObjectOfType<CharacterScreenItemSounds>().heartBounceOnceAnimation.isPlaying);
        Run("click CharactersBackButton");
        Assert.False(Active("Characters Notification"));

        Run("call LivesController.AddAmount 5500");
        Collect();
        Assert.Equal(6000, Lives);
        Run("click CharactersButton", "wait 0.5", "click CharactersBackButton");
        Assert.True(Active("Characters Notification"));
        Assert.Contains("Character Name: KING", Run("click CharactersButton", "wait 0.5", "click King Buy", "wait 1", "show"));
        // 6000 less the King's 5000; ownership is stored as character_6 = 1.
        Assert.Equal(1000, Lives);
        Assert.Equal(1, PlayerPrefs.GetInt("character_6"));
        Run("click CloseEffectButton", "wait 1.5");
        Assert.Contains("King Select", Run("show"));
        Run("click King Select");
        Assert.Same(UIController.instance.mainScreen, UIController.instance.currentScreen);

        Run("click Level1 Play", "wait 1");
        Assert.Equal("King(Clone)", WorldController.instance.character.name);
    }

    [Fact]
    public void J10_AdOfferAfterEnoughDeathsPaysOnAFinishedAd()
    {
        Returning();
        // Deaths from earlier sessions count toward the offer, which the give-up in this session
        // then opens.
        PlayerPrefs.SetInt("offers_deathCount", 20); // deaths of earlier sessions
        Launch();
        Run("click Level1 Play", "wait 4");
        string offer = Run("click GiveUpButton", "wait 1", "show");
        Assert.Contains("screen OfferScreen (current)", offer);
        Assert.Contains("Offer Amount: +300", offer);
        Run("click WatchOfferButton");
        Assert.Equal(new[] { "rewardedVideo" }, Advertisement.Shown);
        Assert.NotSame(UIController.instance.offerScreen, UIController.instance.currentScreen);
        Collect();
        // 500 plus the offer's 300; the death count is reset to 0 after paying.
        Assert.Equal(800, Lives);
        Assert.Equal(0, PlayerPrefs.GetInt("offers_deathCount"));
    }

    [Fact]
    public void J11_APaidPurchaseGrantsItsTiersLivesAndAnUnpaidOneNothing()
    {
        Launch();
        // TestStore cannot be reached from typed commands, so only test code can mark a product as
        // paid.
        Assert.Contains("no type TestStore", Run("call TestStore.SetPaid qs.tfh.diamonds_small")); // no typed command pays
        Run("click Lives", "click BuySmallDiamondsButton");
        Assert.Equal(500, Lives);
        TestStore.SetPaid("qs.tfh.diamonds_medium");
        Run("click BuyMediumDiamondsButton");
        // The store records attempts in order: the unpaid small pack added nothing, and the paid
        // medium pack brings 500 to 13000.
        Assert.Equal(new[] { "qs.tfh.diamonds_small: declined", "qs.tfh.diamonds_medium: paid" }, TestStore.Attempts);
        Assert.Same(UIController.instance.mainScreen, UIController.instance.currentScreen);
        Collect();
        Assert.Equal(13000, Lives);
    }

    [Fact]
    public void J13_SharingPaysEachButtonsRewardOnce()
    {
        Launch();
        Run("click SharePrizeButton");
        Assert.True(NPBinding.Sharing.Shared.Single().HasScreenshot);
        Collect();
        // 500 plus the prize share's 200; the screenshot share adds 100 more, making 800.
        Assert.Equal(700, Lives);
        Assert.False(Active("Share Prize Image"));
        Run("click SharePrizeButton", "wait 2");
        Assert.Equal(700, Lives);

        Run("click CharactersButton", "wait 0.5", "click ShareScreenshotButton");
        Collect();
        Assert.Equal(800, Lives);
        Run("click ShareScreenshotButton", "wait 2");
        // Four share clicks record three sheets, and neither repeat click pays anything.
        Assert.Equal(3, NPBinding.Sharing.Shared.Count);
        Assert.Equal(800, Lives);

        Launch();
        Assert.False(Active("Share Prize Image"));
        Run("click SharePrizeButton", "wait 2");
        Assert.Equal(800, Lives);
    }

    [Fact]
    public void J17_SettingsBackKeyQuitSceneButtonSonyRewardAndVersion()
    {
        SystemInfo.deviceModel = "Sony Xperia T";
        Launch();
        Assert.Contains("Sony Label: Special reward", Run("show"));
        Run("click SonyButton");
        Collect();
        // The Sony reward adds 3000 to the starting 500, and its button is then hidden for good,
        // even after the relaunch at 816.
        Assert.Equal(3500, Lives);
        Assert.False(Active("SonyButton"));

        var sound = SoundController.instance;
        var clip = AudioClip.Create("Fanfare", 44100, 1, 44100, false);
        sound.PlaySound(clip, 1, true);
        Run("wait 0.5");
        // The second fanfare starts while the music is still lowered for the first; after the wait
        // the volume must be back at 1.
        sound.PlaySound(clip, 1, true); // the music is still faded for the first
        Run("wait 1");
        Assert.Equal(1f, sound.musicSource.volume);

        // A grid hidden while its elements are being revealed shows them all once it is back.
        var grid = new GameObject("Grid");
        grid.AddComponent<UnityEngine.UI.GridLayoutGroup>();
        var items = new[] { new GameObject("A"), new GameObject("B"), new GameObject("C") };
        grid.AddComponent<ElementIntervalDisplayer>().elementsToShow = items;
        Run("wait 0.2");
        // Hiding the grid mid-reveal and showing it again must still end with every element shown.
        grid.SetActive(false);
        grid.SetActive(true);
        Run("wait 1");
        Assert.True(items.All(i => i.activeSelf));

        Run("click MusicButton", "click SoundsButton");
        Assert.True(sound.musicSource.mute);
        Assert.Equal("Music Off", IconOf("MusicButton"));
        Assert.Equal("Sounds Off", IconOf("SoundsButton"));

        Launch();
        // The music and sound settings outlast a relaunch.
        Assert.False(SoundController.instance.musicOn);
        Assert.False(SoundController.instance.soundsOn);
        Assert.Equal("Music Off", IconOf("MusicButton"));
        Assert.False(Active("SonyButton"));
        Assert.Contains("Version: 1.0", Run("show"));

        // Escape asks to quit, and quitting saves lastPlayTime.
        Run("key Escape", "wait 0.1");
        Assert.True(Application.QuitRequested);
        Assert.NotEqual("", PlayerPrefs.GetString("lastPlayTime"));

        Launch();
        Run("click SceneButton", "wait 0.2");
        Assert.Equal(1, Engine.ActiveScene);
        // The loader object is kept across the scene load.
        Assert.True(Loader.Instance); // kept across the load
    }

    [Fact]
    public void TimersKeepTheirProgressAndCountTheTimeAwayOnce()
    {
        Returning();
        Launch();
        Run("call LivesController.AddAmount -500", "wait 5");
        float before = WaitLivesTimer.instance.GetCountdownTimer();
        Relaunch(600);
        Assert.True(WaitLivesTimer.instance.IsCountdownStarted());
        // The countdown moves on by the 600 seconds away, plus at most the run time and 2 seconds
        // of slack.
        Assert.InRange(WaitLivesTimer.instance.GetCountdownTimer(), before + 600, before + 600 + Time.time + 2);
        Assert.DoesNotContain("NoLivesScreen", Run("show"));

        // Away past the half hour: the wait is over when the game is back.
        Relaunch(1800);
        Run("wait 1.5");
        Assert.False(WaitLivesTimer.instance.IsCountdownStarted());
        Assert.Contains("buttons: CollectLivesButton", Run("show"));
        // The collected refill is still pending, so the collect panel returns after a short
        // absence.
        Relaunch(10); // not collected yet: the panel comes back
        Assert.Contains("buttons: CollectLivesButton", Run("show"));

        // The device's language changes while the game is closed: the time it was closed still reads.
        CultureInfo.CurrentCulture = new CultureInfo("ko-KR");
        // The quit time is written under ko-KR and read at the launch under en-US.
        Run("quit");
        CultureInfo.CurrentCulture = new CultureInfo("en-US");
        Launch();
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void OwnedCharactersAreKeptNeverSoldTwiceAndLeaveThePrizeMachine()
    {
        Launch();
        Run("call LivesController.AddAmount 1500");
        Collect();
        // 500 plus 1500 pays for two 1000 spins, leaving 0; with both basic characters owned, the
        // prize bar goes away.
        for (int i = 0; i < 2; i++) Run("click PrizeButton", "click PrizeMachineButton", "wait 1", "click CloseEffectButton", "wait 1.5");
        var characters = CharactersController.instance;
        Assert.True(characters.IsCharacterBought(1) && characters.IsCharacterBought(2)); // the two revealed basic ones
        Assert.Equal(0, Lives);
        Assert.False(Active("Prize Bar"));
        Run("call LivesController.AddAmount 5000");
        Collect();
        // A character already owned is not sold again: the call returns False and the 5000 stays.
        Assert.Equal("False", Run("call CharactersController.BuyCharacter 1").Trim());
        Assert.Equal(5000, Lives);

        int selected = CharactersController.instance.GetCurrentCharacterIndex();
        Launch();
        Assert.Equal(selected, CharactersController.instance.GetCurrentCharacterIndex());
        Assert.False(Active("Prize Bar"));
        string shop = Run("click CharactersButton", "wait 0.5", "show");
        Assert.Contains("Blip Select, Nova Display, Nova Select, Grub Display, Grub Prize Machine", shop);
    }
}

using System;
using System.IO;
using Host;
using Polyglot;
using UnityEngine;
using Xunit;

// J1, through the host's scene: the loading fade, then the level menu with its level buttons refreshed; the launch
// counted, the language chosen from the device language, and the music started once the menu is ready.
public class StartTests : GameDataTest
{
    public StartTests()
    {
        Application.systemLanguage = SystemLanguage.German;
    }

    public override void Dispose()
    {
        Application.systemLanguage = SystemLanguage.English;
        base.Dispose();
    }

    [Fact]
    public void StartFadesIntoTheLevelMenu()
    {
        Scene.Start();
        Engine.Run(1);
        var fade = GameController.instance.fadeScreenObject;
        Assert.True(fade.activeInHierarchy);
        Assert.False(UIController.instance.uiReady);
        Assert.False(SoundController.instance.musicSource.isPlaying);

        Scene.Settle();
        Assert.True(UIController.instance.uiReady);
        Assert.False(fade.activeInHierarchy);
        Assert.Same(UIController.instance.mainScreen, UIController.instance.currentScreen);
        string menu = Commands.Run("show");
        Assert.Contains("screen MainScreen (current)", menu);
        Assert.Contains("Level1 Complete: 0%", menu);
        Assert.Contains("Level1 Play", menu);
        Assert.Contains("Level2 Locked", menu);
        Assert.DoesNotContain("Level2 Play", menu);
        Assert.DoesNotContain("GameScreen", menu);

        Assert.Equal(1, ApplicationController.instance.GetTimesPlayed());
        Assert.Equal(Language.German, Localization.Instance.SelectedLanguage);
        Assert.True(SoundController.instance.musicSource.isPlaying);
        Assert.Same(SoundController.instance.originalMusic, SoundController.instance.musicSource.clip);

        Scene.Start();
        Scene.Settle();
        Assert.Equal(2, ApplicationController.instance.GetTimesPlayed());
    }
}

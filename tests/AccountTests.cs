using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Host;
using Syranex.Core.Entities;
using Syranex.Core.Entities.Questions;
using Syranex.LearningAPI.DataLayer;
using Syranex.LearningAPI.UI;
using UnityEngine;
using Xunit;

// L1 the parent account, L2 the child players and L3 the content download, through the host's scene and the backend
// stand-in; then the rules they rest on: the load screen following the saved progress, the learning overlay's toggle.
public class AccountTests : GameDataTest
{
    public override void Dispose()
    {
        base.Dispose();
        Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
        Application.systemLanguage = SystemLanguage.English;
    }

    /// <summary>Starts the game on a device (its own data folder; the same name is a restart of that device).</summary>
    void Start(string device, bool settle = true)
    {
        Environment.SetEnvironmentVariable("GAME_DATA_PATH", Path.Combine(dir, device));
        Scene.Start();
        if (settle) Scene.Settle();
    }

    static void Run(params string[] lines) { foreach (var line in lines) Commands.Run(line); }
    static UserRegistration Reg => SyranexRegistration.INSTANCE.GetUserRegistration();
    static string NewEmail() => "parent" + Guid.NewGuid().ToString("N") + "@example.com";

    /// <summary>Frames (with a little wall time for the client's threads and HTTP) until done.</summary>
    new static void Until(Func<bool> done)
    {
        for (int i = 0; i < 3000 && !done(); i++) { Engine.Frame(); Thread.Sleep(1); }
        Assert.True(done());
    }

    static void Shown(string text) => Until(() => Show().Contains(text));

    /// <summary>The child-player wizard: gender, grade, nickname, then the Mathlab with the player's name.</summary>
    static void Wizard(string gender, int grade, string nickname)
    {
        Run("click " + gender + "Toggle", "click NextGenderButton", "click Grade" + grade + "Toggle", "click NextGradeButton",
            "type NicknameField " + nickname, "click NextNicknameButton");
        Shown("ChooseGrade: " + SyranexRegistration.CapitalizeFirstLetter(nickname) + "'s Grade");
    }

    static void LogIn(string email, string password) => Run("type EmailField " + email, "type PasswordField " + password, "click LoginButton");

    [Fact]
    public void ParentSignsUpLogsInSkipsAndResetsThePassword()
    {
        string email = NewEmail();
        Start("a");
        Run("type EmailField " + email);
        Assert.Contains("buttons: LoginButton (off), SignUpButton (off)", Show());
        Run("type PasswordField secret", "click SignUpButton");
        Shown("panel GenderPanel");
        Assert.DoesNotContain("RegisterUserPanel", Show());

        // Another device: the email is taken, then a wrong password; each error in the alert, the loading ended.
        Start("b");
        Run("type EmailField " + email, "type PasswordField other", "click SignUpButton");
        Shown("AlertMessage: This email is already registered");
        Assert.Contains("AlertHeader: Error", Show());
        Assert.Contains("buttons: LoginButton, SignUpButton", Show());
        Run("click AlertOkButton", "click LoginButton");
        Shown("AlertMessage: Wrong email or password");
        Run("click AlertOkButton");
        LogIn(email, "secret");
        Shown("panel GenderPanel");
        Assert.Empty(Reg.GetUsersPlayers());

        // A third device resets the password (an empty email refused first), then goes on without an account.
        Start("c");
        Run("click ForgotPasswordButton", "click ResetPasswordButton");
        Shown("AlertMessage: Email field cannot be empty");
        // A server error whose body has no message: the general error, and the loading ends.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var server = new HttpListener { Prefixes = { "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/" } };
        probe.Stop();
        server.Start();
        server.GetContextAsync().ContinueWith(t => { t.Result.Response.StatusCode = 500; t.Result.Response.Close(Encoding.UTF8.GetBytes("{}"), false); });
        Environment.SetEnvironmentVariable("SYRANEX_BACKEND_URL", server.Prefixes.Single());
        Run("click AlertOkButton", "click ForgotPasswordButton", "type ForgotPasswordField " + email, "click ResetPasswordButton");
        Shown("AlertMessage: An error occured..");
        Assert.Contains("ForgotPasswordButton, AlertOkButton", Show());
        Environment.SetEnvironmentVariable("SYRANEX_BACKEND_URL", TestBackend.Start());
        server.Close();
        Run("click AlertOkButton", "click ForgotPasswordButton", "type ForgotPasswordField " + email, "click ResetPasswordButton");
        Shown("AlertMessage: Please check your email");
        Assert.DoesNotContain("AlertHeader", Show());
        Application.systemLanguage = SystemLanguage.Hebrew; // the account keeps one language code
        Run("click AlertOkButton", "click SkipSignUpButton");
        Shown("panel GenderPanel");
        Assert.False(Reg.HasSignedUp());
        string userId = PlayerPrefs.GetString("syranex_userId");
        var user = DataContext.Instance.Get<User>(x => x.id == userId).Single();
        Assert.Equal((SystemInfo.deviceUniqueIdentifier, "he"), (user.Email, user.Language));
    }

    [Fact]
    public void ChildPlayersAreCreatedEditedAndPicked()
    {
        string email = NewEmail();
        Start("a");
        Run("type EmailField " + email, "type PasswordField secret", "click SignUpButton");
        Shown("panel GenderPanel");
        // The wizard goes back a step and on again.
        Run("click FemaleToggle", "click NextGenderButton", "click Grade2Toggle", "click NextGradeButton", "click BackNicknameButton");
        Assert.Contains("Grade2Toggle [x]", Show());
        Run("click NextGradeButton", "type NicknameField anna", "click NextNicknameButton");
        Shown("ChooseGrade: Anna's Grade");
        var anna = Reg.GetPlayer();
        Assert.Equal(("anna", 2, "female"), (anna.Nickname, anna.Grade, anna.Gender));
        Assert.Equal(anna.id, PlayerPrefs.GetString("syranex_playerId"));
        Assert.Single(DataContext.Instance.Get<Player>(x => x.id == anna.id));

        // Edited: the wizard opens with her choices and updates the same player.
        Run("click EditPlayerButton");
        Assert.Contains("FemaleToggle [x]", Show());
        Run("click NextGenderButton", "click Grade1Toggle", "click NextGradeButton");
        Assert.Contains("NicknameField = \"anna\"", Show());
        Run("type NicknameField annie", "click NextNicknameButton");
        Shown("ChooseGrade: Annie's Grade");
        Assert.Equal((anna.id, 1), (Reg.GetPlayer().id, Reg.GetPlayer().Grade));
        Assert.Equal("annie", DataContext.Instance.Get<Player>(x => x.id == anna.id).Single().Nickname);

        // Another device logs in: one player opens the Mathlab; a second child is made there and stays current on restart.
        Start("b");
        LogIn(email, "secret");
        Shown("ChooseGrade: Annie's Grade");
        Run("click EditPlayerButton", "click MathlabMenuButton", "click ChangePlayerButton"); // the profile left unsaved
        Assert.Contains("PlayerName: Annie", Show());
        Run("click New player");
        Wizard("Male", 1, "ben");
        string ben = Reg.GetPlayerId();
        Start("b");
        Shown("ChooseGrade: Ben's Grade");
        Assert.Equal(ben, Reg.GetPlayerId());

        // A third device: several players to pick from, the server's edit among them; the pick outlasts a restart.
        Start("c");
        LogIn(email, "secret");
        Shown("panel PickPlayerPanel");
        string pick = Show();
        Assert.Contains("PlayerName: Annie\n  Grade: Grade 1", pick.Replace("\r", ""));
        Assert.Contains("PlayerName: Ben", pick);
        Run("click Ben");
        Shown("ChooseGrade: Ben's Grade");
        Start("c");
        Shown("ChooseGrade: Ben's Grade");
        Assert.Equal(ben, Reg.GetPlayerId());
    }

    [Fact]
    public void ContentIsDownloadedAtTheFirstStartOnly()
    {
        Start("a", false);
        Engine.Frame();
        Assert.InRange(PlayerPrefs.GetFloat("syranex_baseSaved"), 0f, 1.99f);
        Until(() => PlayerPrefs.GetFloat("syranex_baseSaved") >= 2f);
        var subtopics = DataContext.Instance.Get<Subtopic>(x => true).Select(x => x.id).ToList();
        Assert.Contains("g1-add10", subtopics);
        Assert.Contains("g2-cmp50", subtopics);
        Scene.Settle();
        Run("click SkipSignUpButton");
        Shown("panel GenderPanel");
        Wizard("Male", 1, "tim");
        Shown("TopicName: Simple Addition");
        Assert.DoesNotContain("LoadScreenPanel", Show());

        // A later start keeps what was saved and does not download again; the saved player's Mathlab lists each topic once.
        Start("a", false);
        Engine.Frame();
        Assert.Equal(2f, PlayerPrefs.GetFloat("syranex_baseSaved"));
        Scene.Settle();
        Assert.Single(Show().Split('\n'), l => l.Contains("TopicName: Simple Addition"));

        // A start with the saved player whose content must be downloaded again: the load screen, then the Mathlab with topics.
        Start("a", false);
        PlayerPrefs.SetFloat("syranex_baseSaved", 1f);
        foreach (var f in Directory.GetFiles(dir, "*.Subtopic.json", SearchOption.AllDirectories)) File.Delete(f);
        Engine.Frame();
        Assert.True(SyranexLoadScreen.INSTANCE.LoadScreenPanel.activeSelf);
        Until(() => !SyranexLoadScreen.INSTANCE.LoadScreenPanel.activeSelf);
        Shown("TopicName: Simple Addition");

        // A reply without the subtopic list: the error shown and nothing counted as saved, so the next start downloads again.
        var probe = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
        probe.Start();
        string url = "http://127.0.0.1:" + ((System.Net.IPEndPoint)probe.LocalEndpoint).Port + "/";
        probe.Stop();
        using var server = new System.Net.HttpListener { Prefixes = { url } };
        server.Start();
        server.BeginGetContext(r => server.EndGetContext(r).Response.Close(System.Text.Encoding.UTF8.GetBytes("{}"), false), null);
        Environment.SetEnvironmentVariable("SYRANEX_BACKEND_URL", url);
        Start("c", false);
        Until(() => Show().Contains("LoadError: Error in SaveSubtopics"));
        Assert.InRange(PlayerPrefs.GetFloat("syranex_baseSaved"), 0f, 1.99f);

        // Without a network the error text says so, and nothing counts as saved.
        Start("b", false);
        Application.internetReachability = NetworkReachability.NotReachable;
        Scene.Settle();
        Assert.Contains("LoadError: Please check your internet connection", Show());
        Assert.Equal(0f, PlayerPrefs.GetFloat("syranex_baseSaved"));
    }

    [Fact]
    public void LoadScreenFollowsTheSavedProgressAndTheOverlayTheLearningScreens()
    {
        Start("a");
        Run("click SkipSignUpButton");
        Shown("panel GenderPanel");
        Wizard("Female", 2, "zoe");
        var load = SyranexLoadScreen.INSTANCE;
        var ui = SyranexUI.Instance;
        var toggled = new List<bool>();
        ui.UIToggleEvent += toggled.Add;

        // Home leaves the learning screens: the overlay hidden, the learning scripts running on.
        Assert.True(ui.IsEnabled());
        Run("click HomeButton");
        Assert.False(ui.IsEnabled());
        Assert.False(ui.gameObject.activeSelf);
        Assert.True(SyranexRegistration.INSTANCE.isActiveAndEnabled);

        // Halfway saved: the panel shows half the pie until the save is done.
        PlayerPrefs.SetFloat("syranex_baseSaved", 1f);
        Run("call SyranexMathlab.ShowLoadScreenForMathlab");
        Assert.True(load.LoadScreenPanel.activeSelf);
        Assert.Equal(new List<float> { 0.5f, 0.5f }, load.LoadingPie.sliceValues);
        Run("wait 1");
        Assert.DoesNotContain("panel MathlabPanel", Show());
        PlayerPrefs.SetFloat("syranex_baseSaved", 2f);
        Shown("panel MathlabPanel");
        Assert.False(load.LoadScreenPanel.activeSelf);

        // The learning shop raises the overlay again.
        Run("click LearningShopButton");
        Assert.True(ui.IsEnabled());
        Assert.True(ui.gameObject.activeSelf);
        Assert.Equal(new List<bool> { false, true }, toggled);
    }
}

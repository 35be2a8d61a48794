using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using Syranex.Core.Entities;
using Syranex.Core.Entities.Questions;
using Syranex.LearningAPI.BusinessLogicLayer;
using Syranex.LearningAPI.DataLayer;
using Syranex.LearningAPI.Network;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Starts the backend stand-in on a free loopback port, in this process, and points the client at it.
public static class TestBackend
{
    static string url;

    public static string Start()
    {
        if (url != null) return url;
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        var main = Assembly.Load("Backend").GetType("Program").GetMethod("Main", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public);
        new Thread(() => main.Invoke(null, new object[] { new[] { port.ToString() } })) { IsBackground = true }.Start();
        url = "http://127.0.0.1:" + port;
        for (int i = 0; i < 100; i++)
        {
            try { using (var c = new TcpClient("127.0.0.1", port)) break; } catch (SocketException) { Thread.Sleep(50); }
        }
        return url;
    }
}

public class BackendRoundTripTests : GameDataTest
{
    public BackendRoundTripTests()
    {
        Environment.SetEnvironmentVariable("SYRANEX_BACKEND_URL", TestBackend.Start());
        Engine.Reset();
        DataContext.Instance.Setup(Path.Combine(dir, "db"));
    }

    static Hashtable Reply(WWW www)
    {
        Assert.True(string.IsNullOrEmpty(www.error), www.error + " " + www.text);
        return (Hashtable)Json.JsonDecode(www.text);
    }

    [Fact]
    public void SignUpLogInAndDownloadContentThroughTheClientsManagers()
    {
        var users = new UserManager();
        string email = "parent" + Guid.NewGuid().ToString("N") + "@example.com";
        string userId = Reply(users.CreateUser(email, "secret"))["Id"] as string;
        Assert.False(string.IsNullOrEmpty(userId));
        Assert.NotNull(users.CreateUser(email, "other").error);

        string playerId = Reply(users.CreatePlayer(userId, "Kim", "1", "girl"))["PlayerId"] as string;
        var login = Reply(users.Login(email, "secret", false));
        Assert.Equal(userId, login["UserId"]);
        Assert.Equal(playerId, ((Hashtable)((ArrayList)login["UserNames"])[0])["Id"]);
        Assert.NotNull(users.Login(email, "wrong", false).error);

        var host = new GameObject("downloader").AddComponent<MonoBehaviour>();
        var errorText = new GameObject("error").AddComponent<Text>();
        new QuestionManager().DownLoad(host, errorText);
        for (int i = 0; i < 600 && PlayerPrefs.GetFloat("syranex_baseSaved") < 2f; i++) { Engine.Frame(); Thread.Sleep(5); }

        Assert.Equal(2f, PlayerPrefs.GetFloat("syranex_baseSaved"));
        var subtopics = DataContext.Instance.Get<Subtopic>(x => true).ToList();
        Assert.True(subtopics.Count >= 4);
        Assert.Contains(subtopics, s => s.qList.Any());
    }
}

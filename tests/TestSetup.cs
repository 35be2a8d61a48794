using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using Host;
using UnityEngine;
using Xunit;

// The engine stand-in keeps one scene in static state, as the engine does: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Starts the backend stand-in on a free loopback port, in this process (once; again on another port if that one was
// taken meanwhile).
public static class TestBackend
{
    static string url;

    public static string Start()
    {
        while (url == null)
        {
            var main = Assembly.Load("Backend").GetType("Program").GetMethod("Main", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public);
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            bool failed = false;
            new Thread(() => { try { main.Invoke(null, new object[] { new[] { port.ToString() } }); } catch (TargetInvocationException) { failed = true; } }) { IsBackground = true }.Start();
            for (int i = 0; i < 100 && !failed && url == null; i++)
                try { using (new TcpClient("127.0.0.1", port)) url = "http://127.0.0.1:" + port; } catch (SocketException) { Thread.Sleep(50); }
        }
        return url;
    }
}

// Each test plays on its own data folder (saved game and local database), removed with the scene after it, and the
// learning client talks to the backend stand-in on this machine.
public abstract class GameDataTest : IDisposable
{
    protected readonly string dir = Path.Combine(Path.GetTempPath(), "game_tests_" + Guid.NewGuid().ToString("N"));

    protected GameDataTest()
    {
        Environment.SetEnvironmentVariable("GAME_DATA_PATH", dir);
        Environment.SetEnvironmentVariable("SYRANEX_BACKEND_URL", TestBackend.Start());
    }

    public virtual void Dispose()
    {
        Engine.Reset();
        // The client's background threads may still be writing there for a moment.
        for (int i = 0; Directory.Exists(dir); i++)
            try { Directory.Delete(dir, true); } catch (IOException) when (i < 50) { Thread.Sleep(20); }
    }

    protected static string Show() => Commands.Run("show");

    /// <summary>Frames (with a little wall time for the client's threads and HTTP) until done.</summary>
    protected static void Until(Func<bool> done)
    {
        var clock = System.Diagnostics.Stopwatch.StartNew();
        while (!done() && clock.Elapsed.TotalSeconds < 30) { Engine.Frame(); Thread.Sleep(1); }
        Assert.True(done(), Show());
    }
}

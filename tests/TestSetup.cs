using System;
using System.IO;
using System.Threading;
using Host;
using UnityEngine;
using Xunit;

// The engine stand-in keeps one scene in static state, as the engine does: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test plays on its own data folder (saved game and local database), removed with the scene after it.
public abstract class GameDataTest : IDisposable
{
    protected readonly string dir = Path.Combine(Path.GetTempPath(), "game_tests_" + Guid.NewGuid().ToString("N"));

    protected GameDataTest()
    {
        Environment.SetEnvironmentVariable("GAME_DATA_PATH", dir);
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

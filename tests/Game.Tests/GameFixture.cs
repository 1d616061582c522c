using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using FennoRo.GamePlay;
using StudioServer;
using UnityEngine;
using Xunit;

/// <summary>
/// The game's singletons live once per process, so every test shares one fixture: a data folder
/// of its own, the game server stand-in (reached through HTTP_PROXY, as the README says) and, once
/// a test asks for it, the game booted the way the boot scene does it.
/// </summary>
public sealed class GameFixture : IDisposable
{
    private bool _booted;

    public GameFixture()
    {
        DataPath = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
        Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", DataPath);
        Server = new GameServer(0);
        Server.Start();
        Environment.SetEnvironmentVariable("HTTP_PROXY", "http://127.0.0.1:" + Server.Port);
        Environment.SetEnvironmentVariable("NO_PROXY", "127.0.0.1,localhost");
    }

    public string DataPath { get; private set; }

    public GameServer Server { get; private set; }

    /// <summary>
    /// What Unity does with the boot scene: one GameManagerAgent, then frames until the content is loaded.
    /// </summary>
    public void Boot()
    {
        if (_booted)
        {
            return;
        }
        _booted = true;
        new GameObject("GameManagerAgent").AddComponent<GameManagerAgent>();
        RunUntil(() => GameManager.Instance.Inventory != null);
    }

    /// <summary>
    /// Runs frames until the condition holds; HTTP answers arrive in the background, so frames
    /// are paced a little and the wait is bounded in real time.
    /// </summary>
    public static void RunUntil(Func<bool> condition, double seconds = 15)
    {
        Stopwatch clock = Stopwatch.StartNew();
        while (!condition())
        {
            Assert.True(clock.Elapsed.TotalSeconds < seconds, "timed out waiting for the game");
            EngineLoop.RunFrame();
            Thread.Sleep(1);
        }
    }

    public void Dispose()
    {
        Server.Stop();
    }
}

[CollectionDefinition("Game")]
public class GameCollection : ICollectionFixture<GameFixture>
{
}

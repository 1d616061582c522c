using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Text.Json.Nodes;
using System.Threading;
using FennoRo.GamePlay;
using RalviTra.Library.IO;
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
    /// are paced (the game's own time-outs, such as the ghost's 8 seconds, count frames) and the
    /// wait is bounded in real time.
    /// </summary>
    public static void RunUntil(Func<bool> condition, double seconds = 15)
    {
        Stopwatch clock = Stopwatch.StartNew();
        while (!condition())
        {
            Assert.True(clock.Elapsed.TotalSeconds < seconds, "timed out waiting for the game");
            EngineLoop.RunFrame();
            Thread.Sleep(5);
        }
    }

    public string SavePath(string fileName)
    {
        return Path.Combine(DataPath, "SaveData", fileName);
    }

    /// <summary>
    /// A save file (Inventory.json, Statistics.json) as the game last wrote it.
    /// </summary>
    public Hashtable SavedJson(string fileName)
    {
        return (Hashtable)MiniJSON.JsonDecode(File.ReadAllText(SavePath(fileName)));
    }

    /// <summary>
    /// The PlayerPrefs as the engine stand-in keeps them: "Ints", "Floats" and "Strings" by key.
    /// </summary>
    public JsonNode SavedPrefs()
    {
        return JsonNode.Parse(File.ReadAllText(Path.Combine(DataPath, "PlayerPrefs.json")));
    }

    /// <summary>
    /// A whole number read by MiniJSON, which reads every number as a double.
    /// </summary>
    public static int Number(object value)
    {
        return Convert.ToInt32(value);
    }

    /// <summary>
    /// Active missions as Statistics.json keeps them: pairs of mission id and amount.
    /// </summary>
    public static ArrayList SavedMissions(params int[] idsAndAmounts)
    {
        var missions = new ArrayList();
        for (int i = 0; i < idsAndAmounts.Length; i += 2)
        {
            missions.Add(new Hashtable { { "mission_id", idsAndAmounts[i] }, { "amount", idsAndAmounts[i + 1] } });
        }
        return missions;
    }

    /// <summary>
    /// The console while the action runs: the engine stand-in logs OpenURL, Quit and the game's
    /// Debug.Log there.
    /// </summary>
    public static string Log(Action action)
    {
        TextWriter console = Console.Out;
        var log = new StringWriter();
        Console.SetOut(TextWriter.Synchronized(log));
        try
        {
            action();
        }
        finally
        {
            Console.SetOut(console);
        }
        return log.ToString();
    }

    public static GameObject Child(GameObject parent, string name)
    {
        var child = new GameObject(name);
        child.transform.parent = parent.transform;
        return child;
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

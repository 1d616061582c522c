/*
 * Tests the studio library and the audio manager on their own: real-time coroutine waits,
 * localization tables, audio sets loaded from XML text, MiniJSON encoding and decoding, and a
 * signed server request. None of these tests calls the fixture's Boot; they join the "Game"
 * collection only to share its singletons. Where a test changes Time.timeScale, the active
 * language or the loaded audio sets, a finally block undoes it for the tests that follow. The
 * helpers build TextAssets through a non-public constructor, collect audio load events, put
 * English back and run a local HTTP listener that records requests and answers with a fixed reply.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using RalviTra.Library.Audio;
using RalviTra.Library.Extensions;
using RalviTra.Library.IO;
using RalviTra.Library.Localization;
using RalviTra.Library.Net;
using UnityEngine;
using Xunit;

/// <summary>
/// The studio library (RalviTra.Library) and the audio manager, each on its own, without booting the game.
/// </summary>
[Collection("Game")]
public class LibraryTests
{
    /// <summary>
    /// Takes the fixture only to join the collection; nothing is booted.
    /// </summary>
    public LibraryTests(GameFixture fixture)
    {
    }

    [Fact]
    public void ACoroutineStartedThroughCoroutineStarterWaitsRealSecondsAcrossPausedFrames()
    {
        var done = false;
        // Waits 0.2 real seconds through a coroutine on CoroutineStarter, then sets the flag.
        IEnumerator WaitThenMark()
        {
            yield return CoroutineStarter.Instance.StartCoroutine(0.2f.WaitForRealSeconds());
            done = true;
        }

        // With timeScale at 0 a scaled wait would never end, so finishing proves the wait counts
        // real time.
        Time.timeScale = 0f;
        try
        {
            CoroutineStarter.Instance.StartCoroutine(WaitThenMark());
            // Three frames are not yet 0.2 real seconds; ten frames in all are.
            EngineLoop.RunFrames(3);
            Assert.False(done);
            EngineLoop.RunFrames(7);
            Assert.True(done);
        }
        finally
        {
            Time.timeScale = 1f;
        }
    }

    [Fact]
    public void LocalizationSwitchesBetweenLoadedLanguagesAndFillsArguments()
    {
        var loaded = new List<string>();
        // Records each language code as its load event fires, in load order.
        LanguageLoadedEventHandler onLoaded = (localization, eventArgs) => loaded.Add(eventArgs.LanguageCode);
        Localization.Instance.LanguageLoadedEvent += onLoaded;
        try
        {
            // A "#" line and a blank line are skipped; "\\n" puts a backslash and n in the file,
            // which the table turns into a newline.
            Localization.Instance.LoadLanguage("xa", Text("xa", "# test language A\ngreeting=Hello {0}, you have {1} coins\n\nlines=one\\ntwo\n"));
            // A byte order mark and Windows line ends, as an editor on Windows saves the file.
            Localization.Instance.LoadLanguage("xb", Text("xb", "\uFEFFgreeting=Hoi {0}, je hebt {1} munten\r\nlines=een\\ntwee\r\n"));
            Assert.Equal(new[] { "xa", "xb" }, loaded);

            // "XA" activates "xa", so language codes match whatever their case.
            Assert.True(Localization.Instance.SetLanguageActive("XA"));
            // {0} and {1} are filled from the arguments in order.
            Assert.Equal("Hello Yeti, you have 12 coins", Localization.Instance.GetLocalizedString("greeting", "Yeti", 12));
            Assert.Equal("one\ntwo", Localization.Instance.GetLocalizedString("lines"));

            Assert.True(Localization.Instance.SetLanguageActive("xb"));
            Assert.Equal("Hoi Yeti, je hebt 12 munten", Localization.Instance.GetLocalizedString("greeting", "Yeti", 12));
            Assert.Equal("een\ntwee", Localization.Instance.GetLocalizedString("lines"));
        }
        finally
        {
            Localization.Instance.LanguageLoadedEvent -= onLoaded;
            RestoreEnglish();
        }
    }

    [Fact]
    public void LocalizationKeepsItsActiveLanguageWhenAskedForWhatItLacks()
    {
        try
        {
            Localization.Instance.LoadLanguage("xc", Text("xc", "title=Yeti\n"));
            Assert.True(Localization.Instance.SetLanguageActive("xc"));

            // A key the table lacks comes back as the key itself.
            Assert.Equal("no_such_key", Localization.Instance.GetLocalizedString("no_such_key"));
            // An unknown language returns false and leaves xc active, as the next assert shows.
            Assert.False(Localization.Instance.SetLanguageActive("xz"));
            Assert.Equal("Yeti", Localization.Instance.GetLocalizedString("title"));

            // Loading the active language again replaces the table that is read.
            Localization.Instance.LoadLanguage("xc", Text("xc", "title=Yeti Ski\n"));
            Assert.Equal("Yeti Ski", Localization.Instance.GetLocalizedString("title"));
        }
        finally
        {
            RestoreEnglish();
        }
    }

    /// <summary>
    /// A placeholder clip of the tests' own in a temporary folder, so that the game's audio sets (which share
    /// Audio/Blank) don't own it too; Resources.Load takes an absolute path as it is. Returns the clip's path.
    /// </summary>
    private static string ShipTestClip()
    {
        string folder = Directory.CreateTempSubdirectory().FullName;
        // Copies Blank.wav from the test output folder under a name of its own.
        File.Copy(Path.Combine(AppContext.BaseDirectory, "Resources", "Audio", "Blank.wav"), Path.Combine(folder, "TestClip.wav"));
        // Returns the path without extension, as Resources.Load is given it.
        return Path.Combine(folder, "TestClip");
    }

    [Fact]
    public void AudioManagerLoadsAnAudioSetFromResourcesAndUnloadsIt()
    {
        string clip = ShipTestClip();
        try
        {
            // Exercises an XML comment, the mixed-case AudioPath element, a path with no clip
            // behind it and an entry with no path.
            var loaded = Assert.Single(LoadAudioSet("Test-Menu", Text("TestMenu",
                "<audioset>\n" +
                "  <!-- clips of the test set -->\n" +
                "  <audiopath audio_key=\"test_click\" path=\"" + clip + "\"/>\n" +
                "  <AudioPath audio_key=\"test_missing\" path=\"Audio/NoSuchClip\"/>\n" +
                "  <audiopath audio_key=\"test_no_path\"/>\n" +
                "</audioset>")));
            Assert.True(loaded.Success);
            // The set's name is reported in lower case and found whatever its case.
            Assert.Equal("test-menu", loaded.AudioSetName);
            Assert.True(AudioManager.Instance.IsAudioSetLoaded("TEST-MENU"));

            // A clip that loaded plays at once and is named after its file.
            var click = AudioManager.Instance.Play2DSoundFx("tests", "test_click");
            Assert.Equal("TestClip", click.clip.name);
            Assert.True(click.isPlaying);
            // A key whose clip was not found and a key without a path both play nothing and return
            // null.
            Assert.Null(AudioManager.Instance.Play2DSoundFx("tests", "test_missing"));
            Assert.Null(AudioManager.Instance.Play2DSoundFx("tests", "test_no_path"));

            AudioManager.Instance.UnLoadAudioSet("Test-Menu");
            Assert.False(AudioManager.Instance.IsAudioSetLoaded("test-menu"));
            // After unloading, the set's keys play nothing.
            Assert.Null(AudioManager.Instance.Play2DSoundFx("tests", "test_click"));
        }
        finally
        {
            // Unloads again and removes the temporary folder even when an assert failed.
            AudioManager.Instance.UnLoadAudioSet("test-menu");
            Directory.Delete(Path.GetDirectoryName(clip), true);
        }
    }

    [Fact]
    public void AudioManagerKeepsAClipTwoSetsShareAndReportsABrokenSet()
    {
        string clip = ShipTestClip();
        try
        {
            // Both sets point at the same clip file under different keys.
            AudioManager.Instance.LoadAudioSet("test-level", Text("TestLevel", "<audioset><audiopath audio_key=\"test_jump\" path=\"" + clip + "\"/></audioset>"));
            AudioManager.Instance.LoadAudioSet("test-hud", Text("TestHud", "<audioset><audiopath audio_key=\"test_coin\" path=\"" + clip + "\"/></audioset>"));
            AudioManager.Instance.UnLoadAudioSet("test-level");
            // Unloading the first set keeps the clip the second still uses.
            Assert.NotNull(AudioManager.Instance.Play2DSoundFx("tests", "test_coin"));
            AudioManager.Instance.UnLoadAudioSet("test-hud");
            Assert.Null(AudioManager.Instance.Play2DSoundFx("tests", "test_coin"));

            // The unclosed element makes the XML invalid; the load raises one event reporting
            // failure and leaves the set unloaded.
            var failed = Assert.Single(LoadAudioSet("test-broken", Text("TestBroken", "<audioset><audiopath audio_key=\"test_x\" path=\"" + clip + "\">")));
            Assert.False(failed.Success);
            Assert.Equal("test-broken", failed.AudioSetName);
            Assert.False(AudioManager.Instance.IsAudioSetLoaded("test-broken"));
        }
        finally
        {
            AudioManager.Instance.UnLoadAudioSet("test-level");
            AudioManager.Instance.UnLoadAudioSet("test-hud");
            Directory.Delete(Path.GetDirectoryName(clip), true);
        }
    }

    [Fact]
    public void MiniJsonWritesAndReadsBackNestedObjectsArraysAndNumbers()
    {
        // Covers quotes, a backslash, a newline and an accented letter, an int, a float, a bool, a
        // null and nested arrays and objects.
        var ghost = new Hashtable
        {
            { "name", "Yeti \"Big\" \\ Foot\n\u00e9" },
            { "coins", 1200 },
            { "ratio", 0.25f },
            { "pro", true },
            { "friend", null },
            { "runs", new ArrayList { new Hashtable { { "level", 3 }, { "times", new List<double> { 1.5, -0.002 } } }, "free ride" } },
        };

        var json = MiniJSON.JsonEncode(ghost);
        // The int is written without a decimal part and the float as 0.25.
        Assert.Contains("\"coins\":1200", json);
        Assert.Contains("\"ratio\":0.25", json);

        var read = (Hashtable)MiniJSON.JsonDecode(json);
        Assert.Equal(6, read.Count);
        Assert.Equal("Yeti \"Big\" \\ Foot\n\u00e9", read["name"]);
        // Numbers come back as doubles, so the coins go through ToString: 1200.0 prints as "1200".
        Assert.Equal(1200, int.Parse(read["coins"].ToString()));
        Assert.Equal(0.25, read["ratio"]);
        Assert.Equal(true, read["pro"]);
        // The null value keeps its key after the round trip.
        Assert.True(read.ContainsKey("friend"));
        Assert.Null(read["friend"]);
        var runs = (ArrayList)read["runs"];
        Assert.Equal("free ride", runs[1]);
        var run = (Hashtable)runs[0];
        Assert.Equal(3.0, run["level"]);
        Assert.Equal(new ArrayList { 1.5, -0.002 }, (ArrayList)run["times"]);

        var spaced = (Hashtable)MiniJSON.JsonDecode(" { \"a\" : [ 1e2 , { } , [ ] ] , \"s\" : \"\\u0041\\/\\t\" } ");
        Assert.Equal(new ArrayList { 100.0, new Hashtable(), new ArrayList() }, (ArrayList)spaced["a"]);
        Assert.Equal("A/\t", spaced["s"]);
    }

    [Theory]
    [InlineData("{\"a\" 1}")]
    [InlineData("[1,2")]
    [InlineData("\"bad \\x escape\"")]
    [InlineData("{} []")]
    public void MiniJsonReturnsNullForInvalidJson(string json)
    {
        // Each case gives null: a missing colon, an unclosed array, an unknown escape and content
        // after the first value.
        Assert.Null(MiniJSON.JsonDecode(json));
    }

    [Fact]
    public void ServerRequestSignsItsArgumentsAndFailsForAReplyThatIsNotAJsonObject()
    {
        var requests = new ConcurrentQueue<HttpListenerRequest>();
        // The reply is a JSON array, not an object, so the request must fail.
        var listener = Listen("[{\"success\": true}]", requests, out string host);
        var server = new Server(host);
        try
        {
            // The signature is the MD5 of the argument values joined in order, then "secret": here
            // "Yeti Rider&Co1200secret".
            server.SignatureCalculation = args => Server.CreateMd5Hash(string.Concat(args.Select(arg => arg.Value)) + "secret");
            var replies = new List<object[]>();
            var args = new Dictionary<string, string> { { "name", "Yeti Rider&Co" }, { "points", "1200" } };

            // GetRequest returns true at once; the callback comes later, so the test waits for it.
            Assert.True(server.GetRequest("leaderboard/submit", args, (success, response, values) => replies.Add(new object[] { success, response })));
            GameFixture.RunUntil(() => replies.Count > 0);

            // A reply that is not a JSON object gives success false and a null response.
            Assert.Equal(new object[] { false, null }, Assert.Single(replies));
            // The lowercase hex MD5 the server should send; the listener's parsed query string
            // must carry it.
            var expectedSignature = Convert.ToHexStringLower(MD5.HashData(Encoding.UTF8.GetBytes("Yeti Rider&Co1200secret")));
            Assert.Equal(expectedSignature, Assert.Single(requests).QueryString["signature"]);
        }
        finally
        {
            // Disposing the server and stopping the listener end the background loop.
            server.Dispose();
            listener.Stop();
        }
    }

    /// <summary>
    /// Loads the audio set and returns the AudioSetLoadedEvents the load raised.
    /// </summary>
    private static List<AudioSetLoadedEventArgs> LoadAudioSet(string name, TextAsset audioSet)
    {
        var events = new List<AudioSetLoadedEventArgs>();
        AudioManager.AudioSetLoadedEventHandler onLoaded = (audioManager, eventArgs) => events.Add(eventArgs);
        // The handler is removed in finally, so later loads don't add to this list.
        AudioManager.Instance.AudioSetLoadedEvent += onLoaded;
        try
        {
            AudioManager.Instance.LoadAudioSet(name, audioSet);
        }
        finally
        {
            AudioManager.Instance.AudioSetLoadedEvent -= onLoaded;
        }
        return events;
    }

    /// <summary>
    /// A text file of the Resources folder as the engine hands it over.
    /// </summary>
    private static TextAsset Text(string name, string contents)
    {
        // The engine's non-public constructor taking a name and the file's bytes, here the UTF-8
        // of contents.
        return (TextAsset)Activator.CreateInstance(typeof(TextAsset), BindingFlags.Instance | BindingFlags.NonPublic, null, new object[] { name, Encoding.UTF8.GetBytes(contents) }, null);
    }

    /// <summary>
    /// Other tests read the shared Localization in English, which the boot loads from Resources.
    /// </summary>
    private static void RestoreEnglish()
    {
        // Reloads from Resources only when English is no longer loaded.
        if (!Localization.Instance.SetLanguageActive("en"))
        {
            Localization.Instance.LoadLanguage("en", Resources.Load("Data/Localization/en") as TextAsset);
            Localization.Instance.SetLanguageActive("en");
        }
    }

    /// <summary>
    /// An HTTP server on 127.0.0.1 and a free port that records each request and answers with reply.
    /// </summary>
    private static HttpListener Listen(string reply, ConcurrentQueue<HttpListenerRequest> requests, out string host)
    {
        // Port 0 makes the system pick a free port; the probe is stopped so the HTTP listener can
        // bind it.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        host = "127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();

        var listener = new HttpListener();
        listener.Prefixes.Add("http://" + host + "/");
        listener.Start();
        // Background loop: each request is queued before the reply is written, so a test that has
        // its reply finds the request already recorded.
        Task.Run(async () =>
        {
            while (listener.IsListening)
            {
                var context = await listener.GetContextAsync();
                requests.Enqueue(context.Request);
                var body = Encoding.UTF8.GetBytes(reply);
                context.Response.ContentType = "application/json";
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
        });
        return listener;
    }
}

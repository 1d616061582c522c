using System;
using System.Linq;
using FennoRo.GamePlay;
using FennoRo.Network;
using StudioServer;
using UnityEngine;
using Xunit;
using static GameFixture;

/// <summary>
/// Free ride, cutscenes, achievements through Play Games (the Android centre
/// and its Java side), and the super-time challenge across a chapter's levels. The FreeRide and
/// cutscene scenes are built here the way LevelScene builds a story level: only what the scene
/// holds, when the game asks for it. Each test leaves the game in the menu, logged out.
/// </summary>
[Collection("Game")]
public class FreeRideCutsceneTests : IDisposable
{
    private const long Anna = 100002;

    /// <summary>
    /// Java's answer to GameServices.GetAchievements ("k:v;k:v|..."): the accept-challenge
    /// achievement by its Play id, and the free-ride ones by the game's ids, which AndroidAchievement
    /// passes through (it maps no Play id to them, and their Play ids are not in the project).
    /// </summary>
    private const string PlayGamesAchievements =
        "state:1;id:CgkI8bnh8uQGEAIQAw;description:Accept a challenge;name:Challenge accepted" +
        "|state:1;id:CgkI8bnh8uQGEAIQCw;description:Rewind time;name:Rewinder" +
        "|state:1;id:grp.YSG_Freeride1;description:Ride 5000 m in free ride;name:Wanderer" +
        "|state:1;id:grp.YSG_Freeride2;description:Ride 10000 m in free ride;name:Explorer" +
        "|state:2;id:grp.YSG_Freeride3;description:Ride 100000 m in free ride;name:Nomad" +
        "|state:2;id:grp.YSG_Freeride4;description:Ride 1000000 m in free ride;name:Yeti of the mountains";

    private readonly GameFixture _fixture;

    public FreeRideCutsceneTests(GameFixture fixture)
    {
        _fixture = fixture;
        fixture.Boot();
        GameFixture.RunUntil(() => LevelScene.MenuUI() != null && !GameManager.Instance.TransitionManager.TransitionInProgress);
    }

    public void Dispose()
    {
        Input.SetTouchesForTest();
        GameManager.Instance.IncomingChallenge = null;
        GameManager.Instance.OutgoingChallenge = null;
        LevelScene.BackToMenu();
        if (YetiFacebook.IsLoggedIn)
        {
            LevelScene.MenuUI().GetUIView("FacebookOptions").GetComponent<FacebookOptionsView>().OnDisconnectButtonClicked();
        }
    }

    private static AchievementManager Achievements
    {
        get { return NetworkManager.Instance.AchievementManager; }
    }

    [Fact]
    public void FreeRideStreamsPiecesCountsTheRideAndUnlocksItsAchievementsAtTheirDistances()
    {
        LoadPlayGamesAchievements();
        FreeRideManager freeRide = PlayFreeRide();

        // The start piece and, joined end to start, a random piece, the speed piece, a random piece.
        FreeRideTrigger[] pieces = Pieces(freeRide);
        Assert.Equal(4, pieces.Length);
        Assert.Equal("FRStart", pieces[0].transform.parent.name);
        Assert.Equal("FRSpeed(Clone)", pieces[2].transform.parent.name);
        for (int i = 1; i < pieces.Length; i++)
        {
            Assert.Equal(pieces[i - 1].EndPosition.position, pieces[i].StartPosition.position);
        }

        // The rider leaves the start piece and then the first random one: each end adds the speed
        // piece and a random one, whose colliders stream in one a frame, and drops the two oldest.
        Collider body = freeRide.YetiPlayer.MainRigidbody.GetComponent<Collider>();
        pieces[0].OnTriggerEnter(body);
        pieces[1].OnTriggerEnter(body);
        Transform newest = Pieces(freeRide).Last().transform.parent;
        Assert.Empty(newest.Find("Colliders").GetComponentsInChildren<BoxCollider>());
        EngineLoop.RunFrames(10);
        Assert.True(pieces[0] == null);
        Assert.True(pieces[1] == null);
        Assert.Equal(new[] { true, false, true, false, true, false }, Pieces(freeRide).Select(p => p is FreeRideSpeedTrigger));
        Assert.Equal(2, newest.Find("Colliders").GetComponentsInChildren<BoxCollider>().Length);
        Assert.Null(newest.GetComponent<FreeRideCollisionStreaming>());

        // The distance follows the yeti's travel; at 5000 the first achievement pops up in the run.
        Transform yeti = freeRide.YetiPlayer.Transform;
        for (int i = 1; i <= 6; i++)
        {
            yeti.position += new Vector3(800f, -600f, 0f);
            EngineLoop.RunFrame();
        }
        Assert.Equal(6000f, freeRide.TravelledDistance, 1);
        Assert.Equal(new[] { "grp.YSG_Freeride1" }, Achievements.CompletedAchievements.Select(a => a.AchievementId).Where(id => id.StartsWith("grp.YSG_Freeride")));
        Assert.Equal(new[] { "Wanderer" }, freeRide.UnlockedAchievements.Select(a => a.Name));
        UIManager ui = LevelScene.LevelUI();
        Assert.True(ui.IsUIViewVisible("AchievementUnlocked"));
        Assert.Equal("Ride 5000 m in free ride", ui.GetUIView("AchievementUnlocked").GetComponent<AchievementUnlockedView>().DescriptionLabel.text);

        yeti.position += new Vector3(4000f, -3000f, 0f);
        EngineLoop.RunFrame();
        Assert.Equal(new[] { "grp.YSG_Freeride1", "grp.YSG_Freeride2" }, Achievements.CompletedAchievements.Select(a => a.AchievementId).Where(id => id.StartsWith("grp.YSG_Freeride")));
    }

    [Fact]
    public void RewindingInFreeRideRestoresTheDistanceWithoutAJump()
    {
        FreeRideManager freeRide = PlayFreeRide();
        Transform yeti = freeRide.YetiPlayer.Transform;
        for (int i = 0; i < 10; i++)
        {
            yeti.position += new Vector3(100f, 0f, 0f);
            EngineLoop.RunFrame();
        }
        float ridden = freeRide.TravelledDistance;

        // Two fingers turning back a little (RewindInput's calls), then released.
        RecordData recorder = freeRide.PlayerDataRecorder;
        recorder.StartRewind();
        recorder.AddToRewindTimer(0.1f);
        recorder.StopRewind();
        float restored = freeRide.TravelledDistance;
        EngineLoop.RunFrames(3);

        Assert.InRange(restored, 0f, ridden - 100f);
        Assert.Equal(restored, freeRide.TravelledDistance);
    }

    [Fact]
    public void FreeRideRestartedFromTheInGameMenuPlaysAfterTheLoadingScreensTap()
    {
        FreeRideManager first = PlayFreeRide();
        UIManager ui = LevelScene.LevelUI();
        ui.GetUIView("ActionButtons").GetComponent<ActionButtonsView>().PauseButtonPressed();
        EngineLoop.RunFrame();

        PlayFreeRide(ui.GetUIView("InGameMenu").GetComponent<InGameMenuView>().RestartButtonPressed);
        Assert.True(first == null);
    }

    [Fact]
    public void ChapterCutscenePlaysAfterItsLevelButtonAndASecondTapSkipsItToTheChaptersFirstLevel()
    {
        UIManager menu = LevelScene.MenuUI();
        GameManager.Instance.Statistics.GetLevelInfo("C02L01").Unlock();
        LevelScene.ExpectCutscene("C02Cutscene", 60f);
        menu.GetUIView("StartMenu").GetComponent<StartMenuView>().OnStoryButtonClicked();
        EngineLoop.RunFrames(5);
        LevelButton button = menu.GetUIView("LevelLoad").GetComponentsInChildren<LevelButton>(true).Single(b => b.ChapterIndex == 2 && b.LevelIndex == 1);
        UIEventListener.Get(button.gameObject).onClick(button.gameObject);

        GameFixture.RunUntil(() => GameManager.Instance.CutsceneManager != null && !GameManager.Instance.TransitionManager.TransitionInProgress);
        CutsceneManager cutscene = GameManager.Instance.CutsceneManager;
        EngineLoop.RunFrames(30);
        Assert.Equal(CutsceneManager.State.Playing, cutscene.CutsceneState);
        Assert.Null(LevelScene.MenuUI());
        UILabel hint = cutscene.GetComponentInChildren<SkipPopupView>().TextLabel;
        Assert.False(hint.enabled);

        // A first touch shows the hint; after its release a second touch skips.
        LevelScene level = LevelScene.Expect("C02L01");
        Input.SetTouchesForTest(new Touch(0, new Vector2(300f, 200f), TouchPhase.Began));
        EngineLoop.RunFrame();
        Assert.True(hint.enabled);
        Assert.Equal(CutsceneManager.State.Playing, cutscene.CutsceneState);
        Input.SetTouchesForTest();
        EngineLoop.RunFrame();
        Input.SetTouchesForTest(new Touch(1, new Vector2(300f, 200f), TouchPhase.Began));
        EngineLoop.RunFrame();
        Input.SetTouchesForTest();
        Assert.Equal(CutsceneManager.State.Finished, cutscene.CutsceneState);

        level.WaitUntilReady();
        Assert.Equal("C02L01", GameManager.Instance.CurrentLevelName);
        Assert.Null(GameManager.Instance.CutsceneManager);
        Assert.True(cutscene == null);
        level.TapLoadingScreen();
    }

    [Fact]
    public void AnUnlockReloadsTheAchievementsOnceFromJavasAnswer()
    {
        LoadPlayGamesAchievements();
        int loads = 0;
        AchievementManager.AchievementsLoadedHandler count = (manager, eventArgs) => loads++;
        Achievements.AchievementsLoadedEvent += count;
        try
        {
            // As a rewind's end does; the unlock asks Java for the list again.
            Achievements.UnlockAchievement("grp.YSG_Rewind");
            Assert.Contains("grp.YSG_Rewind", Achievements.CompletedAchievements.Select(a => a.AchievementId));
            AnswerAchievements();
            Assert.Equal(1, loads);
        }
        finally
        {
            Achievements.AchievementsLoadedEvent -= count;
        }
    }

    [Fact]
    public void AcceptedSuperTimeChallengeGoesOnThroughChapterOneAndIsCompletedWithItsTotalAtTheEnd()
    {
        LoadPlayGamesAchievements();
        LogIn();
        // Anna rode chapter 1 in 50 s; Tom accepted and has ridden levels 1 to 13 in 50 s. What
        // PlayChallenge, StartChallenge and those levels leave, the friend's ghost left out.
        StoredChallenge stored = SeedSuperTimeChallenge("01/50");
        IChallenge challenge = NetworkManager.Instance.ChallengeManager.Challenges.Single(c => c.ChallengeId == stored.ChallengeId);
        GameManager.Instance.IncomingChallenge = challenge;
        GameManager.Instance.ExtraChallengeValue = 50f;
        GameManager.Instance.CurrentGameState = GameManager.GameState.Challenge;

        LevelScene level14 = LevelScene.Expect("C01L14");
        GameManager.Instance.TransitionToLevel(1, 14, true);
        level14.WaitUntilReady();
        Assert.Contains("grp.YSG_ChallengeAccept", Achievements.CompletedAchievements.Select(a => a.AchievementId));
        level14.TapLoadingScreen();
        LevelScene level15 = LevelScene.Expect("C01L15");
        RideToTheEnd(level14);

        level15.WaitUntilReady();
        Assert.Equal(ChallengeStatus.Accepted, challenge.Status);
        Assert.Equal(1, stored.Status);
        level15.TapLoadingScreen();
        RideToTheEnd(level15);

        GameFixture.RunUntil(() => stored.Status == 2);
        Assert.Equal(1, stored.Winner);
    }

    [Fact]
    public void SuperTimeChallengeSentInChapterTwoGoesOnThroughItsLevelsAndIsSentAfterTheLast()
    {
        LogIn();
        // What the friends view's challenge select and the level select set (chapter 2, Anna),
        // then the level select's continue.
        GameManager.Instance.OutgoingChallenge = new SuperTimeChallenge { ChallengeTargetId = Anna, Chapter = 2 };
        int sent = _fixture.Server.Challenges.Count;
        LevelScene level1 = LevelScene.Expect("C02L01");
        GameManager.Instance.StartOutgoingChallenge();
        PlayChallengeRun(level1);
        LevelScene level2 = LevelScene.Expect("C02L02");
        RideToTheEnd(level1);
        float time = level1.LevelManager.PlayTime;

        PlayChallengeRun(level2);
        Assert.Equal(sent, _fixture.Server.Challenges.Count);
        // Levels 2 to 9 go on the same way; the rider is taken on to the chapter's last level.
        LevelScene level10 = LevelScene.Expect("C02L10");
        GameManager.Instance.TransitionToLevel(2, 10, true);
        PlayChallengeRun(level10);
        RideToTheEnd(level10);
        time += level10.LevelManager.PlayTime;

        GameFixture.RunUntil(() => GameManager.Instance.OutgoingChallenge == null);
        StoredChallenge stored = Assert.Single(_fixture.Server.Challenges.Skip(sent));
        Assert.Equal(new object[] { 3, Anna, "02" }, new object[] { stored.Type, stored.TargetUserId, stored.Data.Split('/')[0] });
        Assert.Equal(time, float.Parse(stored.Data.Split('/')[1]), 3);
        Assert.Equal(2, stored.GhostFile.Split(';').Length);
    }

    /// <summary>
    /// Play Games' list as Java answers the game's request (AchievementManager.Initialize, as after
    /// sign-in), every achievement still locked.
    /// </summary>
    private static void LoadPlayGamesAchievements()
    {
        Achievements.Initialize();
        AnswerAchievements();
        Assert.DoesNotContain(Achievements.CompletedAchievements, a => a.AchievementId == "grp.YSG_Freeride1");
    }

    /// <summary>
    /// What the Java side does with its answer: UnitySendMessage to the listener's object.
    /// </summary>
    private static void AnswerAchievements()
    {
        GameObject.Find("GameManagerAgent").SendMessage("AchievementsResult", PlayGamesAchievements);
    }

    /// <summary>
    /// The start menu's free ride button (or the given start), the FreeRide scene, the loading
    /// screen's tap.
    /// </summary>
    private static FreeRideManager PlayFreeRide(System.Action start = null)
    {
        FreeRideManager freeRide = null;
        Action<string> build = null;
        build = name =>
        {
            if (name == "FreeRide")
            {
                Application.LevelLoadRequested -= build;
                freeRide = BuildFreeRide();
            }
        };
        Application.LevelLoadRequested += build;
        if (start == null)
        {
            start = LevelScene.MenuUI().GetUIView("StartMenu").GetComponent<StartMenuView>().OnFreeRideButtonClicked;
        }
        start();
        GameFixture.RunUntil(() => freeRide != null && freeRide.LevelState == LevelManager.State.Ready && LevelScene.LoadingScreen() != null
            && !GameManager.Instance.TransitionManager.TransitionInProgress && LevelScene.LoadingScreen().TapToStartLabel.activeSelf);
        LevelScene.LoadingScreen().OnClick();
        EngineLoop.RunFrame();
        Assert.Equal(LevelManager.State.Playing, freeRide.LevelState);
        return freeRide;
    }

    /// <summary>
    /// The FreeRide scene: its root with the FreeRideManager, the game camera, the yeti (as a story
    /// level holds it; the free ride turns on its lower arm's collider) and the start piece, tagged
    /// FreeRide, with its end trigger and colliders. Pieces come from Prefabs/FreeRideMode.
    /// </summary>
    private static FreeRideManager BuildFreeRide()
    {
        GameObject root = new GameObject("FreeRide");
        root.SetActive(false);

        GameObject cameraObject = Child(root, "GameCamera");
        cameraObject.AddComponent<Camera>();
        cameraObject.AddComponent<RewindEffect>();
        cameraObject.AddComponent<PostRewindEffect>();
        GameCamera gameCamera = cameraObject.AddComponent<GameCamera>();

        YetiPlayer yeti = LevelScene.BuildYeti(Child(root, "YetiPlayer"));
        yeti.LeftJoints.LowerArm.gameObject.AddComponent<BoxCollider>();

        GameObject start = Child(root, "FRStart");
        start.tag = "FreeRide";
        start.AddComponent<FreeRideCollisionStreaming>().Collisions = new System.Collections.Generic.List<FreeRideCollisionStreaming.CollisionData>
        {
            new FreeRideCollisionStreaming.CollisionData { Position = new Vector3(50f, -15f, 0f), Rotation = Quaternion.identity, Scale = new Vector3(100f, 1f, 10f), Tag = "Untagged" }
        };
        GameObject end = Child(start, "End");
        end.transform.localPosition = new Vector3(100f, -30f, 0f);
        GameObject endTrigger = Child(start, "EndTrigger");
        endTrigger.transform.localPosition = end.transform.localPosition;
        endTrigger.AddComponent<BoxCollider>().isTrigger = true;
        FreeRideTrigger trigger = endTrigger.AddComponent<FreeRideTrigger>();
        trigger.StartPosition = Child(start, "Start").transform;
        trigger.EndPosition = end.transform;

        FreeRideManager freeRide = root.AddComponent<FreeRideManager>();
        freeRide.GameCamera = gameCamera;
        root.SetActive(true);
        return freeRide;
    }

    private static FreeRideTrigger[] Pieces(FreeRideManager freeRide)
    {
        return freeRide.GetComponentsInChildren<FreeRideTrigger>();
    }

    /// <summary>
    /// The loading screen's tap; an outgoing challenge's run starts with its hint, whose continue
    /// button resumes play.
    /// </summary>
    private static void PlayChallengeRun(LevelScene level)
    {
        level.WaitUntilReady();
        level.TapLoadingScreen();
        GameFixture.RunUntil(() => LevelScene.LevelUI().IsUIViewVisible("TutorialPopup"));
        GameManager.Instance.TutorialPopupView.OnContinueButtonClicked();
    }

    /// <summary>
    /// The yeti reaches the End checkpoint; then the frames of the level end.
    /// </summary>
    private static void RideToTheEnd(LevelScene level)
    {
        EngineLoop.RunFrames(3);
        level.End.OnTriggerEnter(level.YetiPlayer.MainRigidbody.GetComponent<Collider>());
        EngineLoop.RunFrame();
        Assert.Equal(LevelManager.State.Finished, level.LevelManager.LevelState);
    }

    /// <summary>
    /// The Facebook options view's connect button.
    /// </summary>
    private static void LogIn()
    {
        UIManager menu = LevelScene.MenuUI();
        menu.ShowUIView("FacebookOptions");
        menu.GetUIView("FacebookOptions").GetComponent<FacebookOptionsView>().OnConnectButtonClicked();
        GameFixture.RunUntil(() => YetiFacebook.IsLoggedIn);
        menu.HideUIView("FacebookOptions");
    }

    /// <summary>
    /// A super-time challenge Anna's game created for Tom and Tom accepted, loaded into the game.
    /// </summary>
    private StoredChallenge SeedSuperTimeChallenge(string data)
    {
        var stored = new StoredChallenge
        {
            ChallengeId = _fixture.Server.NextChallengeId++,
            Type = 3,
            StarterUserId = Anna,
            TargetUserId = 100001,
            SenderName = "Anna B.",
            Data = data,
            Status = 1,
            GhostFile = "20240101120000000"
        };
        _fixture.Server.Challenges.Add(stored);
        NetworkManager.Instance.ChallengeManager.LoadAllChallenges();
        GameFixture.RunUntil(() => NetworkManager.Instance.ChallengeManager.Challenges.Any(c => c.ChallengeId == stored.ChallengeId));
        return stored;
    }
}

/*
 * Drives story levels end to end through the shared game fixture. Each test reaches a level from
 * the menu, from a deep link or through LevelScene.Play, then steps the engine loop frame by frame
 * and checks which views show, the level state, the time scale and the saved JSON. The constructor
 * boots the game and selects the gyro controller. Dispose clears test touches and restores gyro
 * input before going back to the menu, so any test can follow any other in the "Game" collection.
 * The private helpers at the end build fingers and tutorial zones, find level buttons and give the
 * HUD its settling frames.
 */
using System;
using System.Collections;
using System.Linq;
using FennoRo.GamePlay;
using FennoRo.Network;
using RalviTra.Library.Social.Facebook;
using UnityEngine;
using Xunit;

/// <summary>
/// Story levels: level select to playing, the HUD, pause and the in-game
/// menu, crash, rewind, tricks, tutorial and challenge hints. Each test leaves the game in the menu.
/// </summary>
[Collection("Game")]
public class LevelTests : IDisposable
{
    /// <summary>
    /// Fixture shared by the collection; kept so tests can hand it to LevelScene.Play and read the
    /// saved JSON files through it.
    /// </summary>
    private readonly GameFixture _fixture;

    public LevelTests(GameFixture fixture)
    {
        _fixture = fixture;
        // Runs for every test, since xUnit builds a new LevelTests instance per test.
        _fixture.Boot();
        // Tests start on gyro input; the settings test switches to the touch wheel, and the
        // tutorial test counts on the wheel not being chosen.
        GameManager.Instance.Settings.InputType = Settings.InputControllers.GyroController;
    }

    public void Dispose()
    {
        // Lifts any fingers a rewind test left down, so the next test's frames see no touch.
        Input.SetTouchesForTest();
        // Set again here because TheHudFollowsPauseTheInGameSettingsAndResume leaves the wheel
        // chosen.
        GameManager.Instance.Settings.InputType = Settings.InputControllers.GyroController;
        LevelScene.BackToMenu();
    }

    [Fact]
    public void TappingAnUnlockedLevelLoadsItsSceneBehindTheLoadingScreenAndItsTapStartsPlay()
    {
        // The start menu must be visible before its story button is pressed.
        GameFixture.RunUntil(() => LevelScene.MenuUI() != null && LevelScene.MenuUI().IsUIViewVisible("StartMenu"));
        UIManager menu = LevelScene.MenuUI();
        // Only C01L02 is unlocked here, so chapter 1 level 2 can be loaded while chapter 2 level 7
        // keeps its lock.
        GameManager.Instance.Statistics.GetLevelInfo("C01L02").Unlock();
        menu.GetUIView("StartMenu").GetComponent<StartMenuView>().OnStoryButtonClicked();
        EngineLoop.RunFrames(5);
        Assert.True(menu.IsUIViewVisible("LevelLoad"));
        // Counts only "LockIcon" sprites: the unlocked first level has none and the locked one has
        // exactly one.
        Assert.Equal(0, LockIcons(Button(menu, 1, 1)));
        Assert.Equal(1, LockIcons(Button(menu, 2, 7)));

        // A tap on a locked level starts no transition and leaves the level list on screen.
        Click(Button(menu, 2, 7));
        EngineLoop.RunFrames(3);
        Assert.False(GameManager.Instance.TransitionManager.TransitionInProgress);
        Assert.True(menu.IsUIViewVisible("LevelLoad"));

        // The scene is expected before the click that loads it.
        LevelScene scene = LevelScene.Expect("C01L02");
        Click(Button(menu, 1, 2));
        // The game switches to story mode at the click itself, before the loading screen appears.
        Assert.Equal(GameManager.GameState.StoryMode, GameManager.Instance.CurrentGameState);
        GameFixture.RunUntil(() => LevelScene.LoadingScreen() != null);
        // A tap before the level stands is ignored.
        LevelScene.LoadingScreen().OnClick();
        // The loading screen is still up after the early tap, and the menu UI has already gone.
        Assert.NotNull(LevelScene.LoadingScreen());
        Assert.Null(LevelScene.MenuUI());

        scene.WaitUntilReady();
        // Once ready, the scene root, the game's current level name and its LevelManager all
        // belong to C01L02.
        Assert.Equal("C01L02", scene.Root.name);
        Assert.Equal("C01L02", GameManager.Instance.CurrentLevelName);
        Assert.Same(scene.LevelManager, GameManager.Instance.LevelManager);
        Assert.NotNull(LevelScene.LevelUI());
        // LevelManager.Start placed the rider at the Start checkpoint.
        Assert.Equal(scene.Start.transform.position, scene.YetiPlayer.Transform.position);

        // A tap once the level is ready dismisses the loading screen, starts the player recording
        // and shows the Stats HUD.
        scene.TapLoadingScreen();
        Assert.Null(LevelScene.LoadingScreen());
        Assert.Equal(RecordData.RecordState.Recording, scene.LevelManager.PlayerDataRecorder.State);
        Assert.True(LevelScene.LevelUI().IsUIViewVisible("Stats"));
    }

    [Fact]
    public void TheDeepLinkOfALevelOpensItBehindTheLoadingScreen()
    {
        GameFixture.RunUntil(() => LevelScene.MenuUI() != null && LevelScene.MenuUI().IsUIViewVisible("StartMenu"));
        // As in the first test, the scene is expected before the action that loads it.
        LevelScene scene = LevelScene.Expect("C01L02");
        // The native side hands the link to the agent's NativeListener (UnitySendMessage).
        GameObject.Find("GameManagerAgent").SendMessage("UrlOpened", "fennoro://level/l01-z02");
        // The test checks only that this link opens C01L02.
        scene.WaitUntilReady();
        Assert.Equal("C01L02", GameManager.Instance.CurrentLevelName);
        scene.TapLoadingScreen();
    }

    [Fact]
    public void TheHudFollowsPauseTheInGameSettingsAndResume()
    {
        // Chapter 1, level 2, which is C01L02 as the other tests name it.
        LevelScene scene = LevelScene.Play(_fixture, 1, 2);
        UIManager ui = LevelScene.LevelUI();
        Settle();
        // Visible returns names sorted ordinally, so each expected array is written in that order.
        Assert.Equal(new[] { "ActionButtons", "LandingInfo", "Stats", "TrickInfo" }, Visible(ui));

        ActionButtonsView buttons = ui.GetUIView("ActionButtons").GetComponent<ActionButtonsView>();
        // Pausing stops time, swaps the HUD for the in-game menu and shows the play button in
        // place of the pause button.
        buttons.PauseButtonPressed();
        Settle();
        Assert.Equal(LevelManager.State.Paused, scene.LevelManager.LevelState);
        Assert.Equal(0f, Time.timeScale);
        Assert.Equal(new[] { "ActionButtons", "InGameMenu", "StoreInstructions" }, Visible(ui));
        Assert.True(buttons.PlayButton.gameObject.activeSelf);
        Assert.False(buttons.PauseButton.gameObject.activeSelf);

        // The in-game settings: the wheel chosen, then back to the level.
        ui.GetUIView("InGameMenu").GetComponent<InGameMenuView>().SettingsButtonPressed();
        // The settings view is modal on top of the pause, so the state becomes PausedWithModalView
        // rather than Paused.
        Settle();
        Assert.Equal(LevelManager.State.PausedWithModalView, scene.LevelManager.LevelState);
        Assert.Contains("Settings", Visible(ui));
        SettingsGameView settings = ui.GetUIView("Settings").GetComponent<SettingsGameView>();
        // Choosing the touch input makes the WheelController view join the HUD once play resumes.
        settings.OnTouchButtonClicked();
        // Back from the in-game settings returns straight to playing, not to the pause menu.
        settings.OnBackButtonClicked();
        Settle();
        Assert.Equal(LevelManager.State.Playing, scene.LevelManager.LevelState);
        Assert.Equal(new[] { "ActionButtons", "LandingInfo", "Stats", "TrickInfo", "WheelController" }, Visible(ui));
        Assert.True(buttons.PauseButton.gameObject.activeSelf);
        // Resuming ramps time back up to full speed.
        GameFixture.RunUntil(() => Time.timeScale == 1f);
    }

    [Fact]
    public void ACameraOffsetTriggerBlendsTheFollowingCameraToItsOffsetAndBackAfterAShake()
    {
        LevelScene scene = LevelScene.Play(_fixture, 1, 2);
        Transform camera = scene.GameCamera.transform;
        Transform player = scene.YetiPlayer.Transform;
        Collider body = scene.YetiPlayer.MainRigidbody.GetComponent<Collider>();
        // The trigger goes on the level's "CameraOffset" child and lifts the camera 4 units over
        // the rider in a 0.25 s blend.
        CameraOffsetTrigger trigger = GameFixture.Child(scene.Root, "CameraOffset").AddComponent<CameraOffsetTrigger>();
        trigger.Offset = new Vector3(0f, 4f, 0f);
        trigger.MoveDuration = 0.25f;

        // A shake leaves the camera where it was.
        scene.GameCamera.AddShake(1f, 0.1f);
        // Thirty frames let the first shake die out before the camera height is compared with the
        // rider's.
        EngineLoop.RunFrames(30);
        Assert.InRange(camera.position.y - player.position.y, -0.001f, 0.001f);

        // The rider's main collider entering the trigger starts the blend; sixty frames take the
        // camera to within 0.1 of the 4 unit offset.
        trigger.OnTriggerEnter(body);
        EngineLoop.RunFrames(60);
        Assert.InRange(camera.position.y - player.position.y, 3.9f, 4.1f);

        // A second shake shakes for its own time.
        scene.GameCamera.AddShake(1f, 0.1f);
        EngineLoop.RunFrames(3);
        // Three frames into the second shake the camera is off the offset, so a shake still plays
        // while the offset holds.
        Assert.False(Mathf.Abs(camera.position.y - player.position.y - 4f) < 0.001f);
        EngineLoop.RunFrames(30);
        // Leaving the trigger blends back, and sixty frames later the camera is again level with
        // the rider within 0.1.
        trigger.OnTriggerExit(body);
        EngineLoop.RunFrames(60);
        Assert.InRange(camera.position.y - player.position.y, -0.1f, 0.1f);
    }

    [Fact]
    public void TheInGameMenuRestartsTheLevelAndGoesBackToTheMenu()
    {
        LevelScene first = LevelScene.Play(_fixture, 1, 2);
        UIManager ui = LevelScene.LevelUI();
        ui.GetUIView("ActionButtons").GetComponent<ActionButtonsView>().PauseButtonPressed();
        EngineLoop.RunFrame();

        // The second scene is expected before the restart that loads it.
        LevelScene second = LevelScene.Expect("C01L02");
        ui.GetUIView("InGameMenu").GetComponent<InGameMenuView>().RestartButtonPressed();
        second.WaitUntilReady();
        // A destroyed Unity object compares equal to null, so the first level's root is gone after
        // the restart.
        Assert.True(first.Root == null);
        Assert.Equal(1, GameManager.Instance.TimesRestarted);
        second.TapLoadingScreen();

        ui = LevelScene.LevelUI();
        ui.GetUIView("ActionButtons").GetComponent<ActionButtonsView>().PauseButtonPressed();
        EngineLoop.RunFrame();
        ui.GetUIView("InGameMenu").GetComponent<InGameMenuView>().MenuButtonPressed();
        // Going back to the menu is awaited until all three menu views show.
        GameFixture.RunUntil(() => new[] { "StartMenu", "Statistics", "Missions" }.All(LevelScene.MenuShows));
        // After leaving, no LevelManager, level root or level UI is left, and the game state is
        // the main menu.
        Assert.Null(GameManager.Instance.LevelManager);
        Assert.True(second.Root == null);
        Assert.Null(LevelScene.LevelUI());
        Assert.Equal(GameManager.GameState.MainMenu, GameManager.Instance.CurrentGameState);
    }

    [Fact]
    public void ACrashShowsTheRewindInstructionsAndTwoTurningFingersRewindItAtTheCostOfOneRewind()
    {
        // Three rewinds, so the instructions read "3" and one rewind is spent when the rewind
        // starts.
        SetRewinds(3);
        LevelScene scene = LevelScene.Play(_fixture, 1, 2);
        RecordData recorder = scene.LevelManager.PlayerDataRecorder;
        Transform body = scene.YetiPlayer.MainRigidbody.transform;
        // Taken before the run, so the saved count can be compared as one more.
        int crashes = GameManager.Instance.Statistics.GetLevelInfo("C01L02").TotalCrashes;
        // The rider slides down the slope (what the physics would do), its air time on the HUD,
        // then crashes.
        for (int frame = 1; frame <= 30; frame++)
        {
            // The body moves one unit right and one down each frame, reaching (30, -30, 2) at
            // frame 30; this keeps y equal to -x along the whole slide.
            body.position = new Vector3(frame, -frame, 2f);
            EngineLoop.RunFrame();
        }
        UIManager ui = LevelScene.LevelUI();
        TrickInfoView tricks = ui.GetUIView("TrickInfo").GetComponent<TrickInfoView>();
        // The air time shows as points starting with "+" before the crash.
        Assert.StartsWith("+", tricks.PointsLabel.text);
        scene.YetiPlayer.Crash();
        Settle();
        Assert.Equal(new[] { "InGameMenu", "RewindInstructions" }, Visible(ui));
        // The rewind instructions show the three rewinds still available.
        Assert.Equal("3", ui.GetUIView("RewindInstructions").GetComponent<RewindInstructionsView>().NumberLabel.text);
        Assert.Equal(1, scene.LevelManager.TimesCrashed);
        // The crash ends the trick sequence unscored and counts in the level's statistics.
        Assert.Equal("", tricks.PointsLabel.text);
        // The crash is saved at once: the C01L02 entry of Statistics.json, found by level_name,
        // has one crash more.
        Assert.Equal(crashes + 1, GameFixture.Number(((ArrayList)_fixture.SavedJson("Statistics.json")["level_infos"])
            .Cast<Hashtable>().Single(l => (string)l["level_name"] == "C01L02")["total_crashes"]));

        // Two fingers close together start the rewind; circling one of them around the screen
        // centre (counter-clockwise goes back) turns time back.
        Vector2 centre = new Vector2(Screen.width / 2f, Screen.height / 2f);
        // Both fingers sit 200 px right of the centre at angle 0, one of them 20 px lower on
        // screen, so they are close together.
        Input.SetTouchesForTest(Finger(0, centre, 0f), Finger(1, centre + new Vector2(0f, 20f), 0f));
        Settle();
        Assert.Equal(RecordData.RecordState.Rewinding, recorder.State);
        // Starting the rewind spends one rewind (3 to 2) and counts one rewind for the level.
        Assert.Equal(2, GameManager.Instance.Inventory.AvailableRewinds);
        Assert.Equal(1, scene.LevelManager.TimesRewinded);
        Assert.Equal(new[] { "RewindClock", "TrickInfo" }, Visible(ui));
        for (int step = 1; step <= 3; step++)
        {
            // One finger at 10, 20 and then 30 degrees counter-clockwise, a step each frame, for
            // 30 degrees in all.
            Input.SetTouchesForTest(Finger(0, centre, step * 10f));
            EngineLoop.RunFrame();
        }
        // 30 degrees turn back 0.6 s: 18 frames of the slide, from where the rewind began (two
        // frames after the crash at frame 30).
        Assert.InRange(body.position.x, 13.5f, 14.5f);
        // The rewound body stays on the slide's line: y equals -x to three decimals.
        Assert.Equal(-body.position.x, body.position.y, 3);
        // The rewind undoes the crash.
        Assert.False(scene.YetiPlayer.IsCrashing);

        // Lifting all fingers ends the rewind, back to recording with the full HUD.
        Input.SetTouchesForTest();
        Settle();
        Assert.Equal(RecordData.RecordState.Recording, recorder.State);
        Assert.Equal(new[] { "ActionButtons", "LandingInfo", "Stats", "TrickInfo" }, Visible(ui));
        // The spent rewind is saved: Inventory.json holds 2.
        Assert.Equal(2, GameFixture.Number(_fixture.SavedJson("Inventory.json")["available_rewinds"]));
    }

    [Fact]
    public void ACrashWithoutRewindsShowsTheStoreAndTwoFingersDoNotRewind()
    {
        // With no rewinds, the crash offers the store instructions in place of the rewind
        // instructions.
        SetRewinds(0);
        LevelScene scene = LevelScene.Play(_fixture, 1, 2);
        EngineLoop.RunFrames(25);
        scene.YetiPlayer.Crash();
        Settle();
        Assert.Equal(new[] { "InGameMenu", "StoreInstructions" }, Visible(LevelScene.LevelUI()));

        Vector2 centre = new Vector2(Screen.width / 2f, Screen.height / 2f);
        // The same two-finger gesture as the rewind test; here it starts nothing and the rider
        // stays crashed.
        Input.SetTouchesForTest(Finger(0, centre, 0f), Finger(1, centre + new Vector2(0f, 20f), 0f));
        EngineLoop.RunFrames(2);
        Assert.NotEqual(RecordData.RecordState.Rewinding, scene.LevelManager.PlayerDataRecorder.State);
        Assert.Equal(0, scene.LevelManager.TimesRewinded);
        Assert.Equal(0, GameManager.Instance.Inventory.AvailableRewinds);
        Assert.True(scene.YetiPlayer.IsCrashing);
    }

    [Fact]
    public void ABackflipInTheAirIsShownAndItsPointsAreAddedOnLanding()
    {
        LevelScene scene = LevelScene.Play(_fixture, 1, 2);
        TrickInfoView info = LevelScene.LevelUI().GetUIView("TrickInfo").GetComponent<TrickInfoView>();
        // Nothing touches the board's nose and tail: the rider is in the air, turning backwards.
        for (int frame = 1; frame <= 16; frame++)
        {
            // Turns the rider 15 degrees about z each frame, 240 degrees after 16 frames, with
            // nothing touching nose or tail.
            scene.YetiPlayer.Transform.rotation = Quaternion.Euler(0f, 0f, frame * 15f);
            EngineLoop.RunFrame();
        }
        Assert.Equal("Backflip", info.TricksLabel.text);
        // The flip is shown in the air, but the score stays 0 until the landing.
        Assert.Equal(0, scene.LevelManager.Score);

        // The landing: the snow under nose and tail, as the physics reports it each step.
        GameObject ground = new GameObject("Slope");
        // Parented to the level root, so the slope goes away with the level.
        ground.transform.parent = scene.Root.transform;
        // The board surfaces react to this collider on the WorldCollision layer.
        ground.layer = LayerMask.NameToLayer("WorldCollision");
        Collider snow = ground.AddComponent<BoxCollider>();
        for (int frame = 0; frame < 10; frame++)
        {
            // Both nose and tail report the snow for ten frames in a row, as physics would on a
            // landing.
            scene.YetiPlayer.Snowboard.NoseSurface.OnTriggerStay(snow);
            scene.YetiPlayer.Snowboard.TailSurface.OnTriggerStay(snow);
            EngineLoop.RunFrame();
        }
        Assert.Equal("Backflip", info.TricksLabel.text);
        // Strips the leading "+" to read the number the label shows.
        int points = int.Parse(info.PointsLabel.text.TrimStart('+'));
        Assert.True(points >= 500);
        // All the points shown for the backflip go into the level score.
        Assert.Equal(points, scene.LevelManager.Score);
    }

    [Fact]
    public void ATutorialTriggerFillsAndShowsTheTutorialPopupOnceAndForItsInputOnly()
    {
        LevelScene scene = LevelScene.Play(_fixture, 1, 2);
        Collider rider = scene.YetiPlayer.MainRigidbody.collider;
        // The level scene's tutorial texts are not shipped; a key of the language file stands in.
        Texture2D image = new Texture2D(64, 64);
        // This hint is for wheel input only, while the test runs on gyro input.
        TutorialTrigger wheelOnly = Trigger(scene, "WheelHint", "trick_manual", null, TutorialTrigger.DisplayContext.WheelInput);
        // This hint shows whatever the input; its text is a localization key, and English turns it
        // into "Backflip".
        TutorialTrigger hint = Trigger(scene, "FlipHint", "trick_backflip", image, TutorialTrigger.DisplayContext.Always);
        EngineLoop.RunFrame();

        // Under gyro input the wheel-only hint neither pauses the level nor disables its collider.
        wheelOnly.OnTriggerEnter(rider);
        EngineLoop.RunFrame();
        Assert.Equal(LevelManager.State.Playing, scene.LevelManager.LevelState);
        Assert.True(wheelOnly.collider.enabled);

        // The shown hint pauses the level behind the modal popup and disables its own collider, so
        // it can fire only once.
        hint.OnTriggerEnter(rider);
        EngineLoop.RunFrame();
        Settle();
        UIManager ui = LevelScene.LevelUI();
        TutorialPopupView popup = ui.GetUIView("TutorialPopup").GetComponent<TutorialPopupView>();
        Assert.Equal(LevelManager.State.PausedWithModalView, scene.LevelManager.LevelState);
        Assert.Contains("TutorialPopup", Visible(ui));
        Assert.Equal("Backflip", popup.TextLabel.text);
        Assert.Same(image, popup.Image.mainTexture);
        Assert.False(hint.collider.enabled);

        // Continue closes the popup and resumes play.
        popup.OnContinueButtonClicked();
        Settle();
        Assert.Equal(LevelManager.State.Playing, scene.LevelManager.LevelState);
        Assert.DoesNotContain("TutorialPopup", Visible(ui));
    }

    [Fact]
    public void AnOutgoingTimeChallengeOpensItsLevelWithTheChallengeHint()
    {
        // The user id the challenge is sent to, also the id looked up on the Facebook side.
        const long anna = 100002;
        GameFixture.RunUntil(() => LevelScene.MenuUI() != null);
        FacebookOptionsView options = LevelScene.MenuUI().GetUIView("FacebookOptions").GetComponent<FacebookOptionsView>();
        // Logs in only when not already logged in, and waits until that user is known.
        if (!YetiFacebook.IsLoggedIn)
        {
            options.OnConnectButtonClicked();
            GameFixture.RunUntil(() => YetiFacebook.IsLoggedIn && FacebookTF.Instance.GetUser(anna) != null);
        }
        try
        {
            // An outgoing time challenge for C01L02; starting it loads that level like a story
            // level.
            GameManager.Instance.OutgoingChallenge = new TimeChallenge { ChallengeTargetId = anna, LevelName = "C01L02" };
            LevelScene scene = LevelScene.Expect("C01L02");
            GameManager.Instance.StartOutgoingChallenge();
            scene.WaitUntilReady();
            scene.TapLoadingScreen();

            UIManager ui = LevelScene.LevelUI();
            TutorialPopupView popup = ui.GetUIView("TutorialPopup").GetComponent<TutorialPopupView>();
            // The challenge hint opens on the level's start with the target's name, and the level
            // waits behind it.
            Assert.Equal("Set a time for Anna to beat!", popup.TextLabel.text);
            Assert.Equal(LevelManager.State.PausedWithModalView, scene.LevelManager.LevelState);
            Settle();
            Assert.Contains("TutorialPopup", Visible(ui));

            // The back key behind the hint leaves the level stopped.
            Input.PressKeyForTest(KeyCode.Escape);
            // Two frames for the back key to be handled.
            EngineLoop.RunFrames(2);
            Assert.Equal(LevelManager.State.PausedWithModalView, scene.LevelManager.LevelState);
            Assert.Equal(0f, Time.timeScale);
        }
        finally
        {
            // Back to the menu first, because the Facebook options view used to disconnect exists
            // only in the menu UI.
            LevelScene.BackToMenu();
            GameManager.Instance.OutgoingChallenge = null;
            LevelScene.MenuUI().GetUIView("FacebookOptions").GetComponent<FacebookOptionsView>().OnDisconnectButtonClicked();
        }
    }

    [Fact]
    public void ALevelStartedInDutchWearsTheEquippedSkinAndPlaysOn()
    {
        // Dutch is set before the level loads, so the whole load runs in Dutch.
        GameManager.Instance.Settings.CurrentLanguage = Settings.Language.Dutch;
        try
        {
            LevelScene scene = null;
            // GameFixture.Log returns what the engine logged while the action ran.
            string log = GameFixture.Log(() =>
            {
                scene = LevelScene.Play(_fixture, 1, 2);
                EngineLoop.RunFrames(30);
            });

            // The load and thirty frames of play log no exception in Dutch.
            Assert.DoesNotContain("Exception", log);
            Assert.Equal(LevelManager.State.Playing, scene.LevelManager.LevelState);
            // The first skin's renderer is active, so the equipped skin is worn.
            Assert.True(scene.YetiPlayer.AppearanceManager.Skins[0].SkinRenderer.gameObject.activeSelf);
        }
        finally
        {
            // Restored whatever the asserts did, since the other tests read English texts.
            GameManager.Instance.Settings.CurrentLanguage = Settings.Language.English;
        }
    }

    /// <summary>
    /// Frames for the HUD to follow: UpdateLevelUIVisibility runs at the end of the frame of the
    /// change, and a view it shows runs its Show at the end of the next.
    /// </summary>
    private static void Settle()
    {
        EngineLoop.RunFrames(2);
    }

    private static TutorialTrigger Trigger(LevelScene scene, string name, string text, Texture2D image, TutorialTrigger.DisplayContext context)
    {
        GameObject zone = new GameObject(name);
        zone.transform.parent = scene.Root.transform;
        // A trigger collider, so the rider's collider entering it is what the test calls
        // OnTriggerEnter with.
        zone.AddComponent<BoxCollider>().isTrigger = true;
        TutorialTrigger trigger = zone.AddComponent<TutorialTrigger>();
        trigger.Text = text;
        trigger.Image = image;
        trigger.Context = context;
        return trigger;
    }

    /// <summary>
    /// The inventory's rewinds, as a purchase or a run would leave them (without unlimited rewinds).
    /// </summary>
    private static void SetRewinds(int rewinds)
    {
        // Fails the test at once if unlimited rewinds are on, since the asserts read the rewind
        // count.
        Assert.False(GameManager.Instance.Inventory.UnlimitedRewinds);
        GameManager.Instance.Inventory.AvailableRewinds = rewinds;
    }

    /// <summary>A finger at the given angle (degrees, counter-clockwise) 200 pixels right of the centre.</summary>
    private static Touch Finger(int id, Vector2 centre, float angle)
    {
        // Angle 0 puts the finger 200 px right of the centre and 90 puts it 200 px above; every
        // touch is in phase Began.
        float radians = angle * Mathf.Deg2Rad;
        return new Touch(id, centre + new Vector2((float)Math.Cos(radians), (float)Math.Sin(radians)) * 200f, TouchPhase.Began);
    }

    private static string[] Visible(UIManager ui)
    {
        // Includes inactive views, keeps those the UIManager reports visible and sorts their names
        // ordinally for stable comparison.
        return ui.GetComponentsInChildren<UIView>(true).Where(v => ui.IsUIViewVisible(v)).Select(v => v.Name).OrderBy(n => n, StringComparer.Ordinal).ToArray();
    }

    private static LevelButton Button(UIManager menu, int chapter, int level)
    {
        // Single throws if no button, or more than one, has this chapter and level index.
        return menu.GetUIView("LevelLoad").GetComponentsInChildren<LevelButton>(true).Single(b => b.ChapterIndex == chapter && b.LevelIndex == level);
    }

    private static int LockIcons(LevelButton button)
    {
        // Includes inactive children, so a hidden lock icon counts too.
        return button.GetComponentsInChildren<UISprite>(true).Count(s => s.spriteName == "LockIcon");
    }

    private static void Click(LevelButton button)
    {
        // Calls the button's onClick delegate directly, as NGUI does on a tap, without going
        // through input.
        UIEventListener.Get(button.gameObject).onClick(button.gameObject);
    }
}

using System;
using System.Collections;
using System.IO;
using System.Linq;
using FennoRo.GamePlay;
using FennoRo.Network;
using RalviTra.Library.Audio;
using UnityEngine;
using Xunit;
using static GameFixture;

/// <summary>
/// The menu's own jobs (J2-J4, J13, J15, J22, J23, J36, J37) on the booted game, through the views
/// of the MenuUI prefab: missions, the statistics panel, the achievements screen, settings, the
/// prompts of the logo's way to the menu, quitting and saving on going to the background.
/// </summary>
[Collection("Game")]
public class MenuTests
{
    private readonly GameFixture _fixture;
    private readonly UIManager _menu;

    public MenuTests(GameFixture fixture)
    {
        _fixture = fixture;
        fixture.Boot();
        GameFixture.RunUntil(() => LevelScene.MenuUI() != null && LevelScene.MenuUI().IsUIViewVisible("StartMenu"));
        // The start menu's Show runs on a later frame, and may open the daily bonus of the boot.
        EngineLoop.RunFrames(2);
        _menu = LevelScene.MenuUI();
    }

    [Fact]
    public void TheMissionsViewShowsTheActiveMissionsAndTheLevelEndPopupClaimsACompletedOne()
    {
        var game = GameManager.Instance;
        var inventory = game.Inventory;
        // No stars yet, so the mission's star does not rank up (the rank popup would come first).
        RankManager.SetTotalStarsFromSave(0);
        // As Statistics.json restores them: 40 of 100 coins (5 rewinds), 500 coins, a challenge.
        MissionManager.Instance.InitActiveMissions(SavedMissions(2, 40, 5, 0, 3, 0), true);
        int rewinds = inventory.AvailableRewinds;

        UIManager levelUI = GoToALevel();
        // The coins of the run; the level end shows the completed mission.
        inventory.AvailableCoins += 60;
        levelUI.ShowUIView("MissionPopup");
        EngineLoop.RunFrame();
        var popup = (MissionPopupView)levelUI.GetUIView("MissionPopup");

        Assert.Equal(new[] { "Collect 100 coins.", "5 ", "Star1" }, new[] { popup.DescriptionLabel.text, popup.RewardLabel.text, popup.MissionIcon.spriteName });
        Assert.Equal(rewinds + 5, inventory.AvailableRewinds);
        popup.Clicked();
        GameFixture.RunUntil(() => levelUI.IsUIViewVisible("SlotMachine"));
        Assert.False(levelUI.IsUIViewVisible("MissionPopup"));

        UIManager menu = BackToTheMenu();
        var view = (MissionsView)menu.GetUIView("Missions");
        EngineLoop.RunFrame();

        // Mission 2 gave way to the next one not in play (4); mission 5 counted the run's coins.
        Assert.Equal(new[] { "Coin rush|Collect 40 coins in a single level.|Star2", "Coin collector|Collect 500 coins.|Star2", "Challenger|Send 1 challenge(s) to your Facebook friends.|Star1" },
            new[] { view.MissionCard1, view.MissionCard2, view.MissionCard3 }.Select(c => c.NameLabel.text + "|" + c.DescriptionLabel.text + "|" + c.Icon.spriteName));
        Assert.Equal(new[] { 4, 0, 5, 60, 3, 0 }, ((ArrayList)_fixture.SavedJson("Statistics.json")["active_missions"]).Cast<Hashtable>().SelectMany(m => new[] { Number(m["mission_id"]), Number(m["amount"]) }));
    }

    [Fact]
    public void TheStatisticsPanelShowsTheInventoryAndFollowsEachChange()
    {
        var panel = (StatisticsView)_menu.GetUIView("Statistics");
        var inventory = GameManager.Instance.Inventory;
        inventory.UnEquipItem(11);
        int gold = int.Parse(panel.GoldRewindsLabel.text);
        int storedGold = Number(_fixture.SavedJson("Inventory.json")["available_permanent_rewinds"]);

        inventory.AvailableCoins = 12345;
        inventory.AvailableRewinds = 42;
        inventory.AvailableUpgradeKits = 7;
        inventory.AvailableFluxRockets = 1500;
        // Two gold rewinds bought: item 9 gives one each.
        inventory.AddItem(9);
        inventory.AddItem(9);
        // The game asks Java for the achievements (as at the start); the answer: one of three unlocked.
        NetworkManager.Instance.AchievementManager.Initialize();
        GameObject.Find("GameManagerAgent").SendMessage("AchievementsResult",
            "id:CgkI8bnh8uQGEAIQAA;state:0;name:Chapter 1;description:Finish chapter 1|id:CgkI8bnh8uQGEAIQAQ;state:1;name:Chapter 2;description:Finish chapter 2|id:CgkI8bnh8uQGEAIQAg;state:2;name:Challenger;description:Challenge a friend");

        Assert.Equal(new[] { "12,345", "42", "7", "1,500", (gold + 2).ToString(), "1/3" },
            new[] { panel.CoinsLabel.text, panel.RewindsLabel.text, panel.UpgradeKitsLabel.text, panel.FluxRocketsLabel.text, panel.GoldRewindsLabel.text, panel.AchievementsLabel.text });
        Assert.Equal(storedGold + 2, Number(_fixture.SavedJson("Inventory.json")["available_permanent_rewinds"]));

        // Unlimited rewinds show as the infinity icon instead of the count; no rockets hide theirs.
        inventory.EquipItem(11, true);
        inventory.AvailableFluxRockets = 0;
        Assert.True(panel.InfiniteRewindsIcon.gameObject.activeSelf);
        Assert.False(panel.RewindsLabel.gameObject.activeSelf);
        Assert.False(panel.FluxRocketsLabel.gameObject.activeSelf || panel.FluxRocketsIcon.gameObject.activeSelf);
        inventory.UnEquipItem(11);
        Assert.True(panel.RewindsLabel.gameObject.activeSelf);

        // The panel built anew after a level shows the same (and what the missions paid on the way).
        GoToALevel();
        panel = (StatisticsView)BackToTheMenu().GetUIView("Statistics");
        Assert.Equal(new[] { string.Format("{0:n0}", inventory.AvailableCoins), inventory.AvailableRewinds.ToString(), "7", (gold + 2).ToString(), "1/3" },
            new[] { panel.CoinsLabel.text, panel.RewindsLabel.text, panel.UpgradeKitsLabel.text, panel.GoldRewindsLabel.text, panel.AchievementsLabel.text });
    }

    [Fact]
    public void SettingsFromTheMenuShowTheInputChosenKeepEachChangeAcrossARestartAndOpenTheLinks()
    {
        var settings = GameManager.Instance.Settings;
        settings.InputType = Settings.InputControllers.WheelController;
        ((StartMenuView)_menu.GetUIView("StartMenu")).SettingsPressed();
        var view = (SettingsView)_menu.GetUIView("Settings");
        GameFixture.RunUntil(() => view.MainPanel.gameObject.activeSelf);
        try
        {
            Assert.True(view.WheelSettings.activeSelf);
            Assert.False(view.GyroSettings.activeSelf);
            view.OnWheelSizeChange(0.8f);
            view.OnGyroButtonClicked();
            view.OnAccelerometerSensitivityChange(0.75f);
            // The hand switch slid to the right, then tapped.
            view.HandModeSlider.sliderValue = 1;
            view.HandModeUpdated();
            view.HandModePressed();
            view.OnMusicVolumeChange(0.3f);
            view.OnSoundVolumeChange(0.2f);
            string log = Log(() =>
            {
                view.OnPrivacyPressed();
                view.OnTermsPressed();
                view.OnFeedbacktPressed();
            });

            // The gyro panel replaces the wheel's; the chosen input's button is the opaque one.
            Assert.True(view.GyroSettings.activeSelf);
            Assert.False(view.WheelSettings.activeSelf);
            Assert.Equal(new[] { 1f, 0.5f }, new[] { ButtonAlpha(view.GyroControlsButton), ButtonAlpha(view.TouchControlsButton) });
            Assert.Equal(new[] { 0.3f, 0.2f }, new[] { AudioManager.Instance.MusicVolume, AudioManager.Instance.SoundFxVolume });
            // The next start reads every change back from the PlayerPrefs.
            var next = new Settings();
            Assert.Equal(Settings.InputControllers.GyroController, next.InputType);
            Assert.Equal(Settings.HandType.LeftHand, next.HandMode);
            Assert.Equal(new[] { 0.8f, 0.75f, 0.3f, 0.2f }, new[] { next.WheelSize, next.AccelerometerSensitivity, next.MusicVolume, next.SoundVolume });
            foreach (string page in new[] { "privacy", "terms", "ysgfeedback" })
            {
                Assert.Contains("OpenURL: http://www.studio.example/storage/" + page + ".html", log);
            }
        }
        finally
        {
            settings.HandMode = Settings.HandType.RightHand;
            settings.MusicVolume = 1f;
            settings.SoundVolume = 1f;
            view.OnBackButtonClicked();
            GameFixture.RunUntil(() => !_menu.IsUIViewVisible("Settings") && new[] { "StartMenu", "Statistics", "Missions" }.All(_menu.IsUIViewVisible));
        }
    }

    [Fact]
    public void AnOutdatedVersionOpensTheUpdatePromptWhoseButtonOpensTheStorePage()
    {
        _fixture.Server.VersionAnswer = 1;
        try
        {
            StartASession(GameManager.Instance.Settings.SessionCount);

            Assert.True(_menu.IsUIViewVisible("VersionUpdate"));
            Assert.True(_menu.IsUIViewVisible("StartMenu"));
            Assert.True(Logo.IsBlockingMenu);
            string log = Log(((VersionUpdateView)_menu.GetUIView("VersionUpdate")).UpdateClicked);
            Assert.Contains("OpenURL: market://details?id=com.example.app", log);
        }
        finally
        {
            _fixture.Server.VersionAnswer = 2;
            CloseTheUpdatePrompt();
        }
    }

    [Fact]
    public void TheFifthSessionAsksForARatingAndClosingItLetsTheDailyBonusOpen()
    {
        int session = GameManager.Instance.Settings.SessionCount;
        PlayerPrefs.SetString("LastDailyRewardClaim", "NO DATE");
        try
        {
            StartASession(5);

            Assert.True(_menu.IsUIViewVisible("Rate"));
            Assert.False(_menu.IsUIViewVisible("DailyBonus"));
            var rate = (RateView)_menu.GetUIView("Rate");
            string log = Log(rate.RateClicked);
            EngineLoop.RunFrame();

            Assert.Contains("OpenURL: market://details?id=com.RalviTra.FennoRo&reviewId=0", log);
            Assert.False(_menu.IsUIViewVisible("Rate"));
            Assert.False(Logo.IsBlockingMenu);
            Assert.True(_menu.IsUIViewVisible("DailyBonus"));
        }
        finally
        {
            GameManager.Instance.Settings.SessionCount = session;
            _menu.HideUIView("DailyBonus");
        }
    }

    [Fact]
    public void TheThirdSessionAsksToConnectFacebookAndItsButtonOpensTheFacebookOptions()
    {
        var settings = GameManager.Instance.Settings;
        int session = settings.SessionCount;
        settings.FacebookConnected = false;
        ClaimTodaysBonus();
        try
        {
            StartASession(3);

            Assert.True(_menu.IsUIViewVisible("ConnectFacebookRequest"));
            ((ConnectFacebookRequestView)_menu.GetUIView("ConnectFacebookRequest")).FacebookClicked();
            GameFixture.RunUntil(() => _menu.IsUIViewVisible("FacebookOptions"));
            EngineLoop.RunFrame();

            Assert.Equal(new[] { "FacebookOptions" }, new[] { "FacebookOptions", "ConnectFacebookRequest", "StartMenu", "Statistics", "Missions" }.Where(_menu.IsUIViewVisible));
            Assert.False(Logo.IsBlockingMenu);
        }
        finally
        {
            settings.SessionCount = session;
            ((FacebookOptionsView)_menu.GetUIView("FacebookOptions")).OnBackButtonClicked();
            GameFixture.RunUntil(() => _menu.IsUIViewVisible("StartMenu"));
        }
    }

    [Fact]
    public void OnlyOnePromptOpensAndNoneWhenFacebookIsConnectedOrTheVersionCheckFailsOrAsksForAnUpdate()
    {
        var settings = GameManager.Instance.Settings;
        int session = settings.SessionCount;
        ClaimTodaysBonus();
        string[] prompts = { "VersionUpdate", "ConnectFacebookRequest", "Rate" };
        try
        {
            // An update due on the third session: the update prompt alone.
            settings.FacebookConnected = false;
            _fixture.Server.VersionAnswer = 1;
            StartASession(3);
            Assert.Equal(new[] { "VersionUpdate" }, prompts.Where(_menu.IsUIViewVisible));
            _fixture.Server.VersionAnswer = 2;
            CloseTheUpdatePrompt();

            // Already connected on the third session: nothing to ask.
            settings.FacebookConnected = true;
            StartASession(3);
            Assert.DoesNotContain(prompts, _menu.IsUIViewVisible);
            Assert.False(Logo.IsBlockingMenu);

            // No answer the game knows: the menu opens all the same.
            _fixture.Server.VersionAnswer = 9;
            StartASession(4);
            Assert.DoesNotContain(prompts, _menu.IsUIViewVisible);
            Assert.True(new[] { "StartMenu", "Statistics", "Missions" }.All(_menu.IsUIViewVisible));

            // An update required: only an outdated version opens the update prompt.
            _fixture.Server.VersionAnswer = 0;
            StartASession(4);
            Assert.DoesNotContain(prompts, _menu.IsUIViewVisible);
        }
        finally
        {
            _fixture.Server.VersionAnswer = 2;
            settings.FacebookConnected = false;
            settings.SessionCount = session;
        }
    }

    [Fact]
    public void TheBackKeyOnTheStartMenuAsksOnlyToQuitAndYesQuits()
    {
        var quit = (QuitView)_menu.GetUIView("Quit");
        Input.PressKeyForTest(KeyCode.Escape);
        EngineLoop.RunFrame();
        // The hidden user-level views stand in the menu too and must not answer the key.
        Assert.Equal(new[] { "Quit" }, new[] { "Quit", "UserLevels", "UserLevelInfo" }.Where(_menu.IsUIViewVisible));

        quit.NoClicked();
        EngineLoop.RunFrame();
        Assert.False(_menu.IsUIViewVisible("Quit"));
        Assert.True(_menu.IsUIViewVisible("StartMenu"));

        Input.PressKeyForTest(KeyCode.Escape);
        EngineLoop.RunFrame();
        string log = Log(() =>
        {
            quit.YesClicked();
            ((StartMenuView)_menu.GetUIView("StartMenu")).OnTwitterButtonClicked();
        });

        Assert.Contains("Application.Quit", log);
        Assert.Contains("OpenURL: http://www.twitter.com/fennorogame", log);
        _menu.HideUIView("Quit");
    }

    [Fact]
    public void GoingToTheBackgroundSavesTheInventoryAndTheStatisticsAndComingBackDoesNot()
    {
        var agent = GameObject.Find("GameManagerAgent");
        var inventory = GameManager.Instance.Inventory;
        inventory.AvailableCoins = 777;
        File.Delete(_fixture.SavePath("Inventory.json"));
        File.Delete(_fixture.SavePath("Statistics.json"));

        agent.SendMessage("BackgroundSwitch", "front");
        agent.SendMessage("BackgroundSwitch", "pause");
        Assert.False(File.Exists(_fixture.SavePath("Inventory.json")) || File.Exists(_fixture.SavePath("Statistics.json")));

        agent.SendMessage("BackgroundSwitch", "back");

        Assert.Equal(777, Number(_fixture.SavedJson("Inventory.json")["available_stars"]));
        Assert.Equal(MissionManager.Instance.ActiveMissions.Select(m => m.MissionData.MissionId),
            ((ArrayList)_fixture.SavedJson("Statistics.json")["active_missions"]).Cast<Hashtable>().Select(m => Number(m["mission_id"])));
    }

    [Fact]
    public void TheAchievementsButtonShowsTheCompletedCountAndARowPerAchievementAndBackReturnsToTheStartMenu()
    {
        // The game asks Java for the achievements (as at the start); the answer: one of two unlocked.
        NetworkManager.Instance.AchievementManager.Initialize();
        GameObject.Find("GameManagerAgent").SendMessage("AchievementsResult",
            "id:CgkI8bnh8uQGEAIQAA;state:0;name:Chapter 1;description:Finish chapter 1|id:CgkI8bnh8uQGEAIQAg;state:1;name:Challenger;description:Challenge a friend");
        var view = (LeaderboardsView)_menu.GetUIView("Leaderboards");
        string[] menu = { "StartMenu", "Statistics", "Missions" };

        ((StartMenuView)_menu.GetUIView("StartMenu")).OnAchievementsButtonClicked();
        GameFixture.RunUntil(() => _menu.IsUIViewVisible("Leaderboards") && !menu.Any(_menu.IsUIViewVisible));
        EngineLoop.RunFrame();

        Assert.Equal(GameManager.GameState.Achievements, GameManager.Instance.CurrentGameState);
        Assert.Equal("1/2", view.CompletedLabel.text);
        Assert.Equal(new[] { "Chapter 1|Finish chapter 1|True", "Challenger|Challenge a friend|False" },
            view.AchievementGrid.GetComponentsInChildren<AchievementEntry>().Select(e => e.NameLabel.text + "|" + e.DescriptionLabel.text + "|" + e.CompletedIndicator.activeSelf));

        view.OnBackButtonClicked();
        GameFixture.RunUntil(() => !_menu.IsUIViewVisible("Leaderboards") && menu.All(_menu.IsUIViewVisible));
        EngineLoop.RunFrame();

        Assert.Equal(GameManager.GameState.MainMenu, GameManager.Instance.CurrentGameState);
        Assert.Empty(view.AchievementGrid.GetComponentsInChildren<AchievementEntry>(true));
    }

    private LogoView Logo
    {
        get { return (LogoView)_menu.GetUIView("Logo"); }
    }

    /// <summary>
    /// The logo's way to the menu as at the start of a session: the logo alone, then the version
    /// check (answered by the server stand-in) and the logo's delay, whichever ends last.
    /// </summary>
    private void StartASession(int session)
    {
        GameManager.Instance.Settings.SessionCount = session;
        _menu.HideAllUIViews(false);
        EngineLoop.RunFrame();
        _menu.ShowUIView("Logo");
        GameFixture.RunUntil(() => !_menu.IsUIViewVisible("Logo") && _menu.IsUIViewVisible("StartMenu"));
        EngineLoop.RunFrame();
    }

    /// <summary>
    /// The update prompt has no way to close and keeps the menu blocked: the test closes it.
    /// </summary>
    private void CloseTheUpdatePrompt()
    {
        _menu.HideUIView("VersionUpdate");
        Logo.IsBlockingMenu = false;
        GameFixture.RunUntil(() => _menu.IsUIViewVisible("StartMenu"));
    }

    private static void ClaimTodaysBonus()
    {
        PlayerPrefs.SetString("LastDailyRewardClaim", DateTime.Now.ToShortDateString());
    }

    /// <summary>
    /// What a story level does with the menu: the transition unloads it and loads the scene, which
    /// is not shipped; standing in for the scene's level manager, the test goes on once it is
    /// ready (the transition continues and the level UI is made).
    /// </summary>
    private static UIManager GoToALevel()
    {
        var game = GameManager.Instance;
        Assert.True(game.TransitionToLevel(1, 1, false));
        GameFixture.RunUntil(() => LevelScene.MenuUI() == null);
        game.TransitionManager.ContinueTransition();
        game.CreateLevelUI();
        GameFixture.RunUntil(() => !game.TransitionManager.TransitionInProgress);
        return LevelScene.LevelUI();
    }

    /// <summary>
    /// The level end's way back: the menu is built anew and opens on the start menu.
    /// </summary>
    private static UIManager BackToTheMenu()
    {
        var game = GameManager.Instance;
        game.TransitionToMenu("StartMenu");
        GameFixture.RunUntil(() => !game.TransitionManager.TransitionInProgress && LevelScene.MenuShows("Missions"));
        return LevelScene.MenuUI();
    }

    private static float ButtonAlpha(UIButton button)
    {
        return button.GetComponentInChildren<UIWidget>().color.a;
    }
}

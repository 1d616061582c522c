using System;
using System.Linq;
using System.Reflection;
using FennoRo.GamePlay;
using RalviTra.Library.Localization;
using UnityEngine;
using Xunit;

/// <summary>
/// The start of the game (J1, J5, J23, J24): the boot through GameManagerAgent to the start menu,
/// the language setting and the daily bonus, on the menu built from the MenuUI prefab.
/// </summary>
[Collection("Game")]
public class StartTests
{
    private readonly UIManager _menu;

    public StartTests(GameFixture fixture)
    {
        fixture.Boot();
        GameFixture.RunUntil(() => LevelScene.MenuUI() != null);
        _menu = LevelScene.MenuUI();
    }

    [Fact]
    public void BootReachesTheStartMenuWithItsPanelsAndCountsTheSession()
    {
        // The logo waits for the version check (answered by the server stand-in) and its delay.
        GameFixture.RunUntil(() => new[] { "StartMenu", "Statistics", "Missions" }.All(Shown));

        Assert.False(_menu.IsUIViewVisible("Logo"));
        Assert.True(GameManager.Instance.Settings.SessionCount >= 1);
        Assert.Equal(GameManager.Instance.Settings.SessionCount, PlayerPrefs.GetInt("SessionCount", 0));
        Assert.True(ItemManager.Instance.ItemsLoaded);
        Assert.NotNull(ItemManager.Instance.GetItem(31));
        Assert.True(MissionManager.Instance.MissionsLoaded);
        Assert.Equal(3, MissionManager.Instance.ActiveMissions.Count);
    }

    [Fact]
    public void DutchChosenInTheSettingsSpeaksDutchAndIsKeptAfterARestart()
    {
        var settings = GameManager.Instance.Settings;
        settings.CurrentLanguage = Settings.Language.English;
        GameFixture.RunUntil(() => Shown("StartMenu"));
        ((StartMenuView)_menu.GetUIView("StartMenu")).SettingsPressed();
        var view = (SettingsView)_menu.GetUIView("Settings");
        GameFixture.RunUntil(() => Shown("Settings"));
        try
        {
            view.LanguageButtonPressed();

            Assert.Equal("Bekijk een video", Localization.Instance.GetLocalizedString("store_video_title"));
            Assert.True(view.DutchButton.activeSelf);
            Assert.False(view.EnglishButton.activeSelf);
            // A restart activates English first (SetupSceneAgent), then the stored setting.
            Localization.Instance.SetLanguageActive("en");
            Assert.Equal(Settings.Language.Dutch, new Settings().CurrentLanguage);
            Assert.Equal("Bekijk een video", Localization.Instance.GetLocalizedString("store_video_title"));

            view.LanguageButtonPressed();

            Assert.Equal("Watch a video", Localization.Instance.GetLocalizedString("store_video_title"));
            Assert.True(view.EnglishButton.activeSelf);
            Assert.Equal(Settings.Language.English, new Settings().CurrentLanguage);
        }
        finally
        {
            settings.CurrentLanguage = Settings.Language.English;
            view.OnBackButtonClicked();
            GameFixture.RunUntil(() => Shown("StartMenu"));
        }
    }

    [Fact]
    public void TheDailyBonusOpensOnANewDayAndItsClaimPaysOnce()
    {
        // Six days claimed, the last one yesterday: today is the seventh tile (500 coins, 3 rewinds).
        PlayerPrefs.SetInt("DailyRewardCount", 6);
        PlayerPrefs.SetString("LastDailyRewardClaim", DateTime.Now.AddDays(-1).ToShortDateString());
        var view = (DailyBonusView)_menu.GetUIView("DailyBonus");
        // The boot's own first bonus (no claim stored) may still be up.
        _menu.HideUIView("DailyBonus", false);
        ReturnToStartMenu();
        GameFixture.RunUntil(() => Shown("DailyBonus"));

        Assert.True(view.Days[6].transform.Find("Highlight").gameObject.activeSelf);
        Assert.True(view.Days[0].transform.Find("Select").gameObject.activeSelf);
        var inventory = GameManager.Instance.Inventory;
        int coins = inventory.AvailableCoins;
        int rewinds = inventory.AvailableRewinds;

        view.ClaimClicked();
        view.ClaimClicked();

        Assert.Equal(coins + 500, inventory.AvailableCoins);
        Assert.Equal(rewinds + 3, inventory.AvailableRewinds);
        Assert.Equal(7, DailyRewardManager.Day);
        Assert.Equal(DateTime.Now.ToShortDateString(), PlayerPrefs.GetString("LastDailyRewardClaim", ""));
        GameFixture.RunUntil(() => State("DailyBonus") == UIViewVisibilityState.Hidden);

        // Back to the menu the same day: no bonus.
        ReturnToStartMenu();
        for (int i = 0; i < 5; i++)
        {
            EngineLoop.RunFrame();
        }
        Assert.False(_menu.IsUIViewVisible("DailyBonus"));
        Assert.Equal(coins + 500, inventory.AvailableCoins);
    }

    [Fact]
    public void TheStreakGoesOnAfterOneDayAndStartsOverAfterAGapOfTwo()
    {
        PlayerPrefs.SetInt("DailyRewardCount", 3);
        PlayerPrefs.SetString("LastDailyRewardClaim", DateTime.Now.AddDays(-1).ToShortDateString());
        Assert.False(DailyRewardManager.RewardClaimed);
        Assert.Equal(3, DailyRewardManager.Day);

        PlayerPrefs.SetString("LastDailyRewardClaim", DateTime.Now.AddDays(-2).ToShortDateString());
        Assert.False(DailyRewardManager.RewardClaimed);
        Assert.Equal(0, DailyRewardManager.Day);

        // The first claim of the new streak pays the first tile (50 coins).
        var view = (DailyBonusView)_menu.GetUIView("DailyBonus");
        int coins = GameManager.Instance.Inventory.AvailableCoins;
        view.ClaimClicked();
        Assert.Equal(coins + 50, GameManager.Instance.Inventory.AvailableCoins);
        Assert.Equal(1, DailyRewardManager.Day);
    }

    /// <summary>
    /// The start menu hidden and shown again, as on the way back from a level: its Show runs the
    /// daily-bonus check.
    /// </summary>
    private void ReturnToStartMenu()
    {
        _menu.HideUIView("StartMenu", false);
        GameFixture.RunUntil(() => State("StartMenu") == UIViewVisibilityState.Hidden);
        GameManager.Instance.ShowStartMenu();
        GameFixture.RunUntil(() => Shown("StartMenu"));
    }

    /// <summary>
    /// Visible, and its Show has run (NGUIView.Show turns the view's panel on).
    /// </summary>
    private bool Shown(string viewName)
    {
        return State(viewName) == UIViewVisibilityState.Visible && _menu.GetUIView(viewName).transform.Find("Panel").gameObject.activeSelf;
    }

    private UIViewVisibilityState State(string viewName)
    {
        PropertyInfo property = typeof(UIView).GetProperty("VisibilityState", BindingFlags.Instance | BindingFlags.NonPublic);
        return (UIViewVisibilityState)property.GetValue(_menu.GetUIView(viewName));
    }
}

using System;
using System.Linq;
using FennoRo.GamePlay;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

[Collection("Game")]
public class MenuTests
{
    private readonly GameFixture _fixture;
    private readonly ITestOutputHelper _out;

    public MenuTests(GameFixture fixture, ITestOutputHelper output)
    {
        _fixture = fixture;
        _out = output;
        fixture.Boot();
    }

    [Fact]
    public void Probe()
    {
        GameFixture.RunUntil(() => MenuUI() != null && MenuUI().IsUIViewVisible("StartMenu"));
        EngineLoop.RunFrames(5);
        var menu = MenuUI();
        foreach (var name in new[] { "Logo", "StartMenu", "Statistics", "Missions", "DailyBonus", "Rate", "VersionUpdate", "ConnectFacebookRequest", "Settings" })
        {
            _out.WriteLine(name + " " + menu.IsUIViewVisible(name));
        }
        var stats = menu.GetUIView("Statistics").GetComponent<StatisticsView>();
        _out.WriteLine("coins " + stats.CoinsLabel.text + " rew " + stats.RewindsLabel.text + " gold " + stats.GoldRewindsLabel.text + " ach " + stats.AchievementsLabel.text + " kits " + stats.UpgradeKitsLabel.text);
        var missions = menu.GetUIView("Missions").GetComponent<MissionsView>();
        foreach (var card in new[] { missions.MissionCard1, missions.MissionCard2, missions.MissionCard3 })
        {
            _out.WriteLine(card.NameLabel.text + " | " + card.DescriptionLabel.text + " | " + card.Icon.spriteName + " | " + (card.Mission == null ? "null" : card.Mission.MissionData.MissionId.ToString()));
        }
        _out.WriteLine("session " + GameManager.Instance.Settings.SessionCount);
    }

    [Fact]
    public void Probe2()
    {
        GameFixture.RunUntil(() => MenuUI() != null && MenuUI().IsUIViewVisible("StartMenu"));
        var gm = GameManager.Instance;
        RankManager.SetTotalStarsFromSave(0);
        MissionManager.Instance.InitActiveMissions(new System.Collections.ArrayList { new System.Collections.Hashtable { { "mission_id", 2 }, { "amount", 0 } }, new System.Collections.Hashtable { { "mission_id", 5 }, { "amount", 0 } }, new System.Collections.Hashtable { { "mission_id", 3 }, { "amount", 0 } } }, true);
        Assert.True(gm.TransitionToLevel(1, 1, false));
        GameFixture.RunUntil(() => MenuUI() == null);
        gm.TransitionManager.ContinueTransition();
        GameFixture.RunUntil(() => !gm.TransitionManager.TransitionInProgress);
        _out.WriteLine("in level");
        int rewinds = gm.Inventory.AvailableRewinds;
        gm.Inventory.AvailableCoins += 100;
        gm.CreateLevelUI();
        var levelUI = UnityEngine.Object.FindObjectsOfType(typeof(UIManager)).Cast<UIManager>().First(ui => ui.GetUIView("MissionPopup") != null);
        levelUI.ShowUIView("MissionPopup");
        EngineLoop.RunFrames(3);
        var popup = levelUI.GetUIView("MissionPopup").GetComponent<MissionPopupView>();
        _out.WriteLine(popup.DescriptionLabel.text + " | " + popup.RewardLabel.text + " | " + popup.MissionIcon.spriteName + " rewinds +" + (gm.Inventory.AvailableRewinds - rewinds));
        popup.Clicked();
        EngineLoop.RunFrames(30);
        _out.WriteLine("slot " + levelUI.IsUIViewVisible("SlotMachine") + " popup " + levelUI.IsUIViewVisible("MissionPopup"));
        gm.TransitionToMenu("StartMenu");
        GameFixture.RunUntil(() => !gm.TransitionManager.TransitionInProgress && MenuUI() != null && MenuUI().IsUIViewVisible("Missions"));
        EngineLoop.RunFrames(3);
        _out.WriteLine("level ui destroyed " + (levelUI == null));
        var missions = MenuUI().GetUIView("Missions").GetComponent<MissionsView>();
        foreach (var card in new[] { missions.MissionCard1, missions.MissionCard2, missions.MissionCard3 })
        {
            _out.WriteLine(card.NameLabel.text + " | " + card.DescriptionLabel.text + " | " + card.Icon.spriteName + " | " + (card.Mission == null ? "null" : card.Mission.MissionData.MissionId.ToString()));
        }
    }

    private static UIManager MenuUI()
    {
        return UnityEngine.Object.FindObjectsOfType(typeof(UIManager)).Cast<UIManager>().FirstOrDefault(ui => ui.GetUIView("Missions") != null);
    }
}

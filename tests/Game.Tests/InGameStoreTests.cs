using System;
using System.Linq;
using FennoRo.GamePlay;
using UnityEngine;
using Xunit;
using static GameFixture;

/// <summary>
/// The in-level store (J21) on a story level: the in-game menu's store button, the StoreGame
/// overlay of the LevelUI prefab with its two tabs and its own store list, and back to the level.
/// Each test leaves the game in the menu.
/// </summary>
[Collection("Game")]
public class InGameStoreTests : IDisposable
{
    private readonly GameFixture _fixture;

    public InGameStoreTests(GameFixture fixture)
    {
        _fixture = fixture;
        _fixture.Boot();
        GameManager.Instance.Settings.InputType = Settings.InputControllers.GyroController;
        Assert.False(Inventory.UnlimitedRewinds);
    }

    public void Dispose()
    {
        LevelScene.BackToMenu();
    }

    private static Inventory Inventory
    {
        get { return GameManager.Instance.Inventory; }
    }

    [Fact]
    public void ACrashWithoutRewindsLeadsToTheStoreWhereRewindsBoughtWithCoinsCanBeSpentOnTheWayBack()
    {
        Inventory.AvailableRewinds = 0;
        Inventory.AvailableCoins = 800;
        LevelScene scene = LevelScene.Play(_fixture, 1, 2);
        scene.YetiPlayer.Crash();
        EngineLoop.RunFrames(2);
        UIManager ui = LevelScene.LevelUI();
        Assert.True(ui.IsUIViewVisible("StoreInstructions"));
        GameStoreView store = ui.GetUIView("StoreGame").GetComponent<GameStoreView>();

        string log = Log(() =>
        {
            OpenStore(ui);
            Assert.False(scene.YetiPlayer.YetiInput.RewindInput.Enabled);
            Assert.False(ui.IsUIViewVisible("InGameMenu") || ui.IsUIViewVisible("StoreInstructions"));
            Assert.Equal(new[] { 5, 6, 7, 8, 11, 9 }, ItemIds(store));
            // The coins tab swaps the list; the rewinds tab brings the rewinds back.
            store.CoinsPressed();
            EngineLoop.RunFrame();
            Assert.Equal(new[] { 10, 1, 2, 3, 4 }, ItemIds(store));
            store.RewindsPressed();
            EngineLoop.RunFrame();

            // Ten rewinds for 500 coins.
            StoreListItemCard card = Cards(store).Single(c => c.ItemData != null && c.ItemData.ItemId == 5);
            card.OnExpandButtonClicked();
            RunUntil(() => card.ExpandedContent.transform.localScale.y == 1f);
            card.OnBuyButtonClicked();
            EngineLoop.RunFrame();
            Assert.Equal(new[] { 300, 10 }, new[] { Inventory.AvailableCoins, Inventory.AvailableRewinds });
            Assert.Equal(10, Number(_fixture.SavedJson("Inventory.json")["available_rewinds"]));
            Assert.Equal("300", store.CoinLabel.text);

            store.OnBackButtonClicked();
            RunUntil(() => !ui.IsUIViewVisible("StoreGame") && ui.IsUIViewVisible("RewindInstructions"));
            EngineLoop.RunFrame();
        });
        Assert.True(scene.YetiPlayer.YetiInput.RewindInput.Enabled);
        Assert.True(ui.IsUIViewVisible("InGameMenu"));
        Assert.False(ui.IsUIViewVisible("StoreInstructions"));
        Assert.Equal("10", ui.GetUIView("RewindInstructions").GetComponent<RewindInstructionsView>().NumberLabel.text);

        // The timed event of the visit, started and ended under one name (the queue sends one event
        // every 1.1 s, and may still hold an earlier visit's).
        log = LogUntil(log, "JNI: FlurryHelper.EndTimedEventWithParameters(InGame_Store,");
        LogUntil(log, "JNI: FlurryHelper.LogEventWithParameters(InGame_Store, True,");
    }

    [Fact]
    public void LeavingWithoutBuyingResumesAPausedLevelAndAfterACrashShowsTheStoreInstructionsAgain()
    {
        Inventory.AvailableRewinds = 0;
        LevelScene scene = LevelScene.Play(_fixture, 1, 2);
        UIManager ui = LevelScene.LevelUI();
        GameStoreView store = ui.GetUIView("StoreGame").GetComponent<GameStoreView>();
        ui.GetUIView("ActionButtons").GetComponent<ActionButtonsView>().PauseButtonPressed();
        EngineLoop.RunFrames(2);
        OpenStore(ui);
        store.OnBackButtonClicked();
        RunUntil(() => !ui.IsUIViewVisible("StoreGame"));
        EngineLoop.RunFrames(2);
        Assert.Equal(LevelManager.State.Playing, scene.LevelManager.LevelState);
        Assert.Equal(new[] { true, true, false, false }, new[] { "Stats", "ActionButtons", "InGameMenu", "StoreInstructions" }.Select(ui.IsUIViewVisible));

        scene.YetiPlayer.Crash();
        EngineLoop.RunFrames(2);
        OpenStore(ui);
        store.OnBackButtonClicked();
        RunUntil(() => !ui.IsUIViewVisible("StoreGame"));
        EngineLoop.RunFrames(2);
        Assert.Equal(new[] { true, true, false }, new[] { "InGameMenu", "StoreInstructions", "RewindInstructions" }.Select(ui.IsUIViewVisible));
        Assert.True(scene.YetiPlayer.YetiInput.RewindInput.Enabled);
    }

    private static void OpenStore(UIManager ui)
    {
        ui.GetUIView("InGameMenu").GetComponent<InGameMenuView>().StoreButtonPressed();
        RunUntil(() => ui.IsUIViewVisible("StoreGame"));
        // The list the store's Show asked for is built by the end of the frame.
        EngineLoop.RunFrame();
    }

    /// <summary>
    /// The console, frame by frame after what the log already holds, until it shows the text.
    /// </summary>
    private static string LogUntil(string log, string text)
    {
        for (int frame = 0; !log.Contains(text); frame++)
        {
            Assert.True(frame < 10000, "never logged: " + text);
            log += Log(EngineLoop.RunFrame);
        }
        return log;
    }

    private static StoreListItemCard[] Cards(GameStoreView store)
    {
        return store.StoreListView.ItemListTable.GetComponentsInChildren<StoreListItemCard>();
    }

    private static int[] ItemIds(GameStoreView store)
    {
        return Cards(store).Where(c => c.ItemData != null).Select(c => c.ItemData.ItemId).ToArray();
    }
}

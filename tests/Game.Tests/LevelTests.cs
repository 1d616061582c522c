using System;
using System.Linq;
using FennoRo.GamePlay;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>
/// Story levels (issue 8, first part): level select to playing, the HUD, pause and the in-game
/// menu, crash, rewind, tricks, tutorial and challenge hints. Each test leaves the game in the menu.
/// </summary>
[Collection("Game")]
public class LevelTests : IDisposable
{
    private readonly GameFixture _fixture;

    public LevelTests(GameFixture fixture)
    {
        _fixture = fixture;
        _fixture.Boot();
    }

    public void Dispose()
    {
        Input.SetTouchesForTest();
        LevelScene.BackToMenu();
    }

    [Fact]
    public void TappingAnUnlockedLevelLoadsItsSceneBehindTheLoadingScreenAndItsTapStartsPlay()
    {
        GameFixture.RunUntil(() => LevelScene.MenuUI() != null);
        UIManager menu = LevelScene.MenuUI();
        GameManager.Instance.Statistics.GetLevelInfo("C01L02").Unlock();
        Assert.False(GameManager.Instance.Statistics.GetLevelInfo("C02L07").IsUnlocked);
        menu.GetUIView("StartMenu").GetComponent<StartMenuView>().OnStoryButtonClicked();
        EngineLoop.RunFrames(5);
        LevelButton first = Button(menu, 1, 1);
        LevelButton locked = Button(menu, 2, 7);
        Console.WriteLine("lock sprites first=" + LockIcons(first) + " locked=" + LockIcons(locked));

        Click(locked);
        EngineLoop.RunFrames(3);
        Assert.False(GameManager.Instance.TransitionManager.TransitionInProgress);

        LevelScene scene = LevelScene.Expect("C01L02");
        Click(Button(menu, 1, 2));
        scene.WaitUntilReady();
        Assert.Equal("C01L02", GameManager.Instance.CurrentLevelName);
        Assert.Equal("C01L02", scene.Root.name);
        scene.TapLoadingScreen();
        Assert.Null(LevelScene.LoadingScreen());
    }

    private static LevelButton Button(UIManager menu, int chapter, int level)
    {
        return menu.GetUIView("LevelLoad").GetComponentsInChildren<LevelButton>(true).Single(b => b.ChapterIndex == chapter && b.LevelIndex == level);
    }

    private static int LockIcons(LevelButton button)
    {
        return button.GetComponentsInChildren<UISprite>(true).Count(s => s.spriteName == "LockIcon");
    }

    private static void Click(LevelButton button)
    {
        UIEventListener.Get(button.gameObject).onClick(button.gameObject);
    }
}

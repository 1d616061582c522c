using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using FennoRo.GamePlay;
using FennoRo.Network;
using UnityEngine;
using Xunit;
using static GameFixture;
using Object = UnityEngine.Object;

/// <summary>
/// Finishing a story level: the End checkpoint, what the finish stores and
/// unlocks, achievements, missions and rank, the slot machine and the level-end screen. Each test
/// leaves the game in the menu.
/// </summary>
[Collection("Game")]
public class LevelEndTests : IDisposable
{
    // Play ids of the achievements, as the Java side lists them.
    private const string FinishChapter1 = "CgkI8bnh8uQGEAIQAA";
    private const string Score1 = "CgkI8bnh8uQGEAIQBw";
    private const string CoinsAll = "CgkI8bnh8uQGEAIQEQ";
    private const string RewindNo = "CgkI8bnh8uQGEAIQEg";

    private readonly GameFixture _fixture;

    public LevelEndTests(GameFixture fixture)
    {
        _fixture = fixture;
        _fixture.Boot();
        // More than one rewind: the slot machine goes on to the level end, not the rewind video offer.
        GameManager.Instance.Inventory.AvailableRewinds = 5;
        _fixture.Server.RankStars.Clear();
        RankManager.SetTotalStarsFromSave(0);
    }

    public void Dispose()
    {
        LevelScene.BackToMenu();
    }

    [Fact]
    public void ReachingTheEndStoresTheRunUnlocksTheNextLevelAndTheLevelEndCountsUpTheResult()
    {
        // The Play Games list as Java sends it: the achievements this run earns, and one it does not.
        SendAchievements(RewindNo, CoinsAll, Score1);
        MissionManager.Instance.InitActiveMissions(SavedMissions(2, 0, 3, 0, 5, 0), true);
        var inventory = GameManager.Instance.Inventory;
        int coins = inventory.AvailableCoins;
        LevelScene scene = PlayAndTakeCoins(3);
        Backflips(scene, 1);
        ReachEnd(scene);

        // No rewind doubles the score (a flip's 500 and the air time: two stars); every coin taken
        // doubles the coins.
        LevelManager level = scene.LevelManager;
        Assert.True(level.ReceivedDoubleScoreBonus && level.ReceivedDoubleCoinsBonus);
        Hashtable record = SavedLevel("C01L02");
        Assert.Equal(level.Score, Number(record["high_score"]));
        Assert.Equal(level.PlayTime, (float)(double)record["best_time"], 3);
        Assert.Equal(6, Number(record["total_coins"]));
        Assert.Equal(2, Number(record["stars"]));
        Assert.True((bool)SavedLevel("C01L03")["is_unlocked"]);
        Assert.Equal(coins + 6, inventory.AvailableCoins);
        // The coin missions count the coins the level paid.
        Assert.Equal(new[] { 6, 0, 6 }, MissionManager.Instance.ActiveMissions.Select(m => m.Amount));
        Assert.Equal(new[] { "grp.YSG_CoinsAll", "grp.YSG_RewindNo" },
            NetworkManager.Instance.AchievementManager.CompletedAchievements.Select(a => a.AchievementId).OrderBy(id => id));

        UIManager ui = LevelScene.LevelUI();
        Shown(ui, "SlotMachine").GetComponent<SlotMachineView>().OnContinuePressed();
        LevelEndView levelEnd = Shown(ui, "LevelEnd").GetComponent<LevelEndView>();
        levelEnd.OnBigStatsAnimationTrigger("BigStatsInPlace");
        GameFixture.RunUntil(() => levelEnd.CardListTransform.gameObject.activeSelf);

        Assert.Equal(string.Format("{0:n0}", level.Score), levelEnd.BigStatsScoreValueLabel.text);
        Assert.Equal("6", levelEnd.BigStatsCoinsValueLabel.text);
        Assert.Equal(TimeLabel(level.PlayTime), levelEnd.BigStatsTimeValueLabel.text);
        // The list comes in; its first card shows the stars earned.
        levelEnd.OnFeedbackCardAnimationTrigger("CardListIn");
        EngineLoop.RunFrames(30);
        Assert.Equal(2, levelEnd.LevelCompleteCard.StarSprites.Count(star => star.gameObject.activeSelf));
        // The next cards follow one by one: each card's Add animation raises CardInPlace on its
        // trigger once it stands, and the card raises CardFinished when its content has played.
        var placed = new HashSet<LevelEndCard> { levelEnd.LevelCompleteCard };
        AchievementCard second = levelEnd.AchievementCards[1];
        GameFixture.RunUntil(() =>
        {
            foreach (LevelEndCard card in levelEnd.CardListTable.GetComponentsInChildren<LevelEndCard>().Where(placed.Add))
            {
                card.AnimationTrigger.CallAnimationEventHandler("CardInPlace");
            }
            return second.gameObject.activeInHierarchy;
        });
        Assert.Equal("Achievement unlocked!", second.Title);
        Assert.Equal(new[] { RewindNo.ToUpperInvariant(), RewindNo }, new[] { second.AchievementNameLabel.text, second.AchievemenDescriptionLabel.text });
        Assert.True(levelEnd.NormalButtonsContainer.activeSelf);
        Assert.False(levelEnd.EndButtonsContainer.activeSelf);

        LevelScene next = LevelScene.Expect("C01L03");
        levelEnd.OnNextButtonClicked();
        next.WaitUntilReady();
        next.TapLoadingScreen();
        Assert.Equal("C01L03", GameManager.Instance.CurrentLevelName);
    }

    [Fact]
    public void TheSlotMachinesFreeSpinPaysItsRewardOnceAndGoesOnToTheLevelEnd()
    {
        LevelScene scene = LevelScene.Play(_fixture, 1, 2);
        Backflips(scene, 0);
        ReachEnd(scene);
        UIManager ui = LevelScene.LevelUI();
        SlotMachineView slotMachine = Shown(ui, "SlotMachine").GetComponent<SlotMachineView>();
        MultiplayerGiftView.Reward won = null;
        slotMachine.SlotSpinner.RewardWonEvent += (spinner, args) => won = args.WonReward;
        var inventory = GameManager.Instance.Inventory;
        int[] before = { inventory.AvailableCoins, inventory.AvailableRewinds, inventory.AvailableUpgradeKits };

        slotMachine.SpinClicked();
        GameFixture.RunUntil(() => won != null);
        // A second tap while the reward shows spins nothing more.
        slotMachine.SpinClicked();
        EngineLoop.RunFrames(120);

        int[] gained = { inventory.AvailableCoins - before[0], inventory.AvailableRewinds - before[1], inventory.AvailableUpgradeKits - before[2] };
        int paid = won.RewardType == DailyBonusDay.RewardType.Coin ? 0 : won.RewardType == DailyBonusDay.RewardType.Rewind ? 1 : 2;
        Assert.Equal(Enumerable.Range(0, 3).Select(i => i == paid ? won.RewardAmount : 0), gained);
        Assert.Equal(inventory.AvailableCoins.ToString(), slotMachine.CoinLabel.text);
        // The reward's popup closes (after five seconds, or a tap) and the level end follows.
        slotMachine.PopUp.Clicked();
        LevelEndView levelEnd = Shown(ui, "LevelEnd").GetComponent<LevelEndView>();
        Assert.False(ui.IsUIViewVisible("SlotMachine"));

        LevelScene again = LevelScene.Expect("C01L02");
        levelEnd.OnRestartButtonClicked();
        again.WaitUntilReady();
        again.TapLoadingScreen();
        Assert.NotSame(scene.LevelManager, GameManager.Instance.LevelManager);
    }

    [Fact]
    public void ACoinMissionCompletedInTheLevelIsClaimedAtItsEndAndItsStarRanksThePlayerUp()
    {
        // One star short of rank 1; mission 1 asks 20 coins in one level for 100 coins and a star.
        RankManager.SetTotalStarsFromSave(2);
        MissionManager.Instance.InitActiveMissions(SavedMissions(1, 0, 3, 0, 6, 0), true);
        var inventory = GameManager.Instance.Inventory;
        int coins = inventory.AvailableCoins;
        LevelScene scene = PlayAndTakeCoins(10);
        Backflips(scene, 0);
        ReachEnd(scene);

        // All ten coins, doubled, complete the mission: its popup takes the slot machine's place.
        UIManager ui = LevelScene.LevelUI();
        MissionPopupView popup = Shown(ui, "MissionPopup").GetComponent<MissionPopupView>();
        Assert.False(ui.IsUIViewVisible("SlotMachine"));
        Assert.Equal("100 ", popup.RewardLabel.text);
        Assert.Equal(new[] { 2, 3, 6 }, MissionManager.Instance.ActiveMissions.Select(m => m.MissionData.MissionId));
        Assert.Equal(3, RankManager.TotalStars);
        Assert.Equal(1, RankManager.CurrentRank);
        // The coins of the level, the mission's 100 and rank 1's 500.
        Assert.Equal(coins + 20 + 100 + 500, inventory.AvailableCoins);
        Assert.Equal(3, Number(_fixture.SavedJson("Statistics.json")["total_stars"]));

        popup.Clicked();
        RankPopupView rankPopup = Shown(ui, "RankPopup").GetComponent<RankPopupView>();
        Assert.Equal("1", rankPopup.RankLabel.text);
        Assert.StartsWith("500 ", rankPopup.RewardLabel.text);
        rankPopup.Clicked();
        LevelEndView levelEnd = Shown(ui, "LevelEnd").GetComponent<LevelEndView>();

        levelEnd.OnMainMenuButtonClicked();
        GameFixture.RunUntil(() => GameManager.Instance.LevelManager == null && LevelScene.MenuShows("StartMenu")
            && !GameManager.Instance.TransitionManager.TransitionInProgress);
    }

    [Fact]
    public void TheStarsOfARunFollowTheLevelsScoreThresholds()
    {
        // 1000 points for two stars, 2000 for three; a flip scores 500, doubled without rewinds, so
        // two flips reach three stars exactly.
        LevelScene scene = LevelScene.Play(_fixture, 2, 4);
        Backflips(scene, 2);
        ReachEnd(scene);

        Assert.Equal(3, scene.LevelManager.Stars);
        Assert.Equal(3, Number(SavedLevel("C02L04")["stars"]));
        Assert.Equal(scene.LevelManager.Score, Number(SavedLevel("C02L04")["total_score"]));
    }

    [Fact]
    public void TheLastLevelOfAChapterUnlocksTheNextChapterWhoseCutscenePlaysBeforeItsFirstLevel()
    {
        SendAchievements(FinishChapter1);
        LevelScene scene = LevelScene.Play(_fixture, 1, 15);
        Backflips(scene, 0);
        ReachEnd(scene);

        Assert.True((bool)SavedLevel("C02L01")["is_unlocked"]);
        Assert.Contains("grp.YSG_FinishChapter1", NetworkManager.Instance.AchievementManager.CompletedAchievements.Select(a => a.AchievementId));
        UIManager ui = LevelScene.LevelUI();
        Shown(ui, "SlotMachine").GetComponent<SlotMachineView>().OnContinuePressed();
        LevelEndView levelEnd = Shown(ui, "LevelEnd").GetComponent<LevelEndView>();
        LevelScene.ExpectCutscene("C02Cutscene", 1f);
        LevelScene next = LevelScene.Expect("C02L01");

        levelEnd.OnNextButtonClicked();
        GameFixture.RunUntil(() => GameManager.Instance.CutsceneManager != null);
        Assert.Equal("C02Cutscene", GameManager.Instance.CurrentCutsceneName);
        next.WaitUntilReady();
        next.TapLoadingScreen();
        Assert.Equal("C02L01", GameManager.Instance.CurrentLevelName);
    }

    [Fact]
    public void ALevelFinishedWithinASecondCountsItsCoinsAndTimeIntoTheirOwnLabelsAndStopsTheTick()
    {
        LevelScene scene = PlayAndTakeCoins(3);
        ReachEnd(scene);
        Assert.True(scene.LevelManager.PlayTime < 1f);
        UIManager ui = LevelScene.LevelUI();
        Shown(ui, "SlotMachine").GetComponent<SlotMachineView>().OnContinuePressed();
        LevelEndView levelEnd = Shown(ui, "LevelEnd").GetComponent<LevelEndView>();

        levelEnd.OnBigStatsAnimationTrigger("BigStatsInPlace");
        EngineLoop.RunFrames(90);
        int ticks = ScoreTicks();
        EngineLoop.RunFrames(30);

        Assert.Equal("6", levelEnd.BigStatsCoinsValueLabel.text);
        Assert.Equal("00:00:00", levelEnd.BigStatsTimeValueLabel.text);
        Assert.True(ticks > 0);
        Assert.Equal(ticks, ScoreTicks());
    }

    /// <summary>
    /// Frames until the view is shown and its appear animation (a quarter second) has played.
    /// </summary>
    private static UIView Shown(UIManager ui, string viewName)
    {
        UIView view = ui.GetUIView(viewName);
        GameFixture.RunUntil(() => ui.IsUIViewVisible(view));
        EngineLoop.RunFrames(10);
        return view;
    }

    /// <summary>
    /// The score-tick sounds played so far: each is a sound object of its own.
    /// </summary>
    private static int ScoreTicks()
    {
        return Object.FindObjectsOfType(typeof(AudioSource)).Count(source => source.name == "2D Sound Effect (levelend_scoretick)");
    }

    private static void SendAchievements(params string[] playIds)
    {
        string list = string.Join("|", playIds.Select(id => "state:1;id:" + id + ";name:" + id + ";description:" + id));
        GameObject.Find("GameManagerAgent").SendMessage("AchievementsResult", list);
    }

    /// <summary>
    /// Plays level C01L02 with coins in its scene, each a star object holding the Coin with its 2D
    /// trigger, pick-up particles and model, made when the game loads the scene, before its
    /// LevelManager looks for them; then the yeti meets each coin's trigger with its own (on its
    /// body), as the physics reports it.
    /// </summary>
    private LevelScene PlayAndTakeCoins(int count)
    {
        var coins = new List<Coin>();
        Action<string> build = name =>
        {
            if (name != "C01L02")
            {
                return;
            }
            for (int i = 0; i < count; i++)
            {
                GameObject star = new GameObject("Coin" + i);
                star.transform.position = new Vector3(20f * (i + 1), 0f, 2f);
                GameObject pickup = Child(star, "Pickup");
                pickup.AddComponent<CircleCollider2D>();
                Coin coin = pickup.AddComponent<Coin>();
                coin.PickupParticles = Child(pickup, "Particles").AddComponent<ParticleSystem>();
                Child(pickup, "Model").AddComponent<SkinnedMeshRenderer>();
                coins.Add(coin);
            }
        };
        Application.LevelLoadRequested += build;
        LevelScene scene;
        try
        {
            scene = LevelScene.Play(_fixture, 1, 2);
        }
        finally
        {
            Application.LevelLoadRequested -= build;
        }

        Collider2D yeti = scene.YetiPlayer.MainRigidbody.gameObject.AddComponent<CircleCollider2D>();
        foreach (Coin coin in coins)
        {
            coin.transform.parent.parent = scene.Root.transform;
            coin.OnTriggerEnter2D(yeti);
        }
        return scene;
    }

    /// <summary>
    /// Airborne (nothing under the board here), the yeti turns over backwards as the physics
    /// would turn it: 60 degrees a frame, the first flip at 200 degrees, each next one 360 more.
    /// A short air time first makes the flips count.
    /// </summary>
    private static void Backflips(LevelScene scene, int flips)
    {
        EngineLoop.RunFrames(10);
        int frames = flips == 0 ? 0 : 4 + 6 * (flips - 1);
        for (int i = 1; i <= frames; i++)
        {
            scene.YetiPlayer.transform.rotation = Quaternion.Euler(0f, 0f, 60f * i);
            EngineLoop.RunFrame();
        }
        EngineLoop.RunFrames(20);
    }

    /// <summary>
    /// The yeti enters the End checkpoint's trigger, as the physics reports it; the level finishes
    /// at the end of that frame.
    /// </summary>
    private static void ReachEnd(LevelScene scene)
    {
        scene.End.OnTriggerEnter(scene.YetiPlayer.MainRigidbody.GetComponent<Collider>());
        EngineLoop.RunFrame();
        Assert.Equal(LevelManager.State.Finished, scene.LevelManager.LevelState);
    }

    private static string TimeLabel(float seconds)
    {
        return string.Format("{0:00}:{1:00}:{2:00}", (int)seconds / 60, (int)seconds % 60, (int)(seconds % 1 * 100));
    }

    private Hashtable SavedLevel(string levelName)
    {
        return ((ArrayList)_fixture.SavedJson("Statistics.json")["level_infos"]).Cast<Hashtable>().Single(l => (string)l["level_name"] == levelName);
    }
}

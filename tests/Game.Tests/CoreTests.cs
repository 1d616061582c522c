/*
 * Tests of the game core on one shared GameFixture: each constructor boots the game, so every test
 * runs against the same GameManager, MissionManager, Inventory and RankManager state that earlier
 * tests left. A test changes that state through the game's own calls, then checks either the live
 * objects or the JSON that the game wrote, read back through the fixture's SavedJson and SavePath.
 * Where a test needs the next start, it builds a second Inventory or Statistics that reads the
 * save files, and disposes of it in a finally block. Tests that consume items or missions first
 * reset what they depend on, because the shared state carries over.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using FennoRo.GamePlay;
using RalviTra.Library.IO;
using Xunit;
using static GameFixture;

/// <summary>
/// The game core on the booted game: missions, the inventory, the save files and the screen
/// transitions.
/// </summary>
[Collection("Game")]
public class CoreTests
{
    private readonly GameFixture _fixture;

    public CoreTests(GameFixture fixture)
    {
        _fixture = fixture;
        // xUnit makes a new instance for each test, so Boot runs before every test and not only
        // once per collection.
        _fixture.Boot();
    }

    [Fact]
    public void ACoinMissionCompletesAndItsClaimPaysTheRewardAndSelectsTheNextMission()
    {
        // No stars yet, so the mission's two stars do not rank up (which would pay coins too).
        StartWithoutStars();
        // The arguments are pairs of mission id and saved amount, so mission 5 fills slot 0 at 0,
        // then 6 and 7.
        MissionManager.Instance.InitActiveMissions(SavedMissions(5, 0, 6, 0, 7, 0), true);
        var mission = MissionManager.Instance.ActiveMissions[0];
        var inventory = GameManager.Instance.Inventory;

        // Mission 5: collect 500 coins for 300 coins. Spending does not count against it.
        inventory.AvailableCoins += 200;
        // The coins go 200, then 150, yet the mission stays at 200 because only gains count toward
        // it.
        inventory.AvailableCoins -= 50;
        Assert.Equal(200, mission.Amount);
        // A gain of 300 brings the mission to 200 + 300 = 500, its target.
        inventory.AvailableCoins += 300;
        Assert.Equal(Mission.MissionState.Completed, mission.State);
        Assert.Contains(mission, MissionManager.Instance.CompletedMissions);

        // The balance is read after the 500 came in, so the claim alone must add exactly 300.
        int coins = inventory.AvailableCoins;
        mission.ClaimReward();

        Assert.Equal(coins + 300, inventory.AvailableCoins);
        // StartWithoutStars set 0, so the total is exactly the mission's 2 stars.
        Assert.Equal(2, RankManager.TotalStars);
        // The next mission not in play follows in table order; it starts after the reward was paid.
        var next = MissionManager.Instance.ActiveMissions[0];
        Assert.Equal(8, next.MissionData.MissionId);
        Assert.Equal(0, next.Amount);
        // The saved list keeps slot order, with the new mission 8 in slot 0 ahead of 6 and 7.
        Assert.Equal(new[] { 8, 6, 7 }, ((ArrayList)_fixture.SavedJson("Statistics.json")["active_missions"]).Cast<Hashtable>().Select(m => Number(m["mission_id"])));
    }

    [Fact]
    public void ReturningToTheMenuClaimsEveryCompletedMissionOnce()
    {
        StartWithoutStars();
        // Saved at their targets, missions 3 (200 coins) and 2 (5 rewinds) come back completed.
        MissionManager.Instance.InitActiveMissions(SavedMissions(3, 1, 2, 100, 1, 0), true);
        var claimed = MissionManager.Instance.CompletedMissions;
        // Mission 1, saved at 0, is not completed; the completed ones come in slot order.
        Assert.Equal(new[] { 3, 2 }, claimed.Select(m => m.MissionData.MissionId));
        var inventory = GameManager.Instance.Inventory;
        int coins = inventory.AvailableCoins;
        int rewinds = inventory.AvailableRewinds;

        GameManager.Instance.TransitionToMenu("StartMenu");
        // The menu transition claims both missions; the test waits until it has ended before
        // checking.
        GameFixture.RunUntil(() => !GameManager.Instance.TransitionManager.TransitionInProgress);
        // This claim comes after the menu already claimed mission 3, so it must pay nothing; the
        // coin check below expects only one 200.
        claimed[0].ClaimReward();

        Assert.Equal(coins + 200, inventory.AvailableCoins);
        Assert.Equal(rewinds + 5, inventory.AvailableRewinds);
        // In table order, slot 0's mission 3 gives way to 4 (1 and 2 are in play); slot 1's
        // mission 2 then gives way to 3, which has left play; mission 1 stays.
        Assert.Equal(new[] { 4, 3, 1 }, MissionManager.Instance.ActiveMissions.Select(m => m.MissionData.MissionId));
    }

    [Fact]
    public void ATransitionStartedAsTheLastOneEndsRunsInItsTurn()
    {
        TransitionManager transitions = GameManager.Instance.TransitionManager;
        var chainedCalls = new ArrayList();
        // The callback runs once unfinished and once finished; the chained transition is started
        // only on the finished call.
        transitions.StartTransition((finished, values) =>
        {
            if (finished)
            {
                transitions.StartTransition((chainedFinished, chainedValues) =>
                {
                    chainedCalls.Add(chainedFinished);
                    transitions.ContinueTransition();
                });
            }
            // Every call has to continue the transition, or it never reaches its finished call.
            transitions.ContinueTransition();
        });

        RunUntil(() => chainedCalls.Count == 2);
        // The chained transition runs its whole course: first its unfinished call, then its
        // finished one, with neither dropped.
        Assert.Equal(new object[] { false, true }, chainedCalls.ToArray());
        Assert.False(transitions.TransitionInProgress);
    }

    [Fact]
    public void TheInventorySavesItsJsonAndTheNextStartLoadsIt()
    {
        var inventory = GameManager.Instance.Inventory;
        inventory.AvailableCoins = 1234;
        inventory.AvailableRewinds = 42;
        inventory.AvailableUpgradeKits = 3;
        inventory.AvailableFluxRockets = 2;
        var protection = ItemManager.Instance.GetItem(15);
        inventory.AddItem(protection);
        inventory.AddItem(protection);
        inventory.AddItem(22);
        inventory.EquipItem(22);
        // The inventory saves at once, and it stores the coin count under the key available_stars.
        Assert.Equal(1234, Number(_fixture.SavedJson("Inventory.json")["available_stars"]));

        // A second Inventory reads the file just written, as the next start would.
        var next = new Inventory();
        try
        {
            Assert.Equal(
                new[] { inventory.AvailableCoins, inventory.TotalAquiredCoins, inventory.AvailableRewinds, inventory.AvailableUpgradeKits, inventory.AvailableFluxRockets },
                new[] { next.AvailableCoins, next.TotalAquiredCoins, next.AvailableRewinds, next.AvailableUpgradeKits, next.AvailableFluxRockets });
            Assert.Equal(inventory.AvailableItems, next.AvailableItems);
            Assert.Equal(inventory.GetItemCount(protection), next.GetItemCount(protection));
            Assert.Equal(inventory.GetCurrentUses(protection), next.GetCurrentUses(protection));
            Assert.Equal(inventory.GetEquipmentForGhost(), next.GetEquipmentForGhost());
            Assert.True(next.HasItemEquiped(22));
        }
        finally
        {
            next.Dispose();
        }
    }

    [Fact]
    public void TheStatisticsSaveTheirJsonAndTheNextStartLoadsThem()
    {
        var statistics = GameManager.Instance.Statistics;
        MissionManager.Instance.InitActiveMissions(SavedMissions(2, 40, 3, 1, 4, 0), true);
        var level = statistics.GetLevelInfo("C01L03");
        level.Unlock();
        // A run with score 1500, time 42.5, 2 rewinds, 1 crash, 30 coins and 2 stars, so the
        // level's record differs from a blank one.
        FinishRun(level, 1500, 42.5f, 2, 1, 30, 2);
        statistics.AddInvitedFriend(1000000000001);
        // As on a new start: no missions in play until the save is read.
        MissionManager.Instance.InitActiveMissions(new ArrayList(), false);

        // Building the next Statistics also puts the saved missions back into MissionManager,
        // which is read below.
        var next = new Statistics();
        try
        {
            // Comparing the JSON encodings checks every field of the level record at once.
            Assert.Equal(MiniJSON.JsonEncode(level.GetHashtable()), MiniJSON.JsonEncode(next.GetLevelInfo("C01L03").GetHashtable()));
            Assert.Contains(1000000000001, next.InvitedFriends);
            var missions = MissionManager.Instance.ActiveMissions;
            Assert.Equal(new[] { 2, 3, 4 }, missions.Select(m => m.MissionData.MissionId));
            Assert.Equal(new[] { 40, 1, 0 }, missions.Select(m => m.Amount));
        }
        finally
        {
            next.Dispose();
        }
    }

    [Fact]
    public void ALevelKeepsTheBestOfItsRuns()
    {
        // Runs of the level saved before count too: the best is kept over them all.
        var level = GameManager.Instance.Statistics.GetLevelInfo("C02L09");
        // The level's record is snapshotted first because earlier tests or the save may already
        // hold runs for C02L09.
        var before = new { level.HighScore, level.TotalScore, level.BestTime, level.BestRewindRun, level.BestCrashRun, level.BestCoinRun, level.TotalCoins, level.Stars };
        FinishRun(level, 900, 50f, 3, 2, 12, 1);
        FinishRun(level, 700, 45f, 1, 4, 20, 3);

        var saved = ((ArrayList)_fixture.SavedJson("Statistics.json")["level_infos"]).Cast<Hashtable>().Single(l => (string)l["level_name"] == "C02L09");
        Assert.Equal(Math.Max(before.HighScore, 900), Number(saved["high_score"]));
        // Totals add up: 900 + 700 = 1600.
        Assert.Equal(before.TotalScore + 1600, Number(saved["total_score"]));
        // Lower is better for time: 50 and then 45 give 45, unless the saved record is lower
        // still.
        Assert.Equal(Lowest(before.BestTime, 45f), (float)(double)saved["best_time"]);
        Assert.Equal(Lowest(before.BestRewindRun, 1), Number(saved["best_rewind_run"]));
        Assert.Equal(Lowest(before.BestCrashRun, 2), Number(saved["best_crash_run"]));
        // The coin run keeps the highest (12, then 20), while total coins add 12 + 20 = 32.
        Assert.Equal(Math.Max(before.BestCoinRun, 20), Number(saved["best_coin_run"]));
        Assert.Equal(before.TotalCoins + 32, Number(saved["total_coins"]));
        Assert.Equal(Math.Max(before.Stars, 3), Number(saved["stars"]));
    }

    [Fact]
    public void AFirstStartWithoutSaveFilesGivesTheStarterInventoryAndOnlyTheFirstLevel()
    {
        // With both files gone, the constructors below take the first-start path.
        File.Delete(_fixture.SavePath("Inventory.json"));
        File.Delete(_fixture.SavePath("Statistics.json"));

        var inventory = new Inventory();
        var statistics = new Statistics();
        try
        {
            Assert.Equal(0, inventory.AvailableCoins);
            Assert.Equal(25, inventory.AvailableRewinds);
            // The default board and skin, owned and worn.
            Assert.Equal(new[] { 31, 36 }, inventory.GetEquipmentForGhost().Cast<int>());
            // On a first start, the inventory writes its starter save at once.
            Assert.Equal(25, Number(_fixture.SavedJson("Inventory.json")["available_rewinds"]));
            Assert.Equal(0, RankManager.TotalStars);
            Assert.True(statistics.GetLevelInfo("C01L01").IsUnlocked);
            Assert.False(statistics.GetLevelInfo("C01L02").IsUnlocked);
            // Statistics also writes its file on a first start, even before any run.
            Assert.True(File.Exists(_fixture.SavePath("Statistics.json")));
        }
        finally
        {
            inventory.Dispose();
            statistics.Dispose();
        }
    }

    [Fact]
    public void AddingAnItemGrantsItsAmountOrOneOwnedCopyAndEquippingKeepsOneItemPerType()
    {
        var inventory = GameManager.Instance.Inventory;
        int coins = inventory.AvailableCoins;
        int rewinds = inventory.AvailableRewinds;
        inventory.RemoveItem(23);
        // Removing 23 and 24 makes the test independent of items that earlier tests left owned.
        inventory.RemoveItem(24);

        inventory.AddItem(1);
        inventory.AddItem(5);
        inventory.AddItem(11);
        // Items 1 and 5 pay out as currencies (1000 coins and 10 rewinds in all) and are not kept
        // as owned items.
        Assert.Equal(coins + 1000, inventory.AvailableCoins);
        Assert.Equal(rewinds + 10, inventory.AvailableRewinds);
        Assert.Equal(new[] { 11 }, inventory.AvailableItems.Select(i => i.ItemId).Intersect(new[] { 1, 5, 11 }));
        Assert.True(inventory.EquipItem(11));
        Assert.True(inventory.UnlimitedRewinds);

        Assert.False(inventory.EquipItem(23));
        // With the second argument true, the same item that just failed to equip can be worn.
        Assert.True(inventory.EquipItem(23, true));
        inventory.AddItem(24);
        Assert.True(inventory.EquipItem(24));
        // Items 23 and 24 share the Scarf slot, so wearing 24 takes 23 off.
        Assert.Equal(24, inventory.GetEquipment(ItemType.Scarf).ItemId);
        Assert.False(inventory.HasItemEquiped(23));
        inventory.UnEquipItem(11);
        Assert.False(inventory.UnlimitedRewinds);
    }

    [Fact]
    public void UsingAnItemRunsDownItsCopiesAndRemovesItWhenAllAreUsedUp()
    {
        var inventory = GameManager.Instance.Inventory;
        var protection = ItemManager.Instance.GetItem(15);
        // Removing first resets the copies and uses that earlier tests left, so the counts below
        // start from two fresh copies.
        inventory.RemoveItem(protection);
        inventory.AddItem(protection);
        inventory.AddItem(protection);
        inventory.EquipItem(protection);

        // Three uses a copy.
        for (int i = 0; i < 3; i++)
        {
            protection.Use();
        }
        // After 3 uses, the first copy is spent; one copy is left with all 3 of its uses.
        Assert.Equal(1, inventory.GetItemCount(protection));
        Assert.Equal(3, inventory.GetCurrentUses(protection));
        for (int i = 0; i < 3; i++)
        {
            protection.Use();
        }

        // After 6 uses, both copies are gone: the item is dropped from the inventory, from the
        // equipment and from the save.
        Assert.DoesNotContain(protection, inventory.AvailableItems);
        Assert.False(inventory.HasItemEquiped(protection));
        Assert.DoesNotContain(15, ((ArrayList)_fixture.SavedJson("Inventory.json")["available_items"]).Cast<Hashtable>().Select(i => Number(i["item_id"])));

        // Bought again, each use still counts once.
        inventory.AddItem(protection);
        protection.Use();
        // 3 - 1 = 2, so uses from the earlier copies do not carry over to the new one.
        Assert.Equal(2, inventory.GetCurrentUses(protection));
        // The item is removed so that later tests on the shared inventory start without it.
        inventory.RemoveItem(protection);
    }

    /// <summary>
    /// A star total of 0, also on the server, which keeps the highest total it was sent and which a
    /// signed-in game takes its total from.
    /// </summary>
    private void StartWithoutStars()
    {
        _fixture.Server.RankStars.Clear();
        RankManager.SetTotalStarsFromSave(0);
    }

    /// <summary>
    /// What GameManager records on a level's record when a run finishes.
    /// </summary>
    private static void FinishRun(LevelInfo level, int score, float time, int rewinds, int crashes, int coins, int stars)
    {
        level.AddScore(score);
        level.AddTime(time);
        level.BestRewind(rewinds);
        level.BestCrash(crashes);
        level.AddCoins(coins);
        level.SetStars(stars);
    }

    /// <summary>
    /// The better of a record where lower is better (time, rewinds, crashes) and a run; a negative
    /// record means none yet.
    /// </summary>
    private static float Lowest(float record, float run)
    {
        // Lowest(-1, 45) gives 45, since no record exists yet; Lowest(50, 45) also gives 45.
        return record < 0 ? run : Math.Min(record, run);
    }

    private static int Lowest(int record, int run)
    {
        // The integer records go through the float version, which holds small counts such as these
        // exactly.
        return (int)Lowest((float)record, run);
    }
}

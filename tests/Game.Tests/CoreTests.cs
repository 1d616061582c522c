using System.Collections;
using System.IO;
using System.Linq;
using FennoRo.GamePlay;
using RalviTra.Library.IO;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>
/// The game core on the booted game: the item catalogue, missions, the save files and the settings.
/// </summary>
[Collection("Game")]
public class CoreTests
{
    private readonly GameFixture _fixture;

    public CoreTests(GameFixture fixture)
    {
        _fixture = fixture;
        _fixture.Boot();
    }

    [Fact]
    public void ItemsLoadAndTheStoreListsTheItemsOfEachCategory()
    {
        // Default items (the standard board 31, the purple skin 36) are given, not sold.
        Assert.Equal(new[] { 1, 2, 3, 4, 10 }, ShopIds(ItemManager.StoreCategory.Coins));
        Assert.Equal(new[] { 5, 6, 7, 8, 9, 11 }, ShopIds(ItemManager.StoreCategory.Rewinds));
        Assert.Equal(new[] { 12, 13, 14, 15, 16, 17, 18, 19, 20, 32, 33, 34, 35 }, ShopIds(ItemManager.StoreCategory.Upgrades));
        Assert.Equal(new[] { 21, 22, 23, 24, 25, 26, 27, 28, 29, 30, 37, 38, 39, 40 }, ShopIds(ItemManager.StoreCategory.Yeti));
    }

    [Fact]
    public void ACoinMissionCompletesAndItsClaimPaysTheRewardAndSelectsTheNextMission()
    {
        // No stars yet, so the mission's two stars do not rank up (which would pay coins too).
        StartWithoutStars();
        MissionManager.Instance.InitActiveMissions(SavedMissions(5, 0, 6, 0, 7, 0), true);
        var mission = MissionManager.Instance.ActiveMissions[0];
        var inventory = GameManager.Instance.Inventory;

        // Mission 5: collect 500 coins for 300 coins. Spending does not count against it.
        inventory.AvailableCoins += 200;
        inventory.AvailableCoins -= 50;
        Assert.Equal(200, mission.Amount);
        inventory.AvailableCoins += 300;
        Assert.Equal(Mission.MissionState.Completed, mission.State);
        Assert.Contains(mission, MissionManager.Instance.CompletedMissions);

        int coins = inventory.AvailableCoins;
        mission.ClaimReward();

        Assert.Equal(coins + 300, inventory.AvailableCoins);
        Assert.Equal(2, RankManager.TotalStars);
        // The next mission not in play follows in table order; it starts after the reward was paid.
        var next = MissionManager.Instance.ActiveMissions[0];
        Assert.Equal(8, next.MissionData.MissionId);
        Assert.Equal(0, next.Amount);
        Assert.Equal(new[] { 8, 6, 7 }, ((ArrayList)SavedJson("Statistics.json")["active_missions"]).Cast<Hashtable>().Select(m => Number(m["mission_id"])));
    }

    [Fact]
    public void ReturningToTheMenuClaimsEveryCompletedMissionOnce()
    {
        StartWithoutStars();
        // Saved at their targets, missions 3 (200 coins) and 2 (5 rewinds) come back completed.
        MissionManager.Instance.InitActiveMissions(SavedMissions(3, 1, 2, 100, 1, 0), true);
        var claimed = MissionManager.Instance.CompletedMissions;
        Assert.Equal(new[] { 3, 2 }, claimed.Select(m => m.MissionData.MissionId));
        var inventory = GameManager.Instance.Inventory;
        int coins = inventory.AvailableCoins;
        int rewinds = inventory.AvailableRewinds;

        GameManager.Instance.TransitionToMenu("StartMenu");
        GameFixture.RunUntil(() => !GameManager.Instance.TransitionManager.TransitionInProgress);
        claimed[0].ClaimReward();

        Assert.Equal(coins + 200, inventory.AvailableCoins);
        Assert.Equal(rewinds + 5, inventory.AvailableRewinds);
        Assert.Equal(new[] { 4, 3, 1 }, MissionManager.Instance.ActiveMissions.Select(m => m.MissionData.MissionId));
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
        Assert.Equal(1234, Number(SavedJson("Inventory.json")["available_stars"]));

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
        FinishRun(level, 1500, 42.5f, 2, 1, 30, 2);
        statistics.AddInvitedFriend(1000000000001);
        // As on a new start: no missions in play until the save is read.
        MissionManager.Instance.InitActiveMissions(new ArrayList(), false);

        var next = new Statistics();
        try
        {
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
        var level = GameManager.Instance.Statistics.GetLevelInfo("C02L09");
        FinishRun(level, 900, 50f, 3, 2, 12, 1);
        FinishRun(level, 700, 45f, 1, 4, 20, 3);

        var saved = ((ArrayList)SavedJson("Statistics.json")["level_infos"]).Cast<Hashtable>().Single(l => (string)l["level_name"] == "C02L09");
        Assert.Equal(900, Number(saved["high_score"]));
        Assert.Equal(1600, Number(saved["total_score"]));
        Assert.Equal(45, Number(saved["best_time"]));
        Assert.Equal(1, Number(saved["best_rewind_run"]));
        Assert.Equal(2, Number(saved["best_crash_run"]));
        Assert.Equal(20, Number(saved["best_coin_run"]));
        Assert.Equal(32, Number(saved["total_coins"]));
        Assert.Equal(3, Number(saved["stars"]));
    }

    [Fact]
    public void AFirstStartWithoutSaveFilesGivesTheStarterInventoryAndOnlyTheFirstLevel()
    {
        File.Delete(SavePath("Inventory.json"));
        File.Delete(SavePath("Statistics.json"));

        var inventory = new Inventory();
        var statistics = new Statistics();
        try
        {
            Assert.Equal(0, inventory.AvailableCoins);
            Assert.Equal(25, inventory.AvailableRewinds);
            // The default board and skin, owned and worn.
            Assert.Equal(new[] { 31, 36 }, inventory.GetEquipmentForGhost().Cast<int>());
            Assert.Equal(25, Number(SavedJson("Inventory.json")["available_rewinds"]));
            Assert.Equal(0, RankManager.TotalStars);
            Assert.True(statistics.GetLevelInfo("C01L01").IsUnlocked);
            Assert.False(statistics.GetLevelInfo("C01L02").IsUnlocked);
            Assert.True(File.Exists(SavePath("Statistics.json")));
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
        inventory.RemoveItem(24);

        inventory.AddItem(1);
        inventory.AddItem(5);
        inventory.AddItem(11);
        Assert.Equal(coins + 1000, inventory.AvailableCoins);
        Assert.Equal(rewinds + 10, inventory.AvailableRewinds);
        Assert.Equal(new[] { 11 }, inventory.AvailableItems.Select(i => i.ItemId).Intersect(new[] { 1, 5, 11 }));
        Assert.True(inventory.EquipItem(11));
        Assert.True(inventory.UnlimitedRewinds);

        Assert.False(inventory.EquipItem(23));
        Assert.True(inventory.EquipItem(23, true));
        inventory.AddItem(24);
        Assert.True(inventory.EquipItem(24));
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
        inventory.RemoveItem(protection);
        inventory.AddItem(protection);
        inventory.AddItem(protection);
        inventory.EquipItem(protection);

        // Three uses a copy.
        for (int i = 0; i < 3; i++)
        {
            protection.Use();
        }
        Assert.Equal(1, inventory.GetItemCount(protection));
        Assert.Equal(3, inventory.GetCurrentUses(protection));
        for (int i = 0; i < 3; i++)
        {
            protection.Use();
        }

        Assert.DoesNotContain(protection, inventory.AvailableItems);
        Assert.False(inventory.HasItemEquiped(protection));
        Assert.DoesNotContain(15, ((ArrayList)SavedJson("Inventory.json")["available_items"]).Cast<Hashtable>().Select(i => Number(i["item_id"])));
    }

    [Fact]
    public void TheStoreTakesThePriceOnlyWhenTheCoinsCoverItAndOffersThePackThatCoversTheShortfall()
    {
        var inventory = GameManager.Instance.Inventory;
        var zombie = ItemManager.Instance.GetItem(37);
        inventory.RemoveItem(zombie);
        GameFixture.RunUntil(() => ItemManager.Instance.IAPProducts.Count > 0 && Object.FindObjectOfType<StoreView>() != null);
        var store = Object.FindObjectOfType<StoreView>();
        store.YetiPressed();
        var card = Object.FindObjectOfType<StoreListView>().ItemListTable.GetComponentsInChildren<StoreListItemCard>(true).Single(c => c.ItemData == zombie);

        // 2000 short of 4000: the 1000 pack does not cover it, the 2500 pack is the smallest that does.
        inventory.AvailableCoins = 2000;
        card.OnBuyButtonClicked();
        Assert.Equal(2000, inventory.AvailableCoins);
        Assert.DoesNotContain(zombie, inventory.AvailableItems);
        var offer = Object.FindObjectOfType<MessageBox>();
        Assert.Contains("Buy Small coin pack for $1.99?", offer.DescriptionLabel.text);
        offer.OnBackButtonClicked();

        inventory.AvailableCoins = 4000;
        card.OnBuyButtonClicked();
        Assert.Equal(0, inventory.AvailableCoins);
        Assert.True(inventory.HasItemEquiped(zombie));
        store.OnBackButtonClicked();
    }

    [Fact]
    public void SettingsKeepTheirValuesInPlayerPrefsAcrossARestart()
    {
        var settings = GameManager.Instance.Settings;
        settings.CurrentLanguage = Settings.Language.English;
        GameFixture.RunUntil(() => Object.FindObjectOfType<StartMenuView>() != null);
        Object.FindObjectOfType<StartMenuView>().SettingsPressed();
        var view = Object.FindObjectOfType<SettingsView>();
        // Shown, the view starts on the next frame and takes input once visible.
        EngineLoop.RunFrame();
        GameFixture.RunUntil(() => view.InputEnabled);
        try
        {
            view.OnTouchButtonClicked();
            view.HandModeSlider.sliderValue = 0;
            view.HandModeUpdated();
            view.OnWheelSizeChange(0.8f);
            view.OnAccelerometerSensitivityChange(0.25f);
            view.OnMusicVolumeChange(0.4f);
            view.OnSoundVolumeChange(0.6f);
            view.LanguageButtonPressed();
            var prefs = (Hashtable)MiniJSON.JsonDecode(File.ReadAllText(Path.Combine(_fixture.DataPath, "PlayerPrefs.json")));
            Assert.Equal(0.4, (double)((Hashtable)prefs["Floats"])["MusicVolume"], 5);

            var next = new Settings();

            Assert.Equal(Settings.InputControllers.WheelController, next.InputType);
            Assert.Equal(Settings.HandType.LeftHand, next.HandMode);
            Assert.Equal(new[] { 0.8f, 0.25f, 0.4f, 0.6f }, new[] { next.WheelSize, next.AccelerometerSensitivity, next.MusicVolume, next.SoundVolume });
            Assert.Equal(Settings.Language.Dutch, next.CurrentLanguage);
        }
        finally
        {
            settings.CurrentLanguage = Settings.Language.English;
            view.OnBackButtonClicked();
        }
    }

    private static int[] ShopIds(ItemManager.StoreCategory category)
    {
        return ItemManager.Instance.GetShopItems(category).Select(item => item.ItemId).ToArray();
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
    /// Missions as Statistics.json keeps them: pairs of mission id and amount.
    /// </summary>
    private static ArrayList SavedMissions(params int[] idsAndAmounts)
    {
        var missions = new ArrayList();
        for (int i = 0; i < idsAndAmounts.Length; i += 2)
        {
            missions.Add(new Hashtable { { "mission_id", idsAndAmounts[i] }, { "amount", idsAndAmounts[i + 1] } });
        }
        return missions;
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

    private string SavePath(string fileName)
    {
        return Path.Combine(_fixture.DataPath, "SaveData", fileName);
    }

    private Hashtable SavedJson(string fileName)
    {
        return (Hashtable)MiniJSON.JsonDecode(File.ReadAllText(SavePath(fileName)));
    }

    private static int Number(object value)
    {
        return (int)(double)value;
    }
}

/*
 * Drives the store through the menu views of a booted game and checks three kinds of result after
 * each action: the live inventory, the labels and buttons on the cards, and what was written to
 * Inventory.json or the saved prefs. Each test first sets the state it needs on the shared
 * GameManager inventory or settings, then calls OpenStore, ShowCategory and Tap in that order.
 * After each call, frames run until the views settle. LeaveStore sits in a finally block, so the
 * next test starts again from the start menu even when an assertion fails.
 */
using System;
using System.Collections;
using System.Linq;
using FennoRo.GamePlay;
using UnityEngine;
using Xunit;
using static GameFixture;

/// <summary>
/// The store from the booted start menu: categories, buying with coins, equipping, the in-app
/// purchases through the billing stand-in (it answers unpaid; only the test's own call pays) and the
/// video cards through the ad stand-in (every ad is watched to the end). Each test taps the handlers
/// of the shipped MenuUI views, runs frames between taps and leaves the store again.
/// </summary>
[Collection("Game")]
public class StoreTests
{
    /// <summary>
    /// The fixture is kept for reading the saved files; the views are looked up once here and
    /// reused, because they are the same MenuUI objects for the whole test.
    /// </summary>
    private readonly GameFixture _fixture;
    private readonly UIManager _menu;
    private readonly StoreView _store;
    private readonly StoreListView _list;
    private readonly PopupView _popup;

    /// <summary>
    /// Boots the game, then waits until the menu exists and the start menu is visible. The views
    /// can only be fetched after that. The product wait matters because the coin-pack cards and the
    /// too-few-coins offer show prices and names that come from the billing products.
    /// </summary>
    public StoreTests(GameFixture fixture)
    {
        _fixture = fixture;
        fixture.Boot();
        // The null check comes first, so IsUIViewVisible is never called on a menu that has not
        // been built yet.
        GameFixture.RunUntil(() => LevelScene.MenuUI() != null && LevelScene.MenuUI().IsUIViewVisible("StartMenu"));
        _menu = LevelScene.MenuUI();
        _store = View<StoreView>("Store");
        _list = View<StoreListView>("StoreList");
        _popup = View<PopupView>("Popup");
        // The billing stand-in reports its products a moment after it is started.
        GameFixture.RunUntil(() => ItemManager.Instance.IsIAPAvailable && ItemManager.Instance.IAPProducts.Count > 0);
    }

    /// <summary>
    /// Read through GameManager.Instance on each use instead of being cached in a field.
    /// </summary>
    private static Inventory Inventory
    {
        get { return GameManager.Instance.Inventory; }
    }

    [Fact]
    public void TheStoreOpensFromTheMenuAndEachCategoryListsItsCards()
    {
        OpenStore();
        try
        {
            Assert.Equal(GameManager.GameState.Store, GameManager.Instance.CurrentGameState);
            Assert.False(_menu.IsUIViewVisible("StartMenu"));

            // Coins: the coin video card, then the packs by amount (the coin doubler has none).
            ShowCategory(_store.CoinsPressed);
            // Cards with an item show its id and itemless cards show their class name, so this
            // string fixes both the set of cards and their order.
            Assert.Equal("StoreVideoCard 10 1 2 3 4", CardKeys());
            Assert.Equal("Watch a short video and earn free coins.", Cards()[0].ItemDescriptionLabel.text);
            Assert.Equal(new[] { "Small coin pack", "$1.99" }, new[] { Card(2).ItemNameLabel.text, Card(2).ItemPriceLabel.text });

            // Rewinds: the invite and rewind video cards first, then rewinds and gold rewinds by amount.
            ShowCategory(_store.RewindsPressed);
            Assert.Equal("StoreFriendInviteCard StoreVideoCard 5 6 7 8 11 9", CardKeys());
            Assert.Equal("Watch a short video and get a free rewind.", Cards()[1].ItemDescriptionLabel.text);

            // Upgrades: kits by price, protections, magnets, boards, bindings; no weight for flux rockets.
            ShowCategory(_store.UpgradesPressed);
            // The order checks the sorting rule from the comment above; any change to item prices
            // or kinds would move these ids.
            Assert.Equal("12 13 15 16 17 18 19 32 33 35 34 20 14", CardKeys());

            ShowCategory(_store.YetiPressed);
            Assert.Equal("21 22 23 24 25 26 27 28 29 30 37 38 39 40", CardKeys());
            Assert.Equal(new[] { "Red scarf", "250" }, new[] { Card(21).ItemNameLabel.text, Card(21).ItemPriceLabel.text });

            // The first Back closes the list and keeps the categories.
            _store.OnBackButtonClicked();
            // The first Back only hides the list, so the test waits for the list view alone to go
            // before it checks that the categories stay.
            GameFixture.RunUntil(() => !_menu.IsUIViewVisible("StoreList"));
            Assert.True(_menu.IsUIViewVisible("Store"));
        }
        finally
        {
            LeaveStore();
        }
        // Checked after the finally block, so it also confirms that LeaveStore returned the game
        // state to the main menu.
        Assert.Equal(GameManager.GameState.MainMenu, GameManager.Instance.CurrentGameState);
    }

    [Fact]
    public void BuyingWithCoinsTakesThePriceKeepsEquipsAndSavesTheItem()
    {
        // The scarf is removed first so the card offers Buy; with 1000 coins the purchase is
        // affordable.
        var scarf = ItemManager.Instance.GetItem(23);
        Inventory.RemoveItem(scarf);
        Inventory.AvailableCoins = 1000;
        OpenStore();
        try
        {
            ShowCategory(_store.YetiPressed);
            var card = Card(23);
            Tap(card, card.OnBuyButtonClicked);

            // 1000 − 250 = 750, so item 23 costs 250 coins.
            Assert.Equal(750, Inventory.AvailableCoins);
            Assert.Contains(scarf, Inventory.AvailableItems);
            Assert.Same(scarf, Inventory.GetEquipment(ItemType.Scarf));
            // Coins are saved under available_stars. Owned items are saved as tables with item_id,
            // and equipment as a plain list of ids.
            var saved = _fixture.SavedJson("Inventory.json");
            Assert.Equal(750, Number(saved["available_stars"]));
            Assert.Contains(23, ((ArrayList)saved["available_items"]).Cast<Hashtable>().Select(i => Number(i["item_id"])));
            Assert.Contains(23, ((ArrayList)saved["equipment"]).Cast<object>().Select(Number));
            Assert.Equal("750", View<StatisticsView>("Statistics").CoinsLabel.text);
            AssertPopup("Purchase complete!", _popup.SuccessSprite);
            // In order: the bought checkmark is on, the equipped marker is on, Buy is hidden and
            // Unequip is shown.
            Assert.Equal(new[] { true, true, false, true }, new[] { card.BoughtCheckmark.activeSelf, card.EquippedIndicator.activeSelf, card.BuyButton.gameObject.activeSelf, card.UnequipButton.gameObject.activeSelf });
        }
        finally
        {
            LeaveStore();
        }
    }

    [Fact]
    public void AnOwnedWearableIsPutOnInPlaceOfAnotherAndTakenOffFromItsCard()
    {
        var blue = ItemManager.Instance.GetItem(29);
        var brown = ItemManager.Instance.GetItem(25);
        // Both scarves are owned and the brown one is equipped, so equipping the blue one has to
        // replace an equipped item rather than fill an empty slot.
        Inventory.AddItem(blue);
        Inventory.AddItem(brown);
        Inventory.EquipItem(brown);
        OpenStore();
        try
        {
            ShowCategory(_store.YetiPressed);
            var card = Card(29);
            Assert.True(card.EquipButton.gameObject.activeSelf);

            Tap(card, card.OnEquipButtonClicked);

            Assert.Same(blue, Inventory.GetEquipment(ItemType.Scarf));
            Assert.Equal(new[] { true, false, true }, new[] { card.EquippedIndicator.activeSelf, card.EquipButton.gameObject.activeSelf, card.UnequipButton.gameObject.activeSelf });
            // Card(25) is looked up again, so the check reads the other card's current marker.
            Assert.False(Card(25).EquippedIndicator.activeSelf);
            Assert.Contains(29, SavedEquipment());
            Assert.DoesNotContain(25, SavedEquipment());
            AssertPopup("Item equipped!", _popup.SuccessSprite);

            // Taking the scarf off empties the slot, but the item must stay in AvailableItems.
            Tap(card, card.OnUnequipButtonClicked);

            Assert.Null(Inventory.GetEquipment(ItemType.Scarf));
            Assert.Contains(blue, Inventory.AvailableItems);
            Assert.DoesNotContain(29, SavedEquipment());
            Assert.Equal(new[] { false, true }, new[] { card.EquippedIndicator.activeSelf, card.EquipButton.gameObject.activeSelf });
            AssertPopup("Item taken off.", _popup.SuccessSprite);
        }
        finally
        {
            LeaveStore();
        }
    }

    [Fact]
    public void TooFewCoinsOfferTheSmallestCoinPackThatCoversThemAndTheUnpaidPurchaseChangesNothing()
    {
        // With 2000 coins the hoverboard, at 8,000 coins (6,000 short), cannot be bought.
        var hoverboard = ItemManager.Instance.GetItem(34);
        Inventory.RemoveItem(hoverboard);
        Inventory.AvailableCoins = 2000;
        var messageBox = View<MessageBox>("MessageBox");
        OpenStore();
        try
        {
            ShowCategory(_store.UpgradesPressed);
            var card = Card(34);
            Tap(card, card.OnBuyButtonClicked);

            // 6,000 coins short: the 6,000 pack covers them, the smaller packs do not.
            Assert.True(_menu.IsUIViewVisible("MessageBox"));
            Assert.Equal("You don't have enough coins.\nBuy Medium coin pack for $3.99?", messageBox.DescriptionLabel.text);
            // At this point only the offer is shown; no coins have moved.
            Assert.Equal(2000, Inventory.AvailableCoins);

            // The earlier popup must be gone first. Otherwise the failure message checked below
            // would wait behind it and the assertion could read the old popup.
            WaitForPopupToClose();
            messageBox.OnOkButtonClicked();
            // Both the message box and the AppleConnect purchase view must hide before the
            // purchase result is checked.
            GameFixture.RunUntil(() => !_menu.IsUIViewVisible("MessageBox") && !_menu.IsUIViewVisible("AppleConnect"));

            AssertPopup("The purchase failed.", _popup.FailureSprite);
            Assert.Equal(2000, Inventory.AvailableCoins);
            Assert.Equal(2000, Number(_fixture.SavedJson("Inventory.json")["available_stars"]));
            Assert.DoesNotContain(hoverboard, Inventory.AvailableItems);
        }
        finally
        {
            LeaveStore();
        }
    }

    [Fact]
    public void ACoinPackGoesToTheStoreEndsUnpaidAndIsGrantedOnlyWhenPaid()
    {
        // A low balance makes the 2,500 coins from the small pack easy to see.
        Inventory.AvailableCoins = 100;
        OpenStore();
        try
        {
            ShowCategory(_store.CoinsPressed);
            var card = Card(2);
            Tap(card, card.OnBuyButtonClicked);
            // The purchase runs through the AppleConnect view; once it hides, the purchase has
            // ended.
            GameFixture.RunUntil(() => !_menu.IsUIViewVisible("AppleConnect"));

            AssertPopup("The purchase failed.", _popup.FailureSprite);
            Assert.Equal(100, Inventory.AvailableCoins);

            // The store stand-in pays only at the test's word; the listener grants the pack.
            Unibiller.CompletePurchaseForTest("YSG_CoinPackSmall_Dev");

            // 100 + 2,500 = 2,600. The live balance and the saved file are checked, so the
            // listener has also saved.
            Assert.Equal(2600, Inventory.AvailableCoins);
            Assert.Equal(2600, Number(_fixture.SavedJson("Inventory.json")["available_stars"]));
            // The statistics label formats the balance with a thousands separator.
            Assert.Equal("2,600", View<StatisticsView>("Statistics").CoinsLabel.text);

            // Restore: the store stand-in has nothing to restore, so no popup says otherwise.
            Assert.True(_store.RestoreItemsButton.isEnabled);
            // The failure popup from the purchase must be gone. Otherwise the check below would
            // see it and not what the restore produced.
            WaitForPopupToClose();
            _store.IAPRestorePressed();
            EngineLoop.RunFrame();
            Assert.False(_menu.IsUIViewVisible("Popup"));
            Assert.Equal(2600, Inventory.AvailableCoins);
        }
        finally
        {
            LeaveStore();
        }
    }

    [Fact]
    public void TheRewindAndCoinVideoCardsPayOnceTheAdIsWatchedAndStartTheirCooldowns()
    {
        var settings = GameManager.Instance.Settings;
        // A day ago is past both cooldowns, so both video cards start out able to play.
        settings.LastAdVideo = DateTime.Now.AddDays(-1);
        settings.LastAdCoinVideo = DateTime.Now.AddDays(-1);
        int rewinds = Inventory.AvailableRewinds;
        int coins = Inventory.AvailableCoins;
        OpenStore();
        try
        {
            ShowCategory(_store.RewindsPressed);
            // Index 1 is the rewind video card; index 0 is the invite card.
            var rewindCard = (StoreVideoCard)Cards()[1];
            Tap(rewindCard, rewindCard.OnBuyButtonClicked);

            Assert.Equal(rewinds + 1, Inventory.AvailableRewinds);
            // After a watched ad the cooldown starts, so the Buy button hides at once.
            Assert.False(rewindCard.BuyButton.gameObject.activeSelf);
            // The time is read back from the saved prefs, not from Settings, so the check proves
            // it was stored.
            AssertJustNow(_fixture.SavedPrefs()["Strings"]["LastAdVideo"].GetValue<string>());

            ShowCategory(_store.CoinsPressed);
            var coinCard = (StoreVideoCard)Cards()[0];
            Tap(coinCard, coinCard.OnBuyButtonClicked);

            // The coin video pays 200 coins and the balance is saved.
            Assert.Equal(coins + 200, Inventory.AvailableCoins);
            Assert.Equal(coins + 200, Number(_fixture.SavedJson("Inventory.json")["available_stars"]));
            Assert.False(coinCard.BuyButton.gameObject.activeSelf);
            AssertJustNow(_fixture.SavedPrefs()["Strings"]["LastAdCoinVideo"].GetValue<string>());
        }
        finally
        {
            LeaveStore();
        }
    }

    [Fact]
    public void EachVideoCardWaitsOutItsOwnCooldown()
    {
        // Five minutes after both videos: the rewind video (3 minutes) is ready, the coin video (10) is not.
        var settings = GameManager.Instance.Settings;
        // Setting both times to five minutes ago puts one card inside its cooldown and the other
        // past it.
        settings.LastAdVideo = DateTime.Now.AddMinutes(-5);
        settings.LastAdCoinVideo = DateTime.Now.AddMinutes(-5);
        OpenStore();
        try
        {
            ShowCategory(_store.CoinsPressed);
            var coinCard = Cards()[0];
            // The coin card is still cooling down, so Buy is hidden and the card has to be opened
            // to read the countdown.
            Assert.False(coinCard.BuyButton.gameObject.activeSelf);
            Open(coinCard);
            // 10 − 5 leaves just under five minutes, so the label starts with 00:04: whatever the
            // seconds are.
            Assert.StartsWith("Watch again in 00:04:", coinCard.ExpandedContent.transform.Find("WatchAgain/Label").GetComponent<UILabel>().text);

            ShowCategory(_store.RewindsPressed);
            Assert.True(Cards()[1].BuyButton.gameObject.activeSelf);
        }
        finally
        {
            LeaveStore();
        }
    }

    [Fact]
    public void AnOwnedBindingIsUpgradedForOneKitAndRefusedWithoutKits()
    {
        // The binding is removed and added again. The saved upgrade count of 1 after one tap shows
        // that the re-added binding starts at zero upgrades.
        var bindings = ItemManager.Instance.GetItem(20);
        Inventory.RemoveItem(bindings);
        Inventory.AddItem(bindings);
        Inventory.AvailableUpgradeKits = 1;
        OpenStore();
        try
        {
            ShowCategory(_store.UpgradesPressed);
            var card = Card(20);
            // All three star slots are shown; which ones are lit is checked later through their
            // Enabled child.
            Assert.Equal(new[] { true, true, true }, card.UpgradeStars.Select(s => s.gameObject.activeSelf));
            Tap(card, card.OnUpgradeButtonClicked);

            Assert.Equal(0, Inventory.AvailableUpgradeKits);
            Assert.Equal("0", View<StatisticsView>("Statistics").UpgradeKitsLabel.text);
            var saved = _fixture.SavedJson("Inventory.json");
            Assert.Equal(0, Number(saved["available_upgrade_kits"]));
            // Single fails if item 20 is saved more than once, so duplicate entries would also
            // fail here.
            Assert.Equal(1, Number(((ArrayList)saved["available_items"]).Cast<Hashtable>().Single(i => Number(i["item_id"]) == 20)["upgrades"]));
            // One upgrade lights only the first star.
            Assert.Equal(new[] { true, false, false }, card.UpgradeStars.Select(s => s.transform.Find("Enabled").gameObject.activeSelf));

            // No kit left: the failure popup, and the binding keeps its one upgrade.
            Tap(card, card.OnUpgradeButtonClicked);

            AssertPopup("Not enough upgrade kits!", _popup.FailureSprite);
            // The second tap must leave the upgrade count at 1 and the kits at zero, not negative.
            Assert.Equal(1, Inventory.GetUpgradeItem(bindings).Upgrades);
            Assert.Equal(0, Inventory.AvailableUpgradeKits);
        }
        finally
        {
            LeaveStore();
        }
    }

    private void OpenStore()
    {
        // The button handler is called directly, and frames then run until the Store view reports
        // that it is visible.
        View<StartMenuView>("StartMenu").OnStoreButtonClicked();
        GameFixture.RunUntil(() => _menu.IsUIViewVisible("Store"));
    }

    private void ShowCategory(Action categoryPressed)
    {
        // Calls the category handler the test passes in.
        categoryPressed();
        GameFixture.RunUntil(() => _menu.IsUIViewVisible("StoreList"));
        // The previous list's cards go at the end of the frame.
        EngineLoop.RunFrame();
    }

    /// <summary>
    /// A tap on the card opens it to show its description and buttons.
    /// </summary>
    private static void Open(StoreListItemCard card)
    {
        card.OnExpandButtonClicked();
        // Waits for the expand tween to reach full height, then runs one more frame so the buttons
        // inside are laid out.
        GameFixture.RunUntil(() => card.ExpandedContent.transform.localScale.y == 1f);
        EngineLoop.RunFrame();
    }

    /// <summary>
    /// Opens the card if needed and taps one of its buttons, then runs a frame.
    /// </summary>
    private void Tap(StoreListItemCard card, Action button)
    {
        // A card that is already open is not opened again; its button is tapped as it is.
        if (!card.ExpandedContent.activeSelf)
        {
            Open(card);
        }
        // Waiting here makes any popup that follows belong to this tap.
        WaitForPopupToClose();
        button();
        EngineLoop.RunFrame();
    }

    /// <summary>
    /// Back from wherever the store is, until the start menu shows again.
    /// </summary>
    private void LeaveStore()
    {
        // Steps back from the deepest open view first: the message box, then the list, then the
        // categories, which leave for the start menu.
        if (_menu.IsUIViewVisible("MessageBox"))
        {
            View<MessageBox>("MessageBox").OnBackButtonClicked();
        }
        if (_menu.IsUIViewVisible("StoreList"))
        {
            _store.OnBackButtonClicked();
        }
        _store.OnBackButtonClicked();
        GameFixture.RunUntil(() => _menu.IsUIViewVisible("StartMenu") && !_menu.IsUIViewVisible("Store"));
    }

    /// <summary>
    /// One popup shows at a time and stays for 1.5 real seconds; a later message waits for it.
    /// </summary>
    private void WaitForPopupToClose()
    {
        GameFixture.RunUntil(() => !_menu.IsUIViewVisible("Popup"));
    }

    private void AssertPopup(string message, GameObject icon)
    {
        // Waits for the popup to appear, then checks its text and which icon it shows.
        GameFixture.RunUntil(() => _menu.IsUIViewVisible("Popup"));
        Assert.Equal(message, _popup.MessageLabel.text);
        Assert.True(icon.activeSelf);
    }

    private StoreListItemCard[] Cards()
    {
        // Returned in hierarchy order; GetComponentsInChildren without arguments leaves out
        // inactive cards.
        return _list.ItemListTable.GetComponentsInChildren<StoreListItemCard>();
    }

    /// <summary>
    /// The cards in list order: the item id, or the card class for cards without an item.
    /// </summary>
    private string CardKeys()
    {
        return string.Join(" ", Cards().Select(c => c.ItemData != null ? c.ItemData.ItemId.ToString() : c.GetType().Name));
    }

    private StoreListItemCard Card(int itemId)
    {
        // Single throws when no card, or more than one card, shows the id.
        return Cards().Single(c => c.ItemData != null && c.ItemData.ItemId == itemId);
    }

    private T View<T>(string name) where T : Component
    {
        return _menu.GetUIView(name).GetComponent<T>();
    }

    private int[] SavedEquipment()
    {
        // The file is read again on each call, so every check sees the latest save.
        return ((ArrayList)_fixture.SavedJson("Inventory.json")["equipment"]).Cast<object>().Select(Number).ToArray();
    }

    private static void AssertJustNow(string savedTime)
    {
        // The saved text is parsed with the current culture and must lie between zero and one
        // minute before the local time now.
        Assert.InRange(DateTime.Now - DateTime.Parse(savedTime), TimeSpan.Zero, TimeSpan.FromMinutes(1));
    }
}

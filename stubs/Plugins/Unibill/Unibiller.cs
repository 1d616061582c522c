// Stand-in for the Unibill plug-in's Unibiller (plug-in not available here): the store knows the
// game's products but a purchase never goes through; only a test's CompletePurchaseForTest
// completes one.
using System;
using System.Linq;
using UnityEngine;

public static class Unibiller
{
    /// <summary>
    /// The products of the game's item catalogue (the iap_id values of Resources/Data/Items.json),
    /// with the names and prices the store would give.
    /// </summary>
    private static readonly string[][] Products =
    {
        new[] { "YSG_StarterCoinPack", "Starter Coin Pack", "1,000 coins to start with.", "$0.99" },
        new[] { "YSG_CoinPackSmall", "Small Coin Pack", "2,500 coins.", "$1.99" },
        new[] { "YSG_CoinPackMedium", "Medium Coin Pack", "6,000 coins.", "$3.99" },
        new[] { "YSG_CoinPackLarge", "Large Coin Pack", "15,000 coins.", "$7.99" },
        new[] { "YSG_RewindPackSmall", "Small Rewind Pack", "150 rewinds.", "$1.99" },
        new[] { "YSG_RewindPackLarge", "Large Rewind Pack", "500 rewinds.", "$4.99" },
        new[] { "YSG_CoinDoubler", "Coin Doubler", "Doubles every coin you pick up.", "$2.99" },
        new[] { "YSG_UnlimitedRewinds", "Unlimited Rewinds", "Rewind as often as you like.", "$4.99" }
    };

    private static PurchasableItem[] _allPurchasableItems;

    public static event Action<UnibillState> onBillerReady;
    public static event Action<PurchasableItem> onPurchaseComplete;
    public static event Action<PurchasableItem> onPurchaseFailed;
    public static event Action<PurchasableItem> onPurchaseCancelled;
    public static event Action<bool> onTransactionsRestored;

    public static bool Initialised { get; private set; }

    /// <summary>
    /// A development build sells the "_Dev" products, as the catalogue's items expect
    /// (ItemData.LoadItemData).
    /// </summary>
    public static PurchasableItem[] AllPurchasableItems
    {
        get
        {
            if (_allPurchasableItems == null)
            {
                string suffix = Debug.isDebugBuild ? "_Dev" : string.Empty;
                _allPurchasableItems = Products
                    .Select(product => new PurchasableItem(product[0] + suffix, product[1], product[2], product[3]))
                    .ToArray();
            }
            return _allPurchasableItems;
        }
    }

    /// <summary>
    /// The store answers half a second later, as a real store connection does.
    /// </summary>
    public static void Initialise()
    {
        LaterAnswer.Give("Unibiller", 0.5f, delegate
        {
            Initialised = true;
            Action<UnibillState> handler = onBillerReady;
            if (handler != null)
            {
                handler(UnibillState.SUCCESS);
            }
        });
    }

    /// <summary>
    /// Ends as failed: there is no store to pay in. An unknown id fails with a null item.
    /// </summary>
    public static void initiatePurchase(string productId)
    {
        Action<PurchasableItem> handler = onPurchaseFailed;
        if (handler != null)
        {
            handler(FindItem(productId));
        }
    }

    /// <summary>
    /// Nothing was ever bought here, so nothing is restored.
    /// </summary>
    public static void restoreTransactions()
    {
        Action<bool> handler = onTransactionsRestored;
        if (handler != null)
        {
            handler(false);
        }
    }

    /// <summary>
    /// For tests only (the game never calls it): completes a purchase of the product as a paid
    /// store purchase would.
    /// </summary>
    public static void CompletePurchaseForTest(string productId)
    {
        Action<PurchasableItem> handler = onPurchaseComplete;
        if (handler != null)
        {
            handler(FindItem(productId));
        }
    }

    private static PurchasableItem FindItem(string productId)
    {
        return AllPurchasableItems.FirstOrDefault(item => item.Id == productId);
    }
}

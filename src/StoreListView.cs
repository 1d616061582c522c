using System.Collections.Generic;
using System.Linq;
using RalviTra.Library.Audio;
using RalviTra.Library.Localization;
using RalviTra.Library.Utilities;
using UnityEngine;
using FennoRo.GamePlay;
using FennoRo.Network;

/// <summary>
/// Store list for one category at a time; setting ActiveCategory rebuilds the list.
/// </summary>
public class StoreListView : NGUIView
{
    public const float ConfirmationPopupDuration = 1.5f;

    public GameObject ItemCardPrefab;
    public GameObject ItemInviteRewardCardPrefab;
    public GameObject ItemVideoCardPrefab;
    public GameObject ItemCoinVideoCardPrefab;
    public UITable ItemListTable;    
    public UIView StoreView;
    public PopupView PopupView;
    public UIDraggablePanel DraggablePanel;
    public MessageBox MessageBox;

    private ItemManager.StoreCategory _activeCategory;

    private List<StoreListItemCard> _cardList;

    public UIManager UIManager { get { return base.UIManager; }}

    public ItemManager.StoreCategory ActiveCategory
    {
        get { return _activeCategory; }
        set
        {
            _activeCategory = value;
            // Every assignment rebuilds the whole list, even when the category is unchanged.
            UpdateList();
        }
    }

    public override void OnDestroy()
    {
        base.OnDestroy();
        ItemManager.Instance.ItemsLoadedEvent -= OnItemDataLoaded;
    }

    public override void Awake()
    {
        base.Awake();
        ItemManager.Instance.ItemsLoadedEvent += OnItemDataLoaded;
        // Builds the list now if item data was loaded before this view woke, since the load event
        // will not fire again.
        if (ItemManager.Instance.ItemsLoaded)
        {
            UpdateList();
        }
    }

    protected override void Show(UIViewVisibilityState previousVisibilityState)
    {
        // Only a show coming from Hidden runs; a show request while already showing or visible is
        // ignored.
        if (previousVisibilityState != UIViewVisibilityState.Hidden) { return; }
        base.Show(previousVisibilityState);
    }

    /// <summary>
    /// Given an amount it returns the <c>ItemData</c> from the Item Manager 
    /// that covers that amount in the best possible way
    /// </summary>
    /// <param name="amount">Amount of coins for the item you want to buy</param>
    private ItemData GetPackToCover(int amount)
    {
        // Can be zero or negative when the player already has enough coins, in which case every
        // pack qualifies as covering.
        int missingCoins = amount - GameManager.Instance.Inventory.AvailableCoins;
	    ItemData chosenData = null;
	    
		// Prefers the smallest pack whose MaxUses covers the shortfall; falls back to the largest
		// pack when none covers it. For a shortfall of 150 with packs of 100, 200 and 500, the 200
		// pack is chosen. Returns null when no coin pack exists.
		foreach (var pack in ItemManager.Instance.IAPProducts)
		{
            if (pack.Key.ItemType != ItemType.Coin) { continue; }

			// This pack is too small to cover the shortfall on its own.
			if (pack.Key.MaxUses < missingCoins)
			{
				// A small pack replaces the current choice only when it is larger than it.
				if (chosenData == null || chosenData.MaxUses < pack.Key.MaxUses)
				{
					chosenData = pack.Key;
				}
			}
			else if (chosenData == null || chosenData.MaxUses < missingCoins || chosenData.MaxUses >= pack.Key.MaxUses) {
				// A covering pack replaces a choice that does not cover, or one that is no smaller.
				chosenData = pack.Key;
			}
		}
        return chosenData;
    }

    /// <summary>
    /// Buys an item.
    /// It will offer a coin pack if you want to buy an item and don't have enough coins.
    /// </summary>
    /// <param name="itemData"></param>
    public void BuyItem(ItemData itemData)
    {
        // Check the cost of the item.   
        // If item is a pack a real money purchase is needed.
        if (string.IsNullOrEmpty(itemData.IAPID))
        {
			// Items without an IAP ID are paid in coins; items with one go through the native
			// store below.
			if (GameManager.Instance.Inventory.AvailableCoins < itemData.ItemPrice)
            {
                //Show panel to buy packages
                var pack = GetPackToCover(itemData.ItemPrice);
                // A null pack means no coin pack is offered, so only the error popup is shown.
                if (pack != null)
                {
                    MessageBox.Description = Localization.Instance.GetLocalizedString("not_enough_online", pack.ItemName, ItemManager.Instance.IAPProducts[pack].Price);
                    // The pack is bought only if the player confirms in the message box.
                    MessageBox.OkButtonCallback = () => BuyPack(pack);
                    UIManager.ShowUIView(MessageBox.Name);
                    return;
                }

                // If we don't have enough coins notify the user
                string errorMessage = Localization.Instance.GetLocalizedString("popup_error_coins");
                PopupView.ShowMessage(errorMessage, PopupView.PopupIcon.Failure, ConfirmationPopupDuration);
            }
            else
            {
                // Take coins from current inventory
                GameManager.Instance.Inventory.AvailableCoins -= itemData.ItemPrice;

                // Add bought item to inventory
                GameManager.Instance.Inventory.AddItem(itemData);

                NetworkManager.Instance.AchievementManager.UnlockAchievement("grp.YSG_Upgrade");

                AudioManager.Instance.Play2DSoundFx("menu", "buyconfirm");

                // Equip the new item
				EquipItem(itemData);
	
				string successMessage = Localization.Instance.GetLocalizedString("popup_success_purchase");
	            PopupView.ShowMessage(successMessage, PopupView.PopupIcon.Success, ConfirmationPopupDuration);

                NetworkManager.Instance.AchievementManager.UnlockAchievement("grp.YSG_Upgrade");
				
				var data = new Dictionary<string, object>
				           {
							{ "rank", RankManager.CurrentRank}, 
					           { "item_id", itemData.IconName}, 
					           { "coins", GameManager.Instance.Inventory.AvailableCoins},
					           { "rewinds", GameManager.Instance.Inventory.AvailableRewinds},
					           { "gold_rewinds", GameManager.Instance.Inventory.TotalGoldRewinds},
					           
				           };
				Analytics.LogEvent("Item_Buy", data);
    
    			// Mark that the user bought an item so we can do things like
			    // make the Rewind button flash on the main menu.
			    GameManager.Instance.HasBoughtItem = true;
            }

        }
        else
        {
            // In the editor there is no native store, so the item is granted straight away.
            if (Application.isEditor)
            {
                // Add bought item to inventory
                GameManager.Instance.Inventory.AddItem(itemData);

                AudioManager.Instance.Play2DSoundFx("menu", "buyconfirm");

				// Equip the new item
				EquipItem(itemData);
				
				string successMessage = Localization.Instance.GetLocalizedString("popup_success_purchase");
                PopupView.ShowMessage(successMessage, PopupView.PopupIcon.Success, ConfirmationPopupDuration);
            }
            else
            {
                UIManager.ShowUIView("AppleConnect");

                // Subscribed before the purchase starts so the result cannot arrive unheard;
                // IAPDone unsubscribes itself.
                NativeListener.ProductBoughtEvent += IAPDone;
                GameManager.Instance.NativeBridge.BuyProduct(itemData.IAPID);
            }
        }
    }

    /// <summary>
    /// Buys a coin package using IAP
    /// </summary>
    /// <param name="item"></param>
    private void BuyPack(ItemData item)
    {
        UIManager.ShowUIView("AppleConnect");

        // Same subscribe-then-buy order as the direct IAP purchase; the result is also handled in
        // IAPDone.
        NativeListener.ProductBoughtEvent += IAPDone;
        GameManager.Instance.NativeBridge.BuyProduct(item.IAPID);
    }

    /// <summary>
    /// Handles the result of a native purchase; hides the waiting view and unsubscribes on both
    /// success and failure so one purchase is handled once.
    /// </summary>
    private void IAPDone(ProductBoughtArgs eventArgs)
    {
        UIManager.HideUIView("AppleConnect", true);
        NativeListener.ProductBoughtEvent -= IAPDone;

        if (eventArgs.Success)
        {
            string successMessage = Localization.Instance.GetLocalizedString("popup_success_purchase");
            PopupView.ShowMessage(successMessage, PopupView.PopupIcon.Success, ConfirmationPopupDuration);
            
            NetworkManager.Instance.AchievementManager.UnlockAchievement("grp.YSG_Upgrade");
			
			var data = new Dictionary<string, object>
				           {
							{ "rank", RankManager.CurrentRank}, 
					           { "item_id", eventArgs.BoughtItem.IconName}, 
					           { "coins", GameManager.Instance.Inventory.AvailableCoins},
					           { "rewinds", GameManager.Instance.Inventory.AvailableRewinds},
					           { "gold_rewinds", GameManager.Instance.Inventory.TotalGoldRewinds},
					           
				           };
				Analytics.LogEvent("Item_Buy", data);
			
			GameManager.Instance.HasBoughtIAP = true;
			
			// Equip the new item
			EquipItem(eventArgs.BoughtItem);
			// Logs the paying-user event only the first time a purchase succeeds.
			if (!GameManager.Instance.Settings.PayingUser)
			{
				Analytics.LogEvent("Paying_User");
				GameManager.Instance.Settings.PayingUser = true;
			}
        }
        else
        {
            string errorMessage = Localization.Instance.GetLocalizedString("popup_bad_purchase");
            PopupView.ShowMessage(errorMessage, PopupView.PopupIcon.Failure, ConfirmationPopupDuration);
        }
    }


	public void EquipItem(ItemData itemData)
	{
        GameManager.Instance.Inventory.EquipItem(itemData, false);
		
		string successMessage = Localization.Instance.GetLocalizedString("popup_item_equip");
	    PopupView.ShowMessage(successMessage, PopupView.PopupIcon.Success, ConfirmationPopupDuration);
	}
	
	public void UnequipItem(ItemData itemData)
	{
        GameManager.Instance.Inventory.UnEquipItem(itemData);
		
		string successMessage = Localization.Instance.GetLocalizedString("popup_item_unequip");
	    PopupView.ShowMessage(successMessage, PopupView.PopupIcon.Success, ConfirmationPopupDuration);
	}


    /// <summary>
    /// Invoked when the downloading of item data completes.
    /// Will refresh the list grid.
    /// </summary>
    /// <param name="sender">The <c>ItemManager</c> that triggered the event.</param>
    /// <param name="eventArgs">The event arguments.</param>
    private void OnItemDataLoaded(ItemManager sender, ItemsLoadedEventArgs eventArgs)
    {
        Debug.Log("OnItemDataLoaded" + eventArgs.Succes);
        // Do nothing if we did not succeed in downloading item data.
        if (!eventArgs.Succes) { return; }
        UpdateList(); 
    }
	
	private void UpdateList()
    {
        // Stops any scroll momentum left over from the previous list before its cards are removed.
        DraggablePanel.currentMomentum = Vector3.zero;
        
        // If we already have some cards, clear them
        if (_cardList != null)
        {
            // Children are deactivated before Destroy because Destroy is deferred to the end of
            // the frame.
            for (var i = 0; i < ItemListTable.transform.childCount; i++)
            {
                var card = ItemListTable.transform.GetChild(i).gameObject;
                card.SetActive(false);
                Destroy(card);
            }
            _cardList.Clear();
        }
        else
        {
            // Create our cards list if this is the first time the method is being called
            _cardList = new List<StoreListItemCard>();
        }

        // This is where we add items
        List<ItemData> items = ItemManager.Instance.GetShopItems(ActiveCategory);

        switch (ActiveCategory)
        {
            case ItemManager.StoreCategory.Coins:
                // The coin list starts with a video card that gives coins, not rewinds.
                StoreVideoCard coinVideoCard = AddCard(null, ItemVideoCardPrefab) as StoreVideoCard;

                if (coinVideoCard != null)
                {
                    coinVideoCard.IsRewindReward = false;
                }

                // A null card is still added when the prefab lacks the StoreVideoCard component.
                _cardList.Add(coinVideoCard);

                // Coin packs are listed from smallest to largest amount.
                items = items.OrderBy(item => item.MaxUses).ToList();
                break;
            case ItemManager.StoreCategory.Rewinds:
                // The rewind list starts with an invite card and a rewind video card, ahead of the
                // items.
                _cardList.Add(AddCard(null, ItemInviteRewardCardPrefab));

                StoreVideoCard rewindVideoCard = AddCard(null, ItemVideoCardPrefab) as StoreVideoCard;

                if (rewindVideoCard != null)
                {
                    rewindVideoCard.IsRewindReward = true;
                }

                _cardList.Add(rewindVideoCard);

                // Sorts by ascending GetOrderWeight; List.Sort is not stable, so items with equal
                // weights may come out in any order.
                items.Sort((a, b) =>
                    {
                        float weight1 = GetOrderWeight(a),
                              weight2 = GetOrderWeight(b);

                        if (weight2 < weight1) return 1;
                        else if (weight2 > weight1) return -1;
                        else return 0;  
                    });
                break;

            case ItemManager.StoreCategory.Upgrades:
                // Sorts by localization key first; the following unstable Sort by weight does not
                // keep that order for equal weights.
                items = items.OrderBy(item => item.LocalizationKey).ToList();
                items.Sort((a, b) =>
                    {
                        float weight1 = GetOrderWeight(a),
                              weight2 = GetOrderWeight(b);

                        if (weight2 < weight1) return 1;
                        if (weight2 > weight1) return -1;
                        return 0;
                    });
                break;
        }
        
        foreach (var itemData in items)
        {
            _cardList.Add(AddCard(itemData, ItemCardPrefab));
        }

        SpringPanel.Begin(DraggablePanel.gameObject, Vector3.zero, 20);
        ItemListTable.repositionNow = true;
    }

    /// <summary>
    /// The integer part groups items by type and the fraction orders them within the group. A
    /// Rewind with 5 uses weighs 1.000005. This holds only while MaxUses and ItemPrice stay below
    /// 1,000,000, otherwise one type spills into the next. Unknown types sort last.
    /// </summary>
    private float GetOrderWeight(ItemData item)
    {
        switch (item.ItemType)
        {
            case ItemType.Rewind:
                return 1.0f + (item.MaxUses / 1000000.0f);
            case ItemType.RewindPermanent:
                return 2.0f + (item.MaxUses / 1000000.0f);
            case ItemType.UpgradeKit:                
                return item.ItemPrice / 1000000.0f;
            case ItemType.Protection:
                return 1.0f + (item.ItemPrice / 1000000.0f);
            case ItemType.Magnet:
                return 2.0f + (item.ItemPrice / 1000000.0f);
            case ItemType.Snowboard:
                // Snowboards have fixed weights: plain 3.0, improved 3.2, hoverboard 3.3.
                if (item.LocalizationKey.StartsWith("improved"))
                {
                    return 3.2f;
                }
                else if (item.LocalizationKey.StartsWith("hoverboard"))
                {
                    return 3.3f;
                }

                return 3.0f;
            case ItemType.Binding:
                return 4.0f + (item.ItemPrice / 1000000.0f);
            default:
                return float.MaxValue;
        }
    }

    /// <summary>
    /// Adds a new card instance with the specified information to the list.
    /// </summary>
    /// <param name="itemData">A <c>ItemData</c> containing information about the item include in the list.</param>
    /// <param name="prefab">The prefab to instantiate for this card.</param>
    /// <returns>the card instance that was created with the specified information.</returns>
    private StoreListItemCard AddCard(ItemData itemData, GameObject prefab)
    {
        // Instantiate our card prefab and attach it to the item list.
        var cardObj = Instantiate(prefab) as GameObject;

        if (cardObj == null)
        {
            Debug.LogError("Couldn't instantiate item card prefab.", prefab);
            return null;
        }

        cardObj.transform.parent = ItemListTable.gameObject.transform;
        cardObj.transform.localScale = Vector3.one;

        // Get card's component and use the specified information to populate its fields.
        var card = cardObj.GetComponent<StoreListItemCard>();

        if (card != null)
        {
            // Cards report clicks back to this view through ParentView.
            card.ParentView = this;
            card.ItemData = itemData;
        }

        return card;
    }

    public void OnCardClicked(StoreListItemCard clickedCard)
    {
        // Ignore if this was already the selected card.
        foreach (var card in _cardList)
        {
            if (card != clickedCard)
            {
                card.Shrink();
            }
        }
    }

    public override void Update()
    {
        base.Update();
        
        // The Escape key also acts as the Android back button, and it is honored only while this
        // view is fully visible.
        if (VisibilityState == UIViewVisibilityState.Visible)
        {
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                OnBackButtonClicked();     
            }
        }
    }

	public void OnBackButtonClicked()
	{
		// Hide this UIView and show the store view
		UIManager.HideUIView(Name, true);
		UIManager.ShowUIView(StoreView.Name);	
	}
	
    private void ToggleListInteraction(bool enable)
    {
        foreach (var card in _cardList)
        {
            card.ToggleInteraction(enable);
        }
    }
}

using System.Collections.Generic;
using RalviTra.Library.Audio;
using RalviTra.Library.Localization;
using RalviTra.Library.Utilities;
using UnityEngine;
using FennoRo.GamePlay;
using FennoRo.Network;

/// <summary>
/// Store list that shows only coin packs, rebuilt whenever item data finishes loading.
/// </summary>
public class GetMoreCoinsView : NGUIView
{
    /// <summary>
    /// The item card prefab to instantiate for display in the store.
    /// </summary>
    public GameObject ItemCardPrefab;

    /// <summary>
    /// The table for laying out the item cards.
    /// </summary>
    public UITable ItemListTable;

    /// <summary>
    /// The draggable panel that can be used to scroll the items list vertically.
    /// </summary>
    public UIDraggablePanel DraggablePanel;

    /// <summary>
    /// Tracks all card instances spawned in this list.
    /// </summary>
    private List<StoreListItemCard> _cardList;

    public override void Awake()
    {
        base.Awake();
        // Subscribe to item loaded events.
        ItemManager.Instance.ItemsLoadedEvent += OnItemDataLoaded;
        // Item data may already be loaded before this view wakes, in which case no load event will
        // arrive, so the list is built here.
        if (ItemManager.Instance.ItemsLoaded)
        {
            UpdateList();
        }
    }

    public override void OnDestroy()
    {
        base.OnDestroy();
        // Unsubscribe from item loaded events.
        ItemManager.Instance.ItemsLoadedEvent -= OnItemDataLoaded;
    }

    /// <summary>
    /// Invoked when the downloading of item data completes.
    /// Will refresh the list grid.
    /// </summary>
    /// <param name="sender">The <c>ItemManager</c> that triggered the event.</param>
    /// <param name="eventArgs">The event arguments.</param>
    private void OnItemDataLoaded(ItemManager sender, ItemsLoadedEventArgs eventArgs)
    {
        // Do nothing if we did not succeed in downloading item data.
        if (!eventArgs.Succes) { return; }
        UpdateList();
    }
    
    private void UpdateList()
    {
        // If we already have some cards, clear them
        if (_cardList != null)
        {
            // Children are deactivated as well as destroyed because Destroy only takes effect at
            // the end of the frame, and the table would otherwise still lay them out.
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

        // Fill the list with coins only
        foreach (var itemData in ItemManager.Instance.GetShopItems(ItemManager.StoreCategory.Coins))
        {
            // AddCard returns null when the prefab fails to instantiate or lacks a
            // StoreListItemCard, and that null is still added here.
            _cardList.Add(AddCard(itemData));
        }

        ItemListTable.repositionNow = true;
        // Springs the scroll panel back to the top so a rebuilt list never opens scrolled past its
        // new contents.
        SpringPanel.Begin(DraggablePanel.gameObject, Vector3.zero, 20);
    }

    /// <summary>
    /// Adds a new card instance with the specified information to the list.
    /// </summary>
    /// <param name="itemData">A <c>ItemData</c> containing information about the item to add.</param>
    /// <returns>the card instance that was created with the specified item data.</returns>
    private StoreListItemCard AddCard(ItemData itemData)
    {
        // Instantiate our card prefab and attach it to the item list.
        var cardObj = Instantiate(ItemCardPrefab) as GameObject;
        if (cardObj == null) { Debug.LogError("Couldn't instantiate item card prefab.", ItemCardPrefab); return null; }
        cardObj.transform.parent = ItemListTable.gameObject.transform;
        cardObj.transform.localScale = Vector3.one;

        // Get card's component and use the specified information to populate its fields.
        var card = cardObj.GetComponent<StoreListItemCard>();
        if (card != null)
        {
            card.ItemData = itemData;
        }

        return card;
    }

    /// <summary>
    /// Collapses every card except the clicked one, so at most one card stays expanded.
    /// </summary>
    public void OnCardClicked(StoreListItemCard clickedCard)
    {
        // Ignore if this was already the selected card.
        foreach (var card in _cardList)
        {
            if (card != clickedCard)
            {
                card.ShrinkImmediately();
            }
        }
    }


    private void ToggleListInteraction(bool enable)
    {
        foreach (var card in _cardList)
        {
            card.ToggleInteraction(enable);
        }
    }
}

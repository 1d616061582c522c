/*
 * A scrollable table of StoreItemCard objects for one store category. Assigning ActiveCategory
 * sets the title and rebuilds the table. The rebuild detaches and destroys the old cards, creates
 * one card for each item ItemManager returns for the category, and resets the layout and scroll
 * position. If items are not loaded yet when the view is shown from Hidden, the view subscribes
 * once to the load event and rebuilds when loading succeeds. Cards report expand and collapse
 * through OnItemSizeChanged, which keeps at most one card expanded.
 */
using System;
using System.Collections.Generic;
using RalviTra.Library;
using UnityEngine;
using GamePlay = FennoRo.GamePlay;

public class StoreItemsView : NGUIView
{
    public GameObject ItemCardPrefab;
    public UITable Table;

    public UIDraggablePanel DraggablePanel;
    public UILabel TitleLabel;

    private GamePlay.ItemManager.StoreCategory _activeCategory;

    /// <summary>
    /// Holds the cards created by the last rebuild that carry a StoreItemCard component; it is
    /// cleared and refilled on every rebuild.
    /// </summary>
    protected readonly List<StoreItemCard> ShopItems = new List<StoreItemCard>();

    public GamePlay.ItemManager.StoreCategory ActiveCategory
    {
        get { return _activeCategory; }
        set
        {
            _activeCategory = value;
            // The enum name is shown in upper case, for example Rewinds becomes "REWINDS".
            TitleLabel.text = _activeCategory.ToString().ToUpper();
            UpdateTableContents();
        }
    }

    #region MonoBehaviour

    public override void Awake()
    {
        base.Awake();

        if (ItemCardPrefab == null)
        {
            Debug.LogError("Error in StoreItemsView: ItemCardPrefab not set in the inspector.", gameObject);
            return;
        }

        if (Table == null)
        {
            Debug.LogError("Error in StoreItemsView: Table not set in the inspector.", gameObject);
            return;
        }
    }
    #endregion

    private void ItemsLoaded(GamePlay.ItemManager sender, GamePlay.ItemsLoadedEventArgs eventArgs)
    {
        // The handler removes itself first, so it runs once per subscription whether or not
        // loading succeeded.
        GamePlay.ItemManager.Instance.ItemsLoadedEvent -= ItemsLoaded;

        if(!eventArgs.Succes)
        {
            return;
        }

        UpdateTableContents();
    }

    protected override void Show(UIViewVisibilityState previousVisibilityState)
    {
        // Only a show that starts from Hidden does anything. Any other transition skips base.Show
        // as well.
        if (previousVisibilityState != UIViewVisibilityState.Hidden)
        {
            return;
        }

        base.Show(previousVisibilityState);

        if (!GamePlay.ItemManager.Instance.ItemsLoaded)
        {
            GamePlay.ItemManager.Instance.ItemsLoadedEvent += ItemsLoaded;
        }

        // Collapses the existing cards and resets the table and panel without rebuilding. The
        // contents come from the last ActiveCategory assignment or from the load handler.
        ResetTable();
    }

    private void ResetTable()
    {
        foreach (StoreItemCard itemCard in ShopItems)
        {
            itemCard.Shrink();
        }
        Table.Reposition();
        DraggablePanel.ResetPosition();
    }

    private void UpdateTableContents()
    {
        foreach(StoreItemCard item in ShopItems)
        {
            // Destroy takes effect at the end of the frame, so old cards are detached from the
            // table first and are not laid out with the new ones.
            item.transform.parent = null;
            Destroy(item.gameObject);
        }

        ShopItems.Clear();

        Transform tableTransform = Table.transform;

        // Looked up once and assigned to every UIDragPanelContents inside each new card.
        UIDraggablePanel draggablePanel = GetComponentInChildren<UIDraggablePanel>();

        foreach (GamePlay.ItemData data in GamePlay.ItemManager.Instance.GetShopItems(ActiveCategory))
        {
            var shopItem = Instantiate(ItemCardPrefab) as GameObject;

            // A failed instantiation ends the rebuild early, keeping the cards already created but
            // skipping ResetTable.
            if (shopItem == null)
            {
                Debug.LogError("Error in UpgradesView: could not instatiate shop item prefab.", gameObject);
                return;
            }

            Transform shopItemTransform = shopItem.transform;

            // Parenting the card under the table puts it into the table's layout. Scale and
            // position are reset so that Reposition can place it.
            shopItemTransform.parent = tableTransform;
            shopItemTransform.localScale = Vector3.one;
            shopItemTransform.localPosition = Vector3.zero;

            foreach (UIDragPanelContents draggablePanelContent in shopItem.GetComponentsInChildren<UIDragPanelContents>())
            {
                draggablePanelContent.draggablePanel = draggablePanel;
            }

            var shopItemScript = shopItem.GetComponent<StoreItemCard>();
            if (shopItemScript == null)
            {
                Debug.LogWarning("Could not locate shop item script.", shopItem);
                continue;
            }
            shopItemScript.ItemData = data;
            shopItemScript.ParentView = this;
            // New cards start collapsed with their extra content hidden.
            shopItemScript.Shrink();

            ShopItems.Add(shopItemScript);
        }

        ResetTable();
    }

    public void BackPressed()
    {
        // Goes back to the view named "Store" after hiding this one.
        UIManager.HideUIView(Name);
        UIManager.ShowUIView("Store");
    }

    public void OnItemSizeChanged(StoreItemCard sender)
    {
        // The sender keeps its new state while every other card is collapsed. The table then
        // reflows for the changed heights and the panel position is reset.
        foreach (StoreItemCard item in ShopItems)
        {
            if (item == sender)
            {
                continue;
            }

            item.Shrink();
        }

        Table.Reposition();
        DraggablePanel.ResetPosition();
    }
}

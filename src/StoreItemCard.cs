/*
 * A store card that shows one item's name, price, description and icon, and buys the item either
 * through a native in-app purchase or by spending coins. Setting ItemData redraws the card, and
 * inventory events redraw it again when they concern the same item. The card toggles between a
 * collapsed and an expanded layout and tells its parent StoreItemsView after each toggle, so the
 * parent can collapse the other cards and lay out the table again. ParentView must be assigned
 * before Start runs, because Start binds drag handling to the parent's panel.
 */
using System;
using System.Globalization;
using RalviTra.Library;
using RalviTra.Library.Audio;
using RalviTra.Library.Localization;
using RalviTra.Library.Utilities;
using UnityEngine;
using GamePlay = FennoRo.GamePlay;

public class StoreItemCard : MonoBehaviour
{
    public UISprite Background;
    public UIDragPanelContents DragPanelContents;
    public UILabel NameLabel;
    public UILabel PriceLabel;
    public UILabel DescriptionLabel;
    public UITexture Thumbnail;
    public UISprite CurrencyIcon;

    public GameObject ExpandedContent;
    public UIButton BuyButton;
    public UISprite ArrowSprite;
    public UISprite CoinIcon;

    /// <summary>
    /// Must be set through ItemData before the card is used, because UpdateLayout and BuyPressed
    /// dereference it.
    /// </summary>
    private GamePlay.ItemData _itemData;
    /// <summary>
    /// True while the background is doubled and the content is shifted. Expand and Shrink change
    /// the transforms only when this flag disagrees, so repeated calls never compound the scaling.
    /// </summary>
    private bool _isExpanded;

    public GamePlay.ItemData ItemData
    {
        get { return _itemData; }
        // Every assignment redraws the card, even when the same item is set again.
        set
        {
            _itemData = value;
            UpdateLayout();
        }
    }

    public StoreItemsView ParentView { get; set; }

    #region MonoBehaviour methods

    public void Awake()
    {
        if (NameLabel == null)
        {
            Debug.LogError("Error in StoreItemCard: Label Name not set in the inspector.", gameObject);
        }
        if (PriceLabel == null)
        {
            Debug.LogError("Error in StoreItemCard: Label Price not set in the inspector.", gameObject);
        }

        if (BuyButton == null)
        {
            Debug.LogError("Error in StoreItemCard: BuyButton not set in the inspector.", gameObject);
        }

        if (CoinIcon == null)
        {
            Debug.LogError("Error in StoreItemCard: CoinIcon not set in the inspector.", gameObject);
        }

        // Both subscriptions are removed in OnDestroy, so the inventory does not call back into a
        // destroyed card.
        GamePlay.GameManager.Instance.Inventory.AvailableItemsChangedEvent += InventoryChanged;
        GamePlay.GameManager.Instance.Inventory.EquipmentChangedEvent += InventoryChanged;
    }

    public void Start()
    {
        // Removes the card's own UIPanel component, then binds drag handling to the parent view's
        // draggable panel. For that reason ParentView must already be set here.
        Destroy(GetComponent<UIPanel>());
        DragPanelContents.draggablePanel = ParentView.DraggablePanel;
    }

    public void OnDestroy()
    {
        GamePlay.GameManager.Instance.Inventory.AvailableItemsChangedEvent -= InventoryChanged;
        GamePlay.GameManager.Instance.Inventory.EquipmentChangedEvent -= InventoryChanged;
    }
    #endregion

    public void SetVisibility(bool visible)
    {

    }

    private void UpdateLayout()
    {
        NameLabel.text = _itemData.ItemName;
        PriceLabel.text = _itemData.ItemPrice.ToString(CultureInfo.InvariantCulture);
        DescriptionLabel.text = _itemData.ItemDescription;

        // Loads the icon by name from Resources. If the asset is missing or is not a Texture2D,
        // the cast yields null.
        Thumbnail.material.mainTexture = Resources.Load(_itemData.IconName) as Texture2D;

        // Items with an IAP id are paid with real money, so the coin icon is hidden. When IAP is
        // unavailable, the buy button is disabled and the price shows a dash.
        if (!String.IsNullOrEmpty(_itemData.IAPID))
        {
            CoinIcon.enabled = false;

            if (GamePlay.ItemManager.Instance.IsIAPAvailable)
            {
                BuyButton.isEnabled = true;
            }
            else
            {
                BuyButton.isEnabled = false;
                PriceLabel.text = "-";
            }
        }
        else
        {
            // For coin items BuyButton.isEnabled is left as it was; whether the player can afford
            // the item is checked only in BuyPressed.
            CoinIcon.enabled = true;
        }
    }

    private void InventoryChanged(GamePlay.Inventory inventory, GamePlay.Inventory.ItemsChangedEventArgs eventArgs)
    {
        // This is a reference comparison, so only events that carry this exact ItemData object
        // refresh the card.
        if (eventArgs.ItemData != ItemData)
        {
            return;
        }

        UpdateLayout();
    }

    public void BuyPressed()
    {
        // IAP items are handed to the native bridge, and nothing further happens in this method.
        if (!String.IsNullOrEmpty(ItemData.IAPID))
        {
            GamePlay.GameManager.Instance.NativeBridge.BuyProduct(ItemData.IAPID);
        }
        else
        {
            // Example: with 40 coins and a price of 50, the purchase is refused with a warning.
            // With 50 coins it succeeds and leaves 0.
            if (GamePlay.GameManager.Instance.Inventory.AvailableCoins < ItemData.ItemPrice)
            {
                Debug.LogWarning("Not enough coins.");
                return;
            }

            // Coins are deducted before the item is added. AddItem can raise inventory events that
            // redraw this card.
            GamePlay.GameManager.Instance.Inventory.AvailableCoins -= ItemData.ItemPrice;
            GamePlay.GameManager.Instance.Inventory.AddItem(ItemData);
            
            AudioManager.Instance.Play2DSoundFx("menu", "buyconfirm");
            FennoRo.Network.NetworkManager.Instance.AchievementManager.UnlockAchievement("grp.YSG_Upgrade");
        }
    }

    public void OnExpandButtonClicked()
    {
        if (_isExpanded)
        {
            Shrink();
        }
        else
        {
            Expand();
        }
        // The parent is notified after the size change, so it can shrink the other cards and
        // reflow the table.
        ParentView.OnItemSizeChanged(this);
    }

    public void Shrink()
    {
        if (_isExpanded)
        {
            // Halves the background height and moves the extra content back up 112 units, undoing
            // exactly what Expand applied.
            Background.transform.localScale = new Vector3(Background.transform.localScale.x,Background.transform.localScale.y * 0.5f , Background.transform.localScale.z);
            ExpandedContent.transform.localPosition += new Vector3(0, 112, 0);
            ArrowSprite.transform.localRotation = Quaternion.Euler(Vector3.zero); 
            _isExpanded = false;
        }
        // The content is deactivated even when the card is already collapsed, so a newly created
        // card starts with its extra content hidden.
        ExpandedContent.SetActive(false);
    }

    public void Expand()
    {
        if (!_isExpanded)
        {
            // Doubles the background height, moves the content down 112 units and turns the arrow
            // by -90 degrees. For example, a background 100 high becomes 200, and Shrink returns
            // it to 100.
            Background.transform.localScale = new Vector3(Background.transform.localScale.x, Background.transform.localScale.y * 2.0f, Background.transform.localScale.z);
            ExpandedContent.transform.localPosition += new Vector3(0, -112, 0);
            ExpandedContent.SetActive(true);
            ArrowSprite.transform.localRotation = Quaternion.Euler(new Vector3(0, 0, -90));
            _isExpanded = true;
        }
    }
}

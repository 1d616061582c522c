using System.Globalization;
using RalviTra.Library.Localization;
using UnityEngine;
using FennoRo.GamePlay;

/// <summary>
/// One card in a store list (StoreListView). Used as is, it shows a catalogue item (coin pack,
/// rewinds, upgrade) with its price and the buy, equip and unequip buttons; the video and invite
/// cards derive from it and replace the content and the buy action. A click on the card expands it
/// to show ExpandedContent and shrinks it again; the list shrinks the other cards.
/// </summary>
public class StoreListItemCard : MonoBehaviour
{
    protected enum ExpandState
    {
        Shrunk,
        Expanding,
        Expanded,
        Shrinking
    }

    /// <summary>
    /// Seconds the expand and shrink tweens take.
    /// </summary>
    private const float ExpandDuration = 0.2f;

    public UILabel ItemNameLabel;
    public UILabel ItemDescriptionLabel;
    public UILabel ItemPriceLabel;
    public UISprite ItemIcon;
    public UISprite CoinIcon;
    public UISprite RealCurrencyIcon;
    public GameObject EquippedIndicator;
    public GameObject BoughtCheckmark;

    public GameObject ExpandedContent;
    public UIButton BuyButton;
    public UIButton EquipButton;
    public UIButton UnequipButton;
    public UIButton UpgradeButton;
    public UpgradeStar[] UpgradeStars;

    protected ExpandState _expandState;

    private ItemData _itemData;
    private bool _interactionEnabled = true;

    /// <summary>
    /// Setting the data refreshes the card at once.
    /// </summary>
    public virtual ItemData ItemData
    {
        get { return _itemData; }
        set
        {
            _itemData = value;
            UpdateContent();
        }
    }

    /// <summary>
    /// The list that created this card; it carries out buying and equipping.
    /// </summary>
    public StoreListView ParentView { get; set; }

    #region MonoBehaviour methods

    public virtual void Awake()
    {
        // Cards start shrunk, whatever state the prefab was saved in.
        ShrinkImmediately();

        // Subscribed in Awake and removed in OnDestroy, so a destroyed card stops getting
        // inventory events.
        GameManager.Instance.Inventory.AvailableItemsChangedEvent += InventoryChanged;
        GameManager.Instance.Inventory.EquipmentChangedEvent += InventoryChanged;
    }

    public virtual void Update()
    {
    }

    public virtual void OnDestroy()
    {
        GameManager.Instance.Inventory.AvailableItemsChangedEvent -= InventoryChanged;
        GameManager.Instance.Inventory.EquipmentChangedEvent -= InventoryChanged;
    }

    #endregion

    /// <summary>
    /// Shows name, description, icon and price of the item, and which buttons apply to it.
    /// </summary>
    protected virtual void UpdateContent()
    {
        ItemNameLabel.text = ItemData.ItemName;
        ItemDescriptionLabel.text = ItemData.ItemDescription;
        ItemIcon.spriteName = ItemData.IconName;
        ItemIcon.MarkAsChanged();
        ItemIcon.MakePixelPerfect();

        // An item with an IAP id is paid with real money, at the store's price. Without the store
        // or the product the card shows "-" and cannot be bought.
        bool isIAP = !string.IsNullOrEmpty(ItemData.IAPID);
        CoinIcon.gameObject.SetActive(!isIAP);
        RealCurrencyIcon.gameObject.SetActive(isIAP);
        if (isIAP)
        {
            Product product;
            if (ItemManager.Instance.IsIAPAvailable && ItemManager.Instance.IAPProducts.TryGetValue(ItemData, out product))
            {
                ItemPriceLabel.text = product.Price;
                BuyButton.isEnabled = true;
            }
            else
            {
                ItemPriceLabel.text = "-";
                BuyButton.isEnabled = false;
            }
        }
        else
        {
            ItemPriceLabel.text = ItemData.ItemPrice.ToString(CultureInfo.InvariantCulture);
        }

        bool isInInventory = GameManager.Instance.Inventory.AvailableItems.Contains(ItemData);
        bool isEquipped = GameManager.Instance.Inventory.EquippedItems.Contains(ItemData);
        EquippedIndicator.SetActive(isEquipped);
        BoughtCheckmark.SetActive(isInInventory);

        UpdateButtons(isEquipped, isInInventory);
        UpdateUpgrades();
    }

    /// <summary>
    /// An owned upgradeable item shows a star for each of its upgrades, lit for those done, and
    /// the upgrade button while upgrades are left. Stars only light up: a card is rebuilt with
    /// its list.
    /// </summary>
    private void UpdateUpgrades()
    {
        Inventory.InventoryUpgradeableItem upgradeItem = GameManager.Instance.Inventory.GetUpgradeItem(ItemData);
        int upgrades = upgradeItem != null ? upgradeItem.ItemUpgradeData.NumberOfUpgrades : 0;
        int done = upgradeItem != null ? upgradeItem.Upgrades : 0;
        UpgradeButton.gameObject.SetActive(done < upgrades);
        for (int i = 0; i < UpgradeStars.Length; i++)
        {
            UpgradeStars[i].gameObject.SetActive(i < upgrades);
            if (i < done)
            {
                UpgradeStars[i].Show();
            }
        }
    }

    /// <summary>
    /// Buy shows while the item is not owned, or always for items with uses (MaxUses above zero),
    /// which can be owned several times. Equip and unequip show for owned items.
    /// </summary>
    protected virtual void UpdateButtons(bool isEquipped, bool isInInventory)
    {
        BuyButton.gameObject.SetActive(!isInInventory || ItemData.MaxUses > 0);
        EquipButton.gameObject.SetActive(isInInventory && !isEquipped);
        UnequipButton.gameObject.SetActive(isEquipped);
    }

    private void InventoryChanged(Inventory inventory, Inventory.ItemsChangedEventArgs eventArgs)
    {
        // Only changes to this card's item matter; compared by reference.
        if (eventArgs.ItemData != ItemData)
        {
            return;
        }

        UpdateContent();
    }

    public virtual void OnBuyButtonClicked()
    {
        ParentView.BuyItem(ItemData);
    }

    public void OnEquipButtonClicked()
    {
        ParentView.EquipItem(ItemData);
    }

    public void OnUnequipButtonClicked()
    {
        ParentView.UnequipItem(ItemData);
    }

    /// <summary>
    /// Each upgrade takes one upgrade kit ("5 upgrade kits" are "five upgrades"); without a kit
    /// the store's failure popup says so.
    /// </summary>
    public void OnUpgradeButtonClicked()
    {
        Inventory inventory = GameManager.Instance.Inventory;
        if (inventory.AvailableUpgradeKits <= 0)
        {
            string errorMessage = Localization.Instance.GetLocalizedString("popup_error_kits");
            ParentView.PopupView.ShowMessage(errorMessage, PopupView.PopupIcon.Failure, StoreListView.ConfirmationPopupDuration);
            return;
        }

        inventory.AvailableUpgradeKits--;
        inventory.UpgradeItem(ItemData);
        UpdateUpgrades();
    }

    /// <summary>
    /// A click on the card toggles it, and the list shrinks the other cards.
    /// </summary>
    public void OnExpandButtonClicked()
    {
        if (!_interactionEnabled)
        {
            return;
        }

        if (_expandState == ExpandState.Expanded || _expandState == ExpandState.Expanding)
        {
            Shrink();
        }
        else
        {
            Expand();
        }
        ParentView.OnCardClicked(this);
    }

    private void Expand()
    {
        if (_expandState == ExpandState.Expanded || _expandState == ExpandState.Expanding)
        {
            return;
        }

        // A shrunk card grows from zero height; a shrinking one turns back from where it is.
        if (_expandState == ExpandState.Shrunk)
        {
            ExpandedContent.transform.localScale = new Vector3(1, 0, 1);
        }
        _expandState = ExpandState.Expanding;
        ExpandedContent.SetActive(true);

        // updateTable makes the parent table lay the cards out again while the height changes.
        TweenScale tween = TweenScale.Begin(ExpandedContent, ExpandDuration, Vector3.one);
        tween.updateTable = true;
        tween.onFinished = OnExpandFinished;
    }

    public void Shrink()
    {
        if (_expandState == ExpandState.Shrunk || _expandState == ExpandState.Shrinking)
        {
            return;
        }

        _expandState = ExpandState.Shrinking;
        TweenScale tween = TweenScale.Begin(ExpandedContent, ExpandDuration, new Vector3(1, 0, 1));
        tween.updateTable = true;
        tween.onFinished = OnShrinkFinished;
    }

    /// <summary>
    /// Shrinks without the tween, stopping one that is running.
    /// </summary>
    public void ShrinkImmediately()
    {
        // The tween component exists only once the card has been expanded or shrunk.
        TweenScale tween = ExpandedContent.GetComponent<TweenScale>();
        if (tween != null)
        {
            tween.enabled = false;
            tween.onFinished = null;
        }

        ExpandedContent.transform.localScale = new Vector3(1, 0, 1);
        ExpandedContent.SetActive(false);
        _expandState = ExpandState.Shrunk;
    }

    /// <summary>
    /// Enables or disables the card's buttons and its expand click, e.g. while a purchase runs.
    /// </summary>
    public void ToggleInteraction(bool enabled)
    {
        _interactionEnabled = enabled;
        BuyButton.isEnabled = enabled;
        EquipButton.isEnabled = enabled;
        UnequipButton.isEnabled = enabled;
    }

    private void OnExpandFinished(UITweener tween)
    {
        tween.onFinished = null;
        _expandState = ExpandState.Expanded;
    }

    private void OnShrinkFinished(UITweener tween)
    {
        tween.onFinished = null;
        ExpandedContent.SetActive(false);
        _expandState = ExpandState.Shrunk;
    }
}

using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using RalviTra.Library.IO;

using UnityEngine;

namespace FennoRo.GamePlay
{
    /// <summary>
    /// Process-wide item catalogue: loads every ItemData from the Items table, hands out the items
    /// of each store category and keeps the store products that Unibill reports for IAP items.
    /// </summary>
    public class ItemManager
    {
        /// <summary>
        /// The store tabs; each shows the item types listed in GetShopItems.
        /// </summary>
        public enum StoreCategory
        {
            Coins,
            Rewinds,
            Upgrades,
            Yeti
        }

        public delegate void ItemsLoadedEventHandler(ItemManager sender, ItemsLoadedEventArgs eventArgs);
        public delegate void IAPStateChangedEventHandler(ItemManager sender, IAPStateChangedEventArgs eventArgs);

        public static readonly ItemManager Instance = new ItemManager();

        public event ItemsLoadedEventHandler ItemsLoadedEvent;
        public event IAPStateChangedEventHandler IAPStateChangedEvent;

        /// <summary>
        /// Resources path of the item table (a JSON list of the objects ItemData.CreateItemData reads).
        /// </summary>
        private const string ItemsResourcePath = "Data/Items";

        private readonly List<ItemData> _items = new List<ItemData>();
        private readonly Dictionary<ItemData, Product> _iapProducts = new Dictionary<ItemData, Product>();
        private bool _isIAPAvailable;

        private ItemManager()
        {
        }

        #region Properties

        /// <summary>
        /// True once the table has been read.
        /// </summary>
        public bool ItemsLoaded { get; private set; }

        public List<ItemData> Items
        {
            get { return _items; }
        }

        /// <summary>
        /// The items every player owns, added to the inventory on each load.
        /// </summary>
        public List<ItemData> DefaultItems
        {
            get { return _items.Where(item => item.IsDefault).ToList(); }
        }

        /// <summary>
        /// Store products by item; only IAP items whose product the store reported are in here.
        /// </summary>
        public Dictionary<ItemData, Product> IAPProducts
        {
            get { return _iapProducts; }
        }

        /// <summary>
        /// Every assignment raises IAPStateChangedEvent, also when the value stays the same, so a
        /// view that asked for a status refresh always hears the answer.
        /// </summary>
        public bool IsIAPAvailable
        {
            get { return _isIAPAvailable; }
            set
            {
                _isIAPAvailable = value;
                var handler = IAPStateChangedEvent;
                if (handler != null) handler(this, new IAPStateChangedEventArgs(value));
            }
        }

        #endregion

        /// <summary>
        /// Reads the item table from Resources and raises ItemsLoadedEvent. Entries that ItemData
        /// cannot read are skipped.
        /// </summary>
        public void LoadAllItems()
        {
            _items.Clear();
            _iapProducts.Clear();
            _items.AddRange(LoadTable(ItemsResourcePath, ItemData.CreateItemData));

            ItemsLoaded = true;
            var handler = ItemsLoadedEvent;
            if (handler != null) handler(this, new ItemsLoadedEventArgs(true));
        }

        /// <summary>
        /// Returns the item with this id, or null when the table has none.
        /// </summary>
        public ItemData GetItem(int itemId)
        {
            return _items.FirstOrDefault(item => item.ItemId == itemId);
        }

        /// <summary>
        /// The items a player can buy in one store tab: available items that are neither given by
        /// default nor kept as rewards, in table order.
        /// </summary>
        public List<ItemData> GetShopItems(StoreCategory category)
        {
            return _items.Where(item => item.IsAvailable && !item.IsDefault && !item.IsReward && GetCategory(item.ItemType) == category).ToList();
        }

        /// <summary>
        /// Links a store product to the item whose IAP id it carries. A product no item names is
        /// ignored; a product reported again replaces the earlier one.
        /// </summary>
        public void AddIAPProduct(Product product)
        {
            var item = _items.FirstOrDefault(i => !string.IsNullOrEmpty(i.IAPID) && i.IAPID == product.Id);

            if (item == null)
            {
                Debug.LogWarning("No item for store product " + product.Id + ".");
                return;
            }

            _iapProducts[item] = product;
        }

        /// <summary>
        /// What create makes of each entry of a JSON list in Resources (the item and missions
        /// tables); entries it cannot read (null) are left out.
        /// </summary>
        internal static IEnumerable<T> LoadTable<T>(string resourcePath, Func<Hashtable, T> create) where T : class
        {
            return ((ArrayList)MiniJSON.JsonDecode(((TextAsset)Resources.Load(resourcePath)).text)).Cast<Hashtable>().Select(create).Where(entry => entry != null);
        }

        private static StoreCategory GetCategory(ItemType itemType)
        {
            switch (itemType)
            {
                case ItemType.Coin:
                case ItemType.Counterfeit:
                    return StoreCategory.Coins;

                case ItemType.Rewind:
                case ItemType.RewindPermanent:
                    return StoreCategory.Rewinds;

                case ItemType.UpgradeKit:
                case ItemType.Protection:
                case ItemType.Magnet:
                case ItemType.Snowboard:
                case ItemType.Binding:
                case ItemType.Flux:
                    return StoreCategory.Upgrades;

                case ItemType.Scarf:
                case ItemType.Skin:
                case ItemType.Trail:
                case ItemType.Costume:
                    return StoreCategory.Yeti;

                default:
                    throw new ArgumentOutOfRangeException("itemType", itemType, "No store category for this item type.");
            }
        }
    }
}

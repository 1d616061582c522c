/*
 * Describes one catalogue item parsed from a hashtable and turns it into a usable game item.
 * CreateItemData picks the class from the optional upgrades entry, then LoadItemData fills the
 * properties or reports failure, in which case the object is dropped. ItemName and ItemDescription
 * build localization keys from ItemType and LocalizationKey on every read, so they follow the
 * current language. CreateUsableItem maps ItemType to an Item subclass and hands itself to that
 * item's Initialize, and Use raises ItemUsedEvent for subscribers.
 */
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Xml.Serialization;

using RalviTra.Library.Localization;

using UnityEngine;

using Environment = System.Environment;

namespace FennoRo.GamePlay
{
    public class ItemData
    {
        public delegate void ItemUsedHandler(ItemData itemData, ItemUsedEventArgs eventArgs);

        /// <summary>
        /// Raised through OnItemUsedEvent each time Use is called; ItemProtection.Use calls Use on
        /// every call it receives.
        /// </summary>
        public event ItemUsedHandler ItemUsedEvent;

        #region Properties

        /// <summary>
        /// The id of this item.
        /// </summary>
        public int ItemId { get; private set; }

        /// <summary>
        /// The IAP id of this item (can be empty).
        /// </summary>
        public string IAPID { get; private set; }

        /// <summary>
        /// The amount of times this item can be used.
        /// </summary>
        public int MaxUses { get; private set; }

        /// <summary>
        /// Fragment that the name and description getters splice into localization keys; for
        /// snowboards it is split on underscores into a base part and a color part.
        /// </summary>
        public string LocalizationKey { get; private set; }

        /// <summary>
        /// The (localized) name of this item.
        /// </summary>
        public string ItemName
        {
            get
            {
                // The text is looked up again on each access; nothing is cached.
                switch (this.ItemType)
                {
                    case ItemType.Scarf:
                        // Scarves share one localized template and pass the title-cased key as its
                        // argument, e.g. key "red" becomes "Red".
                        return Localization.Instance.GetLocalizedString(
                            "item_scarf_name",
                            new string[]
                            {
                                CultureInfo.CurrentCulture.TextInfo.ToTitleCase(
                                    LocalizationKey)
                            });

                    case ItemType.Snowboard:
                        // Snowboard keys are read as base_color, e.g. "improved_red" yields the
                        // text for item_board_b_name followed directly by the text for
                        // item_board_color_red.
                        string[] split = LocalizationKey.Split(
                            new char[] { '_' });
                        string item = string.Empty;

                        // Only the first segment picks the board name; any other base falls back
                        // to item_{key}_name with the whole key, color part included.
                        switch (split[0])
                        {
                            case "improved":
                                item = Localization.Instance.GetLocalizedString(
                                    "item_board_b_name");
                                break;
                            case "hoverboard":
                                item = Localization.Instance.GetLocalizedString(
                                    "item_board_c_name");
                                break;
                            default:
                                item = Localization.Instance.GetLocalizedString(
                               string.Format(
                                   "item_{0}_name",
                                   LocalizationKey));
                                break;
                        }

                        // A second segment outside this list adds nothing, so the name is just the
                        // board text.
                        switch (split[1]) {

                            case "orange":
                            case "yellow":
                            case "green":
                            case "teal":
                            case "blue":
                            case "purple":
                            case "pink":
                            case "red":
                            case "black":
                                // The two texts are joined with no separator, so any spacing has
                                // to come from the localized color string.
                                return item + Localization.Instance.GetLocalizedString(
                                    string.Format("item_board_color_{0}", split[1]));

                            default:
                                return item;
                        }
                    default:
                        // Every other type looks up item_{key}_name with the key unchanged.
                        return Localization.Instance.GetLocalizedString(
                               string.Format(
                                   "item_{0}_name",
                                   LocalizationKey));
                }
            }
        }

        /// <summary>
        /// The (localized) description of this item.
        /// </summary>
        public string ItemDescription
        {
            get
            {
                switch (this.ItemType)
                {
                    case ItemType.Scarf:
                        // Pink and blue scarves have their own description keys; all other colors
                        // share one template that receives the lower-cased key.
                        switch (LocalizationKey)
                        {
                            case "pink":
                            case "blue":
                                return Localization.Instance.GetLocalizedString(
                                    string.Format("item_scarf_{0}_description",
                                    LocalizationKey));
                            default:
                                return Localization.Instance.GetLocalizedString(
                             "item_scarf_description",
                                 new string[]
                                 {
                                     LocalizationKey.ToLower()
                                 });
                        }

                    case ItemType.Snowboard:
                        // Board descriptions depend only on the first segment, so the color
                        // variants of the improved board and the hoverboard share one description.
                        string[] split =
                            LocalizationKey.Split(new char[] { '_' });
                        switch (split[0])
                        {
                            case "improved":
                                return Localization.Instance.GetLocalizedString(
                                    "item_board_b_description");
                            case "hoverboard":
                                return Localization.Instance.GetLocalizedString(
                                    "item_board_c_description");

                            default:
                            // Other boards use the full key, color part included.
                            return Localization.Instance.GetLocalizedString(
                                 string.Format(
                                     "item_{0}_description",
                                LocalizationKey));
                        }

                    default:
                        return Localization.Instance.GetLocalizedString(
                                 string.Format(
                                     "item_{0}_description",
                                LocalizationKey));
                }
            }
        }

        /// <summary>
        /// The price of this item.
        /// </summary>
        public int ItemPrice { get; private set; }

        /// <summary>
        /// Name of the icon.
        /// </summary>
        public string IconName { get; private set; }

        /// <summary>
        /// Path to the item resource.
        /// </summary>
        public string PrefabPath { get; private set; }

        /// <summary>
        /// Determines whether this item is available to the user.
        /// </summary>
        public bool IsAvailable { get; private set; }
        /// <summary>
        /// Determines whether this item is a reward for a specific goal.
        /// </summary>
        public bool IsReward { get; private set; }

        /// <summary>
        /// Determines whether this item is given by default to a player.
        /// </summary>
        public bool IsDefault { get; private set; }

        /// <summary>
        /// The type of this item.
        /// </summary>
        public ItemType ItemType { get; private set; }

        #endregion

        private void OnItemUsedEvent(ItemUsedEventArgs eventargs)
        {
            // Copying the delegate first means a handler removed on another thread between the
            // null check and the call cannot cause a null reference.
            var handler = this.ItemUsedEvent;
            if (handler != null)
            {
                handler(this, eventargs);
            }
        }

        /// <summary>
        /// Create an itemData from the table.
        /// </summary>
        /// <param name="table">The table.</param>
        /// <returns>The itemData</returns>
        public static ItemData CreateItemData(Hashtable table)
        {
            // Stays null unless a positive upgrade count is parsed below.
            ItemData itemData = null;

            if (table.ContainsKey("upgrades") &&
                table["upgrades"] != null)
            {
                int upgrades;
                // The value is parsed from its string form, so both numbers and numeric strings
                // work; zero, negative or non-numeric values fall through to a plain ItemData.
                if (int.TryParse(
                    table["upgrades"].ToString(),
                    out upgrades)
                    && upgrades > 0)
                {
                    itemData = new ItemUpgradeableData(upgrades);
                }
            }

            if (itemData == null)
            {
                itemData = new ItemData();
            }

            // Loading runs after construction so both classes share the same field parsing; a
            // failed load returns null instead of a half-filled object.
            if (itemData.LoadItemData(table))
            {
                return itemData;
            }

            return null;
        }

        /// <summary>
        /// Loads all the data from a hashtable.
        /// </summary>
        /// <param name="json">The hashtable to get the data from.</param>
        /// <returns>Whether loading has succeeded.</returns>
        public bool LoadItemData(Hashtable json)
        {
            // Any exception in this block is logged and turns into false, such as a missing key
            // (the Hashtable indexer returns null, so ToString throws), a non-bool value in the
            // casts or an unknown item_type name.
            try
            {
                int itemId = 0;
                // The three numeric fields are checked before any property is set, so a parse
                // failure leaves the instance untouched.
                if (!int.TryParse(json["item_id"].ToString(), out itemId))
                {
                    Debug.Log(
                        "Error while decoding json file: could not cast item_id to int: "
                        + json["item_id"]
                        + "!");
                    return false;
                }

                int itemPrice = 0;
                if (!int.TryParse(json["item_price"].ToString(), out itemPrice))
                {
                    Debug.Log(
                        "Error while decoding json file: could not cast item_price to int: "
                        + json["item_price"]
                        + "!");
                    return false;
                }

                int maxUses = 0;
                if (!int.TryParse(json["max_uses"].ToString(), out maxUses))
                {
                    Debug.Log(
                        "Error while decoding json file: could not cast item_id to int: "
                        + json["max_uses"]
                        + "for itemData with id: "
                        + itemId
                        + "!");
                    return false;
                }

                // From here the properties are set one by one; if a later cast or Enum.Parse
                // throws, the earlier ones stay set but the method still returns false.
                this.ItemId = itemId;
                this.IAPID = json["iap_id"].ToString();
                this.ItemPrice = itemPrice;
                this.LocalizationKey = json["item_localization_key"].ToString();
                this.IconName = json["icon_name"].ToString();
                this.PrefabPath = json["prefab_path"].ToString();
                // These values must already be boxed bools; a string such as "true" makes the cast
                // throw.
                this.IsAvailable = (bool)json["available"];
                this.IsReward = (bool)json["is_reward"];
                this.IsDefault = (bool)json["is_default"];
                // This Enum.Parse overload is case-sensitive, so item_type has to match an
                // ItemType member name exactly.
                this.ItemType = (ItemType)Enum.Parse(
                    typeof(ItemType),
                    json["item_type"].ToString());
                this.MaxUses = maxUses;

                // In debug builds a non-empty IAP id gets a _Dev suffix, e.g. "board" becomes
                // "board_Dev"; empty ids are left unchanged.
                if (!string.IsNullOrEmpty(this.IAPID) && Debug.isDebugBuild)
                {
                    this.IAPID += "_Dev";
                }

                return true;
            }
            catch (Exception e)
            {
                Debug.LogError("An error occured while trying to load all items, json error."
                    + Environment.NewLine
                    + e);
            }

            return false;
        }

        /// <summary>
        /// Creates a usable item from this itemData.
        /// </summary>
        /// <returns>The usable item.</returns>
        public Item CreateUsableItem()
        {
            // Switch on the type to determine which item to create
            switch (ItemType)
            {
                // Each branch builds the matching Item subclass and initializes it from this data
                // before returning it.
                case ItemType.Scarf:
                    ItemScarf itemScarf = new ItemScarf();
                    itemScarf.Initialize(this);
                    return itemScarf;

                case ItemType.Magnet:
                    ItemMagnet itemMagnet = new ItemMagnet();
                    itemMagnet.Initialize(this);
                    return itemMagnet;

                case ItemType.Skin:
                    ItemSkin itemSkin = new ItemSkin();
                    itemSkin.Initialize(this);
                    return itemSkin;

                case ItemType.Snowboard:
                    ItemSnowboard itemSnowboard = new ItemSnowboard();
                    itemSnowboard.Initialize(this);
                    return itemSnowboard;

                case ItemType.Protection:
                    ItemProtection itemProtection =
                        new ItemProtection();
                    itemProtection.Initialize(
                        this);
                    return itemProtection;

                case ItemType.Trail:
                    ItemTrail itemTrail =
                        new ItemTrail();
                    itemTrail.Initialize(
                        this);
                    return itemTrail;

                case ItemType.Costume:
                    ItemCostume itemCostume = new ItemCostume();
                    itemCostume.Initialize(
                        this);
                    return itemCostume;

                case ItemType.Binding:
                    ItemBinding itemBinding = new ItemBinding();
                    itemBinding.Initialize(this);
                    return itemBinding;
            }

            // Reached for any ItemType that has no case above.
            return null;
        }

        /// <summary>
        /// Use the item data, raises the item used event
        /// </summary>
        public void Use()
        {
            // Only notifies subscribers; the data itself keeps no use count.
            OnItemUsedEvent(new ItemUsedEventArgs());
        }

        #region Nested type: ItemUsedEventArgs

        /// <summary>
        /// Eventargs for the item used event.
        /// </summary>
        public class ItemUsedEventArgs
        {
        }

        #endregion
    }
}

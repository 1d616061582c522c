/*
 * Tracks a player's currencies (coins, upgrade kits, rewinds, flux rockets, gold rewinds) and held
 * or equipped items, and stores them as one JSON file under the local data path. Loading waits
 * until ItemManager reports its items loaded, because saved items are stored by id and resolved
 * through ItemManager. Each public change goes through a property setter or an Add/Remove/Equip
 * method, raises the matching event and then rewrites the whole file with SaveInventory. Counted
 * items live in InventoryItem entries that react to each ItemData's ItemUsedEvent, and the entry
 * is dropped when its last copy is used up.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using RalviTra.Library.Assets;
using RalviTra.Library.IO;
using FennoRo.Network;

namespace FennoRo.GamePlay
{
    /// <summary>
    /// Owns the in-memory inventory state and its JSON save file, and releases its item event
    /// subscriptions and listeners in Dispose.
    /// </summary>
    public class Inventory : IDisposable
    {
        /// <summary>
        /// Per-item counters for one ItemData: how many copies are held and how many uses remain on
        /// the copy in use.
        /// </summary>
        public class InventoryItem
        {
            /// <summary>
            /// Result of Use, from least to most drastic; Inventory only acts on AllItemsUsedUp.
            /// </summary>
            public enum UseReturn
            {
                Used,
                CurrentItemUsedUp,
                AllItemsUsedUp,
            }


            /// <summary>
            /// Both counters start at -1, the state Add and Load use to tell an entry that has
            /// never been counted; items with MaxUses of zero or less keep it.
            /// </summary>
            public InventoryItem(ItemData item)
            {
                ItemData = item;
                ItemCount = -1;
                CurrentItemUses = -1;
            }

            public ItemData ItemData { get; private set; }
            public int ItemCount { get; private set; }
            public int CurrentItemUses { get; private set; }

            /// <summary>
            /// Writes ItemCount under "uses" and CurrentItemUses under "current_uses", the same
            /// keys Load reads back.
            /// </summary>
            public virtual Hashtable Save()
            {
                return new Hashtable
                {
                    {"item_id", ItemData.ItemId},
                    {"uses", ItemCount},
                    {"current_uses", CurrentItemUses}
                };
            }

            /// <summary>
            /// Adds the saved count to the existing one instead of replacing it, so loading onto an
            /// entry that already holds 2 with "uses" 3 gives 5; CurrentItemUses is taken as saved.
            /// </summary>
            public virtual void Load(Hashtable table)
            {
                // An entry with no "uses" key or an unparsable value is left as constructed.
                if (!table.ContainsKey("uses")) return;

                int items;
                if (!int.TryParse(table["uses"].ToString(), out items)) return;
                int currentItemUsed;
                if (!int.TryParse(table["current_uses"].ToString(), out currentItemUsed)) return;

                // A saved count of -1, written for an entry never counted, is skipped here so the
                // entry stays at -1.
                if (items < 0) return;

                // Moves an uncounted entry from -1 to 0 first so the saved amount is not short by
                // one.
                if (ItemCount == -1) ItemCount++;

                ItemCount += items;
                CurrentItemUses = currentItemUsed;
            }

            /// <summary>
            /// Adds one copy; on the first call it also fills CurrentItemUses, so with MaxUses 3
            /// the entry goes from (-1, -1) to ItemCount 1 and CurrentItemUses 3.
            /// </summary>
            public void Add()
            {
                // Items with zero or negative MaxUses are never counted and keep their -1 markers.
                if (ItemData.MaxUses <= 0) return;

                if (ItemCount == -1)
                {
                    ItemCount = 0;
                    CurrentItemUses = ItemData.MaxUses;
                }

                ItemCount++;
            }

            /// <summary>
            /// Spends one use; when the current copy runs out it spends a copy and refills uses.
            /// With MaxUses 3, ItemCount 2 and one use left, the call gives ItemCount 1,
            /// CurrentItemUses 3 and CurrentItemUsedUp.
            /// </summary>
            public UseReturn Use()
            {
                CurrentItemUses--;

                if (CurrentItemUses <= 0)
                {
                    ItemCount--;

                    // Uses are not refilled here, because the caller removes the whole entry on
                    // this result.
                    if (ItemCount <= 0) return UseReturn.AllItemsUsedUp;

                    CurrentItemUses = ItemData.MaxUses;
                    return UseReturn.CurrentItemUsedUp;
                }

                return UseReturn.Used;
            }
        }

        /// <summary>
        /// Entry for items that can also be upgraded; it adds an upgrade level to the saved
        /// counters.
        /// </summary>
        public class InventoryUpgradeableItem : InventoryItem
        {
            public InventoryUpgradeableItem(ItemUpgradeableData item) : base(item)
            {
                Upgrades = 0;
            }

            public int Upgrades { get; private set; }

            /// <summary>
            /// The constructor passes an ItemUpgradeableData to the base, so this cast yields that
            /// same object.
            /// </summary>
            public ItemUpgradeableData ItemUpgradeData { get { return ItemData as ItemUpgradeableData; } }

            public override Hashtable Save()
            {
                // Extends the base table so a save holds the counters and the "upgrades" level in
                // one object.
                var hashTable = base.Save();
                hashTable.Add("upgrades", Upgrades);
                return hashTable;
            }

            /// <summary>
            /// The base counters are read first; the upgrade level is read even if the base part
            /// returned early.
            /// </summary>
            public override void Load(Hashtable table)
            {
                base.Load(table);

                if (!table.ContainsKey("upgrades")) return;

                int upgrades;
                if (!int.TryParse(table["upgrades"].ToString(), out upgrades)) return;

                Upgrades = upgrades;
            }

            /// <summary>
            /// Raises the level by one up to NumberOfUpgrades; with NumberOfUpgrades 3 and Upgrades
            /// already 3 nothing changes, and items with no upgrades never change.
            /// </summary>
            public void Upgrade()
            {
                if (ItemUpgradeData.NumberOfUpgrades <= 0) return;
                if (Upgrades >= ItemUpgradeData.NumberOfUpgrades) return;

                Upgrades++;
            }
        }

        public class UpgradeKitsUpdatedArgs
        {
            public UpgradeKitsUpdatedArgs(int oldAmount, int newAmount)
            {
                OldAmount = oldAmount;
                NewAmount = newAmount;
            }

            public int OldAmount { get; private set; }
            public int NewAmount { get; private set; }
        }

        public class CoinsEventArgs
        {
            public CoinsEventArgs(int oldAmount, int newAmount)
            {
                OldAmount = oldAmount;
                NewAmount = newAmount;
            }

            public int OldAmount { get; private set; }
            public int NewAmount { get; private set; }
        }

        /// <summary>
        /// Shared by normal and gold rewind changes; Gold tells listeners which counter the amounts
        /// refer to.
        /// </summary>
        public class RewindEventArgs
        {
            public RewindEventArgs(int oldAmount, int newAmount, bool gold)
            {
                OldAmount = oldAmount;
                NewAmount = newAmount;
                Gold = gold;
            }

            public int OldAmount { get; private set; }
            public int NewAmount { get; private set; }
            public bool Gold { get; private set; }
        }

        public class InventoryAmountChangedEventArgs
        {
            public InventoryAmountChangedEventArgs(int oldAmount, int newAmount)
            {
                OldAmount = oldAmount;
                NewAmount = newAmount;
            }

            public int OldAmount { get; private set; }
            public int NewAmount { get; private set; }
        }

        /// <summary>
        /// Carries the previous and new value of a flag, used for unlimited rewinds and for the
        /// counterfeit event.
        /// </summary>
        public class BoolChangedArgs
        {
            public BoolChangedArgs(bool old, bool @new)
            {
                Old = old;
                New = @new;
            }

            public bool Old { get; private set; }
            public bool New { get; private set; }
        }

        /// <summary>
        /// Added is true when the item was added or equipped and false when it was removed or
        /// unequipped.
        /// </summary>
        public class ItemsChangedEventArgs
        {
            public ItemsChangedEventArgs(ItemData itemData, bool added)
            {
                ItemData = itemData;
                Added = added;
            }

            public ItemData ItemData { get; private set; }

            public bool Added { get; private set; }
        }

        public delegate void CounterfeitChangedDelegate(Inventory sender, BoolChangedArgs eventArgs);

        public delegate void ItemHandler(Inventory inventory, ItemsChangedEventArgs eventArgs);
        public delegate void CoinsUpdatedHandler(Inventory inventory, CoinsEventArgs eventArgs);
        public delegate void UpgradeKitsUpdatedDelegate(Inventory sender, UpgradeKitsUpdatedArgs eventArgs);
        public delegate void RewindsUpdatedHandler(Inventory inventory, RewindEventArgs eventArgs);
        public delegate void FluxRocketsUpdatedHandler(Inventory inventory, InventoryAmountChangedEventArgs eventArgs);
        public delegate void UnlimitedRewindsDelegate(Inventory sender, BoolChangedArgs eventArgs);

        /// <summary>
        /// Listeners are raised from the property setters and item methods, always before the file
        /// is written.
        /// </summary>
        public event CoinsUpdatedHandler CoinsUpdatedEvent;
        public event UpgradeKitsUpdatedDelegate UpgradeKitsUpdatedEvent;
        public event CounterfeitChangedDelegate CounterfeitChangedEvent;
        public event RewindsUpdatedHandler RewindsUpdatedEvent;
        public event FluxRocketsUpdatedHandler FluxRocketsUpdatedEvent;
        public event UnlimitedRewindsDelegate UnlimitedRewindsEvent;

        public event ItemHandler EquipmentChangedEvent;
        public event ItemHandler AvailableItemsChangedEvent;

        /// <summary>
        /// Appended to the local data path from AssetCacheManager to form the full file path for
        /// both load and save.
        /// </summary>
        private const string JSONFilePath = "/SaveData/Inventory.json";

        private int _availableCoins;
        private int _availableUpgradeKits;
        /// <summary>
        /// Holds at most one entry per ItemData, because both AddItem overloads look up an existing
        /// entry before creating one.
        /// </summary>
        private readonly List<InventoryItem> _availableItems = new List<InventoryItem>();
        /// <summary>
        /// Holds at most one item per ItemType, because EquipItem unequips any item of the same
        /// type before adding.
        /// </summary>
        private readonly List<ItemData> _equippedItems = new List<ItemData>();

        private bool _hasCounterfeit;
        private int _availableRewinds;
        private int _availableFluxRockets;
        /// <summary>
        /// Gold rewinds bought as counted stock; the extra flag below adds one more to
        /// TotalGoldRewinds.
        /// </summary>
        private int _goldRewinds;
        private bool _isDisposed;
        private bool _hasExtraGoldRewind;
        public const int ConterfeitMachineId = 10;

        /// <summary>
        /// If ItemManager has not loaded yet, loading is deferred to its ItemsLoadedEvent; until
        /// then the inventory stays empty with zero counters.
        /// </summary>
        public Inventory()
        {

            if (!ItemManager.Instance.ItemsLoaded)
            {
                ItemManager.Instance.ItemsLoadedEvent += ItemsLoadedEvent;
            }
            else
            {
                LoadInventory();
            }
        }

        public int AvailableCoins
        {
            get { return _availableCoins; }
            // Equal values return early, so no event or save happens for a no-op assignment.
            set
            {
                if (_availableCoins == value) return;

                var oldcoins = _availableCoins;

                _availableCoins = value;
                OnCoinsUpdated(new CoinsEventArgs(oldcoins, value));

                // Only increases count toward the lifetime total; spending coins never lowers it,
                // and the achievement calls repeat on every later gain past each threshold.
                if (_availableCoins > oldcoins)
                {
                    TotalAquiredCoins += _availableCoins - oldcoins;

                    //Unlock coin based achievments
                    if (TotalAquiredCoins >= 100)
                        NetworkManager.Instance.AchievementManager.UnlockAchievement("grp.YSG_Coins1");
                    if (TotalAquiredCoins >= 1000)
                        NetworkManager.Instance.AchievementManager.UnlockAchievement("grp.YSG_Coins2");
                    if (TotalAquiredCoins >= 10000)
                        NetworkManager.Instance.AchievementManager.UnlockAchievement("grp.YSG_Coins3");
                    if (TotalAquiredCoins >= 100000)
                        NetworkManager.Instance.AchievementManager.UnlockAchievement("grp.YSG_Coins4");
                    if (TotalAquiredCoins >= 1000000)
                        NetworkManager.Instance.AchievementManager.UnlockAchievement("grp.YSG_Coins5");
                }
                // Saves even for a decrease, so every real change is written immediately.
                SaveInventory();
            }
        }

        public int TotalAquiredCoins { get; private set; }

        /// <summary>
        /// Same pattern as the coin setter: skip unchanged values, raise the event with old and new
        /// amounts, then save.
        /// </summary>
        public int AvailableUpgradeKits
        {
            get { return _availableUpgradeKits; }
            set
            {
                if (_availableUpgradeKits == value) return;

                var oldkits = _availableUpgradeKits;

                _availableUpgradeKits = value;
                OnUpgradeKitsUpdated(new UpgradeKitsUpdatedArgs(oldkits, value));
                SaveInventory();
            }
        }

        /// <summary>
        /// The event is raised with Gold false so listeners can tell normal rewinds from gold ones.
        /// </summary>
        public int AvailableRewinds
        {
            get { return _availableRewinds; }
            set
            {
                if (_availableRewinds == value) return;

                var oldrewinds = _availableRewinds;

                _availableRewinds = value;
                OnRewindsUpdated(new RewindEventArgs(oldrewinds, value, false));
                SaveInventory();
            }
        }

        public int AvailableFluxRockets
        {
            get { return _availableFluxRockets; }
            set
            {
                if (_availableFluxRockets == value) return;

                var old = _availableFluxRockets;

                _availableFluxRockets = value;
                OnFluxRocketsUpdated(new InventoryAmountChangedEventArgs(old, value));
                SaveInventory();
            }
        }

        /// <summary>
        /// Old and new amounts in the event are both GoldRewinds, since only the flag changed;
        /// listeners read TotalGoldRewinds to see the effect.
        /// </summary>
        public bool HasExtraGoldRewind
        {
            get { return _hasExtraGoldRewind; }
            set
            {
                if (_hasExtraGoldRewind == value) return;

                _hasExtraGoldRewind = value;
                OnRewindsUpdated(new RewindEventArgs(GoldRewinds, GoldRewinds, true));
                SaveInventory();
            }
        }

        public int GoldRewinds
        {
            get { return _goldRewinds; }
            set
            {
                if (_goldRewinds == value) return;

                var oldrewinds = _goldRewinds;

                _goldRewinds = value;
                OnRewindsUpdated(new RewindEventArgs(oldrewinds, value, true));
                SaveInventory();
            }
        }

        /// <summary>
        /// Example: 2 gold rewinds with the extra flag set gives 3.
        /// </summary>
        public int TotalGoldRewinds
        {
            get { return _goldRewinds + (HasExtraGoldRewind ? 1 : 0); }
        }

        /// <summary>
        /// Derived on each read from the equipment; a permanent rewind item with MaxUses 0 means
        /// unlimited, matching the case that AddItem stores as an item rather than a count.
        /// </summary>
        public bool UnlimitedRewinds
        {
            get { return _equippedItems.Any(item => item.ItemType == ItemType.RewindPermanent && item.MaxUses == 0); }
        }

        /// <summary>
        /// Builds a new list on each read, so callers get a snapshot that later changes do not
        /// affect.
        /// </summary>
        public ReadOnlyCollection<ItemData> AvailableItems
        {
            get { return _availableItems.Select(item => item.ItemData).ToList().AsReadOnly(); }
        }

        /// <summary>
        /// Read-only wrapper over the live list, so it reflects later equips and unequips.
        /// </summary>
        public ReadOnlyCollection<ItemData> EquippedItems
        {
            get { return _equippedItems.AsReadOnly(); }
        }

        /// <summary>
        /// Each raiser copies the event into a local before the null check, so a listener removed
        /// in between does not cause a null call.
        /// </summary>
        private void OnCoinsUpdated(CoinsEventArgs eventargs)
        {
            var eh = CoinsUpdatedEvent;
            if (eh != null) eh(this, eventargs);
        }

        private void OnUpgradeKitsUpdated(UpgradeKitsUpdatedArgs eventArgs)
        {
            var eh = UpgradeKitsUpdatedEvent;
            if (eh != null) eh(this, eventArgs);
        }
        private void OnCounterfeitChanged(BoolChangedArgs eventArgs)
        {
            var eh = CounterfeitChangedEvent;
            if (eh != null) eh(this, eventArgs);
        }
        private void OnRewindsUpdated(RewindEventArgs eventargs)
        {
            var eh = RewindsUpdatedEvent;
            if (eh != null) eh(this, eventargs);
        }
        private void OnFluxRocketsUpdated(InventoryAmountChangedEventArgs eventargs)
        {
            var eh = FluxRocketsUpdatedEvent;
            if (eh != null) eh(this, eventargs);
        }

        private void OnUnlimitedRewindsChanged(BoolChangedArgs eventArgs)
        {
            var handler = UnlimitedRewindsEvent;
            if (handler != null) handler(this, eventArgs);
        }

        private void OnEquipmentChanged(ItemsChangedEventArgs eventargs)
        {
            var eh = EquipmentChangedEvent;
            if (eh != null) eh(this, eventargs);
        }

        private void OnAvailableItemsChanged(ItemsChangedEventArgs eventargs)
        {
            var eh = AvailableItemsChangedEvent;
            if (eh != null) eh(this, eventargs);
        }


        /// <summary>
        /// Unsubscribes first so the handler runs only once; if item loading failed the inventory
        /// stays empty and nothing is written.
        /// </summary>
        private void ItemsLoadedEvent(ItemManager sender, ItemsLoadedEventArgs eventArgs)
        {
            ItemManager.Instance.ItemsLoadedEvent -= ItemsLoadedEvent;

            if (!eventArgs.Succes) return;

            LoadInventory();
        }

        /// <summary>
        /// The finalizer passes false, so it only marks the object disposed and leaves the lists
        /// and events alone.
        /// </summary>
        ~Inventory()
        {
            Dispose(false);
        }

        /// <summary>
        /// Managed cleanup runs only on the first explicit Dispose: it detaches from every held
        /// item's ItemUsedEvent, empties both lists and drops three of the event listener lists.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!_isDisposed && disposing)
            {
                foreach (var availableItem in _availableItems)
                {
                    availableItem.ItemData.ItemUsedEvent -= ItemUsedEvent;
                }

                _availableItems.Clear();
                _equippedItems.Clear();

                AvailableItemsChangedEvent = null;
                EquipmentChangedEvent = null;
                CoinsUpdatedEvent = null;
            }

            _isDisposed = true;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Restores state from the file, or starts a fresh inventory, then makes sure every default
        /// item is held and equipped for its type, and finally writes the result back.
        /// </summary>
        public void LoadInventory()
        {
            var path = AssetCacheManager.Instance.GetLocalDataPath() + JSONFilePath;

            if (File.Exists(path))
            {
                // The whole file is read before any setter below rewrites it, so the saves
                // triggered during loading cannot affect what is read.
                var table = MiniJSON.JsonDecode(File.ReadAllText(path)) as Hashtable;

                // Text that does not decode to a JSON object ends loading here, without defaults
                // or a final save.
                if (table == null) return;

                int availableCoins;
                // The coin setter adds any gain to TotalAquiredCoins, and may unlock coin
                // achievements for large saved balances; the saved "total_coins" read next then
                // overwrites that total.
                if (table.ContainsKey("available_stars") && int.TryParse(table["available_stars"].ToString(), out availableCoins))
                {
                    AvailableCoins = availableCoins;
                }

                int totalCoins;
                if (table.ContainsKey("total_coins") && int.TryParse(table["total_coins"].ToString(), out totalCoins))
                {
                    TotalAquiredCoins = totalCoins;
                }

                int availableKits;
                if (table.ContainsKey("available_upgrade_kits") && int.TryParse(table["available_upgrade_kits"].ToString(), out availableKits))
                {
                    AvailableUpgradeKits = availableKits;
                }

                int availableRewinds;
                if (table.ContainsKey("available_rewinds") && int.TryParse(table["available_rewinds"].ToString(), out availableRewinds))
                {
                    AvailableRewinds = availableRewinds;
                }

                int availableFluxRockets;
                if (table.ContainsKey("available_fluxrockets") && int.TryParse(table["available_fluxrockets"].ToString(), out availableFluxRockets))
                {
                    AvailableFluxRockets = availableFluxRockets;
                }

                // Read before the gold rewind count, so both gold rewind events fire and the flag
                // is set before the count.
                bool extraRewind;
                if (table.ContainsKey("extra_permanent_rewind") && bool.TryParse(table["extra_permanent_rewind"].ToString(), out extraRewind))
                {
                    HasExtraGoldRewind = extraRewind;
                }

                int availableGoldRewinds;
                if (table.ContainsKey("available_permanent_rewinds") && int.TryParse(table["available_permanent_rewinds"].ToString(), out availableGoldRewinds))
                {
                    GoldRewinds = availableGoldRewinds;
                }

                // Entries are rebuilt from the file; each saved object is merged into a fresh
                // entry by the Hashtable overload of AddItem.
                _availableItems.Clear();

                if (table.ContainsKey("available_items"))
                {
                    var itemtable = table["available_items"] as ArrayList;
                    // A non-array value ends loading here, which also skips equipment, defaults
                    // and the final save.
                    if (itemtable == null) return;

                    // Each array element must be a JSON object, since the loop casts every element
                    // to Hashtable.
                    foreach (Hashtable table2 in itemtable)
                    {
                        AddItem(table2);
                    }
                }

                // Equipment is restored after the items because EquipItem only equips items that
                // already have an entry.
                _equippedItems.Clear();

                if (table.ContainsKey("equipment"))
                {
                    var itemtable = table["equipment"] as ArrayList;
                    if (itemtable == null) return;

                    foreach (var item in itemtable)
                    {
                        int itemid;
                        if (!int.TryParse(item.ToString(), out itemid)) continue;
                        // Ids are matched through ItemManager; unknown ids or ids without an entry
                        // are skipped because EquipItem returns false.
                        EquipItem(itemid);
                    }
                }
            }
            else
            {
                // A first run with no save file starts with 25 rewinds, which the setter also
                // writes to a new file.
                AvailableRewinds = 25;
            }

            // Runs on every load: default items are added again, raising the count of counted
            // items and adding currency amounts for currency items.
            foreach (var defaultItem in ItemManager.Instance.DefaultItems)
            {
                AddItem(defaultItem);
                // A default is equipped only when nothing of its type is equipped yet, so a
                // player's own choice of that type is kept.
                if (EquippedItems.Any(i => i.ItemType == defaultItem.ItemType)) continue;
                    EquipItem(defaultItem);
            }
            SaveInventory();
        }
        /// <summary>
        /// Writes the full current state; items are stored as their own tables and equipment only
        /// as item ids, which LoadInventory resolves again.
        /// </summary>
        public void SaveInventory()
        {
            var availableItems = new ArrayList();

            foreach (var availableItem in _availableItems)
            {
                availableItems.Add(availableItem.Save());
            }

            var equippedItems = new ArrayList();

            foreach (var equippeditem in _equippedItems)
            {
                equippedItems.Add(equippeditem.ItemId);
            }

            var values = new Hashtable
            {
                {"available_stars", AvailableCoins},
                {"total_coins", TotalAquiredCoins},
                {"available_upgrade_kits", AvailableUpgradeKits},
                {"available_rewinds", AvailableRewinds},
                {"available_fluxrockets", AvailableFluxRockets},
                {"extra_permanent_rewind", HasExtraGoldRewind},
                {"available_permanent_rewinds", GoldRewinds},
                {"available_items", availableItems},
                {"equipment", equippedItems}
            };

            var json = MiniJSON.JsonEncode(values);

            var path = AssetCacheManager.Instance.GetLocalDataPath() + JSONFilePath;
            var folderpath = Path.GetDirectoryName(path);

            // A path with no directory part skips the write entirely.
            if (string.IsNullOrEmpty(folderpath)) return;

            if (!Directory.Exists(folderpath)) Directory.CreateDirectory(folderpath);

            var writtenToFile = false;
            var tries = 0;

            // Makes up to six write attempts back to back: tries reaches 6 on the sixth failure
            // and the loop stops, leaving the old file in place with no error reported.
            while (!writtenToFile)
            {
                try
                {
                    tries++;
                    File.WriteAllText(path, json);
                    writtenToFile = true;
                }
                catch (Exception)
                {
                    if (tries > 5) break;
                }
            }
        }

        /// <summary>
        /// Unknown ids are ignored without any event or save.
        /// </summary>
        public void AddItem(int itemId)
        {
            var item = ItemManager.Instance.GetItem(itemId);
            if (item == null) return;

            AddItem(item);
        }

        /// <summary>
        /// Currency item types are converted into their counters and never get an entry; every
        /// other item gets or reuses one entry and gains one copy.
        /// </summary>
        public void AddItem(ItemData item)
        {
            switch (item.ItemType)
            {
                case ItemType.Coin:
                    AvailableCoins += item.MaxUses;
                    return;
                case ItemType.UpgradeKit:
                    AvailableUpgradeKits += item.MaxUses;
                    return;
                case ItemType.Rewind:
                    AvailableRewinds += item.MaxUses;
                    return;
                case ItemType.Flux:
                    AvailableFluxRockets += item.MaxUses;
                    return;
                // A permanent rewind with MaxUses 0 falls through and is kept as an item, which is
                // what UnlimitedRewinds checks for once equipped.
                case ItemType.RewindPermanent:
                    if (item.MaxUses != 0)
                    {
                        GoldRewinds += item.MaxUses;
                        return;
                    }
                    break;
            }

            // Items are matched by reference, so the same ItemData instance from ItemManager is
            // needed to find an existing entry.
            var invitem = _availableItems.FirstOrDefault(i => i.ItemData == item);

            if (invitem == null)
            {
                if (item is ItemUpgradeableData) invitem = new InventoryUpgradeableItem(item as ItemUpgradeableData);
                else invitem = new InventoryItem(item);
                _availableItems.Add(invitem);
                // Subscribes only when the entry is created, so each held item triggers
                // ItemUsedEvent once per use.
                item.ItemUsedEvent += ItemUsedEvent;
            }

            // Example: adding an item with MaxUses 3 twice gives ItemCount 2 with 3 uses left on
            // the current copy.
            invitem.Add();
            OnAvailableItemsChanged(new ItemsChangedEventArgs(item, true));
            SaveInventory();
        }

        /// <summary>
        /// Loading counterpart of AddItem: resolves the saved id and merges the saved counters into
        /// the entry instead of adding one copy.
        /// </summary>
        private void AddItem(Hashtable table)
        {
            if (!table.ContainsKey("item_id")) return;

            int itemid;
            if (!int.TryParse(table["item_id"].ToString(), out itemid)) return;

            var data = ItemManager.Instance.GetItem(itemid);

            if (data == null) return;

            var invitem = _availableItems.FirstOrDefault(i => i.ItemData == data);

            if (invitem == null)
            {
                if (data is ItemUpgradeableData) invitem = new InventoryUpgradeableItem(data as ItemUpgradeableData);
                else invitem = new InventoryItem(data);
                _availableItems.Add(invitem);
                data.ItemUsedEvent += ItemUsedEvent;
            }

            // Load adds the saved count to any count already in the entry.
            invitem.Load(table);
            OnAvailableItemsChanged(new ItemsChangedEventArgs(data, true));
            SaveInventory();
        }

        public void RemoveItem(int itemId)
        {
            var item = ItemManager.Instance.GetItem(itemId);
            if (item == null) return;

            RemoveItem(item);
        }

        /// <summary>
        /// Removes the whole entry regardless of how many copies remain.
        /// </summary>
        public void RemoveItem(ItemData item)
        {
            // Unequips first so equipment never refers to an item that is no longer held.
            UnEquipItem(item);

            var invitem = _availableItems.FirstOrDefault(i => i.ItemData == item);

            // The event and unsubscription happen only if an entry existed; the file is written
            // either way.
            if (_availableItems.Remove(invitem))
            {
                item.ItemUsedEvent -= ItemUsedEvent;
                OnAvailableItemsChanged(new ItemsChangedEventArgs(item, false));
            }

            SaveInventory();
        }

        /// <summary>
        /// Returns false for unknown ids; otherwise the result of the ItemData overload.
        /// </summary>
        public bool EquipItem(int itemId, bool addIfNotAvailable = false)
        {
            var item = ItemManager.Instance.GetItem(itemId);
            if (item == null) return false;

            return EquipItem(item, addIfNotAvailable);
        }

        /// <summary>
        /// Returns true only when the item ends up newly equipped, replacing any equipped item of
        /// the same type.
        /// </summary>
        public bool EquipItem(ItemData item, bool addIfNotAvailable = false)
        {
            var itemAvailablethroughInventory = _availableItems.FirstOrDefault(i => i.ItemData == item);
            // With addIfNotAvailable the item is added first, which for a counted item also adds
            // one copy.
            if (itemAvailablethroughInventory == null)
            {
                if (!addIfNotAvailable) return false;

                AddItem(item);
            }

            // Items that are not available are refused even if they are held.
            if (!item.IsAvailable) return false;

            if (_equippedItems.Contains(item)) return false;

            // Enforces one equipped item per type; the old item is unequipped with its own event
            // and save before the new one is added.
            var itembytype = EquippedItems.FirstOrDefault(i => i.ItemType == item.ItemType);
            if (itembytype != null) UnEquipItem(itembytype);


            _equippedItems.Add(item);

            OnEquipmentChanged(new ItemsChangedEventArgs(item, true));

            SaveInventory();

            // Listeners hear of unlimited rewinds only after the equipment event and the save.
            if (item.ItemType == ItemType.RewindPermanent && item.MaxUses == 0) OnUnlimitedRewindsChanged(new BoolChangedArgs(false, true));

            return true;
        }

        public bool UnEquipItem(int itemId)
        {
            var item = ItemManager.Instance.GetItem(itemId);
            if (item == null) return false;

            return UnEquipItem(item);
        }

        /// <summary>
        /// Returns false when the item was not equipped, with no event or save.
        /// </summary>
        public bool UnEquipItem(ItemData item)
        {
            if (!_equippedItems.Remove(item)) return false;

            OnEquipmentChanged(new ItemsChangedEventArgs(item, false));

            if (item.ItemType == ItemType.RewindPermanent && item.MaxUses == 0) OnUnlimitedRewindsChanged(new BoolChangedArgs(true, false));

            SaveInventory();
            return true;
        }

        /// <summary>
        /// Returns null when nothing of that type is equipped.
        /// </summary>
        public ItemData GetEquipment(ItemType type)
        {
            return _equippedItems.FirstOrDefault(i => i.ItemType == type);
        }

        /// <summary>
        /// Returns 0 for items not held; a held item that was never counted returns -1.
        /// </summary>
        public int GetCurrentUses(ItemData item)
        {
            var invitem = _availableItems.FirstOrDefault(i => i.ItemData == item);
            return invitem == null ? 0 : invitem.CurrentItemUses;
        }

        /// <summary>
        /// Returns 0 for items not held; a held item that was never counted returns -1.
        /// </summary>
        public int GetItemCount(ItemData item)
        {
            var invitem = _availableItems.FirstOrDefault(i => i.ItemData == item);
            return invitem == null ? 0 : invitem.ItemCount;
        }

        /// <summary>
        /// Called when a held item reports a use; only the last use of the last copy acts here, by
        /// removing the entry and unequipping it.
        /// </summary>
        private void ItemUsedEvent(ItemData itemData, ItemData.ItemUsedEventArgs eventArgs)
        {
            var invitem = _availableItems.FirstOrDefault(i => i.ItemData == itemData);
            if (invitem == null) return;

            var result = invitem.Use();

            // The other results change only the counters in memory; they reach the file with the
            // next SaveInventory call.
            switch (result)
            {
                case InventoryItem.UseReturn.AllItemsUsedUp:
                    RemoveItem(itemData);
                    break;
            }
        }

        /// <summary>
        /// Returns equipped item ids in equip order, the same form the save file uses for
        /// "equipment".
        /// </summary>
        public ArrayList GetEquipmentForGhost()
        {
            var list = new ArrayList();

            foreach (var item in _equippedItems)
            {
                list.Add(item.ItemId);
            }

            return list;
        }

        /// <summary>
        /// Matches by reference, while the int overload matches by ItemId.
        /// </summary>
        public bool HasItemEquiped(ItemData item)
        {
            return _equippedItems.Contains(item);
        }

        public bool HasItemEquiped(int itemId)
        {
            return _equippedItems.Any(item => item.ItemId == itemId);
        }

        /// <summary>
        /// Items that are not held or not upgradeable are ignored; for held upgradeable items the
        /// file is written even when Upgrade changes nothing.
        /// </summary>
        public void UpgradeItem(ItemData item)
        {
            if (!AvailableItems.Contains(item)) return;

            var invitem = _availableItems.FirstOrDefault(i => i.ItemData == item) as InventoryUpgradeableItem;

            if (invitem == null) return;

            invitem.Upgrade();
            SaveInventory();
        }

        /// <summary>
        /// Returns null for items not held or not upgradeable, so callers must check the result.
        /// </summary>
        public InventoryUpgradeableItem GetUpgradeItem(ItemData item)
        {
            if (!AvailableItems.Contains(item)) return null;

            return _availableItems.FirstOrDefault(i => i.ItemData == item) as InventoryUpgradeableItem;
        }
    }
}

/*
 * Tracks how much of a protection item has been used, turning the inventory's remaining-use count
 * into a times-used counter at Initialize. Each Use forwards to ItemData.Use, raises the counter
 * and MaterialChangedEvent, then ProtectionBrokenEvent once the counter reaches MaxUses.
 * CurrentMaterial and UsePercent are derived from that counter and MaxUses, and TurnGhost resets
 * the counter to zero.
 */
using System.Collections.Generic;

using UnityEngine;

namespace FennoRo.GamePlay
{
    public class MaterialChangedArgs
    {
        
    }
    public class ProtectionBrokenArgs
    {
        
    }

    public class ItemProtection : Item
    {
        #region delegates
        public delegate void MaterialChangedDelegate(
                    ItemProtection sender, MaterialChangedArgs eventArgs);
        public delegate void ProtectionBrokenDelegate(
            ItemProtection sender, ProtectionBrokenArgs eventArgs);
        #endregion

        #region Event handlers

        public event MaterialChangedDelegate MaterialChangedEvent;
        public event ProtectionBrokenDelegate ProtectionBrokenEvent;

        #endregion

        #region Constants
        public const float InvisibleTime = 1f;  
        #endregion 

        #region member variable
        
        /// <summary>
        /// Counts uses upward toward MaxUses; it is set from the inventory in Initialize and reset
        /// by TurnGhost.
        /// </summary>
        private int _timesUsed;

        #endregion

        #region Properties

        public List<Material> ProtectionMaterial
        {
            get;
            private set;
        }

        public Material CurrentMaterial
        {
            get
            {
                // Checked first, so a used-up item, or one whose MaxUses is zero, returns null
                // before the division below.
                if (_timesUsed >= ItemData.MaxUses)
                {
                    return null;
                }

                // Spreads the uses across the list with truncation, e.g. MaxUses 3, four materials
                // and two uses gives (2/3)*3 = 2.
                int index = (int)((_timesUsed / (float)ItemData.MaxUses) * (ProtectionMaterial.Count - 1));
                
                return ProtectionMaterial[index];
            }
        }

        /// <summary>
        /// Gets the percentage of the usage of this protection.
        /// </summary>
        public float UsePercent
        {
            get
            {
                // Remaining fraction, e.g. MaxUses 4 with one use gives 0.75.
                return 1f - (_timesUsed / (float)ItemData.MaxUses);
            }
        }

        public string Name
        {
            get;
            private set;
        }

        #endregion
        /// <summary>
        /// Default constructor
        /// </summary>
        public ItemProtection()
        {
            ProtectionMaterial = new List<Material>();
        }

        private void OnMaterialChanged(MaterialChangedArgs eventArgs)
        {
            MaterialChangedDelegate handler = MaterialChangedEvent;
            if (handler != null)
            {
                handler(this, eventArgs);
            }
        }

        private void OnProtectionBroken(ProtectionBrokenArgs eventArgs)
        {
            ProtectionBrokenDelegate handler = ProtectionBrokenEvent;
            if (handler != null)
            {
                handler(this, eventArgs);
            }
        }

        public override void Initialize(ItemData itemData)
        {
            base.Initialize(itemData);
            // The inventory reports remaining uses, so e.g. MaxUses 5 with 3 left starts the
            // counter at 2.
            _timesUsed = ItemData.MaxUses -
                    GameManager.Instance.Inventory.GetCurrentUses(ItemData);

            string materialname = string.Empty;

            // The tier is chosen by the prefix of the localized name, lower-cased with invariant
            // rules; the first match wins.
            if (itemData.ItemName.ToLowerInvariant().StartsWith("simple"))
            {
                Name = "Simple";
                materialname = "SimpleProtection";
            }
            else if (itemData.ItemName.ToLowerInvariant().StartsWith("strong"))
            {
                Name = "Strong";
                materialname = "StrongProtection";
            }
            else if (itemData.ItemName.ToLowerInvariant().StartsWith("uber"))
            {
                Name  = "Uber";
                materialname = "UberProtection";
            }

            Material material = Resources.Load(
                "Materials/" + materialname) as Material;

            // The as cast gives null for a missing asset or one that is not a Material, and the
            // list then stays empty.
            if (material != null)
            {
                ProtectionMaterial.Add(material);
            }
        }

        public void Use()
        {
            ItemData.Use();
            _timesUsed++;

            OnMaterialChanged(new MaterialChangedArgs());

            // Because the test is >=, every call after the item breaks raises the broken event
            // again.
            if (_timesUsed >= ItemData.MaxUses)
            {
                OnProtectionBroken(new ProtectionBrokenArgs());
            }
        }

        public override void TurnGhost()
        {
            // Retain full protection
            base.TurnGhost();
            // Runs after the base handling and restores full protection, so UsePercent goes back
            // to 1.
            _timesUsed = 0;
        }
    }
}

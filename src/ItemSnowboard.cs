using UnityEngine;


using FennoRo.GamePlay;

/// <summary>
/// The snowboard equiptable item.
/// </summary>
public class ItemSnowboard : Item
{
    /// <summary>
    /// Initializes a new instance of the <see cref="ItemSnowboard"/> class.
    /// </summary>
    public ItemSnowboard()
    {
    }

    #region Properties
    /// <summary>
    /// Gets the friction.
    /// </summary>
    public float Friction
    {
        // Lower friction is read back each time from the inventory's current upgrade level.
        get
        {
            // Retrieve the current upgrades from the inventory
            var currentUpgrade = GameManager.Instance.Inventory.GetUpgradeItem(ItemData);

            // If no upgrades found, return the default friction
            if (currentUpgrade == null)
            {
                // No upgrade record gives the simple board's base value.
                return 0.01f; 
            }

            // If the itemdata is a hoverboard, return the corresponding values based on level
            if (ItemData.ItemName.Equals(
                "Hoverboard",
                System.StringComparison.CurrentCultureIgnoreCase))
            {
                // Each board kind has base, then three falling values, e.g. hoverboard 0.002,
                // 0.001, 0.0009, 0.0008; any level outside 1 to 3 gets the base value.
                switch (currentUpgrade.Upgrades)
                {
                    case 1:
                        return 0.001f;
                    case 2:
                        return 0.0009f;
                    case 3:
                        return 0.0008f;
                    default:
                        return 0.002f;
                }
            }

            // If the itemdata is a improved snowboard, return the corresponding values based on the level
            if (ItemData.ItemName.Equals(
                "Improved snowboard",
                System.StringComparison.CurrentCultureIgnoreCase))
            { 
                switch (currentUpgrade.Upgrades)
                {
                    case 1:
                        return 0.005f;
                    case 2:
                        return 0.004f;
                    case 3:
                        return 0.003f;
                    default:
                        return 0.006f;
                }
            }

            // Else its a simple snowboard, return the corresponding values based on the level
            switch (currentUpgrade.Upgrades)
            {
                case 1:
                    return 0.009f;
                case 2:
                    return 0.008f;
                case 3:
                    return 0.007f;
                default:
                    return 0.01f;
            }
        }
    }

    /// <summary>
    /// Gets the name of the snowboard.
    /// </summary>
    public string SnowboardName
    {
        get;
        private set;
    }

    /// <summary>
    /// Gets the tint of the snowboard.
    /// </summary>
    public Color Tint
    {
        get;
        private set;
    }
    #endregion 

    /// <summary>
    /// Initialize this instance with item data.
    /// </summary>
    /// <param name="itemData">Item data.</param>
    public override void Initialize(ItemData itemData)
    {
        base.Initialize(itemData);

        // Set the correct snowboard based on the item data
        if (ItemData.ItemName.StartsWith(
            "Hoverboard",
            System.StringComparison.CurrentCultureIgnoreCase))
        {
            SnowboardName = "Hoverboard";
        }
        else if (ItemData.ItemName.StartsWith(
            "Improved snowboard",
            System.StringComparison.CurrentCultureIgnoreCase))
        {
            SnowboardName = "ImprovedSnowboard";
        }
        else
        {
            SnowboardName = "SimpleSnowboard";
            Tint = Color.white;
            // Simple boards always use white and skip the colour lookup.
            return;
        }

        // Set the correct tint for snowboards
        if (ItemData.ItemName.ToLowerInvariant().Contains("orange"))
        {
            Tint = new Color32(255, 89, 00, 255);
        }
        else if (ItemData.ItemName.ToLowerInvariant().Contains("yellow"))
        {
            Tint = new Color32(255, 227, 00, 255);
        }
        else if (ItemData.ItemName.ToLowerInvariant().Contains("green"))
        {
            Tint = new Color32(155, 255, 00, 255);
        }
        else if (ItemData.ItemName.ToLowerInvariant().Contains("teal"))
        {
            Tint = new Color32(00, 255, 202, 255);
        }
        else if (ItemData.ItemName.ToLowerInvariant().Contains("blue"))
        {
            Tint = new Color32(00, 192, 255, 255);
        }
        else if (ItemData.ItemName.ToLowerInvariant().Contains("purple"))
        {
            Tint = new Color32(160, 37, 251, 255);
        }
        else if (ItemData.ItemName.ToLowerInvariant().Contains("pink"))
        {
            Tint = new Color32(255, 82, 222, 255);
        }
        else if (ItemData.ItemName.ToLowerInvariant().Contains("red"))
        {
            Tint = new Color32(251, 37, 37, 255);
        }
        else if (ItemData.ItemName.ToLowerInvariant().Contains("black"))
        {
            Tint = new Color32(22, 22, 24, 255);
        }
        else
        {
            Tint = Color.white;
        }
    }
}

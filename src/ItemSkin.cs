using UnityEngine;

using FennoRo.GamePlay;

/// <summary>
/// The skin equiptable item.
/// </summary>
public class ItemSkin : Item
{
    /// <summary>
    /// Initializes a new instance of the <see cref="ItemSkin"/> class.
    /// </summary>
    public ItemSkin()
    {
    }

    /// <summary>
    /// Gets the name of the skin.
    /// </summary>
    public string SkinName
    {
        get;
        private set;
    }

    /// <summary>
    /// Initialize this instance with item data.
    /// </summary>
    /// <param name="itemData">Item data.</param>
    public override void Initialize(ItemData itemData)
    {
        base.Initialize(itemData);

        // Set the correct skin according to the item data
        if (itemData.ItemName.ToLowerInvariant().StartsWith("zombie"))
        {
            SkinName = "Zombie";
        }
        else if (itemData.ItemName.ToLowerInvariant().StartsWith("purple"))
        {
            SkinName = "Yeti";
        }
        else if (itemData.ItemName.ToLowerInvariant().StartsWith("female"))
        {
            SkinName = "Female";
        }
    }
}

/*
 * Scarf item whose Color is chosen at Initialize from the beginning of the item's localized name.
 */
using UnityEngine;

using FennoRo.GamePlay;

/// <summary> 
/// The scarf item.
/// </summary>
public class ItemScarf : Item 
{
    /// <summary>
    /// Initializes a new instance of the <see cref="ItemScarf"/> class.
    /// </summary>
    public ItemScarf()
    {

    }

    /// <summary>
    /// Gets the color.
    /// </summary>
	public Color Color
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
        // The prefix checks below read itemData.ItemName, which for scarves comes from the
        // localized item_scarf_name template.
        base.Initialize(itemData);

        // Set the correct color
        if (itemData.ItemName.ToLowerInvariant().StartsWith("red"))
        {
            // Prefixes are tested in order against the lower-cased localized name, so a color only
            // matches when the translated scarf name begins with that English color word.
            Color = new Color32(180, 00, 30, 255);
        }
        else if (itemData.ItemName.ToLowerInvariant().StartsWith("yellow"))
        {
            Color = new Color32(255, 189, 00, 255);
        }
        else if (itemData.ItemName.ToLowerInvariant().StartsWith("green"))
        {
            Color = new Color32(97, 180, 51, 255);
        }
        else if (itemData.ItemName.ToLowerInvariant().StartsWith("purple"))
        {
            Color = new Color32(123, 51, 180, 255);
        }
        else if (itemData.ItemName.ToLowerInvariant().StartsWith("brown"))
        {
            Color = new Color32(74, 43, 28, 255);
        }
        else if (itemData.ItemName.ToLowerInvariant().StartsWith("pink"))
        {
            Color = new Color32(172, 59, 180, 255);
        }
        else if (itemData.ItemName.ToLowerInvariant().StartsWith("white"))
        {
            Color = new Color32(180, 180, 180, 255);
        }
        else if (itemData.ItemName.ToLowerInvariant().StartsWith("black"))
        {
            Color = new Color32(28, 28, 28, 255);
        }
        else if (itemData.ItemName.ToLowerInvariant().StartsWith("blue"))
        {
            Color = new Color32(59, 121, 180, 255);
        }
        else
        {
            // A name that matches none of the listed prefixes gets this fallback color.
            Color = new Color32(255, 0, 255, 255);
        }
    }
}

using FennoRo.GamePlay;

/// <summary>
/// The magnet item that enables the magnet power up. 
/// </summary>
public class ItemMagnet : Item 
{
    /// <summary>
    /// Initializes a new instance of the <see cref="ItemMagnet"/> class.
    /// </summary>
    public ItemMagnet()
    {
    }

    /// <summary>
    /// Gets the magnet's range.
    /// </summary>
    public float Range
    {
        get;
        private set;
    }

    /// <summary>
    /// Initialize this instance with item data.
    /// </summary>
    /// <param name="itemData">Item data..</param>
    public override void Initialize(ItemData itemData)
    {
        base.Initialize(itemData);

        // Set the range according to the item data
        if (itemData.ItemName.Equals(
            "coin magnet",
            System.StringComparison.CurrentCultureIgnoreCase))
        {
            Range = 4f;
        }
        else if (itemData.ItemName.Equals(
            "uber coin magnet",
            System.StringComparison.CurrentCultureIgnoreCase))
        {
            Range = 10f;
        }
        else
        {
            // Any other magnet name gets range 0.
            Range = 0f;
        }
    }
}

/*
 * Reports a purchase outcome: success with the bought item, or failure with a null item.
 */
using FennoRo.GamePlay;

public class ProductBoughtArgs
{
    public bool Success { get; private set; }
    public ItemData BoughtItem { get; private set; }

    public ProductBoughtArgs(bool success, ItemData item)
    {
        Success = success;
        BoughtItem = item;
    }
}

/*
 * Item categories, numbered implicitly from Scarf at zero; inserting a member shifts every later
 * value.
 */
namespace FennoRo.GamePlay
{
    public enum ItemType
    {
        Scarf = 0,
        Snowboard,
        Protection,
        Magnet,
        Skin,
        Trail,

        Rewind,
        RewindPermanent,
        Flux,
        Coin,

        Counterfeit,

        Costume,
        Binding,

        UpgradeKit
    }
}

/*
 * ItemData variant that also records how many upgrades its source table declared.
 */
namespace FennoRo.GamePlay
{
    public class ItemUpgradeableData : ItemData
    {
        public ItemUpgradeableData(int upgrades)
        {
            NumberOfUpgrades = upgrades;
        }

        public int NumberOfUpgrades { get; private set; }
    }
}

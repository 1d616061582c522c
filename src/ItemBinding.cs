/// <summary>
/// Works out a break force from the item's name and how many times the inventory says it has been
/// upgraded; an item with no upgrade record gives zero.
/// </summary>
public class ItemBinding : FennoRo.GamePlay.Item {
	public float BreakForce {
		get {
			var upgradeItem = FennoRo.GamePlay.GameManager.Instance.Inventory.GetUpgradeItem(ItemData);
			
			/* If the item has not been upgraded, it gives no forces */
			if(upgradeItem == null) {
				return 0.0f;
			}

			// Names are matched ignoring case in the current culture; for example a hoverboard
			// with two upgrades gives 26, and one with zero or more than three gives the base 20.
			if(ItemData.ItemName.Equals("Hoverboard", System.StringComparison.CurrentCultureIgnoreCase)) {
				switch(upgradeItem.Upgrades) {
				case 1: return 23.0f;
				case 2: return 26.0f;
				case 3: return 29.0f;
				default: return 20.0f;
				}
			} else if(ItemData.ItemName.Equals("Improved snowboard", System.StringComparison.CurrentCultureIgnoreCase)) {
				switch(upgradeItem.Upgrades) {
				case 1: return 13.0f;
				case 2: return 16.0f;
				case 3: return 19.0f;
				default: return 10.0f;
				}
			}

			// Any other item gives three per upgrade level, so three upgrades give 9.
			switch(upgradeItem.Upgrades) {
			case 1: return 3.0f;
			case 2: return 6.0f;
			case 3: return 9.0f;
			default: return 0.0f;
			}
		}
	}
}

/// <summary>
/// Picks a costume name from the start of the item's name after the base class stores the data.
/// </summary>
public class ItemCostume : FennoRo.GamePlay.Item {
	public string CostumeName {
		get; private set;
	}

	public override void Initialize(FennoRo.GamePlay.ItemData itemData) {
		base.Initialize(itemData);

		// Lower-casing makes the prefix match case-insensitive; a name matching neither prefix
		// leaves CostumeName null.
		if(itemData.ItemName.ToLowerInvariant().StartsWith("santa")) {
			CostumeName = "Santa";
		} else if(itemData.ItemName.ToLowerInvariant().StartsWith("antlers")) {
			CostumeName = "Antlers";
		}
	}
}

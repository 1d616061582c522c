using UnityEngine;

using FennoRo.GamePlay;

/// <summary>
/// The trail item.
/// </summary>
public class ItemTrail : Item
{
    /// <summary>
    /// Initializes a new instance of the <see cref="ItemTrail"/> class.
    /// </summary>
    public ItemTrail()
    {
    }

    /// <summary>
    /// Gets the material of the trail.
    /// </summary>
    public Material TrailMaterial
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

        // Load the correct material according to the item data.
        if (GameManager.Instance.LevelManager != null)
        {
            TrailMaterial = Resources.Load(itemData.PrefabPath) as Material;
        }
        else
        {
            TrailMaterial = Resources.Load(itemData.PrefabPath + "Menu") as Material;
        }
    }
}

/*
 * Keeps the menu statistics labels in step with inventory and achievement data. Awake subscribes
 * to five inventory events and two achievement events and writes the initial values. Each handler
 * then rewrites only the label it concerns, and OnDestroy removes every subscription. Show chooses
 * between the rewind count and the infinite-rewinds icon.
 */
using System;
using System.Globalization;
using FennoRo.GamePlay;
using FennoRo.Network;

public class StatisticsView : NGUIView
{
    public UILabel CoinsLabel;
    public UILabel RewindsLabel;
    public UILabel GoldRewindsLabel;
    public UILabel AchievementsLabel;
    public UILabel UpgradeKitsLabel;

    public UISprite InfiniteRewindsIcon;

    public UISprite FluxRocketsIcon;
    public UILabel FluxRocketsLabel;

    public override void Awake()
    {
        base.Awake();

        var inventory = GameManager.Instance.Inventory;
        inventory.CoinsUpdatedEvent += this.InventoryCoinsUpdated;
        inventory.RewindsUpdatedEvent += this.InventoryRewindsUpdated;
        inventory.UnlimitedRewindsEvent += this.UnlimitedRewindsChanged;
        inventory.FluxRocketsUpdatedEvent += this.FluxRocketsUpdated;
        inventory.UpgradeKitsUpdatedEvent += this.UpgradeKitsUpdated;

        NetworkManager.Instance.AchievementManager.AchievementUpdatedEvent += this.AchievementsUpdated;
        NetworkManager.Instance.AchievementManager.AchievementsLoadedEvent += this.AchievementsLoaded;

        // The "n0" format adds group separators for the current culture and drops decimals, for
        // example 12345 becomes "12,345" under an English locale.
        this.CoinsLabel.text = String.Format("{0:n0}", inventory.AvailableCoins);
        this.RewindsLabel.text = inventory.AvailableRewinds.ToString(CultureInfo.InvariantCulture);
        // Displayed gold rewinds are 3 plus the inventory's gold rewinds plus 1 if the extra one
        // is owned; for example 2 with the extra gives 6. InventoryRewindsUpdated uses the same
        // formula.
        this.GoldRewindsLabel.text = (3 + inventory.GoldRewinds + (inventory.HasExtraGoldRewind ? 1 : 0)).ToString(CultureInfo.InvariantCulture);

        this.UpgradeKitsLabel.text = inventory.AvailableUpgradeKits.ToString(CultureInfo.InvariantCulture);

        this.UpdateAchievementsLabel();
        this.UpdateFluxRockets(inventory.AvailableFluxRockets);
    }

    public override void OnDestroy()
    {
        base.OnDestroy();
        GameManager.Instance.Inventory.CoinsUpdatedEvent -= this.InventoryCoinsUpdated;
        GameManager.Instance.Inventory.RewindsUpdatedEvent -= this.InventoryRewindsUpdated;
        GameManager.Instance.Inventory.UnlimitedRewindsEvent -= this.UnlimitedRewindsChanged;
        GameManager.Instance.Inventory.FluxRocketsUpdatedEvent -= this.FluxRocketsUpdated;
        GameManager.Instance.Inventory.UpgradeKitsUpdatedEvent -= this.UpgradeKitsUpdated;
        NetworkManager.Instance.AchievementManager.AchievementUpdatedEvent -= this.AchievementsUpdated;
        NetworkManager.Instance.AchievementManager.AchievementsLoadedEvent -= this.AchievementsLoaded;
    }

    protected override void Show(UIViewVisibilityState previousVisibilityState)
    {
        base.Show(previousVisibilityState);
        // Exactly one of the count label and the infinite icon is active.
        this.RewindsLabel.gameObject.SetActive(!GameManager.Instance.Inventory.UnlimitedRewinds);
        this.InfiniteRewindsIcon.gameObject.SetActive(GameManager.Instance.Inventory.UnlimitedRewinds);
    }

    private void InventoryCoinsUpdated(Inventory inventory, Inventory.CoinsEventArgs eventArgs)
    {
        this.CoinsLabel.text = String.Format("{0:n0}", eventArgs.NewAmount);
    }

    private void InventoryRewindsUpdated(Inventory inventory, Inventory.RewindEventArgs eventArgs)
    {
        if(eventArgs.Gold)
        {
            this.GoldRewindsLabel.text = (3 + eventArgs.NewAmount + (inventory.HasExtraGoldRewind ? 1 : 0)).ToString(CultureInfo.InvariantCulture);
        }
        else if (!GameManager.Instance.Inventory.UnlimitedRewinds)
        {
            this.RewindsLabel.text = eventArgs.NewAmount.ToString(CultureInfo.InvariantCulture);
        }
    }

    private void UnlimitedRewindsChanged(Inventory inventory, Inventory.BoolChangedArgs eventArgs)
    {
        // Keeps the same one-of-two visibility rule as Show.
        this.InfiniteRewindsIcon.gameObject.SetActive(eventArgs.New);
        this.RewindsLabel.gameObject.SetActive(!eventArgs.New);
    }

    private void UpgradeKitsUpdated(Inventory sender, Inventory.UpgradeKitsUpdatedArgs eventArgs)
    {
        this.UpgradeKitsLabel.text = eventArgs.NewAmount.ToString(CultureInfo.InvariantCulture);
    }

    private void FluxRocketsUpdated(Inventory inventory, Inventory.InventoryAmountChangedEventArgs eventArgs)
    {
        this.UpdateFluxRockets(eventArgs.NewAmount);
    }

    private void AchievementsUpdated(AchievementManager sender, AchievementArgs eventArgs)
    {
        this.UpdateAchievementsLabel();
    }

    private void AchievementsLoaded(AchievementManager sender, AchievementsLoadedArgs eventArgs)
    {
        this.UpdateAchievementsLabel();
    }

    private void UpdateAchievementsLabel()
    {
        // Shown as completed over total, for example "4/20".
        this.AchievementsLabel.text = NetworkManager.Instance.AchievementManager.CompletedAchievementCount + "/" + NetworkManager.Instance.AchievementManager.AchievementCount;
    }

    /// <summary>
    /// A zero amount hides both the icon and the label; any other amount, negative included, shows
    /// both with the formatted number.
    /// </summary>
    private void UpdateFluxRockets(int amount)
    {
        if (amount == 0)
        {
            this.FluxRocketsLabel.gameObject.SetActive(false);
            this.FluxRocketsIcon.gameObject.SetActive(false);
        }
        else
        {
            this.FluxRocketsLabel.gameObject.SetActive(true);
            this.FluxRocketsIcon.gameObject.SetActive(true);
            this.FluxRocketsLabel.text = String.Format("{0:n0}", amount);
        }
    }
}

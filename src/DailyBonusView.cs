using FennoRo.GamePlay;

/// <summary>
/// The daily bonus shown by the start menu while today's reward is unclaimed. Days holds one tile
/// per day of the streak; DailyRewardManager.Day is the number of days already claimed, so it is
/// also the index of today's tile (the streak starts over after the last tile).
/// </summary>
public class DailyBonusView : NGUIView
{
    public DailyBonusDay[] Days;

    /// <summary>
    /// The days already claimed in this round of tiles are shown selected, today's is highlighted.
    /// </summary>
    protected override void Show(UIViewVisibilityState previousVisibilityState)
    {
        base.Show(previousVisibilityState);

        int today = DailyRewardManager.Day % Days.Length;
        for (int i = 0; i < today; i++)
        {
            Days[i].Select();
        }
        Days[today].Highlight();
    }

    /// <summary>
    /// Pays today's rewards into the inventory and marks the reward claimed, which moves the streak
    /// on a day. A second tap before the view is gone pays nothing.
    /// </summary>
    public void ClaimClicked()
    {
        if (DailyRewardManager.RewardClaimed)
        {
            return;
        }

        DailyBonusDay tile = Days[DailyRewardManager.Day % Days.Length];
        Inventory inventory = GameManager.Instance.Inventory;
        foreach (DailyBonusDay.DayReward reward in tile.Rewards)
        {
            switch (reward.RewardType)
            {
                case DailyBonusDay.RewardType.Coin:
                    inventory.AvailableCoins += reward.Amount;
                    break;
                case DailyBonusDay.RewardType.Rewind:
                    inventory.AvailableRewinds += reward.Amount;
                    break;
                case DailyBonusDay.RewardType.UpgradeKit:
                    inventory.AvailableUpgradeKits += reward.Amount;
                    break;
            }
        }

        DailyRewardManager.RewardClaimed = true;
        tile.Select();

        UIManager.HideUIView(Name);
    }
}

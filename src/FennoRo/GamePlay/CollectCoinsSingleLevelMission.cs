/*
 * Counts coins gained within one level: inventory coin events add positive gains to Amount, and
 * each level load resets Amount to zero, so the tally covers only the current level. The
 * subscription lasts from construction until Dispose.
 */
namespace FennoRo.GamePlay
{
    using System;
    using UnityEngine;

    public class CollectCoinsSingleLevelMission : Mission
    {
        public CollectCoinsSingleLevelMission(MissionData missionData, int amount) : base(missionData, amount)
        {
            GameManager.Instance.Inventory.CoinsUpdatedEvent += new Inventory.CoinsUpdatedHandler(this.OnCoinPickedUp);
        }

        protected override void Dispose(bool disposing)
        {
            if (!base.IsDisposed && disposing)
            {
                GameManager.Instance.Inventory.CoinsUpdatedEvent -= new Inventory.CoinsUpdatedHandler(this.OnCoinPickedUp);
            }
            base.Dispose(disposing);
        }

        private void OnCoinPickedUp(Inventory inventory, Inventory.CoinsEventArgs coinsEventArgs)
        {
            // Gains that arrive while no level manager exists are not counted.
            if (GameManager.Instance.LevelManager != null)
            {
                int gained = coinsEventArgs.NewAmount - coinsEventArgs.OldAmount;
                if (gained >= 0)
                {
                    base.Amount += gained;
                }
            }
        }

        protected override void OnLevelLoaded(GameManager gameManager, LevelLoadedEventArgs eventArgs)
        {
            // The base handler runs before the reset, and an exception thrown while setting Amount
            // is logged rather than propagated.
            base.OnLevelLoaded(gameManager, eventArgs);
            try
            {
                base.Amount = 0;
            }
            catch (Exception exception)
            {
                Debug.LogError("Null reference exception in mission!" + Environment.NewLine + exception);
            }
        }
    }
}

/*
 * Adds the player's coin gains to Amount by listening to the inventory's coin-updated event from
 * construction until Dispose, when the handler is removed.
 */
namespace FennoRo.GamePlay
{
    public class CollectCoinsMission : Mission
    {
        public CollectCoinsMission(MissionData missionData, int amount) : base(missionData, amount)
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
            int gained = coinsEventArgs.NewAmount - coinsEventArgs.OldAmount;
            // Only increases count: a change from 10 to 15 adds 5, while spending from 15 to 5
            // gives -10 and is skipped.
            if (gained >= 0)
            {
                base.Amount += gained;
            }
        }
    }
}

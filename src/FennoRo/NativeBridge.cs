/*
 * Per-platform entry points to native features. Subclasses supply the intro video and the URL
 * request, while purchases go through the shared purchasing library.
 */
using UnityEngine;

namespace FennoRo
{
    public abstract class NativeBridge
    {
        public abstract void ShowIntroVideo();

        public void BuyProduct(string productId)
        {
            Unibiller.initiatePurchase(productId);
        }

        public void RestoreProducts()
        {
            Unibiller.restoreTransactions();
        }

        public abstract void RequestOpenUrl();

        public virtual void LaunchedWithNotification()
        {
        }

        /// <summary>
        /// Until the purchasing library is initialised, purchases are marked unavailable and
        /// initialisation is started; after that, availability follows network reachability.
        /// </summary>
        public void UpdateIAPStatus()
        {
            if (!Unibiller.Initialised)
            {
                GamePlay.ItemManager.Instance.IsIAPAvailable = false;
                Unibiller.Initialise();
            }
            else
            {
                if (Application.internetReachability == NetworkReachability.NotReachable)
                {
                    GamePlay.ItemManager.Instance.IsIAPAvailable = false;
                }
                else
                {
                    GamePlay.ItemManager.Instance.IsIAPAvailable = true;
                }
            }
        }
    }
}

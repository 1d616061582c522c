/*
 * Bridges outside callbacks into the game. It subscribes to the billing library's purchase,
 * restore and ready events, and offers public string-argument methods for the end of the intro
 * video, notifications, opened URLs, background switches, push tokens and achievement results.
 * Each callback either calls into GameManager and other managers or raises one of the static
 * events, so subscribers need no reference to this component. Awake initialises the billing
 * library only after all its handlers are attached.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Collections;
using System.Linq;
using System;
using RalviTra.Library.Extensions;
using RalviTra.Library.IO;
using RalviTra.Library.Net;
using RalviTra.Library.Utilities;
using FennoRo.GamePlay;
using FennoRo.Network;

public class NativeListener : MonoBehaviour
{
    #region Events

    /// <summary>
    /// Static events keep their subscribers after this component is destroyed.
    /// </summary>
    public delegate void BackgroundSwitchDelegate(BackgroundSwitchArgs eventArgs);
    public static event BackgroundSwitchDelegate BackgroundSwitchEvent;
    public delegate void ProductBoughtDelegate(ProductBoughtArgs eventArgs);
    public static event ProductBoughtDelegate ProductBoughtEvent;
    public delegate void ItemsRestoredDelegate(ItemsRestoredArgs eventArgs);
    public static event ItemsRestoredDelegate ItemsRestoredEvent;
    public delegate void PushTokenReceivedDelegate(PushTokenReceivedArgs eventArgs);
    public static event PushTokenReceivedDelegate PushTokenReceivedEvent;
    public delegate void AchievementResultDelegate(AchievementResultArgs eventArgs);
    public static event AchievementResultDelegate AchievementResultEvent;

    public class PushTokenReceivedArgs  
    {
        public bool Success { get; private set; }
        public string Token { get; private set; }

        public PushTokenReceivedArgs(string token)
        {
            Token = token;
            // Success is false for a null or empty token.
            Success = !string.IsNullOrEmpty(token);
        }

    }

    public class AchievementResultArgs
    {
        public List<Dictionary<string, string>> Achievements { get; private set; }

        public AchievementResultArgs(List<Dictionary<string, string>> achievements)
        {
            Achievements = achievements;
        }
    }

    private static void OnProductBought(ProductBoughtArgs eventArgs)
    {
        // Each raiser copies the event to a local before the null check, so a handler removed in
        // between cannot cause a call on null.
        ProductBoughtDelegate handler = ProductBoughtEvent;
        if (handler != null)
        {
            handler(eventArgs);
        }
    }

    private static void OnItemsRestored(ItemsRestoredArgs eventArgs)
    {
        ItemsRestoredDelegate handler = ItemsRestoredEvent;
        if (handler != null)
        {
            handler(eventArgs);
        }
    }

    private static void OnBackgroundSwitch(BackgroundSwitchArgs eventArgs)
    {
        BackgroundSwitchDelegate handler = BackgroundSwitchEvent;
        if (handler != null)
        {
            handler(eventArgs);
        }
    }

    private static void OnPushTokenReceived(PushTokenReceivedArgs eventArgs)
    {
        PushTokenReceivedDelegate handler = PushTokenReceivedEvent;
        if (handler != null)
        {
            handler(eventArgs);
        }
    }

    private static void OnAchievementResult(AchievementResultArgs eventArgs)
    {
        AchievementResultDelegate handler = AchievementResultEvent;
        if (handler != null)
        {
            handler(eventArgs);
        }
    }
#endregion

    private int _notificationChallengeId;

    public void OnDestroy()
    {
        // Removes exactly the five handlers that Awake adds, so a destroyed listener gets no more
        // billing callbacks.
        Unibiller.onPurchaseCancelled -= ProductTransactionFailed;
        Unibiller.onPurchaseComplete -= ProductTransactionComplete;
        Unibiller.onPurchaseFailed -= ProductTransactionFailed;
        Unibiller.onTransactionsRestored -= TransactionRestored;
        Unibiller.onBillerReady -= UnibillerReady;
    }

    public void Awake()
    {
        // Cancelled and failed purchases share one handler, so both are reported as a failed
        // purchase with no item.
        Unibiller.onPurchaseCancelled += ProductTransactionFailed;
        Unibiller.onPurchaseComplete += ProductTransactionComplete;
        Unibiller.onPurchaseFailed += ProductTransactionFailed;
        Unibiller.onTransactionsRestored += TransactionRestored;
        Unibiller.onBillerReady += UnibillerReady;

        // Initialise runs after every handler is attached, so onBillerReady already has its
        // handler.
        Unibiller.Initialise();
    }

    private void UnibillerReady(UnibillState unibillState)
    {
        // A critical error marks in-app purchases unavailable and registers no products. Any other
        // state wraps each purchasable item in a Product before purchases are enabled.
        if (unibillState == UnibillState.CRITICAL_ERROR)
        {
            ItemManager.Instance.IsIAPAvailable = false;
        }
        else
        {
            foreach (PurchasableItem item in Unibiller.AllPurchasableItems)
            {
                Product product = new Product(item);
                ItemManager.Instance.AddIAPProduct(product);
            }
            ItemManager.Instance.IsIAPAvailable = true;
        }
    }

    public void IntroVideoFinished()
    {
        // The open-URL and launch-notification requests go out before the start menu is shown.
        GameManager.Instance.NativeBridge.RequestOpenUrl();
        GameManager.Instance.NativeBridge.LaunchedWithNotification();
        GameManager.Instance.ShowStartMenu("StartMenu");
    }

    public void ProductTransactionComplete(PurchasableItem purchasableItem)
    {
        // IAPProducts pairs item data with products. When no product has the purchased Id,
        // FirstOrDefault yields a default pair whose Key is null, and no event is raised.
        ItemData item = ItemManager.Instance.IAPProducts.FirstOrDefault(item1 => item1.Value.Id == purchasableItem.Id).Key;

        if (item == null)
        {
            return;
        }

        // The item goes into the inventory before listeners hear of the purchase.
        GameManager.Instance.Inventory.AddItem(item);
        OnProductBought(new ProductBoughtArgs(true, item));
    }

    public void ProductTransactionFailed(PurchasableItem purchasableItem)
    {
        OnProductBought(new ProductBoughtArgs(false, null));
    }

    void TransactionRestored(bool b)
    {
        OnItemsRestored(new ItemsRestoredArgs(b));
    }

    public void NotificationRecieved(string empty)
    {
        // The argument is ignored; every notification is passed to GameManager.
        GameManager.Instance.NotificationReceived();
    }

    public void StartupNotificationReceived(string data)
    {
        Debug.LogWarning("Got challenge " + data);
        // The payload must decode to a JSON object; anything else is ignored.
        Hashtable mainNode = MiniJSON.JsonDecode(data) as Hashtable;
        if (mainNode == null)
        {
            return;
        }

        if (mainNode.ContainsKey("challenge_start"))
        {
            int challengeId;

            Debug.LogWarning("Got starting challenge");

            // The challenge_start value must parse as an integer; otherwise nothing happens.
            if(int.TryParse(mainNode["challenge_start"].ToString(), out challengeId))
            {
                IChallenge challenge = NetworkManager.Instance.ChallengeManager.UncompletedChallenges.FirstOrDefault(c => c.ChallengeId == challengeId);

                if (challenge != null)
                {
                    Debug.LogWarning("Play challenge");
                    GameManager.Instance.PlayChallenge(challenge);
                }
                else
                {
                    Debug.LogWarning("Challenge not found");
                    // A challenge not yet known locally triggers a full load, and its id is kept
                    // in a field for ChallengesLoaded.
                    _notificationChallengeId = challengeId;
                    NetworkManager.Instance.ChallengeManager.ChallengesLoadedEvent += ChallengesLoaded;
                    NetworkManager.Instance.ChallengeManager.LoadAllChallenges();
                }
            }

        }
        else if (mainNode.ContainsKey("challenge_end"))
        {
                
        }
    }

    private void ChallengesLoaded(ChallengeManager challengeManager, ChallengesLoaded eventArgs)
    {
        // The handler unsubscribes first, so it runs once per load it waited for, even when
        // loading failed.
        challengeManager.ChallengesLoadedEvent -= ChallengesLoaded;
        Debug.LogWarning("Challenge loaded");
        if (!eventArgs.Success)
        {
            return;
        }

        Debug.LogWarning("Get challenges: " + _notificationChallengeId);

        // Searches again with the stored id; if the challenge is still missing, nothing is played.
        IChallenge challenge = NetworkManager.Instance.ChallengeManager.UncompletedChallenges.FirstOrDefault(c => c.ChallengeId == _notificationChallengeId);

        if (challenge != null)
        {
            Debug.LogWarning("Play challenge");
            GameManager.Instance.PlayChallenge(challenge);
        }
    }

    public void UrlOpened(string url)
    {
        // The whole URL is lowercased and the scheme prefix removed, so segments match regardless
        // of case. A path level/L01-Z02 splits into level and l01-z02.
        string formattedString = url.ToLower().Replace("fennoro://", String.Empty);
        string[] components = formattedString.Split('/');

        if (components.Length == 0)
        {
            return;
        }

        // Only a first segment of level is handled; other paths are ignored.
        switch (components[0])
        {
            case "level":
                // The segment needs at least 7 characters: level digits at index 1-2 and zone
                // digits at index 5-6. For "l01-z02" this gives level 1 and zone 2.
                if (components.Length < 2 || components[1].Length < 7)
                {
                    return;
                }
                int level;
                if (!int.TryParse(components[1].Substring(1, 2), out level))
                {
                    return;
                }

                int zone;
                if (!int.TryParse(components[1].Substring(5, 2), out zone))
                {
                    return;
                }
                GameManager.Instance.TransitionToLevel(level, zone, true);
                break;
        }
    }

    public void BackgroundSwitch(string front)
    {
        // Only the exact strings front and back raise the event; anything else is dropped.
        if (front == "front")
        {
            OnBackgroundSwitch(new BackgroundSwitchArgs(true));
        }
        else if (front == "back")
        {
            OnBackgroundSwitch(new BackgroundSwitchArgs(false));
        }
    }

    public void TokenReceived(string token)
    {
        OnPushTokenReceived(new PushTokenReceivedArgs(token));
    }

    public void AchievementsResult(string result)
    {
        // The result string becomes one string dictionary per achievement and is passed on
        // unchanged.
        List<Dictionary<string, string>> achievements = ObjectPluginSerializer.DeserializeArrayString(result);

        OnAchievementResult(new AchievementResultArgs(achievements));
    }
}

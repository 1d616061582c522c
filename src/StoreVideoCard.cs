/*
 * A store card offering a rewarded HeyZap video ad whose reward is either one rewind or 200 coins,
 * depending on IsRewindReward. Each reward kind has its own cooldown, measured from the last
 * completed video time stored in the settings: three minutes for rewinds and ten for coins.
 * UpdateButtons shows the buy button only when the cooldown is over and an ad is available;
 * otherwise it shows a watch-again panel. While the card is expanded, Update counts that cooldown
 * down on the panel. Playing an ad mutes music and sound effects, and the display listener grants
 * the reward, logs analytics and restores the volumes from settings.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using RalviTra.Library.Utilities;
using FennoRo.GamePlay;

public class StoreVideoCard : StoreListItemCard
{
    public const float MinutesBetweenAddVideoRewind = 3;
    public const float MinutesBetweenAddVideoCoin = 10;
    private const int CoinReward = 200;

    [SerializeField]
    private GameObject _watchAgain;

    [SerializeField]
    private UILabel _watchAgainLabel;
    private AdNetworks _adNetwork;
    /// <summary>
    /// Setting this switches the card between rewind and coin content immediately through
    /// UpdateContent.
    /// </summary>
    private bool _isRewindReward;
    public bool IsRewindReward
    {
        get
        {
            return _isRewindReward;
        }
        set
        {
            _isRewindReward = value;
            UpdateContent();
        }
    }
    
    /// <summary>
    /// The assigned item data is not stored; assigning it only refreshes the card's fixed video
    /// content.
    /// </summary>
    public override ItemData ItemData
    {
        set
        {
            UpdateContent();
        }
    }

    private enum AdNetworks
    {
        Chartboost,
        Vungle
    }
    public override void OnDestroy()
    {
        base.OnDestroy();
        // Puts volumes back from settings, so audio muted for an ad is restored even if the card
        // is destroyed before the listener runs.
        RalviTra.Library.Audio.AudioManager.Instance.SoundFxVolume = FennoRo.GamePlay.GameManager.Instance.Settings.SoundVolume;
        RalviTra.Library.Audio.AudioManager.Instance.MusicVolume = FennoRo.GamePlay.GameManager.Instance.Settings.MusicVolume;
    }

    public override void Awake()
    {
        base.Awake();
    }

    private string TimeForNextVideo()
    {
        DateTime now = DateTime.Now;
        TimeSpan difference;
        if (IsRewindReward)    
        {
            
            difference = FennoRo.GamePlay.GameManager.Instance.Settings.LastAdVideo.AddMinutes(MinutesBetweenAddVideoRewind) - now;
        }
        else
        {
            difference = FennoRo.GamePlay.GameManager.Instance.Settings.LastAdCoinVideo.AddMinutes(MinutesBetweenAddVideoCoin) - now;
        }

        // Returns null once the cooldown is over. Otherwise it returns the TimeSpan text with its
        // last eight characters cut off, for example 00:02:41.1234567 becomes 00:02:41.
        return (difference.TotalMinutes <= 0) ? null : difference.ToString().Substring(0, difference.ToString().Length - 8);
    }
        
    protected override void UpdateContent()
    {
        ItemNameLabel.text = RalviTra.Library.Localization.Localization.Instance.GetLocalizedString("store_video_title");
        if (IsRewindReward)
        {
            ItemDescriptionLabel.text = RalviTra.Library.Localization.Localization.Instance.GetLocalizedString("store_video_description");
            ItemIcon.spriteName = "Rewind1";
        }
        else
        {
            ItemDescriptionLabel.text = RalviTra.Library.Localization.Localization.Instance.GetLocalizedString("store_video_coin_description");
            ItemIcon.spriteName = "Coin";
        }
        ItemIcon.MarkAsChanged();
        ItemIcon.MakePixelPerfect();

        ItemPriceLabel.text = string.Empty;
        CoinIcon.gameObject.SetActive(false);
        RealCurrencyIcon.gameObject.SetActive(false);
        EquippedIndicator.SetActive(false);
        BoughtCheckmark.SetActive(false);

        // Video cards are never equipped or owned, so both flags are passed as false.
        UpdateButtons(false, false);
    }

    protected override void UpdateButtons(bool isEquipped, bool isInInventory)
    {
        EquipButton.gameObject.SetActive(false);
        UnequipButton.gameObject.SetActive(false);
        // With the cooldown over, an unavailable ad shows the watch-again panel with a connection
        // error text instead of the buy button.
        if (string.IsNullOrEmpty(TimeForNextVideo()))
        {
            if (!HZIncentivizedAd.isAvailable("default"))
            {
                _watchAgain.SetActive(true);
                BuyButton.gameObject.SetActive(false);
                _watchAgainLabel.text = "Connection Error";
            }
            else
            {
                _watchAgain.SetActive(false);
                BuyButton.gameObject.SetActive(true);
            }
        }
        else
        {
            _watchAgain.SetActive(true);
            BuyButton.gameObject.SetActive(false);
        }
    }

    public override void OnBuyButtonClicked()
    {
        // A missing ad returns silently; only a missing network connection shows the failure
        // popup, for four seconds.
        if (!HZIncentivizedAd.isAvailable("default"))
        {
            return;
        }

        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            string message = RalviTra.Library.Localization.Localization.Instance.GetLocalizedString("internet_required");
            ParentView.PopupView.ShowMessage(message, PopupView.PopupIcon.Failure, 4f);
            return;
        }

        BuyButton.gameObject.SetActive(false);
        _watchAgain.SetActive(true);
        // Audio is muted for the ad. It is restored in HeyZapListener on a failed or completed
        // result, and in OnDestroy.
        RalviTra.Library.Audio.AudioManager.Instance.MusicVolume = 0f;
        RalviTra.Library.Audio.AudioManager.Instance.SoundFxVolume = 0f;
        HZIncentivizedAd.setDisplayListener(HeyZapListener);
        HZIncentivizedAd.show("default");
    }
    private void HeyZapListener(string state, string tag)
    {
        Dictionary<string, object> analyticsDict = new Dictionary<string, object>
        {
            { "Platform", "HeyZap" }
        };
        // Only failed and incentivized_result_complete are handled. Any other state returns before
        // volumes are restored and before the listener is removed, so the listener stays set for
        // later states.
        switch(state)
        {
            case "failed":
                analyticsDict.Add("Status", "Canceled");
                RalviTra.Library.Utilities.Analytics.LogEvent("Video_Watched", analyticsDict);
                break;
            case "incentivized_result_complete":
                // A completed video grants the reward and stamps the time for that reward kind
                // only, which restarts that kind's cooldown.
                if (IsRewindReward)
                {
                    FennoRo.GamePlay.GameManager.Instance.Inventory.AvailableRewinds += 1;
                    FennoRo.GamePlay.GameManager.Instance.Settings.LastAdVideo = DateTime.Now;
                }
                else
                {
                    FennoRo.GamePlay.GameManager.Instance.Inventory.AvailableCoins += CoinReward;    
                    FennoRo.GamePlay.GameManager.Instance.Settings.LastAdCoinVideo = DateTime.Now;
                }
                analyticsDict.Add("Status", "Completed");
                RalviTra.Library.Utilities.Analytics.LogEvent("Video_Watched", analyticsDict);
                UpdateButtons(false, false);
                break;
            default:
                return;
        }
        RalviTra.Library.Audio.AudioManager.Instance.SoundFxVolume = FennoRo.GamePlay.GameManager.Instance.Settings.SoundVolume;
        RalviTra.Library.Audio.AudioManager.Instance.MusicVolume = FennoRo.GamePlay.GameManager.Instance.Settings.MusicVolume;
        // Requests the next ad before the listener is cleared, so a later availability check in
        // UpdateButtons can succeed again.
        HZIncentivizedAd.fetch("default");
        HZIncentivizedAd.setDisplayListener(null);
    }

    
    public override void Update()
    {
        base.Update();
        // The countdown is refreshed only on an expanded card whose watch-again panel is showing.
        // Once the cooldown ends, UpdateButtons chooses between the buy button and the connection
        // error.
        if (_expandState != ExpandState.Expanded)
        {
            return;
        }
        if (!_watchAgain.activeInHierarchy)
        {
            return;
        }

        string nextTime = TimeForNextVideo();
        if (string.IsNullOrEmpty(nextTime))
        {
            UpdateButtons(false,false);
            return;
        }

        _watchAgainLabel.text = RalviTra.Library.Localization.Localization.Instance.GetLocalizedString("store_watch_later") + nextTime;
    }
}

/*
 * A store card offering a VidCoin video ad that pays 50 coins, limited to one completed video
 * every five minutes, measured from a time stored in the settings. UpdateButtons and Update switch
 * between the buy button and a watch-again panel that counts the cooldown down. Buying mutes music
 * and sound effects, registers ViewDidDisappear with VidCoin and plays the ad. That callback
 * unregisters itself, restores the volumes and pays the reward only for status code 1.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using RalviTra.Library.Utilities;
using FennoRo.GamePlay;

public class StoreVideoCoinCard : StoreListItemCard 
{
    private const float MinutesBetweenAddVideo = 5;
    private const int CoinReward = 50;

    [SerializeField]
    private GameObject _watchAgain;

    [SerializeField]
    private UILabel _watchAgainLabel;

    public override ItemData ItemData
    {
        set
        {
            UpdateContent();
        }
    }
    public override void OnDestroy()
    {
        base.OnDestroy();
        RalviTra.Library.Audio.AudioManager.Instance.SoundFxVolume = FennoRo.GamePlay.GameManager.Instance.Settings.SoundVolume;
        RalviTra.Library.Audio.AudioManager.Instance.MusicVolume = FennoRo.GamePlay.GameManager.Instance.Settings.MusicVolume;
        // Removes the callback as well as restoring volumes, so an ad that closes after this card
        // is gone does not reach it.
        VidCoin.OnViewDidDisappear.Remove(ViewDidDisappear);
    }

    public override void Awake()
    {
        base.Awake();
    }

    private string TimeForNextVideo()
    {
        DateTime now = DateTime.Now;
        TimeSpan difference = FennoRo.GamePlay.GameManager.Instance.Settings.LastAdVidCoin.AddMinutes(MinutesBetweenAddVideo) - now;
        // Returns null when five minutes have passed since the last paid video. Otherwise it
        // returns the remaining time, such as 00:04:12, with the fractional seconds cut off.
        return (difference.TotalMinutes <= 0) ? null : difference.ToString().Substring(0, difference.ToString().Length - 8);
    }

    protected override void UpdateContent()
    {
        ItemNameLabel.text = RalviTra.Library.Localization.Localization.Instance.GetLocalizedString("store_video_title");
        ItemDescriptionLabel.text = RalviTra.Library.Localization.Localization.Instance.GetLocalizedString("store_video_coin_description");
        ItemIcon.spriteName = "Coin";
        ItemIcon.MarkAsChanged();
        ItemIcon.MakePixelPerfect();

        ItemPriceLabel.text = string.Empty;
        CoinIcon.gameObject.SetActive(false);
        RealCurrencyIcon.gameObject.SetActive(false);
        EquippedIndicator.SetActive(false);
        BoughtCheckmark.SetActive(false);

        UpdateButtons(false, false);
    }

    protected override void UpdateButtons(bool isEquipped, bool isInInventory)
    {
        EquipButton.gameObject.SetActive(false);
        UnequipButton.gameObject.SetActive(false);
        // Only the cooldown decides here; whether an ad is available is not checked before the buy
        // button is shown.
        if (string.IsNullOrEmpty(TimeForNextVideo()))
        {
            _watchAgain.SetActive(false);
            BuyButton.gameObject.SetActive(true);
        }
        else
        {
            _watchAgain.SetActive(true);
            BuyButton.gameObject.SetActive(false);
        }
    }

    public override void OnBuyButtonClicked()
    {
        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            string message = RalviTra.Library.Localization.Localization.Instance.GetLocalizedString("internet_required");
            ParentView.PopupView.ShowMessage(message, PopupView.PopupIcon.Failure, 4f);
            return;
        }
        BuyButton.gameObject.SetActive(false);
        _watchAgain.SetActive(true);
        RalviTra.Library.Audio.AudioManager.Instance.MusicVolume = 0f;
        RalviTra.Library.Audio.AudioManager.Instance.SoundFxVolume = 0f;
        // The callback is added just before the ad is played, and it is removed in
        // ViewDidDisappear and in OnDestroy.
        VidCoin.OnViewDidDisappear.Add(ViewDidDisappear);
        VidCoin.PlayAdForPlacementCode("YOUR_VIDCOIN_PLACEMENT_CODE", true);
    }

    private void ViewDidDisappear(Dictionary<string, object> dictionary)
    {
        VidCoin.OnViewDidDisappear.Remove(ViewDidDisappear);
        RalviTra.Library.Audio.AudioManager.Instance.SoundFxVolume = FennoRo.GamePlay.GameManager.Instance.Settings.SoundVolume;
        RalviTra.Library.Audio.AudioManager.Instance.MusicVolume = FennoRo.GamePlay.GameManager.Instance.Settings.MusicVolume;
        // The unboxing cast expects statusCode to be present and stored as an int. Any other code
        // restores audio but grants nothing and leaves the cooldown unchanged.
        if ((int)dictionary["statusCode"] == 1)
        {
            FennoRo.GamePlay.GameManager.Instance.Settings.LastAdVidCoin = DateTime.Now;
            FennoRo.GamePlay.GameManager.Instance.Inventory.AvailableCoins += CoinReward;
        }
    }

    public override void Update()
    {
        base.Update();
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
            // Switches the buttons directly instead of through UpdateButtons, which gives the same
            // result for an expired cooldown.
            BuyButton.gameObject.SetActive(true);
            _watchAgain.SetActive(false);
            return;
        }
        // Calls TimeForNextVideo again, so near the end of the cooldown the text can differ from
        // the value that was just checked.
        _watchAgainLabel.text = RalviTra.Library.Localization.Localization.Instance.GetLocalizedString("store_watch_later") + TimeForNextVideo();
    }
}

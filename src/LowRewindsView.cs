/*
 * Offers a rewarded video when the player is low on rewinds, and grants one rewind when a video is
 * watched to the end. Update refreshes the countdown label and the panels every frame while the
 * view is not hidden. Show subscribes to the ad view's disappear event and Hide unsubscribes it.
 * Audio is muted before a video plays and restored from the settings both when the video closes
 * and when the view hides.
 */
using System.Collections.Generic;
using RalviTra.Library.Audio;
using RalviTra.Library.Utilities;
using UnityEngine;
using FennoRo.GamePlay;
using FennoRo.Network;

public class LowRewindsView : NGUIView 
{
	public const string PlacementId = "YOUR_VIDCOIN_PLACEMENT_ID";

	[SerializeField]
	private GameObject _activeObject;

	[SerializeField]
	private GameObject _inactiveObject;

	[SerializeField]
	private UILabel _countdown;

	[SerializeField]
	private UIButton _videoButton;

	public override void Awake() 
	{
		base.Awake();
	}

	private string TimeForNextVideo()
	{
		return null;
	}

	public override void Update()
	{
		base.Update();
		if(this.VisibilityState == UIViewVisibilityState.Hidden)
		{
			return;
		}

		var time = this.TimeForNextVideo();
		this._countdown.text = time;
		this.UpdateContent();
	}

	protected override void Show(UIViewVisibilityState previousVisibilityState)
	{
		base.Show(previousVisibilityState);

		this.UpdateContent();

		VidCoin.OnViewDidDisappear.Add(this.VideoDissapeared);
	}

	protected override void Hide(UIViewVisibilityState previousVisibilityState)
	{
		base.Hide(previousVisibilityState);

		AudioManager.Instance.SoundFxVolume = GameManager.Instance.Settings.SoundVolume;
		AudioManager.Instance.MusicVolume = GameManager.Instance.Settings.MusicVolume;

		VidCoin.OnViewDidDisappear.Remove(this.VideoDissapeared);
	}

	private void UpdateContent()
	{
		// A non-empty countdown means the next video is not ready yet, so the waiting panel is
		// shown and the button is disabled. Otherwise the button depends on whether a video is
		// available for the placement.
		if(!string.IsNullOrEmpty(this.TimeForNextVideo()))
		{
			this._activeObject.SetActive(false);
			this._inactiveObject.SetActive(true);
			this._videoButton.isEnabled = false;
		}
		else
		{
            this._activeObject.SetActive(true);
            this._inactiveObject.SetActive(false);
            this._videoButton.isEnabled = VidCoin.VideoIsAvailableForPlacement(PlacementId);
		}
	}

	public void OnNoPressed()
	{
		this.UIManager.HideUIView(this.Name, true);
		this.UIManager.ShowUIView("LevelEnd");
	}

	public void OnVideoPressed()
	{
        // Without an available incentivized ad the press does nothing, and the audio is left as it
        // was.
        if (!HZIncentivizedAd.isAvailable("default"))
        {
            return;
        }

        // Both volumes are zeroed so game audio does not play over the video. The disappear
        // handler or Hide puts them back from the settings.
        AudioManager.Instance.MusicVolume = 0f;
        AudioManager.Instance.SoundFxVolume = 0f;
        VidCoin.PlayAdForPlacementCode(PlacementId, true);
	}

    private void VideoDissapeared(Dictionary<string, object> viewInfo)
    {
        // The info dictionary must hold a "statusCode" entry, or the lookup throws before the
        // audio is restored.
        VidCoin.VCStatusCode statusCode = (VidCoin.VCStatusCode)viewInfo["statusCode"];
        Dictionary<string, object> analyticsData = new Dictionary<string, object>
        {
            {"Platform", "VidCoin"}
        };
        switch (statusCode)
        {
            case VidCoin.VCStatusCode.COMPLETED:
                // Only a completed view grants a reward, and it adds exactly one rewind. A
                // canceled or failed view is only logged.
                GameManager.Instance.Inventory.AvailableRewinds++;
                analyticsData.Add("Status", "Completed");
                Analytics.LogEvent("Video_Watched", analyticsData);
                break;

            case VidCoin.VCStatusCode.CANCELED:
                analyticsData.Add("Status", "Canceled");
                Analytics.LogEvent("Video_Watched", analyticsData);
                break;

            case VidCoin.VCStatusCode.ERROR:
                analyticsData.Add("Status", "Error");
                Analytics.LogEvent("Video_Watched", analyticsData);
                break;
        }
        AudioManager.Instance.SoundFxVolume = GameManager.Instance.Settings.SoundVolume;
        AudioManager.Instance.MusicVolume = GameManager.Instance.Settings.MusicVolume;
        // After any outcome the view closes and returns to LevelEnd, through the same path as
        // declining.
        this.OnNoPressed();
    }
}

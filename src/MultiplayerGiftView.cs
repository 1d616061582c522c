/*
 * Shows a gift that holds one randomly picked reward, plays its open animation, and adds the
 * reward to the inventory when claimed. Show resets the open and claimed flags, picks an index
 * into Rewards, sets the icon and localized message, and starts the reset-then-idle animation.
 * Opening stops that coroutine so its idle clip cannot cut in over the open clip. Claiming grants
 * the reward once, hides the view and shows MultiplayerResult.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using RalviTra.Library.Audio;
using UnityEngine;
using FennoRo.GamePlay;

public class MultiplayerGiftView : NGUIView
{
	[Serializable]
	public class Reward
	{
		public DailyBonusDay.RewardType RewardType;
		public int RewardAmount;
		public float ChancePercent;
		public string IconName;
	}

	public Animation OpenGiftAnimation;
	public List<Reward> Rewards = new List<Reward>();
	public UISprite RewardSprite;
	public UILabel RewardLabel;

	/// <summary>
	/// Index into Rewards chosen in Show. Show, OnOpenClicked and OnClaimButtonClicked all use the
	/// same entry for that showing.
	/// </summary>
	private int _reward;
	private bool _opened;
	private bool _claimed;

	public override void Awake()
	{
		base.Awake();
	}

	protected override void Show(UIViewVisibilityState previousVisibilityState)
	{
		base.Show(previousVisibilityState);

		this._opened = false;
		this._claimed = false;
		// The seed is whole seconds since startup, so two showings within the same second pick the
		// same index. Next(Count) picks uniformly from 0 to Count-1. Rewards must have at least
		// one entry: with none, Next(0) returns 0 and Rewards[0] throws.
		this._reward = new System.Random((int)Time.realtimeSinceStartup).Next(this.Rewards.Count);
		this.RewardSprite.spriteName = this.Rewards[this._reward].IconName;
		this.RewardSprite.MakePixelPerfect();

		string rewardMessage = string.Empty;
		switch (this.Rewards[this._reward].RewardType)
		{
		case DailyBonusDay.RewardType.Coin:
			rewardMessage += RalviTra.Library.Localization.Localization.Instance.GetLocalizedString("bonus_coin", 
				                 this.Rewards[this._reward].RewardAmount.ToString(CultureInfo.InvariantCulture));
			break;
		case DailyBonusDay.RewardType.Rewind:
			// An amount above one uses the plural text key. An amount of one, or zero or less,
			// uses the single key.
			if(this.Rewards[this._reward].RewardAmount > 1)
			{
				rewardMessage += RalviTra.Library.Localization.Localization.Instance.GetLocalizedString("bonus_rewind_plural", 
					this.Rewards[this._reward].RewardAmount.ToString(CultureInfo.InvariantCulture));
			}
			else
			{
				rewardMessage += RalviTra.Library.Localization.Localization.Instance.GetLocalizedString("bonus_rewind_single", 
					this.Rewards[this._reward].RewardAmount.ToString(CultureInfo.InvariantCulture));
			}
			break;
		case DailyBonusDay.RewardType.UpgradeKit:
			if(this.Rewards[this._reward].RewardAmount > 1)
			{
				rewardMessage += RalviTra.Library.Localization.Localization.Instance.GetLocalizedString("bonus_upgrade_plural", 
					this.Rewards[this._reward].RewardAmount.ToString(CultureInfo.InvariantCulture));
			}
			else
			{
				rewardMessage += RalviTra.Library.Localization.Localization.Instance.GetLocalizedString("bonus_upgrade_single", 
					this.Rewards[this._reward].RewardAmount.ToString(CultureInfo.InvariantCulture));
			}
			break;
		}

		// The reward text built above is placed into the outer "bonus_message_a" text. A reward
		// type outside the three cases leaves it empty.
		this.RewardLabel.text = RalviTra.Library.Localization.Localization.Instance.GetLocalizedString("bonus_message_a", rewardMessage);

		this.StartCoroutine(this.ResetIdle());
	}
			
	private IEnumerator ResetIdle()
	{
		this.OpenGiftAnimation.Play("GiftReset");
		// Waiting one frame lets the reset clip take effect before the idle loop starts.
		yield return null;
		this.OpenGiftAnimation.Play("GiftIdle");
	}

	public void OnOpenClicked()
	{
		if(this._opened)
		{
			return;
		}

		// Stopping the coroutines keeps a pending switch to the idle clip from overriding the open
		// animation started below.
		this.StopAllCoroutines();
		AudioManager.Instance.Play2DSoundFx("game_end", "gift_open", false, false);
		this._opened = true;
		this.OpenGiftAnimation.Play("GiftOpen");
	}

	public void OnClaimButtonClicked()
	{
		// The _claimed flag makes repeated presses grant the reward only once per showing.
		if(this._claimed)
		{
			return;
		}

		this._claimed = true;
		// Each reward type adds its amount to its own inventory counter. A type outside these
		// cases grants nothing but still closes the view.
		switch (this.Rewards[this._reward].RewardType)
		{
		case DailyBonusDay.RewardType.Coin:
			GameManager.Instance.Inventory.AvailableCoins += this.Rewards[this._reward].RewardAmount;
			break;
		case DailyBonusDay.RewardType.Rewind:
			GameManager.Instance.Inventory.AvailableRewinds += this.Rewards[this._reward].RewardAmount;
			break;
		case DailyBonusDay.RewardType.UpgradeKit:
			GameManager.Instance.Inventory.AvailableUpgradeKits += this.Rewards[this._reward].RewardAmount;
			break;
		}

		this.UIManager.HideUIView(this.Name, true);
		this.UIManager.ShowUIView("MultiplayerResult");
	}
}

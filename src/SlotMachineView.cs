using System;
using System.Globalization;
using System.Linq;

using RalviTra.Library.Localization;
using RalviTra.Library.UI;

using FennoRo.GamePlay;

using UnityEngine;

// Namespace and usings in Core/_Scripts/Views/NguiView.cs.
public class SlotMachineView : NGUIView
{
	//# Fields

	/// <summary>
	/// The IAP product identifier.
	/// </summary>
	private const string IAPId = "YSG_StarterCoinPack";

	/// <summary>
	/// The label and icon for the spin price.
	/// </summary>
	public UILabel PriceLabel;
	/// <summary>
	/// Shown only for paid spins; SpinClicked reads whether it is active in the hierarchy to decide
	/// if this spin must be paid for.
	/// </summary>
	public GameObject PriceIcon;

	/// <summary>
	/// The slot spinner.
	/// </summary>
	public SlotSpinner SlotSpinner;

	/// <summary>
	/// Filled in the inspector; Start hands each entry to the spinner, so list order sets both the
	/// reel layout and the order of the weighted pick.
	/// </summary>
	public System.Collections.Generic.List<MultiplayerGiftView.Reward> Rewards = new System.Collections.Generic.List<MultiplayerGiftView.Reward>();

	/// <summary>
	/// The pop up view.
	/// </summary>
	public PopupView PopUp;

	/// <summary>
	/// The label displaying the amount of coins the user has.
	/// </summary>
	public UILabel CoinLabel;

	/// <summary>
	/// The label displaying the amount of rewindsthe user has.
	/// </summary>
	public UILabel RewindLabel;

	/// <summary>
	/// The label displaying the amount of upgrade kits the user has.
	/// </summary>
	public UILabel UpgradeLabel;

	/// <summary>
	/// The message box.
	/// </summary>
	public MessageBox MessageBox;

	/// <summary>
	/// The idle and winning lights.
	/// </summary>
	public ParticleSystem IdleLights;
	/// <summary>
	/// Show and SpinClicked play the idle lights and stop these; RewardWon swaps them, so only one
	/// set runs at a time.
	/// </summary>
	public ParticleSystem WinningLights;

	/// <summary>
	/// If true, the user cannot press any button.
	/// </summary>
	private bool _isSpinning = false;

	//# Properties

	/// <summary>
	/// Gets the spin price.
	/// </summary>
	/// <value>The spin price.</value>
	private int SpinPrice
	{
		get
		{
			// Fixed cost of every spin after the free one; the coin check and the deduction both
			// read this value.
			return 200;
		}
	}

	//# Methods

	/// <summary>
	/// Called when the object is destroyed or when it is unloaded.
	/// </summary>
	public override void OnDestroy()
	{
		base.OnDestroy();

		// Unsubscribe from the spinner and the shared inventory, because the inventory lives on
		// GameManager and would otherwise keep calling into this destroyed view.
		this.SlotSpinner.RewardWonEvent -= this.RewardWon;

		GameManager.Instance.Inventory.CoinsUpdatedEvent -= this.CoinsUpdated;
		GameManager.Instance.Inventory.UpgradeKitsUpdatedEvent -= this.UpgradesUpdated;
		GameManager.Instance.Inventory.RewindsUpdatedEvent -= this.RewindsUpdated;
	}

	/// <summary>
	/// Initializes this <see cref="SlotMachineView"/>. Called by Unity.
	/// </summary>
	public override void Awake()
	{
		base.Awake();

		// Subscribed in Awake rather than Show, so the labels keep tracking inventory changes
		// while the view is hidden.
		GameManager.Instance.Inventory.CoinsUpdatedEvent += this.CoinsUpdated;
		GameManager.Instance.Inventory.UpgradeKitsUpdatedEvent += this.UpgradesUpdated;
		GameManager.Instance.Inventory.RewindsUpdatedEvent += this.RewindsUpdated;

		this.SlotSpinner.RewardWonEvent += this.RewardWon;
	}

	public override void Start()
	{
		base.Start();

		// Runs once, so the spinner holds exactly these rewards; adding the same reward object
		// twice would throw in the spinner's dictionary.
		foreach (MultiplayerGiftView.Reward reward in this.Rewards)
		{
			this.SlotSpinner.AddReward(reward);
		}
	}

	protected override void Show(UIViewVisibilityState previousVisibilityState)
	{
		base.Show(previousVisibilityState);

		this._isSpinning = false;

		// Resets the lights left in the winning state from the previous spin.
		this.IdleLights.Play(true);
		this.WinningLights.Stop(true);

		this.CoinLabel.text = GameManager.Instance.Inventory.AvailableCoins.ToString(CultureInfo.InvariantCulture);
		this.RewindLabel.text = GameManager.Instance.Inventory.AvailableRewinds.ToString(CultureInfo.InvariantCulture);
		this.UpgradeLabel.text = GameManager.Instance.Inventory.AvailableUpgradeKits.ToString(CultureInfo.InvariantCulture);

		// Every time the view is shown the next spin is free: the price label reads free and the
		// icon is hidden, so SpinClicked skips the coin check.
		this.PriceLabel.text = Localization.Instance.GetLocalizedString("slot_free");
		this.PriceIcon.SetActive(false);
	}

	#region Event listeners
	/// <summary>
	/// Called when coins have been added to or removed from the inventory.
	/// </summary>
	/// <param name="inventory">The inventory.</param>
	/// <param name="eventArgs">Event arguments.</param>
	private void CoinsUpdated(Inventory inventory, Inventory.CoinsEventArgs eventArgs)
	{
		this.CoinLabel.text = eventArgs.NewAmount.ToString(CultureInfo.InvariantCulture);
	}

	/// <summary>
	/// Called when a new upgrade kit has been taken from our inventory.
	/// </summary>
	/// <param name="inventory">Current inventory.</param>
	/// <param name="eventArgs">Event arguments.</param>
	private void UpgradesUpdated(Inventory inventory, Inventory.UpgradeKitsUpdatedArgs eventArgs)
	{
		this.UpgradeLabel.text = eventArgs.NewAmount.ToString(CultureInfo.InvariantCulture);
	}

	/// <summary>
	/// Called when our available rewinds are changed.
	/// </summary>
	/// <param name="inventory">Inventory of the player.</param>
	/// <param name="eventArgs">Event arguments.</param>
	private void RewindsUpdated(Inventory inventory, Inventory.RewindEventArgs eventArgs)
	{
		this.RewindLabel.text = eventArgs.NewAmount.ToString(CultureInfo.InvariantCulture);
	}
	#endregion Event listeners

	/// <summary>
	/// Called when the user has clicked on the Spin button.
	/// </summary>
	public void SpinClicked()
	{
		// Blocks a second spin, or a payment, while the reel is still turning.
		if (this._isSpinning)
		{
			return;
		}

		this.IdleLights.Play(true);
		this.WinningLights.Stop(true);

		// Whenever the first spin is free, we check if the user can actually buy the product
		if (this.PriceIcon.activeInHierarchy)
		{
			// Check if the user has not enough coins to spin the machine
			if (GameManager.Instance.Inventory.AvailableCoins < this.SpinPrice)
			{

				// Check for debug builds if some IAPs are being done on the test server
				if (ItemManager.Instance.IsIAPAvailable)
				{
					// Retrieve correct reward
					ItemData item;
					// Debug builds look up the product id with a "_Dev" suffix; BuyCoins applies
					// the same rule, so the two must stay in step.
					if (UnityEngine.Debug.isDebugBuild)
					{
						item = ItemManager.Instance.Items.FirstOrDefault(i => i.IAPID == IAPId + "_Dev");
					}
					else
					{
						item = ItemManager.Instance.Items.FirstOrDefault(i => i.IAPID == IAPId);
					}

					// The purchase is offered only when the item is known and the store has
					// returned a product for it; otherwise the offline message below is shown.
					if (item != null && ItemManager.Instance.IAPProducts.ContainsKey(item))
					{
						// Create the message box
						this.MessageBox.Description = Localization.Instance.GetLocalizedString("not_enough_online", item.ItemName, ItemManager.Instance.IAPProducts[item].Price);
						this.MessageBox.OkButtonCallback = this.BuyCoins;
						this.UIManager.ShowUIView(this.MessageBox.Name);
                        // No coins are taken and no spin starts; the player has to spin again
                        // after buying.
                        return;
					}
				}

				// Reached when the store is unavailable or the product is missing.
				this.PopUp.ShowMessage(Localization.Instance.GetLocalizedString("not_enough_offline"), PopupView.PopupIcon.Failure);
				return;
			}

			// We can take the coins and spin the machine
			GameManager.Instance.Inventory.AvailableCoins -= this.SpinPrice;
		}

		// Set before spinning and checked by SpinClicked and OnContinuePressed.
		this._isSpinning = true;
		this.SlotSpinner.Spin();
	}

	/// <summary>
	/// Buys the coins for the player and refreshes the player's inventory.
	/// </summary>
	private void BuyCoins()
	{
		// The connect screen stays up until IAPDone hides it.
		this.UIManager.ShowUIView("AppleConnect");
		// Subscribed on every purchase and never removed in this class, so each repeated purchase
		// adds another handler.
		NativeListener.ProductBoughtEvent += this.IAPDone;

		if (UnityEngine.Debug.isDebugBuild)
		{
			GameManager.Instance.NativeBridge.BuyProduct(IAPId + "_Dev");
		}
		else
		{
			GameManager.Instance.NativeBridge.BuyProduct(IAPId);
		}
	}

	/// <summary>
	/// Only hides the connect screen; this handler does not add coins to the inventory.
	/// </summary>
	private void IAPDone(ProductBoughtArgs eventArgs)
	{	
		// Wait until we know the payment was accepted from the store.
		this.UIManager.HideUIView("AppleConnect");
	}

	/// <summary>
	/// Called when the slot spinner has finished its animation
	/// </summary>
	/// <param name="sender">Sender of the event.</param>
	/// <param name="eventArgs">Event arguments.</param>
	private void RewardWon(SlotSpinner sender, SlotSpinner.RewardWonArgs eventArgs)
	{
		this.IdleLights.Stop(true);
		this.WinningLights.Play(true);

		// Each branch first builds the prize text, then wraps it in the shared "bonus_message_a"
		// template.
		string rewardText = string.Empty;
		switch (eventArgs.WonReward.RewardType)
		{
			case DailyBonusDay.RewardType.Coin:
				rewardText += Localization.Instance.GetLocalizedString("bonus_coin", eventArgs.WonReward.RewardAmount.ToString(CultureInfo.InvariantCulture));
				rewardText = Localization.Instance.GetLocalizedString("bonus_message_a", rewardText);
				// The popup shows for 5 seconds; when it closes, MessageHidden moves on to the
				// next screen.
				this.PopUp.ShowMessage(rewardText, PopupView.PopupIcon.CoinReward, 5, true, this.MessageHidden);
				GameManager.Instance.Inventory.AvailableCoins += eventArgs.WonReward.RewardAmount;
				break;
			case DailyBonusDay.RewardType.Rewind:
				// Picks the plural or singular text; an amount of 1 or less uses the singular key.
				if (eventArgs.WonReward.RewardAmount > 1)
				{
					rewardText += Localization.Instance.GetLocalizedString("bonus_rewind_plural", eventArgs.WonReward.RewardAmount.ToString(CultureInfo.InvariantCulture));
				}
				else
				{
					rewardText += Localization.Instance.GetLocalizedString("bonus_rewind_single", eventArgs.WonReward.RewardAmount.ToString(CultureInfo.InvariantCulture));
				}

				rewardText = Localization.Instance.GetLocalizedString("bonus_message_a", rewardText);
				this.PopUp.ShowMessage(rewardText, PopupView.PopupIcon.CoinReward, 5, true, this.MessageHidden);
				GameManager.Instance.Inventory.AvailableRewinds += eventArgs.WonReward.RewardAmount;
				break;
			case DailyBonusDay.RewardType.UpgradeKit:
				if (eventArgs.WonReward.RewardAmount > 1)
				{
					rewardText += Localization.Instance.GetLocalizedString("bonus_upgrade_plural", eventArgs.WonReward.RewardAmount.ToString(CultureInfo.InvariantCulture));
				}
				else
				{
					rewardText += Localization.Instance.GetLocalizedString("bonus_upgrade_single", eventArgs.WonReward.RewardAmount.ToString(CultureInfo.InvariantCulture));
				}

				rewardText = Localization.Instance.GetLocalizedString("bonus_message_a", rewardText);
				this.PopUp.ShowMessage(rewardText, PopupView.PopupIcon.CoinReward, 5, true, this.MessageHidden);
				GameManager.Instance.Inventory.AvailableUpgradeKits += eventArgs.WonReward.RewardAmount;
				break;
		}
	}

	#region SlotDone
	/// <summary>
	/// Calls the level manager and finishes the level.
	/// </summary>
	private void MessageHidden()
	{
		this._isSpinning = false;

		// Leaves the slot machine for LevelEnd or, sometimes, LowRewinds.
		this.UIManager.HideUIView(this.Name);
		this.UIManager.ShowUIView(this.NextScreen());
	}

	private string NextScreen()
	{
		// If the user has already a lot of rewinds, don't bother him with new ones
		if (GameManager.Instance.Inventory.AvailableRewinds > 1)
		{
			return "LevelEnd";
		}

		// Choose randomly a new placement and if it is available, choose it
		if (UnityEngine.Random.Range(0, 2) != 0)
		{
			return "LevelEnd";
		}
        // The offer is shown only when a video is ready for the placement.
        if (!VidCoin.VideoIsAvailableForPlacement("YOUR_VIDCOIN_PLACEMENT_ID"))
        {
            return "LevelEnd";
        }

        return "LowRewinds";
	}

	public void OnContinuePressed()
	{
		// Continue is ignored during a spin, so the reward popup still decides the next screen.
		if (this._isSpinning)
		{
			return;
		}

		this.UIManager.HideUIView(this.Name);
		this.UIManager.ShowUIView("LevelEnd");
	}
	#endregion SlotDone
}

using System;
using System.Collections.Generic;
using System.Globalization;

using RalviTra.Library.UI;

using UnityEngine;

using FennoRo.GamePlay;

//Namespace and usings in Core/_Scripts/Views/NguiView.cs.
public class StatsView : NGUIView
{
	//# Constants

	/// <summary>
	/// The time it takes to go from bright to normal color when damaged.
	/// </summary>
	private const float ProtectionColorDamageTime = 0.1f;

	//# Fields

	/// <summary>
	/// The label to display the player score.
	/// </summary>
	public UILabel CurrentScoreLabel;

	/// <summary>
	/// The transform of the coin icon on the screen.
	/// </summary>
	public Transform CoinIcon;

	/// <summary>
	/// The label to display the player collected coins.
	/// </summary>
	public UILabel CollectedCoinsLabel;

	/// <summary>
	/// The label to display the player left rewinds.
	/// </summary>
	public UILabel RewindsAmountLabel;

	/// <summary>
	/// The label to display the player left gold rewinds.
	/// </summary>
	public UILabel GoldRewindsAmountLabel;

	/// <summary>
	/// The icon that appears if the player has infinite rewinds.
	/// </summary>
	public UISprite InfiniteRewindsIcon;

	/// <summary>
	/// The label showing the gameplay time.
	/// </summary>
	public UILabel PlayTimeLabel;

	// Protection
	/// <summary>
	/// The container with all the protection items on.
	/// </summary>
	public GameObject ProtectionContainer;

	/// <summary>
	/// The damage bar of the spring board. Whenever the spring loses a bit of its spring, this value gets lower.
	/// </summary>
	public UISlider ProtectionDamageBar;

	/// <summary>
	/// The mesh which is displayed at the bottom of the spring board.
	/// </summary>
	public UISprite ProtectionForeground;

	/// <summary>
	/// A list of all protection icons, since they can be different for each protection.
	/// </summary>
	public List<GameObject> ProtectionIcons;

	/// <summary>
	/// The color of the protection to display when damaged.
	/// </summary>
	public Color ProtectionDamageColor;

	//# Methods

	/// <summary>
	/// Called when this <see cref="StatsView"/> is loaded. Used for all kind of preparation which doesn't need references from
	/// other objects.
	/// </summary>
	public override void Awake()
	{
		base.Awake();

		if (this.CoinIcon == null)
		{
			Debug.LogError("Error in StatsView: CoinIcon not set in the inspector.", this.gameObject);
		}

		if (this.CurrentScoreLabel == null)
		{
			Debug.LogError("Error in StatsView: CurrentScoreLabel not set in the inspector.", this.gameObject);
		}

		if (this.CollectedCoinsLabel == null)
		{
			Debug.LogError("Error in StatsView: CollectedCoinsLabel not set in the inspector.", this.gameObject);
		}

		if (this.RewindsAmountLabel == null)
		{
			Debug.LogError("Error in StatsView: RewindsAmountLabel not set in the inspector.", this.gameObject);
		}

		if (this.GoldRewindsAmountLabel == null)
		{
			Debug.LogError("Error in StatsView: GoldRewindsAmountLabel not set in the inspector.", this.gameObject);
		}

		if (this.InfiniteRewindsIcon == null)
		{
			Debug.LogError("Error in StatsView: InfiniteRewindsIcon not set in the inspector.", this.gameObject);
		}

		if (this.PlayTimeLabel == null)
		{
			Debug.LogError("Error in StatsView: PlayTimeLabel not set in the inspector.", this.gameObject);
		}

		if (this.ProtectionContainer == null)
		{
			Debug.LogError("Error in StatsView: ProtectionContainer not set in the inspector.", this.gameObject);
		}
		else
		{
			// Hidden until Show finds a protection on the player.
			this.ProtectionContainer.SetActive(false);
		}

		if (this.ProtectionDamageBar == null)
		{
			Debug.LogError("Error in StatsView: ProtectionDamageBar not set in the inspector.", this.gameObject);
		}

		if (this.ProtectionForeground == null)
		{
			Debug.LogError("Error in StatsView: ProtectionForeground not set in the inspector.", this.gameObject);
		}
	}

	#region Player Event Handlers
	/// <summary>
	/// Called when this <see cref="StatsView"/> is shown.
	/// If a <see cref="FennoRo.GamePlay.Player"/> is in the scene, displays events relating to him.
	/// </summary>
	/// <param name="previousVisibilityState">The previous visibility state.</param>
	protected override void Show(UIViewVisibilityState previousVisibilityState)
	{
		base.Show(previousVisibilityState);

		// With unlimited rewinds the counter is replaced by the infinity icon.
		this.RewindsAmountLabel.gameObject.SetActive(!GameManager.Instance.Inventory.UnlimitedRewinds);
		this.InfiniteRewindsIcon.gameObject.SetActive(GameManager.Instance.Inventory.UnlimitedRewinds);

		// Protection
		ItemProtection protection = GameManager.Instance.LevelManager.YetiPlayer.Protection;
		// Handlers added here are removed in Hide or ProtectionBroken; Show without Hide would
		// subscribe twice.
		if (protection != null)
		{
			// Listen to events
			protection.MaterialChangedEvent += this.ProtectionChanged;
			protection.ProtectionBrokenEvent += this.ProtectionBroken;

			// Set current values
			this.ProtectionContainer.SetActive(true);
			this.ProtectionDamageBar.sliderValue = protection.UsePercent;

			foreach (GameObject icon in this.ProtectionIcons)
			{
				icon.SetActive(false);
			}

			// The icon is chosen by item name prefix; the list must hold at least three icons in
			// the order simple, strong, uber.
			if (protection.ItemData.ItemName.ToLowerInvariant().StartsWith("simple"))
			{
				this.ProtectionIcons[0].SetActive(true);
			}
			else if (protection.ItemData.ItemName.ToLowerInvariant().StartsWith("strong"))
			{
				this.ProtectionIcons[1].SetActive(true);
			}
			else if (protection.ItemData.ItemName.ToLowerInvariant().StartsWith("uber"))
			{
				this.ProtectionIcons[2].SetActive(true);
			}
		}
		else
		{
			this.ProtectionContainer.SetActive(false);
		}
	}

	/// <summary>
	/// Called when this <see cref="StatsView"/> is hidden.
	/// If a <see cref="FennoRo.GamePlay.Player"/> is in the scene, unregisters from events relating to him.
	/// </summary>
	/// <param name="previousVisibilityState">The previous visibility state.</param>
	protected override void Hide(UIViewVisibilityState previousVisibilityState)
	{
		base.Hide(previousVisibilityState);

		// Unregister from events about the protection
		ItemProtection protection = GameManager.Instance.LevelManager.YetiPlayer.Protection;
		if (protection != null)
		{
			protection.MaterialChangedEvent -= this.ProtectionChanged;
			protection.ProtectionBrokenEvent -= this.ProtectionBroken;
		}
	}

	/// <summary>
	/// Event handler for when the player's protection breaks.
	/// </summary>
	/// <param name="sender">Sender of the event.</param>
	/// <param name="eventArgs">Event arguments.</param>
	private void ProtectionBroken(ItemProtection sender, ProtectionBrokenArgs eventArgs)
	{
		// Unsubscribes right away, since a broken protection raises no more useful updates.
		sender.MaterialChangedEvent -= this.ProtectionChanged;
		sender.ProtectionBrokenEvent -= this.ProtectionBroken;

		// Hide the protection
		this.ProtectionContainer.SetActive(false);
	}

	/// <summary>
	/// Event handler for changes of the protection.
	/// </summary>
	/// <param name="sender">Sender of the event.</param>
	/// <param name="eventArgs">Event arguments.</param>
	private void ProtectionChanged(ItemProtection sender, MaterialChangedArgs eventArgs)
	{
		this.ProtectionDamageBar.sliderValue = sender.UsePercent;

		// Play the damage blink animation on the protection
		Color originalColor = this.ProtectionForeground.color;
		var tween = TweenColor.Begin(this.ProtectionForeground.gameObject, ProtectionColorDamageTime, Color.white);
		tween.onFinished = t => this.BrightTweenDone(originalColor);
	}

	/// <summary>
	/// After we blned in bright, we reset to normal color. This is done using this Tween.
	/// </summary>
	/// <param name="originalColor">The color the sprite should be set to.</param>
	private void BrightTweenDone(Color originalColor)
	{
		TweenColor.Begin(this.ProtectionForeground.gameObject, ProtectionColorDamageTime, originalColor);
	}
	#endregion Player Event Handlers

	/// <summary>
	/// Called every frame. Used for any sort of updating.
	/// </summary>
	public override void Update()
	{
		base.Update();

		// Key P opens the slot machine directly from the stats view.
		if (Input.GetKeyDown(KeyCode.P))
		{
			this.UIManager.ShowUIView("SlotMachine");
		}

		// Make sure we actually have a level manager
		if (GameManager.Instance.LevelManager == null)
		{
			return;
		}

		// Update player score
		CurrentScoreLabel.text = GameManager.Instance.LevelManager.Score.ToString("D6");

		// Update play time display
		int minutes = (int)GameManager.Instance.LevelManager.PlayTime / 60;
		int seconds = (int)GameManager.Instance.LevelManager.PlayTime - (minutes * 60);
		int hundredths = (int)((GameManager.Instance.LevelManager.PlayTime % 1) * 100);

		this.PlayTimeLabel.text = string.Format("{0}:{1:00}:{2:00}", minutes, seconds, hundredths);

		// Update player collected coins display
		this.CollectedCoinsLabel.text = GameManager.Instance.LevelManager.CollectedCoins.ToString(CultureInfo.InvariantCulture);

		// Update player rewinds display
		if (!GameManager.Instance.Inventory.UnlimitedRewinds)
		{
			this.RewindsAmountLabel.text = GameManager.Instance.Inventory.AvailableRewinds.ToString(CultureInfo.InvariantCulture);
		}

		// Update player gold rewinds display
		this.GoldRewindsAmountLabel.text = GameManager.Instance.LevelManager.GoldRewindsLeft.ToString(CultureInfo.InvariantCulture);
	}
}

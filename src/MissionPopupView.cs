/*
 * Shows completed missions one at a time and claims each one's reward as it is displayed. Show
 * acts only on a fresh appearance from Hidden: it shows the first completed mission, or goes
 * straight to the slot machine when there are none. When the popup finishes hiding, a rank-up seen
 * meanwhile opens RankPopup first. Otherwise, if completed missions remain, this popup shows
 * itself again, which chains through the list. A static RankUpEvent subscription, made in Awake
 * and removed in OnDestroy, sets the rank-up flag.
 */
using System.Globalization;
using UnityEngine;
using FennoRo.GamePlay;

public class MissionPopupView : NGUIView
{
	public UILabel DescriptionLabel;
	public UILabel RewardLabel;
	public UISprite MissionIcon;

	/// <summary>
	/// Set by the rank-up event and cleared only once RankPopup has been shown, so a single rank-up
	/// opens one popup.
	/// </summary>
	private bool _didGoRankUp;

	private Mission _displayMission;
	public Mission DisplayMission
	{
		get
		{
			return this._displayMission;
		}

		set
		{
			this._displayMission = value;
			this.MissionIcon.spriteName = "Star" + this._displayMission.MissionData.StarRating;
			this.DescriptionLabel.text = this._displayMission.MissionData.MissionDescription;
			this.RewardLabel.text = this._displayMission.MissionData.RewardAmount.ToString(CultureInfo.InvariantCulture) + " ";
			// Assigning a mission claims its reward as part of the assignment, so every assignment
			// grants that reward again.
			this._displayMission.ClaimReward();
		}
	}

	public override void OnDestroy()
	{
		base.OnDestroy();
		RankManager.RankUpEvent -= this.RankUpEvent;
	}

	public override void Awake()
	{
		base.Awake();

		// Check if the fields are set correctly in the inspector
		if(this.DescriptionLabel == null)
		{
			Debug.LogError("Error in MissionPopupView: DescriptionLabel not set in the inspector.", this.gameObject);
		}

		if(this.RewardLabel == null)
		{
			Debug.LogError("Error in MissionPopupView: _rewardLabel not set in the inspector.", this.gameObject);
		}

		if(this.MissionIcon == null)
		{
			Debug.LogError("Error in MissionPopupView: MissionIcon not set in the inspector.", this.gameObject);
		}

		RankManager.RankUpEvent += this.RankUpEvent;
	}

	private void RankUpEvent(RankUpArgs eventArgs)
	{
		this._didGoRankUp = true;
	}

	// Called when becoming visible
	protected override void Show(UIViewVisibilityState previousVisibilityState)
	{
		base.Show(previousVisibilityState);

		// Returns for any previous state other than Hidden, so a show that interrupts an animation
		// does not claim a second mission.
		if(previousVisibilityState != UIViewVisibilityState.Hidden)
		{
			return;
		}

		if(MissionManager.Instance.CompletedMissions.Count == 0)
		{
			this.UIManager.HideUIView(this.Name, false);

			this.UIManager.ShowUIView("SlotMachine");
			return;
		}

		this.DisplayMission = MissionManager.Instance.CompletedMissions[0];
	}

	// Called when becoming hidden
	protected override void Hide(UIViewVisibilityState previousVisibilityState)
	{
		base.Hide(previousVisibilityState);

		// Only a hide that ends a disappear animation runs the chaining below. An instant hide
		// skips it.
		if(previousVisibilityState != UIViewVisibilityState.Disappearing)
		{
			return;
		}

		if(this._didGoRankUp)
		{
			this.UIManager.ShowUIView("RankPopup");
			this._didGoRankUp = false;
		}
		else if(MissionManager.Instance.CompletedMissions.Count > 0)
		{
			this.UIManager.ShowUIView(this.Name);
		}
	}

	public void Clicked()
	{
		// The slot machine opens here only when nothing else will follow. Remaining missions or a
		// pending rank-up are handled by Hide.
		if(MissionManager.Instance.CompletedMissions.Count == 0 && !this._didGoRankUp)
		{
			this.UIManager.ShowUIView("SlotMachine");
		}

		this.UIManager.HideUIView(this.Name, true);
	}
}

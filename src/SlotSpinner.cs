using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using RalviTra.Library.Audio;
using RalviTra.Library.UI;


using UnityEngine;

/// <summary>
/// Moves reward tiles side by side in a looping strip, picks a prize by weight, and stops the strip
/// with that prize at a fixed spot.
/// </summary>
public class SlotSpinner : MonoBehaviour
{
	//# Constants

	/// <summary>
	/// Defines how many pixels the rewards are away from each other.
	/// </summary>
	private const float RewardDistance = 105.0f;

	/// <summary>
	/// The maximum spin speed if the slot machine.
	/// </summary>
	private const float MaxSpinSpeed = 5000.0f;

	/// <summary>
	/// The acceleration rate during the startup spinning phase.
	/// </summary>
	private const float StartUpAcceleration = 5000.0f;

	/// <summary>
	/// The duration the slot machine will spin for.
	/// </summary>
	private const float MaxSpinDuration = 2.0f;

	/// <summary>
	/// Fires every time the slot machine is done spinning and the user has won.
	/// </summary>
	public event RewardWonDelegate RewardWonEvent;

	//# Fields

	/// <summary>
	/// The prefab the rewards are based on.
	/// </summary>
	[SerializeField]
	private GameObject _rewardPrefab;

	/// <summary>
	/// The game object that holds all the displayed rewards. Used to move all rewards in sync.
	/// </summary>
	[SerializeField]
	private Transform _containerTransform;

	/// <summary>
	/// Distance in pixels that the cooldown animation moves the container; used to work out where
	/// the winning tile must sit before it plays.
	/// </summary>
	[SerializeField]
	private int _animationMoveDistance = 3150;

	/// <summary>
	/// The transform of this game object for quicker access.
	/// </summary>
	private Transform _transform;

	/// <summary>
	/// In this dictionary all the possible rewards are defined with their String ID and their ChancePercent.
	/// </summary>
	private Dictionary<MultiplayerGiftView.Reward, SlotReward> _rewards = new Dictionary<MultiplayerGiftView.Reward, SlotReward>();

	/// <summary>
	/// The animation component on the container game object.
	/// </summary>
	private Animation _animation;

	/// <summary>
	/// The reward the user has won with the spin.
	/// </summary>
	private MultiplayerGiftView.Reward _chosenReward;

	//# Event Handling

	/// <summary>
	/// Called when the user has won the slot machine.
	/// </summary>
	/// <param name="eventArgs">Event arguments that contain the user's reward.</param>
	private void OnRewardWon(RewardWonArgs eventArgs)
	{
		// Copied to a local so that a handler removed between the null check and the call cannot
		// cause a null call.
		var handler = this.RewardWonEvent;
		if (handler != null) handler(this, eventArgs);
	}

	//# Methods

	/// <summary>
	/// Called during preparation of the level. In here all references are set.
	/// </summary>
	public void Awake()
	{
		this._transform = this.transform;
		// The container must have an Animation component with a "SlotMachineCooldown" clip.
		this._animation = this._containerTransform.GetComponent<Animation>();
	}

	/// <summary>
	/// Stores a new reward.
	/// </summary>
	/// <param name="reward">Reward content.</param>
	public void AddReward(MultiplayerGiftView.Reward reward)
	{
		// Instantiate reward
		GameObject rewardObject = Instantiate(this._rewardPrefab) as GameObject;
		// Prefab must carry a SlotReward component; an optional UIPanel is removed so the tile
		// draws inside the parent panel.
		if (rewardObject == null)
		{
			return;
		}

		SlotReward slotReward = rewardObject.GetComponent<SlotReward>();
		slotReward.Reward = reward;
		slotReward.Transform.SetParent(this._containerTransform, false);

		UIPanel uiPanel = rewardObject.GetComponent<UIPanel>();
		if (uiPanel != null)
		{
			Destroy(uiPanel);
		}

		// Set reward at correct position
		slotReward.Transform.localPosition = new Vector3(RewardDistance * (this._rewards.Count - 2), 0.0f, 0.0f);

		this._rewards.Add(reward, slotReward);
	}

	/// <summary>
	/// Spins the slot machine and stops after an amount of time at a random position.
	/// </summary>
	public void Spin()
	{
		// Start callback
		this.StopAllCoroutines();
		AudioManager.Instance.Play2DSoundFx("game_end", "wheel_spin", false, false);

		// Choose reward
		this._chosenReward = null;

		// Seeded from whole seconds since start, so spins started in the same second get the same
		// draw.
		System.Random random = new System.Random((int)Time.realtimeSinceStartup);
		// Weights are scaled by 1000 so fractional percentages still count; for 2.5 and 7.5 the
		// total is 10000.
		int maxRandomNumber = (int)(this._rewards.Sum(r => r.Key.ChancePercent) * 1000);
		int rewardChancePercent = random.Next(0, maxRandomNumber);

		// Go through all rewards and see if we should give it
		int hits = 0;
		foreach (KeyValuePair<MultiplayerGiftView.Reward, SlotReward> reward in this._rewards)
		{
			hits += (int)(reward.Key.ChancePercent * 1000);
			// Cumulative walk: with weights 2500 and 7500, draws 0 to 2500 pick the first, higher
			// draws the second.
			if (rewardChancePercent > hits)
			{
				continue;
			}

			this._chosenReward = reward.Key;
			break;
		}

		this.StartCoroutine(this.SpinAnimation());
	}

	/// <summary>
	/// Called once per frame. Moves the rewards, so they move in an endless loop.
	/// </summary>
	public void Update()
	{
		foreach (KeyValuePair<MultiplayerGiftView.Reward, SlotReward> reward in this._rewards)
		{
			// Always move the reward which is currently at the left border to the right
			Vector3 pos = reward.Value.Transform.position;
			pos = this._transform.InverseTransformPoint(pos);
			// Wraps tiles by the full strip length once they pass -3 slots on the left or Count-3
			// slots on the right, so the strip loops forever.
			if (pos.x < -RewardDistance * 3)
			{
				pos.x += RewardDistance * this._rewards.Count;
			}
			else if (pos.x > RewardDistance * (this._rewards.Count - 3))
			{
				pos.x -= RewardDistance * this._rewards.Count;
			}
			else
			{
				continue;
			}

			reward.Value.Transform.position = this._transform.TransformPoint(pos);
		}
	}

	/// <summary>
	/// Accelerates until full speed, spins a fixed time, snaps the tiles to the grid, places the
	/// winning tile, then plays the slowdown animation.
	/// </summary>
	private IEnumerator SpinAnimation()
	{
		// Spin up the machine.
		// It first accelerates to max speed, after that it spins for a fixed duration.
		float omni = 0.0f;
		float speed = 0.0f;
		float acceleration = StartUpAcceleration;
		int state = 0;

		while (state < 2)
		{
			yield return null;

			switch (state)
			{
				case 0:
					// State 0: accelerate
					speed = Mathf.MoveTowards(speed, MaxSpinSpeed, acceleration * Time.deltaTime);
					// Acceleration itself grows every frame, so spin-up shortens the longer it
					// runs.
					acceleration += StartUpAcceleration * Time.deltaTime;
					// MoveTowards clamps to the target, so the equality test is reached exactly.
					if (speed == MaxSpinSpeed)
					{
						state++;
					}
					break;
				case 1:
					// State 1: spin
					omni += Time.deltaTime;
					if (omni > MaxSpinDuration)
					{
						state++;
					}
					break;
			}

			float difference = speed * Time.deltaTime;
			foreach (KeyValuePair<MultiplayerGiftView.Reward, SlotReward> pair in this._rewards)
			{
				Vector3 pos = pair.Value.Transform.localPosition;
				pos.x -= difference;
				pair.Value.Transform.localPosition = pos;
			}
		}

		// Correct the position of the rewards now, so that we can easily check where to stop later
		float correction = this._rewards[this._chosenReward].Transform.localPosition.x % RewardDistance;
		// Also cancels any container offset, because the container is reset to zero next.
		correction -= this._containerTransform.localPosition.x;

		this._containerTransform.localPosition = Vector3.zero;

		foreach (KeyValuePair<MultiplayerGiftView.Reward, SlotReward> pair in this._rewards)
		{
			Vector3 pos = pair.Value.Transform.localPosition;
			pos.x -= correction;
			pair.Value.Transform.localPosition = pos;
		}

		// Get coordinate to switch for the wanted reward
		float rewardXPos = (this._animationMoveDistance / RewardDistance) % this._rewards.Count;
		int negative = this._rewards.Count - 3 - (int)rewardXPos;
		// Indexes past the right wrap edge are mapped back to the left slots -2 and -1, matching
		// the wrap in Update.
		if (negative == -1)
		{
			rewardXPos = -2;
		}
		else if (negative == -2)
		{
			rewardXPos = -1;
		}

		rewardXPos *= RewardDistance;

		SlotReward reward = this._rewards[this._chosenReward];
		Vector3 switchPosition = reward.Transform.localPosition;

		// Now switch reward at position to correct position
		foreach (KeyValuePair<MultiplayerGiftView.Reward, SlotReward> pair in this._rewards)
		{
			// One-pixel tolerance to find the tile already in the target slot after snapping.
			if (Math.Abs(pair.Value.Transform.localPosition.x - rewardXPos) > 1.0f)
			{
				continue;
			}

			// Switch the last position with this one
			if (pair.Value != reward)
			{
				// But only if it does not exist already exactly on the position
				pair.Value.Transform.localPosition = switchPosition;
			}

			break;
		}

		// Now move winning reward to previous position
		switchPosition.x = rewardXPos;
		// The winning tile takes the target slot; the displaced tile took its old place, so no
		// slot holds two tiles.
		reward.Transform.localPosition = switchPosition;

		// Play animation
		this._animation.Play("SlotMachineCooldown");
		// The reward event fires only after the animation finishes.
		while (this._animation.isPlaying)
		{
			yield return null;
		}

		AudioManager.Instance.Play2DSoundFx("game_end", "wheel_stop", false, false);

		// Announce event that the reward was won
		this.OnRewardWon(new RewardWonArgs(this._chosenReward));
	}

	//# Inner and Anonymous Classes

	/// <summary>
	/// Defines the method signature for all callbacks for the <see cref="RewardWonEvent"/> event.
	/// </summary>
	/// <param name="sender">The <see cref="SlotSpinner"/> which sent the event.</param>
	/// <param name="eventArgs">The event arguments for the <see cref="RewardWonEvent"/>.</param>
	public delegate void RewardWonDelegate(SlotSpinner sender, RewardWonArgs eventArgs);

	/// <summary>
	/// Used for the event <see cref="RewardWonEvent"/>.
	/// </summary>
	public class RewardWonArgs
	{
		/// <summary>
		/// The reward the user has hit.
		/// </summary>
		/// <param name="wonReward">Won reward.</param>
		public RewardWonArgs(MultiplayerGiftView.Reward wonReward)
		{
			this.WonReward = wonReward;
		}

		public MultiplayerGiftView.Reward WonReward
		{
			get;
			private set;
		}
	}
}

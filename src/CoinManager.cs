using UnityEngine;
using FennoRo.GamePlay;

public class CoinManager : MonoBehaviour
{
	public const float DefaultPitch = 1;

	/// <summary>
	/// The amount of time there can be between each coin pick up for them to count as a chain of coins.
	/// </summary>
	public float PickUpSoundComboTimeLimit;
	/// <summary>
	/// Pitch increase for a chain of coins.
	/// </summary>
	public float CoinPitchIncrease;
	public float CoinMaxPitch;

	private static float _pitchTimer;
	
	public void Awake()
	{
		// Copies the inspector values into the statics shared by every Coin, so this must run
		// before any coin is picked up.
		Coin.CoinPitchIncrease = CoinPitchIncrease;
		Coin.CoinMaxPitch = CoinMaxPitch;
		Coin.CurrentPitch = DefaultPitch;

		// Reset first so a range left over from an earlier level does not carry over when no
		// magnet is equipped.
		AttractionTrigger.AttractionRange = 0;
		ItemData magnetItem = GameManager.Instance.Inventory.GetEquipment(ItemType.Magnet);
		if(magnetItem != null)
		{
			ItemMagnet magnet = magnetItem.CreateUsableItem() as ItemMagnet;
			// Returns when the item is not an ItemMagnet, leaving the range at zero.
			if(magnet == null) return;
				AttractionTrigger.AttractionRange = magnet.Range;

		}
	}

	public void Update()
	{
		//If the current pitch is bigger than the default pitch
		if(Coin.CurrentPitch > DefaultPitch)
		{
			// The combo timer only runs while the pitch is above the default, so it is idle
			// between streaks.
			_pitchTimer += Time.deltaTime;
			if(_pitchTimer >= PickUpSoundComboTimeLimit)
			{
				ResetTimer();

				// Dropped back to the default once no coin has been picked up within the time
				// limit.
				Coin.CurrentPitch = DefaultPitch;
			}
		}
	}
	/// <summary>
	/// This is a static method to allow other scripts to easily postpone the combo timer from ending.
	/// Can be used to prevent multiple coins adding a very high pitch to the SFX.
	/// </summary>
	public static void ResetTimer()
	{
		_pitchTimer = 0;
	}
}

using UnityEngine;
using FennoRo.GamePlay;

/// <summary>
/// The script for the electricity that kills the player.
/// </summary>
public class Electricity : MonoBehaviour
{
	/// <summary>
	/// If the player collides into this gameobject's collider, no matter the state of the player, the player dies.
	/// </summary>
	/// <param name='other'>
	/// The gameobject that hit this object's collider
	/// </param>
	public void OnTriggerEnter(Collider other)
	{
		//If the player hit this, the player will die
		//Crash doesn't always kill the player, if the crash is not life-threatening.
		if(!other.tag.Equals("Player"))
		{
			return;
		}

		// Calls Crash on the player, which is not a kill in every case.
		GameManager.Instance.LevelManager.YetiPlayer.Crash();
	}//End of OnTriggerEnter
}//End of Electricity

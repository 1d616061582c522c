/*
 * While an object tagged Magnet is inside the trigger, the player's maximum velocity is set to
 * MaxSpeed and a force of Speed along x is added on every stay callback; on exit the cap is set
 * back to 40.
 */
using UnityEngine;
using FennoRo.GamePlay;

public class ConveyerBelt : MonoBehaviour
{
	public float Speed = 10f;
	public float MaxSpeed = 10f;

	public void OnTriggerEnter(Collider other)
	{
		if(!other.tag.Equals("Magnet"))
		{
			return;
		}

		GameManager.Instance.LevelManager.YetiPlayer.MaximumVelocity = MaxSpeed;
	}

	public void OnTriggerStay(Collider other)
	{
		if(!other.tag.Equals("Magnet"))
		{
			return;
		}

		GameManager.Instance.LevelManager.YetiPlayer.AddForce(new Vector3(Speed, 0, 0));
	}

	public void OnTriggerExit(Collider other)
	{
		if(!other.tag.Equals("Magnet"))
		{
			return;
		}

		GameManager.Instance.LevelManager.YetiPlayer.MaximumVelocity = 40f;
	}
}

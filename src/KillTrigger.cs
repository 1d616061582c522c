using UnityEngine;
using FennoRo.GamePlay;

public class KillTrigger : MonoBehaviour
{
	private Vector3 _hitForce;

	public void Start()
	{
		//Move the falling player into the open air
		_hitForce = new Vector3(-15, -40, 0);
	}

	public void OnTriggerStay(Collider other)
	{
		if(other.tag != "Player")
		{
			return;
		}

		//Trigger the player's crash animation
		GameManager.Instance.LevelManager.YetiPlayer.Crash();

		//Let the player fly away
		GameManager.Instance.LevelManager.YetiPlayer.AddForce(_hitForce);
	}
}

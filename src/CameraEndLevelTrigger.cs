using UnityEngine;
using FennoRo.GamePlay;

/// <summary>
/// Trigger volume that directs the game camera to move towards the end point position of the end level sequence.
/// </summary>
[RequireComponent(typeof(Collider))]
public class CameraEndLevelTrigger : MonoBehaviour {
	public void OnTriggerEnter(Collider other)
	{
		if (!other.tag.Equals("Player"))
		{
			return;
		}

        GameManager.Instance.LevelManager.GameCamera.MoveTowardsEndPoint(transform.position);
        // Disabling the collider makes the end sequence start only once.
        collider.enabled = false;
	}
}

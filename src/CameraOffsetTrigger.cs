/*
 * When the player enters, the game camera eases to Offset; when they leave, it eases back to its
 * original offset unless RevertOffsetOnExit is false.
 */
using UnityEngine;
using FennoRo.GamePlay;

/// <summary>
/// Trigger volume that sets the game cameras offset to a specified offset.
/// </summary>
[RequireComponent(typeof(Collider))]
public class CameraOffsetTrigger : MonoBehaviour {

    public Vector3 Offset = Vector3.zero;

    public float MoveDuration = 2f;

    public bool RevertOffsetOnExit = true;

 	public void OnTriggerEnter(Collider other)
	{
        if (other.tag.Equals("Player"))
		{
            // GameCamera adds speed times deltaTime to its lerp amount each frame, so a
            // MoveDuration of 2 gives 0.5 per second and finishes in two seconds.
            GameManager.Instance.LevelManager.GameCamera.SetOffset(Offset, 1/MoveDuration);
		}
	}

	public void OnTriggerExit(Collider other)
	{
        if (!RevertOffsetOnExit)
        {return;}

        if (other.tag.Equals("Player"))
		{
            GameManager.Instance.LevelManager.GameCamera.ResetOffset(1/MoveDuration);
		}
	}
}

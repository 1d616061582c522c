using UnityEngine;
using FennoRo.GamePlay;

/// <summary>
/// Trigger volume that starts or ends camera shaking with a specified intensity.
/// </summary>
[RequireComponent(typeof(Collider))]
public class CameraShakeTrigger : MonoBehaviour {

    public float Intensity = .05f;

    public void OnTriggerEnter(Collider other)
    {
        if (other.tag.Equals("Player"))
        {
            // Enter and exit both toggle, so a shake already running when the player enters is
            // stopped, and the exit turns it back on.
            GameManager.Instance.LevelManager.GameCamera.ToggleCameraShake(Intensity);
        }
    }

    public void OnTriggerExit(Collider other)
    {
        if (other.tag.Equals("Player"))
        {
            GameManager.Instance.LevelManager.GameCamera.ToggleCameraShake(Intensity);
        }
    }
}

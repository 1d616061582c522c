using UnityEngine;
using FennoRo.GamePlay;


/// <summary>
/// Trigger volume that sets the game cameras position to the specified position.
/// </summary>
[RequireComponent(typeof(Collider))]
public class CameraTargetTrigger : MonoBehaviour {

    public Vector3 CameraPosition = Vector3.zero;
    public float MoveDuration = 2f;

    public void OnTriggerEnter(Collider other)
    {
        if(other.tag.Equals("Player"))
        {

            // MoveDuration is passed straight as a per-second speed, unlike CameraOffsetTrigger,
            // which passes 1/MoveDuration.
            GameManager.Instance.LevelManager.GameCamera.OverridePosition(CameraPosition, MoveDuration);
        }
    }

    public void OnTriggerExit(Collider other)
    {
        if(other.tag.Equals("Player"))
        {
            // The camera lerps from where it is back to its follow position.
            GameManager.Instance.LevelManager.GameCamera.RemoveOveriddenPosition(MoveDuration);
        }
    }

}

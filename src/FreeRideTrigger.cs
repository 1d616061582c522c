using UnityEngine;
using FennoRo.GamePlay;
/// <summary>
/// Placed on a free ride piece to inform the free ride manager that the end
/// of the piece was reached or rewound.
/// </summary>
public class FreeRideTrigger : MonoBehaviour
{
    /// <summary>
    /// The start position (in world space) of the piece.
    /// </summary>
	public Transform StartPosition;

    /// <summary>
    /// The end position (in world space) of the piece.
    /// </summary>
    public Transform EndPosition;

    /// <summary>
    /// Set on the first entry and cleared on the next, so entries alternate between forward and
    /// rewound.
    /// </summary>
    protected bool IsTriggered;

    public void Awake()
    {
        if (StartPosition == null)
        {
            Debug.LogError("Error in EndlessTrigger: start position net set in the inspector.", gameObject);
        }

        if (EndPosition == null)
        {
            Debug.LogError("Error in EndlessTrigger: end position net set in the inspector.", gameObject);
        }
    }

    /// <summary>
    /// Makes sure that the trigger is only triggered for the right collider.
    /// </summary>
    public virtual void OnTriggerEnter(Collider other)
    {
        // Ignores the collider named "EndlessTrigger", which the speed trigger uses, so the two
        // trigger kinds fire on different colliders.
        if (other.name == "EndlessTrigger")
        {
            return;
        }

        var freeride = GameManager.Instance.LevelManager as FreeRideManager;


        // The next entry after a forward trigger counts as rewinding back over the end, undoing
        // the cap toggle without streaming pieces.
        if (IsTriggered)
        {
            if (freeride != null)
            {
                freeride.EndPositionRewinded();
            }

            IsTriggered = false;
            return;
        }

        IsTriggered = true;

        if (freeride != null)
        {
            freeride.EndPositionReached();
        }
    }
}

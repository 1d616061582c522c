using UnityEngine;
using FennoRo.GamePlay;

/// <summary>
/// Placed on a free ride speed piece to toggle the speed cap of the free ride manager.
/// </summary>
public class FreeRideSpeedTrigger : FreeRideTrigger
{
    /// <summary>
    /// Makes sure that the trigger is only triggered for the right collider.
    /// </summary>
    public override void OnTriggerEnter(Collider other)
    {
        // Unlike its base class, this reacts only to the collider named "EndlessTrigger" and
        // changes only the speed cap, not the pieces.
        if (other.name != "EndlessTrigger")
        {
            return;
        }

        var freeride = GameManager.Instance.LevelManager as FreeRideManager;


        // A second pass through the same trigger is taken as a rewind over it, which undoes the
        // cap toggle.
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
            freeride.EndSpeedPositionReached();
        }
    }
}

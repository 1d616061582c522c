using UnityEngine;
using System.Collections;
using FennoRo.GamePlay;


/// <summary>
/// Yeti start: defines the initial root position.
/// Yeti end: ends the level.
/// Yeti middle: defines a saving point where the rider, when it returns, is reset to this position.
/// </summary>
[RequireComponent(typeof(Collider))]
public class Checkpoint : MonoBehaviour
{

    public enum CheckpointType
    {
        Start,
        Mid,
        End
    }

    public enum Direction
    {
        Left,
        Right,
        None
    }

    private Animation _animation;

    public CheckpointType Type = CheckpointType.Mid;
    public Direction ActivateDirection = Direction.None;

    public delegate void CheckpointTriggeredEventHandler(Checkpoint checkpoint, CheckpointTriggeredEventArgs eventArgs);
    public event CheckpointTriggeredEventHandler CheckPointTriggeredEvent;

    /// <summary>
    /// On CheckPointTriggeredHandler.
    /// </summary>
    /// <param name="eventargs"></param>
    private void OnCheckPointTriggeredEvent(CheckpointTriggeredEventArgs eventargs)
    {
        // Check if OnCheckPointTriggeredHandler is handled by another class 
        // then pass the members of this class to CheckPointTriggeredEventArgs that
        // will handle the event
        CheckpointTriggeredEventHandler handler = CheckPointTriggeredEvent;
        if (handler != null)
        {
            handler(this, eventargs);
        }
    }

    #region Mono Methods
    /// <summary>
    /// Warn if the collider is not set to a trigger.
    /// </summary>
    public void Start()
    {
        if (!collider.isTrigger)
        {
            Debug.LogWarning("Warning in Checkpoint: collider is not a trigger, setting collider to trigger.", gameObject);
            collider.isTrigger = true;
        }

        _animation = transform.GetComponentInChildren<Animation>();
    }
    #endregion


    /// <summary>
    /// Called when another GameObject enters the specified collider trigger from this
    /// object.
    /// </summary>
    /// <param name="other">Reference of the entering object's collider</param>
    public void OnTriggerEnter(Collider other)
    {
        if (!other.tag.Equals("Player"))
        {
            return;
        }

        // A crashing player does not activate checkpoints.
        if (GameManager.Instance.LevelManager.YetiPlayer.IsCrashing)
        {
            return;
        }

        switch (ActivateDirection)
        {
            case Direction.Left:
                // A Left checkpoint ignores the player moving right; zero speed passes either way.
                if (GameManager.Instance.LevelManager.YetiPlayer.MainRigidbody.velocity.x > 0)
                    return;
                break;
            case Direction.Right:
                if (GameManager.Instance.LevelManager.YetiPlayer.MainRigidbody.velocity.x < 0)
                    return;
                break;
        }
        if (_animation != null)
        {
            _animation.Play();
        }

        // Disabled so the checkpoint fires only once.
        collider.enabled = false;
        StartCoroutine(TriggerEventAfterPhysics());
    }

    // Trigger event after physics have been calculated this frame to assure
    // position, rotation and velocity are correct when calling the snapshot.
    private IEnumerator TriggerEventAfterPhysics()
    {
        // Waits until the end of the frame so the physics state has settled before listeners take
        // a snapshot.
        yield return new WaitForEndOfFrame();
        OnCheckPointTriggeredEvent(new CheckpointTriggeredEventArgs());
        yield break;
    }

}

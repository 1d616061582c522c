using System;
using UnityEngine;
using FennoRo.GamePlay;

/* Architecture Notes
 * This script is attached to a GameObject whose trigger is associated with an action caused by player collision.
 * This script attemps to generalize an enable/disable behavior in rewindable saves.
 * 
 * It relies on the knowledge that the player will not enter/exit the gameobject's box
 * collider in the same saved frame, and also that the state of enabledness of the target 
 * collider changes discretely with respect to saved frames.
 * 
 */
[RequireComponent(typeof(Collider))]
public class EnableDisableTargetCollider : MonoBehaviour, IRewindable 
{
	/// <summary>
	/// TargetCollider flips away from its initial enabled state the first time the player enters
	/// this trigger.
	/// </summary>
	public Collider TargetCollider;
	public YetiPlayer YetiPlayer;
	
	// The collider this is attached to
	private Collider _collider;
	// whether or not this trigger has been activated
    private bool _isTriggered;
	// initial enabled state of the TargetCollider, cached and used for reset in rewinds
    private bool _initialTargetState;

    // Flags for logging or recording
    public bool LoggingEnabled { get; private set; }
    public bool WillRecordContinuously { get; private set; }
	
    // Only do operations that are constant, as this is only called once at the beginning of the game's operation
    public void Start()
    {
        WillRecordContinuously = false;
		// Caches this object's collider, which RequireComponent guarantees exists.
		_collider = collider;

		if (TargetCollider == null)
			{ Debug.LogError("EnableDisableTargetCollider: ColliderToEnable is not set in the Inspector on " + gameObject); }
		else
		{
			_initialTargetState = TargetCollider.enabled;
		}
		
		if (YetiPlayer == null)
			{ Debug.LogError("EnableDisableTargetCollider: YetiPlayer is not set in the Inspector on " + gameObject); }
		
		// This is a singleton-based association, so this is a reasonable design pattern.
        GameManager.Instance.LevelManager.PlayerDataRecorder.AddToRecorder(this);
    }
    
	// Common, multi-purpose collider event handler.  We couple the behavior to the event of a player
	// entering the trigger.  This is all the logic needed to support this particular responsibility.
	public void OnTriggerEnter(Collider other)
	{
		// Fires once per pass; the trigger collider is also disabled below until a rewind resets
		// it.
		if (_isTriggered)
            { return; }
		
		if (!other.tag.Equals("Player"))
            { return; }
				
		_isTriggered = true;
		// The snapshot is taken before the state changes so the recorder logs this frame as the
		// switch point.
		GameManager.Instance.LevelManager.PlayerDataRecorder.TakeSnapshot(this);
		// Relative to the initial state, so a collider that starts enabled is disabled here and
		// one that starts disabled is enabled.
		TargetCollider.enabled = !_initialTargetState;
		_collider.enabled = false;
	}
	
	// No relevant state to this trigger.  The trigger is either active or not, but this is derived conditionally by the
	// player's frame in time relative to this trigger's collider.  No snapshot is necessary.
	public ObjectSnapshot TakeSnapshot()
	{
		return new ObjectSnapshot(0);
	}
	
	// Restores the collider's initial state based on the direction we are seeking.
	// The convention established here is that there are only two states of any trigger.  The trigger is one of the following:
	//    (1) it has a child collider enabled and is not enabled
    //    (2) it has a child collider disabled and this trigger is enabled
	public void SetSnapshot(ObjectSnapshot snapshot)
	{
		// Forward replay re-applies the triggered state. Any other restore returns to the initial
		// untriggered state.
		if (GameManager.Instance.LevelManager.PlayerDataRecorder.IsRewindingForward)
		{
			// We are moving from one or more rewound frames to a specific snapshot's frame.  This is forward rewinding.
			TargetCollider.enabled = !_initialTargetState;
			_isTriggered = true;
			_collider.enabled = false;
		} else
		{
			// We are resetting from one or more rewound frames to vanilla gameplay.
			TargetCollider.enabled = _initialTargetState;
			_isTriggered = false;
			_collider.enabled = true;
		}
	}
	
    public void RewindStarted()
    {
    }

    public void RewindEnded()
    {
    }
}

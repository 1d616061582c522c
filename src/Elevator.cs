/*
 * Moves a platform along a spline once the player enters its trigger, with the position on the
 * spline kept as a fraction from 0 to 1. Movement chooses what happens at the ends: stop at the
 * far end, go back and stop at the start, or go back and forth without stopping. Untrigger can
 * reverse the direction when the player leaves. State changes are snapshotted to the level
 * recorder, and FixedUpdate does nothing during a rewind so that restored snapshots are not
 * overwritten.
 */
using UnityEngine;
using System;
using FennoRo.GamePlay;

//This is for the inspector so we can see its value change in the editor.
[ExecuteInEditMode]
public class Elevator : MonoBehaviour, IRewindable
{
	#region Variables
	public bool LoggingEnabled { get; private set; }
	public bool WillRecordContinuously { get; private set; }

	public MovementBehaviour Movement;
	public UntriggerBehaviour Untrigger;
	public GameObject Platform;
	public RageSpline Spline;

	public float Speed;

	private Transform _platformTransform;
	private ElevatorState _state;
	/// <summary>
	/// A fraction of the spline's length, clamped to 0 to 1 in FixedUpdate; it starts at 0, so
	/// Start places the platform at the beginning of the spline.
	/// </summary>
	private float _splinePos;
	private bool _isTriggered;
	private bool _isRewinding;
	#endregion

	#region Unity Interface
	public void Start()
	{
		WillRecordContinuously = false;
		GameManager.Instance.LevelManager.PlayerDataRecorder.AddToRecorder(this);
		
		if(Platform == null)
		{
			Debug.LogError("Error in Elevator: Platform not set in the inspector.", gameObject);
			return;
		}
		
		_platformTransform = Platform.transform;
		
		//Set platform to starting position
		_platformTransform.position = Spline.GetPositionWorldSpace(_splinePos);
	}
	
	public void FixedUpdate()
	{
		if(_isRewinding)
		{
			return;
		}
		
		if(_state == ElevatorState.Disabled)
		{
			LoggingEnabled = false;
			return;
		}
		
		//Move object
		switch(_state)
		{
		case ElevatorState.Forward:
			// Speed is divided by the spline length, so it acts as a distance per physics step.
			// For example, Speed 0.5 on a spline of length 50 advances 0.01 per step and reaches
			// the end in 100 steps.
			_splinePos += Speed / Spline.GetLength();
			break;
		case ElevatorState.Backward:
			_splinePos -= Speed / Spline.GetLength();
			break;
		}
		
		//Apply new state
		if(_splinePos > 1)
		{
			_splinePos = 1;
			
			// At the far end, ForwardAndStop disables the elevator and the other two modes turn
			// back.
			_state = Movement == MovementBehaviour.ForwardAndStop ? ElevatorState.Disabled : ElevatorState.Backward;
		}
		else if(_splinePos < 0)
		{
			_splinePos = 0;
			
			// At the start, only NonStop goes forward again; ForwardAndStop and ForwardAndBack
			// disable the elevator.
			_state = Movement == MovementBehaviour.NonStop ? ElevatorState.Forward : ElevatorState.Disabled;
		}
		
		//Actually use the state
		_platformTransform.position = Spline.GetPositionWorldSpace(_splinePos);
	}
	
	public void OnTriggerEnter(Collider other)
	{
		if(!other.tag.Equals("Player"))
		{
			return;
		}
		
		// A second enter while still triggered is ignored, so only one snapshot is taken per
		// visit.
		if(_isTriggered)
		{
			return;
		}

		GameManager.Instance.LevelManager.PlayerDataRecorder.TakeSnapshot(this);
		LoggingEnabled = true;

		_isTriggered = true;
		_state = ElevatorState.Forward;
	}
	
	public void OnTriggerExit(Collider other)
	{
		if(!other.tag.Equals("Player"))
		{
			return;
		}
		
		if(!_isTriggered)
		{
			return;
		}
		
		_isTriggered = false;

		if(Untrigger == UntriggerBehaviour.Reverse)
		{
			// This flips Forward and Backward; a Disabled state is not Forward, so it becomes
			// Forward and the platform starts moving again.
			_state = _state == ElevatorState.Forward ? ElevatorState.Backward : ElevatorState.Forward;
		}
	}
	#endregion

	#region IRewindable Implementation
	public ObjectSnapshot TakeSnapshot()
	{
		// The spline position is stored in the ZRotation slot, and SetSnapshot reads it back from
		// the z Euler angle of the restored rotation.
		ObjectSnapshot snapshot = new ObjectSnapshot(2) {Transform = _platformTransform, ZRotation = _splinePos};
		snapshot.Extra.Add(_state);
		snapshot.Extra.Add(_isTriggered);
		return snapshot;
	}
	
	public void SetSnapshot(ObjectSnapshot snapshot)
	{
		try
		{
			Vector3 position;
			if(snapshot.Get3DPosition(out position))
			{
				//Don't want to set the z because that would break the y position
				position.z = _platformTransform.position.z;
				_platformTransform.position = position;
			}
			
			Quaternion rotation;
			if(snapshot.Get3DRotation(out rotation))
			{
				_splinePos = rotation.eulerAngles.z;
			}
			
			_state = (ElevatorState)(int)snapshot.Extra[0];
			_isTriggered = (bool)snapshot.Extra[1];
		}
		catch(Exception)
		{
			Debug.LogError("Error in Elevator: cannot cast one of the extra variables to destination type in SetSnapshot.", gameObject);
		}
	}
	
	public void RewindStarted()
	{
		_isRewinding = true;
	}
	
	public void RewindEnded()
	{
		_isRewinding = false;
	}
	#endregion
	#region ElevatorTypes
	private enum ElevatorState
	{
		Disabled,
		Forward,
		Backward
	}
	
	public enum MovementBehaviour
	{
		ForwardAndStop,
		ForwardAndBack,
		NonStop
	}

	public enum UntriggerBehaviour
	{
		DoNothing,
		Reverse
	}
	#endregion
}

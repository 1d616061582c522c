/*
 * A fireball that sits hidden and kinematic under a FireBallTrigger parent until Activate pushes
 * it with a force. On any collision it disappears and plays an explosion; if it hit the player, it
 * also crashes the player and knocks them away. IsActive ties the renderer, collider, logging and
 * physics together, so one assignment switches the ball on or off. It takes recorder snapshots at
 * activation, reset and collision, freezes its body during a rewind, and afterwards restores the
 * velocity saved from the last applied snapshot.
 */
using UnityEngine;
using System;
using FennoRo.GamePlay;

/// <summary>
/// Fire ball that can either hit you or crumble the ground (parent/brother).
/// </summary>
[RequireComponent(typeof(Collider), typeof(Rigidbody))]
public class FireBall : MonoBehaviour, IRewindable
{
	/// <summary>
	/// Set on collision and cleared by Reset; while it is set, Activate does nothing, so the ball
	/// fires only once per reset.
	/// </summary>
	private bool _destroyed;

	private Transform _transform;
	private Collider _collider;
	private Rigidbody _rigidbody;
	private MeshRenderer _renderer;
	private FireBallTrigger _parent;
	private YetiPlayer _yetiPlayer;
	private Vector3 _loggedVelocity;
	private Vector3 _originalPosition;
	private Quaternion _originalRotation;
	private ParticleSystem _explosionEmitter;

	public bool LoggingEnabled { get; private set; }
	public bool WillRecordContinuously { get; private set; }

	/// <summary>
	/// The getter reads the renderer's enabled flag; the setter makes the rigidbody kinematic while
	/// inactive, so the hidden ball hangs still.
	/// </summary>
	public bool IsActive
	{
		get { return _renderer.enabled; }
		private set
		{
			_renderer.enabled = value;
			_collider.enabled = value;
			LoggingEnabled = value;
			_rigidbody.isKinematic = !value;
		}
	}

	#region Unity Interface
	public void Awake()
	{
		WillRecordContinuously = false;

		_transform = transform;
		// Captured in Awake, before physics has moved the ball, so Reset can put it back at its
		// starting pose.
		_originalPosition = _transform.position;
		_originalRotation = _transform.rotation;

		_collider = GetComponent<Collider>();
		if(_collider == null)
		{
			Debug.LogError("Error in FireBall: no Collider component attached.");
		}

		_rigidbody = GetComponent<Rigidbody>();
		if(_rigidbody == null)
		{
			Debug.LogError("Error in FireBall: no Rigidbody component attached.");
		}
		else
		{
			_rigidbody.isKinematic = true;
		}

		_renderer = GetComponentInChildren<MeshRenderer>();
		if(_renderer == null)
		{
			Debug.LogError("Error in FireBall: no child object found with the renderer component attached.");
		}

		_parent = transform.parent.GetComponent<FireBallTrigger>();
		if(_parent == null)
		{
			Debug.LogError("Error in FireBall: parent object doesn't have the FireBall script attached.");
		}
		else
		{
			// The parent's emitter is cloned at the ball's position and parented to the ball, then
			// stopped so that it only plays on an explosion.
			_explosionEmitter = (ParticleSystem)Instantiate(_parent.ExplosionEmitter, _transform.position, _transform.rotation);
			if(_parent == null)
			{
				Debug.LogError("Error in FireBall: ExplosionEmitter value in parent object's FireBallWrapper script is null.");
			}
			else
			{
				_explosionEmitter.transform.parent = _transform;
				_explosionEmitter.Stop(true);
			}
		}

		// The ball starts hidden and kinematic until the trigger activates it.
		IsActive = false;
	}

	public void Start()
	{
		_yetiPlayer = GameManager.Instance.LevelManager.YetiPlayer;
		GameManager.Instance.LevelManager.PlayerDataRecorder.AddToRecorder(this);
	}
	#endregion

	public void Activate(Vector2 startForce)
	{
		if(_yetiPlayer.IsCrashing)
		{
			return;
		}
		if(_destroyed)
		{
			return;
		}

		//Set new starting position
		GameManager.Instance.LevelManager.PlayerDataRecorder.TakeSnapshot(this);

		//Set values
		IsActive = true;
		_rigidbody.AddForce(startForce);
	}

	public void Reset()
	{
		IsActive = false;
		_destroyed = false;

		_transform.position = _originalPosition;
		_transform.rotation = _originalRotation;
		GameManager.Instance.LevelManager.PlayerDataRecorder.TakeSnapshot(this);
	}

	public void OnCollisionEnter(Collision col)
	{
		IsActive = false;
		_destroyed = true;
		if(col.collider.tag.Equals("Player"))
		{
			_yetiPlayer.Crash();
			// The unit direction from the ball to the player is scaled by the parent's
			// ExplosionForce and applied as an impulse.
			Vector3 direction = Vector3.Normalize(_yetiPlayer.Transform.position - _transform.position);

			_yetiPlayer.MainRigidbody.AddForce(direction * _parent.ExplosionForce, ForceMode.Impulse);
		}

		//Emit explosion particles
		_explosionEmitter.Play(true);

		//Update snapshot
		GameManager.Instance.LevelManager.PlayerDataRecorder.TakeSnapshot(this);
	}

	#region IRewindable Implementation
	public ObjectSnapshot TakeSnapshot()
	{
		ObjectSnapshot snapshot = new ObjectSnapshot(2) { Transform = _transform };
		snapshot.AddRigidbody(_rigidbody);
		snapshot.Extra.Add(IsActive);
		snapshot.Extra.Add(_destroyed);

		return snapshot;
	}

	public void SetSnapshot(ObjectSnapshot snapshot)
	{
		try
		{
			Vector3 position;
			if(snapshot.Get3DPosition(out position))
			{
				_transform.position = position;
			}

			Quaternion rotation;
			if(snapshot.Get3DRotation(out rotation))
			{
				_transform.rotation = rotation;
			}

			// Only the x and y linear velocity and the first angular velocity are kept. They are
			// applied in RewindEnded rather than here, because the body stays kinematic during a
			// rewind.
			_loggedVelocity.x = snapshot.Velocities[0].x;
			_loggedVelocity.y = snapshot.Velocities[0].y;
			_loggedVelocity.z = snapshot.AngularVelocities[0];

			IsActive = (bool)snapshot.Extra[0];
			_destroyed = (bool)snapshot.Extra[1];

			_rigidbody.isKinematic = true;
		}
		catch(Exception)
		{
			Debug.LogError("Error in FireBall: wrong type of snapshot set.");
		}
	}

	public void RewindStarted()
	{
		// Disabling the parent's trigger keeps the player's enters and exits during a rewind from
		// activating or resetting the ball.
		_parent.Collider.enabled = false;
		_rigidbody.isKinematic = true;
	}

	public void RewindEnded()
	{
		_parent.Collider.enabled = true;
		_rigidbody.isKinematic = !IsActive;
		
		if(!IsActive)
		{
			return;
		}

		_rigidbody.velocity = new Vector3(_loggedVelocity.x, _loggedVelocity.y);
		_rigidbody.angularVelocity = new Vector3(0, 0, _loggedVelocity.z);
	}
	#endregion
}

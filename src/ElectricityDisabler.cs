/*
 * A switch that turns off an electricity trap when the player enters it. The trap's colour becomes
 * green and its collider is disabled, so it no longer triggers. Before the change, a snapshot is
 * handed to the level recorder, and SetSnapshot restores the trap's collider state and colour from
 * it. During a rewind, the player leaving the switch re-arms it so it can fire again.
 */
using UnityEngine;
using System;
using FennoRo.GamePlay;

/// <summary>
/// Electricity disabler.
/// </summary>
public class ElectricityDisabler : MonoBehaviour, IRewindable
{
	#region IRewindable Interface
	public bool LoggingEnabled { get; private set; }
	public bool WillRecordContinuously { get; private set; }

	/// <summary>
	/// The electricity trap that gets disabled when the player touches this switch.
	/// </summary>
	public GameObject ElectricityTrap;
	#endregion

	private bool _electrictyEnabled;
	private bool _isRewinding;

	public void Awake()
	{
	}//End of Awake

	public void Start()
	{
		if(ElectricityTrap == null)
		{
			Debug.LogError("Error in ElectricityDisabler: ElectrictyTrap not set in the inspector!");
		}
		WillRecordContinuously = false;
		_electrictyEnabled = true;

		GameManager.Instance.LevelManager.PlayerDataRecorder.AddToRecorder(this);
	}//End of Start

	public void OnTriggerEnter(Collider other)
	{
		// Once the switch has fired, it ignores further entries until a rewind re-arms it.
		if(!_electrictyEnabled)
		{
			return;
		}

		if(!other.tag.Equals("Player"))
		{
			return;
		}

		// The snapshot is taken while _electrictyEnabled is still true and the trap still has its
		// old colour.
		GameManager.Instance.LevelManager.PlayerDataRecorder.TakeSnapshot(this);
		LoggingEnabled = true;

		ElectricityTrap.renderer.material.SetColor("_Color", Color.green);
		ElectricityTrap.collider.enabled = false;

		_electrictyEnabled = false;
		LoggingEnabled = false;
	}//End of OnTriggerEnter

	public void OnTriggerExit(Collider other)
	{
		if(_electrictyEnabled)
		{
			return;
		}

		if(!other.tag.Equals("Player"))
		{
			return;
		}

		if(_isRewinding)
		{
			GameManager.Instance.LevelManager.PlayerDataRecorder.TakeSnapshot(this);
			LoggingEnabled = true;

			_electrictyEnabled = true;
			LoggingEnabled = false;
		}
	}//End of OnTriggerExit

	#region IRewindable Implementation
	public ObjectSnapshot TakeSnapshot()
	{
		// The order is fixed: the enabled flag first and the trap colour second, matching the
		// indices cast in SetSnapshot.
		return new ObjectSnapshot(2) { Extra =
			{
				_electrictyEnabled,
				ElectricityTrap.renderer.material.GetColor("_Color")
			}
		};
	}

	public void SetSnapshot(ObjectSnapshot snapshot)
	{
		ElectricityTrap.collider.enabled = (bool)snapshot.Extra[0];
		ElectricityTrap.renderer.material.SetColor("_Color", (Color)snapshot.Extra[1]);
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
}//End of ElectrictyDisabler

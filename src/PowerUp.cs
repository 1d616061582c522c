/*
 * Base for pickups registered with the rewind recorder. A trigger touched by a child of a
 * YetiPlayer calls Activate, which snapshots the uncollected state, marks the pickup collected and
 * raises PickedUpEvent. Collected pickups disable their collider and child objects, and snapshots
 * restore that flag.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using FennoRo.GamePlay;

[RequireComponent (typeof (Collider))]
public abstract class PowerUp : MonoBehaviour, IRewindable {

	#region eventhandling
	public delegate void PickedUpEventHandler(PowerUp powerUp, PickedUpEventArgs eventArgs);
	public event PickedUpEventHandler PickedUpEvent;

	private void OnPickedUpEvent (PickedUpEventArgs eventArgs) {
		PickedUpEventHandler pickedUpEvent = PickedUpEvent;
		if (pickedUpEvent != null)
			pickedUpEvent (this, eventArgs);
	}
	#endregion

	#region fields
	private readonly List<GameObject> _children = new List<GameObject> ();

	private bool _isCollected;
	#endregion

	#region properties
	public bool IsCollected {
		get { return _isCollected; }
		// Setting the same value returns early. Children are cached in Start, so a change made
		// before Start leaves them untouched.
		set {
			if (value == _isCollected)
				return;

			_isCollected = value;
			collider.enabled = !_isCollected;
			foreach (GameObject child in _children) {
				child.SetActive (!_isCollected);
			}
		}
	}

	protected YetiPlayer Yeti { get; private set; }
	public bool LoggingEnabled { get; protected set; }
	public bool WillRecordContinuously { get; private set; }
	#endregion

	public virtual void Start () {
		WillRecordContinuously = false;

		GameManager.Instance.LevelManager.PlayerDataRecorder.AddToRecorder (this);

		//set children
		Transform tf = transform;
		for (int i = 0; i < tf.childCount; i++) {
			_children.Add (tf.GetChild (i).gameObject);
		}
	}

	//update callbacks
	public void OnTriggerEnter (Collider other) {
		if (IsCollected)
			return;
		
		// The collider must sit on a child of the player object, because the YetiPlayer is looked
		// up on its parent.
		if (other.transform.parent == null)
			return;
		Yeti = other.transform.parent.GetComponent<YetiPlayer> ();
		if (Yeti == null)
			return;
		if (Yeti.IsCrashing)
			return;
			
		Activate();
	}

	//rewind callbacks
	public virtual ObjectSnapshot TakeSnapshot () {
		ObjectSnapshot snapshot = new ObjectSnapshot(1);

		//extra
		snapshot.Extra.Add (IsCollected);

		return snapshot;
	}

	public virtual void SetSnapshot (ObjectSnapshot snapshot) {
		try {
			IsCollected = (bool) snapshot.Extra [0];
		} catch (Exception) {
			Debug.LogError ("Error in ActivePowerUp: could not set snapshot, some data is not correct.");
		}
	}

	public virtual void RewindStarted() {}
	public virtual void RewindEnded() {}

	public virtual void PreCache () {}
	
	protected virtual void Activate () {
		// The snapshot comes first, so rewinding to it returns the pickup uncollected.
		GameManager.Instance.LevelManager.PlayerDataRecorder.TakeSnapshot (this);
		IsCollected = true;
		OnPickedUpEvent (new PickedUpEventArgs ());
	}
}

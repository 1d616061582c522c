/*
 * Handles hits to the yeti's head collider. Contact with the world collision or world elements
 * layers uses up the player's protection or crashes the player, and a ground-tagged hit with an
 * impact of at least 8 also pins the head. Pinning stops the player's bodies other than the
 * snowboard, makes the listed bodies and the parent body kinematic and gravity-free, snaps the
 * player to z 2, and raises HeadStuckEvent. Rewind start and end events from the level recorder
 * toggle a flag. While it is set, velocity clearing, the sideways shift and unfreezing are
 * skipped.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using FennoRo.GamePlay;

[RequireComponent(typeof(Collider))]
public class YetiHeadCrash : MonoBehaviour
{
	public delegate void HeadStuckDelegate(YetiHeadCrash sender, HeadStuckArgs eventArgs);
	public event HeadStuckDelegate HeadStuckEvent;
	public List<Rigidbody> GameObjectsToFreeze;

	private bool _isrewinding;
	private bool _isHeadStuck;
	private float _landingImpact;
	private Transform _transform;
	
	public bool IsHeadStuck
	{
		get
		{
			return _isHeadStuck;
		}
	}

	private void OnHeadStuck(HeadStuckArgs eventArgs)
	{
		HeadStuckDelegate handler = HeadStuckEvent;
		if (handler != null)
		{
			handler(this, eventArgs);
		}
	}
	
	public void Start()
	{
		_transform = transform;
		// Without a level manager no rewind callbacks are hooked, so _isrewinding stays false.
		if (GameManager.Instance.LevelManager == null)
		{
			return;
		}
		GameManager.Instance.LevelManager.PlayerDataRecorder.RewindStarted += CheckOnRewindStarted;
		GameManager.Instance.LevelManager.PlayerDataRecorder.RewindEnded += CheckOnRewindEnded;
	}

	public void OnCollisionEnter(Collision collision)
	{
		YetiPlayer player = GameManager.Instance.LevelManager.YetiPlayer;
		if (player.IsCrashing)
		{
			return;
		}
		
		int layer = collision.gameObject.layer;
		
		if (layer != SurfaceTrigger.LayerWorldcollision && layer != SurfaceTrigger.LayerWorldElements)
		{
			return;
		}

		if(player.HasProtection)
		{
			player.UseProtection();
			return;
		}

	// when colliding with ground use special crash
		if(collision.gameObject.tag == "Ground")
		{
			// check if collision is hard enough to get stuck
			_landingImpact = Mathf.Abs(Vector3.Dot(collision.contacts[0].normal, collision.relativeVelocity) * rigidbody.mass);
			// For example, a closing speed of 4 along the normal on a head of mass 2 gives exactly
			// 8, which is enough to stick.
			if (_landingImpact >= 8f)
			{
				HeadStuck();
			}
			player.CrashWithEffect();
		}
		else
		{
			player.Crash();
		}
	}

	public void HeadStuck()
	{
		if (!_isHeadStuck && !_isrewinding)
		{
			foreach (Rigidbody body in GameManager.Instance.LevelManager.YetiPlayer.RigidBodies)
			{
				if (body.name.Equals("Snowboard"))
				{
					continue;
				}
				body.velocity = Vector3.zero;
				body.angularVelocity = Vector3.zero;
			}
		}
		
		foreach(Rigidbody body in GameObjectsToFreeze)
		{
			if(body != null)
			{
				body.isKinematic = true;
				body.useGravity = false;
			}
		}
		_transform.parent.rigidbody.isKinematic = true;
		_transform.parent.rigidbody.useGravity = false;
		
		Vector3 position = GameManager.Instance.LevelManager.YetiPlayer.Transform.position;
		// Outside a rewind the player is also moved half a unit against the head's local right
		// axis.
		position.z = 2f;
		if (!_isrewinding)
		{
			position -= _transform.right / 2f;
		}
		GameManager.Instance.LevelManager.YetiPlayer.Transform.position = position;
		
		_isHeadStuck = true;
		OnHeadStuck(new HeadStuckArgs());
	}

	public void HeadUnStuck()
	{
		if (!_isrewinding)
		{
			foreach (Rigidbody body in GameManager.Instance.LevelManager.YetiPlayer.RigidBodies)
			{
				// Only the player's RigidBodies list is released here. Bodies frozen through
				// GameObjectsToFreeze or the parent are freed only if that list contains them.
				body.isKinematic = false;
				body.useGravity = true;
			}
		}
		
		_isHeadStuck = false;
	}
	
	private void CheckOnRewindStarted(RecordData sender, RewindEventArgs args)
	{
		_isrewinding = true;
	}
	
	private void CheckOnRewindEnded(RecordData sender, RewindEventArgs args)
	{
		_isrewinding = false;
	}

	public class HeadStuckArgs
	{
	}
}

/*
 * Drives the snowboard body under a YetiPlayer. Each physics step it raises the break force and
 * torque of both binding joints with board speed, and a broken joint crashes the player. Each
 * collision records the contact normal and computes a landing impact and score. A landing event
 * goes to static subscribers only when the board hits the world collision layer, the trick airtime
 * exceeds 1.5 seconds, and the 1.5 second timeout counted down in Update has run out. The player
 * is looked up on the parent in Start, so the board must start as a child of the player.
 */
using UnityEngine;
using System.Collections.Generic;
using FennoRo;
using FennoRo.GamePlay;

[RequireComponent(typeof(Rigidbody))]
public class YetiSnowboard : MonoBehaviour
{
	public delegate void LandingEventDelegate(YetiSnowboard sender, LandingEventArgs args);
	/// <summary>
	/// Static, so one subscription hears landings from every board, and the sender argument tells
	/// them apart.
	/// </summary>
	public static event LandingEventDelegate LandingEvent;

	public Rigidbody Rigidbody { get; private set; }
	public List<Collider> Colliders { get; private set; }

	public FixedJoint SnowboardBindingLeft;
	public FixedJoint SnowboardBindingRight;
	public float JointImpactBreakAdaption;
	public float JointTorqueBreakAdaption;
	public SurfaceTrigger NoseSurface;
	public SurfaceTrigger TailSurface;
	/// <summary>
	/// Shared by all boards; it holds the first contact normal of the latest collision handled by
	/// any board that has a player.
	/// </summary>
	public static Vector3 CollisionNormal { get; set; }
	
	public Collider PhysicMaterial;
	
	public float Friction
	{
		set
		{
			// Writes the shared material, so every collider using that physic material gets the
			// same static and dynamic friction.
			this.PhysicMaterial.sharedMaterial.staticFriction = this.PhysicMaterial.sharedMaterial.dynamicFriction = value;
		}
	}
		
	private YetiPlayer _yetiPlayer;
	private bool _isLanding;
	private float _landingAngle;
	private float _landingImpact;
	private float _landingScore;
	private float _landingImpactTimeOut;
	private float _lastAirTime = -1f;
	
	public void Awake()
	{
		Rigidbody = rigidbody;
		Colliders = new List<Collider>(GetComponentsInChildren<Collider>());
	}
	
	public void Start()
	{
		_yetiPlayer = transform.parent.GetComponent<YetiPlayer>();
	}
	
	private void OnLandingEvent(LandingEventArgs args)
	{
		var handler = LandingEvent;
		if (handler != null) handler(this, args);
	}
	
	public void FixedUpdate()
	{
		if(_yetiPlayer == null)
		{
			return;
		}
		
		if(SnowboardBindingLeft == null || SnowboardBindingRight == null)
		{
			return;
		}
		
		float velocity = Rigidbody.velocity.magnitude;
		// For example, a base of 100, equipment of 50, adaption of 2 and a speed of 10 give 170,
		// which is used for both force and torque.
		float newBreakForce = _yetiPlayer.JointBreakForce + _yetiPlayer.EquipmentBreakForce + JointImpactBreakAdaption * velocity;

		SnowboardBindingLeft.breakForce = newBreakForce;
		SnowboardBindingRight.breakForce = newBreakForce;
		
		SnowboardBindingLeft.breakTorque = newBreakForce;
		SnowboardBindingRight.breakTorque = newBreakForce;
	}

	public void Update()
	{
		if (_landingImpactTimeOut > 0)
		{
			_landingImpactTimeOut -= Time.deltaTime;
		}
	}
	
	public void OnJointBreak(float breakForce)
	{
		if(_yetiPlayer == null)
		{
			return;
		}

		_yetiPlayer.CrashWithEffect();
	}

	public void ReleaseBoard()
	{
		// Lifts the board one level out from under the player. Start is not rerun, so _yetiPlayer
		// keeps pointing at the old owner.
		this.transform.parent = this.transform.parent.parent;
		
		if(this.SnowboardBindingLeft != null)
		{
			Destroy(this.SnowboardBindingLeft);
		}
		if(this.SnowboardBindingRight != null)
		{
			Destroy(this.SnowboardBindingRight);
		}
	}

	public void OnCollisionEnter(Collision collision)
	{
		// no need to create massive amounts of garbage if no yetiplayer object exists
		if(_yetiPlayer == null)
		{
			return;
		}

		// Only the first contact is read. The impact is the closing speed along that normal times
		// board mass, and the score divides it by player speed. So 3 along the normal, a mass of 2
		// and a speed of 6 give an impact of 6 and a score of 10.
		CollisionNormal = collision.contacts[0].normal;

		// check for landing impact
		_landingImpact = Vector3.Dot(collision.contacts[0].normal, collision.relativeVelocity) * this.rigidbody.mass;
		
		// calculate score
		this._landingScore = this._landingImpact * 10.0f / _yetiPlayer.rigidbody.velocity.magnitude;
		
		// used for calculated speed
		this._lastAirTime = this._yetiPlayer.TrickManager.LastTotalAirtime;
		
		// if a new landing is detected, dispatch event and wait 1 second before dispatching new one. Only dispatch event when landing on collision layer and when air turns are recorded
		if(_landingImpactTimeOut <= 0 && collision.gameObject.layer == SurfaceTrigger.LayerWorldcollision && this._lastAirTime > 1.5f)
		{
			OnLandingEvent(new LandingEventArgs(_landingScore, this._lastAirTime));

			_landingImpactTimeOut = 1.5f;
			
			this._lastAirTime = 0;
			// Clearing the trick manager's airtime too stops the same airborne stretch from firing
			// again once the timeout ends.
			this._yetiPlayer.TrickManager.LastTotalAirtime = 0;
		}
	}
}

public class LandingEventArgs
{
	public float LandingScore { get; private set; }
	public float LastAirTime { get; private set; }

	public LandingEventArgs(float landingScore, float lastAirTime)
	{
		LandingScore = landingScore;
		LastAirTime = lastAirTime;
	}
}

using UnityEngine;

/// <summary>
/// Fire ball trigger is the parent that handles the fireball trigger area.
/// </summary>
[RequireComponent(typeof(Collider))]
public class FireBallTrigger : MonoBehaviour
{
	public Vector2 StartForce;
	public float ExplosionForce;
	public ParticleSystem ExplosionEmitter;

	public Collider Collider { get; private set; }

	private FireBall _fireBall;
	
	public void Awake()
	{
		Collider = GetComponent<Collider>();
		if(Collider == null)
			{
			Debug.LogError("Error in FireBallWrapper: no Collider component attached.");
				}
		}
	
	public void Start()
	{
		//Get the thing that actually does the logic
		_fireBall = GetComponentInChildren<FireBall>();
		if(_fireBall == null)
		{
			Debug.LogError("Error in FireBallWrapper: no child object found with the FireBall script attached.");
		}
	}

	//Activate the fire ball
	public void OnTriggerEnter(Collider other)
	{
		if(!other.tag.Equals("Player"))
		{
			return;
		}
		// An active fireball is not launched again.
		if(_fireBall.IsActive)
		{
			return;
		}

		_fireBall.Activate(StartForce);
	}

	//Reset the fire ball
	public void OnTriggerExit(Collider other)
	{
		if(!other.tag.Equals("Player"))
		{
			return;
		}
		// Reset applies only to an active fireball, so one that has already exploded stays
		// destroyed after the player leaves.
		if(!_fireBall.IsActive)
		{
			return;
		}

		_fireBall.Reset();
	}
}

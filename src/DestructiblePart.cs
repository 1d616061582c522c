/*
 * Breaks apart a group of objects once something with a Player tag collides with it. The collision
 * starts a timer: the child particle systems play once ParticleTimer has passed, and the
 * destructible objects are hidden once DestroyTimer has passed. The part registers with the
 * level's recorder, so a rewind can restore the timer, flags and visibility through TakeSnapshot
 * and SetSnapshot.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using FennoRo.GamePlay;

public class DestructiblePart : MonoBehaviour, IRewindable
{
	public bool LoggingEnabled { get; private set; }
	public bool WillRecordContinuously { get; private set; }
	
	public GameObject DestructibleObjectsObject;
	public GameObject ParticleSystemsObject;
	
	public float DestroyTimer = 1f;
	public float ParticleTimer = 0.5f;
	
	private float _timer;
	private bool _timerRunning;
	private bool _particlesPlaying;
	private readonly List<ParticleSystem> _particleSystems = new List<ParticleSystem>();
	
	public void Start()
	{
		WillRecordContinuously = false;

		GameManager.Instance.LevelManager.PlayerDataRecorder.AddToRecorder(this);
		
		//Put all the emitters into a list so we can easily directly access them.
		foreach(ParticleSystem emitter in ParticleSystemsObject.GetComponentsInChildren<ParticleSystem>())
		{
			_particleSystems.Add(emitter);
		}
		
		Reset();
	}
	
	public void Update()
	{
		if(!_timerRunning)
		{
			return;
		}
		
		_timer += Time.deltaTime;
		
		// The flag keeps the emitters from being restarted every frame. With the defaults of 0.5
		// and 1, particles start at half a second and the objects vanish at one second.
		if(!_particlesPlaying && _timer >= ParticleTimer)
		{
			//Play emitters if it hasn't been done yet
			foreach(ParticleSystem emitter in _particleSystems)
			{
				emitter.Play(true);
			}
			
			_particlesPlaying = true;
		}
		
		if(_timer >= DestroyTimer)
		{
			_timerRunning = false;
			DestructibleObjectsObject.SetActive(false);
			LoggingEnabled = false;
		}
	}
	
	public void OnCollisionEnter(Collision collision)
	{
		// Contains is used rather than Equals, so any tag that includes Player breaks the part.
		if(!collision.collider.tag.Contains("Player"))
		{
			return;
		}

		LoggingEnabled = true;
		// The snapshot is taken before _timerRunning is set, so it records the unbroken state for
		// a rewind to return to.
		GameManager.Instance.LevelManager.PlayerDataRecorder.TakeSnapshot(this);

		_timerRunning = true;
	}

	public void Reset()
	{
		_timer = 0;
		_particlesPlaying = false;
		DestructibleObjectsObject.SetActive(true);
		
		foreach(ParticleSystem emitter in _particleSystems)
		{
			emitter.Stop(true);
		}
	}
	
	public ObjectSnapshot TakeSnapshot()
	{
		// Extra holds four values in a fixed order that SetSnapshot reads back by index; changing
		// the order here means changing the casts there.
		return new ObjectSnapshot(4) { Extra =
		{
			_timer,
			_timerRunning,
			_particlesPlaying,
			DestructibleObjectsObject.activeInHierarchy
			}
		};
	}
	
	public void SetSnapshot(ObjectSnapshot snapshot)
	{
		try
		{
			_timer = (float)snapshot.Extra[0];
			_timerRunning = (bool)snapshot.Extra[1];
			_particlesPlaying = (bool)snapshot.Extra[2];
			DestructibleObjectsObject.SetActive((bool)snapshot.Extra[3]);
		}
		catch(Exception)
		{
			Debug.LogError("Error in DestructiblePart: cannot cast one of the extra variables to destination type in SetSnapshot.", gameObject);
		}
	}
	
	public void RewindStarted()
	{
	}
	
	public void RewindEnded()
	{
	}
}

/*
 * Controls the player yeti during a level. It builds the input handler and trick manager,
 * registers itself and the trick manager with the level's data recorder, and applies the equipped
 * snowboard, binding and protection items. Each physics step while playing, it turns the pose
 * input's x into relative torque with a brake and caps speed. Each frame it updates input. It then
 * either feeds board surfaces and rotation to the trick manager or, after a crash, stops recording
 * once the body has stayed near rest long enough. Crash, protection, snapshot and rewind handlers
 * keep head-stuck state, the velocity cap and logging in step with the recorder.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using FennoRo.GamePlay;

using Random = System.Random;

public class YetiPlayer : Yeti
{
	private const float MinimumMovingSpeed = 0.05f;
	private const float StopLoggingTime = 4f; 	// Time to keep logging after they player crashes, to prevent cut-off and last commands after crash

	public float StanceForce = 0.8f;
	public float MaximumVelocity = 40.0f;
	public float MinimumVelocityForTrail = 200.0f;
	public YetiLanding YetiLanding;
	public YetiHeadCrash YetiHeadCrash;
	public SnowboardEffects SnowboardEffects;
	public TrickManager TrickManager { get; private set; }
	public bool VelocityCapped { get; set; }
	public YetiInput YetiInput { get; private set; }
	public ItemProtection Protection { get; private set; }
	public bool HasProtection
	{
		// Counts as protected during the one-second use window, even after the item broke and
		// Protection was cleared.
		get { return _usingProtection || Protection != null; }
	}
	
	private float _stopLoggingTimer;
	private bool _isRewinding;
	private YetiHeadCrash _yetiHeadCrash;
	private bool _usingProtection;

	public override void OnDestroy()
	{
		// Call base
		base.OnDestroy();

		_yetiHeadCrash = null;
		
		if (YetiInput != null)
		{
			YetiInput.Dispose();
		}
	}
	
	public override void Awake()
	{
		base.Awake();

		// Created here, but initialized only at the end of the first frame by Initialize.
		YetiInput = new YetiInput(this);

		TrickManager = new TrickManager();
		VelocityCapped = true;
		
		_yetiHeadCrash = GetComponentInChildren<YetiHeadCrash>();
		if (_yetiHeadCrash == null)
		{
			Debug.LogError("Error in YetiPlayer: _yetiHeadCrash not set in the inspector.", gameObject);
		}

		AppearanceManager = GetComponent<YetiAppearanceManager>();
	}
	
	private void CheckEquipment()
	{
		ItemData it = GameManager.Instance.Inventory.GetEquipment(ItemType.Snowboard);
		if(it != null)
		{
			ItemSnowboard board = it.CreateUsableItem() as ItemSnowboard;
			AppearanceManager.SnowboardChanged(board);
			// Friction is set only when the item really is a snowboard, but the appearance change
			// runs even when board is null.
			if( board != null ) Snowboard.Friction = board.Friction;
		}
		it = GameManager.Instance.Inventory.GetEquipment(ItemType.Binding);
		if(it != null)
		{
			ItemBinding binding = it.CreateUsableItem() as ItemBinding;
			if (binding != null) EquipmentBreakForce = binding.BreakForce;
		}

		it = GameManager.Instance.Inventory.GetEquipment(ItemType.Protection);
		if( it != null )
		{
			Protection = it.CreateUsableItem() as ItemProtection;
			if( Protection != null )
			{
				AppearanceManager.ProtectionChanged(Protection);
				// Removed again in ProtectionBrokenCallback, so each broken item is detached once.
				Protection.ProtectionBrokenEvent += ProtectionBrokenCallback;
			}
		}
	}

	private void ProtectionBrokenCallback( ItemProtection sender, ProtectionBrokenArgs eventArgs )
	{
		AppearanceManager.ProtectionChanged((ItemProtection)null);
		sender.ProtectionBrokenEvent -= ProtectionBrokenCallback;
		Protection = null;
	}

	public void Start()
	{
		GameManager.Instance.LevelManager.PlayerDataRecorder.AddToRecorder(this);
		GameManager.Instance.LevelManager.PlayerDataRecorder.AddToRecorder(TrickManager);

		if (YetiLanding == null)
		{
			Debug.LogError("Error in YetiPlayer: YetiLanding not set in the inspector.", gameObject);
		}

		if (YetiHeadCrash == null)
		{
			Debug.LogError("Error in YetiPlayer: YetiHeadCrash not set in the inspector.", gameObject);
		}

		// Init equipment 
		CheckEquipment();
		
		StartCoroutine(Initialize());
	}
	
	private IEnumerator Initialize()
	{
		// Wait 1 frame before initializing (for input stuff) 
		yield return new WaitForEndOfFrame();
		
		YetiInput.Init();
	}
	
	public void FixedUpdate()
	{
		// only add torque if we are actually playing
		if (GameManager.Instance.LevelManager.LevelState != LevelManager.State.Playing)
		{
			return;
		}
		
		// if player is rewinding or crashed don't execute remaining code
		if(IsCrashing || _isRewinding)
		{
			return;
		}
		
		float poseInfoX = PoseInfo.x;

		if( poseInfoX > 0 )
		{
			// Maps input between RotationInputMin and RotationInputMax onto 0 to 1, with clamping.
			// For example, a min of 0.2, a max of 1 and an input of 0.6 give 0.5, and inputs below
			// the min give 0 as a dead zone. The else branch mirrors this, so -0.6 gives -0.5.
			poseInfoX = Mathf.InverseLerp( RotationInputMin, RotationInputMax, poseInfoX );
		}
		else
		{
			poseInfoX = -Mathf.InverseLerp( -RotationInputMin, -RotationInputMax, poseInfoX );
		}		
		
		// needed for the freeze effect
		if(Mathf.Abs(poseInfoX) > 0)
		{
			// add torque
			Vector3 torque = new Vector3(0, 0, poseInfoX * YetiInput.RotationMultiplyer);
			Vector3 brakeTorque = Vector3.zero;
			
			MainRigidbody.AddRelativeTorque(torque);
			
			if(MainRigidbody.angularVelocity.z < 0 && poseInfoX >= 0)
			{
				// Brake torque is added only when the current spin runs against the input, helping
				// to reverse direction. Input and spin in the same direction get no brake.
				brakeTorque = new Vector3(0, 0, poseInfoX * YetiInput.BrakeMultiplyer);
			}
			else if(MainRigidbody.angularVelocity.z > 0 && poseInfoX <= 0)
			{
				brakeTorque = new Vector3(0, 0, poseInfoX * YetiInput.BrakeMultiplyer);
			}
			
			// The angular drag set next uses the raw PoseInfo.x, not the mapped value: a raw 0.4
			// gives 12 and a raw 1 gives 3. The drag keeps its last value once input returns to
			// zero.
			MainRigidbody.AddRelativeTorque(brakeTorque);
			
			// add extra angular drag when rotating to prevent spinning right away, while still allowing high rotation speed when not taking part in a "trick"
			MainRigidbody.angularDrag = 18 - Mathf.Abs(PoseInfo.x * 15);
		}
		
		Vector3 vel = MainRigidbody.velocity;
		// Compares squares to avoid a square root. A speed of 50 with a cap of 40 is scaled back
		// to 40 in the same direction.
		if (VelocityCapped && vel.sqrMagnitude > MaximumVelocity * MaximumVelocity)
		{
			MainRigidbody.velocity = vel.normalized * MaximumVelocity;
		}
	}

	public void Update()
	{
		if (GameManager.Instance.LevelManager.LevelState != LevelManager.State.Playing)
		{
			return;
		}
		
		// Player input
		YetiInput.Update();
		
		// Input still updates during a rewind; only trick updates and crash logging are skipped.
		if(_isRewinding)
		{
			return;
		}
			
		// if crashed and logging is enabled, stop logging after some time 
		if(IsCrashing && LoggingEnabled)
		{
			// A squared speed under 0.05 means a speed below about 0.22. The timer grows only
			// while nearly still and resets on any movement, so recording pauses after 4 seconds
			// of continuous rest.
			if(MainRigidbody.velocity.sqrMagnitude < MinimumMovingSpeed)
			{
				_stopLoggingTimer += Time.deltaTime;
				if(_stopLoggingTimer < StopLoggingTime)
				{
					return;
				}
				
				LoggingEnabled = false;
				GameManager.Instance.LevelManager.PlayerDataRecorder.PauseRecordData();
			}
			else
			{
				_stopLoggingTimer = 0;
			}
		}
		// otherwise update trick manager
		else if(!IsCrashing)
		{
			TrickManager.UpdateTrickInfo(Snowboard.NoseSurface.Surface, Snowboard.TailSurface.Surface, Transform.rotation.eulerAngles.z, PoseInfo);
		}
	}

	/// <summary>
	/// Both Reset overloads clear tricks and restore the speed cap.
	/// </summary>
	public override void Reset(Vector3 position, Quaternion rotation)
	{
		base.Reset(position, rotation);
		
		TrickManager.Reset();
		VelocityCapped = true;
	}
	
	public override void Reset(ObjectSnapshot snapshot)
	{
		base.Reset(snapshot);
		
		TrickManager.Reset();
		VelocityCapped = true;
	}
	
	public override void Crash()
	{
		// Only the first crash ends the trick sequence and counts in statistics.
		if (IsCrashing)
		{
			return;
		}
		
		// play crash effects etc
		base.Crash();
		
		// end trick loop in trickmanager
		TrickManager.EndSequence(false);
		
		GameManager.Instance.Statistics.GetLevelInfo(GameManager.Instance.CurrentLevelName).Crashed();
	}

	public void CrashWithEffect()
	{
		// The landing effect and bail sound play only for the first crash. Later calls fall
		// through to Crash, which returns early.
		if (!IsCrashing)
		{
			YetiLanding.PlayHardLanding();
		}
		
		Crash();
	}
	
	public void UseProtection()
	{
		if(_usingProtection)
		{
			return;
		}
		if(GameManager.Instance.LevelManager.LevelState != LevelManager.State.Playing)
		{
			return;
		}
		// A call is ignored while a use is running or outside play. Combined with HasProtection,
		// repeated head hits consume protection at most once per second.
		StartCoroutine(MarkUseProtection());
	}
	
	private IEnumerator MarkUseProtection()
	{
		_usingProtection = true;
		AppearanceManager.PlayActiveProtectionParticle();
		Protection.Use();
		yield return new WaitForSeconds(1);
		_usingProtection = false;
	}

	public override ObjectSnapshot TakeSnapshot()
	{
		ObjectSnapshot snapshot = base.TakeSnapshot();
		
		// SetSnapshot reads these back at indexes 3 and 4, so they must follow exactly three base
		// entries.
		snapshot.Extra.Add(this.VelocityCapped);
		snapshot.Extra.Add(this._yetiHeadCrash.IsHeadStuck);
		
		return snapshot;
	}

	public override void SetSnapshot(ObjectSnapshot snapshot)
	{
		base.SetSnapshot(snapshot);

		// A missing or mistyped entry is logged instead of thrown, and any value set before the
		// failure stays set.
		try
		{
			VelocityCapped = (bool)snapshot.Extra[3];
			if ((bool)snapshot.Extra[4])
			{
				// During a rewind the head flag skips velocity clearing and the sideways shift, so
				// only freezing and the z snap apply.
				_yetiHeadCrash.HeadStuck();
			}
			else
			{
				_yetiHeadCrash.HeadUnStuck();
			}
		}
		catch(Exception)
		{
			Debug.LogError("Error in YetiPlayer: could not set snapshot, some data is not correct.");
		}
	}

	public override void RewindEnded()
	{
		base.RewindEnded();
		
		if(_yetiHeadCrash.IsHeadStuck)
		{
			// Applied again after the rewind to refreeze bodies and snap position. Whether
			// velocities are cleared and the shift is applied depends on the head's rewind flag at
			// this moment.
			_yetiHeadCrash.HeadStuck();
		}

		if(LastRewindedSnapshot.PoseInfo != null)
		{
			YetiInput.EnableControllInput(LastRewindedSnapshot.PoseInfo.Value);
		}
		
		this.YetiInput.FreezeControllerSystem();
		
		_isRewinding = false;
		// Logging restarts and the stop timer clears, so a crash after a rewind gets a fresh 4
		// second window.
		LoggingEnabled = true;
		_stopLoggingTimer = 0;

		GameManager.Instance.LevelManager.PlayerDataRecorder.ResumeRecordData();
		
		if(!IsCrashing)
		{
			// A rewind to a point before the crash releases any stuck head.
			this.YetiHeadCrash.HeadUnStuck();
		}
	}

	public override void RewindStarted()
	{
		base.RewindStarted();
		YetiInput.DisableControllInput();
		_isRewinding = true;
		GameManager.Instance.Statistics.GetLevelInfo(GameManager.Instance.CurrentLevelName).Rewinded();
	}

	public void UseFluxRocket()
	{
		// Spends one rocket, holds the camera at its current position, pushes the player along +x,
		// ends the trick sequence unsuccessfully and finishes the level.
		GameManager.Instance.Inventory.AvailableFluxRockets--;
		
		GameManager.Instance.LevelManager.GameCamera.OverridePosition(GameManager.Instance.LevelManager.GameCamera.transform.position, 1);
		
		// apply amaizing velocity to player
		AddForce(new Vector3(2000, 0, 0));
		
		this.TrickManager.EndSequence(false);
		
		GameManager.Instance.LevelManager.SetState(LevelManager.State.Finished);
	}

	public void StopSnowboardSounds()
	{
		this.SnowboardEffects.StopSnowboardSounds();
	}
}

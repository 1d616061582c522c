/*
 * Plays snow particle effects for landings. FixedUpdate tracks a scaled per-step travel distance,
 * and Update compares the last two values to fire a hard-landing burst or a snow spray whose start
 * speed grows with the player's squared speed. Effects trigger only while both board nose and tail
 * report ground, and a cooldown then blocks new ones. The emitter copies the player's rotation and
 * is flipped when moving left or upside down. Rewinds pause all of this and stop and clear both
 * systems. When a rewind ends, the tracked position is reset so the first step does not see a
 * jump.
 */
using UnityEngine;
using FennoRo;
using FennoRo.GamePlay;

public class YetiLanding : MonoBehaviour
{
	private const float DistanceMultiplier = 1000.0f;

	public float MinHardLandingDistance = 0.01f;
	public float MinSnowRainDistance = 0.02f;

	public float Cooldown = 0.5f;

	public ParticleSystem HardLandingParticleSystem;
	public ParticleSystem SnowRainParticleSystem;

	public float MaxSnowRainSpeed = 0;

	private Transform _transform;
	private Vector3 _previousPos;
	private float _currentDistance;
	private float _previousDistance;
	private float _snowRainStartSpeed;
	private float _cooldownTimer;
	private bool _isRewinding;

	public void Start()
	{
		GameManager.Instance.LevelManager.PlayerDataRecorder.RewindStarted += RewindStarted;
		GameManager.Instance.LevelManager.PlayerDataRecorder.RewindEnded += RewindEnded;

		if (HardLandingParticleSystem == null)
		{
			Debug.LogError("Error in YetiLanding: HardLandingParticleSystem not set in the inspector.", gameObject);
		}

		if (SnowRainParticleSystem == null)
		{
			Debug.LogError("Error in YetiLanding: SnowRainParticleSystem not set in the inspector.", gameObject);
		}
		else
		{
			_snowRainStartSpeed = SnowRainParticleSystem.startSpeed;
			SnowRainParticleSystem.Stop(true);
		}

		_transform = transform;
	}

	public void FixedUpdate()
	{
		if(GameManager.Instance.LevelManager.YetiPlayer.IsCrashing)
		{
			return;
		}

		if (_isRewinding)
		{
			return;
		}
		
		_previousDistance = _currentDistance;
		// This is the distance since the last step times the step time times 1000. For example,
		// 0.1 units in a 0.02 s step gives 2.
		_currentDistance = Vector3.Distance(_previousPos, _transform.position) * Time.deltaTime * DistanceMultiplier;
		_previousPos = _transform.position;
	}

	public void Update()
	{
		if(GameManager.Instance.LevelManager.YetiPlayer.IsCrashing)
		{
			return;
		}

		if (_isRewinding)
		{
			return;
		}

		if (_cooldownTimer <= 0)
		{
			if (GameManager.Instance.LevelManager.YetiPlayer.Snowboard.NoseSurface.Surface != SurfaceType.Ground || GameManager.Instance.LevelManager.YetiPlayer.Snowboard.TailSurface.Surface != SurfaceType.Ground)
			{
				return;
			}

			_transform.rotation = GameManager.Instance.LevelManager.YetiPlayer.Transform.rotation;

			// Fixing the rotation of the particle systems
			if (GameManager.Instance.LevelManager.YetiPlayer.MainRigidbody.velocity.x < 0)
			{
				_transform.Rotate(Vector3.up, 180f);
			}

			float zAngle = GameManager.Instance.LevelManager.YetiPlayer.Transform.rotation.eulerAngles.z;
			// Between 90 and 270 degrees the player is upside down. Together with the leftward
			// flip, the two 180 degree turns cancel out.
			if (zAngle > 90 && zAngle < 270)
			{
				_transform.Rotate(Vector3.up, 180f);
			}

			// A sudden change in per-step travel, as on impact, is what trips the thresholds
			// below.
			float dist = Mathf.Abs(_previousDistance - _currentDistance);

			if (dist > MinHardLandingDistance)
			{
				HardLandingParticleSystem.Play(true);

				_cooldownTimer = Cooldown;				
			}

			if (dist > MinSnowRainDistance)
			{
				// For example, a squared speed of 9 times a stored start speed of 2 gives 18,
				// which is then clamped to MaxSnowRainSpeed.
				float newStartSpeed = GameManager.Instance.LevelManager.YetiPlayer.MainRigidbody.velocity.sqrMagnitude * _snowRainStartSpeed;
				
				if (newStartSpeed > MaxSnowRainSpeed)
				{
					newStartSpeed = MaxSnowRainSpeed;
				}

				SnowRainParticleSystem.startSpeed = newStartSpeed;

				SnowRainParticleSystem.Play(true);

				_cooldownTimer = Cooldown;
			}
		}
		else
		{
			// The cooldown pauses while crashing or rewinding, because those cases return earlier.
			_cooldownTimer -= Time.deltaTime;
		}
	}

	public void PlayHardLanding()
	{
		HardLandingParticleSystem.Play(true);
		
		RalviTra.Library.Audio.AudioManager.Instance.Play2DSoundFx("game", "bail", false, false);
	}

	private void RewindStarted(RecordData data, RewindEventArgs args)
	{
		_isRewinding = true;
		
		HardLandingParticleSystem.Stop(true);
		SnowRainParticleSystem.Stop(true);
		HardLandingParticleSystem.Clear(true);
		SnowRainParticleSystem.Clear(true);
	}

	private void RewindEnded(RecordData data, RewindEventArgs args)
	{
		_isRewinding = false;
		_currentDistance = 0;
		_previousPos = transform.position;
	}
}

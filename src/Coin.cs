using UnityEngine;
using RalviTra.Library.Audio;
using FennoRo.GamePlay;

/// <summary>
/// The script that is attached to each star that the player can pick up.
/// </summary>
public class Coin : MonoBehaviour
{
	/// <summary>
	/// The event that is triggered when the player has picked up this star.
	/// </summary>
	public static event PickedUpEventHandler PickedUpEvent;

	/// <summary>
	/// The value of the pitch to increase with for each subsequent coin pickup.
	/// </summary>
	public static float CoinPitchIncrease;
	/// <summary>
	/// The current pitch.
	/// </summary>
	public static float CurrentPitch;
	/// <summary>
	/// What the current pitch can't overshoot.
	/// </summary>
	public static float CoinMaxPitch;

	/// <summary>
	/// The particle system used when the star is picked up.
	/// </summary>
	public ParticleSystem PickupParticles;
	/// <summary>
	/// The speed of attraction of this star to the player when being attracted to it.
	/// </summary>
	public float StartAttractionSpeed = 0.01f;
	/// <summary>
	/// The growth of the attraction speed.
	/// </summary>
	public float ExponentialPower = 1.05f;

	/// <summary>
	/// Cached in Start so Update and the attraction step avoid looking up the transform every
	/// frame.
	/// </summary>
	private Transform _transform;
	private bool _isCollected;
	private bool _isAttracted;
	private SkinnedMeshRenderer _skinnedMeshRenderer;


	public bool IsCollected
	{
		get { return _isCollected; }
		private set
		{
			if (value == _isCollected)
			{
				return;
			}

			// Stored before the event is raised, so a handler that reads IsCollected already sees
			// true.
			_isCollected = value;
			OnPickedUpEvent(new PickedUpEventArgs());

			//The star was picked up, so disable the renderer and collider
			collider2D.enabled = !value;
			// Throws if no SkinnedMeshRenderer was found in the children, since Start only logs
			// that case.
			_skinnedMeshRenderer.enabled = !value;
		}
	}

	private void OnPickedUpEvent(PickedUpEventArgs eventArgs)
	{
		// Copied to a local first so a handler unsubscribing between the null check and the call
		// cannot leave a null delegate to invoke.
		PickedUpEventHandler handler = PickedUpEvent;
		if(handler != null)
		{
			handler(this, eventArgs);
		}
	}

	public void Start()
	{
		_transform = transform;
		if(PickupParticles == null)
		{
			Debug.LogError("Error in StarPickup: PickupParticles not set in the inspector.", gameObject);
		}

		//Get the SkinnedMeshRenderer component in the first child
		//This contains the rendering information (materials, textures, etc)
		_skinnedMeshRenderer = GetComponentInChildren<SkinnedMeshRenderer>();
		if(_skinnedMeshRenderer == null)
		{
			Debug.LogError("Error in StarPickup: could not find the SkinnedMeshRenderer component in one of the children.", gameObject);
		}
	}

	public void Update()
	{
		// Coins do nothing until a level manager exists, since attraction reads the player from
		// it.
		if(GameManager.Instance.LevelManager == null)
		{
			return;
		}

		//If the star has been picked up we don't want to move it anymore
		if(IsCollected)
		{
			//If the star has finished playing the particle system, disable this node
			if(!PickupParticles.isPlaying)
			{
				//Disable the star with the script's game object not the child since it's the parent that contains this script
				_transform.parent.gameObject.SetActive(false);
			}
		}
		else if(_isAttracted)
		{
			// Only reached while not collected, so a picked-up coin stops moving toward the
			// player.
			AttractToYeti();
		}
	}
		
	private void AttractToYeti()
	{
		//If the player's crashing, no more attraction
		if(GameManager.Instance.LevelManager.YetiPlayer.IsCrashing)
		{
			return;
		}

		// The parent is moved rather than this object, because this script sits on a child of the
		// moved coin.
		_transform.parent.position = Vector3.MoveTowards(
			_transform.parent.position,
			GameManager.Instance.LevelManager.YetiPlayer.Transform.position,
			StartAttractionSpeed * Time.deltaTime);

		//The speed of the coins gets increased by a factor to create an exponential increase
		//This does mean that the speed can be very high with a long enough timer
		StartAttractionSpeed += ExponentialPower * Time.deltaTime;
	}

	/// <summary>
	/// Attracts the star to the yeti. This will also result in an exponential increase of the attraction speed.
	/// </summary>
	public void Attract()
	{
		_isAttracted = true;
	}

	/// <summary>
	/// Picks up the star when the player touches it.
	/// </summary>
	/// <param name='other'>
	/// Other.
	/// </param>
	public void OnTriggerEnter2D(Collider2D other)
	{
		//This star is already collected, ignore any future attempts
		if(IsCollected)
		{
			// Guards against a second trigger hit playing the sound and raising the pitch twice
			// for one coin.
			return;
		}

		//If the object that collides with this star has the Player tag, the player has picked up this star
		if(other.tag.Equals("Player"))
		{
			IsCollected = true;
			PickupParticles.Play();

			//Play the sound
			AudioSource source = AudioManager.Instance.Play2DSoundFx("game", "coin");
			if(source != null)
			{
				//Set the pitch to our current pitch
				source.pitch = CurrentPitch;
			}

			//Increase the pitch for the next coin
			CurrentPitch += CoinPitchIncrease;

			// Clamped after the increase, so the pitch used for this coin never exceeds the
			// maximum but the next one may sit at it. For example, with pitch 1.9, increase 0.2
			// and maximum 2, this coin plays at 1.9 and the next at 2.
			if(CurrentPitch > CoinMaxPitch)
			{
				CurrentPitch = CoinMaxPitch;
			}

			// Restarts the combo window so coins picked up in quick succession keep climbing in
			// pitch.
			CoinManager.ResetTimer();
		}
	}
	/// <summary>
	/// Event handler for the event that the star gets picked up.
	/// </summary>
	public delegate void PickedUpEventHandler(Coin coin, PickedUpEventArgs eventArgs);
}

/// <summary>
/// Event arguments sent with the event for when the star gets picked up.
/// </summary>
public class PickedUpEventArgs : System.EventArgs
{
}

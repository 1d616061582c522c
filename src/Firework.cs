/*
 * Controls the rocket model on the player's snowboard: FireworkPower attaches it, shows its fire
 * and smoke, and later releases it back to the level. An active flag guards the transitions, so
 * activating twice does nothing, and only an active rocket plays its burnout effect or shows
 * particles. Awake must run before any other call, because it caches the player and the transform
 * and game object that every method uses.
 */
using RalviTra.Library.Audio;
using UnityEngine;
using FennoRo.GamePlay;

public class Firework : MonoBehaviour
{
    private Yeti _yeti;
    private bool _isActive;
    
    public Transform Transform { get; private set; }

    public GameObject GameObject { get; private set; }

    public ParticleSystem Fire;
    public ParticleSystem Smoke;
    public ParticleSystem Explosion;
    public GameObject BurnoutParticleSystem;
    public string AudioKey;

    public FireworkPower FireworkPowerCreator { get; set; }

    public void Awake()
    {
        _yeti = GameManager.Instance.LevelManager.YetiPlayer;

        if (Fire == null)
        {
            Debug.LogError("Error in FireworkPower: no fire particle set in the inspector.", gameObject);
        }
        if (Smoke == null)
        {
            Debug.LogError("Error in FireworkPower: no smoke particle set in the inspector.", gameObject);
        }
        if (Explosion == null)
        {
            Debug.LogError("Error in FireworkPower: no explosion particle set in the inspector.", gameObject);
        }
        if (BurnoutParticleSystem == null)
        {
            Debug.LogError("Error in FireworkPower: no BurnoutParticleSystem particle set in the inspector.", gameObject);
        }

        Transform = transform;
        GameObject = gameObject;
    }

    public void AttachTo(Transform target)
    {
        Transform.parent = target;
        Transform.localPosition = Vector3.zero;
        Transform.localRotation = Quaternion.identity;

        // When the player faces left, the rocket is turned 180 degrees about z after its local
        // rotation is reset, so it mirrors the player's facing.
        if (!_yeti.FacingRight)
        {
            Transform.Rotate(0f, 0f, 180f);
        }

        Activate();
    }

    public void Release()
    {
        Transform.parent = GameManager.Instance.LevelManager.Transform;
        Deactivate();
    }

    public void Explode()
    {
        Explosion.enableEmission = true;
    }

    public void Activate()
    {
        if(_isActive)
        {
            return;
        }
        // No launch sound plays while the recorder is rewinding, because rewinds re-attach the
        // rocket through SetSnapshot.
        if (GameManager.Instance.LevelManager.PlayerDataRecorder.State != global::FennoRo.GamePlay.RecordData.RecordState.Rewinding)
        {
            AudioManager.Instance.Play2DSoundFx("game", AudioKey, false, true);
        }
        GameObject.SetActive(true);
        _isActive = true;
    }

    /// <summary>
    /// Unlike Deactivate, this hides the rocket even when it is inactive and spawns no burnout
    /// effect. It is used when a rewind takes ownership away.
    /// </summary>
    public void Hide()
    {
        HideParticles();
        GameObject.SetActive(false);
        _isActive = false;
    }

    public void Deactivate()
    {
        if (!_isActive)
        {
            return;
        }
        // The burnout effect spawns at the player's position, not at the rocket's.
        Instantiate(BurnoutParticleSystem, _yeti.Transform.position, Quaternion.identity);
        GameObject.SetActive(false);
        _isActive = false;
    }

    public void ShowParticles()
    {
        // Particles start only on an active rocket, so AttachTo must come first.
        if (!_isActive)
        {
            return;
        }
        Fire.enableEmission = true;
        Smoke.enableEmission = true;
    }

    public void HideParticles()
    {
        Fire.enableEmission = false;
        Smoke.enableEmission = false;
    }
}

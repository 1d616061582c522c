/*
 * Makes this collider a liquid volume for the player. On entry it crashes the player, swaps the
 * main rigidbody's drag for the liquid's values and notes the entry height. While the player is
 * inside and below that height, FixedUpdate pushes the player's bodies upward. On exit the saved
 * drag values are put back. The object registers with the level's recorder, so a rewind can either
 * clear the liquid state or resume buoyancy. Splash particles and sound are limited by a cooldown.
 */
using System.Linq;
using RalviTra.Library.Audio;
using UnityEngine;
using FennoRo.GamePlay;

[RequireComponent(typeof(Collider))]
public class LiquidBody : MonoBehaviour, IRewindable
{
    /// <summary>
    /// Drag and AngularDrag replace the player's main rigidbody values while inside; the originals
    /// are kept in _previousDrag and _previousAngularDrag until exit or SetSnapshot restores them.
    /// </summary>
    public float Drag;
    public float AngularDrag;
    /// <summary>
    /// Upward force per unit of depth below the entry height; e.g. DepthForce 20 with the player
    /// 0.5 below gives a force of 10 on each body.
    /// </summary>
    public float DepthForce;
    public ParticleSystem ParticleSystem;
    public string SoundKey;
    public float ParticlesAndSoundCooldown;

    private YetiPlayer _yetiPlayer;
    /// <summary>
    /// _triggered drives buoyancy and _triggeredOnce lets exits restore drag. _snapshotTaken allows
    /// one recorder snapshot until SetSnapshot clears it, and _dragApplied tells whether the
    /// rigidbody holds liquid drag.
    /// </summary>
    private bool _triggered;
    private bool _triggeredOnce;
    private bool _snapshotTaken;
    private bool _dragApplied;
    private Collider _collider;
    private float _previousDrag;
    private float _previousAngularDrag;
    private float _startDepth;
    private ParticleSystem _particleSystem;
    private float _lastSplashTime;

    public bool LoggingEnabled { get; private set; }

    public bool WillRecordContinuously { get; private set; }

    // Use this for initialization
    public void Start()
    {
        WillRecordContinuously = false;
        if (ParticleSystem != null)
        {
            // A copy of the prefab is parented here so it can be moved to each splash point; it is
            // stopped so it plays only on entry.
            _particleSystem = (ParticleSystem)Instantiate(ParticleSystem);
            _particleSystem.transform.parent = transform;
            _particleSystem.Stop(true);
        }
        _yetiPlayer = GameManager.Instance.LevelManager.YetiPlayer;
        _collider = GetComponent<Collider>();
        GameManager.Instance.LevelManager.PlayerDataRecorder.AddToRecorder(this);
    }

    public void FixedUpdate()
    {
        if (!_triggered) return;

        var playerDepth = _yetiPlayer.Transform.position.y;
        if (playerDepth >= _startDepth) return;

        var toPush = _startDepth - playerDepth;

        // Bodies tagged Snowboard are skipped, so only the player's other bodies are pushed up.
        foreach (var r in _yetiPlayer.RigidBodies.Where(r => !r.tag.Equals("Snowboard")))
                r.AddForce(new Vector3(0, DepthForce * toPush, 0));
    }

    public void OnTriggerEnter(Collider other)
    {
        if (!other.tag.Equals("Player")) return;
        // Re-entry while inside is ignored, so the saved drag is not overwritten with the liquid's
        // own values.
        if (_triggered) return;

        _triggered = true;
        _triggeredOnce = true;
        _dragApplied = true;

        _yetiPlayer.Crash();

        _previousDrag = _yetiPlayer.MainRigidbody.drag;
        _previousAngularDrag = _yetiPlayer.MainRigidbody.angularDrag;
        _yetiPlayer.MainRigidbody.drag = Drag;
        _yetiPlayer.MainRigidbody.angularDrag = AngularDrag;
        _startDepth = _yetiPlayer.Transform.position.y;

        // With a cooldown of 2 and the last splash at 10s, an entry at 11s still applies drag but
        // plays no splash; an entry at 12s plays it.
        if (Time.time - _lastSplashTime >= ParticlesAndSoundCooldown)
        {
            if(_particleSystem != null)
            {
                _particleSystem.transform.position = other.transform.position;
                _particleSystem.Play(true);
            }
            if (SoundKey != string.Empty)
            {
                AudioManager.Instance.Play2DSoundFx("game", SoundKey, false, false);
            }
            _lastSplashTime = Time.time;
        }

        // Only the first entry after a reset records a snapshot, giving the rewind a point from
        // before the player hit the liquid.
        if (_snapshotTaken) return;
        GameManager.Instance.LevelManager.PlayerDataRecorder.TakeSnapshot(this);
        _snapshotTaken = true;
    }

    public void OnTriggerExit(Collider other)
    {
        if (!other.tag.Equals("Player")) return;
        // Exits with no recorded entry, e.g. after SetSnapshot cleared _triggeredOnce, leave the
        // drag untouched.
        if (!_triggeredOnce) return;

        _triggered = false;
        _dragApplied = false;
        _yetiPlayer.MainRigidbody.drag = _previousDrag;
        _yetiPlayer.MainRigidbody.angularDrag = _previousAngularDrag;

        _previousDrag = 0;
        _previousAngularDrag = 0;
        _startDepth = 0;
    }

    public ObjectSnapshot TakeSnapshot()
    {
        // The snapshot carries no data. Restoring any snapshot of this object just resets the
        // fields through SetSnapshot.
        return new ObjectSnapshot(0);
    }

    public void SetSnapshot(ObjectSnapshot snapshot)
    {
        // While rewinding forward the liquid state is kept. Otherwise the liquid is returned to
        // its untouched state, and drag is put back only if liquid drag is still applied.
        if (GameManager.Instance.LevelManager.PlayerDataRecorder.IsRewindingForward) return;
        _triggeredOnce = false;
        _triggered = false;
        _snapshotTaken = false;
        if (_dragApplied)
        {
            _yetiPlayer.MainRigidbody.drag = _previousDrag;
            _yetiPlayer.MainRigidbody.angularDrag = _previousAngularDrag;
        }
        _dragApplied = false;

        _previousDrag = 0;
        _previousAngularDrag = 0;
        _startDepth = 0;
    }

    public void RewindStarted()
    {
        // The collider is off during a rewind, so moving the player back through the volume fires
        // no enter or exit; buoyancy also stops.
        _collider.enabled = false;
        _triggered = false;
    }

    public void RewindEnded()
    {
        _collider.enabled = true;
        // After a rewind, buoyancy resumes only if liquid drag is still applied and the player
        // ended below the entry height.
        if (!_triggeredOnce || !_dragApplied) return;

        var playerY = _yetiPlayer.Transform.position.y;

        if (playerY < _startDepth)
            _triggered = true;
        else
            _triggered = false;
    }
}

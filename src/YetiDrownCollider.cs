/*
 * Crashes the player once when their body or snowboard collides with this object, playing an
 * optional particle effect at the contact point and a sound. The snapshot holds no data; on
 * restore, the triggered state comes from the recorder's rewinding-forward flag. Effects stop when
 * a rewind starts. When the rewind ends, the crash and sound are reapplied if the state is still
 * triggered.
 */
using UnityEngine;
using RalviTra.Library.Audio;
using FennoRo.GamePlay;

[RequireComponent(typeof(Collider))]
public class YetiDrownCollider : MonoBehaviour, IRewindable
{
    public bool LoggingEnabled { get; private set; }
    public bool WillRecordContinuously { get; private set; }

    public ParticleSystem ParticleSystem;
    public Vector3 ParticleOffset;
    public string SoundKey;
    public bool LoopSound;

    private bool _triggered;
    private ParticleSystem _particleSystem;
    private YetiPlayer _yetiPlayer;
    private AudioSource _audioSource;

    public void Start()
    {
        WillRecordContinuously = false;

        if (ParticleSystem != null)
        {
            // The prefab is copied and parented here so each collider owns its own effect, which
            // stays stopped until a hit.
            _particleSystem = Instantiate(ParticleSystem) as ParticleSystem;
            _particleSystem.transform.parent = transform;
            _particleSystem.Stop(true);
        }

        _yetiPlayer = GameManager.Instance.LevelManager.YetiPlayer;
        GameManager.Instance.LevelManager.PlayerDataRecorder.AddToRecorder(this);
    }

    public void OnCollisionEnter(Collision col)
    {
        // Prevents repeated crashes from further contacts until a snapshot restore resets the
        // flag.
        if (_triggered) 
            return;

        var tag = col.collider.tag;
        if (!tag.Equals("Player") && !tag.Equals("Snowboard"))
            return;

        _triggered = true;

        GameManager.Instance.LevelManager.PlayerDataRecorder.TakeSnapshot(this);

        _yetiPlayer.Crash();
        _yetiPlayer.StopPhysics();

        if (_particleSystem != null)
        {
            _particleSystem.transform.position = col.transform.position;
            // After the effect is moved to the colliding object, the offset is applied in the
            // effect's local space.
            _particleSystem.transform.Translate(ParticleOffset.x, ParticleOffset.y, ParticleOffset.z);
            _particleSystem.Play(true);
        }

        // Starts a sound only if none is held yet, so a looping sound is not started twice.
        if (SoundKey != string.Empty && _audioSource == null)
        {
            _audioSource = AudioManager.Instance.Play2DSoundFx("game", SoundKey, LoopSound);
        }
    }

    public ObjectSnapshot TakeSnapshot()
    {
        return new ObjectSnapshot(0);
    }

    public void SetSnapshot(ObjectSnapshot snapshot)
    {
        // Nothing was stored, so the state follows the replay direction rather than the recorded
        // moment.
        _triggered = GameManager.Instance.LevelManager.PlayerDataRecorder.IsRewindingForward;
    }

    public void RewindStarted()
    {
        if (_particleSystem != null)
        {
            _particleSystem.Stop(true);
            _particleSystem.Clear(true);
        }

        if (_audioSource != null)
        {
            _audioSource.Stop();
        }
    }

    public void RewindEnded()
    {
        // Reapplies the crash within the replayed span, and restarts the sound because
        // RewindStarted stopped it.
        if (_triggered)
        {
            _yetiPlayer.Crash();
            _yetiPlayer.StopPhysics();

            if (SoundKey != string.Empty)
            {
                _audioSource = AudioManager.Instance.Play2DSoundFx("game", SoundKey, LoopSound);
            }
        }
    }
}

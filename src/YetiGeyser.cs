/*
 * On trigger contact with the player, records a snapshot, sets the player's velocity to the offset
 * from this object to its first child, plays an optional particle effect and plays a sound. A
 * non-repeatable geyser then disables its collider. Snapshots save and restore that collider state
 * through ResetTrigger. The gizmo draws the predicted arc for the same velocity.
 */
using RalviTra.Library.Audio;
using UnityEngine;
using FennoRo.GamePlay;

public class YetiGeyser : MonoBehaviour, IRewindable
{
    public bool Repeatable;
    public ParticleSystem HitParticle;
    public string SoundName;

    public bool Used { get; set; }
    public bool LoggingEnabled { get; private set; }
    public bool WillRecordContinuously { get; private set; }

    private Transform _targetChildTransform;
    private Transform _transform;
    private Collider _collider;

    public void Awake()
    {
        WillRecordContinuously = false;
        Used = true;
        LoggingEnabled = true;
    }

    public void Start()
    {
        GameManager.Instance.LevelManager.PlayerDataRecorder.AddToRecorder(this);
        _transform = transform;
        _targetChildTransform = _transform.GetChild(0).transform;
        _collider = collider;
    }

    public void OnTriggerStay(Collider other)
    {
        // Used starts as true, so this returns only when Used is set false elsewhere and the
        // geyser is not repeatable.
        if (!Used && !Repeatable)
            return;

        if (other.tag != "Player")
            return;

        if (_collider.enabled)
        {
            GameManager.Instance.LevelManager.PlayerDataRecorder.TakeSnapshot(this);

            // The child's offset is used directly as the velocity, so moving the child changes
            // both direction and speed.
            var velocity = _targetChildTransform.position - _transform.position;
            GameManager.Instance.LevelManager.YetiPlayer.SetVelocity(velocity);

            if (HitParticle != null)
            {
                HitParticle.Play(true);
            }

            AudioManager.Instance.Play2DSoundFx("game", SoundName);
        }

        if (!Repeatable)
        {
            // Disabled after the first launch unless Repeatable is set, and re-enabled only by
            // ResetTrigger.
            _collider.enabled = false;
        }
    }

    public void OnDrawGizmos()
    {
        if (_transform == null)
            _transform = transform;
        _targetChildTransform = _transform.GetChild(0).transform;

        var startPos = _transform.position;

        Gizmos.color = Color.red;
        Gizmos.DrawLine(_transform.position, _targetChildTransform.position);

        const int POINTS = 20;
        const int TIME = 5;

        var posArray = new Vector3[POINTS];
        for (int i = 0; i < POINTS; i++)
        {
            // Samples t from 0 to 4.75 in steps of 0.25 along p(t) = g t²/2 + v t + start, where v
            // is the child offset.
            var time = ((float) i / POINTS)*TIME;
            var targetPos = _targetChildTransform.position - _transform.position;
            var calcPos = (Physics.gravity / 2) * (time*time) + targetPos*time + startPos;

            posArray[i] = calcPos;
        }

        Gizmos.color = new Color(1, 0, 1, 1);
        for (int i = 0; i < POINTS-1; i++)
        {
            Gizmos.DrawLine(posArray[i], posArray[i+1]);
        }
    }

    public void ResetTrigger(bool active)
    {
        // Unlike the catapult there is no hidden object to restore. The particle effect is stopped
        // so a restore does not leave it playing.
        _collider.enabled = active;

        if(HitParticle != null)
        {
            HitParticle.Stop();
        }
    }

    public ObjectSnapshot TakeSnapshot()
    {
        // Records only the collider state, as the first Extra entry.
        return new ObjectSnapshot(1)
        {
            Extra = { _collider.enabled }
        };
    }

    public void SetSnapshot(ObjectSnapshot snapshot)
    {
        ResetTrigger((bool)snapshot.Extra[0]);
    }

    public void RewindStarted()
    {

    }

    public void RewindEnded()
    {

    }
}

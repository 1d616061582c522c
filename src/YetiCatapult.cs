/*
 * Launches the player while they are inside its trigger by setting their velocity to the offset
 * from this object to its first child. Each launch records a snapshot first, plays an optional
 * particle effect (deactivated by a coroutine once finished), hides an optional object and plays a
 * sound. A non-repeatable catapult disables its collider after the first contact. Snapshots save
 * and restore that collider state through ResetTrigger. The editor gizmo draws the expected flight
 * arc.
 */
using System.Collections;
using System.Linq;
using RalviTra.Library.Audio;
using UnityEngine;
using FennoRo.GamePlay;

public class YetiCatapult : MonoBehaviour, IRewindable
{
    public bool Repeatable;
    public ParticleSystem HitParticle;
    public GameObject ObjectToHideOnHit;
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
        // Used starts as true, so this returns only once Used is set false elsewhere on a
        // non-repeatable catapult.
        if (!Used && !Repeatable)
            return;

        if (other.tag != "Player")
            return;

        if (_collider.enabled)
        {
            GameManager.Instance.LevelManager.PlayerDataRecorder.TakeSnapshot(this);

            // The child offset is used directly as the velocity, so moving the child changes both
            // launch direction and speed.
            var velocity = _targetChildTransform.position - _transform.position;
            GameManager.Instance.LevelManager.YetiPlayer.SetVelocity(velocity);

            if(HitParticle != null)
            {
                StopCoroutine(ShutdownParticles());
                HitParticle.gameObject.SetActive(true);
                HitParticle.Play(true);
                StartCoroutine(ShutdownParticles());
            }

            if (ObjectToHideOnHit != null)
            {
                ObjectToHideOnHit.SetActive(false);
            }

            AudioManager.Instance.Play2DSoundFx("game", SoundName);
        }

        if (!Repeatable)
        {
            // Runs after a launch, so a non-repeatable catapult fires only once until ResetTrigger
            // re-enables it.
            _collider.enabled = false;
        }
    }

    private IEnumerator ShutdownParticles()
    {
        var systems = HitParticle.GetComponentsInChildren<ParticleSystem>();
        // Checks once per frame and continues only after every particle system under HitParticle
        // has stopped.
        while (systems.Any(ps => ps.isPlaying))
        {
            yield return null;
        }

        HitParticle.gameObject.SetActive(false);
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
            // Samples t from 0 to 4.75 in steps of 0.25. For example, i = 4 gives t = 1 and the
            // position g/2 + offset + start.
            var time = ((float) i / POINTS)*TIME;
            var targetPos = _targetChildTransform.position - _transform.position;
            var calcPos = (Physics.gravity / 2) * (time*time) + targetPos*time + startPos;

            posArray[i] = calcPos;
        }

        Gizmos.color = new Color(1, 0, 1, 1);
        for (int i = 0; i < POINTS-1; i++)
        {
            // Joins the 20 samples with 19 segments.
            Gizmos.DrawLine(posArray[i], posArray[i+1]);
        }
    }

    public void ResetTrigger(bool active)
    {
        // Restores the collider and the hidden object together, so true makes the catapult both
        // usable and visible again.
        _collider.enabled = active;
        if (ObjectToHideOnHit != null)
        {
            ObjectToHideOnHit.SetActive(active);
        }

        if(HitParticle != null)
        {
            HitParticle.Stop();
        }
    }

    public ObjectSnapshot TakeSnapshot()
    {
        // Stores only whether the collider is enabled, which SetSnapshot reads back as the first
        // Extra entry.
        return new ObjectSnapshot(1)
        {
            Extra = {_collider.enabled}
        };
    }

    public void SetSnapshot(ObjectSnapshot snapshot)
    {
        ResetTrigger((bool) snapshot.Extra[0]);
    }

    public void RewindStarted()
    {
        
    }

    public void RewindEnded()
    {
        
    }
}

/*
 * A stalactite that loosens when the player enters its trigger, or after its NotifyingTrigger
 * fires if it depends on one. After FallDelayTime it falls with rising speed until the child
 * StalactiteBreakFall touches Ground and clears IsStalactiteLoose. A recorder snapshot is taken on
 * each state change. Each snapshot holds position, speed, acceleration, timer and the loose and
 * active flags, so a rewind can restore any point of the fall.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using FennoRo.GamePlay;

public class Stalactite : MonoBehaviour, IRewindable
{
    public float FallSpeed;
    /// <summary>
    /// Seconds between loosening and falling, counted by _timer.
    /// </summary>
    public float FallDelayTime = 1.0f;
    public float Acceleration = 10;

    /// <summary>
    /// The stalactite starts inactive only if this is set and OnNotifyTrigger is assigned;
    /// otherwise it starts active.
    /// </summary>
    public bool IsDependentOnNotifyTrigger;
    public NotifyingTrigger OnNotifyTrigger;

    Vector3 _topPosition = Vector3.zero;
    Vector3 _startPosition = Vector3.zero;
    Transform _transform;
    bool _isActive;
    public GameObject LoosenParticleSystem;
    Animation _animation;

    float _timer;
    float _startFallSpeed;
    float _startAcceleration;
    bool _isStalactiteLoose;

    private bool _isRewinding;

    private StalactiteBreakFall _stalactiteBreakFallScript;


    // Use this for initialization
    public void Start()
    {
        WillRecordContinuously = false;
        GameManager.Instance.LevelManager.PlayerDataRecorder.AddToRecorder(this);

        _transform = transform;
        // Particles spawn 1.1 scale heights above the pivot; e.g. y=10 with scale y 2 gives 12.2.
        _topPosition = new Vector3(_transform.position.x, _transform.position.y + _transform.localScale.y * 1.1f, _transform.position.z);
        _startPosition = _transform.position;

        // The start values are kept for Reset, since Update changes FallSpeed and Acceleration.
        _startFallSpeed = FallSpeed;
        _startAcceleration = Acceleration;

        _stalactiteBreakFallScript = GetComponentInChildren<StalactiteBreakFall>();
        if(_stalactiteBreakFallScript == null)
        {
            Debug.LogError("Stalactite Start(): _stalactiteBreakFallScript cannot be null", gameObject);
        }

        _animation = GetComponentInChildren<Animation>();
        if (_animation == null)
        {
            Debug.LogError("Error: Could not find an animation on the child Object in Stalactite.cs start()", gameObject);
        }

        if (IsDependentOnNotifyTrigger && OnNotifyTrigger != null)
        {
            _isActive = false;
            OnNotifyTrigger.ActivateNotify += RespondOnNotifyTrigger;
        }
        else
        {
            _isActive = true;
        }
    }

    // Update is called once per frame
    public void Update()
    {
        if (_isRewinding)
            return;

        if (GameManager.Instance.LevelManager == null) return;

        if (!IsStalactiteLoose) return;

        // LoggingEnabled reports true for as long as the stalactite is loose.
        LoggingEnabled = true;
        _timer += Time.deltaTime;

        if (_timer < FallDelayTime) return;

        _transform.Translate(Vector3.down * FallSpeed * Time.deltaTime);
        // Acceleration grows by 12 each frame, not each second. E.g. starting at 10 at 60 frames
        // per second, the first falling frame has acceleration 22 and speed about 0.37.
        Acceleration += 12;
        FallSpeed += Acceleration * Time.deltaTime;
    }

    public void OnTriggerEnter(Collider other)
    {
        if (!_isActive) return;
        if (other.tag != "Player") return;

        // The snapshot precedes any change, so a rewind returns to before the player touched it.
        GameManager.Instance.LevelManager.PlayerDataRecorder.TakeSnapshot(this);
        // A _timer of 0 means not yet loose. An entry during the delay or the fall does not
        // restart it.
        if (_timer == 0)
        {
            _animation.Play();
            if (LoosenParticleSystem != null)
            {
                var loosenParticles = Instantiate(LoosenParticleSystem, _topPosition, Quaternion.identity) as GameObject;
                if (loosenParticles != null) loosenParticles.transform.parent = _transform.parent;
            }
            IsStalactiteLoose = true;
            // The collider is turned off so the stalactite cannot loosen twice; RewindEnded turns
            // it back on.
            collider.enabled = false;
        }
    }

    private void RespondOnNotifyTrigger(NotifyingTrigger source, NotifyTriggerEventArgs args)
    {
        // The snapshot is taken before activation, so a rewind can return to the inactive state.
        GameManager.Instance.LevelManager.PlayerDataRecorder.TakeSnapshot(this);
        _isActive = true;
    }

    /// <summary>
    /// Restores the start speed, acceleration and position and clears the loose state through the
    /// property, which also takes a snapshot.
    /// </summary>
    public void Reset()
    {
        FallSpeed = _startFallSpeed;
        Acceleration = _startAcceleration;
        _transform.position = _startPosition;
        IsStalactiteLoose = false;
        _timer = 0;
        LoggingEnabled = false;
    }

    public virtual bool IsStalactiteLoose
    {
        get { return _isStalactiteLoose; }
        set
        {
            // Setting the same value does nothing, so no extra snapshot is taken.
            if (_isStalactiteLoose == value)
                return;
            
            if (value)
            {
                // The snapshot is taken before the flag is set, capturing the still-attached
                // state.
                GameManager.Instance.LevelManager.PlayerDataRecorder.TakeSnapshot(this);
                _isStalactiteLoose = true;
            }
            else
            {
                // The snapshot is taken after clearing, recording the landed state with _timer 0.
                LoggingEnabled = false;
                _isStalactiteLoose = false;
                _timer = 0;

                GameManager.Instance.LevelManager.PlayerDataRecorder.TakeSnapshot(this);
            }
        }
    }

    public bool LoggingEnabled { get; private set; }

    public bool WillRecordContinuously { get; private set; }

    public ObjectSnapshot TakeSnapshot()
    {
        // AngularVelocities is reused to hold speed, acceleration and timer in that order;
        // SetSnapshot reads them by index.
        var snapshot = new ObjectSnapshot(2)
        {
            Position = _transform.position,
            AngularVelocities = new List<float>() { FallSpeed, Acceleration, _timer }
        };
        snapshot.Extra.Add(IsStalactiteLoose);
        snapshot.Extra.Add(_isActive);

        return snapshot;
    }

    public void SetSnapshot(ObjectSnapshot snapshot)
    {
        try
        {
            Vector3 tempPosition;
            if (snapshot.Get3DPosition(out tempPosition))
            {
                tempPosition.z = _transform.position.z;
                _transform.position = tempPosition;
            }

            // A snapshot without both flags stops here, after its position was already applied.
            if (snapshot.Extra == null || snapshot.Extra.Count != 2)
            {
                Debug.LogError("Error in Stalactite: extra list not filled in, in the snapshot.", gameObject);
                return;
            }

            FallSpeed = snapshot.AngularVelocities[0];
            Acceleration = snapshot.AngularVelocities[1];
            _timer = snapshot.AngularVelocities[2];

            // This goes through the property; if it changes to false, the _timer just restored is
            // zeroed and a snapshot is taken.
            IsStalactiteLoose = (bool)snapshot.Extra[0];
            _isActive = (bool)snapshot.Extra[1];
        }
        catch (Exception ex)
        {
            Debug.LogError("Stalactite.cs - Error in SetSnapshot " + Environment.NewLine + ex, gameObject);
        }
    }

    public void RewindStarted()
    {
        // Update pauses, and the collider is off so moving through the player during the rewind
        // does not loosen it.
        _isRewinding = true;

        collider.enabled = false;
    }

    public void RewindEnded()
    {
        _isRewinding = false;

        collider.enabled = true;
    }
}

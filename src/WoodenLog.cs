/*
 * Rewindable log whose logging flag turns on while the snowboard is inside a zone and turns off
 * DisableLoggingTime seconds after it leaves. The zone is this object's own trigger when
 * TriggerZone is empty; otherwise a WoodenLogRegion's events drive the same enter and exit logic.
 * On entry a snapshot is recorded first. Snapshots store position, z rotation and the flag.
 */
using System;
using UnityEngine;
using FennoRo.GamePlay;

[RequireComponent(typeof(Rigidbody))]
public class WoodenLog : MonoBehaviour, IRewindable
{
    public bool LoggingEnabled { get; private set; }
    public bool WillRecordContinuously { get; private set; }

    public float DisableLoggingTime = 0;
    public WoodenLogRegion TriggerZone;

    private Transform _transform;
    private Rigidbody _rigidbody;
    private bool _isTriggered;
    /// <summary>
    /// Counts down from DisableLoggingTime after exit, and only advances in Update while logging is
    /// on and nothing is inside.
    /// </summary>
    private float _disableLoggingTimer;

    public void Awake()
    {
        WillRecordContinuously = false;
        _transform = transform;
        _rigidbody = rigidbody;
    }

    public void Start()
    {
        GameManager.Instance.LevelManager.PlayerDataRecorder.AddToRecorder(this);

        // check if we need to add event handler from wooden log region
        if (TriggerZone != null)
        {
            TriggerZone.TriggerChangedEvent += TriggerZoneEventListener;
        }
    }

    public void Update()
    {
        // While the zone is occupied the timer is frozen, so logging stays on for as long as the
        // snowboard remains inside.
        if (!LoggingEnabled || _isTriggered)
        {
            return;
        }

        _disableLoggingTimer -= Time.deltaTime;
        // With DisableLoggingTime at 0, logging turns off on the first frame after exit.
        if (_disableLoggingTimer <= 0)
        {
            LoggingEnabled = false;
        }
    }

    public void OnTriggerEnter(Collider other)
    {
        // check if no event handler is added
        if (TriggerZone == null)
        {
            if (_isTriggered)
            {
                return;
            }

            if (!other.tag.Equals("Snowboard"))
            {
                return;
            }

            // The snapshot is taken before LoggingEnabled is set, so it records the state from
            // before entry.
            GameManager.Instance.LevelManager.PlayerDataRecorder.TakeSnapshot(this);

            LoggingEnabled = true;
            _isTriggered = true;
        }
    }

    public void OnTriggerExit(Collider other)
    {
        // check if no event handler is added
        if (TriggerZone == null)
        {
            if (!_isTriggered)
            {
                return;
            }

            if (!other.tag.Equals("Snowboard"))
            {
                return;
            }

            _isTriggered = false;
            _disableLoggingTimer = DisableLoggingTime;
        }
    }

    public ObjectSnapshot TakeSnapshot()
    {
        var snapshot = new ObjectSnapshot(1) {Transform = _transform};
        // Extra holds a single entry, the logging flag, which SetSnapshot reads back as index 0.
        snapshot.Extra.Add(LoggingEnabled);

        return snapshot;
    }

    public void SetSnapshot(ObjectSnapshot snapshot)
    {
        Vector3 pos;
        if (snapshot.Get3DPosition(out pos))
        {
            // Keeps the current depth, so only x and y come from the snapshot.
            pos.z = _transform.position.z;
            _transform.position = pos;
        }

        Quaternion rot;
        if (snapshot.Get3DRotation(out rot))
        {
            // Only the z rotation is restored; x and y keep their current values.
            _transform.rotation = Quaternion.Euler(_transform.eulerAngles.x, _transform.eulerAngles.y, rot.eulerAngles.z);
        }

        // If the entry cannot be cast to bool, the error is logged and LoggingEnabled is left
        // unchanged.
        try
        {
            LoggingEnabled = (bool) snapshot.Extra[0];

        }
        catch (Exception)
        {
           Debug.LogError("Error in WoodenLog: cannot cast one of the extra variables to destination type in SetSnapshot.", gameObject);
        }
    }

    public void RewindStarted()
    {
        // The log is kinematic during rewind so physics does not move it while snapshots set its
        // transform.
        _rigidbody.isKinematic = true;
    }

    public void RewindEnded()
    {
        _rigidbody.isKinematic = false;
    }

    public void TriggerZoneEventListener(WoodenLogRegion sender, TriggerChangedEventArgs args)
    {
        // Mirrors OnTriggerEnter and OnTriggerExit, but any collider in the region counts, because
        // the region does not filter by tag.
        switch (args.TriggerChangedState)
        {
            case TriggerChangedEventArgs.TriggerChangedStateEnum.OnTriggerEnter:

                if (_isTriggered)
                {
                    return;
                }

                GameManager.Instance.LevelManager.PlayerDataRecorder.TakeSnapshot(this);

                LoggingEnabled = true;
                _isTriggered = true;
                Debug.Log("tigger zone entered");

                break;

            case TriggerChangedEventArgs.TriggerChangedStateEnum.OnTriggerExit:

                if (!_isTriggered)
                {
                    return;
                }

                _isTriggered = false;
                _disableLoggingTimer = DisableLoggingTime;
                Debug.Log("tigger zone left");

                break;
        }
    }
}

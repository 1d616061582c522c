/*
 * Pulls the player toward this trigger's center by overwriting Physics.gravity every frame while a
 * Magnet-tagged collider is inside. Entering records a snapshot, enables the colliders under
 * RageSpline (disabled at Start) and, with ResetVelocity, zeroes the yeti's velocity and computes
 * a release angle. Update then either applies a fixed-strength pull and releases once this
 * object's z rotation reaches that angle, or scales the pull by depth inside the sphere collider
 * and releases within DisableDistance. Snapshots store only the attracted flag, and Update does
 * nothing during a rewind.
 */
using System.Collections.Generic;
using Assets.Scripts.GamePlay;
using UnityEngine;
using FennoRo.GamePlay;

public class AttractionFieldPointGravity : MonoBehaviour , IRewindable
{
    public float AttractionStrength;
    public float DisableDistance;
    public bool ResetVelocity;
    public float ReleaseAfterRotatedDegrees;


    public bool LoggingEnabled { get; private set; }
    public bool WillRecordContinuously { get; private set; }

    public GameObject Magnet;
    public GameObject RageSpline;

    private bool _attracted;
    private bool _isRewinding;
    private Transform _board;
    private float _currentZRotation;
    private Transform _transform;
    private float _rotationStrength;
    /// <summary>
    /// Stays 360 until an enter computes a new angle; Update releases anywhere within 10 degrees
    /// either side of it.
    /// </summary>
    private float _calculatedRelease = 360f;
    private List<Collider> _colliders = new List<Collider>();

    public void Awake()
    {
        _transform = transform;
        // Magnet must be assigned before Awake when ResetVelocity is set; otherwise the strength
        // stays 0, and OnTriggerEnter then keeps the previous release angle.
        if (ResetVelocity == true)
        {
            _rotationStrength = Magnet.GetComponent<MagnetRotater>().RotationStrength;
        }
        else
        {
            _rotationStrength = 0;
        }
    }

    public void Start()
    {
        if (Magnet == null)
        {
            Debug.LogError("Error in AttractionFieldPointGravity: Magnet Parent not set in the inspector!!");
        }
        WillRecordContinuously = false;
        GameManager.Instance.LevelManager.PlayerDataRecorder.AddToRecorder(this);

        // Colliders are collected once and stay disabled until a magnet enters.
        foreach (Collider c in RageSpline.GetComponentsInChildren<Collider>())
        {
            _colliders.Add(c);
        }

        foreach (Collider c in _colliders)
        {
            c.enabled = false;
        }
    }

    public void OnDrawGizmos()
    {
        Gizmos.color = Color.red;
        Gizmos.DrawWireSphere(transform.position, DisableDistance);
    }

    public void Update()
    {
        if (_isRewinding) return;
        if (!_attracted) return;

        if (ResetVelocity)
        {
            // Normalized, so the pull is always AttractionStrength whatever the distance.
            Vector3 direction = _transform.position - _board.position;
            direction.Normalize();
            Physics.gravity = direction * AttractionStrength;

            // With a release angle of 30, this releases while z is strictly between 20 and 40.
            if (_transform.eulerAngles.z > _calculatedRelease - 10)
            {
                if (_transform.eulerAngles.z < _calculatedRelease + 10)
                {
                    Physics.gravity = new Vector3(1, -9.81f, 0);
                    _attracted = false;
                    LoggingEnabled = false;
                }
            }
        }
        else
        {
            Vector3 direction = transform.position - _board.position;
            direction.Normalize();
            Vector3 antiForce = new Vector3(1, -9.81f, 0);

            float distance = Vector3.Distance(_transform.position, _board.position);

            // If the collider is not a SphereCollider, gravity is left unchanged here, but the
            // distance check below still runs.
            SphereCollider sphereCollider = collider as SphereCollider;

            if (sphereCollider != null)
            {
                // The pull grows toward the center: radius 5 and distance 3 give 2 *
                // AttractionStrength, and antiForce is added to it.
                float strength = (sphereCollider.radius - distance) * AttractionStrength;

                Physics.gravity = direction * strength + antiForce;
            }

            // Release zeroes the yeti's velocity as well as resetting gravity.
            if (distance < DisableDistance)
            {
                GameManager.Instance.LevelManager.YetiPlayer.SetVelocity(new Vector3(0, 0, 0));
                Physics.gravity = new Vector3(1, -9.81f, 0);
                _attracted = false;
                LoggingEnabled = false;
            }
        }
    }

    public void OnTriggerEnter(Collider other)
    {
        // Repeat enters while already attracted are ignored.
        if(_attracted) return;
        if (!other.tag.Equals("Magnet")) return;

        _board = other.transform;

        // create snapshot
        GameManager.Instance.LevelManager.PlayerDataRecorder.TakeSnapshot(this);
        // Set after the snapshot, so the recorded state is the one from before the attraction.
        LoggingEnabled = true;

        // enable colliders
        foreach (Collider c in _colliders)
        {
            c.enabled = true;
        }

        // if you reset the velocity, set the yeti's velocity to zero
        if (ResetVelocity)
        {
            GameManager.Instance.LevelManager.YetiPlayer.SetVelocity(new Vector3(0, 0, 0));
            _currentZRotation = _transform.eulerAngles.z;
            // The sign of the rotation strength picks the direction: z 300 with 90 degrees gives
            // 390, wrapped to 30; z 20 rotating negatively gives -70, wrapped to 290.
            if (_rotationStrength > 0 && !_isRewinding)
            {
                _calculatedRelease = _currentZRotation + ReleaseAfterRotatedDegrees;
                if (_calculatedRelease > 360)
                {
                    _calculatedRelease = (_currentZRotation + ReleaseAfterRotatedDegrees) - 360;
                }
            }
            else if (_rotationStrength < 0 &&  !_isRewinding)
            {
                _calculatedRelease = _currentZRotation - ReleaseAfterRotatedDegrees;
                if (_calculatedRelease < 0)
                {
                    _calculatedRelease = (_currentZRotation - ReleaseAfterRotatedDegrees) + 360;
                }
            }
        }

        _attracted = true;
    }

    public void OnTriggerExit(Collider other)
    {
        if (!_attracted) return;
        if (!other.tag.Equals("Magnet")) return;

        // disable colliders
        foreach (Collider c in _colliders)
        {
            c.enabled = false;
        }

        _attracted = false;
        Physics.gravity = new Vector3(1, -9.81f, 0);

        // create snapshot
        GameManager.Instance.LevelManager.PlayerDataRecorder.TakeSnapshot(this);
        LoggingEnabled = false;
    }

    public ObjectSnapshot TakeSnapshot()
    {
        // Extra holds only the attracted flag; SetSnapshot reads it back at index 0.
        ObjectSnapshot snapshot = new ObjectSnapshot(1);

        snapshot.Extra.Add(_attracted);

        return snapshot;
    }

    public void SetSnapshot(ObjectSnapshot snapshot)
    {
        // A restored true leaves gravity to the next Update after the rewind ends, using the
        // _board from the last enter; false resets gravity at once.
        _attracted = (bool)snapshot.Extra[0];

        if (!_attracted)
        {
            Physics.gravity = new Vector3(1, -9.81f, 0);
        }
    }

    public void RewindStarted()
    {
        // While this is set, Update exits early and OnTriggerEnter skips recomputing the release
        // angle.
        _isRewinding = true;
    }

    public void RewindEnded()
    {
        _isRewinding = false;
    }
}

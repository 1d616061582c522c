/*
 * Makes a rigidbody object rewindable through the level's recorder. Each snapshot carries the
 * transform and the rigidbody. Restoring a snapshot sets position and Z rotation but keeps the
 * starting depth and X/Y angles, and it logs the stored motion. During a rewind the body is
 * kinematic. RewindEnded makes it dynamic again with the motion from the last restored snapshot.
 */
using System;
using UnityEngine;
using FennoRo.GamePlay;

[RequireComponent(typeof(Rigidbody))]
public class PhysicsObjectRewindable : MonoBehaviour, IRewindable
{
    private Transform _transform;
    private Rigidbody _rigidbody;
    private Vector3 _loggedVelocity;

    private Vector3 _originalPosition;
    private Quaternion _originalRotation;

    public bool LoggingEnabled { get; private set; }

    public bool WillRecordContinuously { get; private set; }

    public void Start()
    {
        WillRecordContinuously = false;

        _transform = transform;
        _rigidbody = GetComponent<Rigidbody>();
        if (_rigidbody == null)
            Debug.LogError("Error in PhysicsObjectRewindable: no Rigidbody component attached.");

        _originalPosition = _transform.position;
        _originalRotation = _transform.rotation;

        GameManager.Instance.LevelManager.PlayerDataRecorder.AddToRecorder(this);
        LoggingEnabled = true;
    }

    public ObjectSnapshot TakeSnapshot()
    {
        var snapshot = new ObjectSnapshot(0) { Transform = _transform };
        snapshot.AddRigidbody(_rigidbody);

        return snapshot;
    }

    public void SetSnapshot(ObjectSnapshot snapshot)
    {
        try
        {
            Vector3 tempPosition;
            if (snapshot.Get3DPosition(out tempPosition))
            {
                // The object stays on its original Z plane whatever the snapshot holds.
                tempPosition.z = _originalPosition.z;
                _transform.position = tempPosition;
            }

            Quaternion tempRotation;
            if (snapshot.Get3DRotation(out tempRotation))
            {
                // Only the snapshot's Z angle is used; X and Y come from the starting rotation.
                tempRotation = Quaternion.Euler(_originalRotation.eulerAngles.x, _originalRotation.eulerAngles.y, tempRotation.eulerAngles.z);
                _transform.rotation = tempRotation;
            }

            // _loggedVelocity packs X/Y velocity with the angular Z speed in its z slot; e.g.
            // velocity (3,-1) and spin 2 give (3,-1,2).
            _loggedVelocity.x = snapshot.Velocities[0].x;
            _loggedVelocity.y = snapshot.Velocities[0].y;
            _loggedVelocity.z = snapshot.AngularVelocities[0];
        }
        catch (Exception)
        {
            // Failures, such as empty velocity lists, are logged rather than thrown; position or
            // rotation already applied stays applied.
            Debug.LogError("Error in FireBall: wrong type of snapshot set.");
        }
    }

    public void RewindStarted()
    {
        // Kinematic, so physics does not move the body between restored snapshots.
        _rigidbody.isKinematic = true;
    }

    public void RewindEnded()
    {
        _rigidbody.isKinematic = false;
        // Motion is limited to the XY plane and spin to the Z axis, matching what SetSnapshot
        // logs.
        _rigidbody.velocity = new Vector3(_loggedVelocity.x, _loggedVelocity.y, 0);
        _rigidbody.angularVelocity = new Vector3(0, 0, _loggedVelocity.z);
    }
}

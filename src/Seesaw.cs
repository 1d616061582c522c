/*
 * Drives the seesaw's launch animation and records it for rewinds. SeesawTrigger calls Activate,
 * which snapshots the state before launch, plays the animation and marks the catapult used.
 * LoggingEnabled stays true from activation until 90% of the clip has played. Snapshots store the
 * animation time and the catapult's Used flag, and restoring one scrubs the animation to that
 * time. RewindEnded resets the animation to its start and re-arms SeesawTrigger.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using FennoRo.GamePlay;

public class Seesaw : MonoBehaviour, IRewindable
{
    public YetiCatapult YetiCatapult;
    private Transform _transform;
    private AnimationState _animationState;

    public bool LoggingEnabled { get; private set; }

    public bool WillRecordContinuously { get; private set; }

    // Use this for initialization
    public void Start()
    {
        WillRecordContinuously = false;
        GameManager.Instance.LevelManager.PlayerDataRecorder.AddToRecorder(this);

        _transform = transform;
        YetiCatapult.Used = false;

        // Depends on a child with this exact name carrying an Animation with a SeesawAnimation
        // clip.
        Transform visualAndCatapult = _transform.FindChild("SeesawVisualAndCatapult");
        _animationState = visualAndCatapult.animation["SeesawAnimation"];
        if (_animationState == null)
        {
            Debug.LogError("Error: Could not find _animationState in Seesaw.cs start()");
        }
    }

    // Update is called once per frame
    public void Update()
    {
        if (!LoggingEnabled) return;

        // E.g. a 2-second clip stops logging at 1.8s.
        if (_animationState.time >= _animationState.length * 0.9f)
        {
            LoggingEnabled = false;
        }
    }

    public void Activate()
    {
        // The snapshot is taken before playing, so a rewind returns the seesaw unlaunched with
        // Used as it was.
        GameManager.Instance.LevelManager.PlayerDataRecorder.TakeSnapshot(this);
        LoggingEnabled = true;

        _transform.GetChild(1).animation.Play();
        _animationState.enabled = true;
        _animationState.speed = 1;
        YetiCatapult.Used = true;
        YetiCatapult.ResetTrigger(true);
    }

    private void SetAnimationTime(float time)
    {
        _animationState.enabled = true;
        // Enabled with full weight, so the pose at the given time applies even while speed is 0
        // during a rewind.
        _animationState.weight = 1;
        _animationState.time = time;
    }


    public ObjectSnapshot TakeSnapshot()
    {
        var snapshot = new ObjectSnapshot(1)
        {
            AngularVelocities = new List<float>() { _animationState.time }
        };
        snapshot.Extra.Add(YetiCatapult.Used);

        return snapshot;
    }

    public void SetSnapshot(ObjectSnapshot snapshot)
    {
        try
        {
            SetAnimationTime(snapshot.AngularVelocities[0]);
            YetiCatapult.Used = (bool) snapshot.Extra[0];
        }
        catch (Exception)
        {
            Debug.LogError("Error in Seesaw: could not set snapshot.", gameObject);
        }
    }

    public void RewindStarted()
    {
        // Frozen, so only restored snapshots move the pose.
        _animationState.speed = 0;
    }

    public void RewindEnded()
    {
        _animationState.enabled = false;
        _animationState.speed = 0;
        _animationState.time = 0;

        LoggingEnabled = false;
        // The path must match the hierarchy, or Find returns null.
        _transform.Find("SeesawVisualAndCatapult").Find("SeesawTrigger").GetComponent<SeesawTrigger>().ResetTrigger();
    }
}

/*
 * A power-up that, on pickup, attaches one shared rocket to the player's snowboard and pushes the
 * player for BoostDuration seconds. Update then steps _boostTimer through negative stages: it
 * releases the rocket, then waits until speed falls below the player's maximum before turning the
 * velocity cap back on, and it takes a snapshot at each stage. Snapshots store the timer and
 * rocket ownership, so a rewind can re-attach, release or hide the rocket. The rewind callbacks
 * pause Update and the particles.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using FennoRo.GamePlay;

public class FireworkPower : PowerUp
{
    private const int BoostMultiplyer = 60;
    private bool _released;
    /// <summary>
    /// The field is static, so every FireworkPower shares one rocket. FireworkPowerCreator marks
    /// which instance owns it, and destroying any instance destroys the rocket.
    /// </summary>
    private static Firework _firework;
    private bool _isRewinding;
    /// <summary>
    /// The stages are: above 0 boosting, -1 release pending, -2 waiting for speed to drop, -3 done.
    /// float.MinValue is the idle state before pickup and falls through every branch.
    /// </summary>
    private float _boostTimer = float.MinValue;

    public float BoostForce = 10f;

    public float BoostDuration = 3f;

    public void OnDestroy()
    {
        if (_firework != null)
        {
            Destroy(_firework.gameObject);
            _firework = null;
        }
    }

    public void Update()
    {
        if (_firework == null || Yeti == null || Yeti.IsCrashing || _isRewinding)
        {
            return;
        }

        if (_boostTimer > 0)
        {
            _boostTimer -= Time.deltaTime;

            // At deltaTime 1/60 with BoostForce 10, this adds (10, 1, 0) per frame, in the
            // player's local frame.
            Vector3 force = new Vector3(BoostForce, 1f, 0f) * Time.deltaTime * BoostMultiplyer;
            Yeti.AddRelativeForce(force);

            if(_boostTimer <= 0)
            {
                // The timer is pinned to exactly -1, so the next frame enters the release stage
                // whatever the overshoot was.
                _boostTimer = -1f;
            }
        }
        else if(_boostTimer >= -1f)
        {
            _firework.Release();
            GameManager.Instance.LevelManager.PlayerDataRecorder.TakeSnapshot(this);
            _boostTimer = -2f;
            LoggingEnabled = false;
        }
        else if(_boostTimer >= -2f)
        {
            // Speeds are compared as squares, so no square root is needed. Until speed drops below
            // MaximumVelocity, the cap stays off and this stage repeats every frame.
            if (Yeti.MainRigidbody.velocity.sqrMagnitude < Yeti.MaximumVelocity * Yeti.MaximumVelocity)
            {
                Yeti.VelocityCapped = true;
                GameManager.Instance.LevelManager.PlayerDataRecorder.TakeSnapshot(this);
                _boostTimer = -3f;
            }
        }
    }

    public override ObjectSnapshot TakeSnapshot()
    {
        ObjectSnapshot snapshot = base.TakeSnapshot();
        // SetSnapshot reads this layout back: the timer in AngularVelocities[0], Extra[0] the base
        // IsCollected, Extra[1] the released flag, Extra[2] whether this instance owns the rocket,
        // and Extra[3] the rocket's parent, or null when not the owner.
        snapshot.AngularVelocities = new List<float> { _boostTimer };
        snapshot.Extra.Add(_released);
        snapshot.Extra.Add(_firework.FireworkPowerCreator == this);
        snapshot.Extra.Add(_firework.FireworkPowerCreator == this ? _firework.Transform.parent : null);

        return snapshot;
    }

    public override void SetSnapshot(ObjectSnapshot snapshot)
    {
        base.SetSnapshot(snapshot);
        try
        {
            _boostTimer = snapshot.AngularVelocities[0];
            LoggingEnabled = _boostTimer >= 0f;
            _released = (bool) snapshot.Extra[1];

            bool activated = (bool) snapshot.Extra[2];
            // There are three cases. If ownership was lost since the snapshot, the rocket is
            // hidden. If it was owned then but not now, the rocket is rebuilt. If it is owned in
            // both, attached versus released is matched by comparing the saved parent with the
            // level transform.
            if (!activated && _firework.FireworkPowerCreator == this)
            {
                _firework.FireworkPowerCreator = null;
                _firework.Hide();
            }
            else if (activated && _firework.FireworkPowerCreator != this)
            {
                CreateRocket();
            }
            else if(_firework.FireworkPowerCreator == this)
            {
                Transform parent = snapshot.Extra[3] as Transform;
                Transform levelTransform = GameManager.Instance.LevelManager.Transform;
                if (parent != levelTransform && _firework.Transform.parent == levelTransform)
                {
                    _firework.AttachTo(Yeti.Snowboard.transform);
                }
                else if(parent == levelTransform)
                {
                    _firework.Release();
                }
            }
        }
        catch (Exception)
        {
            Debug.LogError("Error in FireworkPower: could not set snapshot, some data is not correct.");
        }
    }

    public override void RewindStarted()
    {
        _isRewinding = true;
        if (_firework.FireworkPowerCreator != this)
        {
            return;
        }

        _firework.HideParticles();
    }

    public override void RewindEnded()
    {
        _isRewinding = false;
        if (_firework.FireworkPowerCreator != this)
        {
            return;
        }

        _firework.ShowParticles();
    }

    protected override void Activate()
    {
        base.Activate();

        CreateRocket();

        _boostTimer = BoostDuration;
        Yeti.VelocityCapped = false;
        LoggingEnabled = true;
    }

    public override void PreCache()
    {
        base.PreCache();

        if (_firework == null)
        {
            GameObject gameObject = Instantiate(Resources.Load("Prefabs/PowerUps/Firework")) as GameObject;
            if (gameObject == null)
            {
                Debug.LogError("Error in FireworkPower: could not load Firework prefab from resources.", base.gameObject);
                return;
            }

            _firework = gameObject.GetComponent<Firework>();
            if (_firework == null)
            {
                Debug.LogError("Error in FireworkPower: could not find Firework script on game object.", gameObject);
            }
        }
    }

    private void CreateRocket()
    {
        // ShowParticles must follow AttachTo, because it does nothing until the rocket is active.
        _firework.FireworkPowerCreator = this;
        _firework.AttachTo(Yeti.Snowboard.transform);
        _firework.ShowParticles();
    }
}

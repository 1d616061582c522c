/*
 * A power-up that reverses global physics gravity on pickup and records its sign so rewinds can
 * restore it.
 */
using System.Collections.Generic;
using UnityEngine;
using FennoRo.GamePlay;
using System;

public class GravitySwitchPower : PowerUp
{
    private static float _defaultGravityY;

    public override void Start()
    {
        base.Start();
        _defaultGravityY = Physics.gravity.y;
    }


    public void Update()
    {

    }

    public override ObjectSnapshot TakeSnapshot()
    {
        ObjectSnapshot snapshot = base.TakeSnapshot();

        snapshot.AngularVelocities = new List<float> { Physics.gravity.y };

        return snapshot;
    }

    public override void SetSnapshot(ObjectSnapshot snapshot)
    {
        base.SetSnapshot(snapshot);
        try
        {
            float gravityY = snapshot.AngularVelocities[0];

            // Only the saved sign matters. The magnitude comes from the captured default through
            // Mathf.Abs, so a default captured while gravity was flipped still works: a default of
            // -9.81 and a saved 9.81 give (0, 9.81, 0).
            Physics.gravity = gravityY < 0f ? new Vector3(0f, -Mathf.Abs(_defaultGravityY), 0f) : new Vector3(0f, Mathf.Abs(_defaultGravityY), 0f);
        }
        catch (Exception)
        {
            Debug.LogError("Error in GravitySwitchPower: could not set snapshot, some data is not correct.");
        }
    }

    protected override void Activate()
    {
        base.Activate();

        LoggingEnabled = true;
        Physics.gravity = -Physics.gravity;
    }
}

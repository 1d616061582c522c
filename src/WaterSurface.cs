/*
 * Applies lift and drag forces to the player while the snowboard or the body stays inside this
 * water trigger. For the snowboard, the board's z rotation (mirrored when moving left) selects
 * full lift, tapering lift or none. Horizontal drag shrinks as lift grows. The body alone receives
 * only drag.
 */
using UnityEngine;
using FennoRo.GamePlay;

[RequireComponent(typeof(Collider))]
public class WaterSurface : MonoBehaviour
{
    public float MinRotZAngle;
    public float MaxRotZForwardDecayAngle = 15.0f;
    public float MaxRotZAngle = 20.0f;
    public float MaxRotZDecayAngle = 90.0f;

    private ParticleSystem _splashParticleSystem;
    private float _lastSplashTime;
    private float _maxForwardDecayAngle;

    public void Awake()
    {
        // With the default of 15 degrees this is 345, the start of the band where the board tilts
        // forward.
        _maxForwardDecayAngle = 360.0f - MaxRotZForwardDecayAngle;
    }

    public void OnTriggerStay(Collider other)
    {
        var player = GameManager.Instance.LevelManager.YetiPlayer;

        var z = 0.0f;
        var y = 0.0f;
        if (other.tag.Equals("Snowboard"))
        {
            if (player.IsCrashing) return;

            var rotZ = player.Transform.eulerAngles.z;
            // Moving left mirrors the angle, for example 10 becomes 350, so the bands below apply
            // in both directions.
            if (player.MainRigidbody.velocity.x < 0.0f)
                rotZ = (rotZ * -1.0f) + 360.0f;

            var factor = 0.0f;
            if (rotZ <= MaxRotZAngle && rotZ >= MinRotZAngle) // max boost
            {
                factor = 1.0f;
                // Lift cancels the downward velocity and adds 9.81 scaled by horizontal speed
                // divided by MaximumVelocity, then is scaled by frame time.
                y = ((-player.MainRigidbody.velocity.y) + 9.81f * Mathf.Abs(player.MainRigidbody.velocity.x / player.MaximumVelocity)) * factor * Time.deltaTime * 200;
            }
            else if(rotZ <= MaxRotZDecayAngle) // boost decay, snowboard when flat
            {
                // For example, rotZ 45 with the defaults gives (90-45-20)/90 ≈ 0.28, which maps to
                // about 0.64. In this band the factor stays between 0.5 and 1.
                factor = (MaxRotZDecayAngle - rotZ - MaxRotZAngle) / MaxRotZDecayAngle;
                factor = Mathf.Abs(factor * 0.5f) + 0.5f;
                y = ((-player.MainRigidbody.velocity.y) + 9.81f * Mathf.Abs(player.MainRigidbody.velocity.x / player.MaximumVelocity)) * factor * Time.deltaTime * 200;
            }
            else if (rotZ >= _maxForwardDecayAngle) // snowboard facing forward
            {
                // For example, rotZ 352 gives (352-345)/15 ≈ 0.47, which maps to about 0.73.
                // Angles between MaxRotZDecayAngle and this band leave factor 0 and produce no
                // lift.
                factor = (rotZ - _maxForwardDecayAngle) / MaxRotZForwardDecayAngle;
                factor = Mathf.Abs(factor * 0.5f) + 0.5f;
                y = ((-player.MainRigidbody.velocity.y) + 9.81f * Mathf.Abs(player.MainRigidbody.velocity.x / player.MaximumVelocity)) * factor * Time.deltaTime * 200;
            }
            // Drag opposes horizontal velocity: with factor 1 there is none, and with factor 0 it
            // is at full strength.
            z = -(player.MainRigidbody.velocity.x * (1.0f - factor)) * Time.deltaTime * 200;
        }
        else if (other.tag.Equals("Player"))
        {
            z = -player.MainRigidbody.velocity.x * Time.deltaTime * 50;
        }

        // Colliders with any other tag reach this line with a zero force.
        player.AddForce(new Vector3(z, y));
    }
}

/*
 * Moves PistonTop between its position at Awake and MaxHeight above it, at Speed units per second.
 * A Player entering sets it rising and leaving sets it sinking back. After the first entry only
 * one of the two flags is set, and Update moves toward that flag's target.
 */
using UnityEngine;

public class PistonTrigger : MonoBehaviour
{
    bool _pistonActivated;
    bool _pistonDeactivated;

    public Transform PistonTop;
    public float MaxHeight;
    public float Speed;

    Vector3 _maxPosition;
    Vector3 _minPosition;

    public void Awake()
    {
        if (PistonTop == null)
        {
            Debug.Log("Error in PistonTrigger.cs: Forgot to assign PistonTop");
        }

        // The targets are captured only when PistonTop is assigned; e.g. a top at y=2 with
        // MaxHeight 3 rises to 5 and returns to 2.
        if (PistonTop != null)
        {
            _maxPosition = PistonTop.position;
            _maxPosition.y += MaxHeight;
            _minPosition = PistonTop.position;
        }
    }

    public void Update()
    {
        // MoveTowards stops at the target without overshoot; Speed 4 at 60 frames per second moves
        // about 0.067 per frame.
        if (_pistonActivated) PistonTop.position = Vector3.MoveTowards(PistonTop.position, _maxPosition, Speed * Time.deltaTime);
        if (_pistonDeactivated) PistonTop.position = Vector3.MoveTowards(PistonTop.position, _minPosition, Speed * Time.deltaTime);
    }

    public void OnTriggerEnter(Collider other)
    {
        if (_pistonActivated) return;
        if (!other.tag.Equals("Player")) return;

        _pistonActivated = true;
        _pistonDeactivated = false;
    }

    public void OnTriggerExit(Collider other)
    {
        if (!_pistonActivated) return;
        if (!other.tag.Equals("Player")) return;

        _pistonActivated = false;
        _pistonDeactivated = true;
    }
}

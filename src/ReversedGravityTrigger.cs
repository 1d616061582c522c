/*
 * Flips global gravity while a Player-tagged collider is inside. Entry and the matching exit each
 * negate Physics.gravity, so exit brings back whatever gravity was in effect before entry.
 */
using UnityEngine;

public class ReversedGravityTrigger : MonoBehaviour
{
    bool _gravityChanged;

    public void OnTriggerEnter(Collider other)
    {
        if (_gravityChanged) return;
        if (!other.tag.Equals("Player")) return;
        _gravityChanged = true;
        // Physics.gravity is global, so every rigidbody in the scene is affected.
        Physics.gravity *= -1;
    }

    public void OnTriggerExit(Collider other)
    {
        if (!_gravityChanged) return;
        if (!other.tag.Equals("Player")) return;
        _gravityChanged = false;
        Physics.gravity *= -1;
    }
}

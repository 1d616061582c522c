/*
 * Zeroes global physics gravity while a Player-tagged collider is inside, and sets it to a fixed
 * 9.8 downward on the matching exit.
 */
using UnityEngine;

public class NoGravityTrigger : MonoBehaviour
{
    bool _gravityChanged;

    public void OnTriggerEnter(Collider other)
    {
        if (_gravityChanged) return;
        if (!other.tag.Equals("Player")) return;
        _gravityChanged = true;
        // Physics.gravity is global, so every rigidbody in the scene loses gravity, not only the
        // player.
        Physics.gravity *= 0;
    }

    public void OnTriggerExit(Collider other)
    {
        if (!_gravityChanged) return;
        if (!other.tag.Equals("Player")) return;
        _gravityChanged = false;
        Physics.gravity = new Vector3(0, -9.8f, 0);
    }
}

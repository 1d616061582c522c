/*
 * A child trigger of a Stalactite. When it touches a Ground-tagged collider it clears the parent's
 * loose flag, which stops the fall and zeroes the timer.
 */
using UnityEngine;

public class StalactiteBreakFall : MonoBehaviour
{
    private Stalactite _stalactiteMainScript;

	// Use this for initialization
	public void Start ()
    {
        // Assumes the Stalactite is on the direct parent.
        _stalactiteMainScript = transform.parent.GetComponent<Stalactite>();
	}

    public void OnTriggerEnter(Collider other)
    {
        if (other.tag != "Ground") return;

        _stalactiteMainScript.IsStalactiteLoose = false;
    }
	
}

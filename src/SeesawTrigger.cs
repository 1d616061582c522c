/*
 * Fires the Seesaw two levels up when OtherColliderObject's collider enters. It then disables its
 * own collider until ResetTrigger, which Seesaw.RewindEnded calls.
 */
using UnityEngine;

public class SeesawTrigger : MonoBehaviour
{
    public GameObject OtherColliderObject;

    private Seesaw _seesaw;

    // Use this for initialization
    public void Start()
    {
        // Assumes the Seesaw sits on the grandparent transform.
        _seesaw = transform.parent.parent.GetComponent<Seesaw>();
        if (_seesaw == null)
            Debug.LogError("Error: Could not find Component<Seesaw> in SeesawTrigger.cs start()", gameObject);   
    }

    public void OnTriggerEnter(Collider other)
    {
        // Any collider other than that object's is ignored.
        if (OtherColliderObject.collider != other)
            return;

        _seesaw.Activate();
        collider.enabled = false;
    }

    public void ResetTrigger()
    {
        collider.enabled = true;
    }
}

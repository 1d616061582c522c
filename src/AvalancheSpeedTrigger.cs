/*
 * When an Avalanche-tagged collider enters, saves the assigned avalanche's Speed and replaces it
 * with this trigger's Speed; with RevertSpeedOnExit, exiting restores the saved value.
 */
using UnityEngine;

[RequireComponent(typeof(Collider))]
public class AvalancheSpeedTrigger : MonoBehaviour
{
    public Avalanche Avalanche;

    public float Speed;

    public bool RevertSpeedOnExit;

    private float _previousSpeed;

    public void Start()
    {
        if (Avalanche == null)
        {
            Debug.LogError("Error in AvalancheSpeedTrigger: Avalanche not set in inspector.", gameObject);
        }
    }

    public void OnTriggerEnter(Collider other)
    {
        if (other.tag != "Avalanche")
        {
            return;
        }

        // Saved on every enter, so a second enter before an exit overwrites it. The inspector
        // Avalanche is changed, not the object that entered.
        _previousSpeed = Avalanche.Speed;

        Avalanche.Speed = Speed;
    }

    public void OnTriggerExit(Collider other)
    {
        if (!RevertSpeedOnExit)
        {
            return;
        }
        if (other.tag != "Avalanche")
        {
            return;
        }

        Avalanche.Speed = _previousSpeed;
    }
}

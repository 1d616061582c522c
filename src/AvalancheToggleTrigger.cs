/*
 * When a Player-tagged collider enters, enables or disables the assigned avalanche according to
 * On.
 */
using UnityEngine;

[RequireComponent(typeof(Collider))]
public class AvalancheToggleTrigger : MonoBehaviour
{
    public Avalanche Avalanche;

    public YetiPlayer YetiPlayer;

    public bool On;

    private Collider _yetiCollider;

    public void Start()
    {
        if (Avalanche == null)
        {
            Debug.LogError("Error in AvalancheToggleTrigger: Avalanche not set in inspector.", gameObject);
        }

        if (YetiPlayer == null)
        {
            Debug.LogError("Error in AvalancheToggleTrigger: YetiPlayer not set in inspector.", gameObject);
        }
    }

    public void OnTriggerEnter(Collider other)
    {
        if(!other.tag.Equals("Player")) return;
        // Entries while the yeti is crashing leave the avalanche unchanged.
        if (YetiPlayer.IsCrashing)
        {
            return;
        }

        if (On)
        {
            // Enable records a snapshot first, so a rewind can restore the state before this
            // toggle.
            Avalanche.Enable();
        }
        else
        {
            Avalanche.Disable();
        }
    }
}

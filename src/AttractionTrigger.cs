using UnityEngine;

/// <summary>
/// Placed on a trigger collider on which the attraction should happen. Detects players and calls the parent on collision.
/// </summary>
public class AttractionTrigger : MonoBehaviour
{
    /// <summary>
    /// Shared by all coins, and read only in Start, so changing it later affects only coins created
    /// afterwards.
    /// </summary>
    public static float AttractionRange { get; set; }

    public Coin Coin;

    public void Awake()
    {
        if (Coin == null)
        {
            Debug.LogError("Error in AttractionTrigger: Coin not set in the inspector.", gameObject);
        }
    }

    public void Start()
    {
        // Only a 2D circle collider gets the range; other collider shapes keep their own size.
        CircleCollider2D collider = this.collider2D as CircleCollider2D;
        if (collider != null)
        {
            collider.radius = AttractionRange;
        }
    }

    /// <summary>
    /// Tell the coin that a player has entered the attraction trigger, so that
    /// it is attracted towards the player.
    /// </summary>
    public void OnTriggerEnter2D(Collider2D other)
    {
        if (!other.tag.Equals("Player"))
        {
            return;
        }

        Coin.Attract();
    }
}

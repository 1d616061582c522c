/*
 * Crashes the scene's yeti when a Player-tagged collider enters this trigger; the yeti is looked
 * up once at Start from the level manager.
 */
using UnityEngine;
using FennoRo.GamePlay;

/// <summary>
/// Script that determines if an object is too low.
/// </summary>
[RequireComponent(typeof(Collider))]
public class DeathZone : MonoBehaviour
{
	private YetiPlayer _yetiPlayer;

    public void Start()
    {
        _yetiPlayer = GameManager.Instance.LevelManager.YetiPlayer;
        if (_yetiPlayer == null)
        {
            Debug.LogError("Error in DeathZone: YetiPlayer not found in the scene.", gameObject);
        }
    }

	public void OnTriggerEnter(Collider other)
	{
        if (other.tag == "Player")
        {
            // Crashes the cached yeti, not a component on the entering collider.
            _yetiPlayer.Crash();   
        }
	}
}

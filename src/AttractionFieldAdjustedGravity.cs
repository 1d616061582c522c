/*
 * When a Player-tagged collider enters, sets global gravity once to the vector from the player to
 * this object; exiting resets it to (1, -9.81, 0).
 */
using UnityEngine;
using FennoRo.GamePlay;

public class AttractionFieldAdjustedGravity : MonoBehaviour
{
    public void OnTriggerEnter(Collider other)
    {
        if(!other.tag.Equals("Player")) return;
        
        Vector3 magneticDirection = transform.position - GameManager.Instance.LevelManager.YetiPlayer.Transform.position;
        // The vector is not normalized, so its length is the distance: a player at (4,2,0) and
        // this object at (10,0,0) give gravity (6,-2,0).
        Physics.gravity = magneticDirection;
    }

    public void OnTriggerExit(Collider other)
    {
        if(!other.tag.Equals("Player")) return;
        Physics.gravity = new Vector3(1,-9.81f,0);
    }
}

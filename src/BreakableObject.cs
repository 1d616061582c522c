/*
 * Reacts when OtherColliderObject's collider enters this object's trigger by deactivating this
 * object and, if a particle prefab is assigned, spawning it at this object's position.
 */
using UnityEngine;

public class BreakableObject : MonoBehaviour {
    
    public GameObject OnBreakParticleSystem = null;
    
    public GameObject OtherColliderObject = null;
    
    private Transform _transform;
    
	public void Start () {
	    _transform = transform;
	}
    
    public void OnTriggerEnter(Collider other) {
        
        // Triggers from every other collider are ignored, so OtherColliderObject needs an assigned
        // value.
        if (OtherColliderObject.collider != other)
            return;
        
        gameObject.SetActive(false);
        
        if (OnBreakParticleSystem != null)
            Instantiate(OnBreakParticleSystem, _transform.position, Quaternion.identity);
    }
}

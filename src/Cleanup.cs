/*
 * Destroys the GameObject once LifeTime, counted down each frame, reaches zero.
 */
using UnityEngine;

public class Cleanup : MonoBehaviour
{
    public float LifeTime = 1.0f;
	
	public void Update()
	{
	    LifeTime -= Time.deltaTime;
		
        if (LifeTime <= 0)
        {
            Destroy(gameObject);
        }
	}
}

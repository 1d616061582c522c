/*
 * Spins the object each frame by Speed degrees per second around its local axes.
 */
using UnityEngine;

public class Rotate : MonoBehaviour
{
    public Vector3 Speed;
    private Transform _transform;

    public void Awake()
    {
        _transform = transform;
    }

    public void Update()
    {
        _transform.Rotate(Time.deltaTime * Speed);
    }
}

/*
 * Rotates its object each frame by RotationSpeeds times the frame time, in degrees per second.
 */
using UnityEngine;

public class Spin : MonoBehaviour
{
    private Transform _transform;
    public Vector3 RotationSpeeds = new Vector3(0, 0, 1);

    public void Awake()
    {
        _transform = transform;
    }

    public void Update()
    {
        _transform.Rotate(RotationSpeeds*Time.deltaTime);
    }
}

/*
 * Pins the object's local position to its Awake value by rewriting it every frame.
 */
using UnityEngine;

public class KeepPosition : MonoBehaviour
{
    private Transform _transform;
    private Vector3 _localPosition;

    public void Awake()
    {
        _transform = transform;
        _localPosition = _transform.localPosition;
    }

    public void Update()
    {
        _transform.localPosition = _localPosition;
    }
}

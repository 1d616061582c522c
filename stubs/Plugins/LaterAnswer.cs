// Not a stand-in of its own: how the plug-in stand-ins (Unibill, Facebook) answer on a later frame,
// as the plug-ins' native side does.
using System;
using UnityEngine;

/// <summary>
/// An object that gives an answer in its Update once the given real seconds have passed, then goes.
/// </summary>
internal class LaterAnswer : MonoBehaviour
{
    private Action _answer;

    private float _seconds;

    private float _startTime = -1f;

    internal static void Give(string name, float seconds, Action answer)
    {
        LaterAnswer later = new GameObject(name).AddComponent<LaterAnswer>();
        later._seconds = seconds;
        later._answer = answer;
    }

    public void Update()
    {
        if (_startTime < 0f)
        {
            _startTime = Time.realtimeSinceStartup;
        }
        if (Time.realtimeSinceStartup - _startTime < _seconds)
        {
            return;
        }
        Destroy(gameObject);
        _answer();
    }
}

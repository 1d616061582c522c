// Stand-in for NGUI 2's SpringPanel (NGUI not available here): springs a panel to a local position
// over frames in unscaled time, moving its clip range the other way so the clipped area stays put.
using UnityEngine;

public class SpringPanel : MonoBehaviour
{
    private Vector3 _target;
    private float _strength;
    private float _threshold;

    public static SpringPanel Begin(GameObject go, Vector3 pos, float strength)
    {
        SpringPanel spring = go.GetComponent<SpringPanel>();
        if (spring == null)
        {
            spring = go.AddComponent<SpringPanel>();
        }
        spring._target = pos;
        spring._strength = strength;
        spring._threshold = 0f;
        spring.enabled = true;
        return spring;
    }

    /// <summary>
    /// Closes the gap by 1 - e^(-strength * dt) each frame and stops within 0.5% of the start
    /// distance, as NGUI's spring does.
    /// </summary>
    private void Update()
    {
        Vector3 before = transform.localPosition;
        if (_threshold == 0f)
        {
            _threshold = (_target - before).magnitude * 0.005f;
        }
        Vector3 after = Vector3.Lerp(before, _target, 1f - Mathf.Exp(-_strength * Time.unscaledDeltaTime));
        if (_threshold >= (after - _target).magnitude)
        {
            after = _target;
            enabled = false;
        }
        transform.localPosition = after;

        UIPanel panel = GetComponent<UIPanel>();
        if (panel != null)
        {
            Vector4 clipRange = panel.clipRange;
            clipRange.x -= after.x - before.x;
            clipRange.y -= after.y - before.y;
            panel.clipRange = clipRange;
        }
    }
}

// Stand-in for NGUI 2's TweenPosition (NGUI not available here): tweens the local position.
using UnityEngine;

public class TweenPosition : UITweener<Vector3>
{
    /// <summary>
    /// Tweens go from its current local position to pos, reusing its TweenPosition if it has one.
    /// </summary>
    public static TweenPosition Begin(GameObject go, float duration, Vector3 pos)
    {
        return Begin<TweenPosition>(go, duration, go.transform.localPosition, pos);
    }

    protected override void OnUpdate(float factor)
    {
        transform.localPosition = Vector3.Lerp(from, to, factor);
    }
}

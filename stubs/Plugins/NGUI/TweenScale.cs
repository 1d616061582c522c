// Stand-in for NGUI 2's TweenScale (NGUI not available here): tweens the local scale.
using UnityEngine;

public class TweenScale : UITweener<Vector3>
{
    /// <summary>
    /// Makes the UITable above reposition on each step, so the rows follow the changing size.
    /// </summary>
    public bool updateTable;

    public static TweenScale Begin(GameObject go, float duration, Vector3 scale)
    {
        return Begin<TweenScale>(go, duration, go.transform.localScale, scale);
    }

    protected override void OnUpdate(float factor)
    {
        transform.localScale = Vector3.Lerp(from, to, factor);
        if (updateTable)
        {
            UITable table = NGUITools.FindInParents<UITable>(gameObject);
            if (table != null)
            {
                table.repositionNow = true;
            }
        }
    }
}

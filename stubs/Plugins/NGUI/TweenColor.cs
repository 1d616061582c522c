// Stand-in for NGUI 2's TweenColor (NGUI not available here): tweens the color of the widget on its
// object or below.
using UnityEngine;

public class TweenColor : UITweener<Color>
{
    /// <summary>
    /// Tweens the widget of go from its current color to color, reusing go's TweenColor if it has
    /// one.
    /// </summary>
    public static TweenColor Begin(GameObject go, float duration, Color color)
    {
        return Begin<TweenColor>(go, duration, go.GetComponentInChildren<UIWidget>().color, color);
    }

    protected override void OnUpdate(float factor)
    {
        UIWidget widget = GetComponentInChildren<UIWidget>();
        if (widget != null)
        {
            widget.color = new Color(
                Mathf.Lerp(from.r, to.r, factor),
                Mathf.Lerp(from.g, to.g, factor),
                Mathf.Lerp(from.b, to.b, factor),
                Mathf.Lerp(from.a, to.a, factor));
        }
    }
}

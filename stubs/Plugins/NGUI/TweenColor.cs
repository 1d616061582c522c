// Stand-in for NGUI 2's TweenColor (NGUI not available here): tweens the color of the widget on its
// object or below.
using UnityEngine;

public class TweenColor : UITweener
{
    public Color from = Color.white;
    public Color to = Color.white;

    /// <summary>
    /// Tweens the widget of go from its current color to color, reusing go's TweenColor if it has
    /// one.
    /// </summary>
    public static TweenColor Begin(GameObject go, float duration, Color color)
    {
        TweenColor tween = Begin<TweenColor>(go, duration);
        tween.from = go.GetComponentInChildren<UIWidget>().color;
        tween.to = color;
        return tween;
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

// Stand-in for NGUI 2's UIButtonColor (NGUI not available here): colors the button's widget with
// its default color; nothing is drawn.
using UnityEngine;

public class UIButtonColor : MonoBehaviour
{
    private bool _started;
    private Color _color = Color.white;

    /// <summary>
    /// Taken from the widget's color on first use, as NGUI does.
    /// </summary>
    public Color defaultColor
    {
        get
        {
            Init();
            return _color;
        }
        set
        {
            Init();
            _color = value;
        }
    }

    /// <summary>
    /// Gives the widget the default color, or NGUI's grey when the button is disabled.
    /// </summary>
    public void UpdateColor(bool shouldBeEnabled, bool immediate)
    {
        Init();
        UIWidget widget = GetComponentInChildren<UIWidget>();
        if (widget != null)
        {
            widget.color = shouldBeEnabled ? _color : new Color(0.5f, 0.5f, 0.5f, 1f);
        }
    }

    private void Init()
    {
        if (_started)
        {
            return;
        }
        _started = true;
        UIWidget widget = GetComponentInChildren<UIWidget>();
        if (widget != null)
        {
            _color = widget.color;
        }
    }
}

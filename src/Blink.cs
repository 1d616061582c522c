/*
 * Makes the object's child UI widgets or renderers blink. Awake prefers widgets and falls back to
 * renderers, removing this component if neither exists. Update then either fades widget alpha
 * along a sine wave or flips visibility each time the timer passes BlinkInterval.
 */
using UnityEngine;

public class Blink : MonoBehaviour
{
    public float BlinkInterval;
    public bool Fade;
    private float _timer;

    private Renderer[] _renderers;
    private UIWidget[] _widgets;

    public void Awake()
    {
        _widgets = GetComponentsInChildren<UIWidget>();

        // Fading is forced off without widgets, because only widget alpha can fade.
        if (_widgets.Length == 0)
        {
            Fade = false;
            _renderers = GetComponentsInChildren<Renderer>();

            if (_renderers.Length == 0)
            {
                Destroy(this);
            }
        }
    }

    public void Update()
    {
        if (Fade)
        {
            // The sine is shifted from -1..1 to 0..1; here BlinkInterval scales speed rather than
            // acting as seconds.
            var value = (Mathf.Sin(Time.realtimeSinceStartup * BlinkInterval) + 1.0f) / 2.0f;
            foreach (var widget in _widgets)
            {
                widget.alpha = value;
            }
        }
        else
        {
            _timer += Time.deltaTime;

            if (_timer >= BlinkInterval)
            {
                // Subtracting keeps the leftover time, e.g. an interval of 0.5 and a timer of 0.52
                // leaves 0.02.
                _timer -= BlinkInterval;

                if (_widgets.Length > 0)
                {
                    foreach (var widget in _widgets)
                    {
                        // Any alpha other than exactly 0 becomes 0.
                        widget.alpha = widget.alpha == 0 ? 1 : 0;
                    }
                }
                else
                {
                    foreach (var renderer in _renderers)
                    {
                        renderer.enabled = !renderer.enabled;
                    }
                }
            }  
        }
    }
}

// Stand-in for NGUI 2's UITweener (NGUI not available here): moves a value from `from` to `to`
// over `duration` seconds of frames and calls onFinished once at the end; nothing is drawn.
// UITweener<TValue> is the stand-ins' own: the from, to and Begin of the tweens of one value.
using UnityEngine;

public abstract class UITweener : MonoBehaviour
{
    public delegate void OnFinished(UITweener tween);

    /// <summary>
    /// This project's addition to NGUI: the name a view plays the tween by.
    /// </summary>
    public string Id = string.Empty;

    public int tweenGroup;
    public float duration = 1f;

    public OnFinished onFinished;

    private float _factor;
    private float _direction = 1f;

    protected static T Begin<T>(GameObject go, float duration) where T : UITweener
    {
        T tween = go.GetComponent<T>();
        if (tween == null)
        {
            tween = go.AddComponent<T>();
        }
        tween.duration = duration;
        tween._factor = 0f;
        tween._direction = 1f;
        tween.onFinished = null;
        tween.enabled = true;
        return tween;
    }

    /// <summary>
    /// Plays from where the tween is, forward (toward `to`) or backward (toward `from`).
    /// </summary>
    public void Play(bool forward)
    {
        _direction = forward ? 1f : -1f;
        enabled = true;
    }

    /// <summary>
    /// Goes back to the start of the current direction and applies it.
    /// </summary>
    public void Reset()
    {
        _factor = _direction < 0f ? 1f : 0f;
        OnUpdate(_factor);
    }

    /// <summary>
    /// This project's addition to NGUI: plays from the start of the given direction.
    /// </summary>
    public void ResetAndPlay(bool forward)
    {
        Play(forward);
        Reset();
    }

    /// <summary>
    /// Runs in unscaled time (NGUI's default), so the tween also plays while the game is paused.
    /// </summary>
    protected void Update()
    {
        _factor += (duration > 0f ? Time.unscaledDeltaTime / duration : 1f) * _direction;
        if (_direction > 0f ? _factor < 1f : _factor > 0f)
        {
            OnUpdate(_factor);
            return;
        }

        _factor = Mathf.Clamp01(_factor);
        OnUpdate(_factor);
        if (onFinished != null)
        {
            onFinished(this);
        }
        // The handler may have started this tween again; only a tween still at its end stops.
        if ((_factor == 1f && _direction > 0f) || (_factor == 0f && _direction < 0f))
        {
            enabled = false;
        }
    }

    /// <summary>
    /// Applies the tween at factor, from 0 (`from`) to 1 (`to`).
    /// </summary>
    protected abstract void OnUpdate(float factor);
}

public abstract class UITweener<TValue> : UITweener
{
    public TValue from;
    public TValue to;

    /// <summary>
    /// Tweens go from current to value, reusing go's tween of type T if it has one.
    /// </summary>
    protected static T Begin<T>(GameObject go, float duration, TValue current, TValue value) where T : UITweener<TValue>
    {
        T tween = Begin<T>(go, duration);
        tween.from = current;
        tween.to = value;
        return tween;
    }
}

/*
 * Fades a full-screen tinted texture in or out over a given duration. FadeIn or FadeOut starts a
 * fade only while none is running. Update advances the progress and sets the overlay alpha, and
 * OnGUI draws the overlay at that alpha on every GUI event.
 */
using UnityEngine;

public class CutsceneAnimationEvents : MonoBehaviour
{
    public Color OverlayColor;
    public Texture2D OverlayTexture;

    private enum Fade
    {
        None,
        In,
        Out
    }

    /// <summary>
    /// Alpha starts at 0, so the overlay is invisible until a fade out raises it.
    /// </summary>
    private Fade _currentFade;
    private float _fadeProgress;
    private float _fadeDuration;
    private float _overlayAlpha;

    public void Update()
    {
        if (_currentFade == Fade.None)
        {
            return;
        }
        _fadeProgress += Time.deltaTime;
        if (_currentFade == Fade.Out)
        {
            // With a duration of 2, half a second into a fade out gives an alpha of 0.25. When
            // progress reaches the duration, the alpha snaps to its end value and the state
            // resets.
            _overlayAlpha = _fadeProgress / _fadeDuration;
            if (_fadeProgress >= _fadeDuration)
            {
                _overlayAlpha = 1;
                _fadeProgress = 0;
                _currentFade = Fade.None;
            }
        }
        else
        {
            _overlayAlpha = 1 - _fadeProgress / _fadeDuration;
            if (_fadeProgress >= _fadeDuration)
            {
                _overlayAlpha = 0;
                _fadeProgress = 0;
                _currentFade = Fade.None;
            }
        }
    }

    public void OnGUI()
    {
        // Remember the previously used color to make sure that we don't accidentally draw other things with this one
        Color prevColor = GUI.color;
        GUI.color = new Color(OverlayColor.r, OverlayColor.g, OverlayColor.b, _overlayAlpha);
        GUI.DrawTexture(new Rect(0, 0, Screen.width, Screen.height), OverlayTexture);
        GUI.color = prevColor;
    }

    public void FadeIn(float duration)
    {
        if (_currentFade == Fade.None)
        {
            _currentFade = Fade.In;
            _fadeDuration = duration;
        }
    }

    public void FadeOut(float duration)
    {
        if (_currentFade == Fade.None)
        {
            _currentFade = Fade.Out;
            _fadeDuration = duration;
        }
    }
}

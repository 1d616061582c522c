/*
 * Eases Time.timeScale down to SlowMotionSpeed while a collider stays inside, and back to 1 after
 * it leaves, each over FadeTime. The recorder's rewind events pause the easing. When a rewind
 * ends, the sphere is checked for the player to decide the mode.
 */
using UnityEngine;
using FennoRo.GamePlay;

public class SlowMotion : MonoBehaviour
{
    private bool _isSlowMotion;
    private bool _isRewinding;

    public float SlowMotionSpeed = 0.1f;
    public float FadeTime = 0.5f;
    private float _defaultGameSpeed = 1.0f;
    private float _lerpFactor;


    public void Start()
    {
        GameManager.Instance.LevelManager.PlayerDataRecorder.RewindStarted += RewindStarted;
        GameManager.Instance.LevelManager.PlayerDataRecorder.RewindEnded += RewindEnded;
    }

    // Update is called once per frame
    public void Update()
    {
        if (!_isRewinding)
        {
            if (_isSlowMotion)
            {
                // Time.deltaTime shrinks with timeScale, so the fade takes longer in real time as
                // the game slows. E.g. with FadeTime 0.5 and SlowMotionSpeed 0.1, a _lerpFactor of
                // 0.5 gives a timeScale of 0.55.
                if (Time.timeScale > SlowMotionSpeed && _lerpFactor < 1)
                {
                    Time.timeScale = Mathf.Lerp(_defaultGameSpeed, SlowMotionSpeed, _lerpFactor);
                    _lerpFactor += Time.deltaTime / FadeTime;

                    // On overshoot the end value is applied and _lerpFactor returns to 0. Once
                    // timeScale equals the target, the outer check stops further easing.
                    if (_lerpFactor > 1)
                    {
                        _lerpFactor = 1;
                        Time.timeScale = Mathf.Lerp(_defaultGameSpeed, SlowMotionSpeed, _lerpFactor);
                        _lerpFactor = 0;
                    }
                }
            }
            else
            {
                if (Time.timeScale < _defaultGameSpeed && _lerpFactor < 1)
                {
                    Time.timeScale = Mathf.Lerp(SlowMotionSpeed, _defaultGameSpeed, _lerpFactor);
                    _lerpFactor += Time.deltaTime / FadeTime;

                    if (_lerpFactor > 1)
                    {
                        _lerpFactor = 1;
                        Time.timeScale = Mathf.Lerp(SlowMotionSpeed, _defaultGameSpeed, _lerpFactor);
                        _lerpFactor = 0;
                        _isSlowMotion = false;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Any collider staying inside counts, not only the player. _lerpFactor restarts only on the
    /// switch into slow motion.
    /// </summary>
    public void OnTriggerStay(Collider collider)
    {
        if (!_isSlowMotion)
        {
            _lerpFactor = 0;
        }
        _isSlowMotion = true;
    }

    public void OnTriggerExit(Collider collider)
    {
        if (_isSlowMotion)
        {
            _lerpFactor = 0;
        }
        _isSlowMotion = false;
    }

    private void RewindStarted(RecordData data, RewindEventArgs args)
    {
        _isRewinding = true;
    }

    private void RewindEnded(RecordData data, RewindEventArgs args)
    {
        _isRewinding = false;
        // The radius is half the scale's length; e.g. a scale of (2,2,2) gives about 1.73.
        var colliders = Physics.OverlapSphere(transform.position, Vector3.Magnitude(transform.localScale) / 2.0f);

        // The loop stops at the first Player. Non-player colliders found before it clear slow
        // motion, and with no overlaps the mode is left unchanged.
        foreach (var col in colliders)
        {
            if (col.tag == "Player")
            {
                _isSlowMotion = true;
                break;
            }
            else
            {
                _isSlowMotion = false;
                _lerpFactor = 0;
            }
        }
    }
}

/*
 * Wobbles an object along the yeti's up direction around its parent's position plus Offset. Both
 * the frequency and the amplitude of the wobble grow with the yeti's rigidbody speed. Rewind
 * events from the level's recorder hide the renderer and freeze the motion until the rewind ends.
 */
using UnityEngine;
using FennoRo.GamePlay;

public class ScarfTransform : MonoBehaviour
{
    private float _yetiSpeed;
    private bool _isrewinding;
    private Transform _transform;
    private Renderer _renderer;

    public Vector3 Offset;

    public void OnDestroy()
    {
        // Without a LevelManager, Start never subscribed, so there is nothing to unsubscribe.
        if (GameManager.Instance.LevelManager == null)
        {
            return;
        }

        GameManager.Instance.LevelManager.PlayerDataRecorder.RewindStarted -= CheckOnRewindStarted;
        GameManager.Instance.LevelManager.PlayerDataRecorder.RewindEnded -= CheckOnRewindEnded;
    }

    public void Start()
    {
        _transform = transform;
        _renderer = renderer;

        if (GameManager.Instance.LevelManager == null)
        {
            return;
        }

        GameManager.Instance.LevelManager.PlayerDataRecorder.RewindStarted += CheckOnRewindStarted;
        GameManager.Instance.LevelManager.PlayerDataRecorder.RewindEnded += CheckOnRewindEnded;
    }

    public void Update()
    {
        if (_isrewinding)
        {
            return;
        }

        if (GameManager.Instance.LevelManager == null)
        {
            return;
        }

        _yetiSpeed = GameManager.Instance.LevelManager.YetiPlayer.MainRigidbody.velocity.magnitude;

        // At a speed of 20, the frequency is 1 rad/s and the amplitude is 1/(12 - 2) = 0.1. At a
        // speed of 0, sin(0) gives no offset.
        float scaleY = _yetiSpeed / 20;
        float scaleX = 1.0f / (12 - _yetiSpeed / 10);
        float offset = Mathf.Sin(Time.time * scaleY) * scaleX;
         _transform.position = _transform.parent.position + Offset + GameManager.Instance.LevelManager.YetiPlayer.Transform.up * offset;
    }

    private void CheckOnRewindStarted(RecordData sender, RewindEventArgs args)
    {
        _renderer.enabled = false;
        _isrewinding = true;
    }

    private void CheckOnRewindEnded(RecordData sender, RewindEventArgs args)
    {
        _renderer.enabled = true;
        _isrewinding = false;
    }
}

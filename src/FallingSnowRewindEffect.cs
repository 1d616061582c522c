using UnityEngine;
using FennoRo.GamePlay;

/// <summary>
/// Simple effect to stop the falling snow particles in rewind mode, so it doesn't look like it's rewinding with the player.
/// </summary>
public class FallingSnowRewindEffect : MonoBehaviour
{
    #region Private fields

    private ParticleSystem _particleSystem;

    #endregion

    #region Public methods

    public void Start()
    {
        // These handlers are never removed here, so the recorder keeps a reference to this
        // component after it is destroyed.
        GameManager.Instance.LevelManager.PlayerDataRecorder.RewindStarted += RewindStarted;
        GameManager.Instance.LevelManager.PlayerDataRecorder.RewindEnded += RewindEnded;

        _particleSystem = GetComponent<ParticleSystem>();

        if (_particleSystem == null)
        {
            Debug.LogError("Error in FallingSnowRewindEffect: could not find the Particle System component.", gameObject);
        }
    }

    #endregion

    private void RewindStarted(RecordData data, RewindEventArgs args)
    {
        // Freezes the snow in place rather than hiding it; the speed returns to 1 only when the
        // rewind ends.
        _particleSystem.playbackSpeed = 0;
    }

    private void RewindEnded(RecordData data, RewindEventArgs args)
    {
        _particleSystem.playbackSpeed = 1;
    }
}

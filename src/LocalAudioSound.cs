using UnityEngine;
using RalviTra.Library.Audio;
using FennoRo.GamePlay;

/// <summary>
/// This script can be used to setup 3d sounds that are only heard
/// when you are close to the source. (Audio playing the vocal 'help')
/// </summary>
public class LocalAudioSound : MonoBehaviour
{
    public enum SoundFalloffBehaviourEnum
    {
        Linear,
        Logarithmic
    }

    // Name of the audio set to load.
    public string AudioSetName;

    // Name of the audio to play.
    public string AudioName;

    // Name of the group to load.
    public string AudioGroupName;

    // Falloff behaviour type
    public SoundFalloffBehaviourEnum SoundFalloffBehaviour;

    // Minimum distance for the sound to play
    public float MinDistance;

    // Maximum distance for the sound to play
    public float MaxDistance;

    #region Mono methods
    public void Start()
    {
        // If the set is already loaded, no event will come, so the handler is called directly with
        // null arguments.
        if (!AudioManager.Instance.IsAudioSetLoaded(AudioSetName))
        {
            AudioManager.Instance.AudioSetLoadedEvent += AudioSetLoadedEvent;
        }
        else
        {
            AudioSetLoadedEvent(AudioManager.Instance, null);
        }
    }
    #endregion

    // Play the associated sound
    void AudioSetLoadedEvent(AudioManager audioManager, AudioSetLoadedEventArgs audioSetLoadedEventArgs)
    {
        // Null arguments mean a direct call from Start; only a real event needs its name checked
        // and the handler removed.
        if(audioSetLoadedEventArgs != null)
        {
            if (audioSetLoadedEventArgs.AudioSetName != AudioSetName)
            {
                return;
            }
            // Unsubscribed after the first matching load so the sound is not played again when the
            // set reloads.
            audioManager.AudioSetLoadedEvent -= AudioSetLoadedEvent;
        }
        AudioSource source = new AudioSource();
        if (SoundFalloffBehaviour == SoundFalloffBehaviourEnum.Logarithmic)
        {
            source = audioManager.Play3DSoundFx(AudioGroupName, AudioName, transform.position, AudioRolloffMode.Logarithmic, true, false);
        }
        else if (SoundFalloffBehaviour == SoundFalloffBehaviourEnum.Linear)
        {
            source = audioManager.Play3DSoundFx(AudioGroupName, AudioName, transform.position, AudioRolloffMode.Linear, true, false);
        }

        // Parented to the level so the source moves and is destroyed with the level.
        source.transform.parent = GameManager.Instance.LevelManager.Transform;
        
        // Distances are applied after Play3DSoundFx returns, so they override whatever that call
        // set up.
        source.minDistance = MinDistance;
        source.maxDistance = MaxDistance;
    }
}

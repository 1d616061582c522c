using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using RalviTra.Library.Assets;
using RalviTra.Library.Extensions;
using UnityEngine;
using Random = UnityEngine.Random;

namespace RalviTra.Library.Audio
{
    public sealed class AudioManager : IDisposable
    {
        #region AudioGroup

        /// <summary>
        /// Holds one group's sources in three collections: one-off effects, shared effects keyed by
        /// audio key, and music with its finish callback. A source's GameObject is destroyed when
        /// it leaves these collections.
        /// </summary>
        private class AudioGroup
        {
            /// <summary>
            /// Static, so every group shares one cached listener transform. Disposing any group
            /// clears it, and the next 2D play looks the listener up again.
            /// </summary>
            private static Transform _audioListenerTransform;
            private bool _isDisposed;

            public readonly List<AudioSource> SoundFxAudioSources = new List<AudioSource>();
            public readonly Dictionary<string, AudioSource> SharedSoundFxAudioSources = new Dictionary<string, AudioSource>();
            public readonly Dictionary<AudioSource, MusicFinishedCallback> MusicAudioSources = new Dictionary<AudioSource, MusicFinishedCallback>();
            private List<AudioSource> _pausedAudioSources = new List<AudioSource>();

            public bool IsPaused { get; private set; }

            #region Deconstructor and Dispose Implementation

            ~AudioGroup()
            {
                Dispose(false);
            }

            private void Dispose(bool disposing)
            {
                // The finalizer path only marks the group disposed. Unity objects must not be
                // touched from the finalizer thread.
                if (!_isDisposed && disposing)
                {
                    // Dispose the AudioSources and their GameObjects
                    RemoveAllAudioSources();

                    // Clear the Lists / Dictionaries
                    _pausedAudioSources.Clear();
                    _pausedAudioSources = null;
                    _audioListenerTransform = null;
                }

                _isDisposed = true;
            }

            public void Dispose()
            {
                Dispose(true);
                GC.SuppressFinalize(this); // Remove from Finalization Queue
            }

            #endregion

            /// <summary>
            /// Fires no music callbacks, unlike RemoveAudioSources and RemoveStoppedAudioSources.
            /// </summary>
            private void RemoveAllAudioSources()
            {
                // Destroy each AudioSource's GameObject, and then clear the list

                foreach (var audioSource in SoundFxAudioSources.Where(audioSource => audioSource != null))
                {
                    UnityEngine.Object.Destroy(audioSource.gameObject);
                }

                SoundFxAudioSources.Clear();

                foreach (var audioSource in SharedSoundFxAudioSources.Values.Where(audioSource => audioSource != null))
                {
                    UnityEngine.Object.Destroy(audioSource.gameObject);
                }

                SharedSoundFxAudioSources.Clear();

                foreach (var audioSource in MusicAudioSources.Keys.Where(audioSource => audioSource != null))
                {
                    UnityEngine.Object.Destroy(audioSource.gameObject);
                }

                MusicAudioSources.Clear();
            }

            public void RemoveAudioSources(ICollection<AudioClip> audioClipsToRemove)
            {
                // Clean-up all the AudioSources with the matching AudioClip

                var soundFxAudioSourcesToRemove = SoundFxAudioSources.Where(audioSource => audioSource != null && audioClipsToRemove.Contains(audioSource.clip)).ToList();
                
                foreach (var soundFxAudioSource in soundFxAudioSourcesToRemove)
                {
                    SoundFxAudioSources.Remove(soundFxAudioSource);
                    UnityEngine.Object.Destroy(soundFxAudioSource.gameObject);
                }
                
                var sharedSoundFxAudioSourcesToRemove = SharedSoundFxAudioSources.Where(kvp => kvp.Value != null && audioClipsToRemove.Contains(kvp.Value.clip)).ToList();

                foreach (var sharedSoundFxAudioSource in sharedSoundFxAudioSourcesToRemove)
                {
                    SharedSoundFxAudioSources.Remove(sharedSoundFxAudioSource.Key);
                    UnityEngine.Object.Destroy(sharedSoundFxAudioSource.Value.gameObject);
                }

                var musicAudioSourcesToRemove = MusicAudioSources.Where(kvp => kvp.Key != null && audioClipsToRemove.Contains(kvp.Key.clip)).ToList();

                // Trigger any onFinished callbacks, and then remove them from the Dictionary
                foreach (var musicAudioSource in musicAudioSourcesToRemove)
                {
                    // The entry is removed before the callback runs. Object.Destroy only takes
                    // effect at the end of the frame, so the source can still be queried below.
                    MusicAudioSources.Remove(musicAudioSource.Key);
                    UnityEngine.Object.Destroy(musicAudioSource.Key.gameObject);

                    if (musicAudioSource.Value != null)
                    {
                        // Passes the source's IsStopped() state at removal time.
                        // RemoveStoppedAudioSources always passes true, so this lets a caller tell
                        // an unload from a natural finish.
                        musicAudioSource.Value(musicAudioSource.Key.IsStopped());
                    }
                }
            }

            private void RemoveStoppedAudioSources()
            {
                // Do not cleanup while paused, there will be situations where a Sound FX have finished playing
                // when we pause, but they triggered a callback which loaded a new scene, we need to cleanup
                // these AudioSources when we are unpaused, in a different Update

                if (IsPaused)
                {
                    return;
                }

                // Clean-up all the AudioSources that have finished playing

                var soundFxAudioSourcesToRemove = SoundFxAudioSources.Where(audioSource => audioSource != null && audioSource.IsStopped()).ToList();

                foreach (var soundFxAudioSource in soundFxAudioSourcesToRemove)
                {
                    SoundFxAudioSources.Remove(soundFxAudioSource);
                    UnityEngine.Object.Destroy(soundFxAudioSource.gameObject);
                }

                var sharedSoundFxAudioSourcesToRemove = SharedSoundFxAudioSources.Where(kvp => kvp.Value != null && kvp.Value.IsStopped()).ToList();

                foreach (var sharedSoundFxAudioSource in sharedSoundFxAudioSourcesToRemove)
                {
                    SharedSoundFxAudioSources.Remove(sharedSoundFxAudioSource.Key);
                    UnityEngine.Object.Destroy(sharedSoundFxAudioSource.Value.gameObject);
                }

                var musicAudioSourcesToRemove = MusicAudioSources.Where(kvp => kvp.Key != null && kvp.Key.IsStopped()).ToList();

                // Trigger any onFinished callbacks, and then remove them from the Dictionary
                foreach (var musicAudioSource in musicAudioSourcesToRemove)
                {
                    MusicAudioSources.Remove(musicAudioSource.Key);
                    UnityEngine.Object.Destroy(musicAudioSource.Key.gameObject);

                    if (musicAudioSource.Value != null)
                    {
                        // Always true here, because only sources that report IsStopped() were
                        // selected.
                        musicAudioSource.Value(true);
                    }
                }
            }

            /// <summary>
            /// With no AudioListener in the scene the transform is left where it is and the lookup
            /// is retried on the next call.
            /// </summary>
            private static void ParentToAudioListener(Transform transform)
            {
                if (transform == null)
                {
                    return;
                }

                // Unity's == null is also true for a destroyed listener, so a stale cache is
                // looked up again.
                if (_audioListenerTransform == null)
                {
                    var audioListener = (UnityEngine.Object.FindObjectOfType(typeof(AudioListener)) as AudioListener);
                    
                    if (audioListener == null)
                    {
                        return;
                    }

                    _audioListenerTransform = audioListener.transform;
                }

                transform.parent = _audioListenerTransform;
                transform.localPosition = Vector3.zero;
            }

            /// <summary>
            /// While the group is paused the source is only configured. Unpause later calls Play()
            /// on it because it is not in _pausedAudioSources.
            /// </summary>
            private void PlayClipOnAudioSource(AudioClip audioClip, AudioSource audioSource, bool loop, float volume, AudioRolloffMode audioRolloffMode = AudioRolloffMode.Logarithmic)
            {
                audioSource.clip = audioClip;
                audioSource.loop = loop;
                audioSource.volume = volume;
                audioSource.rolloffMode = audioRolloffMode;

                if (!IsPaused)
                {
                    audioSource.Play();
                }
            }

            public AudioSource Play2DSoundFx(string audioKey, AudioClip audioClip, bool loop, float volume, bool shared)
            {
                AudioSource audioSource;

                // A shared effect keeps one source per audio key in this group. Replaying the key
                // stops it and restarts it with the newly chosen clip, rather than layering a
                // second voice.
                if (shared && SharedSoundFxAudioSources.TryGetValue(audioKey, out audioSource) && audioSource != null)
                {
                    // If the shared AudioSource is null this will also return false, and the else statement will kick in

                    // Just need to stop that audio source, then we can just play it again, destruction of the AudioSource
                    // will be handled when GameObject is destroyed eventually

                    audioSource.Stop();
                }
                else
                {
                    // Play the audio, and load into the SoundFxAudioSources list. This will be unloaded once we have finished playing

                    audioSource = new GameObject("2D Sound Effect (" + audioKey + ")").AddComponent<AudioSource>();
                    
                    if (audioSource == null)
                    {
                        return null;
                    }

                    if (shared)
                    {
                        // The indexer, not Add, so a destroyed source left under this key is
                        // overwritten.
                        SharedSoundFxAudioSources[audioKey] = audioSource;
                    }
                    else
                    {
                        SoundFxAudioSources.Add(audioSource);
                    }
                }

                PlayClipOnAudioSource(audioClip, audioSource, loop, volume);

                // Parent to the audio listener object so it will play 2D
                ParentToAudioListener(audioSource.transform);

                return audioSource;
            }

            public AudioSource Play3DSoundFx(string audioKey, AudioClip audioClip, Vector3 position, AudioRolloffMode audioRolloffMode, bool loop, float volume, bool shared)
            {
                AudioSource audioSource;

                // A shared source may first have been played through Play2DSoundFx and parented to
                // the listener. That parent is cleared below.
                if (shared && SharedSoundFxAudioSources.TryGetValue(audioKey, out audioSource) && audioSource != null)
                {
                    // If the shared AudioSource is null this will also return false, and the else statement will kick in

                    // Just need to stop that audio source, then we can just play it again, destruction of the AudioSource
                    // will be handled when GameObject is destroyed eventually

                    audioSource.Stop();
                }
                else
                {
                    // Play the audio, and load into the SoundFxAudioSources list. This will be unloaded once we have finished playing

                    audioSource = new GameObject("3D Sound Effect (" + audioKey + ")").AddComponent<AudioSource>();
                    
                    if (audioSource == null)
                    {
                        return null;
                    }

                    if (shared)
                    {
                        SharedSoundFxAudioSources[audioKey] = audioSource;
                    }
                    else
                    {
                        SoundFxAudioSources.Add(audioSource);
                    }
                }

                PlayClipOnAudioSource(audioClip, audioSource, loop, volume, audioRolloffMode);

                var audioSourceTransform = audioSource.transform;

                // Make sure it's not parented to the audio listener
                audioSourceTransform.parent = null;

                // Move to the correct 3D position
                audioSourceTransform.position = position;

                return audioSource;
            }

            public AudioSource Play2DMusic(string audioKey, AudioClip audioClip, bool loop, float volume, MusicFinishedCallback musicFinishedCallback)
            {
                // Play the music, it will not be shared
                var audioSource = new GameObject("2D Music Clip (" + audioKey + ")").AddComponent<AudioSource>();

                if (audioSource == null)
                {
                    return null;
                }

                // The callback is stored with its source and fires once, when the source is
                // removed by cleanup or by an unload.
                MusicAudioSources[audioSource] = musicFinishedCallback;

                PlayClipOnAudioSource(audioClip, audioSource, loop, volume);

                // Parent to the audio listener object so it will play 2D
                ParentToAudioListener(audioSource.transform);

                return audioSource;
            }

            public AudioSource Play3DMusic(string audioKey, AudioClip audioClip, Vector3 position, AudioRolloffMode audioRolloffMode, bool loop, float volume, MusicFinishedCallback musicFinishedCallback)
            {
                // Play the music, it will not be shared
                var audioSource = new GameObject("3D Music Clip (" + audioKey + ")").AddComponent<AudioSource>();

                if (audioSource == null)
                {
                    return null;
                }

                MusicAudioSources[audioSource] = musicFinishedCallback;

                PlayClipOnAudioSource(audioClip, audioSource, loop, volume, audioRolloffMode);

                var audioSourceTransform = audioSource.transform;

                // Make sure it's not parented to the audio listener
                audioSourceTransform.parent = null;

                // Move to the correct 3D position
                audioSourceTransform.position = position;

                return audioSource;
            }

            public void Pause()
            {
                // Don't pause again
                if (IsPaused)
                {
                    return;
                }

                // Cleanup before we pause, just in case anything was stopped elsewhere, the they stay in memory
                RemoveStoppedAudioSources();

                // Set only after cleanup, because RemoveStoppedAudioSources does nothing while
                // IsPaused is true.
                IsPaused = true;

                // Clear the list of paused audio sources, this is used to filter the playback on unpause
                // If any audio sources are already paused when we call Unpause(), there will be some kind
                // of inconsistency, as the Unpause() will play these audio sources too
                _pausedAudioSources.Clear();

                // Now pause current audio sources
                foreach (var audioSource in SoundFxAudioSources.Where(audioSource => audioSource != null))
                {
                    Pause(audioSource);
                }

                foreach (var audioSource in SharedSoundFxAudioSources.Values.Where(audioSource => audioSource != null))
                {
                    Pause(audioSource);
                }

                foreach (var audioSource in MusicAudioSources.Keys.Where(audioSource => audioSource != null))
                {
                    Pause(audioSource);
                }
            }

            private void Pause(AudioSource audioSource)
            {
                // If the audio source was paused when we pause, then we don't need to pause it, and it shouldn't
                // be unpaused on unpause, so add it to the list of paused audio sources

                if (audioSource.IsPaused())
                {
                    _pausedAudioSources.Add(audioSource);
                }
                else
                {
                    audioSource.Pause();
                }
            }

            public void Unpause()
            {
                // Don't unpause if we were not paused
                if (!IsPaused)
                {
                    return;
                }

                IsPaused = false;

                // Sources created while paused were never started, so this Play() is also what
                // starts them.
                foreach (var audioSource in SoundFxAudioSources.Where(audioSource => audioSource != null && !_pausedAudioSources.Contains(audioSource)))
                {
                    audioSource.Play();
                }

                foreach (var audioSource in SharedSoundFxAudioSources.Values.Where(audioSource => audioSource != null && !_pausedAudioSources.Contains(audioSource)))
                {
                    audioSource.Play();
                }

                foreach (var audioSource in MusicAudioSources.Keys.Where(audioSource => audioSource != null && !_pausedAudioSources.Contains(audioSource)))
                {
                    audioSource.Play();
                }
            }

            public void Update()
            {
                // Check any stopped audio sources and unload them
                RemoveStoppedAudioSources();
            }
        }

        #endregion

        /// <summary>
        /// Created eagerly. The constructor is private, so this is the only instance.
        /// </summary>
        public static AudioManager Instance = new AudioManager();
        private bool _isDisposed;

        #region ContentSet Events

        public delegate void AudioSetLoadedEventHandler(AudioManager audioManager, AudioSetLoadedEventArgs audioSetLoadedEventArgs);

        public event AudioSetLoadedEventHandler AudioSetLoadedEvent;

        #endregion

        public delegate void MusicFinishedCallback(bool finishedPlaying);

        /// <summary>
        /// Audio key to candidate clips. Each play picks one at random.
        /// </summary>
        private readonly Dictionary<string, List<AudioClip>> _audioClips = new Dictionary<string, List<AudioClip>>();
        private readonly Dictionary<string, AudioGroup> _audioGroups = new Dictionary<string, AudioGroup>();
        /// <summary>
        /// Set names are stored lowercased. Every public entry point lowercases before comparing.
        /// </summary>
        private readonly List<string> _loadedSets = new List<string>();

        /// <summary>
        /// Clip to the sets that reference it. A clip is unloaded only when this list becomes
        /// empty.
        /// </summary>
        private readonly Dictionary<AudioClip, List<string>> _audioClipSetNames = new Dictionary<AudioClip, List<string>>();
        /// <summary>
        /// Path to clip: a resource path, or a clip name in bundles. Two sets naming the same path
        /// share one clip.
        /// </summary>
        private readonly Dictionary<string, AudioClip> _audioPaths = new Dictionary<string, AudioClip>();

        private float _soundFxVolume = 1;
        private float _musicVolume = 1;

        /// <summary>
        /// AudioManager is available as a singleton class.
        /// </summary>
        private AudioManager()
        {
        }

        #region Properties

        public float SoundFxVolume
        {
            get { return _soundFxVolume; }

            set
            {
                // For example, 1.5 becomes 1 and -0.2 becomes 0. Only effect sources are updated;
                // music keeps its own setting. New plays read the current value.
                _soundFxVolume = Mathf.Clamp(value, 0, 1);

                foreach (var audioSource in _audioGroups.SelectMany(kvp => kvp.Value.SoundFxAudioSources).Where(audioSource => audioSource != null))
                {
                    audioSource.volume = _soundFxVolume;
                }

                foreach (var audioSource in _audioGroups.SelectMany(kvp => kvp.Value.SharedSoundFxAudioSources.Values).Where(audioSource => audioSource != null))
                {
                    audioSource.volume = _soundFxVolume;
                }
            }
        }

        public float MusicVolume
        {
            get { return _musicVolume; }

            set
            {
                _musicVolume = Mathf.Clamp(value, 0, 1);

                foreach (var audioSource in _audioGroups.SelectMany(kvp => kvp.Value.MusicAudioSources.Keys).Where(audioSource => audioSource != null))
                {
                    audioSource.volume = _musicVolume;
                }
            }
        }

        #endregion

        #region Deconstructor and IDisposable Implementation

        private void OnAudioSetLoaded(AudioSetLoadedEventArgs audioSetLoadedEventArgs)
        {
            // Copied to a local so that a handler unsubscribing between the check and the call
            // cannot cause a null invocation.
            var handler = AudioSetLoadedEvent;

            if (handler != null)
            {
                handler(this, audioSetLoadedEventArgs);
            }
        }

        ~AudioManager()
        {
            Dispose(false);
        }

        private void Dispose(bool disposing)
        {
            // Unity objects must not be touched from the finalizer thread, so the finalizer path
            // only marks the manager disposed.
            if (!_isDisposed && disposing)
            {
                // Clear the Lists / Dictionaries
                _audioClips.Clear();

                // Call Dispose() on each audio group
                foreach (var audioGroup in _audioGroups.Values)
                {
                    audioGroup.Dispose();
                }

                _audioGroups.Clear();
                _loadedSets.Clear();
                _audioClipSetNames.Clear();
                _audioPaths.Clear();
            }

            // Set on both paths, so an explicit Dispose after finalization starts does nothing.
            _isDisposed = true;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this); // Remove from Finalization Queue
        }

        #endregion

        /// <summary>
        /// Gets the AudioGroup, creates it if it doesn't yet exist.
        /// </summary>
        /// <param name="groupKey"> The AudioGroup key. </param>
        /// <returns> The AudioGroup. </returns>
        private AudioGroup GetAudioGroup(string groupKey)
        {
            AudioGroup audioGroup;

            // Groups are created on demand. PauseGroup or IsGroupPaused on an unknown key
            // therefore creates an empty group, and a paused new group holds later plays unstarted
            // until UnpauseGroup.
            if (!_audioGroups.TryGetValue(groupKey, out audioGroup))
            {
                audioGroup = new AudioGroup();
                _audioGroups.Add(groupKey, audioGroup);
            }

            return audioGroup;
        }

        /// <summary>
        /// Play a 2D sound FX AudioSource.
        /// </summary>
        /// <param name="groupKey"> The (AudioGroup) key to play in. </param>
        /// <param name="audioKey"> The (AudioClip) key to play. </param>
        /// <param name="loop"> Whether to loop play. </param>
        /// <param name="shared"> Whether the 2D sound FX should be shared for extended playback, used in speakers. </param>
        /// <returns> Returns the AudioSource, null on failure. </returns>
        public AudioSource Play2DSoundFx(string groupKey, string audioKey, bool loop = false, bool shared = false)
        {
            if (_audioClips.ContainsKey(audioKey) == false || _audioClips[audioKey].Count == 0)
            {
                return null;
            }

            // The int overload excludes its upper bound: a count of 3 yields 0, 1 or 2. A count of
            // 0 was rejected above.
            var audioClipIndex = Random.Range(0, _audioClips[audioKey].Count);
            var audioClip = _audioClips[audioKey][audioClipIndex];

            return GetAudioGroup(groupKey).Play2DSoundFx(audioKey, audioClip, loop, SoundFxVolume, shared);
        }

        /// <summary>
        /// Play a 3D sound FX AudioSource.
        /// </summary>
        /// <param name="groupKey"> The (AudioGroup) key to play in. </param>
        /// <param name="audioKey"> The (AudioClip) key to play. </param>
        /// <param name="position"> The 3D position to play this AudioSource. </param>
        /// <param name="audioRolloffMode"> The rollof mode to use (linear or logarithmic). </param>
        /// <param name="loop"> Whether to loop play. </param>
        /// <param name="shared"> Whether the 3D sound FX should be shared for extended playback, used in speakers. </param>
        /// <returns> Returns the AudioSource, null on failure. </returns>
        public AudioSource Play3DSoundFx(string groupKey, string audioKey, Vector3 position, AudioRolloffMode audioRolloffMode = AudioRolloffMode.Logarithmic, bool loop = false, bool shared = false)
        {
            if (_audioClips.ContainsKey(audioKey) == false || _audioClips[audioKey].Count == 0)
            {
                return null;
            }

            var audioClipIndex = Random.Range(0, _audioClips[audioKey].Count);
            var audioClip = _audioClips[audioKey][audioClipIndex];

            return GetAudioGroup(groupKey).Play3DSoundFx(audioKey, audioClip, position, audioRolloffMode, loop, SoundFxVolume, shared);
        }

        /// <summary>
        /// Play a 2D music AudioSource.
        /// </summary>
        /// <param name="groupKey"> The (AudioGroup) key to play in. </param>
        /// <param name="audioKey"> The (AudioClip) key to play. </param>
        /// <param name="loop"> Whether to loop play. </param>
        /// <param name="musicFinishedCallback"> The music finish callback. </param>
        /// <returns> Returns the AudioSource, null on failure. </returns>
        public AudioSource Play2DMusic(string groupKey, string audioKey, bool loop = false, MusicFinishedCallback musicFinishedCallback = null)
        {
            if (_audioClips.ContainsKey(audioKey) == false || _audioClips[audioKey].Count == 0)
            {
                return null;
            }

            var audioClipIndex = Random.Range(0, _audioClips[audioKey].Count);
            var audioClip = _audioClips[audioKey][audioClipIndex];

            return GetAudioGroup(groupKey).Play2DMusic(audioKey, audioClip, loop, MusicVolume, musicFinishedCallback);
        }

        /// <summary>
        /// Play a 3D music AudioSource.
        /// </summary>
        /// <param name="groupKey"> The (AudioGroup) key to play in. </param>
        /// <param name="audioKey"> The (AudioClip) key to play. </param>
        /// <param name="position"> The 3D position to play this AudioSource. </param>
        /// <param name="audioRolloffMode"> The rollof mode to use (linear or logarithmic). </param>
        /// <param name="loop"> Whether to loop play. </param>
        /// <param name="musicFinishedCallback"> The music finish callback. </param>
        /// <returns> Returns the AudioSource, null on failure. </returns>
        public AudioSource Play3DMusic(string groupKey, string audioKey, Vector3 position, AudioRolloffMode audioRolloffMode = AudioRolloffMode.Logarithmic, bool loop = false, MusicFinishedCallback musicFinishedCallback = null)
        {
            if (_audioClips.ContainsKey(audioKey) == false || _audioClips[audioKey].Count == 0)
            {
                return null;
            }

            var audioClipIndex = Random.Range(0, _audioClips[audioKey].Count);
            var audioClip = _audioClips[audioKey][audioClipIndex];

            return GetAudioGroup(groupKey).Play3DMusic(audioKey, audioClip, position, audioRolloffMode, loop, MusicVolume, musicFinishedCallback);
        }

        /// <summary>
        /// Checks to see if an audio set is loaded or not.
        /// </summary>
        /// <param name="audioSetName"> The audio set to check. </param>
        /// <returns> True/False. </returns>
        public bool IsAudioSetLoaded(string audioSetName)
        {
            // Lowercased to match how the load methods record names. A null name throws here.
            return _loadedSets.Contains(audioSetName.ToLowerInvariant());
        }

        /// <summary>
        /// Loads a audio set into memory. This uses a synchronous load resource, so should only be used for small data.
        /// </summary>
        /// <param name="audioSetName"> The name of the audio set. </param>
        /// <param name="audioSetData"> The audio set containing data about the audio sets. </param>
        public void LoadAudioSet(string audioSetName, TextAsset audioSetData)
        {
            // "Menu" and "menu" refer to the same set.
            audioSetName = audioSetName.ToLowerInvariant();

            if (_loadedSets.Contains(audioSetName))
            {
                Debug.Log("'" + audioSetName + "' already loaded.");
                return;
            }

            // Marked before parsing and unmarked in the catch. An empty document returns below
            // with the set still marked loaded and no AudioSetLoadedEvent raised.
            _loadedSets.Add(audioSetName);

            try
            {
                var xmlDocument = new XmlDocument();
                // No resolver, so external DTDs and entities in the set file are never fetched.
                xmlDocument.XmlResolver = null;
                xmlDocument.LoadXml(audioSetData.GetContentsWithoutBom());

                var firstNode = xmlDocument.DocumentElement;

                if (firstNode == null)
                {
                    return;
                }

                // Load AudioClips
                foreach (var node in firstNode)
                {
                    // Element names match "audiopath" in any case, but the attribute names below
                    // are case-sensitive. Comment and text nodes have other names and are skipped.
                    if (!(node is XmlNode) || ((XmlNode)node).Name.ToLowerInvariant().Equals("audiopath") == false || ((XmlNode)node).Attributes == null)
                    {
                        continue;
                    }

                    var xmlAttributes = ((XmlNode)node).Attributes;

                    var audioKeyAttribute = xmlAttributes["audio_key"];
                    var pathAttribute = xmlAttributes["path"];

                    if (audioKeyAttribute == null || pathAttribute == null)
                    {
                        continue;
                    }

                    var audioKey = audioKeyAttribute.InnerText;
                    var path = pathAttribute.InnerText;

                    if (string.IsNullOrEmpty(audioKey) || string.IsNullOrEmpty(path))
                    {
                        continue;
                    }

                    AudioClip audioClip;

                    // A path already loaded by another set reuses that clip and records this set
                    // as a co-owner, so unloading either set alone keeps the clip.
                    if (_audioPaths.TryGetValue(path, out audioClip) == false)
                    {
                        audioClip = Resources.Load(path, typeof(AudioClip)) as AudioClip;

                        if (audioClip == null)
                        {
                            continue;
                        }

                        _audioPaths.Add(path, audioClip);
                        _audioClipSetNames[audioClip] = new List<string> { audioSetName };
                    }
                    else if (!_audioClipSetNames[audioClip].Contains(audioSetName))
                    {
                        _audioClipSetNames[audioClip].Add(audioSetName);
                    }

                    // A clip listed twice under one key is stored once, so the random pick is not
                    // weighted by duplicates.
                    if (!_audioClips.ContainsKey(audioKey))
                    {
                        _audioClips[audioKey] = new List<AudioClip> { audioClip };
                    }
                    else if (!_audioClips[audioKey].Contains(audioClip))
                    {
                        _audioClips[audioKey].Add(audioClip);
                    }
                }

                // Raised inside the try. If a handler throws, the set is unmarked and the event is
                // raised again with false.
                OnAudioSetLoaded(new AudioSetLoadedEventArgs(true, audioSetName));
            }
            catch (Exception e)
            {
                _loadedSets.Remove(audioSetName);

                Debug.LogError("Error loading audio set '" + audioSetName + "' from resources!" + Environment.NewLine + e);
                OnAudioSetLoaded(new AudioSetLoadedEventArgs(false, audioSetName));
            }
        }

        /// <summary>
        /// Loads a audio set into memory. This uses an asynchronous load, so can take any amount of time, but will be non blocking.
        /// </summary>
        /// <param name="audioSetName"> The name of the audio set. </param>
        /// <param name="relativePath"> The relative path of the asset bundle. </param>
        /// <param name="fileName"> The filename of the asset bundle. </param>
        public void LoadAudioSet(string audioSetName, string relativePath, string fileName)
        {
            audioSetName = audioSetName.ToLowerInvariant();

            if (_loadedSets.Contains(audioSetName))
            {
                return;
            }

            // The set is not marked until the bundle arrives. Two calls before then both start a
            // load, and the check in AssetBundleLoaded drops the second.
            AssetBundleLoader.LoadAssetBundleContents(relativePath, fileName, AssetBundleLoaded, audioSetName);
        }

        private void AssetBundleLoaded(bool success, AssetBundleContents assetBundleContents, params object[] values)
        {
            // A failed bundle load returns without raising AudioSetLoadedEvent.
            if (success == false || values.Length == 0)
            {
                return;
            }

            // The lowercased name passed as the extra value to LoadAssetBundleContents.
            var audioSetName = values[0] as string;

            if (_loadedSets.Contains(audioSetName))
            {
                return;
            }

            _loadedSets.Add(audioSetName);

            try
            {
                var textAssets = assetBundleContents.GetAssets<TextAsset>();
                var audioClips = assetBundleContents.GetAssets<AudioClip>();

                // Only the first TextAsset in the bundle is read. With none, the set stays marked
                // loaded and no event is raised.
                if (textAssets.Count == 0)
                {
                    return;
                }

                var xmlDocument = new XmlDocument();
                xmlDocument.XmlResolver = null;
                xmlDocument.LoadXml(textAssets[0].GetContentsWithoutBom());

                var firstNode = xmlDocument.DocumentElement;

                if (firstNode == null)
                {
                    return;
                }

                // Load AudioClips
                foreach (var node in firstNode)
                {
                    if (!(node is XmlNode) || ((XmlNode)node).Name.ToLowerInvariant().Equals("audiopath") == false || ((XmlNode)node).Attributes == null)
                    {
                        continue;
                    }

                    var xmlAttributes = ((XmlNode)node).Attributes;

                    var audioKeyAttribute = xmlAttributes["audio_key"];
                    var pathAttribute = xmlAttributes["path"];

                    if (audioKeyAttribute == null || pathAttribute == null)
                    {
                        continue;
                    }

                    var audioKey = audioKeyAttribute.InnerText;
                    var path = pathAttribute.InnerText;

                    if (string.IsNullOrEmpty(audioKey) || string.IsNullOrEmpty(path))
                    {
                        continue;
                    }

                    AudioClip audioClip;

                    if (_audioPaths.TryGetValue(path, out audioClip) == false)
                    {
                        // In a bundle, path is matched against clip names, and the first clip with
                        // that name wins.
                        audioClip = audioClips.Find(clip => clip.name == path);

                        if (audioClip == null)
                        {
                            continue;
                        }

                        _audioPaths.Add(path, audioClip);
                        _audioClipSetNames[audioClip] = new List<string> { audioSetName };
                    }
                    else if (!_audioClipSetNames[audioClip].Contains(audioSetName))
                    {
                        _audioClipSetNames[audioClip].Add(audioSetName);
                    }

                    if (!_audioClips.ContainsKey(audioKey))
                    {
                        _audioClips[audioKey] = new List<AudioClip> { audioClip };
                    }
                    else if (!_audioClips[audioKey].Contains(audioClip))
                    {
                        _audioClips[audioKey].Add(audioClip);
                    }
                }

                OnAudioSetLoaded(new AudioSetLoadedEventArgs(true, audioSetName));
            }
            catch (Exception e)
            {
                _loadedSets.Remove(audioSetName);

                Debug.LogError("Error loading audio set '" + audioSetName + "' from asset bundle!" + Environment.NewLine + e);
                OnAudioSetLoaded(new AudioSetLoadedEventArgs(false, audioSetName));
            }
        }

        /// <summary>
        /// Removes all the AudioClips loaded in the set, and removes them from all playback AudioGroups. Also stops any AudioSources with these AudioClips playing.
        /// </summary>
        /// <param name="audioSetName"> The name of the AudioSet. </param>
        public void UnLoadAudioSet(string audioSetName)
        {
            audioSetName = audioSetName.ToLowerInvariant();

            if (_loadedSets.Remove(audioSetName) == false)
            {
                return;
            }

            // Build list of AudioClips to remove, and also remove any set name references
            var audioClipsToRemove = new List<AudioClip>();

            // The first Where has a side effect: it strips this set's name from every clip's owner
            // list. Only clips left with no owners are collected, so a clip still used by another
            // loaded set keeps playing and stays registered. The loop body changes _audioClips,
            // not _audioClipSetNames, so the lazy enumeration stays valid.
            foreach (var audioClipToRemove in _audioClipSetNames.Where(kvp => kvp.Value.Remove(audioSetName)).Where(kvp => kvp.Value.Count == 0).Select(kvp => kvp.Key))
            {
                audioClipsToRemove.Add(audioClipToRemove);

                // Removing the clip from every audio key's list is also done inside Where. ToList
                // finishes all those removals before any key is deleted, since deleting from
                // _audioClips while enumerating it would throw. A key left with no clips is
                // dropped, so a later Play call for it returns null.
                var audioClipKeysToRemove = _audioClips.Where(kvp => kvp.Value.Remove(audioClipToRemove)).Where(kvp => kvp.Value.Count == 0).Select(kvp => kvp.Key).ToList();

                foreach (var audioClipKey in audioClipKeysToRemove)
                {
                    _audioClips.Remove(audioClipKey);
                }
            }

            // Remove all AudioSources from all playback AudioGroups
            foreach (var audioGroup in _audioGroups.Values)
            {
                // Runs after the clip tables are updated. Any music callback fired from here sees
                // a manager that no longer knows the unloaded clips.
                audioGroup.RemoveAudioSources(audioClipsToRemove);
            }

            // Maps each unloaded clip back to the path it was registered under in _audioPaths, so
            // that another set naming the same path later loads it again.
            var audioPathsToRemove = audioClipsToRemove.Select(audioClip => _audioPaths.First(kvp => kvp.Value == audioClip).Key).Where(audioClip => audioClip != null).ToList();

            foreach (var audioPathToRemove in audioPathsToRemove)
            {
                _audioPaths.Remove(audioPathToRemove);
            }

            // Owner lists are dropped last because the steps above still read them to pick the
            // clips.
            foreach (var removedAudioClip in audioClipsToRemove)
            {
                _audioClipSetNames.Remove(removedAudioClip);
            }
        }

        /// <summary>
        /// Disposing the group destroys its sources without calling any music callbacks.
        /// </summary>
        public void StopGroup(string groupKey)
        {
            AudioGroup audioGroup;

            // If it doesn't exist, then ignore
            if (!_audioGroups.TryGetValue(groupKey, out audioGroup))
            {
                return;
            }

            // Remove all AudioSources from the AudioGroup, and remove it from the Dictionary
            audioGroup.Dispose();

            _audioGroups.Remove(groupKey);
        }

        public void PauseGroup(string groupKey)
        {
            GetAudioGroup(groupKey).Pause();
        }

        public void UnpauseGroup(string groupKey)
        {
            GetAudioGroup(groupKey).Unpause();
        }

        public bool IsGroupPaused(string groupKey)
        {
            return GetAudioGroup(groupKey).IsPaused;
        }

        /// <summary>
        /// Update all audio groups.
        /// </summary>
        public void Update()
        {
            // Stopped sources are only cleaned up here, so this must be called every frame. Music
            // callbacks run inside this loop; a callback may add or remove a group, so a snapshot
            // of _audioGroups is enumerated.
            foreach (var audioGroup in _audioGroups.Values.ToList())
            {
                audioGroup.Update();
            }
        }
    }
}

// Stand-in for UnityEngine's Animation, AnimationState and AnimationClip (no clip data here: only a default clip given a length plays, for that long).
using System.Collections.Generic;

namespace UnityEngine
{
    public class AnimationClip : Object
    {
        /// <summary>
        /// Seconds; with no curves here, a test standing in for the clip's data sets it.
        /// </summary>
        public float length { get; set; }
    }

    public class AnimationState
    {
        public bool enabled { get; set; }

        public float length
        {
            get { return 0f; }
        }

        public float speed { get; set; } = 1f;

        public float time { get; set; }

        public float weight { get; set; }
    }

    public class Animation : Behaviour
    {
        private readonly Dictionary<string, AnimationState> _states = new Dictionary<string, AnimationState>();
        private float _playEnd = -1f;

        /// <summary>
        /// The default clip, which Play() plays.
        /// </summary>
        public AnimationClip clip { get; set; }

        public AnimationState this[string name]
        {
            get
            {
                AnimationState state;
                if (!_states.TryGetValue(name, out state))
                {
                    state = new AnimationState();
                    _states.Add(name, state);
                }
                return state;
            }
        }

        /// <summary>
        /// True while the default clip plays (game time).
        /// </summary>
        public bool isPlaying
        {
            get { return Time.time < _playEnd; }
        }

        public bool IsPlaying(string name)
        {
            return false;
        }

        /// <summary>
        /// Plays the default clip for its length; Unity answers false when the clip is missing.
        /// </summary>
        public bool Play()
        {
            if (clip == null)
            {
                return false;
            }
            _playEnd = Time.time + clip.length;
            return true;
        }

        public bool Play(string animation)
        {
            return false;
        }

        public void Stop()
        {
            _playEnd = -1f;
        }

        public void Stop(string name)
        {
        }

        public void Sample()
        {
        }
    }
}

// Stand-in for UnityEngine's Animation, AnimationState and AnimationClip (no clips here, so nothing plays).
using System.Collections.Generic;

namespace UnityEngine
{
    public class AnimationClip : Object
    {
        public float length
        {
            get { return 0f; }
        }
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

        public bool isPlaying
        {
            get { return false; }
        }

        public bool IsPlaying(string name)
        {
            return false;
        }

        /// <summary>
        /// Unity answers false when the clip is missing, and every clip is missing here.
        /// </summary>
        public bool Play()
        {
            return false;
        }

        public bool Play(string animation)
        {
            return false;
        }

        public void Stop()
        {
        }

        public void Stop(string name)
        {
        }

        public void Sample()
        {
        }
    }
}

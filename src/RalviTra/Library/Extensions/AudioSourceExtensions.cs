using UnityEngine;

namespace RalviTra.Library.Extensions
{
    public static class AudioSourceExtensions
    {
        /// <summary>
        /// A paused source is not playing but keeps its play position; a stopped or finished one
        /// is back at the start.
        /// </summary>
        public static bool IsPaused(this AudioSource source)
        {
            return !source.isPlaying && source.time > 0f;
        }

        /// <summary>
        /// Not playing and not paused: stopped, finished, or never started.
        /// </summary>
        public static bool IsStopped(this AudioSource source)
        {
            return !source.isPlaying && !source.IsPaused();
        }
    }
}

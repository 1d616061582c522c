using System.Collections;
using UnityEngine;

namespace RalviTra.Library.Extensions
{
    public static class YieldExtensions
    {
        /// <summary>
        /// A coroutine that waits the given number of real seconds, measured with
        /// Time.realtimeSinceStartup, so it also ends while Time.timeScale is zero.
        /// </summary>
        public static IEnumerator WaitForRealSeconds(this float seconds)
        {
            var end = Time.realtimeSinceStartup + seconds;
            while (Time.realtimeSinceStartup < end)
            {
                yield return null;
            }
        }
    }
}

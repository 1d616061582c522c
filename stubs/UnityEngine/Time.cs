// Stand-in for UnityEngine's Time: a fixed step per frame, scaled by timeScale (engine not available here).
namespace UnityEngine
{
    public static class Time
    {
        private static double _time;
        private static double _realtime;
        private static float _timeScale = 1f;

        public static float deltaTime { get; private set; }

        /// <summary>
        /// The frame step whatever the timeScale (what NGUI's tweens and springs advance by).
        /// </summary>
        public static float unscaledDeltaTime { get; private set; }

        public static float time
        {
            get { return (float)_time; }
        }

        /// <summary>
        /// Advances by the frame step whatever the timeScale.
        /// </summary>
        public static float realtimeSinceStartup
        {
            get { return (float)_realtime; }
        }

        public static float timeScale
        {
            get { return _timeScale; }
            set { _timeScale = value; }
        }

        internal static double TimeAsDouble
        {
            get { return _time; }
        }

        internal static void Advance(float step)
        {
            unscaledDeltaTime = step;
            deltaTime = step * _timeScale;
            _time += deltaTime;
            _realtime += step;
        }
    }
}

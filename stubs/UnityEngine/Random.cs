// Stand-in for UnityEngine's Random (engine not available here).
namespace UnityEngine
{
    public static class Random
    {
        private static System.Random _random = new System.Random();

        public static int seed
        {
            set { _random = new System.Random(value); }
        }

        public static float value
        {
            get { return (float)_random.NextDouble(); }
        }

        public static float Range(float min, float max)
        {
            return min + (max - min) * value;
        }

        /// <summary>
        /// The maximum is exclusive, as in Unity; an empty range gives min.
        /// </summary>
        public static int Range(int min, int max)
        {
            return min < max ? _random.Next(min, max) : min;
        }
    }
}

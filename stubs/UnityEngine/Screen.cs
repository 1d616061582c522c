// Stand-in for UnityEngine's Screen, ScreenOrientation and SystemInfo (a 1280x720 landscape screen, no image effects).
namespace UnityEngine
{
    public enum ScreenOrientation
    {
        LandscapeRight = 4
    }

    public static class Screen
    {
        public static int width { get; private set; } = 1280;

        public static int height { get; private set; } = 720;

        public static ScreenOrientation orientation
        {
            get { return ScreenOrientation.LandscapeRight; }
        }

        /// <summary>
        /// fullscreen is ignored; Unity switches window mode.
        /// </summary>
        public static void SetResolution(int width, int height, bool fullscreen)
        {
            Screen.width = width;
            Screen.height = height;
        }
    }

    public static class SystemInfo
    {
        public static bool supportsImageEffects
        {
            get { return false; }
        }
    }
}

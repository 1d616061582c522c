using System.Globalization;

namespace RalviTra.Library.Extensions
{
    public static class FloatExtensions
    {
        /// <summary>
        /// Formats a time in seconds as minutes, seconds and hundredths, e.g. 83.45 becomes
        /// "01:23:45", the format the level-end counter shows.
        /// </summary>
        public static string TimeString(this float seconds)
        {
            var minutes = (int)seconds / 60;
            var wholeSeconds = (int)seconds - minutes * 60;
            var hundredths = (int)(seconds % 1 * 100);
            return string.Format(CultureInfo.InvariantCulture, "{0:00}:{1:00}:{2:00}", minutes, wholeSeconds, hundredths);
        }
    }
}

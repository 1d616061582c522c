using System;

namespace RalviTra.Library.Localization
{
    public delegate void LanguageLoadedEventHandler(Localization localization, LanguageLoadedEventArgs eventArgs);

    /// <summary>
    /// Tells which language's table has just been loaded.
    /// </summary>
    public class LanguageLoadedEventArgs : EventArgs
    {
        public LanguageLoadedEventArgs(string languageCode)
        {
            LanguageCode = languageCode;
        }

        public string LanguageCode { get; private set; }
    }
}

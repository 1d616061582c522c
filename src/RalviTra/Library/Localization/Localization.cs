using System;
using System.Collections.Generic;
using RalviTra.Library.Assets;
using UnityEngine;

namespace RalviTra.Library.Localization
{
    /// <summary>
    /// Holds one string table per language code and looks keys up in the active one.
    /// A language file is UTF-8 text with one "key=value" entry per line (split at the first '=');
    /// blank lines and lines starting with '#' are skipped, and "\n" in a value is a line break.
    /// Language codes are compared without regard to case.
    /// </summary>
    public class Localization
    {
        private static readonly Localization _instance = new Localization();

        private readonly Dictionary<string, Dictionary<string, string>> _languages = new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase);
        private Dictionary<string, string> _activeLanguage;
        private string _activeLanguageCode;

        private Localization()
        {
        }

        public static Localization Instance
        {
            get { return _instance; }
        }

        public event LanguageLoadedEventHandler LanguageLoadedEvent;

        /// <summary>
        /// Loads a language from a text asset shipped with the game. A language loaded before is
        /// replaced.
        /// </summary>
        public void LoadLanguage(string languageCode, TextAsset textAsset)
        {
            AddLanguage(languageCode, textAsset.text);
        }

        /// <summary>
        /// Loads a language file through the AssetCacheManager: the file at relativePath is read
        /// from the local cache, or downloaded from the manager's host and cached first. The
        /// LanguageLoadedEvent is raised when it has arrived.
        /// </summary>
        public void LoadLanguage(string languageCode, string relativePath)
        {
            var separator = relativePath.LastIndexOf('/');
            var folder = separator < 0 ? string.Empty : relativePath.Substring(0, separator);
            var fileName = relativePath.Substring(separator + 1);

            AssetCacheManager.Instance.CacheFile(folder, fileName, LanguageFileCached, languageCode);
        }

        /// <summary>
        /// Makes a loaded language the one GetLocalizedString reads. Returns false, and keeps the
        /// current language, when the language is not loaded.
        /// </summary>
        public bool SetLanguageActive(string languageCode)
        {
            Dictionary<string, string> table;
            if (!_languages.TryGetValue(languageCode, out table))
            {
                Debug.LogWarning("Language " + languageCode + " is not loaded.");
                return false;
            }

            _activeLanguage = table;
            _activeLanguageCode = languageCode;
            return true;
        }

        /// <summary>
        /// The text for key in the active language, with {0}, {1}, ... filled from args. A key
        /// the active language lacks gives the key itself.
        /// </summary>
        public string GetLocalizedString(string key, params object[] args)
        {
            string value;
            if (_activeLanguage == null || !_activeLanguage.TryGetValue(key, out value))
            {
                Debug.LogWarning("No localized string for key \"" + key + "\" in language " + (_activeLanguageCode ?? "(none active)") + ".");
                return key;
            }

            if (args == null || args.Length == 0)
            {
                return value;
            }

            return string.Format(value, args);
        }

        private void LanguageFileCached(bool success, string fullFileName, WWW www, params object[] values)
        {
            var languageCode = (string)values[0];
            if (!success)
            {
                Debug.LogError("Could not load language " + languageCode + " from " + fullFileName + ".");
                return;
            }

            AddLanguage(languageCode, www.text);
        }

        /// <summary>
        /// Reads a language file's text, which may start with a byte order mark.
        /// </summary>
        private void AddLanguage(string languageCode, string contents)
        {
            var table = new Dictionary<string, string>();
            foreach (var rawLine in contents.TrimStart('\uFEFF').Split('\n'))
            {
                var line = rawLine.TrimEnd('\r');
                if (line.Trim().Length == 0 || line.StartsWith("#", StringComparison.Ordinal))
                {
                    continue;
                }

                var separator = line.IndexOf('=');
                if (separator < 0)
                {
                    Debug.LogWarning("Skipped a line without '=' in language " + languageCode + ": " + line);
                    continue;
                }

                var key = line.Substring(0, separator).Trim();
                table[key] = line.Substring(separator + 1).Replace("\\n", "\n");
            }

            _languages[languageCode] = table;
            if (string.Equals(languageCode, _activeLanguageCode, StringComparison.OrdinalIgnoreCase))
            {
                _activeLanguage = table;
            }

            var handler = LanguageLoadedEvent;
            if (handler != null)
            {
                handler(this, new LanguageLoadedEventArgs(languageCode));
            }
        }
    }
}

/*
 * Loads localization languages from inspector-configured text assets and online relative paths,
 * then activates the default language once its load is reported. Awake normalizes the default code
 * and subscribes to the language-loaded event. Start optionally calls LoadLanguages. The event
 * handler activates the default as soon as that language finishes loading, whichever source it
 * came from. The asset cache manager's host and protocol are copied from this component before any
 * online load is requested.
 */
using System;
using System.Linq;
using UnityEngine;
using RalviTra.Library.Assets;
using RalviTra.Library.Localization;
using RalviTra.Library.Net;

public class LanguagesLoader : MonoBehaviour
{
    [System.Serializable]
    public class TextAssetLanguageInfo
    {
        public TextAsset LanguageFile;
        /// <summary>
        /// Matched against DefaultLanguageCode and the loaded-event code, so it must be the same
        /// code in both places.
        /// </summary>
        public string LanguageCode = string.Empty;
    }

    [System.Serializable]
    public class OnlineLanguageInfo
    {
        public string LanguageCode = string.Empty;
        public string RelativePath = string.Empty;
    }

    public string HostName = "localhost/RalviTra Unity Library";
    public TextAssetLanguageInfo[] TextAssetLanguagesToLoad;
    public OnlineLanguageInfo[] OnlineLanguagesToLoad;
    public Protocol Protocol;
    public bool LoadAtStart = true;
    public string DefaultLanguageCode = "en";

    public void Awake()
    {
        var languageCodes = new System.Collections.Generic.List<string>();
        if (TextAssetLanguagesToLoad != null)
        {
            languageCodes.AddRange(TextAssetLanguagesToLoad.Select(languageInfo => languageInfo.LanguageCode));
        }

        if (OnlineLanguagesToLoad != null)
        {
            languageCodes.AddRange(OnlineLanguagesToLoad.Select(languageInfo => languageInfo.LanguageCode));
        }

        // If the default code is not among the configured codes, compared case-insensitively, the
        // first configured code becomes the default. For example, codes "de" and "fr" with default
        // "en" give "de". With no configured codes the default is kept.
        if (languageCodes.Count > 0 && !languageCodes.Any(languageCode => languageCode.Equals(DefaultLanguageCode, StringComparison.OrdinalIgnoreCase)))
        {
            DefaultLanguageCode = languageCodes[0];
        }

        // Subscribed in Awake so loads started in Start, or by any later LoadLanguages call, are
        // observed.
        Localization.Instance.LanguageLoadedEvent += OnLanguageLoaded;
    }

    public void Start()
    {
        if (LoadAtStart)
        {
            LoadLanguages();
        }
    }

    public void OnDestroy()
    {
        TextAssetLanguagesToLoad = null;
        OnlineLanguagesToLoad = null;
        HostName = null;
        DefaultLanguageCode = null;
    }

    public void LoadLanguages()
    {
        // Load languages from TextAssets if necessary.
        foreach (var languageInfo in TextAssetLanguagesToLoad)
        {
            Localization.Instance.LoadLanguage(languageInfo.LanguageCode, languageInfo.LanguageFile);
        }

        // Make sure that the AssetCacheManager has the right Host and Protocol before we load the languages.
        AssetCacheManager.Instance.HostName = HostName;
        // The online loads below pass only relative paths, so host and protocol must be in place
        // before the first request.
        AssetCacheManager.Instance.Protocol = Protocol;

        // Load online languages if necessary.
        foreach (var languageInfo in OnlineLanguagesToLoad)
        {
            Localization.Instance.LoadLanguage(languageInfo.LanguageCode, languageInfo.RelativePath);
        }
    }

    private void OnLanguageLoaded(Localization localization, LanguageLoadedEventArgs languageLoadedEventArgs)
    {
        // Comparison ignores case, so a loaded "EN" still activates a default of "en".
        if (languageLoadedEventArgs.LanguageCode.Equals(DefaultLanguageCode, StringComparison.OrdinalIgnoreCase))
        {
            if (Localization.Instance.SetLanguageActive(DefaultLanguageCode))
            {

            }
        }
    }
}

using RalviTra.Library.Assets;
using RalviTra.Library.Audio;
using RalviTra.Library.Net;

using UnityEngine;

/// <summary>
/// This component loads audio sets at start based on how it is configured.
/// </summary>
public class AudioLoader : MonoBehaviour
{
    // Sets to load from the Resources folder
    public ResourcesAudioSetInfo[] ResourcesAudioSetsToLoad;

    // Sets to load from the AssetBundles
    public AssetBundleAudioSetInfo[] AssetBundleAudioSetsToLoad;

    // Protocol to use with the Asset bundle server.
    public Protocol Protocol;

    /// <summary>
    /// When false, nothing loads until LoadAudioSets is called from elsewhere.
    /// </summary>
    public bool LoadAtStart = true;
    // Unload the audio sets when OnDestroy is called
    public bool UnloadAtDestroy;

    // The host to use with the Asset bundle server.
    public string HostName = "localhost/Example Unity Library";

    /// <summary>
    /// Load the sets at start
    /// </summary>
    public void Start()
    {
        if (LoadAtStart)
        {
            LoadAudioSets();
        }
    }

    /// <summary>
    /// Unload the sets at destroy if the corresponding variable is set to true
    /// </summary>
    public void OnDestroy()
    {
        if (UnloadAtDestroy)
        {
            UnloadAudioSets();
        }

        // Clearing these after unloading drops the references; a later LoadAudioSets or
        // UnloadAudioSets call on this component would then throw on the null arrays.
        ResourcesAudioSetsToLoad = null;
        AssetBundleAudioSetsToLoad = null;
        HostName = null;
    }

    #region Public Methods

    /// <summary>
    /// Load the audio sets based on how the variables have been set up.
    /// </summary>
    public void LoadAudioSets()
    {
        // Load any Resource Audio sets
        foreach (ResourcesAudioSetInfo resourcesAudioSetInfo in ResourcesAudioSetsToLoad)
        {
            // Resource sets with LoadOnStartup off are skipped here but are still unloaded in
            // UnloadAudioSets.
            if (resourcesAudioSetInfo.LoadOnStartup)
            {
                AudioManager.Instance.LoadAudioSet(resourcesAudioSetInfo.AudioSetName, resourcesAudioSetInfo.AudioSetData);
            }
        }

        // Load any Asset Bundle Audio Sets
        AssetCacheManager.Instance.HostName = HostName;
        // Host and protocol are set on the shared cache manager before any bundle request, so they
        // replace whatever another loader set earlier.
        AssetCacheManager.Instance.Protocol = Protocol;

        // Bundle sets have no LoadOnStartup flag; every listed entry is requested.
        foreach (AssetBundleAudioSetInfo assetBundleAudioSetInfo in AssetBundleAudioSetsToLoad)
        {
            AudioManager.Instance.LoadAudioSet(
                assetBundleAudioSetInfo.AudioSetName,
                assetBundleAudioSetInfo.RelativePath,
                assetBundleAudioSetInfo.FileName);
        }
    }

    /// <summary>
    /// Unload loaded audio sets
    /// </summary>
    public void UnloadAudioSets()
    {
        // Unload any resource audio sets
        foreach (ResourcesAudioSetInfo resourcesAudioSetInfo in ResourcesAudioSetsToLoad)
        {
            // Every listed name is unloaded, including sets that were skipped or never finished
            // loading.
            AudioManager.Instance.UnLoadAudioSet(resourcesAudioSetInfo.AudioSetName);
        }

        // Unload any Asset Bundle Audio Sets
        foreach (AssetBundleAudioSetInfo assetBundleAudioSetInfo in AssetBundleAudioSetsToLoad)
        {
            AudioManager.Instance.UnLoadAudioSet(assetBundleAudioSetInfo.AudioSetName);
        }
    }
    #endregion


    #region Internal Classes

    /// <summary>
    /// Info about sets that need to be loaded from the resource folder.
    /// </summary>
    [System.Serializable]
    public class ResourcesAudioSetInfo
    {
        public string AudioSetName;
        public TextAsset AudioSetData;
        public bool LoadOnStartup;
    }

    /// <summary>
    /// Info about sets that need to be loaded from an asset bundle.
    /// </summary>
    [System.Serializable]
    public class AssetBundleAudioSetInfo
    {
        public string AudioSetName;
        /// <summary>
        /// Empty by default so a bundle can sit at the server root with only FileName set.
        /// </summary>
        public string RelativePath = string.Empty;
        public string FileName;
    }
    #endregion
}

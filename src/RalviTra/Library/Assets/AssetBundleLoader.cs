using UnityEngine;

namespace RalviTra.Library.Assets
{
    /// <summary>
    /// Loads an asset bundle through the AssetCacheManager (from the local cache, or downloaded
    /// and cached first) and hands over everything in it as AssetBundleContents.
    /// </summary>
    public static class AssetBundleLoader
    {
        public delegate void AssetBundleLoadedCallback(bool success, AssetBundleContents assetBundleContents, params object[] values);

        public static void LoadAssetBundleContents(string relativePath, string fileName, AssetBundleLoadedCallback callback, params object[] values)
        {
            AssetCacheManager.Instance.CacheFile(relativePath, fileName, FileCached, callback, values);
        }

        private static void FileCached(bool success, string fullFileName, WWW www, params object[] values)
        {
            var callback = (AssetBundleLoadedCallback)values[0];
            var callbackValues = (object[])values[1];

            var assetBundle = success ? www.assetBundle : null;
            if (assetBundle == null)
            {
                Debug.LogWarning("Could not load asset bundle " + fullFileName + ".");
                callback(false, null, callbackValues);
                return;
            }

            var contents = new AssetBundleContents();
            contents.LoadAssetBundleContents(assetBundle);
            // The loaded objects are kept (AssetBundleContents owns them); the bundle itself is
            // released so it can be loaded again later.
            assetBundle.Unload(false);

            callback(true, contents, callbackValues);
        }
    }
}

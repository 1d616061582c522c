/*
 * Holds every object loaded from a Unity asset bundle, plus the bundle's main asset, and offers
 * lookups by name and type. LoadAssetBundleContents must run first; until then Assets is null,
 * which Contains and GetAssets treat as empty. Dispose destroys the loaded objects and drops both
 * references.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace RalviTra.Library.Assets
{
    public class AssetBundleContents
    {
        private bool _isDisposed;

        public AssetBundleContents() { }

        public List<Object> Assets { get; private set; }
        public Object MainAsset { get; private set; }

        /// <summary>
        /// Returns the first asset whose name matches exactly and case-sensitively, or null if none
        /// does.
        /// </summary>
        public Object this[string name]
        {
            get { return Assets.FirstOrDefault(asset => asset.name.Equals(name)); }
        }

        ~AssetBundleContents()
        {
            Dispose(disposing: false);
        }

        /// <summary>
        /// Assets are destroyed only on an explicit Dispose call; the finalizer path just marks the
        /// object disposed and leaves the Unity objects alone.
        /// </summary>
        private void Dispose(bool disposing)
        {
            // Only clean up if client explicitly called dispose.
            if (!_isDisposed && disposing)
            {
                // Clean up managed and unmanaged data here.
                if (Assets != null)
                {
                    foreach (var asset in Assets)
                    {
                        Object.Destroy(asset);
                    }
                }

                Assets = null;
                MainAsset = null;
            }

            // We won't get a second chance.
            _isDisposed = true;
        }

        public void Dispose()
        {
            Dispose(disposing: true);
            // Stop the GC from calling the destructor on something already disposed.
            System.GC.SuppressFinalize(obj: this);
        }

        public void LoadAssetBundleContents(AssetBundle assetBundle)
        {
            // Replaces any earlier list without destroying the objects it held.
            Assets = assetBundle.LoadAll().ToList();
            MainAsset = assetBundle.mainAsset;
        }

        public bool Contains(string name)
        {
            if (Assets == null)
                return false;

            return Assets.Any(asset => asset.name.Equals(name));
        }

        public List<TAssetType> GetAssets<TAssetType>()
        {
            return Assets == null ? new List<TAssetType>() : Assets.OfType<TAssetType>().ToList();
        }

        public List<Object> GetAssets(System.Type assetType)
        {
            // Unlike the generic overload, which uses OfType and so includes subclasses, this
            // matches the exact runtime type only.
            return Assets == null ? new List<Object>() : Assets.Where(asset => asset.GetType() == assetType).ToList();
        }
    }
}

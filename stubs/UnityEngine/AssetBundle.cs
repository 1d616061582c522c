// Stand-in for UnityEngine's AssetBundle (no bundles are shipped: one holds nothing).
namespace UnityEngine
{
    public class AssetBundle : Object
    {
        public Object mainAsset
        {
            get { return null; }
        }

        public Object[] LoadAll()
        {
            return new Object[0];
        }

        public void Unload(bool unloadAllLoadedObjects)
        {
        }
    }
}

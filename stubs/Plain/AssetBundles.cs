// Stand-in for the AssetBundles manager (and UnityEngine.AssetBundle): no bundles exist in the stand-in, so none is ever loaded.
using UnityEngine;

namespace UnityEngine
{
    public class AssetBundle : Object
    {
        public T[] LoadAllAssets<T>() where T : Object { return new T[0]; }
    }
}

namespace AssetBundles
{
    public class LoadedAssetBundle
    {
        public AssetBundle m_AssetBundle;
    }

    public static class AssetBundleManager
    {
        public static void LoadBundle(string assetBundleName) { }

        public static LoadedAssetBundle GetLoadedAssetBundle(string assetBundleName, out string error)
        {
            error = "no asset bundles in the stand-in";
            return null;
        }
    }
}

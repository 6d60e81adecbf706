// Stand-in for the game's shared helpers: Pixelplacement's Singleton, the asset catalogue and its
// load operations (AssetBundles), the card image and store image loaders, and the clipboard
// (UniClipboard). Assets are registered in the catalogue by path; a load is done at once.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using AssetBundles;
using UnityEngine;

namespace Pixelplacement
{
    /// <summary>Finds the one live instance, or creates it on a new game object.</summary>
    public class Singleton<T> : MonoBehaviour where T : MonoBehaviour
    {
        private static T _instance;

        public static T Instance
        {
            get
            {
                if (_instance == null)
                    _instance = Resources.FindObjectsOfTypeAll<T>().FirstOrDefault() ?? new GameObject(typeof(T).Name).AddComponent<T>();
                return _instance;
            }
        }
    }
}

namespace AssetBundles
{
    public class AssetBundleLoadAssetOperation
    {
        private readonly UnityEngine.Object _asset;
        public AssetBundleLoadAssetOperation(UnityEngine.Object asset) { _asset = asset; }
        public bool IsDone() => true;
        public T GetAsset<T>() where T : UnityEngine.Object => _asset as T;
    }
}

public class AssetCatalog : Pixelplacement.Singleton<AssetCatalog>
{
    /// <summary>The catalogue: assets by path.</summary>
    public readonly Dictionary<string, UnityEngine.Object> Assets = new();
    public int Loads;

    /// <summary>An operation for a catalogued path, else null.</summary>
    public AssetBundleLoadAssetOperation LoadAssetFromPathAsync(string path, Type type, string extension)
    {
        Loads++;
        return Assets.TryGetValue(path, out var asset) && type.IsInstanceOfType(asset) ? new AssetBundleLoadAssetOperation(asset) : null;
    }
}

public static class LoadingUtilities
{
    public static AssetBundleLoadAssetOperation LoadCardImageAsync<T>(string name) where T : UnityEngine.Object =>
        AssetCatalog.Instance.LoadAssetFromPathAsync(name, typeof(T), "png");
}

public static class StoreImageUtils
{
    /// <summary>The game's loader would download the image from its URL; here the address is only kept.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static IEnumerator LoadStoreImageCoroutine(string imageUrl, Action<Sprite> callback)
    {
        LastDownloadUrl = imageUrl;
        yield break;
    }

    public static string LastDownloadUrl;
}

public static class UniClipboard
{
    public static void SetText(string text) => GUIUtility.systemCopyBuffer = text;
}

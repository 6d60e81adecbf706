/*
 * Replaces the store image coroutine. The prefix returns false, so the original body is skipped.
 * The returned enumerator instead loads the image path as a sprite from the asset catalog. The
 * callback runs only when a sprite is found, and a null operation or a null asset ends the
 * coroutine with no callback.
 */
using System;
using System.Collections;
using HarmonyLib;
using TeslRebornPlugin.Utils;
using UnityEngine;

namespace TeslRebornPlugin.Patch
{
    [HarmonyPatch(typeof(StoreImageUtils), nameof(StoreImageUtils.LoadStoreImageCoroutine))]
    internal class StoreImageUtilsPatch
    {
        public static bool Prefix(string imageUrl, Action<Sprite> callback, ref IEnumerator __result)
        {
            Plugin.Logger.LogInfoOnce("StoreImageUtilsPatch.LoadStoreImageCoroutine: Patch Loaded!");
            __result = LoadImage(imageUrl, callback);
            return false;
        }

        private static IEnumerator LoadImage(string image, Action<Sprite> callback)
        {
            Plugin.Logger.LogInfo("Loading store image: " + image);
            AssetBundles.AssetBundleLoadAssetOperation operation = AssetCatalog.Instance.LoadAssetFromPathAsync(image, typeof(Sprite), "png");
            if (operation == null)
                yield break;

            // Keeps yielding the operation until IsDone reports true.
            while (operation.IsDone() == false)
            {
                yield return operation;
            }
            Sprite asset = operation.GetAsset<Sprite>();
            if (asset != null)
            {
                Plugin.Logger.LogInfo("Successfully loaded store image: " + image);
                callback(asset);
                yield break;
            }
        }
    }
}

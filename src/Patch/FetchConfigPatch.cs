/*
 * Rewrites the local and remote config URLs and the local-connect flag before
 * FetchConfig.StartProcess reads them, so endpoints come from the addresses set here; the callback
 * passes through unchanged.
 */
using System;
using HarmonyLib;

namespace TeslRebornPlugin.Patch;

[HarmonyPatch(typeof(SparkleServices.FetchConfig), nameof(SparkleServices.FetchConfig.StartProcess))]
internal class FetchConfigPatch
{
    /// <summary>
    /// The ref parameters let this prefix replace the caller's arguments before the original method
    /// uses them.
    /// </summary>
    private static void Prefix(ref string localConfigUrl, ref string configUrl, ref bool attemptLocalConnect, Action<SparkleServices.Endpoints> callback)
    {
        Plugin.Logger.LogInfoOnce($"{nameof(SparkleServices.FetchConfig)}.{nameof(SparkleServices.FetchConfig.StartProcess)}: Patch Loaded!");
        
        localConfigUrl = "http://localhost:3000/config.json";
        configUrl = "https://game-config.example/config.json";
        attemptLocalConnect = true;
    }
}

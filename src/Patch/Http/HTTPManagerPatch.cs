/*
 * Forces BestHTTP's IsCachingDisabled getter to report false, which keeps caching on: the prefix
 * sets the result and returns false, so the game's getter is skipped.
 */
using BestHTTP;
using HarmonyLib;
namespace TeslRebornPlugin.Patch.Http
{
    /// <summary>
    /// Keeps the Best HTTP Caching Service enabled
    /// </summary>
    [HarmonyPatch(typeof(HTTPManager))]
    [HarmonyPatch("IsCachingDisabled", MethodType.Getter)]
    public class HTTPManagerPatch
    {
        private static bool Prefix(ref bool __result)
        {
            Plugin.Logger.LogInfoOnce("HTTPManager.IsCachingDisabled set to false");
            __result = false;
            return false;
        }
    }
}

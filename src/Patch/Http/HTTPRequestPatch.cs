using BestHTTP;
using HarmonyLib;
namespace TeslRebornPlugin.Patch.Http
{
    /// <summary>
    /// Identifies the plugin installed on the client
    /// </summary>
    [HarmonyPatch(typeof(HTTPRequest))]
    public class HTTPRequestPatch
    {
        /// <summary>
        /// Runs before every header enumeration, so each outgoing request carries the plugin
        /// version header once, however often its headers are enumerated.
        /// </summary>
        [HarmonyPrefix]
        [HarmonyPatch("EnumerateHeaders", new System.Type[] { typeof(OnHeaderEnumerationDelegate), typeof(bool) })]
        public static void EnumerateHeaders_Prefix(HTTPRequest __instance)
        {
            Plugin.Logger.LogInfoOnce("HTTPRequest.EnumerateHeaders called");
            __instance.SetHeader("X-TeslRebornPlugin-Version", Plugin.GetVersionString());
        }
    }
}

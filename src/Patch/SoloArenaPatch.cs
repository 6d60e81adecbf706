/*
 * Before the solo arena end sequence runs, pushes a rewards notification with an empty JSON body,
 * then returns true so the original method still runs.
 */
using HarmonyLib;
using SparkleServices;
using TeslRebornPlugin.Utils;

namespace TeslRebornPlugin.Patch
{
    [HarmonyPatch(typeof(SoloArena))]
    public class SoloArenaPatch
    {
        [HarmonyPrefix]
        [HarmonyPatch(nameof(SoloArena.SoloArenaEndSequence))]
        public static bool SoloArenaEndSequence_Prefix()
        {
            Plugin.Logger.LogInfoOnce("[SoloArenaEndSequence]: Forcing rewards refresh");
            PubSub.CreatePushNotification("rewards", "{}");
            return true;
        }
    }
}

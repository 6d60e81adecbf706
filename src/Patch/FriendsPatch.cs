/*
 * Logs a single message the first time Friends.Update runs, then always lets the original Update
 * continue.
 */
using HarmonyLib;
using SparkleServices;

namespace TeslRebornPlugin.Patch;

[HarmonyPatch(typeof(Friends), "Update")]
internal class FriendsPatch
{
    private static bool Prefix()
    {
        Plugin.Logger.LogInfoOnce($"{nameof(Friends)}.Update: Patch Loaded!");

        return true;
    }
}

/*
 * Hooks GetResponseStatus on the generic base fetch type closed over the stats fetch response.
 * TargetMethod builds this target at runtime.
 */
using System.Reflection;
using HarmonyLib;
using SparkleServices;

namespace TeslRebornPlugin.Patch.Stats
{
    [HarmonyPatch]
    public class GetResponseStatusPatch
    {
        static MethodBase TargetMethod()
        {
            var baseServicesFetchType = typeof(BaseServicesFetch<>).MakeGenericType(typeof(SparkleServices.Stats.FetchStatsResponse));
            // AccessTools.Method finds the method by name, including non-public ones.
            return AccessTools.Method(baseServicesFetchType, "GetResponseStatus");
        }

        // An empty postfix: the method is patched without changing behaviour.
        static void Postfix()
        {
        }
    }
}

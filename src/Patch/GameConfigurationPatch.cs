/*
 * Extends the configuration's runtime load coroutine so that, after it finishes, titles read from
 * titles.json are appended and two named scenarios get a new overview image. The postfix swaps the
 * returned enumerator for a wrapper, so these additions run at the end of the same coroutine the
 * caller is already iterating.
 */
using System.Collections;
using System.Collections.Generic;
using HarmonyLib;
using SPTESL;
using TeslRebornPlugin.Utils;

namespace TeslRebornPlugin.Patch
{
    [HarmonyPatch(typeof(GameConfiguration), nameof(GameConfiguration.LoadGameConfigurationAtRuntime))]
    public class GameConfigurationPatch
    {
        public static void Postfix(GameConfiguration __instance, ref IEnumerator __result)
        {
            __result = WrapCoroutine(__instance, __result);
        }

        private static IEnumerator WrapCoroutine(GameConfiguration instance, IEnumerator original)
        {
            // Forwards each value the original yields, so the caller sees the original sequence
            // unchanged before anything is added.
            while (original.MoveNext())
            {
                yield return original.Current;
            }

            // When the load did not end initialized, the titles and scenarios are left untouched.
            if (!instance.initialized)
            {
                yield break;
            }

            var result = Json.Load<List<TitleData>>("titles.json");
            instance.Titles.AddRange(result);

            // Show Ice Storm art in the scenario overview
            instance.Scenarios.FindAll(s => s.ResourceId.UniqueName == "CWC_M_Act1_Ep2_FrostTroll_B" ||
                                            s.ResourceId.UniqueName == "CWC_Act1_Ep2_FrostTroll_B").ForEach(s =>
            {
                s.IntroModalData.OverviewSection.Image =
                    "ContentPack000/Cards/Visuals/Ice_Storm_v2/Ice_Storm_v2";
            });

            Plugin.Logger.LogInfo("Added custom titles to game configuration");
        }
    }

}

/*
 * Before the titles screen's Awake runs, a hidden rarity filter item is found by its path and
 * turned on, so it is already active when the original Awake runs.
 */
using HarmonyLib;
using UnityEngine;

namespace TeslRebornPlugin.Patch.Player
{
    [HarmonyPatch(typeof(PlayerProfileTitles))]
    public class PlayerProfileTitlesPatch
    {
        // re-enable legendary rarity filter
        [HarmonyPrefix]
        [HarmonyPatch(nameof(PlayerProfileTitles.Awake))]
        public static void Prefix_Awake(PlayerProfileTitles __instance)
        {
            var legendaryFilter =
                __instance.transform.Find("Layout_Filters/Widget_Filters_Rarity/KEEP_HIDDEN_Item_Filter_Legendary");

            // Transform.Find returns null when no child has this path, and then nothing changes.
            if (legendaryFilter != null)
            {
                legendaryFilter.gameObject.SetActive(true);
            }
        }
    }
}

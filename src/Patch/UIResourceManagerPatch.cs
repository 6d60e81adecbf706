/*
 * Before a title banner sprite is looked up, an epic rarity is rewritten to common through the ref
 * argument. Epic titles therefore get the common banner art, the same banner that the title
 * patches recolour for epic.
 */
using HarmonyLib;
using SPTESL;
using UnityEngine;
using UnityEngine.UI;

namespace TeslRebornPlugin.Patch
{
    [HarmonyPatch(typeof(UIResourceManager))]
    public class UIResourceManagerPatch
    {
        [HarmonyPrefix]
        [HarmonyPatch(nameof(UIResourceManager.GetTitleBannerSprite))]
        public static void Prefix_GetTitleBannerSprite(ref CardRarity titleRarity)
        {
            if (titleRarity == CardRarity.EPIC)
            {
                Plugin.Logger.LogInfo("Redirecting epic title banner to common banner");
                titleRarity = CardRarity.COMMON;
            }
        }
    }
}

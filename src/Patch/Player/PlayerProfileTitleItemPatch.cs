/*
 * After a profile title item refreshes, an epic title's background image is restyled through the
 * shared banner helper. Other rarities keep the look the game gave them. The title data is read
 * from a private field by reflection.
 */
using System.Reflection;
using HarmonyLib;
using SPTESL;
using TeslRebornPlugin.Utils;

namespace TeslRebornPlugin.Patch.Player
{
    [HarmonyPatch(typeof(PlayerProfileTitleItem))]
    public class PlayerProfileTitleItemPatch
    {
        // apply the custom legendary title banner colors
        [HarmonyPostfix]
        [HarmonyPatch(nameof(PlayerProfileTitleItem.UpdateUi))]
        public static void Postfix_UpdateUi(PlayerProfileTitleItem __instance)
        {
            var titleData = (TitleData)typeof(PlayerProfileTitleItem)
                .GetField("_titleData", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(__instance);

            // Only the epic rarity is restyled; every other rarity returns with no change.
            if (titleData.Rarity == CardRarity.EPIC)
            {
                Plugin.Logger.LogInfo($"Applying custom color to legendary title: {titleData.Title}");
                BannerTitleUtility.UpdateBannerTitle(__instance.BackgroundImage, titleData.Rarity);
            }
        }
    }
}

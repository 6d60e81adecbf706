/*
 * After the in-match player panel refreshes, an epic title is shown on the common banner,
 * recoloured for its rarity, in place of the epic banner. Both private fields are read by
 * reflection. The title is looked up by unique name among the loaded configuration's titles.
 */
using System.Reflection;
using HarmonyLib;
using SPTESL;
using TeslRebornPlugin.Utils;
using UnityEngine.UI;

namespace TeslRebornPlugin.Patch.Player
{
    [HarmonyPatch(typeof(PlayerInfoPanel))]
    public class PlayerInfoPanelPatch
    {
        [HarmonyPostfix]
        [HarmonyPatch(nameof(PlayerInfoPanel.UpdateUi))]
        public static void Postfix_UpdateUi(PlayerInfoPanel __instance)
        {
            var titleBanners = (Image[])typeof(PlayerInfoPanel).GetField("_titleBanners", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(__instance);
            var matchPlayerDataField = typeof(PlayerInfoPanel).GetField("_matchPlayerData", BindingFlags.NonPublic | BindingFlags.Instance);
            MatchPlayerData matchPlayerData = (MatchPlayerData)matchPlayerDataField.GetValue(__instance);

            // List.Find returns null when no title has this unique name, and the check below then
            // skips all changes.
            TitleData titleData = GameManager.Instance.Config.Titles.Find(x => x.ResourceId.UniqueName == matchPlayerData.Title);

            if (titleData != null && titleData.Rarity == CardRarity.EPIC)
            {
                Plugin.Logger.LogInfo("Updating small title banner for legendary title: " + titleData.ResourceId.UniqueName);
                
                // The banner array is indexed by the rarity's integer value, and index 0 is the
                // banner that gets turned on below.
                var epicBanner = titleBanners[(int)titleData.Rarity];

                epicBanner.gameObject.SetActive(false);

                var commonBanner = titleBanners[0];
                commonBanner.gameObject.SetActive(true);

                BannerTitleUtility.UpdateBannerColor(commonBanner, titleData.Rarity);
            }
        }
    }
}

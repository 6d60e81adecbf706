/*
 * Logs match-intro modal data, moves the friends button into the match-seeking window while a
 * search runs, and recolors title banners in the match intro. Show's postfix reparents the button
 * into the window's Overlay, leaves a placeholder in the old parent and lifts the friends window
 * above the seeking window. The two static fields carry that placeholder and the friends window's
 * former sibling index to RestoreFriendsButton, which the cancel handler and OnDisable both call.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using HarmonyLib;
using TeslRebornPlugin.Utils;
using System;
using SPTESL;

namespace TeslRebornPlugin.Patch.Match
{
    public class MatchingPatch
    {
    }

    [HarmonyPatch(typeof(MatchIntroModalController))]
    public class MatchIntroModalControllerPatch
    {
        /// <summary>
        /// These prefixes return void, so they only log and the original method still runs with the
        /// same data.
        /// </summary>
        [HarmonyPrefix]
        [HarmonyPatch("Show")]
        public static void Prefix_Show(MatchIntroModalData modalData)
        {
            Plugin.Logger.LogWarning($"MatchIntroModalController.Show called with modalData: {Json.Dump(modalData)}");
        }

        [HarmonyPrefix]
        [HarmonyPatch("ShowRulesOnly")]
        public static void Prefix_ShowRulesOnly(MatchIntroModalData modalData)
        {
            Plugin.Logger.LogWarning($"MatchIntroModalController.ShowRulesOnly called with modalData: {Json.Dump(modalData)}");
        }
    }

    [HarmonyPatch(typeof(MatchSeekingWin))]
    public class MatchSeekingWinPatch
    {
        /// <summary>
        /// Saved in Show and put back when the button is restored.
        /// </summary>
        private static int _friendsWinDesktopIndex = -1;
        /// <summary>
        /// Stays in the button's original parent while the button is moved; its parent is where
        /// RestoreFriendsButton puts the button back.
        /// </summary>
        private static GameObject _placeholder;

        [HarmonyPostfix]
        [HarmonyPatch("Show")]
        public static void Postfix_Show(MatchSeekingWin __instance)
        {
            var overlay = __instance.transform.Find("Overlay");
            var friendsBtn = __instance.transform.parent.Find("MainMenuOverlay_Desktop/Layout_BottomLeftBtns/Core_Btn_Friends");
            var friendsWinDesktop = __instance.transform.parent.Find("FriendsWinDesktop");
            
            // Any missing object stops the move before anything changes, so no placeholder is
            // created.
            if (overlay == null)
            {
                Plugin.Logger.LogError("Could not find Overlay transform in MatchSeekingWin, cannot move friends button!");
                return;
            }
            
            if(friendsWinDesktop == null)
            {
                Plugin.Logger.LogError("Could not find FriendsWinDesktop, cannot move friends button!");
                return;
            }

            if(friendsBtn == null)
            {
                Plugin.Logger.LogError("Could not find MainMenuOverlay_Desktop/Layout_BottomLeftBtns/Core_Btn_Friends, cannot move friends button!");
                return;
            }

            _placeholder = new GameObject("FriendsBtnPlaceholder", typeof(RectTransform));
            _placeholder.transform.SetParent(friendsBtn.transform.parent, false);
            _placeholder.transform.SetAsFirstSibling();
            RectTransform originalRT = friendsBtn.GetComponent<RectTransform>();
            RectTransform placeholderRT = _placeholder.GetComponent<RectTransform>();
            placeholderRT.anchorMin          = Vector2.zero;
            placeholderRT.anchorMax          = Vector2.zero;
            placeholderRT.anchoredPosition   = Vector2.zero;
            placeholderRT.sizeDelta          = originalRT.sizeDelta;
            placeholderRT.pivot              = Vector2.zero;
            friendsBtn.SetParent(overlay, false);
            RectTransform rt = friendsBtn.GetComponent<RectTransform>();
            // Zero anchors, pivot and position pin the button's bottom-left corner to the
            // Overlay's bottom-left corner.
            rt.anchorMin = Vector2.zero;
            rt.anchorMax = Vector2.zero;
            rt.anchoredPosition = Vector2.zero;
            rt.pivot     = Vector2.zero;
            _friendsWinDesktopIndex = friendsWinDesktop.GetSiblingIndex();
            // Later siblings draw on top in Unity UI, so placing the friends window right after
            // the seeking window draws it above that window; its old index is saved first for the
            // restore.
            friendsWinDesktop.SetSiblingIndex(__instance.transform.GetSiblingIndex() + 1);
        }
        [HarmonyPrefix]
        [HarmonyPatch("HandleOnCancelSearch")]
        public static void Prefix_HandleOnCancelSearch(MatchSeekingWin __instance)
        {
            RestoreFriendsButton(__instance);
        }

        [HarmonyPostfix]
        [HarmonyPatch("OnDisable")]
        public static void OnDisable_Postfix(MatchSeekingWin __instance)
        {
            RestoreFriendsButton(__instance);
        }

        private static void RestoreFriendsButton(MatchSeekingWin __instance)
        {
            // The button is looked up under Overlay, so if it was never moved or is already back
            // nothing happens; this lets both the cancel handler and OnDisable call here.
            var friendsBtn    = __instance.transform.Find("Overlay/Core_Btn_Friends");
            var friendsWinDesktop = __instance.transform.parent.Find("FriendsWinDesktop");
            if (friendsBtn != null)
            {
                friendsBtn.SetParent(_placeholder.transform.parent, false);
                // The button goes to the front of its original parent, ahead of the placeholder,
                // which DestroyImmediate then removes at once instead of at the end of the frame.
                friendsBtn.SetAsFirstSibling();
                if (friendsWinDesktop != null)
                    friendsWinDesktop.SetSiblingIndex(_friendsWinDesktopIndex);
                GameObject.DestroyImmediate(_placeholder);
                _placeholder = null;
            }
        }
    }

    [HarmonyPatch(typeof(SequenceMatchIntro))]
    public class SequenceMatchIntroPatch
    {
        [HarmonyPostfix]
        [HarmonyPatch("Execute")]
        public static void Postfix_Execute(MatchLogAnimationData matchLogData, BoardState boardState)
        {
            if(matchLogData.ActionData.MatchIntroPlayers != null)
            {
                foreach(var playerData in matchLogData.ActionData.MatchIntroPlayers)
                {
                    // The local player's panel is MyInfoPanel; any other controller type uses
                    // UrInfoPanel.
                    MatchIntroPlayerUi playerUi = (GameNetworkManager.Instance.GetPlayerControllerType(playerData.PlayerInstanceId) == PlayerControllerType.LocalPlayer) ? boardState.MatchUI.MatchIntroWin.MyInfoPanel : boardState.MatchUI.MatchIntroWin.UrInfoPanel;
                    if(playerUi.TitleBanner.gameObject.activeSelf)
                    {
                        // InventoryTypes and InventoryValues are parallel lists: if "title" is at
                        // index 2 in the first, the title code is the entry at index 2 in the
                        // second. With no "title" entry the banner is left as it is.
                        int titleIndex = playerData.InventoryTypes.IndexOf("title");
                        if (titleIndex >= 0)
                        {
                            string titleCode = playerData.InventoryValues[titleIndex];
                            Plugin.Logger.LogInfo($"Found active title banner for player {playerData.PlayerInstanceId}, checking for reborn keeper title...");
                            // The code is compared with each configured title's
                            // ResourceId.UniqueName; an unknown code also leaves the banner
                            // unchanged.
                            TitleData titleData = GameManager.Instance.Config.Titles.Find(x => x.ResourceId.UniqueName == titleCode);
                            if (titleData != null)
                            {
                                Plugin.Logger.LogInfo($"Applying custom color to Reborn Keeper title for player {playerData.PlayerInstanceId}");
                                BannerTitleUtility.UpdateBannerTitle(playerUi.TitleBanner, titleData.Rarity);
                            }
                        }
                    }
                }
            }
        }
    }
}

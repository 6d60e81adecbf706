/*
 * After each match history row refreshes, the row is filled in from the data held by StatsPatch. A
 * date label is added beside the win/loss text. Both deck icons get a round frame and a tooltip
 * with the deck name and record, and the player's deck also gets a click that opens the deck
 * editor. Rows are paired with extended data by the match's position in the services' match
 * history, so both lists must share order and length. Extra objects are created on the first
 * refresh and reused on later ones, so repeated UpdateUi calls do not duplicate them.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using HarmonyLib;
using Pixelplacement;
using SparkleServices;
using SPTESL;
using TeslRebornPlugin.Patch.Inventory;
using TeslRebornPlugin.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace TeslRebornPlugin.Patch.Stats
{
    [HarmonyPatch(typeof(MatchEntry), "UpdateUi")]
    public class MatchEntryPatch
    {
        /// <summary>
        /// Width reserved for the date label. The win/loss label is moved right by this plus 100.
        /// </summary>
        private const float PlayedAtWidth = 250f;
        /// <summary>
        /// Inset of the date label from the left edge of the cloned win/loss label.
        /// </summary>
        private const float PlayedAtStartOffset = 15f;
        /// <summary>
        /// Child name used both when the date label is created and when a later refresh looks it
        /// up.
        /// </summary>
        private const string PlayedAtName = "PlayedAtText";

        /// <summary>
        /// Read with the indexer, so a match's aiDifficulty must be one of these keys unless it is
        /// "None".
        /// </summary>
        private static readonly Dictionary<string, string> AiDifficultyLocalizationKeys =
            new Dictionary<string, string>()
            {
                { "Novice", "enum.hydra.enums.AIDifficulties.Easy" },
                { "Adept", "enum.hydra.enums.AIDifficulties.Medium" },
                { "Expert", "enum.hydra.enums.AIDifficulties.Hard" }
            };

        /// <summary>
        /// match is the game's own UpdateUi parameter, which Harmony binds by its name.
        /// </summary>
        public static void Postfix(MatchEntry __instance, SparkleServices.Stats.MatchEntry match)
        {
            // Get the win/loss text component
            LocalizeTextMeshProUGUI winLossText =
                (LocalizeTextMeshProUGUI)typeof(MatchEntry)
                    .GetField("_winLossText", BindingFlags.Instance | BindingFlags.NonPublic)
                    .GetValue(__instance);

            // Find the matching match entry data
            int entryIndex = Singleton<ServicesManager>.Instance.Stats.MatchHistory.IndexOf(match);
            // IndexOf gives -1 when the match is not in the history, and the extended list can
            // hold fewer entries, so both bounds are checked before indexing. For example, with 10
            // history entries and 8 extended ones, index 9 logs an error and the row keeps its
            // stock look.
            if (entryIndex < 0 || entryIndex >= StatsPatch.MatchEntryData.Count)
            {
                Plugin.Logger.LogError(
                    $"MatchEntryPatch: Invalid entry index {entryIndex} for MatchEntryData count {StatsPatch.MatchEntryData.Count}.");
                return;
            }

            MatchEntryExtended matchEntryExtData = StatsPatch.MatchEntryData[entryIndex];

            // The label and the shift are made on an entry's first UpdateUi; a later call only
            // refreshes the date.
            Transform playedAtLabel = winLossText.transform.parent.Find(PlayedAtName);
            if (playedAtLabel != null)
            {
                // Formats with the current culture on every refresh, not only when the label is
                // created.
                playedAtLabel.GetComponent<LocalizeTextMeshProUGUI>().SetLocalizedText(FormatPlayedAt(matchEntryExtData.playedAt));
            }
            else
            {
                // Create and configure the "played at" text label
                CreatePlayedAtText(winLossText, matchEntryExtData);

                // Adjust the win/loss text position
                UpdateWinLossText(winLossText);
            }

            // Update deck information with deck stats
            UpdateDeckInfo(__instance, matchEntryExtData, match);

            // Update opponent deck information
            UpdateOpponentDeckInfo(__instance, matchEntryExtData, match);
        }

        // ----- Helper methods -----

        private static void CreatePlayedAtText(LocalizeTextMeshProUGUI winLossText, MatchEntryExtended matchEntryExtData)
        {
            // A clone of the win/loss label keeps its style; its name lets a later UpdateUi find it.
            GameObject textObject = Object.Instantiate(winLossText.gameObject, winLossText.transform.parent);
            textObject.name = PlayedAtName;
            LocalizeTextMeshProUGUI newText = textObject.GetComponent<LocalizeTextMeshProUGUI>();
            TextMeshProUGUI textComponent = newText.GetComponent<TextMeshProUGUI>();

            DateTime playedAt = matchEntryExtData.playedAt;
            RectTransform rt = newText.GetComponent<RectTransform>();

            // offsetMin and offsetMax are the lower-left and upper-right corners relative to the
            // anchors. The left edge moves right by 15 and the right edge by 265, so the label
            // starts 15 units in and is 250 wider than the label it was cloned from.
            Vector2 startPos = rt.offsetMin;
            Vector2 endPos = rt.offsetMax;
            endPos.x += PlayedAtWidth + PlayedAtStartOffset;
            startPos.x += PlayedAtStartOffset;

            rt.offsetMin = startPos;
            rt.offsetMax = endPos;
            // Left alignment keeps the date at the start of the widened rect.
            textComponent.alignment = TextAlignmentOptions.Left;

            newText.SetLocalizedText(FormatPlayedAt(playedAt));
        }

        private static void UpdateWinLossText(LocalizeTextMeshProUGUI winLossText)
        {
            RectTransform winLossRT = winLossText.GetComponent<RectTransform>();

            // Both edges move by the same 350, so the label keeps its width and only slides.
            Vector2 winLossStartPos = winLossRT.offsetMin;
            Vector2 winLossEndPos = winLossRT.offsetMax;
            // Shifts the win/loss label 350 units right to make room for the date.
            winLossEndPos.x += PlayedAtWidth + 100f; //shift win/loss text to the end of a panel
            winLossStartPos.x += PlayedAtWidth + 100f;

            winLossRT.offsetMin = winLossStartPos;
            winLossRT.offsetMax = winLossEndPos;
        }

        private static string FormatPlayedAt(DateTime playedAt)
        {
            // Polish gets a fixed day-month-year pattern with 24-hour time. Every other culture
            // uses its own general short pattern.
            if (LocalizationManager.Instance.CurrentCultureName == "pl-PL")
            {
                return playedAt.ToString("dd-MM-yyyy HH:mm");
            }

            // The CultureInfo constructor throws CultureNotFoundException when the name is not a
            // known culture.
            CultureInfo cultureInfo = new CultureInfo(LocalizationManager.Instance.CurrentCultureName);
            // "g" is the general date with short time, in that culture's own order.
            return playedAt.ToString("g", cultureInfo);
        }

        private static void UpdateDeckInfo(
            MatchEntry __instance,
            MatchEntryExtended matchEntryExtData,
            SparkleServices.Stats.MatchEntry match)
        {
            // Returns only when both the id and the name are missing. A deckId of -1 with a stored
            // name still goes on to get frames and a tooltip.
            if (matchEntryExtData.deckId == -1 && string.IsNullOrEmpty(matchEntryExtData.deckName))
            {
                return;
            }

            // Private list read by reflection. Index 0 is used below, so the list must hold at
            // least one image.
            var userDeckImages = (List<Image>)typeof(MatchEntry)
                .GetField("_userDeckImages", BindingFlags.Instance | BindingFlags.NonPublic)
                .GetValue(__instance);

            // Frames are added even for friendly and tutorial matches, which then return before
            // any tooltip or click is set.
            UpdateDeckImages(userDeckImages, __instance);

            if (match.matchMode == MatchMode.FRIENDLY.ToString() ||
                match.matchMode == MatchMode.TUTORIAL.ToString())
            {
                return;
            }

            // The tooltip and the button live two levels up from the first image, above the object
            // that carries the frame.
            Transform userDeckImageRoot = userDeckImages[0].transform.parent.parent;
            TooltipTrigger tooltipTrigger = userDeckImageRoot.GetComponent<TooltipTrigger>();

            // With deckId -1 no button is added here, and the tooltip below still shows the stored
            // name.
            if (matchEntryExtData.deckId != -1)
            {
                // The button is added once only, and its listener is replaced on each UpdateUi,
                // so listeners do not stack and the click opens the deck shown now.
                Button openDeckStatsButton = userDeckImageRoot.gameObject.GetComponent<Button>();
                if (openDeckStatsButton == null)
                {
                    openDeckStatsButton = userDeckImageRoot.gameObject.AddComponent<Button>();
                    // Transition None means the icon gets no visual state change on hover or
                    // click.
                    openDeckStatsButton.transition = Selectable.Transition.None;
                }
                openDeckStatsButton.onClick.RemoveAllListeners();
                // The lambda captures the entry object, not its id, so deckId is read at the
                // moment of the click.
                openDeckStatsButton.onClick.AddListener(() =>
                {
                    // A click made while the menu has no current state only logs an error.
                    if (Singleton<MenuOnboardingProgress>.Instance.MenuStateMachine.currentState == null)
                    {
                        Plugin.Logger.LogError("No main menu current state...");
                        return;
                    }

                    // The pending id is set first so it is already in place when the deck editor
                    // state is entered.
                    DeckEditorState.SetPendingEditDeckId(matchEntryExtData.deckId);
                    Singleton<MenuOnboardingProgress>.Instance.MenuStateMachine
                        .ChangeState(nameof(DeckEditorState), "");
                });
            }

            // This check comes after the button is set up, so a row with no tooltip still keeps
            // its click.
            if (tooltipTrigger == null)
            {
                Plugin.Logger.LogError("UpdateDeckInfo: TooltipTrigger not found in parents of userDeckImage.");
                return;
            }

            string deckName;
            // deckName may be a localization key. If the lookup fails, the raw name is shown.
            if (!LocalizationManager.Instance.TryGetText(matchEntryExtData.deckName, out deckName))
            {
                deckName = matchEntryExtData.deckName;
            }

            // Rich text tooltip: the name is in bold, and the record is at size 16. For example,
            // wins 7 and losses 3 give the line "7/3 (" followed by the GetWinRate() value and
            // "%)".
            var deckText = $"<b>{deckName}</b>";
            if (matchEntryExtData.deckStats != null)
            {
                deckText +=
                    $"\n<size=16>{matchEntryExtData.deckStats.wins}/{matchEntryExtData.deckStats.losses} ({matchEntryExtData.deckStats.GetWinRate()}%)</size>";
            }
            else
            {
                // Null stats come from a null deckStats node in the server entry and show as a red
                // deleted marker.
                deckText += "\n<color=red><deleted></color>";
            }

            tooltipTrigger.SetLocalizedMessages(new List<string>() { deckText });
        }

        private static void UpdateOpponentDeckInfo(
            MatchEntry __instance,
            MatchEntryExtended matchEntryExtData,
            SparkleServices.Stats.MatchEntry match)
        {
            // The opponent side is skipped entirely when no opponent deck name came back, and this
            // includes AI matches, whose difficulty tooltip is set further down.
            if (string.IsNullOrEmpty(matchEntryExtData.opponentDeckName))
            {
                return;
            }

            var opponentDeckImages = (List<Image>)typeof(MatchEntry)
                .GetField("_opponentDeckImages", BindingFlags.Instance | BindingFlags.NonPublic)
                .GetValue(__instance);

            // Same frame setup as the player's deck, applied before the friendly and tutorial
            // check.
            UpdateDeckImages(opponentDeckImages, __instance);

            if (match.matchMode == MatchMode.FRIENDLY.ToString() ||
                match.matchMode == MatchMode.TUTORIAL.ToString())
            {
                return;
            }

            // Same two-levels-up root as the player's deck icon.
            Transform opponentDeckTransform = opponentDeckImages[0].transform.parent.parent;
            TooltipTrigger tooltipTrigger = opponentDeckTransform.GetComponent<TooltipTrigger>();

            if (tooltipTrigger == null)
            {
                Plugin.Logger.LogError("UpdateOpponentDeckInfo: TooltipTrigger not found in parents of opponentDeckImage.");
                return;
            }

            // For an AI match the tooltip shows only the difficulty label. "None" is the value
            // that leads to the deck tooltip.
            if (match.aiDifficulty != "None")
            {
                string aiDifficultyText = LocalizationManager.Instance.GetText(AiDifficultyLocalizationKeys[match.aiDifficulty]);
                tooltipTrigger.SetLocalizedMessages(new List<string>() { aiDifficultyText });
                return;
            }

            string opponentDeckName;
            // Same localization fallback as the player's deck: a key that fails to resolve is
            // shown raw.
            if (!LocalizationManager.Instance.TryGetText(matchEntryExtData.opponentDeckName, out opponentDeckName))
            {
                opponentDeckName = matchEntryExtData.opponentDeckName;
            }

            var opponentDeckText = $"<b>{opponentDeckName}</b>";
            if (matchEntryExtData.opponentDeckStats != null)
            {
                opponentDeckText +=
                    $"\n<size=16>{matchEntryExtData.opponentDeckStats.wins}/{matchEntryExtData.opponentDeckStats.losses} ({matchEntryExtData.opponentDeckStats.GetWinRate()}%)</size>";
            }
            else
            {
                opponentDeckText += "\n<color=red><deleted></color>";
            }

            tooltipTrigger.SetLocalizedMessages(new List<string>() { opponentDeckText });
        }

        /// <summary>
        /// Gives each deck icon a frame: a new Image on its parent that is enlarged by 4, while the
        /// icon itself is reduced by 4.5 so it fits inside.
        /// </summary>
        private static void UpdateDeckImages(List<Image> deckImages, MatchEntry __instance)
        {
            foreach (var deckImage in deckImages)
            {
                // The frame is added and sized on the first pass only; a second Image on the same
                // object would fail.
                if (deckImage.transform.parent.GetComponent<Image>() != null)
                    continue;
                // This new Image on the parent is the frame, and preserveAspect keeps its sprite
                // from stretching.
                Image staticCircleBtnImage = deckImage.transform.parent.gameObject.AddComponent<Image>();
                staticCircleBtnImage.preserveAspect = true;
                RectUtilities.IncreaseSize(staticCircleBtnImage.GetComponent<RectTransform>(), 4f);
                RectUtilities.DecreaseSize(deckImage.GetComponent<RectTransform>(), 4.5f);

                // The sprite loads asynchronously on the row's own coroutine, so the frame has no
                // sprite until the callback runs.
                __instance.StartCoroutine(ImageUtilities
                    .LoadSprite("AppBase/UI/Sprites/Core/Buttons/static-circle-btn", sprite =>
                    {
                        staticCircleBtnImage.sprite = sprite;
                    }));
            }
        }
    }
}

/*
 * Restyles deck tiles and adds a win/loss badge to each. Awake moves the invalid-deck icon to the
 * top-right corner and narrows the deck name so it stays clear of the badge. Each SetData call
 * reads InventoryPatch.DeckStats for the tile's deck. On the first call it builds a container,
 * background and label; on later calls it finds that label by its child path and updates it.
 * Finally it resizes the container to fit the text.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;
using Pixelplacement;
using SparkleServices;
using static SparkleServices.Inventory;
using TeslRebornPlugin.Utils;
using UnityEngine;
using Object = UnityEngine.Object;
using UnityEngine.UI;
namespace TeslRebornPlugin.Patch.Inventory
{
    [HarmonyPatch(typeof(DeckTile))]
    public class DeckTileAwakePatch
    {
        [HarmonyPostfix]
        [HarmonyPatch("Awake")]
        public static void Awake_Postfix(DeckTile __instance)
        {
            Text deckNameText = __instance.DeckNameText;
            GameObject invalidIcon = __instance.InvalidIcon;
            // Reparenting with worldPositionStays false lets the anchor values below apply
            // relative to the tile itself.
            invalidIcon.transform.SetParent(__instance.transform, false);
            RectTransform invalidIconRect = invalidIcon.GetComponent<RectTransform>();
            // Anchor and pivot at (1,1) pin the icon to the top-right; the position (-10,-10)
            // insets it 10 units left and down, with a 25 by 25 size.
            invalidIconRect.anchorMin = Vector2.one;
            invalidIconRect.anchorMax = Vector2.one;
            invalidIconRect.pivot = Vector2.one;
            invalidIconRect.anchoredPosition = new Vector2(-10f, -10f);
            invalidIconRect.sizeDelta = new Vector2(25f, 25f);
            // Allow DeckNameText size to be dynamic and adjust text to be so that it doesn't overlap with WinLossRatioLabel
            float winLossRatioLabelSize = 60f;
            RectTransform deckNameRect = deckNameText.GetComponent<RectTransform>();
            Vector2 min = deckNameRect.anchorMin;
            Vector2 max = deckNameRect.anchorMax;
            // Stretching the anchors across the full width, then setting the right offset to -60,
            // ends the name 60 units before the tile's right edge, where the badge sits.
            deckNameRect.anchorMin = new Vector2(0f, min.y);
            deckNameRect.anchorMax = new Vector2(1f, max.y);
            deckNameRect.offsetMin = new Vector2(deckNameRect.offsetMin.x, deckNameRect.offsetMin.y);
            deckNameRect.offsetMax = new Vector2(-winLossRatioLabelSize, deckNameRect.offsetMax.y);
        }

        [HarmonyPrefix]
        [HarmonyPatch("SetData", new Type[]
        {
            typeof(Deck),
            typeof(bool)
        })]
        public static void SetData_Prefix(Deck deck, bool disableInvalid, DeckTile __instance)
        {
            Text deckNameText = __instance.DeckNameText;
            // Without a name text there is nothing to clone the label from, so the tile is left
            // untouched.
            if (deckNameText == null)
            {
                return;
            }

            // Yields null when the stats list has no entry for this deck, which happens with an
            // empty list or a new deck.
            DeckStats deckStats = InventoryPatch.DeckStats.Find(deckStats => deckStats.deckId == deck.id);

            // See if the win/loss ratio label is already present
            Text winLossRatioLabel = __instance.gameObject.transform.Find("WinLossRatioContainer/WinLossRatioLabel")?.GetComponent<Text>();
            // The lookup path must match the object names given at creation below, or a duplicate
            // badge is built on every call.
            if (winLossRatioLabel != null)
            {
                // Only the label is hidden here; its container and background stay active.
                if (deckStats == null)
                {
                    winLossRatioLabel.gameObject.SetActive(false);
                    return;
                }
                winLossRatioLabel.gameObject.SetActive(true);
                // For example, 7 wins and 3 losses give "7/3 (" followed by GetWinRate() and "%)".
                winLossRatioLabel.text = $"{deckStats.wins}/{deckStats.losses} ({deckStats.GetWinRate()}%)";
                UpdateWinLossLabelSize(winLossRatioLabel);
                return;
            }

            GameObject container = new("WinLossRatioContainer");
            container.transform.SetParent(__instance.transform, false);

            RectTransform containerRect = container.AddComponent<RectTransform>();
            // Anchor and pivot at (1,0) pin the container to the bottom-right, 3 units in from the
            // right and 2 up.
            containerRect.anchorMin = new Vector2(1, 0);
            containerRect.anchorMax = new Vector2(1, 0);
            containerRect.pivot = new Vector2(1, 0);
            containerRect.anchoredPosition = new Vector2(-3, 2);

            GameObject bg = new("Background");
            bg.transform.SetParent(container.transform, false);

            RectTransform bgRect = bg.AddComponent<RectTransform>();
            bgRect.anchorMin = Vector2.zero;
            bgRect.anchorMax = Vector2.one;
            bgRect.sizeDelta = Vector2.zero;
            bgRect.anchoredPosition = Vector2.zero;

            Image bgImage = bg.AddComponent<Image>();
            // The backdrop is 70% opaque black and ignores raycasts, so clicks still reach the
            // tile.
            bgImage.color = new Color(0f, 0f, 0f, 0.7f);
            bgImage.raycastTarget = false;

            // Cloning the name text carries over its font and styling; the settings below then
            // override size, alignment and wrapping.
            GameObject newLabel = Object.Instantiate(deckNameText.gameObject, container.transform);
            Text newTextComponent = newLabel.GetComponent<Text>();
            // Setting a component's name renames its GameObject, which is what the Find path above
            // matches.
            newTextComponent.name = "WinLossRatioLabel";
            newTextComponent.alignment = TextAnchor.MiddleRight;
            newTextComponent.horizontalOverflow = HorizontalWrapMode.Overflow;
            newTextComponent.verticalOverflow = VerticalWrapMode.Overflow;
            newTextComponent.fontSize = 16;
            newTextComponent.resizeTextForBestFit = false;
            newTextComponent.lineSpacing = 1f;
            newTextComponent.raycastTarget = false;
            // With no stats yet the label stays hidden until a later SetData fills it in.
            if (deckStats != null)
            {
                newTextComponent.text = $"{deckStats.wins}/{deckStats.losses} ({deckStats.GetWinRate()}%)";
            }
            else
            {
                newLabel.SetActive(false);
            }

            CanvasGroup newCanvasGroup = newLabel.GetComponent<CanvasGroup>();
            if (newCanvasGroup != null)
            {
                newCanvasGroup.blocksRaycasts = false;
            }

            // Runs even while the label is hidden, so the container is sized to whatever text the
            // label holds.
            UpdateWinLossLabelSize(newTextComponent);
        }

        /// <summary>
        /// Expects the label's parent to be the badge container that carries a RectTransform.
        /// </summary>
        private static void UpdateWinLossLabelSize(Text winLossRatioLabel)
        {
            RectTransform containerRect = winLossRatioLabel.transform.parent.GetComponent<RectTransform>();
            RectTransform labelRect = winLossRatioLabel.GetComponent<RectTransform>();
            float verticalOffset = 2.5f;
            float horizontalOffset = 5f;

            // The label fills the container, inset 5 units on each side horizontally and 2.5
            // vertically.
            labelRect.anchorMin = Vector2.zero;
            labelRect.anchorMax = Vector2.one;
            labelRect.anchoredPosition = Vector2.zero;
            labelRect.pivot = new Vector2(0.5f, 0.5f);
            labelRect.sizeDelta = Vector2.zero;
            labelRect.offsetMin = new Vector2(horizontalOffset, verticalOffset);
            labelRect.offsetMax = new Vector2(-horizontalOffset, -verticalOffset);

            // Forces a rebuild so that preferredWidth and preferredHeight reflect the current
            // text.
            LayoutRebuilder.ForceRebuildLayoutImmediate(labelRect);

            float horizontalPadding = horizontalOffset * 2;
            float verticalPadding = verticalOffset * 2;

            // The padding mirrors the insets on both sides: a preferred size of 60 by 18 gives a
            // container of 70 by 23.
            float newWidth = winLossRatioLabel.preferredWidth + horizontalPadding;
            float newHeight = winLossRatioLabel.preferredHeight + verticalPadding;

            containerRect.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, newWidth);
            containerRect.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, newHeight);
        }

        private static int GetEntryIndex(DeckTile __instance)
        {
            int entryIndex = __instance.transform.GetSiblingIndex();
            if (__instance.transform.parent.Find("CreateDeckBtn") != null)
            {
                return entryIndex - 1;
            }
            return entryIndex;
        }

        private static Dictionary<long, Text> _winLossLabels = new();
    }
}

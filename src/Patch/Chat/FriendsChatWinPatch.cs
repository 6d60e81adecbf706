/*
 * Harmony runs Postfix after every FriendsChatWin.Awake. Postfix loads the "emojis" sheet through
 * the service locator and stores a new formatter in a static field, so that field always holds the
 * formatter of the most recently woken window. It attaches the input and autocomplete components
 * to the first TMP_InputField found under the window. It then hands the window's rect, a new
 * resize grip and the layout setting to a WindowBehavior added to the window.
 */
using HarmonyLib;
using TeslRebornPlugin.Component;
using TeslRebornPlugin.Component.Chat;
using TeslRebornPlugin.Utils;
using TeslRebornPlugin.Utils.RichText;
using TMPro;
using UnityEngine;

namespace TeslRebornPlugin.Patch.Chat
{
    /// <summary>
    /// Joins the chat components to the chat window: the rich text formatter for the messages, the
    /// input and emoji autocomplete on its input field, and the move and resize behaviour.
    /// </summary>
    [HarmonyPatch(typeof(FriendsChatWin), "Awake")]
    public class FriendsChatWinPatch
    {
        private const string LinkColor = "#00000000";
        private const float ResizeGripSize = 24f;

        public static RichTextFormatter RichTextFormatter;

        public static void Postfix(FriendsChatWin __instance)
        {
            var emojiSpriteSheet = ServiceLocator.Instance.Get<EmojiSheetLoader>().LoadSingle("emojis");
            RichTextFormatter = new RichTextFormatter(emojiSpriteSheet, LinkColor);

            var inputField = __instance.GetComponentInChildren<TMP_InputField>();
            inputField.gameObject.AddComponent<ChatInputField>();
            inputField.gameObject.AddComponent<EmojiAutocomplete>().Initialize(emojiSpriteSheet);

            var resizeGrip = new GameObject("ResizeGrip", typeof(RectTransform));
            var resizeGripRect = (RectTransform)resizeGrip.transform;
            resizeGripRect.SetParent(__instance.transform, false);
            resizeGripRect.anchorMin = new Vector2(1, 0);
            resizeGripRect.anchorMax = new Vector2(1, 0);
            resizeGripRect.pivot = new Vector2(1, 0);
            // Anchors and pivot at (1, 0) with a zero position place the grip's lower-right corner
            // on the window's lower-right corner, as a 24 by 24 square.
            resizeGripRect.anchoredPosition = Vector2.zero;
            resizeGripRect.sizeDelta = new Vector2(ResizeGripSize, ResizeGripSize);

            var windowBehavior = __instance.gameObject.AddComponent<WindowBehavior>();
            windowBehavior.rectTransform = (RectTransform)__instance.transform;
            windowBehavior.snapRect = resizeGripRect;
            windowBehavior.storageSetting = Settings.ChatWindowLayout;
        }
    }
}

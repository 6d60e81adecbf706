/*
 * Replaces each chat entry's input field with a ChatMessageTextField after the game's SetData
 * runs. It indexes those fields by message ID so that font-size changes and lookups by ID can
 * reach them. Two static dictionaries, shared by all entries, hold the fields and the first-seen
 * time of each message.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;
using Pixelplacement;
using SparkleServices.Chat;
using UnityEngine.UI;
using UnityEngine;
using TeslRebornPlugin.Utils;
using TeslRebornPlugin.Component.Chat;
namespace TeslRebornPlugin.Patch.Chat
{
    [HarmonyPatch(typeof(ChatMessageEntry))]
    public class ChatMessageEntryPatch
    {
        private static Dictionary<int, ChatMessageTextField> _textFieldMapping = new();
        private static Dictionary<int, DateTime> _messageTimestamps = new();

        [HarmonyPostfix]
        [HarmonyPatch("SetData")]
        public static void Postfix_SetData(ChatMessageEntry __instance, Message message)
        {
            ChatMessageTextField textField = __instance.GetComponent<ChatMessageTextField>();
            // The component is added only once per entry object, so later SetData calls on a
            // recycled entry reuse it.
            if (textField == null)
            {
                // Reads the entry's private "_input" field by reflection, then hides it once the
                // replacement field is set up.
                InputField hiddenInputField = (InputField)typeof(ChatMessageEntry).GetField("_input", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(__instance);
                textField = __instance.gameObject.AddComponent<ChatMessageTextField>();
                textField.Initialize(hiddenInputField, Settings.ChatWindowFontSize.GetInt(22), message.Type, FriendsChatWinPatch.RichTextFormatter);
                hiddenInputField.gameObject.SetActive(false);
            }
            _textFieldMapping[message.Id] = textField;
            // Keeps the time from the first binding of an ID, so rebinding the same message later
            // still shows that original time.
            if (!_messageTimestamps.ContainsKey(message.Id))
                _messageTimestamps[message.Id] = DateTime.Now;
            textField.SetText(message.Username, message.Text, _messageTimestamps[message.Id]);
        }

        public static void ChangeFontSize(int newSize)
        {
            // A field stored under several IDs is resized once per ID.
            foreach (var textField in _textFieldMapping.Values)
            {
                textField.SetFontSize(newSize);
            }
        }

        public static ChatMessageTextField GetMessageTextField(int id)
        {
            if (_textFieldMapping.TryGetValue(id, out var textField))
            {
                return textField;
            }
            // Returns null for any ID that has not yet passed through SetData.
            return null;
        }
    }
}

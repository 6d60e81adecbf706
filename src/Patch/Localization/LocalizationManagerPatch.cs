/*
 * Overrides entries in the game's localization table after each language switch. The SetLanguage
 * postfix starts a coroutine on the manager that waits for loading to end, reads the private table
 * through reflection, merges in TranslationLoader's entries for the current language code and then
 * calls UpdateObjects.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using HarmonyLib;
using System.Reflection;
using System.Collections;
using System.Collections.Generic;

namespace TeslRebornPlugin.Patch.Localization
{
    [HarmonyPatch(typeof(LocalizationManager))]
    class LocalizationManagerPatch
    {
        [HarmonyPostfix]
        [HarmonyPatch("SetLanguage")]
        private static void Postfix_SetLanguage(LocalizationManager __instance)
        {
            __instance.StartCoroutine(WaitForLocalizationCoroutine(__instance));
        }

        private static IEnumerator WaitForLocalizationCoroutine(LocalizationManager lm)
        {
            // Waits one frame at a time until IsLoading is false, so the fixes are applied to the
            // finished table.
            while (lm.IsLoading())
            {
                yield return null;
            }

            var localizedDataField = typeof(LocalizationManager)
                .GetField("_localizedData", BindingFlags.NonPublic | BindingFlags.Instance);
            var localizedData = (Dictionary<string, string>)localizedDataField.GetValue(lm);

            ApplyTranslationFixes(localizedData, lm.CurrentLanguageCode);

            lm.UpdateObjects();
        }

        /// <summary>
        /// Applies custom translation fixes to the localized data dictionary.
        /// </summary>
        private static void ApplyTranslationFixes(Dictionary<string, string> localizedData, string languageCode)
        {
            Plugin.Logger.LogInfo($"Applying {languageCode} translation fixes...");
            foreach (var fix in TranslationLoader.Load(languageCode))
            {
                // Existing keys are overwritten and logged as fixes; unknown keys are added and
                // logged as warnings. An empty override set leaves the table unchanged.
                if (localizedData.ContainsKey(fix.Key))
                {
                    localizedData[fix.Key] = fix.Value;
                    Plugin.Logger.LogInfo($"Fixed translation for: {fix.Key}");
                }
                else
                {
                    localizedData.Add(fix.Key, fix.Value);
                    Plugin.Logger.LogWarning($"Added new translation for: {fix.Key}");
                }
            }
        }
    }
}

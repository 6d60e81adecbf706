/*
 * Replaces the main-menu news loading with a fetch from a fixed JSON feed. The LoadNews prefix
 * forces English, builds a LoadNewsPatch that pulls the widget's private UI parts and flag through
 * reflection, returns that object's coroutine as the result and skips the original. UpdateNews
 * marks the load in progress and starts the request through FetchNewsData, which hides every news
 * slot first and retries once on failure. The response callback fills the primary slot from the
 * first feed entry and the secondary slots from the next ones, and clears the loading state
 * whatever happens.
 */
using System;
using System.Collections;
using System.Reflection;
using BestHTTP;
using HarmonyLib;
using HtmlAgilityPack;
using SimpleJSON;
using TMPro;
using TeslRebornPlugin.Utils;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Button = UnityEngine.UI.Button;
using Object = UnityEngine.Object;

namespace TeslRebornPlugin.Patch.News
{
    /// <summary>
    /// Patches the LoadNews method in the MenuNewsWidget class.
    /// </summary>
    [HarmonyPatch(typeof(MenuNewsWidget), "LoadNews")]
    class NewsPatch
    {
        /// <summary>
        /// This is a Prefix patch, which means we can control whether the original function is executed and we know is this method exists.
        /// </summary>
        private static bool Prefix(MenuNewsWidget __instance, ref string languageCode, ref IEnumerator __result)
        {
            Plugin.Logger.LogInfoOnce("MenuNewsWidget.LoadNews: Patch Loaded!");
            // languageCode is a ref parameter, so the English code is what reaches LoadNewsPatch
            // and is stored as the widget's last shown language.
            languageCode = "en";

            var handler = new LoadNewsPatch(__instance, languageCode);
            // The caller runs this coroutine in place of the original one.
            __result = handler.UpdateNews();
            return false; // Skip original method
        }
    }

    /// <summary>
    /// Holds the widget's private UI references for a single load; each LoadNews call makes a new
    /// instance.
    /// </summary>
    class LoadNewsPatch
    {
        private MenuNewsWidget.PrimaryNewsItem primaryNewsItem;
        private MenuNewsWidget.SecondaryNewsItem[] secondaryNewsItems;
        private GameObject loadingUi;
        private GameObject unavailableUi;
        private FieldInfo loadInProgressField;
        private MenuNewsWidget menuNewsWidget;

        public LoadNewsPatch(MenuNewsWidget instance, string languageCode)
        {
            FieldInfo loadingUiField = instance.GetType().GetField("_loadingUi", BindingFlags.NonPublic | BindingFlags.Instance);
            FieldInfo unavailableUiField = instance.GetType().GetField("_unavailableUi", BindingFlags.NonPublic | BindingFlags.Instance);
            FieldInfo primaryNewsItemField = instance.GetType().GetField("_primaryNewsItem", BindingFlags.NonPublic | BindingFlags.Instance);
            FieldInfo secondaryNewsItemsField = instance.GetType().GetField("_secondaryNewsItems", BindingFlags.NonPublic | BindingFlags.Instance);
            var lastShownLanguageField = instance.GetType().GetField("_lastShownShownLanguage", BindingFlags.NonPublic | BindingFlags.Instance);
            lastShownLanguageField.SetValue(instance, languageCode);
            loadInProgressField = instance.GetType().GetField("_loadInProgress", BindingFlags.NonPublic | BindingFlags.Instance);

            loadingUi = (GameObject)loadingUiField.GetValue(instance);
            unavailableUi = (GameObject)unavailableUiField.GetValue(instance);
            primaryNewsItem = (MenuNewsWidget.PrimaryNewsItem)primaryNewsItemField.GetValue(instance);
            secondaryNewsItems = (MenuNewsWidget.SecondaryNewsItem[])secondaryNewsItemsField.GetValue(instance);
            menuNewsWidget = instance;

            Plugin.Logger.LogInfo($"Initializing MenuNewsWidgetMod with language: {languageCode}");
        }

        public IEnumerator UpdateNews()
        {
            // The private _loadInProgress flag stays set for the whole request and is cleared only
            // in the response callback's finally block.
            loadInProgressField.SetValue(menuNewsWidget, true);
            loadingUi.SetActive(true);
            unavailableUi.SetActive(false);

            // The same address is passed as URL and fallback, so a failed first request is sent
            // once more before this callback sees the failure.
            FetchNewsData("https://news-feed.example/news.json", (_, resp) =>
            {
                Plugin.Logger.LogInfo($"Go a response: {resp?.IsSuccess}, code: {resp?.StatusCode}, message: {resp?.Message}");
                try
                {
                    // A null or unsuccessful response, after the retry, shows the unavailable UI
                    // while the news slots stay hidden.
                    if (resp != null && resp.IsSuccess)
                    {
                        Plugin.Logger.LogInfo($"Success: {resp.DataAsText}");
                        var data = JSON.Parse(resp.DataAsText);
                        // The loop covers secondaryNewsItems.Length + 1 slots: slot 0 is the
                        // primary item and slot i is secondary item i - 1. With 3 secondary items
                        // and 5 feed entries, entries 0 to 3 are shown and entry 4 is ignored;
                        // with 2 entries only the primary and the first secondary slot are filled.
                        Plugin.Logger.LogInfo($"SecondaryCount: {secondaryNewsItems.Length}, Data items Count: {data["items"].Count}");

                        // Update primary news item
                        for (int i = 0; i < secondaryNewsItems.Length + 1; i++)
                        {
                            // Slots beyond the number of feed items are skipped and stay hidden,
                            // because FetchNewsData hid every item before sending.
                            if (i <= data["items"].Count - 1)
                            {
                                // Each entry supplies title, createdAt and url; content is used
                                // only by the primary slot.
                                var newsItem = data["items"][i];
                                Plugin.Logger.LogInfo($"News item: {(string)newsItem["title"]}");
                                // DateTime.Parse uses the current culture and throws on a missing or
                                // malformed createdAt, which ends this callback; the loading UI is
                                // still turned off below.
                                var dateTime = DateTime.Parse(newsItem["createdAt"]);
                                if (i == 0)
                                {
                                    UpdatePrimaryNewsItem(primaryNewsItem, newsItem["title"], newsItem["content"], dateTime, newsItem["url"]);
                                }
                                else
                                {
                                    var item = secondaryNewsItems[i - 1];
                                    UpdateSecondaryNewsItem(item, newsItem["title"], dateTime, newsItem["url"]);
                                }
                            }
                        }
                    }
                    else
                    {
                        Plugin.Logger.LogError($"Failed to load news: {resp?.StatusCode} - {resp?.Message}");
                        unavailableUi.SetActive(true);
                    }
                }
                finally
                {
                    // Runs after success, failure or an exception while parsing, so the loading UI
                    // is turned off and the flag cleared in every case.
                    loadingUi.SetActive(false);
                    loadInProgressField.SetValue(menuNewsWidget, false);
                }
            }, "https://news-feed.example/news.json");

            // The coroutine ends after one frame while the HTTP request continues; all UI updates
            // happen in the callback once the response arrives.
            yield return null;
        }

        private void FetchNewsData(string url, OnRequestFinishedDelegate callback, string fallbackUrl = null)
        {
            // Hide primary and secondary news items until we have data
            primaryNewsItem.Root.SetActive(false);
            // The slots are hidden on every call, including the retry, so only slots that receive
            // a feed entry become visible again.
            for (int i = 0; i < secondaryNewsItems.Length; i++)
                secondaryNewsItems[i].Root.SetActive(false);

            Plugin.Logger.LogInfo($"Fetching news from: {url}");
            var newsFetcher = new BestHTTP.HTTPRequest(new Uri(url), (req, resp) =>
            {
                // A failed or missing response with a fallback retries there with no fallback,
                // which limits retries to one; without a fallback the outcome goes to the callback
                // unchanged.
                if ((resp == null || !resp.IsSuccess) && !string.IsNullOrEmpty(fallbackUrl))
                {
                    Plugin.Logger.LogError($"Error fetching news from {url}");
                    Plugin.Logger.LogInfo($"Attempting to fetch from fallback URL: {fallbackUrl}");
                    // If primary URL fails, try fallback URL
                    FetchNewsData(fallbackUrl, callback, null);
                    return;
                }

                callback(req, resp);
            });

            newsFetcher.AddHeader("Accept", "application/json");
            newsFetcher.Send();
        }

        /// <summary>
        /// Updates the primary news item UI with the provided data.
        /// </summary>
        private void UpdatePrimaryNewsItem(MenuNewsWidget.PrimaryNewsItem item, string title, string description, DateTime dateTime, string url)
        {
            Plugin.Logger.LogInfo($"Primary news item: {title}");
            item.TitleText.text = title;
            // HtmlEntity.DeEntitize turns entities such as &amp; into their characters in the
            // description; the title is shown as received.
            item.DescriptionText.text = HtmlEntity.DeEntitize(description);
            // The month is shown through the localization key from GetMonthLocKey, and the day as
            // a plain number.
            item.MonthText.text = LocalizationManager.Instance.GetText(GetMonthLocKey(dateTime.Month));
            item.DayText.text = dateTime.Day.ToString();
            item.Root.SetActive(true);
            AddUrlListener(item.Button, url);
            Plugin.Logger.LogInfo("Primary news item: success");
        }

        /// <summary>
        /// Updates the secondary news item UI with the provided data.
        /// </summary>
        private void UpdateSecondaryNewsItem(MenuNewsWidget.SecondaryNewsItem item, string title, DateTime dateTime, string url)
        {
            Plugin.Logger.LogInfo($"Secondary news item: {title}");
            item.TitleText.text = title;
            item.MonthText.text = LocalizationManager.Instance.GetText(GetMonthLocKey(dateTime.Month));
            item.DayText.text = dateTime.Day.ToString();
            item.Root.SetActive(true);
            AddUrlListener(item.Button, url);
            Plugin.Logger.LogInfo("Secondary news item: success");
        }

        private void AddUrlListener(Button button, string url)
        {
            // Earlier listeners are removed first so that reloading does not stack several URL
            // openers on one button.
            button.onClick.RemoveAllListeners();
            button.onClick.AddListener(() =>
            {
                // In demo mode a click does nothing; otherwise it plays the button sound and opens
                // the entry's url.
                if (!SettingsManager.Instance.DemoMode)
                {
                    SPTESL.AudioPlaybackManager.PlayFxSfxAudio("ui_button_1", 0U, null);
                    Application.OpenURL(url);
                }
            });
        }

        /// <summary>
        /// Returns the localization key for the given month number.
        /// </summary>
        private string GetMonthLocKey(int monthNumber)
        {
            // Example: a date in March gives Month 3 and the key "months.March"; numbers outside 1
            // to 12 give an empty key.
            switch (monthNumber)
            {
                case 1: return "months.January";
                case 2: return "months.February";
                case 3: return "months.March";
                case 4: return "months.April";
                case 5: return "months.May";
                case 6: return "months.June";
                case 7: return "months.July";
                case 8: return "months.August";
                case 9: return "months.September";
                case 10: return "months.October";
                case 11: return "months.November";
                case 12: return "months.December";
                default: return string.Empty;
            }
        }
    }
}

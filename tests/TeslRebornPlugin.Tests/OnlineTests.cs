/*
 * Tests the plugin's networking against LoopbackServer. It covers the headers and error handling
 * of HTTPRequest.Get, the menu news widget whose origin is redirected through an environment
 * variable, and deck statistics and match history fetched from endpoints pointed at the loopback
 * server. GameServer serves the deck-stats and history JSON, redirects the account-info and stats
 * endpoints, and loads two decks into the inventory. LoadStats then feeds three match entries, and
 * InventoryPatch.DeckStats and StatsPatch.MatchEntryData are checked against those inputs. The
 * asserts follow the calls directly, so the requests finish before the calls return in this setup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using BestHTTP;
using SimpleJSON;
using SparkleServices;
using TeslRebornPlugin.Patch.Inventory;
using TeslRebornPlugin.Patch.Stats;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Deck = SparkleServices.Inventory.Deck;

namespace TeslRebornPlugin.Tests;

[Collection("Plugin")]
public class OnlineTests : SceneTest
{
    /// <summary>
    /// Reads a non-public instance field by name through reflection. It throws if the field does
    /// not exist.
    /// </summary>
    private static T Field<T>(object owner, string name) =>
        (T)owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic)!.GetValue(owner)!;

    [Fact]
    public void Get_SendsVersionAcceptAndToken_AndHandsTheParsedJsonOn()
    {
        using var server = new LoopbackServer(new Dictionary<string, string> { ["/data"] = "{\"a\": 5}" });
        ServicesManager.Instance.AuthData.token = "tok";
        JSONNode received = null;

        // The callback gets the response already parsed as JSON. Here the body {"a": 5} gives
        // received["a"] = 5.
        Utils.HTTPRequest.Get(server.Url + "/data", data => received = data);

        Assert.Equal(5, received["a"].AsInt);
        var request = server.Requests.Single();
        Assert.Equal("1.3.1-beta", request.Headers["X-TeslRebornPlugin-Version"]);
        Assert.Equal("application/json", request.Headers["Accept"]);
        // The bearer token is taken from AuthData at request time, so it must be set before Get.
        Assert.Equal("Bearer tok", request.Headers["Authorization"]);
        // The request must leave the library's global caching switch on.
        Assert.False(HTTPManager.IsCachingDisabled);
    }

    [Fact]
    public void Get_OnAServerErrorOrARefusedConnection_LogsAndNeverCallsBack()
    {
        using var server = new LoopbackServer(_ => (500, "oops"));
        string closedPort;
        // This server is disposed at once, so its address refuses connections. This gives a
        // transport failure next to the HTTP 500 from the first server.
        using (var closed = new LoopbackServer(_ => (200, "{}"))) closedPort = closed.Url;
        var called = false;

        var log = TestUi.Logs(() =>
        {
            Utils.HTTPRequest.Get(server.Url + "/data", _ => called = true);
            Utils.HTTPRequest.Get(closedPort + "/data", _ => called = true);
        });

        // Neither failure reaches the callback. Each one is logged with the full URL that failed.
        Assert.False(called);
        Assert.Contains($"Error fetching data from {server.Url}/data", log);
        Assert.Contains($"Error fetching data from {closedPort}/data", log);
    }

    private static MenuNewsWidget LoadNews(LoopbackServer server)
    {
        // Redirects the widget's news request to the loopback server. It is cleared in finally
        // even if the widget throws, so no later request goes there.
        Environment.SetEnvironmentVariable("HTTP_STANDIN_ORIGIN", server.Url);
        try
        {
            var widget = TestUi.OnCanvas<MenuNewsWidget>();
            widget.StartCoroutine(widget.LoadNews("de"));
            return widget;
        }
        finally { Environment.SetEnvironmentVariable("HTTP_STANDIN_ORIGIN", null); }
    }

    /// <summary>
    /// Two items. The HTML entity in the first item's content must be decoded, and the second item
    /// has empty content.
    /// </summary>
    private const string Feed = "{\"items\": [" +
        "{\"title\": \"Patch\", \"content\": \"Tom &amp; Jerry\", \"createdAt\": \"2026-12-03T10:00:00\", \"url\": \"https://example.org/1\"}," +
        "{\"title\": \"Event\", \"content\": \"\", \"createdAt\": \"2026-11-20T10:00:00\", \"url\": \"https://example.org/2\"}]}";

    [Fact]
    public void News_FillsThePrimaryAndSecondaryItems_AndButtonsOpenTheirUrls()
    {
        using var server = new LoopbackServer(new Dictionary<string, string> { ["/news.json"] = Feed });
        var widget = LoadNews(server);

        var primary = Field<MenuNewsWidget.PrimaryNewsItem>(widget, "_primaryNewsItem");
        var secondary = Field<MenuNewsWidget.SecondaryNewsItem[]>(widget, "_secondaryNewsItems");
        // The date shows as an English month name and a day number without a leading zero.
        Assert.Equal(("Patch", "Tom & Jerry", "December", "3"), (primary.TitleText.text, primary.DescriptionText.text, primary.MonthText.text, primary.DayText.text));
        Assert.Equal(("Event", "November", "20"), (secondary[0].TitleText.text, secondary[0].MonthText.text, secondary[0].DayText.text));
        // The feed has two items, so the primary slot and the first secondary slot are shown and
        // the last two secondary slots stay hidden.
        Assert.Equal(new[] { true, true, false, false }, new[] { primary.Root.activeSelf }.Concat(secondary.Select(s => s.Root.activeSelf)));
        Assert.False(Field<GameObject>(widget, "_loadingUi").activeSelf);
        Assert.False(Field<GameObject>(widget, "_unavailableUi").activeSelf);
        Assert.False(Field<bool>(widget, "_loadInProgress"));
        // The widget was asked for "de", but the test expects "en" to be recorded as the language
        // shown.
        Assert.Equal("en", Field<string>(widget, "_lastShownShownLanguage"));
        Assert.Equal("/news.json", server.Requests.Single().Url!.AbsolutePath);

        secondary[0].Button.onClick.Invoke();
        Assert.Equal("https://example.org/2", Application.OpenedUrls.Last());
        // With demo mode on, the primary button opens nothing, so the last opened URL is still the
        // second item's.
        SettingsManager.Instance.DemoMode = true;
        primary.Button.onClick.Invoke();
        SettingsManager.Instance.DemoMode = false;
        Assert.Equal("https://example.org/2", Application.OpenedUrls.Last());
    }

    [Fact]
    public void News_IsFetchedOnceMoreOnFailure_AndShowsUnavailableWhenBothFail()
    {
        var answers = 0;
        // Fails the first request and succeeds afterwards. Two requests in total show exactly one
        // retry after a failure.
        using var flaky = new LoopbackServer(_ => ++answers == 1 ? (500, "") : (200, Feed));
        var recovered = LoadNews(flaky);
        using var down = new LoopbackServer(_ => (503, ""));
        var failed = LoadNews(down);

        Assert.Equal(2, flaky.Requests.Count);
        Assert.Equal("Patch", Field<MenuNewsWidget.PrimaryNewsItem>(recovered, "_primaryNewsItem").TitleText.text);
        // The server that always fails also sees exactly two requests, after which the widget
        // shows the unavailable view and stops loading.
        Assert.Equal(2, down.Requests.Count);
        Assert.True(Field<GameObject>(failed, "_unavailableUi").activeSelf);
        Assert.False(Field<GameObject>(failed, "_loadingUi").activeSelf);
        Assert.False(Field<bool>(failed, "_loadInProgress"));
    }

    private static readonly Deck DeckOne = new() { id = 1, DisplayName = "Deck One" };
    private static readonly Deck DeckTwo = new() { id = 2, DisplayName = "Deck Two" };

    private static LoopbackServer GameServer()
    {
        // Deck 1 has 2 wins and 1 loss, and deck 2 has 0 wins and 3 losses. The three history
        // entries pair by index with the three Matches below.
        var server = new LoopbackServer(new Dictionary<string, string>
        {
            ["/account/fetchDeckStats"] = "{\"items\": [{\"deckId\": 1, \"wins\": 2, \"losses\": 1}, {\"deckId\": 2, \"wins\": 0, \"losses\": 3}]}",
            ["/stats/fetchExtendedData"] = "{\"entries\": [" +
                "{\"playedAt\": \"2026-12-01T18:05:00\", \"deckId\": 1, \"deckName\": \"Deck One\", \"deckStats\": {\"wins\": 2, \"losses\": 1}, \"opponentDeckName\": \"Foe\", \"opponentDeckStats\": null}," +
                "{\"playedAt\": \"2026-12-02T09:00:00\", \"deckId\": 2, \"deckName\": \"Deck Two\", \"deckStats\": null, \"opponentDeckName\": \"AI deck\", \"opponentDeckStats\": null}," +
                "{\"playedAt\": \"2026-12-03T09:00:00\", \"deckId\": 1, \"deckName\": \"Deck One\", \"deckStats\": null, \"opponentDeckName\": \"Pal\", \"opponentDeckStats\": null}]}"
        });
        var endpoints = ServicesManager.Instance.Endpoints.Urls;
        endpoints[Endpoints.EndpointType.APIAccountInfo] = server.Url + "/account";
        endpoints[Endpoints.EndpointType.STATS] = server.Url + "/stats";
        // A successful inventory response with both decks, so the patches know which decks exist.
        ServicesManager.Instance.Inventory.OnResponse(new Inventory.InventoryListResponse { resultCode = ResultCode.SUCCESS, decks = new() { DeckOne, DeckTwo } });
        return server;
    }

    /// <summary>
    /// Ranked, casual against an Expert AI, and friendly, in the same order as the history entries
    /// served above.
    /// </summary>
    private static readonly Stats.MatchEntry[] Matches =
    {
        new() { matchMode = "RANKED" }, new() { matchMode = "CASUAL", aiDifficulty = "Expert" }, new() { matchMode = "FRIENDLY" }
    };

    private static void LoadStats() =>
        ServicesManager.Instance.Stats.OnResponse(new Stats.FetchStatsResponse { resultCode = ResultCode.SUCCESS, matches = Matches.ToList() }, null);

    [Fact]
    public void DeckStats_AreFetched_ShownOnTiles_AndFollowCreateSaveAndDelete()
    {
        using var server = GameServer();
        LoadStats();
        var picker = TestUi.OnCanvas<DeckPickerWin>();
        var tile = picker.AddDeck(DeckOne);
        var label = tile.transform.Find("WinLossRatioContainer/WinLossRatioLabel").GetComponent<Text>();

        // 2 wins out of 2+1 games is 66.7%, which is shown rounded as 67%.
        Assert.Equal("2/1 (67%)", label.text);
        // A deck without stats hides the label. Rebinding the same tile to a deck with stats shows
        // it again.
        tile.SetData(new Deck { id = 9, DisplayName = "No stats" }, false);
        Assert.False(label.gameObject.activeSelf);
        tile.SetData(DeckTwo, false);
        Assert.Equal(("0/3 (0%)", true), (label.text, label.gameObject.activeSelf));
        var fresh = picker.AddDeck(new Deck { id = 9, DisplayName = "No stats" });
        Assert.False(fresh.transform.Find("WinLossRatioContainer/WinLossRatioLabel").gameObject.activeSelf);

        long created = 0;
        // A created deck goes to the front of DeckStats, and its id comes from the callback.
        ServicesManager.Instance.Inventory.CreateDeck(new Deck { DisplayName = "New" }, (ok, id) => created = id);
        Assert.Equal(new[] { created, 1, 2 }, InventoryPatch.DeckStats.Select(s => s.deckId));
        ServicesManager.Instance.Inventory.SaveDeck(DeckTwo, null);
        // Saving a deck moves its stats to the front, and deleting a deck removes them.
        Assert.Equal(new[] { 2, created, 1 }, InventoryPatch.DeckStats.Select(s => s.deckId));
        ServicesManager.Instance.Inventory.DeleteDeck(DeckTwo, null);
        Assert.Equal(new[] { created, 1 }, InventoryPatch.DeckStats.Select(s => s.deckId));
        // After deck 2 is deleted, its history entry's deck id becomes -1, while the entries for
        // deck 1 keep theirs.
        Assert.Equal(new[] { 1, -1, 1 }, StatsPatch.MatchEntryData.Select(e => e.deckId));
    }

    [Fact]
    public void SavingARenamedDeck_RenamesEveryHistoryEntryOfIt()
    {
        using var server = GameServer();
        LoadStats();

        // Every history entry with deck id 1 takes the new name, and the entry for the other deck
        // is untouched.
        ServicesManager.Instance.Inventory.SaveDeck(new Deck { id = 1, DisplayName = "Renamed" }, null);

        Assert.Equal(new[] { "Renamed", "Deck Two", "Renamed" }, StatsPatch.MatchEntryData.Select(e => e.deckName));
    }

    [Fact]
    public void MatchHistory_ShowsPlayedAt_DeckTooltips_AiDifficulty_AndOpensTheDeckEditor()
    {
        using var server = GameServer();
        LoadStats();
        LocalizationManager.Instance.CurrentCultureName = "en-US";
        var entries = Matches.Select(match =>
        {
            var entry = TestUi.OnCanvas<MatchEntry>();
            entry.UpdateUi(match);
            return entry;
        }).ToList();
        // Reads the tooltip lines of the named child ("UserDeck" or "OpponentDeck").
        List<string> Tooltip(MatchEntry entry, string deck) => entry.transform.Find(deck).GetComponent<TooltipTrigger>().Messages;

        // The played-at text uses the "g" short date and time pattern of the current culture.
        Assert.Equal(new DateTime(2026, 12, 1, 18, 5, 0).ToString("g", new System.Globalization.CultureInfo("en-US")), entries[0].transform.Find("PlayedAtText").GetComponent<TextMeshProUGUI>().text);
        // The WinLoss block's left offset is moved right by 350 from -50.
        Assert.Equal(-50 + 350, ((RectTransform)entries[0].transform.Find("WinLoss")).offsetMin.x);
        Assert.Equal(new[] { "<b>Deck One</b>\n<size=16>2/1 (67%)</size>" }, Tooltip(entries[0], "UserDeck"));
        // A deck with null stats shows the deleted marker in red under its name.
        Assert.Equal(new[] { "<b>Foe</b>\n<color=red><deleted></color>" }, Tooltip(entries[0], "OpponentDeck"));
        Assert.Equal(new[] { "<b>Deck Two</b>\n<color=red><deleted></color>" }, Tooltip(entries[1], "UserDeck"));
        // Against the AI, the opponent tooltip is just the difficulty.
        Assert.Equal(new[] { "Expert" }, Tooltip(entries[1], "OpponentDeck"));
        // For the friendly entry, the user deck has no tooltip and no button.
        Assert.Empty(Tooltip(entries[2], "UserDeck"));
        Assert.Null(entries[2].transform.Find("UserDeck").GetComponent<Button>());

        entries[0].transform.Find("UserDeck").GetComponent<Button>().onClick.Invoke();
        // Clicking the user deck switches the menu to the deck editor with that deck id pending.
        Assert.Equal(("DeckEditorState", 1L), (MenuOnboardingProgress.Instance.MenuStateMachine.currentState, DeckEditorState.PendingEditDeckId));

        var deckImage = (RectTransform)entries[0].transform.Find("UserDeck/Frame/Image");
        var imageSize = deckImage.sizeDelta;
        // Rebinding an entry must not add a second PlayedAtText, shift WinLoss again or resize the
        // deck image. Its button then targets the new deck.
        entries[0].UpdateUi(Matches[1]);
        Assert.Equal(new DateTime(2026, 12, 2, 9, 0, 0).ToString("g", new System.Globalization.CultureInfo("en-US")), Assert.Single(entries[0].transform.Cast<Transform>(), t => t.name == "PlayedAtText").GetComponent<TextMeshProUGUI>().text);
        Assert.Equal((-50 + 350, imageSize), (((RectTransform)entries[0].transform.Find("WinLoss")).offsetMin.x, deckImage.sizeDelta));
        entries[0].transform.Find("UserDeck").GetComponent<Button>().onClick.Invoke();
        Assert.Equal(2L, DeckEditorState.PendingEditDeckId);

        LocalizationManager.Instance.CurrentCultureName = "pl-PL";
        var polish = TestUi.OnCanvas<MatchEntry>();
        polish.UpdateUi(Matches[0]);
        // In the Polish culture the date is day-month-year with dashes and the time uses 24 hours.
        Assert.Equal("01-12-2026 18:05", polish.transform.Find("PlayedAtText").GetComponent<TextMeshProUGUI>().text);
    }
}

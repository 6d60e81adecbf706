/*
 * Checks menu behaviour of the plugin: credits order, the splash version label, config addresses,
 * reward pushes at match end, additions made while loading the configuration, epic title banners,
 * and translation fixes. Each test drives game classes directly by creating GameObjects, calling
 * SetData and UpdateUi, or running coroutines on GameManager. It then reads back UI state, PubSub
 * notifications, logs captured by TestUi.Logs, or LocalizationManager's private text table through
 * reflection. Some tests change shared singletons such as the configured titles, the controller
 * map, GameTexts and the current language, and the language tests set English again before
 * finishing.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using SparkleServices;
using SparkleServices.Rewards;
using SPTESL;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace TeslRebornPlugin.Tests;

[Collection("Plugin")]
public class MenuTests : SceneTest
{
    [Fact]
    public void Credits_ListTheTeamBeforeTheGamesOwnLines()
    {
        var lines = new List<CreditsWin.LineDisplayData>();

        CreditsLoader.LoadCreditsForDisplay(lines);

        Assert.Equal((CreditsWin.CreditType.Header, "TESL Reborn Team"), (lines[0].Type, lines[0].Text));
        Assert.Equal((CreditsWin.CreditType.Subheader, "Project Lead"), (lines[1].Type, lines[1].Text));
        // The list ends with the last team entry, then a "Game Credits" heading, then the game's
        // own line, so the team block comes first.
        Assert.Equal(new[] { "Blue_Heron", "Game Credits", "The Game Team" }, lines.Skip(lines.Count - 3).Select(l => l.Text));
    }

    [Fact]
    public void Splash_ShowsTheVersionLabel_OverAGradientBackground()
    {
        var splash = TestUi.OnCanvas<SplashWin>();

        var container = (RectTransform)splash.transform.Find("RebornPluginVersionContainer");
        var label = container.Find("RebornPluginVersion").GetComponent<TextMeshProUGUI>();
        var gradient = container.Find("Background").GetComponent<Image>().sprite.texture;
        Assert.Equal("Reborn 1.3.1-beta", label.text);
        // The container sits 520 units below its anchor and is 420×60.
        Assert.Equal(new Vector2(0, -300 - 220), container.anchoredPosition);
        Assert.Equal(new Vector2(420, 60), container.rect.size);
        // The background is a 420×1 texture, fully transparent at both end columns and opaque at
        // the middle column 210, so it fades towards the left and right.
        Assert.Equal((420, 1), (gradient.width, gradient.height));
        Assert.Equal((0f, 0f), (gradient.GetPixel(0, 0).a, gradient.GetPixel(419, 0).a));
        Assert.True(gradient.GetPixel(210, 0).a >= 1f);
    }

    [Fact]
    public void ConfigFetch_GetsTheLocalAndRemoteAddresses_AndTriesLocalFirst()
    {
        // False is passed for the local-connect flag, yet the test expects AttemptLocalConnect to
        // be true afterwards. Both addresses are replaced by the plugin's own.
        FetchConfig.StartProcess("http://game/local.json", "http://game/config.json", false, null);

        Assert.Equal("http://localhost:3000/config.json", FetchConfig.LocalConfigUrl);
        Assert.Equal("https://game-config.example/config.json", FetchConfig.ConfigUrl);
        Assert.True(FetchConfig.AttemptLocalConnect);
    }

    [Fact]
    public void EndOfMatch_AndEndOfSoloArena_PushRewardRefreshes()
    {
        var pushes = new List<(string type, string data)>();
        void Listen(string type, string data) => pushes.Add((type, data));
        // Subscribed only around the two calls and removed before the asserts, so pushes from
        // other tests are not recorded here.
        PubSub.PushNotificationReceived += Listen;
        GameNetworkManager.Instance.MatchId = "m-42";

        // Adding the EndGameState component is enough to push "matchrewards". The arena end
        // sequence then pushes "rewards", which fixes the expected order.
        new GameObject("EndGame").AddComponent<EndGameState>();
        var arena = new SoloArena();
        arena.SoloArenaEndSequence();
        PubSub.PushNotificationReceived -= Listen;

        Assert.Equal(new[] { "matchrewards", "rewards" }, pushes.Select(p => p.type));
        var notice = JsonUtility.FromJson<MatchRewardsNotice>(pushes[0].data);
        // The notice carries the match id taken from GameNetworkManager and marks rewards as
        // received.
        Assert.Equal(("m-42", true), (notice.matchId, notice.receivedRewards));
        Assert.True(arena.Ended);
    }

    private static Scenario Scenario(string name) => new() { ResourceId = new ResourceId { UniqueName = name } };

    [Fact]
    public void ConfigurationLoad_AddsCustomTitles_AndIceStormArt_OnlyWhenItSucceeded()
    {
        // Two scenario names get the Ice Storm art and "Other" gets none. The second configuration
        // has no Scenarios, and the test expects it to gain no title.
        var loaded = new GameConfiguration { Titles = new(), Scenarios = new() { Scenario("CWC_Act1_Ep2_FrostTroll_B"), Scenario("CWC_M_Act1_Ep2_FrostTroll_B"), Scenario("Other") } };
        var failed = new GameConfiguration { Titles = new() };

        // The asserts follow straight after, so both coroutines must run to completion inside
        // StartCoroutine in this scene.
        GameManager.Instance.StartCoroutine(loaded.LoadGameConfigurationAtRuntime());
        GameManager.Instance.StartCoroutine(failed.LoadGameConfigurationAtRuntime());

        var title = Assert.Single(loaded.Titles);
        Assert.Equal(("title_reborn_keeper", CardRarity.EPIC, "title.reborn_keeper"), (title.ResourceId.UniqueName, title.Rarity, title.Title));
        Assert.Equal(new[] { "ContentPack000/Cards/Visuals/Ice_Storm_v2/Ice_Storm_v2", "ContentPack000/Cards/Visuals/Ice_Storm_v2/Ice_Storm_v2", null },
            loaded.Scenarios.Select(s => s.IntroModalData.OverviewSection.Image));
        Assert.Empty(failed.Titles);
    }

    /// <summary>
    /// The tint expected on every epic title banner.
    /// </summary>
    private static readonly Color Gold = new(1f, 0.75f, 0f, 1f);

    private static TitleData Title(string name, CardRarity rarity) => new() { ResourceId = new ResourceId { UniqueName = name }, Rarity = rarity, Title = name };

    [Fact]
    public void EpicTitles_ShowTheCommonBannerInGold_OnEveryScreen()
    {
        var common = UIResourceManager.Instance.GetTitleBannerSprite(CardRarity.COMMON);
        // Registers "keeper" as an epic title, so the lookups by title name below find its rarity.
        GameManager.Instance.Config.Titles = new() { Title("keeper", CardRarity.EPIC) };
        // Asking for the epic banner returns the very same sprite as the common one and logs the
        // redirect.
        var log = TestUi.Logs(() => Assert.Same(common, UIResourceManager.Instance.GetTitleBannerSprite(CardRarity.EPIC)));
        Assert.Contains("Redirecting epic title banner to common banner", log);

        var item = new GameObject("TitleItem").AddComponent<PlayerProfileTitleItem>();
        item.SetData(Title("keeper", CardRarity.EPIC));
        item.UpdateUi();
        // The item keeps its own sprite but gets the common banner as overrideSprite, tinted gold.
        Assert.Equal((common, Gold), (item.BackgroundImage.overrideSprite, item.BackgroundImage.color));

        var panel = new GameObject("InfoPanel").AddComponent<PlayerInfoPanel>();
        panel.SetData(new MatchPlayerData { Title = "keeper" });
        panel.UpdateUi();
        // Banner images are the panel's direct children. Only the first one is shown, and it is
        // tinted gold.
        var banners = panel.transform.Cast<Transform>().Select(t => t.GetComponent<Image>()).ToList();
        Assert.Equal(new[] { true, false, false, false }, banners.Select(b => b.gameObject.activeSelf));
        Assert.Equal(Gold, banners[0].color);

        var board = new BoardState();
        // Marks player 7 as local so the intro fills MyInfoPanel. The inventory type and value
        // lists are parallel: "title" at index 1 pairs with "keeper".
        GameNetworkManager.Instance.Controllers[7] = PlayerControllerType.LocalPlayer;
        var player = new MatchIntroPlayer { PlayerInstanceId = 7, InventoryTypes = { "card", "title" }, InventoryValues = { "x", "keeper" } };
        new SequenceMatchIntro().Execute(new MatchLogAnimationData { ActionData = { MatchIntroPlayers = new() { player } } }, board);
        var banner = board.MatchUI.MatchIntroWin.MyInfoPanel.TitleBanner;
        Assert.Equal((common, Gold), (banner.overrideSprite, banner.color));

        // Builds Layout_Filters/Widget_Filters_Rarity/KEEP_HIDDEN_Item_Filter_Legendary under an
        // inactive root. The component is added while the root is inactive, and activating the
        // root must then switch the hidden legendary filter on.
        var titles = new GameObject("ProfileTitles");
        titles.SetActive(false);
        var filter = new GameObject("KEEP_HIDDEN_Item_Filter_Legendary");
        filter.transform.SetParent(new GameObject("Widget_Filters_Rarity").transform, false);
        filter.transform.parent.SetParent(new GameObject("Layout_Filters").transform, false);
        filter.transform.parent.parent.SetParent(titles.transform, false);
        filter.SetActive(false);
        titles.AddComponent<PlayerProfileTitles>();
        titles.SetActive(true);
        Assert.True(filter.activeSelf);
    }

    [Fact]
    public void NonEpicTitles_KeepTheGamesBanner()
    {
        var item = new GameObject("TitleItem").AddComponent<PlayerProfileTitleItem>();
        item.SetData(Title("champion", CardRarity.RARE));

        item.UpdateUi();

        // For a rare title the game's own sprite stays, with no override and no tint.
        Assert.Equal(UIResourceManager.Instance.GetTitleBannerSprite(CardRarity.RARE), item.BackgroundImage.sprite);
        Assert.Null(item.BackgroundImage.overrideSprite);
        Assert.Equal(Color.white, item.BackgroundImage.color);
    }

    /// <summary>
    /// Reads LocalizationManager's private table of texts for the current language through
    /// reflection. It throws if the field is missing.
    /// </summary>
    private static Dictionary<string, string> Texts() =>
        (Dictionary<string, string>)typeof(LocalizationManager).GetField("_localizedData", BindingFlags.Instance | BindingFlags.NonPublic)!
            .GetValue(LocalizationManager.Instance)!;

    [Fact]
    public void TranslationFixes_ReplaceAndAddTexts_AndRefreshTheScreen()
    {
        var label = new GameObject("Label").AddComponent<TextMeshProUGUI>().gameObject.AddComponent<LocalizeTextMeshProUGUI>();
        label.SetKey("title.reborn_keeper");
        // Puts a game text for the key into the shared GameTexts. The fix must replace it, and the
        // text is removed after SetLanguage so other tests are unaffected.
        LocalizationManager.GameTexts["en"]["title.reborn_keeper"] = "Keeper";

        var log = TestUi.Logs(() => LocalizationManager.Instance.SetLanguage("en"));
        LocalizationManager.GameTexts["en"].Remove("title.reborn_keeper");

        // The bound label is refreshed to the fixed text without being asked again.
        Assert.Equal("Reborn Keeper", label.GetComponent<TextMeshProUGUI>().text);
        Assert.Equal("May", Texts()["months.May"]);
        Assert.Contains("Fixed translation for: title.reborn_keeper", log);
        LocalizationManager.Instance.SetLanguage("en");
        // After the game text is gone, loading English again still yields the fix's text, so the
        // fix adds keys the game lacks as well as replacing them.
        Assert.Equal("Reborn Keeper", Texts()["title.reborn_keeper"]);
    }

    [Fact]
    public void ALanguageWithoutAFixFile_LogsAWarning_AndKeepsTheGamesTexts()
    {
        // No fix file exists for this language. The table must equal the game's texts exactly,
        // with nothing added.
        LocalizationManager.GameTexts["fr"] = new() { ["months.May"] = "mai" };

        var log = TestUi.Logs(() => LocalizationManager.Instance.SetLanguage("fr"));
        var texts = new Dictionary<string, string>(Texts());
        LocalizationManager.Instance.SetLanguage("en");

        Assert.Contains("Translation patch not found", log);
        Assert.Equal(new Dictionary<string, string> { ["months.May"] = "mai" }, texts);
    }
}

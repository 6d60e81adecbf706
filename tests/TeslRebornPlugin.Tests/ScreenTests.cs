/*
 * Builds small scenes with TestUi and checks what the plug-in's patches add to game screens: deck
 * search filtering, the friends button moving into the matchmaking overlay, JSON logging of match
 * intro data, and loading of store and card images. The collection fixture starts the plug-in once
 * for every test here, and SceneTest destroys each test's canvases afterwards. Assets are placed
 * in the shared AssetCatalog.Instance.Assets dictionary before the code under test asks for them,
 * because the patched screens and loaders read them from there.
 */
using System.Collections;
using System.Linq;
using SPTESL;
using TeslRebornPlugin.Patch.Inventory;
using TeslRebornPlugin.Utils;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Deck = SparkleServices.Inventory.Deck;

namespace TeslRebornPlugin.Tests;

[Collection("Plugin")]
public class ScreenTests : SceneTest
{
    /// <summary>
    /// Passing false to SetParent keeps the new object's local values, so every helper-built child
    /// starts at its parent's origin.
    /// </summary>
    private static Transform Child(Transform parent, string name)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent, false);
        return go.transform;
    }

    [Fact]
    public void DeckSearch_ShowsOnlyMatchingTiles_SelectsTheFirst_AndResets()
    {
        var resetIcon = new Sprite { name = "close" };
        // The icon is registered before the picker is created, so the search field can take its
        // reset button sprite from the catalogue when it is built.
        AssetCatalog.Instance.Assets["AppBase/UI/Sprites/Core/UtilityAssets/close-x-icon"] = resetIcon;
        var picker = TestUi.OnCanvas<DeckPickerWin>();
        var tiles = new[] { "Frost Mage", "Fire Warrior", "frostbite" }
            .Select((name, i) => picker.AddDeck(new Deck { id = i + 1, DisplayName = name })).ToList();
        // The search field is read from the canvas, the picker's parent, not from the picker
        // itself.
        var search = picker.transform.parent.GetComponent<DeckSearchField>();

        Assert.Equal(new Vector2(0.5f, 1f), search.RootRect.anchorMin);
        Assert.Same(resetIcon, search.SearchResetButton.GetComponent<Image>().sprite);
        Assert.False(search.SearchResetButton.gameObject.activeSelf);

        // Assigning the text is enough to run the filter. Matching ignores case and looks for a
        // substring, so "FROST" keeps "Frost Mage" and "frostbite", hides "Fire Warrior", and
        // toggles on only the first visible tile.
        search.InputField.text = "FROST";
        Assert.Equal(new[] { true, false, true }, tiles.Select(t => t.gameObject.activeSelf));
        Assert.Equal(new[] { true, false, false }, tiles.Select(t => t.IsToggleOn));
        Assert.True(search.SearchResetButton.gameObject.activeSelf);

        // "bite" matches only "frostbite", so the selection moves to the third tile.
        search.InputField.text = "bite";
        Assert.Equal(new[] { false, false, true }, tiles.Select(t => t.IsToggleOn));

        search.SearchResetButton.onClick.Invoke();
        Assert.Equal("", search.InputField.text);
        Assert.All(tiles, t => Assert.True(t.gameObject.activeSelf));
        Assert.False(search.SearchResetButton.gameObject.activeSelf);
    }

    /// <summary>
    /// Root child order ends as overlay, FriendsWinDesktop (index 1), Other, then the seeking
    /// window last. The row holds Core_Btn_Other before Core_Btn_Friends.
    /// </summary>
    private static (MatchSeekingWin seeking, Transform row, Transform button, Transform friendsWin) MatchmakingScene()
    {
        var seeking = TestUi.OnCanvas<MatchSeekingWin>("MatchSeekingWin");
        var root = seeking.transform.parent;
        var row = Child(Child(root, "MainMenuOverlay_Desktop"), "Layout_BottomLeftBtns");
        Child(row, "Core_Btn_Other");
        var button = Child(row, "Core_Btn_Friends");
        var friendsWin = Child(root, "FriendsWinDesktop");
        Child(root, "Other");
        seeking.transform.SetAsLastSibling();
        return (seeking, row, button, friendsWin);
    }

    [Fact]
    public void Matchmaking_MovesTheFriendsButtonIntoTheOverlay_AndPutsEverythingBackOnCancelOrDisable()
    {
        var (seeking, row, button, friendsWin) = MatchmakingScene();

        seeking.Show();
        // The button is re-parented under the window's own Overlay child, and its anchors and
        // position are zeroed.
        Assert.Same(seeking.transform.Find("Overlay"), button.parent);
        Assert.Equal((Vector2.zero, Vector2.zero), (((RectTransform)button).anchorMin, ((RectTransform)button).anchoredPosition));
        // A placeholder now fills the first slot of the row, marking where the button goes back.
        Assert.Equal("FriendsBtnPlaceholder", row.GetChild(0).gameObject.name);
        Assert.Equal(seeking.transform.GetSiblingIndex() + 1, friendsWin.GetSiblingIndex());

        // Cancelling puts the button back at the placeholder's slot, so the row then reads Friends
        // before Other. It also returns the friends window to index 1 and hides the seeking
        // window.
        seeking.HandleOnCancelSearch();
        Assert.Equal(new[] { "Core_Btn_Friends", "Core_Btn_Other" }, row.Cast<Transform>().Select(t => t.gameObject.name));
        Assert.Equal(1, friendsWin.GetSiblingIndex());
        Assert.False(seeking.gameObject.activeSelf);

        // Disabling the window without cancelling must restore the scene just the same.
        seeking.Show();
        seeking.gameObject.SetActive(false);
        Assert.Equal(new[] { "Core_Btn_Friends", "Core_Btn_Other" }, row.Cast<Transform>().Select(t => t.gameObject.name));
        Assert.Equal(1, friendsWin.GetSiblingIndex());
    }

    [Fact]
    public void Matchmaking_WithoutAnOverlay_LogsAnErrorAndMovesNothing()
    {
        var (seeking, row, button, friendsWin) = MatchmakingScene();
        // Without the Overlay child, Show has nowhere to move the button.
        Object.DestroyImmediate(seeking.transform.Find("Overlay").gameObject);

        var log = TestUi.Logs(seeking.Show);

        Assert.Contains("Could not find Overlay transform in MatchSeekingWin", log);
        Assert.Same(row, button.parent);
        // Two children mean no placeholder was inserted.
        Assert.Equal(2, row.childCount);
        Assert.Equal(1, friendsWin.GetSiblingIndex());
    }

    [Fact]
    public void MatchIntro_LogsTheModalDataAsJson()
    {
        // Show and ShowRulesOnly both write their data to the console as JSON. The expected text
        // holds only Title and OverviewSection.Image, the members this test sets.
        var modal = new GameObject("Intro").AddComponent<MatchIntroModalController>();
        var data = new MatchIntroModalData { Title = "Intro", OverviewSection = { Image = "img" } };

        var log = TestUi.Logs(() =>
        {
            modal.Show(data);
            modal.ShowRulesOnly(data);
        });

        Assert.Contains("MatchIntroModalController.Show called with modalData: {\"Title\":\"Intro\",\"OverviewSection\":{\"Image\":\"img\"}}", log);
        Assert.Contains("MatchIntroModalController.ShowRulesOnly called with modalData: {\"Title\":\"Intro\"", log);
        Assert.True(modal.RulesOnly);
    }

    [Fact]
    public void StoreImages_ComeFromTheAssetCatalogue_AndAMissingOneNeverCallsBack()
    {
        var sprite = new Sprite { name = "bundle" };
        AssetCatalog.Instance.Assets["Store/Bundle"] = sprite;
        Sprite received = null;
        var missingCalled = false;

        // The asserts run straight after StartCoroutine, so these coroutines are expected to have
        // finished by then.
        AssetCatalog.Instance.StartCoroutine(StoreImageUtils.LoadStoreImageCoroutine("Store/Bundle", s => received = s));
        AssetCatalog.Instance.StartCoroutine(StoreImageUtils.LoadStoreImageCoroutine("Store/None", _ => missingCalled = true));

        Assert.Same(sprite, received);
        Assert.False(missingCalled);
        // A null LastDownloadUrl shows that neither request went on to a download.
        Assert.Null(StoreImageUtils.LastDownloadUrl);
    }

    [Fact]
    public void LoadSprite_SharesOneLoadBetweenRequests_AndServesLaterOnesFromTheCache()
    {
        var sprite = new Sprite { name = "shared" };
        AssetCatalog.Instance.Assets["Cards/Shared"] = sprite;
        Sprite first = null, second = null, third = null;
        // The catalogue's load counter is shared across tests, so this test checks a difference
        // rather than an absolute count.
        var loadsBefore = AssetCatalog.Instance.Loads;

        IEnumerator running = ImageUtilities.LoadSprite("Cards/Shared", s => first = s);
        // One step starts the load and leaves it pending.
        running.MoveNext();
        AssetCatalog.Instance.StartCoroutine(ImageUtilities.LoadSprite("Cards/Shared", s => second = s));
        // The second request arrives while the first load is still running. It gets nothing yet
        // and waits for that same load.
        Assert.Null(second);
        // Finishing the first load also serves the waiting second request.
        while (running.MoveNext()) { }
        // This request comes after the load has completed, so it is answered from the cache with
        // no new load.
        AssetCatalog.Instance.StartCoroutine(ImageUtilities.LoadSprite("Cards/Shared", s => third = s));

        Assert.All(new[] { first, second, third }, s => Assert.Same(sprite, s));
        Assert.Equal(loadsBefore + 1, AssetCatalog.Instance.Loads);
    }
}

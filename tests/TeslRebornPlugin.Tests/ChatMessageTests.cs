/*
 * Exercises chat message rendering and emoji sheet loading in a live scene. ShowMessage opens the
 * chat window before it creates an entry, then feeds the entry a message whose id comes from a
 * counter shared by the class, so each message is registered under a new id. LinkPoint turns a TMP
 * link index into a world-space point. Hover and the pointer events drive hovering and clicking on
 * that point, and the link, tooltip and font-size assertions depend on them. The emoji tests read
 * sheet JSON and PNG files from the plugin's image folder and write extra files there to cover
 * missing files and bad sprite positions.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using SparkleServices.Chat;
using TeslRebornPlugin.Patch.Chat;
using TeslRebornPlugin.Utils.RichText;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace TeslRebornPlugin.Tests;

[Collection("Plugin")]
public class ChatMessageTests : SceneTest
{
    /// <summary>
    /// Static and shared by every test in the class, so ids keep growing across tests. The reuse
    /// test also takes an id from it, so a rebound entry never collides with an id already shown.
    /// </summary>
    private static int _nextId = 1;

    /// <summary>Opens the chat window (which joins the formatter) and shows one message entry.</summary>
    private static (ChatMessageEntry entry, TextMeshProUGUI rich, int id) ShowMessage(string text)
    {
        TestUi.OnCanvas<FriendsChatWin>();
        // The entry gets a fixed size below, so the text has a known layout area and the character
        // boxes that LinkPoint reads come from that layout.
        var entry = TestUi.OnCanvas<ChatMessageEntry>("Entry");
        ((RectTransform)entry.transform).sizeDelta = new Vector2(1200, 200);
        var id = _nextId++;
        entry.SetData(new Message { Id = id, Username = "alice", Text = text, Type = MessageType.Incoming });
        // The rich text lives on a child named "RuntimeTMPText". The tests assert on this child's
        // text and character layout rather than on the entry itself.
        return (entry, entry.transform.Find("RuntimeTMPText").GetComponent<TextMeshProUGUI>(), id);
    }

    private static Vector2 LinkPoint(TMP_Text text, int link)
    {
        // Picks the first character of the chosen link and takes the centre of its quad in the
        // text's local space. For example, bottomLeft (10,0) and topRight (30,20) give (20,10),
        // which TransformPoint then turns into world space.
        var ch = text.textInfo.characterInfo[text.textInfo.linkInfo[link].linkTextfirstCharacterIndex];
        return text.rectTransform.TransformPoint(new Vector3((ch.bottomLeft.x + ch.topRight.x) / 2, (ch.bottomLeft.y + ch.topRight.y) / 2));
    }

    private static void Hover(ChatMessageEntry entry, Vector2 point)
    {
        // The hover path reads Input.mousePosition rather than the event's position. The frame run
        // after pointer enter lets the entry react to the new position before the caller asserts.
        Input.mousePosition = point;
        ExecuteEvents.Execute(entry.gameObject, new PointerEventData(), ExecuteEvents.pointerEnterHandler);
        EngineLoop.RunFrame();
    }

    [Fact]
    public void MessageEntry_ShowsRichText_WithEmojiLinksAndDeckCodes_AndHandlesClicksHoverAndFontSize()
    {
        // Sets a non-English culture so the header timestamp is built under it. The regex below
        // only checks that the time has two digits, a colon and two more digits.
        LocalizationManager.Instance.CurrentCultureName = "pl-PL";
        var (entry, rich, id) = ShowMessage("hi :smile: :) https://example.org/x SPABCD");

        Assert.False(entry.transform.Find("Input").gameObject.activeSelf);
        // Only the timestamp is left as a pattern. The rest is escaped and compared literally:
        // both ":smile:" and ":)" become the same emoji link with sprite 0, the URL is underlined
        // inside a transparent mark, and the deck code becomes a "deck:" link.
        Assert.Matches(new Regex(@"^<b>alice</b> <color=#888888><size=80%>\d\d:\d\d</size></color>\nhi " +
            Regex.Escape("<link=\"emoji+smile\"><size=130%><sprite=0></size></link> <link=\"emoji+smile\"><size=130%><sprite=0></size></link> " +
                         "<link=\"https://example.org/x\"><mark=#00000000><u>https://example.org/x</u></mark></link> " +
                         "<link=\"deck:SPABCD\"><mark=#00000000>SPABCD</mark></link>") + "$"), rich.text);
        Assert.Equal(22, rich.fontSize);

        // Link indices follow their order in the text: 0 and 1 are the emojis, 2 is the URL and 3
        // is the deck code. Clicking the URL opens it, and clicking the code copies it and shows a
        // popup.
        ExecuteEvents.Execute(entry.gameObject, new PointerEventData { position = LinkPoint(rich, 2) }, ExecuteEvents.pointerClickHandler);
        ExecuteEvents.Execute(entry.gameObject, new PointerEventData { position = LinkPoint(rich, 3) }, ExecuteEvents.pointerClickHandler);
        Assert.Equal("https://example.org/x", Application.OpenedUrls.Last());
        Assert.Equal("SPABCD", GUIUtility.systemCopyBuffer);
        Assert.Equal("Deck code copied.", WinManager.Instance.Popup.Message);

        Hover(entry, LinkPoint(rich, 2));
        // Hovering a URL rewrites its transparent mark into a visible highlight colour in the text
        // itself.
        Assert.Contains("<link=\"https://example.org/x\"><mark=#55555544>", rich.text);
        Hover(entry, LinkPoint(rich, 0));
        // Hovering an emoji shows a tooltip with its shortcode, even though this emoji was typed
        // as ":smile:". Pointer exit then removes the tooltip.
        Assert.Equal(new[] { ":smile:" }, TooltipManager.Instance.Current.Messages);
        ExecuteEvents.Execute(entry.gameObject, new PointerEventData(), ExecuteEvents.pointerExitHandler);
        Assert.Null(TooltipManager.Instance.Current);

        // The font size is static patch state applied to live entries. It is put back to 22 at the
        // end so later tests see the default.
        ChatMessageEntryPatch.ChangeFontSize(30);
        Assert.Equal(30, rich.fontSize);
        // GetMessageTextField finds the text field component by the message id it was last given.
        Assert.Same(entry.GetComponent<TeslRebornPlugin.Component.Chat.ChatMessageTextField>(), ChatMessageEntryPatch.GetMessageTextField(id));
        ChatMessageEntryPatch.ChangeFontSize(22);
    }

    [Fact]
    public void AReusedEntry_ShowsTheNextMessage_AndIsFoundUnderItsId()
    {
        var (entry, rich, _) = ShowMessage("first");
        var id = _nextId++;

        // Binds the same entry to a second message with a new id. The lookup below must resolve
        // the new id to this component.
        entry.SetData(new Message { Id = id, Username = "bob", Text = "second", Type = MessageType.Incoming });

        Assert.Matches("^<b>bob</b> .*\nsecond$", rich.text);
        Assert.Same(entry.GetComponent<TeslRebornPlugin.Component.Chat.ChatMessageTextField>(), ChatMessageEntryPatch.GetMessageTextField(id));
    }

    [Fact]
    public void LeavingAPlainLink_RestoresTheText()
    {
        var (entry, rich, _) = ShowMessage("see https://example.org/a now");
        var formatted = rich.text;

        // Hovering link 0 highlights it, which changes the text. Hovering the last plain character
        // afterwards must put back the exact formatted string.
        Hover(entry, LinkPoint(rich, 0));
        Assert.NotEqual(formatted, rich.text);
        var plain = rich.textInfo.characterInfo[rich.textInfo.characterCount - 1];
        // Offsets of +1 put the point just inside the last glyph's box, which is outside any link.
        Hover(entry, rich.rectTransform.TransformPoint(new Vector3(plain.bottomLeft.x + 1, plain.bottomLeft.y + 1)));

        Assert.Equal(formatted, rich.text);
    }

    [Fact]
    public void EmojiSheet_IsBuiltFromJsonAndPng_AndCached()
    {
        var loader = new EmojiSheetLoader();
        var sheet = loader.LoadSingle("emojis");

        // The sheet is a 4×2 grid with 8 slots. The expectations imply slot = row×Columns+column,
        // x = column×64, and y counted from the bottom: slot 2 sits at row 0, column 2, giving
        // (128, 64), and slot 4 sits at row 1, column 0, giving (0, 0).
        Assert.Equal((4, 2), (sheet.Columns, sheet.Rows));
        Assert.Equal(8, sheet.Asset.spriteInfoList.Count);
        var heart = sheet.Asset.spriteInfoList[4];
        Assert.Equal(("heart", 0f, 0f, 64f), (heart.name, heart.x, heart.y, heart.width));
        var smirk = sheet.Asset.spriteInfoList[2];
        Assert.Equal(("smirk", 128f, 64f), (smirk.name, smirk.x, smirk.y));
        // A slot with no sprite in the JSON stays null.
        Assert.Null(sheet.Asset.spriteInfoList[7]);
        // A second load of the same name returns the cached sheet object, not a rebuilt one.
        Assert.Same(sheet, loader.LoadSingle("emojis"));
    }

    [Fact]
    public void EmojiSheet_MissingFilesAndBadPositions_AreLoggedAndSkipped()
    {
        var folder = Path.Combine(Plugin.GetImagesPath(), "emojis");
        // "nopng" has JSON but no image, and "nothing" has neither file. Both must yield null and
        // log which file is missing.
        File.WriteAllText(Path.Combine(folder, "nopng.json"), "{}");
        File.WriteAllText(Path.Combine(folder, "badpos.json"),
            "{\"SpriteSize\":64,\"Groups\":[{\"Name\":\"g\",\"Sprites\":[{\"Row\":1,\"Column\":9,\"Name\":\"far\"},{\"Row\":0,\"Column\":1,\"Name\":\"top\"},{\"Row\":2,\"Column\":0,\"Name\":\"left\"},{\"Row\":2,\"Column\":4,\"Name\":\"last\"}]}]}");
        // Reuses the real image, so badpos has the same 4×2 grid and only its sprite positions
        // differ.
        File.Copy(Path.Combine(folder, "emojis.png"), Path.Combine(folder, "badpos.png"), true);
        var loader = new EmojiSheetLoader();
        EmojiSheetLoader.EmojiSpriteSheet missingJson = null, missingPng = null, badPosition = null;

        var log = TestUi.Logs(() =>
        {
            missingJson = loader.LoadSingle("nothing");
            missingPng = loader.LoadSingle("nopng");
            badPosition = loader.LoadSingle("badpos");
        });

        Assert.Null(missingJson);
        Assert.Null(missingPng);
        Assert.Contains("JSON file not found", log);
        Assert.Contains("Image file not found", log);
        // A row of 0, a column of 0 and column 9 are all rejected. "last" at row 2, column 4 lands
        // in slot 7, since (2−1)×4+(4−1)=7, so positions in the JSON count from 1.
        Assert.All(new[] { "far", "top", "left" }, name => Assert.Contains($"Invalid [column x row] position for sprite \"{name}\"", log));
        Assert.Equal("last", badPosition.Asset.spriteInfoList[7].name);
        // The three rejected sprites are skipped, not stored, so exactly one slot is filled.
        Assert.Single(badPosition.Asset.spriteInfoList, s => s != null);
    }

    [Fact]
    public void LongLinkIds_AreShortened_AndResolvedBack()
    {
        var formatter = new RichTextFormatter(new EmojiSheetLoader().LoadSingle("emojis"), "#000000");
        // A 140-character URL is long enough to be replaced with a short "ref:" link id.
        var url = "https://example.org/" + new string('a', 120);

        var text = formatter.Format(url);

        // The first shortened id of a fresh formatter is "ref:0". ResolveLinkId maps it back to
        // the URL and returns ids that are not references unchanged.
        Assert.StartsWith("<link=\"ref:0\">", text);
        Assert.Equal(url, formatter.ResolveLinkId("ref:0"));
        Assert.Equal("https://short", formatter.ResolveLinkId("https://short"));
    }
}

using System.Linq;
using TeslRebornPlugin.Component;
using TeslRebornPlugin.Component.Chat;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace TeslRebornPlugin.Tests;

[Collection("Plugin")]
public class ChatInputTests : SceneTest
{
    /// <summary>
    /// Builds the markup the field holds for one emoji: a link named emoji+name around a sprite
    /// with the given index at 130% size; for example, Tag("smile", 0) wraps &lt;sprite=0&gt;.
    /// </summary>
    private static string Tag(string name, int index) => $"<link=\"emoji+{name}\"><size=130%><sprite={index}></size></link>";

    /// <summary>
    /// The frame after focusing gives every new behaviour its Start call before any key is sent,
    /// since RunFrame starts behaviours only once, at their first frame.
    /// </summary>
    private static TMP_InputField OpenChat()
    {
        var field = TestUi.OnCanvas<FriendsChatWin>().GetComponentInChildren<TMP_InputField>();
        field.ActivateInputField();
        EngineLoop.RunFrame();
        return field;
    }

    /// <summary>
    /// One KeyDown event: OnGUI handlers see it first as Event.current, and the focused field
    /// processes it only if no handler used it.
    /// </summary>
    private static void Key(KeyCode key, char character = '\0', bool control = false) =>
        EngineLoop.SendEvent(new Event { type = EventType.KeyDown, keyCode = key, character = character, control = control });

    private static void Type(string text)
    {
        // Each character goes in as a KeyDown with KeyCode.None, the form the field takes typed
        // text in.
        foreach (var c in text) Key(KeyCode.None, c);
    }

    /// <summary>
    /// The panel must be a direct child of the field with this exact name, or Find gives null and
    /// this line throws.
    /// </summary>
    private static GameObject Panel(TMP_InputField field) => field.transform.Find("EmojiSuggestionPanel").gameObject;

    /// <summary>
    /// Collects rows from inactive objects too, because the walk checks no active state.
    /// </summary>
    private static EmojiSuggestionItem[] Rows(TMP_InputField field) =>
        Panel(field).GetComponentsInChildrenOf<EmojiSuggestionItem>();

    [Fact]
    public void ChatInput_NewLinesWithShift_MovesOverEmojiAsOneUnit_InsertsAtLastCaret_AndGrows()
    {
        var field = OpenChat();
        var input = field.GetComponent<ChatInputField>();
        Type("ab");
        // Shift must be held while a frame runs, before Return is sent, for the line type change
        // to take effect.
        Input.HeldKeys.Add(KeyCode.LeftShift);
        EngineLoop.RunFrame();
        Key(KeyCode.Return);
        Input.HeldKeys.Clear();
        EngineLoop.RunFrame();
        Assert.Equal(TMP_InputField.LineType.MultiLineSubmit, field.lineType);
        Assert.Equal("ab\n", field.text);

        field.text = "a" + Tag("smile", 0) + "b";
        // Length - 1 puts the caret just after the tag and before "b", so one LeftArrow skips the
        // whole tag and lands at 1, after "a".
        field.stringPosition = field.text.Length - 1;
        Key(KeyCode.LeftArrow);
        Assert.Equal(1, field.stringPosition);
        Key(KeyCode.RightArrow);
        Assert.Equal(field.text.Length - 1, field.stringPosition);

        field.stringPosition = 5;
        var sprite = field.textComponent.textInfo.characterInfo[1];
        // A point one pixel inside the sprite's lower-left corner, turned to screen space, so the
        // click falls on the emoji character at index 1.
        var click = new PointerEventData { position = field.textComponent.rectTransform.TransformPoint(new Vector3(sprite.bottomLeft.x + 1, sprite.bottomLeft.y + 1)) };
        ExecuteEvents.Execute(field.gameObject, click, ExecuteEvents.pointerClickHandler);
        Assert.Equal(1, field.stringPosition);

        EngineLoop.RunFrame();
        field.DeactivateInputField();
        // The field is no longer focused, so the text goes in at the last caret, 1, giving "aXY"
        // before the tag; the caret then sits at 1 + 2 = 3 after a frame.
        input.InsertTextOnLastCaretPosition("XY");
        Assert.Equal("aXY" + Tag("smile", 0) + "b", field.text);
        Assert.False(input.IsReadyForInput());
        EngineLoop.RunFrame();
        Assert.True(input.IsReadyForInput());
        Assert.Equal(3, field.stringPosition);

        // The one-line text gives 80, five lines give 5 * 20 + 8 = 108, and twelve lines, which
        // would need 12 * 20 + 8 = 248, stop at 200.
        Assert.Equal(80, ((RectTransform)field.transform).rect.height);
        field.text = string.Join("\n", Enumerable.Repeat("line", 5));
        EngineLoop.RunFrame();
        Assert.Equal(5 * 20 + 8, ((RectTransform)field.transform).rect.height);
        field.text = string.Join("\n", Enumerable.Repeat("line", 12));
        EngineLoop.RunFrame();
        Assert.Equal(200, ((RectTransform)field.transform).rect.height);

        input.ChangeFontSize(30);
        Assert.Equal(30, field.textComponent.fontSize);
    }

    [Fact]
    public void Backspace_AfterAnEmoji_DeletesTheWholeTag_AndDragSelectionsWidenToWholeTags()
    {
        var field = OpenChat();
        field.text = "a" + Tag("heart", 4) + "b";
        field.selectionStringAnchorPosition = 0;
        field.selectionStringFocusPosition = 3;
        ExecuteEvents.Execute(field.gameObject, new PointerEventData(), ExecuteEvents.pointerClickHandler);
        // Anchor 0 and focus 3 end inside the tag, which starts at 1, so the click widens the
        // focus to the tag's end, 1 + the tag's length.
        Assert.Equal((0, 1 + Tag("heart", 4).Length), (field.selectionStringAnchorPosition, field.selectionStringFocusPosition));

        field.stringPosition = field.text.Length - 1;
        // The caret sits right after the tag, so Backspace removes all of it, leaving "ab" with
        // the caret at 1.
        Key(KeyCode.Backspace);

        Assert.Equal("ab", field.text);
        Assert.Equal(1, field.stringPosition);
    }

    [Fact]
    public void Autocomplete_SuggestsMatchingEmoji_NavigatesAndInserts_ConvertsCodesAndPastes()
    {
        var field = OpenChat();
        var autocomplete = field.GetComponent<EmojiAutocomplete>();
        Type(":sm");
        Assert.True(Panel(field).activeSelf);
        Assert.Equal(new[] { "smile", "smiley", "smirk" }, Rows(field).Select(r => r.EmojiName));
        // Three rows of 36 with two gaps of 2 between them, plus 8: 120 in all.
        Assert.Equal(3 * 36 + 2 * 2 + 8, ((RectTransform)Panel(field).transform).rect.height);

        // The first row starts selected, so one DownArrow picks "smiley" and Return inserts it.
        Key(KeyCode.DownArrow);
        Key(KeyCode.Return);
        EngineLoop.RunFrame();
        Assert.Equal(Tag("smiley", 1), field.text);
        Assert.False(Panel(field).activeSelf);
        Assert.Equal(field.text.Length, field.stringPosition);

        Type(" :sm");
        // Escape hides the panel, yet typing the closing colon still turns ":smile:" into its tag
        // once a frame runs.
        Key(KeyCode.Escape);
        Assert.False(Panel(field).activeSelf);
        Type("ile:");
        EngineLoop.RunFrame();
        Assert.Equal(Tag("smiley", 1) + " " + Tag("smile", 0), field.text);

        Type(" :sm");
        var row = Rows(field)[2];
        ExecuteEvents.Execute(row.gameObject, new PointerEventData(), ExecuteEvents.pointerEnterHandler);
        Assert.Equal(new Color(0.3f, 0.3f, 0.36f, 1f), row.GetComponent<UnityEngine.UI.Image>().color);
        ExecuteEvents.Execute(row.gameObject, new PointerEventData(), ExecuteEvents.pointerClickHandler);
        EngineLoop.RunFrame();
        Assert.EndsWith(" " + Tag("smirk", 2), field.text);

        field.text = "";
        EngineLoop.RunFrame();
        GUIUtility.systemCopyBuffer = "hey :heart: :nope:";
        // Pasting turns known codes into tags and leaves ":nope:", which names no emoji, as plain
        // text.
        Key(KeyCode.V, control: true);
        EngineLoop.RunFrame();
        Assert.Equal("hey " + Tag("heart", 4) + " :nope:", field.text);

        EngineLoop.RunFrame();
        // The caret is at the end after the paste, so the emoji goes after ":nope:".
        autocomplete.InsertEmojiAtCaret("sad");
        EngineLoop.RunFrame();
        Assert.EndsWith(":nope:" + Tag("sad", 3), field.text);
    }

    [Fact]
    public void Autocomplete_UpFromTheFirstRowWrapsToTheLast_AndEnterOnAnEmptyFieldAddsNoLine()
    {
        var field = OpenChat();
        Type(":sm");
        // UpArrow on the first row wraps to the last one, "smirk", and Tab accepts it like Return.
        Key(KeyCode.UpArrow);
        Key(KeyCode.Tab);
        EngineLoop.RunFrame();
        Assert.Equal(Tag("smirk", 2), field.text);

        field.text = "";
        Input.HeldKeys.Add(KeyCode.LeftShift);
        EngineLoop.RunFrame();
        // No frame runs after Return, so the check sees the field as the key event left it: still
        // empty.
        Key(KeyCode.Return);
        Input.HeldKeys.Clear();
        Assert.Equal("", field.text);
    }
}

/// <summary>
/// Walks the root and all its descendants in depth-first order, active or not, and keeps every
/// non-null component of type T.
/// </summary>
public static class GameObjectExtensions
{
    public static T[] GetComponentsInChildrenOf<T>(this GameObject root) =>
        Walk(root.transform).Select(t => t.GetComponent<T>()).Where(c => c != null).ToArray();

    private static System.Collections.Generic.IEnumerable<Transform> Walk(Transform t) =>
        new[] { t }.Concat(t.Cast<Transform>().SelectMany(Walk));
}

/*
 * Adds colon-triggered emoji autocompletion to a TMP input field on the same GameObject. Typing
 * ':' and at least two more characters lists matching sprite definitions in a scrollable panel
 * built above the field, and choosing one replaces the typed ':query' with rich-text sprite
 * markup. A completed ':name:' for a known emoji is replaced at once, and pasted ':name:' codes
 * are converted the same way. Initialize must run first: it finds the field, assigns the sprite
 * asset, builds the panel and subscribes OnInputChanged. OnGUI sends arrow, Tab, Return and Escape
 * presses to the list while it is shown, and text edits go through the sibling ChatInputField
 * component.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using static TeslRebornPlugin.Utils.RichText.EmojiSheetLoader;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TeslRebornPlugin.Component.Chat
{
    public class EmojiAutocomplete : MonoBehaviour
    {
        private TMP_InputField _inputField;
        private GameObject _suggestionPanel;
        private RectTransform _contentTransform;
        private ScrollRect _scrollRect;
        /// <summary>
        /// Rebuilt on every query change; the position of each item in this list is the index that
        /// _selectedIndex refers to.
        /// </summary>
        private readonly List<EmojiSuggestionItem> _suggestionItems = new();
        private EmojiSpriteSheet _emojiSpriteSheet;

        /// <summary>
        /// Text between the opening colon and the caret, without the colon itself.
        /// </summary>
        private string _currentQuery;

        /// <summary>
        /// -1 means nothing is selected; ShowSuggestions resets it to 0 and HideSuggestions resets
        /// it to -1.
        /// </summary>
        private int _selectedIndex = -1;
        private int _pendingCaretPosition;

        /// <summary>
        /// Index of the ':' that opened the current query, or -1 when no query is active.
        /// ApplySuggestion does nothing while it is -1.
        /// </summary>
        private int _colonStartIndex = -1;
        /// <summary>
        /// End of the span ApplySuggestion replaces: the caret, or just past a typed closing colon.
        /// </summary>
        private int _lastCaretPosition = -1;

        private const int MaxVisibleItems = 10;
        internal const int ItemHeight = 36;
        private const float ItemSpacing = 2;
        private const float PaddingTop = 4;
        private const float PaddingBottom = 4;
        private string _pendingText;

        private string _lastInputText;

        public void Initialize(EmojiSpriteSheet emojiSpriteSheet)
        {
            _emojiSpriteSheet = emojiSpriteSheet;
            // The input field must sit on this same GameObject; without it the panel is never
            // built and no listener is added.
            _inputField = GetComponent<TMP_InputField>();

            if (_inputField == null)
            {
                Plugin.Logger.LogError("EmojiAutocomplete: No TMP_InputField found.");
                return;
            }

            // Rich text must be on, or the inserted sprite markup would show as literal tags
            // instead of images.
            _inputField.richText = true;
            // The <sprite=N> tags produced below are indexes into this sheet's asset.
            _inputField.textComponent.spriteAsset = _emojiSpriteSheet.Asset;

            CreateSuggestionPanel();

            // The listener is added after the panel exists, because OnInputChanged shows and hides
            // that panel.
            _inputField.onValueChanged.AddListener(OnInputChanged);
        }

        /// <summary>
        /// Moves the highlight to the given item and scrolls so that item is in view.
        /// </summary>
        public void SetSelectedIndex(int index)
        {
            _selectedIndex = index;
            HighlightSelected();
        }

        public void ApplySuggestion(string emojiName)
        {
            // No active ':query' means there is no span to replace.
            if (_colonStartIndex < 0)
            {
                return;
            }

            var emojiSpriteDefinition = _emojiSpriteSheet.GetSpriteDefinitionByName(emojiName);
            var spriteIndex = _emojiSpriteSheet.GetSpriteIndex(emojiSpriteDefinition);

            var emojiCode = $"<link=\"emoji+{emojiName}\"><size=130%><sprite={spriteIndex}></size></link>";

            // Replaces the span from the opening colon to _lastCaretPosition. For "hi :sm" with
            // the colon at 3 and the caret at 6, three characters (":sm") become the markup.
            _inputField.GetComponent<ChatInputField>().ReplaceText(emojiCode, _colonStartIndex, _lastCaretPosition - _colonStartIndex);
            
            HideSuggestions();
        }

        /// <summary>
        /// Uses the same markup as ApplySuggestion but inserts it at ChatInputField's last caret
        /// position, leaving the suggestion state untouched.
        /// </summary>
        public void InsertEmojiAtCaret(string emojiName)
        {
            var emojiSpriteDefinition = _emojiSpriteSheet.GetSpriteDefinitionByName(emojiName);
            var spriteIndex = _emojiSpriteSheet.GetSpriteIndex(emojiSpriteDefinition);

            var emojiCode = $"<link=\"emoji+{emojiName}\"><size=130%><sprite={spriteIndex}></size></link>";
            ReplaceSelectText(emojiCode);
        }

        public void ReplaceSelectText(string text)
        {
            _inputField.GetComponent<ChatInputField>().InsertTextOnLastCaretPosition(text);
        }

        private void OnGUI()
        {
            if (Event.current.type == EventType.KeyDown || Event.current.type == EventType.KeyUp)
            {
                if (Event.current.keyCode == KeyCode.KeypadEnter || Event.current.keyCode == KeyCode.Return)
                {
                    // Check to see if the chat input field is empty, which means the player attempted to open the chat and the TMP_InputField inserted a new line.
                    if (_inputField.text.Trim().Length == 0)
                    {
                        // Switching to SingleLine and consuming the event keeps the Enter that
                        // opened chat from leaving a blank line.
                        _inputField.lineType = TMP_InputField.LineType.SingleLine;
                        Event.current.Use();
                        return;
                    }
                }
            }

            if (Event.current.type == EventType.KeyDown && Event.current.control && Event.current.keyCode == KeyCode.V)
            {
                // Only lowercase letters, digits and underscores count as an emoji name between
                // colons.
                var emojiRegex = new Regex(":([a-z0-9_]+):");
                var text = GUIUtility.systemCopyBuffer;
                var result = emojiRegex.Replace(text, (match) =>
                {
                    var emojiName = match.Groups[1].Value;
                    var emojiSpriteDefinition = _emojiSpriteSheet.GetSpriteDefinitionByName(emojiName);
                    if (emojiSpriteDefinition != null)
                    {
                        var spriteIndex = _emojiSpriteSheet.GetSpriteIndex(emojiSpriteDefinition);
                        return $"<link=\"emoji+{emojiSpriteDefinition.Name}\"><size=130%><sprite={spriteIndex}></size></link>";
                    }
                    // Unknown names stay as typed, so ":notanemoji:" pastes unchanged.
                    return match.Value;
                });
                // If nothing was converted the event is not consumed, so the field's own paste
                // runs as usual.
                if (result != text)
                {
                    _inputField.GetComponent<ChatInputField>().InsertTextOnLastCaretPosition(result);
                    // Consuming the event stops the field from also pasting the raw clipboard
                    // text.
                    Event.current.Use();
                    return;
                }
            }

            if (Event.current.type is EventType.KeyDown or EventType.KeyUp)
            {
                // While _pendingCaretPosition is non-zero, key events are swallowed until
                // LateUpdate resets it at the end of the frame.
                if (_pendingCaretPosition != 0)
                {
                    Event.current.Use();
                    return;
                }
            }

            // With no list showing, keys fall through to the input field unchanged.
            if (!_suggestionPanel.activeSelf || _suggestionItems.Count == 0)
            {
                return;
            }

            // OnGUI receives both KeyDown and KeyUp, so acting only on KeyDown moves the selection
            // once per press.
            if (Event.current.type != EventType.KeyDown)
            {
                return;
            }

            OnKeyboardEvent(Event.current);
        }

        /// <summary>
        /// Pending text and the pending caret position apply to a single frame only, and are
        /// cleared once all of that frame's GUI events have run.
        /// </summary>
        private void LateUpdate()
        {
            if (_pendingText != null)
            {
                _pendingText = null;
            }

            if (_pendingCaretPosition != 0)
            {
                _pendingCaretPosition = 0;
            }
        }

        private void CreateSuggestionPanel()
        {
            _suggestionPanel = new GameObject("EmojiSuggestionPanel", typeof(RectTransform), typeof(Image), typeof(ScrollRect));
            var panelRect = _suggestionPanel.GetComponent<RectTransform>();
            // The panel is a child of the input field, so it moves and resizes with it.
            panelRect.SetParent(transform, false);
            panelRect.anchorMin = new Vector2(0, 1);
            panelRect.anchorMax = new Vector2(1, 1);
            // Anchored to the field's top edge with a bottom-left pivot, the panel grows upward
            // from PaddingTop above the field. Width stretches with the field, and ShowSuggestions
            // sets the height.
            panelRect.pivot = Vector2.zero;
            panelRect.anchoredPosition = new Vector2(0, PaddingTop);
            panelRect.sizeDelta = Vector2.zero;

            var panelImage = _suggestionPanel.GetComponent<Image>();
            panelImage.color = new Color(0.12f, 0.12f, 0.14f, 0.95f);

            var viewportObj = new GameObject("Viewport", typeof(RectTransform), typeof(Image), typeof(Mask));
            var viewportRect = viewportObj.GetComponent<RectTransform>();
            viewportRect.SetParent(panelRect, false);
            viewportRect.anchorMin = Vector2.zero;
            viewportRect.anchorMax = Vector2.one;
            viewportRect.offsetMin = Vector2.zero;
            viewportRect.offsetMax = Vector2.zero;

            var viewportImage = viewportObj.GetComponent<Image>();
            // Mask needs a graphic to clip against. Alpha is near zero and showMaskGraphic is off,
            // so the viewport itself stays invisible.
            viewportImage.color = new Color(1f, 1f, 1f, 0.01f);

            var viewportMask = viewportObj.GetComponent<Mask>();
            viewportMask.showMaskGraphic = false;

            var contentObj = new GameObject("Content", typeof(RectTransform), typeof(VerticalLayoutGroup), typeof(ContentSizeFitter));
            _contentTransform = contentObj.GetComponent<RectTransform>();
            _contentTransform.SetParent(viewportRect, false);
            _contentTransform.anchorMin = new Vector2(0, 1);
            _contentTransform.anchorMax = new Vector2(1, 1);
            // Top-anchored content with a preferred-height fitter grows downward as items are
            // added, which lets the ScrollRect scroll it.
            _contentTransform.pivot = new Vector2(0.5f, 1);
            _contentTransform.anchoredPosition = Vector2.zero;
            _contentTransform.sizeDelta = Vector2.zero;

            var layoutGroup = contentObj.GetComponent<VerticalLayoutGroup>();
            // The vertical padding uses the same PaddingTop and PaddingBottom constants as the
            // height formulas in ShowSuggestions and ScrollToSelected, so they must stay in step.
            layoutGroup.padding = new RectOffset(8, 8, (int)PaddingTop, (int)PaddingBottom);
            layoutGroup.spacing = ItemSpacing;
            layoutGroup.childControlHeight = true;
            layoutGroup.childControlWidth = true;
            layoutGroup.childForceExpandWidth = true;
            layoutGroup.childForceExpandHeight = false;

            contentObj.GetComponent<ContentSizeFitter>().verticalFit = ContentSizeFitter.FitMode.PreferredSize;

            _scrollRect = _suggestionPanel.GetComponent<ScrollRect>();
            _scrollRect.horizontal = false;
            _scrollRect.vertical = true;
            _scrollRect.content = _contentTransform;
            _scrollRect.viewport = viewportRect;
            _scrollRect.movementType = ScrollRect.MovementType.Clamped;
            // Wheel deltas are scaled by one item height.
            _scrollRect.scrollSensitivity = ItemHeight;

            var scrollbarObj = new GameObject("Scrollbar", typeof(RectTransform), typeof(Image), typeof(Scrollbar));
            var scrollbarRect = scrollbarObj.GetComponent<RectTransform>();
            scrollbarRect.SetParent(panelRect, false);
            scrollbarRect.anchorMin = new Vector2(1, 0);
            scrollbarRect.anchorMax = new Vector2(1, 1);
            scrollbarRect.pivot = new Vector2(1, 1);
            scrollbarRect.sizeDelta = new Vector2(4, 0);

            var scrollbarImage = scrollbarObj.GetComponent<Image>();
            scrollbarImage.color = new Color(0.2f, 0.2f, 0.2f, 0.5f);

            var handleObj = new GameObject("Handle", typeof(RectTransform), typeof(Image));
            var handleRect = handleObj.GetComponent<RectTransform>();
            handleRect.SetParent(scrollbarRect, false);
            handleRect.sizeDelta = Vector2.zero;

            var handleImage = handleObj.GetComponent<Image>();
            handleImage.color = new Color(0.6f, 0.6f, 0.6f, 0.8f);

            var scrollbar = scrollbarObj.GetComponent<Scrollbar>();
            scrollbar.handleRect = handleRect;
            // BottomToTop matches the ScrollRect's normalized y, where 1 is the top of the list.
            scrollbar.direction = Scrollbar.Direction.BottomToTop;
            scrollbar.targetGraphic = handleImage;

            _scrollRect.verticalScrollbar = scrollbar;
            _scrollRect.verticalScrollbarVisibility = ScrollRect.ScrollbarVisibility.AutoHide;

            _suggestionPanel.SetActive(false);
        }

        private void OnInputChanged(string text)
        {
            if (_pendingText != null)
            {
                return;
            }

            // With the caret at index 2 or earlier there is no room for a colon plus a
            // two-character query.
            if (_inputField.stringPosition <= 2 || text.Length == 0)
            {
                HideSuggestions();
                return;
            }

            // Find the ':' before the caret to start the emoji match
            _colonStartIndex = text.LastIndexOf(':', _inputField.stringPosition - 2);

            if (_colonStartIndex >= 0)
            {
                // For "hi :sm" with the caret at 6, the search starts at index 4 and finds ':' at
                // 3, giving a query of "sm".
                _currentQuery = text.Substring(_colonStartIndex + 1, _inputField.stringPosition - _colonStartIndex - 1);
                _lastCaretPosition = _inputField.stringPosition;

                // Searches the rest of the text for a closing colon. For ":smile:" with the caret
                // at 7, the search from index 5 finds the opening ':' at 0, since the closing
                // colon just typed sits outside the range. The closing colon is then found at 6,
                // and the name "smile" is checked.
                var colonEndIndex = text.IndexOf(':', _colonStartIndex + 1);
                if (colonEndIndex >= 0)
                {
                    var emojiName = text.Substring(_colonStartIndex + 1, colonEndIndex - _colonStartIndex - 1);
                    var emojiSpriteDefinition = _emojiSpriteSheet.GetSpriteDefinitionByName(emojiName);
                    if (emojiSpriteDefinition != null)
                    {
                        // Extends the replaced span past the closing colon so that ":smile:" is
                        // replaced as a whole.
                        _lastCaretPosition = colonEndIndex + 1;
                        ApplySuggestion(emojiSpriteDefinition.Name);
                    }
                    HideSuggestions();
                    return;
                }

                if (_currentQuery.Length >= 2)
                {
                    ShowSuggestions(_emojiSpriteSheet.FindSpriteDefinitionsByName(_currentQuery));
                    return;
                }
            }

            HideSuggestions();
        }

        private void ShowSuggestions(List<EmojiSpriteDefinition> matches)
        {
            // The panel is deactivated while old items are destroyed and new ones are built.
            _suggestionPanel.SetActive(false);
            ClearSuggestionItems();

            if (matches == null || matches.Count == 0)
            {
                HideSuggestions();
                return;
            }

            for (var i = 0; i < matches.Count; i++)
            {
                var spriteDefinition = matches[i];
                var suggestionItem = CreateSuggestionItem(spriteDefinition, i);
                _suggestionItems.Add(suggestionItem);
            }

            var visibleCount = Mathf.Min(matches.Count, MaxVisibleItems);
            // For 3 matches: 3*36 + 2*2 + 4 + 4 = 120. For 10 or more: 10*36 + 9*2 + 8 = 386, and
            // the rest are reached by scrolling.
            var panelHeight = visibleCount * ItemHeight + Mathf.Max(0, visibleCount - 1) * ItemSpacing + PaddingTop + PaddingBottom;
            var panelRect = _suggestionPanel.GetComponent<RectTransform>();
            panelRect.sizeDelta = new Vector2(panelRect.sizeDelta.x, panelHeight);

            _selectedIndex = 0;
            HighlightSelected();

            // Scrolls back to the top, since normalized y 1 is the first item.
            _scrollRect.normalizedPosition = new Vector2(0, 1);

            _suggestionPanel.SetActive(true);
        }

        private EmojiSuggestionItem CreateSuggestionItem(EmojiSpriteDefinition spriteDefinition, int index)
        {
            var itemObj = new GameObject($"Suggestion_{index}", typeof(RectTransform), typeof(Image));
            var itemRect = itemObj.GetComponent<RectTransform>();
            itemRect.SetParent(_contentTransform, false);

            var suggestionItem = itemObj.AddComponent<EmojiSuggestionItem>();
            // Each item gets this component, its list index and the field's font. Items are
            // children of the layout content, so they stack in match order.
            suggestionItem.Initialize(this, index, spriteDefinition, _emojiSpriteSheet, _inputField.textComponent.font);

            return suggestionItem;
        }

        private void HighlightSelected()
        {
            for (var i = 0; i < _suggestionItems.Count; i++)
            {
                _suggestionItems[i].SetHighlighted(i == _selectedIndex);
            }

            ScrollToSelected();
        }

        private void ScrollToSelected()
        {
            // With ten or fewer items the list fits the panel height, so there is nothing to
            // scroll.
            if (_selectedIndex < 0 || _suggestionItems.Count <= MaxVisibleItems)
            {
                return;
            }
            // Forces layout, so the just-built items count toward the content height read below.
            Canvas.ForceUpdateCanvases();

            var contentHeight = _contentTransform.rect.height;
            var viewportHeight = _scrollRect.viewport.rect.height;
            var maxScroll = contentHeight - viewportHeight;

            if (maxScroll <= 0)
            {
                return;
            }

            // Item offsets in content space: index 12 has its top at 4 + 12*38 = 460 and its
            // bottom at 496.
            var itemTop = PaddingTop + _selectedIndex * (ItemHeight + ItemSpacing);
            var itemBottom = itemTop + ItemHeight;

            var currentNormalized = _scrollRect.normalizedPosition.y;
            // Converts normalized y (1 at the top) into a pixel offset of the visible window from
            // the content top.
            var currentTop = (1f - currentNormalized) * maxScroll;
            var currentBottom = currentTop + viewportHeight;

            if (itemTop < currentTop)
            {
                var newNormalized = 1f - itemTop / maxScroll;
                _scrollRect.normalizedPosition = new Vector2(0, newNormalized);
            }
            else if (itemBottom > currentBottom)
            {
                // Aligns the item's bottom with the viewport's bottom. With 15 items the content
                // is 576 high, the viewport 386 and maxScroll 190, so index 12 at the top position
                // gives 1 - (496 - 386)/190 ≈ 0.42.
                var newNormalized = 1f - (itemBottom - viewportHeight) / maxScroll;
                _scrollRect.normalizedPosition = new Vector2(0, newNormalized);
            }
        }

        private void HideSuggestions()
        {
            _suggestionPanel.SetActive(false);
            _selectedIndex = -1;
            // Clearing the colon index ends the query, so a later ApplySuggestion call is ignored
            // until a new ':' is typed.
            _colonStartIndex = -1;
            ClearSuggestionItems();
        }

        private void ClearSuggestionItems()
        {
            foreach (var item in _suggestionItems)
            {
                // Destroy is deferred to the end of the frame, but the list is cleared now, so
                // indices restart at 0 at once.
                Destroy(item.gameObject);
            }

            _suggestionItems.Clear();
        }

        private void OnKeyboardEvent(Event e)
        {
            switch (e.keyCode)
            {
                case KeyCode.UpArrow:
                    // Wraps around: from 0 with 5 items, (0 - 1 + 5) % 5 = 4 selects the last
                    // item.
                    _selectedIndex = (_selectedIndex - 1 + _suggestionItems.Count) % _suggestionItems.Count;
                    e.Use();
                    HighlightSelected();
                    break;

                case KeyCode.DownArrow:
                    _selectedIndex = (_selectedIndex + 1) % _suggestionItems.Count;
                    e.Use();
                    HighlightSelected();
                    break;

                case KeyCode.Tab:
                case KeyCode.Return:
                    // Tab and Return are consumed only when a valid item is selected; otherwise
                    // they reach the field unchanged.
                    if (_selectedIndex >= 0 && _selectedIndex < _suggestionItems.Count)
                    {
                        var selected = _suggestionItems[_selectedIndex];
                        ApplySuggestion(selected.EmojiName);
                        e.Use();
                    }

                    break;

                case KeyCode.Escape:
                    HideSuggestions();
                    e.Use();
                    break;
            }
        }
    }
}

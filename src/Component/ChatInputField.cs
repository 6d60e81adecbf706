/*
 * A MonoBehaviour that sits beside a TMP_InputField and treats every `<link="id">…</link>` span in
 * the raw text as one unit that cannot be split. Update records the caret and selection each frame
 * while the field has focus. Clicks, arrow keys and Backspace snap to or remove whole spans, and
 * ReplaceText and InsertTextOnLastCaretPosition widen their edit ranges to span boundaries. Those
 * two methods store a caret target in _pendingCaretPosition, and OnGUI swallows key events until
 * LateUpdate applies it. LateUpdate also grows or shrinks the field between 80 and 200 units to
 * fit its text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TeslRebornPlugin.Component
{
    public class ChatInputField : MonoBehaviour, IPointerClickHandler
    {
        /// <summary>
        /// Taken from this GameObject in Awake. If it is missing, Awake stops early and every
        /// per-frame method returns at once.
        /// </summary>
        private TMP_InputField _inputField;

        /// <summary>
        /// These three are copied from the field each focused frame in Update, so they still hold
        /// the last caret and selection after focus moves elsewhere.
        /// </summary>
        private int _lastCaretPosition;
        private int _lastSelectionStringFocusPosition;
        private int _lastSelectionStringAnchorPosition;
        /// <summary>
        /// Zero means nothing is pending. Any positive value is applied and then reset by
        /// ApplyPendingCaretPosition.
        /// </summary>
        private int _pendingCaretPosition;

        private RectTransform _inputFieldRect;
        private LayoutElement _inputFieldLayoutElement;
        /// <summary>
        /// The rect height at Awake, raised to at least MinInputFieldHeight. Together with
        /// _baseInputFieldAnchoredY it is the reference that UpdateInputFieldHeight measures growth
        /// against.
        /// </summary>
        private float _baseInputFieldHeight;
        private float _baseInputFieldAnchoredY;

        private const float MinInputFieldHeight = 80f;
        private const float MaxInputFieldHeight = 200f;
        private const float MinExtraVerticalPadding = 8f;

        void Awake()
        {
            _inputField = GetComponent<TMP_InputField>();

            if (_inputField == null)
            {
                Plugin.Logger.LogError("ChatInputField: No TMP_InputField found on the GameObject.");
                return; // Exit if no input field found
            }

            _inputField.onDeselect.AddListener(OnInputFieldDeselected);

            // MultiLineSubmit makes Enter submit the text instead of breaking the line. Update
            // switches to MultiLineNewline while Left Shift is held.
            _inputField.lineType = TMP_InputField.LineType.MultiLineSubmit;
            if (_inputField.textComponent != null)
            {
                _inputField.textComponent.enableAutoSizing = false; 
            }

            _inputFieldRect = _inputField.GetComponent<RectTransform>();
            _inputFieldLayoutElement = _inputField.GetComponent<LayoutElement>();
            if (_inputFieldRect != null)
            {
                // The height is read before any resizing happens. A rect that is 60 high is
                // recorded as 80.
                _baseInputFieldHeight = Mathf.Max(_inputFieldRect.rect.height, MinInputFieldHeight);
                _baseInputFieldAnchoredY = _inputFieldRect.anchoredPosition.y;
            }
        }

        void Update()
        {
            // Caret capture stops while the field is unfocused, so the last focused values survive
            // for InsertTextOnLastCaretPosition.
            if(_inputField == null || !_inputField.isFocused)
            {
                return;
            }

            if (Input.GetKey(KeyCode.LeftShift))
            {
                _inputField.lineType = TMP_InputField.LineType.MultiLineNewline;
            }
            else
            {
                _inputField.lineType = TMP_InputField.LineType.MultiLineSubmit;
            }

            _lastCaretPosition = _inputField.stringPosition;
            _lastSelectionStringFocusPosition = _inputField.selectionStringFocusPosition;
            _lastSelectionStringAnchorPosition = _inputField.selectionStringAnchorPosition;
        }

        /// <summary>
        /// With a ranged selection, both ends are widened to whole link spans. With a plain caret
        /// that lands inside a span, the caret jumps to the span edge nearer the click.
        /// </summary>
        public void OnPointerClick(PointerEventData e)
        {
            if (e.button != PointerEventData.InputButton.Left)
                return;

            int anchor = _inputField.selectionStringAnchorPosition;
            int focus = _inputField.selectionStringFocusPosition;
            if (anchor != focus)
            {
                NormalizeSelectionToEmojiBoundaries(ref anchor, ref focus);

                _inputField.selectionStringAnchorPosition = anchor;
                _inputField.selectionStringFocusPosition = focus;

                _inputField.ForceLabelUpdate();
                return;
            }

            // startIdx carries on from each span's end so the next text search starts after it.
            // That way repeated link IDs are matched to their occurrences in order.
            int startIdx = 0;
            foreach (var linkInfo in _inputField.textComponent.textInfo.linkInfo)
            {
                
                if(FindLinkPosition(linkInfo, ref startIdx, out int endIdx))
                {
                    // Both edges count as inside here, so a caret sitting exactly on a span
                    // boundary is still snapped, which only re-places it at the nearer edge.
                    if (_inputField.stringPosition >= startIdx && _inputField.stringPosition <= endIdx)                   
                    {
                        Plugin.Logger.LogInfo($"OnPointerClick: updatedStringPosition: {_inputField.stringPosition}");

                        int targetCaretIndex;
                        // The pointer is compared with the horizontal centre of the span's visible
                        // glyphs, both in the text component's local space.
                        if (TryGetLinkMidpointX(linkInfo, out float linkMidpointX) &&
                            RectTransformUtility.ScreenPointToLocalPointInRectangle(
                                _inputField.textComponent.rectTransform,
                                e.position,
                                e.pressEventCamera,
                                out Vector2 localPointerPosition))
                        {
                            targetCaretIndex = localPointerPosition.x < linkMidpointX ? startIdx : endIdx;
                        }
                        else
                        {
                            // If the span has no visible glyph or the point cannot be converted,
                            // the middle string index is used. For a span at 10..30 the middle is
                            // 20, so a caret at 15 goes to 10 and one at 25 goes to 30.
                            int linkMidpointIndex = startIdx + (endIdx - startIdx) / 2;
                            targetCaretIndex = _inputField.stringPosition < linkMidpointIndex ? startIdx : endIdx;
                        }

                        _inputField.selectionStringAnchorPosition = targetCaretIndex;
                        _inputField.selectionStringFocusPosition = targetCaretIndex;
                        _inputField.stringPosition = targetCaretIndex;

                        _inputField.ForceLabelUpdate();

                        e.Use();
                        break;
                    }
                    startIdx = endIdx;
                }                
            }
        }

        void OnGUI()
        {
            // UpdateCaretPosition returns true for Left, Right and Backspace whether or not a link
            // was affected. For those keys the pending-caret check below is therefore skipped.
            if (Event.current.type == EventType.KeyDown)
            {
                if (UpdateCaretPosition(Event.current))
                {
                    return;
                }
            }

            if (Event.current.type == EventType.KeyDown || Event.current.type == EventType.KeyUp)
            {
                // While a caret move waits for LateUpdate, every other key event is marked used,
                // so no keystroke can act on a caret that is about to be replaced.
                if (_pendingCaretPosition != 0)
                {
                    Event.current.Use();
                    return;
                }
            }
        }

        /// <summary>
        /// Only the font size changes here. The height follows on the next LateUpdate, because
        /// UpdateInputFieldHeight measures preferredHeight again.
        /// </summary>
        public void ChangeFontSize(int newSize)
        {
            if (_inputField.textComponent != null)
            {
                _inputField.textComponent.fontSize = newSize;
                _inputField.ForceLabelUpdate();
            }
        }

        public bool IsReadyForInput()
        {
            // False while a caret move from an insert or replace has not yet been applied.
            return _inputField != null && _pendingCaretPosition == 0;
        }

        public void ReplaceText(string text, int startIndex = 0, int length = 0)
        {
            string fullText = _inputField.text;

            // Both ends are clamped to the current text. With text of length 12, startIndex 10 and
            // length 5 give the range 10..12.
            int start = Mathf.Clamp(startIndex, 0, fullText.Length);
            int end = Mathf.Clamp(startIndex + length, 0, fullText.Length);

            // The range is widened so that no link span is only partly removed.
            ExpandRangeToCoveredEmojiRanges(ref start, ref end);

            fullText = fullText.Remove(start, end - start);


            _inputField.stringPosition = start;
            _inputField.text = fullText.Insert(start, text);

            // The caret goes after the inserted text. With start 5 and "abc" this is 8. The field
            // may reset the caret when text is assigned, so the value is taken from start and
            // applied later in LateUpdate.
            _pendingCaretPosition = start + text.Length;
        }

        public void InsertTextOnLastCaretPosition(string text)
        {
            if (_inputField == null)
            {
                Plugin.Logger.LogError("ChatInputField: No TMP_InputField found on the GameObject.");
                return; // Exit if no input field found
            }

            _inputField.ActivateInputField();

            // The stored caret is put back because activating the field can move the caret.
            _inputField.stringPosition = _lastCaretPosition;
            Plugin.Logger.LogInfo($"Current string position before insert: {_lastCaretPosition}");

            string fullText = _inputField.text;

            if (_lastSelectionStringFocusPosition != _lastSelectionStringAnchorPosition)
            {
                int selectionAnchor = _lastSelectionStringAnchorPosition;
                int selectionFocus = _lastSelectionStringFocusPosition;
                // A stored selection is widened to whole link spans before it is deleted, so the
                // insert replaces complete spans.
                NormalizeSelectionToEmojiBoundaries(ref selectionAnchor, ref selectionFocus);

                int rangeStart = Mathf.Min(selectionFocus, selectionAnchor);
                int rangeEnd = Mathf.Max(selectionFocus, selectionAnchor);

                fullText = fullText.Remove(rangeStart, rangeEnd - rangeStart);

                _inputField.stringPosition = rangeStart;
                _inputField.selectionStringAnchorPosition = rangeStart;
                _inputField.selectionStringFocusPosition = rangeStart;
            }

            // This is computed before text is assigned because stringPosition can change once the
            // text is set. If it is zero, meaning an empty insert at index 0,
            // ApplyPendingCaretPosition treats it as nothing pending.
            _pendingCaretPosition = _inputField.stringPosition + text.Length;


            _inputField.text = fullText.Insert(_inputField.stringPosition, text);
        }

        void LateUpdate()
        {
            if (_inputField == null)
            {
                return;
            }

            // The caret is placed before the height is measured, so both reflect the text assigned
            // this frame.
            ApplyPendingCaretPosition();
            UpdateInputFieldHeight();
        }

        private void ApplyPendingCaretPosition()
        {
            // Only positive values count, so an insert that ends at index 0 leaves the caret where
            // the field put it.
            if (_pendingCaretPosition > 0)
            {
                Plugin.Logger.LogInfo($"OnInputFieldValueChanged: text changed, length change: {_pendingCaretPosition}");

                _inputField.selectionStringAnchorPosition = _pendingCaretPosition;
                _inputField.selectionStringFocusPosition = _pendingCaretPosition;
                _inputField.stringPosition = _pendingCaretPosition;

                _inputField.ForceLabelUpdate();

                _pendingCaretPosition = 0;

                Plugin.Logger.LogInfo($"OnInputFieldValueChanged: updatedStringPosition: {_inputField.stringPosition}");
            }
        }

        private void UpdateInputFieldHeight()
        {
            if (_inputFieldRect == null || _inputField.textComponent == null)
            {
                return;
            }

            // Force TMP to rebuild its geometry before measuring the text.
            _inputField.textComponent.ForceMeshUpdate();

            float verticalViewportPadding = 0f;
            if (_inputField.textViewport != null)
            {
                verticalViewportPadding =
                    Mathf.Abs(_inputField.textViewport.offsetMin.y) +
                    Mathf.Abs(_inputField.textViewport.offsetMax.y);
            }

            // Example: preferredHeight 150 and viewport offsets of 10 and 10 give 150 + 20 + 8 =
            // 178. A single line of 30 with the same padding gives 58, which is raised to 80.
            float targetHeight = Mathf.Clamp(
                _inputField.textComponent.preferredHeight + verticalViewportPadding + MinExtraVerticalPadding,
                MinInputFieldHeight,
                MaxInputFieldHeight
            );

            float currentHeight = _inputFieldRect.rect.height;
            // Changes smaller than half a unit are ignored, so the layout is not rebuilt every
            // frame because of rounding.
            if (Mathf.Abs(targetHeight - currentHeight) < 0.5f)
            {
                return;
            }

            _inputFieldRect.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, targetHeight);

            if (_inputFieldLayoutElement != null)
            {
                _inputFieldLayoutElement.preferredHeight = targetHeight;
                // The layout minimum stays at the Awake height, so a parent layout can never
                // squeeze the field below its starting size.
                _inputFieldLayoutElement.minHeight = _baseInputFieldHeight;
            }

            Vector2 anchoredPosition = _inputFieldRect.anchoredPosition;
            // Moving the pivot by pivot.y times the growth keeps the bottom edge fixed, since
            // bottom = y − pivot·height stays equal to baseY − pivot·baseHeight. With pivot 0.5
            // and growth from 80 to 120, y rises by 20 and the field grows upward only.
            anchoredPosition.y = _baseInputFieldAnchoredY +
                (_inputFieldRect.pivot.y * (targetHeight - _baseInputFieldHeight));
            _inputFieldRect.anchoredPosition = anchoredPosition;

            LayoutRebuilder.ForceRebuildLayoutImmediate(_inputFieldRect);

            // The field is rebuilt at once so its own children see the new size. The parent is
            // only marked, so its layout is rebuilt in the next layout pass.
            if (_inputFieldRect.parent is RectTransform parentRect)
            {
                LayoutRebuilder.MarkLayoutForRebuild(parentRect);
            }
        }

        /// <summary>
        /// This only logs the caret and selection values that Update stored before focus was lost.
        /// </summary>
        private void OnInputFieldDeselected(string text)
        {
            Plugin.Logger.LogInfo($"OnInputFieldDeselected after: stringPosition: {_lastCaretPosition}, selectionFocus: {_lastSelectionStringFocusPosition}, selectionAnchor: {_lastSelectionStringAnchorPosition}");
        }
    


        /// <summary>
        /// The caret rules are asymmetric. Left and Backspace act when the caret is in (start,
        /// end], and Right acts when it is in [start, end). So a caret on a span's left edge is
        /// moved or deleted only by Right, and one on its right edge only by Left or Backspace.
        /// </summary>
        private bool UpdateCaretPosition(Event e)
        {

            int startIdx = 0;

            int endIdx;
            // Проверка на нажатия влево
            if (e.keyCode == KeyCode.LeftArrow)
            {
                foreach (var linkInfo in _inputField.textComponent.textInfo.linkInfo)
                {
                    if (FindLinkPosition(linkInfo, ref startIdx, out endIdx))
                    {
                        if (_inputField.stringPosition > startIdx && _inputField.stringPosition <= endIdx)
                        {
                            _inputField.stringPosition = startIdx;
                            
                            _inputField.ForceLabelUpdate();
                            e.Use();
                            break;
                        }
                        startIdx = endIdx;
                    }
                }
                return true; 
            }


            // Проверка на нажатия вправо
            if (e.keyCode == KeyCode.RightArrow)
            {
                

                foreach (var linkInfo in _inputField.textComponent.textInfo.linkInfo)
                {
                    if (FindLinkPosition(linkInfo, ref startIdx, out endIdx))
                    {

                        if (_inputField.stringPosition >= startIdx && _inputField.stringPosition < endIdx)
                        {
                            _inputField.stringPosition = endIdx;
                            
                            _inputField.ForceLabelUpdate();
                            e.Use();
                            break;
                        }
                        startIdx = endIdx;
                    }
                }

                return true; 
            }

            // Проверка на Backspace
            if (e.keyCode == KeyCode.Backspace)
            {

                foreach (var linkInfo in _inputField.textComponent.textInfo.linkInfo)
                {
                    if (FindLinkPosition(linkInfo, ref startIdx, out endIdx))
                    {

                        if (_inputField.stringPosition > startIdx && _inputField.stringPosition <= endIdx)
                        {
                            // Backspace inside a span deletes the whole tagged span, tags
                            // included, and leaves the caret where the span began.
                            _inputField.text = _inputField.text.Remove(startIdx, endIdx - startIdx);

                            _inputField.stringPosition = startIdx;

                            _inputField.ForceLabelUpdate();

                            e.Use();
                            break;
                        }
                        startIdx = endIdx;
                    }
                }

                return true; 
            }

            return false;
        }

        /// <summary>
        /// Each end that falls strictly inside a span is moved outward to that span's edge. The
        /// range is then widened to cover every span it overlaps. The original direction is kept,
        /// so a selection dragged backwards still has its anchor at the larger index.
        /// </summary>
        private void NormalizeSelectionToEmojiBoundaries(ref int anchorPosition, ref int focusPosition)
        {
            int maxLength = _inputField.text.Length;
            anchorPosition = Mathf.Clamp(anchorPosition, 0, maxLength);
            focusPosition = Mathf.Clamp(focusPosition, 0, maxLength);

            int selectionStart = Mathf.Min(anchorPosition, focusPosition);
            int selectionEnd = Mathf.Max(anchorPosition, focusPosition);

            if (TryFindContainingLinkRange(selectionStart, out int containingLinkStart, out _))
            {
                selectionStart = containingLinkStart;
            }

            if (TryFindContainingLinkRange(selectionEnd, out _, out int containingLinkEnd))
            {
                selectionEnd = containingLinkEnd;
            }

            ExpandRangeToCoveredEmojiRanges(ref selectionStart, ref selectionEnd);

            if (anchorPosition <= focusPosition)
            {
                anchorPosition = selectionStart;
                focusPosition = selectionEnd;
            }
            else
            {
                anchorPosition = selectionEnd;
                focusPosition = selectionStart;
            }
        }

        /// <summary>
        /// Overlap is strict, so a range that only touches a span's edge is left alone. An empty
        /// range at 15, inside a span 10..30, becomes 10..30. An empty range at 10 stays as it is.
        /// </summary>
        private void ExpandRangeToCoveredEmojiRanges(ref int startIndex, ref int endIndex)
        {
            int maxLength = _inputField.text.Length;
            startIndex = Mathf.Clamp(startIndex, 0, maxLength);
            endIndex = Mathf.Clamp(endIndex, 0, maxLength);

            if (endIndex < startIndex)
            {
                int temp = startIndex;
                startIndex = endIndex;
                endIndex = temp;
            }

            bool rangeChanged;
            // Widening the start can pull in spans that this pass has already skipped, so the scan
            // repeats until a whole pass changes nothing.
            do
            {
                rangeChanged = false;
                int searchStart = 0;

                foreach (var linkInfo in _inputField.textComponent.textInfo.linkInfo)
                {
                    if (FindLinkPosition(linkInfo, ref searchStart, out int linkEnd))
                    {
                        int linkStart = searchStart;

                        bool overlaps = startIndex < linkEnd && endIndex > linkStart;
                        if (overlaps)
                        {
                            int expandedStart = Mathf.Min(startIndex, linkStart);
                            int expandedEnd = Mathf.Max(endIndex, linkEnd);

                            if (expandedStart != startIndex || expandedEnd != endIndex)
                            {
                                startIndex = expandedStart;
                                endIndex = expandedEnd;
                                rangeChanged = true;
                            }
                        }

                        searchStart = linkEnd;
                    }
                }
            } while (rangeChanged);
        }

        /// <summary>
        /// The index must lie strictly between the span's start and end. Positions on either edge
        /// are not treated as contained, and the method returns false with both outputs set to -1.
        /// </summary>
        private bool TryFindContainingLinkRange(int index, out int linkStart, out int linkEnd)
        {
            linkStart = -1;
            linkEnd = -1;

            int searchStart = 0;
            foreach (var linkInfo in _inputField.textComponent.textInfo.linkInfo)
            {
                if (FindLinkPosition(linkInfo, ref searchStart, out int currentLinkEnd))
                {
                    int currentLinkStart = searchStart;
                    if (index > currentLinkStart && index < currentLinkEnd)
                    {
                        linkStart = currentLinkStart;
                        linkEnd = currentLinkEnd;
                        return true;
                    }

                    searchStart = currentLinkEnd;
                }
            }

            return false;
        }

        /// <summary>
        /// The raw text is searched for this link's opening tag from startIdx onward, then for the
        /// first closing tag after it. On success startIdx becomes the opening tag's index and
        /// endIdx the index just past `&lt;/link&gt;`. On failure startIdx keeps its value, apart
        /// from a negative value being clamped to 0.
        /// </summary>
        private bool FindLinkPosition(TMP_LinkInfo linkInfo, ref int startIdx, out int endIdx)
        {
            endIdx = -1;

            string text = _inputField.text ?? string.Empty;

            if (startIdx < 0)
            {
                startIdx = 0;
            }

            if (startIdx > text.Length)
            {
                return false;
            }

            string linkId = linkInfo.GetLinkID();

            // The tag is rebuilt from the link ID as an exact string. A link written with
            // different quoting or spacing in the raw text will not be found.
            string startTag = "<link=\"" + linkId + "\">";
            int openingTagIdx = text.IndexOf(startTag, startIdx);

            if (openingTagIdx < 0)
            {
                return false;
            }

            string endTag = "</link>";
            int closingTagIdx = text.IndexOf(endTag, openingTagIdx);

            if (closingTagIdx < 0)
            {
                return false;
            }

            startIdx = openingTagIdx;
            endIdx = closingTagIdx + endTag.Length;

            if (endIdx < startIdx || endIdx > text.Length)
            {
                return false;
            }

            return true;
        }

        private bool TryGetLinkMidpointX(TMP_LinkInfo linkInfo, out float midpointX)
        {
            midpointX = 0f;

            TMP_TextInfo textInfo = _inputField.textComponent.textInfo;
            // These are indices into the rendered character list, not into the raw text with its
            // tags, so they index textInfo.characterInfo directly.
            int firstCharIndex = linkInfo.linkTextfirstCharacterIndex;
            int length = linkInfo.linkTextLength;

            if (length <= 0 || firstCharIndex < 0)
            {
                return false;
            }

            float minX = float.MaxValue;
            float maxX = float.MinValue;
            bool hasVisibleCharacter = false;

            for (int i = 0; i < length; i++)
            {
                int charIndex = firstCharIndex + i;
                if (charIndex < 0 || charIndex >= textInfo.characterCount)
                {
                    continue;
                }

                TMP_CharacterInfo charInfo = textInfo.characterInfo[charIndex];
                if (!charInfo.isVisible)
                {
                    continue;
                }

                hasVisibleCharacter = true;
                // Both left corners and both right corners are used, so slanted glyphs still count
                // at their full width.
                minX = Mathf.Min(minX, charInfo.bottomLeft.x, charInfo.topLeft.x);
                maxX = Mathf.Max(maxX, charInfo.bottomRight.x, charInfo.topRight.x);
            }

            if (!hasVisibleCharacter)
            {
                return false;
            }

            midpointX = (minX + maxX) * 0.5f;

            return true;
        }
    }
  
}

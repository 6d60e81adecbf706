/*
 * Renders one chat entry as TextMeshPro rich text and handles hovering and clicking on the links
 * in it. Initialize must run first: it creates a stretched text object next to the legacy input's
 * text and keeps the formatter and camera that later calls use. SetText builds the markup once and
 * keeps it in _formattedText. Update and the pointer handlers then swap the displayed text between
 * that markup and a copy with one link highlighted, or show an emoji tooltip. Presses and releases
 * go on to the parent hierarchy, while clicks are handled here to act on links.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using SparkleServices.Chat;
using TeslRebornPlugin.Utils;
using TeslRebornPlugin.Utils.RichText;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TeslRebornPlugin.Component.Chat;

public class ChatMessageTextField : MonoBehaviour, IPointerClickHandler, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler
{
    /// <summary>
    /// Stands in for the formatter's link mark color while a link is hovered; the last hex pair is
    /// alpha, so the highlight is translucent.
    /// </summary>
    private const string linkHoverColor = "#55555544";
    private const string incomingMessageColor = "#DDDDDDFF";
    private const string outgoingMessageColor = "#99A0F3FF";

    private InputField _legacyInput;
    private TextMeshProUGUI _richText;

    /// <summary>
    /// Camera of the enclosing canvas, used in every link hit test; it is null when no canvas is
    /// found or the canvas has no camera.
    /// </summary>
    private Camera _uiCamera;

    private GameObject _textObj;
    /// <summary>
    /// Created on the first emoji hover and reused afterwards, so each entry holds at most one
    /// anchor.
    /// </summary>
    private GameObject _emojiAnchor;

    private DateTime _timestamp;

    private string _message;
    private string _username;

    /// <summary>
    /// Unhovered markup that every hover swap and reset starts from; while it is null or empty,
    /// Update and RichTextRebuild do nothing.
    /// </summary>
    private string _formattedText;
    private bool _isHovering = false;
    /// <summary>
    /// Index into the TMP link info of the link under the pointer, or -1 for none, so Update only
    /// reacts when the pointer moves onto a different link.
    /// </summary>
    private int _lastLinkIndex = -1;

    private RichTextFormatter _richTextFormatter;

    public void Initialize(InputField legacyInput, int fontSize, MessageType messageType, RichTextFormatter richTextFormatter)
    {
        Plugin.Logger.LogInfo("Initializing ChatMessageEntryTmpBridge...");

        // A second call returns here and keeps the first call's font size, color and formatter.
        if (_richText)
            return;

        if (legacyInput == null)
        {
            Plugin.Logger.LogWarning("ChatMessageEntryTmpBridge.Initialize: legacyInput is null.");
            return;
        }

        _legacyInput = legacyInput;
        _uiCamera = legacyInput.GetComponentInParent<Canvas>()?.worldCamera;
        _richTextFormatter = richTextFormatter;

        // The new text goes beside the legacy text component, or under the enclosing canvas if
        // that component is missing; with neither, nothing is created and every other method stays
        // inert.
        Transform parent = null;

        if (legacyInput.textComponent != null && legacyInput.textComponent.transform != null)
        {
            parent = legacyInput.textComponent.transform.parent;
        }

        if (parent == null)
        {
            var canvas = legacyInput.GetComponentInParent<Canvas>();
            if (canvas != null)
            {
                parent = canvas.transform;
            }
        }

        if (parent == null)
        {
            Plugin.Logger.LogWarning("ChatMessageEntryTmpBridge.Initialize: no valid parent transform found.");
            return;
        }

        _textObj = new GameObject("RuntimeTMPText", typeof(RectTransform));
        var rect = (RectTransform)_textObj.transform;

        rect.SetParent(parent, false);

        // Anchors at 0..1 with zero offsets make the text fill its parent exactly.
        rect.anchorMin = Vector2.zero;
        rect.anchorMax = Vector2.one;

        rect.offsetMin = Vector2.zero;
        rect.offsetMax = Vector2.zero;

        _richText = _textObj.AddComponent<TextMeshProUGUI>();
        _richText.richText = true;
        _richText.alignment = TextAlignmentOptions.TopLeft;

        _richText.raycastTarget = true;
        _richText.color = GetMessageColor(messageType);

        _richText.enableWordWrapping = true;
        _richText.fontSize = fontSize;
        _richText.enableAutoSizing = false;

        // Gives the text the formatter's emoji sprite sheet, so sprite tags in the formatted
        // output can render.
        _richText.spriteAsset = _richTextFormatter.EmojiSpriteSheet.Asset;
        _richText.font = UnityObjectFinder.FindDefaultFontAsset();

        Plugin.Logger.LogInfo("ChatMessageEntryTmpBridge initialized successfully.");
    }

    public void SetFontSize(int fontSize)
    {
        if (_richText == null)
            return;

        _richText.fontSize = fontSize;
        RichTextRebuild();
    }

    public void SetText(string username, string message, DateTime timestamp)
    {
        if (_richText == null)
            return;

        // If only the timestamp changes, the shown time stays as it was.
        if (_message == message && _username == username)
            return;

        _username = username;
        _message = message;
        _timestamp = timestamp;

        SetRichText(username, message, timestamp);
    }

    private void SetRichText(string username, string message, DateTime timestamp)
    {
        CultureInfo cultureInfoUsed;

        try
        { 
            cultureInfoUsed = CultureInfo.GetCultureInfo(LocalizationManager.Instance.CurrentCultureName);
        }
        catch (Exception e)
        {
            Plugin.Logger.LogWarning($"ChatMessageTextField.SetRichText: unsupported culture '{LocalizationManager.Instance.CurrentCultureName}', falling back to InvariantCulture. {e.Message}");
        
            cultureInfoUsed = CultureInfo.InvariantCulture;
        }

        string time;

        // Polish uses a fixed 24-hour pattern, so 2:05 PM shows as 14:05, while other cultures use
        // their short time pattern.
        if (LocalizationManager.Instance.CurrentCultureName == "pl-PL")
        {
            time = timestamp.ToString("HH:mm");
        }
        else
        {
            time = timestamp.ToString("t", cultureInfoUsed);
        }

        // The bold formatted name and the grey time at 80% size form the header, and the formatted
        // message starts on the next line.
        _formattedText =
            $"<b>{_richTextFormatter.Format(username)}</b> <color=#888888><size=80%>" + time + "</size></color>\n" +
            _richTextFormatter.Format(message);

        _richText.text = _formattedText;
    }

    void IPointerDownHandler.OnPointerDown(PointerEventData eventData)
    {
        // The text is a raycast target and would take the press; forwarding it from the parent
        // upward lets the first handler found there still get it.
        ExecuteEvents.ExecuteHierarchy<IPointerDownHandler>(
            transform.parent.gameObject,
            eventData,
            ExecuteEvents.pointerDownHandler);
    }

    void IPointerUpHandler.OnPointerUp(PointerEventData eventData)
    {
        ExecuteEvents.ExecuteHierarchy<IPointerUpHandler>(
            transform.parent.gameObject,
            eventData,
            ExecuteEvents.pointerUpHandler);
    }

    void IPointerClickHandler.OnPointerClick(PointerEventData eventData)
    {
        // Only a click on a link does anything; clicks elsewhere are ignored here.
        int linkIndex = TMP_TextUtilities.FindIntersectingLink(_richText, eventData.position, _uiCamera);

        if (linkIndex != -1)
        {
            TMP_LinkInfo linkInfo = _richText.textInfo.linkInfo[linkIndex];

            // The id stored in the markup goes through the formatter, and only the resolved value
            // is checked for a URL or deck prefix.
            string linkId = _richTextFormatter.ResolveLinkId(linkInfo.GetLinkID());
            string linkText = linkInfo.GetLinkText();

            if (linkId.StartsWith("http"))
            {
                Application.OpenURL(linkId);
            }
            // For a deck link, the text after "deck:" goes to the clipboard and a popup tells the
            // user.
            if (linkId.StartsWith("deck:"))
            {
                UniClipboard.SetText(linkId.Substring("deck:".Length));
                Pixelplacement.Singleton<WinManager>.Instance.Popup.Show(LocalizationManager.Instance.GetText("deck.import.hover.export"), null, LocalizationManager.Instance.GetText("deck.export.confirmation.text"), null, LocalizationManager.Instance.GetText(SPTESL.LocalizationKeys.Common_Dialog_Ok), null, false, false, null, null, null);
            }
        }
    }

    private void Update()
    {
        // Polled every frame with the mouse position, but only between pointer enter and exit.
        if (!_isHovering || _richText == null || string.IsNullOrEmpty(_formattedText))
            return;

        int linkIndex = TMP_TextUtilities.FindIntersectingLink(_richText, Input.mousePosition, _uiCamera);

        // When the pointer leaves a link for plain text, the highlight and tooltip are cleared
        // once, and then nothing more happens until a link is reached.
        if (linkIndex == -1 && _lastLinkIndex != -1)
        {
            ResetLinks();
            _lastLinkIndex = -1;
            Pixelplacement.Singleton<TooltipManager>.Instance.HideTooltip();

            return;
        }

        // Staying on the same link does nothing, so the text is not reassigned each frame.
        if (linkIndex == -1 || linkIndex == _lastLinkIndex)
            return;

        TMP_LinkInfo link = _richText.textInfo.linkInfo[linkIndex];
        if (link.GetLinkID().StartsWith("emoji+"))
        {
            ResetLinks();
            if (_emojiAnchor == null)
            {
                _emojiAnchor = new GameObject("EmojiTooltipAnchor", typeof(RectTransform));
                _emojiAnchor.transform.SetParent(_richText.transform, false);
            }

            var anchorRect = (RectTransform)_emojiAnchor.transform;
            var textRect = (RectTransform)_richText.transform;

            // The anchor covers the link's first character: corners (10,20) and (30,44) give a
            // center of (20,32) and a size of 20 by 24.
            var ch = _richText.textInfo.characterInfo[link.linkTextfirstCharacterIndex];

            float width = ch.topRight.x - ch.bottomLeft.x;
            float height = ch.topRight.y - ch.bottomLeft.y;

            anchorRect.anchoredPosition = new Vector2((ch.bottomLeft.x + ch.topRight.x) / 2, (ch.bottomLeft.y + ch.topRight.y) / 2);
            anchorRect.sizeDelta = new Vector2(width, height);

            // A link id of "emoji+smile" gives "smile", shown in the tooltip as ":smile:".
            string emojiName = link.GetLinkID().Substring("emoji+".Length);

            var showSettings = new TooltipShowSettings
            {
                anchorRectTransform = anchorRect,
                anchorEdge = RectTransform.Edge.Top,
                tooltipEdge = RectTransform.Edge.Bottom,
                anchorEdgeOffset = 0.5f,
                tooltipEdgeOffset = 0.5f,
                distanceFromAnchor = 5,
                locKeys = new List<string> { $":{emojiName}:" }
            };

            showSettings.SetLocalizedMessages(new List<string> { $":{emojiName}:" });

            Pixelplacement.Singleton<TooltipManager>.Instance.ShowTooltip(showSettings, _emojiAnchor);
        }
        else
        {
            Pixelplacement.Singleton<TooltipManager>.Instance.HideTooltip();
            ApplyHover(link.GetLinkID());
        }

        // Both paths record _lastLinkIndex, so leaving a plain link also restores the text. Each
        // path clears what the other shows, so moving straight from one link to another leaves no
        // stale highlight or tooltip.
        _lastLinkIndex = linkIndex;
    }

    private void ApplyHover(string linkId)
    {
        // Works on _formattedText and not on the shown text, so only the current link is
        // highlighted; every link with this id changes, and if the formatter's exact tag text is
        // not found the text stays the same.
        string replaced = _formattedText.Replace($"<link=\"{linkId}\"><mark={_richTextFormatter.LinkColor}", $"<link=\"{linkId}\"><mark={linkHoverColor}");

        _richText.text = replaced;
    }

    private void ResetLinks()
    {
        _richText.text = _formattedText;
    }

    void IPointerEnterHandler.OnPointerEnter(PointerEventData eventData)
    {
        _isHovering = true;
    }

    void IPointerExitHandler.OnPointerExit(PointerEventData eventData)
    {
        _isHovering = false;

        // Leaving the entry clears everything Update may have changed, because Update stops
        // polling once _isHovering is false.
        ResetLinks();
        _lastLinkIndex = -1;
        Pixelplacement.Singleton<TooltipManager>.Instance.HideTooltip();
    }

    private void OnEnable()
    {
        // Rebuilds layout and mesh each time the entry is enabled; this does nothing until text
        // has been set.
        RichTextRebuild();
    }

    private Color GetMessageColor(MessageType messageType)
    {
        // Outgoing messages get the bluish color and every other type gets light grey.
        if (!ColorUtility.TryParseHtmlString(messageType == MessageType.Outgoing ? outgoingMessageColor : incomingMessageColor, out var color))
            throw new FormatException("Failed to parse message color from hex string...");

        return color;
    }

    private void RichTextRebuild()
    {
        if (_richText == null || string.IsNullOrEmpty(_formattedText))
            return;

        // The parent's layout is rebuilt first so the mesh update uses the final rect, which keeps
        // link and character info right for the hit tests.
        LayoutRebuilder.ForceRebuildLayoutImmediate((RectTransform)_richText.transform.parent);
        _richText.ForceMeshUpdate();
    }
}

/*
 * Each row gets its data from Initialize. Initialize stores the owning EmojiAutocomplete and the
 * row's index, adds a fixed-height layout element, and builds a child label that shows the emoji's
 * sprite tag followed by its name in colons. Pointer events go back to the owner: entering sends
 * the index so the owner can move its selection, and clicking sends the name to apply. The row
 * does not track whether it is selected; the owner calls SetHighlighted to show that. Initialize
 * must run before any pointer event or SetHighlighted call, because those use the fields it sets.
 */
using TeslRebornPlugin.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using static TeslRebornPlugin.Utils.RichText.EmojiSheetLoader;

namespace TeslRebornPlugin.Component.Chat
{
    /// <summary>
    /// One row of the emoji suggestion list: the sprite and its ":name:" code. Hovering selects the
    /// row, a click applies it.
    /// </summary>
    public class EmojiSuggestionItem : MonoBehaviour, IPointerEnterHandler, IPointerClickHandler
    {
        /// <summary>
        /// A clear colour hides the background while the Image stays in place to receive hover and
        /// click hits.
        /// </summary>
        private static readonly Color NormalColor = Color.clear;
        private static readonly Color HighlightColor = new(0.3f, 0.3f, 0.36f, 1f);

        private EmojiAutocomplete _owner;
        private int _index;
        private Image _background;

        public string EmojiName { get; private set; }

        public void Initialize(EmojiAutocomplete owner, int index, EmojiSpriteDefinition spriteDefinition, EmojiSpriteSheet spriteSheet, TMP_FontAsset font)
        {
            _owner = owner;
            _index = index;
            EmojiName = spriteDefinition.Name;
            // Initialize expects an Image to already be on the row's object; without one, the
            // SetHighlighted call at the end fails.
            _background = GetComponent<Image>();

            var layoutElement = gameObject.AddComponent<LayoutElement>();
            layoutElement.minHeight = EmojiAutocomplete.ItemHeight;
            layoutElement.preferredHeight = EmojiAutocomplete.ItemHeight;

            var labelObject = new GameObject("Label", typeof(RectTransform));
            var labelRect = (RectTransform)labelObject.transform;
            labelRect.SetParent(transform, false);
            RectUtilities.StretchToParent(labelRect, 8, 8);

            var label = labelObject.AddComponent<TextMeshProUGUI>();
            label.font = font;
            label.spriteAsset = spriteSheet.Asset;
            label.fontSize = 20;
            label.alignment = TextAlignmentOptions.Left;
            label.raycastTarget = false;
            // For example, if GetSpriteIndex returns 5 for a definition named smile, the label
            // reads "<sprite=5> :smile:".
            label.text = $"<sprite={spriteSheet.GetSpriteIndex(spriteDefinition)}> :{EmojiName}:";

            SetHighlighted(false);
        }

        public void SetHighlighted(bool highlighted)
        {
            _background.color = highlighted ? HighlightColor : NormalColor;
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            _owner.SetSelectedIndex(_index);
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            _owner.ApplySuggestion(EmojiName);
        }
    }
}

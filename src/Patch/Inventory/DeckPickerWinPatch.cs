/*
 * Adds a deck-name search box above the deck picker and filters the picker's deck tiles as the
 * text changes. After DeckPickerWin.Awake, the patch attaches a DeckSearchField to the window's
 * parent, whose own Awake builds the field, its placeholder and a reset button. The patch then
 * reads the window's private grid through reflection and hooks onValueChanged, so each edit shows
 * only matching tiles and toggles the first visible one on. DeckStats separately holds one deck's
 * win and loss counts and derives a rounded win percentage.
 */
using System;
using System.Reflection;
using HarmonyLib;
using TeslRebornPlugin.Utils;
using UnityEngine;
using UnityEngine.UI;
using Button = UnityEngine.UI.Button;
using Image = UnityEngine.UI.Image;
using Object = UnityEngine.Object;
using Text = UnityEngine.UI.Text;

namespace TeslRebornPlugin.Patch.Inventory
{
    [HarmonyPatch(typeof(DeckPickerWin))]
    public class DeckPickerWinPatch
    {
        [HarmonyPostfix]
        [HarmonyPatch("Awake")]
        public static void Postfix_Awake(DeckPickerWin __instance)
        {
            // On an active parent object, AddComponent runs DeckSearchField.Awake at once, which
            // is what makes InputField available to the listener hooked further down.
            var searchRoot = __instance.transform.parent.gameObject.AddComponent<DeckSearchField>();
            searchRoot.transform.SetParent(__instance.transform.parent, false);
            // The grid, active deck id and active tile are private fields of DeckPickerWin, so
            // they are read by name through reflection; the grid's child transforms are the tiles
            // the search walks.
            var gridField = typeof(DeckPickerWin).GetField("_grid", BindingFlags.NonPublic | BindingFlags.Instance);
            var grid = (GameObject)gridField.GetValue(__instance);
            
            var activeDeckIdField = typeof(DeckPickerWin).GetField("_activeDeckId", BindingFlags.NonPublic | BindingFlags.Instance);
            var activeDeckId = (long)activeDeckIdField.GetValue(__instance);
            
            var activeDeckTileField = typeof(DeckPickerWin).GetField("_activeDeckTile", BindingFlags.NonPublic | BindingFlags.Instance);
            var activeDeckTile = (DeckTile)activeDeckTileField.GetValue(__instance);
            
            // Runs on every text change, including the clear made by the reset button. The
            // selection is reset first so that the first tile that still matches becomes the
            // selected one.
            searchRoot.InputField.onValueChanged.AddListener(delegate(string value)
            {
                activeDeckId = 0L;
                activeDeckTile = null;
                // Children without a DeckTile are skipped. Example: with tiles "Fire Aggro", "Ice
                // Control" and "Firewall", typing "FIRE" keeps the first and third visible,
                // selects "Fire Aggro" and toggles the other two off.
                foreach (Transform item in grid.transform)
                {
                    DeckTile component = item.GetComponent<DeckTile>();
                    if (component != null)
                    {
                        Plugin.Logger.LogInfo("Checking DeckTile: " + component.DeckNameText.text);
                        // A case-insensitive substring test on the displayed name; an empty query
                        // matches every tile, so clearing the box shows the whole grid again.
                        bool isMatch = string.IsNullOrEmpty(value) || component.DeckNameText.text.IndexOf(value, StringComparison.OrdinalIgnoreCase) >= 0;
                        component.gameObject.SetActive(isMatch);
                        if (activeDeckId == 0L && isMatch)
                        {
                            activeDeckId = component.GetDeckId();
                            activeDeckTile = component;
                        }
                        // Hidden tiles pass through here too and are toggled off; when nothing
                        // matches, activeDeckId stays 0 and every tile whose id is not 0 is
                        // toggled off.
                        component.SetToggleIsOn(activeDeckId == component.GetDeckId());
                    }
                }
            });
        }
    }
    
    public class DeckSearchField : MonoBehaviour
    {
        public InputField InputField;
        public Button SearchResetButton;
        public RectTransform RootRect { get; private set; }

        private void Awake()
        {
            var parent = transform;
            var parentCanvas = parent.GetComponentInParent<Canvas>();
            if (parentCanvas == null)
            {
                Plugin.Logger.LogError("DeckSearchField: No Canvas found...");
                return;
            }

            // The black backing is 245 by 45, five units smaller than the field, and is created
            // before it so that, as the earlier sibling, it draws beneath the frame. Its
            // top-center anchor and pivot with y = 23 put its top edge 23 units above the parent's
            // top, so it reaches 22 units down into the parent.
            var bgObject = new GameObject("SolidBackground") { layer = parentCanvas.gameObject.layer };
            bgObject.transform.SetParent(parent, false);
            var bgRect = bgObject.AddComponent<RectTransform>();
            bgRect.sizeDelta = new Vector2(245f, 45f);
            bgRect.anchorMin = new Vector2(0.5f, 1f);
            bgRect.anchorMax = new Vector2(0.5f, 1f);
            bgRect.pivot = new Vector2(0.5f, 1f);
            bgRect.anchoredPosition = new Vector2(0f, 23f);
            var bgImage = bgObject.AddComponent<Image>();
            bgImage.color = Color.black;

            var searchRootObject = new GameObject("DeckSearchField") { layer = parentCanvas.gameObject.layer };
            searchRootObject.transform.SetParent(parent, false);
            var searchRootRect = searchRootObject.AddComponent<RectTransform>();
            searchRootRect.sizeDelta = new Vector2(250f, 50f);
            searchRootRect.anchorMin = new Vector2(0.5f, 1f);
            searchRootRect.anchorMax = new Vector2(0.5f, 1f);
            searchRootRect.pivot = new Vector2(0.5f, 1f);
            searchRootRect.anchoredPosition = new Vector2(0f, 23f);

            var deckSearchFieldBg = searchRootObject.AddComponent<Image>();
            deckSearchFieldBg.preserveAspect = false;
            deckSearchFieldBg.fillCenter = true;
            deckSearchFieldBg.fillAmount = 1.0f;

            deckSearchFieldBg.type = Image.Type.Sliced;
            deckSearchFieldBg.fillMethod = Image.FillMethod.Radial360;
            InputField = searchRootObject.AddComponent<InputField>();
            InputField.targetGraphic = deckSearchFieldBg;

            var textObject = new GameObject("Text") { layer = parentCanvas.gameObject.layer };
            textObject.transform.SetParent(searchRootObject.transform, false);
            var textRect = textObject.AddComponent<RectTransform>();
            textRect.anchorMin = Vector2.zero;
            textRect.anchorMax = Vector2.one;
            // The text spans the field minus 15 units on the left and 48 on the right, keeping
            // typed text clear of the 24-unit reset icon placed 8 units from the right edge.
            textRect.offsetMin = new Vector2(15f, 0f);
            textRect.offsetMax = new Vector2(-48f, 0f);
            var text = textObject.AddComponent<Text>();
            text.font = Resources.GetBuiltinResource<Font>("Arial.ttf");
            text.text = string.Empty;
            text.fontSize = 20;
            text.resizeTextForBestFit = false;
            text.color = Color.white;
            text.alignment = TextAnchor.MiddleLeft;
            text.supportRichText = false;
            InputField.textComponent = text;
            InputField.placeholder = CreatePlaceholder(searchRootObject, textRect, text.font);
            InputField.text = string.Empty;

            RootRect = searchRootRect;

            var iconObject = new GameObject("SearchResetIcon") { layer = parentCanvas.gameObject.layer };
            iconObject.transform.SetParent(searchRootObject.transform, false);
            var iconRect = iconObject.AddComponent<RectTransform>();
            iconRect.sizeDelta = new Vector2(24f, 24f);
            iconRect.anchorMin = new Vector2(1f, 0.5f);
            iconRect.anchorMax = new Vector2(1f, 0.5f);
            iconRect.pivot = new Vector2(1f, 0.5f);
            iconRect.anchoredPosition = new Vector2(-8f, 0f);
            var searchResetIconImage = iconObject.AddComponent<Image>();
            searchResetIconImage.preserveAspect = true;

            SearchResetButton = iconObject.AddComponent<Button>();
            SearchResetButton.targetGraphic = searchResetIconImage;
            SearchResetButton.onClick.AddListener(OnSearchResetClicked);
            // The reset icon starts hidden and is shown by OnSearchValueChanged only while the box
            // holds text.
            iconObject.SetActive(false);

            InputField.onValueChanged.AddListener(OnSearchValueChanged);

            // The sprites are loaded by coroutines on this component, so the icon and the frame
            // receive them on a later frame and are drawn without them until then.
            StartCoroutine(ImageUtilities.LoadSprite(
                "AppBase/UI/Sprites/Core/UtilityAssets/close-x-icon",
                (Sprite sprite) => { searchResetIconImage.sprite = sprite; }));
            StartCoroutine(ImageUtilities.LoadSprite(
                "AppBase/UI/Sprites/Core/UtilityAssets/input-frame",
                (Sprite sprite) => { deckSearchFieldBg.sprite = sprite; }));
        }

        private void OnSearchValueChanged(string value)
        {
            SearchResetButton.gameObject.SetActive(!string.IsNullOrEmpty(value));
        }

        private void OnSearchResetClicked()
        {
            // Emptying the text raises onValueChanged, which hides this button and, through the
            // picker patch, shows every deck again; the field is then refocused for new input.
            InputField.text = string.Empty;
            InputField.ActivateInputField();
        }

        /// <summary>
        /// The placeholder copies the text rectangle's anchors and offsets, so the "Search..." hint
        /// sits exactly where typed text appears; it is white at 70% opacity.
        /// </summary>
        private Graphic CreatePlaceholder(GameObject parent, RectTransform templateRT, Font font)
        {
            var placeholderObject = new GameObject("Placeholder") { layer = parent.layer };
            placeholderObject.transform.SetParent(parent.transform, false);
            var placeholderRT = placeholderObject.AddComponent<RectTransform>();
            placeholderRT.anchorMin = templateRT.anchorMin;
            placeholderRT.anchorMax = templateRT.anchorMax;
            placeholderRT.offsetMin = templateRT.offsetMin;
            placeholderRT.offsetMax = templateRT.offsetMax;

            var placeholderText = placeholderObject.AddComponent<Text>();
            placeholderText.font = font;
            placeholderText.fontSize = 20;
            placeholderText.resizeTextForBestFit = false;
            placeholderText.text = "Search...";
            placeholderText.color = new Color(1f, 1f, 1f, 0.7f);
            placeholderText.alignment = TextAnchor.MiddleLeft;
            placeholderText.supportRichText = false;
            return placeholderText;
        }
    }
    
    public class DeckStats
    {
        public long deckId = -1;
        public int wins;
        public int losses;
        public int GetWinRate()
        {
            // No games gives 0 instead of dividing by zero. Example: 2 wins and 1 loss give 200/3
            // = 66.67, returned as 67; 1 win and 7 losses give 12.5, which Math.Round's default
            // to-even rounding turns into 12.
            int total = wins + losses;
            if (total == 0) return 0;
            return (int)Math.Round((wins * 100f) / total);
        }
    }
}

// Stand-in for the TextMeshPro text renderer (TMPro). Plain: the text info is computed from the
// rich text, where link spans give link info, a sprite tag counts as one character and other tags
// are dropped; each character is a monospace cell (width fontSize/2, height fontSize, lines split
// at '\n') laid out from the rect's top-left corner.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    public enum TextAlignmentOptions { TopLeft, Left }

    public struct TMP_CharacterInfo
    {
        public char character;
        public bool isVisible;
        public Vector3 bottomLeft, topLeft, topRight, bottomRight;
    }

    public struct TMP_LinkInfo
    {
        internal string Id;
        internal string Text;
        public int linkTextfirstCharacterIndex;
        public int linkTextLength;
        public string GetLinkID() => Id;
        public string GetLinkText() => Text;
    }

    public class TMP_TextInfo
    {
        public TMP_CharacterInfo[] characterInfo = new TMP_CharacterInfo[0];
        public TMP_LinkInfo[] linkInfo = new TMP_LinkInfo[0];
        public int characterCount;
        public int lineCount;
    }

    public class FaceInfo
    {
        public string Name;
    }

    public class TMP_FontAsset : ScriptableObject
    {
        public FaceInfo fontInfo = new();
        private static TMP_FontAsset _default;
        public static TMP_FontAsset defaultFontAsset => _default ??= new TMP_FontAsset { fontInfo = new FaceInfo { Name = "Default" } };
    }

    public class TMP_Sprite
    {
        public int id;
        public string name;
        public int unicode;
        public float x, y, width, height, xOffset, yOffset, xAdvance, scale;
    }

    public class TMP_SpriteAsset : ScriptableObject
    {
        public Texture spriteSheet;
        public Material material;
        public List<TMP_Sprite> spriteInfoList;
    }

    public class TMP_Text : Graphic, ILayoutElement
    {
        public string text { get; set; } = "";
        public bool richText { get; set; } = true;
        public TextAlignmentOptions alignment { get; set; }
        public bool enableWordWrapping { get; set; }
        public float fontSize { get; set; } = 36;
        public float fontSizeMax { get; set; }
        public bool enableAutoSizing { get; set; }
        public TMP_SpriteAsset spriteAsset { get; set; }
        public TMP_FontAsset font { get; set; }

        /// <summary>
        /// Each read parses the text again and returns a new object, whereas TextMeshPro returns
        /// the info kept from its last mesh build.
        /// </summary>
        public TMP_TextInfo textInfo => Parse();
        /// <summary>
        /// Line count times font size, with no font metrics, margins or wrapping; word wrapping,
        /// alignment and auto sizing are ignored throughout this stub, while TextMeshPro applies
        /// them.
        /// </summary>
        public float preferredHeight => Parse().lineCount * fontSize;
        /// <summary>
        /// Does nothing here, since the text info is rebuilt on every read; in TextMeshPro this
        /// regenerates the mesh and the text info.
        /// </summary>
        public void ForceMeshUpdate() { }

        private TMP_TextInfo Parse()
        {
            var chars = new List<TMP_CharacterInfo>();
            var links = new List<TMP_LinkInfo>();
            var source = text ?? "";
            var top = rectTransform.rect;
            float cell = fontSize / 2f;
            int line = 0, column = 0;
            int openLink = -1;

            void Add(char c, bool visible)
            {
                float left = top.xMin + column * cell, upper = top.yMax - line * fontSize;
                chars.Add(new TMP_CharacterInfo
                {
                    character = c, isVisible = visible,
                    bottomLeft = new Vector3(left, upper - fontSize), topLeft = new Vector3(left, upper),
                    topRight = new Vector3(left + cell, upper), bottomRight = new Vector3(left + cell, upper - fontSize)
                });
                if (c == '\n') { line++; column = 0; } else column++;
            }

            for (int i = 0; i < source.Length; i++)
            {
                int close = source[i] == '<' && richText ? source.IndexOf('>', i) : -1;
                if (close < 0)
                {
                    Add(source[i], source[i] != '\n' && source[i] != ' ');
                    continue;
                }
                var tag = source.Substring(i + 1, close - i - 1);
                if (tag.StartsWith("link="))
                {
                    openLink = links.Count;
                    links.Add(new TMP_LinkInfo { Id = tag.Substring(5).Trim('"'), linkTextfirstCharacterIndex = chars.Count });
                }
                else if (tag == "/link" && openLink >= 0)
                {
                    var link = links[openLink];
                    link.linkTextLength = chars.Count - link.linkTextfirstCharacterIndex;
                    link.Text = new string(chars.Skip(link.linkTextfirstCharacterIndex).Select(c => c.character).ToArray());
                    links[openLink] = link;
                    openLink = -1;
                }
                else if (tag.StartsWith("sprite="))
                {
                    Add('\uFFFC', true);
                }
                i = close;
            }

            return new TMP_TextInfo
            {
                characterInfo = chars.ToArray(), characterCount = chars.Count,
                linkInfo = links.ToArray(), lineCount = source.Length == 0 ? 0 : line + 1
            };
        }
    }

    public class TextMeshProUGUI : TMP_Text { }

    public static class TMP_TextUtilities
    {
        /// <summary>The index of the link whose character cells hold the screen position, else -1.</summary>
        public static int FindIntersectingLink(TMP_Text text, Vector3 position, Camera camera)
        {
            // The camera is ignored and the position is taken as a world point, whereas
            // TextMeshPro converts a screen point through the camera.
            Vector2 local = text.rectTransform.InverseTransformPoint(position);
            var info = text.textInfo;
            for (int l = 0; l < info.linkInfo.Length; l++)
            {
                var link = info.linkInfo[l];
                for (int c = link.linkTextfirstCharacterIndex; c < link.linkTextfirstCharacterIndex + link.linkTextLength; c++)
                {
                    var ch = info.characterInfo[c];
                    if (local.x >= ch.bottomLeft.x && local.x < ch.topRight.x && local.y >= ch.bottomLeft.y && local.y < ch.topRight.y)
                        return l;
                }
            }
            return -1;
        }
    }

    /// <summary>
    /// A text field over raw (rich) text: caret and selection are raw-text positions, clamped when
    /// the text changes; setting text raises onValueChanged and refreshes the text component.
    /// While focused it takes unused key events (characters, Backspace, arrows, Enter, Ctrl+V).
    /// </summary>
    public class TMP_InputField : Selectable
    {
        public enum LineType { SingleLine, MultiLineSubmit, MultiLineNewline }
        public class OnChangeEvent : UnityEvent<string> { }
        public class SelectionEvent : UnityEvent<string> { }
        public class SubmitEvent : UnityEvent<string> { }

        private string _text = "";
        private int _anchor, _focus;

        public TMP_Text textComponent { get; set; }
        public RectTransform textViewport { get; set; }
        public LineType lineType { get; set; }
        public bool richText { get; set; } = true;
        public bool isFocused { get; private set; }
        public OnChangeEvent onValueChanged { get; } = new();
        public SelectionEvent onDeselect { get; } = new();
        public SubmitEvent onSubmit { get; } = new();

        public string text
        {
            get => _text;
            set
            {
                value ??= "";
                if (_text == value) return;
                _text = value;
                _anchor = Mathf.Clamp(_anchor, 0, value.Length);
                _focus = Mathf.Clamp(_focus, 0, value.Length);
                ForceLabelUpdate();
                onValueChanged.Invoke(value);
            }
        }

        public int stringPosition { get => _focus; set => _anchor = _focus = Mathf.Clamp(value, 0, _text.Length); }
        public int selectionStringAnchorPosition { get => _anchor; set => _anchor = Mathf.Clamp(value, 0, _text.Length); }
        public int selectionStringFocusPosition { get => _focus; set => _focus = Mathf.Clamp(value, 0, _text.Length); }

        /// <summary>
        /// Focuses at once, whereas in TextMeshPro the field activates on its next update.
        /// </summary>
        public void ActivateInputField() => isFocused = true;

        public void DeactivateInputField()
        {
            if (!isFocused) return;
            isFocused = false;
            onDeselect.Invoke(_text);
        }

        public void ForceLabelUpdate()
        {
            if (textComponent != null) textComponent.text = _text;
        }

        private void Insert(string value)
        {
            int start = Mathf.Min(_anchor, _focus), end = Mathf.Max(_anchor, _focus);
            _text = _text.Remove(start, end - start).Insert(start, value);
            _anchor = _focus = start + value.Length;
            ForceLabelUpdate();
            onValueChanged.Invoke(_text);
        }

        internal void ProcessEvent(Event e)
        {
            if (e.type != EventType.KeyDown) return;
            switch (e.keyCode)
            {
                case KeyCode.Backspace:
                    if (_anchor != _focus) Insert("");
                    else if (_focus > 0) { _anchor = _focus - 1; Insert(""); }
                    break;
                case KeyCode.LeftArrow: stringPosition = _focus - 1; break;
                case KeyCode.RightArrow: stringPosition = _focus + 1; break;
                case KeyCode.Return:
                case KeyCode.KeypadEnter:
                    if (lineType == LineType.MultiLineNewline) Insert("\n");
                    else onSubmit.Invoke(_text);
                    break;
                case KeyCode.V when e.control:
                    Insert(GUIUtility.systemCopyBuffer);
                    break;
                default:
                    if (e.character != '\0') Insert(e.character.ToString());
                    break;
            }
            e.Use();
        }
    }
}

// Stand-in for the game engine's UI, event system and events (UnityEngine.UI,
// UnityEngine.EventSystems, UnityEngine.Events): graphics, text, input field, button, scroll
// views, a plain vertical layout pass, pointer events and UnityEvent.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.EventSystems;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public abstract class UnityEventBase
    {
        public abstract void RemoveAllListeners();
    }

    public class UnityEvent : UnityEventBase
    {
        private readonly List<UnityAction> _listeners = new();
        public void AddListener(UnityAction call) => _listeners.Add(call);
        public override void RemoveAllListeners() => _listeners.Clear();
        public void Invoke() { foreach (var l in _listeners.ToList()) l(); }
    }

    public class UnityEvent<T0> : UnityEventBase
    {
        private readonly List<UnityAction<T0>> _listeners = new();
        public void AddListener(UnityAction<T0> call) => _listeners.Add(call);
        public override void RemoveAllListeners() => _listeners.Clear();
        public void Invoke(T0 arg) { foreach (var l in _listeners.ToList()) l(arg); }
    }
}

namespace UnityEngine.EventSystems
{
    public class BaseEventData
    {
        public bool used { get; private set; }
        public void Use() => used = true;
    }

    public class PointerEventData : BaseEventData
    {
        public enum InputButton { Left, Right, Middle }
        public Vector2 position { get; set; }
        public Vector2 delta { get; set; }
        public InputButton button { get; set; }
        public Camera pressEventCamera { get; set; }
    }

    public interface IEventSystemHandler { }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
    public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
    public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }

    public static class ExecuteEvents
    {
        public delegate void EventFunction<T1>(T1 handler, BaseEventData eventData);

        public static readonly EventFunction<IPointerClickHandler> pointerClickHandler = (h, e) => h.OnPointerClick((PointerEventData)e);
        public static readonly EventFunction<IPointerDownHandler> pointerDownHandler = (h, e) => h.OnPointerDown((PointerEventData)e);
        public static readonly EventFunction<IPointerUpHandler> pointerUpHandler = (h, e) => h.OnPointerUp((PointerEventData)e);
        public static readonly EventFunction<IPointerEnterHandler> pointerEnterHandler = (h, e) => h.OnPointerEnter((PointerEventData)e);
        public static readonly EventFunction<IPointerExitHandler> pointerExitHandler = (h, e) => h.OnPointerExit((PointerEventData)e);
        public static readonly EventFunction<IDragHandler> dragHandler = (h, e) => h.OnDrag((PointerEventData)e);
        public static readonly EventFunction<IEndDragHandler> endDragHandler = (h, e) => h.OnEndDrag((PointerEventData)e);

        /// <summary>Calls the handler on every active component of the target that implements it.</summary>
        public static bool Execute<T>(GameObject target, BaseEventData eventData, EventFunction<T> functor) where T : IEventSystemHandler
        {
            var handlers = target.GetComponentsOf<T>();
            foreach (var handler in handlers) functor(handler, eventData);
            return handlers.Count > 0;
        }

        /// <summary>Sends to the first object, from the target upwards, that handles the event.</summary>
        public static GameObject ExecuteHierarchy<T>(GameObject root, BaseEventData eventData, EventFunction<T> callbackFunction) where T : IEventSystemHandler
        {
            for (var t = root.transform; t != null; t = t.parent)
                if (Execute(t.gameObject, eventData, callbackFunction)) return t.gameObject;
            return null;
        }

        private static List<T> GetComponentsOf<T>(this GameObject go) =>
            go.Components.Where(c => !(c is Behaviour b) || b.isActiveAndEnabled).OfType<T>().ToList();
    }
}

namespace UnityEngine.UI
{
    using UnityEngine.Events;

    public interface ILayoutElement
    {
        float preferredHeight { get; }
    }

    public class Graphic : MonoBehaviour
    {
        public Color color { get; set; } = Color.white;
        public bool raycastTarget { get; set; } = true;
        public RectTransform rectTransform => (RectTransform)transform;
    }

    public class Image : Graphic
    {
        public enum Type { Simple, Sliced }
        public enum FillMethod { Horizontal, Radial360 }
        public Sprite sprite { get; set; }
        public Sprite overrideSprite { get; set; }
        public Type type { get; set; }
        public bool preserveAspect { get; set; }
        public bool fillCenter { get; set; }
        public float fillAmount { get; set; } = 1f;
        public FillMethod fillMethod { get; set; }
    }

    public class Text : Graphic, ILayoutElement
    {
        public string text { get; set; } = "";
        public Font font { get; set; }
        public int fontSize { get; set; } = 14;
        public TextAnchor alignment { get; set; }
        public HorizontalWrapMode horizontalOverflow { get; set; }
        public VerticalWrapMode verticalOverflow { get; set; }
        public bool resizeTextForBestFit { get; set; }
        public float lineSpacing { get; set; } = 1f;
        public bool supportRichText { get; set; } = true;
        /// <summary>Each character is half the font size wide; each line is the font size high.</summary>
        public float preferredWidth => (text ?? "").Split('\n').Max(l => l.Length) * fontSize / 2f;
        public float preferredHeight => (text ?? "").Split('\n').Length * fontSize * lineSpacing;
    }

    public class Selectable : MonoBehaviour
    {
        public enum Transition { None, ColorTint }
        public Transition transition { get; set; } = Transition.ColorTint;
        public Graphic targetGraphic { get; set; }
    }

    /// <summary>
    /// Has no pointer handler, so a click sent through ExecuteEvents never invokes onClick, unlike
    /// Unity's Button.
    /// </summary>
    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick { get; } = new();
    }

    public class InputField : Selectable
    {
        public class OnChangeEvent : UnityEvent<string> { }
        private string _text = "";
        public Text textComponent { get; set; }
        public Graphic placeholder { get; set; }
        public OnChangeEvent onValueChanged { get; } = new();
        public bool isFocused { get; private set; }

        public string text
        {
            get => _text;
            set
            {
                value ??= "";
                if (_text == value) return;
                _text = value;
                if (textComponent != null) textComponent.text = value;
                onValueChanged.Invoke(value);
            }
        }

        /// <summary>
        /// Focus is set at once, unlike Unity, which activates the field on its next update.
        /// </summary>
        public void ActivateInputField() => isFocused = true;
    }

    /// <summary>
    /// No clipping is done, unlike Unity, where the mask hides child graphics outside its rect.
    /// </summary>
    public class Mask : MonoBehaviour
    {
        public bool showMaskGraphic { get; set; } = true;
    }

    public class Scrollbar : Selectable
    {
        public enum Direction { LeftToRight, BottomToTop }
        public RectTransform handleRect { get; set; }
        public Direction direction { get; set; }
    }

    /// <summary>
    /// Holds settings only and never moves content on drag or scroll, unlike Unity's ScrollRect.
    /// </summary>
    public class ScrollRect : MonoBehaviour
    {
        public enum MovementType { Unrestricted, Elastic, Clamped }
        public enum ScrollbarVisibility { Permanent, AutoHide }
        public bool horizontal { get; set; } = true;
        public bool vertical { get; set; } = true;
        public RectTransform content { get; set; }
        public RectTransform viewport { get; set; }
        public MovementType movementType { get; set; }
        public float scrollSensitivity { get; set; }
        public Scrollbar verticalScrollbar { get; set; }
        public ScrollbarVisibility verticalScrollbarVisibility { get; set; }
        public Vector2 normalizedPosition { get; set; }
    }

    public class CanvasScaler : MonoBehaviour { }

    public class LayoutElement : MonoBehaviour
    {
        public float preferredHeight { get; set; } = -1;
        public float minHeight { get; set; } = -1;
    }

    public class VerticalLayoutGroup : MonoBehaviour
    {
        public RectOffset padding { get; set; } = new(0, 0, 0, 0);
        public float spacing { get; set; }
        public bool childControlHeight { get; set; }
        public bool childControlWidth { get; set; }
        public bool childForceExpandWidth { get; set; }
        /// <summary>
        /// childForceExpandHeight has no effect in Layout, unlike Unity, where it shares spare
        /// height among the children.
        /// </summary>
        public bool childForceExpandHeight { get; set; }

        private static float PreferredHeight(RectTransform child)
        {
            var element = child.GetComponent<LayoutElement>();
            if (element != null && element.preferredHeight >= 0) return element.preferredHeight;
            return child.gameObject.GetComponent<ILayoutElement>()?.preferredHeight ?? child.rect.height;
        }

        /// <summary>Stacks the active children from the top, inside the padding.</summary>
        internal float Layout()
        {
            var rect = (RectTransform)transform;
            float y = padding.top;
            var children = rect.Cast<RectTransform>().Where(c => c.gameObject.activeSelf).ToList();
            foreach (var child in children)
            {
                float height = childControlHeight ? PreferredHeight(child) : child.rect.height;
                child.anchorMin = new Vector2(0, 1);
                child.anchorMax = new Vector2(childControlWidth && childForceExpandWidth ? 1 : 0, 1);
                child.pivot = new Vector2(0, 1);
                // Without both width flags set, the child keeps its own width, unlike Unity, where
                // childControlWidth alone sets the width to the child's preferred width.
                child.sizeDelta = new Vector2(childControlWidth && childForceExpandWidth ? -(padding.left + padding.right) : child.sizeDelta.x, height);
                child.anchoredPosition = new Vector2(padding.left, -y);
                y += height + spacing;
            }
            return y - (children.Count > 0 ? spacing : 0) + padding.bottom;
        }
    }

    public class ContentSizeFitter : MonoBehaviour
    {
        public enum FitMode { Unconstrained, PreferredSize }
        public FitMode verticalFit { get; set; }
    }

    public static class LayoutRebuilder
    {
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
        {
            foreach (var t in layoutRoot.SelfAndDescendants().Reverse())
            {
                var group = t.GetComponent<VerticalLayoutGroup>();
                if (group == null) continue;
                float height = group.Layout();
                // A fitter only acts on a vertical PreferredSize and only on an object that also
                // has a VerticalLayoutGroup, unlike Unity, where it sizes any layout element.
                if (t.GetComponent<ContentSizeFitter>()?.verticalFit == ContentSizeFitter.FitMode.PreferredSize)
                    ((RectTransform)t).SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, height);
            }
        }

        /// <summary>
        /// Rebuilds at once, unlike Unity, which only marks the rect and rebuilds it in the next
        /// layout pass.
        /// </summary>
        public static void MarkLayoutForRebuild(RectTransform rect) => ForceRebuildLayoutImmediate(rect);

        internal static void RebuildAll()
        {
            foreach (var root in Object.Live.OfType<RectTransform>().Where(t => t.parent == null).ToList())
                ForceRebuildLayoutImmediate(root);
        }
    }
}

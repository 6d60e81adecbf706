// Stand-in for the game engine's transforms (UnityEngine): the hierarchy, and RectTransform's
// layout arithmetic (anchors, pivot, anchored position, size delta, offsets and rect), with world
// space in screen pixels under a root Canvas.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        private Transform _parent;
        private readonly List<Transform> _children = new();

        public Transform parent => _parent;
        public int childCount => _children.Count;
        public Transform GetChild(int index) => _children[index];
        public IEnumerator GetEnumerator() => _children.ToList().GetEnumerator();

        /// <summary>
        /// worldPositionStays is ignored, unlike Unity, which adjusts the local values to keep the
        /// world position when it is true.
        /// </summary>
        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            // A transform never becomes its own parent or the parent of one of its ancestors.
            for (var t = newParent; t != null; t = t._parent)
                if (t == this) return;
            _parent?._children.Remove(this);
            _parent = newParent;
            newParent?._children.Add(this);
        }

        public Transform Find(string path)
        {
            var current = this;
            foreach (var part in path.Split('/'))
            {
                current = current._children.FirstOrDefault(c => c.gameObject.name == part);
                if (current == null) return null;
            }
            return current;
        }

        public int GetSiblingIndex() => _parent?._children.IndexOf(this) ?? 0;

        public void SetSiblingIndex(int index)
        {
            if (_parent == null) return;
            _parent._children.Remove(this);
            _parent._children.Insert(Mathf.Clamp(index, 0, _parent._children.Count), this);
        }

        public void SetAsFirstSibling() => SetSiblingIndex(0);
        public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);

        internal IEnumerable<Transform> SelfAndDescendants()
        {
            yield return this;
            foreach (var child in _children.ToList())
                foreach (var t in child.SelfAndDescendants())
                    yield return t;
        }

        public new T GetComponentInParent<T>()
        {
            for (var t = this; t != null; t = t._parent)
            {
                var found = t.gameObject.GetComponent<T>();
                if (found != null) return found;
            }
            return default;
        }

        public new T GetComponentInChildren<T>() =>
            SelfAndDescendants().Where(t => t.gameObject.activeInHierarchy)
                .Select(t => t.gameObject.GetComponent<T>()).FirstOrDefault(c => c != null);

        /// <summary>
        /// A plain Transform adds no position, rotation or scale of its own here, unlike Unity.
        /// </summary>
        public virtual Vector3 TransformPoint(Vector3 point) => _parent?.TransformPoint(point) ?? point;
        public virtual Vector3 InverseTransformPoint(Vector3 point) => _parent?.InverseTransformPoint(point) ?? point;
    }

    public class RectTransform : Transform
    {
        public enum Edge { Left, Right, Top, Bottom }
        public enum Axis { Horizontal, Vertical }

        public Vector2 anchorMin { get; set; } = new(0.5f, 0.5f);
        public Vector2 anchorMax { get; set; } = new(0.5f, 0.5f);
        public Vector2 pivot { get; set; } = new(0.5f, 0.5f);
        public Vector2 anchoredPosition { get; set; }
        public Vector2 sizeDelta { get; set; } = new(100, 100);

        internal void CopyLayout(RectTransform other)
        {
            anchorMin = other.anchorMin; anchorMax = other.anchorMax; pivot = other.pivot;
            anchoredPosition = other.anchoredPosition; sizeDelta = other.sizeDelta;
        }

        private Canvas RootCanvas => parent == null ? gameObject.GetComponent<Canvas>() : null;

        private Vector2 ParentSize
        {
            get
            {
                if (parent is RectTransform p) return p.rect.size;
                var canvas = RootCanvas;
                return canvas != null ? new Vector2(Screen.width, Screen.height) / canvas.scaleFactor : Vector2.zero;
            }
        }

        public Rect rect
        {
            get
            {
                var parentSize = ParentSize;
                // A root canvas covers the screen; any other rect follows its anchors and size delta.
                var size = RootCanvas != null ? parentSize : Vector2.Scale(parentSize, anchorMax - anchorMin) + sizeDelta;
                return new Rect(-pivot.x * size.x, -pivot.y * size.y, size.x, size.y);
            }
        }

        public Vector2 offsetMin
        {
            get => anchoredPosition - Vector2.Scale(sizeDelta, pivot);
            set
            {
                var offset = value - offsetMin;
                sizeDelta -= offset;
                anchoredPosition += Vector2.Scale(offset, Vector2.one - pivot);
            }
        }

        public Vector2 offsetMax
        {
            get => anchoredPosition + Vector2.Scale(sizeDelta, Vector2.one - pivot);
            set
            {
                var offset = value - offsetMax;
                sizeDelta += offset;
                anchoredPosition += Vector2.Scale(offset, pivot);
            }
        }

        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            int i = (int)axis;
            var delta = sizeDelta;
            delta[i] = size - ParentSize[i] * (anchorMax[i] - anchorMin[i]);
            sizeDelta = delta;
        }

        /// <summary>Where this rect's pivot lies in the parent's space (screen pixels for a root canvas).</summary>
        private Vector2 LocalPosition
        {
            get
            {
                if (parent is RectTransform p)
                {
                    var pr = p.rect;
                    var anchor = new Vector2(anchorMin.x + (anchorMax.x - anchorMin.x) * pivot.x, anchorMin.y + (anchorMax.y - anchorMin.y) * pivot.y);
                    return pr.min + Vector2.Scale(anchor, pr.size) + anchoredPosition;
                }
                return RootCanvas != null ? new Vector2(Screen.width / 2f, Screen.height / 2f) : anchoredPosition;
            }
        }

        private float Scale => RootCanvas?.scaleFactor ?? 1f;

        public override Vector3 TransformPoint(Vector3 point)
        {
            Vector2 inParent = LocalPosition + (Vector2)point * Scale;
            return parent != null ? parent.TransformPoint(inParent) : inParent;
        }

        public override Vector3 InverseTransformPoint(Vector3 point)
        {
            Vector2 inParent = parent != null ? parent.InverseTransformPoint(point) : point;
            return (inParent - LocalPosition) / Scale;
        }

        public void GetWorldCorners(Vector3[] corners)
        {
            var r = rect;
            corners[0] = TransformPoint(new Vector3(r.xMin, r.yMin));
            corners[1] = TransformPoint(new Vector3(r.xMin, r.yMax));
            corners[2] = TransformPoint(new Vector3(r.xMax, r.yMax));
            corners[3] = TransformPoint(new Vector3(r.xMax, r.yMin));
        }
    }

    public static class RectTransformUtility
    {
        /// <summary>
        /// The camera is ignored, so every canvas maps like a screen-space overlay, unlike Unity,
        /// which projects through the camera for camera or world canvases.
        /// </summary>
        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam) =>
            rect.rect.Contains(rect.InverseTransformPoint(screenPoint));

        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = rect.InverseTransformPoint(screenPoint);
            // Always true here, unlike Unity, which returns false when the point does not hit the
            // rectangle's plane.
            return true;
        }
    }

    /// <summary>The host's screen size in pixels.</summary>
    public static class Screen
    {
        /// <summary>
        /// The size can be assigned and starts at a fixed default, unlike Unity, where the running
        /// window sets it and it is read-only.
        /// </summary>
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
    }

    public class Camera : Behaviour { }

    public class Canvas : Behaviour
    {
        public float scaleFactor { get; set; } = 1f;
        public Camera worldCamera { get; set; }

        public static void ForceUpdateCanvases() => UI.LayoutRebuilder.RebuildAll();
    }

    public class CanvasGroup : Component
    {
        public bool blocksRaycasts { get; set; } = true;
    }
}

/*
 * Lets the user drag a UI panel around its canvas and resize it from a handle area, keeping it on
 * screen and within a minimum size. A press inside snapRect turns the next drag into a resize of
 * the right and bottom edges; any other press moves the panel. Each change is clamped against the
 * canvas in canvas-local space, using boundsRect when set. When a drag ends, position and size are
 * saved as fractions of the canvas size, and Start restores them after finding the canvas.
 */
using System;
using TeslRebornPlugin.Utils;
using UnityEngine;
using UnityEngine.EventSystems;

namespace TeslRebornPlugin.Component;

public class WindowBehavior : MonoBehaviour, IDragHandler, IPointerDownHandler, IPointerUpHandler, IEndDragHandler
{
    public Canvas? canvas;
    public RectTransform? rectTransform;
    /// <summary>
    /// Screen area that starts a resize instead of a move when a press lands inside it; if null,
    /// every drag moves the panel.
    /// </summary>
    public RectTransform? snapRect;
    public Settings? storageSetting;
    /// <summary>
    /// Optional rect whose bounds are kept on the canvas in place of rectTransform; rectTransform
    /// is still the one moved or sized.
    /// </summary>
    public RectTransform? boundsRect;
    public float MinWidth = 500f;
    public float MinHeight = 500f;

    /// <summary>
    /// Chosen once per press in OnPointerDown and cleared on release, so one drag cannot switch
    /// between moving and resizing.
    /// </summary>
    private bool _resizeMode = false;
    private bool _resized = false;

    public void Start()
    {
        canvas = GetComponentInParent<Canvas>();

        RestoreSettings();
    }

    void IDragHandler.OnDrag(PointerEventData eventData)
    {
        // Pointer delta is in screen pixels; dividing by the scale factor turns it into canvas
        // units, so 10 px at scale 2 moves 5 units.
        Vector2 scaledDelta = eventData.delta / canvas!.scaleFactor;

        if (_resizeMode)
        {
            // Growing offsetMax.x moves the right edge and offsetMin.y moves the bottom edge, so
            // resizing pulls the bottom-right corner.
            rectTransform!.offsetMax += new Vector2(scaledDelta.x, 0);
            rectTransform.offsetMin += new Vector2(0, scaledDelta.y);

            ClampResizeToCanvas();
            _resized = true;
        }
        else
        {
            rectTransform!.anchoredPosition += scaledDelta;
            ClampToCanvas();
        }
    }

    private Rect GetLocalBoundsInCanvas(RectTransform target, RectTransform canvasRect)
    {
        // GetWorldCorners fills bottom-left, top-left, top-right, bottom-right, so indexes 0 and 2
        // give the min and max corners.
        Vector3[] corners = new Vector3[4];
        target.GetWorldCorners(corners);

        Vector3 canvasMin = canvasRect.InverseTransformPoint(corners[0]);
        Vector3 canvasMax = canvasRect.InverseTransformPoint(corners[2]);

        return Rect.MinMaxRect(canvasMin.x, canvasMin.y, canvasMax.x, canvasMax.y);
    }

    private RectTransform GetClampTarget()
        => boundsRect != null
            ? boundsRect
            : rectTransform!;

    private void ClampResizeToCanvas()
    {
        var canvasRect = canvas != null
            ? canvas.transform as RectTransform
            : null;

        var target = GetClampTarget();

        if (canvasRect == null || rectTransform == null || target == null)
            return;

        Rect bounds = GetLocalBoundsInCanvas(target, canvasRect);
        Rect canvasBounds = canvasRect.rect;

        // Only the two edges a resize moves are trimmed: if the right edge is at 1000 and the
        // canvas ends at 960, offsetMax.x drops by 40.
        if (bounds.xMax > canvasBounds.xMax)
        {
            float overflow = bounds.xMax - canvasBounds.xMax;
            rectTransform.offsetMax -= new Vector2(overflow, 0);
        }

        if (bounds.yMin < canvasBounds.yMin)
        {
            float overflow = canvasBounds.yMin - bounds.yMin;
            rectTransform.offsetMin += new Vector2(0, overflow);
        }

        // The minimum size is enforced after the screen-edge trim, on the trimmed bounds, so when
        // the canvas is too small the minimum wins and the panel may overflow again.
        bounds = GetLocalBoundsInCanvas(target, canvasRect);
        if (bounds.width < MinWidth)
        {
            float add = MinWidth - bounds.width;
            rectTransform.offsetMax += new Vector2(add, 0);
        }

        if (bounds.height < MinHeight)
        {
            float add = MinHeight - bounds.height;
            rectTransform.offsetMin -= new Vector2(0, add);
        }
    }

    private void ClampToCanvas()
    {
        var canvasRect = canvas != null
           ? canvas.transform as RectTransform
           : null;

        var target = GetClampTarget();

        if (canvasRect == null || rectTransform == null || target == null)
            return;

        Rect elementBounds = GetLocalBoundsInCanvas(target, canvasRect);
        Rect canvasBounds = canvasRect.rect;

        float offsetX = 0;
        float offsetY = 0;

        // If the panel is wider or taller than the canvas, the left and bottom edges are kept in
        // view before the right and top edges.
        if (elementBounds.xMin < canvasBounds.xMin)
            offsetX = canvasBounds.xMin - elementBounds.xMin;
        else if (elementBounds.xMax > canvasBounds.xMax)
            offsetX = canvasBounds.xMax - elementBounds.xMax;

        if (elementBounds.yMin < canvasBounds.yMin)
            offsetY = canvasBounds.yMin - elementBounds.yMin;
        else if (elementBounds.yMax > canvasBounds.yMax)
            offsetY = canvasBounds.yMax - elementBounds.yMax;

        if (offsetX != 0 || offsetY != 0)
            rectTransform.anchoredPosition += new Vector2(offsetX, offsetY);
    }

    /// <summary>
    /// Each value is a fraction of the canvas size, so a saved layout scales to a different
    /// resolution.
    /// </summary>
    [Serializable]
    public class SettingData
    {
        public float normX;
        public float normY;
        public float normW;
        public float normH;
    }

    public void RestoreSettings()
    {
        if (storageSetting == null)
            return;

        var canvasRect = canvas != null
            ? canvas.transform as RectTransform
            : null;

        if (canvasRect == null || rectTransform == null)
            return;

        var savedData = storageSetting.Value.GetObject<SettingData>();

        if (savedData == null)
            return;

        Vector2 canvasSize = canvasRect.rect.size;

        if (canvasSize.x <= 0 || canvasSize.y <= 0)
            return;

        // With normW 0.5 on a 1920-wide canvas the width is 960; a saved 0.2 gives 384, which is
        // raised to the 500 minimum.
        float restoredWidth = Mathf.Max(savedData.normW * canvasSize.x, MinWidth);
        float restoredHeight = Mathf.Max(savedData.normH * canvasSize.y, MinHeight);

        float halfWidth = restoredWidth * 0.5f;
        float halfHeight = restoredHeight * 0.5f;

        // Symmetric offsets set the size around the anchor, and the position is set after them so
        // it is not overwritten.
        rectTransform.offsetMin = new Vector2(-halfWidth, -halfHeight);
        rectTransform.offsetMax = new Vector2(halfWidth, halfHeight);

        rectTransform.anchoredPosition = new Vector2(
            savedData.normX * canvasSize.x,
            savedData.normY * canvasSize.y
        );

        // A layout saved on a larger canvas may land off screen, so it is pulled back inside.
        ClampToCanvas();
    }

    public void SaveSettings()
    {
        if (storageSetting == null)
            return;

        var canvasRect = canvas != null 
            ? canvas.transform as RectTransform 
            : null;

        if (canvasRect == null || rectTransform == null)
            return;

        Vector2 canvasSize = canvasRect.rect.size;

        if (canvasSize.x <= 0 || canvasSize.y <= 0)
            return;

        // These divisions mirror the multiplications in RestoreSettings, and the size check above
        // keeps them away from zero.
        var settingData = new SettingData
        {
            normX = rectTransform.anchoredPosition.x / canvasSize.x,
            normY = rectTransform.anchoredPosition.y / canvasSize.y,
            normW = rectTransform.rect.width / canvasSize.x,
            normH = rectTransform.rect.height / canvasSize.y,
        };

        storageSetting.Value.SetObject(settingData);
    }

    void IPointerDownHandler.OnPointerDown(PointerEventData eventData)
    {
        if (snapRect == null)
            return;

        _resizeMode = RectTransformUtility.RectangleContainsScreenPoint(
            snapRect,
            eventData.position,
            canvas!.worldCamera
        );
    }

    void IPointerUpHandler.OnPointerUp(PointerEventData eventData)
    {
        // Releasing without a drag also ends resize mode.
        _resizeMode = false;
        _resized = false;
    }

    void IEndDragHandler.OnEndDrag(PointerEventData eventData)
    {
        // Saved after each drag, so every move or resize is stored.
        SaveSettings();
    }
}

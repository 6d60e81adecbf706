using UnityEngine;

namespace TeslRebornPlugin.Utils;

public class RectUtilities
{
    /// <summary>
    /// Increases the rect size by a certain amount while keeping it centered.
    /// </summary>
    /// <param name="rectTransform">Rect to change</param>
    /// <param name="size">Amount to change</param>
    public static void IncreaseSize(RectTransform rectTransform, float size)
    {
        var offsetMin = rectTransform.offsetMin;
        var offsetMax = rectTransform.offsetMax;
        // Each edge moves outward by size, so width and height each grow by 2 × size; e.g. size 5
        // on a 100×40 rect gives 110×50.
        offsetMin.x -= size;
        offsetMax.x += size;
        offsetMin.y -= size;
        offsetMax.y += size;
        
        rectTransform.offsetMin = offsetMin;
        rectTransform.offsetMax = offsetMax;
    }
    
    
    /// <summary>
    /// Decreases the rect size by a certain amount while keeping it centered.
    /// </summary>
    /// <param name="rectTransform">Rect to change</param>
    /// <param name="size">Amount to change</param>
    public static void DecreaseSize(RectTransform rectTransform, float size)
    {
        var offsetMin = rectTransform.offsetMin;
        var offsetMax = rectTransform.offsetMax;
        // Mirror of IncreaseSize: each dimension shrinks by 2 × size, and can go negative if size
        // exceeds half of it.
        offsetMin.x += size;
        offsetMax.x -= size;
        offsetMin.y += size;
        offsetMax.y -= size;
        
        rectTransform.offsetMin = offsetMin;
        rectTransform.offsetMax = offsetMax;
    }
    
    public static void StretchToParent(RectTransform child, float left = 0, float right = 0, float top = 0, float bottom = 0)
    {
        child.anchorMin = Vector2.zero;
        child.anchorMax = Vector2.one;
        // With full-stretch anchors, positive margins inset the child from each parent edge.
        child.offsetMin = new Vector2(left, bottom);  // Left and Bottom
        child.offsetMax = new Vector2(-right, -top);   // Right and Top
    }

    public static void StretchHorizontallyToBottom(RectTransform child, float left = 0, float right = 0, float bottom = 0)
    {
        // Height is captured before the anchors change, so the current height is kept.
        var height = child.rect.height;
        
        child.anchorMin = new Vector2(0, 0);
        child.anchorMax = new Vector2(1, 0);
        child.offsetMin = new Vector2(left, bottom);
        // Top offset is bottom + height, so the child keeps its height while sitting bottom pixels
        // above the parent's bottom edge.
        child.offsetMax = new Vector2(-right, bottom + height);
    }

    public static void StretchHorizontallyToTop(RectTransform child, float left = 0, float right = 0, float top = 0)
    {
        var height = child.rect.height;
        
        child.anchorMin = new Vector2(0, 1);
        child.anchorMax = new Vector2(1, 1);
        // Mirrors the bottom variant: the child hangs top pixels below the parent's top edge at
        // its captured height.
        child.offsetMin = new Vector2(left, -top - height);
        child.offsetMax = new Vector2(-right, -top);
    }
}

/*
 * Opens FriendsChatWin on a test canvas and drives it with synthetic pointer events. Pressing near
 * its bottom-right grip resizes the window, pressing elsewhere moves it, and movement is kept
 * inside the canvas. The layout is saved to the PlayerPrefs key "ChatWindowLayout" and restored,
 * and clamped to fit, when the window next opens. Tests delete that key first so a layout saved by
 * another test cannot change the starting rectangle.
 */
using TeslRebornPlugin.Component;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace TeslRebornPlugin.Tests;

[Collection("Plugin")]
public class WindowTests : SceneTest
{
    /// <summary>
    /// The frame run after setting the scale lets the window apply any saved layout before the test
    /// measures it.
    /// </summary>
    private static RectTransform OpenWindow(float scaleFactor = 1f)
    {
        var window = TestUi.OnCanvas<FriendsChatWin>();
        window.transform.parent.GetComponent<Canvas>().scaleFactor = scaleFactor;
        EngineLoop.RunFrame();
        return (RectTransform)window.transform;
    }

    /// <summary>
    /// The window decides between resize and move from where the press lands, so the press must
    /// come before the drag.
    /// </summary>
    private static void Drag(RectTransform window, Vector2 from, Vector2 delta)
    {
        var go = window.gameObject;
        ExecuteEvents.Execute(go, new PointerEventData { position = from }, ExecuteEvents.pointerDownHandler);
        ExecuteEvents.Execute(go, new PointerEventData { position = from + delta, delta = delta }, ExecuteEvents.dragHandler);
        ExecuteEvents.Execute(go, new PointerEventData(), ExecuteEvents.endDragHandler);
        ExecuteEvents.Execute(go, new PointerEventData(), ExecuteEvents.pointerUpHandler);
    }

    /// <summary>
    /// Corner 0 is bottom-left and corner 2 is top-right. On a root canvas these give screen
    /// pixels.
    /// </summary>
    private static Rect ScreenRect(RectTransform rect)
    {
        var corners = new Vector3[4];
        rect.GetWorldCorners(corners);
        return Rect.MinMaxRect(corners[0].x, corners[0].y, corners[2].x, corners[2].y);
    }

    /// <summary>
    /// Repeats the first test's two drags, which leave a saved 500 by 500 window against the right
    /// edge.
    /// </summary>
    private static void SaveLayout()
    {
        PlayerPrefs.DeleteKey("ChatWindowLayout");
        var window = OpenWindow();
        Drag(window, new Vector2(1255, 195), new Vector2(-400, 400));
        Drag(window, new Vector2(900, 600), new Vector2(2000, 0));
    }

    [Fact]
    public void ChatWindow_ResizesFromTheGrip_MovesInsideTheCanvas_AndComesBackOnTheNextOpen()
    {
        PlayerPrefs.DeleteKey("ChatWindowLayout");
        var window = OpenWindow();
        // The default window is 600 wide and 700 tall.
        Assert.Equal(Rect.MinMaxRect(660, 190, 1260, 890), ScreenRect(window));

        // The press at (1255, 195) lies by the bottom-right corner (1260, 190), so it resizes with
        // the top-left corner fixed. The drag of (-400, 400) gives 500 by 500: x 660 to 1160, y
        // 390 to 890.
        Drag(window, new Vector2(1255, 195), new Vector2(-400, 400));
        Assert.Equal(Rect.MinMaxRect(660, 390, 1160, 890), ScreenRect(window));
        // A press mid-window moves it. The 2000 push is clamped so the right edge stops at 1920,
        // which gives x 1420 to 1920.
        Drag(window, new Vector2(900, 600), new Vector2(2000, 0));
        Assert.Equal(Rect.MinMaxRect(1420, 390, 1920, 890), ScreenRect(window));

        var reopened = OpenWindow();
        Assert.Equal(Rect.MinMaxRect(1420, 390, 1920, 890), ScreenRect(reopened));
    }

    [Fact]
    public void RestoredLayout_IsClampedIntoASmallerCanvas()
    {
        SaveLayout();

        // A scale factor of 2 halves the canvas size in units. The saved 500 by 500 size is kept,
        // and the position is pulled in to (230, 20) so the window fits.
        var window = OpenWindow(scaleFactor: 2f);

        Assert.Equal(new Vector2(500, 500), window.rect.size);
        Assert.Equal(new Vector2(230, 20), window.anchoredPosition);
    }
}

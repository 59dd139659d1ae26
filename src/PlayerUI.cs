/*
 * Converts between world, viewport, canvas and screen positions for the UI, always measured
 * against the first player's canvas, and keeps a cursor position clamped to the unit square.
 */
using UnityEngine;
using DarkTonic.MasterAudio;

public class PlayerUI {

    UnityEngine.Vector2 _cursorPosition;

	public UnityEngine.Vector2 CursorPosition {
        get {
            return _cursorPosition;
        }
        set {
            // Each axis is clamped to 0..1, so (1.3, -0.2) becomes (1, 0).
            float x = Mathf.Clamp(value.x, 0, 1);
            float y = Mathf.Clamp(value.y, 0, 1);
            _cursorPosition = new UnityEngine.Vector2(x, y);
        }
    }

    public UnityEngine.Vector3 WorldToCanvasPoint(UnityEngine.Vector3 pos) {
        var viewportPos = UnityEngine.Camera.main.WorldToViewportPoint(pos);
        return ViewportToCanvasPoint(viewportPos);
    }

    public UnityEngine.Vector3 ViewportToCanvasPoint(UnityEngine.Vector2 point) {
        var canvas = GameManager.Instance.Players[0].canvas;
        var rect = canvas.GetComponent<RectTransform>().rect;
        // Viewport coordinates from 0 to 1 are recentred on the middle of the canvas: a width of
        // 1920 and x of 0.75 give 480 units right of centre.
        float x = rect.width * (point.x - 0.5f);
        float y = rect.height * (point.y - 0.5f);
        return canvas.transform.TransformPoint(new Vector3(x, y, 0));
    }

    public static UnityEngine.Vector3 CanvasToScreenPoint(UnityEngine.Vector2 point) {
        var canvas = GameManager.Instance.Players[0].canvas;
        point *= canvas.scaleFactor;
        point = new Vector2(point.x / Screen.width, point.y / Screen.height) * 2;
        return point;
    }
}

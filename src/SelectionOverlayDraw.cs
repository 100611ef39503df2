/*
 * Draws the aiming overlay with immediate-mode GUI calls, built from two textures made on first
 * use: a one-pixel white square and an anti-aliased white ring. Each shape is one of them tinted
 * and stretched. DrawLine rotates the GUI matrix so that a thin rectangle lies along the segment,
 * and ticks and chevrons are built from DrawLine. Each draw saves GUI.color, and the matrix where
 * it rotates, then restores them, so the caller's GUI state is left as found.
 */
using UnityEngine;

namespace MagicBeanDirectedGrowth;

internal static class SelectionOverlayDraw
{
    /// <summary>
    /// Both are created on first access and flagged HideAndDontSave, so they are neither saved with
    /// a scene nor removed when unused assets are unloaded.
    /// </summary>
    private static Texture2D? _px;
    private static Texture2D? _ring;

    public static Texture2D Px
    {
        get
        {
            if (_px == null)
            {
                _px = new Texture2D(1, 1, TextureFormat.RGBA32, false);
                _px.SetPixel(0, 0, Color.white);
                _px.Apply();
                _px.hideFlags = HideFlags.HideAndDontSave;
            }
            return _px;
        }
    }

    public static Texture2D Ring
    {
        get
        {
            if (_ring == null)
            {
                _ring = BuildRing(64);
            }
            return _ring;
        }
    }

    public static void DrawLine(Vector2 a, Vector2 b, float width, Color color)
    {
        var delta = b - a;
        var length = delta.magnitude;
        // Segments shorter than half a pixel would show nothing, so they are skipped.
        if (length < 0.5f)
        {
            return;
        }
        var angle = Mathf.Atan2(delta.y, delta.x) * Mathf.Rad2Deg;
        var matrix = GUI.matrix;
        var prev = GUI.color;
        GUI.color = color;
        // The rectangle below is laid out unrotated from a along +x and centred on the width, and
        // the rotated matrix turns it onto the segment. The saved matrix must be restored, or
        // every later GUI draw stays rotated.
        GUIUtility.RotateAroundPivot(angle, a);
        GUI.DrawTexture(new Rect(a.x, a.y - (width * 0.5f), length, width), Px);
        GUI.matrix = matrix;
        GUI.color = prev;
    }

    public static void DrawTicks(Vector2 a, Vector2 b, float width, float tickLen, Color color)
    {
        var delta = b - a;
        var length = delta.magnitude;
        if (length < 1f)
        {
            return;
        }
        var step = delta / length;
        var normal = new Vector2(-step.y, step.x);
        // Places one tick per unit of length, including both ends when the length is whole: a
        // length of 3 gives ticks at 0, 1, 2 and 3. Each tick spans 2 × tickLen across the line.
        for (var i = 0f; i <= length; i++)
        {
            var center = a + (step * i);
            DrawLine(center - (normal * tickLen), center + (normal * tickLen), width, color);
        }
    }

    public static void DrawTick(Vector2 center, Vector2 dir, float width, float tickLen, Color color)
    {
        // A near-zero direction falls back to up, which makes the tick horizontal.
        var unit = dir.sqrMagnitude > 1e-6f ? dir.normalized : Vector2.up;
        var normal = new Vector2(-unit.y, unit.x);
        DrawLine(center - (normal * tickLen), center + (normal * tickLen), width, color);
    }

    public static void DrawRing(Vector2 center, float radius, Color color)
    {
        if (radius < 0.5f)
        {
            return;
        }
        var prev = GUI.color;
        GUI.color = color;
        GUI.DrawTexture(new Rect(center.x - radius, center.y - radius, radius * 2f, radius * 2f), Ring);
        GUI.color = prev;
    }

    public static void DrawChevron(Vector2 tip, Vector2 dir, float size, float width, Color color)
    {
        if (dir.sqrMagnitude < 1e-6f)
        {
            return;
        }
        var unit = dir.normalized;
        var back = tip - (unit * size);
        // The arms end size behind the tip and 0.55 × size to either side. For example, size 10
        // puts their ends 10 back and 5.5 left and right.
        var normal = new Vector2(-unit.y, unit.x) * (size * 0.55f);
        DrawLine(tip, back + normal, width, color);
        DrawLine(tip, back - normal, width, color);
    }

    public static void DrawRect(Rect rect, Color color)
    {
        var prev = GUI.color;
        GUI.color = color;
        GUI.DrawTexture(rect, Px);
        GUI.color = prev;
    }

    private static Texture2D BuildRing(int size)
    {
        var texture = new Texture2D(size, size, TextureFormat.RGBA32, false);
        texture.hideFlags = HideFlags.HideAndDontSave;
        // For 64 pixels the centre is 31.5 and the band runs from radius 25.5 to 30.5. Alpha is 1
        // inside the band and fades over one pixel at each edge: a pixel at distance 30 gets 0.5 ×
        // 1 = 0.5.
        var center = (size - 1) * 0.5f;
        var outer = center - 1f;
        var inner = outer - 5f;
        for (var y = 0; y < size; y++)
        {
            for (var x = 0; x < size; x++)
            {
                var dx = x - center;
                var dy = y - center;
                var dist = Mathf.Sqrt((dx * dx) + (dy * dy));
                var alpha = Mathf.Clamp01(outer - dist) * Mathf.Clamp01(dist - inner);
                texture.SetPixel(x, y, new Color(1f, 1f, 1f, alpha));
            }
        }
        texture.Apply();
        return texture;
    }
}

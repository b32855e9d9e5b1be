/*
 * Draws a route's elevation profile between two distances as filled columns tinted by gradient,
 * with optional dots for markers inside that window. Draw samples one height per pixel column on a
 * Canvas on every call. DrawUi draws wider columns on a UiCanvas and keeps the heights, tints and
 * height range in static fields shared by all callers. It resamples only when the route or column
 * count changes, or when either window end moves by a full column step or more.
 */
using System.Linq;
using PelveRen.Arcade.Engine;
using PelveRen.Arcade.Games.PixelSprint;
using Microsoft.Xna.Framework;

namespace PelveRen.Arcade.Games.OpenRoad;

/// <summary>Elevation profile of a route over a km window: a filled silhouette, gradient-tinted.
/// Markers sit on the line.</summary>
public static class RideProfile
{
    /// <summary>
    /// Used only by DrawUi. Because these are static, drawing two routes one after the other forces
    /// a resample on each call.
    /// </summary>
    private static Route? _cachedRoute;
    private static float _cachedFrom, _cachedTo, _cachedMin, _cachedSpan;

    public static void Draw(Canvas c, Rectangle r, Route route, float from, float to,
        IEnumerable<ProfileMarker>? markers = null)
    {
        c.Fill(r.X, r.Y, r.Width, r.Height, new Color(8, 8, 18) * 0.85f);
        c.Rect(r.X, r.Y, r.Width, r.Height, Palette.PanelBorder);
        int innerW = r.Width - 2, innerH = r.Height - 2;
        // Samples the middle of each column: with from 0, to 1000 and innerW 100, column 0 reads
        // the height at 5 m.
        float MetresAt(int col) => from + (col + 0.5f) / innerW * (to - from);
        var heights = new float[innerW];
        for (int col = 0; col < innerW; col++)
            heights[col] = route.HeightAt(MetresAt(col));
        // The span never drops below 30, so a nearly flat stretch is not stretched to full height;
        // heights from 100 to 110 fill only a third of the usable range.
        float min = heights.Min(), span = System.Math.Max(heights.Max() - min, 30);
        // The lowest height sits two pixels above the bottom edge, and the full span covers innerH
        // - 6 pixels.
        int Y(float height) => r.Bottom - 2 - (int)((height - min) / span * (innerH - 6));
        var baseTint = new Color(90, 90, 104);
        for (int x = 0; x < innerW; x++)
        {
            int top = Y(heights[x]);
            c.Fill(r.X + 1 + x, top, 1, r.Bottom - 1 - top, Track.HillTint(baseTint, route.GradeAt(MetresAt(x))));
        }
        foreach (var m in markers ?? [])
        {
            if (m.S < from || m.S > to) continue;
            // Scaling by innerW - 1 puts a marker at exactly `to` on the last column instead of
            // one past it.
            int mx = r.X + 1 + (int)((m.S - from) / (to - from) * (innerW - 1));
            int my = Y(route.HeightAt(m.S));
            if (m.Highlight) c.Fill(mx, r.Y + 1, 1, innerH, Color.White * 0.5f);
            c.Fill(mx - 1, my - 3, 3, 3, m.Color);
        }
    }

    private static float[] _cachedHeights = System.Array.Empty<float>();
    private static Color[] _cachedTints = System.Array.Empty<Color>();

    /// <summary>UiCanvas sibling: the same elevation silhouette at display resolution,
    /// memoized while the route and window stay the same.</summary>
    public static void DrawUi(UiCanvas ui, float x, float y, float w, float h, Route route,
        float from, float to, IEnumerable<ProfileMarker>? markers = null)
    {
        // Makes about one column per two display pixels, with the scale capped at 3 and at least 2
        // columns; w 200 at scale 1.5 gives 150 columns.
        int cols = System.Math.Max(2, (int)(w * System.Math.Min(ui.Scale, 3f) / 2));
        float colW = w / cols;
        float step = (to - from) / cols;
        if (!ReferenceEquals(_cachedRoute, route) || _cachedHeights.Length != cols ||
            System.MathF.Abs(_cachedFrom - from) >= step ||
            System.MathF.Abs(_cachedTo - to) >= step)
        {
            if (_cachedHeights.Length != cols)
            { _cachedHeights = new float[cols]; _cachedTints = new Color[cols]; }
            var baseTint = new Color(150, 160, 185);
            float mn = float.MaxValue, mx = float.MinValue;
            for (int c = 0; c < cols; c++)
            {
                float metres = from + (c + 0.5f) / cols * (to - from);
                float height = route.HeightAt(metres);
                _cachedHeights[c] = height;
                _cachedTints[c] = Track.HillTint(baseTint, route.GradeAt(metres)) * 0.95f;
                mn = System.MathF.Min(mn, height); mx = System.MathF.Max(mx, height);
            }
            _cachedRoute = route; _cachedFrom = from; _cachedTo = to;
            _cachedMin = mn; _cachedSpan = System.Math.Max(mx - mn, 30);
        }
        float min = _cachedMin, span = _cachedSpan;
        // Markers use the cached window, so they line up with the cached silhouette even when the
        // window has moved by less than a step.
        from = _cachedFrom; to = _cachedTo;
        for (int c = 0; c < cols; c++)
        {
            float top = y + h - 2 - (_cachedHeights[c] - min) / span * (h - 6);
            // The extra 0.05 makes neighbouring columns overlap slightly, so no seams show between
            // fills.
            ui.Fill(x + c * colW, top, colW + 0.05f, y + h - top, _cachedTints[c]);
        }
        ui.Fill(x, y + h, w, 0.6f, UiColors.Line);
        foreach (var m in markers ?? [])
        {
            if (m.S < from || m.S > to) continue;
            float mx = x + (m.S - from) / (to - from) * w;
            float my = y + h - 2 - (route.HeightAt(m.S) - min) / span * (h - 6);
            if (m.Highlight)
            {
                ui.Fill(mx - 0.4f, y, 0.8f, h, Color.White * 0.45f);
                ui.Circle(mx, my, 3.4f, Color.White);
                ui.Circle(mx, my, 2.4f, m.Color);
            }
            else ui.Circle(mx, my, 1.9f, m.Color);
        }
    }
}

using PelveRen.Arcade.Engine;
using Microsoft.Xna.Framework;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PelveRen.Arcade.Games.PixelSprint;

/// <summary>An elevation-profile "mini-map": the lap's height profile filled up
/// from the bottom, tinted by gradient, with rider markers at their positions
/// along the lap. Both views scale the lap to their own width and the heights
/// between the lap's lowest and highest point.</summary>
public static class ElevationProfile
{
    /// <summary>
    /// Order matters: the local functions read min and span when called, so the heights must be
    /// sampled and min/span set before any Y call.
    /// </summary>
    public static void Draw(Canvas c, Rectangle r, Track track, float hillFactor, IEnumerable<ProfileMarker>? markers = null)
    {
        // Panel; inner area in columns 1..innerW-1 maps over the whole lap.
        c.Fill(r.X, r.Y, r.Width, r.Height, new Color(8, 8, 18));
        c.Rect(r.X, r.Y, r.Width, r.Height, Palette.PanelBorder);
        var innerW = r.Width - 2;
        var innerH = r.Height - 2;
        var heights = new float[innerW];
        var min = 0f;
        var span = 1f;
        // Samples each column at its centre; with innerW 100, column 0 reads the lap at 0.5% of
        // its length.
        float S(int column) => ((column + 0.5f) / innerW) * track.Length;
        // The lowest point lands two pixels above the bottom edge. The top is kept 5 pixels short
        // of the inner height, which leaves room for the 3-pixel marker square above the highest
        // point.
        int Y(float height) => r.Bottom - 2 - (int)(((height - min) / span) * (innerH - 5));
        for (var i = 0; i < innerW; i++) heights[i] = track.ElevationAt(S(i)) * hillFactor;
        min = heights.Min();
        // At least 1 so a flat lap doesn't divide by zero; a flat lap draws along the bottom.
        span = Math.Max(heights.Max() - min, 1f);
        Color rail = new(90, 90, 104);
        for (var i = 0; i < innerW; i++)
        {
            var top = Y(heights[i]);
            c.Fill(r.X + 1 + i, top, 1, r.Bottom - 1 - top, Track.HillTint(rail, track.GradeAt(S(i))));
        }
        // Each rider as a small square on the profile; the highlighted one also
        // gets a faint vertical line across the panel.
        foreach (var (markerS, color, highlight) in markers ?? [])
        {
            // Scaled by innerW - 1 so a marker at the lap's end still falls on the last inner
            // column.
            var x = r.X + 1 + (int)(track.Wrap(markerS) / track.Length * (innerW - 1));
            var top = Y(track.ElevationAt(markerS) * hillFactor);
            if (highlight) c.Fill(x, r.Y + 1, 1, innerH, Color.White * 0.5f);
            c.Fill(x - 1, top - 3, 3, 3, color);
        }
    }

    /// <summary>The same mini-map in the UI canvas: the hill-tinted skyline up to
    /// each column's height, the base line, then each rider as a dot on the
    /// profile line, the highlighted one ringed and with a vertical line. The
    /// column count scales with the panel's device pixels (capped), so the hill
    /// stays fine on large displays.</summary>
    public static void DrawUi(UiCanvas ui, float x, float y, float w, float h, Track track,
        float hillFactor, IEnumerable<ProfileMarker>? markers = null)
    {
        var min = 0f;
        var span = 1f;
        // About one column per two device pixels, with the scale capped at 3 and at least 2
        // columns. A 200-wide panel at scale 2 gives 200 columns.
        var columns = Math.Max(2, (int)(w * Math.Min(ui.Scale, 3f) / 2f));
        float S(int column) => (column + 0.5f) / columns * track.Length;
        float Y(float height) => y + h - 2f - (height - min) / span * (h - 6f);

        var columnWidth = w / columns;
        var heights = new float[columns];
        for (var i = 0; i < columns; i++) heights[i] = track.ElevationAt(S(i)) * hillFactor;
        min = heights.Min();
        span = Math.Max(heights.Max() - min, 1f);
        Color rail = new(150, 160, 185);
        for (var i = 0; i < columns; i++)
        {
            var top = Y(heights[i]);
            // The extra 0.05 overlaps neighbouring columns so fractional widths leave no seams.
            ui.Fill(x + i * columnWidth, top, columnWidth + 0.05f, y + h - top, Track.HillTint(rail, track.GradeAt(S(i))) * 0.95f);
        }
        ui.Fill(x, y + h, w, 0.6f, UiColors.Line);

        foreach (var (p, color, highlight) in markers ?? [])
        {
            var mX = x + track.Wrap(p) / track.Length * w;
            var mY = Y(track.ElevationAt(p) * hillFactor);
            if (highlight)
            {
                ui.Fill(mX - 0.4f, y, 0.8f, h, Color.White * 0.45f);
                ui.Circle(mX, mY, 3.4f, Color.White);
                ui.Circle(mX, mY, 2.4f, color);
            }
            else ui.Circle(mX, mY, 1.9f, color);
        }
    }
}

/// <summary>One rider marker on the elevation profile: track distance,
/// color, and whether it is the player's (emphasized).</summary>
public readonly record struct ProfileMarker(float S, Color Color, bool Highlight);

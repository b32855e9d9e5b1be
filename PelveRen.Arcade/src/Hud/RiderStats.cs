using PelveRen.Arcade.Engine;
using PelveRen.Core;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace PelveRen.Arcade.Hud;

/// <summary>Watts, cadence, average, 3 s and max — drawn as plain pixels. Returns the height used.</summary>
public static class RiderStats
{
    /// <summary>
    /// Rows sit at y, y+10 (big digits), y+35 and y+44, so the block always uses 53 pixels, which
    /// is the value returned.
    /// </summary>
    public static int Draw(Canvas c, int x, int y, int width, double watts, PowerTracker tracker,
        double? cadence, string? rightLabel = null)
    {
        c.Text("WATTS", x, y, Palette.TextDim);
        // The label's right edge stops 3 px short of the pause button, so it never runs under it.
        if (rightLabel != null) c.TextRight(rightLabel, Math.Min(x + width, ScreenControls.PauseButton.X - 3), y, Palette.Text);
        // Drawn at size 3 and 8 px in from the right edge, leaving room for the small "W" beside
        // it.
        c.TextRight($"{(int)Math.Round(watts)}", x + width - 8, y + 10, Palette.Accent, 3);
        c.Text("W", x + width - 5, y + 24, Palette.TextDim);
        c.Text($"AVG {tracker.Average:0}", x, y + 35, Palette.TextBright);
        c.TextRight($"3S {tracker.ShortAverage:0}", x + width, y + 35, Palette.Text);
        c.Text($"MAX {tracker.Max}", x, y + 44, Palette.Text);
        c.TextRight($"RPM {(cadence.HasValue ? $"{cadence.Value:0}" : "-")}", x + width, y + 44, Palette.Text);
        return 53;
    }
}

/// <summary>A scrolling power strip: height = watts, colour = how that watt compares with <em>your</em>
/// average. Below 80% reads cool, 80–105% smiles, 105–125% is hot, more is blazing.</summary>
public static class PowerGraph
{
    public static void Draw(Canvas c, Rectangle r, IReadOnlyList<float> history, double average,
        (double low, double high)? band = null, bool compress = false)
    {
        c.Fill(r.X, r.Y, r.Width, r.Height, new Color(8, 8, 18));
        c.Rect(r.X, r.Y, r.Width, r.Height, Palette.PanelBorder);
        var inner = r.Width - 2;
        var innerH = r.Height - 2;
        var data = Columns(history, inner, compress);
        // Scale is the peak (or band top) plus 15%, rounded up to the next 100 and never below
        // 300. A 410 W peak gives 471.5, so 500. Empty data counts as 0, giving 300.
        var scale = Math.Max(300, Math.Ceiling(Math.Max(data.DefaultIfEmpty(0f).Max(),
            band.HasValue ? band.Value.high : 0) * 1.15 / 100) * 100);
        // Clamping pins off-scale watts to the top or bottom row instead of drawing outside the
        // frame.
        int Y(double w) => r.Bottom - 2 - (int)Math.Round(Math.Clamp(w / scale, 0, 1) * (innerH - 1));

        if (band is var (low, high))
        {
            // Higher watts map to a smaller y, so the band's top row comes from its high end.
            var lo = Y(high);
            var hi = Y(low);
            c.Fill(r.X + 1, lo, inner, Math.Max(1, hi - lo + 1), Palette.Cool * 0.18f);
        }
        // Bars are right-aligned, so the newest value touches the right edge and a short history
        // leaves the left side empty.
        var left = r.X + 1 + inner - data.Count;
        for (var i = 0; i < data.Count; i++)
        {
            var y = Y(data[i]);
            c.Fill(left + i, y, 1, r.Bottom - 1 - y, ZoneColor(data[i], average));
        }
        if (average > 0)
        {
            var ay = Y(average);
            for (var x = r.X + 1; x < r.Right - 1; x += 4) c.Fill(x, ay, 2, 1, Color.White);
        }
        c.Text(scale.ToString("0"), r.X + 2, r.Y + 2, Palette.TextDim);
    }

    /// <summary>The same strip on the smooth UI canvas: the whole history, averaged into columns about two
    /// device pixels wide.</summary>
    public static void DrawUi(UiCanvas ui, float x, float y, float w, float h, IReadOnlyList<float> history,
        double average, (double low, double high)? band = null)
    {
        // About two device pixels per column, with the scale capped at 3, and never fewer than 2
        // columns.
        var columns = Math.Max(2, (int)(w * Math.Min(ui.Scale, 3f) / 2f));
        var data = Columns(history, columns, true);
        // An empty history draws nothing here, not even a background.
        if (data.Count == 0) return;
        var scale = Math.Max(300, Math.Ceiling(Math.Max(data.Max(),
            band.HasValue ? band.Value.high : 0) * 1.15 / 100) * 100);
        float Y(double watts) => y + h - (float)(Math.Clamp(watts / scale, 0, 1) * h);

        if (band is var (low, high)) ui.Fill(x, Y(high), w, Y(low) - Y(high), UiColors.Live * 0.15f);
        var step = w / data.Count;
        for (var i = 0; i < data.Count; i++)
        {
            var top = Y(data[i]);
            // The extra 0.05 overlaps neighbouring bars so no seams show between them.
            ui.Fill(x + i * step, top, step + 0.05f, y + h - top, ZoneColor(data[i], average) * 0.9f);
        }
        if (average > 0)
        {
            for (var lx = x; lx < x + w; lx += 4) ui.Fill(lx, Y(average), 2, 0.6f, Color.White * 0.8f);
        }
        ui.Text($"{scale:0} W", x + 2, y + 1, 5.5f, UiColors.TextDim, UiWeight.SemiBold, UiAlign.Left);
    }

    /// <summary>One value per column of the strip. <c>compress</c> keeps the whole series by averaging it
    /// into <c>width</c> columns; otherwise only the newest <c>width</c> values are drawn.</summary>
    private static List<float> Columns(IReadOnlyList<float> history, int width, bool compress)
    {
        // Without compress, only the newest width values are kept. An empty history gives an empty
        // list either way.
        if (!compress || history.Count == 0) return [.. history.Skip(Math.Max(0, history.Count - width))];
        var output = new List<float>(width);
        for (var i = 0; i < width; i++)
        {
            // Buckets split the series evenly. With 10 values and 4 columns they are [0,2), [2,5),
            // [5,7) and [7,10).
            var first = Math.Min(i * history.Count / width, history.Count - 1);
            // When there are fewer values than columns, each bucket still holds at least one
            // value, so the division never divides by zero and values repeat.
            var last = Math.Max(first + 1, (i + 1) * history.Count / width);
            var sum = 0f;
            for (var j = first; j < last; j++) sum += history[j];
            output.Add(sum / (last - first));
        }
        return output;
    }

    private static Color ZoneColor(double watts, double average)
    {
        // With no average, every bar gets one colour.
        if (average <= 0) return Palette.Good;
        var ratio = watts / average;
        return ratio switch
        {
            < 0.8 => new Color(70, 120, 230),
            < 1.05 => new Color(70, 200, 100),
            < 1.25 => new Color(240, 200, 60),
            _ => new Color(240, 80, 70),
        };
    }
}

/// <summary>Smoothed watts for a power readout: the shown value eases toward the latest reading, which
/// soaks up sample spikes. State is keyed on the rider object itself, so one display can follow
/// several riders.</summary>
public sealed class ShownWatts
{
    /// <summary>
    /// Each second closes 2.5 times the gap, so after 0.4 s the shown value equals the reading.
    /// From 200 toward 300, 0.1 s later it shows 225.
    /// </summary>
    const double Ease = 2.5;

    /// <summary>A rider not seen for longer than this many seconds starts again from the raw reading.</summary>
    const double Forget = 1.5;

    /// <summary>
    /// Keys compare by reference, so two rider objects that are equal still get separate state.
    /// Entries are never removed.
    /// </summary>
    readonly Dictionary<object, (double Value, double At)> _shown = new(ReferenceEqualityComparer.Instance);

    public int Of(object rider, double watts, double now)
    {
        // A NaN or infinite reading counts as 0.
        if (!double.IsFinite(watts)) watts = 0;
        var value = _shown.TryGetValue(rider, out var old) && now - old.At < Forget
            ? old.Value + (watts - old.Value) * Math.Min(1, (now - old.At) * Ease)
            : watts;
        _shown[rider] = (value, now);
        // The value can lag below zero, so it is clamped before rounding.
        return (int)Math.Round(Math.Max(0, value));
    }
}

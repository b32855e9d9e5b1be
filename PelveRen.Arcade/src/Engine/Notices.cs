using Microsoft.Xna.Framework;

namespace PelveRen.Arcade.Engine;

/// <summary>Short messages to the player (a device connected, a goal met), shown a few seconds
/// each at the right edge, three at most at once; more wait their turn.</summary>
public sealed class Notices
{
    private const double Seconds = 5;
    private const int AtOnce = 3;
    /// <summary>Show may be called from any thread; Draw takes them on the game's.</summary>
    private readonly Queue<(string Title, string Text)> _waiting = new();
    private readonly List<(string Title, string Text, double Start)> _shown = [];

    public void Show(string title, string text)
    {
        lock (_waiting) _waiting.Enqueue((title, text));
    }

    public void Draw(UiCanvas ui, double time)
    {
        _shown.RemoveAll(n => time - n.Start > Seconds);
        lock (_waiting)
            while (_shown.Count < AtOnce && _waiting.TryDequeue(out var next))
                _shown.Add((next.Title, next.Text, time));
        const float w = 180, h = 34, x = ArcadeContext.Width - w - 10;
        var y = 40f;
        foreach (var (title, text, start) in _shown)
        {
            var age = time - start;
            // In and out at 4 per second, so a quarter second of fade at each end.
            var alpha = (float)Math.Clamp(Math.Min(age * 4, (Seconds - age) * 4), 0, 1);
            var left = x + (1 - alpha) * 30;
            ui.Round(left, y, w, h, 8, UiColors.GlassLight * alpha);
            ui.Fill(left, y + 6, 2.5f, h - 12, UiColors.Accent * alpha);
            ui.Text(ui.Fit(title, w - 20, 6, UiWeight.Bold), left + 10, y + 5, 6, UiColors.Accent * alpha, UiWeight.Bold);
            ui.Paragraph(text, left + 10, y + 14, w - 20, 6.5f, UiColors.Text * alpha, UiWeight.SemiBold, 2);
            y += h + 5;
        }
    }
}

/*
 * Turns pointer presses on two square buttons at the ends of a rectangle into watt changes, and
 * draws them on either of two canvases. Step runs once per frame and remembers which button is
 * held and for how long. Both draw methods read that state to highlight the held button.
 */
using Microsoft.Xna.Framework;

namespace PelveRen.Arcade.Engine;

/// <summary>
/// The touch stand-in for ↑↓: two small buttons that change DEMO watts in one-watt steps, or
/// faster while one is held.
/// </summary>
public sealed class DemoWattsControl
{
    /// <summary>
    /// In seconds, a held button first repeats at 0.35 + 0.08 = 0.43 s, then every 0.08 s.
    /// </summary>
    private const float RepeatDelay = 0.35f, RepeatInterval = 0.08f;
    private float _held;
    private int _direction;

    public DemoWattsControl(Rectangle area) => Area = area;

    public Rectangle Area { get; }

    /// <summary>
    /// Each button is a square the area's height plus 4 wide, flush with the left or right end, and
    /// the label sits between them.
    /// </summary>
    private Rectangle Minus => new(Area.X, Area.Y, Area.Height + 4, Area.Height);
    private Rectangle Plus => new(Area.Right - Area.Height - 4, Area.Y, Area.Height + 4, Area.Height);

    /// <summary>True when a point counts for the buttons (a little slack so they are easy to hit).</summary>
    public bool Contains(Vector2 point)
    {
        var a = Area;
        a.Inflate(4, 4);
        return a.Contains(point.ToPoint());
    }

    /// <summary>One pointer update: the watts to add this frame (0 if nothing is pressed).</summary>
    public int Step(InputState input, float dt)
    {
        var pressed = 0;
        if (input.PointerDown)
        {
            var p = input.Pointer.ToPoint();
            var minusHit = Minus; minusHit.Inflate(4, 4);
            var plusHit = Plus; plusHit.Inflate(4, 4);
            pressed = minusHit.Contains(p) ? -1 : plusHit.Contains(p) ? 1 : 0;
        }
        // A release, a first press or a switch to the other button restarts the hold timer and
        // returns its step at once, so a tap moves exactly one watt.
        if (pressed == 0 || pressed != _direction)
        {
            _direction = pressed;
            _held = 0f;
            return pressed;
        }
        var before = _held;
        _held += dt;
        if (_held < RepeatDelay)
            return 0;
        // Counts whole intervals past the delay before and after this frame and steps only when
        // the count changed. For example, going from 0.42 to 0.44 gives 0.09/0.08 = 1 against
        // 0.07/0.08 = 0, so one step. A frame spanning several intervals still gives one step.
        return (int)((_held - RepeatDelay) / RepeatInterval) == (int)(System.Math.Max(0f, before - RepeatDelay) / RepeatInterval)
            ? 0
            : pressed;
    }

    public void Draw(Canvas c, int watts, bool touch, string keysHint = "↑↓")
    {
        var minus = Minus;
        var plus = Plus;
        foreach (var (r, sign) in new[] { (minus, -1), (plus, 1) })
        {
            var active = _direction == sign;
            c.Fill(r.X, r.Y, r.Width, r.Height, active ? Palette.Pink * 0.6f : Color.Black * 0.45f);
            c.Rect(r.X, r.Y, r.Width, r.Height, Palette.Pink);
            var mid = r.Center;
            c.Fill(mid.X - 3, mid.Y, 7, 1, Color.White);
            if (sign > 0)
                c.Fill(mid.X, mid.Y - 3, 1, 7, Color.White);
        }
        var label = touch ? $"DEMO {watts} W" : $"DEMO {watts} W {keysHint}";
        c.TextCentered(label, Area.Center.X, Area.Y + (Area.Height - 7) / 2, Palette.Pink);
    }

    public void DrawUi(UiCanvas ui, int watts, bool touch, string keysHint = "↑↓", string? label = null)
    {
        var area = Area;
        ui.Round(area.X, area.Y, area.Width, area.Height, area.Height / 2f, UiColors.Glass);
        foreach (var (r, sign) in new[] { (Minus, -1), (Plus, 1) })
        {
            var active = _direction == sign;
            var radius = r.Height / 2f - 1f;
            ui.Circle(r.Center.X, r.Center.Y, radius, active ? UiColors.Accent : Color.White * 0.16f);
            ui.Fill(r.Center.X - 3f, r.Center.Y - 0.5f, 6f, 1.2f, Color.White);
            if (sign > 0)
                ui.Fill(r.Center.X - 0.6f, r.Center.Y - 3f, 1.2f, 6f, Color.White);
        }
        // A given label replaces the watts text, and the key hint is added only when not on touch.
        var name = (label ?? $"DEMO {watts} W") + (touch ? "" : $"  {keysHint}");
        ui.Text(name, area.Center.X, area.Y + (area.Height - 7.5f) / 2f - 0.5f, 7.5f, UiColors.Gold, UiWeight.Bold, UiAlign.Center);
    }
}

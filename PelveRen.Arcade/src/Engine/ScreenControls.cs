using Microsoft.Xna.Framework;

namespace PelveRen.Arcade.Engine;

/// <summary>The screen buttons and the touch steering buttons shared by the games.</summary>
public static class ScreenControls
{
    public const int GearColumn = 29;
    private const int ButtonW = 56;
    private const int ButtonH = 44;
    private const int ButtonMargin = 3;

    /// <summary>The pause button, top right.</summary>
    public static readonly Rectangle PauseButton = new(460, 0, 20, 15);
    /// <summary>The speaker (mute) button, to the left of the pause button.</summary>
    public static readonly Rectangle SpeakerButton = new(439, 0, 20, 15);
    /// <summary>Gear up (▲).</summary>
    public static readonly Rectangle GearUpButton = new(191, 206, 24, 26);
    /// <summary>Gear down (▼), below gear up in the same column.</summary>
    public static readonly Rectangle GearDownButton = new(GearUpButton.X, 234, 24, 26);
    /// <summary>The steering switch; taps just outside it count too.</summary>
    public static readonly Rectangle SteerSwitch = new(10, 188, 98, 14);

    public static bool PauseTapped(InputState input)
        => input.PointerPressed && PauseButton.Contains(input.Pointer.ToPoint());

    public static bool SpeakerTapped(InputState input)
        => input.PointerPressed && SpeakerButton.Contains(input.Pointer.ToPoint());

    /// <summary>True when the pointer is on neither the pause nor the speaker button.</summary>
    private static bool OnPlayfield(InputState input)
        => !PauseButton.Contains(input.Pointer.ToPoint())
        && !SpeakerButton.Contains(input.Pointer.ToPoint());

    /// <returns>+1 to shift up, -1 to shift down, 0 for no tap.</returns>
    public static int GearTapped(InputState input)
    {
        if (!input.PointerPressed) return 0;
        var p = input.Pointer.ToPoint();
        // The two buttons leave a 2-pixel gap, rows 232 and 233, where a tap returns 0.
        return GearUpButton.Contains(p) ? 1 : GearDownButton.Contains(p) ? -1 : 0;
    }

    public static bool SteerSwitchTapped(InputState input)
    {
        if (!input.PointerPressed) return false;
        // Rectangle is a struct, so only the copy grows. The 98×14 switch becomes 102×20, starting
        // at (8, 185).
        var hit = SteerSwitch; hit.Inflate(2, 3);
        return hit.Contains(input.Pointer.ToPoint());
    }

    /// <returns>(left, right), the touch steering buttons at the bottom corners of the playfield.</returns>
    public static (Rectangle Left, Rectangle Right) SteerButtons(Rectangle field)
    {
        // Each button is 56×44, inset 3 pixels from its bottom corner. For a field of (0, 0, 480,
        // 270) the buttons sit at (3, 223) and (421, 223).
        var left = new Rectangle(field.X + ButtonMargin, field.Bottom - ButtonH - ButtonMargin, ButtonW, ButtonH);
        var right = new Rectangle(field.Right - ButtonW - ButtonMargin, field.Bottom - ButtonH - ButtonMargin, ButtonW, ButtonH);
        return (left, right);
    }

    /// <returns>-1 while the left button is held, 1 while the right one is, otherwise 0.</returns>
    public static float ButtonSteer(InputState input, Rectangle field)
    {
        // Steering follows a held pointer, unlike the tapped checks, which fire only on the press.
        if (!input.PointerDown) return 0f;
        var (left, right) = SteerButtons(field);
        var p = input.Pointer.ToPoint();
        // The hit areas reach 8 pixels sideways and 3 vertically past the drawn buttons. Left is
        // tested first.
        left.Inflate(8, 3); right.Inflate(8, 3);
        return left.Contains(p) ? -1f : right.Contains(p) ? 1f : 0f;
    }

    public static void DrawSteerButtons(Canvas c, Rectangle field, float steer)
    {
        var (left, right) = SteerButtons(field);
        // A button lights only past ±0.2, so small steering values do not highlight it.
        DrawButton(c, left, -1, steer < -0.2f);
        DrawButton(c, right, 1, steer > 0.2f);
    }

    // Labelled with an arrow drawn from pixels.
    private static void DrawButton(Canvas c, Rectangle r, int direction, bool active)
    {
        c.Fill(r.X, r.Y, r.Width, r.Height, active ? Palette.Accent * 0.55f : Color.Black * 0.35f);
        c.Rect(r.X, r.Y, r.Width, r.Height, active ? Palette.Accent : Color.White * 0.45f);
        const int rows = 8;
        int cx = r.Center.X, cy = r.Center.Y;
        for (int i = -rows; i <= rows; i++)
        {
            // Row width runs from 1 at the tips (i = ±8) to 13 in the middle: 8 * 3 / 2 + 1.
            int width = (rows - Math.Abs(i)) * 3 / 2 + 1;
            // The flat edge is at cx + 6 for left and cx - 6 for right, so the triangle widens
            // away from it and points the other way.
            int x = direction < 0 ? cx + 6 - width : cx - 6;
            c.Fill(x, cy + i, width, 1, active ? Color.White : Color.White * 0.75f);
        }
    }

    /// <summary>A press on the playfield, outside the pause and speaker buttons and <paramref name="except"/>.</summary>
    public static bool ActionPressed(InputState input, DemoWattsControl? except = null)
        => input.PointerPressed && OnPlayfield(input) && !(except?.Contains(input.Pointer) ?? false);

    /// <remarks>As <see cref="ActionPressed"/>, for as long as the pointer is down.</remarks>
    public static bool ActionHeld(InputState input, DemoWattsControl? except = null)
        => input.PointerDown && OnPlayfield(input) && !(except?.Contains(input.Pointer) ?? false);

    public static string DemoHint(ArcadeContext ctx)
        => ctx.TouchFirst ? "NO TRAINER: - + SETS THE WATTS" : "↑↓ = WATTS  (NO TRAINER)";

    /// <summary>
    /// Spans from 5 pixels right of the panel edge to 5 pixels short of x = 480, 14 pixels high at
    /// y = 234.
    /// </summary>
    public static DemoWattsControl PanelDemoControl(int panelX)
        => new(new(panelX + 5, 234, ArcadeContext.Width - panelX - 10, 14));

    public static string PauseHint(ArcadeContext ctx)
        => ctx.TouchFirst ? "PAUSE: II OR ON/OFF" : "ON/OFF / ESC = PAUSE";

    public static void DrawPauseButton(Canvas c)
    {
        c.Fill(PauseButton.X, PauseButton.Y, PauseButton.Width, PauseButton.Height, Palette.Highlight);
        // The two 2×7 white bars of the pause symbol, 2 pixels apart.
        c.Fill(PauseButton.X + 4, PauseButton.Y + 3, 2, 7, Color.White);
        c.Fill(PauseButton.X + 8, PauseButton.Y + 3, 2, 7, Color.White);
    }

    /// <param name="leftRight">Shows ← → instead of ↑↓.</param>
    public static string DemoText(int watts, bool leftRight = false) =>
        $"DEMO {watts} W {(leftRight ? "← →" : "↑↓")}";
}

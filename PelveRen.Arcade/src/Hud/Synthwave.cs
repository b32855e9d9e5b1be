using PelveRen.Arcade.Engine;
using Microsoft.Xna.Framework;

namespace PelveRen.Arcade.Hud;

/// <summary>The race screens' backdrop: a sunset sky and a striped sun above a horizon, below which
/// glowing ground lines scroll toward the viewer between perspective lines fanning out to the bottom edge.</summary>
public static class Synthwave
{
    static readonly Color[] Sky =
    [
        new(20, 6, 45), new(40, 10, 70), new(70, 18, 95), new(110, 26, 110), new(160, 40, 115),
        new(205, 70, 110), new(235, 110, 95), new(250, 160, 80),
    ];

    /// <param name="time">Elapsed seconds; it scrolls the ground lines.</param>
    /// <param name="horizon">Where the ground begins — a track's own horizon keeps track and backdrop one line.</param>
    public static void DrawBackdrop(Canvas c, double time, int horizon = 150)
    {
        // Integer division. Each band is drawn one row taller so neighbouring bands overlap
        // without a gap.
        var band = horizon / Sky.Length;
        for (var i = 0; i < Sky.Length; i++) c.Fill(0, i * band, Ui.W, band + 1, Sky[i]);

        var cx = 240;
        // Sun radius 48, since sqrt(2304) = 48.
        for (var i = -48; i < 0; i++)                                           // striped sun above the horizon
        {
            var y = horizon + i;
            var below = -i;
            // Within 24 rows of the horizon, rows 6–7, 12–14 and 18–21 are skipped, so the gaps
            // widen upward. From 24 up the sun is solid.
            if (below >= 24 || below % 6 >= below / 6 + 1)
            {
                var r = (int)Math.Sqrt(2304 - i * i);
                // k runs from 0 at the top (yellow) toward 1 at the horizon (pink).
                var k = (i + 48) / 48f;
                c.Fill(cx - r, y, r * 2, 1, Color.Lerp(new Color(255, 230, 90), new Color(255, 60, 150), k));
            }
        }
        c.Fill(0, horizon, Ui.W, Ui.H - horizon, new Color(18, 6, 36));         // the ground

        var glow = new Color(255, 60, 200);
        // Scroll repeats every 1/0.6 ≈ 1.67 s. A full cycle moves each line one slot, so the loop
        // is seamless.
        var scroll = (time * 0.6) % 1;
        for (var n = 0; n < 14; n++)                                            // ground lines: closer ones wider apart
        {
            var row = n + 1 - scroll;
            // With horizon 150, row 5 lands at 150 + 44 − 14 = 180, while row 1 at 356 falls off
            // screen.
            var y = horizon + (int)(220 / row) - 14;
            if (y > horizon && y < Ui.H)
                c.Fill(0, y, Ui.W, 1, glow * (float)Math.Clamp((y - horizon) / 60.0, 0.25, 1));
        }
        for (var i = -12; i <= 12; i++)                                         // perspective lines fanning in
            c.Line(new Vector2(cx + i * 12, horizon), new Vector2(cx + i * 90, Ui.H), glow * 0.7f);
        // Drawn last so the horizon line stays on top of the sun and the grid.
        c.Fill(0, horizon, Ui.W, 1, new Color(255, 120, 220));
    }
}

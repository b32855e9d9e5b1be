/*
 * Animates the shared menu backdrop. Update advances the riders at a fixed speed and turns their
 * cranks, moves the camera orbit, and repaints the scoreboard at most every 0.2 s. Draw hands the
 * riders' current state to the renderer.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using PelveRen.Arcade.Engine;

namespace PelveRen.Arcade.Games.Velodrome;

/// <summary>
/// The track, alive while the menus are open: two riders orbiting the banking and a scoreboard.
/// Built once and shared.
/// </summary>
public sealed class VelodromeWorld
{
    /// <summary>
    /// Built by the first Get call with the device it is given; later calls reuse it.
    /// </summary>
    private static VelodromeWorld? _shared;

    private readonly TrackRenderer _renderer;
    private readonly TrackRider[] _riders =
    {
        new("A", new Color(230, 50, 50), false, 0),
        new("B", new Color(60, 110, 255), false, 125),
    };
    private float _screenTimer;
    /// <summary>
    /// Set to -1 so the first update, even at time 0, runs.
    /// </summary>
    private double _lastUpdate = -1;

    private VelodromeWorld(GraphicsDevice device) => _renderer = new(device);

    public static VelodromeWorld Get(GraphicsDevice device) => _shared ??= new(device);

    public void Update(double time, float dt)
    {
        if (time == _lastUpdate) return;
        _lastUpdate = time;
        foreach (var rider in _riders)
        {
            // nothing but making the menu look alive; no one is keeping these figures
            rider.Speed = 14.5;
            rider.Distance += rider.Speed * dt;
            // The crank angle is wrapped into 0..2π so it never grows without bound.
            rider.Crank = (rider.Crank + 11.938052f * dt) % MathHelper.TwoPi;
        }
        _renderer.Orbit(dt);

        _screenTimer -= dt;
        if (_screenTimer > 0) return;
        // _screenTimer starts at 0, so the first update paints the scoreboard at once.
        _screenTimer = 0.2f;

        _renderer.DrawScreen(_riders, _riders[0], ui =>
        {
            const float w = 480;
            ui.Fill(0, 206, w, 64, new Color(8, 10, 18) * 0.86f);
            ui.Fill(0, 206, 7, 64, UiColors.Accent);
            ui.Text("FITRACE VELODROME", 18, 211, 15, Color.White, UiWeight.Bold, UiAlign.Left);
            ui.Text("250 M  ·  PURSUIT  ·  TIME TRIAL  ·  TEAM PURSUIT  ·  SCRATCH  ·  ELIMINATION",
                18, 236, 10, UiColors.TextDim, UiWeight.SemiBold, UiAlign.Left);
            ui.Text(DateTime.Now.ToString("HH:mm"), w - 12, 207, 26, UiColors.Gold, UiWeight.Bold, UiAlign.Right);
        });
    }

    public void Draw(Rectangle area) => _renderer.Draw(area, _riders);
}

using PelveRen.Arcade.Games.OpenRoad;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace PelveRen.Arcade.Engine;

/// <summary>
/// The moving scene behind the menus: an open road through the countryside with a few riders on
/// it, the camera following one of them, drawn at the window's own resolution. One for the app,
/// made on first use; <see cref="Sleep"/> lets its scenery go while a game draws its own world.
/// </summary>
public sealed class MenuWorld
{
    private const int Seed = 2024;
    private const float RoadLength = 60_000;
    private static MenuWorld? _current;
    private readonly GraphicsDevice _device;
    private readonly RideRenderer _renderer;
    private readonly Route _route;
    private RideRace _race;
    private double _time;

    private MenuWorld(GraphicsDevice device)
    {
        _device = device;
        _route = Route.Generate(Seed, TerrainKind.Rolling, RoadLength);
        _race = NewRace();
        _renderer = new RideRenderer(device);
        _renderer.SetRoute(_route, RideThemes.For(Seed), null);
        _renderer.Prepare(_race.Riders);
        _renderer.Follow(_race.Player, 0, true);
    }

    /// <summary>The riders: the one the camera follows at an easy pace, and a few robots round them.</summary>
    private RideRace NewRace()
    {
        var settings = new RideSettings { Terrain = TerrainKind.Rolling, Goal = RideGoal.Distance, Distance = (int)(RoadLength / 1000), Robots = 5 };
        return new RideRace(_route, settings, settings.RobotTargets(new Random(Seed)), Seed);
    }

    public static MenuWorld Get(GraphicsDevice device)
    {
        if (_current is not { } world || world._device != device)
            _current = world = new MenuWorld(device);
        return world;
    }

    /// <summary>Lets the scenery go; it is built again when a menu next draws the world.</summary>
    public static void Sleep() => _current?._renderer.Sleep();

    public void Update(double time, float dt)
    {
        _time += dt;
        _race.Step(dt, 170, 0, autoLane: true);
        // Near the end of the road the ride starts again from the line.
        if (_race.Player.S > RoadLength - 2000)
        {
            _race = NewRace();
            _renderer.Prepare(_race.Riders);
            _renderer.Follow(_race.Player, dt, true);
            return;
        }
        _renderer.Follow(_race.Player, dt);
    }

    public void Draw(Rectangle area) => _renderer.Draw(area, _race.Riders, (float)_time);
}

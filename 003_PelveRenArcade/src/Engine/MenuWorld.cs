using PelveRen.Arcade.Hud;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace PelveRen.Arcade.Engine;

/// <summary>
/// The moving scene behind the menus: the sunset and the ground running toward the viewer, drawn
/// at the window's own resolution. One for the app, made on first use; <see cref="Sleep"/> lets
/// it go while a game draws its own world.
/// </summary>
public sealed class MenuWorld
{
    private static MenuWorld? _current;
    private readonly SpriteBatch _batch;
    private readonly Canvas _canvas;
    private double _time;

    private MenuWorld(GraphicsDevice device)
    {
        _batch = new SpriteBatch(device);
        var pixel = new Texture2D(device, 1, 1);
        pixel.SetData(new[] { Color.White });
        _canvas = new Canvas(_batch, pixel, new PixelFont(device));
    }

    public static MenuWorld Get(GraphicsDevice device)
    {
        if (_current is not { } world || world._batch.GraphicsDevice != device)
            _current = world = new MenuWorld(device);
        return world;
    }

    /// <summary>Lets the scene go; the next menu makes it again.</summary>
    public static void Sleep()
    {
        _current?._batch.Dispose();
        _current = null;
    }

    public void Update(double time, float dt) => _time += dt;

    public void Draw(Rectangle area)
    {
        // The games' 480x270 scene, stretched over the area.
        var scale = Matrix.CreateScale(area.Width / 480f, area.Height / 270f, 1) * Matrix.CreateTranslation(area.X, area.Y, 0);
        _batch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.LinearClamp, transformMatrix: scale);
        Synthwave.DrawBackdrop(_canvas, _time, 160);
        _batch.End();
    }
}

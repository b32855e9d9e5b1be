using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace PelveRen.Arcade.Engine;

/// <summary>Sprites drawn as text: a row of characters a pixel row, each character a colour from
/// the palette given. A character the palette lacks (a space, a dot) is transparent.</summary>
public static class PixelArt
{
    public static Texture2D Create(GraphicsDevice device, string[] rows, IReadOnlyDictionary<char, Color> palette) =>
        CreateLarge(device, rows, palette, 1);

    /// <summary>The same, each pixel a <paramref name="scale"/> by <paramref name="scale"/> block,
    /// for sprites that are drawn big and filtered.</summary>
    public static Texture2D CreateLarge(GraphicsDevice device, string[] rows, IReadOnlyDictionary<char, Color> palette, int scale)
    {
        var h = rows.Length;
        var w = rows.Length == 0 ? 0 : rows.Max(r => r.Length);
        // A texture can't be empty, so an empty sprite is one clear pixel.
        var width = Math.Max(1, w * scale);
        var height = Math.Max(1, h * scale);
        var pixels = new Color[width * height];
        for (var y = 0; y < h; y++)
            for (var x = 0; x < rows[y].Length; x++)
            {
                if (!palette.TryGetValue(rows[y][x], out var colour)) continue;
                for (var dy = 0; dy < scale; dy++)
                    for (var dx = 0; dx < scale; dx++)
                        pixels[(y * scale + dy) * width + x * scale + dx] = colour;
            }
        var texture = new Texture2D(device, width, height);
        texture.SetData(pixels);
        return texture;
    }
}

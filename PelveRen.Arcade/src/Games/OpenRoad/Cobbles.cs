using System;
using System.Linq;

namespace PelveRen.Arcade.Games.OpenRoad;

public static class Cobbles
{
    public const float Tile = 1.25f;
    private const int Size = 256;
    private const int Rows = 8;
    private const int RowHeight = Size / Rows;

    /// <summary>The whole surface is ONE mipmapped 256px texture. Stones lie in eight rows,
    /// each row with its own stone widths and tones, separated by darker joints. The mip levels
    /// are averaged by hand, so a distant tile still reads as stone.</summary>
    public static Microsoft.Xna.Framework.Graphics.Texture2D Texture(Microsoft.Xna.Framework.Graphics.GraphicsDevice device)
    {
        // The fixed seed gives the same texture on every launch. The same generator also supplies
        // per-pixel grain in Pixels, so changing the order of any draw there changes every stone.
        var pixels = Pixels(new Random(17));
        var texture = new Microsoft.Xna.Framework.Graphics.Texture2D(device, Size, Size, mipmap: true, Microsoft.Xna.Framework.Graphics.SurfaceFormat.Color);
        var size = Size;
        for (int level = 0; level < texture.LevelCount; level++)
        {
            // Level 0 is 256 x 256 = 65,536 pixels. Each following level has a quarter as many,
            // down to 1 x 1, which makes nine levels.
            texture.SetData(level, null, pixels, 0, size * size);
            // A 1 x 1 level cannot be halved again.
            if (size == 1) break;
            pixels = Half(pixels, size);
            size /= 2;
        }
        return texture;
    }

    /// <summary>Each row splits into stones of jittered width (28-44 px, scaled so they fill the
    /// row exactly) and is shifted by its own random amount, so joints never line up between
    /// rows. Corners are rounded, stones darken towards their joints, and every pixel gets a
    /// little grain.</summary>
    private static Microsoft.Xna.Framework.Color[] Pixels(Random rng)
    {
        var boundaries = new float[Rows][]; // stone boundaries along each row, in pixels
        var shifts = new float[Rows];       // random shift per row
        var stones = new Microsoft.Xna.Framework.Color[Rows][];
        var palette = new[] { new Microsoft.Xna.Framework.Color(150, 146, 140), new Microsoft.Xna.Framework.Color(128, 126, 124),
                              new Microsoft.Xna.Framework.Color(160, 150, 136), new Microsoft.Xna.Framework.Color(118, 114, 112),
                              new Microsoft.Xna.Framework.Color(140, 134, 128), new Microsoft.Xna.Framework.Color(170, 164, 156) };
        for (int Y = 0; Y < Rows; Y++)
        {
            var sizes = new System.Collections.Generic.List<float>();
            float acc = 0;
            // Stones are added until the row reaches at least 236 px, so acc lands between 236 and
            // just under 280. The scale then falls between about 0.914 and 1.085. For example, acc
            // = 250 gives 1.024.
            while (acc < 236) { float s = 28 + (float)rng.NextDouble() * 16; sizes.Add(s); acc += s; }
            float scale = Size / acc; // a whole number of jittered stones across the texture
            boundaries[Y] = new float[sizes.Count + 1];
            for (int i = 0; i < sizes.Count; i++) boundaries[Y][i + 1] = boundaries[Y][i] + sizes[i] * scale;
            // The shift is wrapped with % Size below, so every row still tiles seamlessly across
            // the texture edge.
            shifts[Y] = (float)rng.NextDouble() * Size;
            stones[Y] = System.Linq.Enumerable.Select(sizes, _ =>
            {
                var s = palette[rng.Next(palette.Length)];
                float g = 0.85f + (float)rng.NextDouble() * 0.25f;
                return new Microsoft.Xna.Framework.Color((int)(s.R * g), (int)(s.G * g), (int)(s.B * g));
            }).ToArray();
        }
        var joint = new Microsoft.Xna.Framework.Color(92, 86, 76);
        var pixels = new Microsoft.Xna.Framework.Color[Size * Size];
        for (int Y = 0; Y < Size; Y++)
        {
            int row = Y / RowHeight;
            float across = Y - row * RowHeight + 0.5f;
            for (int X = 0; X < Size; X++)
            {
                float along = (X + 0.5f + shifts[row]) % Size;
                // This finds the first boundary past `along`. If float rounding leaves the last
                // boundary just under 256, FindIndex returns -1, and the guard below falls back to
                // the last stone.
                int index = Array.FindIndex(boundaries[row], 1, e => e > along) - 1;
                if (index < 0) index = boundaries[row].Length - 2;
                float t = along - boundaries[row][index], width = boundaries[row][index + 1] - boundaries[row][index];
                // Subtracting 2.2 from the distance to the nearest edge makes each joint about 4.4
                // px wide, shared between neighbours.
                float onAcross = MathF.Min(t, width - t) - 2.2f, onRow = MathF.Min(across, RowHeight - across) - 2.2f;
                // Within 7 px of both edges, the distance to a radius-7 circle rounds the corner.
                // Zero or below means joint.
                float inStone = onAcross < 7 && onRow < 7 ? 7 - Microsoft.Xna.Framework.Vector2.Distance(new(onAcross, onRow), new(7)) : MathF.Min(onAcross, onRow);
                float variation = 0.94f + (float)rng.NextDouble() * 0.12f; // per-pixel grain
                Microsoft.Xna.Framework.Color color;
                if (inStone <= 0) color = Scale(joint, variation);
                else
                {
                    // Depth saturates 9 px inside the stone. Shade runs from 0.72 to 1.05, plus a
                    // tilt of up to ±0.05 that is lighter towards the row's top and the stone's
                    // left.
                    float depth = MathF.Min(1, inStone / 9);
                    float shade = 0.72f + 0.33f * depth + 0.05f * Math.Clamp((RowHeight / 2 - across) / RowHeight + (width / 2 - t) / width, -1, 1);
                    color = Scale(stones[row][index], shade * variation);
                }
                pixels[Y * Size + X] = color;
            }
        }
        return pixels;
    }

    /// <summary>
    /// Shade times grain can exceed 1 (about 1.16 at most), hence the clamp.
    /// </summary>
    private static Microsoft.Xna.Framework.Color Scale(Microsoft.Xna.Framework.Color c, float k) =>
        new((int)Math.Clamp(c.R * k, 0, 255), (int)Math.Clamp(c.G * k, 0, 255), (int)Math.Clamp(c.B * k, 0, 255));

    private static Microsoft.Xna.Framework.Color[] Half(Microsoft.Xna.Framework.Color[] pixels, int size)
    {
        int half = size / 2;
        var result = new Microsoft.Xna.Framework.Color[half * half];
        for (int y = 0; y < half; y++) for (int x = 0; x < half; x++)
        {
            var p = pixels[(2 * y) * size + 2 * x]; var q = pixels[(2 * y) * size + 2 * x + 1];
            var r = pixels[(2 * y + 1) * size + 2 * x]; var s = pixels[(2 * y + 1) * size + 2 * x + 1];
            // This is a truncating 2x2 average. Sizes stay powers of two, so the 2x2 blocks always
            // fit.
            result[y * half + x] = new((p.R + q.R + r.R + s.R) / 4, (p.G + q.G + r.G + s.G) / 4, (p.B + q.B + r.B + s.B) / 4);
        }
        return result;
    }
}

using System;
using System.Collections.Generic;
using PelveRen.Arcade.Engine;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace PelveRen.Arcade.Games.Velodrome;

/// <summary>
/// The track's boards and the sponsor hoardings, painted in code: plank boards with
/// per-plank tone, grain, knots and joints, the three lane marks, and an atlas of the
/// game's own invented sponsors.
/// </summary>
public static class TrackTextures
{
    /// <summary>The world length one board texture covers, in metres.</summary>
    public const float TileLength = 7.8125f;

    /// <summary>
    /// 250 / 7.8125 = 32 board tiles per lap.
    /// </summary>
    public const int BoardSize = 1024;
    /// <summary>
    /// 188 planks across 7.5 m gives planks about 4 cm wide, roughly 5.4 pixels each.
    /// </summary>
    public const int Boards = 188;

    private static Color[][] _boardLevels;

    /// <summary>The plank boards with a full mip chain. Across the texture runs up the
    /// track; the lane marks sit at 0.2, 0.85 and 2.5 m.</summary>
    public static Texture2D BoardTexture(GraphicsDevice device)
    {
        // The pixels and mips are built once and kept. Each call still makes a new texture on the
        // given device.
        _boardLevels ??= MipChain(BoardPixels(), BoardSize);
        var texture = new Texture2D(device, BoardSize, BoardSize, true, SurfaceFormat.Color);
        // A 1024 square has 11 levels, down to 1×1.
        for (int level = 0; level < Math.Min(texture.LevelCount, _boardLevels.Length); level++)
            texture.SetData(level, null, _boardLevels[level], 0, _boardLevels[level].Length);
        return texture;
    }

    private static float Band(float u, float centre, float half)
        => MathF.Abs(u - centre) <= half ? 1f : 0f;

    private static Color[] BoardPixels()
    {
        // Per-plank identity from a fixed seed: tone, grain, joint spacing and joint phase.
        var rng = new Random(2504);
        float[] tone = new float[Boards], grain = new float[Boards];
        int[] jointSpacing = new int[Boards], joint = new int[Boards];
        for (int i = 0; i < Boards; i++)
        {
            tone[i] = 0.9f + 0.17f * (float)rng.NextDouble();
            grain[i] = (float)rng.NextDouble();
            // The spacing between joints along a plank is 512, 341 or 256 pixels.
            jointSpacing[i] = BoardSize / (2 + rng.Next(3));
            joint[i] = rng.Next(BoardSize);
        }

        // About 136.5 pixels per metre, so the measurement line falls near x=27.
        float pixelsPerMetre = BoardSize / TrackShape.Width;       // pixels per metre across
        var pixels = new Color[BoardSize * BoardSize];
        for (int y = 0; y < BoardSize; y++)
        for (int x = 0; x < BoardSize; x++)
        {
            float u = (x + 0.5f) / BoardSize * Boards;
            int i = Math.Min(Boards - 1, (int)u);
            float across = u - i;
            var wood = Vector3.Lerp(new Vector3(232, 196, 146), new Vector3(226, 176, 118), grain[i]);
            // fine grain: two value-noise scales, stretched along the plank
            float fine = PelveRen.Arcade.Games.SkyRings.Noise.Value(x * 1.4f + i * 13, y * 0.012f, 11) * 0.55f
                       + PelveRen.Arcade.Games.SkyRings.Noise.Value(x * 3.1f, y * 0.05f, 12) * 0.45f;
            float lit = tone[i] * (0.9f + 0.16f * fine);
            // knots: value noise above a threshold darkens into shadow streaks
            float knot = PelveRen.Arcade.Games.SkyRings.Noise.Value(i * 5.3f, y * 0.006f, 13);
            if (knot > 0.78f) lit *= 1f - (knot - 0.78f) * 0.9f;        // shadow streak
            // The outer 16% and 6% of each plank darken to form its seams.
            if (across < 0.16f || across > 0.94f) lit *= 0.8f;
            // The second modulo keeps the result non-negative when y lies before the plank's joint
            // phase.
            if (((y - joint[i]) % jointSpacing[i] + jointSpacing[i]) % jointSpacing[i] < 2) lit *= 0.74f; // gutter
            var rgb = wood * lit;
            float metresUp = (x + 0.5f) / pixelsPerMetre;                 // metres up the track
            // Brightness rises from 93% at the inside edge to full at 1.4 m.
            if (metresUp < 1.4f) rgb *= 0.93f + 0.07f * metresUp / 1.4f;  // the inside edge dims
            // the three lane marks, each a thin band painted whole
            const float w = 0.025f;
            // A half-width of 0.025 m makes each mark 5 cm wide, about 7 pixels.
            if (Band(metresUp, TrackShape.MeasureLine, w) > 0) rgb = new Vector3(22, 22, 26);            // measurement line
            else if (Band(metresUp, TrackShape.SprinterLine, w) > 0) rgb = new Vector3(205, 34, 38);     // sprinter's line
            else if (Band(metresUp, TrackShape.StayerLine, w) > 0) rgb = new Vector3(30, 86, 205);      // stayer's line
            // Values can exceed 255: 232 · 1.07 · 1.06 ≈ 263, so each channel is clamped.
            pixels[y * BoardSize + x] = new Color((int)Math.Clamp(rgb.X, 0, 255), (int)Math.Clamp(rgb.Y, 0, 255), (int)Math.Clamp(rgb.Z, 0, 255));
        }
        return pixels;
    }

    /// <summary>
    /// Each level is a 2×2 box average with truncating division. The image must be square with a
    /// power-of-two side.
    /// </summary>
    private static Color[][] MipChain(Color[] top, int size)
    {
        var levels = new List<Color[]> { top };
        while (size > 1)
        {
            var src = levels[^1]; int next = size / 2; var dst = new Color[next * next];
            for (int y = 0; y < next; y++) for (int x = 0; x < next; x++)
            {
                var a = src[2 * y * size + 2 * x]; var b = src[2 * y * size + 2 * x + 1];
                var c = src[(2 * y + 1) * size + 2 * x]; var d = src[(2 * y + 1) * size + 2 * x + 1];
                dst[y * next + x] = new Color((a.R + b.R + c.R + d.R) / 4, (a.G + b.G + c.G + d.G) / 4,
                    (a.B + b.B + c.B + d.B) / 4, (a.A + b.A + c.A + d.A) / 4);
            }
            levels.Add(dst); size = next;
        }
        return levels.ToArray();
    }

    /// <summary>A soft round white falloff.</summary>
    public static Texture2D Soft(GraphicsDevice device, int size, float power)
    {
        var pixels = new Color[size * size];
        float half = size / 2f;
        for (int y = 0; y < size; y++)
        for (int x = 0; x < size; x++)
        {
            // d is 0 at the centre and 1 at the edge. Corners beyond 1 clamp to zero alpha. With
            // power 2, halfway out gives 0.25.
            float d = MathF.Sqrt((x + 0.5f - half) * (x + 0.5f - half) + (y + 0.5f - half) * (y + 0.5f - half)) / half;
            float a = MathF.Pow(Math.Clamp(1 - d, 0f, 1f), power);
            pixels[y * size + x] = new Color(1f, 1f, 1f, a);
        }
        var texture = new Texture2D(device, size, size);
        texture.SetData(pixels);
        return texture;
    }

    /// <summary>An invented sponsor: name, slogan, badge and colours are the game's own.</summary>
    public sealed record OwnSponsor(string Name, string Slogan, string Badge,
        Color Top, Color Bottom, Color Ink, Color Mark);

    /// <summary>The velodrome's own advertisers, in the order the atlas paints them.</summary>
    public static readonly OwnSponsor[] Sponsors =
    {
        new("FITRACE", "RIDE · RACE · REPEAT", "FR", new Color(255, 122, 72), new Color(222, 72, 40), Color.White, Color.White),
        new("OPEN ROAD", "TOUR SERIES", "OR", new Color(26, 32, 54), new Color(10, 13, 26), new Color(255, 196, 64), new Color(255, 196, 64)),
        new("WATT+", "POWER METERS", "W+", new Color(44, 118, 236), new Color(18, 66, 176), Color.White, new Color(130, 225, 255)),
        new("KADENCE", "CYCLING APPAREL", "K", Color.White, new Color(226, 229, 235), new Color(196, 28, 40), new Color(196, 28, 40)),
        new("FTP ENERGY", "DRINKS · GELS · BARS", "E", new Color(255, 214, 64), new Color(242, 176, 18), new Color(22, 24, 36), new Color(22, 24, 36)),
        new("SPOKE & CO", "WHEELS SINCE 1987", "S", new Color(44, 214, 190), new Color(16, 156, 140), new Color(8, 32, 42), new Color(8, 32, 42)),
        new("TRACK 250", "VELODROME SERIES", "250", new Color(212, 34, 46), new Color(150, 18, 28), Color.White, Color.White),
        new("GEAR TOWER", "BIKE SHOPS · SERVICE", "GT", new Color(92, 58, 182), new Color(52, 28, 116), Color.White, new Color(255, 196, 64)),
    };

    /// <summary>The eight sponsor boards, stacked down one square texture, drawn with the
    /// arcade's own gradient, text and rectangle vocabulary.</summary>
    public static Texture2D SponsorAtlas(GraphicsDevice device)
    {
        const int s = BoardSize;
        using var target = new RenderTarget2D(device, s, s);
        using var ui = new UiCanvas(device);
        // The caller's targets and viewport are saved here and restored after drawing.
        var previous = device.GetRenderTargets();
        var previousView = device.Viewport;
        device.SetRenderTarget(target);
        device.Clear(Color.Black);
        // 1024 / 480 ≈ 2.13 pixels per unit. A 60-unit pitch then makes each board 128 pixels, and
        // eight boards fill the texture.
        float z = s / 480f;                                     // pixels per layout unit
        float card = 480f;
        float pitch = 128f / z;
        ui.Begin(new Rectangle(0, 0, s, (int)(270 * z)));
        for (int i = 0; i < 8; i++)
        {
            // The modulo keeps the index in range if fewer than eight sponsors are listed.
            var own = Sponsors[i % Sponsors.Length];
            float top = i * pitch;
            ui.Gradient(0, top, card, pitch, own.Top, own.Bottom);
            ui.Fill(0, top, card, 2.2f, own.Mark * 0.9f);                  // edges
            ui.Fill(0, top + pitch - 2.2f, card, 2.2f, own.Mark * 0.9f);
            ui.Gradient(0, top + 2.2f, card, pitch * 0.45f, Color.White * 0.16f, Color.Transparent);
            // Emblem: a rounded plate with the badge, then the name and the slogan beside it.
            float e = 36f;
            float ex = 18f, ey = top + (pitch - e) / 2;
            ui.Round(ex, ey, e, e, 7f, own.Mark);
            // Badges of three, two and one characters get sizes 13, 17 and 22.
            float glyph = own.Badge.Length > 2 ? 13 : own.Badge.Length > 1 ? 17 : 22;
            ui.Text(own.Badge, ex + e / 2, ey + (e - glyph * 1.2f) / 2, glyph,
                own.Top, UiWeight.Bold, UiAlign.Center);
            float nameSize = 33f;
            float tx = 68f;
            float nameW = ui.Text(own.Name, tx, top + (pitch - nameSize * 1.21f) / 2, nameSize,
                own.Ink, UiWeight.Bold, UiAlign.Left);
            float sloganSize = 11.5f;
            float sloganW = ui.Measure(own.Slogan, sloganSize, UiWeight.SemiBold);
            float sloganX = card - 22f - sloganW;
            // The slogan sits 22 units from the right edge. It is left out unless at least 24
            // units remain after the name.
            if (sloganX > tx + nameW + 24)
            {
                ui.Fill(sloganX - 14, top + pitch * 0.3f, 1.4f, pitch * 0.4f, own.Ink * 0.45f);
                ui.Text(own.Slogan, card - 22f, top + (pitch - sloganSize * 1.21f) / 2, sloganSize,
                    own.Ink * 0.85f, UiWeight.SemiBold, UiAlign.Right);
            }
        }
        ui.End();
        device.SetRenderTargets(previous);
        device.Viewport = previousView;
        // The target is read here before the using block disposes it.
        return Copy(device, target);
    }

    /// <summary>Copies a target onto a fresh mipmapped texture so it can be sampled
    /// outside target mode.</summary>
    public static Texture2D Copy(GraphicsDevice device, RenderTarget2D target)
    {
        var pixels = new Color[target.Width * target.Height];
        target.GetData(pixels);
        var levels = target.Width == target.Height
            ? MipChain(pixels, target.Width)
            : WideMipChain(pixels, target.Width, target.Height);
        var texture = new Texture2D(device, target.Width, target.Height, true, SurfaceFormat.Color);
        for (int level = 0; level < Math.Min(texture.LevelCount, levels.Length); level++)
            texture.SetData(level, null, levels[level], 0, levels[level].Length);
        return texture;
    }

    private static Color[][] WideMipChain(Color[] top, int w, int h)
    {
        var levels = new List<Color[]> { top };
        while (w > 1 || h > 1)
        {
            var src = levels[^1];
            // Each side halves but stops at 1, and edge samples repeat, so 1024×256 goes down to
            // 1×1 in 11 levels.
            int nw = Math.Max(1, w / 2), nh = Math.Max(1, h / 2);
            var dst = new Color[nw * nh];
            for (int y = 0; y < nh; y++) for (int x = 0; x < nw; x++)
            {
                int x0 = Math.Min(w - 1, 2 * x), x1 = Math.Min(w - 1, 2 * x + 1);
                int y0 = Math.Min(h - 1, 2 * y), y1 = Math.Min(h - 1, 2 * y + 1);
                var a = src[y0 * w + x0]; var b = src[y0 * w + x1];
                var c = src[y1 * w + x0]; var d2 = src[y1 * w + x1];
                dst[y * nw + x] = new Color((a.R + b.R + c.R + d2.R) / 4, (a.G + b.G + c.G + d2.G) / 4,
                    (a.B + b.B + c.B + d2.B) / 4, (a.A + b.A + c.A + d2.A) / 4);
            }
            levels.Add(dst); w = nw; h = nh;
        }
        return levels.ToArray();
    }
}

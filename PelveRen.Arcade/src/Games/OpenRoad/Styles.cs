using PelveRen.Arcade.Games.SkyRings;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace PelveRen.Arcade.Games.OpenRoad;

/// <summary>
/// The Out Run flavour: the neon colours, the Outrun sky, and the tour's scenery models.
/// </summary>
public static class Styles
{
    /// <summary>
    /// Only this exact instance counts; a theme with equal values is not Outrun.
    /// </summary>
    public static bool IsOutrun(SkyTheme theme) => ReferenceEquals(theme, Outrun);

    public static readonly Color NeonPink = new(255, 60, 200);
    public static readonly Color NeonCyan = new(60, 230, 255);
    public static readonly Color NeonPurple = new(160, 70, 255);

    /// <summary>
    /// The Miami sunset: deep violet sky, pink horizon, a low hot sun and a neon sea.
    /// </summary>
    public static readonly SkyTheme Outrun = new("OUTRUN",
        new Color(12, 4, 36),
        new Color(120, 35, 125),
        new Color(255, 120, 70),
        Vector3.Normalize(new Vector3(0, 0.1f, -1)),
        new Color(255, 140, 220), new Color(95, 70, 150),
        [new Color(26, 10, 50), new Color(22, 8, 44)],
        new Color(24, 9, 48), new Color(34, 12, 64), new Color(46, 18, 78),
        new Color(90, 50, 150),
        100_000, [new Color(30, 12, 50)],
        new Color(30, 18, 90), new Color(60, 26, 96),
        true, "", null, 0.3f, 1f);

    /// <summary>
    /// Paint suffixes for the house models; the empty one keeps the model's own colours.
    /// </summary>
    private static readonly string[] Paints = ["", "-cream", "-red", "-yellow", "-blue"];

    public static string Painted(string house, System.Random rng) => house + Paints[rng.Next(Paints.Length)];

    /// <summary>
    /// A classic part resolved against a theme: the model to place, its scale, how many to place
    /// and how widely to spread them.
    /// </summary>
    public static (string model, float scale, int count, float spread) TourModel(string classic, System.Random rng, SkyTheme theme)
    {
        // Snow wins over autumn: a theme with SnowLine at or below zero gets "-snow" whatever its
        // Season.
        var season = theme.SnowLine <= 0 ? "-snow" : theme.Season == "autumn" ? "-autumn" : "";

        // Unknown classic names pass through unchanged at scale 1, single, unspread.
        return classic switch
        {
            "tree" => (Procedural(false), 0.58f, 1, 0f),
            "trees" => (Procedural(false), 0.24f, 3, 0.35f),
            "trees-tall" => (Procedural(false), 0.28f, 3, 0.35f),
            "forest" => (Procedural(true), 1.35f, 8, 4.5f),
            "house-a" or "house-b" or "house-c" or "house-d" =>
                (Painted(Pick("q-house-1story-gableroof", "q-house-2story-gableroof", "q-house-2story-balcony"), rng), 0.5f, 1, 0f),
            "garage" => (Pick("q-house-1story-sign", "q-house-2story-sign", "q-house-2story-sidehouse"), 0.5f, 1, 0f),
            "truck-red" or "truck-green" or "truck-yellow" => (Pick("q-basiccar", "q-taxi", "q-copcar", "q-simplecarhigh", "q-ambulance"), 0.7f, 1, 0f),
            _ => (classic, 1f, 1, 0f),
        };

        // Each pick consumes rng, so reordering picks changes what a given seed places.
        string Pick(params string[] names) => names[rng.Next(names.Length)];

        string Procedural(bool dense)
        {
            var r = rng.NextDouble();
            // Dry and lavender are tested before the season suffix, so they never get snow or
            // autumn variants. A dense lavender forest falls through to the pines below.
            if (theme.Season == "dry") return r < 0.65 ? $"q-pinetree-{Pick("1", "2", "3", "4")}" : $"q-commontree-{Pick("3", "4", "5")}";
            if (theme.Season == "lavender" && !dense) return r < 0.2 ? $"q-pinetree-{Pick("3", "4")}" : $"q-commontree-{Pick("1", "2", "3", "4", "5")}";
            // season[1..] drops the dash, e.g. "-snow" gives "q-pinetree-snow-1" or "-2".
            if (dense || r < 0.15) return $"q-pinetree-{(season == "" ? Pick("1", "2", "3", "4") : season[1..] + "-" + Pick("1", "2"))}";
            if (r < 0.4) return $"q-birchtree-{(season == "" ? Pick("1", "2", "3") : season == "-snow" ? "snow-1" : "autumn-" + Pick("1", "2"))}";
            // No willow in snow, so in snow r from 0.4 to 0.5 lands on a common tree.
            if (r < 0.5 && season != "-snow") return $"q-willow-{(season == "" ? Pick("1", "2") : "autumn-1")}";
            return $"q-commontree-{(season == "" ? Pick("1", "2", "3", "4", "5") : season[1..] + "-" + Pick("1", "2", "3"))}";
        }
    }
}

/// <summary>
/// The generated surface textures: the road, a grain, sea ripples, the cloud layer, the
/// vignette and the shadows. Everything is built from smoothed hash noise so it tiles and
/// filters cleanly.
/// </summary>
public static class Surfaces
{
    /// <summary>The length of a road dash pair; the road tile repeats on it.</summary>
    public const float DashPeriod = 6f;
    public const float GrainTile = 8f;
    public const int Tones = 3;
    public const int RoadKinds = 6;
    /// <summary>
    /// Wear 0..1 maps to three tones and even kinds carry the centre line, e.g. wear 0.5 with a
    /// line gives 1*2+0 = 2. Wear at or above 1 clamps to tone 2, giving kinds 4 and 5.
    /// </summary>
    public static int RoadKind(float wear, bool centreLine) => Math.Clamp((int)(wear * Tones), 0, Tones - 1) * 2 + (centreLine ? 0 : 1);
    private const int RoadSize = 256;
    private const int GrainSize = 256;
    private const int CloudWidth = 1024;
    private const int CloudHeight = 256;
    private const int VignetteSize = 128;
    private const int ShadowSize = 64;

    /// <summary>A road tile: three wear levels of tarmac, each with or without the dashed centre
    /// line, with grooves, darkened edges and edge lines.</summary>
    public static Texture2D Road(GraphicsDevice device, int kind)
    {
        var level = kind / 2;
        var centreLine = kind % 2 == 0;
        // Seeded per kind, so each kind's speckle is the same every run.
        var noise = new System.Random(31 + kind);
        var road = level switch
        {
            0 => new Vector3(58, 60, 66),
            1 => new Vector3(80, 81, 86),
            _ => new Vector3(104, 104, 108),
        };
        var lineWhite = new Vector3(236, 236, 228);

        var pixels = new Color[RoadSize * RoadSize];
        for (var y = 0; y < RoadSize; y++)
        {
            // fade runs 0..6 down the tile and the dash covers fade < 3, giving one dash and one
            // gap per DashPeriod.
            var fade = (y + 0.5f) / RoadSize * DashPeriod;
            for (var x = 0; x < RoadSize; x++)
            {
                // At x = 0, t = |0.5/256*7 - 3.5| ≈ 3.49.
                var t = Math.Abs((x + 0.5f) / RoadSize * 2 * 3.5f - 3.5f); // 0 at the line, 3.5 at the edge
                // The periods equal the cell count across the tile (256/64 = 4, 256/16 = 16), so
                // the noise wraps at the tile edge.
                var low = Periodic(x / 64f, y / 64f, 4, 7 + kind) * 0.6f + Periodic(x / 16f, y / 16f, 16, 11 + kind) * 0.4f;
                var n = (float)noise.NextDouble();
                var shade = 0.9f + low * 0.14f + (n - 0.5f) * 0.16f;
                if (n > 0.985f) shade += 0.3f;      // the standing white speckle
                else if (n < 0.01f) shade -= 0.2f;

                // Grooves are centred at t = 0.95 and 2.55 on each side of the centre line.
                var grating = MathF.Min(MathF.Abs(t - 0.95f), MathF.Abs(t - 2.55f));
                if (grating < 0.28f)
                    shade = MathHelper.Lerp(shade, 0.9f + low * 0.1f, 0.6f) - 0.05f * (1 - grating / 0.28f);
                // Darkens the outer 0.15 by up to 0.12 at the very edge.
                if (t > 3.35f) shade -= 0.12f * (t - 3.35f) / 0.15f;

                var c = road * shade;
                var onLine = (t > 3.1f && t < 3.25f) || (centreLine && t < 0.07f && fade < 3);
                if (onLine)
                {
                    // The most worn level gets a fainter line.
                    var strength = 0.82f + 0.18f * MathF.Min(1, n * 1.4f) - (level == 2 ? 0.08f : 0f);
                    c = Vector3.Lerp(c, lineWhite * (0.94f + low * 0.06f), strength);
                }
                pixels[y * RoadSize + x] = new Color(c / 255f);
            }
        }
        return Mipmapped(device, pixels, RoadSize);
    }

    /// <summary>Three octaves of smooth noise with fine speckle and shading: a faint, broad
    /// grain.</summary>
    public static Texture2D Grain(GraphicsDevice device)
    {
        var noise = new System.Random(5);
        var pixels = new Color[GrainSize * GrainSize];
        for (var y = 0; y < GrainSize; y++)
        {
            for (var x = 0; x < GrainSize; x++)
            {
                // The periods match the tile: 256/64 = 4, 256/21.33 ≈ 12, 256/8 = 32.
                var blob = Periodic(x / 64f, y / 64f, 4, 3) * 0.55f + Periodic(x / 21.33f, y / 21.33f, 12, 4) * 0.3f + Periodic(x / 8f, y / 8f, 32, 5) * 0.15f;
                var n = (float)noise.NextDouble();
                var shadow = Periodic(x / 4f, y / 4f, 64, 6);
                var v = 0.66f + blob * 0.3f + (n - 0.5f) * 0.12f + (shadow - 0.5f) * 0.12f;
                if (n > 0.97f) v += 0.12f;      // bright and dark flecks
                else if (n < 0.03f) v -= 0.12f;
                v = Math.Clamp(v, 0, 1);
                pixels[y * GrainSize + x] = new Color(MathF.Min(1, v * 1.02f), v, MathF.Min(1, v * (0.98f + (1 - blob) * 0.05f)));
            }
        }
        return Mipmapped(device, pixels, GrainSize);
    }
    public const float GrainMean = 0.81f; // the grain's average brightness

    /// <summary>Sea ripples: big soft swells and finer foam, each stretched along one axis.</summary>
    public static Texture2D Ripples(GraphicsDevice device)
    {
        var pixels = new Color[RippleSize * RippleSize];
        for (var y = 0; y < RippleSize; y++)
        {
            for (var x = 0; x < RippleSize; x++)
            {
                // Both noises span 256 pixels on each axis, but their cells are wider than tall
                // (64×16, 16×8), so swells and foam stretch along x.
                var swell = Periodic(x / 64f, y / 16f, 4, 16, 21);
                var foam = Periodic(x / 16f, y / 8f, 16, 32, 22);
                var v = 0.8f + swell * 0.14f + foam * 0.06f;
                pixels[y * RippleSize + x] = new Color(v, v, MathF.Min(1, v * 1.03f));
            }
        }
        return Mipmapped(device, pixels, RippleSize);
    }
    public const float RippleMean = 0.9f;
    private const int RippleSize = 256;
    public const float RippleTile = 16f;

    /// <summary>A band of cloud: <paramref name="cover"/> sets how much of it is cloud, and it
    /// fades out towards the top and bottom. Pixels without cloud carry alpha 0.</summary>
    public static Texture2D Clouds(GraphicsDevice device, float cover, int seed)
    {
        const int W = CloudWidth, H = CloudHeight;
        var pixels = new Color[W * H];
        float Cover(float shape) => 0.62f - cover * 0.3f;

        for (var y = 0; y < H; y++)
        {
            var t = 1f - (y + 0.5f) / H;
            // t is 1 at the top row and 0 at the bottom. The bottom 18% and top 35% fade to no
            // cloud.
            var above = MathHelper.SmoothStep(0, 1, Math.Clamp(t / 0.18f, 0f, 1)) * MathHelper.SmoothStep(0, 1, Math.Clamp((1 - t) / 0.35f, 0f, 1));
            for (var x = 0; x < W; x++)
            {
                // The x periods fit the width (1024/128 = 8, 1024/64 = 16, 1024/16 = 64), so the
                // band wraps horizontally.
                var shapeA = Periodic(x / 128f, y / 48f, 8, 6, seed) * 0.55f + Periodic(x / 64f, y / 24f, 16, 11, seed + 1) * 0.3f + Periodic(x / 16f, y / 12f, 64, 22, seed + 2) * 0.15f;
                // The threshold is 0.62 at cover 0 and 0.32 at cover 1. Alpha ramps from 0 to 1
                // over the next 0.22 of shape.
                var shape = Math.Clamp((shapeA - Cover(shapeA)) / 0.22f, 0, 1) * above;
                var lit = 0.82f + 0.18f * Math.Clamp(shapeA * 1.3f - 0.2f, 0, 1);
                pixels[y * W + x] = new Color(lit, lit, MathF.Min(1, lit * 1.03f), shape);
            }
        }

        // A single level, with no mip chain.
        var tex = new Texture2D(device, W, H);
        tex.SetData(pixels);
        return tex;
    }

    /// <summary>Screen-space vignette: centre 1.0, corners 0.72, squeezed along the horizontal
    /// axis.</summary>
    public static Texture2D Vignette(GraphicsDevice device)
    {
        const int S = VignetteSize;
        var pixels = new Color[S * S];
        for (var row = 0; row < S; row++)
        {
            for (var col = 0; col < S; col++)
            {
                var nx = (col + 0.5f) / S * 2 - 1;
                var ny = (row + 0.5f) / S * 2 - 1;
                // Horizontal distance is weighted 0.8, so the fade reaches further sideways. At
                // the corners r ≈ √1.8 ≈ 1.34, the smoothstep input clamps to 1, and fade = 0.72.
                var r = MathF.Sqrt(nx * nx * 0.8f + ny * ny);
                var fade = 1f - 0.28f * MathHelper.SmoothStep(0, 1, Math.Clamp((r - 0.55f) / 0.75f, 0f, 1));
                pixels[row * S + col] = new Color(fade, fade, fade);
            }
        }
        var tex = new Texture2D(device, S, S);
        tex.SetData(pixels);
        return tex;
    }

    /// <summary>A soft round shadow to multiply over a surface: darkened by
    /// <paramref name="strength"/> in the centre, fading to nothing at the rim.</summary>
    public static Texture2D Shadow(GraphicsDevice device, float strength)
    {
        const int S = ShadowSize;
        var pixels = new Color[S * S];
        for (var row = 0; row < S; row++)
        {
            for (var col = 0; col < S; col++)
            {
                var nx = (col + 0.5f) / S * 2 - 1;
                var ny = (row + 0.5f) / S * 2 - 1;
                var radius = MathF.Sqrt(nx * nx + ny * ny);
                // Full darkness out to radius 0.35, easing to none at radius 1. Corners beyond
                // radius 1 stay at 1.
                var dark = MathHelper.SmoothStep(1, 0, Math.Clamp((radius - 0.35f) / 0.65f, 0f, 1));
                var mult = 1f - strength * dark;
                pixels[row * S + col] = new Color(mult, mult, mult);
            }
        }
        return Mipmapped(device, pixels, S);
    }

    public static readonly BlendState Multiply = new()
    {
        // Dest colour × source colour; alpha untouched (backdrop stays opaque).
        ColorSourceBlend = Blend.DestinationColor,
        ColorDestinationBlend = Blend.Zero,
        AlphaSourceBlend = Blend.Zero,
        AlphaDestinationBlend = Blend.One,
    };

    #region Generators

    private static float Periodic(float x, float y, int period, int seed) => Periodic(x, y, period, period, seed);

    /// <summary>Smooth value noise that tiles on independent integer periods along x and y.</summary>
    private static float Periodic(float x, float y, int px, int py, int seed)
    {
        // The double modulo wraps negative cells too, e.g. -1 with period 4 gives 3.
        static float H(int i, int j, int px, int py, int seed) => Noise.Cell(((i % px) + px) % px, ((j % py) + py) % py, seed);
        var i = (int)MathF.Floor(x); var j = (int)MathF.Floor(y);
        var fx = x - i; var fy = y - j;
        // The smoothstep 3f² − 2f³ keeps the slope continuous across cell edges.
        var sx = fx * fx * (3 - 2 * fx); var sy = fy * fy * (3 - 2 * fy);
        return MathHelper.Lerp(
            MathHelper.Lerp(H(i, j, px, py, seed), H(i + 1, j, px, py, seed), sx),
            MathHelper.Lerp(H(i, j + 1, px, py, seed), H(i + 1, j + 1, px, py, seed), sx),
            sy);
    }


    /// <summary>
    /// A full mip chain, built one level at a time, each level box-filtered from the one above.
    /// </summary>
    private static Texture2D Mipmapped(GraphicsDevice device, Color[] pixels, int size)
    {
        var tex = new Texture2D(device, size, size, mipmap: true, SurfaceFormat.Color);
        for (var level = 0; level < tex.LevelCount; level++)
        {
            // Halving must reach 1 exactly, so size should be a power of two: 256 gives 9 levels.
            tex.SetData(level, null, pixels, 0, size * size);
            if (size == 1) break;
            pixels = Half(pixels, size);
            size /= 2;
        }
        return tex;
    }

    private static Color[] Half(Color[] pixels, int size)
    {
        var smaller = size / 2;
        var output = new Color[smaller * smaller];
        for (var row = 0; row < smaller; row++)
        {
            for (var column = 0; column < smaller; column++)
            {
                var topLeft = pixels[2 * row * size + 2 * column];
                var right = pixels[2 * row * size + 2 * column + 1];
                var below = pixels[(2 * row + 1) * size + 2 * column];
                var corner = pixels[(2 * row + 1) * size + 2 * column + 1];
                // The average truncates, and Color(int, int, int) sets alpha to 255, so every
                // smaller level is opaque.
                output[row * smaller + column] = new Color(
                    (topLeft.R + right.R + below.R + corner.R) / 4,
                    (topLeft.G + right.G + below.G + corner.G) / 4,
                    (topLeft.B + right.B + below.B + corner.B) / 4);
            }
        }
        return output;
    }
    #endregion
}

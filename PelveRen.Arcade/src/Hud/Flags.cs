/*
 * Paints small national flags from code and draws them on the HUD. Each Country pairs a code and a
 * name with a Paint function that maps a point in a 3:2 flag (x from 0 to 1.5, y from 0 to 1, top
 * to bottom) to a colour. Those functions are built from shared helpers for bands, discs,
 * ellipses, crosses and distances to segments. Texture samples a country's Paint nine times inside
 * each pixel of a 48 by 32 image, averages the samples and caches the result by code. Flag looks
 * up a code, draws a dark backing, draws the cached texture on top and returns the width used.
 */
using PelveRen.Arcade.Engine;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace PelveRen.Arcade.Hud;

/// <summary>Little country flags, painted from a small palette: the bands, the crosses, the stars. No image files;
/// a country is a code, a name and a function that paints it.</summary>
public static class Flags
{
    /// <summary>
    /// Paint is called nine times per texel, with x in [0, 1.5) and y in [0, 1), so a shape's
    /// coordinates are fractions of the height in both directions.
    /// </summary>
    public sealed record Country(string Code, string Name, Func<float, float, Color> Paint);

    /// <summary>
    /// These are the shared colours; a few flags build their own Color inline instead.
    /// </summary>
    private static readonly Color Red = new(206, 17, 38), White = new(255, 255, 255), Blue = new(0, 56, 147),
        Navy = new(1, 33, 105), Yellow = new(255, 206, 0), Gold = new(255, 196, 0), Green = new(0, 146, 70),
        Black = new(20, 20, 20), Orange = new(255, 136, 62), Sky = new(116, 172, 223), Maroon = new(158, 48, 57),
        Saffron = new(255, 153, 51);

    /// <summary>
    /// Since x spans 0 to 1.5, the flag's centre is (0.75, 0.5), where most emblems sit. Striped
    /// fields pick a band with (int)(y * n). Greece uses n = 9, with its canton covering y &lt;
    /// 5/9, the first five stripes. The United States uses n = 13 with even bands red, so in the
    /// fly y = 0.1 gives band 1 and paints white. Australia and New Zealand restrict their canton
    /// to x &lt; 0.75 and y &lt; 0.5, and double the point so UnionJack draws a full flag there.
    /// </summary>
    public static readonly Country[] All =
    [
        new("AR", "ARGENTINA", (x, y) => Disc(x, y, 0.75f, 0.5f, 0.1f) ? Gold : Rows(y, Sky, White, Sky)),
        new("AU", "AUSTRALIA", (x, y) => Southern(x, y, White) ?? (x < 0.75f && y < 0.5f ? UnionJack(x * 2, y * 2) : Navy)),
        new("AT", "AUSTRIA", (x, y) => Rows(y, Red, White, Red)),
        new("BE", "BELGIUM", (x, y) => Columns(x, Black, Yellow, Red)),
        new("BR", "BRAZIL", (x, y) => Disc(x, y, 0.75f, 0.5f, 0.21f) ? Navy
            : MathF.Abs(x - 0.75f) / 0.64f + MathF.Abs(y - 0.5f) / 0.4f < 1f ? Yellow : Green),
        new("BG", "BULGARIA", (x, y) => Rows(y, White, Green, Red)),
        new("CA", "CANADA", (x, y) => x is < 0.375f or > 1.125f || MathF.Abs(x - 0.75f) + MathF.Abs(y - 0.52f) < 0.2f
            || (MathF.Abs(x - 0.75f) < 0.02f && y is > 0.5f and < 0.75f) ? Red : White),
        new("CL", "CHILE", (x, y) => y >= 0.5f ? Red : x < 0.5f ? (Disc(x, y, 0.25f, 0.25f, 0.08f) ? White : Navy) : White),
        new("CN", "CHINA", (x, y) => Disc(x, y, 0.25f, 0.27f, 0.13f) || Disc(x, y, 0.5f, 0.1f, 0.04f)
            || Disc(x, y, 0.6f, 0.2f, 0.04f) || Disc(x, y, 0.6f, 0.35f, 0.04f)
            || Disc(x, y, 0.5f, 0.45f, 0.04f) ? Yellow : Red),
        new("CO", "COLOMBIA", (x, y) => y < 0.5f ? Yellow : y < 0.75f ? Navy : Red),
        new("HR", "CROATIA", (x, y) => MathF.Abs(x - 0.75f) < 0.13f && y > 0.3f && y < 0.66f
            ? ((int)(x * 24) + (int)(y * 16)) % 2 == 0 ? Red : White : Rows(y, Red, White, Blue)),
        new("CZ", "CZECHIA", (x, y) => x < 0.75f * (1 - MathF.Abs(y - 0.5f) * 2f) ? Navy : y < 0.5f ? White : Red),
        new("DK", "DENMARK", (x, y) => Nordic(x, y, Red, White, null)),
        new("EE", "ESTONIA", (x, y) => Rows(y, Sky, Black, White)),
        new("FI", "FINLAND", (x, y) => Nordic(x, y, White, Navy, null)),
        new("FR", "FRANCE", (x, y) => Columns(x, Navy, White, Red)),
        new("DE", "GERMANY", (x, y) => Rows(y, Black, Red, Gold)),
        new("GR", "GREECE", (x, y) => x < 0.56f && y < 5f / 9f
            ? MathF.Abs(x - 0.28f) < 0.055f || MathF.Abs(y - 5f / 18f) < 0.055f ? White : Blue
            : (int)(y * 9) % 2 == 0 ? Blue : White),
        new("HU", "HUNGARY", (x, y) => Rows(y, Red, White, Green)),
        new("IS", "ICELAND", (x, y) => Nordic(x, y, Blue, White, Red)),
        new("IN", "INDIA", (x, y) => Disc(x, y, 0.75f, 0.5f, 0.13f) && !Disc(x, y, 0.75f, 0.5f, 0.1f)
            || Disc(x, y, 0.75f, 0.5f, 0.03f) ? Navy : Rows(y, Saffron, White, Green)),
        new("IE", "IRELAND", (x, y) => Columns(x, Green, White, Orange)),
        new("IL", "ISRAEL", (x, y) => y is > 0.1f and < 0.24f || y is > 0.76f and < 0.9f
            || (Disc(x, y, 0.75f, 0.5f, 0.17f) && !Disc(x, y, 0.75f, 0.5f, 0.12f)) ? Blue : White),
        new("IT", "ITALY", (x, y) => Columns(x, Green, White, Red)),
        new("JP", "JAPAN", (x, y) => Disc(x, y, 0.75f, 0.5f, 0.3f) ? Red : White),
        new("KE", "KENYA", (x, y) => Ellipse(x, y, 0.75f, 0.5f, 0.12f, 0.36f)
            ? (Ellipse(x, y, 0.75f, 0.5f, 0.05f, 0.25f) ? Black : Red)
            : y < 0.3f ? Black : y < 0.35f ? White : y < 0.65f ? Red : y < 0.7f ? White : Green),
        new("LV", "LATVIA", (x, y) => y is > 0.4f and < 0.6f ? White : Maroon),
        new("LT", "LITHUANIA", (x, y) => Rows(y, Yellow, Green, Red)),
        new("LU", "LUXEMBOURG", (x, y) => Rows(y, Red, White, Sky)),
        new("MX", "MEXICO", (x, y) => Disc(x, y, 0.75f, 0.5f, 0.12f) ? new Color(140, 90, 40) : Columns(x, Green, White, Red)),
        new("NL", "NETHERLANDS", (x, y) => Rows(y, Red, White, Blue)),
        new("NZ", "NEW ZEALAND", (x, y) => Southern(x, y, Red) ?? (x < 0.75f && y < 0.5f ? UnionJack(x * 2, y * 2) : Navy)),
        new("NO", "NORWAY", (x, y) => Nordic(x, y, Red, White, Navy)),
        new("PL", "POLAND", (x, y) => y < 0.5f ? White : Red),
        new("PT", "PORTUGAL", (x, y) => Disc(x, y, 0.6f, 0.5f, 0.2f)
            ? (Disc(x, y, 0.6f, 0.5f, 0.12f) ? (MathF.Abs(x - 0.6f) < 0.07f && MathF.Abs(y - 0.5f) < 0.09f ? White : Red) : Yellow)
            : x < 0.6f ? new Color(0, 102, 0) : Red),
        new("RO", "ROMANIA", (x, y) => Columns(x, Navy, Yellow, Red)),
        new("SK", "SLOVAKIA", (x, y) => Shield(x, y, 0.5f) is {} sk ? sk : Rows(y, White, Blue, Red)),
        new("SI", "SLOVENIA", (x, y) => x is > 0.33f and < 0.6f && y is > 0.2f and < 0.5f
            ? (y > 0.42f ? Red : Blue) : Rows(y, White, Blue, Red)),
        new("ZA", "SOUTH AFRICA", SouthAfrica),
        new("KR", "SOUTH KOREA", (x, y) => Disc(x, y, 0.75f, 0.5f, 0.22f)
            ? (y + (x - 0.75f) * 0.3f < 0.5f ? Red : Navy)
            : MathF.Abs(MathF.Abs(x - 0.75f) - 0.47f) < 0.09f && MathF.Abs(MathF.Abs(y - 0.5f) - 0.3f) < 0.1f ? Black : White),
        new("ES", "SPAIN", (x, y) => y is > 0.25f and < 0.75f ? Yellow : Red),
        new("SE", "SWEDEN", (x, y) => Nordic(x, y, new Color(0, 106, 167), Yellow, null)),
        new("CH", "SWITZERLAND", (x, y) => MathF.Abs(x - 0.75f) < 0.1f && MathF.Abs(y - 0.5f) < 0.31f
            || (MathF.Abs(y - 0.5f) < 0.1f && MathF.Abs(x - 0.75f) < 0.31f) ? White : Red),
        new("TR", "TURKEY", (x, y) => Disc(x, y, 0.62f, 0.5f, 0.25f) && !Disc(x, y, 0.68f, 0.5f, 0.2f)
            || Disc(x, y, 0.95f, 0.5f, 0.08f) ? White : Red),
        new("UA", "UKRAINE", (x, y) => y < 0.5f ? new Color(0, 87, 183) : Yellow),
        new("AE", "UNITED ARAB EMIRATES", (x, y) => x < 0.375f ? Red : Rows(y, new Color(0, 115, 47), White, Black)),
        new("GB", "UNITED KINGDOM", UnionJack),
        new("US", "UNITED STATES", (x, y) => x < 0.6f && y < 7f / 13f
            ? (int)(x * 20) % 2 == 1 && (int)(y * 18) % 2 == 1 ? White : Navy
            : (int)(y * 13) % 2 == 0 ? new Color(178, 34, 52) : White)
    ];

    /// <summary>
    /// Three equal horizontal bands, split at y = 1/3 and y = 2/3.
    /// </summary>
    private static Color Rows(float y, Color a, Color b, Color c) =>
        y < 1f / 3f ? a : y < 2f / 3f ? b : c;

    /// <summary>
    /// Three vertical bands across the 1.5-wide flag, each 0.5 wide, so x = 1.2 gets c.
    /// </summary>
    private static Color Columns(float x, Color a, Color b, Color c) =>
        x < 0.5f ? a : x < 1f ? b : c;

    /// <summary>
    /// Compares squared distances, so no square root is needed; points exactly on the rim count as
    /// outside.
    /// </summary>
    private static bool Disc(float x, float y, float cx, float cy, float r) =>
        (x - cx) * (x - cx) + (y - cy) * (y - cy) < r * r;

    /// <summary>
    /// Axis-aligned ellipse with radius rx across and ry down; Kenya uses 0.12 by 0.36 for a tall
    /// shield.
    /// </summary>
    private static bool Ellipse(float x, float y, float cx, float cy, float rx, float ry) =>
        (x - cx) * (x - cx) / (rx * rx) + (y - cy) * (y - cy) / (ry * ry) < 1;

    /// <summary>The Scandinavian cross, off center to the hoist side, with an optional narrower inner cross.</summary>
    private static Color Nordic(float x, float y, Color field, Color cross, Color? inner)
    {
        // The cross centres on x = 0.54, not 0.75, so the upright bar sits toward the hoist.
        float u = MathF.Abs(x - 0.54f), v = MathF.Abs(y - 0.5f);
        // The inner cross is tested first so it wins; at half the outer half-width (0.055 of
        // 0.11), it leaves an equal border of the cross colour on each side.
        if (inner is Color i && (u < 0.055f || v < 0.055f)) return i;
        return u < 0.11f || v < 0.11f ? cross : field;
    }

    /// <summary>The Union Jack: a red cross and red saltire, each bordered in white, on navy.</summary>
    private static Color UnionJack(float x, float y)
    {
        // The upright cross is tested before the saltire, so it covers the diagonals where they
        // meet.
        if (MathF.Abs(x - 0.75f) < 0.06f || MathF.Abs(y - 0.5f) < 0.1f) return Red;
        if (MathF.Abs(x - 0.75f) < 0.1f || MathF.Abs(y - 0.5f) < 0.17f) return White;
        // The diagonals are x = 1.5y and x = 1.5(1 - y), running corner to corner of the 1.5 by 1
        // frame. Dividing the horizontal offset by 1.8, close to sqrt(1 + 1.5²), turns it into an
        // approximate perpendicular distance.
        float a = MathF.Min(MathF.Abs(1.5f * y - x), MathF.Abs(1.5f * (1 - y) - x)) / 1.8f;
        // Red within 0.035 of a diagonal, white to 0.1, navy beyond.
        return a < 0.035f ? Red : a < 0.1f ? White : Navy;
    }

    /// <summary>The stars of Australia and New Zealand: a large white star below the canton and four smaller ones in
    /// the fly, outlined in white when they are not white themselves. Null where no star falls.</summary>
    private static Color? Southern(float x, float y, Color stars)
    {
        // The large star is white for both countries and is tested before the others, so it never
        // gets an outline.
        if (Disc(x, y, 0.37f, 0.75f, 0.08f)) return White;
        foreach (var (cx, cy) in new[] { (1.13f, 0.22f), (0.97f, 0.45f), (1.3f, 0.4f), (1.13f, 0.8f) })
        {
            if (Disc(x, y, cx, cy, 0.05f)) return stars;
            // A white ring from radius 0.05 to 0.065 is added only for coloured stars, since a
            // white ring around a white star would not show.
            if (stars != White && Disc(x, y, cx, cy, 0.065f)) return White;
        }
        // Null lets the caller fall through with ?? to the canton or the field.
        return null;
    }

    /// <summary>The Slovak shield: a white border, a red field with a white double cross. Null outside the shield.</summary>
    private static Color? Shield(float x, float y, float a)
    {
        const float cx = 0.47f;
        // The shield is a rectangle 0.4 wide starting at y = 0.2, with its bottom below y = 0.62
        // rounded by a disc of radius 0.2. Points outside it return null, and the caller paints
        // the stripes there.
        if (!(MathF.Abs(x - cx) < 0.2f && y > 0.2f && (y < 0.62f || Disc(x, y, cx, 0.62f, 0.2f))))
            return null;
        // The inner field is inset by 0.03 at the sides and the top, and by the smaller 0.17 disc
        // at the bottom; what lies between it and the outline is the white border.
        if (MathF.Abs(x - cx) > 0.17f || y < 0.23f || (y > 0.62f && !Disc(x, y, cx, 0.62f, 0.17f))) return White;
        // Because && binds tighter than ||, this reads as a vertical bar (half-width 0.03, y from
        // 0.3 to 0.7) or a horizontal bar at y = 0.4 (half-height 0.025, half-width 0.1).
        return MathF.Abs(x - cx) < 0.03f && y is > 0.3f and < 0.7f || (MathF.Abs(y - 0.4f) < 0.025f && MathF.Abs(x - cx) < 0.1f)
            ? White : Red;
    }

    /// <summary>South Africa: a green Y bordered in white, a black wedge with a gold edge at the hoist, red above and
    /// blue below.</summary>
    private static Color SouthAfrica(float x, float y)
    {
        // d is the distance to the Y. Its arms run from the hoist corners (0, 0) and (0, 1) to
        // (0.6, 0.5), and its stem runs on to the fly edge at x = 1.5.
        float d = MathF.Min(MathF.Min(Segment(x, y, 0, 0, 0.6f, 0.5f), Segment(x, y, 0, 1, 0.6f, 0.5f)),
            Segment(x, y, 0.6f, 0.5f, 1.5f, 0.5f));
        // Green is tested first, so the Y covers the wedge where they overlap.
        if (d < 0.1f) return new Color(0, 122, 77);
        // wedge measures how far x lies past the triangle's edge. The edge reaches x = 0.45 at
        // mid-height and x = 0 at |y - 0.5| = 0.33. For example, at x = 0.3 and y = 0.5, wedge =
        // 0.3 - 0.45 = -0.15, which is black.
        float wedge = x - 0.45f * (1 - MathF.Abs(y - 0.5f) / 0.33f);
        if (wedge < 0) return Black;
        // Past the wedge tips the edge moves to negative x, so without the 0.36 height limit this
        // 0.06 gold strip would run along the hoist edge.
        if (wedge < 0.06f && MathF.Abs(y - 0.5f) < 0.36f) return Gold;
        // The white border, 0.1 to 0.14 from the Y, is tested after the wedge and the gold, so
        // those two take priority near the hoist.
        if (d < 0.14f) return White;
        return y < 0.5f ? new Color(222, 56, 49) : new Color(0, 35, 149);
    }

    private static float Segment(float x, float y, float ax, float ay, float bx, float by)
    {
        float dx = bx - ax, dy = by - ay;
        // t projects the point onto the segment as a fraction of its length. Clamping t to 0..1
        // makes points beyond either end measure to that endpoint.
        float t = Math.Clamp(((x - ax) * dx + (y - ay) * dy) / (dx * dx + dy * dy), 0, 1);
        float px = x - ax - t * dx, py = y - ay - t * dy;
        return MathF.Sqrt(px * px + py * py);
    }

    /// <summary>Texture size in pixels and the number of samples per pixel along each axis.</summary>
    private const int TextureWidth = 48, TextureHeight = 32, Samples = 3;

    /// <summary>
    /// The cache is keyed by country code. Texture replaces an entry whose texture has been
    /// disposed instead of removing it.
    /// </summary>
    private static readonly Dictionary<string, Texture2D> Textures = [];

    /// <summary>The country for a two-letter code; null when unknown.</summary>
    public static Country? Find(string? code) =>
        !string.IsNullOrEmpty(code) ? Array.Find(All, c => c.Code == code) : null;

    /// <summary>The flag as a texture, built once by averaging the paint over each pixel's footprint.</summary>
    public static Texture2D? Texture(GraphicsDevice device, Country country)
    {
        // A cached texture is reused only while it is undisposed; otherwise a fresh one is built
        // and overwrites the entry.
        if (Textures.TryGetValue(country.Code, out var existing) && !existing.IsDisposed) return existing;
        // The buffer is row-major, indexed y * TextureWidth + x, with row 0 at the top, which is
        // the layout SetData expects.
        var colors = new Color[TextureWidth * TextureHeight];
        for (int y = 0; y < TextureHeight; y++)
        for (int x = 0; x < TextureWidth; x++)
        {
            var sum = Vector4.Zero;
            for (int sy = 0; sy < Samples; sy++)
            for (int sx = 0; sx < Samples; sx++)
            {
                // Sample offsets (sx + 0.5) / 3 fall at 1/6, 1/2 and 5/6 of a pixel. Scaling by
                // AspectRatio maps the 48 columns onto 0..1.5, so x = 0, sx = 0 gives 1/6 / 48 *
                // 1.5 ≈ 0.0052.
                float fx = (x + (sx + 0.5f) / Samples) / TextureWidth * AspectRatio;
                float fy = (y + (sy + 0.5f) / Samples) / TextureHeight;
                // Summing in Vector4 floats (0 to 1 per channel) lets nine samples add up without
                // byte overflow.
                sum += country.Paint(fx, fy).ToVector4();
            }
            // Dividing by 9 averages the samples. A pixel with three red and six white samples
            // comes out one third red, which softens every edge.
            colors[y * TextureWidth + x] = new Color(sum / (Samples * Samples));
        }
        var texture = new Texture2D(device, TextureWidth, TextureHeight);
        texture.SetData(colors);
        return Textures[country.Code] = texture;
    }

    /// <summary>
    /// 48 / 32 = 1.5; this ratio sets both the span of the paint coordinates and the drawn width.
    /// </summary>
    private const float AspectRatio = TextureWidth / (float)TextureHeight;

    /// <summary>Paints a flag's backing and art at 3:2. Returns the width placed, 0 for an unknown code, so the caller
    /// can flow whatever follows.</summary>
    public static float Flag(this UiCanvas ui, string? code, float x, float y, float h)
    {
        var country = Find(code);
        // An unknown, null or empty code draws nothing and takes no space.
        if (country is null) return 0;
        float width = h * AspectRatio;
        // The backing reaches 0.4 past each side as a translucent black frame at 35% opacity. It
        // is drawn first so the image covers its middle.
        ui.Fill(x - 0.4f, y - 0.4f, width + 0.8f, h + 0.8f, Color.Black * 0.35f);
        ui.Image(Texture(ui.Device, country)!, x, y, width, h);
        // The returned width leaves out the backing's 0.4 overhang.
        return width;
    }
}

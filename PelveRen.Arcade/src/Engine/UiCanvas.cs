/*
 * Draws UI shapes and text through one SpriteBatch in a 480-wide layout space that is mapped onto
 * a destination rectangle. Begin sets the offset and scale that At and Box apply to every later
 * call, so all drawing must happen between Begin and End. Straight parts are drawn with a
 * stretched one-pixel texture, and rounded parts with quarters of a generated anti-aliased circle.
 * Gradients come from a fading strip drawn twice. Text uses three font systems rasterised at
 * output scale, and Measure converts widths back to layout units; Wrap and Fit build on Measure to
 * wrap lines and cut them with an ellipsis.
 */
using FontStashSharp;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace PelveRen.Arcade.Engine;

/// <summary>The app's own colours.</summary>
public static class UiColors
{
    public static readonly Color Accent = new(255, 112, 67);
    public static readonly Color AccentDark = new(214, 74, 38);
    public static readonly Color Live = new(38, 208, 186);
    public static readonly Color Gold = new(255, 196, 64);
    public static readonly Color Text = new(240, 243, 250);
    public static readonly Color TextDim = new(160, 170, 192);
    public static readonly Color TextFaint = new(110, 120, 145);
    /// <summary>
    /// Multiplying a Color by a float scales every channel including alpha, so this gives a
    /// premultiplied translucent colour, which is what the AlphaBlend state used in Begin expects.
    /// </summary>
    public static readonly Color Glass = new Color(14, 18, 32) * 0.78f;
    public static readonly Color GlassLight = new Color(34, 42, 66) * 0.86f;
    public static readonly Color Line = new Color(255, 255, 255) * 0.12f;
    public static readonly Color Good = new(90, 220, 130);
    public static readonly Color Bad = new(255, 90, 90);
}

/// <summary>Smoothly rounded corners, shadows, gradients, rings and text, drawn with a sprite batch
/// in layout units scaled to the destination.</summary>
public sealed class UiCanvas : IDisposable
{
    /// <summary>The size overlays cover, in the games' own 480x270 pixels.</summary>
    public const int OverlayW = ArcadeContext.Width, OverlayH = ArcadeContext.Height;

    private readonly SpriteBatch _batch;
    private readonly Texture2D _pixel;
    private readonly Texture2D _circle;
    private readonly Texture2D _gradient;
    /// <summary>
    /// Font indexes this array with (int)UiWeight, so the enum values map to positions 0 to 2 in
    /// this order.
    /// </summary>
    private readonly FontSystem[] _fonts; // {Regular, SemiBold, ExtraBold}
    /// <summary>
    /// Set by Begin and read by At, Box, Line and Font. Before the first Begin the offset is zero
    /// and the scale is 1.
    /// </summary>
    private Vector2 _offset;
    private float _scale = 1f;

    public UiCanvas(GraphicsDevice device)
    {
        _batch = new SpriteBatch(device);
        _pixel = new Texture2D(device, 1, 1);
        _pixel.SetData(new[] { Color.White });
        _circle = Circle(device, 64); // the whole circle; a quarter of it fills one rounded corner
        _gradient = new Texture2D(device, 1, 64); // vertical, drawn stretched
        // Texel i holds white times (1 - i/63): row 0 is opaque and row 63 is fully transparent,
        // with alpha fading along with the colour.
        _gradient.SetData(Enumerable.Range(0, 64).Select(i => Color.White * (1f - i / 63f)).ToArray());
        _fonts = new[] { "Inter-Regular", "Inter-SemiBold", "Inter-ExtraBold" }
            .Select(LoadFont)
            .ToArray();
    }

    /// <summary>Load an embedded font from the assembly and register it with its own FontSystem.</summary>
    private static FontSystem LoadFont(string name)
    {
        // Each weight gets its own FontSystem, so the glyph caches for different sizes are kept
        // per weight.
        var fonts = new FontSystem(new FontSystemSettings
        {
            FontResolutionFactor = 1,
            KernelWidth = 0,
            KernelHeight = 0,
        });
        // Embedded resource names are "PelveRen.Fonts.<name>.ttf". A missing font throws here,
        // which makes the constructor fail.
        using var resource = typeof(UiCanvas).Assembly.GetManifestResourceStream("PelveRen.Fonts." + name + ".ttf")
            ?? throw new InvalidOperationException($"Font {name} is missing from the assembly.");
        // The font is copied into memory because AddFont is given a byte array, not a stream.
        using var stream = new MemoryStream();
        resource.CopyTo(stream);
        fonts.AddFont(stream.ToArray());
        return fonts;
    }

    private static Texture2D Circle(GraphicsDevice device, int size)
    {
        var pixels = new Color[size * size];
        var half = size / 2f;
        for (var y = 0; y < size; y++)
            for (var x = 0; x < size; x++)
            {
                // Distance from the pixel's centre to the texture centre. For size 64, half is 32.
                var distance = MathF.Sqrt((x + 0.5f - half) * (x + 0.5f - half) + (y + 0.5f - half) * (y + 0.5f - half));
                // Alpha is 1 inside the circle and ramps down over one pixel at the edge. A pixel
                // centre at distance 31.7 gets 0.3.
                pixels[y * size + x] = Color.White * Math.Clamp(half - distance, 0f, 1f);
            }
        var texture = new Texture2D(device, size, size);
        texture.SetData(pixels);
        return texture;
    }

    public GraphicsDevice Device => _batch.GraphicsDevice;

    public float Scale => _scale;

    public void Begin(Rectangle destination)
    {
        // The scale comes from the width alone, so a 1920-wide destination gives 4. The height is
        // taken as the matching 270 rows.
        _scale = destination.Width / 480f;
        _offset = new Vector2(destination.X, destination.Y);
        // Deferred sorting keeps call order, so later calls paint over earlier ones. LinearClamp
        // smooths the stretched circle and gradient textures.
        _batch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.LinearClamp,
            DepthStencilState.None, RasterizerState.CullNone);
    }

    public void End() => _batch.End();

    /// <summary>
    /// Maps layout units to output pixels. With a zero offset and scale 4, the point (10,5) becomes
    /// (40,20).
    /// </summary>
    private Vector2 At(float x, float y) => _offset + new Vector2(x, y) * _scale;

    private Rectangle Box(float x, float y, float w, float h)
    {
        var from = At(x, y);
        var to = At(x + w, y + h);
        // The position and the size are each rounded to whole pixels. At scale 2, x=10.1 and
        // w=20.2 give X 20 and width 40.
        return new Rectangle((int)MathF.Round(from.X), (int)MathF.Round(from.Y),
            (int)MathF.Round(to.X - from.X), (int)MathF.Round(to.Y - from.Y));
    }

    public void Fill(float x, float y, float w, float h, Color color)
        => _batch.Draw(_pixel, Box(x, y, w, h), color);

    public void Gradient(float x, float y, float w, float h, Color top, Color bottom)
    {
        var box = Box(x, y, w, h);
        // The top colour is drawn with the texture fading downward, then the bottom colour with it
        // flipped, fading upward. At the middle each contributes about half.
        _batch.Draw(_gradient, box, null, top);
        _batch.Draw(_gradient, box, null, bottom, 0, Vector2.Zero, SpriteEffects.FlipVertically, 0);
    }

    /// <summary>A filled rounded rectangle (<paramref name="radius"/> is in layout units).</summary>
    public void Round(float x, float y, float w, float h, float radius, Color color)
    {
        var box = Box(x, y, w, h);
        // The radius is capped at half the shorter side so corners never overlap. A 40x10 pixel
        // box with radius 8 at scale 2 wants 16 but gets 5.
        var r = (int)MathF.Round(Math.Min(radius * _scale, Math.Min(box.Width, box.Height) / 2f));
        // Below one pixel a corner would vanish, so a plain rectangle is drawn instead.
        if (r < 1)
        {
            _batch.Draw(_pixel, box, color);
            return;
        }
        // With the 64-pixel circle texture, part is 32, one quadrant.
        var part = _circle.Width / 2;
        // A centre strip of full height, then left and right strips between the corners. The
        // pieces do not overlap, so translucent colours are not doubled.
        _batch.Draw(_pixel, new Rectangle(box.X + r, box.Y, box.Width - 2 * r, box.Height), color);
        _batch.Draw(_pixel, new Rectangle(box.X, box.Y + r, r, box.Height - 2 * r), color);
        _batch.Draw(_pixel, new Rectangle(box.Right - r, box.Y + r, r, box.Height - 2 * r), color);
        // Each corner maps one quadrant of the circle into an r-by-r square, stretched or shrunk
        // as needed.
        _batch.Draw(_circle, new Rectangle(box.X, box.Y, r, r), new Rectangle(0, 0, part, part), color);
        _batch.Draw(_circle, new Rectangle(box.Right - r, box.Y, r, r), new Rectangle(part, 0, part, part), color);
        _batch.Draw(_circle, new Rectangle(box.X, box.Bottom - r, r, r), new Rectangle(0, part, part, part), color);
        _batch.Draw(_circle, new Rectangle(box.Right - r, box.Bottom - r, r, r), new Rectangle(part, part, part, part), color);
    }

    public void RoundOutline(float x, float y, float w, float h, float radius, float thickness, Color color, Color inside)
    {
        // The whole shape is painted in the outline colour, then covered by an inset shape in the
        // inside colour. The inner radius shrinks by the thickness so the band keeps an even
        // width. A translucent inside colour lets the outline colour show through.
        Round(x, y, w, h, radius, color);
        Round(x + thickness, y + thickness, w - 2 * thickness, h - 2 * thickness,
            Math.Max(0f, radius - thickness), inside);
    }

    /// <summary>
    /// A null colour means white, which draws the texture unchanged.
    /// </summary>
    public void Image(Texture2D texture, float x, float y, float w, float h, Color? color = null)
        => _batch.Draw(texture, Box(x, y, w, h), color ?? Color.White);

    public void Image(Texture2D texture, float x, float y, float w, float h, Rectangle source, Color? color = null)
        => _batch.Draw(texture, Box(x, y, w, h), source, color ?? Color.White);

    public void Line(float x0, float y0, float x1, float y1, float thickness, Color color)
    {
        var from = At(x0, y0);
        var delta = At(x1, y1) - from;
        var length = delta.Length();
        // Segments shorter than half an output pixel are skipped.
        if (length < 0.5f) return;
        // The one-pixel texture is rotated by the segment's angle. The origin (0, 0.5) centres the
        // thickness on the line, and the scale stretches it to the segment length and a thickness
        // of at least one pixel.
        _batch.Draw(_pixel, from, null, color, MathF.Atan2(delta.Y, delta.X),
            new Vector2(0, 0.5f), new Vector2(length, MathF.Max(1f, thickness * _scale)), SpriteEffects.None, 0);
    }

    /// <summary>A smooth ring drawn from line segments.</summary>
    public void Ring(float cx, float cy, float radius, float thickness, Color color)
    {
        const float fullTurn = MathF.Tau;
        // About 0.7 segments per output pixel of radius, clamped to 16 to 72. A radius of 20 at
        // scale 4 gives 56 segments.
        var segments = Math.Clamp((int)(radius * _scale * 0.7f), 16, 72);
        for (var i = 0; i < segments; i++)
        {
            // Each segment is a chord between two angles a full turn divided by segments apart.
            var a0 = i * fullTurn / segments;
            var a1 = (i + 1) * fullTurn / segments;
            Line(cx + MathF.Cos(a0) * radius, cy + MathF.Sin(a0) * radius,
                 cx + MathF.Cos(a1) * radius, cy + MathF.Sin(a1) * radius, thickness, color);
        }
    }

    public void Circle(float cx, float cy, float radius, Color color)
    {
        // The whole circle texture is stretched over the circle's bounding square.
        var box = Box(cx - radius, cy - radius, radius * 2, radius * 2);
        _batch.Draw(_circle, box, color);
    }

    /// <summary>A soft drop shadow beneath a panel.</summary>
    public void Shadow(float x, float y, float w, float h, float radius)
    {
        // Three layers are drawn, the largest (i=3) first, each 8% black and shifted down. Where
        // all three overlap the darkening is about 22%.
        for (var i = 3; i >= 1; i--)
            Round(x - i * 0.6f, y - i * 0.3f + 1.5f, w + i * 1.2f, h + i * 1.2f, radius + i, Color.Black * 0.08f);
    }

    /// <summary>A frosted card: rounded, soft shadow, faint top highlight.</summary>
    public void Panel(float x, float y, float w, float h, float radius = 6, Color? color = null)
    {
        Shadow(x, y, w, h, radius);
        Round(x, y, w, h, radius, color ?? UiColors.Glass);
        // A 0.6-unit highlight along the top edge, inset by the radius so it stays clear of the
        // curved corners.
        Fill(x + radius, y, w - 2 * radius, 0.6f, Color.White * 0.08f);
    }

    /// <summary>How much text grows beyond its resting size, 0 to 1.</summary>
    public float TextBoost { get; set; }

    /// <summary>The glyph size to rasterise at: the resting size plus the boost, capped.</summary>
    public float Size(float size) => size + TextBoost * Math.Min(size, 10f);

    // rasterise at the output resolution so text stays crisp at every render scale
    private SpriteFontBase Font(float size, UiWeight weight)
        => _fonts[(int)weight].GetFont(Math.Max(4f, Size(size) * _scale));

    /// <summary>
    /// The font is rasterised at Size times scale, so dividing by the scale returns layout units.
    /// With TextBoost 0.5, size 14 measures as 19 units and size 6 as 9.
    /// </summary>
    public float Measure(string text, float size, UiWeight weight = UiWeight.Regular)
        => Font(size, weight).MeasureString(text).X / _scale;

    /// <summary>Draw text; returns its width in layout units.</summary>
    public float Text(string text, float x, float y, float size, Color color,
        UiWeight weight = UiWeight.Regular, UiAlign align = UiAlign.Left)
    {
        var font = Font(size, weight);
        // This width is in output pixels; alignment shifts by it before the result is converted
        // back.
        var width = font.MeasureString(text).X;
        var position = At(x, y);
        if (align == UiAlign.Center) position.X -= width / 2f;
        else if (align == UiAlign.Right) position.X -= width;
        // Rounding the pen position to whole pixels keeps the glyphs crisp.
        _batch.DrawString(font, text, new Vector2(MathF.Round(position.X), MathF.Round(position.Y)), color);
        return width / _scale;
    }

    public float TextShadow(string text, float x, float y, float size, Color color,
        UiWeight weight = UiWeight.Bold, UiAlign align = UiAlign.Left)
    {
        // The shadow is drawn first, offset down and right in 45% black, so the real text paints
        // over it.
        Text(text, x + 0.5f, y + 0.7f, size, Color.Black * 0.45f, weight, align);
        return Text(text, x, y, size, color, weight, align);
    }

    /// <summary>Word-wrap the text to a maximum width (in layout units), drawing at most
    /// <paramref name="maxLines"/> lines from the given top; returns the total height used.</summary>
    public float Paragraph(string text, float x, float y, float width, float size, Color color,
        UiWeight weight = UiWeight.Regular, int maxLines = 2)
    {
        // The line height is 1.25 times the boosted size. Each line is passed through Fit again
        // because a single word can be wider than the width.
        var lines = Wrap(text, width, size, weight, maxLines);
        var lineHeight = Size(size) * 1.25f;
        for (var i = 0; i < lines.Count; i++)
            Text(Fit(lines[i], width, size, weight), x, y + i * lineHeight, size, color, weight);
        return lines.Count * lineHeight;
    }

    /// <summary>The height <see cref="Paragraph"/> would use, without drawing.</summary>
    public float ParagraphHeight(string text, float width, float size, UiWeight weight = UiWeight.Regular, int maxLines = 2)
        => Wrap(text, width, size, weight, maxLines).Count * Size(size) * 1.25f;

    private List<string> Wrap(string text, float width, float size, UiWeight weight, int maxLines)
    {
        var lines = new List<string>();
        var current = "";
        // Splitting drops empty entries, so runs of spaces collapse. Empty text yields no lines
        // and a height of zero.
        foreach (var word in text.Split(' ', StringSplitOptions.RemoveEmptyEntries))
        {
            var candidate = current.Length == 0 ? word : current + " " + word;
            // The first word on a line is always accepted, even if it is wider than the width on
            // its own.
            if (current.Length > 0 && Measure(candidate, size, weight) > width)
            {
                lines.Add(current);
                current = word;
            }
            else current = candidate;
        }
        if (current.Length > 0) lines.Add(current);
        if (lines.Count > maxLines)
        {
            lines[maxLines - 1] = Fit(string.Join(' ', lines.Skip(maxLines - 1)), width, size, weight);
            lines.RemoveRange(maxLines, lines.Count - maxLines);
        }
        return lines;
    }

    /// <summary>Cut text (with an ellipsis) so it fits the width, in layout units.</summary>
    public string Fit(string text, float width, float size, UiWeight weight = UiWeight.Regular)
    {
        // Text that already fits is returned unchanged, without an ellipsis.
        if (Measure(text, size, weight) <= width) return text;
        while (text.Length > 1 && Measure(text + "…", size, weight) > width) text = text[..^1];
        // Trailing spaces are trimmed so the ellipsis sits directly against the last word.
        return text.TrimEnd() + "…";
    }

    /// <summary>
    /// The canvas owns the batch, all three textures and the font systems, and releases every one
    /// of them here.
    /// </summary>
    public void Dispose()
    {
        _batch.Dispose();
        _pixel.Dispose();
        _circle.Dispose();
        _gradient.Dispose();
        foreach (var fonts in _fonts)
            fonts.Dispose();
    }
}

/*
 * Builds one white strip texture from the hex glyph table when constructed, then draws text by
 * copying each character's 5x7 cell from that strip, tinted and scaled. Order fixes each glyph's
 * slot in the strip, and the constructor and Draw both index by it, so the two always agree.
 * Measure is static and counts every character at one advance, which is also how Draw spaces them.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace PelveRen.Arcade.Engine;

/// <summary>
/// The games' small bitmap font: 5x7 capitals, digits and signs, 6 pixels a letter at scale 1.
/// Lower case is drawn as capitals, and a sign it doesn't have as a question mark.
/// </summary>
public sealed class PixelFont
{
    /// <summary>
    /// A glyph is drawn 5 wide; the advance of 6 leaves one blank column between letters.
    /// </summary>
    private const int GlyphW = 5, GlyphH = 7, Advance = 6;

    /// <summary>Seven rows a glyph, two hex digits a row, the top bit (0x10) the left pixel.</summary>
    private static readonly Dictionary<char, string> Glyphs = new()
    {
        [' '] = "00000000000000", ['!'] = "04040404040004", ['"'] = "0A0A0A00000000", ['#'] = "0A0A1F0A1F0A0A",
        ['$'] = "040F140E051E04", ['%'] = "18190204081303", ['&'] = "0C121408151A0D", ['\''] = "0C040800000000",
        ['('] = "02040808080402", [')'] = "08040202020408", ['*'] = "0004150E150400", ['+'] = "0004041F040400",
        [','] = "000000000C0408", ['-'] = "0000001F000000", ['.'] = "00000000000C0C", ['/'] = "00010204081000",
        ['0'] = "0E11131519110E", ['1'] = "040C040404040E", ['2'] = "0E11010204081F",
        ['3'] = "1F02040201110E", ['4'] = "02060A121F0202", ['5'] = "1F101E0101110E",
        ['6'] = "0608101E11110E", ['7'] = "1F010204080808", ['8'] = "0E11110E11110E", ['9'] = "0E11110F01020C",
        [':'] = "000C0C000C0C00", [';'] = "000C0C000C0408", ['<'] = "02040810080402", ['='] = "00001F001F0000",
        ['>'] = "08040201020408", ['?'] = "0E110102040004", ['@'] = "0E11010D15150E",
        ['A'] = "0E1111111F1111", ['B'] = "1E11111E11111E", ['C'] = "0E11101010110E",
        ['D'] = "1C12111111121C", ['E'] = "1F10101E10101F", ['F'] = "1F10101E101010",
        ['G'] = "0E11101711110F", ['H'] = "1111111F111111", ['I'] = "0E04040404040E",
        ['J'] = "0702020202120C", ['K'] = "11121418141211", ['L'] = "1010101010101F", ['M'] = "111B1515111111",
        ['N'] = "11111915131111", ['O'] = "0E11111111110E", ['P'] = "1E11111E101010", ['Q'] = "0E11111115120D",
        ['R'] = "1E11111E141211", ['S'] = "0F10100E01011E", ['T'] = "1F040404040404", ['U'] = "1111111111110E",
        ['V'] = "11111111110A04", ['W'] = "1111111515150A", ['X'] = "11110A040A1111",
        ['Y'] = "1111110A040404", ['Z'] = "1F01020408101F", ['['] = "0E08080808080E", [']'] = "0E02020202020E",
        ['_'] = "0000000000001F", ['·'] = "0000000C0C0000", ['×'] = "00110A040A1100", ['‹'] = "00020408040200",
        ['›'] = "00080402040800", ['−'] = "0000001F000000", ['–'] = "0000001F000000", ['°'] = "0C120C00000000",
    };

    /// <summary>
    /// A glyph's index in this string is its slot in the atlas; it is computed once, so every
    /// lookup sees the same order.
    /// </summary>
    private static readonly string Order = string.Concat(Glyphs.Keys);
    private readonly Texture2D _atlas;

    public PixelFont(GraphicsDevice device)
    {
        // One strip, a glyph every Advance pixels, white where the glyph is set.
        var pixels = new Color[Order.Length * Advance * GlyphH];
        // Glyph g fills columns g*6 to g*6+4 of the strip, and its sixth column stays clear.
        for (var g = 0; g < Order.Length; g++)
        {
            var rows = Glyphs[Order[g]];
            for (var y = 0; y < GlyphH; y++)
            {
                // Each row is two hex digits; the mask 0x10 >> x tests the left pixel at x 0 and
                // the right pixel at x 4.
                var bits = Convert.ToInt32(rows.Substring(y * 2, 2), 16);
                // The strip is stored row by row, so row y starts at y times the whole strip
                // width, not the glyph width.
                for (var x = 0; x < GlyphW; x++)
                    if ((bits & (0x10 >> x)) != 0) pixels[y * Order.Length * Advance + g * Advance + x] = Color.White;
            }
        }
        _atlas = new Texture2D(device, Order.Length * Advance, GlyphH);
        _atlas.SetData(pixels);
    }

    /// <summary>The width the text takes at this scale, in pixels.</summary>
    public static int Measure(string text, int scale = 1) => text.Length * Advance * scale;

    public void Draw(SpriteBatch batch, string text, int x, int y, Color color, int scale = 1)
    {
        for (var i = 0; i < text.Length; i++)
        {
            // Upper-casing first is what makes lower case draw as capitals.
            var c = char.ToUpperInvariant(text[i]);
            // A skipped space still takes its advance, because each position comes from i rather
            // than from a running x.
            if (c == ' ') continue;
            // A character without a glyph falls back to the question mark's slot.
            var g = Order.IndexOf(Glyphs.ContainsKey(c) ? c : '?');
            // Only the 5x7 cell is copied, stretched by scale; for example, at scale 2 each letter
            // is 10 by 14 and starts 12 after the last.
            batch.Draw(_atlas, new Rectangle(x + i * Advance * scale, y, GlyphW * scale, GlyphH * scale),
                new Rectangle(g * Advance, 0, GlyphW, GlyphH), color);
        }
    }
}

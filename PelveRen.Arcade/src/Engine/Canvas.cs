/*
 * Draws filled boxes, outlines, lines and pixel-font text through one SpriteBatch, making every
 * shape from the single pixel texture stretched, tinted and, for lines, rotated.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace PelveRen.Arcade.Engine;

public sealed class Canvas
{
    public Canvas(SpriteBatch batch, Texture2D pixel, PixelFont font)
    {
        Batch = batch;
        Pixel = pixel;
        Font = font;
    }

    public SpriteBatch Batch { get; }
    public Texture2D Pixel { get; }
    public PixelFont Font { get; }

    public void Fill(int x, int y, int w, int h, Color color) =>
        Batch.Draw(Pixel, new Rectangle(x, y, w, h), color);

    /// <summary>
    /// Four one-pixel edges whose corners overlap: at (0,0) with w 10 and h 5, the bottom edge is
    /// row 4 and the right edge is column 9.
    /// </summary>
    public void Rect(int x, int y, int w, int h, Color color)
    {
        Fill(x, y, w, 1, color);
        Fill(x, y + h - 1, w, 1, color);
        Fill(x, y, 1, h, color);
        Fill(x + w - 1, y, 1, h, color);
    }

    /// <summary>
    /// The pixel is stretched by the segment's length along its x axis and by thickness across,
    /// then turned by the segment's angle about its top-left, so thickness grows to one side of the
    /// a-b line.
    /// </summary>
    public void Line(Vector2 a, Vector2 b, Color color, float thickness = 1f)
    {
        Vector2 delta = b - a;
        Batch.Draw(Pixel, a, null, color, MathF.Atan2(delta.Y, delta.X), Vector2.Zero, new Vector2(delta.Length(), thickness), SpriteEffects.None, 0f);
    }

    public void Text(string text, int x, int y, Color color, int scale = 1) =>
        Font.Draw(Batch, text, x, y, color, scale);

    public void TextRight(string text, int right, int y, Color color, int scale = 1) =>
        Font.Draw(Batch, text, right - PixelFont.Measure(text, scale), y, color, scale);

    /// <summary>
    /// The halved width rounds toward zero: text 25 wide centred on 100 starts at 88.
    /// </summary>
    public void TextCentered(string text, int centerX, int y, Color color, int scale = 1) =>
        Font.Draw(Batch, text, centerX - PixelFont.Measure(text, scale) / 2, y, color, scale);

    /// <summary>
    /// The shadow is offset by the scale on both axes and drawn first, so the text lies over it.
    /// </summary>
    public void TextShadowCentered(string text, int centerX, int y, Color color, int scale = 1)
    {
        TextCentered(text, centerX + scale, y + scale, Color.Black * 0.8f, scale);
        TextCentered(text, centerX, y, color, scale);
    }
}

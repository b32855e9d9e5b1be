/*
 * Turns a letter grid into a small car texture: each letter maps to a color, with the body and
 * side colors coming from the caller's color, and other letters fixed. The rows are flattened top
 * row first into one pixel array and uploaded to a new texture.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Linq;

namespace PelveRen.Arcade.Games.PixelSprint;

/// <summary>Procedural car sprites in a given body color: a small body with
/// darker sides, a dark cockpit, black wheels and light headlamps.</summary>
public static class CarSprites
{
    /// <summary>
    /// Width is read from the first row alone, so every row must be the same length.
    /// </summary>
    static readonly string[] Pattern =
    [
        "..KK....KK..",
        ".DBBBBBBBBD.",
        "DDBBBGGBBBBW",
        "DDBBBGGBBBBB",
        "DDBBBGGBBBBW",
        ".DBBBBBBBBD.",
        "..KK....KK.."
    ];

    /// <summary>A matching smaller sprite.</summary>
    static readonly string[] SmallPattern =
    [
        ".KK...KK.",
        "DBBBGBBBW",
        "DBBBGBBBB",
        "DBBBGBBBW",
        ".KK...KK."
    ];

    public static Texture2D Create(GraphicsDevice device, Color body, bool small = false)
    {
        var art = small ? SmallPattern : Pattern;
        var width = art[0].Length;
        var height = art.Length;
        // Sides sit 45% of the way to black: a body of (200, 0, 0) gives a shade of about (110, 0,
        // 0).
        var shade = Color.Lerp(body, Color.Black, 0.45f);
        // Any character other than the five letters, such as '.', becomes a transparent pixel.
        var pixels = art.SelectMany(row => row.Select(ch => ch switch
        {
            'B' => body,
            'D' => shade,
            'G' => new Color(30, 40, 70),
            'K' => new Color(15, 15, 15),
            'W' => new Color(255, 250, 200),
            _ => Color.Transparent
        })).ToArray();
        Texture2D tex = new(device, width, height);
        tex.SetData(pixels);
        return tex;
    }
}

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace PelveRen.Arcade.Games.WattInvaders;

/// <summary>Sprite art as text: 'B' is the body, 'E' the white eyes, 'W' always white, '#' the shield
/// stone. Invaders are coloured by row.</summary>
public static class InvaderSprites
{
    /// <summary>
    /// The invader frames are 10×8, matching InvaderW and InvaderH, with a blank last row. Palette
    /// has no entry for '.' or '#'.
    /// </summary>
    public static readonly string[] Cog1 =   // first frame
    [
        "...B..B...",
        "..BBBBBB..",
        ".BBEBBEBB.",
        "BBBBBBBBBB",
        ".BBBBBBBB.",
        "..BBBBBB..",
        "...B..B...",
        "..........",
    ];

    /// <summary>
    /// Same 10×8 size as the first frame, so either frame fits the same cell.
    /// </summary>
    public static readonly string[] Cog2 =   // second frame
    [
        "..B....B..",
        "..BBBBBB..",
        "BBBEBBEBBB",
        ".BBBBBBBB.",
        "BBBBBBBBBB",
        "..BBBBBB..",
        "..B....B..",
        "..........",
    ];

    /// <summary>
    /// The wheel's first frame, also 10×8, with 'E' eyes drawn white by Palette.
    /// </summary>
    public static readonly string[] Wheel1 =   // first frame
    [
        "..BBBBBB..",
        ".B..BB..B.",
        "B.E.BB.E.B",
        "BBBBBBBBBB",
        "B...BB...B",
        ".B..BB..B.",
        "..BBBBBB..",
        "..........",
    ];

    /// <summary>
    /// The second frame keeps the first frame's outline rows, so the wheel does not shift between
    /// frames.
    /// </summary>
    public static readonly string[] Wheel2 =   // second frame
    [
        "..BBBBBB..",
        ".BB....BB.",
        "B.EB..BE.B",
        "B...BB...B",
        "B.B....B.B",
        ".BB....BB.",
        "..BBBBBB..",
        "..........",
    ];

    /// <summary>
    /// The helmet's first frame, also 10×8.
    /// </summary>
    public static readonly string[] Helmet1 =   // first frame
    [
        "...BBBB...",
        ".BBBBBBBB.",
        "BBEBBBBEBB",
        "BBBBBBBBBB",
        "..BBBBBB..",
        ".BB.BB.BB.",
        "BB......BB",
        "..........",
    ];

    /// <summary>
    /// The helmet's frames differ only in the bottom rows.
    /// </summary>
    public static readonly string[] Helmet2 =   // second frame
    [
        "...BBBB...",
        ".BBBBBBBB.",
        "BBEBBBBEBB",
        "BBBBBBBBBB",
        "..BBBBBB..",
        "..BB..BB..",
        ".BB....BB.",
        "..........",
    ];

    /// <summary>The rider's ship.</summary>
    public static readonly string[] Ship =
    [
        "......W......",
        ".....WWW.....",
        ".....WWW.....",
        ".BBBBBBBBBBB.",
        "BBBBBBBBBBBBB",
        "BBBEBBBBBEBBB",
        "BBBBBBBBBBBBB",
        "BB.........BB",
    ];

    /// <summary>The saucer that crosses the top of the screen.</summary>
    public static readonly string[] Ufo =
    [
        "......BBBB......",
        "...BBBBBBBBBB...",
        "..BBBBBBBBBBBB..",
        ".BBEBBEBBEBBEBB.",
        "BBBBBBBBBBBBBBBB",
        "..BBB..BB..BBB..",
        "...B........B...",
    ];

    /// <summary>A shield: '#' pixels with a slot cut out at the bottom centre.</summary>
    public static readonly string[] Shield =
    [
        "....##############....",
        "...################...",
        "..##################..",
        ".####################.",
        "######################",
        "######################",
        "######################",
        "######################",
        "######################",
        "######################",
        "######################",
        "######################",
        "#######........#######",
        "######..........######",
        "######..........######",
        "######..........######",
    ];

    /// <summary>Row 0 is the cog, 1–2 the wheel, 3–4 the helmet.</summary>
    public static readonly Color[] RowColors =
    [
        new(90, 230, 255), new(255, 90, 200), new(255, 90, 200), new(255, 220, 60), new(255, 220, 60),
    ];

    /// <param name="body">The colour of 'B'; 'E' and 'W' are always white.</param>
    public static Dictionary<char, Color> Palette(Color body) => new()
    {
        ['B'] = body,
        ['E'] = Color.White,
        ['W'] = Color.White,
    };

    /// <summary>
    /// Only the 'B', 'E' and 'W' sprites: the 13×8 ship and 16×7 saucer are included, but Shield,
    /// made of '#', is not.
    /// </summary>
    public static IEnumerable<string[]> All => [Cog1, Cog2, Wheel1, Wheel2, Helmet1, Helmet2, Ship, Ufo];
}

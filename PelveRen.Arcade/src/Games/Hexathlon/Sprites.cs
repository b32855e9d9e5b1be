/*
 * Defines character-grid pixel art for the athlete's poses and the track props, with palettes that
 * map each character to a color. AthleteTextures passes each athlete grid through PixelArt.Create
 * with one palette. The vest color is the palette's only variable entry, so the same frames
 * produce differently colored athletes. The baked textures are owned by that object and released
 * together in Dispose. Running picks between the two run frames according to the distance covered,
 * which gives a stride that follows movement rather than time.
 */
using PelveRen.Arcade.Engine;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace PelveRen.Arcade.Games.Hexathlon;

public static class HexSprites
{
    /// <summary>
    /// The poses come in the same order as the textures in AthleteTextures. Because the property is
    /// expression-bodied, each read builds a new sequence.
    /// </summary>
    public static IEnumerable<string[]> AthleteFrames => [Run1, Run2, Set, Jump, Throw];

    /// <summary>
    /// Each call returns a new dictionary. Only 'Y' depends on the argument, so PlayerVest and
    /// RivalVest give two teams from the same grids.
    /// </summary>
    public static Dictionary<char, Color> AthletePalette(Color vest) => new()
    {
        ['h'] = new(70, 45, 25),         // hair
        ['S'] = new(240, 190, 140),      // skin
        ['Y'] = vest,                    // vest (team colors)
        ['n'] = new(245, 245, 245),      // vest trim
        ['B'] = new(30, 30, 70),         // shorts
        ['K'] = new(250, 250, 250),      // shoes
    };

    /// <summary>
    /// Every athlete frame is 17 rows of 12 characters, so all poses share one size. Run1 and Run2
    /// are the two frames that Running alternates between.
    /// </summary>
    public static readonly string[] Run1 =
    [
        "....hhh.....",
        "...hSSSh....",
        "...SSSSS....",
        "....SSS.....",
        "...YYYYY....",
        "..SYYYYYS...",
        ".S.YnnYY.S..",
        "S..YnnYY..S.",
        "...YYYYY....",
        "...BBBBB....",
        "...BBBBBB...",
        "..SS...SS...",
        ".SS.....SS..",
        "SS.......SS.",
        "S.........S.",
        "S..........S",
        "KK........KK",
    ];
    public static readonly string[] Run2 =
    [
        "....hhh.....",
        "...hSSSh....",
        "...SSSSS....",
        "....SSS.....",
        "...YYYYY....",
        "...YYYYYS...",
        "...YnnYY.S..",
        "..SYnnYY....",
        "...YYYYY....",
        "...BBBBB....",
        "...BBBBB....",
        "....SSS.....",
        "....SS.S....",
        "...SS..S....",
        "...S...SS...",
        "...S....S...",
        "..KK....KK..",
    ];
    /// <summary>
    /// The top six rows are empty so the crouched figure keeps the 17-row height. Its shoe row
    /// stays on the same bottom line as the other poses.
    /// </summary>
    public static readonly string[] Set =
    [
        "............",
        "............",
        "............",
        "............",
        "............",
        "............",
        ".......hhh..",
        "......hSSSh.",
        "...YYYYYSSS.",
        "..YYYYYYYS..",
        ".BBYnnYY.S..",
        ".BBBYYY..S..",
        ".SS...S..S..",
        ".S....S..S..",
        ".S...SS..SS.",
        ".S...S....S.",
        ".KK..KK...KK",
    ];
    public static readonly string[] Jump =
    [
        "....hhh.....",
        "...hSSSh....",
        "S..SSSSS..S.",
        ".S..SSS..S..",
        "..SYYYYYS...",
        "...YYYYY....",
        "...YnnYY....",
        "...YnnYY....",
        "...YYYYY....",
        "...BBBBBSS..",
        "...BBBBB.SS.",
        "..SS......SK",
        ".SS.......KK",
        "SS..........",
        "KK..........",
        "............",
        "............",
    ];
    /// <summary>
    /// This pose matches Run1 except in the arm rows: the left arm is drawn straight out in row 5
    /// instead of hanging down.
    /// </summary>
    public static readonly string[] Throw =
    [
        "....hhh.....",
        "...hSSSh....",
        "...SSSSS....",
        "....SSS.....",
        "...YYYYY....",
        "SSSYYYYYS...",
        "...YnnYY.S..",
        "...YnnYY..S.",
        "...YYYYY....",
        "...BBBBB....",
        "...BBBBBB...",
        "..SS...SS...",
        ".SS.....SS..",
        "SS.......SS.",
        "S.........S.",
        "S..........S",
        "KK........KK",
    ];

    // Track props.
    public static readonly string[] Hurdle =
    [
        "WWWWWWWW",
        "RRRRRRRR",
        "WWWWWWWW",
        "W......W",
        "W......W",
        "W......W",
        "W......W",
        "W......W",
        "W......W",
        "KK....KK",
    ];
    /// <summary>
    /// Like Hurdle, this grid uses only letters from PropPalette, not the athlete palette.
    /// </summary>
    public static readonly string[] Flag =
    [
        "RRRR.",
        "RRRRR",
        "RRRR.",
        "W....",
        "W....",
        "W....",
        "W....",
        "W....",
    ];
    /// <summary>
    /// This palette is shared by Hurdle and Flag. Its 'K' is a dark color, unlike the white shoe
    /// 'K' in AthletePalette.
    /// </summary>
    public static readonly Dictionary<char, Color> PropPalette = new()
    {
        ['W'] = new(245, 245, 245), ['R'] = new(230, 50, 50), ['K'] = new(40, 40, 40),
    };

    public static readonly Color PlayerVest = new(255, 215, 40);
    public static readonly Color RivalVest = new(230, 60, 60);
}

/// <summary>The five athlete poses baked once per vest color.</summary>
public sealed class AthleteTextures : IDisposable
{
    public Texture2D Run1 { get; }
    public Texture2D Run2 { get; }
    public Texture2D Set { get; }
    public Texture2D Jump { get; }
    public Texture2D Throw { get; }

    /// <summary>
    /// One palette is built and reused for all five frames. The resulting textures belong to this
    /// instance until Dispose.
    /// </summary>
    public AthleteTextures(GraphicsDevice device, Color vest)
    {
        var pal = HexSprites.AthletePalette(vest);
        Run1 = PixelArt.Create(device, HexSprites.Run1, pal);
        Run2 = PixelArt.Create(device, HexSprites.Run2, pal);
        Set = PixelArt.Create(device, HexSprites.Set, pal);
        Jump = PixelArt.Create(device, HexSprites.Jump, pal);
        Throw = PixelArt.Create(device, HexSprites.Throw, pal);
    }

    /// <summary>
    /// The frame flips each time distance crosses a multiple of 1.1. For example, 0.5 gives 0 and
    /// Run1, 1.2 gives 1 and Run2, and 2.3 gives 2 and Run1 again.
    /// </summary>
    public Texture2D Running(double distance) => (int)(distance / 1.1) % 2 == 0 ? Run1 : Run2;

    public void Dispose()
    {
        // This releases all five textures, so the properties must not be drawn after disposal.
        foreach (var t in new[] { Run1, Run2, Set, Jump, Throw })
            t.Dispose();
    }
}

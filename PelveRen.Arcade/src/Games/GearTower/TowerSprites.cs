/*
 * `[[PelveRen.Arcade/src/Games/GearTower/TowerSprites.cs]]`
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace PelveRen.Arcade.Games.GearTower;

/// Pixel-art sprites, one palette letter per pixel; every letter in Colors
/// is used by at least one of them.
public static class TowerSprites
{
    /// <summary>
    /// Keys are case-sensitive, so upper and lower case of a letter are separate entries, often a
    /// light and dark shade of one part, as with H and h on the cap. '.' has no entry.
    /// </summary>
    public static readonly Dictionary<char, Color> Colors = new()
    {
        ['H'] = new(60, 200, 255), ['h'] = new(30, 120, 180),  // cap
        ['V'] = new(20, 20, 30),                               // visor
        ['S'] = new(255, 200, 150),                            // skin
        ['Y'] = new(255, 220, 40), ['y'] = new(200, 160, 20),  // jersey
        ['B'] = new(30, 30, 40), ['K'] = new(240, 240, 240),   // shorts, shoes
        ['T'] = new(70, 70, 82), ['G'] = new(200, 200, 215),   // tire
        ['g'] = new(255, 200, 60),                             // rim
        ['M'] = new(150, 160, 175), ['m'] = new(90, 95, 110),  // robot body
        ['R'] = new(255, 40, 40), ['W'] = new(230, 230, 230),  // robot eye, teeth
        ['L'] = new(60, 255, 120),                             // robot lights
        ['A'] = new(120, 130, 145),                            // robot arm
        ['O'] = new(255, 210, 50), ['o'] = new(200, 150, 20),  // cup
        ['r'] = new(240, 60, 90),                              // heart
        ['C'] = new(255, 120, 20), ['c'] = new(170, 70, 10),   // cone
        ['w'] = new(250, 250, 250),                            // cone stripes
        ['X'] = new(170, 110, 50), ['x'] = new(105, 65, 28),   // crate
        ['F'] = new(255, 235, 90), ['f'] = new(255, 120, 30),  // spark
        ['e'] = new(255, 255, 255),                            // spark sparkle
        ['b'] = new(80, 200, 255), ['n'] = new(240, 240, 240), // water bottle
    };
    /// <summary>
    /// 7 wide by 9 tall; the w rows form the stripes between the C bands.
    /// </summary>
    public static readonly string[] Cone =
    [
        "...C...",
        "..CCC..",
        "..www..",
        "..CCC..",
        ".CCCCC.",
        ".wwwww.",
        ".CCCCC.",
        "CCCCCCC",
        "ccccccc",
    ];

    /// <summary>
    /// 10 by 10: a dark x border around a lighter X fill, with a diagonal cross drawn in x.
    /// </summary>
    public static readonly string[] Crate =
    [
        "xxxxxxxxxx",
        "xXXXXXXXXx",
        "xXxXXXXxXx",
        "xXXxXXxXXx",
        "xXXXxxXXXx",
        "xXXXxxXXXx",
        "xXXxXXxXXx",
        "xXxXXXXxXx",
        "xXXXXXXXXx",
        "xxxxxxxxxx",
    ];

    // Two frames of the spark.
    public static readonly string[] Spark1 =
    [
        "...F...",
        ".f.F.f.",
        "..fFf..",
        "FFFeFFF",
        "..fFf..",
        ".f.F.f.",
        "...F...",
    ];

    /// <summary>
    /// Same 7x7 box and centre e as Spark1; only the outermost points move from the axes to the
    /// corners, so alternating the two makes the spark flicker.
    /// </summary>
    public static readonly string[] Spark2 =
    [
        "F.....F",
        ".f.F.f.",
        "..fFf..",
        ".FFeFF.",
        "..fFf..",
        ".f.F.f.",
        "F.....F",
    ];

    /// <summary>
    /// Reuses w, also used for the cone stripes, for the two bands on the body.
    /// </summary>
    public static readonly string[] Bottle =          // 5x9
    [
        ".nnn.",
        "..b..",
        ".bbb.",
        "bbbbb",
        "bwwwb",
        "bbbbb",
        "bwwwb",
        "bbbbb",
        ".bbb.",
    ];

    /// <summary>
    /// All four rider poses are 12 wide by 16 tall. Walk1, Walk2 and Jump share their first four
    /// rows, so the head stays still when frames alternate.
    /// </summary>
    public static readonly string[] Walk1 =           // rider, feet apart
    [
        "....hHHh....",
        "...hHHHHHh..",
        "...HHHHHHHV.",
        "....SSSSSV..",
        "....SSSSS...",
        "...yYYYY....",
        "..yYYYYYYS..",
        "..yYYYYYY...",
        "..SYYYYYY...",
        "...YYYYY....",
        "...BBBBB....",
        "...BBBBBB...",
        "..SS...SS...",
        ".SS.....SS..",
        ".SS......S..",
        "KK.......KK.",
    ];

    /// <summary>
    /// Matches Walk1 down to the shoulders and differs below with the legs drawn together;
    /// alternating the two gives a two-step walk.
    /// </summary>
    public static readonly string[] Walk2 =           // feet together
    [
        "....hHHh....",
        "...hHHHHHh..",
        "...HHHHHHHV.",
        "....SSSSSV..",
        "....SSSSS...",
        "...yYYYY....",
        "...YYYYYS...",
        "...YYYYYY...",
        "...SYYYYY...",
        "...YYYYY....",
        "...BBBBB....",
        "...BBBBB....",
        "....SSS.....",
        "....SSS.....",
        "....SS.S....",
        "...KK.KK....",
    ];

    /// <summary>
    /// The bottom row is empty, so the feet sit one row higher than in the walking frames.
    /// </summary>
    public static readonly string[] Jump =            // rider, legs up, arms out
    [
        "....hHHh....",
        "...hHHHHHh..",
        "...HHHHHHHV.",
        "....SSSSSV..",
        "..S.SSSSS.S.",
        "..SyYYYYYYS.",
        "...YYYYYYY..",
        "...YYYYYYY..",
        "...YYYYYY...",
        "...YYYYY....",
        "...BBBBB....",
        "..BBBBBBB...",
        "..SS...SS...",
        "...SS.SS....",
        "..KK...KK...",
        "............",
    ];

    /// <summary>
    /// Unlike the other three rider poses it has no V visor pixels, and the S hands reach the top
    /// row.
    /// </summary>
    public static readonly string[] Climb =           // rider, arms up
    [
        "..S......S..",
        "..S.hHHh.S..",
        "..ShHHHHhS..",
        "..SHHHHHHS..",
        "..YHHHHHHY..",
        "..YYYYYYYY..",
        "...YYYYYY...",
        "...YYYYYY...",
        "...YYYYYY...",
        "...YYYYYY...",
        "...BBBBBB...",
        "...BBBBBB...",
        "...SS..SS...",
        "...SS..SS...",
        "...SS...S...",
        "...KK...KK..",
    ];

    /// <summary>
    /// 8x8 with the g hub in the centre; turning it when drawn supplies the rest of the spin.
    /// </summary>
    public static readonly string[] Tire =            // one frame of the spin
    [
        "..TTTT..",
        ".TTTTTT.",
        "TTGTTGTT",
        "TTTggTTT",
        "TTTggTTT",
        "TTGTTGTT",
        ".TTTTTT.",
        "..TTTT..",
    ];

    public static readonly string[] Robot =           // 24x19
    [
        "........mmmmmmmm........",
        ".......mMMMMMMMMm.......",
        ".......MMRRMMRRMM.......",
        ".......MMRRMMRRMM.......",
        ".......MMMMMMMMMM.......",
        ".......MMWmWmWmMM.......",
        "........mMMMMMMm........",
        ".....mmmmmmmmmmmmmm.....",
        "...AAmMMMMMMMMMMMMMmAA..",
        "..AAAmMMLMMLMMLMMMMmAAA.",
        "..AA.mMMMMMMMMMMMMMm.AA.",
        "..AA.mMMMMMMMMMMMMMm.AA.",
        "..AA.mMMMMMMMMMMMMMm.AA.",
        ".AAA.mmmmmmmmmmmmmmm.AAA",
        ".AA...mMMm.....mMMm...AA",
        "......mMMm.....mMMm.....",
        "......mMMm.....mMMm.....",
        ".....mMMMm.....mMMMm....",
        ".....mmmmm.....mmmmm....",
    ];

    /// <summary>
    /// Same 24x19 size as Robot, with the head, body and legs in the same columns; only the A arm
    /// pixels move, so swapping the two keeps the body in place.
    /// </summary>
    public static readonly string[] RobotThrow =      // arms up
    [
        "..AA....mmmmmmmm....AA..",
        "..AA...mMMMMMMMMm...AA..",
        "..AA...MMRRMMRRMM...AA..",
        "..AA...MMRRMMRRMM...AA..",
        "..AA...MMMMMMMMMM...AA..",
        "..AA...MMWmWmWmMM...AA..",
        "..AA....mMMMMMMm....AA..",
        "..AAAmmmmmmmmmmmmmmAAA..",
        "....AmMMMMMMMMMMMMMmA...",
        ".....mMMLMMLMMLMMMMm....",
        ".....mMMMMMMMMMMMMMm....",
        ".....mMMMMMMMMMMMMMm....",
        ".....mMMMMMMMMMMMMMm....",
        ".....mmmmmmmmmmmmmmm....",
        "......mMMm.....mMMm.....",
        "......mMMm.....mMMm.....",
        "......mMMm.....mMMm.....",
        ".....mMMMm.....mMMMm....",
        ".....mmmmm.....mmmmm....",
    ];

    /// <summary>
    /// 10 wide by 12 tall; o marks the darker shading on the cup.
    /// </summary>
    public static readonly string[] Trophy =
    [
        "OOOOOOOOOO",
        "OoOOOOOOoO",
        "O.OOOOOO.O",
        "O.OOOOOO.O",
        ".OoOOOOoO.",
        "..OOOOOO..",
        "...oOOo...",
        "....OO....",
        "....OO....",
        "...oOOo...",
        "..OOOOOO..",
        "..oooooo..",
    ];

    /// <summary>
    /// 7 by 6, drawn in the single colour r.
    /// </summary>
    public static readonly string[] Heart =
    [
        ".rr.rr.",
        "rrrrrrr",
        "rrrrrrr",
        ".rrrrr.",
        "..rrr..",
        "...r...",
    ];

    /// <summary>
    /// Expression-bodied, so each read builds a new collection. It lists all 14 sprite arrays, and
    /// a new sprite is left out until it is added here.
    /// </summary>
    public static IEnumerable<string[]> All =>
        [Walk1, Walk2, Jump, Climb, Tire, Robot, RobotThrow, Trophy, Heart, Cone, Crate, Spark1, Spark2, Bottle];
}

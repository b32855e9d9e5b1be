/*
 * Defines five outdoor sky themes and appends them to the first five shared SkyTheme entries,
 * making a ten-item list. A saved ride picks its theme by seed: the absolute seed modulo the list
 * length, so seed 7 gives index 7 (LavenderCoast) and seed -13 gives index 3, one of the shared
 * skies. Because the pick is by position, reordering or inserting themes changes which theme an
 * existing seed yields. Slicing the shared list with [..5] needs it to hold at least five themes.
 */
namespace PelveRen.Arcade.Games.OpenRoad;

using PelveRen.Arcade.Games.SkyRings;
using Microsoft.Xna.Framework;

// A ride's own dress on the shared sky dressing (SkyTheme): the first five shared skies,
// then five outdoor worlds.
public static class RideThemes
{
    /// <summary>
    /// Vector3.Normalize scales the sun direction to unit length, so only the ratio 70:35:60
    /// matters and not the size of the numbers. This theme has five field colours and a flower list
    /// of four, where the warmer themes below carry fewer.
    /// </summary>
    public static readonly SkyTheme SpringMorning = new(
        "SPRING MORNING",
        SkyTop: new Color(95, 160, 235), Horizon: new Color(215, 232, 245), SunColor: new Color(255, 250, 230),
        SunDirection: Vector3.Normalize(new Vector3(70, 35, 60)),
        Light: new Color(255, 248, 235), Ambient: new Color(135, 145, 160),
        Fields: [new Color(245, 215, 40), new Color(130, 195, 80), new Color(110, 180, 70), new Color(160, 205, 95), new Color(140, 110, 80)], Grass: new Color(120, 190, 80),
        HighGrass: new Color(95, 160, 70),
        Rock: new Color(140, 140, 135), Snow: new Color(250, 250, 255), SnowLine: 175,
        Trees: [new Color(70, 150, 60), new Color(90, 165, 70), new Color(60, 135, 55)],
        Water: new Color(80, 150, 225), Sand: new Color(220, 205, 160), Night: false, Season: "spring",
        Flowers: [Color.White, new Color(255, 220, 60), new Color(240, 140, 190), new Color(180, 140, 230)],
        0.45f, 1f);

    /// <summary>
    /// The sun vector is written near unit length already and is still normalized; its y component
    /// of 0.85 outweighs the other two. Its Season is left empty, as MistyHighlands' is.
    /// </summary>
    public static readonly SkyTheme HighSummer = new(
        "HIGH SUMMER",
        SkyTop: new Color(40, 110, 220), Horizon: new Color(175, 210, 245), SunColor: new Color(255, 252, 235),
        SunDirection: Vector3.Normalize(new Vector3(-0.2f, 0.85f, 0.4f)),
        Light: new Color(255, 250, 235), Ambient: new Color(125, 135, 155),
        Fields: [new Color(220, 190, 70), new Color(110, 170, 55), new Color(200, 160, 60), new Color(90, 150, 50), new Color(235, 205, 90)],
        Grass: new Color(85, 155, 55), HighGrass: new Color(70, 130, 50),
        Rock: new Color(135, 128, 120), Snow: new Color(245, 248, 255), SnowLine: 180,
        Trees: [new Color(35, 105, 40), new Color(50, 120, 45), new Color(30, 90, 45)],
        Water: new Color(40, 120, 210), Sand: new Color(225, 210, 160), Night: false, Season: "",
        Flowers: [new Color(255, 230, 60), new Color(230, 60, 50), Color.White],
        0.2f, 1f);

    /// <summary>
    /// Three of the five field colours are purples, which dominate the fields. It is the only one
    /// of the five outdoor themes whose sun direction has a negative z component.
    /// </summary>
    public static readonly SkyTheme LavenderCoast = new(
        "LAVENDER COAST",
        SkyTop: new Color(70, 130, 215), Horizon: new Color(230, 220, 215), SunColor: new Color(255, 240, 210),
        SunDirection: Vector3.Normalize(new Vector3(50, 55, -30)),
        Light: new Color(255, 238, 215), Ambient: new Color(130, 125, 145),
        Fields: [new Color(150, 110, 200), new Color(165, 125, 210), new Color(215, 185, 90), new Color(140, 100, 190), new Color(225, 190, 50)],
        Grass: new Color(150, 165, 85), HighGrass: new Color(125, 135, 80),
        Rock: new Color(195, 180, 160), Snow: new Color(250, 250, 250), SnowLine: 200,
        Trees: [new Color(100, 130, 80), new Color(85, 115, 70), new Color(120, 140, 90)],
        Water: new Color(40, 150, 190), Sand: new Color(235, 220, 180), Night: false, Season: "lavender",
        Flowers: [new Color(170, 120, 220), Color.White, new Color(250, 210, 80)],
        0.15f, 1f);

    /// <summary>
    /// The sky top and light are greyer than in the other themes, and it is the only one of the
    /// five whose final positional argument is 0.55f rather than 1f. Its fields list four colours,
    /// one fewer than the first three themes.
    /// </summary>
    public static readonly SkyTheme MistyHighlands = new(
        "MISTY HIGHLANDS",
        SkyTop: new Color(120, 135, 160), Horizon: new Color(200, 205, 210), SunColor: new Color(255, 250, 240),
        SunDirection: Vector3.Normalize(new Vector3(-0.3f, 0.6f, 0.6f)),
        Light: new Color(225, 228, 235), Ambient: new Color(140, 145, 160),
        Fields: [new Color(120, 140, 80), new Color(105, 125, 75), new Color(140, 120, 95), new Color(95, 115, 70)],
        Grass: new Color(110, 135, 75), HighGrass: new Color(125, 100, 105),
        Rock: new Color(110, 112, 118), Snow: new Color(240, 242, 248), SnowLine: 170,
        Trees: [new Color(45, 85, 55), new Color(55, 95, 60), new Color(40, 75, 55)],
        Water: new Color(80, 100, 120), Sand: new Color(180, 170, 150), Night: false, Season: "",
        Flowers: [new Color(170, 110, 170), new Color(240, 240, 240)],
        0.7f, 0.55f);

    /// <summary>
    /// SnowLine is 400, more than twice the 170 to 200 used by the other four outdoor themes. Rock
    /// is a strong red-orange, and the fields are sandy tones.
    /// </summary>
    public static readonly SkyTheme RedCanyon = new(
        "RED CANYON",
        SkyTop: new Color(60, 120, 210), Horizon: new Color(240, 215, 180), SunColor: new Color(255, 235, 200),
        SunDirection: Vector3.Normalize(new Vector3(0.4f, 0.5f, 0.6f)),
        Light: new Color(255, 230, 200), Ambient: new Color(140, 115, 110),
        Fields: [new Color(200, 150, 90), new Color(185, 135, 80), new Color(170, 150, 90), new Color(210, 170, 110)],
        Grass: new Color(180, 150, 85), HighGrass: new Color(160, 110, 70),
        Rock: new Color(190, 95, 60), Snow: new Color(250, 240, 235), SnowLine: 400,
        Trees: [new Color(90, 110, 55), new Color(110, 120, 60), new Color(80, 100, 50)],
        Water: new Color(60, 140, 190), Sand: new Color(225, 185, 130), Night: false, Season: "dry",
        Flowers: [new Color(240, 200, 70), new Color(230, 110, 60)],
        0.1f, 1f);

    // The first five shared skies, then the five outdoor worlds.
    public static readonly SkyTheme[] All =
        [.. SkyTheme.All[..5],
            SpringMorning, HighSummer, LavenderCoast, MistyHighlands, RedCanyon];

    // A saved ride's sky, wrapped round the list.
    public static SkyTheme For(int seed) => All[Math.Abs(seed) % All.Length];
}

// Color schemes for the sky world.

using System;
using Microsoft.Xna.Framework;

namespace PelveRen.Arcade.Games.SkyRings;

/// <summary>
/// One biome's full color scheme: sky gradient, sun, ground tones, seasonal
/// accent, cloud density, atmospheric haze and terrain heights.
/// <see cref="For"/> picks the scheme for a course.
/// </summary>
public sealed record SkyTheme(
    string Name,
    Color SkyTop,
    Color Horizon,
    Color SunColor,
    Vector3 SunDirection,
    Color Light,
    Color Ambient,
    Color[] Fields,
    Color Grass,
    Color HighGrass,
    Color Rock,
    Color Snow,
    float SnowLine,
    Color[] Trees,
    Color Water,
    Color Sand,
    bool Night,
    string Season = "",
    Color[]? Flowers = null,
    float Clouds = 0.30f,
    float Haze = 1f)
{
    /// <summary>The theme roster.</summary>
    public static readonly SkyTheme[] All =
    {
        new SkyTheme("GREEN VALLEY",
            new Color(58, 118, 210), new Color(190, 220, 245),
            new Color(255, 250, 220), Vector3.Normalize(new Vector3(0.45f, 0.75f, 0.50f)),
            new Color(255, 245, 225), new Color(120, 130, 150),
            new[] { new Color(118, 180, 70), new Color(96, 160, 60), new Color(200, 190, 90),
                    new Color(140, 190, 80), new Color(150, 120, 80) },
            new Color(92, 160, 70), new Color(70, 130, 60), new Color(130, 125, 120),
            new Color(245, 248, 255), 175f,
            new[] { new Color(40, 110, 50), new Color(55, 130, 55), new Color(35, 95, 60) },
            new Color(70, 140, 220), new Color(215, 200, 150), false),

        new SkyTheme("GOLDEN FIELDS",
            new Color(80, 140, 220), new Color(235, 225, 200),
            new Color(255, 240, 200), Vector3.Normalize(new Vector3(-0.5f, 0.6f, 0.4f)),
            new Color(255, 235, 200), new Color(130, 125, 130),
            new[] { new Color(225, 190, 80), new Color(205, 170, 70), new Color(160, 175, 70),
                    new Color(235, 210, 110), new Color(170, 130, 80) },
            new Color(150, 170, 70), new Color(110, 140, 60), new Color(150, 130, 110),
            new Color(245, 245, 250), 180f,
            new[] { new Color(60, 110, 45), new Color(80, 125, 50), new Color(50, 95, 45) },
            new Color(70, 135, 205), new Color(225, 205, 150), false),

        new SkyTheme("AUTUMN HILLS",
            new Color(90, 130, 200), new Color(225, 210, 195),
            new Color(255, 230, 190), Vector3.Normalize(new Vector3(0.6f, 0.5f, 0.3f)),
            new Color(255, 225, 190), new Color(125, 115, 120),
            new[] { new Color(170, 120, 60), new Color(140, 150, 60), new Color(190, 150, 70),
                    new Color(120, 95, 60), new Color(160, 140, 80) },
            new Color(150, 140, 70), new Color(130, 100, 60), new Color(125, 115, 110),
            new Color(240, 240, 245), 180f,
            new[] { new Color(215, 90, 30), new Color(235, 160, 40),
                    new Color(180, 50, 30), new Color(120, 110, 40) },
            new Color(65, 120, 170), new Color(200, 180, 140), false, "autumn",
            new[] { new Color(235, 160, 40), new Color(200, 70, 40) },
            0.40f),

        new SkyTheme("SUNSET RIDGE",
            new Color(70, 50, 120), new Color(255, 165, 110),
            new Color(255, 200, 120), Vector3.Normalize(new Vector3(0.25f, 0.13f, -1f)),
            new Color(255, 170, 110), new Color(110, 85, 120),
            new[] { new Color(120, 130, 70), new Color(150, 120, 70), new Color(100, 110, 60),
                    new Color(170, 140, 80) },
            new Color(110, 120, 65), new Color(90, 95, 60), new Color(130, 100, 100),
            new Color(255, 220, 210), 170f,
            new[] { new Color(45, 80, 45), new Color(60, 90, 45), new Color(40, 70, 50) },
            new Color(230, 140, 110), new Color(210, 170, 130), false),

        new SkyTheme("SNOW PEAKS",
            new Color(90, 150, 225), new Color(225, 235, 250),
            new Color(255, 255, 245), Vector3.Normalize(new Vector3(-0.4f, 0.55f, 0.5f)),
            new Color(250, 250, 255), new Color(150, 160, 185),
            new[] { new Color(240, 244, 250), new Color(225, 232, 245), new Color(235, 240, 250) },
            new Color(235, 240, 250), new Color(220, 228, 245),
            new Color(120, 125, 140), new Color(250, 252, 255), 0f,
            new[] { new Color(30, 75, 60), new Color(40, 85, 65), new Color(25, 65, 55) },
            new Color(150, 200, 235), new Color(200, 210, 225), false),

        new SkyTheme("NIGHT FLIGHT",
            new Color(6, 8, 30), new Color(30, 40, 85),
            new Color(220, 225, 255), Vector3.Normalize(new Vector3(-0.3f, 0.35f, -1f)),
            new Color(120, 135, 190), new Color(40, 45, 75),
            new[] { new Color(40, 70, 60), new Color(35, 60, 55), new Color(50, 70, 55),
                    new Color(45, 55, 60) },
            new Color(40, 70, 60), new Color(35, 60, 55), new Color(60, 60, 75),
            new Color(170, 180, 215), 150f,
            new[] { new Color(20, 45, 40), new Color(25, 50, 45) },
            new Color(40, 60, 120), new Color(70, 70, 80), true),
    };

    /// <summary>Theme index (into <see cref="All"/>) for each course.</summary>
    private static readonly int[] ByCourse = { 0, 0, 1, 1, 2, 2, 3, 4, 4, 5 };

    /// <summary>Color scheme for a course (1-based); courses outside the
    /// roster use the nearest end.</summary>
    public static SkyTheme For(int course) =>
        All[ByCourse[Math.Clamp(course - 1, 0, ByCourse.Length - 1)]];
}

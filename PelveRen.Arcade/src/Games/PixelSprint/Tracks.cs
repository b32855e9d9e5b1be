/*
 * Converts between a track's world coordinates and screen pixels, and holds the fixed list of
 * tracks a race can use. A TrackView is built for one track and one screen area. Its constructor
 * fixes a single scale and an offset that centres the track's bounds in that area, and ToScreen
 * and ToWorld apply that pair and its inverse. Tracks builds every track lazily the first time All
 * is read, so every later read shares the same list. RandomIndex draws a position in that list.
 */
using System;
using System.Collections.Generic;
using PelveRen.Arcade;
using Microsoft.Xna.Framework;

namespace PelveRen.Arcade.Games.PixelSprint;

/// <summary>Maps a track's world-space bounds onto a screen area.</summary>
public sealed class TrackView
{
    /// <summary>
    /// The world corner subtracted before scaling. With _offset and Scale it fully defines the
    /// mapping, and all three are set only in the constructor.
    /// </summary>
    private readonly Vector2 _min;
    /// <summary>
    /// Screen position where the track's Min corner lands after centring. ToScreen adds it last,
    /// which places the scaled bounds inside Area.
    /// </summary>
    private readonly Vector2 _offset;

    /// <summary>Screen pixels per metre. Capped so a small track doesn't blow up.</summary>
    public float Scale { get; }
    /// <summary>Screen area the track is centred within.</summary>
    public Rectangle Area { get; }

    /// <summary>
    /// A track whose bounds would fit Area several times over is drawn at 3 pixels per metre and
    /// left centred with a margin, rather than stretched to fill.
    /// </summary>
    public const float MaxScale = 3f;

    public TrackView(Track track, Rectangle area)
    {
        Area = area;
        // Extent of the track's bounds in metres. A zero extent on one axis gives an infinite
        // ratio for that axis, so the other axis or MaxScale decides the scale.
        var size = track.Max - track.Min;
        // One scale serves both axes, so the track keeps its proportions and the tighter axis
        // wins. For an area of 400 by 300 pixels and a size of 160 by 80 metres, the ratios are
        // 2.5 and 3.75. The scale is 2.5, which is under the cap of 3.
        Scale = Math.Min(Math.Min(area.Width / size.X, area.Height / size.Y), MaxScale);
        _min = track.Min;
        // Half the leftover pixels go on each side. In the example above, the width leftover is
        // 400 - 160 * 2.5 = 0 and the height leftover is 300 - 80 * 2.5 = 100. That gives 50
        // pixels above and below, added to the area's own origin.
        _offset = new Vector2(area.X, area.Y) + (new Vector2(area.Width, area.Height) - size * Scale) / 2f;
    }

    /// <summary>
    /// Shifts the point to the bounds' corner, scales it to pixels, then moves it into the centred
    /// screen position.
    /// </summary>
    public Vector2 ToScreen(Vector2 world) => _offset + (world - _min) * Scale;
    /// <summary>
    /// Undoes ToScreen step by step: it removes the offset, divides by the scale and adds the
    /// corner back. A screen point therefore maps back into track metres, up to float rounding.
    /// </summary>
    public Vector2 ToWorld(Vector2 screen) => (screen - _offset) / Scale + _min;
}

/// <summary>Every track available for a race, in a fixed order for the picker.</summary>
public static class Tracks
{
    /// <summary>
    /// The order of entries is the picker order, and indices from RandomIndex refer to it, so
    /// inserting a track shifts every later index. Lazy runs the factory only once, even if the
    /// first reads happen at the same time. This code passes each track's name, points and Hill
    /// values to Track without checking them.
    /// </summary>
    private static readonly Lazy<IReadOnlyList<Track>> Cache = new(() =>
    [
        new Track(
            "SUNSET",
            new[]
            {
                new Vector2(55, 96), new Vector2(95, 96), new Vector2(122, 94), new Vector2(140, 78),
                new Vector2(142, 48), new Vector2(130, 20), new Vector2(105, 14), new Vector2(88, 28),
                new Vector2(72, 50), new Vector2(55, 40), new Vector2(40, 18), new Vector2(18, 20),
                new Vector2(10, 50), new Vector2(14, 80), new Vector2(28, 94),
            },
            new[] { new Hill(3, 8, 4f), new Hill(9, 14, -4f) }),

        new Track(
            "THE OVAL",
            new[]
            {
                new Vector2(100, 88),
                new Vector2(35, 80), new Vector2(20, 50), new Vector2(35, 20),
                new Vector2(100, 12), new Vector2(165, 20), new Vector2(180, 50), new Vector2(165, 80),
            },
            Array.Empty<Hill>()),

        new Track(
            "HAIRPINS",
            new[]
            {
                new Vector2(100, 20), new Vector2(150, 20), new Vector2(180, 21),
                new Vector2(197, 37.5f), new Vector2(180, 54), new Vector2(150, 55),
                new Vector2(100, 55), new Vector2(62.5f, 56), new Vector2(45, 72.5f),
                new Vector2(62.5f, 89), new Vector2(100, 90), new Vector2(150, 90), new Vector2(180, 91), new Vector2(197, 107.5f),
                new Vector2(180, 124), new Vector2(130, 125), new Vector2(70, 125),
                new Vector2(30, 124), new Vector2(16, 108), new Vector2(15, 60),
                new Vector2(17, 32), new Vector2(35, 20), new Vector2(60, 20),
            },
            new[]
            {
                new Hill(0, 2, 3f),
                new Hill(4, 7, -3f),
                new Hill(9, 12, 3f),
                new Hill(14, 17, -3f),
            }),

        new Track(
            "HORSESHOE",
            new[]
            {
                new Vector2(100, 130),
                new Vector2(40, 130), new Vector2(18, 112), new Vector2(15, 60),
                new Vector2(16, 20), new Vector2(32, 5), new Vector2(48, 20),
                new Vector2(50, 60), new Vector2(55, 85), new Vector2(75, 95),
                new Vector2(125, 95), new Vector2(145, 85), new Vector2(150, 60),
                new Vector2(152, 20), new Vector2(168, 5), new Vector2(184, 20),
                new Vector2(185, 60), new Vector2(182, 112), new Vector2(160, 130),
            },
            new[]
            {
                new Hill(2, 5, 6f),
                new Hill(6, 8, -6f),
                new Hill(11, 14, 6f),
                new Hill(15, 18, -6f),
            }),

        new Track(
            "DIAMOND",
            new[]
            {
                new Vector2(55, 103.5f), new Vector2(25, 83), new Vector2(15, 70), new Vector2(25, 58),
                new Vector2(55, 40), new Vector2(85, 20), new Vector2(100, 12), new Vector2(115, 20),
                new Vector2(145, 40), new Vector2(175, 58), new Vector2(185, 70), new Vector2(175, 83),
                new Vector2(145, 103), new Vector2(115, 125), new Vector2(100, 133), new Vector2(85, 125),
            },
            new[]
            {
                new Hill(0, 5, 4f),
                new Hill(7, 10, -3f),
                new Hill(11, 13, 10f),
                new Hill(13, 15, -6f),
            }),

        new Track(
            "WAVES",
            new[]
            {
                new Vector2(95, 102), new Vector2(120, 110), new Vector2(145, 102), new Vector2(170, 108),
                new Vector2(190, 90), new Vector2(195, 62), new Vector2(185, 35), new Vector2(165, 22),
                new Vector2(140, 30), new Vector2(115, 22), new Vector2(90, 30), new Vector2(65, 22),
                new Vector2(40, 30), new Vector2(20, 40), new Vector2(8, 65),
                new Vector2(10, 90), new Vector2(20, 106), new Vector2(45, 102), new Vector2(70, 110),
            },
            new[]
            {
                new Hill(0, 2, 4f),
                new Hill(2, 4, -4f),
                new Hill(7, 9, 4f),
                new Hill(9, 11, -4f),
                new Hill(11, 13, 4f),
                new Hill(13, 15, -4f),
                new Hill(16, 18, 4f),
            }),

        new Track(
            "SHORTY",
            new[]
            {
                new Vector2(65, 80), new Vector2(105, 80), new Vector2(125, 62),
                new Vector2(122, 35), new Vector2(100, 20), new Vector2(60, 20),
                new Vector2(35, 30), new Vector2(28, 55), new Vector2(40, 76),
            },
            new[]
            {
                new Hill(1, 3, 12f),
                new Hill(4, 8, -4f),
            }),

        new Track(
            "TRIANGLE",
            new[]
            {
                new Vector2(100, 130),
                new Vector2(50, 130), new Vector2(25, 125), new Vector2(22, 110),
                new Vector2(45, 75), new Vector2(75, 35), new Vector2(90, 16),
                new Vector2(110, 16), new Vector2(125, 35), new Vector2(155, 75),
                new Vector2(178, 110), new Vector2(175, 125), new Vector2(150, 130),
            },
            new[]
            {
                new Hill(3, 6, 7f),
                new Hill(7, 10, -7f),
            }),

        new Track(
            "BOOMERANG",
            new[]
            {
                new Vector2(80.9f, 26.7f), new Vector2(119.1f, 26.7f), new Vector2(163.1f, 44.9f), new Vector2(195.3f, 80),
                new Vector2(187, 103.4f), new Vector2(165, 97.5f), new Vector2(143, 73.6f), new Vector2(113, 61.1f), new Vector2(87, 61.1f), new Vector2(57, 73.6f), new Vector2(35, 97.5f),
                new Vector2(13, 103.4f), new Vector2(4.7f, 80f), new Vector2(36.9f, 44.9f),
            },
            new[]
            {
                new Hill(0, 3, -4f),
                new Hill(5, 8, 3f),
                new Hill(8, 11, -3f),
                new Hill(11, 13, 11f),
            }),

        new Track(
            "MOUNTAIN PASS",
            new[]
            {
                new Vector2(110, 135), new Vector2(60, 135), new Vector2(35, 134), new Vector2(21, 120),
                new Vector2(20, 70), new Vector2(20, 25), new Vector2(37.5f, 4), new Vector2(55, 25),
                new Vector2(55, 60), new Vector2(56, 82), new Vector2(72.5f, 100), new Vector2(89, 82),
                new Vector2(90, 45), new Vector2(90, 25), new Vector2(107.5f, 4), new Vector2(125, 25),
                new Vector2(125, 60), new Vector2(126, 82), new Vector2(142.5f, 100), new Vector2(159, 82),
                new Vector2(160, 45), new Vector2(160, 25), new Vector2(177.5f, 4), new Vector2(195, 25),
                new Vector2(195, 70), new Vector2(194, 118), new Vector2(180, 134), new Vector2(150, 135),
            },
            new[]
            {
                new Hill(3, 5, 7f),
                new Hill(7, 9, -6f),
                new Hill(11, 13, 9f),
                new Hill(15, 17, -6f),
                new Hill(19, 21, 12f),
                new Hill(23, 25, -6f),
            }),
    ]);

    /// <summary>
    /// Returns the same cached list instance on every read.
    /// </summary>
    public static IReadOnlyList<Track> All => Cache.Value;

    /// <summary>
    /// With the default avoid of -1, no index can match, so this is a plain uniform draw over All.
    /// </summary>
    public static int RandomIndex(Random rng, int avoid = -1)
    {
        int index;
        // Redraws until the index differs from avoid. With a single track it returns that track's
        // index even when it is the one to avoid, rather than looping forever. With two or more
        // tracks, each of the others is equally likely.
        do index = rng.Next(All.Count); while (index == avoid && All.Count > 1);
        return index;
    }
}

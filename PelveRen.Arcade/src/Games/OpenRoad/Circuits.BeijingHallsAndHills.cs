/*
 * Builds the cached vertex meshes for the Beijing landmarks of the circuit. Each landmark property
 * hands Make a lambda that adds boxes, quads, cylinders, domes and glyphs to a MeshBuilder, and
 * keeps the resulting list in its backing field, so the mesh is built on first read and reused
 * after that. BeijingHills lays down the hill domes and random trees, then returns a ground-height
 * function. Jingshan and the Dagoba call it first and use that function to seat their pavilions
 * and halls on the hills. BeijingPavilion is the shared builder for the Jingshan pavilions.
 */
using System;
using System.Collections.Generic;
using PelveRen.Arcade.Games.SkyRings;
using Microsoft.Xna.Framework;

namespace PelveRen.Arcade.Games.OpenRoad;

public static partial class Circuits
{
    /// <summary>
    /// The glaze and yellow bands are 0.6 and 0.8 wider than the stone platform on each side, so
    /// their faces stand outside the stone's faces instead of coinciding with them.
    /// </summary>
    static List<VertexPositionColorNormal> BeijingGreatHall => _beijingGreatHall ??= Make(m =>
    {
        // The Hall of Supreme Harmony: stone platform and hall, pale columns with
        // dark bracket panels, green-glazed band with golden ridge.
        Color stone = new(224, 206, 164), marble = new(234, 220, 186), column = new(168, 172, 160);
        Color timber = new(70, 76, 80);
        m.Box(new Vector3(-90f, 0f, -70f), new Vector3(90f, 30f, -8f), stone);
        m.Box(new Vector3(-90.6f, 28.2f, -70.6f), new Vector3(90.6f, 29.2f, -7.4f), BeijingGlazeGreen);
        m.Box(new Vector3(-90.8f, 29.2f, -70.8f), new Vector3(90.8f, 31f, -7.2f), ImperialYellow);
        // Columns run from x -87 to 87 in steps of 6, but the abs(x) >= 44 test keeps only
        // -87..-45 and 45..87, eight per side. The gap is where the upper hall box (x ±42,
        // reaching forward to z -2) would otherwise swallow them.
        for (float x = -87f; x < 90f; x += 6f)
            if (MathF.Abs(x) >= 44f)
            {
                // Each column stands on the marble plinth (top at 1.5) and reaches the underside
                // of the glaze band at 28.2; its bracket panel sits at z -7.95, just in front of
                // the platform face at -8.
                m.Box(new Vector3(x - .7f, 1.5f, -8f), new Vector3(x + .7f, 28.2f, -7.4f), marble);
                // dark bracket panel beside each column
                m.Quad(new Vector3(x + 1.4f, 4f, -7.95f), new Vector3(x + 4.6f, 4f, -7.95f),
                    new Vector3(x + 4.6f, 25f, -7.95f), new Vector3(x + 1.4f, 25f, -7.95f), timber, Vector3.UnitZ);
            }
        m.Box(new Vector3(-90f, 0f, -8f), new Vector3(90f, 1.5f, -6.5f), marble);
        // eaves step-tier between the storeys
        m.Box(new Vector3(-42f, 0f, -64f), new Vector3(42f, 39f, -2f), stone);
        m.Box(new Vector3(-42.6f, 37.2f, -64.6f), new Vector3(42.6f, 38.2f, -1.4f), BeijingGlazeGreen);
        m.Box(new Vector3(-42.8f, 38.2f, -64.8f), new Vector3(42.8f, 40f, -1.2f), ImperialYellow);
        // front stair ramp onto the top platform
        m.Quad(new Vector3(-32f, 2f, -1.95f), new Vector3(32f, 2f, -1.95f),
            new Vector3(32f, 16f, -1.95f), new Vector3(-32f, 16f, -1.95f), timber, Vector3.UnitZ);
        // The bottom four corners lie at y 0, and the top four rise to 2 at the back (z -2) and
        // 0.1 at the front (z 10), giving a marble ramp that slopes down toward the viewer.
        m.Block(new Vector3[]
        {
            new(-38f, 0, -2f), new(38f, 0, -2f), new(38f, 0, 10f), new(-38f, 0, 10f),
            new(-38f, 2, -2f), new(38f, 2, -2f), new(38f, .1f, 10f), new(-38f, .1f, 10f)
        }, marble);
        // twelve columns on marble bases under marble caps
        for (int i = 0; i < 12; i++)
        {
            // i from 0 to 11 gives x = -33, -27, ... 33, centring the row on the hall.
            float x = -33 + i * 6;
            m.Box(new Vector3(x - 1.6f, 2, 2.4f), new Vector3(x + 1.6f, 3, 5.6f), marble);
            Props.Cylinder(m, new Vector3(x, 3, 4), 1.2f, 25f, column, 12, 1.05f);
            m.Box(new Vector3(x - 1.5f, 28, 2.5f), new Vector3(x + 1.5f, 29, 5.5f), marble);
        }
        m.Box(new Vector3(-36f, 29f, -2f), new Vector3(36f, 33.5f, 6f), stone);
        m.Box(new Vector3(-36.5f, 33.5f, -2f), new Vector3(36.5f, 34.6f, 6.5f), ImperialYellow);
        // the Dragon Throne above the central bay, seen through the hall
        BeijingDisc(m, new Vector3(0, 31.2f, 6.05f), Vector3.UnitX, Vector3.UnitY, 3.4f, 16, new(232, 186, 70), Vector3.UnitZ);
        BeijingDisc(m, new Vector3(0, 31.2f, 6.1f), Vector3.UnitX, Vector3.UnitY, 2.6f, 16, new(200, 30, 30), Vector3.UnitZ);
        m.Box(new Vector3(-1.4f, 30.2f, 6.1f), new Vector3(1.4f, 31.2f, 6.2f), new(232, 186, 70));
        m.Box(new Vector3(-0.3f, 32.2f, 6.1f), new Vector3(0.3f, 32.8f, 6.2f), new(232, 186, 70));
        // The flagpole rises from the top roof band (y 40) to 52, and the flag hangs from 51.8,
        // spanning 5 along x and 3.4 downward.
        Props.Beam(m, new Vector3(0, 40, -30), new Vector3(0, 52, -30), 0.25f, new(210, 210, 215));
        CityParts.Flag(m, new Vector3(0, 51.8f, -30), new Vector3(5f, 0, 0), new Vector3(0, -3.4f, 0), FlagKind.China);
    });

    static List<VertexPositionColorNormal> BeijingHeroes => _beijingHeroes ??= Make(m =>
    {
        // Monument to the People's Heroes: a tall stele on a two-step marble
        // terrace with rails, and a flagpole in front.
        Color stone = new(198, 192, 180), gold = new(226, 180, 70);
        // Lower terrace is 60 by 42; the upper step is 34 by 24 and sits on top of it at 1.4.
        m.Box(new Vector3(-30f, 0f, -52f), new Vector3(30f, 1.4f, -10f), WhiteMarble);
        m.Box(new Vector3(-17f, 1.4f, -43f), new Vector3(17f, 3.2f, -19f), WhiteMarble);
        // marble rails along the terrace edges
        foreach (var (x0, z0, x1, z1, t) in new[]
        {
            (-30f, -10f, 30f, -10f, 1.4f), (-30f, -52f, -30f, -10f, 1.4f),
            (30f, -52f, 30f, -10f, 1.4f), (-17f, -19f, 17f, -19f, 3.2f)
        })
        {
            Props.Beam(m, new Vector3(x0, t + 1f, z0), new Vector3(x1, t + 1f, z1), .3f, WhiteMarble);
            // The edges are axis-aligned, so the larger extent is the edge length. A u step of
            // 2.5/len spaces balusters about 2.5 apart; for the 60-long front edge that gives 25
            // posts, from u 0 to 1 inclusive. The 1.001 bound keeps the last post despite float
            // drift.
            float len = MathF.Max(MathF.Abs(x1 - x0), MathF.Abs(z1 - z0));
            for (float u = 0; u <= 1.001f; u += 2.5f / len)
                Props.Beam(m, new Vector3(MathHelper.Lerp(x0, x1, u), t, MathHelper.Lerp(z0, z1, u)),
                    new Vector3(MathHelper.Lerp(x0, x1, u), t + 1.2f, MathHelper.Lerp(z0, z1, u)), .35f, WhiteMarble);
        }
        // the stele: a base with relief panels, then the tapering shaft
        m.Box(new Vector3(-8f, 3.2f, -35f), new Vector3(8f, 9f, -25f), stone);
        // Three relief panels, 3.6 wide and 4.8 apart (x -7 to 5.6), sit at z -24.95, just proud
        // of the base's front face at -25.
        for (int i = 0; i < 3; i++)
            m.Quad(new Vector3(-7 + i * 4.8f, 4.2f, -24.95f), new Vector3(-3.4f + i * 4.8f, 4.2f, -24.95f),
                new Vector3(-3.4f + i * 4.8f, 8f, -24.95f), new Vector3(-7 + i * 4.8f, 8f, -24.95f), new(236, 232, 222), Vector3.UnitZ);
        m.Box(new Vector3(-6.5f, 9f, -33.5f), new Vector3(6.5f, 12f, -26.5f), stone);
        // The shaft tapers from an 8 by 5 footprint at y 12 to 6.4 by 4 at y 36.
        m.Block(new Vector3[]
        {
            new(-4, 12, -32.5f), new(4, 12, -32.5f), new(4, 12, -27.5f), new(-4, 12, -27.5f),
            new(-3.2f, 36, -32), new(3.2f, 36, -32), new(3.2f, 36, -28), new(-3.2f, 36, -28)
        }, stone);
        // the monument's inscription — a column of gold glyphs down the front face
        for (int i = 0; i < 8; i++)
             TokyoGlyph(m, -1.1f, 33f - i * 2.55f, 2.2f, -27.45f, gold, 71 + i);
        // The roof caps the shaft at y 36 and overhangs its 6.4 by 4 top slightly.
        CityParts.Roof(m, -3.8f, 3.8f, -32.6f, -27.4f, 36f, 2.4f, .6f, stone, 0f);
        m.Box(new Vector3(-4, 0, 10), new Vector3(4, 0.6f, 18), WhiteMarble);
        Props.Cylinder(m, new Vector3(0, 0.6f, 14), 0.3f, 30f, new(214, 214, 218), 8, 0.18f);
        CityParts.Flag(m, new Vector3(0, 30, 14), new Vector3(7.5f, 0, 0), new Vector3(0, -5, 0), FlagKind.China);
    });

    // builds a band of hills with scattered trees and returns the ground height
    // at (x, z), used to anchor landmarks on the rolling ground
    static Func<float, float, float> BeijingHills(MeshBuilder m, float zc, (float X, float W, float Depth)[] hills,
        int trees, int seed, Func<float, float, bool> clear)
    {
        // Each hill with positive Depth whose band |z - zc| < Depth contains z adds a bump; the
        // height ignores z inside the band. Within |w| < 0.8 the bump is Depth·exp(-2.6w²). From
        // 0.8 to 1 a linear ramp starts at the same value and falls to zero, because (1 - 0.8)·5 =
        // 1. Overlaps take the maximum. For hill (0, 56, 64): x 0 gives 64, and x 28 (w 0.5) gives
        // about 33.4.
        float GroundHeight(float x, float z)
        {
            // Starting at zero means points outside every hill read as flat ground, never below
            // it.
            float h = 0f;
            foreach (var (hx, hw, hz) in hills)
                if (hz > 0 && MathF.Abs(z - zc) < hz)
                {
                    float w = (x - hx) / hw;
                    if (MathF.Abs(w) < 0.8f) h = MathF.Max(h, hz * (float)Math.Exp(-w * w * 2.6f));
                    else if (MathF.Abs(w) < 1f) h = MathF.Max(h, hz * (float)Math.Exp(-0.8f * 0.8f * 2.6f) * (1f - MathF.Abs(w)) * 5f);
                }
            return h;
        }
        // darker hill fronts capping the incline band
        foreach (var (X, W, Depth) in hills)
            CityParts.Dome(m, new Vector3(X, -3, zc), Depth, W + 3f, new Color(84, 118, 66), 16, 4);
        // scattered trees on the hills, skipping the cleared spots
        var rand = new Random(seed);
        // A fixed seed gives the same trees on every build. Each tree picks a hill, an angle and a
        // radius of 0.25 to 0.95 of that hill's Depth around (X, zc). Spots the clear callback
        // rejects are skipped, not retried, so fewer than trees may appear.
        for (int i = 0; i < trees; i++)
        {
            var hl = hills[rand.Next(hills.Length)];
            float ang = (float)rand.NextDouble() * MathF.PI * 2;
            float rx = hl.Depth * (0.25f + 0.7f * (float)rand.NextDouble());
            float x = hl.X + MathF.Cos(ang) * rx, z = zc + MathF.Sin(ang) * rx;
            if (clear(x, z)) continue;
            float h = GroundHeight(x, z), s = 3f + (float)rand.NextDouble() * 2.5f;
            // The blob's centre is raised 0.8 of its size above the ground height so it sits on
            // the slope; sizes range from 3 to 5.5.
            m.Blob(new Vector3(x, h + s * .8f, z), new Vector3(s, s * 1.1f, s),
                Color.Lerp(new Color(36, 70, 42), new Color(66, 100, 56), (float)rand.NextDouble()), i + seed);
        }
        // The returned local function captures hills and zc, so callers can keep sampling the same
        // terrain after the trees are placed.
        return GroundHeight;
    }

    // a Beijing pavilion: a marble terrace, a red body with columns, a painted
    // band, tiered roofs and a gold pinnacle.
    static void BeijingPavilion(MeshBuilder m, Vector3 at, float half, int tiers, Color tiles, bool round)
    {
        // The terrace reaches 2 below at, which keeps it embedded when at sits on a slope.
        m.Box(at + new Vector3(-half - 1, -2, -half - 1), at + new Vector3(half + 1, 1, half + 1), WhiteMarble);
        // The body height grows with size: half 7 gives 5.25, half 4.5 gives 4.875.
        float shaft = 4.2f + half * .15f;
        if (round)
        {
            Props.Cylinder(m, at + new Vector3(0, 1, 0), half * .8f, shaft, PalaceRed, 12);
            // Eight columns at 45° steps on a circle of radius half surround a core of radius
            // 0.8·half.
            for (int i = 0; i < 8; i++)
            {
                float a = i * MathF.PI * 2 / 8;
                Props.Cylinder(m, at + new Vector3(MathF.Cos(a) * half, 1, MathF.Sin(a) * half), .3f, shaft, PalaceRed, 6);
            }
        }
        else
        {
            m.Box(at + new Vector3(-half * .75f, 1, -half * .75f), at + new Vector3(half * .75f, 1 + shaft, half * .75f), PalaceRed);
            // c takes five values, -half to half in steps of half/2 (the 0.01 covers float drift).
            // Each value is placed on both z edges and both x edges, giving the 16 perimeter
            // positions of a 5 by 5 grid.
            for (float c = -half; c <= half + .01f; c += half / 2)
                foreach (float e in new[] { -half, half })
                {
                    Props.Cylinder(m, at + new Vector3(c, 1, e), .35f, shaft, PalaceRed, 6);
                    Props.Cylinder(m, at + new Vector3(e, 1, c), .35f, shaft, PalaceRed, 6);
                }
        }
        // y values here are offsets from at, while CityParts.Roof takes absolute coordinates,
        // hence at.Y + y there.
        float yc = shaft;
        m.Box(at + new Vector3(-half - .3f, yc, -half - .3f), at + new Vector3(half + .3f, yc + 1, half + .3f), BeijingPainted);
        float y = yc + 1, span = half + 2f;
        // Each tier adds a roof 0.3·span tall, then shrinks span to 72%. Tiers other than the last
        // also add a 1.4 rise for a red drum. For half 7 and 3 tiers: y goes 6.25, 8.95, 10.35,
        // 12.29, 13.69, 15.09, so the finial sits near 16.3.
        for (int i = 0; i < tiers; i++)
        {
            if (round) m.Cone(at + new Vector3(0, y, 0), span, span * .38f, 12, tiles);
            else CityParts.Roof(m, at.X - span + 1.6f, at.X + span - 1.6f, at.Z - span + 1.6f, at.Z + span - 1.6f,
                at.Y + y, span * .3f, 1.6f, tiles, .9f);
            y += span * .3f; span *= .72f;
            if (i < tiers - 1)
            {
                if (round) Props.Cylinder(m, at + new Vector3(0, y - .6f, 0), span * .7f, 2, PalaceRed, 12);
                else m.Box(at + new Vector3(-span * .7f, y - .6f, -span * .7f), at + new Vector3(span * .7f, y + 1.4f, span * .7f), PalaceRed);
                y += 1.4f;
            }
        }
        m.Blob(at + new Vector3(0, y + 1.2f, 0), new Vector3(.5f, 1f, .5f), new(232, 186, 70), 9);
    }

    // Jingshan (Coal Hill): a row of hills crowned with pavilions.
    static List<VertexPositionColorNormal> BeijingJingshan => _beijingJingshan ??= Make(m =>
    {
        var hills = new (float X, float W, float Depth)[]
        {
            (0, 56, 64), (-52, 40, 46), (52, 40, 46), (-98, 26, 34), (98, 26, 34)
        };
        // The clear test reserves a strip within 10 of z -50 around x 0, ±52 and ±98, the pavilion
        // sites, so no tree lands on them.
        var groundHeight = BeijingHills(m, -50f, hills, 60, 21,
            (x, z) => MathF.Abs(z + 50) < 10
                && (MathF.Abs(x) < 10 || MathF.Abs(MathF.Abs(x) - 52) < 8 || MathF.Abs(MathF.Abs(x) - 98) < 7));
        // At a hill's centre the height is that hill's peak, because neighbours contribute less.
        // At x 52 the central hill gives only about 4.3, so the result is 46. The pavilions
        // therefore sit at 64, 46 and 34.
        BeijingPavilion(m, new Vector3(0, groundHeight(0, -50), -50), 7, 3, ImperialYellow, false);   // Wanchun Ting
        foreach (float sx in new[] { -52f, 52f })
            BeijingPavilion(m, new Vector3(sx, groundHeight(sx, -50), -50), 4.5f, 2, BeijingGlazeGreen, true); // side pavilions
        foreach (float sx in new[] { -98f, 98f })
            BeijingPavilion(m, new Vector3(sx, groundHeight(sx, -50), -50), 3.5f, 2, new(50, 90, 160), true);   // crest outposts
    });

    // The White Dagoba on its hill, with halls stepping up the slope to it.
    static List<VertexPositionColorNormal> BeijingDagoba => _beijingDagoba ??= Make(m =>
    {
        // The clear test keeps trees off the strip |x| < 12 forward of z -52 and off a circle of
        // radius about 12.6 around the dagoba site (0, -40).
        var groundHeight = BeijingHills(m, -40f, new (float X, float W, float Depth)[] { (0, 38, 58) }, 38, 33,
            (x, z) => (MathF.Abs(x) < 12 && z > -52) || x * x + (z + 40) * (z + 40) < 160);
        // the halls stepping up the slope
        foreach (var (z, hw) in new[] { (46f, 9f), (34f, 8f), (22f, 7f) })
        {
            // zz becomes 6, -6 and -18. With x 0 the height is the hill peak, 58, for each of the
            // three, so e is 57 in every case.
            float zz = -40f + z, e = groundHeight(0, zz) - 1f;
            m.Box(new Vector3(-hw, e - 2f, zz - 3f), new Vector3(hw, e + 4.5f, zz + 3f), PalaceRed);
            CityParts.Roof(m, -hw - .5f, hw + .5f, zz - 3.5f, zz + 3.5f, e + 4.5f, 2.6f, 1.4f,
                z > 40 ? ImperialYellow : BeijingGlazeGreen, .6f);
        }
        // the White Dagoba: a marble terrace, the drum and dome, a red niche
        // with a gold emblem
        Color marble = new(244, 243, 238);
        // The dagoba's base level comes from the same peak, 58, less 1.
        float ey = groundHeight(0, -40) - 1f;
        Vector3 d = new(0, ey, -40f);
        // Two marble stages, then a low ring, the drum and the dome above it. The red niche and
        // gold emblem sit on the front at z +6.6 to 8.
        m.Box(d + new Vector3(-9f, -1, -9f), d + new Vector3(9f, 4, 9f), marble);
        m.Box(d + new Vector3(-7.6f, 4, -7.6f), d + new Vector3(7.6f, 6.5f, 7.6f), marble);
        Props.Cylinder(m, d + new Vector3(0, 6.5f, 0), 6.4f, 1.2f, marble, 16, 6.8f);
        Props.Cylinder(m, d + new Vector3(0, 7.7f, 0), 6.6f, 4.6f, marble, 16, 7.7f);
        CityParts.Dome(m, d + new Vector3(0, 12.3f, 0), 7.7f, 4.6f, marble, 16, 4);
        m.Box(d + new Vector3(-1.8f, 8.2f, 6.6f), d + new Vector3(1.8f, 13f, 7.9f), new(178, 42, 32));
        m.Blob(d + new Vector3(0, 10.6f, 8f), new Vector3(.9f, 1.4f, .25f), new(232, 186, 70), 7);
        // tower spire: base, thirteen rings, gold umbrella disc
        m.Box(d + new Vector3(-2.8f, 16.6f, -2.8f), d + new Vector3(2.8f, 18.4f, 2.8f), marble);
        Props.Cylinder(m, d + new Vector3(0, 18.4f, 0), 2.6f, 9f, marble, 12, 1.1f);
        // Thirteen rings, 0.66 apart from y 18.8 to about 26.7, shrink in radius from 2.62 to
        // about 1.24.
        for (int i = 0; i < 13; i++)
            Props.Cylinder(m, d + new Vector3(0, 18.8f + i * .66f, 0), 2.62f - i * .115f, .18f, new(222, 220, 214), 12);
        Props.Cylinder(m, d + new Vector3(0, 27.4f, 0), 3.8f, .5f, new Color(222, 178, 62), 12, 3.2f);
        CityParts.Dome(m, d + new Vector3(0, 27.9f, 0), 1.6f, 1.4f, new Color(222, 178, 62), 8, 3);
        Props.Beam(m, d + new Vector3(0, 29f, 0), d + new Vector3(0, 32f, 0), .35f, new Color(222, 178, 62));
    });

    // a ceremonial memorial arch over the road: two red posts, painted beams,
    // a name board and tiled roofs.
    static List<VertexPositionColorNormal> BeijingPaifang => _beijingPaifang ??= Make(m =>
    {
        Color gold = new(232, 186, 70);
        // The posts stand at x ±6.6 on marble plinths. Each has two braces that lean in from z
        // ±1.4 at the ground to ±0.3 at height 3.5.
        foreach (float ex in new[] { -6.6f, 6.6f })
        {
            m.Box(new Vector3(ex - .9f, 0, -1), new Vector3(ex + .9f, 1.2f, 1), WhiteMarble);
            Props.Cylinder(m, new Vector3(ex, 0, 0), .45f, 9.4f, PalaceRed, 10);
            Props.Beam(m, new Vector3(ex, 0, -1.4f), new Vector3(ex, 3.5f, -.3f), .2f, PalaceRed);
            Props.Beam(m, new Vector3(ex, 0, 1.4f), new Vector3(ex, 3.5f, .3f), .2f, PalaceRed);
        }
        m.Box(new Vector3(-7.2f, 6f, -.35f), new Vector3(7.2f, 6.6f, .35f), BeijingGlazeGreen);
        m.Box(new Vector3(-7.2f, 7.2f, -.4f), new Vector3(7.2f, 8.1f, .4f), BeijingPainted);
        m.Box(new Vector3(-7.2f, 8.1f, -.4f), new Vector3(7.2f, 8.5f, .4f), BeijingGlazeGreen);
        // Five gold panels per face, at cx -6, -3, 0, 3 and 6, sit at z ±0.42, just outside the
        // painted beam's ±0.4. Each face's normal points outward along z.
        foreach (float s in new[] { -.42f, .42f })
            for (float cx = -6f; cx <= 6.1f; cx += 3f)
                m.Quad(new Vector3(cx - .9f, 7.4f, s), new Vector3(cx + .9f, 7.4f, s),
                    new Vector3(cx + .9f, 7.9f, s), new Vector3(cx - .9f, 7.9f, s), gold, new Vector3(0, 0, s));
        m.Box(new Vector3(-2.4f, 8.5f, -.3f), new Vector3(2.4f, 10.4f, .3f), gold);
        // The blue inset is slightly thicker (±0.33) than the gold frame (±0.3), so it shows on
        // both faces.
        m.Box(new Vector3(-2.1f, 8.7f, -.33f), new Vector3(2.1f, 10.2f, .33f), new Color(30, 60, 130));
        // The front row uses glyph indices 81, 82, 83 left to right. The back row takes them in
        // reverse, 83, 82, 81, with an extra -1 argument.
        for (int i = 0; i < 3; i++)
        {
            TokyoGlyph(m, -1.9f + i * 1.35f, 8.95f, 1.05f, .35f, gold, 81 + i);
             TokyoGlyph(m, -1.9f + i * 1.35f, 8.95f, 1.05f, -.35f, gold, 83 - i, -1);
        }
        m.Box(new Vector3(-7.4f, 10.4f, -.7f), new Vector3(7.4f, 11.2f, .7f), BeijingPainted);
        // The central roof spans x ±4.4 at 11.2. The two side roofs sit lower at 10.6 over 4.6 to
        // 8.2 on either side.
        CityParts.Roof(m, -4.4f, 4.4f, -1.1f, 1.1f, 11.2f, 1.8f, 1.1f, ImperialYellow, .8f);
        foreach (float sx in new[] { -1f, 1f })
            CityParts.Roof(m, sx > 0 ? 4.6f : -8.2f, sx > 0 ? 8.2f : -4.6f, -.9f, .9f, 10.6f, 1.3f, .9f, ImperialYellow, .6f);
    });
}

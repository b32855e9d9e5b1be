/*
 * Builds the vertex lists for five static scenery models: a stepped stone block with a pyramid
 * roof and flag, a two-pillar gate over a street lined with banners, a domed building behind a
 * fountain, a walled lane with a gate, and a long arch bridge. Each property runs its lambda
 * through Make at most once, on first read, and stores the result in its backing field with ??=,
 * so later reads return that same list. Inside each lambda the builder m is given boxes, quads and
 * eight-corner blocks, plus helpers from Props, CityParts and TokyoGlyph. Ground is at y 0 and y
 * points up. Each model has its own local coordinates.
 */
using System;
using System.Collections.Generic;
using PelveRen.Arcade.Games.SkyRings;
using Microsoft.Xna.Framework;

namespace PelveRen.Arcade.Games.OpenRoad;

public static partial class Circuits
{
    /// <summary>
    /// The main block spans x -19..19, y 0..44 and z -42..0. Its front face is at z = 0 and its
    /// right side at x = 19. All the facade detail below is placed against those two faces.
    /// </summary>
    private static List<VertexPositionColorNormal> ShanghaiPeaceHotel =>
        _shanghaiPeace ??= Make(m =>
        {
            var creamWall = new Color(208, 200, 184);
            var paleWall = new Color(222, 216, 202);
            var shadow = new Color(62, 68, 74);
            var green = new Color(52, 148, 112);     // verdigris mansard
            m.Box(new Vector3(-19f, 0, -42), new Vector3(19f, 44, 0), creamWall);
            m.Box(new Vector3(-19.2f, 0, -0.2f), new Vector3(19.2f, 6.5f, 0.6f), new Color(150, 142, 130));
            m.Box(new Vector3(18.8f, 0, -42.2f), new Vector3(19.6f, 6.5f, 0.2f), new Color(150, 142, 130));
            // x takes the values -16.5, -13.5, … 16.5, which gives twelve dark strips 1.6 wide
            // from y 8 to 42. They sit 0.05 in front of the wall face at z = 0, so they are not
            // coplanar with it.
            for (float x = -16.5f; x < 17f; x += 3f)   // tall windows
                m.Quad(new Vector3(x, 8, 0.05f), new Vector3(x + 1.6f, 8, 0.05f), new Vector3(x + 1.6f, 42, 0.05f), new Vector3(x, 42, 0.05f), shadow, Vector3.UnitZ);
            // The right side uses the same spacing: z runs from -39.5 to -3.5, giving thirteen
            // strips at x = 19.05, just outside the wall at x = 19 and facing +X.
            for (float z = -39.5f; z < -2f; z += 3f)   // side return, through the corner
                m.Quad(new Vector3(19.05f, 8, z), new Vector3(19.05f, 8, z + 1.6f), new Vector3(19.05f, 42, z + 1.6f), new Vector3(19.05f, 42, z), shadow, Vector3.UnitX);
            // Thirteen pilasters at x = -18, -15, … 18 rise from the plinth top at 6.5 to 44.6,
            // slightly above the roof at 44.
            for (float x = -18f; x < 19f; x += 3f)   // pilasters
                m.Box(new Vector3(x - 0.35f, 6.5f, -0.1f), new Vector3(x + 0.35f, 44.6f, 0.45f), paleWall);
            for (float z = -40.5f; z < 0f; z += 3f)  // side return pilasters
                m.Box(new Vector3(18.9f, 6.5f, z - 0.35f), new Vector3(19.45f, 44.6f, z + 0.35f), paleWall);
            // y takes the values 11, 14.4, … 41.6, ten courses in all. Each pass lays one course
            // on the front and one on the right side, so the two faces stay level.
            for (float y = 11f; y < 42f; y += 3.4f)  // stone string courses
            {
                m.Box(new Vector3(-17f, y, 0), new Vector3(17f, y + 0.5f, 0.2f), creamWall);
                m.Box(new Vector3(19f, y, -40), new Vector3(19.2f, y + 0.5f, -2), creamWall);
            }
            foreach (float cx in new[] { -9f, 0, 9f })   // groundfloor windows
                CityParts.ArchOpening(m, cx - 2f, cx + 2f, 0.2f, 3.6f, 0.65f, new Color(70, 52, 34), false);
            // Two setbacks sit on the roof. The first is a block up to y 50. The second is a tower
            // over x 2..18 and z -19..-3 up to y 60, which carries the upper windows, the cornice
            // slab and the roof.
            m.Box(new Vector3(-14f, 44, -34), new Vector3(16f, 50, -3), creamWall);
            m.Box(new Vector3(2f, 50, -19), new Vector3(18f, 60, -3), creamWall);
            // The tower windows sit at z = -2.95 and x = 18.05, each 0.05 outside the tower faces
            // at z = -3 and x = 18.
            foreach (float x in new[] { 5f, 8.5f, 11.5f, 15f })
                m.Quad(new Vector3(x - 1f, 51, -2.95f), new Vector3(x + 1f, 51, -2.95f), new Vector3(x + 1f, 58.5f, -2.95f), new Vector3(x - 1f, 58.5f, -2.95f), shadow, Vector3.UnitZ);
            foreach (float x in new[] { -16f, -12.5f, -9.5f, -6f })
                m.Quad(new Vector3(18.05f, 51, x - 1f), new Vector3(18.05f, 51, x + 1f), new Vector3(18.05f, 58.5f, x + 1f), new Vector3(18.05f, 58.5f, x - 1f), shadow, Vector3.UnitX);
            m.Box(new Vector3(1.5f, 59.5f, -19.5f), new Vector3(18.5f, 60.5f, -2.5f), paleWall);
            var dome = new Vector3(10f, 79f, -11f);   // green dome, obelisk, flag
            // The eight corners pair the 16.8-square base at y 60.5 with a 0.8-square cap around
            // the apex at y 79, so the roof tapers almost to a point.
            m.Block(new[] { new Vector3(1.6f, 60.5f, -19.4f), new Vector3(18.4f, 60.5f, -19.4f), new Vector3(18.4f, 60.5f, -2.6f), new Vector3(1.6f, 60.5f, -2.6f),
                            dome + new Vector3(-.4f, 0, -.4f), dome + new Vector3(.4f, 0, -.4f), dome + new Vector3(.4f, 0, .4f), dome + new Vector3(-.4f, 0, .4f) }, green);
            // A beam runs from each base corner to the apex, shaded 25% toward black, to outline
            // the four hip edges.
            foreach (var (x, z) in new[] { (1.6f, -19.4f), (18.4f, -19.4f), (18.4f, -2.6f), (1.6f, -2.6f) })
                Props.Beam(m, new Vector3(x, 60.5f, z), dome, 0.5f, Color.Lerp(green, Color.Black, .25f));
            Props.Beam(m, dome, dome + new Vector3(0, 4, 0), 0.3f, green);
            // The pole stands on the first setback's top at y 50; (-10, -10) lies inside its
            // -14..16 by -34..-3 footprint. The flag hangs from 56.9, just under the pole top, and
            // reaches 2.4 along X and 1.6 down.
            Props.Beam(m, new Vector3(-10, 50, -10), new Vector3(-10, 57, -10), 0.15f, new Color(210, 210, 215));
            CityParts.Flag(m, new Vector3(-10, 56.9f, -10), new Vector3(2.4f, 0, 0), new Vector3(0, -1.6f, 0), FlagKind.China);
        });

    private static List<VertexPositionColorNormal> ShanghaiNanjingArch =>
        _shanghaiNanjing ??= Make(m =>
        {
            var stone = new Color(206, 198, 182);
            var vermilion = new Color(178, 28, 30);
            foreach (float lx in new[] { -7.6f, 7.6f })   // the two pillars
            {
                m.Box(new Vector3(lx - 0.6f, 0, -0.6f), new Vector3(lx + 0.6f, 11.6f, 0.6f), stone);
                m.Box(new Vector3(lx - 0.8f, 0, -0.8f), new Vector3(lx + 0.8f, 1.2f, 0.8f), Color.Lerp(stone, Color.Black, .2f));
            }
            m.Box(new Vector3(-8.6f, 8.6f, -0.45f), new Vector3(8.6f, 11.2f, 0.45f), vermilion);     // title board
            m.Box(new Vector3(-8.8f, 11.2f, -0.6f), new Vector3(8.8f, 11.7f, 0.6f), ShanghaiGold);
            m.Box(new Vector3(-8.8f, 8.3f, -0.6f), new Vector3(8.8f, 8.6f, 0.6f), ShanghaiGold);
            // Glyph i sits at x = -6.9 + 2.4i, 0.02 outside the board faces at z = ±0.45. The back
            // face uses ids 36 - i with direction -1. At x = 5.1 the front shows 36 and the back
            // shows 31, so from either side the ids run 31..36 from the viewer's left.
            for (int i = 0; i < 6; i++)              // gilt Chinese characters on the bar, both faces
            {
                var at = -6.9f + i * 2.4f;
                TokyoGlyph(m, at, 9.05f, 1.75f, 0.47f, ShanghaiGold, 31 + i, 1f);
                TokyoGlyph(m, at, 9.05f, 1.75f, -0.47f, ShanghaiGold, 36 - i, -1f);
            }
            var bannerColours = new[] { new Color(200, 30, 36), new Color(30, 80, 170), new Color(30, 130, 80), new Color(220, 170, 40), new Color(200, 30, 36), new Color(120, 40, 120) };
            // b counts banners across both sides, from 0 to 11. It sets each banner's colour,
            // height and glyph ids.
            var b = 0;
            foreach (var side in new[] { -1, 1 })    // vertical banners along the street
                foreach (float bz in new[] { -38f, -24f, -10f, 12f, 26f, 40f })
                {
                    var bc = bannerColours[b % bannerColours.Length];
                    // Min and Max keep the box corners in order on the left side, where side *
                    // 10.4 is the smaller value. The pole runs down the outer edge at x = side *
                    // 10.4.
                    var x0 = side * 10.4f; var x1 = side * 8.6f;
                    // Tops cycle through 15, 13.5 and 12 with b % 3, while every bottom stays at
                    // 4.5.
                    var top = 15f - (b % 3) * 1.5f;
                    m.Box(new Vector3(MathF.Min(x0, x1), 4.5f, bz - 0.2f), new Vector3(MathF.Max(x0, x1), top, bz + 0.2f), bc);
                    Props.Beam(m, new Vector3(side * 10.4f, top - .5f, bz), new Vector3(side * 10.4f, 4.8f, bz), 0.12f, new Color(60, 60, 64));
                    // Up to four glyphs are stacked two units apart while they fit on the banner.
                    // With a top of 15 or 13.5 all four fit (11.3 < 13.4 and 11.3 < 11.9). With a
                    // top of 12 the fourth fails (11.3 < 10.4 is false), leaving glyphs at y 10, 8
                    // and 6, above the 4.5 bottom.
                    for (int g = 0; g < 4 && 5.3f + g * 2f < top - 1.6f; g++)
                    {
                        var y = top - 2f - g * 2f;
                        var ink = bc == bannerColours[3] ? new Color(160, 20, 20) : Color.White;
                        // Front ids are 50 + 4b + g and back ids are 52 + 4b + g. Glyphs sit 0.02
                        // outside the banner faces at bz ± 0.2.
                        TokyoGlyph(m, MathF.Min(x0, x1) + 0.2f, y, 1.4f, bz + 0.22f, ink, 50 + b * 4 + g, 1f);
                        TokyoGlyph(m, MathF.Min(x0, x1) + 0.2f, y, 1.4f, bz - 0.22f, ink, 52 + b * 4 + g, -1f);
                    }
                    b++;
                }
        });

    private static List<VertexPositionColorNormal> ShanghaiMuseum =>
        _shanghaiMuseum ??= Make(m =>
        {
            var stone = new Color(212, 196, 168);
            var marble = new Color(226, 214, 192);
            var recess = new Color(70, 76, 82);
            var spout = new Color(90, 150, 185);
            Props.Cylinder(m, new Vector3(0, 0, -12), 6.4f, 0.7f, ShanghaiGranite, 16, -1f);     // fountain basin
            // The water disc sits 0.01 above the basin top at 0.7, with radius 5.8 inside the 6.4
            // rim.
            Props.Cylinder(m, new Vector3(0, 0.71f, -12), 5.8f, 0.02f, spout, 16, -1f);
            // Eight jets stand at 45° steps on a ring of radius 3.5. Each leans 0.8 toward the
            // centre as it rises 3.2. For i = 0 the jet runs from (3.5, 0.7, -12) to (2.7, 3.9,
            // -12).
            for (int i = 0; i < 8; i++)
            {
                var phi = i * MathF.PI * 2f / 8f;
                var l = new Vector3(MathF.Cos(phi) * 3.5f, 0.7f, -12 + MathF.Sin(phi) * 3.5f);
                Props.Beam(m, l, l + new Vector3(-MathF.Cos(phi) * 0.8f, 3.2f, -MathF.Sin(phi) * 0.8f), 0.18f, new Color(225, 238, 245));
            }
            Props.Beam(m, new Vector3(0, 0.7f, -12), new Vector3(0, 6.5f, -12), 0.35f, new Color(225, 238, 245));
            // Each of the four figures gets a pedestal, a body blob and a head blob one unit
            // further along +Z. The last Blob argument comes from the position: -30, -14, -38 and
            // -22 for the bodies, and 14, 30, 22 and 38 for the heads.
            foreach (float lz in new[] { -22f, -30f })   // bronze people
                foreach (float lx in new[] { -8f, 8f })
                {
                    m.Box(new Vector3(lx - 1f, 0, lz - 1.6f), new Vector3(lx + 1f, 1.2f, lz + 1.6f), ShanghaiGranite);
                    m.Blob(new Vector3(lx, 2.0f, lz), new Vector3(0.7f, 0.8f, 1.3f), new Color(150, 146, 138), (int)(lx + lz));
                    m.Blob(new Vector3(lx, 2.9f, lz + 1f), new Vector3(0.5f, 0.5f, 0.5f), new Color(150, 146, 138), (int)(lx - lz));
                }
            var c = new Vector3(0, 0, -74);
            m.Box(c + new Vector3(-33, 0, -33), c + new Vector3(33, 12, 33), stone);
            m.Box(c + new Vector3(-34, 11.4f, -34), c + new Vector3(34, 12.6f, 34), marble);
            // The ramp is 2.5 high at the base front (z = c.Z + 33) and slopes down to 0.1 at c.Z
            // + 40, seven units out.
            m.Block(new[] { c + new Vector3(-12, 0, 33), c + new Vector3(12, 0, 33), c + new Vector3(12, 0, 40), c + new Vector3(-12, 0, 40),
                            c + new Vector3(-12, 2.5f, 33), c + new Vector3(12, 2.5f, 33), c + new Vector3(12, 0.1f, 40), c + new Vector3(-12, 0.1f, 40) }, ShanghaiGranite);
            // The entrance and the four window recesses sit 0.05 in front of the base face at c.Z
            // + 33, which is -41.
            CityParts.ArchOpening(m, -7f, 7f, 2.5f, 5f, c.Z + 33.05f, recess, false);          // entrance
            foreach (float lx in new[] { -24f, -16f, 16f, 24f })
                m.Quad(new Vector3(lx - 2f, 3, c.Z + 33.05f), new Vector3(lx + 2f, 3, c.Z + 33.05f), new Vector3(lx + 2f, 9.5f, c.Z + 33.05f), new Vector3(lx - 2f, 9.5f, c.Z + 33.05f), recess, Vector3.UnitZ);
            // The heights chain together: the drum ends at 12.6 + 13.4 = 26, and the cornice ring
            // ends at 26 + 3.6 = 29.6, which is where the handles start.
            Props.Cylinder(m, c + new Vector3(0, 12.6f, 0), 27f, 13.4f, stone, 28, -1f);       // drum
            Props.Cylinder(m, c + new Vector3(0, 26f, 0), 27f, 3.6f, marble, 28, 30.5f);        // cornice ring
            // A radius of 27.15 keeps the bands just outside the drum surface at radius 27.
            foreach (float ly in new[] { 16f, 21f })
                Props.Cylinder(m, c + new Vector3(0, ly, 0), 27.15f, 1.6f, recess, 28, -1f);    // dark window bands
            // For each quarter turn, o points out from the axis and rt is o turned 90° in the
            // horizontal plane. The handle is a half circle of radius 8, centred 21 out at y 29.6,
            // drawn as eight beams from angle 0 to π. For f = 0 it runs from z -66 over a peak at
            // y 37.6 to z -82, at x = 21.
            for (int f = 0; f < 4; f++)                                                          // four arched handles on the roof
            {
                var f0 = f * MathF.PI / 2;
                var o = new Vector3(MathF.Cos(f0), 0, MathF.Sin(f0));
                var rt = new Vector3(-o.Z, 0, o.X);
                var b = c + o * 21f + new Vector3(0, 29.6f, 0);
                for (int s = 0; s < 8; s++)
                {
                    var a0 = s * MathF.PI / 8f;
                    var a1 = (s + 1) * MathF.PI / 8f;
                    Props.Beam(m, b + rt * MathF.Cos(a0) * 8f + new Vector3(0, MathF.Sin(a0) * 8f, 0),
                               b + rt * MathF.Cos(a1) * 8f + new Vector3(0, MathF.Sin(a1) * 8f, 0), 1.6f, marble);
                }
            }
        });

    private static List<VertexPositionColorNormal> ShanghaiShikumen =>
        _shanghaiShikumen ??= Make(m =>
        {
            // One LaneCtx carries the builder and the palette into every Lane call. It is passed
            // by ref, so any change Lane makes to it is seen by later calls and by the gate code,
            // which reads c.stone.
            var c = new LaneCtx { m = m, brick = new Color(128, 126, 128), redBrick = new Color(156, 72, 56), stone = new Color(214, 204, 186), door = new Color(28, 24, 22), timber = new Color(120, 70, 46) };
            // Rows stand on both sides of a lane 5.2 wide. The first pair is given z 0 and -12
            // with the flag true. The later pairs start at -16 and -30, each 10 deep, with it
            // false.
            Lane(-16f, -2.6f, 0f, -12f, true, ref c); Lane(2.6f, 16f, 0f, -12f, true, ref c);    // houses either side of the lane
            foreach (float lz in new[] { -16f, -30f })
            {
                Lane(-16f, -2.6f, lz, lz - 10f, false, ref c);
                Lane(2.6f, 16f, lz, lz - 10f, false, ref c);
            }
            // A paving strip 0.06 thick runs from the gate at z 0 back to z -44.
            m.Box(new Vector3(-2.6f, 0, -44), new Vector3(2.6f, 0.06f, 0), new Color(150, 146, 140));  // lilong stone threshold
            foreach (float sx in new[] { -2.6f, 2.6f })                                               // gate pillars
            {
                m.Box(new Vector3(sx - .5f, 0, -0.3f), new Vector3(sx + .5f, 6.4f, 0.5f), c.stone);
            }
            // The plaque face is at z 0.55, and the glyphs at 0.57 sit just in front of it.
            m.Box(new Vector3(-3.2f, 6.4f, -0.3f), new Vector3(3.2f, 7.8f, 0.5f), c.stone);            // dark plaque with gilt characters
            m.Box(new Vector3(-1.6f, 6.6f, 0.5f), new Vector3(1.6f, 7.6f, 0.55f), new Color(40, 34, 30));
            TokyoGlyph(m, -1.4f, 6.7f, 0.8f, 0.57f, ShanghaiGold, 61, 1f);
            TokyoGlyph(m, 0.6f, 6.7f, 0.8f, 0.57f, ShanghaiGold, 62, 1f);
            CityParts.ArchOpening(m, -3.2f, 3.2f, 7.8f, 7.8f, 0.1f, c.stone, false);
            foreach (float dx in new[] { -2.6f, 2.6f })
                Props.Cylinder(m, new Vector3(dx, 5.2f, 0.9f), 0.3f, 0.6f, new Color(205, 35, 30), 6, 0.25f);
            // hanging laundry between the houses
            var laundry = new[] { new Color(240, 240, 235), new Color(80, 120, 190), new Color(220, 90, 90), new Color(240, 200, 80), new Color(120, 170, 110) };
            // The fixed seed 9 gives the same laundry on every build. For each piece, NextDouble
            // (for the hem) is evaluated before Next (for the colour), because C# evaluates
            // arguments left to right. Reordering these calls changes the layout.
            var rng = new Random(9);
            foreach (var wz in new[] { -8f, -20f, -33f })
            {
                Props.Beam(m, new Vector3(-2.7f, 5.6f, wz), new Vector3(2.7f, 5.8f, wz), 0.08f, new Color(170, 150, 90));
                // pz is an x offset taking the values -2.2, -1.3, -0.4, 0.5 and 1.4, so five
                // pieces 0.7 wide hang from y 5.6. The left hem is at 4.6 and the right hem up to
                // 0.5 lower.
                for (float pz = -2.2f; pz < 2.2f; pz += 0.9f)
                    m.Quad(new Vector3(pz, 5.6f, wz), new Vector3(pz + 0.7f, 5.6f, wz), new Vector3(pz + 0.7f, 4.6f - (float)rng.NextDouble() * .5f, wz), new Vector3(pz, 4.6f, wz), laundry[rng.Next(laundry.Length)], Vector3.UnitZ);
            }
        });

    private static List<VertexPositionColorNormal> ShanghaiLupu =>
        _shanghaiLupu ??= Make(m =>
        {
            var steel = new Color(214, 218, 222);
            var bridge = new Color(160, 162, 166);
            const int Segs = 26;
            // 26 segments span x -205..205, about 15.77 each, with one beam per rib side.
            // Neighbouring segments share their end points, so each rib is continuous.
            for (int s = 0; s < Segs; s++)   // twin arch ribs
            {
                var s0 = -205f + 410f * s / Segs;
                var s1 = -205f + 410f * (s + 1) / Segs;
                foreach (var side in new[] { -1, 1 })
                    Props.Beam(m, new Vector3(s0, Arch(s0), ArchOff(s0, side)), new Vector3(s1, Arch(s1), ArchOff(s1, side)), 4.5f, steel);
            }
            // Twenty-four slabs 21 long cover x -252..252 exactly (24 × 21 = 504). They are 28
            // wide, from z -42 to -14, and hang 3 below Roadway at both ends.
            for (int p = 0; p < 24; p++)     // deck slabs
            {
                var p0 = -252f + 504f * p / 24f; var p1 = p0 + 21f;
                m.Block(new[]{ new Vector3(p0, Roadway(p0) - 3, -42), new Vector3(p1, Roadway(p1) - 3, -42), new Vector3(p1, Roadway(p1) - 3, -14), new Vector3(p0, Roadway(p0) - 3, -14),
                               new Vector3(p0, Roadway(p0), -42), new Vector3(p1, Roadway(p1), -42), new Vector3(p1, Roadway(p1), -14), new Vector3(p0, Roadway(p0), -14) }, bridge, new Color(95, 95, 98));
            }
            // Stations sit every 12.5 from -192.5 to 195, 32 in all. Where the rib is more than 2
            // above the deck, a thin hanger drops to the deck at z -28 ± 13. Where it is more than
            // 2 below, a thick post rises to the slab underside at bot - 3. Within 2 of the deck,
            // nothing is added.
            for (float sx = -192.5f; sx < 205f; sx += 12.5f)   // cross girders + stays from each rib node
            {
                var top = Arch(sx); var bot = Roadway(sx);
                foreach (var side in new[] { -1, 1 })
                {
                    if (top > bot + 2) Props.Beam(m, new Vector3(sx, top, ArchOff(sx, side)), new Vector3(sx, bot, -28 + side * 13), .4f, steel);
                    else if (top < bot - 2) Props.Beam(m, new Vector3(sx, top, ArchOff(sx, side)), new Vector3(sx, bot - 3, ArchOff(sx, side)), 2.2f, steel);
                }
                // The ribs are tied together only where they are more than 14 above the deck. Each
                // such station gets a straight cross girder and a diagonal from the -1 rib here to
                // the +1 rib at the next station.
                if (top > bot + 14)   // upper cross girder under the arch
                {
                    Props.Beam(m, new Vector3(sx, top, ArchOff(sx, -1)), new Vector3(sx, top, ArchOff(sx, 1)), 2f, steel);
                    Props.Beam(m, new Vector3(sx, top, ArchOff(sx, -1)), new Vector3(sx + 12.5f, Arch(sx + 12.5f), ArchOff(sx + 12.5f, 1)), 1.2f, steel);
                }
            }
            // Each x gets two columns at z -38 and -18, inside the deck's -42..-14 width, rising
            // from the ground to the slab underside.
            foreach (var sx in new[] { -240f, -222f, 222f, 240f })   // four approach piers
                foreach (var side in new[] { -1, 1 })
                    Props.Beam(m, new Vector3(sx, 0, -28 + side * 10), new Vector3(sx, Roadway(sx) - 3, -28 + side * 10), 2.6f, bridge);
        });
}

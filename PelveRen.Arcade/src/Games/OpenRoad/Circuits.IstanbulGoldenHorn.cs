/*
 * Builds the static meshes for one circuit's scenery: two domed buildings with minarets, a
 * multi-deck ship placed in two ways, a pair of roofed boats, a long sloping deck lined with
 * anglers, and a walled hillside fort with towers. Each property builds its vertex list through
 * Make and stores it in its backing field with ??=, so the geometry is generated on first access
 * and reused after that. Heights that must match surrounding surfaces come from IstanbulAbove or
 * HisarGround. Scattered details use Random with fixed seeds, so the layout repeats, but each
 * generator's draws are consumed in order and adding a draw shifts everything drawn after it.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using PelveRen.Arcade.Games.SkyRings;

namespace PelveRen.Arcade.Games.OpenRoad;

public static partial class Circuits
{
    /// <summary>
    /// Everything stands on a platform spanning x -30..30, y -1..3 and z -72..-2; the steps, arches
    /// and forecourt items are placed against its front at z -2.
    /// </summary>
    private static List<VertexPositionColorNormal> IstanbulYeniCami => _istanbulYeniCami ??= Make(m =>
    {
        Color wall = new(206, 200, 186), stone = new(70, 62, 58);
        Random rnd = new(29);
        m.Box(new Vector3(-30, -1, -72), new Vector3(30, 3, -2), wall);
        // Each step is 0.8 deep, starts 0.8 further forward and is one unit lower. Step 0 covers z
        // -2..-1.2 up to y 3, and step 2 covers z -0.4..0.4 up to y 1, so the stair descends
        // toward +z.
        for (int step = 0; step < 3; step++) m.Box(new Vector3(-9, 0, -2 + step * 0.8f), new Vector3(9, 3 - step, -1.2f + step * 0.8f), wall);
        m.Box(new Vector3(-26, 3, -36), new Vector3(26, 10, -4), wall);
        // Starting at -22 and stepping 6.3 gives seven bays, from -22 to 15.8; the next value,
        // 22.1, fails the test.
        for (float x = -22; x <= 22; x += 6.3f)
        {
            // The openings sit at z -3.95, 0.05 in front of the portico face at z -4, so they do
            // not share the wall's plane.
            CityParts.ArchOpening(m, x - 2, x + 2, 3, 6.5f, -3.95f, stone, true);
            CityParts.Dome(m, new Vector3(x, 10, -7), 2.6f, 2.2f, Lead, 8, 2);
        }
        // Ana kubbe kasnagi + 18 cepheli tambur.
        Vector3 c = new(0, 0, -54);
        // c is the hall centre. The base block rises from y 3 to 17, and the drum, dome, half
        // domes and corner turrets are all placed relative to c.
        m.Box(c + new Vector3(-24, 3, -17), c + new Vector3(24, 17, 17), wall);
        Props.Cylinder(m, c + new Vector3(0, 17, 0), 9.2f, 9, wall, 18, -1);
        // Stepping i by 2 puts a window on every second of the 18 drum facets, nine in all. side
        // is 0.6 along the tangent, so each window is 1.2 wide.
        for (int i = 0; i < 18; i += 2)
        {
            float a = i * MathF.Tau / 18f;
            Vector3 outward = new(MathF.Cos(a), 0, MathF.Sin(a)), side = new Vector3(-outward.Z, 0, outward.X) * 0.6f;
            // Windows sit at radius 9.25, just outside the drum radius of 9.2, and span y 22.5..25
            // on a drum that runs from 17 to 26. outward is passed as the normal.
            m.Quad(c + outward * 9.25f - side + new Vector3(0, 22.5f, 0), c + outward * 9.25f + side + new Vector3(0, 22.5f, 0),
                c + outward * 9.25f + side + new Vector3(0, 25, 0), c + outward * 9.25f - side + new Vector3(0, 25, 0), stone, outward);
        }
        // The dome base at 26 matches the drum top (17 + 9). With height 9 its top is at 35, where
        // the finial starts before rising to 38.5.
        CityParts.Dome(m, c + new Vector3(0, 26, 0), 9.8f, 9, Lead, 18, 5);
        Props.Beam(m, c + new Vector3(0, 35, 0), c + new Vector3(0, 38.5f, 0), 0.35f, IstanbulGold);
        // Each half dome sits at the drum base, pushed 9.2 out along one axis and facing that
        // direction.
        foreach (Vector3 d in new[] { Vector3.UnitX, -Vector3.UnitX, Vector3.UnitZ, -Vector3.UnitZ })
            HalfDome(m, c + new Vector3(0, 17, 0) + d * 9.2f, 8.4f, 6, d, Lead);
        // Four corner turrets; each dome starts at its cylinder's top, 17 + 2.5.
        foreach (var (ox, oz) in new[] { (-16f, -14f), (16f, -14f), (16f, 14f), (-16f, 14f) })
        {
            Props.Cylinder(m, c + new Vector3(ox, 17, oz), 3.6f, 2.5f, wall, 10, -1);
            CityParts.Dome(m, c + new Vector3(ox, 19.5f, oz), 3.8f, 3.4f, Lead, 10, 3);
        }
        // Both minarets stand on the platform top at y 3.
        foreach (float x in new[] { -25f, 25f })
            CityParts.Minaret(m, new Vector3(x, 3, -38), 64, wall, 3);
        // A separate block at x 32..46 has its arch 0.05 in front of its z 0 face and eight small
        // domes along z -8 to -57.
        m.Box(new Vector3(32, 0, -62), new Vector3(46, 9, 0), new Color(196, 150, 112));
        CityParts.ArchOpening(m, 36, 42, 0, 5.5f, 0.05f, stone, false);
        for (float z = -8; z > -60; z -= 7)
            CityParts.Dome(m, new Vector3(39, 9, z), 2.8f, 2.2f, Lead, 8, 2);
        // Forty small grey boxes are strewn over x -26..26 and z 1..10, in front of the steps.
        for (int i = 0; i < 40; i++)
        {
            Vector3 p = new(-26 + (float)rnd.NextDouble() * 52, 0.05f, 1 + (float)rnd.NextDouble() * 9);
            m.Box(p, p + new Vector3(0.28f, 0.2f, 0.16f), new Color(120, 124, 135));
        }
        // The figures draw from the same generator after the forty boxes, so changing the box
        // count moves them. Each figure gets a heading in [0, 6.3) and a variant from
        // rnd.Next(100).
        for (int i = 0; i < 6; i++)
            NyPerson(m, new Vector3(-20 + (float)rnd.NextDouble() * 40, 0, 3 + (float)rnd.NextDouble() * 7), (float)rnd.NextDouble() * 6.3f, rnd.Next(100), false);
    });

    // Vapur gövdesi (pruva -X): cok katli beyaz, pruvada bayrak sopasi.
    private static void IstanbulVapur(MeshBuilder m)
    {
        // The ship is written at the origin, so callers position it: IstanbulFerry uses it as is,
        // and IstanbulGoldenHornFerry appends a raised copy.
        Color hull = new(242, 240, 234), stack = new(30, 30, 34), deck = new(55, 65, 78);
        m.Box(new Vector3(-20, -2.5f, -4.2f), new Vector3(20, 2.4f, 4.2f), hull);
        // Each end piece narrows to z ±1.2 at x ±24 along its bottom and flares to x ±26.5 and z
        // ±4.6 along its top, so both ends widen and lengthen going upward.
        foreach (float s in new[] { -1f, 1f })
            m.Block(new[]
            {
                new Vector3(s * 20, -2.5f, -4.2f), new Vector3(s * 24, -1.5f, -1.2f), new Vector3(s * 24, -1.5f, 1.2f), new Vector3(s * 20, -2.5f, 4.2f),
                new Vector3(s * 20, 2.4f, -4.6f), new Vector3(s * 26.5f, 2.4f, -1.6f), new Vector3(s * 26.5f, 2.4f, 1.6f), new Vector3(s * 20, 2.4f, 4.6f),
            }, hull);
        // The bands are 0.2 longer and 0.1 wider than the hull box, so they show outside its faces
        // instead of coinciding with them.
        m.Box(new Vector3(-20.2f, -0.6f, -4.3f), new Vector3(20.2f, 0.5f, 4.3f), stack);
        m.Box(new Vector3(-20.2f, 2.1f, -4.65f), new Vector3(20.2f, 2.4f, 4.65f), new Color(150, 40, 35));
        m.Box(new Vector3(-19, 2.4f, -4.3f), new Vector3(19, 5.2f, 4.3f), hull);
        // Window bands stand 0.05 proud of the deck blocks they wrap.
        m.Box(new Vector3(-18.5f, 3.3f, -4.35f), new Vector3(18.5f, 4.6f, 4.35f), deck);
        m.Box(new Vector3(-15, 5.2f, -3.8f), new Vector3(15, 7.6f, 3.8f), hull);
        m.Box(new Vector3(-14.5f, 6.0f, -3.85f), new Vector3(14.5f, 7f, 3.85f), deck);
        foreach (float s in new[] { -1f, 1f })
        {
            m.Box(new Vector3(s * 13 - 1.8f, 7.6f, -2.4f), new Vector3(s * 13 + 1.8f, 9.8f, 2.4f), hull);
            m.Box(new Vector3(s * 13 - 1.85f, 8.5f, -2.45f), new Vector3(s * 13 + 1.85f, 9.4f, 2.45f), deck);
        }
        // The funnel runs from 7.6 to 13.6, which is where the dark cap cylinder begins.
        Props.Cylinder(m, new Vector3(0, 7.6f, 0), 1.3f, 6, new Color(220, 176, 70), 10, 1.15f);
        Props.Cylinder(m, new Vector3(0, 13.6f, 0), 1.16f, 1.4f, stack, 10, -1);
        // The pole stands at x -22, beyond the hull box, and the flag hangs from its top toward
        // -X.
        Props.Beam(m, new Vector3(-22, 2.4f, 0), new Vector3(-22, 8, 0), 0.14f, hull);
        CityParts.Flag(m, new Vector3(-22, 8, 0), new Vector3(-1.8f, 0, 0.2f), new Vector3(0, -1.2f, 0), FlagKind.Turkey);
        // Martilar.
        Random gullRnd = new(31);
        // The gulls use their own seed, so they do not depend on other builders. There are six of
        // them at x -24..-36, y 9..15 and z -6..6, each made of two wing triangles mirrored across
        // z, with upward normals.
        for (int i = 0; i < 6; i++)
        {
            Vector3 g = new(-24 - (float)gullRnd.NextDouble() * 12, 9 + (float)gullRnd.NextDouble() * 6, -6 + (float)gullRnd.NextDouble() * 12);
            foreach (float s in new[] { -1f, 1f })
                m.Triangle(g, g + new Vector3(0.3f, 0.35f, s * 0.9f), g + new Vector3(-0.25f, 0.2f, s * 0.7f), Color.White, Vector3.UnitY);
        }
    }

    private static List<VertexPositionColorNormal> IstanbulFerry => _istanbulFerry ??= Make(IstanbulVapur);

    private static List<VertexPositionColorNormal> IstanbulGoldenHornFerry => _istanbulGoldenHornFerry ??= Make(m =>
    {
        // The ship is built into its own MeshBuilder so that all its vertices can be lifted by one
        // translation when appended.
        MeshBuilder hull = new();
        IstanbulVapur(hull);
        Props.Append(m, hull.Vertices, Matrix.CreateTranslation(0, IstanbulAbove(1660, 95, 1660, true), 0));
    });

    private static List<VertexPositionColorNormal> IstanbulFishBoats => _istanbulFishBoats ??= Make(m =>
    {
        // One height is shared by both boats.
        float water = IstanbulAbove(1575, -26, 1575, true);
        Color hull = new(120, 40, 30);
        for (int i = 0; i < 2; i++)
        {
            // Boat 0 is turned -0.05 rad and sits at x -9; boat 1 is turned +0.05 rad and sits at
            // x 8. onBoat and NyBox both map boat-local points through this matrix.
            Matrix at = Matrix.CreateRotationY(0.05f * (i * 2 - 1)) * Matrix.CreateTranslation(-9 + i * 17, water, -3);
            Vector3 onBoat(float x, float y, float z) => Vector3.Transform(new Vector3(x, y, z), at);
            // The hull is 12 by 3.2 at the keel and flares to about 15.3 long at the top, with the
            // -x end at y 1.4, lower than the +x end at 1.8.
            m.Block(new[]
            {
                onBoat(-6, -1.2f, -1.6f), onBoat(6, -1.2f, -1.6f), onBoat(6, -1.2f, 1.6f), onBoat(-6, -1.2f, 1.6f),
                onBoat(-7.5f, 1.4f, -2.4f), onBoat(7.8f, 1.8f, -2.2f), onBoat(7.8f, 1.8f, 2.2f), onBoat(-7.5f, 1.4f, 2.4f),
            }, IstanbulRed);
            NyBox(m, at, new Vector3(-7.2f, 0.9f, -2.42f), new Vector3(7.4f, 1.2f, 2.42f), IstanbulGold);
            // Eight posts, four along x on each side at z ±2, run from the deck at 1.4 up to the
            // roof at 3.8.
            foreach (float x in new[] { -5.5f, -2f, 2f, 5.5f })
                foreach (float z in new[] { -2f, 2f })
                    NyBox(m, at, new Vector3(x - 0.08f, 1.4f, z - 0.08f), new Vector3(x + 0.08f, 3.8f, z + 0.08f), IstanbulGold);
            // The roof narrows from 12.8 by 5.2 at y 3.8 to a ridge 0.6 wide at 4.6.
            m.Block(new[]
            {
                onBoat(-6.4f, 3.8f, -2.6f), onBoat(6.4f, 3.8f, -2.6f), onBoat(6.4f, 3.8f, 2.6f), onBoat(-6.4f, 3.8f, 2.6f),
                onBoat(-5.8f, 4.6f, -0.3f), onBoat(5.8f, 4.6f, -0.3f), onBoat(5.8f, 4.6f, 0.3f), onBoat(-5.8f, 4.6f, 0.3f),
            }, hull);
            NyBox(m, at, new Vector3(-1.5f, 1.4f, -1.0f), new Vector3(1.5f, 2.3f, 1.0f), new Color(40, 40, 42));
            m.Blob(onBoat(0, 3.2f, 0), new Vector3(1, 0.6f, 0.8f), new Color(215, 215, 215), i + 3);
            NyPerson(m, onBoat(2.6f, 1.4f, 0.6f), 0, i * 7 + 2, false);
            Props.Beam(m, onBoat(7, 1.8f, 0), onBoat(8.4f, 4.4f, 0), 0.12f, IstanbulGold);
            // The flag direction goes through TransformNormal, so it turns with the boat without
            // picking up the translation.
            CityParts.Flag(m, onBoat(8.4f, 4.4f, 0), Vector3.TransformNormal(new Vector3(1.4f, 0, 0), at), new Vector3(0, -0.9f, 0), FlagKind.Turkey, true);
        }
    });
    /// <summary>
    /// Two mirrored strips, s = -1 and 1, run from x 4.1 to 6.8 over z -150..150 in twenty pieces,
    /// each 15 long.
    /// </summary>
    private static List<VertexPositionColorNormal> IstanbulFishermen => _istanbulFishermen ??= Make(m =>
    {
        Color pipe = new(200, 202, 208), hull = new(170, 166, 160);
        Random rnd = new(37);
        foreach (float s in new[] { -1f, 1f })
        {
            for (float l = -150; l < 150; l += 15)
            {
                // h and b are the heights at the start and end of a piece, sampled at 1700 + l.
                // Each piece slopes to follow that profile, and neighbouring pieces meet at the
                // same height.
                float h = IstanbulAbove(1700, 0, 1700 + l, false), b = IstanbulAbove(1700, 0, 1700 + l + 15, false);
                // The slab is 0.38 thick and lies just below the sampled surface, from h - 0.4 to
                // h - 0.02.
                m.Block(new[]
                {
                    new Vector3(s * 4.1f, h - 0.4f, l), new Vector3(s * 6.8f, h - 0.4f, l), new Vector3(s * 6.8f, b - 0.4f, l + 15), new Vector3(s * 4.1f, b - 0.4f, l + 15),
                    new Vector3(s * 4.1f, h - 0.02f, l), new Vector3(s * 6.8f, h - 0.02f, l), new Vector3(s * 6.8f, b - 0.02f, l + 15), new Vector3(s * 4.1f, b - 0.02f, l + 15),
                }, hull);
                // The rail follows the slope 1.05 above the surface, with a post only at the start
                // of each piece.
                Props.Beam(m, new Vector3(s * 6.7f, h + 1.05f, l), new Vector3(s * 6.7f, b + 1.05f, l + 15), 0.1f, pipe);
                Props.Beam(m, new Vector3(s * 6.7f, h, l), new Vector3(s * 6.7f, h + 1.05f, l), 0.08f, pipe);
            }
            // l advances inside the body by 9 to 21, so the anglers are unevenly spaced. The
            // second side continues the generator's sequence from where the first side stopped.
            for (float l = -146; l < 146;)
            {
                float h = IstanbulAbove(1700, 0, 1700 + l, false);
                Vector3 p = new(s * 5.6f, h, l);
                // A heading of s·π/2 turns each figure a quarter turn, opposite on the two sides.
                NyPerson(m, p, s * MathF.PI / 2, rnd.Next(100), false);
                // Sapka, olta ve kova.
                m.Box(p + new Vector3(-0.12f, 1.69f, -0.13f), p + new Vector3(0.12f, 1.8f, 0.13f), new Color(50, 50, 55));
                // The rod runs from the hand to a point at x s·11.5, beyond the strip, 4.2 above
                // the surface height at l.
                Props.Beam(m, p + new Vector3(s * 0.4f, 1.2f, 0.1f), new Vector3(s * 11.5f, h + 4.2f, l + 1.2f), 0.05f, new Color(40, 40, 40));
                // The bucket sits on the inner side, at -s·0.5.
                m.Box(p + new Vector3(-s * 0.5f - 0.2f, 0, 0.3f), p + new Vector3(-s * 0.5f + 0.2f, 0.35f, 0.7f), new Color(40, 110, 190));
                l += 9 + (float)rnd.NextDouble() * 12;
            }
        }
    });
    /// <summary>
    /// The terrace bottom edge is at z 12, y -6, and its top edge is at z -6, y 12, giving a sloped
    /// front face that runs back to z -128.
    /// </summary>
    private static List<VertexPositionColorNormal> IstanbulSuleymaniye => _istanbulSuleymaniye ??= Make(m =>
    {
        Color wall = new(226, 220, 204), stone = new(70, 64, 60);
        Random rnd = new(41);
        m.Block(new[]
        {
            new Vector3(-62, -6, 12), new Vector3(62, -6, 12), new Vector3(62, -6, -128), new Vector3(-62, -6, -128),
            new Vector3(-62, 12, -6), new Vector3(62, 12, -6), new Vector3(62, 12, -128), new Vector3(-62, 12, -128),
        }, new Color(105, 130, 78), new Color(196, 190, 176));
        // Nine trees stand at x -56..56, step 14, with a random y of 1..3 and z of -1..3.
        for (int i = 0; i < 9; i++)
            CityParts.Tree(m, new Vector3(-56 + i * 14, 1 + (float)rnd.NextDouble() * 2, 3 - (float)rnd.NextDouble() * 4), CityTree.Plane, 1.1f, rnd, new Color(50, 85, 55));
        float hz = 12;
        m.Box(new Vector3(-27, hz, -50), new Vector3(27, hz + 9, -10), wall);
        // 5.5 is exact in float, so this gives nine bays from -22 to 22 inclusive. The arches sit
        // at -9.95, just in front of the face at z -10.
        for (float x = -22; x <= 22; x += 5.5f)
        {
            CityParts.ArchOpening(m, x - 1.8f, x + 1.8f, hz, hz + 3.5f, -9.95f, stone, true);
            CityParts.Dome(m, new Vector3(x, hz + 9, -13), 2.4f, 2, Lead, 8, 2);
        }
        Vector3 c = new Vector3(0, hz, -82);
        // The hall block is 60 by 58 and rises from hz to hz + 20 around centre z -82.
        m.Box(c + new Vector3(-30, 0, -29), c + new Vector3(30, 20, 29), wall);
        // Ten domes, five per side at x ±23, sit at z -22..22.
        foreach (float s in new[] { -1f, 1f })
            for (float z = -22; z <= 22; z += 11)
            {
                Props.Cylinder(m, c + new Vector3(s * 23, 20, z), 4, 1.5f, wall, 10, -1);
                CityParts.Dome(m, c + new Vector3(s * 23, 21.5f, z), 4.2f, 3.4f, Lead, 10, 3);
            }
        m.Box(c + new Vector3(-15, 20, -15), c + new Vector3(15, 33, 15), wall);
        // Seven lancets run along each long side at x ±15, from z -11 to 8.2; 11.4 fails the test.
        foreach (float s in new[] { -1f, 1f })
            for (float z = -11; z <= 11; z += 3.2f)
                NyLancet(m, c + new Vector3(s * 15, 24, z), Vector3.UnitZ, new Vector3(s, 0, 0), 1.6f, 6, stone);
        foreach (float s in new[] { -1f, 1f })
            HalfDome(m, c + new Vector3(0, 20, s * 15), 14, 12, new Vector3(0, 0, s), Lead);
        foreach (var (x, z) in new[] { (-15f, -15f), (15f, -15f), (15f, 15f), (-15f, 15f) })
        {
            Props.Cylinder(m, c + new Vector3(x, 20, z), 1.8f, 16, wall, 8, -1);
            CityParts.Dome(m, c + new Vector3(x, 36, z), 1.9f, 2.4f, Lead, 8, 2);
        }
        // The drum runs from 33 to 36.2, with windows on ten of its twenty facets at radius 13.65,
        // each 1.6 wide.
        Props.Cylinder(m, c + new Vector3(0, 33, 0), 13.6f, 3.2f, wall, 20, -1);
        for (int i = 0; i < 20; i += 2)
        {
            float a = i * MathF.Tau / 20f;
            Vector3 outward = new(MathF.Cos(a), 0, MathF.Sin(a)), side = new Vector3(-outward.Z, 0, outward.X) * 0.8f;
            m.Quad(c + outward * 13.65f - side + new Vector3(0, 33.6f, 0), c + outward * 13.65f + side + new Vector3(0, 33.6f, 0),
                c + outward * 13.65f + side + new Vector3(0, 35.8f, 0), c + outward * 13.65f - side + new Vector3(0, 35.8f, 0), stone, outward);
        }
        // The dome starts at the drum top, 36.2, and with height 12.5 reaches 48.7. The finial
        // starts at 48.5, so its lower end is inside the dome.
        CityParts.Dome(m, c + new Vector3(0, 36.2f, 0), 14.2f, 12.5f, Lead, 20, 5);
        Props.Beam(m, c + new Vector3(0, 48.5f, 0), c + new Vector3(0, 53, 0), 0.45f, IstanbulGold);
        // Dört minare.
        foreach (float s in new[] { -1f, 1f })
        {
            // The taller pair, 72 high, stands at z -52; the shorter pair, 56 high, stands at z
            // -9. All four stand on hz.
            CityParts.Minaret(m, new Vector3(s * 31, hz, -52), 72, wall, 3);
            CityParts.Minaret(m, new Vector3(s * 28, hz, -9), 56, wall, 2);
        }
        foreach (float s in new[] { -1f, 1f })
        {
            // The wings span x -58..-42 and 42..58, each with eleven domes along its centre line
            // from z -22 to -112.
            float x0 = s < 0 ? -58 : 42, x1 = s < 0 ? -42 : 58;
            m.Box(new Vector3(x0, hz, -122), new Vector3(x1, hz + 6, -16), wall);
            for (float z = -22; z > -120; z -= 9)
                CityParts.Dome(m, new Vector3((x0 + x1) / 2, hz + 6, z), 3, 2.4f, Lead, 8, 2);
        }
    });

    // Rumeli Hisari: yamacta tas kuleler ve surlar, agaclar.
    private static List<VertexPositionColorNormal> IstanbulRumeliHisari => _istanbulRumeliHisari ??= Make(m =>
    {
        Color stone = new(178, 166, 146), roof = new(118, 126, 134);
        Random rnd = new(43);
        // The base is at y -4. The top face samples HisarGround only at z 0 and z -100 and is the
        // flat plane between those two samples.
        m.Block(new[]
        {
            new Vector3(-62, -4, 6), new Vector3(62, -4, 6), new Vector3(62, -4, -100), new Vector3(-62, -4, -100),
            new Vector3(-62, HisarGround(0), 0), new Vector3(62, HisarGround(0), 0), new Vector3(62, HisarGround(-100), -100), new Vector3(-62, HisarGround(-100), -100),
        }, new Color(104, 132, 76));
        // There are 14 tries, with z drawn before x. Points where |x| < 34 and z > -70 are
        // skipped, so fewer trees may appear.
        for (int i = 0; i < 14; i++)
        {
            float z = -10 - (float)rnd.NextDouble() * 80, x = -55 + (float)rnd.NextDouble() * 110;
            if (!(MathF.Abs(x) < 34 && z > -70))
                CityParts.Tree(m, new Vector3(x, HisarGround(z) - 0.3f, z), CityTree.Plane, 1, rnd, new Color(55, 95, 55));
        }
        // The footprint is w along x and d along z, centred on (x, z). The ground is sampled at
        // the centre, and the tower starts 2.4 below it and ends at fy + h.
        void HisarTower(float x, float z, float w, float d, int h)
        {
            float z0 = z - d / 2, z1 = z + d / 2;
            float fy = HisarGround((z0 + z1) / 2);
            m.Box(new Vector3(x - w / 2, fy - 2.4f, z0), new Vector3(x + w / 2, fy + h, z1), stone);
            // Merlons are a fifth of a side long and alternate with equal gaps, so a steps by
            // twice that length.
            float nw = w / 5, nd = d / 5;
            for (float a = z0; a <= z1; a += nd * 2)
            {
                // Side merlons whose span [a, a + nd] overlaps z 0..34 are dropped. For the tower
                // at (-30, -10, 11, 28), nd is 5.6 and a takes -24, -12.8 and -1.6; the third
                // spans -1.6..4 and is dropped, which leaves two merlons per side.
                if (!(0 < a + nd && a < 34)) m.Box(new Vector3(x - w / 2 - 0.4f, fy + h, a), new Vector3(x - w / 2, fy + h + 1.3f, a + nd), stone);
                if (!(0 < a + nd && a < 34)) m.Box(new Vector3(x + w / 2, fy + h, a), new Vector3(x + w / 2 + 0.4f, fy + h + 1.3f, a + nd), stone);
            }
            for (float a = x - w / 2; a + nw < x + w / 2; a += nw * 2)
            {
                m.Box(new Vector3(a, fy + h, z0 - 0.4f), new Vector3(a + nw, fy + h + 1.3f, z0), stone);
                // The z1 row is dropped entirely when the tower spans past z 0, as with z1 = 4
                // above. The tower at (0, -80) spans -91..-69 and keeps both rows.
                if (!(z0 < 34 && 0 < z1)) m.Box(new Vector3(a, fy + h, z1), new Vector3(a + nw, fy + h + 1.3f, z1 + 0.4f), stone);
            }
        }
        // Builds a wall between two 2D points (Y maps to z), cut into ceil(length / 15) pieces.
        // For example, (-20, -10)→(21, -12) is about 41.05 long, giving 3 pieces.
        void seg(Vector2 p0, Vector2 p1)
        {
            const float e = 2.5f;
            const float o = e + 0.4f;
            int n = (int)MathF.Ceiling(Vector2.Distance(p0, p1) / 15);
            for (int i = 0; i < n; i++)
            {
                Vector2 a = Vector2.Lerp(p0, p1, i / (float)n), b = Vector2.Lerp(p0, p1, (i + 1f) / n);
                Vector2 t = Vector2.Normalize(b - a), s = new Vector2(55 - a.X, 50 - a.Y);
                // The cross product equals s·(t.Y, -t.X), so the top line always shifts 2.9 toward
                // (55, 50). For the first piece, s = (75, 60) and the normal is about (-0.049,
                // -0.999), so lean is -2.9 and the top moves about (0.14, 2.9), toward +z.
                float lean = s.X * t.Y - s.Y * t.X > 0 ? o : -o;
                Vector2 a1 = a + new Vector2(t.Y, -t.X) * lean, b1 = b + new Vector2(t.Y, -t.X) * lean;
                // The ground is sampled at the piece's middle z, and the wall is 12 high above it.
                float y0 = HisarGround((a.Y + b.Y) / 2), y1 = y0 + 12;
                // The first four corners are the base a, b at y0 and the top b1, a1 at y1. The
                // second four repeat them with the base lowered 2.4 and the top raised 2.4.
                m.Block(new[]
                {
                    new Vector3(a.X, y0, a.Y), new Vector3(b.X, y0, b.Y), new Vector3(b1.X, y1, b1.Y), new Vector3(a1.X, y1, a1.Y),
                    new Vector3(a.X, y0 - 2.4f, a.Y), new Vector3(b.X, y0 - 2.4f, b.Y),
                    new Vector3(b1.X, y1 + 2.4f, b1.Y), new Vector3(a1.X, y1 + 2.4f, a1.Y),
                }, stone);
                // Four merlon boxes, 1.3 high, sit at quarter steps along the shifted top line.
                for (float u = 0; u < 1; u += 0.25f)
                    m.Box(new Vector3(a.X + lean * t.Y, y1, a.Y - lean * t.X) + Vector3.Lerp(Vector3.Zero, new Vector3(b.X - a.X, 0, b.Y - a.Y), u),
                        new Vector3(a.X + Vector2.Distance(a, b) * u * t.X + Math.Sign(lean) * t.Y, y1 + 1.3f, a.Y + Vector2.Distance(a, b) * u * t.Y - Math.Sign(lean) * t.X)
                            + new Vector3(a1.X, 0, a1.Y) - new Vector3(a.X, 0, a.Y), stone);
            }
        }
        // The front wall joins the two large towers, and the other two walls run back toward the
        // tower at (0, -80).
        seg(new Vector2(-20, -10), new Vector2(21, -12));
        seg(new Vector2(-30, -21), new Vector2(-6, -76));
        seg(new Vector2(32, -22), new Vector2(7, -76));
        HisarTower(-30, -10, 11, 28, 16);
        HisarTower(32, -12, 10, 24, 12);
        HisarTower(0, -80, 8, 22, 14);
        // The three small towers are 8 high, and two of them are only 3.2 wide.
        HisarTower(-18, -48, 3.2f, 14, 8);
        HisarTower(20, -50, 3.2f, 14, 8);
        HisarTower(0, -11, 3, 13, 8);
    });
}

/*
 * Builds the vertex meshes for the Istanbul circuit's landmarks: a clock tower, a palace facade,
 * two large domed mosques, a stone tower, a waterside mosque and a tower on an islet. Each
 * property passes Make a lambda that stacks boxes, cylinders, domes, beams and quads onto a
 * MeshBuilder. It stores the resulting list with ??=, so the lambda runs only on the first read
 * and later reads return the same list. HalfDome is the one local helper, shared by the two large
 * mosques.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using PelveRen.Arcade.Games.SkyRings;

namespace PelveRen.Arcade.Games.OpenRoad;

/// <summary>Circuit landmark meshes.</summary>
public static partial class Circuits
{
    /// <summary>
    /// Every part is placed relative to C, so changing C moves the whole tower without touching any
    /// other offset.
    /// </summary>
    static List<VertexPositionColorNormal> IstanbulClockTower => _istanbulClockTower ??= Make(m =>
    {
        Color stone = new Color(240, 236, 226), dark = Color.Lerp(stone, Color.Black, 0.12f);
        // The base, shaft and corner posts are all square about C, so the tower stays centred on
        // C.
        Vector3 C = new Vector3(0, 0, -4);
        // Sultanahmet Clock Tower — a four-faced clock on a stone-arched tower.
        m.Box(C + new Vector3(-4, 0, -4), C + new Vector3(4, 0.8f, 4), dark);
        m.Box(C + new Vector3(-2.6f, 0.8f, -2.6f), C + new Vector3(2.6f, 9, 2.6f), stone);
        foreach (Vector3 face in new[] { Vector3.UnitX, -Vector3.UnitX, Vector3.UnitZ, -Vector3.UnitZ })
        {
            // Turns the face normal 90° about Y to get a horizontal axis along the wall. For face
            // = UnitX (1,0,0), side = (0,0,-1).
            Vector3 side = new Vector3(face.Z, 0, -face.X);
            // Two pilasters at ±2.3 along the wall, standing just proud of the 2.6 shaft face (2.6
            // to 2.75).
            foreach (float h in new[] { -1f, 1f}) m.Box(C + face * 2.6f + side * (h * 2.3f) - new Vector3(0.35f, 0, 0.35f) + new Vector3(0, 0.8f, 0),
                C + face * 2.75f + side * (h * 2.3f) + new Vector3(0.35f, 9, 0.35f), dark);
            NyLancet(m, C + face * 2.6f + new Vector3(0, 2.5f, 0), side, face, 1.6f, 4.5f, new Color(80, 74, 66));
            // The gold disc sits 0.06 out and the white one, 0.2 smaller, sits 0.10 out. The white
            // dial therefore draws in front and leaves a gold rim.
            NyDisc(m, C + face * 2.25f + new Vector3(0, 12.2f, 0) + face * 0.06f, 1.35f, face, IstanbulGold, 14);
            NyDisc(m, C + face * 2.25f + new Vector3(0, 12.2f, 0) + face * 0.10f, 1.15f, face, new Color(248, 246, 238), 14);
            // Clock hands: a vertical hand 0.9 long and a shorter one angled along the side axis,
            // both from the dial centre.
            Props.Beam(m, C + face * 2.42f + new Vector3(0, 12.2f, 0), C + face * 2.42f + new Vector3(0, 13.1f, 0), 0.09f, new Color(30, 30, 30));
            Props.Beam(m, C + face * 2.42f + new Vector3(0, 12.2f, 0), C + face * 2.42f + side * 0.6f + new Vector3(0, 12.4f, 0), 0.1f, new Color(30, 30, 30));
        }
        // The stages shrink as they rise (2.6, 2.25, 1.8 half-widths), each capped by a wider dark
        // cornice box.
        m.Box(C + new Vector3(-2.9f, 9, -2.9f), C + new Vector3(2.9f, 9.8f, 2.9f), dark);
        m.Box(C + new Vector3(-2.25f, 9.8f, -2.25f), C + new Vector3(2.25f, 15, 2.25f), stone);
        m.Box(C + new Vector3(-2.6f, 15, -2.6f), C + new Vector3(2.6f, 15.7f, 2.6f), dark);
        m.Box(C + new Vector3(-1.8f, 15.7f, -1.8f), C + new Vector3(1.8f, 20, 1.8f), stone);
        m.Box(C + new Vector3(-2.1f, 20, -2.1f), C + new Vector3(2.1f, 20.6f, 2.1f), dark);
        Props.Cylinder(m, C + new Vector3(0, 20.6f, 0), 1.4f, 2.6f, stone, 8, -1);
        CityParts.Dome(m, C + new Vector3(0, 23.2f, 0), 1.6f, 1.8f, Lead, 8, 3);
        Props.Beam(m, C + new Vector3(0, 25, 0), C + new Vector3(0, 27, 0), 0.12f, IstanbulGold);
        // Four lamp posts on the corners of the 8×8 plinth, at the same ±4 as the base box.
        foreach (var (x, z) in new[] { (-4f, -4f), (4f, -4f), (4f, 4f), (-4f, 4f)})
        {
            Props.Beam(m, C + new Vector3(x, 0.8f, z), C + new Vector3(x, 4, z), 0.14f, new Color(40, 44, 42));
            m.Box(C + new Vector3(x - 0.25f, 4, z - 0.25f), C + new Vector3(x + 0.25f, 4.6f, z + 0.25f), new Color(240, 230, 190));
        }
    });
    static List<VertexPositionColorNormal> IstanbulDolmabahce => _istanbulDolmabahce ??= Make(m =>
    {
        Color stone = new Color(242, 238, 228), dark = Color.Lerp(stone, Color.Black, 0.13f), iron = new Color(70, 84, 96);
        // long two-storey Ottoman palace facade facing the shore, arched windows, finials along the roofline.
        m.Box(new Vector3(-44, 0, -28), new Vector3(44, 16, 0), stone);
        m.Box(new Vector3(-44.4f, 7.6f, -28.4f), new Vector3(44.4f, 8.2f, 0.4f), dark);
        m.Box(new Vector3(-44.5f, 15.4f, -28.5f), new Vector3(44.5f, 16.2f, 0.5f), dark);
        // A bay every 4.4 units along the facade. Bays within 15 of the centre are skipped because
        // the central block spans x −14 to 14.
        for (float x = -41.4f; x < 43; x += 4.4f)
        {
            if (System.MathF.Abs(x) < 15) continue;
            // The depth 0.05 puts the arches just in front of the z = 0 wall, so they don't share
            // its plane.
            CityParts.ArchOpening(m, x - 0.9f, x + 0.9f, 1.6f, 5.4f, 0.05f, iron, false);
            CityParts.ArchOpening(m, x - 0.9f, x + 0.9f, 9.4f, 13.6f, 0.05f, iron, false);
            m.Box(new Vector3(x + 1.6f, 0.5f, 0), new Vector3(x + 2.1f, 15.4f, 0.4f), dark);
            m.Box(new Vector3(x - 0.5f, 16.2f, -0.3f), new Vector3(x + 0.5f, 17, 0.3f), stone);
            // The seed comes from the bay position and is truncated toward zero, so each finial's
            // shape is fixed per bay. For x = −41.4 the seed is −41 + 50 = 9.
            m.Blob(new Vector3(x, 17.6f, 0), new Vector3(0.4f, 0.6f, 0.4f), stone, (int)x + 50);
        }
        Props.Beam(m, new Vector3(-44, 16.9f, 0.1f), new Vector3(44, 16.9f, 0.1f), 0.3f, stone);
        // The central block projects to z = 2.5, in front of the wings. Its arch below uses 2.55
        // for the same reason as the wing arches.
        m.Box(new Vector3(-14, 0, -32), new Vector3(14, 24, 2.5f), stone);
        CityParts.Columns(m, -12, -6, 3.4f, 0.8f, 20, 2, 0.6f, stone);
        CityParts.Columns(m, 6, 12, 3.4f, 0.8f, 20, 2, 0.6f, stone);
        CityParts.ArchOpening(m, -3.2f, 3.2f, 2, 14, 2.55f, iron, false);
        m.Box(new Vector3(-14.5f, 21, -32.5f), new Vector3(14.5f, 22, 3.9f), dark);
        // triangular pediment over the central block.
        Pediment(m, -9, 9, 24, 5, 1.6f, 2.9f, stone);
        NyDisc(m, new Vector3(0, 26, 2.95f), 1.6f, Vector3.UnitZ, IstanbulGold, 14);
        // domed baroque central hall between the wings.
        Props.Cylinder(m, new Vector3(0, 24, -16), 10, 3, stone, 18, -1);
        CityParts.Dome(m, new Vector3(0, 27, -16), 10.4f, 7, Lead, 18, 4);
        Props.Beam(m, new Vector3(0, 34, -16), new Vector3(0, 36.5f, -16), 0.3f, IstanbulGold);
        // lawn and the fountain in front of the palace.
        m.Box(new Vector3(-44, 0, 2), new Vector3(44, 0.12f, 14), new Color(95, 140, 70));
        Props.Cylinder(m, new Vector3(0, 0, 9), 3.2f, 0.6f, stone, 14, -1);
        NyFlat(m, new Vector3(0, 0.55f, 9), 2.9f, 2.9f, new Color(90, 150, 180), 14);
        m.Blob(new Vector3(0, 1.6f, 9), new Vector3(0.4f, 1.1f, 0.4f), new Color(220, 238, 245), 7);
        // plane trees flanking the wings, and a railing along the front.
        var r = new System.Random(47);
        foreach (float x in new[] { -34f, -22f, 22f, 34f}) CityParts.Tree(m, new Vector3(x, 0, 8), CityTree.Plane, 0.9f, r, Color.Green);
        // Posts run every 4 units from −44. The posts at x = −4 and 0 fail the |x + 2| < 4 test,
        // which removes them and their rails and leaves a gap from −4 to 4 for the gate.
        for (float x = -44; x < 44; x += 4) { if (System.MathF.Abs(x + 2) < 4) continue;
            Props.Beam(m, new Vector3(x, 0, 14.5f), new Vector3(x, 1.6f, 14.5f), 0.12f, new Color(40, 44, 40));
            // Each rail runs to the next post, so the last post at x = 40 carries a rail out to
            // 44.
            Props.Beam(m, new Vector3(x, 1.5f, 14.5f), new Vector3(x + 4, 1.5f, 14.5f), 0.08f, new Color(40, 44, 40)); }
        // gate in the railing.
        foreach (float x in new[] { -3.2f, 3.2f}) m.Box(new Vector3(x - 0.5f, 0, 14), new Vector3(x + 0.5f, 3.4f, 15), stone);
        m.Box(new Vector3(-2.7f, 2.6f, 14.45f), new Vector3(2.7f, 3, 14.55f), IstanbulGold);
    });
    /// <summary>A half dome rising from a semicircular rim, faceted into 4×8.</summary>
    static void HalfDome(MeshBuilder m, Vector3 at, float radius, float height, Vector3 facing, Color color)
    {
        // Same 90° turn as in the clock tower, giving the axis across the open side of the half
        // dome.
        Vector3 side = new Vector3(facing.Z, 0, -facing.X);
        Vector3 P(int r, int s)
        {
            // a rises from 0 to π/2 over 4 rings, and b sweeps 0 to π over 8 segments. At s = 0
            // the rim point is +side, at s = 4 it is facing, and at s = 8 it is −side, so the
            // shell bulges toward facing.
            float a = r / 4f * MathHelper.PiOver2, b = s / 8f * MathHelper.Pi;
            Vector3 rim = facing * System.MathF.Sin(b) + side * System.MathF.Cos(b);
            // Horizontal reach shrinks with cos a and height grows with sin a. At r = 4 every
            // segment meets at the apex, at + (0, height, 0).
            return at + rim * System.MathF.Cos(a) * radius + new Vector3(0, System.MathF.Sin(a) * height, 0);
        }
        // Each quad's normal is the midpoint of two opposite corners minus the centre, which
        // points outward from the dome.
        for (int r = 0; r < 4; r++) for (int s = 0; s < 8; s++)
            m.Quad(P(r, s), P(r, s + 1), P(r + 1, s + 1), P(r + 1, s), color, (P(r, s) + P(r + 1, s + 1)) / 2 - at);
    }
    static List<VertexPositionColorNormal> BlueMosque => _blueMosque ??= Make(m =>
    {
        Vector3 C = new Vector3(0, 0, -55);
        // The courtyard continues from the prayer hall's back face (z = 32) to z = 82 and is 9
        // high; its domes sit on that top.
        m.Box(C + new Vector3(-32, 0, -32), C + new Vector3(32, 22, 32), MosqueStone);
        m.Box(C + new Vector3(-30, 0, 32), C + new Vector3(30, 9, 82), MosqueStone);   // raised courtyard
        // Ten arches from x = −27 to 27, every 6 units, just in front of the courtyard's end wall
        // at C.Z + 82.
        for (float x = -27; x < 28; x += 6)
            CityParts.ArchOpening(m, x - 2, x + 2, 0, 5, 82.05f + C.Z, new Color(80, 70, 65), false);
        // Five x positions (−26 to 26, every 13) times two rows give ten small domes.
        for (float x = -26; x < 27; x += 13)
            foreach (float z in new[] { 37f, 77f}) CityParts.Dome(m, C + new Vector3(x, 9, z), 3, 2.5f, Lead, 8, 3);
        // drum of the main dome with its ring of windows
        Props.Cylinder(m, C + new Vector3(0, 22, 0), 13, 8, MosqueStone, 20, -1);
        // Twenty windows, each 0.15 rad wide out of a 2π/20 ≈ 0.314 rad slot. The radius 13.05
        // keeps them just outside the 13-radius drum.
        for (int i = 0; i < 20; i++)
        {
            float a = i * MathHelper.TwoPi / 20;
            m.Quad(C + new Vector3(MathF.Cos(a) * 13.05f, 24, MathF.Sin(a) * 13.05f),
                   C + new Vector3(MathF.Cos(a + .15f) * 13.05f, 24, MathF.Sin(a + .15f) * 13.05f),
                   C + new Vector3(MathF.Cos(a + .15f) * 13.05f, 28.5f, MathF.Sin(a + .15f) * 13.05f),
                   C + new Vector3(MathF.Cos(a) * 13.05f, 28.5f, MathF.Sin(a) * 13.05f), new Color(70, 75, 85), new Vector3(MathF.Cos(a), 0, MathF.Sin(a)));
        }
        CityParts.Dome(m, C + new Vector3(0, 30, 0), 13.5f, 12, Lead, 20, 5);
        Props.Beam(m, C + new Vector3(0, 42, 0), C + new Vector3(0, 46, 0), 0.4f, new Color(205, 170, 80));
        // semi-domes around
        foreach (Vector3 f in new[] { Vector3.UnitX, -Vector3.UnitX, Vector3.UnitZ, -Vector3.UnitZ})
            HalfDome(m, C + new Vector3(0, 22, 0) + f * 13, 11, 9, f, Lead);
        foreach (var (x, z) in new[] { (-22f, -22f), (22f, -22f), (22f, 22f), (-22f, 22f)})
        { Props.Cylinder(m, C + new Vector3(x, 22, z), 5, 4, MosqueStone, 10, -1); CityParts.Dome(m, C + new Vector3(x, 26, z), 5.2f, 5, Lead, 10, 3); }
        // Four minarets on the main block's corners and two at the courtyard's far end. The two
        // with z > 80 get 2 as the last argument and the other four get 3.
        foreach (var (x, z) in new[] { (-34f, -34f), (34f, -34f), (34f, 30f), (-34f, 30f), (-32f, 84f), (32f, 84f)})
            CityParts.Minaret(m, C + new Vector3(x, 0, z), 64, MosqueStone, z > 80 ? 2 : 3);
    });
    static List<VertexPositionColorNormal> HagiaSophia => _hagiaSophia ??= Make(m =>
    {
        Color brick = new Color(212, 150, 120);
        Vector3 C = new Vector3(0, 0, -50);
        m.Box(C + new Vector3(-36, 0, -38), C + new Vector3(36, 26, 38), brick);
        m.Box(C + new Vector3(-18, 26, -18), C + new Vector3(18, 38, 18), brick);
        // Four tapering piers, each turning a 6×6 base at y = 26 into a 4×4 top at y = 40 through
        // the eight corners given to Block.
        foreach (float x in new[] { -18f, 18f}) foreach (float z in new[] { -22f, 22f})
            m.Block(new[] { C + new Vector3(x - 3, 26, z - 3), C + new Vector3(x + 3, 26, z - 3), C + new Vector3(x + 3, 26, z + 3), C + new Vector3(x - 3, 26, z + 3),
            C + new Vector3(x - 2, 40, z - 2), C + new Vector3(x + 2, 40, z - 2), C + new Vector3(x + 2, 40, z + 2), C + new Vector3(x - 2, 40, z + 2)}, Color.Lerp(brick, Color.White, .15f));
        Props.Cylinder(m, C + new Vector3(0, 38, 0), 16, 4, brick, 24, -1);
        // i steps by 2 over 40, giving 20 windows. Each is 0.1 rad wide, and they are spaced 2π/20
        // apart.
        for (int i = 0; i < 40; i += 2)
        {
            float a = i * MathHelper.TwoPi / 40;
            m.Quad(C + new Vector3(MathF.Cos(a) * 16.05f, 38.6f, MathF.Sin(a) * 16.05f), C + new Vector3(MathF.Cos(a + .1f) * 16.05f, 38.6f, MathF.Sin(a + .1f) * 16.05f),
                   C + new Vector3(MathF.Cos(a + .1f) * 16.05f, 41.4f, MathF.Sin(a + .1f) * 16.05f), C + new Vector3(MathF.Cos(a) * 16.05f, 41.4f, MathF.Sin(a) * 16.05f), new Color(60, 60, 70), new Vector3(MathF.Cos(a), 0, MathF.Sin(a)));
        }
        CityParts.Dome(m, C + new Vector3(0, 42, 0), 16.5f, 9, Lead, 24, 5);
        Props.Beam(m, C + new Vector3(0, 51, 0), C + new Vector3(0, 54, 0), 0.4f, new Color(205, 170, 80));
        // Two half dome shells, on either side of the central block along Z, each facing away from
        // the centre.
        foreach (float z in new[] { -1f, 1f}) HalfDome(m, C + new Vector3(0, 26, z * 18), 16, 10, new Vector3(0, 0, z), Lead);
        // The first tuple fixes the element type as (float, float, bool), so the later integer
        // coordinates convert. Diagonal pairs alternate between mosque stone and light brick.
        foreach (var (x, z, white) in new[] { (-40f, -42f, true), (40, -42, false), (40, 42, true), (-40, 42, false)})
            CityParts.Minaret(m, C + new Vector3(x, 0, z), 60, white ? MosqueStone : Color.Lerp(brick, Color.White, .2f), 2);
    });
    static List<VertexPositionColorNormal> GalataTower => _galata ??= Make(m =>
    {
        Color stone = new Color(200, 185, 160), dark = new Color(60, 55, 50);
        Vector3 C = new Vector3(0, 0, -12);
        Props.Cylinder(m, C, 9, 50, stone, 16, 8.4f);                      // tapering shell
        // Five window rows (y = 10 to 42) with four windows each (k = 0, 4, 8, 12). Adding y·0.1
        // to the angle turns each row relative to the one below.
        for (float y = 10; y < 46; y += 8)
            for (int k = 0; k < 16; k += 4)
            {
                float a = k * MathHelper.TwoPi / 16 + y * .1f;
                // n is the outward direction. (−n.Z, 0, n.X) is horizontal and perpendicular to
                // it, giving a window 1.2 wide and 2 tall at radius 9.
                Vector3 n = new Vector3(MathF.Cos(a), 0, MathF.Sin(a));
                m.Quad(C + n * 9 + new Vector3(-n.Z, 0, n.X) * .6f + new Vector3(0, y, 0),
                       C + n * 9 - new Vector3(-n.Z, 0, n.X) * .6f + new Vector3(0, y, 0),
                       C + n * 9 - new Vector3(-n.Z, 0, n.X) * .6f + new Vector3(0, y + 2, 0),
                       C + n * 9 + new Vector3(-n.Z, 0, n.X) * .6f + new Vector3(0, y + 2, 0), dark, n);
            }
        // top viewing platform: railing, cupola, lantern
        Props.Cylinder(m, C + new Vector3(0, 48, 0), 10.5f, 1.2f, stone, 16, -1);
        Props.Cylinder(m, C + new Vector3(0, 49.2f, 0), 8.3f, 5, new Color(70, 70, 75), 16, -1);
        // The cone base sits on top of the dark 5-high gallery cylinder (49.2 + 5 ≈ 54).
        m.Cone(C + new Vector3(0, 54, 0), 9.4f, 14, 16, new Color(85, 90, 98), 0);
        Props.Beam(m, C + new Vector3(0, 68, 0), C + new Vector3(0, 71, 0), 0.25f, new Color(205, 170, 80));
    });
    static List<VertexPositionColorNormal> Ortakoy => _ortakoy ??= Make(m =>
    {
        Color stone = new Color(242, 238, 228);
        m.Box(new Vector3(-22, -6, -36), new Vector3(22, 2, 6), new Color(190, 185, 175)); // stone quay at the water's edge
        m.Box(new Vector3(-9, 2, -24), new Vector3(9, 16, -6), stone);
        // Five arches from x = −7 to 7, placed at −5.95, just in front of the block's front face
        // at z = −6.
        for (float x = -7; x < 8; x += 3.5f) CityParts.ArchOpening(m, x - 1, x + 1, 5, 11, -5.95f, new Color(60, 70, 90), false);
        Props.Cylinder(m, new Vector3(0, 16, -15), 7.5f, 4, stone, 16, -1);
        CityParts.Dome(m, new Vector3(0, 20, -15), 8, 9, Lead, 16, 5);
        // The minarets start at y = 2, on top of the quay box, not at the water line.
        foreach (float x in new[] { -12f, 12f}) CityParts.Minaret(m, new Vector3(x, 2, -8), 38, stone, 2);
    });
    static List<VertexPositionColorNormal> MaidensTower => _maiden ??= Make(m =>
    {
        Color stone = new Color(240, 236, 226), tiled = new Color(175, 85, 60);
        // The islet blob is centred below y = 0, and the buildings start at y = 2.
        m.Blob(new Vector3(0, -2, -12), new Vector3(24, 6, 16), new Color(140, 130, 115), 3); // rocky islet
        m.Box(new Vector3(-14, 2, -22), new Vector3(14, 10, -2), stone);
        CityParts.Roof(m, -14, 14, -22, -2, 10, 3, 0.4f, tiled, 0);
        // The tower shaft rises from inside the lower hall (x ±4 inside ±14) and carries on above
        // its roof to y = 20.
        m.Box(new Vector3(-4, 2, -16), new Vector3(4, 20, -8), stone);
        Props.Cylinder(m, new Vector3(0, 20, -12), 3.4f, 4, stone, 10, -1);
        m.Cone(new Vector3(0, 24, -12), 3.8f, 6, 10, Lead, 0);
        Props.Beam(m, new Vector3(0, 30, -12), new Vector3(0, 33, -12), 0.2f, new Color(205, 170, 80));
    });
}

/*
 * Builds three cached landmark meshes for the OpenRoad circuits: a U-shaped palace courtyard with
 * a glass pyramid and fountains, a bridge marked by four gilded pylons with lamps and railings,
 * and a domed building with a portico and side wings. Each property fills its backing field once
 * through Make, whose lambda emits geometry into the builder m through the Box, Block, Quad,
 * Triangle, Cone and Blob calls and through shared helpers such as ParisMansard, ParisWindows,
 * Props and CityParts. Heights run along Y, and parts are placed so their faces meet, such as
 * columns ending where a slab begins.
 */
using System;
using System.Collections.Generic;
using PelveRen.Arcade.Games.SkyRings;
using Microsoft.Xna.Framework;

namespace PelveRen.Arcade.Games.OpenRoad;

public static partial class Circuits
{
    /// <summary>
    /// The ??= makes Make run only while _parisLouvre is null; every later read returns the same
    /// list.
    /// </summary>
    private static List<VertexPositionColorNormal> ParisLouvre => _parisLouvre ??= Make(m =>
    {
        Color stone = new Color(230, 218, 190);
        Color stoneLight = Color.Lerp(stone, Color.White, 0.18f);
        Color iron = new Color(70, 80, 92);
        Color glass = new Color(150, 182, 200);
        Color frame = new Color(95, 105, 115);
        Color water = new Color(70, 115, 150);

        // courtyard paving
        m.Box(new Vector3(-72, -0.4f, -50), new Vector3(50, 0.06f, 28), new Color(206, 200, 188));

        // two mirrored palace wings
        foreach ((float zN, float zS) in new[] { (28f, 46f), (-68f, -50) })
        {
            // zIn is the wing face toward the courtyard and zOut the outer one: for (28, 46) zIn
            // is 28, and for (-68, -50) it is -50.
            float zIn = zN > 0 ? zN : zS, zOut = zN > 0 ? zS : zN;
            // face is the courtyard-facing normal, -Z for the north wing and +Z for the south
            // wing.
            Vector3 face = new Vector3(0, 0, zN > 0 ? -1 : 1);
            m.Box(new Vector3(-72, -5, zN), new Vector3(30, 20, zS), stone);
            ParisMansard(m, -72, 30, zN, zS, 20f, 8f, 3f, ParisZinc);
            ParisWindows(m, new Vector3(-72, 0, zIn), Vector3.UnitX, 102, 3, 18, 4f, 7f, 1.7f, 3.6f, face, iron);
            ParisWindows(m, new Vector3(-72, 0, zOut), Vector3.UnitX, 102, 3, 18, 4f, 7f, 1.7f, 3.6f, -face, iron);
            // Pilaster strips stand every 8 units from x = -70 to 26, thirteen in all, and stand
            // 0.3 proud of both faces and 0.4 above the roof line.
            for (float x = -70; x < 30; x += 8) m.Box(new Vector3(x, 0, zN - 0.3f), new Vector3(x + 0.6f, 20.4f, zS + 0.3f), stoneLight);
            // taller end pavilion with columns and a pediment
            m.Box(new Vector3(30, -5, zN - 2), new Vector3(50, 25, zS + 2), stone);
            ParisMansard(m, 30, 50, zN - 2, zS + 2, 25f, 13f, 6.5f, ParisZinc);
            // Offsetting by 2·face.Z lands on the pavilion's faces, which are 2 wider than the
            // wing: north gives 46 + 2 = 48 = zS + 2 and south gives -68 - 2 = -70 = zN - 2.
            ParisWindows(m, new Vector3(30, 0, zOut - 2 * face.Z), Vector3.UnitX, 20, 3, 21, 4f, 7f, 1.8f, 4f, -face, iron);
            ParisWindows(m, new Vector3(30, 0, zIn + 2 * face.Z), Vector3.UnitX, 20, 3, 21, 4f, 7f, 1.8f, 4f, face, iron);
            float mz = (zN + zS) / 2f;
            // Four columns stand just off the pavilion's east face at x = 50, spaced 4 apart at mz
            // - 6, -2, 2 and 6.
            for (int i = 0; i < 4; i++)
                Props.Cylinder(m, new Vector3(50.8f, 0, mz - 6 + i * 4), 0.55f, 23f, stone, 8, -1);
            // The run of 22 equals the pavilion depth (zS + 2) - (zN - 2) = 18 + 4, starting at
            // its near corner and heading -Z.
            ParisWindows(m, new Vector3(50, 0, zS + 2), -Vector3.UnitZ, 22, 3, 21, 4f, 7f, 1.6f, 4f, Vector3.UnitX, iron);
            m.Box(new Vector3(50, 23, mz - 7), new Vector3(51.6f, 24, mz + 7), stone);
            // The top four vertices pinch to mz ± 0.1 at height 27.5, so the block forms a
            // triangular gable 3.5 tall over the entablature.
            m.Block(new[] { new Vector3(50, 24, mz - 7), new Vector3(51.6f, 24, mz - 7), new Vector3(51.6f, 24, mz + 7), new Vector3(50, 24, mz + 7),
                new Vector3(50, 27.5f, mz - 0.1f), new Vector3(51.6f, 27.5f, mz - 0.1f), new Vector3(51.6f, 27.5f, mz + 0.1f), new Vector3(50, 27.5f, mz + 0.1f) }, stone);
        }
        // The west range from x = -90 to -72 spans z = -68 to 46 and joins the two wings into a U;
        // its window run of 114 is 46 - (-68).
        m.Box(new Vector3(-90, -5, -68), new Vector3(-72, 20, 46), stone);
        ParisMansard(m, -90, -72, -68, 46, 20f, 8f, 3f, ParisZinc);
        ParisWindows(m, new Vector3(-72, 0, 46), -Vector3.UnitZ, 114, 3, 18, 4f, 7f, 1.7f, 3.6f, Vector3.UnitX, iron);

        // colonnaded block with a clock and a tall roof
        m.Box(new Vector3(-94, -5, -22), new Vector3(-68, 28, 2), stone);
        // Six columns from z = -19 to -1 rise from y = 5 by 19, ending at 24 where the gable block
        // starts.
        for (int i = 0; i < 6; i++) Props.Cylinder(m, new Vector3(-67.3f, 5, -19 + i * 3.6f), 0.5f, 19, stone, 8, -1);
        m.Block(new[] { new Vector3(-68, 24, -20), new Vector3(-66.6f, 24, -20), new Vector3(-66.6f, 24, 0), new Vector3(-68, 24, 0),
            new Vector3(-68, 28, -10.1f), new Vector3(-66.6f, 28, -10.1f), new Vector3(-66.6f, 28, -9.9f), new Vector3(-68, 28, -9.9f) }, stone);
        ParisDisc(m, new Vector3(-68, 20.5f, -10), Vector3.UnitZ, 1.7f, Vector3.UnitX, ParisGold, 12);
        // The hipped roof rises from the 26 × 24 block top at y = 28 to a 6 × 6 square at y = 43,
        // where the cylinder above caps it.
        m.Block(new[] { new Vector3(-94, 28, -22), new Vector3(-68, 28, -22), new Vector3(-68, 28, 2), new Vector3(-94, 28, 2),
            new Vector3(-84, 43, -13), new Vector3(-78, 43, -13), new Vector3(-78, 43, -7), new Vector3(-84, 43, -7) }, ParisZinc);
        Props.Cylinder(m, new Vector3(-81, 43, -10), 1.6f, 3, ParisZinc, 8, 0.6f);

        // the glass pyramid, with three smaller pyramids around it
        Vector3 p = new Vector3(-14, 0, -11); float half = 17.5f, apex = 21.6f;
        Vector3 apexPos = p + new Vector3(0, apex, 0);
        // Corners go around the base in order, so corner[i] and corner[(i + 1) % 4] are always an
        // edge of one face.
        Vector3[] corner = { p + new Vector3(-half, 0, -half), p + new Vector3(half, 0, -half), p + new Vector3(half, 0, half), p + new Vector3(-half, 0, half) };
        for (int i = 0; i < 4; i++)
        {
            Vector3 a = corner[i], b = corner[(i + 1) % 4];
            // The normal points from 8 below the base centre to the edge midpoint, tilting outward
            // and upward; for the -Z edge it is (0, 8, -17.5).
            Vector3 n = (a + b) / 2f - (p - new Vector3(0, 8, 0));
            // Alternating shades set opposite faces apart from adjacent ones.
            m.Triangle(a, b, apexPos, i % 2 == 0 ? glass : Color.Lerp(glass, Color.White, 0.2f), n);
            for (int k = 1; k < 6; k++) // framing lines
            {
                // k = 1..5 gives t = 1/6..5/6, so framing lines never sit on the base or the apex.
                float t = k / 6f;
                Props.Beam(m, Vector3.Lerp(a, apexPos, t), Vector3.Lerp(b, apexPos, t), 0.14f, frame);
                // This line and the next run from a point t along the base to the point t up each
                // slanted edge, making a diagonal lattice from both ends.
                Props.Beam(m, Vector3.Lerp(a, b, t), Vector3.Lerp(a, apexPos, t), 0.1f, frame);
                Props.Beam(m, Vector3.Lerp(b, a, t), Vector3.Lerp(b, apexPos, t), 0.1f, frame);
            }
            // Each face draws only its a-to-apex edge; the four passes cover all four hip edges
            // once.
            Props.Beam(m, a, apexPos, 0.3f, frame);
        }
        // Three small pyramids stand 29 to the north and south of the main one and 33 to its east.
        foreach (Vector3 s in new[] { p + new Vector3(0, 0, -29), p + new Vector3(0, 0, 29), p + new Vector3(33, 0, 0) })
        {
            m.Cone(s, 5.2f, 4.6f, 4, glass, MathF.PI / 4);
            foreach (Vector3 c in new[] { new Vector3(-3.6f, 0, -3.6f), new Vector3(3.6f, 0, -3.6f), new Vector3(3.6f, 0, 3.6f), new Vector3(-3.6f, 0, 3.6f) })
                Props.Beam(m, s + c, s + new Vector3(0, 4.6f, 0), 0.12f, frame);
        }

        // fountain basins with water jets
        foreach (var (x0, z0, x1, z1) in new[] { (-62f, -46f, -38f, -30f), (-62, 8, -38, 24), (10, -46, 28, -30), (10, 8, 28, 24) })
        {
            // The rim is 0.5 wider on every side and tops out at 0.45, just under the water slab.
            m.Box(new Vector3(x0 - 0.5f, 0, z0 - 0.5f), new Vector3(x1 + 0.5f, 0.45f, z1 + 0.5f), new Color(190, 186, 176));
            m.Box(new Vector3(x0, 0.45f, z0), new Vector3(x1, 0.5f, z1), water);
            // Jets start 2 in from x0 every 5 on the basin centre line: a 24-wide basin gets five,
            // an 18-wide one four.
            for (float x = x0 + 2; x < x1; x += 5) Props.Beam(m, new Vector3(x, 0.5f, (z0 + z1) / 2), new Vector3(x, 1.8f, (z0 + z1) / 2), 0.2f, new Color(225, 238, 245));
        }
    });

    private static List<VertexPositionColorNormal> ParisPontAlexandre => _parisPontAlexandre ??= Make(m =>
    {
        Color stone = new Color(236, 226, 200);
        Color iron = new Color(48, 56, 52);
        Color shade = Color.Lerp(stone, Color.Black, 0.1f);

        // Four pylons stand at the bridge ends, z = -2 and -122, on both sides at x = ±10.
        foreach (float pz in new[] { -2f, -122f })
            foreach (float px in new[] { -10f, 10f })
            {
                Vector3 p = new Vector3(px, 0, pz);
                m.Box(p + new Vector3(-2.2f, -2, -2.2f), p + new Vector3(2.2f, 8.5f, 2.2f), stone);        // plinth
                m.Box(p + new Vector3(-2.5f, 8.5f, -2.5f), p + new Vector3(2.5f, 9.2f, 2.5f), stone);      // step
                m.Box(p + new Vector3(-1.3f, 9.2f, -1.3f), p + new Vector3(1.3f, 21.5f, 1.3f), stone);     // pilaster
                foreach (Vector3 f in new[] { Vector3.UnitZ, -Vector3.UnitZ, Vector3.UnitX, -Vector3.UnitX })
                {
                    // For the axis-aligned f values, (f.Z, 0, f.X) gives a horizontal direction
                    // across the face: UnitZ maps to UnitX and UnitX to UnitZ.
                    Vector3 right = new Vector3(f.Z, 0, f.X);
                    // 1.32 lies just outside the pilaster's 1.3 half-width, so the panel does not
                    // coincide with its face.
                    Vector3 c = p + f * 1.32f;
                    m.Quad(c - right * 0.6f + new Vector3(0, 10.5f, 0), c + right * 0.6f + new Vector3(0, 10.5f, 0),
                        c + right * 0.6f + new Vector3(0, 20f, 0), c - right * 0.6f + new Vector3(0, 20f, 0), shade, f);
                    // ornament at the foot of each face
                    m.Blob(p + f * 2.3f + new Vector3(0, 10.4f, 0), new Vector3(0.7f, 1.1f, 0.7f), stone, 11);
                }
                m.Box(p + new Vector3(-1.7f, 21.5f, -1.7f), p + new Vector3(1.7f, 22.6f, 1.7f), stone);   // entablature
                m.Box(p + new Vector3(-1.2f, 22.6f, -1.2f), p + new Vector3(1.2f, 23.3f, 1.2f), ParisGold); // gold terminal block
                m.Blob(p + new Vector3(0, 24.6f, 0), new Vector3(0.7f, 0.9f, 1.6f), ParisGold, 12);        // horse body
                Props.Beam(m, p + new Vector3(0, 25, 1.2f), p + new Vector3(0, 26.6f, 2f), 0.55f, ParisGold); // neck
                foreach (float s in new[] { -1f, 1f })                                                     // swept wing
                    m.Triangle(p + new Vector3(s * 0.4f, 25, -0.4f), p + new Vector3(s * 2.6f, 27.4f, -1.4f), p + new Vector3(s * 0.4f, 25.4f, 0.9f), ParisGold, new Vector3(s, 0.4f, 0));
                ParisWinged(m, p + new Vector3(0, 23.6f, -1), 1.2f, ParisGold, 13);                        // winged figure on the pedestal
            }
        // lamp posts along the deck
        for (float z = -12; z > -116; z -= 17)
            foreach (float x in new[] { -6.9f, 6.9f })
            {
                Vector3 foot = new Vector3(x, 7, z);
                Props.Cylinder(m, foot, 0.35f, 1, iron, 6, -1);
                Props.Beam(m, foot + new Vector3(0, 1, 0), foot + new Vector3(0, 4.6f, 0), 0.18f, iron);
                Props.Beam(m, foot + new Vector3(-0.8f, 4.2f, 0), foot + new Vector3(0.8f, 4.2f, 0), 0.1f, iron);
                // The middle globe sits at 5, above the crossbar at 4.2; the two outer ones sit at
                // 4.5 at its ends.
                foreach (float c in new[] { -0.8f, 0f, 0.8f })
                    m.Blob(foot + new Vector3(c, c == 0 ? 5 : 4.5f, 0), new Vector3(0.22f, 0.3f, 0.22f), new Color(250, 244, 222), 3);
            }
        // gilded railings with ornaments
        foreach (float x in new[] { -7.6f, 7.6f })
        {
            // The gilded rail spans the full distance between the pylon rows.
            Props.Beam(m, new Vector3(x, 5.6f, -2), new Vector3(x, 5.6f, -122), 0.3f, ParisGold);
            for (float z = -6; z > -120; z -= 8)
                m.Blob(new Vector3(x, 5.2f, z), new Vector3(0.25f, 0.5f, 0.9f), ParisGold, (int)(-z));
            // The larger ornament sits at z = -62, midway between -2 and -122.
            m.Blob(new Vector3(x, 3.6f, -62), new Vector3(0.6f, 1.6f, 2.2f), ParisGold, 21);
        }
    });

    private static List<VertexPositionColorNormal> ParisInvalides => _parisInvalides ??= Make(m =>
    {
        Color stone = new Color(226, 214, 186);
        Color iron = new Color(80, 82, 88);
        Color gold = new Color(232, 188, 70);

        // side wings on both flanks
        foreach (float side in new[] { -1f, 1f })
        {
            m.Box(new Vector3(side * 26, -5, -30), new Vector3(side * 70, 16, -2), stone);
            // With side = -1 the x range is -26 to -70, so Min and Max put the smaller value first;
            // the window run then spans 44 = 70 - 26.
            ParisMansard(m, MathF.Min(side * 26, side * 70), MathF.Max(side * 26, side * 70), -30, -2, 16, 6, 2.5f, ParisZinc);
            ParisWindows(m, new Vector3(MathF.Min(side * 26, side * 70), 0, -2), Vector3.UnitX, 44, 3, 14, 3.6f, 5.5f, 1.4f, 3f, Vector3.UnitZ, iron);
        }
        // The central block is 56 square and 31 tall; the portico added next projects from its
        // front face at z = 28 to 31.
        m.Box(new Vector3(-28, -5, -28), new Vector3(28, 26, 28), stone);
        ParisWindows(m, new Vector3(-28, 0, 28), Vector3.UnitX, 56, 4, 22, 5f, 9f, 1.8f, 4.5f, Vector3.UnitZ, iron);
        m.Box(new Vector3(-14, -5, 28), new Vector3(14, 26, 31), stone);
        // Two column tiers at z = 32, with the slab at y = 12 to 12.6 between them and the
        // pediment on the top slab at 24.
        CityParts.Columns(m, -12, 12, 32, 0, 12, 6, 0.75f, stone);
        CityParts.Columns(m, -9, 9, 32, 12.6f, 10, 4, 0.6f, stone);
        m.Box(new Vector3(-14, 12, 30), new Vector3(14, 12.6f, 33), stone);
        m.Box(new Vector3(-14, 22.6f, 30), new Vector3(14, 24, 33), stone);
        Pediment(m, -14, 14, 24, 5, 29, 33, stone);

        // colonnaded drum, gilt dome, lantern and gold spire
        Vector3 c = new Vector3(0, 26, 0);
        // Drum layers stack from c: a 16.5 base ring of height 3, a 14.5 wall to 18, a 16.5 ring
        // to 20 and a 14 attic to 24.
        Props.Cylinder(m, c, 16.5f, 3, stone, 20, -1);
        Props.Cylinder(m, c + new Vector3(0, 3, 0), 14.5f, 17, stone, 20, -1);
        for (int i = 0; i < 20; i++)
        {
            float a = i * MathF.PI * 2 / 20;
            Props.Cylinder(m, c + new Vector3(MathF.Cos(a) * 15.6f, 3, MathF.Sin(a) * 15.6f), 0.55f, 15, stone, 6, -1);
            // r is turned half a column step (π/20), so each window panel sits between two
            // columns.
            Vector3 r = new Vector3(MathF.Cos(a + MathF.PI / 20), 0, MathF.Sin(a + MathF.PI / 20));
            Vector3 n = new Vector3(-r.Z, 0, r.X);
            // Panels sit at radius 14.55, just outside the 14.5 wall, facing outward along r.
            m.Quad(c + r * 14.55f - n * 0.9f + new Vector3(0, 7, 0), c + r * 14.55f + n * 0.9f + new Vector3(0, 7, 0),
                c + r * 14.55f + n * 0.9f + new Vector3(0, 14, 0), c + r * 14.55f - n * 0.9f + new Vector3(0, 14, 0), iron, r);
        }
        Props.Cylinder(m, c + new Vector3(0, 18, 0), 16.5f, 2, stone, 20, -1);
        Props.Cylinder(m, c + new Vector3(0, 20, 0), 14f, 4, stone, 20, -1);
        // apex is the dome's base centre at c + 24, matching ring 0; dome normals point from it to
        // each quad centre, outward and upward.
        Vector3 apex = c + new Vector3(0, 24, 0);
        // Six bands of twenty segments each, alternating two golds by segment.
        for (int s = 0; s < 6; s++) for (int i = 0; i < 20; i++) // gilt scales
            m.Quad(RingPoint(s, i), RingPoint(s, i + 1), RingPoint(s + 1, i + 1), RingPoint(s + 1, i), i % 2 == 0 ? gold : new Color(196, 152, 52), (RingPoint(s, i) + RingPoint(s + 1, i + 1)) / 2 - apex);
        // Ring si has radius 16 - 2.4·si and height 24 + 3.25·si above c, so ring 0 is 16 and ring
        // 6 is 1.6. An index of 20 gives angle 2π, the same point as index 0.
        Vector3 RingPoint(int si, int ji) => c + new Vector3(MathF.Cos(ji * MathF.PI * 2 / 20) * (16 - 2.4f * si), 24 + 3.25f * si, MathF.Sin(ji * MathF.PI * 2 / 20) * (16 - 2.4f * si));
        // Ten ribs on every other segment boundary link rings 0 to 5, stopping one band below ring
        // 6.
        for (int i = 0; i < 20; i += 2) // gilt ribs
            for (int s = 0; s < 5; s++)
                Props.Beam(m, RingPoint(s, i), RingPoint(s + 1, i), 0.7f, new Color(250, 214, 105));
        // lantern and spire
        Props.Cylinder(m, apex + new Vector3(0, 19.5f, 0), 3.2f, 7, gold, 10, 2.6f);
        CityParts.Dome(m, apex + new Vector3(0, 26.5f, 0), 2.8f, 2.6f, gold, 10, 3);
        // The spire rises 18 from 28.8; the crossbar at 44 sits near its top.
        m.Cone(apex + new Vector3(0, 28.8f, 0), 1.2f, 18, 8, gold, 0);
        Props.Beam(m, apex + new Vector3(-1.5f, 44, 0), apex + new Vector3(1.5f, 44, 0), 0.3f, gold);
    });
}

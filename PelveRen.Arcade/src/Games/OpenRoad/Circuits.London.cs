/*
 * Builds the vertex lists for a set of London landmark meshes out of boxes, quads, triangles,
 * beams, cylinders, cones and domes, with y up and the main facades facing +Z. Each landmark is a
 * static property that uses ??= to store the result of Make in its own field, so its lambda runs
 * only while that field is null and later reads return the stored list. Windows and Pediment are
 * helpers used by the palace and the keep. The bulged tower gets its surface points from
 * GherkinPoint, which is handed a GherkinAxis by ref.
 */
using System;
using System.Collections.Generic;
using PelveRen.Arcade.Games.SkyRings;
using Microsoft.Xna.Framework;

namespace PelveRen.Arcade.Games.OpenRoad;

public static partial class Circuits
{
    // Repeated window cluster (flat on a facade).
    private static void Windows(MeshBuilder m, float x0, float x1, float y0, float y1, float z,
        float pitchX, float pitchY, float w, float h, Color color)
    {
        // Rows start at y0 and one is drawn only while its top (y + h) stays within y1. Each
        // column is shifted by half the spare pitch, (pitchX - w) / 2, so the window sits centred
        // in its cell. For the palace (y0 3, y1 22, pitch 7, h 3.4) that gives rows at 3, 10 and
        // 17, because 24 + 3.4 would pass 22.
        for (float y = y0; y + h <= y1; y += pitchY)
            for (float x = x0 + (pitchX - w) / 2; x + w <= x1; x += pitchX)
                m.Quad(new Vector3(x, y, z), new(x + w, y, z), new(x + w, y + h, z), new(x, y + h, z), color, Vector3.UnitZ);
    }

    // Triangular pediment blocks fronting a roof.
    private static void Pediment(MeshBuilder m, float x0, float x1, float y, float rise, float z0, float z1, Color color)
        => m.Block(new Vector3[] { new(x0, y, z0), new(x1, y, z0), new(x1, y, z1), new(x0, y, z1),
                   new((x0 + x1) / 2 - 0.1f, y + rise, z0), new((x0 + x1) / 2 + 0.1f, y + rise, z0),
                   new((x0 + x1) / 2 + 0.1f, y + rise, z1), new((x0 + x1) / 2 - 0.1f, y + rise, z1) }, color);

    private static List<VertexPositionColorNormal> BuckinghamPalace => _palace ??= Make(m =>
    {
        Color dark = new(70, 78, 88);

        // The C shape — central block and two wings.
        m.Box(new(-54, 0, -22), new(54, 24, 0), Portland);
        for (var side = -1; side <= 1; side += 2)
        {
            // Only sides -1 and 1 are visited, giving wings at x -54..-42 and 42..54. They overlap
            // the ends of the central block but stand one unit taller and reach z 2, so they
            // project past the facade at z 0.
            float x = side == -1 ? -54 : 42;
            m.Box(new(x, 0, -22), new(x + 12, 25, 2), Portland);
        }

        // Ranks of windows across the facade.
        Windows(m, -53, 53, 3, 22, 0.05f, 4f, 7f, 1.6f, 3.4f, dark);
        // The cornice is lerped 6% toward black so it reads apart from the Portland stone below
        // it.
        m.Box(new(-55, 23, -22), new(55, 24.5f, 0.6f), Color.Lerp(Portland, Color.Black, 0.06f)); // cornice

        // Attic balustrade.
        for (float x = -54; x < 54; x += 1.2f) m.Box(new(x, 24.5f, -0.4f), new(x + 0.5f, 26, 0), Portland);

        // Central bow.
        m.Box(new(-14, 0, 0), new(14, 7, 3), Portland);
        CityParts.Columns(m, -12, 12, 2.4f, 7, 16, 6, 0.75f, Portland);
        // This slab caps the bow at the main roof line and reaches 3.2 forward, the same depth the
        // pediment above is given.
        m.Box(new(-14, 23, 0), new(14, 24.5f, 3.2f), Portland);
        // The pediment spans the full bow width and rises 5, from 24.5 to a ridge at 29.5.
        Pediment(m, -14, 14, 24.5f, 5, -1, 3.2f, Portland);
        m.Box(new(-9, 7, 3), new(9, 7.4f, 4.6f), Portland);                       // balcony
        // The flagstaff stands 2 behind the facade and starts at 29, below the pediment ridge.
        Props.Beam(m, new(0, 29, -2), new(0, 37, -2), 0.2f, new(220, 220, 220)); // staff
        CityParts.Flag(m, new(0, 36.8f, -2), new Vector3(4.5f, 0, 0), new(0, -2.6f, 0), FlagKind.Britain, false);

        // Railings and the three gates out front.
        for (float x = -50; x <= 50; x += 0.8f) Props.Beam(m, new(x, 0, 30), new(x, 3, 30), 0.08f, new(25, 25, 28));
        // A gilded top rail at 2.8 runs across the 3-tall railing posts, which are spaced every
        // 0.8 from -50 to 50.
        Props.Beam(m, new(-50, 2.8f, 30), new(50, 2.8f, 30), 0.1f, new(200, 160, 60));
        // Each gate centre gets two 1-wide piers with a 7-wide opening between them, plus a gilded
        // bar at 3.5–4.2 that spans that opening.
        foreach (float cx in new float[] { -30, 0, 30 })
        {
            m.Box(new(cx - 4.5f, 0, 29.5f), new(cx - 3.5f, 5, 30.5f), Portland);
            m.Box(new(cx + 3.5f, 0, 29.5f), new(cx + 4.5f, 5, 30.5f), Portland);
            m.Box(new(cx - 3.5f, 3.5f, 29.9f), new(cx + 3.5f, 4.2f, 30.1f), new(200, 160, 60));
        }
    });

    private static List<VertexPositionColorNormal> VictoriaMemorial => _memorial ??= Make(m =>
    {
        Color marble = new(240, 238, 232), gold = new(225, 180, 70);
        Props.Cylinder(m, Vector3.Zero, 11, 1.2f, marble, 16, -1);

        // The lower plinth starts at 1.2, the same value passed to the base cylinder just above.
        // The next stage narrows from 10 to 6.8 wide.
        m.Box(new(-5, 1.2f, -5), new(5, 8, 5), marble);
        m.Box(new(-3.4f, 8, -3.4f), new(3.4f, 16, 3.4f), marble);

        Props.Cylinder(m, new Vector3(0, 16, 0), 1.6f, 3, marble, 10, 1.2f);

        // Gilded figure on top with two raised wings.
        m.Blob(new(0, 20.5f, 0), new(0.9f, 1.8f, 0.9f), gold, 3);
        // Only -1 and 1 are used, so the two wings mirror each other in x. Each rises from 21 to
        // 23.5 and leans 0.4 back.
        for (var i = -1; i <= 1; i += 2)
            Props.Beam(m, new(0, 21, 0), new(i * 1.8f, 23.5f, -0.4f), 0.6f, gold);

        m.Blob(new(-2.2f, 10.5f, 4), new(1.2f, 2.2f, 1f), marble, 4); // recumbent lion
    });

    private static List<VertexPositionColorNormal> Parliament => _parliament ??= Make(m =>
    {
        Color neoBlock = new(214, 196, 150), dark = new(80, 82, 80), teal = new(80, 95, 95);

        m.Box(new(-80, 0, -22), new(80, 22, 0), neoBlock);
        // Bays are spaced 3.2 apart from x -79, which gives 50 bays (x -79 to 77.8). Each bay adds
        // a dark window strip and a buttress that reaches 26, above the 22 roof line of the block.
        for (float x = -79; x < 80; x += 3.2f)
        {
            // The strip sits at z 0.05, just off the block face at z 0, so it stays in front of
            // that face.
            m.Quad(new(x + 0.7f, 3, 0.05f), new(x + 2.4f, 3, 0.05f), new(x + 2.4f, 19, 0.05f), new(x + 0.7f, 19, 0.05f), dark, Vector3.UnitZ);
            Props.Beam(m, new(x, 0, 0.2f), new(x, 26, 0.2f), 0.5f, neoBlock);
        }

        // The roof's base matches the block top at 22, and its ridge is a thin band at height 27
        // between z -12 and -10.
        m.Block(new Vector3[] { new(-80, 22, -22), new(80, 22, -22), new(80, 22, 0), new(-80, 22, 0),
                new(-80, 27, -12), new(80, 27, -12), new(80, 27, -10), new(-80, 27, -10) }, teal); // roof

        // Tall end tower with ranks of windows and corner pinnacles.
        m.Box(new(-80, 0, -24), new(-60, 92, -4), neoBlock);
        // Rows start at 30, 42, 54, 66 and 78, and the last ends at 86, under the 92 roof.
        for (float y = 30; y < 88; y += 12)
            foreach (float x in new float[] { -77, -72, -67 })
                m.Quad(new(x, y, -3.95f), new(x + 3, y, -3.95f), new(x + 3, y + 8, -3.95f), new(x, y + 8, -3.95f), dark, Vector3.UnitZ);
        // The four pinnacles sit on the tower's corners (x -80 or -60, z -24 or -4) at its top,
        // 92.
        foreach (float x in new float[] { -80, -60 })
            foreach (float z in new float[] { -24, -4 })
                Props.Cylinder(m, new(x, 92, z), 1.2f, 8, neoBlock, 8, 0.3f);

        // Central tower over the house itself.
        Props.Cylinder(m, new(5, 22, -12), 6, 14, neoBlock, 8, -1);
        // The cone starts at 36, which is the 22 base of the central cylinder plus the 14 passed
        // after its radius.
        m.Cone(new(5, 36, -12), 6.2f, 20, 8, teal);
    });

    private static List<VertexPositionColorNormal> BigBen => _bigBen ??= Make(m =>
    {
        Color tan = new(216, 194, 140), dark = new(75, 70, 60), gold = new(205, 170, 80);

        // Shaft with tall dark panels on each face.
        m.Box(new(-6, 0, -6), new(6, 56, 6), tan);
        foreach (Vector3 face in new Vector3[] { Vector3.UnitZ, -Vector3.UnitZ, Vector3.UnitX, -Vector3.UnitX })
        {
            // Swapping X and Z gives the horizontal axis that lies along each face: UnitX for the
            // ±Z faces and UnitZ for the ±X faces.
            Vector3 side = new(face.Z, 0, face.X);
            for (var i = -2; i <= 2; i++)
            {
                // Panels sit 0.05 outside the 6 half-width, at offsets -4.4 to 4.4 in steps of
                // 2.2. Each one is 1 wide and runs from y 6 to 54.
                var c = face * 6.05f + side * i * 2.2f;
                m.Quad(c - side * 0.5f + new Vector3(0, 6, 0), c + side * 0.5f + new Vector3(0, 6, 0),
                       c + side * 0.5f + new Vector3(0, 54, 0), c - side * 0.5f + new Vector3(0, 54, 0), dark, face);
            }
        }

        // The clock stage is 0.8 wider on each side than the shaft and spans 56–70.
        m.Box(new(-6.8f, 56, -6.8f), new(6.8f, 70, 6.8f), tan);

        // Clock faces — gilded surround, white dial and dark hands.
        foreach (Vector3 face in new Vector3[] { Vector3.UnitZ, -Vector3.UnitZ, Vector3.UnitX, -Vector3.UnitX })
        {
            // The dial centre is at 63, the middle of the 56–70 stage, and sits 0.05 outside its
            // 6.8 face.
            Vector3 side = new(face.Z, 0, face.X), c = face * 6.85f + new Vector3(0, 63, 0);
            m.Quad(c - side * 5.6f - Vector3.UnitY * 5.6f, c + side * 5.6f - Vector3.UnitY * 5.6f,
                   c + side * 5.6f + Vector3.UnitY * 5.6f, c - side * 5.6f + Vector3.UnitY * 5.6f, gold, face);
            // Sixteen fan triangles of radius 4.6 make the white dial. They are raised another
            // 0.05 so they lie over the 11.2-wide gold square.
            for (int i = 0; i < 16; i++)
            {
                float a0 = i * MathF.PI * 2 / 16, a1 = (i + 1) * MathF.PI * 2 / 16;
                m.Triangle(c + face * 0.05f, c + face * 0.05f + (side * MathF.Cos(a0) + Vector3.UnitY * MathF.Sin(a0)) * 4.6f,
                           c + face * 0.05f + (side * MathF.Cos(a1) + Vector3.UnitY * MathF.Sin(a1)) * 4.6f, new(245, 240, 225), face);
            }
            // The hands stand 0.15 out from the dial. One points straight up for 3.6, and the
            // other runs 2.4 along the face and rises 0.6.
            Props.Beam(m, c + face * 0.15f, c + face * 0.15f + Vector3.UnitY * 3.6f, 0.3f, new(20, 20, 20));
            Props.Beam(m, c + face * 0.15f, c + face * 0.15f + side * 2.4f + Vector3.UnitY * 0.6f, 0.35f, new(20, 20, 20));
        }

        m.Box(new(-6, 70, -6), new(6, 79, 6), tan);
        foreach (Vector3 face in new Vector3[] { Vector3.UnitZ, -Vector3.UnitZ, Vector3.UnitX, -Vector3.UnitX })
        {
            Vector3 side = new(face.Z, 0, face.X);
            // Three openings per face, at -3.4, 0 and 3.4, each 2.4 wide and 6 tall from y 71.
            for (var i = -1; i <= 1; i++)
            {
                var c = face * 6.05f + side * i * 3.4f + new Vector3(0, 71, 0);
                m.Quad(c - side * 1.2f, c + side * 1.2f, c + side * 1.2f + Vector3.UnitY * 6, c - side * 1.2f + Vector3.UnitY * 6, dark, face);
            }
        }

        // Pyramid spire, four corner pinnacles, final staff.
        m.Cone(new(0, 79, 0), 8.2f, 15, 4, new(60, 78, 75), MathF.PI / 4);
        // The pinnacles stand on the shaft's corners at ±6, where the spire's base begins at 79.
        foreach (var (px, pz) in new[] { (-6f, -6f), (6f, -6f), (6f, 6f), (-6f, 6f) })
            Props.Cylinder(m, new(px, 79, pz), 0.8f, 6, gold, 6, 0.1f);
        Props.Beam(m, new(0, 93, 0), new(0, 99, 0), 0.4f, gold);
    });

    private static List<VertexPositionColorNormal> EyeStand => _eye ??= Make(m =>
    {
        Color steel = new(235, 238, 242);

        // Low-poly A-frame legs and an inclined axle beam.
        foreach (float z in new float[] { -18, 18 })
            Props.Beam(m, new(-36, 0, z), new(0, 68, z * 0.15f), 2.2f, steel);
        Props.Beam(m, new(-36, 0, -18), new(-36, 0, 18), 2, steel);
        // This brace meets the legs near their midpoint. At t 0.5 a leg is at x -18, y 34, z about
        // ±10.35, and the brace spans z ±10.
        Props.Beam(m, new(-18, 34, -10), new(-18, 34, 10), 1.2f, steel);

        Props.Cylinder(m, new(0, 66, -4), 2.5f, 8, new(200, 205, 212));
        // Six cables fan from the ground anchor to points spread from z -3 to 3 near the hub.
        for (var i = 0; i < 6; i++) // cables
            Props.Beam(m, new(-36, 0, 0), new(0, 68, -3 + i * 1.2f), 0.15f, new(180, 185, 190));

        m.Box(new(-6, 0, -6), new(6, 2, 6), new(150, 150, 155)); // pad
    });

    private static List<VertexPositionColorNormal> WhiteTower => _whiteTower ??= Make(m =>
    {
        Color stone = new(232, 228, 214), copper = new(95, 105, 112), dark = new(70, 70, 72);

        m.Box(new(-18, 0, -40), new(18, 27, -8), stone);
        // Merlons 1.2 wide every 2.4 line both the front edge (z -8.8..-8) and the back edge (z
        // -40..-39.2) of the 27-high keep.
        for (float x = -17; x < 18; x += 2.4f)
        {
            m.Box(new(x, 27, -8.8f), new(x + 1.2f, 28.4f, -8), stone);
            m.Box(new(x, 27, -40), new(x + 1.2f, 28.4f, -39.2f), stone);
        }
        // The windows are placed at z -7.95, just in front of the keep's front face at -8.
        Windows(m, -16, 16, 6, 24, -7.95f, 5.2f, 8, 1.4f, 3, dark);

        // Corner turrets capped by copper cupolas; one turret is round.
        foreach (var (tx, tz, round) in new[] { (-18f, -8f, false), (18f, -8f, false), (18f, -40f, true), (-18f, -40f, false) })
        {
            // The turret flagged round is drawn as a cylinder; the others are 7-wide boxes centred
            // on the keep's corners.
            if (round) Props.Cylinder(m, new(tx, 0, tz), 4.5f, 32, stone);
            else m.Box(new(tx - 3.5f, 0, tz - 3.5f), new(tx + 3.5f, 32, tz + 3.5f), stone);
            // The dome sits on the 32-high turret top. The cone above it and the vane from 37.5 to
            // 40 are stacked on the same turret centre.
            CityParts.Dome(m, new(tx, 32, tz), 3.6f, 3.4f, copper, 8, 3);
            m.Cone(new(tx, 35.2f, tz), 0.8f, 3, 6, copper);
            Props.Beam(m, new(tx, 37.5f, tz), new(tx, 40, tz), 0.15f, new(200, 170, 80));
        }

        // Low outer wall with battlements and round towers at its ends.
        m.Box(new(-45, 0, 6), new(45, 10, 9), new(200, 192, 175));
        // Merlons 1.3 wide every 2.5 sit on the 10-high wall's outer strip, z 8.2–9.
        for (float x = -45; x < 45; x += 2.5f) m.Box(new(x, 10, 8.2f), new(x + 1.3f, 11.2f, 9), new(200, 192, 175));
        foreach (float x in new float[] { -45, 45 })
            Props.Cylinder(m, new(x, 0, 7.5f), 5, 14, new(200, 192, 175));
    });

    private static List<VertexPositionColorNormal> Shard => _shard ??= Make(m =>
    {
        Color glass = new(170, 195, 215), steel = new(215, 228, 240);
        const float z = -25;

        // Four glass faces whose crests meet one central peak.
        Vector3[] ring = { new(-28, 0, z - 22), new(28, 0, z - 22), new(28, 0, z + 22), new(-28, 0, z + 22) };
        for (int i = 0; i < 4; i++)
        {
            // Each side uses the edge from corner i to the next, wrapping with % 4. Its crest sits
            // near the 300 peak, pulled 4% of the way toward that edge's midpoint. For i = 0 the
            // midpoint is (0, 0, -47), so the crest is (0, 300, -25.88) and the normal is -UnitZ.
            var a = ring[i]; var b = ring[(i + 1) % 4];
            var mid = (a + b) / 2;
            var crest = new Vector3(0, 300, z) + (mid - new Vector3(0, 0, z)) * 0.04f;
            var normal = Vector3.Normalize(new(mid.X, 0, mid.Z - z));
            // Even faces lift their tip by 6 and odd faces drop it by 8, and they alternate tint,
            // so the four tips are staggered.
            m.Triangle(a, b, crest + Vector3.UnitY * (i % 2 == 0 ? 6 : -8), i % 2 == 0 ? glass : Color.Lerp(glass, steel, 0.4f), normal);
            // This second sliver runs from corner a to the edge midpoint pushed 1.5 outward, up to
            // the crest, and uses a lighter tint.
            m.Triangle(a, mid + normal * 1.5f, crest, Color.Lerp(glass, steel, 0.25f), normal);
        }

        // Core block and the spire beams at the top.
        m.Block(new Vector3[] { ring[0], ring[1], ring[2], ring[3], new(-1, 290, z - 1), new(1, 290, z - 1), new(1, 290, z + 1), new(-1, 290, z + 1) }, glass);
        // Five beams start at 270 across x -2 to 2, alternating z ±1. They end at heights from 306
        // down to 294 in steps of 3.
        for (var i = 0; i < 5; i++)
            Props.Beam(m, new(-2 + i, 270, z + (i % 2) * 2 - 1), new(-2 + i * 1.1f, 306 - i * 3, z), 0.6f, steel);
    });

    private static List<VertexPositionColorNormal> Gherkin => _gherkin ??= Make(m =>
    {
        Color glass = new(150, 180, 200);
        Color frame = new(45, 70, 95);
        float z = -26;
        // Every quad corner on the 16-by-16 grid comes from GherkinPoint with this axis passed by
        // ref. A quad takes the frame colour when (r + h) % 4 is 0, which gives diagonal bands.
        // The normal argument is the quad's diagonal midpoint minus the axis point at height (h +
        // 0.5) / 16 * 180, for example 5.625 for h 0, so it points away from the axis.
        var c = new GherkinAxis { zc = z };

        // Bulged height-field of quads, lightly latitude-banded.
        for (var h = 0; h < 16; h++)
            for (var r = 0; r < 16; r++)
                m.Quad(GherkinPoint(h, r, ref c), GherkinPoint(h, r + 1, ref c), GherkinPoint(h + 1, r + 1, ref c), GherkinPoint(h + 1, r, ref c), (r + h) % 4 == 0 ? frame : glass,
                       (GherkinPoint(h, r, ref c) + GherkinPoint(h + 1, r + 1, ref c)) / 2 - new Vector3(0, (h + 0.5f) / 16 * 180, z));
    });
}

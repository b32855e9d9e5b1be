/*
 * Builds the static scenery meshes for a Dubai circuit: a resort building with arched wings, a
 * wheel stand with its deck, three cargo boats, small ferry boats and tents. Each cached property
 * passes a MeshBuilder callback to Make and stores the vertex list in its backing field through
 * ??=, so the geometry is generated on first read only. DubaiAbra and DubaiTent build in local
 * coordinates into a private MeshBuilder, then append those vertices to the caller's mesh through
 * a world matrix, so one shape can be placed several times. Seeded Random instances make the
 * jittered details come out the same on every build.
 */
using System;
using System.Collections.Generic;
using PelveRen.Arcade.Games.SkyRings;
using Microsoft.Xna.Framework;

namespace PelveRen.Arcade.Games.OpenRoad;

/// <summary>Dubai scenery props (Atlantis, Ain Dubai stand, wooden dhows and abras on the creek, tents). Prop meshes are built once and cached.</summary>
public static partial class Circuits
{
    private static List<VertexPositionColorNormal> DubaiAtlantis => _dubaiAtlantis ??= Make(m =>
    {
        var col = new Color(238, 188, 150); var cream = new Color(246, 214, 186); var shade = new Color(196, 140, 112);
        var gold = new Color(236, 204, 140); var glass = new Color(70, 75, 90);
        m.Box(new Vector3(-200, -12, -95), new Vector3(200, 2.5f, 45), new Color(225, 208, 168), new Color(214, 205, 170));
        // s takes only -1 and 1, mirroring each wing across x = 0.
        for (int s = -1; s <= 1; s += 2)
        {
            // Roof heights step down outward; block i spans x from 40 + 29i to 69 + 29i, so the
            // five blocks end at 185, where the arc reaches its full depth.
            float[] tops = { 72, 62, 52, 42, 32 };
            for (int i = 0; i < tops.Length; i++)
            {
                // The wings arc backwards: a corner at x = ±x0 sits at z = -((x0 - 40) / 145)^1.5 * 45.
                // This runs from 0 at 40 to -45 at 185; x0 = 98 gives about -11.4.
                float x0 = 40 + i * 29, x1 = x0 + 29, z0 = -MathF.Pow((x0 - 40f) / 145f, 1.5f) * 45f, z1 = -MathF.Pow((x1 - 40f) / 145f, 1.5f) * 45f;
                var p1 = new Vector3(s * x0, 2.5f, z0); var q1 = new Vector3(s * x1, 2.5f, z1); var up = new Vector3(0, tops[i] - 2.5f, 0);
                // Each block is an eight-corner prism: the front edge p1 to q1 follows the arc,
                // and the block extends 26 units back along -z.
                var d = new Vector3(0, 0, -26);
                m.Block([p1, q1, q1 + d, p1 + d, p1 + up, q1 + up, q1 + d + up, p1 + d + up], col, cream);
                // Horizontal normal of the front edge, kept outward on both sides by the s factor;
                // for s = 1, i = 0, z1 ≈ -4.0, giving roughly (0.14, 0, 0.99).
                var nrm = Vector3.Normalize(new Vector3(-(z1 - z0) * s, 0, x1 - x0));
                // Window strips 1.3 tall start at 9 and repeat every 4.4 while below roof minus 3.
                // They are pushed 0.12 out along the normal so they sit in front of the wall; a 32
                // roof gets five strips, from 9 to 26.6.
                for (float h = 9; h < tops[i] - 3f; h += 4.4f) m.Quad(p1 + nrm * 0.12f + new Vector3(0, h, 0), q1 + nrm * 0.12f + new Vector3(0, h, 0), q1 + nrm * 0.12f + new Vector3(0, h + 1.3f, 0), p1 + nrm * 0.12f + new Vector3(0, h + 1.3f, 0), shade, nrm);
                // Dome sits at the centre of the block's roof: the front edge midpoint plus half
                // the depth.
                CityParts.Dome(m, (p1 + q1) / 2 + d * 0.5f + up, 4.5f, 5f, gold, 10, 3);
            }
        }
        foreach (int s in new[] { -1, 1 })
        {
            // The ternary keeps the smaller x first on both sides; writing s * 12 and s * 40 would
            // swap the corners for s = -1.
            m.Box(new Vector3(s > 0 ? 12 : -40, 2.5f, -32), new Vector3(s > 0 ? 40 : -12, 88, 6), col, cream);
            for (float h = 9; h < 84; h += 4.4f) m.Quad(new Vector3(s * 14, h, 6.1f), new Vector3(s * 38, h, 6.1f), new Vector3(s * 38, h + 1.3f, 6.1f), new Vector3(s * 14, h + 1.3f, 6.1f), shade, Vector3.UnitZ);
            // h2 is the tower's roof centre: x = ±26 is the middle of 12..40 and z = -13 the
            // middle of -32..6.
            var h2 = new Vector3(s * 26, 88, -13); m.Box(h2 + new Vector3(-12, 0, -16), h2 + new Vector3(12, 5, 16), cream);
            CityParts.Dome(m, h2 + new Vector3(0, 5, 0), 9, 13, gold, 12, 4);
            Props.Beam(m, h2 + new Vector3(0, 17.5f, 0), h2 + new Vector3(0, 23, 0), 0.5f, DubaiGold);
            // Four corner turrets of height 8, each capped with a cone at its top.
            foreach (var (dx, dz) in new[] { (-11f, -15f), (11f, -15f), (-11f, 15f), (11f, 15f) }) { Props.Cylinder(m, h2 + new Vector3(dx, 0, dz), 1.6f, 8, cream, 8); m.Cone(h2 + new Vector3(dx, 8, dz), 2f, 4.5f, 8, gold, 0); }
        }
        // Bridge block filling the gap between the inner tower faces at x = ±12.
        m.Box(new Vector3(-12, 66, -30), new Vector3(12, 86, 4), cream);
        // x runs -10, -6, -2, 2, 6, 10, giving six arch openings 2.4 wide.
        for (float x = -10; x < 10.5f; x += 4) CityParts.ArchOpening(m, x - 1.2f, x + 1.2f, 71, 78, 4.05f, glass, false);
        // Eight abutting slices, each 3 wide (24 / 8), whose bottoms follow AtlantisArchHeight and
        // whose tops meet the bridge at 66, forming a stepped arch underside.
        for (int i = 0; i < 8; i++) { float x0 = -12 + i * 24f / 8, x1 = x0 + 3; m.Block([new Vector3(x0, AtlantisArchHeight(x0), -30), new Vector3(x1, AtlantisArchHeight(x1), -30), new Vector3(x1, AtlantisArchHeight(x1), 4), new Vector3(x0, AtlantisArchHeight(x0), 4), new Vector3(x0, 66, -30), new Vector3(x1, 66, -30), new Vector3(x1, 66, 4), new Vector3(x0, 66, 4)], col); }
        m.Box(new Vector3(-12, 2.5f, -30), new Vector3(12, 24, 2), cream);
        m.Quad(new Vector3(-9, 3, 2.05f), new Vector3(9, 3, 2.05f), new Vector3(9, 20, 2.05f), new Vector3(-9, 20, 2.05f), new Color(90, 130, 150), Vector3.UnitZ);
        CityParts.Dome(m, new Vector3(0, 86, -13), 8, 9, gold, 12, 3);
        // Seed 21 fixes the palm jitter: 25 palms from x = -185 to 185, each at a z between 32 and
        // 40.
        var rng = new Random(21);
        for (float x = -185; x <= 185; x += 15) CityParts.Tree(m, new Vector3(x, 2.5f, 32 + (float)rng.NextDouble() * 8), CityTree.Palm, 1.5f, rng, Color.Green);
    });

    private static List<VertexPositionColorNormal> DubaiAinStand => _dubaiAin ??= Make(m =>
    {
        var white = new Color(238, 240, 244); var grey = new Color(190, 196, 205);
        m.Box(new Vector3(-125, -12, -180), new Vector3(125, 2.5f, 45), new Color(214, 200, 170), new Color(208, 204, 194));
        var rng = new Random(5);
        for (int i = 0; i < 9; i++)
        {
            // Nine background blocks centred from -108 to 108; the height is 12, 18, 24 or 30.
            float x = -108 + i * 27, h = 12 + rng.Next(4) * 6;
            m.Box(new Vector3(x - 11, 2.5f, -175), new Vector3(x + 11, 2.5f + h, -115), new Color(242, 240, 234));
            // Window strips sit 0.05 in front of the block face at z = -115.
            for (float y = 5.5f; y < 2.5f + h - 1; y += 3.2f) m.Quad(new Vector3(x - 10, y, -114.95f), new Vector3(x + 10, y, -114.95f), new Vector3(x + 10, y + 1.2f, -114.95f), new Vector3(x - 10, y + 1.2f, -114.95f), new Color(90, 120, 140), Vector3.UnitZ);
        }
        for (float x = -110; x <= 110; x += 20) CityParts.Tree(m, new Vector3(x, 2.5f, 36), CityTree.Palm, 1.3f, rng, Color.Green);
        // Deck 14 wide, carried on piers at z = 60, 88, 116, 144 and 172.
        m.Box(new Vector3(-7, 9, 30), new Vector3(7, 10.5f, 178), white);
        for (float z = 60; z < 175; z += 28) m.Box(new Vector3(-3, -12, z - 1.5f), new Vector3(3, 9, z + 1.5f), grey);
        // Four legs run from footings at (±72, ±32) toward the hub, ending at (±2.5, hub - 3,
        // ±9.5) so they pair up on either side of it.
        foreach (int s in new[] { -1, 1 }) foreach (int side in new[] { -1, 1 }) { var b = new Vector3(s * 72, 2.5f, side * 32); Props.Beam(m, b, new Vector3(s * 2.5f, DubaiAinHub - 3f, side * 9.5f), 6.5f, white); m.Box(b - new Vector3(8, 0, 8), b + new Vector3(8, 4, 8), grey); }
        // t is the fraction of leg height reached at y = 60. ar and zr interpolate the leg ends
        // (72 → 2.5, 32 → 9.5), so the crossbeams meet the leg centre lines. DubaiAinHub must be a
        // constant for this const to compile.
        const float t = (60 - 2.5f) / (DubaiAinHub - 3f - 2.5f); float ar = 72 - 69.5f * t, zr = 32 - 22.5f * t;
        foreach (int side in new[] { -1, 1 }) Props.Beam(m, new Vector3(-ar, 60, side * zr), new Vector3(ar, 60, side * zr), 3.2f, white);
        // Hub axle runs along z from -14 to 14, with the plates below sitting at z = ±9.
        Props.Beam(m, new Vector3(0, DubaiAinHub, -14), new Vector3(0, DubaiAinHub, 14), 6, grey);
        foreach (int s in new[] { -1, 1 }) m.Box(new Vector3(-6, DubaiAinHub - 6, s * 9 - 2.5f), new Vector3(6, DubaiAinHub + 6, s * 9 + 2.5f), white);
    });

    private static List<VertexPositionColorNormal> DubaiDhows => _dubaiDhows ??= Make(m =>
    {
        var rng = new Random(17);
        var crateColours = new[] { new Color(200, 160, 110), new Color(60, 110, 170), new Color(240, 240, 235), new Color(180, 60, 50), new Color(90, 140, 80) };
        var hullC = new[] { DubaiTeak, new Color(150, 100, 58), new Color(105, 70, 45) };
        for (int i = 0; i < 3; i++)
        {
            // Three boats are staggered in x and z, and each is 2 shorter than the last: 24, 22,
            // 20.
            var origin = new Vector3((i - 1) * 5, 0, -i * 8.5f);
            float L = 24 - i * 2;
            DubaiHull(m, origin, L, 6.2f, 1.7f, hullC[i], new Color(175, 130, 85), true);
            // Cabin at the -x end, with a dark window 0.01 outside its z = 2.3 side and a flag on
            // its roof.
            m.Box(origin + new Vector3(-L / 2 + 0.5f, 1.6f, -2.3f), origin + new Vector3(-L / 2 + 5, 3.8f, 2.3f), new Color(235, 228, 210));
            m.Box(origin + new Vector3(-L / 2 + 1f, 2.6f, 2.31f), origin + new Vector3(-L / 2 + 4.5f, 3.3f, 2.35f), new Color(60, 70, 80));
            CityParts.FlagPole(m, origin + new Vector3(-L / 2 + 0.5f, 3.8f, 0), MathF.PI, FlagKind.Emirates);
            for (int k = 0; k < 9; k++)
            {
                // Crates form a 3 × 3 grid. k % 3 picks the column, spaced 2.6 along x with up to
                // 0.5 jitter, and integer k / 3 picks the row at z = -1.6, 0 or 1.6. Heights range
                // from 0.8 to 2.2.
                float x = -L / 2 + 6.5f + k % 3 * 2.6f + (float)rng.NextDouble() * 0.5f, z = (k / 3 - 1) * 1.6f, h = 0.8f + (float)rng.NextDouble() * 1.4f;
                m.Box(origin + new Vector3(x - 1.1f, 1.6f, z - 0.7f), origin + new Vector3(x + 1.1f, 1.6f + h, z + 0.7f), crateColours[rng.Next(crateColours.Length)]);
            }
            for (float x = -L / 2 + 4; x < L / 2 - 3; x += 2.2f) m.Box(origin + new Vector3(x - 0.4f, 0.6f, 3f), origin + new Vector3(x + 0.4f, 1.4f, 3.25f), new Color(30, 30, 32));
            // The mast leans toward +x, from x = 2.5 at deck level to 4.5 at height 15.
            var mastTop = origin + new Vector3(4.5f, 15, 0); Props.Beam(m, origin + new Vector3(2.5f, 1.6f, 0), mastTop, 0.4f, new Color(150, 110, 70));
            var yardLow = origin + new Vector3(-8, 7, 0.4f); var yardHigh = origin + new Vector3(L / 2 + 2, 17, 0.4f);
            Props.Beam(m, yardLow, yardHigh, 0.28f, new Color(150, 110, 70));
            // Only the first boat gets an open triangular sail. The others get a thick beam inset
            // along the yard instead.
            if (i == 0)
                m.Triangle(yardLow, yardHigh, origin + new Vector3(-3, 2.6f, 0.4f), new Color(240, 232, 214), Vector3.UnitZ);
            else
                Props.Beam(m, yardLow + new Vector3(1, -0.4f, 0), yardHigh - new Vector3(1, 0.6f, 0), 0.75f, new Color(232, 225, 205));
            // Two thin stays run from the mast top to each end of the hull.
            Props.Beam(m, mastTop, origin + new Vector3(L / 2 + 2.5f, 3.5f, 0), 0.06f, new Color(60, 50, 40));
            Props.Beam(m, mastTop, origin + new Vector3(-L / 2, 3.8f, 0), 0.06f, new Color(60, 50, 40));
        }
    });

    /// <summary>
    /// The shared rng advances across calls, so each abra gets different figures, and reordering
    /// calls changes all of them.
    /// </summary>
    private static void DubaiAbra(MeshBuilder m, Matrix world, Random rng)
    {
        var a = new MeshBuilder();
        DubaiHull(a, Vector3.Zero, 10, 3, 0.75f, new Color(160, 105, 60), new Color(190, 140, 90), false);
        a.Box(new Vector3(-3.2f, 0.75f, -0.35f), new Vector3(3.2f, 1.25f, 0.35f), new Color(140, 95, 55));
        foreach (float px in new[] { -3.3f, 3.3f }) foreach (float pz in new[] { -1.15f, 1.15f }) Props.Beam(a, new Vector3(px, 0.75f, pz), new Vector3(px, 2.7f, pz), 0.12f, new Color(120, 80, 45));
        a.Box(new Vector3(-3.9f, 2.7f, -1.5f), new Vector3(3.9f, 2.9f, 1.5f), new Color(232, 222, 196));
        a.Box(new Vector3(-3.95f, 2.5f, -1.55f), new Vector3(3.95f, 2.7f, 1.55f), new Color(190, 50, 45));
        for (int i = 0; i < 6; i++)
        {
            // Each of the six Fan slots is skipped one time in four. i % 3 gives x = -2.5, 0 or
            // 2.5, and the first three sit on +z facing 0, the rest on -z facing π.
            if (rng.NextDouble() < 0.25) continue;
            float px = -2.5f + (i % 3) * 2.5f; int side = i < 3 ? 1 : -1;
            ParisLandmarks.Fan(a, new Vector3(px, 0.15f, side * 0.6f), side > 0 ? 0 : MathF.PI, rng, FlagKind.Emirates, rng.NextDouble() < 0.5 ? null : new Color(245, 245, 242));
        }
        ParisLandmarks.Fan(a, new Vector3(-4.2f, 0.4f, 0), MathF.PI / 2, rng, FlagKind.Emirates, new Color(70, 90, 130));
        Props.Append(m, a.Vertices, world);
    }

    private static List<VertexPositionColorNormal> DubaiAbras => _dubaiAbras ??= Make(m =>
    {
        var rng = new Random(23);
        // Each tuple is (x, z, yaw); the boat is rotated first, then translated.
        foreach (var (x, z, yaw) in new[] { (-14f, 2f, 0f), (-2f, -1f, 0.08f), (12f, -14f, 0.6f), (-20f, -26f, -0.4f) })
            DubaiAbra(m, Matrix.CreateRotationY(yaw) * Matrix.CreateTranslation(x, 0, z), rng);
    });

    private static void DubaiTent(MeshBuilder m, Matrix world, Random rng)
    {
        // F, R and B give the front eave (z = 2.6), ridge (z = 0) and back eave (z = -2.6) at a
        // given x.
        Vector3 F(float x) => new(x, 2.3f, 2.6f);
        Vector3 R(float x) => new(x, 2.8f, 0);
        Vector3 B(float x) => new(x, 1.5f, -2.6f);
        var a = new MeshBuilder();
        var roof = new Color(52, 42, 38);
        a.Quad(F(-5.5f), F(5.5f), R(5.5f), R(-5.5f), roof, Vector3.UnitY);
        a.Quad(R(-5.5f), R(5.5f), B(5.5f), B(-5.5f), roof, Vector3.UnitY);
        a.Quad(new Vector3(-5.5f, 0.3f, -2.6f), new Vector3(5.5f, 0.3f, -2.6f), B(5.5f), B(-5.5f), roof, -Vector3.UnitZ);
        // Each side wall is a quad behind the ridge plus a triangle under the front slope.
        foreach (int s in new[] { -1, 1 }) { a.Quad(new Vector3(s * 5.5f, 0.3f, -2.6f), new Vector3(s * 5.5f, 0.3f, 0), R(s * 5.5f), B(s * 5.5f), roof, Vector3.UnitX * s); a.Triangle(new Vector3(s * 5.5f, 0.3f, 0), F(s * 5.5f), R(s * 5.5f), roof, Vector3.UnitX * s); }
        a.Quad(F(-5.5f) - new Vector3(0, 0.45f, -0.02f), F(5.5f) - new Vector3(0, 0.45f, -0.02f), F(5.5f) + new Vector3(0, 0, 0.02f), F(-5.5f) + new Vector3(0, 0, 0.02f), new Color(200, 170, 120), Vector3.UnitZ);
        // Poles at x = -5.5, 0 and 5.5; these values add exactly in float, so 5.5 is reached.
        for (float x = -5.5f; x <= 5.5f; x += 5.5f) Props.Beam(a, new Vector3(x, 0, 2.6f), F(x), 0.12f, DubaiTeak);
        a.Box(new Vector3(-5.3f, 0.3f, -2.4f), new Vector3(5.3f, 0.36f, 2.6f), new Color(170, 35, 40));
        // Seven cushions from x = -4.7 to 3.7, each coloured by a coin flip.
        for (float x = -4.7f; x < 5; x += 1.4f) a.Box(new Vector3(x - 0.5f, 0.36f, -2.3f), new Vector3(x + 0.5f, 0.9f, -1.7f), rng.Next(2) == 0 ? new Color(200, 120, 40) : new Color(140, 30, 50));
        Props.Append(m, a.Vertices, world);
    }
}

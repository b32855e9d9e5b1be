/*
 * Builds the vertex lists for the landmark and food-truck scenery by passing a lambda to Make,
 * which hands it a builder m that places boxes, quads, eight-corner blocks, triangles and blobs,
 * with Props adding cylinders and beams. Each property assigns its backing field with ??=, so its
 * lambda runs only while that field is null. Several landmarks sit on a centre line pushed along
 * negative z by a local zc. The Empire State tiers go through StripedSlab with one StripedSlabCtx
 * passed by ref. The food trucks draw from a fixed-seed Random, so their queues come out the same
 * on each build.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using PelveRen.Arcade.Games.SkyRings;

namespace PelveRen.Arcade.Games.OpenRoad
{
    /// <summary>
    /// Landmark meshes for the circuits' scenery: the Empire State Building, the Chrysler
    /// Building, the Flatiron, the Washington Square Arch, One World Trade Center, the Statue
    /// of Liberty and a row of food trucks. Each mesh is built once on first use and cached.
    /// </summary>
    public static partial class Circuits
    {
        // Three food trucks in a row, each with a short queue of people in front.
        static List<VertexPositionColorNormal> NyFoodTrucks =>
            _nyFoodTrucks ??= Make(m =>
            {
                // Truck reads each tuple as (body, canopy), and the loop below picks entry i, so
                // this array needs at least three pairs.
                var canopies = new[] { (new Color(250, 200, 40), new Color(210, 40, 40)),
                                       (new Color(245, 245, 240), new Color(30, 90, 170)),
                                       (new Color(205, 38, 42), new Color(250, 250, 245)) };
                var chrome = new Color(190, 192, 196);
                // Each queued person draws NextDouble and then Next from this generator in order,
                // so changing the queue sizes shifts every later person's values.
                var rng = new Random(2);
                // The truck is centred on x = cx, and its body spans z -2.8 to -0.4. The serving
                // side therefore faces +z, where the hatch, menu, awning and queue are placed.
                void Truck(float cx, (Color body, Color canopy) c)
                {
                    // Wheels sit on axles at cx - 2.2 and cx + 2.4, one at each side (z -0.55 and
                    // -2.65), each 0.9 wide and tall and 0.3 deep.
                    foreach (var tx in new[] { cx - 2.2f, cx + 2.4f })
                        foreach (var wz in new[] { -0.55f, -2.65f })
                            m.Box(new Vector3(tx - 0.45f, 0, wz - 0.15f), new Vector3(tx + 0.45f, 0.9f, wz + 0.15f), NyDark);
                    // The body starts at y 0.5 so the 0.9-high wheels show beneath it. The lower
                    // cab box begins exactly where the body ends, at cx + 2.2.
                    m.Box(new Vector3(cx - 3.4f, 0.5f, -2.8f), new Vector3(cx + 2.2f, 3.4f, -0.4f), c.body);
                    m.Box(new Vector3(cx + 2.2f, 0.5f, -2.7f), new Vector3(cx + 3.6f, 2.4f, -0.5f), c.body);
                    // The windscreen reaches x cx + 3.62, 0.02 past the cab front at cx + 3.6, so
                    // it sits just proud of the cab rather than coplanar with it.
                    m.Box(new Vector3(cx + 3.3f, 1.4f, -2.6f), new Vector3(cx + 3.62f, 2.2f, -0.6f), NyGlass);
                    // This belt is 0.02 larger than the body and cab on every side, so it wraps
                    // both boxes as a stripe from y 1.0 to 1.3.
                    m.Box(new Vector3(cx - 3.42f, 1.0f, -2.82f), new Vector3(cx + 3.62f, 1.3f, -0.38f), c.canopy);
                    // The hatch is at z -0.37, 0.03 in front of the body face at -0.4, and faces
                    // +z.
                    m.Quad(new Vector3(cx - 2.6f, 1.6f, -0.37f), new Vector3(cx + 1.2f, 1.6f, -0.37f),
                        new Vector3(cx + 1.2f, 2.9f, -0.37f), new Vector3(cx - 2.6f, 2.9f, -0.37f), new Color(60, 50, 45), Vector3.UnitZ);
                    // The awning rises from 2.95–3.05 high at the truck face to 3.45–3.55 high at
                    // z 0.9, so it slopes upward away from the truck.
                    m.Block(new[] { new Vector3(cx - 2.8f, 2.95f, -0.4f), new Vector3(cx + 1.4f, 2.95f, -0.4f),
                        new Vector3(cx + 1.4f, 3.05f, -0.4f), new Vector3(cx - 2.8f, 3.05f, -0.4f),
                        new Vector3(cx - 2.8f, 3.45f, 0.9f), new Vector3(cx + 1.4f, 3.45f, 0.9f),
                        new Vector3(cx + 1.4f, 3.55f, 0.9f), new Vector3(cx - 2.8f, 3.55f, 0.9f) }, c.canopy);
                    // The counter shelf sits under the hatch's bottom edge at y 1.6 and sticks out
                    // to z 0.05.
                    m.Box(new Vector3(cx - 2.7f, 1.5f, -0.4f), new Vector3(cx + 1.3f, 1.6f, 0.05f), chrome);
                    // a menu panel beside the hatch and a roof vent
                    m.Quad(new Vector3(cx + 1.5f, 1.4f, -0.37f), new Vector3(cx + 2.1f, 1.4f, -0.37f),
                        new Vector3(cx + 2.1f, 2.9f, -0.37f), new Vector3(cx + 1.5f, 2.9f, -0.37f), new Color(250, 248, 240), Vector3.UnitZ);
                    // The roof vent starts at y 3.4, the top of the body box.
                    m.Box(new Vector3(cx - 2.0f, 3.4f, -2f), new Vector3(cx - 0.8f, 3.8f, -1.2f), chrome);
                }
                for (int i = 0; i < 3; i++)
                {
                    // Trucks are centred at x -10, 0 and 10. Each spans cx - 3.42 to cx + 3.62,
                    // which leaves a gap of about 2.96 between neighbours.
                    float cx = -10 + i * 10;
                    // After each truck, 2 + i % 2 people are added (2, 3 and 2). Each stands 1.1
                    // further along x and 0.2 further out in z, turned π plus a random offset in
                    // [-0.3, 0.3) radians.
                    Truck(cx, canopies[i]);
                    // a short queue facing the truck
                    for (int p = 0; p < 2 + i % 2; p++)
                        NyPerson(m, new Vector3(cx - 1.8f + p * 1.1f, 0, 0.8f + p * 0.2f),
                                 MathF.PI + (float)(rng.NextDouble() - 0.5) * 0.6f, rng.Next(100), false);
                }
            });

        static List<VertexPositionColorNormal> EmpireState => _empire ??= Make(m =>
        {
            var stone = new Color(205, 198, 182);
            var stripe = new Color(105, 108, 112);
            float zc = -22f;
            // c is a single local passed by ref to every setback, so anything StripedSlab stores
            // in it carries over from one tier to the next.
            var c = new StripedSlabCtx { m = m, stone = stone, stripe = stripe, zc = zc };
            void Setback(float w, float d, float y0, float y1) => StripedSlab(w, d, y0, y1, ref c);
            // Each tier starts where the previous one stops (0, 22, 72, 220, 240, 255) and narrows
            // from 56×42 down to 13×11. The mast then begins at 268.
            Setback(56f, 42f, 0f, 22f);
            Setback(46f, 34f, 22f, 72f);
            Setback(36f, 26f, 72f, 220f);
            Setback(28f, 20f, 220f, 240f);
            Setback(20f, 15f, 240f, 255f);
            Setback(13f, 11f, 255f, 268f);
            // the mast: stacked cylinders and the spire
            Props.Cylinder(m, new Vector3(0, 268, zc), 4.5f, 14f, stone, 8, 3f);
            // This cylinder starts at 282, which is 268 plus the first cylinder's 14, and the
            // spire beam starts at 294, 282 plus this one's 12.
            Props.Cylinder(m, new Vector3(0, 282, zc), 2.5f, 12f, new Color(180, 185, 190), 8, 1.2f);
            Props.Beam(m, new Vector3(0, 294, zc), new Vector3(0, 330, zc), 0.8f, new Color(170, 175, 180));
        });

        static List<VertexPositionColorNormal> Chrysler => _chrysler ??= Make(m =>
        {
            // Chrysler Building (1930, Art Deco): a stepped base, a shaft with dark window bands,
            // and the terraced crown under the spire.
            var steel = new Color(200, 196, 190);
            var crown = new Color(222, 226, 232);
            var gap = new Color(60, 65, 72);
            // ww and wd are the shaft's half-width and half-depth, giving a 28×28 shaft centred on
            // z = -16.
            float zc = -16, ww = 14, wd = 14;
            // two-step base, then the shaft
            m.Box(new Vector3(-30, 0, zc - 16), new Vector3(30, 40, zc + 16), steel);
            m.Box(new Vector3(-20, 40, zc - 12), new Vector3(20, 75, zc + 12), steel);
            m.Box(new Vector3(-ww, 75, zc - wd), new Vector3(ww, 205, zc + wd), steel);
            // Bands start every 4 units from 80 to 196 (30 per face), each 1.6 high and inset 2
            // from the edges. They go only on the front and back faces, 0.05 off the stone, with
            // the normal's z sign taken from wz - zc.
            for (float wy = 80; wy < 200; wy += 4f)
                foreach (float wz in new[] { zc + wd + 0.05f, zc - wd - 0.05f })
                    m.Quad(new Vector3(-ww + 2, wy, wz), new Vector3(ww - 2, wy, wz),
                        new Vector3(ww - 2, wy + 1.6f, wz), new Vector3(-ww + 2, wy + 1.6f, wz), gap, new Vector3(0, 0, MathF.Sign(wz - zc)));
            // corner ornaments projecting from the shaft
            foreach (float rx in new[] { -14f, 14f })
                foreach (float rz in new[] { zc - wd, zc + wd })
                    Props.Beam(m, new Vector3(rx, 190, rz), new Vector3(rx * 1.25f, 190, zc + (rz - zc) * 1.25f), 1.2f, crown);
            // terraced crown: seven narrowing tiers with arched windows, then the spire
            float y = 205, r = 13;
            // The crown starts at y 205 with radius 13. Each tier is h = 7.5 - 0.5s high (7.5 down
            // to 4.5) and shrinks the radius by 0.8. y advances by only 0.7h, so the tiers
            // overlap: they total 29.4 up to y 234.4, with r ending near 2.73.
            for (int s = 0; s < 7; s++)
            {
                float h = 7.5f - s * 0.5f, r2 = r * 0.8f;
                // Four faces a quarter-turn apart. vx is each face's outward direction and vz runs
                // along it; for a = 0, vx = +z and vz = +x.
                for (int a = 0; a < 4; a++)
                {
                    float h0 = a * (float)Math.PI / 2;
                    Vector3 vx = new Vector3(MathF.Sin(h0), 0, MathF.Cos(h0)), vz = new Vector3(vx.Z, 0, -vx.X);
                    Vector3 cen = new Vector3(0, 0, zc);
                    for (int i = 0; i < 6; i++)
                    {
                        // Six slices span t from -1 to 1 in thirds. Each slice's height follows
                        // h·√(1 - t²), a semicircle that is zero at the corners and h at the
                        // middle. Max(0, …) keeps rounding at t = ±1 from going negative under the
                        // square root.
                        float t0 = -1 + i / 3f, t1 = -1 + (i + 1) / 3f;
                        float row0 = h * MathF.Sqrt(MathF.Max(0, 1 - t0 * t0)), row1 = h * MathF.Sqrt(MathF.Max(0, 1 - t1 * t1));
                        Vector3 p = cen + vx * r + vz * t0 * r + new Vector3(0, y, 0), p1 = cen + vx * r + vz * t1 * r + new Vector3(0, y, 0);
                        // The slice's top edge is pulled in by r - r2 (a fifth of r), so the face
                        // leans inward to the next tier's radius.
                        m.Quad(p, p1, p1 + new Vector3(0, row1, 0) - vx * (r - r2), p + new Vector3(0, row0, 0) - vx * (r - r2), crown, vx);
                        // Slices 0, 2 and 4 get a window triangle 0.1 out along vx, based at 20%
                        // of the slice heights and peaking at 80% of their average.
                        if (i % 2 == 0)
                            m.Triangle(p + vx * 0.1f + new Vector3(0, row0 * 0.2f, 0), p1 + vx * 0.1f + new Vector3(0, row1 * 0.2f, 0),
                                (p + p1) / 2 + vx * 0.1f + new Vector3(0, (row0 + row1) / 2 * 0.8f, 0), gap, vx);
                    }
                }
                // The next tier starts 70% of the way up this one, at the narrowed radius.
                y += h * 0.7f;
                r = r2;
            }
            // r here is the radius left after seven tiers, so the drum matches the last tier's
            // top.
            Props.Cylinder(m, new Vector3(0, y, zc), r, 4f, crown, 8, 0.6f); // the crown's last drum
            Props.Beam(m, new Vector3(0, y + 4, zc), new Vector3(0, 318, zc), 0.6f, crown);
        });

        static List<VertexPositionColorNormal> Flatiron => _flatiron ??= Make(m =>
        {
            // Flatiron Building (1902): a wedge narrowing to a blunt tip, window bands on both long sides.
            var stone = new Color(222, 205, 178);
            var window = new Color(80, 82, 88);
            // The footprint is a wedge 3 wide at z 0 and 28 wide at z -58, extruded to height 87.
            m.Block(new[] { new Vector3(-1.5f, 0, 0), new Vector3(1.5f, 0, 0), new Vector3(14, 0, -58), new Vector3(-14, 0, -58),
                new Vector3(-1.5f, 87, 0), new Vector3(1.5f, 87, 0), new Vector3(14, 87, -58), new Vector3(-14, 87, -58) }, stone);
            foreach (float side in new[] { -1f, 1f })
            {
                Vector3 a = new Vector3(side * 1.5f, 0, 0), b = new Vector3(side * 14, 0, -58);
                // (side·58, 0, 12.5) is perpendicular to the long side's direction (side·12.5, 0,
                // -58), since the dot product is 725 - 725 = 0. It therefore gives that side's
                // outward normal.
                Vector3 n = Vector3.Normalize(new Vector3(side * 58, 0, 12.5f));
                // 22 bands from y 5 to 80.6, each 1.8 high and 0.1 off the wall, trimmed by 3% of
                // the side's length at both ends.
                for (float wy = 5f; wy < 82f; wy += 3.6f)
                    m.Quad(a + n * 0.1f + new Vector3(0, wy, 0) + (b - a) * 0.03f,
                        b + n * 0.1f + new Vector3(0, wy, 0) - (b - a) * 0.03f,
                        b + n * 0.1f + new Vector3(0, wy + 1.8f, 0) - (b - a) * 0.03f,
                        a + n * 0.1f + new Vector3(0, wy + 1.8f, 0) + (b - a) * 0.03f, window, n);
            }
            // cornice slab around the top
            m.Block(new[] { new Vector3(-2.2f, 85, 0.8f), new Vector3(2.2f, 85, 0.8f), new Vector3(15, 85, -58.5f), new Vector3(-15, 85, -58.5f),
                new Vector3(-2.2f, 87, 0.8f), new Vector3(2.2f, 87, 0.8f), new Vector3(15, 87, -58.5f), new Vector3(-15, 87, -58.5f) },
                Color.Lerp(stone, Color.Black, 0.1f));
        });

        static List<VertexPositionColorNormal> WashingtonArch => _washington ??= Make(m =>
        {
            // Washington Square Arch: two piers, a semicircular arch, the entablature and attic,
            // and recessed panels on the piers
            var sand = new Color(238, 235, 228);
            // The piers span x ±5.2 to ±10.5, y 0 to 15 and z -3 to 3.
            foreach (float side in new[] { -1f, 1f })
                m.Box(new Vector3(side > 0 ? 5.2f : -10.5f, 0, -3), new Vector3(side > 0 ? 10.5f : -5.2f, 15, 3), sand);
            // x runs from -5.2 to 5.2, matching the inner pier faces, and y rises from 15 (the
            // pier tops) to 19.5. Each block fills from the curve up to y 20, leaving a
            // half-ellipse opening 10.4 wide and 4.5 tall.
            const int seg = 8;
            for (int i = 0; i < seg; i++)
            {
                float a0 = i * (float)Math.PI / seg, a1 = (i + 1) * (float)Math.PI / seg;
                float x0 = -MathF.Cos(a0) * 5.2f, x1 = -MathF.Cos(a1) * 5.2f;
                float y0 = 15 + MathF.Sin(a0) * 4.5f, y1 = 15 + MathF.Sin(a1) * 4.5f;
                m.Block(new[] { new Vector3(x0, y0, -3), new Vector3(x1, y1, -3), new Vector3(x1, y1, 3), new Vector3(x0, y0, 3),
                    new Vector3(x0, 20, -3), new Vector3(x1, 20, -3), new Vector3(x1, 20, 3), new Vector3(x0, 20, 3) }, sand);
            }
            // The entablature is 0.5 wider and 0.4 deeper on each side than the attic above it.
            m.Box(new Vector3(-11, 20, -3.4f), new Vector3(11, 21, 3.4f), Color.Lerp(sand, Color.Black, 0.08f));
            m.Box(new Vector3(-10.5f, 21, -3), new Vector3(10.5f, 24, 3), sand);
            // Panels cover x 6 to 9.5 and y 3 to 11 on both faces of each pier, 0.05 off the z =
            // ±3 faces.
            foreach (float side in new[] { -1f, 1f })
                foreach (float passz in new[] { -3.05f, 3.05f })
                    m.Quad(new Vector3(side * 6, 3, passz), new Vector3(side * 9.5f, 3, passz),
                        new Vector3(side * 9.5f, 11, passz), new Vector3(side * 6, 11, passz), Color.Lerp(sand, Color.Black, 0.15f), new Vector3(0, 0, MathF.Sign(passz)));
        });

        static List<VertexPositionColorNormal> OneWorldTrade => _oneWorld ??= Make(m =>
        {
            // One World Trade Center: a podium, then a tapering glass shaft whose square turns
            // toward a diamond at the roof, with lit corner edges and the spire
            var glass = new Color(120, 150, 175);
            var window = new Color(170, 195, 215);
            float zc = -30;
            // The podium is 60×60 and 45 tall.
            m.Box(new Vector3(-30, 0, zc - 30), new Vector3(30, 45, zc + 30), new Color(170, 175, 180));
            // The shaft runs from the podium's square to a diamond at y 380 with points 22 from
            // the centre, so the top is rotated 45° against the base.
            m.Block(new[] { new Vector3(-30, 45, zc - 30), new Vector3(30, 45, zc - 30), new Vector3(30, 45, zc + 30), new Vector3(-30, 45, zc + 30),
                new Vector3(0, 380, zc - 22), new Vector3(22, 380, zc), new Vector3(0, 380, zc + 22), new Vector3(-22, 380, zc) }, glass);
            // Each beam joins a square corner to the diamond point that the block pairs it with.
            // The beams are scaled by 1.005 at the bottom and 1.01 at the top to sit just outside
            // the glass.
            foreach (var (cx, cz, tx, tz) in new[] { (-30f, -30f, 0f, -22f), (30f, -30f, 22f, 0f), (30f, 30f, 0f, 22f), (-30f, 30f, -22f, 0f) })
                Props.Beam(m, new Vector3(cx * 1.005f, 45, zc + cz * 1.005f), new Vector3(tx * 1.01f, 380, zc + tz * 1.01f), 0.6f, window);
            // roof parapet, a drum and the spire
            m.Block(new[] { new Vector3(0, 380, zc - 22), new Vector3(22, 380, zc), new Vector3(0, 380, zc + 22), new Vector3(-22, 380, zc),
                new Vector3(0, 386, zc - 18), new Vector3(18, 386, zc), new Vector3(0, 386, zc + 18), new Vector3(-18, 386, zc) }, new Color(200, 205, 210));
            Props.Cylinder(m, new Vector3(0, 386, zc), 4f, 8f, new Color(220, 222, 228), 8, 2f);
            // The spire starts at 394, the drum's base of 386 plus its 8.
            Props.Beam(m, new Vector3(0, 394, zc), new Vector3(0, 470, zc), 1.2f, new Color(225, 228, 232));
        });

        static List<VertexPositionColorNormal> Liberty => _liberty ??= Make(m =>
        {
            // Statue of Liberty: the island, a star-shaped fort (a square and a diamond), the pedestal
            // and the green copper figure with its torch
            var stone = new Color(195, 185, 165);
            var green = new Color(110, 175, 150);
            var greenDeep = new Color(90, 150, 128);
            // The island top is at y 3, where the fort begins.
            m.Box(new Vector3(-70, -10, -70), new Vector3(70, 3, 70), new Color(150, 160, 120)); // island grass
            m.Box(new Vector3(-24, 3, -24), new Vector3(24, 11, 24), stone); // fort
            // The diamond's points lie 34 out on the axes, beyond the square's 24. At the same
            // 3–11 height, the two together form an eight-pointed star.
            m.Block(new[] { new Vector3(0, 3, -34), new Vector3(34, 3, 0), new Vector3(0, 3, 34), new Vector3(-34, 3, 0),
                new Vector3(0, 11, -34), new Vector3(34, 11, 0), new Vector3(0, 11, 34), new Vector3(-34, 11, 0) }, stone);
            // The pedestal runs 11–34, the cap 34–37 and the upper block 37–52.
            m.Box(new Vector3(-13, 11, -13), new Vector3(13, 34, 13), stone); // pedestal
            m.Box(new Vector3(-14f, 34f, -14f), new Vector3(14f, 37f, 14f), Color.Lerp(stone, Color.Black, 0.1f)); // cap course
            m.Box(new Vector3(-10, 37, -10), new Vector3(10, 52, 10), stone);
            // robed body tapering upward, with a darker drape at the front
            m.Block(new[] { LibertyPoint(-6, 0, -5), LibertyPoint(6, 0, -5), LibertyPoint(6, 0, 5), LibertyPoint(-6, 0, 5), LibertyPoint(-3.6f, 30f, -2.8f), LibertyPoint(3.6f, 30f, -2.8f), LibertyPoint(3.6f, 30f, 3f), LibertyPoint(-3.6f, 30f, 3f) }, green);
            m.Block(new[] { LibertyPoint(-6.2f, 0, 2), LibertyPoint(2, 0, 2), LibertyPoint(2, 0, 5.5f), LibertyPoint(-6.2f, 0, 5.5f), LibertyPoint(-3.4f, 22, 2.5f), LibertyPoint(1, 22, 2.5f), LibertyPoint(1, 22, 3.6f), LibertyPoint(-3.4f, 22, 3.6f) }, greenDeep);
            Props.Cylinder(m, LibertyPoint(0, 30, 0), 1.69f, 3.9f, green, 8, -1f); // neck
            m.Blob(LibertyPoint(0, 35.5f, 0.3f), new Vector3(2.6f, 3.2f, 2.8f) * 1.3f, green, 5); // head
            // Seven crown rays at angles (i - 3)·0.42, from -1.26 to 1.26 radians around +z. Each
            // runs from radius 2.2 at height 37.5 out to radius 6 at 39.5.
            for (int i = 0; i < 7; i++)
            {
                float a = (i - 3) * 0.42f;
                Props.Beam(m, LibertyPoint(MathF.Sin(a) * 2.2f, 37.5f, MathF.Cos(a) * 2.2f), LibertyPoint(MathF.Sin(a) * 6f, 39.5f, MathF.Cos(a) * 6f), 0.65f, green);
            }
            // right arm raised to the hand and torch above the head
            Props.Beam(m, LibertyPoint(3, 28, 0), LibertyPoint(5, 48, 1), 2.73f, green);
            // The hand cylinder sits at the raised arm's upper end (5, 48, 1), with the flame
            // above it at 52.5.
            Props.Cylinder(m, LibertyPoint(5.1f, 48, 1), 1.82f, 3.25f, green, 8, 2.6f);
            m.Blob(LibertyPoint(5.1f, 52.5f, 1), new Vector3(1.6f, 2.6f, 1.6f) * 1.3f, new Color(240, 195, 80), 7); // torch flame
            // left arm holding the tablet
            m.Box(LibertyPoint(-6.5f, 19, 1), LibertyPoint(-3.5f, 27, 3.5f), green);
            // The forearm runs down from (-3, 27) to (-5, 20), ending against the tablet box that
            // spans x -6.5 to -3.5 and y 19 to 27.
            Props.Beam(m, LibertyPoint(-3, 27, 1.5f), LibertyPoint(-5, 20, 2.5f), 2.08f, green);
        });
    }
}

/*
 * Builds the static Rio scenery meshes: the twin peaks with hillside houses, the street tram, the
 * cathedral, the theatre and the parade grandstands, plus a dancer figure helper. Each property
 * passes a builder lambda to Make and stores the result in its backing field through ??=, so the
 * lambda runs only while that field is null and later reads return the stored list. The geometry
 * is stacked from boxes, blobs, quads, triangles, beams, cylinders and domes on the MeshBuilder.
 * Random details come from Random instances with fixed seeds, so the same layout comes out on
 * every build as long as the order of draws stays the same.
 */
using Microsoft.Xna.Framework;
using PelveRen.Arcade.Games.SkyRings;

namespace PelveRen.Arcade.Games.OpenRoad;

public static partial class Circuits
{
    // ========================================================= Rio
    // Dois Irmaos - twin peaks above the hillside houses
    private static List<VertexPositionColorNormal> RioDoisIrmaos =>
        _rioDoisIrmaos ??= Make(m =>
        {
            // twin peaks
            var g = new Color(120, 112, 100);
            // Both peak centres sit at y = -15, the bottom of the sandy strip below, so their
            // bases start under its top surface at 1.5.
            var pA = new Vector3(-70f, -15f, -90f);
            var pB = new Vector3(110f, -15f, -60f);
            CityParts.Dome(m, pA, 105f, 265f, g, sides: 14, rings: 6);
            // The smaller peak is tinted 25% of the way from the rock grey toward Forest so the
            // two peaks read apart.
            CityParts.Dome(m, pB, 85f, 205f, Color.Lerp(g, Forest, 0.25f), sides: 12, rings: 5);
            // The blobs are offset up and forward from each peak centre, and their different seeds
            // (7, 8) give them different shapes.
            m.Blob(pA + new Vector3(10f, 35f, 25f), new Vector3(125f, 65f, 100f), Forest, seed: 7);
            m.Blob(pB + new Vector3(-10f, 30f, 20f), new Vector3(100f, 65f, 85f), Forest, seed: 8);
            // low forest ridge between the peaks
            m.Blob((pA + pB) / 2f + new Vector3(0f, 30f, 10f), new Vector3(110f, 60f, 80f),
                Color.Lerp(Forest, Color.Black, 0.1f), seed: 9);
            // sandy ground strip
            m.Box(new Vector3(-190f, -15f, 10f), new Vector3(220f, 1.5f, 60f), new Color(160, 150, 120),
                new Color(225, 212, 170));
            // favela houses across the slopes
            var rng = new Random(13);
            // Six paint colours, each house picking one with rng.Next(paints.Length), which
            // returns 0 to 5.
            var paints = new[] { new Color(200, 110, 70), new Color(240, 200, 60), new Color(80, 150, 200),
                new Color(230, 120, 140), new Color(245, 240, 230), new Color(120, 190, 120) };
            // Each house draws four rng values in a fixed order (x, z, size, height) and then one
            // paint draw, so inserting or reordering a draw moves every house after it.
            for (int i = 0; i < 60; i++)
            {
                // x falls in [40, 210), so the widest house, 9 wide, still ends before the strip
                // edge at 220.
                float x = 40f + (float)rng.NextDouble() * 170f;
                float z = 18f + (float)rng.NextDouble() * 30f;
                // s is both the width and the depth, because the box runs from x to x+s and from
                // z-s to z.
                float s = 5f + (float)rng.NextDouble() * 4f;
                // h is the absolute top y and not a height: rng.Next(4) gives 0 to 3, so tops are
                // 4.5, 7.5, 10.5 or 13.5, which means houses 3 to 12 tall above the strip top at
                // 1.5.
                float h = 4.5f + rng.Next(4) * 3;
                m.Box(new Vector3(x, 1.5f, z - s), new Vector3(x + s, h, z), paints[rng.Next(paints.Length)]);
            }
        });

    // Bonde (city tram) - straight street, yellow tram on the rails
    private static List<VertexPositionColorNormal> RioBonde =>
        _rioBonde ??= Make(m =>
        {
            // This fixed seed is handed to every RioFigure call below in order, so the passengers
            // come out the same on every build.
            var rng = new Random(15);
            var black = new Color(40, 40, 42);
            var wood = new Color(130, 90, 55);
            // street slab and rails
            m.Box(new Vector3(-16f, 0f, -2.5f), new Vector3(16f, 0.35f, 2.5f), new Color(150, 140, 125));
            // Two rails at z = ±0.75, each 0.12 wide, run from the slab top at 0.35 up to 0.42.
            foreach (float rx in new[] { -0.75f, 0.75f })
                m.Box(new Vector3(-16f, 0.35f, rx - 0.06f), new Vector3(16f, 0.42f, rx + 0.06f), new Color(110, 110, 115));
            // bogies
            foreach (float wx in new[] { -2.8f, 2.8f })
            {
                // Each bogie is 1.8 long, centred at x = ±2.8, and reaches the chassis bottom at
                // 0.9.
                m.Box(new Vector3(wx - 0.9f, 0.35f, -0.8f), new Vector3(wx + 0.9f, 0.9f, 0.8f), black);
            }
            // The chassis (0.9 to 1.2) and the lower body (1.2 to 2) both span the full car length
            // of x = ±5.5.
            m.Box(new Vector3(-5.5f, 0.9f, -1.3f), new Vector3(5.5f, 1.2f, 1.3f), black);
            // lower car body
            m.Box(new Vector3(-5.5f, 1.2f, -1.3f), new Vector3(5.5f, 2f, 1.3f), RioYellow);
            // wooden running boards
            foreach (int side in new[] { -1, 1 })
            {
                // The boards sit at z = ±1.65 with a 0.4 width (1.45 to 1.85), just outside the
                // body half-width of 1.3.
                m.Box(new Vector3(-5.2f, 0.8f, side * 1.65f - 0.2f), new Vector3(5.2f, 0.95f, side * 1.65f + 0.2f), wood);
            }
            // sx takes nine values, -5.2 to 4.4 in steps of 1.2, and the bound of 5.3 leaves room
            // for float drift; each value places a post on both sides, 18 in all, from the body
            // top at 2 up to the roof at 4.1.
            for (float sx = -5.2f; sx <= 5.3f; sx += 1.2f)
                foreach (int side in new[] { -1, 1 })
                    Props.Beam(m, new Vector3(sx, 2.0f, side * 1.25f), new Vector3(sx, 4.1f, side * 1.25f), 0.1f, RioYellow);
            // sx takes eight values, -4.3 to 4.1; each bench is a seat 0.4 wide at 2 to 2.2 plus a
            // thin backrest just behind it at sx-0.35 to sx-0.25, rising to 2.8.
            for (float sx = -4.3f; sx < 4.7f; sx += 1.2f)
            {
                m.Box(new Vector3(sx - 0.2f, 2f, -1.2f), new Vector3(sx + 0.2f, 2.2f, 1.2f), wood);
                m.Box(new Vector3(sx - 0.35f, 2.2f, -1.2f), new Vector3(sx - 0.25f, 2.8f, 1.2f), wood);
            }
            // The roof overhangs the body (±5.7 by ±1.5), and the raised strip on top ends at
            // 4.65, the height where the trolley pole starts.
            m.Box(new Vector3(-5.7f, 4.1f, -1.5f), new Vector3(5.7f, 4.35f, 1.5f), RioYellow);
            m.Box(new Vector3(-4.9f, 4.35f, -0.65f), new Vector3(4.9f, 4.65f, 0.65f), new Color(200, 160, 40));
            // car ends with front window and destination panel
            foreach (int end in new[] { -1, 1 })
            {
                // End walls at ±5.5 with 0.8 thickness reach out to x = ±5.9, so the window at
                // 5.91 and the panel at 5.92 stand just outside that face.
                m.Box(new Vector3(end * 5.5f - 0.4f, 1.2f, -1.3f), new Vector3(end * 5.5f + 0.4f, 3.1f, 1.3f), RioYellow);
                m.Box(new Vector3(end * 5.91f - 0.01f, 2.3f, -0.7f), new Vector3(end * 5.91f + 0.01f, 2.9f, 0.7f),
                    new Color(60, 70, 80));
                m.Box(new Vector3(end * 5.92f - 0.01f, 1.4f, -0.3f), new Vector3(end * 5.92f + 0.01f, 1.8f, 0.3f),
                    new Color(245, 240, 210));
            }
            // trolley pole up to the overhead wire
            Props.Beam(m, new Vector3(-1.5f, 4.65f, 0f), new Vector3(2.5f, 7.6f, 0f), 0.08f, black);
            // The wire spans the whole 32-unit street at y = 7.7, just above the pole tip at 7.6.
            Props.Beam(m, new Vector3(-16f, 7.7f, 0f), new Vector3(16f, 7.7f, 0f), 0.04f, black);
            // wire support poles
            foreach (float tx in new[] { -14f, 14f })
            {
                // Poles stand at z = -3.2, beside the slab edge at -2.5, and each arm at 7.9
                // reaches across to z = 0.4, past the wire line at z = 0.
                Props.Beam(m, new Vector3(tx, 0f, -3.2f), new Vector3(tx, 8.4f, -3.2f), 0.22f, new Color(70, 75, 70));
                Props.Beam(m, new Vector3(tx, 7.9f, -3.2f), new Vector3(tx, 7.9f, 0.4f), 0.08f, black);
            }
            // passengers aboard and riders on the running board
            for (int i = 0; i < 9; i++)
            {
                // Seats step 1.2 apart from x = -4, and the parity of i alternates them between z
                // = -0.5 and z = 0.5.
                float fx = -4f + (i % 8) * 1.2f;
                RioFigure(m, new Vector3(fx, 0.65f, i % 2 == 0 ? -0.5f : 0.5f), MathF.PI / 2f, rng);
            }
            // Riders are spaced 1.9 apart from x = -3.7 to 3.9, over the +z running board that
            // spans 1.45 to 1.85.
            for (int i = 0; i < 5; i++)
                RioFigure(m, new Vector3(-3.7f + i * 1.9f, 0.85f, 1.75f), 0f, rng);
            // sign post at the far end
            Props.Beam(m, new Vector3(9f, 0.35f, 2.8f), new Vector3(9f, 3.2f, 2.8f), 0.1f, black);
            m.Box(new Vector3(8.2f, 2.6f, 2.75f), new Vector3(9.8f, 3.4f, 2.85f), RioYellow);
        });

    // Catedral Metropolitana - stacked concrete rings with four stained-glass strips
    private static List<VertexPositionColorNormal> RioCathedral =>
        _rioCathedral ??= Make(m =>
        {
            var concrete = new Color(178, 172, 160);
            var warm = new Color(200, 195, 185);
            // There are four strips, one per side, each with two shades; glass[s][b % 2] switches
            // shade on every ring.
            var glass = new[]
            {
                new[] { new Color(40, 140, 80), new Color(60, 170, 90) },
                new[] { new Color(40, 80, 170), new Color(60, 110, 200) },
                new[] { new Color(190, 40, 50), new Color(220, 70, 60) },
                new[] { new Color(230, 190, 40), new Color(245, 210, 70) }
            };
            var c0 = new Vector3(0f, 0f, -10f);
            // Twelve rings climb to y = 75, so each is 6.25 high: b = 3 starts at 18.75.
            for (int b = 0; b < 12; b++)          // stacked rings
            {
                float bf = b * 75f / 12f;
                // The radius tapers from 53 toward 20 without reaching it. b = 11 gives 53 -
                // 33·11/12 = 22.75, and the cap at y = 75 uses 20.
                float rF = MathHelper.Lerp(53f, 20f, b / 12f);
                // capH equals the ring pitch of 75/12, so each 0.8 trim band ends exactly at the
                // next ring's base, and 5.45 + 0.8 = 6.25 fills the pitch.
                float capH = 6.25f;
                Props.Cylinder(m, c0 + new Vector3(0f, bf, 0f), rF, 5.45f, concrete, 28, rF - 0.6f);
                Props.Cylinder(m, c0 + new Vector3(0f, bf + capH - 0.8f, 0f), rF + 0.3f, 0.8f, warm, 28, -1f);
                for (int s = 0; s < 4; s++)
                {
                    // Angles π/2, π, 3π/2 and 2π point the strips to +Z, -X, -Z and +X, so the
                    // green strip (s = 0) faces +Z, the same side as the door.
                    float ang = MathF.PI / 2f + s * MathF.PI / 2f;
                    var outward = new Vector3(MathF.Cos(ang), 0f, MathF.Sin(ang));
                    // side is outward turned 90° in the XZ plane, the horizontal tangent used to
                    // widen the strip.
                    var side = new Vector3(-outward.Z, 0f, outward.X);
                    // The half-width shrinks from 7 at the bottom ring to 3.67 at b = 11.
                    float gw = MathHelper.Lerp(7f, 3f, b / 12f);
                    var lower = c0 + outward * (rF + 0.15f) + new Vector3(0f, bf, 0f);
                    // The lower edge sits 0.15 outside the ring and the upper edge 0.45 inside it,
                    // so each glass quad leans inward with the taper.
                    var upper = c0 + outward * (rF - 0.45f) + new Vector3(0f, bf + capH - 0.8f, 0f);
                    m.Quad(lower - side * gw, lower + side * gw, upper + side * gw, upper - side * gw,
                        glass[s][b % 2], outward);
                }
            }
            Props.Cylinder(m, c0 + new Vector3(0f, 75f, 0f), 20f, 0.6f, warm, 28, -1f);
            // For UnitX the perpendicular (axis.Z, 0, axis.X) is (0, 0, 1), so that box spans x =
            // ±18 and z = ±2.5; UnitZ swaps the spans, which forms a cross on the top cap.
            foreach (var axis in new[] { Vector3.UnitX, Vector3.UnitZ })
                m.Box(c0 + new Vector3(0f, 75.6f, 0f) - axis * 18f - new Vector3(axis.Z, 0f, axis.X) * 2.5f,
                      c0 + new Vector3(0f, 77.2f, 0f) + axis * 18f + new Vector3(axis.Z, 0f, axis.X) * 2.5f,
                      new Color(150, 190, 210));
            // The cross runs from 77 to 84, and its bar at 81.6 is 4.4 wide.
            Props.Beam(m, c0 + new Vector3(0f, 77f, 0f), c0 + new Vector3(0f, 84f, 0f), 0.6f, new Color(220, 220, 215));
            Props.Beam(m, c0 + new Vector3(-2.2f, 81.6f, 0f), c0 + new Vector3(2.2f, 81.6f, 0f), 0.6f, new Color(220, 220, 215));
            // dark entrance door facing the player
            m.Quad(c0 + new Vector3(-6f, 0.3f, 53.2f), c0 + new Vector3(6f, 0.3f, 53.2f),
                   c0 + new Vector3(6f, 6f, 52.7f), c0 + new Vector3(-6f, 6f, 52.7f), new Color(60, 55, 50), Vector3.UnitZ);
        });

    // Teatro Municipal - neoclassical facade with green and gold domes
    private static List<VertexPositionColorNormal> RioTheatro =>
        _rioTheatro ??= Make(m =>
        {
            var cream = new Color(232, 222, 200);
            var dome = new Color(80, 145, 112);
            var gold = new Color(222, 182, 70);
            var shadow = new Color(60, 55, 52);
            // The main block's front face is at z = 24, and the cornice overhangs it by 0.6 on
            // every side.
            m.Box(new Vector3(-25f, 0f, -40f), new Vector3(25f, 26f, 24f), cream);            // main block
            m.Box(new Vector3(-25.6f, 26f, -40.6f), new Vector3(25.6f, 27.4f, 24.6f), cream);   // cornice
            // entrance steps and ground floor arches
            m.Box(new Vector3(-16f, 0f, 24f), new Vector3(16f, 1.5f, 29f), new Color(220, 215, 205));
            // cx takes -12, -6, 0, 6 and 12, giving five arches each 3.6 wide that start at 1.5
            // (the step top) and sit at 24.05, just in front of the facade.
            for (float cx = -12f; cx < 13f; cx += 6f)
            {
                CityParts.ArchOpening(m, cx - 1.8f, cx + 1.8f, 1.5f, 6f, 24.05f, shadow);
            }
            m.Box(new Vector3(-25f, 9.6f, 24f), new Vector3(25f, 10.4f, 25.4f), cream);           // entablature
            foreach (float px in new[] { -16f, -9.5f, -2.5f, 2.5f, 9.5f, 16f })
                CityParts.Columns(m, px - 0.9f, px + 0.9f, 25.2f, 10.4f, 12f, 2, 0.6f, cream);
            // five arched windows above the columns
            foreach (float wx in new[] { -12.7f, -6f, 0f, 6f, 12.7f })
            {
                // Window centres lie midway between column positions, for example (-16 + -9.5)/2 ≈
                // -12.7, and rise from 12 to 18.5.
                CityParts.ArchOpening(m, wx - 1.6f, wx + 1.6f, 12f, 18.5f, 24.05f, shadow);
            }
            // gold band, pediment and side windows
            m.Box(new Vector3(-25f, 22.4f, 24f), new Vector3(25f, 23.6f, 25.6f), gold);
            Pediment(m, -9f, 9f, 27.4f, 4.5f, 23f, 24.6f, cream);
            foreach (int side in new[] { -1, 1 })
            {
                // The same helper is applied to each side wall at x = ±25.
                SydneyEndWindows(m, side * 25f, -38f, 22f, 3f, 23f, 5f, 6f, 1.8f, 3.6f, shadow);
            }
            foreach (int s in new[] { -1, 1 })
            {
                // The corner pavilions sit on the roof top at 27.4, 8×5×8 each, with the dome
                // starting at their top (+5) and the gold finial at +10.6.
                var c = new Vector3(s * 21f, 27.4f, 20f);
                m.Box(c - new Vector3(4f, 0f, 4f), c + new Vector3(4f, 5f, 4f), cream);
                CityParts.Dome(m, c + new Vector3(0f, 5f, 0f), 4f, 6f, dome, sides: 12, rings: 4);
                Props.Cylinder(m, c + new Vector3(0, 10.6f, 0), 0.8f, 2f, gold, 8, 0.2f);
            }
            // main dome on a drum with windows, gold ribs, lantern and finial
            var dc = new Vector3(0f, 27.4f, -10f);
            // The drum, 20-sided with radius 11 and height 7, sits on the roof, centred 10 back
            // from the front pavilions.
            Props.Cylinder(m, dc, 11f, 7f, cream, 20, -1f);
            // Stepping i by 2 through 20 gives ten windows 36° apart, each 1.8 wide from +2 to
            // +5.6, at 11.05, just outside the drum.
            for (int i = 0; i < 20; i += 2)
            {
                float a = i * MathF.PI * 2f / 20f;
                var dir = new Vector3(MathF.Cos(a), 0f, MathF.Sin(a));
                var rb = dc + dir * 11.05f + new Vector3(0f, 2f, 0f);
                var side = new Vector3(-dir.Z, 0f, dir.X);
                m.Quad(rb - side * 0.9f, rb + side * 0.9f,
                       rb + side * 0.9f + new Vector3(0f, 3.6f, 0f), rb - side * 0.9f + new Vector3(0f, 3.6f, 0f),
                       shadow, dir);
            }
            CityParts.Dome(m, dc + new Vector3(0f, 7f, 0f), 11.5f, 14f, dome, sides: 20, rings: 6);
            // Eight gold ribs run from the dome rim (radius 11.5 at +7) up to radius 2 at +20.5,
            // just under the lantern base at +21.
            for (int i = 0; i < 8; i++)
            {
                float a = i * MathF.PI * 2f / 8f;
                Props.Beam(m, dc + new Vector3(MathF.Cos(a) * 11.5f, 7f, MathF.Sin(a) * 11.5f),
                              dc + new Vector3(MathF.Cos(a) * 2f, 20.5f, MathF.Sin(a) * 2f), 0.35f, gold);
            }
            Props.Cylinder(m, dc + new Vector3(0f, 21f, 0f), 2f, 3f, cream, 10, -1f);
            CityParts.Dome(m, dc + new Vector3(0f, 24f, 0f), 2.2f, 2.4f, dome, sides: 10, rings: 3);
            // The lantern (+21 to +24) carries a small dome; the gold blob at +28 and the bar at
            // +28.8 form the finial.
            m.Blob(dc + new Vector3(0f, 28f, 0f), new Vector3(0.7f, 1.6f, 0.7f), gold, seed: 2);
            Props.Beam(m, dc + new Vector3(-1.8f, 28.8f, 0f), dc + new Vector3(1.8f, 28.8f, 0f), 0.35f, gold);
        });

    // Sambodromo - parade avenue between the grandstands
    private static List<VertexPositionColorNormal> RioSambodromo =>
        _rioSambodromo ??= Make(m =>
        {
            // The 32 arc blocks sample BridgeProfile at t = -1 + i/16, covering -1 to 1 in steps
            // of 1/16; each block is 3.2 high and 7 deep around the profile points.
            var white = new Color(240, 240, 236);
            var stand = new Color(205, 202, 195);
            // white blocks along the arc
            for (int i = 0; i < 32; i++)
                m.Block(new[] { BridgeProfile(-1f + i / 16f) + new Vector3(0, -1.6f, -3.5f), BridgeProfile(-1f + (i + 1) / 16f) + new Vector3(0, -1.6f, -3.5f),
                    BridgeProfile(-1f + (i + 1) / 16f) + new Vector3(0, -1.6f, 3.5f), BridgeProfile(-1f + i / 16f) + new Vector3(0, -1.6f, 3.5f),
                    BridgeProfile(-1f + i / 16f) + new Vector3(0, 1.6f, -3.5f), BridgeProfile(-1f + (i + 1) / 16f) + new Vector3(0, 1.6f, -3.5f),
                    BridgeProfile(-1f + (i + 1) / 16f) + new Vector3(0, 1.6f, 3.5f), BridgeProfile(-1f + i / 16f) + new Vector3(0, 1.6f, 3.5f) },
                    white);
            // low grey plinths at both ends
            foreach (int side in new[] { -1, 1 })
                m.Box(new Vector3(side * 46f - 3f, 0f, -4.5f), new Vector3(side * 46f + 3f, 1.5f, 4.5f), stand);
            // Each seat slot draws once for the 80% fill test and, if filled, once more for the
            // colour, so the crowd depends on this exact draw order.
            var rng = new Random(29);
            var party = new[] { new Color(250, 210, 40), new Color(40, 150, 80), new Color(30, 90, 190),
                new Color(240, 240, 240), new Color(230, 60, 90), new Color(250, 130, 40) };
            foreach (int side in new[] { -1, 1 })
            {
                for (int level = 0; level < 7; level++)
                {
                    // Tiers are 1.6 deep: level 0 spans |x| 12 to 13.6 and level 6 spans |x| 21.6
                    // to 23.2, which meets the back wall; tier tops rise from 1.2 to 9.0.
                    float x0 = side * (12f + level * 1.6f);
                    float x1 = x0 + side * 1.6f;
                    // Min and Max are needed because on side -1 x1 is below x0, for example -13.6
                    // against -12.
                    m.Box(new Vector3(MathF.Min(x0, x1), 0, -20f), new Vector3(MathF.Max(x0, x1), 1.2f + level * 1.3f, 20f), stand);
                    // z runs from -19.4 in 1.3 steps, 30 slots per tier, the last at 18.3.
                    for (float z = -19.4f; z < 19.4f; z += 1.3f)
                        if (rng.NextDouble() < 0.8f)
                        {
                            float cx = (x0 + x1) / 2f;
                            float h = 1.2f + level * 1.3f;
                            // Each spectator is a 0.5 square, 0.9 tall, standing on the tier top
                            // at the tier's middle.
                            m.Box(new Vector3(cx - 0.25f, h, z - 0.25f), new Vector3(cx + 0.25f, h + 0.9f, z + 0.25f), party[rng.Next(party.Length)]);
                        }
                }
                // back wall, roof and roof struts
                m.Box(new Vector3(side * 23.2f - 0.4f, 0f, -20f), new Vector3(side * 23.2f + 0.4f, 13f, 20f), stand);
                // The roof spans |x| 11.5 to 24 at 13 to 13.6, overhanging both the front tier and
                // the back wall at 23.2.
                m.Box(new Vector3(MathF.Min(side * 11.5f, side * 24f), 13f, -20.5f),
                      new Vector3(MathF.Max(side * 11.5f, side * 24f), 13.6f, 20.5f), white);
                // Three struts per side run from the back wall at 9.5 up to the roof's front edge
                // at 13.
                foreach (float z in new[] { -19f, 0f, 19f })
                    Props.Beam(m, new Vector3(side * 23f, 9.5f, z), new Vector3(side * 12f, 13f, z), 0.3f, stand);
            }
        });

    // carnival dancer with a feathered fan behind the back
    private static void RioDancer(MeshBuilder m, Vector3 foot, float yaw, Random rng, Color costume, Color plume)
    {
        RioFigure(m, foot, yaw, rng, costume);
        var rot = Matrix.CreateRotationY(yaw);
        // The fan hub sits 1.6 above the foot and 0.2 behind the body along the yaw-rotated -Z.
        var center = foot + new Vector3(0f, 1.6f, 0f) + Vector3.Transform(new Vector3(0f, 0f, -0.2f), rot);
        // Seven wedges of radius 1.3 cover angles 0.1π to 0.9π in steps of 0.8π/7; sine stays
        // positive, so the fan opens upward in the local XY plane.
        for (int i = 0; i < 7; i++)
        {
            float a0 = MathF.PI * (0.1f + i * 0.8f / 7f);
            float a1 = MathF.PI * (0.1f + (i + 1) * 0.8f / 7f);
            var p0 = Vector3.Transform(new Vector3(MathF.Cos(a0) * 1.3f, MathF.Sin(a0) * 1.3f, 0f), rot);
            var p1 = Vector3.Transform(new Vector3(MathF.Cos(a1) * 1.3f, MathF.Sin(a1) * 1.3f, 0f), rot);
            // Wedges alternate plume and costume colours starting with plume, and they share the
            // yaw-rotated +Z as their normal.
            m.Triangle(center, center + p0, center + p1, i % 2 == 0 ? plume : costume,
                Vector3.Transform(Vector3.UnitZ, rot));
        }
    }
}

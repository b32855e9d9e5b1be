/*
 * Builds lazily cached vertex lists for one Paris circuit: a paved island carrying a Gothic
 * cathedral, a river boat, a twelve-panel round column with a green cap, and a drinking fountain.
 * Each property passes Make a lambda that appends primitives (blocks, boxes, quads, cones, blobs,
 * cylinders, arches, discs) to the builder m. The result is stored in a backing field through ??=,
 * so the lambda runs again only while that field is null. All scenes use y as up; the cathedral
 * and boat lie along x, with z across.
 */
using Microsoft.Xna.Framework;
using static PelveRen.Arcade.Games.OpenRoad.CityParts;

namespace PelveRen.Arcade.Games.OpenRoad;

public static partial class Circuits
{
    #region Paris
    /// <summary>
    /// Cathedral layout along x: forecourt from -95 to -52, west front from -52 to -40, nave from
    /// -40 to 36, and the apse centred at 36. The island slab tops out at y 3, which is why every
    /// structure starts at that height.
    /// </summary>
    private static List<Microsoft.Xna.Framework.Graphics.VertexPositionColorNormal> ParisNotreDame => _parisNotreDame ??= Make(m =>
    {
        var stone = new Color(214, 204, 180);
        var dark = new Color(190, 180, 158);
        var roofC = new Color(88, 96, 106);
        var trim = new Color(54, 54, 62);
        var glass = new Color(70, 64, 130);
        var paver = new Color(205, 195, 170);

        m.Block(new[]
        {
            new Vector3(-95f, -4f, -30f), new(85f, -4f, -30f), new(85f, -4f, 30f), new(-95f, -4f, 30f),
            new Vector3(-95f, 3f, -30f), new(85f, 3f, -30f), new(85f, 3f, 30f), new(-95f, 3f, 30f),
        }, paver, new(196, 192, 182));
        // tapered island tips at both ends
        foreach (float pz in new[] { -95f, 85f })
        {
            // Each end gets a wedge beyond the slab (west -95 to -125, east 85 to 112) whose far
            // edge narrows from z ±30 to ±1, giving a near-point tip.
            float tip = pz < 0 ? -125f : 112f;
            m.Block(new[]
            {
                new Vector3(pz, -4f, -30f), new(tip, -4f, -1f), new(tip, -4f, 1f), new(pz, -4f, 30f),
                new Vector3(pz, 3f, -30f), new(tip, 3f, -1f), new(tip, 3f, 1f), new(pz, 3f, 30f),
            }, paver, new Color(110, 140, 80));
        }
        // trees
        foreach (var (tx, tz) in new[] { (58f, -18f), (66f, 14f), (76f, -6f), (88f, 8f), (96f, -4f), (-102f, 0f), (-112f, 4f), (55f, 20f) })
        {
            Props.Beam(m, new(tx, 3f, tz), new(tx, 8f, tz), 0.5f, new(90, 75, 60));
            // The integer argument comes from each tree's position, so trees differ; for (58, -18)
            // it is 40.
            m.Blob(new(tx, 10.5f, tz), new(4f, 3.4f, 4f), new(75, 125, 62), (int)(tx + tz));
        }

        // forecourt
        m.Box(new(-95f, 3f, -26f), new(-52f, 3.1f, 26f), new(205, 198, 182));

        // nave with gable roof
        m.Box(new Vector3(-40f, 3f, -9f), new Vector3(36f, 35f, 9f), stone);
        // The roof's top face shrinks to z ±0.1 at y 45, giving a 10-unit gable over the nave's ±9
        // walls with 0.5 of overhang.
        m.Block(new[]
        {
            new Vector3(-40f, 35f, -9.5f), new(36f, 35f, -9.5f), new(36f, 35f, 9.5f), new(-40f, 35f, 9.5f),
            new Vector3(-40f, 45f, -0.1f), new(36f, 45f, -0.1f), new(36f, 45f, 0.1f), new(-40f, 45f, 0.1f),
        }, roofC);
        // aisles with lean-to roofs on each side
        foreach (float s in new[] { -1f, 1f })
        {
            // s picks the side: +1 gives an aisle box at z 9..18, and -1 gives one at -18..-9.
            m.Box(new Vector3(-40f, 3f, s > 0 ? 9f : -18f), new Vector3(36f, 20f, s > 0 ? 18f : -9f), stone);
            // Each lean-to runs from the aisle's outer edge at y 20 up to the nave wall at y 25.
            // This roof sits below the clerestory arches placed at 25.5.
            m.Block(new[]
            {
                new Vector3(-40f, 20f, s * 18.4f), new(36f, 20f, s * 18.4f), new(36f, 20f, s * 9f), new(-40f, 20f, s * 9f),
                new Vector3(-40f, 25f, s * 9.6f), new(36f, 25f, s * 9.6f), new(36f, 25f, s * 9f), new(-40f, 25f, s * 9f),
            }, roofC);
        }
        // arcades along the nave
        for (float bx = -36f; bx < 34f; bx += 7f)
        {
            // bx takes ten values, -36, -29, … 27, because 34 fails the < test. Ground arches go
            // on the aisle face at z 18 and upper ones on the nave wall at z 9, both on the +z
            // side only.
            ParisArch(m, new Vector3(bx, 6f, 18f), Vector3.UnitX, 2.6f, 8f, Vector3.UnitZ, trim, true);
            ParisArch(m, new Vector3(bx, 25.5f, 9f), Vector3.UnitX, 2.8f, 5.5f, Vector3.UnitZ, trim, true);
        }
        // transept
        m.Box(new Vector3(-2f, 3f, -25f), new Vector3(10f, 35f, 25f), stone);
        // The ridge at x 3.9..4.1 is centred on the transept's span of -2..10.
        m.Block(new[]
        {
            new Vector3(-2.4f, 35f, -25f), new(10.4f, 35f, -25f), new(10.4f, 35f, 25f), new(-2.4f, 35f, 25f),
            new Vector3(3.9f, 45f, -25f), new(4.1f, 45f, -25f), new(4.1f, 45f, 25f), new(3.9f, 45f, 25f),
        }, roofC);
        foreach (float s in new[] { -1f, 1f })
        {
            // (0, 0, s) points along +z at the z = 25 end and along -z at the z = -25 end.
            var inward = new Vector3(0, 0, s);
            // gabled end with rose window and portal
            Pediment(m, -2f, 10f, 35f, 9f, s > 0 ? 24.6f : -25.4f, s > 0 ? 25.4f : -24.6f, stone);
            ParisDisc(m, new Vector3(4f, 24f, s * 25f), Vector3.UnitX, 5.4f, inward, dark, 16);
            // The glass disc is smaller and offset 0.05 further along z than the dark disc, so the
            // two faces are not coplanar and the dark ring shows around the glass.
            ParisDisc(m, new Vector3(4f, 24f, s * 25.05f), Vector3.UnitX, 4.6f, inward, glass, 16);
            ParisArch(m, new Vector3(4f, 3f, s * 25f), Vector3.UnitX, 5f, 7f, inward, trim, true);
        }
        // apse with flying buttresses
        Props.Cylinder(m, new Vector3(36f, 3f, 0f), 9f, 32f, stone, 10, -1f);
        m.Cone(new Vector3(36f, 35f, 0f), 9.5f, 10f, 10, roofC);
        for (int q = 0; q < 5; q++)
        {
            // Five angles, -1.1, -0.55, 0, 0.55 and 1.1 radians, fan the piers around the east end
            // at radius 17. Each beam spans from the drum wall (radius 9, y 31) to its pier at y
            // 22.
            float ang = -1.1f + q * 0.55f;
            var p = new Vector3(MathF.Cos(ang), 0f, MathF.Sin(ang));
            var ft = new Vector3(36f, 3f, 0f) + p * 17f;
            m.Box(ft + new Vector3(-1f, 0f, -1f), ft + new Vector3(1f, 22f, 1f), stone);
            m.Cone(ft + new Vector3(0f, 22f, 0f), 1.1f, 4f, 4, stone);
            Props.Beam(m, new Vector3(36f, 31f, 0f) + p * 9f, ft + new Vector3(0f, 19f, 0f), 0.9f, stone);
        }
        // flying buttresses along the nave
        for (float bx = -36f; bx < 34f; bx += 7f)
        {
            // Of the ten bays, -1 and 6 fall inside the transept's x range of -2..10 and are
            // skipped.
            if (bx is > -4 and < 12) continue; // behind the crossing
            foreach (float s in new[] { -1f, 1f })
            {
                // The piers stand at z ±20.5, just outside the aisles' outer walls at ±18. Their
                // beams drop from y 33 at the nave wall to y 24.
                m.Box(new Vector3(bx - 0.9f, 3f, s * 20.5f - 1f), new Vector3(bx + 0.9f, 27f, s * 20.5f + 1f), stone);
                m.Cone(new Vector3(bx, 27f, s * 20.5f), 1.1f, 4.5f, 4, stone, MathHelper.PiOver4);
                Props.Beam(m, new Vector3(bx, 33f, s * 9.4f), new Vector3(bx, 24f, s * 20.5f), 0.9f, stone);
            }
        }

        // crossing spire
        Props.Cylinder(m, new Vector3(4f, 43f, 0f), 3f, 8f, roofC, 8, -1f);
        // The spire sits on a drum from y 43 to 51, and its 40-unit cone ends at y 91, where the
        // gold finial is centred at 91.5.
        m.Cone(new Vector3(4f, 51f, 0f), 3f, 40f, 8, roofC);
        m.Blob(new Vector3(4f, 91.5f, 0f), new Vector3(0.4f, 0.5f, 0.4f), ParisGold, 9);
        // west front
        m.Box(new Vector3(-52f, 3f, -21f), new Vector3(-40f, 47f, 21f), stone);
        // twin towers
        foreach (float s in new[] { -14.5f, 14.5f })
        {
            // With s = ±14.5 and a half-width of 6.5, each tower covers z 8..21 on its side and
            // rises from y 47 to 70.
            m.Box(new Vector3(-52f, 47f, s - 6.5f), new Vector3(-40f, 70f, s + 6.5f), stone);
            foreach (var (cx, cz) in new[] { (-51.5f, s - 6f), (-51.5f, s + 6f), (-40.5f, s - 6f), (-40.5f, s + 6f) })
            {
                // The pinnacles sit 0.5 inside each tower corner.
                Props.Cylinder(m, new Vector3(cx, 70f, cz), 0.5f, 2.5f, stone, 4, -1f);
                m.Cone(new Vector3(cx, 72.5f, cz), 0.5f, 1.5f, 4, stone);
            }
            foreach (float q in new[] { -2.6f, 2.6f })
                ParisArch(m, new Vector3(-52f, 50f, s + q), -Vector3.UnitZ, 2.4f, 13f, -Vector3.UnitX, trim, true);
            // MathF.Sign(s) places this arch on the tower's outer side face, at z = ±21.
            ParisArch(m, new Vector3(-46f, 50f, s + MathF.Sign(s) * 6.5f), Vector3.UnitX, 2.4f, 13f, new Vector3(0f, 0f, MathF.Sign(s)), trim, true);
        }
        // portals
        foreach (float sz in new[] { -13.5f, 0f, 13.5f })
        {
            // The central portal is wider, with a half-width of 6.4 against 5.2 for the side
            // portals.
            var half = sz == 0 ? 6.4f : 5.2f;
            ParisArch(m, new Vector3(-52f, 3f, sz), -Vector3.UnitZ, half, 8f, -Vector3.UnitX, trim, true);
        }
        // The backing quad sits at x -52.07, just in front of the west face at -52, so it does not
        // share that face's plane.
        m.Quad(new Vector3(-52.07f, 19f, 20f), new Vector3(-52.07f, 19f, -20f), new Vector3(-52.07f, 22f, -20f), new Vector3(-52.07f, 22f, 20f), trim, -Vector3.UnitX);
        // vz steps by 1.5 while below 19.5, which gives 26 posts across the gallery band.
        for (float vz = -19.5f; vz < 19.5f; vz += 1.5f)
            m.Box(new Vector3(-52.4f, 19.2f, vz), new Vector3(-52f, 21.6f, vz + 0.6f), dark);
        m.Box(new Vector3(-52.5f, 22.2f, -21f), new Vector3(-51.6f, 23f, 21f), dark); // entablature
        // rose window
        ParisDisc(m, new Vector3(-52f, 31f, 0f), Vector3.UnitZ, 6f, -Vector3.UnitX, dark, 16);
        ParisDisc(m, new Vector3(-52.05f, 31f, 0f), Vector3.UnitZ, 5.2f, -Vector3.UnitX, glass, 16);
        foreach (float hz in new[] { -13.5f, 13.5f })
            ParisArch(m, new Vector3(-52f, 26f, hz), -Vector3.UnitZ, 3.6f, 6f, -Vector3.UnitX, trim, true);
        // upper gallery
        m.Quad(new Vector3(-52.07f, 40f, 21f), new Vector3(-52.07f, 40f, -21f), new Vector3(-52.07f, 45f, -21f), new Vector3(-52.07f, 45f, 21f), trim, -Vector3.UnitX);
        // cv runs from -20.5 in 1.4 steps while below 20.5, which gives 30 colonnettes, the last
        // at 20.1.
        for (float cv = -20.5f; cv < 20.5f; cv += 1.4f)
            m.Box(new Vector3(-52.3f, 40f, cv), new Vector3(-52f, 45f, cv + 0.35f), stone);
        // The cornice caps the front from y 45 to 47 and extends back to x -39.6 over the tower
        // bases.
        m.Box(new Vector3(-52.6f, 45f, -21.3f), new Vector3(-39.6f, 47f, 21.3f), dark);
    });
    #endregion

    #region Parisian props
    /// <summary>
    /// The boat runs from the stern at x -16 to the bow at 19.5. The hull's sides widen from ±2.6
    /// at the keel to ±3.3 at the deck.
    /// </summary>
    private static List<Microsoft.Xna.Framework.Graphics.VertexPositionColorNormal> ParisBoat => _parisBoat ??= Make(m =>
    {
        m.Block(new[] { // hull
            new Vector3(-15f, -1.6f, -2.6f), new(14f, -1.6f, -2.6f), new(14f, -1.6f, 2.6f), new(-15f, -1.6f, 2.6f),
            new Vector3(-16f, 1f, -3.3f), new(16f, 1f, -3.3f), new(16f, 1f, 3.3f), new(-16f, 1f, 3.3f),
        }, new(40, 48, 70));
        // The bow wedge narrows to z ±0.3 and rises slightly, forming a raked prow.
        m.Block(new[] { // bow sweeping forward
            new Vector3(16f, -1.2f, -3.3f), new(19f, 0.4f, -0.3f), new(19f, 0.4f, 0.3f), new(16f, -1.2f, 3.3f),
            new Vector3(16f, 1f, -3.3f), new(19.5f, 1.2f, -0.3f), new(19.5f, 1.2f, 0.3f), new(16f, 1f, 3.3f),
        }, new(40, 48, 70));
        m.Box(new(-16f, 0.6f, -3.35f), new(19f, 1.1f, 3.35f), new(240, 240, 238)); // gunwale
        // glazed saloon and its roof
        m.Box(new(-13f, 1f, -3f), new(9, 3.1f, 3f), new(140, 175, 195));
        m.Box(new(-13.2f, 3.1f, -3.1f), new(9.2f, 3.35f, 3.1f), new(245, 245, 242));
        // White mullions every 2.2 units divide the saloon's glazing.
        for (var wx = -12f; wx < 9f; wx += 2.2f)
            m.Box(new(wx, 1f, -3.05f), new(wx + 0.2f, 3.1f, 3.05f), new(245, 245, 242));
        // wheelhouse
        m.Box(new(-15.5f, 1f, -1.2f), new(-13, 3.6f, 1.2f), new(245, 245, 242));
        // red line band
        for (var rx = 10f; rx < 16f; rx += 1.4f)
            m.Box(new(rx, 1f, -2.6f), new(rx + 0.6f, 1.6f, 2.6f), new(170, 40, 40));
        // flagstaff and French tricolor at the stern
        Props.Beam(m, new(-15.8f, 1f, 0f), new(-15.8f, 4.5f, 0f), 0.08f, new(220, 220, 220));
        // The flag hangs from the staff top and extends toward -x, away from the boat.
        CityParts.Flag(m, new Vector3(-15.8f, 4.5f, 0f), new Vector3(-1.4f, 0f, 0f), new(0f, -0.9f, 0f), FlagKind.France, true);
    });
    private static List<Microsoft.Xna.Framework.Graphics.VertexPositionColorNormal> ParisMorris => _parisMorris ??= Make(m =>
    {
        // The eight colours cycle over twelve panels through j % 8, so panels 8 to 11 repeat the
        // first four colours.
        var gay = new[] { new Color(230, 200, 60), new Color(200, 50, 60), new Color(240, 236, 220), new Color(60, 110, 170), new Color(230, 130, 50), new Color(40, 40, 50), new Color(150, 60, 120), new Color(240, 236, 220) };
        Props.Cylinder(m, Vector3.Zero, 0.8f, 0.6f, ParisGreen, 12, -1f);
        Props.Cylinder(m, new Vector3(0, 0.6f, 0), 0.68f, 3f, new Color(232, 226, 210), 12, -1f);
        // Each panel spans 30 degrees of the radius-0.7 column, and va + vb points along its
        // bisector to serve as the face normal.
        for (int j = 0; j < 12; j++)
        {
            float a = j * MathF.Tau / 12f, b = (j + 1) * MathF.Tau / 12f;
            var va = new Vector3(MathF.Cos(a), 0, MathF.Sin(a)) * 0.7f;
            var vb = new Vector3(MathF.Cos(b), 0, MathF.Sin(b)) * 0.7f;
            var c = gay[j % gay.Length];
            // The carving band is pushed out by a factor of 1.003 so it lies just outside the
            // panel, and it is darkened 45% toward black.
            m.Quad(va + new Vector3(0, 0.8f, 0), vb + new Vector3(0, 0.8f, 0), vb + new Vector3(0, 3.3f, 0), va + new Vector3(0, 3.3f, 0), c, va + vb);
            // carving band
            m.Quad(va * 1.003f + new Vector3(0, 2.1f, 0), vb * 1.003f + new Vector3(0, 2.1f, 0), vb * 1.003f + new Vector3(0, 2.5f, 0), va * 1.003f + new Vector3(0, 2.5f, 0), Color.Lerp(c, Color.Black, 0.45f), va + vb);
        }
        // cupola, lantern, finial
        Props.Cylinder(m, new Vector3(0, 3.6f, 0), 0.82f, 0.35f, ParisGreen, 12, -1f);
        Props.Cylinder(m, new Vector3(0, 3.95f, 0), 0.7f, 0.25f, ParisGreen, 12, 0.76f);
        CityParts.Dome(m, new Vector3(0, 4.2f, 0), 0.76f, 0.7f, ParisGreen, 12, 3);
        Props.Cylinder(m, new Vector3(0, 4.85f, 0), 0.12f, 0.3f, ParisGreen, 6, 0.05f);
    });
    private static List<Microsoft.Xna.Framework.Graphics.VertexPositionColorNormal> ParisWallace => _parisWallace ??= Make(m =>
    {
        // drinking fountain: plinth, four figures around a water jet, small dome
        Props.Cylinder(m, Vector3.Zero, 0.6f, 0.75f, ParisGreen, 8, 0.48f);
        Props.Cylinder(m, new Vector3(0, 0.75f, 0), 0.5f, 0.12f, ParisGreen, 8, -1f);
        for (int k = 0; k < 4; k++)
        {
            // The four figures stand at 45, 135, 225 and 315 degrees, at radius 0.3.
            float a = k * MathF.PI / 2 + MathF.PI / 4;
            var h = new Vector3(MathF.Cos(a) * 0.3f, 0.87f, MathF.Sin(a) * 0.3f);
            // The body blobs get k (0 to 3) and the head blobs get k + 4, so no two blobs share a
            // value.
            m.Blob(h + new Vector3(0, 0.45f, 0), new Vector3(0.14f, 0.45f, 0.14f), ParisGreen, k);
            m.Blob(h + new Vector3(0, 1f, 0), new Vector3(0.09f, 0.1f, 0.09f), ParisGreen, k + 4);
            Props.Beam(m, h + new Vector3(0, 0.9f, 0), h + new Vector3(0, 1.3f, 0), 0.07f, ParisGreen);
        }
        // A thin pale-blue beam stands for the water, rising from the basin top to the canopy at y
        // 1.3.
        Props.Beam(m, new Vector3(0, 0.95f, 0), new Vector3(0, 1.3f, 0), 0.04f, new(210, 230, 245));
        Props.Cylinder(m, new Vector3(0, 1.3f, 0), 0.52f, 0.12f, ParisGreen, 8, -1f);
        CityParts.Dome(m, new Vector3(0, 1.42f, 0), 0.46f, 0.55f, ParisGreen, 8, 3);
        Props.Cylinder(m, new Vector3(0, 1.95f, 0), 0.06f, 0.35f, ParisGreen, 5, 0.02f);
    });
    #endregion
}

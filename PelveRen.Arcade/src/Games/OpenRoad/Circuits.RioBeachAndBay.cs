/*
 * Builds the static meshes for a Rio beach and bay: volleyball courts and beach furniture, a large
 * facade with the COPACABANA PALACE sign, sailing and fishing boats, and a museum with a long
 * curved roof. Each mesh is a vertex list that a property creates by passing a drawing lambda to
 * Make, then stores in its backing field. Scattered-looking placement comes from System.Random
 * with a fixed seed, so every build gives the same layout. RioBoat is the shared helper: it draws
 * a hull in local space and appends it to a target builder through a world matrix.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using PelveRen.Arcade.Games.SkyRings;
using V = Microsoft.Xna.Framework.Graphics.VertexPositionColorNormal;
namespace PelveRen.Arcade.Games.OpenRoad;
public static partial class Circuits
{
    /// <summary>
    /// The ??= stores the list in _rioVolley, so the lambda runs only on the first read; each list
    /// below uses the same pattern.
    /// </summary>
    private static List<V> RioVolley => _rioVolley ??= Make(m =>
    {
        // Seed 14 makes jitter, headings and shorts colours repeat on every run, but they depend
        // on the order of rng calls, so adding or reordering any draw that uses rng reshuffles
        // everything after it.
        var rng = new System.Random(14);
        Color[] shorts = { new(240, 60, 90), new(250, 200, 40), new(40, 160, 90), new(40, 90, 190), new(250, 130, 40) };
        // Two courts are centred at x -16 and 6. Each is 16 long in x and 8 wide in z, and its
        // lines are thin boxes just above y 0.5.
        foreach (float nx in new[] { -16f, 6f })
        {
            foreach (float wx in new[] { -8f, 8f }) m.Box(new(nx + wx - 0.05f, 0.51f, -4), new(nx + wx + 0.05f, 0.54f, 4), new(30, 90, 190));
            foreach (float nz in new[] { -4f, 4f }) m.Box(new(nx - 8, 0.51f, nz - 0.05f), new(nx + 8, 0.54f, nz + 0.05f), new(30, 90, 190));
            // Posts stand at z ±4.6, just outside the net quad, which spans z ±4.5 between heights
            // 2.1 and 2.95 in the plane x = nx.
            foreach (float pz in new[] { -4.6f, 4.6f }) Props.Beam(m, new(nx, 0.2f, pz), new(nx, 3.1f, pz), .12f, RioYellow);
            m.Quad(new(nx, 2.1f, -4.5f), new(nx, 2.1f, 4.5f), new(nx, 2.95f, 4.5f), new(nx, 2.95f, -4.5f), new(30, 30, 35), Vector3.UnitX);
            m.Box(new(nx - .03f, 2.9f, -4.5f), new(nx + .03f, 3, 4.5f), Color.White);
            // Players 0 and 1 stand 3 toward -x and face +π/2. Players 2 and 3 stand 3 toward +x
            // and face the other way. Even indices take z -1.8 and odd ones 1.8, and x gets up to
            // ±0.5 of jitter.
            for (int i = 0; i < 4; i++) RioFigure(m, new(nx + (i < 2 ? -3 : 3) + (float)rng.NextDouble() - .5f, RioSand, i % 2 == 0 ? -1.8f : 1.8f), i < 2 ? MathHelper.PiOver2 : -MathHelper.PiOver2, rng, shorts[rng.Next(shorts.Length)]);
            m.Blob(new(nx + 1.2f, 4.1f, 0.5f), new(0.12f, 0.12f, 0.12f), Color.White, 3);
        }
        var kiosk = new Vector3(24, RioSand, 2);
        m.Box(kiosk + new Vector3(-3, 0, -2.5f), kiosk + new Vector3(3, 3, 2.5f), new(110, 160, 180));
        m.Box(kiosk + new Vector3(-3.6f, 3, -3.1f), kiosk + new Vector3(3.6f, 3.4f, 3.1f), RioWhite);
        m.Box(kiosk + new Vector3(-2.8f, 3.4f, 2.4f), kiosk + new Vector3(2.8f, 4.2f, 2.6f), new(230, 40, 40));
        // Four table sets sit at kiosk x offsets -6, -2, 2 and 6. Their z alternates between 5 and
        // 6.5, and the umbrella colour alternates with it. Each table top spans 0.7 to 0.8, with a
        // stool 0.9 to either side.
        for (int i = 0; i < 4; i++)
        {
            var t = kiosk + new Vector3(-6 + i * 4, 0, 5 + (i % 2) * 1.5f);
            Props.Beam(m, t, t + new Vector3(0, 2.4f, 0), .06f, Color.White);
            m.Cone(t + new Vector3(0, 2.2f, 0), 1.6f, .6f, 8, i % 2 == 0 ? RioYellow : new(30, 130, 80));
            m.Box(t + new Vector3(-0.5f, 0.7f, -0.5f), t + new Vector3(0.5f, 0.8f, 0.5f), Color.White);
            foreach (float off in new[] { -0.9f, 0.9f }) m.Box(t + new Vector3(off - .25f, 0, -.25f), t + new Vector3(off + .25f, .45f, .25f), Color.White);
        }
        var stall = new Vector3(-30, RioSand, 4);
        m.Box(stall + new Vector3(-1.2f, 0.4f, -0.6f), stall + new Vector3(1.2f, 1.1f, 0.6f), new(40, 120, 70));
        // Ten blobs make two rows of five. i % 5 picks a column 0.45 apart, and i / 5 raises the
        // second row and moves it back by 0.3.
        for (int i = 0; i < 10; i++) m.Blob(stall + new Vector3(-0.9f + (i % 5) * 0.45f, 1.3f + (i / 5) * 0.3f, -0.2f + (i / 5) * 0.3f), new(0.2f, 0.2f, 0.2f), new(110, 170, 60), i);
        Props.Beam(m, stall + new Vector3(0, 1.1f, 0), stall + new Vector3(0, 2.6f, 0), .06f, Color.White);
        m.Cone(stall + new Vector3(0, 2.4f, 0), 1.4f, 0.5f, 8, new(230, 70, 50));
        for (int i = 0; i < 8; i++)
        {
            // Loungers step 7.5 in x from -34 plus up to 2 of shift, and sit between z -6.5 and
            // -8, behind the courts.
            var lounger = new Vector3(-34 + i * 7.5f + (float)rng.NextDouble() * 2, RioSand, -6.5f - (float)rng.NextDouble() * 1.5f);
            // The lower four corners run from y 0.2 at z -0.6 to 0.3 at z 0.5. The upper four lift
            // the -z end to 0.9 as a backrest, while the +z end stays at 0.35.
            m.Block(new[] { lounger + new Vector3(-.3f, .2f, -.6f), lounger + new Vector3(.3f, .2f, -.6f), lounger + new Vector3(.3f, .3f, .5f), lounger + new Vector3(-.3f, .3f, .5f), lounger + new Vector3(-.3f, .9f, -.75f), lounger + new Vector3(.3f, .9f, -.75f), lounger + new Vector3(.3f, .35f, .5f), lounger + new Vector3(-.3f, .35f, .5f) }, shorts[i % shorts.Length]);
            Props.Append(m, Props.Umbrella, Matrix.CreateTranslation(lounger + new Vector3(1, -0.2f, 0)));
        }
        for (int i = 0; i < 5; i++) RioFigure(m, new Vector3(-26 + i * 9, RioSand, -2 + (float)rng.NextDouble() * 6), (float)rng.NextDouble() * 6.3f, rng, shorts[rng.Next(shorts.Length)]);
    });
    /// <summary>
    /// The main block is 96 wide, 30 deep and 27 high. A wing between x ±14 projects 3 further in z
    /// and rises to 30. The roof Block narrows from the eave at 28 to a ridge rectangle at 32.
    /// </summary>
    private static List<V> RioPalace => _rioPalace ??= Make(m =>
    {
        Color marble = RioWhite, cornice = new(225, 220, 208), shade = new(60, 70, 80);
        m.Box(new(-48, 0, -6), new(48, 27, 24), marble);
        m.Box(new(-14, 0, 24), new(14, 30, 27), marble);
        m.Box(new(-48.6f, 27, -6.6f), new(48.6f, 28, 24.6f), cornice);
        m.Box(new(-15, 30, 23), new(15, 31, 27.6f), cornice);
        m.Block(new[] { new Vector3(-46, 28, -4), new Vector3(46, 28, -4), new(46, 28, 22), new(-46, 28, 22), new(-42, 32, 0), new(42, 32, 0), new(42, 32, 18), new(-42, 32, 18) }, new(150, 120, 100)); // roof
        for (int row = 1; row < 8; row++)
        {
            // Rows 1 to 7 put the sills at 4.3, 7.6 and so on up to 24.1, and each window is 2
            // tall.
            float y = row * 3.3f + 1;
            // Columns run from -45.5 in steps of 4 up to 42.5, 23 in all. Inside |x| < 13 they sit
            // on the wing face at z 27.05, and elsewhere on the main face at 24.05, both just
            // proud of the wall.
            for (float x = -45.5f; x < 46; x += 4)
            {
                float z = System.MathF.Abs(x) < 13 ? 27.05f : 24.05f;
                // Skips any column whose |x| lies within 1.6 of 14, where the wing meets the main
                // face; in this grid that drops x -13.5 and 14.5.
                if (System.MathF.Abs(System.MathF.Abs(x) - 14) < 1.6f) continue;
                m.Quad(new(x - .8f, y, z), new(x + .8f, y, z), new(x + .8f, y + 2, z), new(x - .8f, y + 2, z), shade, Vector3.UnitZ);
                // Odd rows (1, 3, 5, 7) get a ledge box that sticks out 0.7 from the wall.
                if (row % 2 == 1) m.Box(new(x - 1.2f, y - .2f, z), new(x + 1.2f, y + .5f, z + .7f), cornice);
            }
        }
        // Seven arch openings, each 2.6 wide, sit at x -12 to 12 in steps of 4 on the wing face.
        for (float ox = -12; ox < 13; ox += 4) CityParts.ArchOpening(m, ox - 1.3f, ox + 1.3f, .3f, 2.6f, 27.05f, shade, false);
        m.Box(new(-13, 3.6f, 27), new(13, 4, 30), marble);
        m.Box(new(-12, 23.8f, 27), new(12, 26.4f, 27.2f), marble);
        DubaiText(m, "COPACABANA PALACE", new Vector3(0, 25.1f, 27.2f), 0.22f, new(40, 40, 45));
        foreach (int sx in new[] { -1, 1 })
        {
            // End-wall windows sit on x = ±48.05, with the normal along sx so each faces outward.
            for (int row = 1; row < 8; row++) for (float z = -4; z < 23; z += 4)
                m.Quad(new(sx * 48.05f, row * 3.3f + 1, z), new(sx * 48.05f, row * 3.3f + 1, z + 1.6f), new(sx * 48.05f, row * 3.3f + 3, z + 1.6f), new(sx * 48.05f, row * 3.3f + 3, z), shade, new(sx, 0, 0));
        }
        var rng = new System.Random(6);
        foreach (float x in new[] { -24f, -20, 20, 24 }) CityParts.FlagPole(m, new(x, 0.3f, 28), 0, FlagKind.Brazil);
        foreach (float x in new[] { -40f, -32, 32, 40 }) CityParts.Tree(m, new(x, 0.3f, 27), CityTree.Palm, 1.3f, rng, Color.Green);
    });
    /// <summary>
    /// Draws the hull in its own builder with the bow toward +x, the keel at y -0.8 and the gunwale
    /// at 0.9. It then appends the hull through world, so scale, yaw and position come only from
    /// the matrix. half is half the length and w the half-beam: length 8 gives half 4 and w 1.28.
    /// </summary>
    private static void RioBoat(MeshBuilder m, Matrix world, float length, Color paint, Color stripe, bool cabin)
    {
        var boat = new MeshBuilder(); float half = length / 2, w = length * .16f;
        boat.Block(new[] { new Vector3(-half * .85f, -0.8f, -w * .5f), new Vector3(half * .7f, -0.8f, -w * .2f), new(half * .7f, -0.8f, w * .2f), new(-half * .85f, -0.8f, w * .5f), new(-half, 0.9f, -w), new(half * .55f, 0.9f, -w), new(half * .55f, 0.9f, w), new(-half, 0.9f, w) }, paint, new(170, 130, 90));
        // The bow block starts at the hull's front face (0.7 of half at the keel, 0.55 at the top)
        // and tapers to a stem 0.1 wide at half, rising to 1.2 to 1.3.
        boat.Block(new[] { new Vector3(half * .7f, -0.8f, -w * .2f), new(half, 1.2f, -.05f), new(half, 1.2f, .05f), new(half * .7f, -0.8f, w * .2f), new(half * .55f, 0.9f, -w), new(half * 1.05f, 1.3f, -.05f), new(half * 1.05f, 1.3f, .05f), new(half * .55f, 0.9f, w) }, paint);
        // The stripe is 0.03 wider than w on each side, so it stands outside the hull at its
        // widest point.
        boat.Box(new(-half, 0.55f, -w - 0.03f), new(half * .6f, 0.8f, w + 0.03f), stripe);
        if (cabin)
        {
            boat.Box(new(-half * .6f, 0.9f, -w * .7f), new(-half * .05f, 2.4f, w * .7f), Color.White);
            boat.Box(new(-half * .65f, 2.4f, -w * .8f), new(0, 2.6f, w * .8f), stripe);
            Props.Beam(boat, new(half * .2f, 0.9f, 0), new(half * .2f, 4.5f, 0), .12f, new(120, 90, 60));
        }
        Props.Append(m, boat.Vertices, world);
    }
    private static List<V> RioBayBoats => _rioBayBoats ??= Make(m =>
    {
        // The hull is scaled by 1.8, so it is 25.2 long and reaches x ±12.6. The masts and sails
        // below are drawn directly into m and are not scaled.
        RioBoat(m, Matrix.CreateScale(1.8f), 14, RioWhite, new(30, 110, 170), true);
        foreach (var (lx, top) in new[] { (-4f, 17f), (6f, 20f) })
        {
            Props.Beam(m, new(lx, 1.6f, 0), new(lx, top, 0), .25f, new(130, 95, 60));
            // The mainsail lies in the plane z 0.3. It runs from lx - 7 to just short of the mast,
            // and its top corners sit at top - 1 and top - 3.
            m.Quad(new(lx - 7, 3.5f, .3f), new(lx - .3f, 3.5f, .3f), new(lx - .3f, top - 1, .3f), new(lx - 5, top - 3, .3f), new(248, 244, 232), Vector3.UnitZ);
        }
        // The jib runs from the mast at x 6 forward to x 14.
        m.Triangle(new(6.5f, 19, .3f), new(14, 2.5f, .3f), new(6.5f, 3, .3f), new(248, 244, 232), Vector3.UnitZ);
        // With XNA's row-vector matrices this product applies scale first, then yaw, then
        // translation, so the prop is sized and turned about its own origin before it moves to
        // (40, 0, -30).
        Props.Append(m, Props.Boat, Matrix.CreateScale(2.2f) * Matrix.CreateRotationY(1.2f) * Matrix.CreateTranslation(40, 0, -30));
        RioBoat(m, Matrix.CreateRotationY(-0.7f) * Matrix.CreateTranslation(-36, 0, -18), 9, new(220, 60, 50), RioYellow, true);
    });
    private static List<V> RioFishingBoats => _rioFishingBoats ??= Make(m =>
    {
        var paint = new[] { new Color(30, 120, 190), new(220, 60, 50), new(40, 150, 80), RioYellow, RioWhite };
        var stripe = new[] { RioYellow, RioWhite, RioYellow, new Color(30, 90, 170), new Color(220, 60, 50) };
        // Each tuple gives position, yaw, a colour index into paint and stripe, and whether the
        // boat floats. The first four rise to y 1.3 and the last three rest at 0. Boats with an
        // even index get a cabin.
        foreach (var (x, z, yaw, c, onWater) in new[] {
            (-20f, 10f, 1.4f, 0, true), (-10f, 9f, 1.7f, 1, true), (2f, 11f, 1.5f, 2, true), (14f, 9.5f, 1.3f, 3, true),
            (-14f, -14f, .4f, 4, false), (8f, -20f, -.3f, 0, false), (24f, -10f, .9f, 2, false) })
            RioBoat(m, Matrix.CreateRotationY(yaw) * Matrix.CreateTranslation(x, onWater ? 1.3f : 0, z), 8, paint[c], stripe[c], c % 2 == 0);
        // Posts stand at x -26, -20 and -14, and the panel below spans the first to the last of
        // them.
        for (float x = -26; x < -8; x += 6) Props.Beam(m, new(x, 0.2f, 16), new(x, 2.9f, 16), .12f, new(120, 90, 60));
        m.Quad(new(-26, 1.1f, 16.05f), new(-14, 1.1f, 16.05f), new(-14, 2.7f, 16.05f), new(-26, 2.7f, 16.05f), new(60, 110, 120), Vector3.UnitZ);
        m.Box(new(18, 0.2f, 14), new(24, 3.5f, 18), new(90, 150, 200));
        m.Box(new(17.5f, 3.5f, 13.5f), new(24.5f, 3.8f, 18.5f), RioWhite);
    });
    private static List<V> RioMuseum => _rioMuseum ??= Make(m =>
    {
        Color concrete = new(242, 242, 238), slab = new(90, 120, 135), pool = new(70, 150, 175);
        // The base platform covers 230 by 76 and its top is at RioPromenade.
        m.Box(new(-115, -10, -40), new(115, RioPromenade, 36), new(205, 205, 200));
        foreach (float z in new[] { -24f, 24 }) m.Box(new(-90, 1.4f, z - 6), new(90, 1.85f, z + 6), pool); // reflecting pools
        m.Box(new(-75, RioPromenade, -14), new(75, 10.8f, 14), slab);
        m.Box(new(-76, 10.8f, -15), new(76, 11.8f, 15), concrete);
        // Fifteen beams, each 2.2 wide, follow ArchSpan from x -105 to 105, each joining the curve
        // at two points 15 apart.
        for (float x = -105; x < 104; x += 15) Props.Beam(m, ArchSpan(x), ArchSpan(x + 15), 2.2f, concrete);
        // The 33 x positions from -96 to 96 each get one fin on either side in z, giving 66 fins.
        for (float x = -96; x <= 96; x += 6)
        {
            // At x = ±96, t = 0.96. The tip then rises about 17.7 above ArchSpan and reaches z 13.3,
            // against 3 and 20 at x = 0.
            float t = System.MathF.Abs(x) / 100f; // 0 in the middle, rising towards the ends
            foreach (int sz in new[] { -1, 1 })
            {
                var root = ArchSpan(x) + new Vector3(0, -.5f, sz * 1.2f);
                // The tip is pushed 4 further out in x; at x = 0 Sign gives 0, so the centre pair
                // is not pushed.
                var tip = new Vector3(x + System.MathF.Sign(x) * 4, ArchSpan(x).Y + 3 + 16 * t * t, sz * (20 - 7 * t));
                // left is the half-width: 1.6 at the root and 0.96 at the tip after the 0.6 scale.
                // The fin is 0.3 thick at the root and 0.25 at the tip.
                var left = new Vector3(1.6f, 0, 0);
                m.Block(new[] { root - left, root + left, root + left + new Vector3(0, -.3f, 0), root - left + new Vector3(0, -.3f, 0), tip - left * .6f, tip + left * .6f, tip + left * .6f + new Vector3(0, -.25f, 0), tip - left * .6f + new Vector3(0, -.25f, 0) }, concrete);
            }
        }
        // Each end tie joins the slab's end face at x ±76 (z ±12, y 10.8 to 11.8) to a patch 1
        // wide and 1.5 tall on the span at x ±105.
        foreach (int sx in new[] { -1, 1 }) m.Block(new[] { new Vector3(76 * sx, 10.8f, -12), new Vector3(76 * sx, 10.8f, 12), new(76 * sx, 11.8f, 12), new(76 * sx, 11.8f, -12), ArchSpan(105 * sx) + new Vector3(0, -1, -.5f), ArchSpan(105 * sx) + new Vector3(0, -1, .5f), ArchSpan(105 * sx) + new Vector3(0, .5f, .5f), ArchSpan(105 * sx) + new Vector3(0, .5f, -.5f) }, concrete);
        var rng = new System.Random(19);
        // Twelve figures are spaced 17 apart with up to 6 of jitter, at z 22 to 34, each with a
        // random heading.
        for (int i = 0; i < 12; i++) RioFigure(m, new Vector3(-100 + i * 17 + (float)rng.NextDouble() * 6, RioPromenade, 22 + (float)rng.NextDouble() * 12), (float)rng.NextDouble() * 6.3f, rng);
    });
}

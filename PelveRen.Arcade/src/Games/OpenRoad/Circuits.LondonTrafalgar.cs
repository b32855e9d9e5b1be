/*
 * Builds four London scenery meshes and one reusable figure helper for the circuit. Each scene is
 * a static property that passes a drawing lambda to Make and caches the resulting vertex list in a
 * backing field through ??=, so a scene is built on first access and reused afterwards. The
 * lambdas only emit primitives into the builder they receive, using the shared Props and CityParts
 * helpers and the shared stone colours. LondonTrooper draws into whatever builder and position the
 * caller supplies and keeps no state of its own.
 */
using Microsoft.Xna.Framework;
using PelveRen.Arcade.Games.SkyRings;

namespace PelveRen.Arcade.Games.OpenRoad;

public static partial class Circuits
{
    /// <summary>
    /// The list is built on the first read, and later reads return the cached field without calling
    /// Make again.
    /// </summary>
    private static List<VertexPositionColorNormal> StPauls => _stPauls ??= Make(m =>
    {
        var lead = new Color(120, 125, 128);
        var gold = new Color(220, 180, 80);
        // Three boxes form the main body: a long block running back along Z, a cross block, and a
        // front block whose face sits at z = 0 for the portico.
        m.Box(new Vector3(-22, 0, -120), new Vector3(22, 30, -8), Portland);
        m.Box(new Vector3(-50, 0, -75), new Vector3(50, 28, -50), Portland);
        m.Box(new Vector3(-30, 0, -10), new Vector3(30, 33, 0), Portland);
        // The lower and upper colonnades share the portico entablatures drawn at y 14–16 and
        // 28–29.5, so their heights and x ranges match those boxes.
        CityParts.Columns(m, -14, 14, 2.5f, 0, 14, 8, 0.8f, Portland);
        m.Box(new Vector3(-15, 14, 0), new Vector3(15, 16, 3.3f), Portland);
        CityParts.Columns(m, -12, 12, 2.5f, 16, 12, 6, 0.7f, Portland);
        m.Box(new Vector3(-15, 28, 0), new Vector3(15, 29.5f, 3.3f), Portland);
        Pediment(m, -15, 15, 29.5f, 6, -1f, 3.3f, Portland);
        // The two towers are mirrored at x = ±24, and every part inside the loop is offset from
        // bx, so both towers stay symmetric.
        foreach (float bx in new[] { -24f, 24f })
        {
            m.Box(new Vector3(bx - 6, 33, -9), new Vector3(bx + 6, 40, -1), Portland);
            Props.Cylinder(m, new Vector3(bx, 40, -5), 4.2f, 12, Portland, 12, 3.4f);
            CityParts.Dome(m, new Vector3(bx, 52, -5), 3.4f, 4, lead, 10, 3);
            Props.Cylinder(m, new Vector3(bx, 56, -5), 1.4f, 5, Portland, 8, 0.6f);
            m.Blob(new Vector3(bx, 62, -5), new Vector3(0.7f, 1, 0.7f), gold, 2);
        }
        // dc is the dome centre; every later dome part is offset from it, so moving dc moves the
        // whole dome group.
        var dc = new Vector3(0, 30, -62);
        Props.Cylinder(m, dc, 19, 14, Portland, 20);
        // There are 20 columns at 18° steps, placed at radius 19.8, just outside the radius-19
        // drum, so they stand proud of its wall.
        for (int k = 0; k < 20; k++)
        {
            float ang = k * MathHelper.TwoPi / 20;
            Props.Cylinder(m, dc + new Vector3(MathF.Cos(ang) * 19.8f, 0, MathF.Sin(ang) * 19.8f), 0.7f, 14,
                Color.Lerp(Portland, Color.White, 0.2f), 6);
        }
        Props.Cylinder(m, dc + new Vector3(0, 14, 0), 17, 7, Portland, 20);
        CityParts.Dome(m, dc + new Vector3(0, 21, 0), 17.5f, 22, lead, 20, 6);
        Props.Cylinder(m, dc + new Vector3(0, 42, 0), 3.2f, 9, Portland, 10, 2.6f);
        CityParts.Dome(m, dc + new Vector3(0, 51, 0), 2.8f, 3, lead, 8, 3);
        // The gold orb and the two beams above it form a vertical bar from y 55 to 61 crossed by a
        // 3.2-wide bar at y 59, all relative to dc.
        m.Blob(dc + new Vector3(0, 55, 0), new Vector3(1.2f, 1.2f, 1.2f), gold, 4);
        Props.Beam(m, dc + new Vector3(0, 55, 0), dc + new Vector3(0, 61, 0), 0.4f, gold);
        Props.Beam(m, dc + new Vector3(-1.6f, 59, 0), dc + new Vector3(1.6f, 59, 0), 0.4f, gold);
    });
    private static List<VertexPositionColorNormal> AlbertHall => _albert ??= Make(m =>
    {
        var brick = new Color(165, 78, 58);
        var cream = new Color(215, 180, 130);
        var c = new Vector3(0, 0, -40);
        // Scale is applied before translation, so the round hall drawn at the origin becomes an
        // ellipse: radius 38 turns into about 43.7 along X and 35 along Z, centred at z = -40.
        var xf = Matrix.CreateScale(1.15f, 1, 0.92f) * Matrix.CreateTranslation(c);
        // The hall is drawn into a separate builder so that xf applies only to it and not to the
        // entrance boxes added to m afterwards.
        var tmp = new MeshBuilder();
        Props.Cylinder(tmp, Vector3.Zero, 38, 26, brick, 28);
        Props.Cylinder(tmp, new Vector3(0, 19, 0), 38.3f, 2.4f, cream, 28);
        Props.Cylinder(tmp, new Vector3(0, 26, 0), 37.5f, 1.2f, cream, 28);
        CityParts.Dome(tmp, new Vector3(0, 27, 0), 35, 13, new Color(150, 162, 172), 28, 5);
        Props.Cylinder(tmp, new Vector3(0, 39.5f, 0), 6, 2.5f, new Color(140, 150, 160), 12);
        // Each of the 28 window quads lies on the outward direction o at radius 38.1, just outside
        // the radius-38 wall. (-o.Z, 0, o.X) is the tangent, and ±1.4 along it gives 2.8-wide
        // panes spanning y 9–16.
        for (int k = 0; k < 28; k++)
        {
            float ang = k * MathHelper.TwoPi / 28;
            var o = new Vector3(MathF.Cos(ang), 0, MathF.Sin(ang));
            tmp.Quad(o * 38.1f + new Vector3(0, 9, 0) + new Vector3(-o.Z, 0, o.X) * 1.4f, o * 38.1f + new Vector3(0, 9, 0) - new Vector3(-o.Z, 0, o.X) * 1.4f,
                o * 38.1f + new Vector3(0, 16, 0) - new Vector3(-o.Z, 0, o.X) * 1.4f, o * 38.1f + new Vector3(0, 16, 0) + new Vector3(-o.Z, 0, o.X) * 1.4f,
                new Color(60, 50, 50), o);
        }
        // This merges the transformed hall into m. The entrance block that follows is added
        // directly in world space, in front of the hall, with no scaling.
        Props.Append(m, tmp.Vertices, xf);
        m.Box(new Vector3(-12, 0, -2), new Vector3(12, 20, 3), brick);
        m.Box(new Vector3(-12.5f, 20, -2.5f), new Vector3(12.5f, 21, 3.5f), cream);
    });
    /// <summary>
    /// at is the ground point under the legs. The head and neck lie toward +Z and the tail beam
    /// toward -Z, so the figure faces +Z unless the caller rotates it.
    /// </summary>
    private static void LondonTrooper(MeshBuilder m, Vector3 at)
    {
        var black = new Color(28, 24, 24);
        var whiteMetal = new Color(215, 218, 224);
        // Four legs at (±0.25, ±0.7) rise from y 0 to 1.25 and hold up the body blob centred at y
        // 1.55.
        foreach (var (x, z) in new[] { (-0.25f, -.7f), (.25f, -.7f), (-.25f, .7f), (.25f, .7f) })
            Props.Beam(m, at + new Vector3(x, 0, z), at + new Vector3(x, 1.25f, z), 0.16f, black);
        m.Blob(at + new Vector3(0, 1.55f, 0), new Vector3(.45f, .5f, 1.05f), black, 1);
        Props.Beam(m, at + new Vector3(0, 1.8f, .8f), at + new Vector3(0, 2.45f, 1.2f), .36f, black);
        m.Blob(at + new Vector3(0, 2.45f, 1.45f), new Vector3(.15f, .18f, .36f), black, 2);
        Props.Beam(m, at + new Vector3(0, 1.8f, -1), at + new Vector3(0, .9f, -1.3f), 0.16f, black);
        m.Box(at + new Vector3(-.48f, 1.45f, -.4f), at + new Vector3(.48f, 1.8f, .35f), new Color(240, 238, 232));
        foreach (var x in new[] { -.33f, .33f })
        {
            Props.Beam(m, at + new Vector3(x, 2.05f, 0), at + new Vector3(x * 1.1f, 1.55f, .15f), .17f, new Color(240, 240, 238));
            Props.Beam(m, at + new Vector3(x * 1.1f, 1.6f, .15f), at + new Vector3(x * 1.1f, 1, .1f), .16f, new Color(20, 20, 22));
        }
        // The rider is built upward from the saddle at y 2: torso, then a band, head, hat and a
        // thin upright beam on the right side.
        m.Box(at + new Vector3(-.22f, 2, -.13f), at + new Vector3(.22f, 2.72f, .13f), new Color(190, 28, 34));
        m.Box(at + new Vector3(-.24f, 2.25f, -.15f), at + new Vector3(.24f, 2.66f, .15f), whiteMetal);
        m.Blob(at + new Vector3(0, 2.86f, 0), new Vector3(.11f, .13f, .11f), new Color(230, 190, 160), 3);
        Props.Cylinder(m, at + new Vector3(0, 2.9f, 0), .14f, .18f, whiteMetal, 8, 0.1f);
        m.Blob(at + new Vector3(0, 3.06f, -.08f), new Vector3(.1f, .14f, .18f), new Color(250, 250, 250), 4);
        Props.Beam(m, at + new Vector3(.28f, 2.35f, .18f), at + new Vector3(.3f, 3.25f, .24f), .06f, whiteMetal);
    }

    private static List<VertexPositionColorNormal> LondonAdmiraltyArch => _londonAdmiralty ??= Make(m =>
    {
        var lead = new Color(60, 66, 74);
        // Everything inside the loop is mirrored by dx. The ternaries pick the lower and upper x
        // bounds so each box has min below max on both sides.
        foreach (var dx in new float[] { -1, 1 })
        {
            // Pier (7.5–10.5), wing (15–42) and the lintel over the side opening (10.5–15, from y
            // 9.5) leave a gap between pier and wing for the small arch.
            m.Box(new Vector3(dx > 0 ? 7.5f : -10.5f, -3, -6), new Vector3(dx > 0 ? 10.5f : -7.5f, 19, 6), Portland);
            m.Box(new Vector3(dx > 0 ? 15 : -42, -3, -6), new Vector3(dx > 0 ? 42 : -15, 19, 6), Portland);
            m.Box(new Vector3(dx > 0 ? 10.5f : -15, 9.5f, -6), new Vector3(dx > 0 ? 15 : -10.5f, 19, 6), Portland);
            // Six slices of a half circle with radius 2.25 centred at x = dx·12.75, y = 7.25
            // exactly span the 10.5–15 gap. For dx = 1, k = 0 starts at 12.75 − 2.25 = 10.5 and k
            // = 5 ends at 12.75 + 2.25 = 15. Each block fills from the curve up to y 9.5, the
            // bottom of the lintel.
            for (int k = 0; k < 6; k++)
            {
                float a0 = k * MathHelper.Pi / 6, a1 = (k + 1) * MathHelper.Pi / 6;
                float x0 = dx * 12.75f - MathF.Cos(a0) * 2.25f, x1 = dx * 12.75f - MathF.Cos(a1) * 2.25f;
                m.Block(new[]
                {
                    new Vector3(x0, 7.25f + MathF.Sin(a0) * 2.25f, -6), new Vector3(x1, 7.25f + MathF.Sin(a1) * 2.25f, -6),
                    new Vector3(x1, 7.25f + MathF.Sin(a1) * 2.25f, 6), new Vector3(x0, 7.25f + MathF.Sin(a0) * 2.25f, 6),
                    new Vector3(x0, 9.5f, -6), new Vector3(x1, 9.5f, -6), new Vector3(x1, 9.5f, 6), new Vector3(x0, 9.5f, 6)
                }, Portland);
            }
            foreach (var z in new float[] { -6, 6 })
            {
                var dir = new Vector3(0, 0, MathF.Sign(z));
                ParisWindows(m, new Vector3(dx > 0 ? 17 : -41, 0, z), Vector3.UnitX, 24, 3, 17.5f, 3, 4.8f, 1.4f, 2.8f, dir, lead);
                // Pillars sit 0.7 outward from each facade, on the side given by the sign of z, so
                // they stand in front of the wall plane.
                foreach (var wx in new float[] { 9, 16.5f, 28, 40.5f })
                    Props.Cylinder(m, new Vector3(dx * wx, 2, z + MathF.Sign(z) * .7f), .6f, 15, Portland, 8);
                m.Box(new Vector3(dx > 0 ? 17 : -41, 0, z - 0.3f), new Vector3(dx > 0 ? 41 : -17, 2, z + 0.3f),
                    Color.Lerp(Portland, Color.Black, 0.08f));
            }
        }
        // The central arch works the same way with radius 7.5 centred at y 9. It spans x −7.5 to
        // 7.5, meeting the inner pier faces, rises to 16.5 at the crown, and is filled up to y 19.
        for (int k = 0; k < 10; k++)
        {
            float a0 = k * MathHelper.Pi / 10, a1 = (k + 1) * MathHelper.Pi / 10;
            float r = 7.5f;
            float x0 = -MathF.Cos(a0) * r, x1 = -MathF.Cos(a1) * r;
            float y0 = 9f + MathF.Sin(a0) * r, y1 = 9f + MathF.Sin(a1) * r;
            m.Block(new[]
            {
                new Vector3(x0, y0, -6), new Vector3(x1, y1, -6), new Vector3(x1, y1, 6), new Vector3(x0, y0, 6),
                new Vector3(x0, 19, -6), new Vector3(x1, 19, -6), new Vector3(x1, 19, 6), new Vector3(x0, 19, 6)
            }, Portland);
        }
        m.Box(new Vector3(-43, 19, -6.8f), new Vector3(43, 20.2f, 6.8f), Color.Lerp(Portland, Color.Black, 0.06f));
        m.Box(new Vector3(-42, 20.2f, -6), new Vector3(42, 24, 6), Portland);
        // Panels 1.1 wide on a 1.6 pitch leave 0.5 gaps. They lie at z ±6.05, just in front of the
        // ±6 faces of the attic box below, with normals pointing outward.
        foreach (var z in new float[] { -6.05f, 6.05f })
            for (float x = -16; x < 16; x += 1.6f)
                m.Quad(new Vector3(x, 21.4f, z), new Vector3(x + 1.1f, 21.4f, z), new Vector3(x + 1.1f, 22.6f, z), new Vector3(x, 22.6f, z), lead, new Vector3(0, 0, MathF.Sign(z)));
        foreach (var dx in new float[] { -1, 1 })
            CityParts.Roof(m, dx > 0 ? 20 : -42, dx > 0 ? 42 : -20, -6, 6, 24, 4, 0.2f, LondonLead);
    });

    private static List<VertexPositionColorNormal> LondonTrafalgar => _londonTrafalgar ??= Make(m =>
    {
        var limestone = new Color(168, 168, 170);
        var paleStone = new Color(212, 208, 198);
        var bronze = new Color(36, 38, 40);
        var pool = new Color(70, 120, 150);
        // The paving slab tops out at y 0.12, slightly above ground level, so it shows over a road
        // surface at y 0.
        m.Box(new Vector3(-44, -2, -34), new Vector3(44, 0.12f, 24), new Color(190, 186, 176));
        m.Box(new Vector3(-6.5f, 0, -6.5f), new Vector3(6.5f, 1.2f, 6.5f), limestone);
        m.Box(new Vector3(-5, 1.2f, -5), new Vector3(5, 10, 5), limestone);
        // s turns each face normal into its in-plane horizontal axis (UnitZ gives UnitX, UnitX
        // gives UnitZ). Each relief panel is 7.2 wide at distance 5.03, just outside the ±5
        // pedestal faces.
        foreach (var d in new[] { Vector3.UnitZ, -Vector3.UnitZ, Vector3.UnitX, -Vector3.UnitX })
        {
            var s = new Vector3(d.Z, 0, d.X);
            var c = d * 5.03f;
            m.Quad(c - s * 3.6f + new Vector3(0, 3.5f, 0), c + s * 3.6f + new Vector3(0, 3.5f, 0),
                c + s * 3.6f + new Vector3(0, 8, 0), c - s * 3.6f + new Vector3(0, 8, 0), LondonBronze, d);
        }
        m.Box(new Vector3(-5.5f, 10, -5.5f), new Vector3(5.5f, 11, 5.5f), limestone);
        Props.Cylinder(m, new Vector3(0, 11, 0), 2.6f, 2.5f, paleStone, 12, 2.1f);
        // The shaft runs from y 13.5 to 43.5, and the next cylinder starts exactly at its top.
        Props.Cylinder(m, new Vector3(0, 13.5f, 0), 2, 30, paleStone, 12, 1.7f);
        Props.Cylinder(m, new Vector3(0, 43.5f, 0), 1.7f, 2.6f, LondonBronze, 12, 2.5f);
        m.Box(new Vector3(-2.8f, 46.1f, -2.8f), new Vector3(2.8f, 47f, 2.8f), LondonBronze);
        Props.Cylinder(m, new Vector3(0, 47, 0), 1, 1.2f, paleStone, 8);
        m.Blob(new Vector3(0, 50, 0), new Vector3(.7f, 1.9f, .7f), new Color(120, 118, 112), 2);
        m.Blob(new Vector3(0, 52.3f, 0), new Vector3(.32f, .4f, .32f), new Color(120, 118, 112), 3);
        m.Box(new Vector3(-.6f, 52.6f, -.2f), new Vector3(.6f, 53, .2f), new Color(120, 118, 112));
        // The four statue groups sit at (±9.5, ±6). d points away from the column along X, so
        // heads and front blocks are pushed outward on each side.
        foreach (var side in new float[] { -1, 1 })
        foreach (var z in new float[] { -1, 1 })
        {
            var c = new Vector3(side * 9.5f, 0, z * 6);
            m.Box(c + new Vector3(-3.6f, 0, -1.8f), c + new Vector3(3.6f, 3, 1.8f), limestone);
            var d = new Vector3(side, 0, 0);
            m.Blob(c + new Vector3(0, 4, 0), new Vector3(2.2f, .9f, .9f), bronze, 5);
            m.Blob(c + d * 1.8f + new Vector3(0, 4.8f, 0), new Vector3(.8f, 1.1f, 1), bronze, 6);
            m.Blob(c + d * 2.6f + new Vector3(0, 4.7f, 0), new Vector3(.6f, .5f, .5f), bronze, 7);
            foreach (var zz in new float[] { -.45f, .45f })
                m.Box(c + d * 2.2f + new Vector3(-0.8f, 3f, zz - .2f) + d * .8f, c + d * 2.2f + new Vector3(.8f, 3.4f, zz + .2f) + d * .8f, bronze);
        }
        foreach (var wx in new float[] { -26, 26 })
        {
            var c = new Vector3(wx, 0, -14);
            Props.Cylinder(m, c, 10, 0.9f, limestone, 16);
            Props.Cylinder(m, c + new Vector3(0, 0.9f, 0), 9.3f, 0.05f, pool, 16);
            Props.Cylinder(m, c, 1.2f, 2.6f, limestone, 8, 0.8f);
            Props.Cylinder(m, c + new Vector3(0, 2.6f, 0), .8f, .8f, limestone, 12, 3.6f);
            Props.Cylinder(m, c + new Vector3(0, 3.35f, 0), 3.4f, 0.05f, pool, 12);
            Props.Beam(m, c + new Vector3(0, 3.4f, 0), c + new Vector3(0, 12, 0), .6f, new Color(228, 240, 248));
            // Eight spray beams run from a ring of radius 6.5 inward and upward to radius 4.5 at
            // height 4.5. Only even k get a bronze figure, which gives four figures per fountain.
            for (int k = 0; k < 8; k++)
            {
                float a = k * MathHelper.TwoPi / 8;
                var lp = c + new Vector3(MathF.Cos(a) * 6.5f, 1, MathF.Sin(a) * 6.5f);
                if (k % 2 == 0) m.Blob(lp + new Vector3(0, .6f, 0), new Vector3(.5f, .9f, .5f), LondonBronze, k);
                Props.Beam(m, lp + new Vector3(0, .5f, 0), c + new Vector3(MathF.Cos(a) * 4.5f, 4.5f, MathF.Sin(a) * 4.5f), 0.22f, new Color(222, 236, 246));
            }
        }
        var sand = new Color(222, 214, 192);
        m.Box(new Vector3(-58, -3, -62), new Vector3(58, 15, -40), sand);
        m.Box(new Vector3(-58.5f, 15, -62.5f), new Vector3(58.5f, 16.2f, -39.5f), sand);
        // x steps by whole numbers from −56, so it reaches exactly 49 and stops. That gives 16
        // pilasters centred at −52.5 through 52.5, standing 0.6 in front of the facade at z = -40.
        for (float x = -56; x < 56; x += 7)
            Props.Cylinder(m, new Vector3(x + 3.5f, 0, -39.4f), .5f, 15, sand, 6);
        // The portico projects forward from the facade, from z = -40 to -30, in front of the main
        // block. The pediment and the central dome behind it share its axis at x = 0.
        m.Box(new Vector3(-13, -3, -40), new Vector3(13, 1.5f, -30), sand);
        CityParts.Columns(m, -11, 11, -31.5f, 1.5f, 13, 8, 0.65f, sand);
        m.Box(new Vector3(-13, 14.5f, -40), new Vector3(13, 16, -30.5f), sand);
        Pediment(m, -13, 13, 16, 4, -40, -30.5f, sand);
        Props.Cylinder(m, new Vector3(0, 16, -48), 5, 4, sand, 12);
        CityParts.Dome(m, new Vector3(0, 20, -48), 5.2f, 5, LondonLead, 12, 4);
        Props.Cylinder(m, new Vector3(0, 25, -48), 1, 2, sand, 6, 0.4f);
        foreach (var x in new float[] { -32, 32 })
        {
            Props.Cylinder(m, new Vector3(x, 16, -50), 2.4f, 2.5f, sand, 8);
            CityParts.Dome(m, new Vector3(x, 18.5f, -50), 2.5f, 2.6f, LondonLead, 8, 3);
        }
    });
}

/*
 * Builds the scenery meshes for several Sydney landmarks as vertex lists. Each static property is
 * built on first read by passing a lambda to Make and is then kept in its backing field through
 * ??=, so later reads reuse the same list. Inside each lambda the geometry is laid down by
 * successive calls on the lambda's argument and on the Props and CityParts helpers, all in one
 * shared model space. Faces meant to sit on a wall are pushed a few hundredths forward along Z so
 * they don't overlap it.
 */
using Microsoft.Xna.Framework;
using PelveRen.Arcade.Games.SkyRings;

namespace PelveRen.Arcade.Games.OpenRoad;

public static partial class Circuits
{
    /// <summary>
    /// Built once on first access. The ??= means later reads return the cached list without calling
    /// Make again.
    /// </summary>
    static List<VertexPositionColorNormal> SydneyDenison => _sydneyDenison ??= Make(m =>
    {
        var brick = new Color(212, 172, 118);
        var aged = Color.Lerp(brick, Color.Black, 0.12f);
        var darkStone = new Color(60, 50, 45);

        // Observatory Hill, its face broken by the coloured pipes of the museum's power system.
        m.Box(new Vector3(-46, -12, -26), new Vector3(46, 3, 18), brick, new Color(150, 145, 130));
        // x runs -44, -41, … 43, giving 30 boxes 1.6 wide with 1.4 gaps, sitting on top of the
        // hill body (y 3) at its front edge (z 18).
        for (float x = -44; x < 45; x += 3)
            m.Box(new Vector3(x, 3, 16.6f), new Vector3(x + 1.6f, 4, 18), brick);

        // The Tyrone Guthrie rotunda with its buttresses and the white cupola.
        var rot = new Vector3(-20, 3, -4);
        Props.Cylinder(m, rot, 9f, 14f, aged, 18, 8.4f);
        // Sits 14 above the base, matching the first cylinder's 14 argument, with a slightly
        // smaller 8.8 radius.
        Props.Cylinder(m, rot + new Vector3(0, 14, 0), 8.8f, 1.6f, brick, 18, -1f);
        // Even slots only: 9 blocks at 40° spacing round the radius-8.2 rim, leaving gaps between
        // them.
        for (int i = 0; i < 18; i += 2)
        {
            float a = i * MathHelper.TwoPi / 18;
            m.Box(rot + new Vector3(MathF.Cos(a) * 8.2f - 0.7f, 15.6f, MathF.Sin(a) * 8.2f - 0.7f),
                  rot + new Vector3(MathF.Cos(a) * 8.2f + 0.7f, 16.8f, MathF.Sin(a) * 8.2f + 0.7f), brick);
        }
        // Two window panels at heights 5 and 10, leaning back from z 8.95 at the sill to 8.7 at
        // the head.
        foreach (float y in new float[] { 5f, 10f })
            m.Quad(rot + new Vector3(-0.5f, y, 8.95f), rot + new Vector3(0.5f, y, 8.95f),
                rot + new Vector3(0.5f, y + 1.8f, 8.7f), rot + new Vector3(-0.5f, y + 1.8f, 8.7f),
                darkStone, Vector3.UnitZ);
        Props.Beam(m, rot + new Vector3(0, 15.6f, 0), rot + new Vector3(0, 27, 0), 0.25f, Color.White);
        CityParts.Flag(m, rot + new Vector3(0, 27, 0), new Vector3(4, 0, 0), new Vector3(0, -2, 0), FlagKind.Australia);

        // The Anthropology wing behind it, with its brick tower.
        m.Box(new Vector3(-8, 3, -18), new Vector3(30, 10, -2), brick);
        CityParts.Roof(m, -8, 30, -18, -2, 10, 4f, 0.6f, new Color(95, 100, 110));
        // x = -5, -1, … 27 gives 9 windows, placed at z -1.95 so they sit just in front of the
        // wing's z -2 face.
        for (float x = -5; x < 29; x += 4)
            m.Quad(new Vector3(x, 5, -1.95f), new Vector3(x + 1.4f, 5, -1.95f),
                new Vector3(x + 1.4f, 7.6f, -1.95f), new Vector3(x, 7.6f, -1.95f), darkStone, Vector3.UnitZ);
        // Three small plinths, each carrying a beam that runs out along +Z from 8.5 to 13.
        foreach (float tx in new float[] { 6f, 16f, 26f })
        {
            m.Box(new Vector3(tx - 1, 3, 8), new Vector3(tx + 1, 4, 10), new Color(110, 90, 70));
            Props.Beam(m, new Vector3(tx, 4.3f, 8.5f), new Vector3(tx, 4.6f, 13), 0.6f, new Color(40, 40, 42));
        }

        // Riverbank edge and the fig trees along it.
        m.Box(new Vector3(36, 1.2f, 18), new Vector3(42, 2, 34), new Color(130, 110, 90));
        // The fixed seed 4 makes the tree come out the same on every build.
        CityParts.Tree(m, new Vector3(36, 3, -14), CityTree.Fig, 1.1f, new Random(4), new Color(60, 110, 60));
    });

    // Luna Park — the Big Dipper face and the Coca-Cola bottle, on the foreshore.
    static List<VertexPositionColorNormal> SydneyLuna => _sydneyLuna ??= Make(m =>
    {
        // The Big Dipper: a concave face, eyebrows and hairline, cheeks, lips, chin, and lit bulbs round
        // the rim.
        var skin = new Color(250, 214, 150);
        var lip = new Color(210, 40, 45);
        var bulb = Color.White;
        var ring = new Color(30, 25, 30);
        Color[] rimLights = { new(250, 200, 40), new(240, 120, 40), new(250, 200, 40), new(220, 60, 120) };
        // Thirteen rim rays fan over π+0.3 rad, from -0.15 to π+0.15, each spanning about 0.2647
        // rad. Example i = 0: a0 = -0.15 and a1 ≈ 0.115. The base lies on an ellipse with radii
        // 7.5 × 8.5 and the tip at the mid-angle on a 13 × 14 ellipse. Colours cycle i % 4, so i =
        // 4 reuses the first.
        for (int i = 0; i < 13; i++)
        {
            float a0 = -0.15f + i * (MathHelper.Pi + 0.3f) / 13, a1 = a0 + (MathHelper.Pi + 0.3f) / 13;
            var c = new Vector3(0, 9, 19.7f);
            m.Triangle(c + new Vector3(MathF.Cos(a0) * 7.5f, MathF.Sin(a0) * 8.5f, 0),
                               c + new Vector3(MathF.Cos(a1) * 7.5f, MathF.Sin(a1) * 8.5f, 0),
                               c + new Vector3(MathF.Cos((a0 + a1) / 2) * 13f, MathF.Sin((a0 + a1) / 2) * 14f, 0),
                               rimLights[i % rimLights.Length], Vector3.UnitZ);
        }
        // Backing slab whose front at z 19.8 sits just behind the face disc at z 20.
        m.Box(new Vector3(-8, 0, 16), new Vector3(8, 15, 19.8f), new Color(220, 190, 140));
        SydneyDisc(m, new Vector3(0, 9, 20), 8.2f, 9f, skin, 20);
        // Mirrored pairs for s = -1 and 1. The discs step forward by 0.05 each (20.05, 20.1,
        // 20.15) so every layer draws over the one before it.
        foreach (int s in new[] { -1, 1 })
        {
            SydneyDisc(m, new Vector3(5 * s, 7.6f, 20.05f), 1.6f, 1.2f, new Color(240, 130, 120), 14); // cheek flush
            SydneyDisc(m, new Vector3(3 * s, 12.2f, 20.05f), 1.7f, 1.3f, bulb, 14);
            SydneyDisc(m, new Vector3(3 * s, 12, 20.1f), 0.8f, 0.8f, new Color(40, 110, 200), 10);
            SydneyDisc(m, new Vector3(3 * s, 12, 20.15f), 0.35f, 0.35f, ring, 8);
            Props.Beam(m, new Vector3(s * 1.6f, 14, 20.1f), new Vector3(s * 4.6f, 14.6f, 20.1f), 0.35f, new Color(120, 70, 30));
        }
        // Eight corners, a lower four at y 8.4 and an upper four near 10.8, projecting outward
        // from z 20 and narrowing toward the top.
        m.Block(new[]
        {
            new Vector3(-0.7f, 8.4f, 20),new Vector3(0.7f, 8.4f, 20),new Vector3(0.5f, 8.4f, 21),new Vector3(-0.5f, 8.4f, 21),
            new Vector3(-0.3f, 10.8f, 20),new Vector3(0.3f, 10.8f, 20),new Vector3(0.1f, 10.6f, 20.2f),new Vector3(-0.1f, 10.6f, 20.2f),
        }, new Color(240, 180, 130));
        SydneyDisc(m, new Vector3(0, 3.3f, 20.06f), 5.2f, 4f, lip, 18);
        // Dark mouth quad at z 20.1, in front of the lip disc at 20.06.
        m.Quad(new Vector3(-3.8f, 0, 20.1f), new Vector3(3.8f, 0, 20.1f),
            new Vector3(3.8f, 5.2f, 20.1f), new Vector3(-3.8f, 5.2f, 20.1f), ring, Vector3.UnitZ);
        // A row of 0.8-wide boxes stepped every 0.9 across the top of the mouth, standing slightly
        // proud at z 20.12–20.3.
        for (float x = -3.6f; x < 3.6f; x += 0.9f) m.Box(new Vector3(x, 4.2f, 20.12f), new Vector3(x + 0.8f, 5.2f, 20.3f), bulb);

        // Coca-Cola bottle towers flanking the face.
        foreach (int s in new[] { -1, 1 })
        {
            var b = new Vector3(13 * s, 0, 18);
            // Half-width t shrinks from 2.4 at r = 0 to 1.56 at r = 7. Each ring is 3 tall, so the
            // column tops out at 24, where the cone starts. Even rings are light and odd rings use
            // the lip colour.
            for (int r = 0; r < 8; r++)           // a tapered column, ring by ring
            {
                float t = 2.4f - r * 0.12f;
                m.Box(b + new Vector3(-t, r * 3f, -t), b + new Vector3(t, r * 3f + 3, t),
                    r % 2 == 0 ? new Color(245, 240, 225) : lip);
            }
            m.Cone(b + new Vector3(0, 24, 0), 1.6f, 8, 8, new Color(250, 200, 40), 0);   // shoulder
            Ball(m, b + new Vector3(0, 32.6f, 0), 0.8f, lip, 8);                       // neck
            // Lights at y 2, 5, … 20 (7 per tower), placed at z 2.45 just outside the widest
            // ring's 2.4 half-width.
            for (float y = 2; y < 23; y += 3)
                m.Box(b + new Vector3(-0.5f, y, 2.45f), b + new Vector3(0.5f, y + 1.6f, 2.6f), new Color(255, 230, 120));
        }

        // The theme sign along the front.
        m.Box(new Vector3(-10.6f, 20.5f, 18.8f), new Vector3(10.6f, 23.5f, 19.6f), new Color(30, 60, 140));
        // Text placed at z 19.6, the front face of the blue sign box.
        DubaiText(m, "LUNA PARK", new Vector3(0, 22, 19.6f), 0.36f, new Color(255, 220, 60));

        // Footpath lights, and a braced red platform at the kerb.
        for (float x = -38; x < 38; x += 2.5f)
            if (MathF.Abs(x) > 16) Props.Beam(m, new Vector3(x, 0, 17), new Vector3(x, 2.4f, 17), 0.12f, new Color(240, 240, 235));
        // Four legs rise from ground points 12 to either side in x and ±4.8 in z to two meeting
        // points at height 25 (bx.Y), z ±2.4 about bx.
        var bx = new Vector3(-26, 25, -12);
        foreach (float z in new[] { -2.4f, 2.4f })
            foreach (float x in new[] { -12f, 12f })
                Props.Beam(m, new Vector3(bx.X + x, 0, bx.Z + z * 2), bx + new Vector3(0, 0, z), 0.8f, new Color(235, 235, 240));
        m.Box(new Vector3(bx.X - 8, 0, bx.Z - 5), new Vector3(bx.X + 8, 2.4f, bx.Z + 5), new Color(220, 60, 60));
    });

    /// <summary>
    /// Cached on first access, like the other properties.
    /// </summary>
    static List<VertexPositionColorNormal> SydneyCrown => _sydneyCrown ??= Make(m =>
    {
        var basalt = new Color(170, 196, 214);
        var marble = new Color(236, 240, 244);
        var org = new Vector3(0, 0, -30);
        // A 90 × 14 × 80 podium centred on org.
        m.Box(org + new Vector3(-45, 0, -40), org + new Vector3(45, 14, 40), new Color(200, 196, 188));
        var crown = new CrownBase { c = org };
        // The dome drawn meridian by meridian as a terrace that closes on its apex.
        for (int row = 0; row < 18; row++)
        {
            for (int p = 0; p < 24; p++)
            {
                // Midpoint of two diagonal corners, taken relative to org with Y zeroed, so the
                // normal points horizontally out from the dome's axis.
                var cc = (CrownPoint(row, p, ref crown) + CrownPoint(row + 1, p + 1, ref crown)) / 2 - org;
                cc.Y = 0;
                m.Quad(CrownPoint(row, p, ref crown), CrownPoint(row, p + 1, ref crown), CrownPoint(row + 1, p + 1, ref crown), CrownPoint(row + 1, p, ref crown),
                    p % 4 == 0 ? marble : basalt, cc);
            }
        }
        // Point 270 above org where the last row closes.
        var apex = org + new Vector3(0, 270, 0);
        // Fan of triangles from row 18 to the apex, all shaded with an upward normal.
        for (int p = 0; p < 24; p++) m.Triangle(CrownPoint(18, p, ref crown), CrownPoint(18, p + 1, ref crown), apex, basalt, Vector3.Up);
        Props.Cylinder(m, apex, 3f, 10f, marble, 8, 0.5f);
    });

    // The Queen Victoria Building — its sandstone mall with the arcade ground its whole length,
    // and the copper-green Great Hall dome at its heart.
    static List<VertexPositionColorNormal> SydneyQvb => _sydneyQvb ??= Make(m =>
    {
        var stone = SydneyStone;
        var archColor = new Color(236, 210, 166);
        var dome = new Color(96, 160, 138);
        var shop = new Color(70, 55, 48);
        // The lower arcade: a shallow sandstone body and the even arch of shop openings at the footpath.
        m.Box(new Vector3(-60, 0, 4), new Vector3(60, 22, 30), stone);
        foreach (float y in new[] { 5.2f, 10.8f, 16.4f })   // plat bands
            m.Box(new Vector3(-60.3f, y, 4), new Vector3(60.3f, y + 0.7f, 30.4f), archColor);
        m.Box(new Vector3(-60.5f, 22, 3.5f), new Vector3(60.5f, 23.4f, 30.5f), archColor);
        // Bays at x = -58, -54, … 58 (30 bays). Each bay gets a ground-floor opening, three arched
        // levels and a pilaster strip at x+1.75…2.25 rising from the first band to the cornice.
        for (float x = -58; x < 59; x += 4)
        {
            m.Quad(new Vector3(x - 1.4f, 0.3f, 30.05f), new Vector3(x + 1.4f, 0.3f, 30.05f),
                new Vector3(x + 1.4f, 4.4f, 30.05f), new Vector3(x - 1.4f, 4.4f, 30.05f), shop, Vector3.UnitZ);
            CityParts.ArchOpening(m, x - 0.9f, x + 0.9f, 6.4f, 8.6f, 30.05f, shop);   // a glazed arched shopfront each
            CityParts.ArchOpening(m, x - 0.9f, x + 0.9f, 12.0f, 14.2f, 30.05f, shop); // one above it — the arcade balcony
            CityParts.ArchOpening(m, x - 0.6f, x + 0.6f, 17.6f, 19.6f, 30.05f, shop); // and one in the plat band above that
            m.Box(new Vector3(x + 1.75f, 5.2f, 30), new Vector3(x + 2.25f, 22, 30.5f), archColor);
        }
        // s * 60 selects the x = -60 and x = 60 end faces. Each end gets an upper and a
        // ground-level set of openings.
        foreach (int s in new[] { -1, 1 })   // the arcade's glazed end walls, with a shopfront doorway either side
        {
            SydneyEndWindows(m, s * 60, 5, 29, 6.4f, 21, 4, 5.6f, 1.6f, 2.8f, shop);
            SydneyEndWindows(m, s * 60, 5, 29, 0.6f, 4.6f, 4, 5, 2.6f, 3.8f, shop);
        }

        // The Great Hall's drum and its low dome.
        var hc = new Vector3(0, 23.4f, 17);
        // Drum base at y 23.4, the top of the cornice.
        Props.Cylinder(m, hc, 10f, 8, stone, 20, -1f);
        for (int i = 0; i < 10; i++)          // pilasters against the drum
        {
            // Angles PiOver2 + (i - 4.5) × 0.3 run from about 0.22 to 2.92 rad. π/2 points along
            // +Z, so all ten pilasters lie on the street-facing half of the drum, each given its
            // radial normal.
            float a = MathHelper.PiOver2 + (i - 4.5f) * 0.3f;
            var p = hc + new Vector3(MathF.Cos(a) * 10.05f, 2, MathF.Sin(a) * 10.05f);
            m.Quad(p + new Vector3(-0.6f, 0, 0), p + new Vector3(0.6f, 0, 0),
                p + new Vector3(0.6f, 4, 0), p + new Vector3(-0.6f, 4, 0),
                shop, new Vector3(MathF.Cos(a), 0, MathF.Sin(a)));
        }
        Props.Cylinder(m, hc + new Vector3(0, 8, 0), 10.6f, 0.8f, archColor, 20, -1f);   // stringcourse
        // Dome starts at 8.8, above the 8-high drum plus the 0.8 stringcourse.
        CityParts.Dome(m, hc + new Vector3(0, 8.8f, 0), 10.2f, 13, dome, 20, 6);
        Props.Cylinder(m, hc + new Vector3(0, 21.5f, 0), 2.4f, 4, archColor, 10, -1f);    // lantern drum
        // 25.5 is 21.5 plus the lantern cylinder's 4 height argument.
        CityParts.Dome(m, hc + new Vector3(0, 25.5f, 0), 2.6f, 3, dome, 10, 3);
        Props.Beam(m, hc + new Vector3(0, 28, 0), hc + new Vector3(0, 32, 0), 0.3f, new Color(200, 170, 80));

        // The six small towers along the front, each with its own small dome.
        foreach (float x in new[] { -42f, -30f, -18f, 18f, 30f, 42f })
        {
            var tc = new Vector3(x, 23.4f, 27);
            Props.Cylinder(m, tc, 2.6f, 2.6f, stone, 10, -1f);
            CityParts.Dome(m, tc + new Vector3(0, 2.6f, 0), 2.9f, 4, dome, 10, 3);
            Props.Beam(m, tc + new Vector3(0, 6.4f, 0), tc + new Vector3(0, 8, 0), 0.15f, new Color(200, 170, 80));
        }

        // The two domed towers at the ends.
        foreach (int s in new[] { -1, 1 })
        {
            // End towers at x ±54. Plinth top at 4, cylinder 3 high, dome starting at 7.
            var tc = new Vector3(s * 54, 23.4f, 17);
            m.Box(tc - new Vector3(6, 0, 6), tc + new Vector3(6, 4, 6), stone);
            Props.Cylinder(m, tc + new Vector3(0, 4, 0), 5f, 3, stone, 14, -1f);
            CityParts.Dome(m, tc + new Vector3(0, 7, 0), 5.5f, 8, dome, 14, 4);
            Props.Beam(m, tc + new Vector3(0, 14.5f, 0), tc + new Vector3(0, 18, 0), 0.25f, new Color(200, 170, 80));
        }
    });

    // The Sydney Town Hall — Victorian façade on George Street across the footpath.
    static List<VertexPositionColorNormal> SydneyTownHall => _sydneyTownHall ??= Make(m =>
    {
        var sandstone = new Color(226, 192, 140);
        var cream = new Color(240, 214, 170);
        var dark = new Color(82, 88, 98);
        var darkStone = new Color(60, 50, 45);
        // The body facing the road, with a band course, windows over the footpath, and the end towers.
        m.Box(new Vector3(-26, 0, -14), new Vector3(26, 19, 24), sandstone);
        m.Box(new Vector3(-26.4f, 19, -14.4f), new Vector3(26.4f, 20.2f, 24.4f), cream);
        // Two storeys at y 1 and 10.5. x = -23.5, -19.9, … 23.3, and the |x| > 7 test skips the
        // four middle bays, leaving 10 arches per storey and a gap for the portico.
        foreach (float y in new[] { 1f, 10.5f })
            for (float x = -23.5f; x < 24; x += 3.6f)
                if (MathF.Abs(x) > 7) CityParts.ArchOpening(m, x - 0.8f, x + 0.8f, y + 1.5f, y + 5.5f, 24.05f, darkStone);

        // The high-level sandstone end windows, and the dark-slate mansard over each end tower.
        foreach (int s in new[] { -1, 1 })
            SydneyEndWindows(m, s * 26, -13, 15, 2, 18, 3.6f, 4.6f, 1.5f, 3, darkStone);
        foreach (int s in new[] { -1, 1 })
        {
            // Towers span 17…27 and -27…-17, standing 1 beyond the body's ±26 ends and, at z 25, 1
            // beyond its front.
            float x0 = s > 0 ? 17 : -27, x1 = x0 + 10;
            m.Box(new Vector3(x0, 0, 16), new Vector3(x1, 22, 25), sandstone);
            // Lower four corners at 22 on the full footprint, upper four at 28 inset by 1.6,
            // forming a sloped-sided mansard.
            m.Block(new[]
            {
                new Vector3(x0,22,16),new Vector3(x1,22,16),new Vector3(x1,22,25),new Vector3(x0,22,25),
                new Vector3(x0+1.6f,28,17.6f),new Vector3(x1-1.6f,28,17.6f),new Vector3(x1-1.6f,28,23.4f),new Vector3(x0+1.6f,28,23.4f),
            }, dark);
            // Posts at x0+2, x0+5 and x0+8. The next, x0+11, fails the x1-1 limit.
            for (float x = x0 + 2; x < x1 - 1; x += 3)
                Props.Beam(m, new Vector3(x, 28, 20.5f), new Vector3(x, 29.5f, 20.5f), 0.15f, new Color(50, 55, 60));
        }

        // The arcaded portico down to the footpath, then the clock tower over the hall.
        m.Box(new Vector3(-9, 0, 24), new Vector3(9, 1.2f, 30), cream);
        // Column row at z 28.5 between x -8 and 8, standing on the 1.2-high step.
        CityParts.Columns(m, -8, 8, 28.5f, 1.2f, 8.5f, 6, 0.55f, cream);
        m.Box(new Vector3(-9, 9.7f, 24), new Vector3(9, 11.2f, 29.4f), cream);
        // Thin uprights every 0.9 on top of the 11.2 entablature.
        for (float x = -8.5f; x < 8.6f; x += 0.9f)
            m.Box(new Vector3(x, 11.2f, 29), new Vector3(x + 0.35f, 12.4f, 29.3f), cream);
        var dc = new Vector3(0, 0, 20);
        // A 10 × 42 × 10 shaft centred at z 20. Its front face at z 25 stands 1 proud of the body
        // front.
        m.Box(dc + new Vector3(-5, 0, -5), dc + new Vector3(5, 42, 5), sandstone);
        foreach (float y in new[] { 20f, 28f })
            CityParts.ArchOpening(m, -1.2f, 1.2f, y, y + 3.5f, dc.Z + 5.05f, darkStone);
        foreach (float b in new[] { 25f, 41f })
            m.Box(dc + new Vector3(-5.4f, b, -5.4f), dc + new Vector3(5.4f, b + 0.8f, 5.4f), cream);
        // Clock face at z 25.1, just in front of the shaft. The two beams from its centre are 2.1
        // and about 1.5 long.
        SydneyDisc(m, dc + new Vector3(0, 36.5f, 5.1f), 3, 3, Color.White, 16);
        Props.Beam(m, dc + new Vector3(0, 36.5f, 5.2f), dc + new Vector3(0, 38.6f, 5.2f), 0.25f, darkStone);
        Props.Beam(m, dc + new Vector3(0, 36.5f, 5.2f), dc + new Vector3(1.5f, 36.2f, 5.2f), 0.25f, darkStone);

        // The lead roof and the flag.
        m.Block(new[]
        {
            dc + new Vector3(-5,41.8f,-5),dc + new Vector3(5,41.8f,-5),dc + new Vector3(5,41.8f,5),dc + new Vector3(-5,41.8f,5),
            dc + new Vector3(-3,49,-3),dc + new Vector3(3,49,-3),dc + new Vector3(3,49,3),dc + new Vector3(-3,49,3),
        }, dark);
        // i < 2 picks x -2.5 and i % 2 picks z, so the four ribs start from the four roof-top
        // corners and all meet at height 55.
        for (int i = 0; i < 4; i++)
        {
            var c = dc + new Vector3(i < 2 ? -2.5f : 2.5f, 49, i % 2 == 0 ? -2.5f : 2.5f);
            Props.Beam(m, c, dc + new Vector3(0, 55, 0), 0.2f, new Color(50, 55, 60));
        }
        // Pole from the roof top at 49 to 62, where the flag hangs.
        Props.Beam(m, dc + new Vector3(0, 49, 0), dc + new Vector3(0, 62, 0), 0.2f, Color.White);
        CityParts.Flag(m, dc + new Vector3(0, 62, 0), new Vector3(3.6f, 0, 0), new Vector3(0, -1.8f, 0), FlagKind.Australia);
    });
}

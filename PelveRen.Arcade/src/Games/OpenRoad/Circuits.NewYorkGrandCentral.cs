using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using PelveRen.Arcade.Games.SkyRings;

namespace PelveRen.Arcade.Games.OpenRoad;

public static partial class Circuits
{
    // ── actual buildings ─────────────────────────────────────────────

    private static List<VertexPositionColorNormal> NyGrandCentral => _nyGrandCentral ??= Make(m =>
    {
        // Built as connected footprints, not separate display shapes: every brick reaches into its neighbours.
        Color stone = new(224, 214, 194), stoneShade = Color.Lerp(stone, Color.Black, .12f);
        Color column = new(178, 172, 160), dome = new(105, 160, 140);
        m.Box(new(-40, 0, -46), new(40, 30, 0), stone);
        m.Box(new(-58, 0, -44), new(58, 21, -4), stone);
        // Windows sit 0.05 ahead of the wing face at z -4. They only cover the stretch outside the
        // central block's ±40.
        Windows(m, -57, -41, 3, 19, -3.95f, 3f, 4.2f, 1.6f, 2.6f, NyGlass);
        Windows(m, 41, 57, 3, 19, -3.95f, 3f, 4.2f, 1.6f, 2.6f, NyGlass);
        m.Box(new(-58.5f, 21, -44.5f), new(58.5f, 22, -3.5f), stoneShade);   // cornice

        // ground arcades: the Tiffany clock arch and two matching openings, with fins between
        m.Box(new(-42, 0, 0), new(42, 3f, 3), stoneShade);
        // Three 12-wide arches centred at -20, 0 and 20, each springing at 19 with radius 6.
        foreach (float c in new[] { -20f, 0f, 20f })
        {
            CityParts.ArchOpening(m, c - 6, c + 6, 3f, 19f, .05f, NyGlass, false);
            for (float o = -4; o <= 4; o += 2)
                Props.Beam(m, new(c + o, 3, .15f), new(c + o, 19 + MathF.Sqrt(36 - o * o) - .3f, .15f), .22f, column);
            for (float y = 6.5f; y < 24.5f; y += 3.5f)
            {
                // Below the springing at 19 each bar spans the full 12-wide opening. Above it the
                // half-width follows the radius-6 arch: at 20.5 it is about 5.8, and at 24 about
                // 3.3. The Max keeps the root real above the apex at 25.
                float half = y <= 19 ? 6 : MathF.Sqrt(MathF.Max(0, 36 - (y - 19) * (y - 19)));
                // Bars narrower than half a unit on each side are skipped.
                if (half > .5f) Props.Beam(m, new(c - half, y, .15f), new(c + half, y, .15f), .22f, column);
            }
        }
        foreach (float x in new float[] { -30, -10, 10, 30 })         // Corinthian clusters flanking the arcades
            CityParts.Columns(m, x - 1.2f, x + 1.2f, 1.6f, 3, 24, 2, .75f, stone);
        foreach (float c in new float[] { -37.5f, 37.5f })            // frontispiece wings
            m.Box(new(c - 2.5f, 3, 0), new(c + 2.5f, 27, 1.4f), stone);
        m.Box(new(-41, 27, -1), new(41, 30.2f, 2.6f), stone);
        m.Box(new(-41.5f, 30.2f, -1.2f), new(41.5f, 31, 3), dome);            // green copper cornice
        m.Box(new(-38, 31, -40), new(38, 34, .5f), stone);                    // attic behind

        // clock above the imposts of the central arch
        NyDisc(m, new(0, 24, 2.7f), 2.3f, Vector3.UnitZ, new(205, 165, 70), 16);
        // Each clock layer sits slightly further out in z than the one behind it: ring, then face,
        // then hands.
        NyDisc(m, new(0, 24, 2.75f), 1.85f, Vector3.UnitZ, new(240, 232, 205), 16);
        // Both hands are shorter than the face radius of 1.85, so they stay on the dial.
        Props.Beam(m, new(0, 24, 2.8f), new(0, 25.5f, 2.8f), .14f, NyDark);
        Props.Beam(m, new(0, 24, 2.8f), new(-.9f, 24.5f, 2.8f), .16f, NyDark);

        // the little dome on the rusticated attic, set astride the parapet, has a figure keeping watch
        Color cream = new(206, 198, 180);
        m.Box(new(-12, 34, -3), new(12, 36, 1), stone);
        m.Blob(new(0, 40.5f, -1), new(1.8f, 4.6f, 1.4f), cream, 11);
        m.Blob(new(0, 46, -1), new(.8f, 1, .8f), cream, 12);
        Props.Beam(m, new(.5f, 43.5f, -1), new(2.4f, 46.5f, -1), .6f, cream);
        // The last argument comes out as 13 and 15 for the groups and 16 and 18 for the heads, so
        // no two blobs here share a value.
        foreach (float sign in new[] { -1f, 1 })
        { m.Blob(new(sign * 6.5f, 37.6f, -1), new(3.2f, 2.0f, 1.6f), cream, 14 + (int)sign); m.Blob(new(sign * 8.2f, 40.2f, -1), new(.8f, 1.1f, .8f), cream, 17 + (int)sign); }
        m.Blob(new(0, 36.6f, .4f), new(2.6f, 1.2f, .9f), dome, 19);
    });

    /// <summary>
    /// The tower is built in its own MeshBuilder and then appended 64 back in z, so every
    /// coordinate below is before that shift.
    /// </summary>
    private static List<VertexPositionColorNormal> NyMetLife => _nyMetLife ??= Make(behind =>
    {
        var m = new MeshBuilder();
        Color sand = new(196, 192, 182), shadow = new(112, 118, 126);
        m.Box(new(-30, 0, -36), new(30, 246, 0), sand);                               // grey KPF tower, stepped back
        foreach (float s in new[] { -1f, 1 })
        {
            m.Block(new[] { new Vector3(s * 30, 0, 0), new(s * 44, 0, -10), new(s * 44, 0, -26), new(s * 30, 0, -36),
                            new Vector3(s * 30, 246, 0), new(s * 44, 246, -10), new(s * 44, 246, -26), new(s * 30, 246, -36) }, sand);
            // This is the outward normal of the setback face. It is perpendicular to the edge
            // direction (s·14, 0, -10), and the flutes are lifted 0.05 along it.
            Vector3 ow = Vector3.Normalize(new(s * 10, 0, 14));
            // This gives seven flutes at f = .06, .19 … .84, each .06 of the face wide. The last
            // one ends at .90, inside the face.
            for (float f = .06f; f < .92f; f += .13f)                                  // fluting on the setback faces
            {
                Vector3 a = Vector3.Lerp(new(s * 30, 0, 0), new(s * 44, 0, -10), f) + ow * .05f, b = Vector3.Lerp(new(s * 30, 0, 0), new(s * 44, 0, -10), f + .06f) + ow * .05f;
                m.Quad(a + new Vector3(0, 6, 0), b + new Vector3(0, 6, 0), b + new Vector3(0, 236, 0), a + new Vector3(0, 236, 0), shadow, ow);
            }
        }
        // The last flute starts at 28.6 and ends at 29.7, inside the tower's ±30 front.
        for (float x = -29; x < 29; x += 2.4f)                                        // fluting across the tower front
            m.Quad(new(x, 6, .05f), new(x + 1.1f, 6, .05f), new(x + 1.1f, 236, .05f), new(x, 236, .05f), shadow, Vector3.UnitZ);
        m.Quad(new(-29, 238, .06f), new(29, 238, .06f), new(29, 244, .06f), new(-29, 244, .06f), new(60, 66, 76), Vector3.UnitZ);
        for (float x = -14; x < 14; x += 3.6f) m.Box(new(x, 239, .06f), new(x + 2.6f, 243, .3f), new(225, 228, 232));  // stone slab columns
        m.Box(new(-22, 246, -30), new(22, 252, -6), sand);                             // top of the tower, hidden behind it
        Props.Append(behind, m.Vertices, Matrix.CreateTranslation(0, 0, -64));
    });

    private static List<VertexPositionColorNormal> NyGuggenheim => _nyGuggenheim ??= Make(m =>
    {
        Color cream = new(242, 240, 232);
        Vector3 c = new(0, 0, -20);                                                    // rotunda axis
        Props.Cylinder(m, c, 12, 2.6f, NyGlass, 24, -1);                               // ground ring, machine glass all the way round
        float y = 2.6f, r = 13;
        for (int level = 0; level < 5; level++)                                        // five helical walls, each spilling over the one below
        {
            Props.Cylinder(m, c + new Vector3(0, y, 0), r, 4.4f, cream, 24, r + 1.2f);
            y += 4.4f; r += 1.2f;                                                      // next level steps in and out, never back to the same wall
            // There is no glass band above the fifth wall. The skylight sits on it at y = 2.6 +
            // 4·5.3 + 4.4 = 28.2, with r = 19.
            if (level == 4) break;
            Props.Cylinder(m, c + new Vector3(0, y, 0), r - 1.8f, .9f, NyGlass, 24, -1); // glass band behind the spill
            y += .9f;
        }
        CityParts.Dome(m, c + new Vector3(0, y, 0), r - 2.5f, 2.4f, new(178, 202, 216));   // skylight closing the spiral

        m.Box(new(8, 0, -30), new(34, 7, -8), cream);                                 // Tower addition
        // The glass is 0.05 ahead of the annex face at -8, and the strips are a further 0.01 ahead
        // of it.
        m.Quad(new(9, 1, -7.95f), new(33, 1, -7.95f), new(33, 3.4f, -7.95f), new(9, 3.4f, -7.95f), NyGlass, Vector3.UnitZ);
        for (float x = 10; x < 32; x += .9f) m.Quad(new(x, 5, -7.94f), new(x + .5f, 5, -7.94f), new(x + .5f, 5.8f, -7.94f), new(x, 5.8f, -7.94f), new(70, 60, 50), Vector3.UnitZ);

        Vector3 d = new(28, 7, -20);                                                  // drum rotunda
        Props.Cylinder(m, d, 8, 3.2f, cream, 20, 8.6f);
        // The glass band fills 3.2 to 4, where the upper drum starts. The upper drum is wider, so
        // it overhangs.
        Props.Cylinder(m, d + new Vector3(0, 3.2f, 0), 7.6f, .8f, NyGlass, 20, -1);
        Props.Cylinder(m, d + new Vector3(0, 4, 0), 8.6f, 3.2f, cream, 20, 9.2f);

        m.Box(new(-6, 0, -56), new(30, 36, -40), new(206, 200, 190));                  // back wing
        Windows(m, -5, 29, 3, 35, -39.95f, 2.2f, 3.2f, 1.2f, 2.2f, NyGlass);
    });

    private static List<VertexPositionColorNormal> NyCarriage => _nyCarriage ??= Make(m =>
    {
        Color gold = new(232, 226, 214), panel = new(26, 26, 28), red = new(165, 28, 34);
        foreach (var (dx, dz) in new[] { (2.3f, -.22f), (2.3f, .22f), (1.0f, -.22f), (1.0f, .22f) }) Props.Beam(m, new(dx, 0, dz), new(dx, 1.1f, dz), .15f, gold);
        m.Box(new(.75f, 1, -.32f), new(2.55f, 1.7f, .32f), gold);                      // gold-panelled body
        Props.Beam(m, new(2.4f, 1.55f, 0), new(2.85f, 2.25f, 0), .32f, gold);          // the pole runs on through the car
        m.Box(new(2.7f, 2.0f, -.14f), new(3.3f, 2.35f, .14f), gold);
        Props.Beam(m, new(.75f, 1.6f, 0), new(.5f, .9f, 0), .12f, new(200, 195, 185));
        m.Box(new(1.4f, 1, -.34f), new(1.6f, 1.72f, .34f), panel);
        foreach (float side in new[] { -.45f, .45f }) Props.Beam(m, new(-.4f, 1f, side), new(2.2f, 1.3f, side * .85f), .06f, panel);
        m.Box(new(-3.3f, .75f, -.75f), new(-.4f, 1.45f, .75f), panel);                 // the box
        m.Box(new(-3.1f, 1.45f, -.68f), new(-2.2f, 1.9f, .68f), red);                 // raised driving box, shelf above and behind it
        m.Box(new(-3.3f, 1.45f, -.75f), new(-3f, 2.3f, .75f), panel);
        m.Block(new[] { new Vector3(-3.6f, 1.45f, -.76f), new(-3, 1.45f, -.76f), new(-3, 1.45f, .76f), new(-3.6f, 1.45f, .76f),
                        new Vector3(-3.5f, 2.2f, -.7f), new(-3.15f, 2.3f, -.7f), new(-3.15f, 2.3f, .7f), new(-3.5f, 2.2f, .7f) }, panel);
        m.Box(new(-.95f, 1.45f, -.62f), new(-.4f, 2f, .62f), panel);                   // standing front platform at the guide bar
        // The figure stands on the platform top at y = 2.
        NyPerson(m, new(-.75f, 2, 0), MathF.PI / 2, 3, true);                          // coachman at the bar: his own figure's rig, hat and all
        Props.Cylinder(m, new(-.73f, 2.98f, -.01f), .13f, .35f, panel, 6);
        foreach (float sz in new[] { -.82f, .82f })                                    // spoked wheels, not a single disc
        {
            Vector3 n = new(0, 0, MathF.Sign(sz));                                    // out through the side, not through the bodywork
            // Each hub is pushed 0.02 outward along n so it does not share a plane with its wheel.
            // Each wheel's centre height equals its radius, so it touches y = 0.
            NyDisc(m, new(-2.6f, .62f, sz), .62f, n, red, 10); NyDisc(m, new(-2.6f, .62f, sz + n.Z * .02f), .2f, n, panel, 6);
            NyDisc(m, new(-.85f, .45f, sz), .45f, n, red, 10); NyDisc(m, new(-.85f, .45f, sz + n.Z * .02f), .15f, n, panel, 6);
        }
    });
}

/*
 * Builds the vertex lists for a set of city landmarks and river craft (a stepped office tower, a
 * twisting tower, a teahouse garden, a bull statue, a cruiser, a tug with barges and a ferry) from
 * blocks, boxes, beams, cylinders and blobs. Each property fills its backing field through ??=
 * with the result of Make, so its geometry is generated on first access and the same list is
 * returned afterwards. The cruiser is built by a shared method. Its on-river variant reuses the
 * cached cruiser list, appending it scaled and raised. The bull is assembled in its own builder
 * and then appended, scaled, into the outer one.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace PelveRen.Arcade.Games.OpenRoad;

public static partial class Circuits
{
    // Office tower: a tapering glass shaft with two stepped tops and edge mullions
    static List<Microsoft.Xna.Framework.Graphics.VertexPositionColorNormal> FinancialCentre => _swfc ??= Make(m =>
    {
        var glass = new Color(140, 165, 190);
        var mullion = new Color(200, 210, 220);
        // All shaft points are offset by c, pushing the tower 29 units back in z so its
        // 58-unit-square base spans z from -58 to 0.
        var c = new Vector3(0, 0, -29);
        // The first four corners lie at y=0 and the next four at y=318. Only the z extent shrinks,
        // from ±29 to ±9, so the shaft tapers to a 58 by 18 slab while keeping its full width.
        m.Block(new[] // main tapering shaft
        {
            c + new Vector3(-29, 0, -29), c + new Vector3(29, 0, -29), c + new Vector3(29, 0, 29), c + new Vector3(-29, 0, 29),
            c + new Vector3(-29, 318, -9), c + new Vector3(29, 318, -9), c + new Vector3(29, 318, 9), c + new Vector3(-29, 318, 9),
        }, glass);
        // For s=1 the top spans x 16..29 at 318 and narrows to 21..29 at 378. For s=-1 it mirrors
        // to -29..-16 and -29..-21, leaving a 32-unit gap between the two tops.
        foreach (var s in new[] { -1f, 1f }) // two stepped side tops
        {
            m.Block(new[]
            {
                c + new Vector3(s > 0 ? 16 : -29, 318, -9), c + new Vector3(s > 0 ? 29 : -16, 318, -9), c + new Vector3(s > 0 ? 29 : -16, 318, 9), c + new Vector3(s > 0 ? 16 : -29, 318, 9),
                c + new Vector3(s > 0 ? 21 : -29, 378, -5), c + new Vector3(s > 0 ? 29 : -21, 378, -5), c + new Vector3(s > 0 ? 29 : -21, 378, 5), c + new Vector3(s > 0 ? 21 : -29, 378, 5),
            }, glass);
        }
        // This box spans the full width from 378 to 392, bridging the two side tops with an
        // opening beneath it. The mullions after it sit 0.3 outside the faces and run from z ±29.3
        // at the base to ±9.3 at 318, following the taper.
        m.Box(c + new Vector3(-29, 378, -5), c + new Vector3(29, 392, 5), glass);
        // vertical mullions on the four edges of the shaft
        foreach (var sx in new[] { -29.3f, 29.3f })
        foreach (var sz in new[] { -1f, 1f })
            Props.Beam(m, c + new Vector3(sx, 0, sz * 29.3f), c + new Vector3(sx, 318, sz * 9.3f), 0.5f, mullion);
    });

    // Twisting, tapering fifteen-sided glass shaft with cornice rings and a crown
    static List<Microsoft.Xna.Framework.Graphics.VertexPositionColorNormal> ShanghaiTower => _shanghaiTower ??= Make(m =>
    {
        var glass = new Color(175, 200, 218);
        var light = new Color(225, 232, 238);
        var c = new Vector3(0, 0, -35);
        // Each of the 18 bands is about 26.1 units tall (470/18). Ring indices run 0..18, because
        // faces call ShaftPoint with r+1.
        int rings = 18;

        const int sides = 15;

        // The half-step in a puts corners between the axes. The twist adds 3 degrees per ring, 54
        // degrees at the top. The corner radius shrinks linearly from 36 at r=0 to 20 at r=18.
        Vector3 ShaftPoint(int side, int r)
        {
            float a = (side + 0.5f) * MathHelper.TwoPi / sides;
            float ang = r * 3f * MathHelper.Pi / 180f;
            float taper = 36f - 16f * r / rings;
            float h = r / (float)rings * 470f;
            return c + new Vector3(taper * MathF.Sin(a + ang), h, taper * MathF.Cos(a + ang));
        }

        // When j is 14, ShaftPoint gets side 15, whose angle equals side 0's plus a full turn, so
        // the last face closes the ring without an explicit wrap.
        for (int r = 0; r < rings; r++)
        for (int j = 0; j < sides; j++)
        {
            // The normal runs from the axis point at the band's mid-height to the midpoint of the
            // quad's diagonal, giving each face a roughly horizontal outward direction.
            var outNormal = (ShaftPoint(j, r) + ShaftPoint(j + 1, r + 1)) / 2 - (c + new Vector3(0, (r + 0.5f) / rings * 470, 0));
            // Only column j=0 takes the lighter colour, forming one stripe that spirals with the
            // twist.
            m.Quad(ShaftPoint(j, r), ShaftPoint(j + 1, r), ShaftPoint(j + 1, r + 1), ShaftPoint(j, r + 1), j == 0 ? light : glass, outNormal);
        }
        // Cornice rings every second level
        for (int r = 2; r < rings; r += 2)
        {
            float taper = 36f - 16f * r / rings;
            // Rings sit at r=2,4,...,16, eight in all, one unit below each band boundary. For r=2
            // the corner radius is about 34.2, so the ring radius (34.2+2)*0.9 is about 32.6.
            Props.Cylinder(m, c + new Vector3(0, r / (float)rings * 470 - 1, 0), (taper + 2f) * 0.9f, 1.5f, light, sides);
        }
        // The crown tube sits on the shaft top, where the corner radius has narrowed to 20.
        Props.Cylinder(m, c + new Vector3(0, 470, 0), 17f, 6f, light, sides, 14f); // crown tube
    });

    // Teahouse pavilion beside a pool, reached by a zigzag bridge
    static List<Microsoft.Xna.Framework.Graphics.VertexPositionColorNormal> Teahouse => _teahouse ??= Make(m =>
    {
        var blue = new Color(60, 110, 105);
        var red = new Color(150, 50, 35);
        var tile = new Color(65, 70, 75);

        // The pool top lies at 0.15, just under the bridge deck at 0.6.
        m.Box(new Vector3(-26, -0.50f, -40), new Vector3(26, 0.15f, -4), blue); // reflecting pool
        // The zigzag starts near the pool's front edge at z=-2 and ends at z=-24, the front face
        // of the pavilion platform.
        var footprint = new Vector3[] { new(-2, 0.6f, -2), new(4, 0.6f, -9), new(-4, 0.6f, -15), new(3, 0.6f, -21), new(0, 0.6f, -24) };
        // Each of the four segments between consecutive points gets a wide deck beam and a thin
        // red rail one unit above it.
        for (int i = 0; i < footprint.Length - 1; i++)
        {
            Props.Beam(m, footprint[i], footprint[i + 1], 2.2f, new Color(200, 190, 170));
            Props.Beam(m, footprint[i] + new Vector3(0, 1, 0), footprint[i + 1] + new Vector3(0, 1, 0), 0.12f, new Color(120, 40, 30));
        }

        m.Box(new Vector3(-8, 0, -34), new Vector3(8, 1.0f, -24), new Color(190, 180, 160));
        // The eight columns form two rows of four, near the platform's long edges, standing on its
        // top at y=1.
        foreach (var x in new[] { -6.5f, -2f, 2f, 6.5f })
        foreach (var zz in new[] { -32.5f, -25.5f })
            Props.Cylinder(m, new Vector3(x, 1, zz), 0.25f, 4.0f, red, 6);

        // Two roof tiers
        m.Box(new Vector3(-6, 1.0f, -32), new Vector3(6, 4.6f, -26), new Color(210, 180, 140));
        // The lower roof starts at 5.0, just above the 4.6 wall top. The upper storey then rises
        // from 6.2 to 9.0, where the second, narrower roof begins.
        CityParts.Roof(m, -7.5f, 7.5f, -33.5f, -24.5f, 5.0f, 1.6f, 1.4f, tile, 1.2f);
        m.Box(new Vector3(-4.5f, 6.2f, -31), new Vector3(4.5f, 9.0f, -27), red);
        CityParts.Roof(m, -5.5f, 5.5f, -32, -26, 9.0f, 2.4f, 1.2f, tile, 1.4f);

        // The lanterns sit at the platform's two front corners, x=±7.5 at z=-24.
        foreach (var x in new[] { -7.5f, 7.5f })
            m.Blob(new Vector3(x, 4f, -24), new Vector3(0.4f, 0.55f, 0.4f), new Color(210, 35, 35), 5);

        // Garden rocks and willows behind it
        var rng = new Random(5);
        // The fixed seed 5 makes the garden the same on every build. Because rng is shared with
        // the willow calls, changing the rock count also changes the trees. Rocks run from x=-24
        // to 21.5, with z jittered between -4 and -6.
        for (int i = 0; i < 8; i++)
            m.Blob(new Vector3(-24 + i * 6.5f, 0.8f, -4 - (float)rng.NextDouble() * 2), new Vector3(2, 1.6f, 1.5f), new Color(165, 160, 150), i);
        foreach (var x in new[] { -18f, 16f })
            CityParts.Tree(m, new Vector3(x, 0, -8), CityTree.Willow, 1.1f, rng, Color.Green);
    });

    // Bronze bull statue on a stone plinth
    static List<Microsoft.Xna.Framework.Graphics.VertexPositionColorNormal> ShanghaiBull => _shanghaiBull ??= Make(outer =>
    {
        // The statue goes into its own builder so the whole of it, plinth included, can be
        // appended once with a uniform 1.3 scale.
        var m = new PelveRen.Arcade.Games.SkyRings.MeshBuilder();
        var bronze = new Color(150, 106, 58);
        var bronzeHi = new Color(196, 150, 88);
        // The plinth has two steps: a tall block up to y=1.1 over a wider slab ending at 0.3. The
        // legs below end at y=1.1, so the hooves meet the plinth top.
        m.Box(new Vector3(-3.4f, -0.5f, -1.3f), new Vector3(3.4f, 1.1f, 1.3f), new Color(96, 92, 90));
        m.Box(new Vector3(-3.6f, -0.5f, -1.5f), new Vector3(3.6f, 0.3f, 1.5f), new Color(120, 116, 112));
        m.Blob(new Vector3(0, 2.5f, 0), new Vector3(1.9f, 0.8f, 0.75f), bronze, 1); // torso
        m.Blob(new Vector3(0.9f, 2.85f, 0), new Vector3(1.1f, 0.8f, 0.85f), bronze, 2); // shoulders
        m.Blob(new Vector3(-1.3f, 2.5f, 0), new Vector3(0.9f, 0.85f, 0.72f), bronze, 3); // hindquarters
        m.Blob(new Vector3(2.35f, 2.0f, 0), new Vector3(0.6f, 0.52f, 0.48f), bronze, 4); // head
        m.Blob(new Vector3(2.85f, 1.7f, 0), new Vector3(0.38f, 0.3f, 0.32f), bronze, 5); // muzzle
        // Each pass builds one side of the bull, mirrored across z=0 by s.
        foreach (var s in new[] { -1f, 1f })
        {
            Props.Beam(m, new Vector3(2.3f, 2.3f, s * 0.35f), new Vector3(2.6f, 2.5f, s * 0.95f), 0.18f, bronzeHi); // horn
            Props.Beam(m, new Vector3(2.6f, 2.5f, s * 0.95f), new Vector3(3.15f, 2.7f, s * 0.8f), 0.14f, bronzeHi);
            Props.Beam(m, new Vector3(1.2f, 2.2f, s * 0.38f), new Vector3(1.9f, 1.1f, s * 0.38f), 0.32f, bronze); // front leg
            Props.Beam(m, new Vector3(-1.5f, 2.2f, s * 0.36f), new Vector3(-1.8f, 1.6f, s * 0.36f), 0.36f, bronze); // hind leg
            Props.Beam(m, new Vector3(-1.8f, 1.6f, s * 0.36f), new Vector3(-2.4f, 1.1f, s * 0.36f), 0.28f, bronze);
        }
        // Four points give three tail segments that curl up and forward over the hindquarters.
        var tail = new Vector3[] { new(-2.1f, 2.8f, 0), new(-2.6f, 3.3f, 0), new(-2.45f, 3.85f, 0), new(-2.05f, 3.9f, 0) };
        for (int i = 0; i < tail.Length - 1; i++) Props.Beam(m, tail[i], tail[i + 1], 0.14f, bronze);
        Props.Append(outer, m.Vertices, Matrix.CreateScale(1.3f));
    });

    // River cruiser with two stacked cabin decks and a pavilion roof on top
    static List<Microsoft.Xna.Framework.Graphics.VertexPositionColorNormal> ShanghaiCruiser => _shanghaiCruiser ??= Make(m => ShanghaiBuildCruiser(m));

    /// <summary>
    /// Reuses the cached ShanghaiCruiser list rather than rebuilding it. The scale is applied
    /// before the lift, so the keel at -2.5 becomes -3.25 and then -0.45.
    /// </summary>
    static List<Microsoft.Xna.Framework.Graphics.VertexPositionColorNormal> ShanghaiCruiserOnRiver => _shanghaiCruiserOnRiver ??= Make(m =>
        Props.Append(m, ShanghaiCruiser, Matrix.CreateScale(1.3f) * Matrix.CreateTranslation(0, 2.8f, 0)));

    /// <summary>
    /// Writes the cruiser into the given builder with its bow toward +x, the stem reaching x=30.
    /// </summary>
    static void ShanghaiBuildCruiser(PelveRen.Arcade.Games.SkyRings.MeshBuilder m)
    {
        var hull = new Color(32, 52, 92);
        var accent = new Color(244, 244, 240);
        var mullion = new Color(50, 70, 92);
        var red = new Color(190, 40, 34);

        // The keel lies at -2.5 and the sheer at 2.2, with the sides flaring from ±3.6 to ±5.
        m.Block(new[]
        {
            new Vector3(-27, -2.5f, -3.6f), new Vector3(18, -2.5f, -3.6f), new Vector3(18, -2.5f, 3.6f), new Vector3(-27, -2.5f, 3.6f),
            new Vector3(-28, 2.2f, -5), new Vector3(18, 2.2f, -5), new Vector3(18, 2.2f, 5), new Vector3(-28, 2.2f, 5),
        }, hull); // main hull
        // The bow block shares the hull's x=18 corners and narrows to a 0.6-wide stem, reaching
        // x=26 at the bottom and x=30 at deck level.
        m.Block(new[]
        {
            new Vector3(18, -2.5f, -3.6f), new Vector3(26, -1, -0.3f), new Vector3(26, -1, 0.3f), new Vector3(18, -2.5f, 3.6f),
            new Vector3(18, 2.2f, -5), new Vector3(30, 2.8f, -0.3f), new Vector3(30, 2.8f, 0.3f), new Vector3(18, 2.2f, 5),
        }, hull); // tapered bow
        // The trim band is slightly wider (±5.05) and reaches further aft (-28.1) than the hull,
        // so it shows over the hull faces.
        m.Box(new Vector3(-28.1f, 1.4f, -5.05f), new Vector3(18, 2.2f, 5.05f), accent);

        // Each tuple gives a deck's x extent and cabin height, while h0 carries the running base
        // height, starting at the hull top.
        var decks = new[] { (x0: -24f, x1: 15f, h: 3f), (x0: -19f, x1: 10f, h: 2.8f) };
        float h0 = 2.2f;
        foreach (var d in decks)
        {
            // Window quads sit 0.05 outside the cabin walls, each 1.5 wide, every 2 units from
            // x0+0.6 while x < x1-1.5. On the lower deck that is x=-23.4 to 12.6, 19 per side.
            m.Box(new Vector3(d.x0, h0, -4.4f), new Vector3(d.x1, h0 + d.h, 4.4f), accent);
            foreach (var z in new[] { -4.45f, 4.45f })
            for (float x = d.x0 + 0.6f; x < d.x1 - 1.5f; x += 2f)
                m.Quad(new Vector3(x, h0 + 0.9f, z), new Vector3(x + 1.5f, h0 + 0.9f, z), new Vector3(x + 1.5f, h0 + d.h - 0.5f, z), new Vector3(x, h0 + d.h - 0.5f, z), mullion, new Vector3(0, 0, z));
            m.Box(new Vector3(d.x0 - 0.5f, h0 + d.h, -4.8f), new Vector3(d.x1 + 0.5f, h0 + d.h + 0.3f, 4.8f), accent); // deck edge strip
            // Lanterns hang only on the +z side, every 3 units from x0 to x1 inclusive, giving 14
            // on the lower deck.
            for (float x = d.x0; x <= d.x1; x += 3f)
                m.Blob(new Vector3(x, h0 + d.h - 0.2f, 4.7f), new Vector3(0.25f, 0.3f, 0.25f), red, (int)x + 80); // red lanterns
            // Adding the 0.3 strip stacks the next deck on top of it, taking h0 from 2.2 to 5.5 to
            // 8.6, so the pavilion posts start at 8.6.
            h0 += d.h + 0.3f;
        }

        // Red posts carrying a gilded pavilion roof, and a flag staff at the bow
        foreach (var x in new[] { -11f, -6f, -1f, 4f })
            foreach (var z in new[] { -3f, 3f })
                Props.Cylinder(m, new Vector3(x, h0, z), 0.25f, 2.6f, red, 6, -1);
        // This beam caps the posts at h0+2.6, and the gilded roof starts on it at h0+3.1.
        m.Box(new Vector3(-11.4f, h0 + 2.6f, -3.4f), new Vector3(4.4f, h0 + 3.1f, 3.4f), red);
        CityParts.Roof(m, -11.5f, 4.5f, -3.5f, 3.5f, h0 + 3.1f, 2.4f, 1.2f, ShanghaiGold, 0.8f);
        Props.Beam(m, new Vector3(12, h0, 0), new Vector3(12, h0 + 4, 0), 0.2f, accent);
        CityParts.Flag(m, new Vector3(12, h0 + 4, 0), new Vector3(-1.8f, 0, 0), new Vector3(0, -1.2f, 0), FlagKind.China);
    }

    // Three barges in tow behind a tug
    static List<Microsoft.Xna.Framework.Graphics.VertexPositionColorNormal> ShanghaiBarges => _shanghaiBarges ??= Make(m =>
    {
        var hull = new Color(42, 42, 44);
        var waterline = new Color(150, 62, 40);
        var cargo = new Color(196, 170, 120);
        for (int b = 0; b < 3; b++) // barges in a line, each towing the next
        {
            // hx is -58, -33 and -8, so the 22-long hulls leave 3-unit gaps, which the tow lines
            // span.
            var hx = -58 + b * 25;
            m.Block(new[]
            {
                new Vector3(hx + 1, -2f, -2.6f), new Vector3(hx + 21, -2f, -2.6f), new Vector3(hx + 21, -2f, 2.6f), new Vector3(hx + 1, -2f, 2.6f),
                new Vector3(hx, 0.9f, -3.2f), new Vector3(hx + 22, 0.9f, -3.2f), new Vector3(hx + 22, 0.9f, 3.2f), new Vector3(hx, 0.9f, 3.2f),
            }, hull);
            m.Box(new Vector3(hx - 0.05f, 0.5f, -3.25f), new Vector3(hx + 22.05f, 0.9f, 3.25f), waterline); // waterline band
            // The heaps sit at hx+4, hx+11 and hx+18. The final argument, b*3+d, differs for each
            // of the nine heaps.
            for (int d = 0; d < 3; d++) // three cargo heaps
                m.Blob(new Vector3(hx + 4 + d * 7, 1.3f, 0), new Vector3(3.6f, 1.4f, 2.6f), cargo, b * 3 + d);
            // The last barge gets no line here; the tug's line is added after the tug.
            if (b < 2) Props.Beam(m, new Vector3(hx + 22, 1.1f, 0), new Vector3(hx + 25, 1.1f, 0), 0.12f, hull); // tow line
        }
        // Tug: red hull, white cabin with a window band, and a funnel
        var red = new Color(196, 44, 38);
        var wall = new Color(240, 240, 236);
        // The tug hull spans x 17..32, starting 3 units past the last barge, which ends at 14.
        m.Block(new[] // tug hull with a pointed bow
        {
            new Vector3(18f, -2f, -2.4f), new Vector3(30, -2f, -0.3f), new Vector3(30, -2f, 0.3f), new Vector3(18f, -2f, 2.4f),
            new Vector3(17f, 1.3f, -3), new Vector3(32, 1.8f, -0.3f), new Vector3(32, 1.8f, 0.3f), new Vector3(17f, 1.3f, 3),
        }, red);
        m.Box(new Vector3(19, 1.3f, -2.2f), new Vector3(26, 4.2f, 2.2f), wall);
        m.Box(new Vector3(20, 4.2f, -1.8f), new Vector3(24.5f, 6.2f, 1.8f), wall);
        // The window bands are placed 0.05 outside the ±2.2 cabin walls on both sides.
        foreach (var s in new[] { -2.25f, 2.25f })
            m.Quad(new Vector3(19.5f, 2.6f, s), new Vector3(25.5f, 2.6f, s), new Vector3(25.5f, 3.6f, s), new Vector3(19.5f, 3.6f, s), new Color(50, 70, 90), new Vector3(0, 0, s));
        Props.Cylinder(m, new Vector3(22, 6.2f, 0), 0.5f, 1.8f, hull, 6); // funnel on the cabin roof
        Props.Beam(m, new Vector3(-14, 1.1f, 0), new Vector3(18, 1.4f, 0), 0.1f, hull); // tow line from the tug to the barges
    });

    // River ferry: white hull with a blue waterline strip
    static List<Microsoft.Xna.Framework.Graphics.VertexPositionColorNormal> ShanghaiFerry => _shanghaiFerry ??= Make(m =>
    {
        var hull = new Color(246, 246, 244);
        var blue = new Color(30, 110, 190);
        var dark = new Color(40, 56, 74);
        // The main hull runs from x=-17 to 12 and flares from ±3.2 at the keel to ±4.4 at deck
        // height 1.8. The next block continues it into the bow.
        m.Block(new[]
        {
            new Vector3(-16f, -2f, -3.2f), new Vector3(12, -2f, -3.2f), new Vector3(12, -2f, 3.2f), new Vector3(-16f, -2f, 3.2f),
            new Vector3(-17f, 1.8f, -4.4f), new Vector3(12, 1.8f, -4.4f), new Vector3(12, 1.8f, 4.4f), new Vector3(-17f, 1.8f, 4.4f),
        }, hull);
        m.Block(new[]
        {
            new Vector3(12, -2f, -3.2f), new Vector3(17, -0.6f, -0.2f), new Vector3(17, -0.6f, 0.2f), new Vector3(12, -2f, 3.2f),
            new Vector3(12, 1.8f, -4.4f), new Vector3(19, 2.2f, -0.2f), new Vector3(19, 2.2f, 0.2f), new Vector3(12, 1.8f, 4.4f),
        }, hull);
        // The strip stands 0.05 proud of the hull sides and stern, so it is not buried inside
        // them.
        m.Box(new Vector3(-17.05f, 0.6f, -4.45f), new Vector3(12, 1.1f, 4.45f), blue); // waterline strip
        // Dark upper deck and white wheelhouse
        m.Block(new[]
        {
            new Vector3(-13f, 1.8f, -3.8f), new Vector3(9, 1.8f, -3.8f), new Vector3(9, 1.8f, 3.8f), new Vector3(-13f, 1.8f, 3.8f),
            new Vector3(-11, 4.6f, -3.4f), new Vector3(5, 4.6f, -3.4f), new Vector3(5, 4.6f, 3.4f), new Vector3(-11, 4.6f, 3.4f),
        }, dark, hull);
        // The wheelhouse sits on the deck block's 4.6 top, and its window band stands 0.05 out
        // from its walls.
        m.Box(new Vector3(-6, 4.6f, -2.4f), new Vector3(1, 6.4f, 2.4f), hull);
        m.Box(new Vector3(-5.5f, 5.4f, -2.45f), new Vector3(0.5f, 6.1f, 2.45f), dark); // wheelhouse window band
    });
}

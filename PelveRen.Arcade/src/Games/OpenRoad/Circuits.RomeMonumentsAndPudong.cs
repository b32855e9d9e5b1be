/*
 * Builds the landmark meshes for this set of OpenRoad circuits: Roman monuments plus two Pudong
 * towers. Each static property uses `??=` on its backing field, so the builder lambda handed to
 * Make runs only on the first read, and later reads get the same stored list. Inside each lambda,
 * MeshBuilder primitives and the Props and CityParts helpers add geometry in world units, mostly
 * behind the z = 0 line. Ball joins two domes into a sphere for the pearl tower. Travertine and
 * Marble are colours shared across the buildings.
 */
using System;
using System.Collections.Generic;
using PelveRen.Arcade.Games.SkyRings;
using Microsoft.Xna.Framework;

namespace PelveRen.Arcade.Games.OpenRoad;

public static partial class Circuits
{
    // ===================================================================
    //  Generic heritage architecture: columns, porticoes, roofs, domes
    // ===================================================================

    static List<VertexPositionColorNormal> ForumColumns => _forum ??= Make(m =>
    {
        var c = new Color(215, 205, 182);
        m.Box(new(-16, 0, -14), new(16, 1.2f, -2), c);
        CityParts.Columns(m, -12, 12f, -8, 1.2f, 14, 6, 0.75f, c);
        // A partial beam from x -12.8 to 1.5 at height 15.2–17, so only the left part of the
        // colonnade carries a lintel.
        m.Box(new(-12.8f, 15.2f, -9), new(1.5f, 17, -7), c);
        // Three loose drums resting on the plinth top at y 1.2.
        foreach (var (x, z) in new[] { (-10f, -3f), (4f, -12f), (9f, -4f) })
            Props.Cylinder(m, new(x, 1.2f, z), 0.8f, 1.6f, c);
        m.Box(new(-18, 0, -18), new(-14, 4, -14), new Color(160, 85, 60));
    });

    static List<VertexPositionColorNormal> Colosseum => _colosseum ??= Make(m =>
    {
        var tufa = new Color(70, 62, 55);
        var terra = new Color(170, 110, 75);
        var centre = new Vector3(0, 0, -42);   // ellipse centre
        var ring = new ArenaRing { c = centre };
        // Four superimposed stories of arcades.
        for (int i = 0; i < 40; i++)
        {
            // Segments 27 to 36 form a broken stretch. At i = 27, h = 37 - 8·sin(π/11) ≈ 34.7.
            // Near i = 31–32 the sine is close to 1, so h drops to about 29. Intact segments stay
            // at 48.
            bool gap = i > 26 && i < 37;
            float h = gap ? 37 - 8 * MathF.Sin((i - 26) / 11f * MathF.PI) : 48;
            // Adding the two base stations and subtracting twice the centre gives twice the vector
            // from the centre to the segment midpoint. Zeroing Y leaves an outward horizontal
            // normal.
            var normal = InnerOvalStation(i, 0, 0, ref ring) + InnerOvalStation(i + 1, 0, 0, ref ring) - centre * 2;
            normal.Y = 0;
            m.Quad(InnerOvalStation(i, 0, 0, ref ring), InnerOvalStation(i + 1, 0, 0, ref ring), InnerOvalStation(i + 1, h, 0, ref ring), InnerOvalStation(i, h, 0, ref ring),
                gap ? terra : Travertine, normal);
            // The inner wall sits at offset -8, stands 4 lower, is 20% darker and faces the
            // opposite way.
            m.Quad(InnerOvalStation(i, 0, -8, ref ring), InnerOvalStation(i + 1, 0, -8, ref ring), InnerOvalStation(i + 1, h - 4, -8, ref ring), InnerOvalStation(i, h - 4, -8, ref ring),
                Color.Lerp(Travertine, Color.Black, 0.2f), -normal);
            // A sloped cap joins the outer top edge at h to the inner top edge at h - 4.
            m.Quad(InnerOvalStation(i, h, 0, ref ring), InnerOvalStation(i + 1, h, 0, ref ring), InnerOvalStation(i + 1, h - 4, -8, ref ring), InnerOvalStation(i, h - 4, -8, ref ring),
                Color.Lerp(Travertine, Color.Black, 0.1f), Vector3.Up);
            for (int story = 0; story < 4; story++)
            {
                // Story bases are 1, 12.5, 24 and 35.5, with tops 9, 20.5, 32 and 41.5. Once a top
                // exceeds h, the remaining stories are skipped. At h ≈ 29 only stories 0 and 1 are
                // drawn.
                float storyBase = 1 + story * 11.5f, top = storyBase + (story == 3 ? 6 : 8);
                if (top > h) break;
                // The openings span 20%–80% of the segment. The small 0.05 offset keeps them off
                // the wall face.
                var mid0 = Vector3.Lerp(InnerOvalStation(i, storyBase, .05f, ref ring), InnerOvalStation(i + 1, storyBase, .05f, ref ring), .2f);
                var mid1 = Vector3.Lerp(InnerOvalStation(i, storyBase, .05f, ref ring), InnerOvalStation(i + 1, storyBase, .05f, ref ring), .8f);
                // The second Lerp uses the already updated mid0. In segment fractions mid0 becomes
                // 0.38 and mid1 becomes 0.38 + 0.6·(0.8 - 0.38) ≈ 0.63, which gives the top story
                // narrower windows.
                if (story == 3) { mid0 = Vector3.Lerp(mid0, mid1, .3f); mid1 = Vector3.Lerp(mid0, mid1, .6f); }
                m.Quad(mid0, mid1, mid1 + new Vector3(0, top - storyBase, 0), mid0 + new Vector3(0, top - storyBase, 0), tufa, normal);
                var apex = (mid0 + mid1) / 2 + new Vector3(0, top - storyBase, 0);
                // The triangle's apex rises 0.45 × the opening width above its top, giving each
                // dark opening an arched head.
                m.Triangle(mid0 + new Vector3(0, top - storyBase, 0), mid1 + new Vector3(0, top - storyBase, 0),
                    apex + new Vector3(0, (mid1 - mid0).Length() * .45f, 0), tufa, normal);
            }
        }
        // Four seating tiers run inside the ring. Each slopes from (w, a) to (w - 7, a - 6), and
        // the next tier starts exactly there: 30→23, 23→16 and -10→-16, -16→-22. The result is one
        // continuous stepped bowl whose colour drifts toward terra.
        for (int r = 0; r < 4; r++)
        {
            float a = -10 - r * 6;
            float w = 30 - r * 7;
            for (int i = 0; i < 40; i++)
                m.Quad(InnerOvalStation(i, w, a, ref ring), InnerOvalStation(i + 1, w, a, ref ring), InnerOvalStation(i + 1, w - 7, a - 6, ref ring), InnerOvalStation(i, w - 7, a - 6, ref ring),
                    Color.Lerp(Travertine, terra, 0.3f + r * 0.1f), Vector3.Up);
        }
    });

    /// <summary>Imperial palace: brick wings with arched openings on a green hill, umbrella pines along the top.</summary>
    static List<VertexPositionColorNormal> Palatine => _palatine ??= Make(m =>
    {
        var masonry = new Color(170, 105, 72);     // rosso cortona / pumice-red masonry
        var trim = new Color(80, 55, 45);
        m.Blob(new(0, -2, -40), new(70, 16, 40), new Color(110, 140, 75), 7);
        for (int i = 0; i < 5; i++)
        {
            // Wings are centred at x = -40, -22, -4, 14 and 32, each 14 wide. Each successive wing
            // sits 4 further back and 2 taller.
            float d = -40 + i * 18, w = 7;
            m.Box(new(d - w, 8, -30 - i * 4), new(d + w, 24 + i * 2, -26 - i * 4), masonry);
            // The arch sits at z -25.9 - 4i, just 0.1 in front of its wing's front face at -26 -
            // 4i. Its top rises by one with each wing.
            CityParts.ArchOpening(m, d - 3, d + 3, 8, 16 + i, -25.9f - i * 4, trim);
        }
        // The fixed seed 3 gives the same pine shapes on every build.
        var g = new Random(3);
        for (int i = 0; i < 6; i++)
            CityParts.Tree(m, new Vector3(-55 + i * 22, 10, -50 + i % 2 * 12), CityTree.UmbrellaPine,
                1.1f, g, Color.Green);
    });

    static List<VertexPositionColorNormal> CastelSantAngelo => _castel ??= Make(m =>
    {
        var c = new Color(185, 140, 105);
        var at = new Vector3(0, 0, -45);
        // Square plinth with round corner bastions.
        m.Box(at + new Vector3(-45, 0, -45), at + new Vector3(45, 12, 45), new Color(175, 150, 120));
        // Bastion cylinders stand at the four corners of the 90 × 90 plinth.
        foreach (var (dx, dz) in new[] { (-45f, -45f), (45f, -45f), (45f, 45f), (-45f, 45f) })
            Props.Cylinder(m, at + new Vector3(dx, 0, dz), 8, 15, new Color(175, 150, 120), 10, -1);
        Props.Cylinder(m, at + new Vector3(0, 12, 0), 32, 20, c);
        // A thin ring of radius 33, one wider than the drum below it, caps the drum at y 32.
        Props.Cylinder(m, at + new Vector3(0, 32, 0), 33, 1.5f, Travertine);
        // Little house on top.
        m.Box(at + new Vector3(-16, 32, -14), at + new Vector3(16, 46, 14), new Color(215, 175, 130));
        // The roof takes absolute z values. Here -59..-31 equals at.z = -45 ± 14, which matches
        // the house box.
        CityParts.Roof(m, -16, 16, -59, -31, 46, 4, .6f, new Color(180, 90, 60));
        Props.Cylinder(m, at + new Vector3(0, 46, 0), 2, 6, Travertine, 8);
        m.Blob(at + new Vector3(0, 54, 0), new(1.4f, 2.6f, 1.4f), new Color(95, 120, 105), 3);
        // Two beams angle up and outward from the figure at y 55.
        foreach (float dx in new[] { -1f, 1f })
            Props.Beam(m, at + new Vector3(0, 55, 0), at + new Vector3(dx * 3, 57, -.5f), .8f, new Color(95, 120, 105));
    });

    static List<VertexPositionColorNormal> StPeters => _stPeters ??= Make(m =>
    {
        m.Box(new(-58, 0, -40), new(58, 46, 0), Travertine);
        CityParts.Columns(m, -50, 50f, 2, 0, 30, 12, 1.4f, Travertine);
        m.Box(new(-58, 30, -1), new(58, 34, 3.5f), Travertine);
        Pediment(m, -16, 16f, 34, 6, 0, 3.5f, Travertine);
        // Statues run every 8.5 from x = -55. The last is at 53.5, since 55.5 fails the ≤ 55 test,
        // giving 14 in total. (int)x + 60 gives each blob a different seed, from 5 upward.
        for (float x = -55; x <= 55; x += 8.5f)
            m.Blob(new(x, 49, -2), new(.8f, 2.6f, .8f), Marble, (int)x + 60);
        // The nave block reaches back to z = -190, and the dome is centred over it at z = -120.
        m.Box(new(-45, 0, -190), new(45, 46, -40), Travertine);
        var at = new Vector3(0, 46, -120);
        Props.Cylinder(m, at, 28, 22, Travertine);
        for (int i = 0; i < 16; i++)
        {
            float a = i * MathF.Tau / 16;
            // Sixteen pilasters ring the drum at radius 28.5, just outside its radius of 28.
            m.Box(at + new Vector3(MathF.Cos(a) * 28.5f - 1, 0, MathF.Sin(a) * 28.5f - 1),
                at + new Vector3(MathF.Cos(a) * 28.5f + 1, 22, MathF.Sin(a) * 28.5f + 1), Marble);
        }
        CityParts.Dome(m, at + new Vector3(0, 22, 0), 29, 40f, new Color(150, 165, 170), 24, 6);
        for (int i = 0; i < 16; i++)
        {
            float a = i * MathF.Tau / 16;
            // Ribs run from radius 29.2 at the drum top up to radius 9 at y 59 above the drum
            // base. The lantern starts just above them at 61.
            Props.Beam(m, at + new Vector3(MathF.Cos(a) * 29.2f, 22, MathF.Sin(a) * 29.2f),
                at + new Vector3(MathF.Cos(a) * 9, 59, MathF.Sin(a) * 9), 0.9f, Marble);
        }
        Props.Cylinder(m, at + new Vector3(0, 61, 0), 6, 12, Marble, 12, 5);
        m.Cone(at + new Vector3(0, 73, 0), 5.5f, 8, 12, new Color(150, 165, 170), 0);
        Props.Beam(m, at + new Vector3(0, 81, 0), at + new Vector3(0, 88, 0), .6f, new Color(200, 170, 80));
        Props.Beam(m, at + new Vector3(-1.6f, 86, 0), at + new Vector3(1.6f, 86, 0), .5f, new Color(200, 170, 80));
        // Two minor domes stand at x = ±60, outside the ±45 width of the nave block.
        foreach (float dx in new[] { -60f, 60f })
        {
            Props.Cylinder(m, new Vector3(dx, 30, -60), 7, 10, Travertine, 12);
            CityParts.Dome(m, new Vector3(dx, 40, -60), 7.2f, 9, new Color(150, 165, 170), 12, 4);
        }
    });

    static List<VertexPositionColorNormal> Pantheon => _pantheon ??= Make(m =>
    {
        var brick = new Color(170, 160, 150);
        var concrete = new Color(190, 160, 125);
        m.Box(new(-17, 0, -10), new(17, 1.2f, 6), Travertine);
        CityParts.Columns(m, -15, 15, 4, 1.2f, 13, 8, 0.75f, brick);
        CityParts.Columns(m, -10, 10, -2, 1.2f, 13, 4, .75f, brick);
        m.Box(new(-17, 14.2f, -10), new(17, 17, 6), Travertine);
        Pediment(m, -17, 17, 17, 7, -10, 6, Travertine);
        // Rotunda: cylindrical body under the dome.
        var c = new Vector3(0, 0, -32);
        Props.Cylinder(m, c, 22, 22, concrete);
        Props.Cylinder(m, c + new Vector3(0, 22, 0), 21, 4, concrete, 24, 19);     // drum
        // A rise of 13 over a radius of 20 makes this dome flatter than a hemisphere.
        CityParts.Dome(m, c + new Vector3(0, 24, 0), 20, 13f, new Color(165, 160, 150), 24, 5);
    });

    static List<VertexPositionColorNormal> Obelisk => _obelisk ??= Make(m =>
    {
        var stone = new Color(200, 160, 140);
        m.Box(new(-3, 0, -3), new(3, 5, 3), Travertine);
        // Eight corners are given as the bottom four then the top four. The shaft tapers from 2.8
        // wide at y 5 to 1.8 wide at y 27.
        m.Block(new Vector3[]
        {
            new(-1.4f, 5, -1.4f), new(1.4f, 5, -1.4f), new(1.4f, 5, 1.4f), new(-1.4f, 5, 1.4f),
            new(-.9f, 27, -.9f), new(.9f, 27, -.9f), new(.9f, 27, .9f), new(-.9f, 27, .9f)
        }, stone);
        // Radius 1.25 with four sides turned by π/4 puts the corners near ±0.88, close to the
        // shaft's ±0.9 top corners.
        m.Cone(new Vector3(0, 27, 0), 1.25f, 2, 4, stone, MathF.PI / 4);   // pyramidion cap
        Props.Beam(m, new Vector3(0, 29, 0), new Vector3(0, 31.5f, 0), 0.2f, new Color(200, 170, 80));
        Props.Beam(m, new Vector3(-.7f, 30.8f, 0), new Vector3(.7f, 30.8f, 0), .2f, new Color(200, 170, 80));
    });

    /// <summary>Sphere built from an upper and a lower dome.</summary>
    static void Ball(MeshBuilder m, Vector3 c, float r, Color color, int sides = 14)
    {
        CityParts.Dome(m, c, r, r, color, sides, 4);
        // The negative height mirrors the second dome downward, so the pair closes into a sphere
        // of radius r.
        CityParts.Dome(m, c, r, -r, color, sides, 4);
    }

    static List<VertexPositionColorNormal> CustomsHouse => _customs ??= Make(m =>
    {
        var stone = new Color(195, 188, 172);    // travertine-like masonry
        m.Box(new(-16, 0, -36), new(16, 36, 0), stone);
        CityParts.Columns(m, -10, 10, 1.4f, 0, 14, 4, 1, stone);
        m.Box(new(-11, 14, 0), new(11, 16, 2.5f), stone);
        Windows(m, -15, 15, 18, 34, .05f, 3, 4, 1.4f, 2.4f, new Color(70, 75, 82));
        m.Box(new(-7, 36, -14), new(7, 70, 0), stone);
        // Clock faces on three sides of the tower, each with a hand.
        foreach (var axis in new[] { Vector3.UnitZ, Vector3.UnitX, -Vector3.UnitX })
        {
            // The face centre sits 7.05 out from the tower centre. The tower's half-width is 7, so
            // the face lies 0.05 outside the wall.
            var at = new Vector3(0, 62, -7) + axis * 7.05f;
            // The across vector swaps axes: UnitZ gives X and UnitX gives Z. Together with UnitY,
            // the 12-triangle fan of radius 4.2 lies flat in the wall plane.
            var across = new Vector3(axis.Z, 0, axis.X);
            for (int s = 0; s < 12; s++)
            {
                float a0 = s * MathF.Tau / 12, a1 = (s + 1) * MathF.Tau / 12;
                m.Triangle(at, at + (across * MathF.Cos(a0) + Vector3.UnitY * MathF.Sin(a0)) * 4.2f,
                    at + (across * MathF.Cos(a1) + Vector3.UnitY * MathF.Sin(a1)) * 4.2f,
                    new Color(240, 235, 220), axis);
            }
            // The hand points straight up for 3 units, set a further 0.1 out so it lies in front
            // of the face.
            Props.Beam(m, at + axis * .1f, at + axis * .1f + Vector3.UnitY * 3, .3f, new Color(30, 30, 30));
        }
        m.Box(new(-5.5f, 70, -12.5f), new(5.5f, 76, -1.5f), stone);
        // The four-sided cap is turned by π/4 in the same way as the obelisk tip.
        m.Cone(new Vector3(0, 76, -7), 5.5f, 8, 4, new Color(110, 105, 100), MathF.PI / 4);
    });

    // ===================================================================
    //  Oriental Pearl Tower: tripod legs and braces, a large lower pearl,
    //  a string of small pearls, a smaller upper pearl and a spire.
    // ===================================================================

    static List<VertexPositionColorNormal> OrientalPearl => _pearl ??= Make(m =>
    {
        var white = new Color(225, 222, 218);
        var pink = new Color(205, 70, 125);
        var steel = new Color(150, 90, 140);
        var at = new Vector3(0, 0, -30);
        for (int i = 0; i < 3; i++)
        {
            // Three legs stand 120° apart at radius 7. Braces run from radius 38 at ground level
            // to radius 9 at y 70, ending inside the lower pearl, whose bottom is at y 60.
            float a = i * MathF.Tau / 3;
            var dir = new Vector3(MathF.Cos(a), 0, MathF.Sin(a));
            // Each leg is 215 tall, reaching the centre height of the upper pearl.
            Props.Cylinder(m, at + dir * 7, 3.2f, 215, white, 8);          // pillar legs
            Props.Beam(m, at + dir * 38, at + dir * 9 + new Vector3(0, 70, 0), 3, white);
        }
        Ball(m, at + new Vector3(0, 80, 0), 20, pink);                    // giant lower pearl
        // The steel belt is 0.3 wider than the pearl and wraps it around y 78–82.
        Props.Cylinder(m, at + new Vector3(0, 78, 0), 20.3f, 4, steel, 14);
        // Small pearls sit at y 115, 132, 149, 166 and 183, between the two large pearls.
        for (int i = 0; i < 5; i++)                                       // small pearls between the big ones
            Ball(m, at + new Vector3(0, 115 + i * 17, 0), 4.2f, pink, 10);
        Ball(m, at + new Vector3(0, 215, 0), 12, pink);                   // smaller upper pearl
        Props.Cylinder(m, at + new Vector3(0, 213, 0), 12.2f, 3, steel);
        // The spire runs from y 227, above the upper pearl's top, to 273. The top ball at 277 and
        // the antenna from 282 follow.
        Props.Cylinder(m, at + new Vector3(0, 227, 0), 3, 46, white, 8, 2.4f);  // rising spire
        Ball(m, at + new Vector3(0, 277, 0), 5.5f, pink, 10);
        Props.Cylinder(m, at + new Vector3(0, 282, 0), 1.8f, 55f, new Color(210, 210, 215), 8, .5f); // antenna
    });

    // ===================================================================
    //  Jin Mao Tower: a stack of setbacks with steel corner bands that
    //  taper faster in the upper half, topped by a steel spire.
    // ===================================================================

    static List<VertexPositionColorNormal> JinMao => _jinMao ??= Make(m =>
    {
        var steel = new Color(175, 182, 190);
        var shade = new Color(95, 115, 135);
        // y and halfExtent carry state between segments. Each segment is drawn first, then the
        // next one is stacked onto its top and narrowed.
        float y = 0;
        float halfExtent = 26;
        var at = new Vector3(0, 0, -26);
        for (int i = 0; i < 16; i++)
        {
            // Segments shrink faster in the upper half of the tower.
            float h = i < 8 ? 24 - i * 1.2f : 14 - (i - 8) * 0.9f;
            m.Box(at + new Vector3(-halfExtent, y, -halfExtent), at + new Vector3(halfExtent, y + h, halfExtent), shade);
            foreach (float s in new[] { -1.0f, 1f })
            {
                // For each sign there is one slab 1.6 thick centred on the x = ±halfExtent side
                // and one on the z = ±halfExtent side, each spanning the full side plus 0.8
                // overhang.
                m.Box(at + new Vector3(s * halfExtent - .8f, y, -halfExtent - .8f),
                    at + new Vector3(s * halfExtent + .8f, y + h, halfExtent + .8f), steel);
                m.Box(at + new Vector3(-halfExtent - .8f, y, s * halfExtent - .8f),
                    at + new Vector3(halfExtent + .8f, y + h, s * halfExtent + .8f), steel);
            }
            // A ledge 0.8 tall and 1.2 proud rings the top of each segment.
            m.Box(at + new Vector3(-halfExtent - 1.2f, y + h - .8f, -halfExtent - 1.2f),
                at + new Vector3(halfExtent + 1.2f, y + h, halfExtent + 1.2f), steel);
            y += h;
            // After 8 segments, 26 × 0.95⁸ ≈ 17.2. After all 16, × 0.88⁸ gives ≈ 6.2, which is the
            // spire base radius.
            halfExtent *= i < 8 ? 0.95f : 0.88f;
        }
        Props.Cylinder(m, at + new Vector3(0, y, 0), halfExtent, 10, steel, 8, 2);
        // The steel mast runs from y + 10, above the spire cylinder, to about 283.
        Props.Beam(m, at + new Vector3(0, y + 10, 0), at + new Vector3(0, y + 38, 0), 1.0f, steel);
    });
}

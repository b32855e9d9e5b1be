/*
 * Builds the meshes for seven Copenhagen landmarks and two boats as vertex lists, each behind a
 * property that fills its backing field through `??=` with `Make`, so a mesh is built on the first
 * read and that stored list is handed out afterwards. Each lambda gets a builder `m` and stacks
 * parts on it: `Box`, `Blob`, `Triangle`, `Quad` and eight-corner `Block` on the builder, plus the
 * statically imported `Cylinder`, `Beam`, `Roof` and `Flag`. Every mesh is laid out around a local
 * origin with y up. `Horn` is the only shared helper; it gives points along the Lur Blowers'
 * curved horns.
 */
using System;
using System.Collections.Generic;
using PelveRen.Arcade.Games.SkyRings;
using Microsoft.Xna.Framework;
using static PelveRen.Arcade.Games.OpenRoad.CityParts;
using static PelveRen.Arcade.Games.OpenRoad.Props;

namespace PelveRen.Arcade.Games.OpenRoad;

// ================================================================
// Exotic icons + the Circuits-mode set pieces for Copenhagen.
// ================================================================
public static partial class Circuits
{
    /// <summary>Fountain with a bronze dragon among rising stones.</summary>
    private static List<VertexPositionColorNormal> CphDragonFountain => _cphDragon ??= Make(m =>
    {
        // The basin's top is at y = 0.8, where the water disc starts, and the disc is 0.6
        // narrower, so a granite rim shows around the water.
        Cylinder(m, Vector3.Zero, 7f, 0.8f, CphGranite);
        Cylinder(m, new Vector3(0, 0.8f, 0), 6.4f, 0.05f, CphWater);
        m.Blob(new Vector3(0, 1f, 0), new Vector3(2.4f, 1.1f, 2f),
            new Color(120, 115, 108), 3);                       // stones
        m.Blob(new Vector3(-0.8f, 2.6f, 0.2f), new Vector3(0.8f, 0.9f, 1.6f), CphBronze, 4);   // body
        Beam(m, new Vector3(-0.8f, 2.8f, 1.4f), new Vector3(-0.6f, 3.4f, 2.1f), 0.5f, CphBronze); // head
        m.Blob(new Vector3(1f, 3.2f, -0.3f), new Vector3(0.6f, 1.4f, 0.7f), CphBronze, 5);     // tail
        Beam(m, new Vector3(1f, 4.2f, -0.2f), new Vector3(0.2f, 4.8f, 0.6f), 0.4f, CphBronze);
        foreach (float s in new[] { -1f, 1f })
        {
            // The outer wing tip reaches 1.8 out from x = 1 on each side.
            m.Triangle(new Vector3(1f, 3.8f, -0.6f), new Vector3(1 + s * 1.8f, 5.2f, -1.4f),
                new Vector3(1 + s * 0.6f, 3.2f, -1f), CphBronze, new Vector3(s, 0, -1));
        }
        // Six jets spaced 60° apart. Each runs from the basin edge (radius 5.6, y 0.9) inward and
        // up to radius 2 at y 4.2. For i = 1, ang = π/3, so the jet starts at about (2.8, 0.9,
        // 4.85).
        for (int i = 0; i < 6; i++)
        {
            float ang = i * MathF.PI * 2f / 6f;
            Beam(m, new Vector3(MathF.Cos(ang) * 5.6f, 0.9f, MathF.Sin(ang) * 5.6f),
                new Vector3(MathF.Cos(ang) * 2, 4.2f, MathF.Sin(ang) * 2), 0.18f, new Color(222, 236, 246));
        }
    });

    /// <summary>A granite pillar topped by two bronze figures, each blowing a curling horn — the Lur Blowers.</summary>
    private static List<VertexPositionColorNormal> CphLurBlowers => _cphLur ??= Make(m =>
    {
        m.Box(new Vector3(-1.6f, 0, -1.6f), new Vector3(1.6f, 1f, 1.6f), CphGranite);
        // The column starts on top of the 1-unit plinth box and is 12 tall, ending at y = 13,
        // where the cap begins. The 0.6-high cap ends at 13.6, which is the perch height used
        // below.
        Cylinder(m, new Vector3(0, 1f, 0), 0.9f, 12f, CphGranite, 10, 0.75f);
        Cylinder(m, new Vector3(0, 13f, 0), 1.1f, 0.6f, CphGranite, 10, -1f);
        foreach (float s in new[] { -1f, 1f })
        {
            var perch = new Vector3(s * 0.45f, 13.6f, 0f);
            // `(int)(s + 2)` gives 1 for the left figure and 3 for the right, so the two figures
            // pass different last arguments to `Blob`.
            m.Blob(perch + new Vector3(0, 0.9f, 0), new Vector3(0.3f, 0.9f, 0.3f), CphBronze, (int)(s + 2));
            m.Blob(perch + new Vector3(0, 1.95f, 0), new Vector3(0.15f, 0.18f, 0.15f), CphBronze, 7);
            for (int k = 0; k < 6; k++) // one curling horn, in segments
            {
                // Each segment starts at the parameter where the one before it ended, so the six
                // beams form one unbroken curve. The beam radius grows from 0.07 to 0.145 toward
                // the bell.
                float t0 = k / 6f, t1 = (k + 1) / 6f;
                Beam(m, Horn(t0, s, perch), Horn(t1, s, perch), 0.07f + k * 0.015f, new Color(200, 170, 90));
            }
        }
    });

    /// <summary>
    /// Maps t in [0, 1] to a point on the horn relative to the perch, mirrored in x by s. At t = 0
    /// the offset is (0.3s, 0.6, 0). At t = 0.5 it is about (0.7s, 1.7, -0.44). At t = 1 it is
    /// about (0.3s, 2.8, 0.88), so the horn swings out, dips back and then rises forward.
    /// </summary>
    private static Vector3 Horn(float t, float s, Vector3 perch) => perch + new Vector3(
        s * 0.4f * MathF.Sin(t * MathF.PI) + s * 0.3f,
        0.6f + t * 2.2f + MathF.Sin(t * MathF.PI * 2) * 0.5f,
        t * 1.1f * MathF.Cos(t * MathF.PI * 2) * 0.8f);

    /// <summary>The Little Mermaid on her rock — a low soft figure at the harbour.</summary>
    private static List<VertexPositionColorNormal> CphAndersen => _cphAndersen ??= Make(m =>
    {
        var stone = new Color(58, 80, 72);
        m.Box(new Vector3(-0.9f, 0, -0.9f), new Vector3(0.9f, 1.2f, 0.9f), CphGranite);
        m.Box(new Vector3(-0.5f, 1.2f, -0.6f), new Vector3(0.5f, 1.8f, 0.3f), stone);           // tail on the rock
        m.Blob(new Vector3(0, 2.3f, -0.2f), new Vector3(0.36f, 0.6f, 0.32f), stone, 1);        // body
        foreach (float x in new[] { -0.18f, 0.18f })
        {
            // The arms reach forward along z at shoulder height (y 1.85) to z = 0.55.
            Beam(m, new Vector3(x, 1.85f, 0), new Vector3(x, 1.85f, 0.55f), 0.18f, stone);     // arm out
        }
        foreach (float x in new[] { -0.18f, 0.18f })
        {
            // The forearms start where the upper arms end and drop to y 1.25, resting on the rock.
            Beam(m, new Vector3(x, 1.85f, 0.55f), new Vector3(x, 1.25f, 0.6f), 0.15f, stone);
        }
        m.Box(new Vector3(-0.22f, 1.95f, 0.35f), new Vector3(0.22f, 2.0f, 0.65f), stone);      // hand
        m.Blob(new Vector3(0, 3.0f, -0.15f), new Vector3(0.17f, 0.2f, 0.17f), stone, 2);       // head
        Cylinder(m, new Vector3(0, 3.15f, -0.15f), 0.27f, 0.04f, stone, 8, -1f);               // shell crown
        // A narrower, taller cylinder rises just above the flat crown disc.
        Cylinder(m, new Vector3(0, 3.18f, -0.15f), 0.16f, 0.34f, stone, 8, -1f);
    });

    /// <summary>A tiered pagoda ringed by water, with red pillars, green roofs and a gilt spire.</summary>
    private static List<VertexPositionColorNormal> CphPagoda => _cphPagoda ??= Make(m =>
    {
        var red = new Color(190, 40, 35);
        var green = new Color(60, 120, 90);
        Cylinder(m, new Vector3(0, -0.3f, 0), 14f, 0.4f, CphWater);  // moat
        m.Box(new Vector3(-4.5f, 0, -4.5f), new Vector3(4.5f, 1f, 4.5f), new Color(200, 195, 185));
        float y = 1f;
        // Four tiers, each narrower and shorter than the last. half goes 3.6, 3.0, 2.4, 1.8 and h
        // goes 3.2, 2.95, 2.7, 2.45. y moves up h + 1.4 each time, leaving room for the roof, so
        // the tiers start at 1, 5.6, 9.95 and 14.05, and the spire base ends at 17.9.
        for (int i = 0; i < 4; i++)
        {
            float half = 3.6f - i * 0.6f, h = 3.2f - i * 0.25f;
            // The walls are set 0.5 inside the corner pillars at ±half, so the red pillars stand
            // out from the walls.
            m.Box(new Vector3(-half + 0.5f, y, -half + 0.5f), new Vector3(half - 0.5f, y + h, half - 0.5f),
                new Color(245, 225, 170));
            foreach (float cx in new[] { -half, half })
            {
                foreach (float cz in new[] { -half, half })
                    Beam(m, new Vector3(cx, y, cz), new Vector3(cx, y + h, cz), 0.35f, red);
            }
            // The roof overhangs the pillar line by 0.4 on every side.
            Roof(m, -half - 0.4f, half + 0.4f, -half - 0.4f, half + 0.4f, y + h, 1.6f, 1.2f, green, 0.8f);
            // One ornament for each roof corner, 1.4 beyond the pillar line. The tier index i is
            // passed as the last `Blob` argument.
            foreach (float cx in new[] { -half - 1.4f, half + 1.4f })
            {
                foreach (float cz in new[] { -half - 1.4f, half + 1.4f })
                    m.Blob(new Vector3(cx, y + h - 0.2f, cz), new Vector3(0.2f, 0.3f, 0.2f), Gilt, i);
            }
            y += h + 1.4f;
        }
        Cylinder(m, new Vector3(0, y, 0), 0.3f, 3f, Gilt, 6, 0.08f);   // spire
        // Three gilt rings on the 3-high spire at 0.5, 1.3 and 2.1 above its base, with radii 0.5,
        // 0.4 and 0.3 getting smaller toward the top.
        for (int i = 0; i < 3; i++)
            Cylinder(m, new Vector3(0, y + 0.5f + i * 0.8f, 0), 0.5f - i * 0.1f, 0.2f, Gilt, 8, -1f);
    });

    /// <summary>The Stork Fountain: three bronze storks around a column, with jets from the rim.</summary>
    private static List<VertexPositionColorNormal> CphStorkFountain => _cphStork ??= Make(m =>
    {
        Cylinder(m, Vector3.Zero, 3.4f, 0.75f, CphGranite, 14, -1f);
        Cylinder(m, new Vector3(0, 0.75f, 0), 3.0f, 0.05f, CphWater, 14, -1f);
        Cylinder(m, Vector3.Zero, 0.9f, 2.4f, CphBronze, 8, 0.55f);
        Cylinder(m, new Vector3(0, 2.4f, 0), 0.5f, 0.3f, CphBronze, 8, 1.1f);
        // The storks are 120° apart. Their heads are staggered in height at 3.2, 3.5 and 3.8, so
        // they don't form a flat ring.
        for (int k = 0; k < 3; k++)   // three storks around the column, necks arched
        {
            float ang = k * MathF.PI * 2f / 3f;
            var outward = new Vector3(MathF.Cos(ang), 0, MathF.Sin(ang));
            var head = new Vector3(0, 3.2f + k * 0.3f, 0) + outward * 0.5f;
            // The head blob is stretched by 0.2 along the horizontal axes the stork faces. At ang
            // = 0 only x grows, giving a scale of (0.45, 0.25, 0.25).
            m.Blob(head, new Vector3(0.25f, 0.25f, 0.25f) + new Vector3(MathF.Abs(outward.X), 0, MathF.Abs(outward.Z)) * 0.2f, CphBronze, k);
            Beam(m, head + outward * 0.3f, head + outward * 0.6f + new Vector3(0, 0.55f, 0), 0.08f, CphBronze);
            // The beak continues from the neck's upper end, 1.05 out from the head, in an
            // orange-bronze colour.
            Beam(m, head + outward * 0.6f + new Vector3(0, 0.55f, 0), head + outward * 1.05f + new Vector3(0, 0.6f, 0), 0.05f, new Color(200, 140, 60));
            // This turns the outward direction 90° in the horizontal plane, so the two wing
            // triangles spread sideways from the head and not along the neck.
            var stepDir = new Vector3(-outward.Z, 0, outward.X);
            foreach (float s in new[] { -1f, 1f })
                m.Triangle(head, head + stepDir * s * 1.1f + new Vector3(0, 0.6f, 0) - outward * 0.2f,
                    head + stepDir * s * 0.4f + new Vector3(0, 0.1f, 0) - outward * 0.5f, CphBronze, Vector3.Up);
        }
        for (int i = 0; i < 6; i++)   // water jets from the rim
        {
            // The 0.5 radian offset turns the jet ring away from the angles the storks use (0°,
            // 120°, 240°).
            float ang = i * MathF.PI * 2f / 6f + 0.5f;
            m.Blob(new Vector3(MathF.Cos(ang) * 1.3f, 0.95f, MathF.Sin(ang) * 1.3f), new Vector3(0.2f, 0.15f, 0.2f), CphBronze, i + 5);
            // Each jet runs from the nozzle at radius 1.3 outward and down to y 0.8, the top of
            // the water disc, so it appears to fall into the basin.
            Beam(m, new Vector3(MathF.Cos(ang) * 1.3f, 1.05f, MathF.Sin(ang) * 1.3f),
                new Vector3(MathF.Cos(ang) * 2.2f, 0.8f, MathF.Sin(ang) * 2.2f), 0.06f, new Color(220, 235, 245));
        }
        // The central spout starts at y 2.7, the top of the bronze cap (2.4 + 0.3).
        Beam(m, new Vector3(0, 2.7f, 0), new Vector3(0, 3.1f, 0), 0.25f, new Color(220, 235, 245));
    });

    /// <summary>The memorial anchor on its granite plinth.</summary>
    private static List<VertexPositionColorNormal> CphAnchor => _cphAnchor ??= Make(m =>
    {
        var paint = new Color(30, 30, 34);   // dark iron
        // The plinth extends 3 below the origin, so it still meets the ground if the ground is
        // uneven.
        m.Box(new Vector3(-3f, -3f, -3f), new Vector3(3f, 2.6f, 3f), CphGranite);
        m.Box(new Vector3(-1.4f, 2.6f, -1.4f), new Vector3(1.4f, 3.2f, 1.4f), CphGranite); // pier
        Beam(m, new Vector3(0, 3.2f, 0), new Vector3(0, 8.2f, 0), 0.35f, paint);            // shank
        // The stock, crosswise near the top.
        Beam(m, new Vector3(-1.6f, 7.4f, 0), new Vector3(1.6f, 7.4f, 0), 0.25f, paint);
        Cylinder(m, new Vector3(0, 8.2f, 0), 0.35f, 0.15f, paint, 8, -1f);
        // The arc goes through angles from 0 to π in eight steps. x = -cos·1.6 and y = 4.6 -
        // sin·1.2, so it runs from (-1.6, 4.6) down to (0, 3.4) at k = 4 and back up to (1.6,
        // 4.6). Its low point sits just above the shank's base at 3.2.
        for (int k = 0; k < 8; k++)   // the arms, an arc of segments
        {
            float a = k * MathF.PI / 8f, b = (k + 1) * MathF.PI / 8f;
            Beam(m, new Vector3(-MathF.Cos(a) * 1.6f, 4.6f - MathF.Sin(a) * 1.2f, 0),
                new Vector3(-MathF.Cos(b) * 1.6f, 4.6f - MathF.Sin(b) * 1.2f, 0), 0.30f, paint);
        }
        // Each fluke is a wedge with its base (x 1.4 to 1.85, y 4.4) around the arm tip at ±1.6
        // and its top narrowing to x 1.6 to 1.7 at y 5.6. The eight corners are given as the
        // bottom four and then the top four, the same order as the other `Block` calls.
        foreach (float side in new[] { -1f, 1f })   // the flukes at each arm's tip
        {
            m.Block(new Vector3[]
            {
                new(side * 1.4f, 4.4f, -0.1f), new(side * 1.85f, 4.4f, -0.1f),
                new(side * 1.85f, 4.4f, 0.1f), new(side * 1.4f, 4.4f, 0.1f),
                new(side * 1.6f, 5.6f, -0.1f), new(side * 1.7f, 5.6f, -0.1f),
                new(side * 1.7f, 5.6f, 0.1f), new(side * 1.6f, 5.6f, 0.1f),
            }, paint);
        }
    });

    /// <summary>A glass-roofed canal boat for the Canal Cruise.</summary>
    private static List<VertexPositionColorNormal> CphCanalBoat => _cphCanalBoat ??= Make(m =>
    {
        var hull = new Color(30, 60, 110);
        var white = new Color(240, 240, 238);
        // The hull flares from a narrow bottom (x -10 to 9, z ±2) to a wider deck edge (±10.5,
        // ±2.5). The second colour is passed along with the hull colour.
        m.Block(new Vector3[]
        {
            new(-10, -1.2f, -2), new(9, -1.2f, -2), new(9, -1.2f, 2), new(-10, -1.2f, 2),
            new(-10.5f, 0.7f, -2.5f), new(10.5f, 0.7f, -2.5f), new(10.5f, 0.7f, 2.5f), new(-10.5f, 0.7f, 2.5f),
        }, hull, new Color(200, 195, 185));
        m.Box(new Vector3(-10.5f, 0.4f, -2.55f), new Vector3(10.5f, 0.75f, 2.55f), white);
        // Windows start every 1.4 from -8 while x < 8, which makes twelve, the last spanning 7.4
        // to 7.9.
        for (float x = -8f; x < 8f; x += 1.4f) // side windows
            m.Box(new Vector3(x, 0.7f, -2.1f), new Vector3(x + 0.5f, 1.3f, 2.1f), new Color(200, 60, 50));
        m.Box(new Vector3(-8.5f, 1.7f, -2.3f), new Vector3(8.5f, 1.8f, 2.3f), new Color(170, 200, 215));
        foreach (float x in new[] { -2.3f, 2.3f }) // glass-panel mullions
        {
            // Posts go at -8.5, -5.1, -1.7, 1.7, 5.1 and 8.5. The 8.6 bound keeps the sixth post
            // even if repeated float addition of 3.4 lands slightly above 8.5. Here the outer
            // loop's `x` is the z side of the cabin.
            for (float p = -8.5f; p <= 8.6f; p += 3.4f)
                Beam(m, new Vector3(p, 0.7f, x), new Vector3(p, 1.7f, x), 0.08f, new Color(230, 230, 230));
        }
        m.Blob(new Vector3(-9.6f, 1.3f, 0), new Vector3(0.22f, 0.5f, 0.22f), new Color(240, 200, 40), 1); // captain
        Beam(m, new Vector3(-10.4f, 0.7f, 0), new Vector3(-10.4f, 2.4f, 0), 0.06f, new Color(220, 220, 220));
        // The flag hangs from the top of the stern pole at x -10.4, flying 0.9 further aft and 0.6
        // deep.
        Flag(m, new Vector3(-10.4f, 2.4f, 0), new Vector3(-0.9f, 0, 0), new Vector3(0, -0.6f, 0), FlagKind.Denmark);
    });

    /// <summary>A cruise liner at berth with Danish flags — the cruise terminal backdrop.</summary>
    private static List<VertexPositionColorNormal> CphCruiseShip => _cphCruise ??= Make(m =>
    {
        var hull = new Color(244, 244, 242);
        var dark = new Color(40, 55, 80);
        var rail = new Color(60, 80, 105);
        // The main hull widens from ±10 at the keel (y -8) to ±14 at the deck (y 12).
        m.Block(new Vector3[]   // bow tapers; motion is +x
        {
            new(-92, -8, -10), new(84, -8, -10), new(84, -8, 10), new(-92, -8, 10),
            new(-96, 12, -14), new(90, 12, -14), new(90, 12, 14), new(-96, 12, 14),
        }, hull);
        // The bow block reuses the hull's four front corners at x 84 and 90, so there is no gap
        // between them. It narrows to ±0.5 at the stem (x 104 to 110).
        m.Block(new Vector3[]
        {
            new(84, -8, -10), new(104, 2, -0.5f), new(104, 2, 0.5f), new(84, -8, 10),
            new(90, 12, -14), new(110, 13, -0.5f), new(110, 13, 0.5f), new(90, 12, 14),
        }, hull);
        m.Box(new Vector3(-96.2f, -0.5f, -14.2f), new Vector3(90.2f, 1.2f, 14.2f), dark); // waterline stripe
        for (int d = 0; d < 6; d++)   // superstructure decks
        {
            // Deck d sits at y = 12 + 3.2d, with its aft end moving forward 3 per deck and its
            // front end moving back 4.5. For example, d = 0 spans -90 to 76 and d = 5 spans -75 to
            // 53.5. Decks 4 and 5 are also 1.5 narrower on each side.
            float y = 12 + d * 3.2f, x0 = -90 + d * 3, x1 = 76 - d * 4.5f;
            float h = 13.6f - (d > 3 ? 1.5f : 0);
            m.Box(new Vector3(x0, y, -h), new Vector3(x1, y + 3.2f, h), hull);
            // The window bands sit 0.04 outside the deck wall, so they aren't drawn in the same
            // plane as it.
            foreach (float s in new[] { -1f, 1f })
                m.Quad(new Vector3(x0 + 2, y + 0.9f, s * (h + 0.04f)), new Vector3(x1 - 2, y + 0.9f, s * (h + 0.04f)),
                    new Vector3(x1 - 2, y + 2.4f, s * (h + 0.04f)), new Vector3(x0 + 2, y + 2.4f, s * (h + 0.04f)), rail, new Vector3(0, 0, s));
        }
        foreach (float side in new[] { -1f, 1f })
        {
            // Lifeboats are every 9 from -70 while x < 60, making fifteen per side. `(int)x` gives
            // each one its own last `Blob` argument.
            for (float x = -70f; x < 60; x += 9)   // lifeboats
                m.Blob(new Vector3(x, 10.5f, side * 14.6f), new Vector3(3.6f, 1, 1.1f), new Color(240, 130, 30), (int)x);
            for (float x = -90f; x < 88; x += 4)   // passenger windows
                m.Quad(new Vector3(x, 4, side * 14.05f), new Vector3(x + 1.4f, 4, side * 14.05f),
                    new Vector3(x + 1.4f, 5.2f, side * 14.05f), new Vector3(x, 5.2f, side * 14.05f), rail, new Vector3(0, 0, side));
        }
        // The funnel casing rests on top of the highest deck, which ends at 12 + 5·3.2 + 3.2 =
        // 31.2.
        m.Box(new Vector3(52, 31, -15), new Vector3(60, 35, 15), hull);               // funnel casing
        // The dark band is on the funnel's forward (+x) face, just outside it at 60.05 and facing
        // +X.
        m.Quad(new Vector3(60.05f, 32, -14), new Vector3(60.05f, 32, 14),
            new Vector3(60.05f, 34.3f, 14), new Vector3(60.05f, 34.3f, -14), rail, Vector3.UnitX);
        // A block tapering upward, standing on the top deck further aft. The blue box below wraps
        // its upper part.
        m.Block(new Vector3[]
        {
            new(-60, 31, -5), new(-44, 31, -5), new(-44, 31, 5), new(-60, 31, 5),
            new(-64, 40, -4), new(-50, 40, -4), new(-50, 40, 4), new(-64, 40, 4),
        }, hull);
        m.Box(new Vector3(-64.4f, 37, -4.1f), new Vector3(-49.6f, 40.2f, 4.1f), new Color(30, 70, 140));
        Beam(m, new Vector3(54, 35, 0), new Vector3(54, 44, 0), 0.4f, hull);          // mast
        // The flagpole stands on the stern deck (y 12), near the hull's aft end at x -96.
        Beam(m, new Vector3(-95, 12, 0), new Vector3(-95, 18, 0), 0.15f, hull);
        Flag(m, new Vector3(-95, 18, 0), new Vector3(-3, 0, 0), new Vector3(0, -2, 0), FlagKind.Denmark);
    });
}

/*
 * Builds low-poly scenery as flat lists of VertexPositionColorNormal through MeshBuilder, using
 * Cylinder and Beam as the primitives that larger props are made from. Buildings, lamps, traffic
 * lights and neon gates are drawn at fixed local coordinates straight into the lit and glow
 * builders the caller passes in; anything that should shine goes to glow. Countryside props are
 * built once, on first use, into cached vertex lists in model space, and Append copies any such
 * list into a target builder through a world matrix. Building takes all its randomness from the
 * Random it is handed, so a given rng state always yields the same tower.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using PelveRen.Arcade.Games.SkyRings;

namespace PelveRen.Arcade.Games.OpenRoad;

public static class Props
{
    /// <summary>
    /// Cached vertex lists, one per countryside prop. Each stays null until its property is first
    /// read, and every later read returns that same list.
    /// </summary>
    static List<VertexPositionColorNormal> _palm;
    static List<VertexPositionColorNormal> _barn;
    static List<VertexPositionColorNormal> _silo;
    static List<VertexPositionColorNormal> _cow;
    static List<VertexPositionColorNormal> _bale;
    static List<VertexPositionColorNormal> _turbineTower;
    static List<VertexPositionColorNormal> _rotor;
    static List<VertexPositionColorNormal> _lighthouse;
    static List<VertexPositionColorNormal> _boat;
    static List<VertexPositionColorNormal> _umbrella;
    static List<VertexPositionColorNormal> _birch;
    static List<VertexPositionColorNormal> _bus;

    /// <summary>
    /// Copies src into dst without changing src. Positions go through the full world matrix, but
    /// normals use TransformNormal, which drops translation, and are then renormalised because any
    /// scale in world changes their length. A near-zero normal is left as it is so that Normalize
    /// never divides by zero. With a tint, the colour is lerped by amount: 0 keeps the source
    /// colour and 1 gives the pure tint.
    /// </summary>
    public static void Append(MeshBuilder dst, IReadOnlyList<VertexPositionColorNormal> src, Matrix world, Color? tint = null, float amount = 0f)
    {
        foreach (var v in src)
        {
            var n = Vector3.TransformNormal(v.Normal, world);
            if (n.LengthSquared() > 1e-12f) n.Normalize();
            dst.Vertices.Add(new VertexPositionColorNormal(
                Vector3.Transform(v.Position, world), tint.HasValue ? Color.Lerp(v.Color, tint.Value, amount) : v.Color, n));
        }
    }

    public static void Cylinder(MeshBuilder m, Vector3 bottom, float radius, float height, Color color, int sides = 8, float topRadius = -1f)
    {
        // A negative topRadius means a straight cylinder, and 0 closes the top to a point. The
        // shape has side quads and a top cap fan but no bottom cap.
        float tr = topRadius < 0 ? radius : topRadius;
        var t = bottom + new Vector3(0, height, 0);
        for (int i = 0; i < sides; i++)
        {
            float a0 = i * MathHelper.TwoPi / sides, a1 = (i + 1) * MathHelper.TwoPi / sides;
            var u = new Vector3(MathF.Cos(a0), 0, MathF.Sin(a0));
            var w = new Vector3(MathF.Cos(a1), 0, MathF.Sin(a1));
            // The side normal is the average of the two edge directions, which is not unit length:
            // with 8 sides it is about 0.92 long.
            m.Quad(bottom + u * radius, bottom + w * radius, t + w * tr, t + u * tr, color, (u + w) / 2);
            m.Triangle(t, t + u * tr, t + w * tr, color, Vector3.UnitY);
        }
    }

    /// <summary>A thin stick from a to b.</summary>
    public static void Beam(MeshBuilder m, Vector3 a, Vector3 b, float w, Color color)
    {
        // A zero-length stick adds nothing, which also keeps Normalize from producing NaN.
        var d = b - a; if (d.LengthSquared() < 1e-8) return; d.Normalize();
        // Crossing with UnitY degenerates when the stick is nearly vertical, so for those sticks
        // UnitX is used as the side direction instead.
        var side = MathF.Abs(d.Y) > 0.9f ? Vector3.UnitX : Vector3.Normalize(Vector3.Cross(d, Vector3.UnitY));
        var up = Vector3.Normalize(Vector3.Cross(side, d));
        var s = side * (w / 2) ;
        var u = up * (w / 2);
        // The cross-section is square, w on a side. The four corners at a come first and the four
        // at b follow, in the same winding.
        m.Block(new[] {
            a - s - u, a + s - u, a + s + u, a - s + u,
            b - s - u, b + s - u, b + s + u, b - s + u
        }, color);
    }

    /// <summary>A fountain's basin, rx by rz round at: a marble kerb 1 high along its rim and
    /// the water standing 0.8 up inside it.</summary>
    public static void FountainTier(Vector3 at, float rx, float rz, MeshBuilder m)
    {
        var marble = new Color(244, 242, 236);
        var water = new Color(80, 168, 186);
        const int sides = 24;
        for (int i = 0; i < sides; i++)
        {
            float a = i * MathHelper.TwoPi / sides, b = (i + 1) * MathHelper.TwoPi / sides;
            // The rim points lie on an ellipse with half-axes rx along X and rz along Z.
            Vector3 oa = new(MathF.Cos(a) * rx, 0, MathF.Sin(a) * rz), ob = new(MathF.Cos(b) * rx, 0, MathF.Sin(b) * rz);
            // The kerb is 0.7 thick, measured inward along each rim point's radius.
            Vector3 ia = oa * (1 - 0.7f / oa.Length()), ib = ob * (1 - 0.7f / ob.Length());
            // The kerb is 1 unit tall.
            var up = new Vector3(0, 1, 0);
            // The first four corners are the bottom (outer a, outer b, inner b, inner a) and the
            // last four are the same points raised by up.
            m.Block(new[] { at + oa, at + ob, at + ib, at + ia, at + oa + up, at + ob + up, at + ib + up, at + ia + up }, marble);
            // The water is a fan from the centre out to the kerb's inner edge, at height 0.8, so
            // it sits below the kerb top.
            m.Triangle(at + new Vector3(0, 0.8f, 0), at + ia + new Vector3(0, 0.8f, 0), at + ib + new Vector3(0, 0.8f, 0), water, Vector3.UnitY);
        }
    }

    /// <summary>A tapered tower of one to three boxes, each wall painted with
    /// windows (lit ones at night go to the glow mesh) and a ledge between tiers.</summary>
    public static void Building(MeshBuilder lit, MeshBuilder glow, float w, float d, float h,
                               Random rng, bool night, bool street = false, Color? neon = null)
    {
        // Some tall towers are glass showcases; the rest take a wall colour.
        bool showcase = h > 45 && rng.NextDouble() < 0.55 && neon == null;
        // A neon colour overrides both looks and gives a near-black wall. The short-circuit in the
        // showcase test means rng is only drawn when h > 45, so changing that order shifts every
        // later random pick.
        Color wall = neon != null ? new Color(16, 10, 30)
                   : showcase ? GlassColors[rng.Next(GlassColors.Length)]
                   : WallColors[rng.Next(WallColors.Length)];
        Color trim = showcase ? new Color(200, 205, 215) : Color.Lerp(wall, Color.White, 0.35f);
        Color fins = showcase ? Color.Lerp(wall, Color.White, 0.25f) : new Color(55, 70, 95);
        // For example, h = 70 gives 3 tiers, h = 40 gives 2 and h = 20 gives 1.
        int tiers = h > 60 ? 3 : h > 30 ? 2 : 1;
        float yTop = 0f;
        float wx = w, dz = d;
        for (int t = 0; t < tiers; t++)
        {
            // The first tier takes 0.55h and middle tiers take 0.3h, while the last tier takes
            // whatever height remains. Three tiers therefore split 0.55/0.3/0.15 and two tiers
            // split 0.55/0.45.
            float full = t == tiers - 1 ? h - yTop : h * (t == 0 ? 0.55f : 0.3f);
            float x0 = -wx / 2, x1 = wx / 2;
            // The street front is z = 0 and the building runs toward -Z. Upper tiers are centred
            // on the first tier's depth: with d = 20, tier two has dz = 15.6 and spans -2.2 to
            // -17.8.
            float z0 = t == 0 ? 0 : -(d - dz) / 2, z1 = z0 - dz;
            lit.Box(new Vector3(x0, yTop, z1), new Vector3(x1, yTop + full, z0), wall);
            // A ledge between tiers reads as a real building.
            lit.Box(new Vector3(x0 - 0.3f, yTop + full - 0.4f, z1 - 0.3f), new Vector3(x1 + 0.3f, yTop + full, z0 + 0.3f), trim);
            // The z bounds are passed back first, so inside Windows z0 is the back wall and z1 is
            // the street front.
            Windows(lit, glow, x0, x1, z1, z0, yTop, yTop + full, rng, night, fins,
                    street && t == 0, showcase, trim, neon);
            yTop += full;
            // This shrink also runs after the last tier, which is why the top size is divided back
            // out below.
            wx *= 0.78f; dz *= 0.78f;
        }
        float topX = wx / 0.78f, topZ = dz / 0.78f;
        // This works out to -d/2, the centre of the first tier's depth, for any number of tiers.
        float cz = -(d - topZ) / 2 - topZ / 2;

        // The rng draws here and below happen in a fixed order. Reordering them changes every
        // later result drawn from the same Random.
        if (rng.NextDouble() < 0.6) // an AC box
            lit.Box(new Vector3(-topX * 0.25f, yTop, cz - topZ * 0.2f), new Vector3(topX * 0.15f, yTop + 2.5f, cz + topZ * 0.15f), new Color(150, 150, 155));
        if (!showcase && h < 40 && rng.NextDouble() < 0.4)  // a lone water tower
        {
            var p = new Vector3(topX * 0.25f, yTop, cz);
            // i % 2 picks the leg's x offset and i / 2 its z offset, giving legs at (±0.8, ±0.8).
            for (int i = 0; i < 4; i++)
                Beam(lit, p + new Vector3(i % 2 * 1.6f - 0.8f, 0, i / 2 * 1.6f - 0.8f),
                          p + new Vector3(i % 2 * 1.6f - 0.8f, 2.5f, i / 2 * 1.6f - 0.8f), 0.15f, new Color(90, 70, 55));
            // The tank sits on the 2.5-high legs and ends at 4.9, which is where the roof cone
            // starts.
            Cylinder(lit, p + new Vector3(0, 2.5f, 0), 1.3f, 2.4f, new Color(125, 95, 70));
            lit.Cone(p + new Vector3(0, 4.9f, 0), 1.4f, 0.9f, 8, new Color(90, 75, 60));
        }
        if (h > 80) // aviation mast
        {
            Beam(lit, new Vector3(0, yTop, cz), new Vector3(0, yTop + h * 0.18f, cz), 0.5f, new Color(200, 200, 205));
            // The red tip light is added only at night, and only to glow.
            if (night) Beam(glow, new Vector3(0, yTop + h * 0.18f, cz), new Vector3(0, yTop + h * 0.18f + 0.8f, cz), 0.9f, new Color(255, 60, 60));
        }
        if (street && rng.NextDouble() < 0.6) // awning
        {
            var a = new[] { new Color(200, 50, 50), new Color(40, 120, 70), new Color(40, 80, 160), new Color(230, 170, 40) }[rng.Next(4)];
            // The awning spans 0.8 of the ground tier's width w and hangs 1.8 out over the street,
            // sloping down from 3.1 to 2.6 high, with a 0.2 thickness.
            lit.Block(new[] { new Vector3(-w * .4f, 3.1f, 0), new Vector3(w * .4f, 3.1f, 0), new Vector3(w * .4f, 2.6f, 1.8f), new Vector3(-w * .4f, 2.6f, 1.8f),
                              new Vector3(-w * .4f, 3.3f, 0), new Vector3(w * .4f, 3.3f, 0), new Vector3(w * .4f, 2.8f, 1.8f), new Vector3(-w * .4f, 2.8f, 1.8f) }, a);
        }
    }

    // One tier's external walls: front faces the street, the other three look out over the edges.
    static void Windows(MeshBuilder lit, MeshBuilder glow, float x0, float x1, float z0, float z1,
                        float yBottom, float yTop, Random rng, bool night, Color dayWindow, bool streetFront,
                        bool tower, Color trim, Color? neon = null)
    {
        // A neon colour replaces the warm window light.
        var lcol = neon ?? new Color(255, 215, 140);
        Color off = new(30, 34, 48);
        // The ground tier skips its first 3.3 for the ground floor, while upper tiers start 0.4
        // above their base. For a 0–22 tier, rows fall at 3.3, 6.6 and so on up to 19.8, which
        // makes six rows.
        for (float row = yBottom + (yBottom == 0 ? 3.3f : 0.4f); row + 1.6f < yTop - 0.5f; row += 3.3f)
        {
            if (tower) // showcase: horizontal bands, the floors read as glass slabs
            {
                // A trim band slightly wider than the tier marks each floor.
                lit.Box(new Vector3(x0 - 0.05f, row - 0.25f, z0 - 0.05f), new Vector3(x1 + 0.05f, row, z1 + 0.05f), trim);
                if (!night) continue;
                // At night, each of the four faces lights its whole row with a 0.45 chance. No
                // building extents are passed, so the strip spans the full tier edge.
                foreach (int f in new[] { 0, 1, 2, 3 })
                    if (rng.NextDouble() < 0.45)
                        Face(glow, f, x0, x1, z0, z1, row + 0.4f, row + 2.6f, 0.08f, lcol);
                continue;
            }
            // Faces are numbered 0 front (+Z), 1 right (+X), 2 back (-Z) and 3 left (-X).
            for (int f = 0; f < 4; f++)
            {
                if (f == 0 && streetFront)
                {  // a shopfront: a row of separate panes along the street side
                    // Panes are 1.5 wide on a 3 pitch. With w = 12 they start at -4.8, -1.8 and
                    // 1.2; the next pane would end at 5.7, past 5.4, so it is dropped.
                    for (float u = x0 + 1.2f; u + 1.5f < x1 - 0.6f; u += 3)
                    {
                        bool paneLit = night && rng.NextDouble() < 0.55;
                        (paneLit ? glow : lit).Quad(new Vector3(u, row + 0.9f, z1 + 0.05f), new Vector3(u + 1.5f, row + 0.9f, z1 + 0.05f),
                            new Vector3(u + 1.5f, row + 2.6f, z1 + 0.05f), new Vector3(u, row + 2.6f, z1 + 0.05f), paneLit ? lcol : night ? off : dayWindow, Vector3.UnitZ);
                    }
                    continue;
                }
                bool w = night && rng.NextDouble() < 0.5;
                // The strip stops 0.8 short of each corner, while the full-tier bounds passed as
                // extents put it on the actual wall plane.
                Face(w ? glow : lit, f, x0 + 0.8f, x1 - 0.8f, z0 + 0.8f, z1 - 0.8f, row + 0.9f, row + 2.5f, 0.05f,
                     w ? lcol : night ? off : dayWindow, x0, x1, z0, z1);
            }
        }
    }

    /// <summary>
    /// The NaN defaults mean "no extents given", in which case the strip bounds also fix which wall
    /// plane the quad lies on.
    /// </summary>
    static void Face(MeshBuilder m, int face, float x0, float x1, float z0, float z1, float y0, float y1, float off, Color color,
                     float bx0 = float.NaN, float bx1 = float.NaN, float bz0 = float.NaN, float bz1 = float.NaN)
    {
        // window strip inset a little off the wall (bx/bz are full-building extents to place on)
        float ax0 = float.IsNaN(bx0) ? x0 : bx0, ax1 = float.IsNaN(bx1) ? x1 : bx1;
        float az0 = float.IsNaN(bz0) ? z0 : bz0, az1 = float.IsNaN(bz1) ? z1 : bz1;
        // off pushes each quad out along its normal, so it sits just in front of the wall rather
        // than in the same plane. Any face value other than 0, 1 or 2 draws the left wall.
        switch (face)
        {
            case 0: m.Quad(new Vector3(x0, y0, az1 + off), new Vector3(x1, y0, az1 + off), new Vector3(x1, y1, az1 + off), new Vector3(x0, y1, az1 + off), color, Vector3.UnitZ); break;
            case 2: m.Quad(new Vector3(x0, y0, az0 - off), new Vector3(x1, y0, az0 - off), new Vector3(x1, y1, az0 - off), new Vector3(x0, y1, az0 - off), color, -Vector3.UnitZ); break;
            case 1: m.Quad(new Vector3(ax1 + off, y0, z0), new Vector3(ax1 + off, y0, z1), new Vector3(ax1 + off, y1, z1), new Vector3(ax1 + off, y1, z0), color, Vector3.UnitX); break;
            default: m.Quad(new Vector3(ax0 - off, y0, z0), new Vector3(ax0 - off, y0, z1), new Vector3(ax0 - off, y1, z1), new Vector3(ax0 - off, y1, z0), color, -Vector3.UnitX); break;
        }
    }

    // ----- street furniture -----

    public static void StreetLamp(MeshBuilder lit, MeshBuilder glow, bool night)
    {
        var metal = new Color(85, 90, 98);
        // A tapered pole ends at 7.5, and the arm reaches out to x = 1.6 to carry the head.
        Cylinder(lit, Vector3.Zero, 0.12f, 7.5f, metal, 6, 0.08f);
        Beam(lit, new Vector3(0, 7.4f, 0), new Vector3(1.6f, 7.7f, 0), 0.10f, metal);
        lit.Box(new Vector3(1.3f, 7.45f, -0.25f), new Vector3(2.1f, 7.75f, 0.25f), metal);
        // Bright at night, a pale dot by day.
        (night ? glow : lit).Box(new Vector3(1.38f, 7.38f, -0.18f), new Vector3(2.02f, 7.46f, 0.18f),
            night ? new Color(255, 225, 160) : new Color(220, 220, 210));
    }

    // A traffic light showing either green (low lamp) or red (high lamp).
    public static void TrafficLight(MeshBuilder lit, MeshBuilder glow, bool green)
    {
        var metal = new Color(60, 62, 68);
        // The lamp box lies on the housing's front (+Z) face at z 0.2–0.24, and it goes to glow
        // whether it is day or night.
        Cylinder(lit, Vector3.Zero, 0.1f, 4.2f, metal, 6); // the street-corner upright
        lit.Box(new Vector3(-0.3f, 3.2f, -0.2f), new Vector3(0.3f, 4.6f, 0.2f), new Color(30, 32, 36));
        // The lamp itself, on the front of the housing.
        glow.Box(new Vector3(-0.17f, green ? 3.35f : 4.15f, 0.2f), new Vector3(0.17f, green ? 3.7f : 4.5f, 0.24f),
                 green ? new Color(60, 255, 120) : new Color(255, 60, 50));
    }

    /// <summary>A neon gate over the road: two posts, a lintel and a thin white bar.</summary>
    public static void NeonGate(MeshBuilder glow, Color color)
    {
        var white = Color.White;
        // The posts stand at ±5.2 and the lintel overhangs them to ±5.45. The thin white bar runs
        // 0.8 below the lintel. Everything goes to glow.
        Beam(glow, new Vector3(-5.2f, 0, 0), new Vector3(-5.2f, 7.0f, 0), 0.5f, color);
        Beam(glow, new Vector3(5.2f, 0, 0), new Vector3(5.2f, 7.0f, 0), 0.5f, color);
        Beam(glow, new Vector3(-5.45f, 7.0f, 0), new Vector3(5.45f, 7.0f, 0), 0.5f, color);
        Beam(glow, new Vector3(-4.6f, 6.2f, 0), new Vector3(4.6f, 6.2f, 0), 0.15f, white);
    }
    // ----- the countryside -----

    public static List<VertexPositionColorNormal> Palm => _palm ??= Make(m =>
    {
        var trunk = new Color(45, 25, 55);
        var frond = new Color(25, 60, 70);
        var p = Vector3.Zero;
        for (int i = 0; i < 6; i++) // leaning trunk
        {
            // Each segment rises 1.5 and steps further toward +X, 0.075·i for segment i, so the
            // trunk bends over. After six segments the crown sits at (1.125, 9, 0).
            var q = p + new Vector3(0.25f * i * 0.3f, 1.5f, 0);
            Beam(m, p, q, 0.42f - i * 0.04f, trunk);
            p = q;
        }
        for (int i = 0; i < 7; i++) // seven drooping fronds
        {
            float a = i * MathHelper.TwoPi / 7;
            var dir = new Vector3(MathF.Cos(a), 0, MathF.Sin(a));
            var tip = p + dir * 2.2f + new Vector3(0, 0.6f, 0);
            var droop = p + dir * 4.2f + new Vector3(0, -1.2f, 0);
            var s = Vector3.Cross(dir, Vector3.UnitY) * 0.6f;
            m.Quad(p - s * 0.3f, tip - s, tip + s, p + s * 0.3f, frond, Vector3.UnitY);
            // Repeating droop folds this quad into a triangle that hangs down to the frond's tip.
            m.Quad(tip - s, droop, droop, tip + s, frond, Vector3.UnitY);
        }
    });

    public static List<VertexPositionColorNormal> Barn => _barn ??= Make(m =>
    {
        var r = new Color(165, 45, 40);    // barn red
        var trim = new Color(235, 230, 220);
        m.Box(new Vector3(-5, 0, -7), new Vector3(5, 5, 7), r);                       // body
        // The top four corners all lie on the x = 0 ridge at height 9, which turns the block into
        // a prism. The 0.5 and 0.3 overhangs make the eaves.
        m.Block(new[] { new Vector3(-5.5f, 5, -7.3f), new Vector3(5.5f, 5, -7.3f), new Vector3(5.5f, 5, 7.3f), new Vector3(-5.5f, 5, 7.3f),
                        new Vector3(0, 9, -7.3f), new Vector3(0, 9, -7.3f), new Vector3(0, 9, 7.3f), new Vector3(0, 9, 7.3f) }, new Color(70, 60, 60)); // gable roof
        // The gable triangles sit 0.02 outside the body's end faces at ±7. The door and its
        // bracing are layered further out at 7.05 and 7.1.
        m.Triangle(new Vector3(-5, 5, 7.02f), new Vector3(5, 5, 7.02f), new Vector3(0, 8.7f, 7.02f), r, Vector3.UnitZ); // gable wall, front end
        m.Quad(new Vector3(-2, 0, 7.05f), new Vector3(2, 0, 7.05f), new Vector3(2, 4, 7.05f), new Vector3(-2, 4, 7.05f), Color.Lerp(r, Color.Black, 0.2f), Vector3.UnitZ); // barn door
        Beam(m, new Vector3(-2, 0, 7.1f), new Vector3(2, 4, 7.1f), 0.25f, trim);  // door X bracing
        Beam(m, new Vector3(2, 0, 7.1f), new Vector3(-2, 4, 7.1f), 0.25f, trim);
        Beam(m, new Vector3(-2, 4, 7.1f), new Vector3(2, 4, 7.1f), 0.25f, trim);
        m.Triangle(new Vector3(-5, 5, -7.02f), new Vector3(5, 5, -7.02f), new Vector3(0, 8.7f, -7.02f), r, -Vector3.UnitZ);
    });

    public static List<VertexPositionColorNormal> Silo => _silo ??= Make(m =>
    {
        Cylinder(m, Vector3.Zero, 2.2f, 12, new Color(200, 200, 205), 10, -1);
        // The cone sits on the cylinder's top at height 12.
        m.Cone(new Vector3(0, 12, 0), 2.3f, 1.8f, 10, new Color(120, 125, 135));
    });

    // Round bale, lying on the ground.
    public static List<VertexPositionColorNormal> Bale => _bale ??= Make(m =>
    {
        var hay = new Color(215, 185, 100);
        // A barrel along X: ten quads around (side normals) with triangle caps on both ends.
        for (int i = 0; i < 10; i++)
        {
            float A = i * MathHelper.TwoPi / 10, B = (i + 1) * MathHelper.TwoPi / 10;
            // The circle lies in the YZ plane, centred 0.75 up with radius 0.75, so the bale
            // touches the ground. It runs from -0.6 to 0.6 along X.
            var y0 = new Vector3(0, 0.75f + MathF.Sin(A) * 0.75f, MathF.Cos(A) * 0.75f);
            var y1 = new Vector3(0, 0.75f + MathF.Sin(B) * 0.75f, MathF.Cos(B) * 0.75f);
            // The normal is the mid-edge point minus the centre, so it points outward but is not
            // unit length.
            m.Quad(y0 + new Vector3(-0.6f, 0, 0), y1 + new Vector3(-0.6f, 0, 0), y1 + new Vector3(0.6f, 0, 0), y0 + new Vector3(0.6f, 0, 0), hay, (y0 + y1) / 2 - new Vector3(0, .75f, 0));
            var cap = new Color(190, 160, 85);
            m.Triangle(new Vector3(.6f, .75f, 0), y0 + new Vector3(.6f, 0, 0), y1 + new Vector3(.6f, 0, 0), cap, Vector3.UnitX);
            m.Triangle(new Vector3(-.6f, .75f, 0), y0 + new Vector3(-.6f, 0, 0), y1 + new Vector3(-.6f, 0, 0), cap, -Vector3.UnitX);
        }
    });

    public static List<VertexPositionColorNormal> Cow => _cow ??= Make(m =>
    {
        var w = new Color(240, 238, 232);
        var spot = new Color(30, 30, 32);
        m.Box(new Vector3(-0.45f, 0.8f, -0.9f), new Vector3(0.45f, 1.5f, 0.9f), w);   // body
        // The patch is 0.01 wider than the body on each side, so it shows on the flanks.
        m.Box(new Vector3(-0.46f, 1.0f, -0.4f), new Vector3(0.46f, 1.45f, 0.2f), spot);
        // The head and pink muzzle sit toward +Z, so that is the way the cow faces.
        m.Box(new Vector3(-0.25f, 1.2f, 0.85f), new Vector3(0.25f, 1.65f, 1.4f), w);  // head
        m.Box(new Vector3(-0.2f, 1.2f, 1.38f), new Vector3(0.2f, 1.4f, 1.48f), new Color(230, 170, 170));
        foreach (var (lx, lz) in new[] { (-0.3f, -0.7f), (0.3f, -0.7f), (-0.3f, 0.7f), (0.3f, 0.7f) })
            m.Box(new Vector3(lx - 0.1f, 0, lz - 0.1f), new Vector3(lx + 0.1f, 0.85f, lz + 0.1f), spot);
    });

    public static List<VertexPositionColorNormal> TurbineTower => _turbineTower ??= Make(m =>
    {
        var c = new Color(235, 238, 240);
        // The pole narrows from radius 2.2 to 1.2 over its 70 height, and the nacelle caps it from
        // 69 to 72.
        Cylinder(m, Vector3.Zero, 2.2f, 70, c, 10, 1.2f);                 // tall pole
        m.Box(new Vector3(-1.4f, 69, -4.5f), new Vector3(1.4f, 72, 2.5f), c); // nacelle behind
    });

    // Three-blade rotor, tip at about 32m: made big so it reads from the road.
    public static List<VertexPositionColorNormal> Rotor => _rotor ??= Make(m =>
    {
        var w = new Color(240, 242, 245);
        for (int i = 0; i < 3; i++)
        {
            float a = i * MathHelper.TwoPi / 3;
            var dir = new Vector3(MathF.Cos(a), MathF.Sin(a), 0);
            var side = new Vector3(-dir.Y, dir.X, 0);
            // Each blade runs from 1 to 32 along dir at angles 0, 120 and 240 degrees. It narrows
            // from 2.4 to 0.6 across and thins from 0.6 to 0.2 deep.
            m.Block(new[] { dir * 1 - side * 1.2f + new Vector3(0, 0, -.3f), dir * 1 + side * 1.2f + new Vector3(0, 0, -.3f), dir * 32 + side * .3f + new Vector3(0, 0, -.1f), dir * 32 - side * .3f + new Vector3(0, 0, -.1f),
                            dir * 1 - side * 1.2f + new Vector3(0, 0, .3f), dir * 1 + side * 1.2f + new Vector3(0, 0, .3f), dir * 32 + side * .3f + new Vector3(0, 0, .1f), dir * 32 - side * .3f + new Vector3(0, 0, .1f) }, w);
        }
        m.Blob(new Vector3(0, 0, -0.6f), new Vector3(1.3f, 1.3f, 1.6f), w, 3);  // hub
    });

    public static List<VertexPositionColorNormal> Birch => _birch ??= Make(m =>
    {
        Cylinder(m, Vector3.Zero, 0.22f, 7, new Color(235, 232, 225), 6, 0.15f); // white trunk
        for (int i = 0; i < 4; i++) // four black bands
            m.Box(new Vector3(-0.23f, 1.2f + i * 1.4f, -0.1f), new Vector3(0.23f, 1.4f + i * 1.4f, 0.1f), new Color(40, 40, 40));
        m.Blob(new Vector3(0, 6.5f, 0), new Vector3(1.9f, 2.6f, 1.9f), new Color(140, 190, 80), 7);
        m.Blob(new Vector3(0.6f, 5.2f, 0.3f), new Vector3(1.3f, 1.6f, 1.3f), new Color(120, 175, 70), 9);
    });

    public static List<VertexPositionColorNormal> Lighthouse => _lighthouse ??= Make(m =>
    {
        m.Blob(new Vector3(0, 0.5f, 0), new Vector3(6, 3, 6), new Color(110, 105, 100), 11); // jetty
        for (int i = 0; i < 5; i++)
            Cylinder(m, new Vector3(0, 2 + i * 3.2f, 0), 2.4f - i * 0.25f, 3.2f,
                     i % 2 == 0 ? new Color(235, 235, 235) : new Color(200, 45, 40), 10, 2.4f - (i + 1) * 0.25f);
        Cylinder(m, new Vector3(0, 18, 0), 1.9f, 0.5f, new Color(40, 40, 45), 10, -1);  // lantern room
        m.Cone(new Vector3(0, 21.3f, 0), 1.6f, 1.6f, 10, new Color(200, 45, 40));
    });

    public static List<VertexPositionColorNormal> Boat => _boat ??= Make(m =>
    {
        var hull = new Color(240, 240, 245);
        // The bottom and top outlines both narrow toward -Z, and the top one comes almost to a
        // point at z = -4.5 to form the bow.
        m.Block(new[] { new Vector3(-0.9f, 0.6f, -3.2f), new Vector3(0.9f, 0.6f, -3.2f), new Vector3(1.4f, 1.4f, 3.0f), new Vector3(-1.4f, 1.4f, 3.0f),
                        new Vector3(-0.1f, 1.5f, -4.5f), new Vector3(0.1f, 1.5f, -4.5f), new Vector3(1.5f, 1.8f, 3.2f), new Vector3(-1.5f, 1.8f, 3.2f) }, hull);
        // sail on a mast, in profile
        Beam(m, new Vector3(0, 1.6f, -0.5f), new Vector3(0, 11, -0.5f), 0.18f, new Color(150, 120, 90));
        // Both sails lie in the x = 0 plane, and their normals face +X only.
        m.Triangle(new Vector3(0, 2.4f, -0.3f), new Vector3(0, 10.5f, -0.3f), new Vector3(0, 2.4f, 3.4f), new Color(250, 250, 250), Vector3.UnitX);
        m.Triangle(new Vector3(0, 2.4f, -0.7f), new Vector3(0, 9, -0.7f), new Vector3(0, 2.4f, -4), new Color(230, 90, 70), Vector3.UnitX); // jib
    });

    public static List<VertexPositionColorNormal> Umbrella => _umbrella ??= Make(m =>
    {
        Beam(m, Vector3.Zero, new Vector3(0, 2.3f, 0), 0.07f, new Color(220, 220, 220));
        for (int i = 0; i < 8; i++)
        {
            float a = i * MathHelper.TwoPi / 8, b = (i + 1) * MathHelper.TwoPi / 8;
            var c = i % 2 == 0 ? new Color(240, 240, 240) : new Color(230, 70, 60);
            // The eight canopy triangles alternate white and red, sloping from the 2.6 apex down
            // to a 1.3-radius rim at 2.1.
            m.Triangle(new Vector3(0, 2.6f, 0), new Vector3(MathF.Cos(a) * 1.3f, 2.1f, MathF.Sin(a) * 1.3f), new Vector3(MathF.Cos(b) * 1.3f, 2.1f, MathF.Sin(b) * 1.3f), c, Vector3.UnitY);
        }
    });

    public static List<VertexPositionColorNormal> Bus => _bus ??= Make(m =>
    {
        var body = new Color(210, 60, 50);
        m.Box(new Vector3(-1.25f, 0.4f, -6), new Vector3(1.25f, 3.1f, 6), body);   // tall single deck
        // The window band is 0.02 wider than the body on each side, so it shows on both flanks.
        m.Box(new Vector3(-1.27f, 1.5f, -5.5f), new Vector3(1.27f, 2.6f, 5.6f), new Color(50, 65, 85)); // windows, both sides
        m.Box(new Vector3(-1.2f, 0.9f, 5.95f), new Vector3(1.2f, 2.7f, 6.05f), new Color(50, 65, 85));  // and the rear pane
        // The four wheels sit at x ±1.15 and z ±4.
        foreach (float lz in new float[] { -4, 4 }) foreach (float lx in new float[] { -1.15f, 1.15f })
                m.Box(new Vector3(lx - .15f, 0, lz - .5f), new Vector3(lx + .15f, 0.9f, lz + .5f), new Color(25, 25, 28));
    });

    /// <summary>
    /// Runs the build into a new MeshBuilder and keeps only its Vertices list. That list is what
    /// the property then caches and shares.
    /// </summary>
    static List<VertexPositionColorNormal> Make(Action<MeshBuilder> build)
    {
        var m = new MeshBuilder();
        build(m);
        return m.Vertices;
    }

    /// <summary>
    /// Picked with rng.Next(Length), so adding or removing an entry changes which wall a given seed
    /// produces.
    /// </summary>
    public static readonly Color[] WallColors =
    {
        new Color(200, 195, 185), new Color(170, 160, 150), new Color(150, 90, 70), new Color(185, 120, 90),
        new Color(120, 125, 135), new Color(225, 215, 190), new Color(95, 100, 115), new Color(160, 175, 185),
        new Color(210, 200, 170)
    };

    /// <summary>
    /// Used only for showcase towers, and picked the same way as WallColors.
    /// </summary>
    public static readonly Color[] GlassColors =
    {
        new Color(70, 110, 150), new Color(60, 90, 110), new Color(90, 130, 140), new Color(110, 125, 150)
    };
}

/*
 * Builds the static scenery meshes for a Sydney circuit: a stepped memorial with a reflecting
 * pool, a tiered park fountain, a surf club on stilts with flags and beach-goers, a row of flags
 * and banners, and foam lines with surfers out on the water. Each property runs its drawing lambda
 * through Make only on its first read and keeps the resulting vertex list in its backing field, so
 * every later read returns that same list. Shapes are placed in fixed world units around a local
 * origin, and SydneyFlag is the one helper shared by the surf club and the flag row. Where random
 * scatter appears, a fixed seed gives the same layout on every build, provided the order of random
 * draws is kept.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using PelveRen.Arcade.Games.SkyRings;
using Microsoft.Xna.Framework;

namespace PelveRen.Arcade.Games.OpenRoad;

public static partial class Circuits
{
    // ---- Sydney: memorial — granite podium, stepped sandstone tower, buttresses on 4 faces, pool + tree rows. --
    private static List<VertexPositionColorNormal> SydneyAnzac => _sydneyAnzac ?? (_sydneyAnzac = Make(m =>
    {
        Color granite = new Color(196, 150, 140), sandstone = new Color(230, 214, 186), ochre = new Color(205, 140, 60);
        m.Box(new Vector3(-18f, 0f, -18f), new Vector3(18f, 3f, 18f), granite);                    // podium
        m.Box(new Vector3(-7f, 0f, 18f), new Vector3(7f, 2f, 22f), granite);                       // front steps
        // The tower rises in three sandstone tiers (y 3 to 24, 24 to 28, 28 to 30.5) with
        // half-widths 11, 9 and 6.5, and it starts at y 3 so it sits on the podium top.
        m.Box(new Vector3(-11f, 3f, -11f), new Vector3(11f, 24f, 11f), sandstone);                 // tower
        m.Box(new Vector3(-9f, 24f, -9f), new Vector3(9f, 28f, 9f), sandstone);
        m.Box(new Vector3(-6.5f, 28f, -6.5f), new Vector3(6.5f, 30.5f, 6.5f), sandstone);
        foreach (Vector3 face in new[] { Vector3.UnitZ, -Vector3.UnitZ, Vector3.UnitX, -Vector3.UnitX })
        {
            // side is the horizontal axis lying along the face: UnitZ gives (1,0,0), UnitX gives
            // (0,0,1) and -UnitZ gives (-1,0,0).
            Vector3 side = new Vector3(face.Z, 0f, face.X);
            // 11 is the tower's half-width, so wall is the centre of that face at ground level.
            Vector3 wall = face * 11f;
            // The panel sits 0.05 in front of the wall so it does not share a plane with the tower
            // face; it spans 5.2 wide, from y 6 to 22.
            m.Quad(wall + face * 0.05f - side * 2.6f + new Vector3(0f, 6f, 0f), wall + face * 0.05f + side * 2.6f + new Vector3(0f, 6f, 0f),
                wall + face * 0.05f + side * 2.6f + new Vector3(0f, 22f, 0f), wall + face * 0.05f - side * 2.6f + new Vector3(0f, 22f, 0f), ochre, face);   // window panel
            // Four buttresses per face, 16 in all, placed 5 and 10 units either side of the face
            // centre.
            foreach (float n in new[] { -5f, 5f, -10f, 10f })
            {
                Vector3 o = wall + side * n;
                Vector3 lo = o - side * 1.2f + new Vector3(0f, 3f, 0f);
                Vector3 hi = o + side * 1.2f + face * 2.4f + new Vector3(0f, 21f, 0f);
                // Min/Max reorder the corners because side and face can be negative; for face
                // -UnitZ and n 5, lo (-3.8,3,-11) and hi (-6.2,21,-13.4) become the box
                // (-6.2,3,-13.4) to (-3.8,21,-11).
                m.Box(Vector3.Min(lo, hi), Vector3.Max(lo, hi), sandstone);                         // buttress
                Vector3 statue = o + face * 1.2f + new Vector3(0f, 24f, 0f);
                Vector3 capLo = o - side * 1.1f + new Vector3(0f, 21f, 0f), capHi = o + side * 1.1f + face * 1.8f + new Vector3(0f, 22.5f, 0f);
                m.Box(Vector3.Min(capLo, capHi), Vector3.Max(capLo, capHi), sandstone);             // buttress cap
                // Only the inner pair (n = ±5) carries a figure, so there are 8 in all, with last
                // arguments 15 and 25.
                if (MathF.Abs(n) < 7f)
                    m.Blob(statue, new Vector3(0.9f, 1.5f, 0.9f), Color.Lerp(sandstone, Color.Black, 0.08f), (int)(n + 20f));   // seated figure
            }
        }
        m.Box(new Vector3(-7f, 0f, 24f), new Vector3(7f, 0.6f, 52f), granite);                     // pool rim
        // The water top at 0.65 rises just above the rim top at 0.6, so the surface shows over the
        // rim.
        m.Box(new Vector3(-6f, 0.3f, 25f), new Vector3(6f, 0.65f, 51f), new Color(70, 140, 180));  // reflecting pool
        // Seed 2 keeps the cone sizes the same on every build; each tree draws once, left row
        // first.
        var rng = new Random(2);
        foreach (int s in new[] { -1, 1 })
        {
            // z takes 26, 32.5, 39 and 45.5, giving four trees per side, at x ±10, just outside
            // the rim at ±7.
            for (float z = 26f; z < 52f; z += 6.5f)                                                 // tree rows along the pool
            {
                Vector3 t = new Vector3(s * 10, 0f, z);
                Props.Cylinder(m, t, 0.3f, 2f, new Color(110, 90, 70), 6, -1f);
                // The cone base at y 1.5 overlaps the trunk top, and its radius varies from 1.7 to
                // 2.0.
                m.Cone(t + new Vector3(0f, 1.5f, 0f), 1.7f + (float)rng.NextDouble() * 0.3f, 13f, 7, new Color(70, 120, 60), 0f);
            }
        }
    }));

    // City-park fountain: tiered stone basins, bronze figure groups and arcing water jets.
    private static List<VertexPositionColorNormal> SydneyArchibald => _sydneyArchibald ?? (_sydneyArchibald = Make(m =>
    {
        Color stone = new(200, 195, 186), water = new(110, 180, 215), spray = new(236, 246, 252);
        Vector3 f = new(0f, 0f, -6f);
        var foot = new JetFoot { c = f };
        Props.Cylinder(m, f, 11f, 1.1f, stone, 22, -1f);
        // The water cylinder is narrower (10.2) and slightly taller (1.2) than the stone one, so
        // it shows as a surface inside the stone rim.
        Props.Cylinder(m, f, 10.2f, 1.2f, water, 22, -1f);
        // The returned value is used as the stack's height: p adds it to the stack's base height
        // of 1.2, which puts the figure on top whatever the tiers add up to.
        float by = CityParts.Stack(m, f + new Vector3(0f, 1.2f, 0f), 8, new[] { (1.4f, 3.2f, stone), (2.6f, 2.2f, stone), (1f, 1.6f, stone) });
        Vector3 p = f + new Vector3(0f, 1.2f + by, 0f);
        // The first four corners form the base and the last four the top, which is a little wider,
        // giving a tapering body 3.4 high.
        m.Block(new[]{p + new Vector3(-0.5f, 0f, -0.3f), p + new Vector3(0.5f, 0f, -0.3f), p + new Vector3(0.5f, 0f, 0.3f), p + new Vector3(-0.5f, 0f, 0.3f),
            p + new Vector3(-0.6f, 3.4f, -0.35f), p + new Vector3(0.6f, 3.4f, -0.35f), p + new Vector3(0.6f, 3.4f, 0.35f), p + new Vector3(-0.6f, 3.4f, 0.35f)}, SydneyBronze);
        m.Blob(p + new Vector3(0f, 3.9f, 0f), new Vector3(0.38f, 0.45f, 0.38f), SydneyBronze, 1);            // central figure
        Props.Beam(m, p + new Vector3(0.5f, 3.2f, 0f), p + new Vector3(1.3f, 5.2f, 0.2f), 0.28f, SydneyBronze);
        Props.Beam(m, p + new Vector3(-0.5f, 3.2f, 0f), p + new Vector3(-1.8f, 2.6f, 0.4f), 0.28f, SydneyBronze);
        for (int i = 0; i < 3; i++)                                                                     // surrounding figure groups
        {
            // The groups stand at 90°, 210° and 330°; the first lands at f + (0,0,6.2), well
            // inside the 10.2 water radius.
            float a = MathF.PI * 0.5f + i * MathF.Tau / 3f;
            Vector3 h = f + new Vector3(MathF.Cos(a) * 6.2f, 0f, MathF.Sin(a) * 6.2f);
            m.Box(h + new Vector3(-1.2f, 1.1f, -1.2f), h + new Vector3(1.2f, 2.4f, 1.2f), stone);
            m.Blob(h + new Vector3(0f, 3.4f, 0f), new Vector3(0.8f, 1.1f, 0.7f), SydneyBronze, i + 3);
            m.Blob(h + new Vector3(0.6f, 3f, 0.4f), new Vector3(0.9f, 0.6f, 0.6f), SydneyBronze, i + 7);
            m.Blob(h + new Vector3(-0.2f, 4.7f, 0f), new Vector3(0.3f, 0.35f, 0.3f), SydneyBronze, i + 11);
        }
        for (int j = 0; j < 10; j++)                                                                   // water jets, each with a bronze piece at its foot
        {
            // Ten jets, 36° apart, with the first offset by 0.3 rad.
            float a = j * MathF.Tau / 10f + 0.3f;
            var dir = new Vector3(MathF.Cos(a), 0f, MathF.Sin(a));
            var jet = new JetDirection { dir = dir };
            for (int i = 0; i < 4; i++)
                Props.Beam(m, JetPoint(i / 4f, ref foot, ref jet), JetPoint((i + 1) / 4f, ref foot, ref jet), 0.22f, spray);
            // At radius 9.6 and height 1.2 the piece sits just inside the water edge, level with
            // the basin top.
            m.Blob(f + dir * 9.6f + new Vector3(0f, 1.2f, 0f), new Vector3(0.5f, 0.3f, 0.6f), SydneyBronze, j);
        }
        m.Blob(p + new Vector3(0f, -0.6f, 0f), new Vector3(2.8f, 0.8f, 2.8f), spray, 9);                    // foam halo low in the basin
    }));

    /// <summary>
    /// Beach surf club raised on four stilts, with flags, leaning banners and surfers spread over
    /// the sand.
    /// </summary>
    private static List<VertexPositionColorNormal> SydneySurfClub => _sydneySurfClub ?? (_sydneySurfClub = Make(m =>
    {
        // Seed 8 feeds the banner colours first and then the surfers, so adding or moving a draw
        // changes everything after it.
        var rng = new Random(8);
        Color blue = new(40, 90, 170);
        foreach (float x in new[] { -1.6f, 1.6f })
            foreach (float z in new[] { -1.6f, 1.6f })
                Props.Beam(m, new Vector3(x, 0f, z), new Vector3(x, 3.6f, z), 0.18f, Color.White);
        m.Box(new Vector3(-2.2f, 3.6f, -2.2f), new Vector3(2.2f, 6.2f, 2.2f), Color.White);
        // The band is 0.05 wider on each side than the white box, so it shows over the walls.
        m.Box(new Vector3(-2.25f, 4.6f, -2.25f), new Vector3(2.25f, 5.6f, 2.25f), blue);                       // band
        m.Box(new Vector3(-2.6f, 6.2f, -2.6f), new Vector3(2.6f, 6.5f, 2.6f), blue);                           // overhang
        // The ramp runs from the front edge of the floor (y 3.6, z 2.2) down to the ground at z 5.
        Props.Beam(m, new Vector3(0f, 3.6f, 2.2f), new Vector3(0f, 0f, 5f), 0.6f, new Color(150, 120, 90));   // timber ramp
        Props.Beam(m, new Vector3(1.8f, 6.5f, 0f), new Vector3(1.8f, 10f, 0f), 0.08f, Color.White);          // flagpole
        SydneyFlag(m, new Vector3(1.8f, 10f, 0f), 1.6f);
        // flagpoles + flags either side of the club
        foreach (float x in new[] { -14f, 14f })
        {
            Props.Beam(m, new Vector3(x, 0f, -6f), new Vector3(x, 4.5f, -6f), 0.08f, Color.White);
            SydneyFlag(m, new Vector3(x, 4.5f, -6f), 1.8f);
        }
        var banners = new[] { new Color(250, 250, 245), new Color(250, 200, 40), new Color(40, 160, 210),
                              new Color(230, 70, 60), new Color(120, 200, 120), new Color(250, 140, 40) };
        Props.Beam(m, new Vector3(4f, 1.8f, 1f), new Vector3(10f, 1.8f, 1f), 0.12f, new Color(150, 120, 90));
        // Seven banners, 0.85 apart from x 4.3 to 9.4; colours cycle through the six in banners,
        // so the seventh repeats the first.
        for (int i = 0; i < 7; i++)
        {
            float bx = 4.3f + i * 0.85f;
            // A thin slab 0.6 wide at the ground narrows to 0.4 at y 2.3, and its top leans 1.1
            // toward +z, onto the rail at z 1.
            m.Block(new[] { new Vector3(bx - 0.3f, 0f, 0.3f), new Vector3(bx + 0.3f, 0f, 0.3f), new Vector3(bx + 0.3f, 0f, 0.36f), new Vector3(bx - 0.3f, 0f, 0.36f),
                new Vector3(bx - 0.2f, 2.3f, 1.4f), new Vector3(bx + 0.2f, 2.3f, 1.4f), new Vector3(bx + 0.2f, 2.3f, 1.46f), new Vector3(bx - 0.2f, 2.3f, 1.46f) }, banners[i % banners.Length]);
        }
        // A few more banner stacks on the open ground around the club.
        foreach (var (cx, cz) in new[] { (-7f, -3f), (-5.5f, -3.4f), (8f, -8f), (20f, -2f) })
        {
            // Upright slabs 0.08 thick, 0.56 wide at the base and 0.36 at the 2.5 top, each with a
            // random colour.
            m.Block(new[]{ new Vector3(cx - 0.28f, 0f, cz), new Vector3(cx + 0.28f, 0f, cz), new Vector3(cx + 0.28f, 0f, cz + 0.08f), new Vector3(cx - 0.28f, 0f, cz + 0.08f),
                new Vector3(cx - 0.18f, 2.5f, cz), new Vector3(cx + 0.18f, 2.5f, cz), new Vector3(cx + 0.18f, 2.5f, cz + 0.08f), new Vector3(cx - 0.18f, 2.5f, cz + 0.08f) }, banners[rng.Next(banners.Length)]);
        }
        // A flat yellow slab at y 0.3, the same height as the board undersides.
        m.Box(new Vector3(-3f, 0.3f, -12f), new Vector3(-0.4f, 0.45f, -11.4f), new Color(250, 210, 40));
        // Scattered surfers and their boards on the sand.
        var boards = new[] { new Color(230, 60, 90), new Color(40, 150, 200), new Color(250, 200, 50), new Color(240, 240, 235), new Color(90, 180, 110) };
        var skins = new[] { new Color(235, 195, 165), new Color(215, 170, 135), new Color(170, 120, 85) };
        // Nine boards; x runs from about -24 to 26 in steps of 6 with up to 2 of jitter, and z
        // falls between -12 and -2.
        for (int i = 0; i < 9; i++)
        {
            float x = -24 + i * 6 + (float)rng.NextDouble() * 2, z = -2f - (float)rng.NextDouble() * 10f;
            m.Box(new Vector3(x - 0.5f, 0.3f, z - 0.9f), new Vector3(x + 0.5f, 0.36f, z + 0.9f), boards[rng.Next(boards.Length)]);   // surfboard lying on the sand
            // The number of draws changes per board: three more when a person is added, so the 70%
            // test shifts every later board's values.
            if (rng.NextDouble() < 0.7)                                                                  // someone stretched on their board
            {
                Color skin = skins[rng.Next(skins.Length)];
                m.Box(new Vector3(x - 0.22f, 0.36f, z - 0.75f), new Vector3(x + 0.22f, 0.56f, z + 0.5f), skin);  // body
                // The band is slightly wider than the body (0.24 against 0.22), so its colour
                // wraps around it.
                m.Box(new Vector3(x - 0.24f, 0.37f, z - 0.2f), new Vector3(x + 0.24f, 0.58f, z + 0.15f), boards[rng.Next(boards.Length)]);
                m.Blob(new Vector3(x, 0.5f, z + 0.72f), new Vector3(0.13f, 0.12f, 0.15f), skin, i);             // head
            }
        }
    }));

    /// <summary>
    /// Two horizontal bands, red above yellow, each 0.35·w tall, hang from top toward +x and face
    /// +Z; w 1.6 gives a 1.6 by 1.12 flag.
    /// </summary>
    private static void SydneyFlag(MeshBuilder m, Vector3 top, float w)
    {
        m.Quad(top, top + new Vector3(w, 0f, 0f), top + new Vector3(w, -w * 0.35f, 0f), top + new Vector3(0f, -w * 0.35f, 0f), new Color(220, 30, 40), Vector3.UnitZ);
        m.Quad(top + new Vector3(0f, -w * 0.35f, 0f), top + new Vector3(w, -w * 0.35f, 0f), top + new Vector3(w, -w * 0.7f, 0f), top + new Vector3(0f, -w * 0.7f, 0f), new Color(250, 215, 30), Vector3.UnitZ);
    }

    /// <summary>
    /// Two pole flags at x ±16 plus four upright banners.
    /// </summary>
    private static List<VertexPositionColorNormal> SydneyFlags => _sydneyFlags ?? (_sydneyFlags = Make(m =>
    {
        // Two pole-flags plus a row of upright banners.
        foreach (float x in new[] { -16f, 16f })
        {
            Props.Beam(m, new Vector3(x, 0f, -4f), new Vector3(x, 4.5f, -4f), 0.08f, Color.White);
            SydneyFlag(m, new Vector3(x, 4.5f, -4f), 1.8f);
        }
        Color[] cols = { new(250, 250, 245), new(250, 200, 40), new(40, 160, 210), new(230, 70, 60) };
        for (int i = 0; i < 4; i++)
        {
            // fx takes -6, -1.8, 2.4 and 6.6, and fz alternates between -2 and -5, which staggers
            // the banners.
            float fx = -6f + i * 4.2f, fz = -2f - (i % 2) * 3f;
            m.Block(new[] { new Vector3(fx - 0.28f, 0f, fz), new Vector3(fx + 0.28f, 0f, fz), new Vector3(fx + 0.28f, 0f, fz + 0.08f),
                new Vector3(fx - 0.28f, 0f, fz + 0.08f), new Vector3(fx - 0.18f, 2.5f, fz), new Vector3(fx + 0.18f, 2.5f, fz),
                new Vector3(fx + 0.18f, 2.5f, fz + 0.08f), new Vector3(fx - 0.18f, 2.5f, fz + 0.08f) }, cols[i]);
        }
    }));

    // Surf lines (white foam bands) and surfers on their boards out on the water.
    private static List<VertexPositionColorNormal> SydneySurfers => _sydneySurfers ?? (_sydneySurfers = Make(m =>
    {
        // Seed 12 makes the same surfer layout on every build; each surfer makes exactly five
        // draws.
        var rng = new Random(12);
        Color foam = new(244, 248, 250);
        // Three foam lines centred on x = 0, each with a lower, shorter band behind it.
        foreach (var (z, len) in new[] { (30f, 90f), (14f, 70f), (-6f, 110f) })
        {
            m.Box(new Vector3(-len / 2f, -0.5f, z), new Vector3(len / 2f, 0.35f, z + 2.2f), foam);
            // The band behind is inset 6 on the left and 8 on the right and tinted 40% toward
            // blue; for len 90 it runs from -39 to 37.
            m.Box(new Vector3(-len / 2f + 6f, -0.5f, z + 2.2f), new Vector3(len / 2f - 8f, 0.2f, z + 4f), Color.Lerp(foam, new Color(80, 170, 210), 0.4f));
        }
        var pals = new[] { new Color(250, 250, 245), new Color(250, 200, 40), new Color(40, 160, 210), new Color(230, 70, 60) };
        var wetsuits = new[] { new Color(25, 25, 30), new Color(30, 40, 70) };
        for (int i = 0; i < 9; i++)
        {
            // x runs from -45 to 47 in steps of 11 with up to 4 of jitter, z falls between -20 and
            // 10, and r is a yaw jitter of ±0.4 rad.
            float x = -45 + i * 11 + (float)rng.NextDouble() * 4f, z = -20f + (float)rng.NextDouble() * 30f, r = (float)rng.NextDouble() * 0.8f - 0.4f;
            var mb = new MeshBuilder();
            mb.Box(new Vector3(-0.3f, -0.1f, -1.1f), new Vector3(0.3f, 0.12f, 1.1f), pals[rng.Next(pals.Length)]); // board
            Color suit = wetsuits[rng.Next(wetsuits.Length)];
            // Surfers 0, 3 and 6 sit up; the other six use the second branch.
            if (i % 3 == 0)
            { // seated on the board
                foreach (float dx in new[] { -0.15f, 0.15f }) Props.Beam(mb, new Vector3(dx, 0.1f, dx * 3f), new Vector3(dx * 0.4f, 0.9f, 0f), 0.18f, suit);
                mb.Box(new Vector3(-0.22f, 0.9f, -0.15f), new Vector3(0.22f, 1.5f, 0.15f), suit);                      // torso
                Props.Beam(mb, new Vector3(0f, 1.4f, 0f), new Vector3(0.9f, 1.3f, 0.2f), 0.12f, suit);                   // arms
                Props.Beam(mb, new Vector3(0f, 1.4f, 0f), new Vector3(-0.9f, 1.25f, -0.2f), 0.12f, suit);
                mb.Blob(new Vector3(0f, 1.7f, 0f), new Vector3(0.13f, 0.14f, 0.13f), new Color(215, 170, 135), i);      // head
            }
            else
            { // lying on the board
                mb.Box(new Vector3(-0.22f, 0.1f, -0.2f), new Vector3(0.22f, 0.8f, 0.15f), suit);
                mb.Blob(new Vector3(0f, 1f, 0f), new Vector3(0.13f, 0.14f, 0.13f), new Color(215, 170, 135), i);
            }
            // Each surfer is built around the origin in its own builder, then rotated and moved
            // into place. Rotating by π/2 turns the board's length from z onto x, parallel to the
            // foam lines, and r adds the tilt. Rotation comes before translation in the product,
            // so the turn happens about the surfer's own centre.
            Props.Append(m, mb.Vertices, Matrix.CreateRotationY(r + MathF.PI / 2f) * Matrix.CreateTranslation(x, 0f, z), null, 0f);
        }
    }));
}

/*
 * Builds the static meshes for a set of harbour and Japanese landmarks, and holds small drawing
 * helpers for signs and facades. Each landmark property runs its builder lambda through Make on
 * first access and keeps the result in its backing field through ??=, so later reads return that
 * same list. The lambdas only add boxes, quads, blobs, beams and cylinders to the builder they
 * receive, with every coordinate fixed in the code. The helpers at the end write into a
 * MeshBuilder passed by the caller and keep no state between calls.
 */
namespace PelveRen.Arcade.Games.OpenRoad;

using Microsoft.Xna.Framework;
using PelveRen.Arcade.Games.SkyRings;

public static partial class Circuits
{
    // Sydney: sandstone base and rocks, a cream pool deck with lane lines, foam along the
    // edge and a white clubhouse carrying ICEBERGS lettering.
    static List<VertexPositionColorNormal> SydneyIcebergs => _sydneyIcebergs ??= Make(m =>
    {
        var rock = new Color(150, 120, 88);
        var cream = new Color(226, 226, 220);
        var teal = new Color(70, 185, 215);
        var deep = new Color(30, 90, 160);
        var foam = new Color(244, 248, 250);
        m.Box(new(-55, -10, -24), new(36, 4.6f, 16), rock);           // sandstone base
        // Five rocks, each darkened 10% toward black; the x coordinate truncated to int is the
        // last argument, so each rock gets its own value, e.g. -50 for the first.
        foreach (var (x, z, r) in new[] { (-50f, 12f, 9f), (-40f, 18f, 7f), (30f, 14f, 6f), (-56f, -10f, 10f), (36f, -18f, 7f) })
            m.Blob(new(x, 4.2f, z), new(r, 4.5f, r * 0.8f), Color.Lerp(rock, Color.Black, 0.1f), (int)x);

        m.Box(new(-28, 4.6f, -16), new(28, 5.6f, 4), cream);         // pool deck, teal water
        // Water is inset 1.5 from each deck edge, and its top at 5.62 sits just above the deck top
        // at 5.6, so the two surfaces never coincide.
        m.Box(new(-26.5f, 4.7f, -14.5f), new(26.5f, 5.62f, 2.5f), teal);
        // Stripes 0.25 deep at z = -12.4, -10.3, … 2.3, eight in all, lifted to 5.63 so they lie
        // over the water.
        for (float z = -12.4f; z < 2.4f; z += 2.1f)
            m.Quad(new(-25, 5.63f, z), new(25, 5.63f, z), new(25, 5.63f, z + 0.25f), new(-25, 5.63f, z + 0.25f), deep, Vector3.Up);
        m.Box(new(-28, 4.6f, 5), new(-6, 5.6f, 13), cream);            // second, smaller pool
        m.Box(new(-26.5f, 4.7f, 6.4f), new(-7.5f, 5.62f, 11.6f), Color.Lerp(teal, Color.White, 0.2f));
        // Nine foam blobs at s = -26, -20, … 22 along the deck's front edge, with s + 40 as the
        // last argument.
        for (float s = -26; s < 27; s += 6f)
            m.Blob(new(s, 5.2f, -16.5f), new(3.6f, 1.6f + (s % 12 == 0 ? 1.4f : 0), 1.6f), foam, (int)s + 40);

        // White clubhouse with blue window bands on two faces
        m.Box(new(-55, 4.6f, -16), new(-31, 18.2f, 14), Color.White);
        m.Box(new(-31, 4.6f, -16), new(-28, 12.2f, 14), Color.White);
        // Each value lifts a 1.6-high band above the base at 4.6, so the bands run 7.6–9.2,
        // 12.2–13.8 and 16.2–17.8.
        foreach (var p in new[] { 3f, 7.6f, 11.6f })
        {
            // Bands sit 0.05 outside their faces, at x = -30.95 and z = 14.05, with normals set to
            // match each face.
            m.Quad(new(-30.95f, 4.6f + p, -14), new(-30.95f, 4.6f + p, 12), new(-30.95f, 4.6f + p + 1.6f, 12),
                new(-30.95f, 4.6f + p + 1.6f, -14), new(60, 120, 180), Vector3.UnitX);
            m.Quad(new(-53, 4.6f + p, 14.05f), new(-33, 4.6f + p, 14.05f), new(-33, 4.6f + p + 1.6f, 14.05f),
                new(-53, 4.6f + p + 1.6f, 14.05f), new(60, 120, 180), Vector3.UnitZ);
        }
        m.Box(new(-56, 18.2f, -17), new(-30, 18.8f, 15), new(40, 90, 160));           // roof fascia
        // The lettering goes into its own builder so it can be turned and placed as a whole before
        // it is appended.
        var text = new MeshBuilder();
        DubaiText(text, "ICEBERGS", new(0, 14.6f, 0), 0.5f, new(40, 90, 160));
        // XNA matrices apply left to right: the quarter turn about Y comes first and turns +Z into
        // +X, so lettering facing +Z ends up facing +X, then the translation moves it to x =
        // -30.9, just outside the wing.
        Props.Append(m, text.Vertices, Matrix.CreateRotationY(MathF.PI / 2) * Matrix.CreateTranslation(-30.9f, 0, -1), null);

        for (int i = 0; i < 5; i++)          // small props on the deck
        {
            // % binds as tightly as *, so the offset is (i·2.1·1.4) % 14; it never reaches 14,
            // giving z = -11.3, -8.36, -5.42, -2.48 and 0.46 for x = -18 to 18.
            float x = -18 + i * 9, z = -11.3f + i * 2.1f * 1.4f % 14;
            m.Box(new(x - 0.9f, 5.58f, z - 0.2f), new(x + 0.9f, 5.7f, z + 0.2f), new Color(215, 170, 135));
            m.Box(new(x - 1.1f, 5.6f, z - 0.15f), new(x - 0.75f, 5.8f, z + 0.15f), i % 2 == 0 ? new(250, 200, 40) : new(220, 40, 50));
        }
    });

    // Tokyo: latticed transmitting tower with observation decks.
    static List<VertexPositionColorNormal> TokyoTower => _tokyoTower ??= Make(m =>
    {
        var orange = new Color(232, 85, 40);
        var white = new Color(240, 240, 238);
        var p = new Vector3(0, 0, -40);
        // Ten heights give nine lattice sections, each between two neighbouring heights, coloured
        // orange, white, orange… from the bottom.
        float[] levels = { 0, 45, 80, 112, 140, 165, 190, 210, 230, 250 };
        for (int i = 0; i < levels.Length - 1; i++)
            CityParts.Lattice(m, p + new Vector3(0, levels[i], 0), p + new Vector3(0, levels[i + 1], 0),
                    Taper(levels[i]), Taper(levels[i + 1]), i % 2 == 0 ? orange : white, 3, 0.5f);
        for (int f = 0; f < 4; f++)          // four arches around the base
        {
            float a = f * MathF.PI / 2;
            // o points outward from the tower and t is o turned a quarter turn in the ground
            // plane; for f = 0, o = (0,0,1) and t = (1,0,0).
            var o = new Vector3(MathF.Sin(a), 0, MathF.Cos(a)); var t = new Vector3(o.Z, 0, -o.X);
            for (int k = 0; k < 8; k++)
            {
                // u and v step from -1 to 1 in quarters, and each beam is a chord of a semicircle
                // of radius 30 centred 36 out, peaking at 30 high at u = 0; at u = ±1, 1 − u² is
                // exactly zero.
                float u = -1f + k / 4f, v = -1f + (k + 1) / 4f;
                Props.Beam(m, p + o * 36 + t * u * 30 + new Vector3(0, 30 * MathF.Sqrt(1 - u * u), 0),
                    p + o * 36 + t * v * 30 + new Vector3(0, 30 * MathF.Sqrt(1 - v * v), 0), 1.2f, orange);
            }
        }
        m.Box(p + new Vector3(-22, 120, -22), p + new Vector3(22, 132, 22), new Color(200, 205, 210));   // main deck
        m.Box(p + new Vector3(-23, 128, -23), p + new Vector3(23, 129, 23), new(70, 90, 110));
        m.Box(p + new Vector3(-9, 222, -9), p + new Vector3(9, 228, 9), new Color(200, 205, 210));       // second deck
        Props.Beam(m, p + new Vector3(0, 250, 0), p + new Vector3(0, 285, 0), 1.2f, white);              // mast
        Props.Beam(m, p + new Vector3(0, 262, 0), p + new Vector3(0, 274, 0), 1.6f, orange);
    });

    // Tokyo Skytree: braced shell around a tapered trunk, two decks and the radio mast.
    static List<VertexPositionColorNormal> Skytree => _skytree ??= Make(m =>
    {
        var steel = new Color(222, 230, 238);
        var lattice = new Color(70, 85, 105);
        // Twelve columns around the shell; each 30-high step from y = 0 to 270 gets an upright
        // from p0 to p2 at one angle and a thinner diagonal from p0 to p1 reaching the next
        // column, 120 of each.
        for (int seg = 0; seg < 12; seg++)
        {
            float a0 = seg * MathF.PI * 2 / 12, a1 = (seg + 1) * MathF.PI * 2 / 12;
            for (float y = 0; y < 300; y += 30)
            {
                var p0 = new Vector3(MathF.Cos(a0) * SkytreeRadius(y), y, MathF.Sin(a0) * SkytreeRadius(y));
                var p1 = new Vector3(MathF.Cos(a1) * SkytreeRadius(y + 30), y + 30, MathF.Sin(a1) * SkytreeRadius(y + 30));
                var p2 = new Vector3(MathF.Cos(a0) * SkytreeRadius(y + 30), y + 30, MathF.Sin(a0) * SkytreeRadius(y + 30));
                Props.Beam(m, p0, p2, 1.4f, steel);
                Props.Beam(m, p0, p1, 0.6f, steel);
            }
        }
        Props.Cylinder(m, Vector3.Zero, 8, 300, new Color(200, 210, 220), 12, 7f);               // trunk
        // Start heights follow on from the parts below: 240 plus 14 gives the ring at 254, and 348
        // plus 2 gives the mast base at 350.
        Props.Cylinder(m, new(0, 240, 0), 18, 14, lattice, 16);                                  // design wreath
        Props.Cylinder(m, new(0, 254, 0), 18, 2, steel, 16, 12);
        Props.Cylinder(m, new(0, 300, 0), 8, 50, steel, 12, 6);                                  // observation deck
        Props.Cylinder(m, new(0, 340, 0), 12, 8, lattice, 16);
        Props.Cylinder(m, new(0, 348, 0), 12, 2, steel, 16, 7);
        Props.Cylinder(m, new(0, 350, 0), 5, 90, steel, 8, 1.5f);                                // radio mast
    });

    // Kaminarimon: vermilion gate under a tiled roof, guardian niches and the big red lantern.
    static List<VertexPositionColorNormal> Kaminarimon => _kaminarimon ??= Make(m =>
    {
        m.Box(new(-6.5f, 0, -4), new(6.5f, 0.6f, 0), new Color(150, 145, 140));
        // Eight posts, four across in two rows, rising from the 0.6 slab to 7.1, just into the
        // beam that starts at 7.
        foreach (float x in new[] { -6f, -2.4f, 2.4f, 6f })
            foreach (float z in new[] { -3.5f, -0.5f })
                Props.Cylinder(m, new(x, 0.6f, z), 0.35f, 6.5f, Vermilion, 8);
        m.Box(new(-6.6f, 7, -4), new(6.6f, 8.2f, 0), Vermilion);
        CityParts.Roof(m, -6.6f, 6.6f, -4, 0, 8.2f, 3.6f, 1.8f, JapanTiles, 0.6f);
        foreach (float x in new[] { -4.2f, 4.2f })
        {
            m.Box(new(x - 1.6f, 0.6f, -3.4f), new(x + 1.6f, 5.5f, -0.6f), new Color(40, 35, 32));
            m.Blob(new(x, 3.2f, -1.3f), new(0.8f, 2, 0.6f), new Color(120, 40, 30), 3);
        }
        // The lantern spans y 2.4 to 6.4 and its front reaches z -0.25, where the dark panel below
        // sits; the two cylinders cap its bottom and top.
        m.Blob(new(0, 4.4f, -2), new(1.75f, 2, 1.75f), new(200, 30, 30), 8);     // the lantern
        Props.Cylinder(m, new(0, 2.3f, -2), 1.3f, 0.35f, new(30, 25, 22), 12);
        Props.Cylinder(m, new(0, 6.2f, -2), 1.3f, 0.35f, new(30, 25, 22), 12);
        m.Box(new(-1.2f, 3.6f, -0.3f), new(1.2f, 5.2f, -0.25f), new(30, 25, 22));
    });

    // Five-storey pagoda on a stone plinth, each storey smaller, topped by a ringed finial.
    static List<VertexPositionColorNormal> Pagoda => _pagoda ??= Make(m =>
    {
        m.Box(new(-7, 0, -7), new(7, 1.2f, 7), new Color(170, 165, 158));
        // y tracks the base of the next storey and half its half-width, starting on top of the 1.2
        // plinth.
        float y = 1.2f, half = 5f;
        for (int s = 0; s < 5; s++)
        {
            // The ground storey is 5 high, the rest 3.6; after each one y climbs by the height
            // plus 0.6 and half shrinks 10%, so half goes 5, 4.5, 4.05, 3.645, 3.28 and y ends at
            // 23.6.
            float h = s == 0 ? 5f : 3.6f;
            m.Box(new(-half, y, -half), new(half, y + h, half), Vermilion);
            // Pale door panel on the +Z face, 0.02 proud, 40% of the half-width to either side and
            // inset from the storey's top and bottom.
            m.Quad(new(-half * 0.4f, y + 0.5f, half + 0.02f), new(half * 0.4f, y + 0.5f, half + 0.02f),
                new(half * 0.4f, y + h - 0.6f, half + 0.02f), new(-half * 0.4f, y + h - 0.6f, half + 0.02f),
                new(230, 225, 210), Vector3.UnitZ);
            CityParts.Roof(m, -half, half, -half, half, y + h, 1.6f, 2.6f, JapanTiles, 0.7f);
            y += h + 0.6f; half *= 0.9f;
        }
        Props.Cylinder(m, new(0, y + 0.5f, 0), 0.25f, 10, new Color(150, 120, 60), 6);
        // Nine rings stacked 0.8 apart, from y + 1.5 up to y + 7.9, around the finial pole.
        for (int i = 0; i < 9; i++)
            Props.Cylinder(m, new(0, y + 1.5f + i * 0.8f, 0), 0.75f, 0.18f, new Color(170, 135, 70), 8);
    });

    // Torii: vermilion posts on black shoes, a tie beam, a centre strut and a curved
    // two-layer lintel.
    static List<VertexPositionColorNormal> Torii => _torii ??= Make(m =>
    {
        foreach (float x in new[] { -7.6f, 7.6f })
        {
            Props.Cylinder(m, new(x, 0, 0), 0.75f, 13, Vermilion, 10, 0.62f);    // uprights
            Props.Cylinder(m, new(x, 0, 0), 1, 1, new Color(40, 35, 32), 10);    // shoe
        }
        m.Box(new(-10.5f, 10.4f, -0.5f), new(10.5f, 11.4f, 0.5f), Vermilion);    // nuki
        m.Box(new(-0.5f, 11.4f, -0.4f), new(0.5f, 13.2f, 0.4f), Vermilion);      // centre strut
        for (int i = 0; i < 8; i++)                                              // curved lintel in eight segments
        {
            // x0 steps by 25/8 = 3.125, so the eight segments span -12.5 to 12.5.
            float x0 = -12.5f + i * 25 / 8f, x1 = x0 + 3.125f;
            // The rise is 0.007·x², zero at the centre and about 1.09 at the ends (0.007 × 12.5² ≈
            // 1.094), curving the lintel upward.
            float y0 = 13.2f + 0.02f * x0 * x0 * 0.35f, y1 = 13.2f + 0.02f * x1 * x1 * 0.35f;
            // Block takes the four bottom corners, then the four top ones; this layer is 1.1 thick
            // and flares from ±0.8 to ±0.9 in z.
            m.Block(new[] { new Vector3(x0, y0, -0.8f), new(x1, y1, -0.8f), new(x1, y1, 0.8f), new(x0, y0, 0.8f),
                    new(x0, y0 + 1.1f, -0.9f), new(x1, y1 + 1.1f, -0.9f), new(x1, y1 + 1.1f, 0.9f), new(x0, y0 + 1.1f, 0.9f) },
                Vermilion);
            // The black cap starts on the lower layer's top corners, so the two meet without a
            // gap, and adds 0.5 while flaring to ±1.
            m.Block(new[] { new Vector3(x0, y0 + 1.1f, -0.9f), new(x1, y1 + 1.1f, -0.9f), new(x1, y1 + 1.1f, 0.9f), new(x0, y0 + 1.1f, 0.9f),
                    new(x0, y0 + 1.6f, -1), new(x1, y1 + 1.6f, -1), new(x1, y1 + 1.6f, 1), new(x0, y0 + 1.6f, 1) },
                new Color(30, 28, 28));
        }
    });

    // Castle: sloped stone base, three shrinking white storeys under tiled roofs, and
    // pines along the top of the wall.
    static List<VertexPositionColorNormal> Yagura => _yagura ??= Make(m =>
    {
        var wall = new Color(150, 148, 140);
        var white = new Color(245, 244, 238);
        // The 120 × 46 footprint draws in by 4 on every side up to the top at 13, giving sloped
        // walls.
        m.Block(new[] { new Vector3(-60, 0, -40), new(60, 0, -40), new(60, 0, 6), new(-60, 0, 6),
                new(-56, 13, -36), new(56, 13, -36), new(56, 13, 2), new(-56, 13, 2) },
            wall);
        float y = 13f, halfX = 9f, halfZ = 7f;
        for (int s = 0; s < 3; s++)
        {
            m.Box(new(-halfX, y, -15 - halfZ), new(halfX, y + 4.5f, -15 + halfZ), white);
            CityParts.Roof(m, -halfX, halfX, -15 - halfZ, -15 + halfZ, y + 4.5f, 1.8f, 1.6f, JapanTiles, 0.5f);
            // Each storey is 4.5 high with 1.1 left for its roof; both half-widths shrink to 78%,
            // so halfX goes 9, 7.02, 5.48 and storeys start at 13, 18.6 and 24.2.
            y += 5.6f; halfX *= 0.78f; halfZ *= 0.78f;
        }
        // Candidates are x = -50, -38, … 46; the test drops -14, -2 and 10, leaving six pines
        // clear of the keep.
        for (float x = -50f; x < 51f; x += 12f)              // pines along the wall top
            if (MathF.Abs(x) > 14f)
            {
                Props.Beam(m, new(x, 13, -3), new(x + 1, 18, -3), 0.4f, new(90, 70, 55));
                m.Blob(new(x + 1, 19, -3), new(3, 1.4f, 2.6f), new(45, 80, 50), (int)x + 99);
            }
    });

    // Seven-segment letters built from flat bars, one glyph cell per character.
    static void TokyoLetters(MeshBuilder m, string text, float x, float y, float w, float h, float z, Color color)
    {
        float t = w * 0.24f;
        foreach (char c in text)
        {
            // Bits: 1 top, 2 upper right, 4 lower right, 8 bottom, 16 lower left, 32 upper left,
            // 64 middle. 'H' is 118 = 2+4+16+32+64; any unlisted character maps to 0 and leaves an
            // empty cell that still advances.
            int b = c switch
            { '0' => 63, '1' => 6, '9' => 111, 'S' => 109, 'H' => 118, 'I' => 6, 'B' => 124,
              'U' => 62, 'Y' => 110, 'A' => 119, _ => 0 };
            // Bar reads b and x from the current iteration, so it draws only set bits, in the
            // current cell.
            void Bar(int bit, float x0, float y0, float x1, float y1)
            {
                if ((b & bit) != 0)
                    m.Quad(new(x + x0, y + y0, z), new(x + x1, y + y0, z), new(x + x1, y + y1, z), new(x + x0, y + y1, z),
                        color, Vector3.UnitZ);
            }
            Bar(1, 0, h - t, w, h); Bar(2, w - t, h / 2, w, h); Bar(4, w - t, 0, w, h / 2);
            Bar(8, 0, 0, w, t); Bar(16, 0, 0, t, h / 2); Bar(32, 0, h / 2, t, h);
            Bar(64, 0, (h - t) / 2, w, (h + t) / 2);
            x += w * 1.4f;
        }
    }

    // Sign glyphs: horizontal bars, vertical strokes and one short dash chosen from the
    // seed, so each sign looks different. Seed 1 draws a single horizontal stroke.
    static void TokyoGlyph(MeshBuilder m, float x, float y, float size, float z, Color color, int seed, float facing = 1f)
    {
        var n = new Vector3(0, 0, facing);
        void Stroke(float x0, float y0, float x1, float y1)
        {
            m.Quad(new(x + x0 * size, y + y0 * size, z), new(x + x1 * size, y + y0 * size, z),
                new(x + x1 * size, y + y1 * size, z), new(x + x0 * size, y + y1 * size, z), color, n);
        }
        if (seed == 1) { Stroke(0.05f, 0.44f, 0.95f, 0.56f); return; }               // 一
        // Seeding with seed × 7919 makes a given seed repeat the same sequence; the draws below
        // consume it in order, so adding or moving one changes every glyph.
        var rng = new Random(seed * 7919);
        float R(float a, float b) => a + (float)rng.NextDouble() * (b - a);
        // Next(3) yields 0 to 2, so there are 2 to 4 bars and bars − 1 is never zero below.
        int bars = 2 + rng.Next(3);
        for (int i = 0; i < bars; i++)
        {
            // Bars spread evenly from 0.04 to 0.84, each 0.12 high; with three bars t = 0.04,
            // 0.44, 0.84.
            float t = 0.04f + 0.8f * i / (bars - 1);
            Stroke(R(0, 0.3f), t, R(0.7f, 1), t + 0.12f);
        }
        int verts = 1 + rng.Next(2);
        for (int i = 0; i < verts; i++)
        {
            float t = R(0.15f, 0.75f);
            Stroke(t, R(0, 0.25f), t + 0.12f, R(0.75f, 1));
        }
        // The dash is 0.35 wide, so with dx at most 0.6 it ends within 0.95 of the cell.
        float dx = R(0, 0.6f), dy = R(0.2f, 0.7f);
        Stroke(dx, dy, dx + 0.35f, dy + 0.12f);
    }

    // Rows of framed windows across a facade, one row per given height.
    static void TokyoWindowRows(MeshBuilder m, float x0, float x1, float z, float pitch, float w, float h,
        Color frame, Color glass, params float[] rows)
    {
        foreach (float y in rows)
            for (float x = x0 + pitch / 2; x < x1; x += pitch)
            {
                // The frame is 0.25 larger on every side at z + 0.02, and the glass at z + 0.05
                // lies in front, so the frame shows as a border.
                m.Quad(new(x - w / 2 - 0.25f, y - 0.25f, z + 0.02f), new(x + w / 2 + 0.25f, y - 0.25f, z + 0.02f),
                    new(x + w / 2 + 0.25f, y + h + 0.25f, z + 0.02f), new(x - w / 2 - 0.25f, y + h + 0.25f, z + 0.02f),
                    frame, Vector3.UnitZ);
                m.Quad(new(x - w / 2, y, z + 0.05f), new(x + w / 2, y, z + 0.05f),
                    new(x + w / 2, y + h, z + 0.05f), new(x - w / 2, y + h, z + 0.05f), glass, Vector3.UnitZ);
            }
    }
}

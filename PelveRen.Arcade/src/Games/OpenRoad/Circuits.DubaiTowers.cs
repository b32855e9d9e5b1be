using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using PelveRen.Arcade.Games.SkyRings;

namespace PelveRen.Arcade.Games.OpenRoad;

public static partial class Circuits
{
    /// <summary>Queen Louise's Bridge: Copenhagen's cyclist bridge, granite piers
    /// and arches over the water, two red cycle tracks on the deck, lamp posts
    /// along the rails, arch lights on tall standards, and cyclists riding over
    /// it.</summary>
    private static List<VertexPositionColorNormal> CphQueenLouiseBridge => _cphQueenLouise ??= Make(m =>
    {
        const float DeckTop = 2.6f;
        // granite deck, red asphalt track lanes and masonry rails
        m.Box(new Vector3(-11f, 1.8f, -69f), new Vector3(11f, DeckTop, 69f),
            CphGranite, new Color(120, 120, 124));
        // The tracks sit 0.04 above the deck to avoid depth fighting. Their centres at ±7.3 are
        // where the cyclists ride.
        m.Box(new Vector3(-8.2f, DeckTop, -69f), new Vector3(-6.4f, DeckTop + 0.04f, 69f), new Color(200, 80, 60));
        m.Box(new Vector3(6.4f, DeckTop, -69f), new Vector3(8.2f, DeckTop + 0.04f, 69f), new Color(200, 80, 60));
        foreach (var x in new[] { -11f, 11f })
            m.Box(new Vector3(x - 0.4f, 1.8f - 0.6f, -69f), new Vector3(x + 0.4f, 1.8f, 69f),
                Color.Lerp(CphGranite, Color.White, 0.15f));
        // piers and arches over the water
        const int piers = 5;
        // The inclusive bound gives six piers, one at each end and four between, for five spans.
        for (int p = 0; p <= piers; p++)
        {
            float z = -69f + p * 69f * 2f / piers;
            m.Box(new Vector3(-11.4f, -3f, z - 2.5f), new Vector3(11.4f, 1.8f, z + 2.5f), CphGranite);
        }
        const int spans = piers;
        for (int s = 0; s < spans; s++)
        {
            // Each span runs between pier faces. Piers sit 27.6 apart (138 / 5) and are 5 deep, so
            // z1 is one pier's face plus 2.5 and the span is 22.6 long.
            float z1 = -69f + s * 69f * 2f / piers + 2.5f, z2 = z1 + 69f * 2f / piers - 5f;
            // The arch faces sit 0.05 outside the ±11 deck sides so they don't depth-fight its
            // faces. The normal points outward by the sign of x.
            foreach (float x in new[] { -11.05f, 11.05f })
                for (int i = 0; i < 6; i++)
                {
                    float a = i * MathF.PI / 6f, b = (i + 1) * MathF.PI / 6f;
                    // Cosine spacing puts the six segments on a half circle along z, from z1 at a
                    // = 0 to z2 at a = π, peaking 1.5 high at mid-span.
                    float m1 = (z1 + z2) / 2f - MathF.Cos(a) * (z2 - z1) / 2f;
                    float m2 = (z1 + z2) / 2f - MathF.Cos(b) * (z2 - z1) / 2f;
                    m.Quad(new Vector3(x, -0.2f, m1), new Vector3(x, -0.2f, m2),
                        new Vector3(x, MathF.Sin(b) * 1.5f, m2),
                        new Vector3(x, MathF.Sin(a) * 1.5f, m1),
                        new Color(40, 50, 58), new Vector3(x, 0f, 0f));
                }
        }
        // lamp rail and posts along both sides, and the arch-light standards
        const float LampTopY = 3.6999998f, ArchLightY = 8.1f;
        foreach (float x in new[] { -10.8f, 10.8f })
        {
            Props.Beam(m, new Vector3(x, LampTopY, -69f), new Vector3(x, LampTopY, 69f), 0.08f, new Color(40, 50, 45));
            // Posts go every 4 from -69. Since 138 isn't a multiple of 4, the last falls at 67.
            // The 0.01 slack keeps an end post where float steps land just past the limit.
            for (float z = -69f; z <= 69f + 0.01f; z += 4f)
                Props.Beam(m, new Vector3(x, DeckTop, z), new Vector3(x, LampTopY, z), 0.05f, new Color(40, 50, 45));
            // Standards stand at -59, -36, -13, 10, 33 and 56.
            for (float pz = -59f; pz < 69f; pz += 23f)
            {
                Props.Beam(m, new Vector3(x, DeckTop, pz), new Vector3(x, ArchLightY, pz), 0.18f, new Color(40, 50, 45));
                Props.Beam(m, new Vector3(x, 7.7999997f, pz - 0.8f), new Vector3(x, 7.7999997f, pz + 0.8f), 0.08f, new Color(40, 50, 45));
                // a pair of arch bulbs each side of the standard
                foreach (float dz in new[] { -0.8f, 0.8f })
                    m.Blob(new Vector3(x, ArchLightY, pz + dz), new Vector3(0.25f, 0.35f, 0.25f),
                        new Color(245, 240, 220), 1);
            }
        }
        // cyclists on the tracks, riding both ways
        foreach (var (cx, cz, colour, heading) in new[]
        {
            (-7.3f, 30f, 0, MathF.PI), (7.3f, -10f, 1, 0f), (-7.3f, -38f, 2, MathF.PI), (7.3f, 44f, 0, 0f)
        })
            Props.Append(m, CphCyclists[colour], Matrix.CreateRotationY(heading) * Matrix.CreateTranslation(cx, 2.3f, cz));
    });

    /// <summary>A swept wing: a block of the given width running out from the
    /// centre along a direction, between two heights.</summary>
    static void Wing(MeshBuilder m, Vector3 c, Vector3 d, float length, float w, float y0, float y1, Color color)
    {
        // This is perpendicular to d in the ground plane, scaled to half the width. d should be
        // horizontal and of unit length so length and width come out in world units.
        Vector3 side = new Vector3(-d.Z, 0f, d.X) * (w / 2f);
        // The bottom four corners come first, then the top four in the same order.
        m.Block(new[]
        {
            c - side + new Vector3(0f, y0, 0f), c + d * length - side + new Vector3(0f, y0, 0f),
            c + d * length + side + new Vector3(0f, y0, 0f), c + side + new Vector3(0f, y0, 0f),
            c - side + new Vector3(0f, y1, 0f), c + d * length - side + new Vector3(0f, y1, 0f),
            c + d * length + side + new Vector3(0f, y1, 0f), c + side + new Vector3(0f, y1, 0f)
        }, color);
    }

    /// <summary>The Emirates Towers: the glass shaft with its three stepped wings,
    /// aluminium edges on the wing tips, and the spire.</summary>
    private static List<VertexPositionColorNormal> EmiratesTowers => _emirates ??= Make(m =>
    {
        var glass = new Color(160, 195, 220);
        var glint = new Color(215, 240, 255);
        var alum = new Color(225, 230, 238);
        var c = new Vector3(0f, 0f, -45f);
        Props.Cylinder(m, c, 13f, 430f, glass, 6, 7f);
        for (int i = 0; i < 3; i++)
        {
            // The three wings are 120° apart, the first pointing along +Z.
            float a = i * MathF.PI * 2 / 3 + MathF.PI / 2;
            var d = new Vector3(MathF.Cos(a), 0, MathF.Sin(a));
            float y0 = 0;
            for (int s = 0; s < 7; s++)
            {
                // (s * 3 + i) interleaves the three wings' setbacks 17 apart, so no two share a
                // height. Wing 0 steps at 70, 121, …; wing 1 at 87, 138, …. The last steps reach
                // 376, 393 and 410, under the 430 shaft top.
                float y1 = 70 + (s * 3 + i) * 17;
                Wing(m, c, d, 48 - s * 6, 24f - s * 1.5f, y0, y1, glass);
                // the aluminium edge on the wing's tip
                Wing(m, c + d * (48 - s * 6 - 1f), d, 1.5f, 25f - s * 1.5f, y0, y1, alum);
                y0 = y1;
            }
        }
        // the top and the spire
        Props.Cylinder(m, c + new Vector3(0f, 430f, 0f), 7f, 40f, alum, 8, 4f);
        // Placed at 470, the top of the 40-tall cap that sits on the 430 shaft.
        Props.Cylinder(m, c + new Vector3(0f, 470f, 0f), 4f, 110f, alum, 8, 0.6f);
    });

    /// <summary>The Museum of the Future: the ring building on its green mound,
    /// dark window bays set in its skin.</summary>
    private static List<VertexPositionColorNormal> MuseumOfTheFuture => _museum ??= Make(m =>
    {
        var skin = new Color(222, 226, 232);
        var bay = new Color(70, 80, 95);
        m.Blob(new Vector3(0, 0, -15), new Vector3(34f, 9f, 20f), new Color(95, 150, 80), 3);
        Vector3 V(int i, int j, Vector3 cc)
        {
            float a = (i + 0.5f) * MathF.PI * 2 / 24f;
            float t = j * MathF.PI * 2 / 8f;
            return cc + new Vector3(MathF.Cos(a) * (30f * 1.15f + MathF.Cos(t) * 8f),
                MathF.Sin(a) * (30f + MathF.Cos(t) * 8f), MathF.Sin(t) * 8f);
        }
        var ring = new Vector3(0f, 40f, -15f);
        for (int i = 0; i < 24; i++)
            for (int j = 0; j < 8; j++)
            {
                var f = ring + new Vector3(MathF.Cos((i + 0.5f) * MathF.PI * 2 / 24f) * 30f * 1.15f, MathF.Sin((i + 0.5f) * MathF.PI * 2 / 24f) * 30f, 0f);
                // Bays appear only on rings 1 and 7, skipping those where (i * 7 + j) % 3 is 0.
                bool b = (j == 1 || j == 7) && (i * 7 + j) % 3 != 0;
                m.Quad(V(i, j, ring), V(i + 1, j, ring), V(i + 1, j + 1, ring), V(i, j + 1, ring),
                    b ? bay : skin, (V(i, j, ring) + V(i + 1, j + 1, ring)) / 2 - f);
            }
    });

    /// <summary>Dubai Frame: the two gold legs with their glazing, joined by the
    /// glazed bridge across the top.</summary>
    private static List<VertexPositionColorNormal> DubaiFrame => _frame ??= Make(m =>
    {
        var gold = new Color(215, 170, 75);
        var glass = new Color(90, 110, 130);
        foreach (var x in new[] { -46f, 46f })
        {
            m.Box(new Vector3(x - 8f, 0, -16f), new Vector3(x + 8f, 150f, -2f), gold);
            // The glazing sits 0.05 in front of the leg face at -2, facing +Z.
            m.Quad(new Vector3(x - 5f, 4f, -1.95f), new Vector3(x + 5f, 4f, -1.95f),
                new Vector3(x + 5f, 146f, -1.95f), new Vector3(x - 5f, 146f, -1.95f), glass, Vector3.UnitZ);
        }
        // the crossbar and its glazing
        const float CrossbarBottom = 136f;
        // The crossbar spans 136 to 152, overlapping the 150-tall legs so the corners join. The
        // setbacks stop at 118, below it.
        m.Box(new Vector3(-54f, CrossbarBottom, -16f), new Vector3(54f, 152f, -2f), gold);
        m.Quad(new Vector3(-38f, 139f, -1.95f), new Vector3(38f, 139f, -1.95f),
            new Vector3(38f, 149f, -1.95f), new Vector3(-38f, 149f, -1.95f), glass, Vector3.UnitZ);
        // setbacks up the legs
        for (float y = 10f; y < 135f; y += 18f)
            foreach (var x in new[] { -46f, 46f })
                m.Box(new Vector3(x - 8.1f, y, -16.1f), new Vector3(x + 8.1f, y + 1.5f, -1.9f),
                    Color.Lerp(gold, Color.Black, 0.2f));
    });

    /// <summary>The Dubai Fountain: a row of jets, their heights swelling and
    /// falling along the line.</summary>
    private static List<VertexPositionColorNormal> Fountain => _fountain ??= Make(m =>
    {
        var water = new Color(240, 246, 252);
        for (int j = 0; j < 21; j++)
        {
            float x = -60 + j * 6;
            // Sine squared keeps heights between 18 and 58.
            float h = 18f + 40f * MathF.Pow(MathF.Sin(j * 0.47f + 0.5f), 2);
            // Alternate jets lean 1.5 either way.
            Props.Beam(m, new Vector3(x, 0, -10), new Vector3(x + (j % 2 == 0 ? 1.5f : -1.5f), h, -10), 1.2f, water);
            m.Blob(new Vector3(x, h, -10), new Vector3(2.5f, 3f, 2.5f), water, j);
        }
    });

    /// <summary>The Burj Khalifa: the Y-plan tower stepping back wing by wing,
    /// and its spire.</summary>
    private static List<VertexPositionColorNormal> BurjKhalifa => _burjKhalifa ??= Make(m =>
    {
        var skin = new Color(190, 200, 212);
        var vert = new Color(215, 222, 230);
        var axis = new Vector3(0, 0, -45);
        // the core and the three setback wings around it
        Props.Cylinder(m, axis, 13f, 430f, skin, 6, 7);
        for (int f = 0; f < 3; f++)
        {
            float a = f * MathF.PI * 2 / 3 + MathF.PI / 2;
            var d = new Vector3(MathF.Cos(a), 0, MathF.Sin(a));
            float y0 = 0;
            for (int s = 0; s < 7; s++)
            {
                float y1 = 70 + (s * 3 + f) * 17;
                // Same setback scheme as the Emirates Towers: interleaved heights 17 apart, wings
                // shortening by 6 and narrowing by 1.5 per step.
                Wing(m, axis, d, 48 - s * 6, 24f - s * 1.5f, y0, y1, skin);
                Wing(m, axis + d * (48 - s * 6 - 1f), d, 1.5f, 25f - s * 1.5f, y0, y1, vert);
                y0 = y1;
            }
        }
        // the top and the spire
        Props.Cylinder(m, axis + new Vector3(0, 430, 0), 7f, 40, vert, 8, 4);
        Props.Cylinder(m, axis + new Vector3(0, 470, 0), 4f, 110, vert, 8, 0.6f);
    });

    /// <summary>The Burj Al Arab on its island: the curved sail wall, the wing
    /// walls rising to the crest, the mast, the helipad and the restaurant.</summary>
    private static List<VertexPositionColorNormal> BurjAlArab => _burjAlArab ??= Make(m =>
    {
        var skin = new Color(246, 247, 249);
        var rake = new Color(120, 150, 175);
        m.Box(new Vector3(-45f, -10, -70), new Vector3(45f, 3, 10), new Color(230, 215, 180));
        m.Box(new Vector3(-30f, 3, -55), new Vector3(30f, 9, -5), new Color(200, 205, 210));
        // the sail wall, band by band
        for (float y = 9; y < 235; y += 15)
            for (int seg = 0; seg < 8; seg++)
            {
                // Eight strips of 0.25 cover t from -1 to 1. Bands of 15 from 9 reach 239.
                float t0 = -1 + seg / 4f, t1 = t0 + 0.25f;
                m.Quad(SailPoint(t0, y), SailPoint(t1, y), SailPoint(t1, y + 15), SailPoint(t0, y + 15), skin, Vector3.UnitZ);
            }
        // the wing walls rising from the base to the crest
        m.Block(new Vector3[]
        {
            new Vector3(-30f, 9, -32), new Vector3(30f, 9, -32), new Vector3(0f, 9, -60), new Vector3(0, 9, -60),
            new Vector3(-2f, 215, -36), new Vector3(2f, 215, -36), new Vector3(0, 215, -42), new Vector3(0, 215, -42)
        }, rake);
        foreach (float x in new[] { -32f, 32f })
            Props.Beam(m, new Vector3(x, 9, -32), new Vector3(0, 235, -42), 2.4f, skin);
        // the mast, the helipad and the restaurant
        Props.Beam(m, new Vector3(0, 9, -60), new Vector3(0, 265, -44), 3, skin);
        Props.Cylinder(m, new Vector3(18, 200, -38), 13, 1.5f, skin, 14, -1);
        Props.Beam(m, new Vector3(4, 196, -40), new Vector3(16, 200, -38), 1.2f, skin);
        m.Blob(new Vector3(-14, 190, -40), new Vector3(8, 4, 6), skin, 4);
    });

    /// <summary>The Cayan Tower: the square turns a little with each floor so the
    /// corners sweep in a twist.</summary>
    private static List<VertexPositionColorNormal> CayanTower => _cayan ??= Make(m =>
    {
        const int floors = 20;
        var spoke = new Color(130, 165, 190);
        var corner = new Color(235, 238, 242);
        Vector3 C(int k, int i)
        {
            // Each floor turns the square by 90° / floors (4.5° here), so the top at k = floors
            // has turned a quarter. Corner i + 1 = 4 wraps back to corner 0 through cos and sin,
            // so no modulo is needed.
            float a = i * MathF.PI / 2 + MathF.PI / 4 + k * MathF.PI / 2 / floors;
            // The half-diagonal narrows linearly from 30 at the ground to 24 at the top.
            float s = 30 - k * (30 - 24f) / floors;
            return new Vector3(MathF.Cos(a) * s, k * (90f / floors), -18 + MathF.Sin(a) * s);
        }
        var axis = new Vector3(0f, 0f, -18f);
        for (int k = 0; k < floors; k++)
            for (int i = 0; i < 4; i++)
            {
                var o = (C(k, i) + C(k, i + 1)) / 2f - axis;
                // The facet normal runs from the axis to the edge midpoint, flattened so it stays
                // horizontal whatever the floor height.
                o.Y = 0;
                m.Quad(C(k, i), C(k, i + 1), C(k + 1, i + 1), C(k + 1, i), spoke, o);
                Props.Beam(m, C(k, i), C(k, i + 1), 0.6f, corner);
            }
    });

    /// <summary>The Jumeirah Mosque: the chalk-white hall with its arcade, the
    /// central dome drum, the great dome and the flanking small domes and
    /// minarets.</summary>
    private static List<VertexPositionColorNormal> JumeirahMosque => _jumeirahMosque ??= Make(m =>
    {
        var chalk = new Color(238, 228, 205);
        m.Box(new Vector3(-18f, 0, -40), new Vector3(18f, 13, -6f), chalk);
        // the arcade's line of arches along the front
        for (float x = -15; x < 16; x += 5)
            CityParts.ArchOpening(m, x - 1.4f, x + 1.4f, 1, 6, -6 + 0.05f, new Color(120, 100, 80), true);
        // the dome drum, the great dome and its gold finial
        Props.Cylinder(m, new Vector3(0, 13, -23), 9f, 4, chalk, 16, -1);
        // The drum stands 4 on the 13-high hall, so the dome starts at 17. The finial starts at
        // 28, 17 + 11.
        CityParts.Dome(m, new Vector3(0, 17, -23), 9.5f, 11, chalk, 16, 5);
        Props.Beam(m, new Vector3(0, 28, -23), new Vector3(0, 28 + 4, -23), 0.3f, new Color(200, 170, 80));
        // the hall's small domes
        foreach (float x in new[] { -12f, 12f })
            CityParts.Dome(m, new Vector3(x, 13, -12), 3.2f, 3.5f, chalk, 10, 3);
        // the minarets
        foreach (float x in new[] { -21f, 21f })
            CityParts.Minaret(m, new Vector3(x, 0, -8), 42, chalk, 2);
    });

    /// <summary>Blocky pixel lettering from the five-by-five font, each run of
    /// lit pixels in a row drawn as one box.</summary>
    static void DubaiText(MeshBuilder m, string text, Vector3 centre, float pixel, Color color)
    {
        // Each glyph takes five pixels plus a one-pixel gap, and the trailing gap is dropped
        // before centring. "DXB" at pixel 2 is 17 pixels (34 wide), starting 17 left of centre.
        // Characters missing from the font still take their cell.
        float startX = centre.X - (text.Length * 6 - 1) * pixel / 2f;
        // Rows run down from 2.5 pixels above centre, so the five rows straddle centre.Y.
        float baseY = centre.Y + 2.5f * pixel;
        for (int i = 0; i < text.Length; i++)
            if (DubaiFont.TryGetValue(text[i], out var g))
                for (int r = 0; r < 5; r++)
                    for (int c = 0; c < 5;)
                    {
                        if (g[r][c] != '#') { c++; continue; }
                        // Each run of lit pixels in a row becomes one box.
                        int d = c;
                        while (d < 5 && g[r][d] == '#') d++;
                        float x0 = startX + (i * 6 + c) * pixel, x1 = x0 + (d - c) * pixel;
                        m.Box(new Vector3(x0, baseY - (r + 1) * pixel, centre.Z),
                            new Vector3(x1, baseY - r * pixel, centre.Z + pixel * 0.6f), color);
                        c = d;
                    }
    }

    /// <summary>A wooden hull lofted from a half-width and a sheer curve: keel
    /// below, sides drawn in towards the ends, a dhow's fuller stern and raised
    /// ends when <paramref name="dhow"/> is set, a rounder hull otherwise, and a
    /// dark strake along each side.</summary>
    static void DubaiHull(MeshBuilder m, Vector3 c, float length, float beam, float freeboard,
        Color wood, Color deck, bool dhow)
    {
        float HalfWidth(float t) => beam / 2f *
            (dhow ? (t < 0.5f ? 0.82f + 0.36f * t : 1f - 0.95f * MathF.Pow((t - 0.5f) / 0.5f, 1.6f))
                  : MathF.Max(0.08f, MathF.Sin(MathF.PI * (0.14f + 0.84f * t))));
        // The sheer rises 0.8 by t = 1. A dhow also gains 0.8 at t = 0, so both ends stand at 1.8
        // times the freeboard against 1.15 at midships.
        float Sheerline(float t) => freeboard * (1 + 0.8f * t * t * t + (dhow ? 0.8f * MathF.Pow(1 - t, 4) : 0));
        // Past t = 0.8 the top is pushed out by 0.3 of the excess, so the t = 1 end reaches 0.56
        // of the length from centre and rakes over the keel.
        Vector3 Top(float t, float side) => c + new Vector3(-length / 2 + length * t + MathF.Max(0, t - 0.8f) * length * 0.3f,
            Sheerline(t), side * HalfWidth(t));
        // The keel spans -0.42 to 0.38 of the length at 0.3 of the top's width, so both ends of
        // the top overhang it.
        Vector3 Keel(float t, float side) => c + new Vector3(-length * 0.42f + length * 0.8f * t,
            -2f, side * HalfWidth(t) * 0.3f);
        const int seg = 6;
        for (int i = 0; i < seg; i++)
        {
            float t0 = i / (float)seg, t1 = (i + 1) / (float)seg;
            m.Block(new[]
            {
                Keel(t0, -1), Keel(t1, -1), Keel(t1, 1), Keel(t0, 1),
                Top(t0, -1), Top(t1, -1), Top(t1, 1), Top(t0, 1)
            }, wood, deck);
            foreach (int side in new[] { -1, 1 })
                Props.Beam(m, Top(t0, side) - new Vector3(0, 0.25f, 0), Top(t1, side) - new Vector3(0, 0.25f, 0),
                    0.3f, Color.Lerp(wood, Color.Black, 0.4f));
        }
    }

    /// <summary>A camel built about its feet and baked through a transform:
    /// standing on four legs, or couched with the legs folded under, with body,
    /// hump, neck, head and a red saddle cloth.</summary>
    static void DubaiCamel(MeshBuilder m, Matrix world, bool couched)
    {
        var body = new MeshBuilder();
        var coat = new Color(196, 156, 104);
        // When couched, the body drops 1.05 onto a low slab that stands in for the folded legs.
        float drop = couched ? -1.05f : 0;
        if (!couched)
        {   // standing on four legs
            foreach (var (x, z) in new[] { (-0.3f, -0.8f), (0.3f, -0.8f), (-0.3f, 0.8f), (0.3f, 0.8f) })
                Props.Beam(body, new Vector3(x, 0, z), new Vector3(x, 1.35f, z), 0.16f, coat);
        }
        else body.Box(new Vector3(-0.55f, 0, -1f), new Vector3(0.55f, 0.35f, 1f), coat);
        // the barrel, hump and neck reaching forward to the long head
        body.Blob(new Vector3(0, 1.65f + drop, 0), new Vector3(0.5f, 0.45f, 1.1f), coat, 1);
        body.Blob(new Vector3(0, 2.15f + drop, -0.1f), new Vector3(0.36f, 0.42f, 0.45f), coat, 2);
        Props.Beam(body, new Vector3(0, 1.75f + drop, 0.9f), new Vector3(0, 2.45f + drop, 1.45f), 0.22f, coat);
        body.Blob(new Vector3(0, 2.5f + drop, 1.65f), new Vector3(0.16f, 0.15f, 0.3f), coat, 3);
        body.Box(new Vector3(-0.44f, 1.8f + drop, -0.4f), new Vector3(0.44f, 1.95f + drop, 0.3f),
            new Color(175, 35, 40));
        // Parts are built about the feet in their own builder and transformed once on append, so
        // world places the whole camel.
        Props.Append(m, body.Vertices, world);
    }

    /// <summary>A Dubai verge: a low kerb block with coloured boards along its top
    /// and two palms on it.</summary>
    private static List<VertexPositionColorNormal> DubaiVerge => _dubaiVerge ??= Make(m =>
    {
        var palettes = new[]
        {
            new Color(225, 40, 140), new Color(230, 40, 50), new Color(250, 250, 245),
            new Color(250, 205, 40), new Color(240, 120, 180)
        };
        m.Box(new Vector3(-12f, 0f, -1.1f), new Vector3(12f, 0.75f, 1.1f),
            new Color(205, 198, 182), new Color(120, 90, 60));
        // This gives twelve boards 1.9 wide with 0.1 gaps, from -11.9 to 12.
        for (float x = -11.9f; x < 11.5f; x += 2f)
        {
            // (x + 12) runs 0.1 to 22.1, so boards change colour every 8 units, four boards to a
            // colour, with indices 0, 1 and 2. The back-row board takes the colour two ahead.
            int c = (int)((x + 12f) / 8f) % palettes.Length;
            m.Box(new Vector3(x, 0.75f, -0.85f), new Vector3(x + 1.9f, 1.05f, 0f),
                palettes[c], Color.Lerp(palettes[c], Color.White, 0.15f));
            m.Box(new Vector3(x, 0.75f, 0f), new Vector3(x + 1.9f, 1f, 0.85f),
                palettes[(c + 2) % palettes.Length]);
        }
        // two palms on it
        var rng = new Random(3);
        foreach (float x in new[] { -6f, 6f })
            CityParts.Tree(m, new Vector3(x, 0.75f, 0f), CityTree.Palm, 1.25f, rng, Color.Green);
    });
}

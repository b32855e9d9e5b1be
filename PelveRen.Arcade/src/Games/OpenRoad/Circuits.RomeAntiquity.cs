/*
 * Builds the static scenery meshes for a Rio carnival parade and a set of Rome landmarks: two
 * parade floats, a triumphal arch, an aqueduct, guards at a gate and a row of parked scooters.
 * Each mesh is a property that runs a builder lambda through Make on first read, stores the vertex
 * list in a backing field with ??= and returns that same list on every later read. Random sources
 * use fixed seeds, so the layouts come out the same on each run, provided the order of draws is
 * kept. RomeArchway is a shared helper that fills the solid between a semicircular opening and a
 * flat top, and RomeDeck measures the height of the Rome road above the ground beside it.
 */
using System;
using System.Collections.Generic;
using PelveRen.Arcade.Games.SkyRings;
using Microsoft.Xna.Framework;

namespace PelveRen.Arcade.Games.OpenRoad;

/// <summary>Scenery meshes for the Rio and Rome routes, each built once on first use.</summary>
public static partial class Circuits
{
    /// <summary>
    /// Two tiered floats with figures on poles, plus a loose line of dancers on the promenade;
    /// every position is an offset from a float origin o, except the promenade dancers.
    /// </summary>
    static List<VertexPositionColorNormal> RioFloats
    {
        get
        {
            // The lambda runs only while the cached list is null, so edits to this geometry take
            // effect on the first read after the field is cleared.
            return _rioFloats ??= Make(m =>
            {
                // Seed 33 is shared by every RioDancer call below, so adding, removing or
                // reordering a dancer shifts the random values drawn for all the dancers after it.
                var rng = new Random(33);
                var yel = new Color(240, 196, 50);
                var grn = new Color(30, 160, 80);
                var blu = new Color(40, 90, 200);
                var hot = new Color(240, 70, 150);

                // first float: three tiers with a sun face on a pole
                var o = new Vector3(-14, 0, -6);
                // The tier tops at heights 2.2, 4.2 and 6 are the same heights the dancers stand
                // at further down.
                m.Box(o + new Vector3(-10, 0.2f, -4.5f), o + new Vector3(10, 2.2f, 4.5f), grn);
                m.Box(o + new Vector3(-8, 2.2f, -3.5f), o + new Vector3(4, 4.2f, 3.5f), yel);
                m.Box(o + new Vector3(-6, 4.2f, -2.5f), o + new Vector3(0, 6, 2.5f), grn);
                // The sun sits to the right of the tiers, 9 units up, and the pole from the lowest
                // tier's top ends here.
                var faceTop = o + new Vector3(6, 9, -0.5f);
                // Sixteen wedges of 22.5 degrees each; wedge s joins two points at radius 3.5 to a
                // tip at radius 6.5 on the mid-angle, so s = 0 spans 0 to pi/8 with its tip at
                // pi/16, and even and odd wedges alternate colour.
                for (int s = 0; s < 16; s++)
                {                         // rays round the sun
                    // The tip is set 0.2 behind the face plane, while the face disc is 0.1 in
                    // front, so the disc covers the inner ends of the rays.
                    float a = s * MathF.PI * 2 / 16, b = (s + 1) * MathF.PI * 2 / 16;
                    m.Triangle(
                        faceTop + new Vector3(MathF.Cos(a) * 3.5f, MathF.Sin(a) * 3.5f, 0),
                        faceTop + new Vector3(MathF.Cos(b) * 3.5f, MathF.Sin(b) * 3.5f, 0),
                        faceTop + new Vector3(MathF.Cos((a + b) / 2) * 6.5f, MathF.Sin((a + b) / 2) * 6.5f, -0.2f),
                        s % 2 == 0 ? yel : new Color(250, 140, 30), Vector3.UnitZ);
                }
                // the face, its eyes and mouth
                SydneyDisc(m, faceTop + new Vector3(0, 0, 0.1f), 3.6f, 3.6f, yel, 16);
                // The eyes sit 1.3 either side of centre and 0.8 up, 0.1 in front of the face disc
                // so they draw over it.
                foreach (int sideEye in new[] { -1, 1 })
                    SydneyDisc(m, faceTop + new Vector3(sideEye * 1.3f, 0.8f, 0.2f), 0.7f, 0.45f, new Color(30, 30, 30), 8);
                SydneyDisc(m, faceTop + new Vector3(0, -1.5f, 0.2f), 1.4f, 0.5f, new Color(200, 40, 40), 10);
                Props.Beam(m, o + new Vector3(6, 2.2f, -0.5f), faceTop, 1.2f, yel);
                // Six dancers along the front of the lowest tier at x = -9, -6.8 … 2, alternating
                // colour pairs by parity.
                for (int i = 0; i < 6; i++)
                    RioDancer(m, o + new Vector3(-9 + i * 2.2f, 2.2f, 3.6f), 0f, rng,
                        i % 2 == 0 ? yel : grn, i % 2 == 0 ? grn : blu);
                for (int i = 0; i < 3; i++)
                    RioDancer(m, o + new Vector3(-7 + i * 2.4f, 4.2f, 2.6f), 0f, rng, yel, hot);
                RioDancer(m, o + new Vector3(-3, 6, 1.6f), 0f, rng, hot, yel);

                // From here o refers to the second float; the first float's offsets are no longer
                // used.
                o = new Vector3(14, 0, -8);
                // second float: two tiers
                m.Box(o + new Vector3(-9, 0.2f, -4.5f), o + new Vector3(9, 2.2f, 4.5f), blu);
                m.Box(o + new Vector3(-7, 2.2f, -3.5f), o + new Vector3(7, 3.8f, 3.5f), hot);
                // The figure floats 8 units above the float origin and is carried by the pole
                // built below, which stops 3 units under this point.
                var figureTop = o + new Vector3(0, 8, -1);
                // figure on its pole above the dancers: body, front, head and pointed hat
                m.Blob(figureTop, new Vector3(2.8f, 3.6f, 2.4f), new Color(25, 25, 30), 5);
                m.Blob(figureTop + new Vector3(0, -0.4f, 1.6f), new Vector3(1.6f, 1.6f, 1.2f), new Color(250, 240, 200), 6);
                m.Blob(figureTop + new Vector3(0, 2.6f, 0.8f), new Vector3(1.6f, 1.6f, 1.6f), new Color(25, 25, 30), 7);
                // The eight corners pair front to back: a 1.4 by 1.2 quad at z = 2 narrows to a
                // 0.3 by 0.4 quad at z = 6.5, giving a long tapering point.
                m.Block(new[]
                {
                    figureTop + new Vector3(-0.7f,2.2f, 2), figureTop + new Vector3(0.7f,2.2f, 2),
                    figureTop + new Vector3(0.7f,3.4f, 2),  figureTop + new Vector3(-0.7f,3.4f, 2),
                    figureTop + new Vector3(-0.15f,2.2f, 6.5f), figureTop + new Vector3(0.15f,2.2f, 6.5f),
                    figureTop + new Vector3(0.15f,2.6f, 6.5f), figureTop + new Vector3(-0.15f,2.6f, 6.5f)
                }, new Color(250, 150, 30));
                // The two discs sit either side of the hat base at x = ±1 and y = 3.
                foreach (int side in new[] { -1, 1 })                                 // bow knot
                    SydneyDisc(m, figureTop + new Vector3(side * 1f, 3f, 2.25f), 0.35f, 0.35f, new Color(80, 200, 255), 8);
                // The pole rises from the upper tier top at 3.8 to figureTop minus 3, which is 5
                // units above o.
                Props.Beam(m, o + new Vector3(0, 3.8f, -1), figureTop - new Vector3(0, 3, 0), 1.4f,
                    new Color(30, 140, 60));
                // Five dancers spaced 4 apart from x = -8 to 8, all with white as the second
                // colour.
                for (int i = 0; i < 5; i++)                                           // dancers on the lower tier
                    RioDancer(m, o + new Vector3(-8 + i * 4f, 2.2f, 3.8f), 0f, rng,
                        i % 2 == 0 ? hot : blu, Color.White);
                for (int i = 0; i < 3; i++)
                    RioDancer(m, o + new Vector3(-5 + i * 5f, 3.8f, 2.6f), 0f, rng, blu, yel);
                // These use absolute positions rather than o: x runs from -20 to 20 in steps of 8,
                // z is 3 plus up to 2, and each dancer gets a facing in [-0.5, 0.5) drawn from the
                // same seeded source.
                for (int i = 0; i < 6; i++)                                           // samba down the prom
                    RioDancer(m, new Vector3(-20 + i * 8f, 0, 3f + (float)rng.NextDouble() * 2f),
                        (float)rng.NextDouble() - 0.5f, rng,
                        i % 2 == 0 ? yel : hot, i % 2 == 0 ? grn : blu);
            });
        }
    }

    /// <summary>Roman arch: semicircle outline (spring line -> top arch -> spring line)
    /// extruded between z planes, every angular step its own little prism.</summary>
    static void RomeArchway(MeshBuilder m, float x0, float x1, float spring, float top,
        float z0, float z1, Color color, int steps = 8)
    {
        // r is half the span and cx its centre, so the arch touches x0 and x1 at the spring line.
        float r = (x1 - x0) / 2, cx = (x0 + x1) / 2;
        for (int i = 0; i < steps; i++)
        {
            // The angle sweeps 0 to pi in equal steps; with the minus sign on cosine, angle 0
            // lands on x0 and pi on x1.
            float a0 = i * MathF.PI / steps, a1 = (i + 1) * MathF.PI / steps;
            // Each prism's lower edge is the chord between two points on the arch curve and its
            // upper face is flat at top, so the pieces fill the spandrel above the opening; the
            // callers keep top above spring + r, the apex of the curve.
            float p00 = cx - MathF.Cos(a0) * r, p01 = cx - MathF.Cos(a1) * r;
            float h0 = spring + MathF.Sin(a0) * r, h1 = spring + MathF.Sin(a1) * r;
            m.Block(new[]
            {
                new Vector3(p00, h0, z0), new Vector3(p01, h1, z0), new Vector3(p01, h1, z1), new Vector3(p00, h0, z1),
                new Vector3(p00, top, z0), new Vector3(p01, top, z0), new Vector3(p01, top, z1), new Vector3(p00, top, z1)
            }, color);
        }
    }

    /// <summary>
    /// Built once from the Rome circuit and cached; RomeDeck reads it on each call.
    /// </summary>
    static Route RomeRoad => _romeRoad ??= Route.City(Rome, 0, Rome.Lap + 600f);

    /// <summary>Height of the road's deck at <paramref name="s"/> above the lowest ground
    /// just beside the road at the given point, plus a little slack.</summary>
    static float RomeDeck(float at, float u, float s)
    {
        // Worked example: a road centre height of 3 and side grounds of 2.5 and 4 give bottom =
        // 2.5 - 0.3 = 2.2, so a deck height of 12 at s returns 9.8.
        var road = RomeRoad;
        // The lowest of the road surface and the ground 6 units to each side is used, so a slope
        // under the road still counts as clearance.
        float bottom = MathF.Min(road.World(at, u, 0).Y,
            MathF.Min(road.Ground(at, u - 6f), road.Ground(at, u + 6f))) - 0.3f;
        return road.HeightAt(s) - bottom;
    }

    /// <summary>
    /// Two armoured guards built from boxes in local space, plus a single NyPerson.
    /// </summary>
    static List<VertexPositionColorNormal> RomeGladiators => _romeGladiators ??= Make(m =>
    {
        var scarlet = new Color(175, 30, 32);
        var gilt = new Color(205, 170, 80);
        var skin = new Color(205, 155, 115);
        // one standing guard either side of the gate, spear held upright
        foreach (var (x, ang) in new[] { (-1.2f, 0.3f), (1.3f, -0.2f) })
        {
            // Rotation comes before translation, so with XNA's row-vector matrices each guard
            // turns about its own feet and is then moved to x, z = -1; swapping the two would
            // swing it around the scene origin.
            var at = Matrix.CreateRotationY(ang) * Matrix.CreateTranslation(x, 0, -1);
            NyBox(m, at, new Vector3(-0.17f, 0, -0.09f), new Vector3(-0.03f, 0.75f, 0.09f), skin);
            NyBox(m, at, new Vector3(0.03f, 0, -0.09f), new Vector3(0.17f, 0.75f, 0.09f), skin);
            NyBox(m, at, new Vector3(-0.22f, 0.7f, -0.12f), new Vector3(0.22f, 1.0f, 0.12f), scarlet);
            NyBox(m, at, new Vector3(-0.23f, 1.0f, -0.13f), new Vector3(0.23f, 1.5f, 0.13f), gilt);
            NyBox(m, at, new Vector3(-0.25f, 0.55f, -0.20f), new Vector3(0.25f, 1.5f, -0.13f), scarlet); // shield
            NyBox(m, at, new Vector3(-0.30f, 1.05f, -0.05f), new Vector3(-0.23f, 1.48f, 0.05f), skin);   // arm on shield
            NyBox(m, at, new Vector3(0.23f, 1.25f, -0.05f), new Vector3(0.30f, 1.75f, 0.35f), skin);   // spear arm
            // A thin grey shaft from 1.7 to 2.4, held in line with the raised arm on the right
            // side.
            NyBox(m, at, new Vector3(0.24f, 1.70f, 0.30f), new Vector3(0.29f, 2.4f, 0.36f), new Color(200, 200, 205));
            NyBox(m, at, new Vector3(-0.12f, 1.52f, -0.12f), new Vector3(0.12f, 1.82f, 0.12f), gilt);
            NyBox(m, at, new Vector3(-0.03f, 1.8f, -0.2f), new Vector3(0.03f, 2.05f, 0.18f), scarlet);
            NyBox(m, at, new Vector3(-0.45f, 0.8f, 0.12f), new Vector3(-0.30f, 1.5f, 0.5f), scarlet);
        }
        // one civilian, facing the other way
        NyPerson(m, new Vector3(0.1f, 0, 2.2f), MathF.PI, 7, false);
    });

    /// <summary>
    /// A three-bay arch centred on z = -6: four piers, arched infill, an attic with cornices, and
    /// matching decoration on both long faces.
    /// </summary>
    static List<VertexPositionColorNormal> RomeConstantine => _romeConstantine ??= Make(m =>
    {
        var marble = new Color(228, 218, 198);
        var shadow = Color.Lerp(marble, Color.Black, 0.14f);
        var cornice = new Color(205, 190, 188);
        // Every depth below is z ± 3.7, a depth of 7.4, with cornices projecting a further 0.5 or
        // 0.25.
        const float z = -6f;
        // four piers around the three arches
        foreach (var (x0, x1) in new[] { (-12.95f, -9.8f), (-6.4f, -3.25f), (3.25f, 6.4f), (9.8f, 12.95f) })
            m.Box(new Vector3(x0, 0, z - 3.7f), new Vector3(x1, 15.5f, z + 3.7f), marble);
        // the two smaller side arches
        foreach (float side in new[] { -1, 1 })
        {
            // The openings are the gaps between piers: 3.4 wide at each side and 6.5 wide in the
            // centre.
            float x0 = side < 0 ? -9.8f : 6.4f, x1 = side < 0 ? -6.4f : 9.8f;
            // The side arches spring at 5.7 with r = 1.7, so their apex is at 7.4; the central one
            // springs at 8.25 with r = 3.25, reaching 11.5, both well under the 15.5 pier top.
            RomeArchway(m, x0, x1, 5.7f, 15.5f, z - 3.7f, z + 3.7f, marble, 6);
        }
        RomeArchway(m, -3.25f, 3.25f, 8.25f, 15.5f, z - 3.7f, z + 3.7f, marble);
        // attic with a cornice below and above
        m.Box(new Vector3(-13.35f, 15.2f, z - 3.7f - 0.5f), new Vector3(13.35f, 16.0f, z + 3.7f + 0.5f), marble);
        // The attic block spans 16 to 21 and overlaps the cornice slabs below and above it.
        m.Box(new Vector3(-12.95f, 16.0f, z - 3.7f), new Vector3(12.95f, 21.0f, z + 3.7f), marble);
        m.Box(new Vector3(-13.15f, 20.6f, z - 3.7f - 0.25f), new Vector3(13.15f, 21.3f, z + 3.7f + 0.25f), marble);
        // reliefs and columns on both faces
        foreach (float zface in new[] { z - 3.7f - 0.02f, z + 3.7f + 0.02f })
        {
            // The sign of the face offset gives an outward normal of -Z for the front face and +Z
            // for the back.
            var n = new Vector3(0, 0, MathF.Sign(zface - z));
            // inscription panel on the attic, with its lines of lettering
            m.Quad(new Vector3(-5.4f, 16.5f, zface), new Vector3(5.4f, 16.5f, zface),
                new Vector3(5.4f, 20.2f, zface), new Vector3(-5.4f, 20.2f, zface), shadow, n);
            // Rows start at 17, 17.8, 18.6 and 19.4; the next, 20.2, fails the test, so there are
            // four lines of lettering, each 0.35 tall and raised 0.02 off the panel.
            for (float y = 17; y < 20; y += 0.8f)
                m.Quad(new Vector3(-4.6f, y, zface + n.Z * 0.02f), new Vector3(4.6f, y, zface + n.Z * 0.02f),
                    new Vector3(4.6f, y + 0.35f, zface + n.Z * 0.02f), new Vector3(-4.6f, y + 0.35f, zface + n.Z * 0.02f),
                    new Color(120, 110, 95), n);
            // sx mirrors each panel and roundel pair onto the left and right bays.
            foreach (float sx in new[] { -1, 1 })
            {                                   // attic panels, roundels and side panels
                m.Quad(new Vector3(sx * 6.6f, 16.8f, zface), new Vector3(sx * 11.6f, 16.8f, zface),
                    new Vector3(sx * 11.6f, 20.0f, zface), new Vector3(sx * 6.6f, 20.0f, zface), shadow, n);
                // The roundels at |x| 7.2 and 9.0 sit at 10.4, above the side openings, whose apex
                // is 7.4.
                foreach (float wx in new[] { 7.2f, 9.0f })
                    NyDisc(m, new Vector3(sx * wx, 10.4f, zface), 0.85f, n, shadow, 10);
                m.Quad(new Vector3(sx * 6.6f, 12.4f, zface), new Vector3(sx * 9.6f, 12.4f, zface),
                    new Vector3(sx * 9.6f, 14.4f, zface), new Vector3(sx * 6.6f, 14.4f, zface), shadow, n);
            }
            // The columns stand 0.9 proud of the face, on either side of each opening.
            foreach (float x in new[] { -11.4f, -4.8f, 4.8f, 11.4f })
            {
                var c = new Vector3(x, 0, zface + n.Z * 0.9f);
                m.Box(c + new Vector3(-1.05f, 0, -0.9f), c + new Vector3(1.05f, 3.6f, 0.9f), marble);   // plinth
                // The shaft starts on the 3.6 plinth and is 10.6 long, ending at 14.2, where the
                // first capital box begins.
                Props.Cylinder(m, c + new Vector3(0, 3.6f, 0), 0.55f, 10.6f, new Color(236, 214, 190), 8, 0.5f);
                m.Box(c + new Vector3(-0.75f, 14.2f, -0.75f), c + new Vector3(0.75f, 15.2f, 0.75f), marble);
                m.Box(c + new Vector3(-0.8f, 15.2f, -0.8f), c + new Vector3(0.8f, 16.6f, 0.8f), marble);
                // Each statue body runs from 16.6 to 19.0 and tapers slightly, with its head at
                // 19.35.
                m.Block(new[]       // statue over each column
                {
                    c + new Vector3(-0.40f, 16.6f, -0.30f), c + new Vector3(0.40f, 16.6f, -0.30f),
                    c + new Vector3(0.40f, 16.6f, 0.30f), c + new Vector3(-0.40f, 16.6f, 0.30f),
                    c + new Vector3(-0.35f, 19.0f, -0.25f), c + new Vector3(0.35f, 19.0f, -0.25f),
                    c + new Vector3(0.35f, 19.0f, 0.25f), c + new Vector3(-0.35f, 19.0f, 0.25f)
                }, cornice);
                // and its head
                m.Blob(c + new Vector3(0, 19.35f, 0), new Vector3(0.28f, 0.34f, 0.28f), cornice, (int)x + 30);
            }
        }
    });

    /// <summary>
    /// Thirteen brick piers along z = -8, with arches and a water channel over the first eleven, a
    /// broken pier at index 10, shorter stumps beyond, and pines scattered around.
    /// </summary>
    static List<VertexPositionColorNormal> RomeAqueduct => _romeAqueduct ??= Make(m =>
    {
        var brick = new Color(176, 140, 102);    // chalky, weathered aqueduct brick
        var brickDeep = new Color(168, 104, 74);
        // With seed 12, each pier draws its tint, and the first ten also draw an arch tint, a
        // grass offset and a grass seed, in that order; the trees take whatever values remain.
        var rng = new Random(12);
        // a row of piers along one line
        const float z = -8f;
        // i runs 0 to 12, so the piers sit from x = -52.8 to 52.8 at a spacing of 8.8.
        for (int i = 0; i <= 12; i++)
        {
            float x = -52.8f + i * 8.8f;
            // Piers 0 to 10 are full height (15), pier 11 is 11 and pier 12 is 6.5.
            float h = i <= 10 ? 15 : i == 11 ? 11 : 6.5f;
            var brk = Color.Lerp(brick, brickDeep, (float)rng.NextDouble() * 0.35f);
            m.Box(new Vector3(x - 1.7f, 0, z - 1.8f), new Vector3(x + 1.7f, h, z + 1.8f), brk);
            // A wider, darker base 1.6 high around each pier.
            m.Box(new Vector3(x - 1.9f, 0, z - 2), new Vector3(x + 1.9f, 1.6f, z + 2),
                Color.Lerp(brk, Color.Black, 0.15f));
            // The top face falls from 21.5 at the left edge to 18 at x + 0.4, so the break slopes
            // down toward the shorter piers.
            if (i == 10)                                   // broken top with a sloping edge
                m.Block(new[]
                {
                    new Vector3(x - 1.7f, 15, z - 1.8f), new Vector3(x + 1.7f, 15, z - 1.8f),
                    new Vector3(x + 1.7f, 15, z + 1.8f), new Vector3(x - 1.7f, 15, z + 1.8f),
                    new Vector3(x - 1.7f, 21.5f, z - 1.8f), new Vector3(x + 0.4f, 18, z - 1.8f),
                    new Vector3(x + 0.4f, 18, z + 1.8f), new Vector3(x - 1.7f, 21.5f, z + 1.8f)
                }, brk);
            // Arches only fill gaps 0 to 9: each runs from this pier's right face to the next
            // one's left face, a span of 5.4 with r = 2.7, apex 17.7 under the 19.5 top.
            if (i < 10)
            {
                RomeArchway(m, x + 1.7f, x + 8.8f - 1.7f, 15, 19.5f, z - 1.8f, z + 1.8f,
                    Color.Lerp(brick, brickDeep, (float)rng.NextDouble() * 0.3f), 6);
                // a grass clump between the piers
                m.Blob(new Vector3(x + 4.4f, 0.3f, z + (float)rng.NextDouble() * 4 - 2),
                    new Vector3(1.6f, 0.9f, 1.4f), new Color(95, 125, 65), rng.Next());
            }
        }
        // Pier 10's centre is 35.2, so the channel ends at 33.5, its left face, where the last
        // arch ends.
        float pier10X = -52.8f + 10 * 8.8f;
        // water channel along the top of the arches
        m.Box(new Vector3(-54.5f, 19.5f, z - 1.8f), new Vector3(pier10X - 1.7f, 22.5f, z + 1.8f), brick);
        // A slightly wider, darker strip at the channel's base.
        m.Box(new Vector3(-54.7f, 19.3f, z - 2.05f), new Vector3(pier10X - 1.7f, 19.9f, z + 2.05f),
            Color.Lerp(brick, Color.Black, 0.18f));
        // umbrella pines round about
        foreach (var (tx, tz) in new[] { (-40f, -22f), (-12f, 4f), (14f, -24f), (36f, 6f), (52f, -18f) })
            CityParts.Tree(m, new Vector3(tx, 0, tz), CityTree.UmbrellaPine, 1.4f, rng, Color.Green);
    });

    /// <summary>
    /// Eight parked scooters one unit apart, from x = -3.6 to 3.4, each given a small random yaw.
    /// </summary>
    static List<VertexPositionColorNormal> RomeVespas => _romeVespas ??= Make(m =>
    {
        // a row of parked scooters
        var paints = new[]
        {
            new Color(160, 215, 190), new Color(200, 40, 40), new Color(240, 230, 200),
            new Color(140, 190, 230), new Color(245, 245, 242),
            new Color(40, 40, 44), new Color(240, 200, 60), new Color(70, 120, 85)
        };
        var steel = new Color(30, 30, 32);
        var rng = new Random(8);
        for (int i = 0; i < 8; i++)
        {
            // Because 3 and 8 share no factor, (i * 3 + 1) % 8 gives 1, 4, 7, 2, 5, 0, 3, 6, so
            // every paint is used once.
            var col = paints[(i * 3 + 1) % paints.Length];
            // The yaw lies within ±0.2 radians, and rotation comes before translation so each
            // scooter turns in place.
            var at = Matrix.CreateRotationY(((float)rng.NextDouble() - 0.5f) * 0.4f) *
                     Matrix.CreateTranslation(-3.6f + i * 1, 0, -0.1f);
            NyBox(m, at, new Vector3(-0.06f, 0, -0.85f), new Vector3(0.06f, 0.38f, -0.45f), steel);
            NyBox(m, at, new Vector3(-0.06f, 0, 0.42f), new Vector3(0.06f, 0.38f, 0.8f), steel);
            // Blob takes world points, so local coordinates go through At; the seeds i, i + 9 and
            // i + 20 keep each blob's seed apart from the other parts of the same scooter.
            m.Blob(At(0, 0.52f, -0.5f), new Vector3(0.33f, 0.28f, 0.45f), col, i);
            NyBox(m, at, new Vector3(-0.2f, 0.24f, -0.2f), new Vector3(0.2f, 0.31f, 0.45f), steel);
            NyBox(m, at, new Vector3(-0.27f, 0.30f, 0.42f), new Vector3(0.27f, 1.0f, 0.54f), col);
            m.Blob(At(0, 0.36f, 0.62f), new Vector3(0.13f, 0.16f, 0.22f), col, i + 9);
            // Every third scooter (i = 0, 3, 6) gets a brown seat instead of steel.
            NyBox(m, at, new Vector3(-0.17f, 0.78f, -0.85f), new Vector3(0.17f, 0.88f, -0.2f),
                i % 3 == 0 ? new Color(120, 70, 45) : steel);
            // handlebar stem and bar
            Props.Beam(m, At(0, 0.95f, 0.5f), At(0, 1.15f, 0.46f), 0.08f, col);
            Props.Beam(m, At(-0.32f, 1.15f, 0.44f), At(0.32f, 1.15f, 0.44f), 0.05f, col);
            m.Blob(At(0, 1.15f, 0.54f), new Vector3(0.08f, 0.08f, 0.06f),
                new Color(235, 235, 225), i + 20);                 // headlight
            // The local function captures this iteration's at, the same matrix NyBox receives, so
            // the beams and blobs line up with the boxes.
            Vector3 At(float x, float y, float z) => Vector3.Transform(new Vector3(x, y, z), at);
        }
    });
}

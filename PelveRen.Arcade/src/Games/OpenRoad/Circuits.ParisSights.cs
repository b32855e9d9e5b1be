/*
 * Builds the Paris circuit's scenery. A lazily cached array of sights pairs numeric placement
 * values with mesh getters. Each getter, through Make, fills a MeshBuilder once and keeps the
 * resulting vertex list. The helpers draw facade details (window grids, arched openings, discs,
 * mansard roofs) and sculptures (a winged figure, a quadriga) into a builder supplied by the
 * caller. They push flat details slightly out along the face normal so they sit in front of the
 * wall behind them.
 */
using PelveRen.Arcade.Games.SkyRings;
using Microsoft.Xna.Framework;

namespace PelveRen.Arcade.Games.OpenRoad;

/// <summary>
/// The world beside the road: each circuit's landmarks, placed along its route as sights and built as meshes.
/// </summary>
public static partial class Circuits
{
    /// <summary>
    /// Tiles a wall running from a along side for length with a grid of w by h windows, each lifted
    /// 0.06 off the wall along n.
    /// </summary>
    private static void ParisWindows(MeshBuilder m, Vector3 a, Vector3 side, float length, float y0, float y1,
        float pitchX, float pitchY, float w, float h, Vector3 n, Color color)
    {
        // A row is drawn only while its whole window fits below y1. The 0.01 slack absorbs float
        // drift from repeatedly adding pitchY.
        for (float y = y0; y + h <= y1 + 0.01f; y += pitchY)
        {
            // Starting at (pitchX - w) / 2 centres each window in its pitchX cell. For example,
            // length 10, pitchX 2 and w 1 give windows at 0.5, 2.5, 4.5, 6.5 and 8.5; the next, at
            // 10.5, would end past 10.01.
            for (float x = (pitchX - w) / 2f; x + w <= length + 0.01f; x += pitchX)
            {
                var c = a + side * x + n * 0.06f + Vector3.UnitY * y;
                m.Quad(c, c + side * w, c + side * w + Vector3.UnitY * h, c + Vector3.UnitY * h, color, n);
            }
        }
    }

    /// <summary>
    /// Draws a doorway or window centred on c: a w by h rectangle capped by a six-triangle fan from
    /// its top centre, either a semicircle of radius w/2 or a pointed crown.
    /// </summary>
    private static void ParisArch(MeshBuilder m, Vector3 c, Vector3 side, float w, float h, Vector3 n, Color color, bool pointed = false)
    {
        var hw = w / 2f;
        c += n * 0.06f;
        m.Quad(c - side * hw, c + side * hw, c + side * hw + Vector3.UnitY * h, c - side * hw + Vector3.UnitY * h, color, n);
        var t = c + Vector3.UnitY * h;
        const int segs = 6;
        for (var i = 0; i < segs; i++)
        {
            var a0 = i * MathF.PI / segs;
            var a1 = (i + 1) * MathF.PI / segs;
            // In the pointed case the height is (1 - |cos a|) * 1.5 * hw. It is zero at both ends
            // (a = 0 and π) and peaks at 1.5 * hw in the middle, whereas the round case peaks at
            // hw. At a = π/6 the pointed offset is about 0.2 * hw.
            var r0 = pointed ? (1f - MathF.Abs(MathF.Cos(a0))) * hw * 1.5f : MathF.Sin(a0) * hw;
            var r1 = pointed ? (1f - MathF.Abs(MathF.Cos(a1))) * hw * 1.5f : MathF.Sin(a1) * hw;
            m.Triangle(t, t - side * (MathF.Cos(a0) * hw) + Vector3.UnitY * r0, t - side * (MathF.Cos(a1) * hw) + Vector3.UnitY * r1, color, n);
        }
    }

    /// <summary>
    /// Fans sides triangles around c into a flat disc of radius r in the plane spanned by side and
    /// up.
    /// </summary>
    private static void ParisDisc(MeshBuilder m, Vector3 c, Vector3 side, float r, Vector3 n, Color color, int sides = 14)
    {
        // Offsets the disc 0.07 along n, 0.01 further than windows and arches, so a disc laid over
        // either stays in front of it.
        c += n * 0.07f;
        for (var i = 0; i < sides; i++)
        {
            var a0 = i * MathF.PI * 2 / sides;
            var a1 = (i + 1) * MathF.PI * 2 / sides;
            m.Triangle(c, c + (side * MathF.Cos(a0) + Vector3.UnitY * MathF.Sin(a0)) * r, c + (side * MathF.Cos(a1) + Vector3.UnitY * MathF.Sin(a1)) * r, color, n);
        }
    }

    /// <summary>
    /// Builds a roof block with the base rectangle at height y and the top rectangle raised by rise
    /// and shrunk by inset on every side. Both rings are listed in the same corner order so each
    /// base corner lines up with its top corner.
    /// </summary>
    private static void ParisMansard(MeshBuilder m, float x0, float x1, float z0, float z1, float y, float rise, float inset, Color color) =>
        m.Block(new[]
        {
            new Vector3(x0, y, z0), new Vector3(x1, y, z0), new Vector3(x1, y, z1), new Vector3(x0, y, z1),
            new Vector3(x0 + inset, y + rise, z0 + inset), new Vector3(x1 - inset, y + rise, z0 + inset),
            new Vector3(x1 - inset, y + rise, z1 - inset), new Vector3(x0 + inset, y + rise, z1 - inset),
        }, color);

    // A winged figure: body, head, raised arm and two wings.
    private static void ParisWinged(MeshBuilder m, Vector3 at, float size, Color color, int seed)
    {
        // Body and head are blobs seeded with seed and seed + 1, so one seed gives a repeatable
        // figure.
        m.Blob(at + new Vector3(0, size * 0.9f, 0), new Vector3(0.35f, 0.9f, 0.35f) * size, color, seed);
        m.Blob(at + new Vector3(0, size * 2.0f, 0), new Vector3(0.2f, 0.24f, 0.2f) * size, color, seed + 1);
        Props.Beam(m, at + new Vector3(0.1f, size * 1.6f, 0), at + new Vector3(0.45f, size * 2.6f, 0.1f), 0.15f * size, color);
        // The two wings mirror each other through s = -1 and 1, and both share the +Z normal.
        foreach (var s in new[] { -1f, 1f })
            m.Triangle(at + new Vector3(s * 0.15f * size, size * 1.5f, -0.2f * size),
                at + new Vector3(s * 1.1f * size, size * 2.6f, -0.5f * size),
                at + new Vector3(s * 0.5f * size, size * 0.8f, -0.4f * size), color, new Vector3(0, 0, 1));
    }

    // A pedestal carrying four horses, a chariot and a winged figure.
    private static void ParisQuadriga(MeshBuilder m, Vector3 at, float size, Color color)
    {
        // A pedestal 4.4 * size square and 1.2 * size tall; c is the centre of its top face.
        m.Box(at + new Vector3(-2.2f, 0, -2.2f) * size, at + new Vector3(2.2f, 1.2f, 2.2f) * size, ParisStone);
        var c = at + new Vector3(0, 1.2f * size, 0);
        for (var i = 0; i < 4; i++)
        {
            // Spreads the four horses at -1.35, -0.45, 0.45 and 1.35 times size.
            var x = (-1.5f + i) * 0.9f * size;
            // The component-wise multiply scales only Y and Z by size, because x is already
            // scaled.
            m.Blob(c + new Vector3(x, 1.3f, 0.6f) * new Vector3(1f, size, size), new Vector3(0.35f, 0.6f, 1.1f) * size, color, 30 + i);
            Props.Beam(m, c + new Vector3(x, 1.5f * size, 1.3f * size), c + new Vector3(x, 2.5f * size, 1.9f * size), 0.35f * size, color);
            m.Blob(c + new Vector3(x, 2.6f * size, 2.1f * size), new Vector3(0.18f, 0.25f, 0.35f) * size, color, 40 + i);
            // A single beam from the pedestal top to the body stands in for the legs.
            Props.Beam(m, c + new Vector3(x, 0f, 0.1f * size), c + new Vector3(x, 1.1f * size, 0.2f * size), 0.2f * size, color);
        }
        // The chariot box sits behind the horses on the negative Z side, and the winged figure is
        // placed above it.
        m.Box(c + new Vector3(-1.2f, 0.4f, -1.6f) * size, c + new Vector3(1.2f, 1.6f, -0.6f) * size, color);
        ParisWinged(m, c + new Vector3(0f, 1.4f * size, -1.1f * size), size * 1.1f, color, 50);
    }

    /// <summary>
    /// Built on first access and then reused. Each entry takes its mesh through a lambda, so no
    /// mesh is built until that lambda is called. Several entries share one getter, and the two
    /// ParisBoat entries pass 0 and MathF.PI as their fourth argument.
    /// </summary>
    private static Sight[] ParisSights =>
        _parisSights ??=
        [
            new Sight(70f, 46f, () => ParisConcorde, 0f, 36f),
            new Sight(250f, 13f, () => ParisMorris, 0f, 1f),
            new Sight(400f, -88f, () => ParisGrandPalais, 0f, 55f),
            new Sight(660f, -13f, () => ParisMorris, 0f, 1f),
            new Sight(890f, 13f, () => ParisMorris, 0f, 1f),
            new Sight(1300f, -7.2f, () => ParisMetro, 0f, 1f),
            new Sight(1420f, 6.6f, () => ParisWallace, 0f, 1f),
            new Sight(1560f, 56f, () => ParisOpera, 0f, 44f),
            new Sight(1720f, -6.6f, () => ParisMorris, 0f, 1f),
            new Sight(2190f, -8f, () => ParisMetro, 0f, 1f),
            new Sight(3500f, -6.6f, () => ParisWallace, 0f, 1f),
            new Sight(3700f, -62f, () => ParisPantheon, 0f, 48f),
            new Sight(3900f, 6.6f, () => ParisMorris, 0f, 1f),
            new Sight(4010f, 7.2f, () => ParisMetro, 0f, 1f),
            new Sight(4300f, 9.5f, () => ParisWallace, 0f, 1f),
            new Sight(4390f, -48f, () => ParisBoat, 0f, 2f, true),
            new Sight(4560f, 72f, () => ParisLouvre, 0f, 54f),
            new Sight(4600f, -100f, () => ParisBoat, MathF.PI, 2f, true),
            new Sight(4720f, -11f, () => ParisPontAlexandre, 0f, 1f, true),
            new Sight(4745f, -240f, () => ParisInvalides, 0f, 40f),
            new Sight(4800f, 9.5f, () => ParisMorris, 0f, 1f),
            new Sight(4870f, -75f, () => ParisNotreDame, 0f, 30f, true),
        ];

    /// <summary>
    /// Place de la Concorde: paving, an obelisk, two fountains at x = ±24 and eight lamp posts.
    /// Make runs only on the first access.
    /// </summary>
    private static List<VertexPositionColorNormal> ParisConcorde =>
        _parisConcorde ??= Make(m =>
        {
            var paving = new Color(196, 190, 178);
            var pink = new Color(198, 150, 128);
            var water = new Color(70, 120, 150);
            var bronze = new Color(48, 62, 56);
            // The paving disc starts at y = -2, so only a thin top edge rises above y = 0.
            Props.Cylinder(m, new Vector3(0f, -2f, 0f), 36f, 2.1f, paving);
            m.Box(new Vector3(-4.5f, 0f, -4.5f), new Vector3(4.5f, 0.8f, 4.5f), new Color(150, 150, 150));
            m.Box(new Vector3(-2.6f, 0.8f, -2.6f), new Vector3(2.6f, 7.5f, 2.6f), new Color(120, 120, 125));
            m.Box(new Vector3(-2.9f, 7.5f, -2.9f), new Vector3(2.9f, 8.2f, 2.9f), new Color(140, 140, 145));
            // The obelisk shaft narrows from a half-width of 1.25 at y = 8.2 to 0.85 at y = 30.5.
            // The next block closes it with a gold point at y = 32.4.
            m.Block([new Vector3(-1.25f, 8.2f, -1.25f), new Vector3(1.25f, 8.2f, -1.25f), new Vector3(1.25f, 8.2f, 1.25f),
                     new Vector3(-1.25f, 8.2f, 1.25f), new Vector3(-0.85f, 30.5f, -0.85f), new Vector3(0.85f, 30.5f, -0.85f),
                     new Vector3(0.85f, 30.5f, 0.85f), new Vector3(-0.85f, 30.5f, 0.85f)], pink);
            m.Block([new Vector3(-0.85f, 30.5f, -0.85f), new Vector3(0.85f, 30.5f, -0.85f), new Vector3(0.85f, 30.5f, 0.85f),
                     new Vector3(-0.85f, 30.5f, 0.85f), new Vector3(-0.02f, 32.4f, -0.02f), new Vector3(0.02f, 32.4f, -0.02f),
                     new Vector3(0.02f, 32.4f, 0.02f), new Vector3(-0.02f, 32.4f, 0.02f)], ParisGold);
            foreach (var side in new[] { Vector3.UnitZ, -Vector3.UnitZ, Vector3.UnitX, -Vector3.UnitX })
            {
                // u is the horizontal axis across the face: UnitZ gives UnitX and UnitX gives
                // UnitZ.
                var u = new Vector3(side.Z, 0, side.X);
                for (var sign = -1; sign <= 1; sign += 2)
                    for (float y = 10f; y < 28f; y += 2.2f)
                    {
                        // Follows the shaft's taper, losing 0.4 over the 22.3 of height. At y =
                        // 19.35 it gives 1.25 - 0.5 * 0.4 = 1.05, and the 0.02 margin keeps each
                        // mark just outside the face.
                        var taper = 1.25f - (y - 8.2f) / 22.3f * 0.4f;
                        var c = side * (taper + 0.02f) + u * sign * taper * 0.4f + Vector3.UnitY * y;
                        m.Quad(c - u * 0.12f, c + u * 0.12f, c + u * 0.12f + Vector3.UnitY * 0.6f, c - u * 0.12f + Vector3.UnitY * 0.6f, new Color(178, 132, 112), side);
                    }
            }
            foreach (var x in new[] { -24f, 24f })
            {
                var c = new Vector3(x, 0f, -2f);
                Props.Cylinder(m, c, 9f, 0.9f, paving, 20);

                Props.Cylinder(m, c + new Vector3(0, 0.9f, 0), 8.3f, 0.05f, water, 20);
                for (var i = 0; i < 6; i++)
                {
                    // Six figures spaced 60° apart, starting from 0.3 rad, stand on a ring of
                    // radius 6.8 and send jets inward to radius 3.6.
                    var a = i * MathF.PI * 2 / 6 + 0.3f;
                    var figure = c + new Vector3(MathF.Cos(a) * 6.8f, 1.6f, MathF.Sin(a) * 6.8f);
                    // The second fountain's seeds start at 7, so its figures differ from the first
                    // fountain's.
                    m.Blob(figure, new Vector3(0.6f, 1.1f, 0.6f), bronze, i + (x > 0 ? 7 : 0));
                    Props.Beam(m, figure + new Vector3(0, 0.6f, 0), c + new Vector3(MathF.Cos(a) * 3.6f, 1.2f, MathF.Sin(a) * 3.6f), 0.18f, new Color(225, 238, 245));
                }

                // Each cylinder starts at the height where the previous one ends: stem, lower bowl
                // flaring to 4.4, gold rim, upper stem, upper bowl flaring to 2.2, gold rim. A
                // vertical jet rises to y = 11.
                Props.Cylinder(m, c, 1.4f, 4.6f, bronze, 8, 0.9f);
                Props.Cylinder(m, c + new Vector3(0, 4.6f, 0), 0.8f, 0.9f, bronze, 14, 4.4f);
                Props.Cylinder(m, c + new Vector3(0, 5.45f, 0), 4.45f, 0.12f, ParisGold, 14);

                Props.Cylinder(m, c + new Vector3(0, 5.5f, 0), 0.5f, 2.6f, bronze, 8, 0.35f);
                Props.Cylinder(m, c + new Vector3(0, 8.1f, 0), 0.4f, 0.6f, bronze, 10, 2.2f);
                Props.Cylinder(m, c + new Vector3(0, 8.65f, 0), 2.25f, 0.1f, ParisGold, 10);
                Props.Beam(m, c + new Vector3(0, 8.7f, 0), c + new Vector3(0, 11f, 0), 0.35f, new Color(225, 238, 245));
                for (var i = 0; i < 10; i++)
                {
                    var a = i * MathF.PI * 2 / 10;
                    // Ten streams run from the lower bowl's rim out to radius 5.4 at y = 0.95,
                    // just above the basin's water at 0.9.
                    Props.Beam(m, c + new Vector3(MathF.Cos(a) * 4.4f, 5.4f, MathF.Sin(a) * 4.4f), c + new Vector3(MathF.Cos(a) * 5.4f, 0.95f, MathF.Sin(a) * 5.4f), 0.25f, new Color(215, 232, 242));
                }
            }
            for (var i = 0; i < 8; i++)
            {
                var a = i * MathF.PI * 2 / 8 + MathF.PI / 8;
                // The lamp ring is an ellipse (32 along X, 30 along Z) offset by π/8, so it stays
                // inside the paving disc of radius 36.
                var c = new Vector3(MathF.Cos(a) * 32f, 0, MathF.Sin(a) * 30f);
                Props.Cylinder(m, c, 0.6f, 1.2f, ParisGreen, 8);
                Props.Cylinder(m, c + new Vector3(0, 1.2f, 0), 0.35f, 7.5f, ParisGreen, 8, 0.28f);
                // Gold bands sit at y = 3, 4.6, 6.2 and 7.8 up the tapering post.
                for (float y = 3f; y < 8f; y += 1.6f)
                    m.Box(c + new Vector3(-0.45f, y, -0.12f), c + new Vector3(0.45f, y + 0.4f, 0.12f), ParisGold);
                m.Box(c + new Vector3(-0.9f, 8.7f, -0.08f), c + new Vector3(0.9f, 8.8f, 0.08f), ParisGreen);
                // Three globes hang on the crossbar at y = 8.7. Seeding them with i makes every
                // post look slightly different.
                foreach (var dx in new[] { -0.9f, 0f, 0.9f })
                    m.Blob(c + new Vector3(dx, 9.2f, 0f), new Vector3(0.28f, 0.38f, 0.28f), new Color(250, 244, 220), i);
            }
        });
}

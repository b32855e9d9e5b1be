/*
 * Geometry helpers for the circuit scenery. Curve functions turn a grid index or a parameter into
 * a 3D point, a height or a radius, and the builders turn those values into blocks, quads,
 * cylinders, cones and blobs on the mesh held in a ref context struct. Many point functions add a
 * local shape to a centre taken from a small ref struct, so one formula can be placed anywhere.
 * Builders that read `rng` or bump a counter in their context depend on call order: repeated or
 * reordered calls change what gets drawn.
 */
using System;
using Microsoft.Xna.Framework;
using PelveRen.Arcade.Games.SkyRings;

namespace PelveRen.Arcade.Games.OpenRoad;

public static partial class Circuits
{
    static void GlassBlock(Vector3 a0, Vector3 a1, Vector3 b0, Vector3 b1, float w, ref GlassCtx c)
    {
        // `s` is half of `w`, so the slab spans z ± w/2 around the given points; for w = 2 the
        // corners sit at z − 1 and z + 1. The first four corners come from `a0`/`a1` and the last
        // four from `b0`/`b1`.
        Vector3 s = new Vector3(0, 0, w / 2);
        c.m.Block(new[] { a0 - s, a1 - s, a1 + s, a0 + s, b0 - s, b1 - s, b1 + s, b0 + s },
            c.glass);
    }

    /// <summary>
    /// Waisted radius over t in [0,1]: 32 at t = 0, 23 at t = 0.5, and about 34 at t = 1, because
    /// the sine returns to zero and 2t adds 2.
    /// </summary>
    internal static float TowerRadius(float t) => 32 - 10 * MathF.Sin(MathF.PI * t) + 2 * t;

    static Vector3 TowerPoint(int r, int s, ref TowerBase p)
    {
        // 12 stations per ring, turned half a step (15°). Rings run r = 0..16, so t reaches 1 at r
        // = 16.
        float t = r / 16f, a = s * MathF.Tau / 12f + MathF.PI / 12;
        // Reciprocal of the larger of |cos| and |sin| is the distance to a unit square's edge: 1
        // on the axes and √2 on the diagonals. At 15° it is about 1.035.
        float sq = 1 / MathF.Max(MathF.Abs(MathF.Cos(a)), MathF.Abs(MathF.Sin(a)));
        // The square term is capped at 1.4 and blended 18%, giving a rounded-square section. The
        // factor is about 1.006 at 15° and 0.82 + 0.18·1.4 = 1.072 at 45°.
        float rad = TowerRadius(t) * (0.82f + 0.18f * MathF.Min(sq, 1.4f));
        return p.c + new Vector3(MathF.Cos(a) * rad, t * 370, MathF.Sin(a) * rad);
    }

    static Vector3 OvalPoint(float a, float y, float grow, ref NestCentre c)
        => c.c + new Vector3(MathF.Cos(a) * (105 + grow), y, MathF.Sin(a) * (85 + grow));

    /// <summary>
    /// Rim height swings between 50 at a = 0 and a = π and 34 at a = π/2, twice per turn.
    /// </summary>
    internal static float NestRimHeight(float a) => 42 + 8 * MathF.Cos(2 * a);

    static void ScatterDiscs(Vector3 origin, Vector3 a, Vector3 b, float wa, float hb,
        Vector3 n, int count, ref CellScatter c)
    {
        for (int t = 0; t < count; t++)
        {
            // Radius in [1.6, 4.8). `u` and `v` are then kept at least r from each edge, so the
            // disc stays inside the wa × hb rectangle.
            float r = 1.6f + (float)c.rng.NextDouble() * 3.2f;
            float u = r + (float)c.rng.NextDouble() * (wa - 2 * r);
            float v = r + (float)c.rng.NextDouble() * (hb - 2 * r);
            // Raised 0.25 along `n` off the surface. Each disc takes 6 or 7 sides and a random
            // entry of `cells`, so one disc uses five draws from `rng`.
            BeijingDisc(c.m, origin + a * u + b * v + n * 0.25f, a, b, r,
                6 + c.rng.Next(2), c.cells[c.rng.Next(c.cells.Length)], n);
        }
    }

    /// <summary>
    /// Sideways offset wanders around −110 within ±54, so it stays between −164 and −56.
    /// </summary>
    internal static float RidgeOffset(float x)
        => -110 + 38 * MathF.Sin(x / 170) + 16 * MathF.Sin(x / 63 + 1);

    /// <summary>
    /// The raw sum ranges over 92 ± 86, i.e. 6..178. The floor of 36 flattens the lowest dips.
    /// </summary>
    internal static float RidgeHeight(float x)
        => MathF.Max(36, 92
            + 48 * MathF.Sin(x / 210 + 1) + 26 * MathF.Sin(x / 87)
            + 12 * MathF.Sin(x / 31));

    internal static Vector3[] RidgeProfile(float x)
    {
        // The crest sits at the sideways offset in z and at the ridge height in y.
        float offset = RidgeOffset(x), height = RidgeHeight(x);
        // Cross-section from the front foot at z = 0, through half height, the crest, and a
        // shoulder 70 behind the crest, down to the back foot at z = −280. Both feet sit at y =
        // −16.
        return new[]
        {
            new Vector3(x, -16, 0), new Vector3(x, height * 0.5f, offset * 0.5f),
            new Vector3(x, height, offset), new Vector3(x, height * 0.55f, offset - 70),
            new Vector3(x, -16, -280)
        };
    }

    /// <summary>
    /// Same point as the middle (crest) entry of `RidgeProfile`.
    /// </summary>
    internal static Vector3 RidgeCrest(float x) => new Vector3(x, RidgeHeight(x), RidgeOffset(x));

    /// <summary>
    /// Four turns over t in [0,1]. The radius shrinks from 5.2 to 0.4 while the height climbs from
    /// 6 to 36.
    /// </summary>
    static Vector3 SpiralPoint(float t, ref SpiralCentre c)
        => c.c + new Vector3(MathF.Cos(t * MathF.Tau * 4) * (4.8f * (1 - t) + 0.4f),
            6 + t * 30, MathF.Sin(t * MathF.Tau * 4) * (4.8f * (1 - t) + 0.4f));

    /// <summary>
    /// `i.k` shifts each strand by a quarter turn. The radius 2(1 − t) closes to zero at the top, y
    /// = 36.
    /// </summary>
    static Vector3 SwirlPoint(float t, ref SwirlCentre c, ref SwirlStrand i)
        => c.c + new Vector3(MathF.Cos(i.k * MathF.PI / 2 + t * 9) * 2 * (1 - t),
            2 + t * 34, MathF.Sin(i.k * MathF.PI / 2 + t * 9) * 2 * (1 - t));

    /// <summary>
    /// `i.s` mirrors the swing in x. At t = 0 the point is (0.1·s, 1.9, 0.2) from the pivot.
    /// </summary>
    static Vector3 SwingPoint(float t, ref SwingSide i, ref SwingPivot c)
        => c.p + new Vector3(i.s * (0.1f + MathF.Sin(t * 2.4f) * 0.9f),
            1.9f + t * 1.6f, 0.2f + MathF.Cos(t * 2.4f) * 0.6f - 0.6f);

    /// <summary>
    /// x runs from 90 to −90. Height rises from 1.5 to 7 at t ≈ 0.31 and is back to 1.5 by t =
    /// 0.625, where the clamped sine reaches π. z weaves 1.4 cycles of ±12 while drifting by −6t.
    /// </summary>
    internal static Vector3 SnakePath(float t) => new Vector3(
        90 - t * 180, 1.5f + 5.5f * MathF.Sin(MathF.PI * MathF.Min(1, t * 1.6f))
        * (t > 0.85f ? (1 - t) / 0.15f : 1),
        12 * MathF.Sin(t * MathF.Tau * 1.4f) - 6 * t);

    /// <summary>
    /// 19 at a = π/2 and 33 at a = 3π/2.
    /// </summary>
    internal static float PlanetariumRimHeight(float a) => 26 - 7 * MathF.Sin(a);

    /// <summary>
    /// 24 stations on a circle of radius 19, at height `y`.
    /// </summary>
    static Vector3 DrumPoint(int i, float y, ref DrumCentre c)
        => c.c + new Vector3(MathF.Cos(i * MathF.PI * 2 / 24) * 19, y,
            MathF.Sin(i * MathF.PI * 2 / 24) * 19);

    /// <summary>Torus point for the big ring.</summary>
    static Vector3 TorusPoint(int i, int j, ref TorusCentre c)
    {
        // 24 steps around the ring and 8 around the tube.
        float a = i * MathF.PI * 2 / 24, b = j * MathF.PI * 2 / 8;
        // Tube radius is 10, swelled by up to 30% where |sin a| = 1, so it reaches 13 at the
        // ring's top and bottom.
        float s = 30 + 10 * MathF.Cos(b) * (1 + 0.3f * MathF.Abs(MathF.Sin(a)));
        // The ring lies in the x–y plane, stretched 1.15× in x. The tube's depth in z is ±12.
        return c.c + new Vector3(MathF.Cos(a) * s * 1.15f,
            MathF.Sin(a) * s, 10 * MathF.Sin(b) * 1.2f);
    }

    internal static Vector3 SailPoint(float t, float y)
    {
        // Half-width is 34 at y = 0, narrows with a 0.55 power, and is 0 from y = 245 up.
        float side = 34 * MathF.Pow(MathF.Max(0, 1 - y / 245), 0.55f);
        // Belly depth: at t = 0, y = 0 the point is at z = −8, while the edges t = ±1 stay at z =
        // −30.
        return new Vector3(t * side, y, -30 + 22 * (1 - t * t)
            * (0.4f + 0.6f * (1 - y / 235)));
    }

    static Vector3 HelixColumnPoint(int r, int k, ref HelixCentre c)
    {
        // Four columns 90° apart, starting at 45°. Each twists a quarter turn over r = 0..20 while
        // rising to 260 at radius 21.
        float a = r / 20f * MathF.PI / 2 + k * MathF.PI / 2 + MathF.PI / 4;
        return c.c + new Vector3(MathF.Cos(a) * 21, r / 20f * 260, MathF.Sin(a) * 21);
    }

    /// <summary>
    /// For a dhow, the half-width grows linearly from 0.82 to 1.0 of half beam up to t = 0.5, then
    /// falls by a 1.6 power to 0.05 at t = 1. Otherwise a sine runs from about 0.43 up to 1 near t
    /// = 0.43 and down, floored at 0.08.
    /// </summary>
    static float HullHalfWidth(float t, ref HullShape k)
        => k.beam / 2 * (k.dhow ? t < 0.5f
            ? 0.82f + 0.36f * t
            : 1 - 0.95f * MathF.Pow((t - .5f) / .5f, 1.6f)
        : MathF.Max(0.08f, MathF.Sin(MathF.PI * (0.14f + 0.84f * t))));

    /// <summary>
    /// 10 at x = 0, easing to 6 at |x| = 6.1 and staying 6 beyond.
    /// </summary>
    internal static float SoukArchHeight(float x)
        => 6 + 4 * MathF.Sqrt(MathF.Max(0f, 1 - MathF.Pow(MathF.Abs(x) / 6.1f, 1.6f)));

    /// <summary>
    /// Half-ellipse: 66 at the centre, 40 at |x| ≥ 12.
    /// </summary>
    internal static float AtlantisArchHeight(float x)
        => 40 + 26 * MathF.Sqrt(MathF.Max(0f, 1 - x * x / 144f));

    /// <summary>
    /// Quadratic: 0 at the centre, 3 at |x| = 46.
    /// </summary>
    internal static float BowlDepth(float x)
        => 3 * MathF.Pow(MathF.Abs(x) / 46, 2);

    static Vector3 ToWorld(float x, float y, float z, ref HullFrame c)
        => Vector3.Transform(new Vector3(x, y, z), c.at);

    /// <summary>
    /// Ground is 1 for z ≥ 0 and rises linearly to 28 at z = −95, then stays flat.
    /// </summary>
    internal static float HisarGround(float z)
        => 1 + 27 * MathF.Min(1, MathF.Max(0, -z / 95));

    static void Tower(float x, float z, float r, float h, int sides, ref HisarCtx c)
    {
        // The base is sunk 3 below the ground so sloped terrain doesn't show a gap.
        float g = HisarGround(z) - 3;
        Props.Cylinder(c.m, new Vector3(x, g, z), r, h, c.stone, sides, -1);
        // A band 1.2 tall and 0.6 wider, darkened 12%, caps the shaft before the cone roof.
        Props.Cylinder(c.m, new Vector3(x, g + h, z), r + 0.6f, 1.2f,
            Color.Lerp(c.stone, Color.Black, 0.12f), sides, -1);
        c.m.Cone(new Vector3(x, g + h + 1.2f, z), r + 0.8f, r * 0.9f, sides, c.roof, 0);
        // Windows go on every other side. (−n.Z, 0, n.X) is `n` turned 90° in the ground plane;
        // ±0.4 along it makes them 0.8 wide and 1.6 tall at 60% height, set 0.05 outside r.
        for (int i = 0; i < sides; i += 2)
        {
            float a = i * MathF.PI * 2 / sides;
            Vector3 n = new Vector3(MathF.Cos(a), 0, MathF.Sin(a));
            c.m.Quad(new Vector3(x, g + h * 0.6f, z) + n * (r + 0.05f) + new Vector3(-n.Z, 0, n.X) * 0.4f,
                new Vector3(x, g + h * 0.6f, z) + n * (r + 0.05f) - new Vector3(-n.Z, 0, n.X) * 0.4f,
                new Vector3(x, g + h * 0.6f + 1.6f, z) + n * (r + 0.05f) - new Vector3(-n.Z, 0, n.X) * 0.4f,
                new Vector3(x, g + h * 0.6f + 1.6f, z) + n * (r + 0.05f) + new Vector3(-n.Z, 0, n.X) * 0.4f,
                new Color(50, 46, 42), n);
        }
    }

    static void BattlementWall(Vector2 a, Vector2 b, ref HisarCtx c)
    {
        Vector2 d = b - a;
        // Split into pieces of about 6; for example, length 20 gives 3 pieces of 6.67. A short
        // wall still gets one piece.
        int n = Math.Max(1, (int)(d.Length() / 6));
        // Perpendicular of length 1.5, making the wall 3 thick.
        Vector2 u = Vector2.Normalize(new Vector2(-d.Y, d.X)) * 1.5f;
        for (int i = 0; i < n; i++)
        {
            Vector2 p = a + d * (i / (float)n), q = a + d * ((i + 1) / (float)n);
            // Vector2.Y is used as world z. Each piece follows the ground at both its ends, from 3
            // below to 9 above.
            float g = HisarGround(p.Y), gb = HisarGround(q.Y);
            c.m.Block(new[]
            {
                new Vector3(p.X - u.X, g - 3, p.Y - u.Y), new Vector3(q.X - u.X, gb - 3, q.Y - u.Y),
                new Vector3(q.X + u.X, gb - 3, q.Y + u.Y), new Vector3(p.X + u.X, g - 3, p.Y + u.Y),
                new Vector3(p.X - u.X, g + 9, p.Y - u.Y), new Vector3(q.X - u.X, gb + 9, q.Y - u.Y),
                new Vector3(q.X + u.X, gb + 9, q.Y + u.Y), new Vector3(p.X + u.X, g + 9, p.Y + u.Y)
            }, c.stone);
            // t = 0.15, 0.55 and 0.95 give three merlons per piece, each 1.4 square and 1.2 tall.
            for (float t = 0.15f; t < 1; t += 0.4f)
            {
                Vector2 m = Vector2.Lerp(p, q, t);
                float y = MathHelper.Lerp(g, gb, t) + 9;
                c.m.Box(new Vector3(m.X - 0.7f, y, m.Y - 0.7f),
                    new Vector3(m.X + 0.7f, y + 1.2f, m.Y + 0.7f), c.stone);
            }
        }
    }

    /// <summary>
    /// About 13.3 at t = 0, peaking near 23 at t ≈ 0.63. Past t = 0.75 a square-root taper pulls it
    /// down to the +2 minimum at t = 1.
    /// </summary>
    internal static float GherkinRadius(float t)
        => 21 * MathF.Sin(MathF.PI * (0.18f + 0.82f * t * 0.62f))
            * (t > 0.75f ? MathF.Sqrt(MathF.Max(0, (1 - t) / 0.25f)) : 1) + 2;

    static Vector3 GherkinPoint(int r, int s, ref GherkinAxis c)
    {
        // 16 stations per ring, each ring turned 0.18 rad further, so the grid spirals. The top
        // ring is r = 16 at height 180.
        float t = r / 16f, a = s * MathF.PI * 2 / 16 + r * 0.18f;
        return new Vector3(MathF.Cos(a) * GherkinRadius(t), t * 180, c.zc + MathF.Sin(a) * GherkinRadius(t));
    }

    internal static Vector3 TwinTowerPoint(int r, float sx, float sz)
    {
        float t = r / 14f;
        float bw = 18 + 9 * t, ww = 12 + 16 * MathF.Pow(t, 1.6f);
        // `sz` picks the face; when sz > 0 that face sags by 8t², reaching 8 at the top.
        float y = t * 152 - (sz > 0 ? 8 * t * t : 0);
        // Half-width grows from 18 to 27 in x and from 12 to 28 in z, around z = −26.
        return new Vector3(sx * bw, y, -26 + sz * ww);
    }

    static void FlagPole(float x, float z, ref FlagCycle c)
    {
        Props.Beam(c.m, new Vector3(x, 0, z), new Vector3(x, 9, z), 0.12f,
            new Color(215, 215, 220));
        // `c.f` is post-incremented in the caller's struct, so successive calls cycle through
        // `kinds` in order.
        CityParts.Flag(c.m, new Vector3(x, 8.9f, z), new Vector3(-2.1f, 0, 0.5f),
            new Vector3(0, -1.4f, 0), c.kinds[c.f++ % c.kinds.Length], false);
    }

    static void StripedBlock(float x, float z0, float z1, float y0, float y1, ref StripedBlockCtx c)
    {
        // Stripes are drawn at z0 facing +Z, so z0 is taken as the front face.
        c.m.Box(new Vector3(-x, y0, z1), new Vector3(x, y1, z0), c.lime);
        // Stripes are 0.8 wide every 1.8, inset 1 from the top and bottom.
        for (float p = -x + 0.9f; p < x - 1.5f; p += 1.8f)
        {
            c.m.Quad(new Vector3(p, y0 + 1, z0 + 0.05f), new Vector3(p + 0.8f, y0 + 1, z0 + 0.05f),
                new Vector3(p + 0.8f, y1 - 1, z0 + 0.05f), new Vector3(p, y1 - 1, z0 + 0.05f),
                c.stripe, Vector3.UnitZ);
        }
        // The same stripes go on both x faces, facing ±X.
        foreach (float s in new float[] { -1, 1 })
        {
            for (float q = z1 + 1; q < z0 - 1.5f; q += 1.8f)
            {
                c.m.Quad(new Vector3(s * (x + 0.05f), y0 + 1, q),
                    new Vector3(s * (x + 0.05f), y0 + 1, q + 0.8f),
                    new Vector3(s * (x + 0.05f), y1 - 1, q + 0.8f),
                    new Vector3(s * (x + 0.05f), y1 - 1, q),
                    c.stripe, new Vector3(s, 0, 0));
            }
        }
    }

    /// <summary>
    /// Both arcs peak at `k.xc` and drop to their base at xc ± half: high 3.4 → 2.1, low 2.5 → 0.4.
    /// </summary>
    static float ParabolaHigh(float x, ref BridgeSpan k)
        => 2.1f + 1.3f * (1 - (x - k.xc) * (x - k.xc) / (k.half * k.half));
    static float ParabolaLow(float x, ref BridgeSpan k)
        => 0.4f + 2.1f * (1 - (x - k.xc) * (x - k.xc) / (k.half * k.half));

    static Vector3 Offset(float x, float y, float z, ref Anchor c) => c.o + new Vector3(x, y, z);

    static Vector3 FlaredPoint(float a, int j, ref VesselCore k)
    {
        // Ten steps of 4.5 reach y = 45, where the radius has flared from 7.5 to 24.5.
        float y = j * 45f / 10, r = 7.5f + 17 * MathF.Pow(y / 45, 1.5f);
        float th = a * MathF.PI * 2 / 16;
        return k.c + new Vector3(MathF.Cos(th) * r, y + 0.6f, MathF.Sin(th) * r);
    }

    static void StripedSlab(float w, float d, float y0, float y1, ref StripedSlabCtx c)
    {
        c.m.Box(new Vector3(-w / 2, y0, c.zc - d / 2),
            new Vector3(w / 2, y1, c.zc + d / 2), c.stone);
        // Front and back faces sit 0.05 out from the box; the normal's sign is taken from the side
        // of `zc` the face lies on.
        foreach (float s in new[] { c.zc + d / 2 + 0.05f, c.zc - d / 2 - 0.05f })
        {
            // Stripes are 1.2 wide every 2.6.
            for (float p = -w / 2 + 1.5f; p < w / 2 - 1f; p += 2.6f)
            {
                c.m.Quad(new Vector3(p, y0 + 1, s), new Vector3(p + 1.2f, y0 + 1, s),
                    new Vector3(p + 1.2f, y1 - 1, s), new Vector3(p, y1 - 1, s),
                    c.stripe, new Vector3(0, 0, MathF.Sign(s - c.zc)));
            }
        }
        foreach (float s in new[] { w / 2 + 0.05f, -w / 2 - 0.05f })
        {
            for (float p = c.zc - d / 2 + 1.5f; p < c.zc + d / 2 - 1f; p += 2.6f)
            {
                c.m.Quad(new Vector3(s, y0 + 1, p), new Vector3(s, y0 + 1, p + 1.2f),
                    new Vector3(s, y1 - 1, p + 1.2f), new Vector3(s, y1 - 1, p),
                    c.stripe, new Vector3(MathF.Sign(s), 0, 0));
            }
        }
    }

    /// <summary>
    /// x and z scale by 1.3. y works out to 52 + 1.3y, e.g. y = 10 → 65.
    /// </summary>
    internal static Vector3 LibertyPoint(float x, float y, float z)
        => new Vector3(x, 52 + y, z) * new Vector3(1.3f, 1, 1.3f)
            + new Vector3(0, y * (1.3f - 1), 0);

    /// <summary>
    /// Steps of π/10: i = 0..10 sweeps z from 27 to −27, peaking at y = 19 at i = 5.
    /// </summary>
    static Vector3 ArcPoint(float x, int i, ref ArcCentre c)
        => c.c + new Vector3(x, MathF.Sin(i * MathF.PI / 10) * 19,
            MathF.Cos(i * MathF.PI / 10) * 27);

    static Vector3 DomePoint(int r, int s, ref DomeCentre c)
    {
        // r = 0..6 runs from the equator to the pole, with 20 meridians, giving an ellipsoid of
        // radius 14 and height 20.
        float a = r / 6f * MathF.PI / 2, b = s * MathF.PI * 2 / 20;
        return c.c + new Vector3(MathF.Cos(b) * MathF.Cos(a) * 14, MathF.Sin(a) * 20,
            MathF.Sin(b) * MathF.Cos(a) * 14);
    }

    static Vector3 OvalStation(int i, float y, float grow, ref StadiumRing c)
    {
        // Same 105 × 85 oval as `OvalPoint`, at 36 stations.
        float a = i * MathF.PI * 2 / 36;
        return c.c + new Vector3(MathF.Cos(a) * (105 + grow), y,
            MathF.Sin(a) * (85 + grow));
    }

    /// <summary>
    /// 19.8 at x = 0, 11.8 at |x| = 105.
    /// </summary>
    internal static Vector3 ArchSpan(float x)
        => new Vector3(x, 11.8f + 8 * (1 - MathF.Pow(x / 105f, 2)), 0);

    internal static Vector3 BridgeProfile(float t)
    {
        float t1 = MathF.Abs(t);
        // Symmetric in t. Up to |t| = 0.52 a quarter-sine lifts the deck from 15 to 34; beyond
        // that a parabola drops it to 0 at |t| = 1.
        float y = t1 > 0.52f ? 34 * (1 - MathF.Pow((t1 - .52f) / .48f, 2))
            : 15 + 19 * MathF.Sin(MathF.PI / 2 * t1 / .52f);
        return new Vector3(t * 46, y, 0);
    }

    static Vector3 ToWorld(float x, float y, float z, ref ModelFrame c)
        => Vector3.Transform(new Vector3(x, y, z), c.at);

    /// <summary>
    /// Both semi-axes shrink by the same amount, so the oval gets relatively thinner.
    /// </summary>
    static Vector3 ShrunkOval(float t, float shrink, float y, ref ShrunkOvalCentre c)
        => c.c + new Vector3(MathF.Cos(t) * (60 - shrink), y,
            MathF.Sin(t) * (32 - shrink));

    static void Terraces(float x0, float x1, float z0, float z1, float y0, float y1,
        int steps, ref TerraceCtx c)
    {
        for (int i = 0; i < steps; i++)
        {
            // Box i runs from z1 to this z and is taller by one step each time, forming a stair
            // rising from z0 toward z1. The second colour alternates by parity.
            float t = MathHelper.Lerp(z0, z1, i / (float)steps);
            c.m.Box(new Vector3(x0, 0, z1), new Vector3(x1, y0 + (y1 - y0) * (i + 1) / steps, t),
                c.stone, i % 2 == 0 ? c.stone : c.shade);
        }
        foreach (float x in new[] { x0, x1 })
        {
            // Rails along both x edges follow the slope, 1 above the steps.
            Props.Beam(c.m, new Vector3(x, y0 + 1, z0), new Vector3(x, y1 + 1, z1), 0.35f, c.shade);
        }
        for (int i = 1; i < steps; i += 2)
        {
            for (float x = x0 + 1; x < x1 - 1; x += 2.2f)
            {
                // Only odd rows, every 2.2 in x with a 14% chance. Each person stands on the
                // exposed tread of box i − 1, 0.4 of a step in. The number of `rng` draws varies
                // with the layout.
                if (c.rng.NextDouble() < 0.14)
                {
                    NyPerson(c.m, new Vector3(x + (float)c.rng.NextDouble(),
                        y0 + (y1 - y0) * i / steps, MathHelper.Lerp(z0, z1, (i - 0.4f) / steps)),
                        0, c.rng.Next(100), true);
                }
            }
        }
    }

    static void Hedge(float x0, float x1, float z, float y, ref TerraceCtx c)
    {
        // Blobs every 2.5; x1 is included only when the step lands on it exactly.
        for (float x = x0; x <= x1; x += 2.5f)
        {
            c.m.Blob(new Vector3(x, y + 0.5f, z), new Vector3(0.6f, 0.5f, 0.6f),
                c.azalea, c.rng.Next());
        }
    }

    static void Pond(Vector3 f, float rx, float rz, ref PondCtx c)
    {
        // Sixteen beam segments trace the elliptic rim at height 0.75.
        for (int i = 0; i < 16; i++)
        {
            float a = i * MathF.PI * 2 / 16, b = (i + 1) * MathF.PI * 2 / 16;
            Props.Beam(c.m, f + new Vector3(MathF.Cos(a) * rx, 0.75f, MathF.Sin(a) * rz),
                f + new Vector3(MathF.Cos(b) * rx, 0.75f, MathF.Sin(b) * rz), 0.8f, c.rock);
        }
        // Water sits at 0.9, inset 0.3 inside the rim.
        NyFlat(c.m, f + new Vector3(0, 0.9f, 0), rx - 0.3f, rz - 0.3f, RomeWater, 16);
    }

    static Vector3 InnerOvalStation(int i, float y, float grow, ref ArenaRing c)
    {
        // 40 stations on a 47 × 39 oval.
        float a = i * MathF.PI * 2 / 40;
        return c.c + new Vector3(MathF.Cos(a) * (47 + grow), y, MathF.Sin(a) * (39 + grow));
    }

    static Vector3 TwistedTowerPoint(int r, int s, ref TwistedTowerBase c)
    {
        // 18 rings of 15 stations, twisting 120° over the full height of 470.
        float t = r / 18f, a = s * MathF.PI * 2 / 15 + t * MathF.PI * 2 / 3;
        // Radius tapers from 36 to 20. The cos 3θ term uses the untwisted angle, so the three
        // lobes (0.72..1.0) turn with the stations.
        float rx = (36 - 16 * t) * (.86f + .14f * MathF.Cos(3 * (s * MathF.PI * 2 / 15)));
        return c.c + new Vector3(MathF.Cos(a) * rx, t * 470, MathF.Sin(a) * rx);
    }
}

/*
 * Builds procedural city geometry by adding shapes to a MeshBuilder: primitives such as domes,
 * stacked drums, minarets, roofs, column rows, arches and lattice towers, plus flags, trees,
 * vehicles, lamps, street furniture and whole building facades. Lamps, furniture and facades also
 * take a second builder, and lit parts such as windows, signs and lanterns go into it, in most
 * cases only at night. Facades share one frame: centred on x, street face at z = 0 facing +Z, body
 * running back to z = -d, ground at y = 0. Building picks a facade method by style, and those
 * methods reuse Shops, Window, Roof, Columns and ArchOpening. Every random choice comes from the
 * caller's Random in draw order, so the same seed and arguments repeat a result, while adding or
 * reordering a draw changes everything built later from that generator. Vehicle meshes are built
 * once per kind and paint and cached behind a lock.
 */
using Microsoft.Xna.Framework;

namespace PelveRen.Arcade.Games.OpenRoad;

using M = SkyRings.MeshBuilder;

/// Shared kit for the city streets: domes, roofs, flags, trees, vehicles,
/// street furniture and building facades.
public static class CityParts
{
    /// <summary>
    /// Shared colours: Glass for unlit panes, Lit for windows and signs lit at night, and Dark for
    /// tyres, frames and ironwork across the vehicle, furniture and facade builders.
    /// </summary>
    static readonly Color Glass = new(62, 78, 96), Lit = new(255, 214, 150), Dark = new(32, 34, 38);

    /// <summary>
    /// Half-sphere shell over at, scaled to radius in x and z and to height in y. sides sets the
    /// segments around and rings the bands from base to crown, so the mesh gets sides × rings
    /// quads, 16 × 5 = 80 with the defaults. The top ring collapses to the single point at + (0,
    /// height, 0).
    /// </summary>
    public static void Dome(M m, Vector3 at, float radius, float height, Color color,
        int sides = 16, int rings = 5)
    {
        // Point on ring r at segment s. t climbs from 0 at the base to π/2 at r = rings, and a
        // goes round the circle. The scale vector multiplies x and z by radius and y by 1, so y
        // stays sin(t)·height. For example r = 0 gives at + (radius·cos a, 0, radius·sin a), and s
        // = sides lands back on the point for s = 0.
        Vector3 P(int r, int s)
        {
            float t = r / (float)rings * MathF.PI / 2, a = s * MathHelper.TwoPi / sides;
            return at + new Vector3(MathF.Cos(a) * MathF.Cos(t), MathF.Sin(t) * height,
                MathF.Sin(a) * MathF.Cos(t)) * new Vector3(radius, 1, radius);
        }

        // Each quad joins rings r and r + 1 between segments s and s + 1. Its normal argument is
        // the midpoint of one diagonal minus the centre, which points outward from at like a
        // sphere normal, not normalised here.
        for (int r = 0; r < rings; r++)
            for (int s = 0; s < sides; s++)
                m.Quad(P(r, s), P(r, s + 1), P(r + 1, s + 1), P(r + 1, s), color,
                    (P(r, s) + P(r + 1, s + 1)) / 2 - at);
    }

    /// Stacked drum and cap segments: returns the finished height.
    public static float Stack(M m, Vector3 at, int sides, params (float h, float r, Color c)[] rings)
    {
        // Running height: each ring's cylinder starts where the last one ended. Rings (2, 1, c)
        // and (3, 0.5, c) give cylinders based at y 0 and 2 and a return of 5, and no rings
        // returns 0.
        float y = 0;
        foreach (var (h, r, c) in rings)
        {
            Props.Cylinder(m, at + new Vector3(0, y, 0), r, h, c, sides);
            y += h;
        }

        return y;
    }

    /// Ottoman mosque minaret: column, galleries and pointed cap.
    public static void Minaret(M m, Vector3 foot, float height, Color stone, int balconies = 2)
    {
        // Every part scales with height. The column radius r is 2.8% of it, so a 40-unit minaret
        // has r = 1.12. The base drum runs up to 0.12·height at 1.4r, and the shaft runs from
        // there to 0.82·height.
        float r = height * 0.028f;
        Props.Cylinder(m, foot, r * 1.4f, height * 0.12f, stone, 8);
        Props.Cylinder(m, foot + new Vector3(0, height * 0.12f, 0), r, height * 0.7f, stone, 8);
        // Galleries start at 0.45·height and climb 0.18·height each, so the default two sit at
        // 0.45 and 0.63 of the height. Each is a slightly darker ring of radius 1.8r, with 1.5r
        // passed as a second radius.
        for (int i = 0; i < balconies; i++)
        {
            float y = height * (0.45f + 0.18f * i);
            Props.Cylinder(m, foot + new Vector3(0, y, 0), r * 1.8f, height * 0.025f,
                Color.Lerp(stone, Color.Black, 0.1f), 8, r * 1.5f);
        }

        // A short collar from 0.82 to 0.86 of the height tops the shaft. The cone rises from 0.86
        // for 0.14·height, so its tip lands at foot + height.
        Props.Cylinder(m, foot + new Vector3(0, height * 0.82f, 0), r * 0.85f, height * 0.04f, stone, 8);
        m.Cone(foot + new Vector3(0, height * 0.86f, 0), r * 1.05f, height * 0.14f, 8,
            new Color(95, 105, 115), 0);
    }

    /// Low hipped roof over a footprint, dark ridge beam, optional upturned corners.
    public static void Roof(M m, float x0, float x1, float z0, float z1, float y,
        float rise, float eaves, Color color, float upturn = 0)
    {
        // Centre and half extents of the footprint. E returns a corner (sx and sz each ±1) pushed
        // out by grow in both axes, or pulled in when grow is negative, at height y + lift.
        float cx = (x0 + x1) / 2, cz = (z0 + z1) / 2, rx = (x1 - x0) / 2, rz = (z1 - z0) / 2;
        Vector3 E(float sx, float sz, float grow, float lift)
            => new(cx + sx * (rx + grow), y + lift, cz + sz * (rz + grow));

        // Four slopes over a short ridge beam along X.
        float ridge = MathF.Max(0, rx - rz) * 0.9f;
        // Lower tier: its base ring sits eaves beyond the footprint at y, and its top ring is
        // pulled in by 0.35·rz and raised 0.4·rise. The points are listed as the four base
        // corners, then the four top corners in the same order, as in every Block call in this
        // class.
        m.Block(new[]
        {
            E(-1, -1, eaves, 0), E(1, -1, eaves, 0), E(1, 1, eaves, 0), E(-1, 1, eaves, 0),
            E(-1, -1, -rz * 0.35f, rise * 0.4f), E(1, -1, -rz * 0.35f, rise * 0.4f),
            E(1, 1, -rz * 0.35f, rise * 0.4f), E(-1, 1, -rz * 0.35f, rise * 0.4f)
        }, color);
        // The upper tier's base repeats the lower tier's top ring, half extents rx − 0.35rz and rz
        // − 0.35rz = 0.65rz. Its top is a strip 0.2 deep along X whose half length is ridge =
        // 0.9·(rx − rz). That is 0 for a footprint at least as deep as it is wide, which brings
        // the top to a point. For x −5..5 and z −3..3: rx 5, rz 3, w 3.95, d 1.95, ridge 1.8.
        float w = rx - rz * 0.35f, d = rz * 0.65f;
        m.Block(new[]
        {
            new Vector3(cx - w, y + rise * 0.4f, cz - d), new Vector3(cx + w, y + rise * 0.4f, cz - d),
            new Vector3(cx + w, y + rise * 0.4f, cz + d), new Vector3(cx - w, y + rise * 0.4f, cz + d),
            new Vector3(cx - ridge, y + rise, cz - 0.1f), new Vector3(cx + ridge, y + rise, cz - 0.1f),
            new Vector3(cx + ridge, y + rise, cz + 0.1f), new Vector3(cx - ridge, y + rise, cz + 0.1f)
        }, color);
        // Ridge beam 0.15 above the peak, running 0.4 past each end of the ridge, in the roof
        // colour darkened by a quarter.
        Props.Beam(m, new Vector3(cx - ridge - 0.4f, y + rise + 0.15f, cz),
            new Vector3(cx + ridge + 0.4f, y + rise + 0.15f, cz), 0.45f,
            Color.Lerp(color, Color.Black, 0.25f));
        // Upturned tips at the four eave corners.
        if (upturn <= 0) return;
        // Each tip is a beam from a point 0.8·eaves back inside the eave corner, in both x and z,
        // to a point 0.4 further out in both and upturn above the corner.
        foreach (float sx in new[] { -1f, 1f })
            foreach (float sz in new[] { -1f, 1f })
            {
                Vector3 corner = E(sx, sz, eaves, 0);
                Props.Beam(m, corner - new Vector3(sx, 0, sz) * eaves * 0.8f,
                    corner + new Vector3(sx * 0.4f, upturn, sz * 0.4f), 0.35f, color);
            }
    }

    /// Row of columns bearing an entablature.
    public static void Columns(M m, float x0, float x1, float z, float y, float height,
        int count, float radius, Color stone)
    {
        // Each column is a square plinth 0.8·radius tall, a shaft of height − 1.6·radius and a
        // capital 0.8·radius tall, so the three stack to exactly height above y. A count of 0 or
        // less draws nothing.
        for (int i = 0; i < count; i++)
        {
            // A single column goes at the midpoint, which also avoids dividing by count − 1 = 0.
            // Otherwise both ends are included, so x0 = 0, x1 = 10, count = 3 gives columns at 0,
            // 5 and 10.
            float x = count == 1 ? (x0 + x1) / 2 : x0 + (x1 - x0) * i / (count - 1);
            m.Box(new Vector3(x - radius * 1.3f, y, z - radius * 1.3f),
                new Vector3(x + radius * 1.3f, y + radius * 0.8f, z + radius * 1.3f), stone);
            Props.Cylinder(m, new Vector3(x, y + radius * 0.8f, z), radius,
                height - radius * 1.6f, stone, 8, radius * 0.88f);
            m.Box(new Vector3(x - radius * 1.25f, y + height - radius * 0.8f, z - radius * 1.25f),
                new Vector3(x + radius * 1.25f, y + height, z + radius * 1.25f), stone);
        }
    }

    /// A flat wall opening with a round or pointed arch head.
    public static void ArchOpening(M m, float x0, float x1, float y0, float y, float z,
        Color color, bool pointed = false)
    {
        // r is half the opening width, so the arch head spans x0 to x1. The flat quad below fills
        // y0 to y, and the head is drawn above y.
        float r = (x1 - x0) / 2, cx = (x0 + x1) / 2;
        m.Quad(new Vector3(x0, y0, z), new Vector3(x1, y0, z), new Vector3(x1, y, z),
            new Vector3(x0, y, z), color, Vector3.UnitZ);
        const int SEGS = 6;
        // Six fan triangles from the centre (cx, y). The angle a runs from 0 to π, so x = cx −
        // cos(a)·r moves from x0 to x1.
        for (int i = 0; i < SEGS; i++)
        {
            float a = i * MathF.PI / SEGS, b = (i + 1) * MathF.PI / SEGS;
            float ya = MathF.Sin(a) * r * (pointed ? 1.5f : 1), yb = MathF.Sin(b) * r * (pointed ? 1.5f : 1);
            // A round head rises sin(a)·r, peaking at r. The pointed branch sets the rise to (1 −
            // |cos a|)·1.4r instead, which is linear in x, so the outline is two straight edges
            // meeting 1.4r above the centre. With r = 0.55 the round peak is 0.55 and the pointed
            // one 0.77. At a = π/3, cos a is 0.5, giving 0.7r.
            if (pointed)
            {
                ya = (1 - MathF.Abs(MathF.Cos(a))) * r * 1.4f;
                yb = (1 - MathF.Abs(MathF.Cos(b))) * r * 1.4f;
            }

            m.Triangle(new Vector3(cx, y, z), new Vector3(cx - MathF.Cos(a) * r, y + ya, z),
                new Vector3(cx - MathF.Cos(b) * r, y + yb, z), color, Vector3.UnitZ);
        }
    }

    /// Four-legged tower truss: corner posts and panelled X bracing.
    public static void Lattice(M m, Vector3 a, Vector3 b, float widthA, float widthB,
        Color color, int panels, float bar)
    {
        // C gives corner k of the square cross-section at fraction t from a to b. The width is
        // lerped from widthA to widthB, and corners 0, 1, 2, 3 go round as (−,−), (+,−), (+,+),
        // (−,+) in x and z. These offsets are in world x and z whatever the direction from a to b.
        Vector3 C(float t, int corner)
        {
            float w = MathHelper.Lerp(widthA, widthB, t) / 2;
            Vector3 c = Vector3.Lerp(a, b, t);
            bool fx = corner is 0 or 3;
            return c + new Vector3(fx ? -w : w, 0, corner < 2 ? -w : w);
        }

        // Four corner posts from a to b, 1.6 times as thick as the bracing bars.
        for (int k = 0; k < 4; k++)
            Props.Beam(m, C(0, k), C(1, k), bar * 1.6f, color);
        // For each panel and face, k and o = (k + 1) % 4 are neighbouring corners. The diagonal
        // flips direction on odd panels, so the diagonals zigzag up each face, and a level bar
        // closes the top of each panel. The bottom at t = 0 gets no level bar.
        for (int i = 0; i < panels; i++)
        {
            float t0 = i / (float)panels, t1 = (i + 1) / (float)panels;
            for (int k = 0; k < 4; k++)
            {
                int o = (k + 1) % 4;
                Props.Beam(m, C(t0, (i & 1) == 0 ? k : o), C(t1, (i & 1) == 0 ? o : k), bar, color);
                Props.Beam(m, C(t1, k), C(t1, o), bar, color);
            }
        }
    }

    /// Pole with a flag at its head, the fly pointing along `facing`.
    public static void FlagPole(M m, Vector3 foot, float facing, FlagKind kind)
    {
        // Pole 7 units tall. The cloth hangs from 6.9 and measures 1.8 along facing by 1.2 down.
        // facing is an angle in radians in the XZ plane; 0 points the fly along +X.
        Props.Beam(m, foot, foot + new Vector3(0, 7, 0), 0.08f, new Color(200, 200, 205));
        Vector3 f = new(MathF.Cos(facing), 0, MathF.Sin(facing));
        Flag(m, foot + new Vector3(0, 6.9f, 0), f * 1.8f, new Vector3(0, -1.2f, 0), kind);
    }

    // ------------------------------------------------------------ flags

    /// Flag cloth from `corner`, spanning `along` by `down`; higher layers sit a
    /// little off the cloth so overlapping parts don't fight.
    public static void Flag(M m, Vector3 corner, Vector3 along, Vector3 down, FlagKind kind,
        bool simple = false)
    {
        // N is the cloth normal from along × down. Each layer above 0 is pushed along N by 0.6% of
        // the flag length, which is 0.0108 per layer for the 1.8-unit pole flag. P maps fractions
        // from the top hoist corner to world points: x from 0 to 1 along the fly, y from 0 to 1
        // down.
        Vector3 N = Vector3.Normalize(Vector3.Cross(along, down));
        float lift = along.Length() * 0.006f;
        Vector3 P(float x, float y, int layer = 0) => corner + along * x + down * y + N * (lift * layer);
        void Band(float x0, float y0, float x1, float y1, Color k, int layer = 0)
            => m.Quad(P(x0, y0, layer), P(x1, y0, layer), P(x1, y1, layer), P(x0, y1, layer), k, N);
        // Disc or star; `inner` below 1 makes a five-pointed star.
        void Star(float cx, float cy, float r, Color k, int layer, int points = 12, float inner = 1)
        {
            // Scaling the x offset by aspect measures r in flag heights both ways, so the shape
            // comes out round in world space, with r = 0.3 spanning 0.3 of the height each way.
            float aspect = down.Length() / along.Length();  // N-S over E-W: ellipse, not circle
            // A star uses ten vertices, the even ones at radius r and the odd ones at r·inner, so
            // it has five tips; a disc uses points vertices of equal radius. The first angle is
            // −π/2, and in P's y that runs against down, so the first tip points to the flag's top
            // edge.
            int n = inner < 1 ? 10 : points;
            for (int i = 0; i < n; i++)
            {
                float a = i * MathHelper.TwoPi / n - MathF.PI / 2, b = (i + 1) * MathHelper.TwoPi / n - MathF.PI / 2;
                float ra = inner < 1 && (i & 1) == 1 ? r * inner : r,
                    rb = inner < 1 && (i & 1) == 0 ? r * inner : r;
                m.Triangle(P(cx, cy, layer),
                    P(cx + MathF.Cos(a) * ra * aspect, cy + MathF.Sin(a) * ra, layer),
                    P(cx + MathF.Cos(b) * rb * aspect, cy + MathF.Sin(b) * rb, layer), k, N);
            }
        }
        // Strip from (x0, y0) to (x1, y1) in flag fractions. side lies in the cloth, square to the
        // strip, and is thick·|down| long, so thick is a half width in flag heights and the strip
        // is 2·thick of the height across.
        void Beam(float x0, float y0, float x1, float y1, float thick, Color k, int layer)
        {
            Vector3 a = P(x0, y0, layer), b = P(x1, y1, layer);
            Vector3 side = Vector3.Normalize(Vector3.Cross(N, b - a)) * thick * down.Length();
            m.Quad(a - side, a + side, b + side, b - side, k, N);
        }

        // The layer numbers below stack each emblem over what it covers, from 0 for the field up
        // to 4.
        var white = new Color(245, 245, 245);
        var red = new Color(205, 30, 45);
        switch (kind)
        {
            case FlagKind.France:
                // Blue | white | red, each a third of the length.
                Band(0, 0, 1 / 3f, 1, new Color(0, 60, 150));
                Band(1 / 3f, 0, 2 / 3f, 1, white);
                Band(2 / 3f, 0, 1, 1, red);
                break;
            case FlagKind.Italy:
                // Same bands, green at the hoist.
                Band(0, 0, 1 / 3f, 1, new Color(0, 140, 70));
                Band(1 / 3f, 0, 2 / 3f, 1, white);
                Band(2 / 3f, 0, 1, 1, red);
                break;
            case FlagKind.Usa:
                // Red and white stripes, the blue canton and a grid of white stars.
                int n = simple ? 5 : 7;
                // n stripes, each 1/n of the height, with the even ones red, so with n odd the top
                // and bottom stripes are both red. simple drops the count to 5 and skips the
                // stars.
                for (int i = 0; i < n; i++)
                    Band(0, i / (float)n, 1, (i + 1) / (float)n,
                        (i & 1) == 0 ? new Color(190, 25, 45) : white);
                // Canton in the upper hoist corner, 0.42 of the length by 0.54 of the height, on
                // layer 1 so it sits above the stripes.
                Band(0, 0, 0.42f, 0.54f, new Color(30, 40, 100), 1);
                // The stars are twelve small white squares on layer 2 in a 3 × 4 grid, 0.1 apart
                // across and 0.16 apart down; the first spans x 0.04–0.07 and y 0.07–0.12.
                if (!simple)
                    for (int row = 0; row < 3; row++)
                        for (int col = 0; col < 4; col++)
                            Band(0.04f + col * 0.1f, 0.07f + row * 0.16f,
                                0.07f + col * 0.1f, 0.12f + row * 0.16f, white, 2);
                break;
            case FlagKind.Britain:
            case FlagKind.Australia:
                // Union Jack: white and red saltires under St George's cross.
                // Australia's fills the top-left quarter.
                Color navy = kind == FlagKind.Britain ? new Color(15, 40, 110) : new Color(10, 30, 130);
                Band(0, 0, 1, 1, navy);
                // w and hh scale the whole jack: 1 fills the British flag, and 0.5 confines
                // Australia's to the top-left quarter, with each saltire running corner to corner
                // of that area.
                float w = kind == FlagKind.Britain ? 1 : 0.5f, hh = kind == FlagKind.Britain ? 1 : 0.5f;
                // The saltires are white strips with a half width of 0.09·hh, with narrower red
                // ones on top. simple leaves them out but keeps the upright cross.
                if (!simple)
                {
                    Beam(0, 0, w, hh, 0.09f * hh, white, 1);
                    Beam(0, hh, w, 0, 0.09f * hh, white, 1);
                    Beam(0, 0, w, hh, 0.035f * hh, red, 2);
                    Beam(0, hh, w, 0, 0.035f * hh, red, 2);
                }
                // Upright cross last: white bands 0.24 of the height and 0.14 of the width across,
                // then red bands of 0.12 and 0.06 centred inside them, on layers 3 and 4.
                Band(0, hh * 0.38f, w, hh * 0.62f, white, 3);
                Band(w * 0.43f, 0, w * 0.57f, hh, white, 3);
                Band(0, hh * 0.44f, w, hh * 0.56f, red, 4);
                Band(w * 0.47f, 0, w * 0.53f, hh, red, 4);
                if (kind == FlagKind.Australia)
                {
                    // Commonwealth star under the Union Jack and the Southern Cross
                    // at the fly, all drawn as five-pointers.
                    Star(0.25f, 0.76f, 0.13f, white, 1, 12, 0.45f);
                    // The Commonwealth star has radius 0.13 at (0.25, 0.76), below the quarter;
                    // the four cross stars have radius 0.06 and sit in the fly half. All use inner
                    // 0.45, so the 12 has no effect, since inner below 1 forces ten vertices.
                    foreach (var (sx, sy) in new[] { (0.75f, 0.22f), (0.63f, 0.45f), (0.87f, 0.4f), (0.75f, 0.82f) })
                        Star(sx, sy, 0.06f, white, 1, 12, 0.45f);
                }
                break;
            case FlagKind.Japan:
                // Red disc on white.
                Band(0, 0, 1, 1, white);
                // Sixteen equal radii make a sixteen-sided disc of radius 0.3 of the height,
                // centred on the cloth.
                Star(0.5f, 0.5f, 0.3f, new Color(190, 0, 40), 1, 16);
                break;
            case FlagKind.China:
                Band(0, 0, 1, 1, new Color(220, 40, 20));
                Color yellow = new(255, 220, 0);
                // One large star and four small ones in the canton.
                Star(0.17f, 0.27f, 0.16f, yellow, 1, 12, 0.4f);
                // simple keeps only the large star. The four small ones have radius 0.05 and the
                // same inner 0.4.
                if (!simple)
                    foreach (var (sx, sy) in new[] { (0.33f, 0.1f), (0.4f, 0.21f), (0.4f, 0.36f), (0.33f, 0.46f) })
                        Star(sx, sy, 0.05f, yellow, 1, 12, 0.4f);
                break;
            case FlagKind.Emirates:
                // Red band at the hoist, then green, white and black stripes.
                Band(0, 0, 1 / 4f, 1, new Color(205, 30, 40));
                // The three stripes share the rest of the length, from 1/4 to 1, each a third of
                // the height.
                Band(1 / 4f, 0, 1, 1 / 3f, new Color(0, 115, 47));
                Band(1 / 4f, 1 / 3f, 1, 2 / 3f, white);
                Band(1 / 4f, 2 / 3f, 1, 1, new Color(20, 20, 20));
                break;
            case FlagKind.Brazil:
                // Green field, golden lozenge, blue globe with a white band.
                Band(0, 0, 1, 1, new Color(0, 150, 60));
                // Lozenge corners are 0.08 in from each edge, at mid-height and mid-length, on
                // layer 1. The globe is a 12-sided disc of radius 0.25 on layer 2, and the band is
                // a strip on layer 3 that simple drops.
                m.Quad(P(0.08f, 0.5f, 1), P(0.5f, 0.08f, 1), P(0.92f, 0.5f, 1), P(0.5f, 0.92f, 1),
                    new Color(250, 215, 0), N);
                Star(0.5f, 0.5f, 0.25f, new Color(0, 40, 120), 2, 12);
                if (!simple)
                    Beam(0.36f, 0.45f, 0.64f, 0.55f, 0.03f, white, 3);
                break;
            case FlagKind.Denmark:
                // Red field, white cross set towards the hoist.
                Band(0, 0, 1, 1, new Color(200, 16, 46));
                // Level bar from 3/7 to 4/7 of the height and upright bar from 12/37 to 16/37 of
                // the length, about 0.32 to 0.43, so the crossing sits nearer x = 0.
                Band(0, 3 / 7f, 1, 4 / 7f, white, 1);
                Band(12 / 37f, 0, 16 / 37f, 1, white, 1);
                break;
            case FlagKind.Netherlands:
                // Three equal bands, blue not purple.
                Band(0, 0, 1, 1 / 3f, new Color(174, 28, 40));
                Band(0, 1 / 3f, 1, 2 / 3f, white);
                Band(0, 2 / 3f, 1, 1, new Color(33, 70, 139));
                break;
            default:
                // Red field with a white crescent and star.
                Band(0, 0, 1, 1, new Color(225, 10, 25));
                Star(0.36f, 0.5f, 0.25f, white, 1);
                Star(0.41f, 0.5f, 0.2f, new Color(225, 10, 25), 2);
                Star(0.6f, 0.5f, 0.1f, white, 3, 12, 0.4f);
                break;
        }
    }

    // ------------------------------------------------------------ trees

    public static void Tree(M m, Vector3 foot, CityTree kind, float size, Random rng, Color leaves)
    {
        // V offsets from foot in units scaled by size. The kinds that draw blobs pass rng.Next()
        // as a blob argument, so the number of draws differs by kind. TreeSize holds each kind's
        // canopy radius and height at size 1 to match these shapes: the default canopy centred 6
        // up with a y extent of 3.5 reaches 9.5, its TreeSize height.
        Vector3 V(float x, float y, float z) => foot + new Vector3(x, y, z) * size;

        switch (kind)
        {
            case CityTree.Plane:
                ParisLandmarks.PlaneTree(m, foot, size, rng, leaves);
                break;
            case CityTree.Palm:
                // The palm copies Props.Palm through one matrix: scale by size times 0.9 to 1.2, a
                // random turn about Y of up to 6.28 radians, then a move to foot. In XNA's
                // row-vector order the leftmost factor applies first.
                Props.Append(m, Props.Palm,
                    Matrix.CreateScale(size * (0.9f + 0.3f * (float)rng.NextDouble()))
                    * Matrix.CreateRotationY((float)rng.NextDouble() * 6.28f)
                    * Matrix.CreateTranslation(foot), null, 0);
                break;
            case CityTree.UmbrellaPine:
                // The trunk leans: its top is 0.6 to 1.6 times size off in x, 9·size up and
                // 0.4·size in z. Both canopy blobs hang off that top, not off the foot.
                var top = V(0.6f + (float)rng.NextDouble(), 9, 0.4f);
                Props.Beam(m, foot, top, 0.45f * size, new Color(120, 95, 75));
                var needles = new Color(55, 90, 50);
                m.Blob(top + new Vector3(0, 0.6f, 0) * size, new Vector3(4.8f, 1.5f, 4.6f) * size, needles, rng.Next());
                m.Blob(top + new Vector3(1.5f, 1.4f, -0.6f) * size, new Vector3(2.8f, 1.1f, 2.6f) * size,
                    Color.Lerp(needles, Color.White, 0.08f), rng.Next());
                break;
            // Trunk 2.6·size tall, two branches forking from 2.4 up and three blossom blobs over
            // them. A 50–50 draw picks between two pinks.
            case CityTree.Cherry:
                var bark = new Color(80, 55, 48);
                Props.Cylinder(m, foot, 0.22f * size, 2.6f * size, bark, 6, 0.15f * size);
                Props.Beam(m, V(0, 2.4f, 0), V(1.4f, 3.6f, 0.3f), 0.18f * size, bark);
                Props.Beam(m, V(0, 2.4f, 0), V(-1.3f, 3.5f, -0.4f), 0.18f * size, bark);
                var blossom = rng.NextDouble() < 0.5 ? new Color(250, 195, 215) : new Color(245, 175, 200);
                m.Blob(V(0, 4.2f, 0), new Vector3(3.2f, 2, 3.2f) * size, blossom, rng.Next());
                m.Blob(V(1.6f, 3.8f, 0.6f), new Vector3(1.8f, 1.4f, 1.8f) * size,
                    Color.Lerp(blossom, Color.White, 0.3f), rng.Next());
                m.Blob(V(-1.5f, 3.7f, -0.5f), new Vector3(1.7f, 1.3f, 1.7f) * size, blossom, rng.Next());
                break;
            // Pale trunk 6·size tall with two limbs reaching 9 and 9.5, each capped by a leaf blob
            // just above its end.
            case CityTree.Gum:
                var pale = new Color(225, 218, 200);
                Props.Cylinder(m, foot, 0.3f * size, 6 * size, pale, 6, 0.2f * size);
                Props.Beam(m, V(0, 5.5f, 0), V(1.8f, 9, 0.5f), 0.25f * size, pale);
                Props.Beam(m, V(0, 5.5f, 0), V(-1.6f, 9.5f, -0.4f), 0.25f * size, pale);
                var gumLeaves = new Color(110, 135, 95);
                m.Blob(V(1.8f, 9.5f, 0.5f), new Vector3(2.6f, 1.8f, 2.4f) * size, gumLeaves, rng.Next());
                m.Blob(V(-1.6f, 10, -0.4f), new Vector3(2.4f, 1.7f, 2.4f) * size,
                    Color.Lerp(gumLeaves, Color.Black, 0.1f), rng.Next());
                break;
            // Short trunk with an upper blob at 4.2 and a wider, darker blob below it at 2.6.
            case CityTree.Willow:
                Props.Cylinder(m, foot, 0.25f * size, 3 * size, new Color(95, 80, 60), 6, 0.18f * size);
                var fronds = new Color(150, 180, 90);
                m.Blob(V(0, 4.2f, 0), new Vector3(3, 2.4f, 3) * size, fronds, rng.Next());
                m.Blob(V(0, 2.6f, 0), new Vector3(3.3f, 1.6f, 3.3f) * size,
                    Color.Lerp(fronds, Color.Black, 0.1f), rng.Next());
                break;
            // Any other kind: a broad trunk 0.7·size in radius and 3.5·size tall under a large
            // canopy and a smaller, darker side blob.
            default:
                Props.Cylinder(m, foot, 0.7f * size, 3.5f * size, new Color(110, 100, 90), 7, 0.5f * size);
                var canopy = new Color(40, 85, 45);
                m.Blob(V(0, 6, 0), new Vector3(5.5f, 3.5f, 5.5f) * size, canopy, rng.Next());
                m.Blob(V(2, 5, 1.5f), new Vector3(3, 2.2f, 3) * size,
                    Color.Lerp(canopy, Color.Black, 0.1f), rng.Next());
                break;
        }
    }

    /// Canopy radius and height of each tree kind at size 1.
    public static (float, float) TreeSize(CityTree kind) => kind switch
    {
        CityTree.Plane => (3.6f, 10f),
        CityTree.Palm => (3f, 9f),
        CityTree.UmbrellaPine => (5f, 11f),
        CityTree.Cherry => (3.2f, 6f),
        CityTree.Gum => (3f, 11f),
        CityTree.Willow => (3.2f, 6.5f),
        _ => (5.5f, 9.5f)
    };

    // ------------------------------------------------------------ vehicles

    static readonly System.Collections.Generic.Dictionary<(Vehicle, int), System.Collections.Generic.List<Microsoft.Xna.Framework.Graphics.VertexPositionColorNormal>> _vehicles = new();

    /// Baked once per (kind, paint) and shared from then on.
    public static System.Collections.Generic.List<Microsoft.Xna.Framework.Graphics.VertexPositionColorNormal> VehicleMesh(Vehicle kind, int paint)
    {
        // The lock makes lookup, build and store one step, so concurrent callers asking for the
        // same key build it once. Every caller then gets the same stored list, so a change to it
        // shows in every vehicle with that key. The key holds paint as passed, so values that pick
        // the same colour after a modulo still get separate entries.
        lock (_vehicles)
        {
            if (_vehicles.TryGetValue((kind, paint), out var v)) return v;
            var m = new M();
            BuildVehicle(m, kind, paint);
            // The cached list is this builder's Vertices; the builder is not kept.
            return _vehicles[(kind, paint)] = m.Vertices;
        }
    }

    /// <summary>
    /// Seven general paints. Sedan picks paint % 7, and KeiCar uses them for paints not divisible
    /// by 3.
    /// </summary>
    static readonly Color[] CarPaints =
    {
        new(200, 200, 205), new(35, 35, 40), new(170, 30, 35), new(40, 70, 140),
        new(240, 240, 240), new(110, 115, 120), new(60, 90, 70)
    };

    /// <summary>
    /// Four tyres as boxes 0.24 wide at x = ±half and z = ±0.33·length, each twice radius in height
    /// and length, standing on y = 0.
    /// </summary>
    static void Wheels(M m, float half, float length, float radius)
    {
        foreach (float sx in new[] { -half, half })
            foreach (float sz in new[] { -length * 0.33f, length * 0.33f })
                m.Box(new Vector3(sx - 0.12f, 0, sz - radius),
                    new Vector3(sx + 0.12f, radius * 2, sz + radius), Dark);
    }

    /// Car body with a glazed cabin, headlights and a tail light.
    static void Car(M m, Color body, float length, float width, float low, float high,
        float cabin, float cabinFront, float cabinBack)
    {
        // The car faces +Z, with headlights at z = length/2 and the tail light at −length/2. The
        // body box runs from 0.3 up to low. The cabin block's floor spans z −cabinBack to
        // cabinFront at low, and its roof at high is pulled in 0.2 at the sides, 0.3 at the back
        // and cabin at the front, so cabin sets how far the windscreen leans. For the yellow cab
        // the floor runs from −1.4 to 0.9 and the roof from −1.1 to 0.4.
        float half = width / 2;
        Wheels(m, half - 0.05f, length, 0.33f);
        m.Box(new Vector3(-half, 0.3f, -length / 2), new Vector3(half, low, length / 2), body);
        m.Block(new[]
        {
            new Vector3(-half + 0.05f, low, -cabinBack), new Vector3(half - 0.05f, low, -cabinBack),
            new Vector3(half - 0.05f, low, cabinFront), new Vector3(-half + 0.05f, low, cabinFront),
            new Vector3(-half + 0.2f, high, -cabinBack + 0.3f), new Vector3(half - 0.2f, high, -cabinBack + 0.3f),
            new Vector3(half - 0.2f, high, cabinFront - cabin), new Vector3(-half + 0.2f, high, cabinFront - cabin)
        }, Glass, body);
        // Two headlamp boxes near the top corners of the front face, each reaching only 0.02
        // either side of it.
        m.Box(new Vector3(-half + 0.15f, low + 0.15f, length / 2 - 0.02f),
            new Vector3(-half + 0.45f, low - 0.05f, length / 2 + 0.02f), new Color(250, 250, 230));
        m.Box(new Vector3(half - 0.45f, low + 0.15f, length / 2 - 0.02f),
            new Vector3(half - 0.15f, low - 0.05f, length / 2 + 0.02f), new Color(250, 250, 230));
        m.Box(new Vector3(-half + 0.1f, low - 0.2f, -length / 2 - 0.02f),
            new Vector3(half - 0.1f, low - 0.05f, -length / 2 + 0.02f), new Color(170, 20, 20));
    }

    /// Pastel paints for small cars and scooters.
    static readonly Color[] SmallPaints =
    {
        new(170, 215, 200), new(245, 225, 160), new(220, 60, 50), new(250, 250, 245), new(150, 190, 230)
    };

    static void BuildVehicle(M m, Vehicle kind, int paint)
    {
        // paint matters only where it is read. Bus, Tram, CargoBike and Suv use its parity,
        // Scooter and SmallCar index SmallPaints, KeiCar and the default Sedan index CarPaints,
        // and YellowCab, BlackCab and DoubleDecker ignore it.
        switch (kind)
        {
            case Vehicle.YellowCab:
                Car(m, new Color(250, 195, 25), 5.0f, 1.9f, 0.95f, 1.45f, 0.5f, 0.9f, 1.4f);
                // Roof sign on the cabin roof at 1.45, and a dark stripe along the body sides,
                // just wider than the 1.9 body.
                m.Box(new Vector3(-0.35f, 1.45f, -0.4f), new Vector3(0.35f, 1.75f, 0.1f), new Color(250, 250, 240));
                m.Box(new Vector3(-0.96f, 0.6f, -1.8f), new Vector3(0.96f, 0.7f, 1.8f), Dark);
                break;
            case Vehicle.BlackCab:
                // A tall cabin, with high at 1.8 and cabinBack at 2.0, and a small amber roof
                // light toward the front.
                Car(m, new Color(22, 22, 26), 4.6f, 1.8f, 0.95f, 1.8f, 0.3f, 1.0f, 2.0f);
                m.Box(new Vector3(-0.3f, 1.8f, 0.3f), new Vector3(0.3f, 1.95f, 0.55f), new Color(255, 190, 40));
                break;
            case Vehicle.DoubleDecker:
                var red = new Color(200, 22, 30);
                // The double-decker and the bus use the same wheel call with length 10, which puts
                // the axles at ±3.3.
                Wheels(m, 1.15f, 10.0f, 0.5f);
                m.Box(new Vector3(-1.25f, 0.35f, -5.5f), new Vector3(1.25f, 4.4f, 5.5f), red);
                // Glazing bands for the two decks at 1.2 and 3.0, each 1.0 tall and slightly wider
                // than the body so they show at the sides, plus a front pane at z = 5.5. A cream
                // band at 2.35–2.55 runs between the decks.
                foreach (float deckY in new[] { 1.2f, 3.0f })
                {
                    m.Box(new Vector3(-1.27f, deckY, -5.0f), new Vector3(1.27f, deckY + 1.0f, 5.2f), Glass);
                    m.Box(new Vector3(-1.1f, deckY, 5.49f), new Vector3(1.1f, deckY + 1.0f, 5.52f), Glass);
                }
                m.Box(new Vector3(-1.27f, 2.35f, -5.5f), new Vector3(1.27f, 2.55f, 5.5f), new Color(240, 230, 200));
                m.Box(new Vector3(-0.9f, 2.1f, 5.5f), new Vector3(0.9f, 2.35f, 5.55f), Dark);
                break;
            case Vehicle.Bus:
                // Even paints give a white bus and odd ones a blue bus, with a darker skirt band
                // along the bottom.
                var body = paint % 2 == 0 ? new Color(235, 235, 230) : new Color(30, 90, 170);
                Wheels(m, 1.15f, 10.0f, 0.5f);
                m.Box(new Vector3(-1.25f, 0.35f, -6.0f), new Vector3(1.25f, 3.1f, 6.0f), body);
                m.Box(new Vector3(-1.27f, 1.3f, -5.6f), new Vector3(1.27f, 2.6f, 5.8f), Glass);
                m.Box(new Vector3(-1.1f, 0.9f, 5.99f), new Vector3(1.1f, 2.7f, 6.02f), Glass);
                m.Box(new Vector3(-1.27f, 0.5f, -6.0f), new Vector3(1.27f, 0.8f, 6.0f), Color.Lerp(body, Color.Black, 0.4f));
                break;
            case Vehicle.Tram:
                // Even paints are red and odd ones yellow. The tram has no Wheels call; two dark
                // bogie boxes under it, at z ±3 to ±5, take their place.
                var cream = paint % 2 == 0 ? new Color(185, 30, 35) : new Color(240, 190, 30);
                m.Box(new Vector3(-1.2f, 0.4f, -6.5f), new Vector3(1.2f, 3.1f, 6.5f), cream);
                m.Box(new Vector3(-1.22f, 1.5f, -6.0f), new Vector3(1.22f, 2.5f, 6.0f), Glass);
                m.Box(new Vector3(-1.22f, 1.15f, -6.5f), new Vector3(1.22f, 1.4f, 6.5f), new Color(240, 230, 200));
                m.Box(new Vector3(-1.3f, 3.1f, -6.3f), new Vector3(1.3f, 3.3f, 6.3f), Color.Lerp(cream, Color.Black, 0.3f));
                // Trolley poles: the tram's unmistakable silhouette feature.
                Props.Beam(m, new Vector3(0, 3.3f, -1.0f), new Vector3(0, 4.6f, 0.6f), 0.08f, Dark);
                Props.Beam(m, new Vector3(-0.8f, 4.6f, 0.6f), new Vector3(0.8f, 4.6f, 0.6f), 0.08f, Dark);
                m.Box(new Vector3(-1.0f, 0, -5.0f), new Vector3(1.0f, 0.4f, -3.0f), Dark);
                m.Box(new Vector3(-1.0f, 0, 3.0f), new Vector3(1.0f, 0.4f, 5.0f), Dark);
                break;
            case Vehicle.Scooter:
                // paint picks one of the five small paints. The body block slopes down toward the
                // front, from 0.75 at the rear to 0.6, and is followed by a seat, a steering
                // column and a bar.
                var paintS = SmallPaints[paint % SmallPaints.Length];
                m.Box(new Vector3(-0.06f, 0f, -0.75f), new Vector3(0.06f, 0.5f, -0.35f), Dark);
                m.Box(new Vector3(-0.06f, 0f, 0.45f), new Vector3(0.06f, 0.5f, 0.85f), Dark);
                m.Block(new[]
                {
                    new Vector3(-0.3f, 0.3f, -0.8f), new Vector3(0.3f, 0.3f, -0.8f),
                    new Vector3(0.3f, 0.3f, 0.2f), new Vector3(-0.3f, 0.3f, 0.2f),
                    new Vector3(-0.25f, 0.75f, -0.75f), new Vector3(0.25f, 0.75f, -0.75f),
                    new Vector3(0.25f, 0.6f, 0.1f), new Vector3(-0.25f, 0.6f, 0.1f)
                }, paintS);
                m.Box(new Vector3(-0.22f, 0.75f, -0.7f), new Vector3(0.22f, 0.85f, -0.1f), new Color(80, 50, 40));
                Props.Beam(m, new Vector3(0, 0.4f, 0.65f), new Vector3(0, 1.1f, 0.5f), 0.22f, paintS);
                Props.Beam(m, new Vector3(-0.35f, 1.1f, 0.5f), new Vector3(0.35f, 1.1f, 0.5f), 0.05f, Dark);
                break;
            case Vehicle.KeiCar:
                // Every third paint (0, 3, 6 …) is white, and the rest index CarPaints, so paint 4
                // gives CarPaints[4]. A cabin lean of 0.15 keeps the windscreen nearly upright.
                Car(m, paint % 3 == 0 ? new Color(250, 250, 248)
                    : CarPaints[paint % CarPaints.Length], 3.4f, 1.5f, 0.8f, 1.75f, 0.15f, 1.3f, 1.6f);
                break;
            case Vehicle.SmallCar:
                Car(m, SmallPaints[paint % SmallPaints.Length], 3.5f, 1.6f, 0.85f, 1.45f, 0.4f, 0.8f, 1.1f);
                break;
            case Vehicle.CargoBike:
                // Two front wheels at x ±0.42 under the crate and one rear wheel on the centre
                // line, then frame beams, a saddle and a handlebar. Parity picks the crate colour.
                var crate = paint % 2 == 0 ? new Color(150, 110, 70) : new Color(40, 90, 70);
                foreach (float sx in new[] { -0.42f, 0.42f })
                    m.Box(new Vector3(sx - 0.04f, 0, 0.5f), new Vector3(sx + 0.04f, 0.5f, 1.0f), Dark);
                m.Box(new Vector3(-0.08f, 0, -1.0f), new Vector3(0.08f, 0.6f, -0.5f), Dark);
                m.Box(new Vector3(-0.48f, 0.35f, 0.25f), new Vector3(0.48f, 0.95f, 1.2f), crate);
                Props.Beam(m, new Vector3(0, 0.4f, 0.2f), new Vector3(0, 0.95f, -0.6f), 0.06f, Dark);
                Props.Beam(m, new Vector3(0, 0.3f, -0.75f), new Vector3(0, 0.95f, -0.6f), 0.06f, Dark);
                m.Box(new Vector3(-0.12f, 0.95f, -0.75f), new Vector3(0.12f, 1.02f, -0.5f), Dark);
                Props.Beam(m, new Vector3(-0.3f, 1.1f, 0.15f), new Vector3(0.3f, 1.1f, 0.15f), 0.04f, Dark);
                Props.Beam(m, new Vector3(0, 0.95f, 0.15f), new Vector3(0, 1.1f, 0.15f), 0.05f, Dark);
                break;
            case Vehicle.Suv:
                // Even paints are white and odd ones near-black.
                Car(m, paint % 2 == 0 ? new Color(245, 245, 245) : new Color(30, 30, 34),
                    4.9f, 2.0f, 1.15f, 1.85f, 0.4f, 1.2f, 2.2f);
                break;
            default: // Sedan
                Car(m, CarPaints[paint % CarPaints.Length], 4.5f, 1.8f, 0.85f, 1.4f, 0.5f, 0.9f, 1.4f);
                break;
        }
    }

    public static void Lamp(M m, M glow, LampKind kind, bool night)
    {
        // Lamps are drawn at the origin for the caller to place. At night each lit part goes into
        // glow in warm light; by day the same part goes into m in a neutral tone.
        var warm = night ? new Color(255, 220, 150) : new Color(235, 235, 225);
        switch (kind)
        {
            case LampKind.Ornate:
                var iron = new Color(30, 40, 35);
                // Short base drum, a slim post up to 4.5, a crossbar at 4.4 and two lanterns at x
                // ±0.75 under cone caps.
                Props.Cylinder(m, Vector3.Zero, 0.18f, 0.9f, iron, 6, 0.1f);
                Props.Cylinder(m, new Vector3(0, 0.9f, 0), 0.08f, 3.6f, iron);
                Props.Beam(m, new Vector3(-0.8f, 4.4f, 0), new Vector3(0.8f, 4.4f, 0), 0.08f, iron);
                foreach (float sx in new[] { -0.75f, 0.75f })
                {
                    (night ? glow : m).Box(new Vector3(sx - 0.2f, 4.0f, -0.2f), new Vector3(sx + 0.2f, 4.5f, 0.2f), warm);
                    m.Cone(new Vector3(sx, 4.5f, 0), 0.3f, 0.3f, 6, iron, 0);
                }
                break;
            case LampKind.RedLantern:
                var shaft = new Color(70, 45, 35);
                // A post up to 4 with an arm reaching 0.9 along +Z. The lantern blob hangs at the
                // arm's end with a dark cap above, and a fixed 3 takes the place of the rng draw
                // that trees pass.
                Props.Beam(m, Vector3.Zero, new Vector3(0, 4, 0), 0.14f, shaft);
                Props.Beam(m, new Vector3(0, 3.9f, 0), new Vector3(0, 3.9f, 0.9f), 0.08f, shaft);
                var lit = night ? new Color(255, 90, 60) : new Color(210, 35, 35);
                (night ? glow : m).Blob(new Vector3(0, 3.2f, 0.9f), new Vector3(0.38f, 0.5f, 0.38f), lit, 3);
                m.Box(new Vector3(-0.2f, 3.65f, 0.7f), new Vector3(0.2f, 3.75f, 1.1f), Dark);
                break;
            case LampKind.Hanging:
                // Only a 7-unit post; nothing here goes into glow.
                Props.Cylinder(m, Vector3.Zero, 0.1f, 7.0f, new Color(70, 75, 70));
                break;
            case LampKind.Modern:
                var post = new Color(110, 115, 120);
                // Post up to 7, an arm out to 1.8 along +Z, and a flat head from z 1.5 to 2.2.
                Props.Cylinder(m, Vector3.Zero, 0.12f, 7.0f, post, 6, 0.08f);
                Props.Beam(m, new Vector3(0, 7.0f, 0), new Vector3(0, 7.2f, 1.8f), 0.12f, post);
                (night ? glow : m).Box(new Vector3(-0.25f, 7.0f, 1.5f), new Vector3(0.25f, 7.12f, 2.2f), warm);
                break;
            default:
                // Any other kind is passed to ParisLandmarks.Lantern with the same builders.
                ParisLandmarks.Lantern(m, glow, Vector3.Zero, night);
                break;
        }
    }

    public static void Furnish(M m, M glow, Furniture kind, bool night, Random rng)
    {
        // Furniture is drawn at the origin. rng is read only by Hydrant, Vending, Kiosk, FoodCart,
        // Bicycle and the default planter, so the number of draws depends on the kind.
        switch (kind)
        {
            case Furniture.PhoneBox:
                var boxRed = new Color(200, 20, 25);
                m.Box(new Vector3(-0.5f, 0, -0.5f), new Vector3(0.5f, 2.5f, 0.5f), boxRed);
                // For each of the four faces, side is normal with x and z swapped, a level
                // direction along the face, and corner puts the glazing 0.51 from the centre, just
                // outside the 0.5 box face. Each face gets three panes 0.38 tall and 0.45 apart
                // from 0.9 up, lit at night, and a sign strip at 2.25–2.4.
                foreach (var normal in new[] { Vector3.UnitZ, -Vector3.UnitZ, Vector3.UnitX, -Vector3.UnitX })
                {
                    var side = new Vector3(normal.Z, 0, normal.X);
                    var corner = normal * 0.51f;
                    for (int i = 0; i < 3; i++)
                        m.Quad(corner - side * 0.35f + new Vector3(0, 0.9f + i * 0.45f, 0),
                            corner + side * 0.35f + new Vector3(0, 0.9f + i * 0.45f, 0),
                            corner + side * 0.35f + new Vector3(0, 1.28f + i * 0.45f, 0),
                            corner - side * 0.35f + new Vector3(0, 1.28f + i * 0.45f, 0),
                            night ? Lit : Glass, normal);
                    // Light sign panel over each door.
                    (night ? glow : m).Quad(corner - side * 0.35f + new Vector3(0, 2.25f, 0),
                        corner + side * 0.35f + new Vector3(0, 2.25f, 0),
                        corner + side * 0.35f + new Vector3(0, 2.4f, 0),
                        corner - side * 0.35f + new Vector3(0, 2.4f, 0), new Color(245, 245, 240), normal);
                }
                // Roof and crown.
                m.Box(new Vector3(-0.55f, 2.5f, -0.55f), new Vector3(0.55f, 2.7f, 0.55f), boxRed);
                // A crown drum of radius 0.5, with 0.2 as its second radius, on the 0.2-thick roof
                // slab.
                Props.Cylinder(m, new Vector3(0, 2.7f, 0), 0.5f, 0.12f, boxRed, 8, 0.2f);
                break;
            case Furniture.PostBox:
                var postRed = new Color(200, 20, 25);
                // Red drum 1.4 tall, a dark cap, and a slot box on the +Z side at 1.1.
                Props.Cylinder(m, Vector3.Zero, 0.3f, 1.4f, postRed, 10);
                Props.Cylinder(m, new Vector3(0, 1.4f, 0), 0.34f, 0.15f, Dark, 10, 0.15f);
                m.Box(new Vector3(-0.15f, 1.1f, 0.28f), new Vector3(0.15f, 1.15f, 0.32f), Dark);
                break;
            case Furniture.Hydrant:
                // One draw makes it red or yellow; a crossbeam at 0.45 forms the side outlets.
                var hydrant = rng.Next(2) == 0 ? new Color(200, 30, 30) : new Color(230, 190, 40);
                Props.Cylinder(m, Vector3.Zero, 0.16f, 0.7f, hydrant, 8);
                m.Cone(new Vector3(0, 0.7f, 0), 0.17f, 0.15f, 8, hydrant, 0);
                Props.Beam(m, new Vector3(-0.25f, 0.45f, 0), new Vector3(0.25f, 0.45f, 0), 0.12f, hydrant);
                break;
            case Furniture.Vending:
                // Two machines side by side, their fronts lit.
                for (int i = 0; i < 2; i++)
                {
                    // The machines are centred at x −0.55 and 0.55, each 1 wide, and each takes
                    // one draw for its colour. The lit front goes into glow by day as well as at
                    // night.
                    var machineX = -0.55f + i * 1.1f;
                    m.Box(new Vector3(machineX - 0.5f, 0, -0.4f), new Vector3(machineX + 0.5f, 1.85f, 0.4f),
                        new[] { new Color(220, 30, 40), new Color(240, 240, 240), new Color(30, 90, 180), new Color(240, 140, 30) }[rng.Next(4)]);
                    glow.Quad(new Vector3(machineX - 0.4f, 0.9f, 0.41f), new Vector3(machineX + 0.4f, 0.9f, 0.41f),
                        new Vector3(machineX + 0.4f, 1.7f, 0.41f), new Vector3(machineX - 0.4f, 1.7f, 0.41f),
                        new Color(240, 245, 255), Vector3.UnitZ);
                }
                break;
            case Furniture.Kiosk:
                // One draw picks the wall colour, and the grille shows Lit at night. The roof
                // block rises from a 3.6 × 3.5 base at 2.3 to a small top at 2.9, overhanging the
                // front by 0.7 and the back by 0.4.
                var kioskWall = new[] { new Color(240, 240, 235), new Color(30, 120, 90), new Color(245, 200, 60) }[rng.Next(3)];
                m.Box(new Vector3(-1.4f, 0, -1.2f), new Vector3(1.4f, 2.3f, 1.2f), kioskWall);
                // Grille and service window.
                m.Box(new Vector3(-1.3f, 1.0f, 1.2f), new Vector3(1.3f, 2.0f, 1.24f), night ? Lit : new Color(70, 60, 50));
                // Sloped roof in a darker shade.
                m.Block(new[]
                {
                    new Vector3(-1.8f, 2.3f, -1.6f), new Vector3(1.8f, 2.3f, -1.6f),
                    new Vector3(1.8f, 2.3f, 1.9f), new Vector3(-1.8f, 2.3f, 1.9f),
                    new Vector3(-0.4f, 2.9f, -0.2f), new Vector3(0.4f, 2.9f, -0.2f),
                    new Vector3(0.4f, 2.9f, 0.4f), new Vector3(-0.4f, 2.9f, 0.4f)
                }, Color.Lerp(kioskWall, Color.Black, 0.35f));
                break;
            case Furniture.Bench:
                var wood = new Color(120, 85, 55);
                // Seat slab at 0.42–0.48, a back board behind it at z −0.25, and two dark legs at
                // x ±0.8.
                m.Box(new Vector3(-0.9f, 0.42f, -0.2f), new Vector3(0.9f, 0.48f, 0.2f), wood);
                m.Box(new Vector3(-0.9f, 0.5f, -0.25f), new Vector3(0.9f, 0.9f, -0.2f), wood);
                foreach (float legX in new[] { -0.8f, 0.8f })
                    m.Box(new Vector3(legX - 0.04f, 0, -0.2f), new Vector3(legX + 0.04f, 0.45f, 0.2f), Dark);
                break;
            case Furniture.Subway:
                var girder = new Color(40, 110, 70);
                // A floor plate from z −2 to 1 and, on both sides at x ±0.95, a rail at 1.0 with
                // posts at z −2, −1, 0 and 1. At z = 1 a taller post carries a green globe, which
                // goes into glow at night.
                m.Box(new Vector3(-0.9f, 0, -2.0f), new Vector3(0.9f, 0.05f, 1.0f), new Color(70, 70, 72));
                foreach (float girderX in new[] { -0.95f, 0.95f })
                {
                    Props.Beam(m, new Vector3(girderX, 1.0f, -2.0f), new Vector3(girderX, 1.0f, 1.0f), 0.06f, girder);
                    for (float z = -2.0f; z <= 1.0f; z += 1.0f)
                        Props.Beam(m, new Vector3(girderX, 0, z), new Vector3(girderX, 1.0f, z), 0.05f, girder);
                    Props.Beam(m, new Vector3(girderX, 0, 1.0f), new Vector3(girderX, 2.2f, 1.0f), 0.08f, girder);
                    (night ? glow : m).Blob(new Vector3(girderX, 2.4f, 1.0f), new Vector3(0.22f, 0.22f, 0.22f), new Color(90, 220, 120), 5);
                }
                break;
            case Furniture.FoodCart:
                // Cart body, one leg, a mast from 1.2 to 2.2 and a parasol cone based at 2.0; one
                // draw picks the parasol colour.
                m.Box(new Vector3(-0.9f, 0.4f, -0.5f), new Vector3(0.9f, 1.2f, 0.5f), new Color(210, 210, 215));
                m.Box(new Vector3(-0.05f, 0, -0.45f), new Vector3(0.05f, 0.4f, -0.35f), Dark);
                Props.Beam(m, new Vector3(0, 1.2f, 0), new Vector3(0, 2.2f, 0), 0.06f, Dark);
                var parasol = new[] { new Color(240, 200, 40), new Color(40, 110, 200), new Color(220, 50, 40) }[rng.Next(3)];
                m.Cone(new Vector3(0, 2.0f, 0), 1.1f, 0.5f, 8, parasol, 0);
                break;
            case Furniture.Bicycle:
                // The bicycle lies along Z in the plane x = 0, with wheelX used as the z of each
                // wheel centre, ±0.5. Each wheel is an octagon of eight beams of radius 0.33 about
                // a centre 0.33 up, so the rim touches the ground. Three frame beams join the hubs
                // to a top point at 0.75.
                var frame = new[] { new Color(30, 30, 30), new Color(170, 30, 30), new Color(40, 90, 150) }[rng.Next(3)];
                foreach (float wheelX in new[] { -0.5f, 0.5f })
                    for (int s = 0; s < 8; s++)
                    {
                        float a0 = s * MathHelper.TwoPi / 8, a1 = (s + 1) * MathHelper.TwoPi / 8;
                        Props.Beam(m, new Vector3(0, 0.33f + MathF.Sin(a0) * 0.33f, wheelX + MathF.Cos(a0) * 0.33f),
                            new Vector3(0, 0.33f + MathF.Sin(a1) * 0.33f, wheelX + MathF.Cos(a1) * 0.33f), 0.03f, Dark);
                    }
                Props.Beam(m, new Vector3(0, 0.33f, -0.5f), new Vector3(0, 0.75f, 0), 0.04f, frame);
                Props.Beam(m, new Vector3(0, 0.75f, 0), new Vector3(0, 0.33f, 0.5f), 0.04f, frame);
                Props.Beam(m, new Vector3(0, 0.75f, -0.15f), new Vector3(0, 0.75f, 0.4f), 0.04f, frame);
                break;
            default: // Planter
                // Any other kind is a planter: a stone box 0.6 high with a hedge blob on top,
                // seeded from rng.
                m.Box(new Vector3(-0.7f, 0, -0.7f), new Vector3(0.7f, 0.6f, 0.7f), new Color(170, 165, 155));
                m.Blob(new Vector3(0, 1.0f, 0), new Vector3(0.75f, 0.6f, 0.75f), new Color(70, 120, 60), rng.Next());
                break;
        }
    }

    public static void Building(M m, M glow, Facade style, float w, float d, int floors, Random rng, bool night)
    {
        // Hutong, PalaceWall and Pavilion ignore floors. Haussmann passes ParisLandmarks.Block one
        // extra draw scaled to the range 0 to 0.3. Any style not listed falls through to Pavilion.
        switch (style)
        {
            case Facade.Haussmann:
                ParisLandmarks.Block(m, glow, w, d, floors, rng, night, (float)rng.NextDouble() * 0.3f);
                break;
            case Facade.Brownstone:
                Brownstone(m, glow, w, d, floors, rng, night);
                break;
            case Facade.Terrace:
                Terrace(m, glow, w, d, floors, rng, night);
                break;
            case Facade.Tokyo:
                SignTower(m, glow, w, d, floors, rng, night, neon: false);
                break;
            case Facade.Neon:
                SignTower(m, glow, w, d, floors, rng, night, neon: true);
                break;
            case Facade.Bund:
                Bund(m, glow, w, d, floors, rng, night);
                break;
            case Facade.Arabic:
                Arabic(m, glow, w, d, floors, rng, night);
                break;
            case Facade.Roman:
                Roman(m, glow, w, d, floors, rng, night);
                break;
            case Facade.Sandstone:
                Sandstone(m, glow, w, d, floors, rng, night);
                break;
            case Facade.Colonial:
                Colonial(m, glow, w, d, floors, rng, night);
                break;
            case Facade.Apartment:
                Apartment(m, glow, w, d, floors, rng, night);
                break;
            case Facade.Ottoman:
                Ottoman(m, glow, w, d, floors, rng, night);
                break;
            case Facade.Hutong:
                Hutong(m, glow, w, d, rng, night);
                break;
            case Facade.Machiya:
                Machiya(m, glow, w, d, floors, rng, night);
                break;
            case Facade.PalaceWall:
                PalaceWall(m, glow, w, d, rng, night);
                break;
            case Facade.Copenhagen:
                Copenhagen(m, glow, w, d, floors, rng, night);
                break;
            case Facade.Nyhavn:
                Nyhavn(m, glow, w, d, floors, rng, night);
                break;
            default:
                Pavilion(m, glow, w, d, rng, night);
                break;
        }
    }

    static void Window(M m, M glow, float x, float y, float w, float h, Random rng, bool night,
        Color? frame = null, float z = 0)
    {
        // The optional frame is a quad 0.12 larger on every side, 0.03 in front of z; the pane
        // follows at 0.07 so it sits in front of the frame.
        if (frame is { } f)
            m.Quad(new Vector3(x - w / 2 - 0.12f, y - 0.12f, z + 0.03f),
                new Vector3(x + w / 2 + 0.12f, y - 0.12f, z + 0.03f),
                new Vector3(x + w / 2 + 0.12f, y + h + 0.12f, z + 0.03f),
                new Vector3(x - w / 2 - 0.12f, y + h + 0.12f, z + 0.03f), f, Vector3.UnitZ);
        // rng is drawn only at night, so a daytime build takes one draw fewer per window, and its
        // later random choices differ from a night build with the same seed. Lit panes (45%) go
        // into glow in Lit, and the rest go into m as Glass.
        bool lit = night && rng.NextDouble() < 0.45;
        (lit ? glow : m).Quad(new Vector3(x - w / 2, y, z + 0.07f), new Vector3(x + w / 2, y, z + 0.07f),
            new Vector3(x + w / 2, y + h, z + 0.07f), new Vector3(x - w / 2, y + h, z + 0.07f),
            lit ? Lit : Glass, Vector3.UnitZ);
    }

    /// Ground floor of a street block: shopfront band and an optional awning.
    static void Shops(M m, M glow, float w, float height, Random rng, bool night, Color frame, float awnings = 0.5f)
    {
        // Shopfront band across the full width, 0.1 deep, from the ground up to height.
        m.Box(new Vector3(-w / 2, 0, 0), new Vector3(w / 2, height, 0.1f), frame);
        // Shop windows along the front, lit at night.
        for (float x = -w / 2 + 0.6f; x < w / 2 - 1.5f; x += 3.0f)
        {
            // Panes are 2.4 wide, one every 3 from x = −w/2 + 0.6 while x < w/2 − 1.5. For w = 12
            // they start at −5.4, −2.4, 0.6 and 3.6, the last ending at 6.0. At night each is lit
            // with a 70% chance, and rng is drawn only then.
            bool lit = night && rng.NextDouble() < 0.7;
            (lit ? glow : m).Quad(new Vector3(x, 0.3f, 0.12f), new Vector3(x + 2.4f, 0.3f, 0.12f),
                new Vector3(x + 2.4f, height - 0.6f, 0.12f), new Vector3(x, height - 0.6f, 0.12f),
                lit ? Lit : new Color(55, 68, 80), Vector3.UnitZ);
        }

        // The awning always takes one draw, plus one more for its colour when it is built. awnings
        // is its chance, so 0 never builds one. The block slopes from height − 0.3 at the wall
        // down to height − 1.0 at 1.8 out, 0.15 thick.
        if (rng.NextDouble() < awnings)
        {
            var canvas = new[] { new Color(170, 30, 40), new Color(30, 80, 60), new Color(200, 160, 40),
                new Color(30, 50, 110), new Color(30, 30, 30) }[rng.Next(5)];
            m.Block(new[]
            {
                new Vector3(-w / 2 + 0.4f, height - 0.3f, 0.1f), new Vector3(w / 2 - 0.4f, height - 0.3f, 0.1f),
                new Vector3(w / 2 - 0.4f, height - 1.0f, 1.8f), new Vector3(-w / 2 + 0.4f, height - 1.0f, 1.8f),
                new Vector3(-w / 2 + 0.4f, height - 0.15f, 0.1f), new Vector3(w / 2 - 0.4f, height - 0.15f, 0.1f),
                new Vector3(w / 2 - 0.4f, height - 0.85f, 1.8f), new Vector3(-w / 2 + 0.4f, height - 0.85f, 1.8f)
            }, canvas);
        }
    }

    // -------------------------------------------------------- terraces

    static void Brownstone(M m, M glow, float w, float d, int floors, Random rng, bool night)
    {
        // One draw picks among six colours. The height is a 4.2 shop floor plus 3.2 per upper
        // floor, so 4 floors give 17.0.
        var stucco = new[]
        {
            new Color(140, 68, 52), new Color(118, 78, 62), new Color(160, 92, 68),
            new Color(178, 160, 138), new Color(125, 58, 48), new Color(190, 175, 150)
        }[rng.Next(6)];
        float height = 4.2f + floors * 3.2f;
        m.Box(new Vector3(-w / 2, 0, -d), new Vector3(w / 2, height, 0), stucco);
        Shops(m, glow, w, 4.2f, rng, night, new Color(45, 45, 50), 0.6f);

        // At least two bays, one per 2.4 of width: w = 12 gives 5 bays with a pitch of 2.4, and
        // window centres sit mid-bay. Each window sits 0.7 above its floor line, with a lintel
        // above and a sill below in trim.
        int cols = Math.Max(2, (int)(w / 2.4f));
        float pitch = w / cols;
        var trim = new Color(220, 212, 195);
        for (int f = 0; f < floors; f++)
            for (int c = 0; c < cols; c++)
            {
                float x = -w / 2 + (c + 0.5f) * pitch, y = 4.2f + f * 3.2f + 0.7f;
                Window(m, glow, x, y, 1.0f, 1.7f, rng, night);
                m.Box(new Vector3(x - 0.65f, y + 1.7f, 0), new Vector3(x + 0.65f, y + 1.95f, 0.12f), trim);
                m.Box(new Vector3(x - 0.6f, y - 0.15f, 0), new Vector3(x + 0.6f, y, 0.15f), trim);
            }

        // Fire escape on wider fronts: landings, rails and stairs between floors.
        if (rng.NextDouble() < 0.7 && w > 9)
        {
            // The fire escape spans 4.4 from 1.2 inside the left edge. Its draw comes before the
            // width test, so narrow fronts still take it. Each floor gets a landing 1.0 deep, a
            // rail 1.0 up and two end posts.
            float n = -w / 2 + 1.2f, o = n + 4.4f;
            for (int f = 0; f < floors; f++)
            {
                float ry = 4.2f + f * 3.2f + 0.55f;
                m.Box(new Vector3(n, ry - 0.08f, 0), new Vector3(o, ry, 1f), Dark);
                Props.Beam(m, new Vector3(n, ry + 1f, 1f), new Vector3(o, ry + 1f, 1f), 0.05f, Dark);
                Props.Beam(m, new Vector3(n, ry, 1f), new Vector3(n, ry + 1, 1f), 0.05f, Dark);
                Props.Beam(m, new Vector3(o, ry, 1f), new Vector3(o, ry + 1, 1f), 0.05f, Dark);
                // From the second landing up, a stair climbs 3.2 from the landing below. It starts
                // at the left end on even floors and at the right on odd ones, so the flights
                // zigzag.
                if (f > 0)
                    Props.Beam(m, new Vector3(f % 2 == 0 ? n + 0.5f : o - 0.5f, ry - 3.2f, 0.6f),
                        new Vector3(f % 2 == 0 ? o - 0.5f : n + 0.5f, ry, 0.6f), 0.12f, Dark);
            }
        }
        // Cornice box in darkened stucco, 0.6 tall, projecting 0.6 in front and 0.2 past each
        // side.
        m.Box(new Vector3(-w / 2 - 0.2f, height - 0.6f, -d), new Vector3(w / 2 + 0.2f, height, 0.6f),
            Color.Lerp(stucco, Color.Black, 0.35f));

        // Timber water tank on legs over some of the roofs.
        if (rng.NextDouble() >= 0.55)
            return;
        {
            // This part is reached with a 55% chance. The tank stands at a random x within ±0.2w,
            // halfway back, on four legs 2.2 tall at ±1 in x and z, with a drum 2.8 tall and a
            // conical cap at 5.0.
            var metal = new Color(110, 82, 58);
            var tower = new Vector3((float)(rng.NextDouble() - 0.5) * w * 0.4f, height, -d * 0.5f);
            foreach (var corner in new (float, float)[] { (-1, -1), (1, -1), (1, 1), (-1, 1) })
                Props.Beam(m, tower + new Vector3(corner.Item1, 0, corner.Item2),
                    tower + new Vector3(corner.Item1, 2.2f, corner.Item2), 0.15f, Dark);
            Props.Cylinder(m, tower + new Vector3(0, 2.2f, 0), 1.5f, 2.8f, metal, 10);
            m.Cone(tower + new Vector3(0, 5.0f, 0), 1.6f, 1.1f, 10, Color.Lerp(metal, Color.Black, 0.3f), 0);
        }
    }

    static void Terrace(M m, M glow, float w, float d, int floors, Random rng, bool night)
    {
        // white is true only for the two pale colours, whose red channel is above 220. It adds
        // first-floor balconies and a cornice under the parapet.
        var body = new[]
        {
            new Color(178, 150, 112), new Color(150, 72, 55), new Color(240, 237, 228),
            new Color(232, 226, 210), new Color(165, 140, 108)
        }[rng.Next(5)];
        bool white = body.R > 220;
        // A 4.0 ground storey plus 3.4 per upper floor.
        float height = 4.0f + floors * 3.4f;
        m.Box(new Vector3(-w / 2, 0, -d), new Vector3(w / 2, height, 0), body);
        var cornice = new Color(240, 238, 230);
        int cols;
        float pitch;
        // Ground floor is either shopfront or pale stucco channelling.
        if (rng.NextDouble() < 0.4)
            Shops(m, glow, w, 4.0f, rng, night, new Color(30, 55, 45), 0.3f);
        else
        {
            // Channelled stucco: a pale panel with a groove line every 0.6 up to 4.0, doors every
            // 6 from 2.5 in, each under a cornice hood, and a railing 1.4 in front with balusters
            // every 0.5.
            m.Box(new Vector3(-w / 2, 0, 0), new Vector3(w / 2, 4.0f, 0.08f), cornice);
            for (float y = 0.6f; y < 4.0f; y += 0.6f)
                m.Box(new Vector3(-w / 2, y, 0.08f), new Vector3(w / 2, y + 0.05f, 0.1f), new Color(215, 212, 205));
            for (float dx = -w / 2 + 2.5f; dx < w / 2 - 1.0f; dx += 6)
            {
                m.Box(new Vector3(dx - 0.6f, 0, 0.1f), new Vector3(dx + 0.6f, 2.6f, 0.14f), Dark);
                m.Box(new Vector3(dx - 0.9f, 2.6f, 0), new Vector3(dx + 0.9f, 2.9f, 0.4f), cornice);
            }

            Props.Beam(m, new Vector3(-w / 2, 1.0f, 1.4f), new Vector3(w / 2, 1.0f, 1.4f), 0.05f, Dark);
            for (float gx = -w / 2; gx <= w / 2; gx += 0.5f)
                Props.Beam(m, new Vector3(gx, 0, 1.4f), new Vector3(gx, 1.15f, 1.4f), 0.03f, Dark);
        }

        // At least two bays, one per 2.2. First-floor windows are 2.4 tall against 1.9 above, and
        // each is framed and crossed at mid-height by a glazing bar.
        cols = Math.Max(2, (int)(w / 2.2f));
        pitch = w / cols;
        for (int f = 0; f < floors; f++)
            for (int c = 0; c < cols; c++)
            {
                float x = -w / 2 + (c + 0.5f) * pitch, y = 4.0f + f * 3.4f + 0.5f;
                float hh = f == 0 ? 2.4f : 1.9f;
                Window(m, glow, x, y, 0.95f, hh, rng, night, cornice);
                m.Box(new Vector3(x - 0.55f, y + hh / 2 - 0.03f, 0.08f),
                    new Vector3(x + 0.55f, y + hh / 2 + 0.03f, 0.12f), cornice);
                if (white && f == 0)
                    m.Box(new Vector3(x - 0.75f, y - 0.2f, 0), new Vector3(x + 0.75f, y - 0.1f, 0.6f), Dark);
            }

        if (white)
        {
            // Cornice under the parapet.
            m.Box(new Vector3(-w / 2 - 0.1f, height - 0.8f, 0), new Vector3(w / 2 + 0.1f, height - 0.5f, 0.35f), cornice);
        }
        // Parapet 0.8 tall over the front 0.6 of the roof line. The slate roof behind climbs 2.5
        // to a ridge 0.6 deep at mid-depth.
        m.Box(new Vector3(-w / 2, height, -0.6f), new Vector3(w / 2, height + 0.8f, 0), body);

        // Slate roof behind the parapet, chimney stacks with pots.
        var plant = new Color(80, 85, 95);
        m.Block(new[]
        {
            new Vector3(-w / 2, height, -d), new Vector3(w / 2, height, -d),
            new Vector3(w / 2, height, -0.6f), new Vector3(-w / 2, height, -0.6f),
            new Vector3(-w / 2, height + 2.5f, -d / 2 - 0.3f), new Vector3(w / 2, height + 2.5f, -d / 2 - 0.3f),
            new Vector3(w / 2, height + 2.5f, -d / 2 + 0.3f), new Vector3(-w / 2, height + 2.5f, -d / 2 + 0.3f)
        }, plant);
        // Chimney stacks every 6 from 0.6 inside the left edge, 4 tall on the ridge line, each
        // with four pots 0.24 apart.
        for (float dx = -w / 2 + 0.6f; dx < w / 2; dx += 6)
        {
            m.Box(new Vector3(dx - 0.5f, height, -d / 2 - 0.6f), new Vector3(dx + 0.5f, height + 4.0f, -d / 2 + 0.6f),
                Color.Lerp(body, new Color(150, 72, 55), 0.5f));
            for (int i = 0; i < 4; i++)
                Props.Cylinder(m, new Vector3(dx - 0.36f + i * 0.24f, height + 4.0f, -d / 2),
                    0.09f, 0.45f, new Color(190, 100, 60), 5);
        }
    }

    // ------------------------------------------------------------ towers

    static void SignTower(M m, M glow, float w, float d, int floors, Random rng, bool night, bool neon)
    {
        // One draw picks among six cladding tones. The height is a 4.0 ground storey plus 3.1 per
        // floor.
        var cladding = new[]
        {
            new Color(228, 228, 222), new Color(200, 200, 196), new Color(185, 180, 170),
            new Color(160, 165, 172), new Color(215, 205, 190), new Color(120, 125, 130)
        }[rng.Next(6)];
        float height = 4.0f + floors * 3.1f;
        m.Box(new Vector3(-w / 2, 0, -d), new Vector3(w / 2, height, 0), cladding);
        Shops(m, glow, w, 4.0f, rng, night, new Color(50, 50, 55), 0.2f);

        // Neon palette, or bright daytime sign colours.
        var tube = neon
            ? new[] { new Color(255, 40, 40), new Color(255, 210, 40), new Color(255, 120, 30),
                new Color(40, 220, 120), new Color(255, 60, 160), new Color(60, 160, 255) }
            : new[] { new Color(230, 40, 40), new Color(250, 210, 30), new Color(30, 110, 210),
                new Color(245, 245, 245), new Color(40, 170, 90), new Color(240, 90, 150), new Color(250, 140, 30) };
        // With neon, the signs count as lit by day too, so the sign bands, tall sign and billboard
        // go into glow. Daytime Tokyo signs go into m in the brighter palette.
        bool lit = night || neon;
        for (int f = 0; f < floors; f++)
        {
            // For each floor: a glazing strip from 0.8 to 2.5 up with mullions every 1.6, a box
            // sign at the right corner with a 35% chance, and, above the first, a full-width sign
            // band with a chance of 45% for neon and 30% otherwise. The strip's draw happens only
            // at night.
            float y = 4.0f + f * 3.1f;
            // Window strip, slightly recessed.
            bool on = night && rng.NextDouble() < 0.6;
            (on ? glow : m).Quad(new Vector3(-w / 2 + 0.4f, y + 0.8f, 0.04f), new Vector3(w / 2 - 0.4f, y + 0.8f, 0.04f),
                new Vector3(w / 2 - 0.4f, y + 2.5f, 0.04f), new Vector3(-w / 2 + 0.4f, y + 2.5f, 0.04f),
                on ? new Color(235, 240, 250) : Glass, Vector3.UnitZ);
            for (float dx = -w / 2 + 1.5f; dx < w / 2 - 1.0f; dx += 1.6f)
                m.Box(new Vector3(dx - 0.04f, y + 0.8f, 0), new Vector3(dx + 0.04f, y + 2.5f, 0.08f), cladding);
            // Small box sign at the corner of some floors.
            if (rng.NextDouble() < 0.35)
                m.Box(new Vector3(w / 2 - 1.6f, y + 0.2f, 0.05f), new Vector3(w / 2 - 0.8f, y + 0.75f, 0.45f),
                    new Color(225, 225, 220));
            // Coloured sign bands between floors.
            if (f > 0 && rng.NextDouble() < (neon ? 0.45 : 0.3))
            {
                var c = tube[rng.Next(tube.Length)];
                (lit ? glow : m).Box(new Vector3(-w / 2 + 0.3f, y + 0.2f, 0.1f),
                    new Vector3(w / 2 - 0.3f, y + 0.75f, 0.25f), c);
            }
        }

        // Tall vertical sign protruding from one edge.
        if (rng.NextDouble() < 0.85)
        {
            var c = tube[rng.Next(tube.Length)];
            // The sign's height is the smaller of height − 5 and 4 plus 70% of the floors' height,
            // and it starts at 5. With 8 floors the height is 28.8, so min(23.8, 21.36) = 21.36,
            // and the sign tops out at 26.36. One draw picks the side.
            float top = Math.Min(height - 4.0f - 1f, 4.0f + floors * 3.1f * 0.7f);
            float x = rng.Next(2) == 0 ? -w / 2 + 0.7f : w / 2 - 0.7f;
            (lit ? glow : m).Box(new Vector3(x - 0.55f, 5.0f, 0.3f), new Vector3(x + 0.55f, 5.0f + top, 1.4f), c);
            // Bracket to the wall.
            m.Box(new Vector3(x - 0.6f, 5.0f, 0.25f), new Vector3(x + 0.6f, 5.0f + top, 0.3f), Dark);
            // White "character" strokes across the sign.
            for (float sY = 5.6f; sY < 4.0f + top; sY += 1.4f)
                (lit ? glow : m).Box(new Vector3(x - 0.58f, sY, 0.4f), new Vector3(x + 0.58f, sY + 0.12f, 1.42f), Color.White);
        }

        // Parapet crown, sometimes a rooftop billboard on two posts.
        m.Box(new Vector3(-w / 2 - 0.1f, height, -d), new Vector3(w / 2 + 0.1f, height + 0.9f, 0.1f),
            Color.Lerp(cladding, Color.Black, 0.15f));
        // Billboard with a 40% chance: two posts 3 tall at x ±0.3w, halfway back, and a board
        // 0.84w wide from 2.5 to 6 above the roof.
        if (rng.NextDouble() < 0.4)
        {
            var board = tube[rng.Next(tube.Length)];
            Props.Beam(m, new Vector3(-w * 0.3f, height, -d / 2), new Vector3(-w * 0.3f, height + 3, -d / 2), 0.2f, Dark);
            Props.Beam(m, new Vector3(w * 0.3f, height, -d / 2), new Vector3(w * 0.3f, height + 3, -d / 2), 0.2f, Dark);
            (lit ? glow : m).Box(new Vector3(-w * 0.42f, height + 2.5f, -d / 2),
                new Vector3(w * 0.42f, height + 6, -d / 2 + 0.3f), board);
        }
    }

    static void Bund(M m, M glow, float w, float d, int floors, Random rng, bool night)
    {
        // The stone is a random blend of two tones. The height is a 5.0 ground storey plus 3.6 per
        // floor, with groove lines every 0.7 up to 8.6 and a central door 4 wide and 4 tall.
        var stone = Color.Lerp(new Color(198, 190, 172), new Color(175, 165, 150), (float)rng.NextDouble());
        float height = 5f + floors * 3.6f;
        m.Box(new Vector3(-w / 2, 0, -d), new Vector3(w / 2, height, 0), stone);
        for (float y = 0.7f; y < 8.6f; y += 0.7f)
            m.Box(new Vector3(-w / 2, y, 0), new Vector3(w / 2, y + 0.08f, 0.1f), Color.Lerp(stone, Color.Black, 0.15f));
        m.Box(new Vector3(-2, 0, 0), new Vector3(2, 4, 0.15f), Dark);

        // At least three bays, one per 3. The columns go on the bay boundaries, cols − 1 of them
        // starting one pitch in from each end, so w = 30 puts 9 columns at −12, −9 … 12, between
        // windows at −13.5, −10.5 …
        int cols = Math.Max(3, (int)(w / 3));
        float pitch = w / cols;
        for (int f = 0; f < floors; f++)
            for (int c = 0; c < cols; c++)
                Window(m, glow, -w / 2 + (c + 0.5f) * pitch, 5 + f * 3.6f + 0.8f, 1.2f, 2.1f, rng, night,
                    Color.Lerp(stone, Color.White, 0.2f));
        // Column rhythm under the cornice.
        if (floors > 3)
            Columns(m, -w / 2 + pitch, w / 2 - pitch, 0.6f, 8.6f, (floors - 2) * 3.6f, cols - 1, 0.45f,
                Color.Lerp(stone, Color.White, 0.15f));
        // When built, the columns start at 8.6 and run (floors − 2)·3.6, ending at 1.4 +
        // floors·3.6, one 3.6 storey below the roof line. The cornice box then tops the wall, 0.7
        // deep.
        m.Box(new Vector3(-w / 2 - 0.3f, height - 0.7f, -d - 0.3f), new Vector3(w / 2 + 0.3f, height, 0.7f),
            Color.Lerp(stone, Color.Black, 0.1f));

        // Clock tower, pyramid-roofed attic or domed banking hall crown; or none.
        switch (rng.Next(4))
        {
            // One draw picks among four crowns; 3 adds none. The clock tower is 6 wide, 6 deep and
            // 12 tall at the front, with a pale 0.1-thick disc of radius 1.8 at 7 up by its front
            // face, a hand box in front of it, and a four-sided cone on top.
            case 0:
                // Clock tower over the entrance with a pyramid cap.
                m.Box(new Vector3(-3, height, -6), new Vector3(3, height + 12, 0), stone);
                Props.Cylinder(m, new Vector3(0, height + 7, 0.05f), 1.8f, 0.1f, new Color(240, 235, 220), 12);
                m.Box(new Vector3(-0.05f, height + 6.9f, 0.1f), new Vector3(0.05f, height + 8.4f, 0.2f), Dark);
                m.Cone(new Vector3(0, height + 12, -3), 4, 5, 4, new Color(110, 105, 100), MathHelper.PiOver4);
                break;
            case 1:
                // Attic block under a green pyramid roof.
                m.Box(new Vector3(-4, height, -9), new Vector3(4, height + 5, -1), stone);
                m.Cone(new Vector3(0, height + 5, -5), 5.6f, 9, 4, new Color(80, 140, 115), MathHelper.PiOver4);
                break;
            case 2:
                // Drum and dome over the banking hall.
                Props.Cylinder(m, new Vector3(0, height, -d / 2), 4.5f, 4f, stone, 14);
                // The dome, radius 4.6, sits on the drum of radius 4.5 and height 4, halfway back.
                Dome(m, new Vector3(0, height + 4, -d / 2), 4.6f, 4.6f, new Color(150, 145, 135), 16, 5);
                break;
        }
    }

    // ------------------------------------------------------------ south

    static void Arabic(M m, M glow, float w, float d, int floors, Random rng, bool night)
    {
        // One draw picks among four sand tones. The height is floors·3.6, with the ground floor
        // counted as one of them.
        var sand = new[]
        {
            new Color(228, 208, 170), new Color(215, 190, 150),
            new Color(236, 222, 195), new Color(205, 175, 135)
        }[rng.Next(4)];
        float height = floors * 3.6f;
        m.Box(new Vector3(-w / 2, 0, -d), new Vector3(w / 2, height, 0), sand);

        var wood = new Color(110, 75, 45);
        int cols = Math.Max(2, (int)(w / 3));
        float pitch = w / cols;
        for (int f = 0; f < floors; f++)
            for (int c = 0; c < cols; c++)
            {
                float x = -w / 2 + (c + 0.5f) * pitch, y = f * 3.6f + 0.8f;
                // Timber door with a pointed head in the middle of the ground floor.
                if (f == 0 && c == cols / 2)
                {
                    // The middle bay of the ground floor (cols / 2, so bay 2 of 5) gets a timber
                    // door 2.6 tall. Its arch call passes y0 and y both at 2.6, so the flat part
                    // has no height; the door box supplies it, and the pointed head sits on top.
                    m.Box(new Vector3(x - 0.8f, 0, 0.02f), new Vector3(x + 0.8f, 2.6f, 0.06f), wood);
                    ArchOpening(m, x - 0.8f, x + 0.8f, 2.6f, 2.6f, 0.06f, wood, true);
                }
                else
                {
                    // The other bays get a pointed window 1.4 tall, lit with a 40% chance at
                    // night, and with a 30% chance a grille of bars every 0.3. The lit draw
                    // happens only at night, while the grille draw happens for every such bay.
                    ArchOpening(m, x - 0.55f, x + 0.55f, y, y + 1.4f, 0.04f,
                        night && rng.NextDouble() < 0.4 ? Lit : new Color(70, 55, 45), true);
                    // Mashrabiya grille.
                    if (rng.NextDouble() < 0.3)
                        for (float g = y; g < y + 1.6f; g += 0.3f)
                            m.Box(new Vector3(x - 0.65f, g, 0.05f), new Vector3(x + 0.65f, g + 0.06f, 0.15f), wood);
                }
            }

        // Crenellated parapet.
        for (float x = -w / 2; x < w / 2 - 0.4f; x += 1.2f)
            m.Box(new Vector3(x, height, -0.5f), new Vector3(x + 0.6f, height + 0.8f, 0), sand);

        // Timber beam ends projecting below the parapet.
        for (float x = -w / 2 + 0.8f; x < w / 2; x += 1.5f)
            Props.Beam(m, new Vector3(x, height - 0.6f, -0.2f), new Vector3(x, height - 0.6f, 0.5f), 0.14f, wood);

        // Wind tower with dark vents on all four faces.
        if (rng.NextDouble() < 0.6)
        {
            // Wind tower with a 60% chance, at a random x within ±0.2w and 0.4d back: a shaft 2.8
            // wide and 5 tall, capped by a wider slab.
            float x = (float)(rng.NextDouble() - 0.5) * w * 0.4f, z = -d * 0.4f;
            m.Box(new Vector3(x - 1.4f, height, z - 1.4f), new Vector3(x + 1.4f, height + 5, z + 1.4f), sand);
            foreach (var normal in new[] { Vector3.UnitZ, -Vector3.UnitZ, Vector3.UnitX, -Vector3.UnitX })
            {
                // On each face, side is normal with x and z swapped, and at sits 1.42 out, just
                // beyond the 1.4 half width. g = −1, 0, 1 place three vents 0.4 wide and 0.8
                // apart, from 2.2 to 4.6 up.
                var side = new Vector3(normal.Z, 0, normal.X);
                var at = new Vector3(x, 0, z) + normal * 1.42f;
                for (int g = -1; g <= 1; g++)
                    m.Quad(at + side * (g * 0.8f - 0.2f) + new Vector3(0, height + 2.2f, 0),
                        at + side * (g * 0.8f + 0.2f) + new Vector3(0, height + 2.2f, 0),
                        at + side * (g * 0.8f + 0.2f) + new Vector3(0, height + 4.6f, 0),
                        at + side * (g * 0.8f - 0.2f) + new Vector3(0, height + 4.6f, 0), new Color(60, 45, 35), normal);
            }

            m.Box(new Vector3(x - 1.6f, height + 5, z - 1.6f), new Vector3(x + 1.6f, height + 5.3f, z + 1.6f), sand);
        }
    }

    static void Roman(M m, M glow, float w, float d, int floors, Random rng, bool night)
    {
        // One draw picks among six colours, then another picks the shutter colour. The height is a
        // 4.4 ground storey plus 3.4 per floor.
        var body = new[]
        {
            new Color(212, 140, 80), new Color(225, 170, 95), new Color(195, 105, 70),
            new Color(232, 196, 130), new Color(205, 125, 90), new Color(220, 185, 150)
        }[rng.Next(6)];
        // Two southern colourways: green shutters or brown ones.
        var shutter = rng.NextDouble() < 0.7 ? new Color(60, 95, 60) : new Color(120, 70, 40);
        float height = 4.4f + floors * 3.4f;
        m.Box(new Vector3(-w / 2, 0, -d), new Vector3(w / 2, height, 0), body);
        // Arcaded ground floor.
        m.Box(new Vector3(-w / 2, 0, 0), new Vector3(w / 2, 4.4f, 0.08f), Color.Lerp(body, Color.Black, 0.12f));
        // Arcade arches 2.4 wide, one every 4.0 from 2 in. The opening rises to 3.0, and the round
        // head adds r = 1.2, peaking at 4.2 under the 4.4 ground storey.
        for (float dx = -w / 2 + 2f; dx < w / 2 - 1.5f; dx += 4.0f)
            ArchOpening(m, dx - 1.2f, dx + 1.2f, 0, 3.0f, 0.1f,
                night && rng.NextDouble() < 0.6 ? Lit : new Color(45, 40, 38));

        int cols = Math.Max(2, (int)(w / 3));
        float pitch = w / cols;
        var trim = new Color(240, 228, 205);
        for (int f = 0; f < floors; f++)
            for (int c = 0; c < cols; c++)
            {
                float x = -w / 2 + (c + 0.5f) * pitch, y = 4.4f + f * 3.4f + 0.6f;
                // With a 35% chance the shutters are closed, drawn as one quad. Otherwise there is
                // a framed window with open shutters 0.5 wide from 0.75 to 1.25 either side of
                // centre. Every upper bay gets a cornice, and on the first floor a balcony with a
                // planter blob, with a 30% chance.
                if (rng.NextDouble() < 0.35)
                {
                    // Closed shutters.
                    m.Quad(new Vector3(x - 0.6f, y, 0.06f), new Vector3(x + 0.6f, y, 0.06f),
                        new Vector3(x + 0.6f, y + 2.0f, 0.06f), new Vector3(x - 0.6f, y + 2.0f, 0.06f), shutter,
                        Vector3.UnitZ);
                }
                else
                {
                    Window(m, glow, x, y, 1.0f, 2.0f, rng, night, trim);
                    // Open shutters either side.
                    m.Box(new Vector3(x - 1.25f, y, 0.02f), new Vector3(x - 0.75f, y + 2.0f, 0.1f), shutter);
                    m.Box(new Vector3(x + 0.75f, y, 0.02f), new Vector3(x + 1.25f, y + 2.0f, 0.1f), shutter);
                }
                // Cornice over each window.
                m.Box(new Vector3(x - 0.8f, y + 2.1f, 0), new Vector3(x + 0.8f, y + 2.35f, 0.18f), trim);
                // Occasional first-floor balcony with plants.
                if (f == 0 && rng.NextDouble() < 0.3)
                {
                    m.Box(new Vector3(x - 0.9f, y - 0.15f, 0), new Vector3(x + 0.9f, y, 0.7f), trim);
                    m.Blob(new Vector3(x, y + 0.2f, 0.5f), new Vector3(0.7f, 0.3f, 0.25f), new Color(70, 130, 60), rng.Next());
                }
            }
        // Cornice, then a tiled hip roof.
        m.Box(new Vector3(-w / 2 - 0.3f, height - 0.6f, -d - 0.3f), new Vector3(w / 2 + 0.3f, height, 0.8f), trim);
        // Roof over the footprint out to z 0.8, matching the cornice's projection, rising 2.4 with
        // 0.4 eaves.
        Roof(m, -w / 2, w / 2, -d, 0.8f, height, 2.4f, 0.4f, new Color(175, 85, 55));
    }

    static void Sandstone(M m, M glow, float w, float d, int floors, Random rng, bool night)
    {
        var stone = new[]
        {
            new Color(212, 172, 120), new Color(198, 150, 105), new Color(220, 190, 145),
            new Color(150, 75, 55), new Color(235, 225, 205)
        }[rng.Next(5)];
        // The height is floors·3.6 with the ground floor counted. Shops with awnings 0 never adds
        // an awning but still takes its draw.
        float height = floors * 3.6f;
        m.Box(new Vector3(-w / 2, 0, -d), new Vector3(w / 2, height, 0), stone);
        Shops(m, glow, w, 3.6f, rng, night, new Color(40, 60, 50), 0f);

        // Upper floors: simple grid glazing in cream frames.
        int glass = Math.Max(2, (int)(w / 2.6f));
        // At least two glazing bays, one per 2.6, on the upper floors only, from f = 1.
        float pitch = w / glass;
        for (int f = 1; f < floors; f++)
            for (int c = 0; c < glass; c++)
                Window(m, glow, -w / 2 + (c + 0.5f) * pitch, f * 3.6f + 0.5f, 1.0f, 2.2f, rng, night, new Color(240, 238, 230));

        // Verandahs over the street on the lower floors: slab, posts, rail and balusters.
        var stripe = rng.NextDouble() < 0.7 ? new Color(245, 245, 240) : new Color(40, 80, 60);
        // Verandahs on up to two lower floors: none for 1 floor, one for 2, two for 3 or more.
        // Each course at fy has a slab 2.6 deep, posts every 3 rising from the storey below, a
        // rail 1 above, balusters every 0.3 and a fascia under the slab.
        int courses = Math.Min(2, floors - 1);
        for (int c = 0; c < courses; c++)
        {
            float fy = (c + 1) * 3.6f;
            m.Box(new Vector3(-w / 2, fy - 0.15f, 0), new Vector3(w / 2, fy, 2.6f), new Color(150, 120, 90));
            for (float sx = -w / 2 + 0.2f; sx <= w / 2; sx += 3f)
                Props.Beam(m, new Vector3(sx, fy - 3.6f, 2.5f), new Vector3(sx, fy, 2.5f), 0.12f, stripe);
            Props.Beam(m, new Vector3(-w / 2, fy + 1f, 2.5f), new Vector3(w / 2, fy + 1f, 2.5f), 0.08f, stripe);
            for (float gx = -w / 2 + 0.2f; gx < w / 2; gx += 0.3f)
                Props.Beam(m, new Vector3(gx, fy, 2.5f), new Vector3(gx, fy + 1f, 2.5f), 0.025f, stripe);
            m.Box(new Vector3(-w / 2, fy - 0.6f, 2.45f), new Vector3(w / 2, fy - 0.3f, 2.55f), stripe);
        }

        // Crown: roof edge and grey roof.
        m.Box(new Vector3(-w / 2, height - 0.15f, 0), new Vector3(w / 2, height, 2.6f), new Color(140, 145, 150));
        // Roof block from the full footprint, with its front edge at 0.3, rising 2.4 to a ridge
        // 0.2 deep halfway back, in the same grey as the edge box.
        m.Block(new[]
        {
            new Vector3(-w / 2, height, -d), new Vector3(w / 2, height, -d),
            new Vector3(w / 2, height, 0.3f), new Vector3(-w / 2, height, 0.3f),
            new Vector3(-w / 2, height + 2.4f, -d / 2), new Vector3(w / 2, height + 2.4f, -d / 2),
            new Vector3(w / 2, height + 2.4f, -d / 2 + 0.2f), new Vector3(-w / 2, height + 2.4f, -d / 2 + 0.2f)
        }, new Color(140, 145, 150));
    }

    static void Colonial(M m, M glow, float w, float d, int floors, Random rng, bool night)
    {
        var body = new[]
        {
            new Color(245, 200, 60), new Color(70, 150, 200), new Color(235, 120, 140),
            new Color(110, 185, 120), new Color(245, 245, 240), new Color(240, 150, 70), new Color(160, 110, 190)
        }[rng.Next(7)];
        // The height is floors·4.0; one draw picks among seven colours.
        float height = floors * 4.0f;
        m.Box(new Vector3(-w / 2, 0, -d), new Vector3(w / 2, height, 0), body);

        int cols = Math.Max(2, (int)(w / 2.8f));
        float pitch = w / cols;
        for (int f = 0; f < floors; f++)
            for (int c = 0; c < cols; c++)
            {
                // Ground-floor openings start at 0 and are 3.0 tall; upper ones start 0.5 up and
                // are 2.6 tall. The pane shows Lit at night with a 40% chance, and otherwise a
                // shutter colour, which is drawn for every bay.
                float x = -w / 2 + (c + 0.5f) * pitch, y = f * 4.0f + (f == 0 ? 0f : 0.5f);
                float window = f == 0 ? 3.0f : 2.6f;
                // Pale window surround.
                m.Quad(new Vector3(x - 0.75f, y, 0.03f), new Vector3(x + 0.75f, y, 0.03f),
                    new Vector3(x + 0.75f, y + window + 0.25f, 0.03f), new Vector3(x - 0.75f, y + window + 0.25f, 0.03f),
                    new Color(248, 246, 240), Vector3.UnitZ);
                bool lit = night && rng.NextDouble() < 0.4;
                var shutter = rng.NextDouble() < 0.5 ? new Color(60, 100, 70) : new Color(120, 70, 40);
                (lit ? glow : m).Quad(new Vector3(x - 0.55f, y, 0.06f), new Vector3(x + 0.55f, y, 0.06f),
                    new Vector3(x + 0.55f, y + window, 0.06f), new Vector3(x - 0.55f, y + window, 0.06f),
                    lit ? Lit : shutter, Vector3.UnitZ);
                // Upper-floor balconies: slab, handrail and slender balusters.
                if (f > 0)
                {
                    // Every upper bay has a balcony: a slab 0.55 deep, a rail at 0.9 and balusters
                    // every 0.25.
                    m.Box(new Vector3(x - 0.8f, y - 0.1f, 0), new Vector3(x + 0.8f, y, 0.55f), new Color(248, 246, 240));
                    Props.Beam(m, new Vector3(x - 0.8f, y + 0.9f, 0.55f), new Vector3(x + 0.8f, y + 0.9f, 0.55f), 0.04f, Dark);
                    for (float px = x - 0.75f; px <= x + 0.8f; px += 0.25f)
                        Props.Beam(m, new Vector3(px, y, 0.55f), new Vector3(px, y + 0.9f, 0.55f), 0.025f, Dark);
                }
            }

        // Cornice, corner pilasters and a hip roof.
        m.Box(new Vector3(-w / 2 - 0.1f, height - 0.5f, 0), new Vector3(w / 2 + 0.1f, height, 0.3f), new Color(248, 246, 240));
        foreach (float cx in new[] { -w / 2, w / 2 })
            m.Box(new Vector3(cx - 0.2f, 0, 0), new Vector3(cx + 0.2f, height, 0.15f), new Color(248, 246, 240));
        // Cornice, pilasters at both ends and a hip roof out to z 0.3 with 0.5 eaves.
        Roof(m, -w / 2, w / 2, -d, 0.3f, height, 2.2f, 0.5f, new Color(180, 85, 55));
    }

    static void Apartment(M m, M glow, float w, float d, int floors, Random rng, bool night)
    {
        var body = new[]
        {
            new Color(245, 245, 240), new Color(235, 225, 205), new Color(220, 230, 235),
            new Color(245, 235, 220), new Color(215, 210, 200)
        }[rng.Next(5)];
        // A 4.5 shop storey plus 3.0 per floor. One draw makes the spandrels blue-grey or the body
        // colour.
        float height = 4.5f + floors * 3.0f;
        m.Box(new Vector3(-w / 2, 0, -d), new Vector3(w / 2, height, 0), body);
        Shops(m, glow, w, 4.5f, rng, night, new Color(60, 60, 62), 0.4f);

        // Horizontal strip windows with fins and spandrel bands between floors.
        var spandrel = rng.NextDouble() < 0.5 ? new Color(120, 160, 190) : body;
        for (int f = 0; f < floors; f++)
        {
            float y = 4.5f + f * 3.0f;
            bool lit = night && rng.NextDouble() < 0.5;
            (lit ? glow : m).Quad(new Vector3(-w / 2 + 0.5f, y + 0.4f, 0.04f), new Vector3(w / 2 - 0.5f, y + 0.4f, 0.04f),
                new Vector3(w / 2 - 0.5f, y + 2.6f, 0.04f), new Vector3(-w / 2 + 0.5f, y + 2.6f, 0.04f),
                lit ? Lit : Glass, Vector3.UnitZ);
            // Projecting floor slab with a balcony front.
            m.Box(new Vector3(-w / 2, y, 0), new Vector3(w / 2, y + 0.25f, 1.5f), body);
            // Each floor has a strip window, a slab 1.5 deep, a balcony front 0.9 tall at the
            // slab's edge, and fins every 4 from 4 in, rising from the slab to 3 up.
            m.Box(new Vector3(-w / 2, y + 0.25f, 1.4f), new Vector3(w / 2, y + 1.15f, 1.5f), spandrel);
            for (float mx = -w / 2 + 4f; mx < w / 2; mx += 4f)
                m.Box(new Vector3(mx - 0.1f, y + 0.25f, 0), new Vector3(mx + 0.1f, y + 3f, 1.5f), body);
        }
        // Roof slab 1 thick projecting to z 1.5, flush with the balcony fronts.
        m.Box(new Vector3(-w / 2, height, -d), new Vector3(w / 2, height + 1, 1.5f), body);
    }

    static void Ottoman(M m, M glow, float w, float d, int floors, Random rng, bool night)
    {
        var wall = new[]
        {
            new Color(205, 160, 80), new Color(140, 55, 45), new Color(120, 140, 155),
            new Color(110, 140, 100), new Color(235, 225, 200), new Color(215, 120, 85)
        }[rng.Next(6)];
        var cream = new Color(245, 240, 230);
        // The ground floor is the 3.2 plinth, counted in floors·3.2. The upper floors overhang it
        // by 1.0 in z.
        float height = floors * 3.2f, plinth = 3.2f, overhang = 1.0f;

        m.Box(new Vector3(-w / 2, 0, -d), new Vector3(w / 2, plinth, 0), new Color(200, 190, 170));
        Shops(m, glow, w, plinth, rng, night, new Color(70, 50, 40), 0.4f);

        // Upper floors overhang the plinth by 1 m on dark brackets.
        m.Box(new Vector3(-w / 2, plinth, -d), new Vector3(w / 2, height, overhang), wall);
        // Bracket wedge: a thin strip 0.6 below the plinth top against the wall, widening to the
        // full 1.0 overhang at the plinth top, darkened by 0.2.
        m.Block(new[]
        {
            new Vector3(-w / 2, plinth - 0.6f, 0), new Vector3(w / 2, plinth - 0.6f, 0),
            new Vector3(w / 2, plinth - 0.6f, 0.05f), new Vector3(-w / 2, plinth - 0.6f, 0.05f),
            new Vector3(-w / 2, plinth, 0), new Vector3(w / 2, plinth, 0),
            new Vector3(w / 2, plinth, overhang), new Vector3(-w / 2, plinth, overhang)
        }, Color.Lerp(wall, Color.Black, 0.2f));

        // At least two bays, one per 1.6. Windows from the second storey up sit on the overhang
        // face at z = overhang.
        int cols = Math.Max(2, (int)(w / 1.6f));
        float pitch = w / cols;
        for (int f = 1; f < floors; f++)
            for (int c = 0; c < cols; c++)
                Window(m, glow, -w / 2 + (c + 0.5f) * pitch, f * 3.2f + 0.6f, 0.8f, 1.7f, rng, night,
                    cream, overhang);

        // Cream course beads at every floorplate so each storey reads clearly.
        for (int f = 1; f <= floors; f++)
            m.Box(new Vector3(-w / 2, f * 3.2f - 0.08f, overhang), new Vector3(w / 2, f * 3.2f + 0.08f, overhang + 0.06f), cream);
        // Corner pilasters spanning the upper storeys.
        foreach (float cx in new[] { -w / 2, w / 2 })
            m.Box(new Vector3(cx - 0.08f, plinth, overhang), new Vector3(cx + 0.08f, height, overhang + 0.06f), cream);
        // Deep-eaved hip roof over the overhang.
        Roof(m, -w / 2, w / 2, -d, overhang, height, 2.2f, 0.9f, new Color(175, 80, 55));
    }

    /// Courtyard house: grey street wall, red gate, halls and a tree behind.
    static void Hutong(M m, M glow, float w, float d, Random rng, bool night)
    {
        // Street wall 3.2 tall and 0.6 thick along the front; this method takes no floors.
        var wall = Color.Lerp(new Color(135, 135, 132), new Color(155, 152, 145), (float)rng.NextDouble());
        var tile = new Color(85, 88, 92);
        float H = 3.2f;

        m.Box(new Vector3(-w / 2, 0, -0.6f), new Vector3(w / 2, H, 0), wall);
        // Tiled coping along the wall top.
        m.Box(new Vector3(-w / 2 - 0.1f, H, -0.8f), new Vector3(w / 2 + 0.1f, H + 0.3f, 0.2f), tile);
        // Gate house with a red door and lanterns.
        float dx = (float)(rng.NextDouble() - 0.5) * (w - 5);
        var red = new Color(170, 30, 30);
        // The gate sits at a random dx within ±(w − 5)/2: a gate house 3.2 wide and 3.6 tall, a
        // red door 2 wide, a small roof with a 0.4 upturn, and two lanterns at the pillars that go
        // into glow at night.
        m.Box(new Vector3(dx - 1.6f, 0, -0.2f), new Vector3(dx + 1.6f, 3.6f, 0.3f), wall);
        m.Box(new Vector3(dx - 1.0f, 0, 0.3f), new Vector3(dx + 1.0f, 2.6f, 0.35f), red);
        Roof(m, dx - 1.8f, dx + 1.8f, -0.8f, 0.8f, 3.6f, 1.4f, 0.4f, tile, 0.4f);
        foreach (float pillarX in new[] { dx - 1.3f, dx + 1.3f })
            (night ? glow : m).Blob(new Vector3(pillarX, 2.6f, 0.7f), new Vector3(0.25f, 0.32f, 0.25f),
                night ? new Color(255, 90, 60) : new Color(210, 35, 35), 7);

        // Rear hall and side wing around the courtyard.
        m.Box(new Vector3(-w / 2 + 0.5f, 0, -d), new Vector3(w / 2 - 0.5f, 3.4f, -d + 5f), wall);
        // A rear hall 5 deep at the back of the plot, roofed with a 0.3 upturn. The side wing on
        // the left runs from the hall to 1 behind the street wall under a roof with no upturn.
        Roof(m, -w / 2 + 0.3f, w / 2 - 0.3f, -d - 0.2f, -d + 5.2f, 3.4f, 2.2f, 0.6f, tile, 0.3f);
        m.Box(new Vector3(-w / 2 + 0.5f, 0, -d + 5f), new Vector3(-w / 2 + 4.5f, 3.2f, -1f), wall);
        Roof(m, -w / 2 + 0.3f, -w / 2 + 4.7f, -d + 5f, -1f, 3.2f, 1.6f, 0.4f, tile, 0.0f);
        // Tree with a 70% chance at (0.15w, −0.45d) in the courtyard; a second draw makes it a
        // willow or a plane, at size 0.8.
        if (rng.NextDouble() < 0.7)
            Tree(m, new Vector3(w * 0.15f, 0, -d * 0.45f), rng.NextDouble() < 0.5 ? CityTree.Willow : CityTree.Plane, 0.8f, rng, new Color(90, 140, 70));
    }

    /// Two-storey machiya: slatted shop front below, latticed upper floor,
    /// shallow front eaves and a tile roof behind.
    static void Machiya(M m, M gl, float w, float d, int floors, Random rng, bool night)
    {
        // floors is capped at 2, so the house is 3.2 or 6.4 tall, and the pale back box fills the
        // footprint.
        var plaster = Color.Lerp(new Color(80, 55, 40), new Color(110, 80, 55), (float)rng.NextDouble());
        var tile = new Color(75, 80, 88);
        const float G = 3.2f;
        floors = Math.Min(floors, 2);
        float H = floors * G;

        m.Box(new Vector3(-w / 2, 0, -d), new Vector3(w / 2, H, 0), new Color(225, 215, 195));
        m.Box(new Vector3(-w / 2, 0, 0), new Vector3(w / 2, 2.8f, 0.1f), plaster);
        // Shop glazing behind a slatted grille.
        var band = night && rng.NextDouble() < 0.7;
        (band ? gl : m).Quad(new Vector3(-w / 2 + 0.8f, 0.2f, 0.12f), new Vector3(w / 2 - 0.8f, 0.2f, 0.12f),
            new Vector3(w / 2 - 0.8f, 2.4f, 0.12f), new Vector3(-w / 2 + 0.8f, 2.4f, 0.12f),
            band ? Lit : new Color(55, 45, 38), Vector3.UnitZ);
        // Slats every 0.25 across the shop glazing, then a noren 2 wide at the centre and a
        // shallow pent roof from z −0.9 to 1.2 at 2.8.
        for (float sx = -w / 2 + 0.9f; sx < w / 2 - 0.8f; sx += 0.25f)
            m.Box(new Vector3(sx, 0.2f, 0.12f), new Vector3(sx + 0.06f, 2.4f, 0.2f), plaster);
        // Noren curtain across the shop.
        var noren = new[] { new Color(30, 50, 100), new Color(140, 30, 35), new Color(40, 40, 40) }[rng.Next(3)];
        m.Box(new Vector3(-1f, 1.6f, 0.2f), new Vector3(1f, 2.6f, 0.25f), noren);
        Roof(m, -w / 2, w / 2, -0.9f, 1.2f, 2.8f, 0.8f, 0.2f, tile);

        // Upper floor: latticed front and a sill band.
        if (floors > 1)
        {
            // Two storeys only: lattice bars every 0.3 from 3.7 to 5.4, above a sill band from
            // 3.6.
            for (float sx = -w / 2 + 0.6f; sx < w / 2 - 0.5f; sx += 0.3f)
                m.Box(new Vector3(sx, 3.7f, 0.02f), new Vector3(sx + 0.08f, 5.4f, 0.12f), plaster);
            m.Box(new Vector3(-w / 2, G + 0.4f, 0), new Vector3(w / 2, 3.7f, 0.15f), plaster);
        }

        // Main tile roof.
        Roof(m, -w / 2, w / 2, -d, 0.5f, H, 2.2f, 0.6f, tile, 0.15f);
        // Red hanging lantern.
        (night ? gl : m).Blob(new Vector3(w / 2 - 0.8f, G - 0.9f, 0.6f), new Vector3(0.3f, 0.45f, 0.3f),
            night ? new Color(255, 90, 60) : new Color(210, 35, 35), 9);
    }

    /// Open hall: round posts, two tiers of upturned tile eaves, red wood.
    static void Pavilion(M m, M gl, float w, float d, Random rng, bool night)
    {
        // Red posts, a tile colour chosen by one draw, and a back wall set 1 in from the sides and
        // rear and 1 behind the front.
        var wood = new Color(165, 35, 30);
        var tile = rng.NextDouble() < 0.5 ? new Color(70, 75, 80) : new Color(60, 110, 85);
        m.Box(new Vector3(-w / 2 + 1f, 0, -d + 1f), new Vector3(w / 2 - 1f, 4, -1f), new Color(235, 230, 220));
        // Round posts every 2.5 along z = −0.4, in front of the wall at −1.
        for (float x = -w / 2 + 0.6f; x <= w / 2 - 0.5f; x += 2.5f)
            Props.Cylinder(m, new Vector3(x, 0, -0.4f), 0.22f, 4, wood, 6);
        // A screen just in front of the wall at z −0.95, lit at night with a 60% chance.
        var window = night && rng.NextDouble() < 0.6;
        (window ? gl : m).Quad(new Vector3(-w / 2 + 1.5f, 0.3f, -0.95f), new Vector3(w / 2 - 1.5f, 0.3f, -0.95f),
            new Vector3(w / 2 - 1.5f, 3, -0.95f), new Vector3(-w / 2 + 1.5f, 3, -0.95f), window ? Lit : new Color(110, 40, 30),
            Vector3.UnitZ);
        // The lower roof at 4 covers the whole plot with a 0.7 upturn. An upper box, set in 2.5,
        // rises from 5.2 to 7 under a second roof with a 0.8 upturn; the lower roof's 1.4 rise
        // reaches 5.4, covering the gap below 5.2.
        Roof(m, -w / 2, w / 2, -d, 0f, 4, 1.4f, 0.9f, tile, 0.7f);
        m.Box(new Vector3(-w / 2 + 2.5f, 5.2f, -d + 2.5f), new Vector3(w / 2 - 2.5f, 7, -2.5f), wood);
        Roof(m, -w / 2 + 2f, w / 2 - 2f, -d + 2f, -2f, 7, 2.2f, 0.8f, tile, 0.8f);
        foreach (float lx in new[] { -w / 2 + 0.6f, w / 2 - 0.6f })
            (night ? gl : m).Blob(new Vector3(lx, 3.2f, 0.4f), new Vector3(0.35f, 0.45f, 0.35f),
                night ? new Color(255, 90, 60) : new Color(210, 35, 35), 11);
    }

    /// Vermilion palace wall under a gold tile roof, sometimes with a gate tower behind.
    static void PalaceWall(M m, M gl, float w, float d, Random rng, bool night)
    {
        // Wall 10 tall and 2.5 thick on a stone plinth 1.2 tall; d matters only for the gate
        // tower.
        var vermilion = new Color(165, 45, 38);
        var gold = new Color(225, 172, 40);
        m.Box(new Vector3(-w / 2 - 0.05f, 0, -2.5f), new Vector3(w / 2 + 0.05f, 10, 0), vermilion);
        m.Box(new Vector3(-w / 2 - 0.1f, 0, -2.6f), new Vector3(w / 2 + 0.1f, 1.2f, 0.1f), new Color(200, 195, 185));
        Roof(m, -w / 2 - 0.05f, w / 2 + 0.05f, -2.5f, 0f, 10, 1.2f, 0.6f, gold);
        // With a 40% chance a tower goes at a random x within ±(w − 20)/2, 24 wide and 14 deep at
        // the back of the plot. Its lower roof rises 2.5 from 13, reaching 15.5 where the upper
        // tier starts; that tier runs to 17.5 under a second roof.
        if (rng.NextDouble() < 0.4)
        {
            // Two-tier gate tower behind the wall.
            float x = (float)(rng.NextDouble() - 0.5) * (w - 20);
            m.Box(new Vector3(x - 12, 0, -d), new Vector3(x + 12, 13, -d + 14), vermilion);
            Roof(m, x - 12, x + 12, -d, -d + 14, 13, 2.5f, 2, gold, 0.8f);
            m.Box(new Vector3(x - 9, 15.5f, -d + 3), new Vector3(x + 9, 17.5f, -d + 11), vermilion);
            Roof(m, x - 10, x + 10, -d + 2, -d + 12, 17.5f, 3.4f, 1.6f, gold, 0.9f);
        }
    }

    // --------------------------------------------------------- Copenhagen

    static void Copenhagen(M m, M gl, float w, float d, int floors, Random rng, bool night)
    {
        // One draw picks among eight colours. The height is a 3.6 ground storey plus 3.1 per
        // floor, with a 60% chance of shopfronts and otherwise a darkened render panel.
        var body = new[]
        {
            new Color(225, 175, 80), new Color(240, 210, 120), new Color(190, 80, 55),
            new Color(120, 150, 110), new Color(240, 236, 225), new Color(215, 120, 70),
            new Color(150, 165, 185), new Color(200, 155, 120)
        }[rng.Next(8)];
        var white = new Color(248, 246, 240);
        float height = 3.6f + floors * 3.1f;
        m.Box(new Vector3(-w / 2, 0, -d), new Vector3(w / 2, height, 0), body);

        // A fair share are shopfronts; the rest are plain render.
        if (rng.NextDouble() < 0.6)
            Shops(m, gl, w, 3.6f, rng, night, Color.Lerp(body, Color.Black, 0.45f), 0.35f);
        else
            m.Box(new Vector3(-w / 2, 0, 0), new Vector3(w / 2, 3.6f, 0.08f), Color.Lerp(body, Color.Black, 0.12f));

        // At least two bays, one per 2.3, each with a framed window and a transom bar 0.85 up.
        int cols = Math.Max(2, (int)(w / 2.3f));
        float pitch = w / cols;
        for (int f = 0; f < floors; f++)
            for (int c = 0; c < cols; c++)
            {
                float x = -w / 2 + (c + 0.5f) * pitch, y = 3.6f + f * 3.1f + 0.6f;
                Window(m, gl, x, y, 0.95f, 1.75f, rng, night, white);
                // Transom bar across each window.
                m.Box(new Vector3(x - 0.5f, y + 0.85f, 0.08f), new Vector3(x + 0.5f, y + 0.9f, 0.12f), white);
            }

        // Cornice over the ground floor, eaves band, tiled roof with dormers.
        m.Box(new Vector3(-w / 2 - 0.1f, 3.35f, 0), new Vector3(w / 2 + 0.1f, 3.6f, 0.25f), white);
        m.Box(new Vector3(-w / 2 - 0.2f, height - 0.45f, -d), new Vector3(w / 2 + 0.2f, height, 0.45f), white);
        // The roof is green with an 18% chance and red tile otherwise; the block climbs 4 to a
        // ridge 0.6 deep halfway back.
        var tile = rng.NextDouble() < 0.18 ? new Color(95, 160, 135) : new Color(170, 75, 50);
        m.Block(new[]
        {
            new Vector3(-w / 2, height, -d), new Vector3(w / 2, height, -d),
            new Vector3(w / 2, height, 0.3f), new Vector3(-w / 2, height, 0.3f),
            new Vector3(-w / 2, height + 4, -d / 2 - 0.3f), new Vector3(w / 2, height + 4, -d / 2 - 0.3f),
            new Vector3(w / 2, height + 4, -d / 2 + 0.3f), new Vector3(-w / 2, height + 4, -d / 2 + 0.3f)
        }, tile);
        // Dormers over odd bays only (1, 3, 5 …): a white box 1.5 tall, 0.4 above the eaves, with
        // a glass quad on its front at z −0.18.
        for (int c = 1; c < cols; c += 2)
        {
            float x = -w / 2 + (c + 0.5f) * pitch;
            m.Box(new Vector3(x - 0.55f, height + 0.4f, -0.9f), new Vector3(x + 0.55f, height + 1.9f, -0.2f), white);
            m.Quad(new Vector3(x - 0.35f, height + 0.6f, -0.18f), new Vector3(x + 0.35f, height + 0.6f, -0.18f),
                new Vector3(x + 0.35f, height + 1.6f, -0.18f), new Vector3(x - 0.35f, height + 1.6f, -0.18f), Glass,
                Vector3.UnitZ);
        }

        // Brick chimney near one end of the ridge.
        m.Box(new Vector3(w / 2 - 1.6f, height, -d / 2 - 0.5f), new Vector3(w / 2 - 0.8f, height + 5, -d / 2 + 0.5f),
            new Color(175, 85, 60));
    }

    /// A single Nyhavn gabled house on the water's edge.
    static void Nyhavn(M m, M gl, float w, float d, int floors, Random rng, bool night)
    {
        var body = new[]
        {
            new Color(40, 90, 160), new Color(200, 50, 40), new Color(245, 200, 50),
            new Color(235, 130, 40), new Color(80, 150, 90), new Color(240, 236, 225),
            new Color(230, 160, 130), new Color(110, 170, 200)
        }[rng.Next(8)];
        var white = new Color(248, 246, 240);
        // floors is clamped to 3–5, so the house is 9 to 15 tall at 3 per storey; the ground floor
        // is a shopfront.
        floors = Math.Clamp(floors, 3, 5);
        float height = floors * 3.0f;

        m.Box(new Vector3(-w / 2, 0, -d), new Vector3(w / 2, height, 0), body);
        Shops(m, gl, w, 3.0f, rng, night, Color.Lerp(body, Color.Black, 0.4f), 0.5f);

        // At least two bays, one per 2 of width, with windows from the second storey up.
        int cols = Math.Max(2, (int)(w / 2));
        float pitch = w / cols;
        for (int f = 1; f < floors; f++)
            for (int c = 0; c < cols; c++)
                Window(m, gl, -w / 2 + (c + 0.5f) * pitch, f * 3.0f + 0.6f, 0.85f, 1.6f, rng, night, white);

        // The gable rises 0.55w. Its block narrows from the full width at the eaves to 0.4 at the
        // peak, over the front 1.2 of depth, so w = 6 gives a 3.3 gable. The loft window at height
        // + 0.6 and the hoist beam 0.8 below the peak sit on its centre line.
        float ridge = w * 0.55f;
        m.Block(new[]
        {
            new Vector3(-w / 2, height, -1.2f), new Vector3(w / 2, height, -1.2f),
            new Vector3(w / 2, height, 0), new Vector3(-w / 2, height, 0),
            new Vector3(-0.2f, height + ridge, -1.2f), new Vector3(0.2f, height + ridge, -1.2f),
            new Vector3(0.2f, height + ridge, 0), new Vector3(-0.2f, height + ridge, 0)
        }, body);
        Window(m, gl, 0, height + 0.6f, 0.7f, 1.3f, rng, night, white);
        // Hoist beam on the street gable.
        Props.Beam(m, new Vector3(0, height + ridge - 0.8f, 0), new Vector3(0, height + ridge - 0.8f, 0.9f), 0.15f,
            new Color(70, 50, 40));

        // Tiled roof behind the street gable.
        m.Block(new[]
        {
            new Vector3(-w / 2, height, -d), new Vector3(w / 2, height, -d),
            new Vector3(w / 2, height, -1.2f), new Vector3(-w / 2, height, -1.2f),
            new Vector3(-0.2f, height + ridge, -d), new Vector3(0.2f, height + ridge, -d),
            new Vector3(0.2f, height + ridge, -1.2f), new Vector3(-0.2f, height + ridge, -1.2f)
        }, new Color(165, 70, 50));
    }
}

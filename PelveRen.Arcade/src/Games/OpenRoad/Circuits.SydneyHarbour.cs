/*
 * Builds landmark meshes as lazily cached vertex lists. There is a walled temple with gate pillars
 * and a stepped tower, a shell-roofed opera house, a mast tower, a twin-spired cathedral, a beach
 * pavilion, a wharf with a moored ferry, and a larger standalone ferry. Each property fills its
 * backing field through `??=` with `Make`, so its lambda runs only on the first read that finds
 * the field null. Later reads return the same list. The helpers `Shell`, `SydneyDisc`,
 * `SydneyEndWindows` and `SydneyFerry` add geometry directly to whichever builder `m` they are
 * handed. They also use the shared `SydneyGreen`, `SydneyCream` and `ShanghaiGold` colours.
 */
using Microsoft.Xna.Framework;

namespace PelveRen.Arcade.Games.OpenRoad;

public static partial class Circuits
{
    /// <summary>
    /// The gate's front is at z -2 and the buildings extend toward -z. The first hall sits on the
    /// terrace at height 1.6, and the second sits on a podium raised to 4.
    /// </summary>
    private static List<Microsoft.Xna.Framework.Graphics.VertexPositionColorNormal> ShanghaiJingan => _shanghaiJingan ??= Make(m =>
    {
        Color plaster = new(222, 214, 198), wall = new(232, 222, 196), wood = new(130, 62, 38), trim = new(110, 92, 62);
        // gate: plaster terrace, ramp and pillars with gold finials
        m.Box(new Vector3(-28f, 0, -78f), new Vector3(28f, 1.6f, -2f), plaster);
        // The four bottom corners lie at height 0 and the top back edge is at 1.6, but the top
        // front edge is only .05 high. This makes the block a ramp falling from the terrace at z
        // -2 to the ground at z 2.
        m.Block([new Vector3(-8, 0, -2), new Vector3(8, 0, -2), new Vector3(8, 0, 2), new Vector3(-8, 0, 2),
            new Vector3(-8, 1.6f, -2), new Vector3(8, 1.6f, -2), new Vector3(8, .05f, 2), new Vector3(-8, .05f, 2)], plaster);
        // Each pillar stacks a plinth from 1.6 to 3, a plaster shaft from 3 to 14, a gold collar
        // from 14 to 15 and two gold blobs on top.
        foreach (float pillar in new float[] { -11, 11 })
        {
            m.Box(new Vector3(pillar - 1.2f, 1.6f, -5.2f), new Vector3(pillar + 1.2f, 3, -2.8f), plaster);
            Props.Cylinder(m, new Vector3(pillar, 3, -4), .8f, 11, plaster, 10, .7f);
            Props.Cylinder(m, new Vector3(pillar, 14, -4), 1.1f, 1f, ShanghaiGold, 10, 1.4f);
            // The seed comes from the pillar's x, giving 19 and 20 on the left and 41 and 42 on
            // the right, so the two pillars' finials get different seeds.
            m.Blob(new Vector3(pillar, 16.2f, -4), new Vector3(1f, 1.3f, 1.1f), ShanghaiGold, (int)pillar + 30);
            m.Blob(new Vector3(pillar, 17.5f, -3.6f), new Vector3(.6f, .6f, .6f), ShanghaiGold, (int)pillar + 31);
        }
        // One context is shared by reference through both hall calls, so any change the first
        // `TempleHall` makes to it carries into the second.
        var hall = new HallCtx { m = m, wall = wall, wood = wood };
        TempleHall(-18, 18, -9, -21, 1.6f, 8, 8, ref hall);
        // This podium raises the rear courtyard to height 4, matching the base height given to the
        // second hall.
        m.Box(new Vector3(-22, 1.6f, -60), new Vector3(22, 4, -30), plaster);
        TempleHall(-20, 20, -33, -56, 4, 11, 11, ref hall);
        Props.Cylinder(m, new Vector3(0, 1.6f, -26), 1.4f, 1.6f, trim, 8, 1.8f);
        CityParts.Roof(m, -1.6f, 1.6f, -27.6f, -24.4f, 4.2f, 1.4f, .4f, trim, .3f);
        foreach (float xx in new float[] { -1.2f, 1.2f })
            Props.Beam(m, new Vector3(xx, 3.2f, -26), new Vector3(xx, 4.2f, -26), .15f, trim);
        // stepped tower with gold roofs and spire
        Vector3 b = new(21, 1.6f, -68);
        // `cy` is the height of the current storey's base above `b`, and `cs` is its half-width.
        // The first storey is 7 tall and the rest are 4.6, each followed by a .8 band for its
        // roof. `cs` shrinks by 10% per storey: 6, 5.4, 4.86 and so on. After seven storeys `cy`
        // is 7.8 + 6 × 5.4 = 40.2.
        float cy = 0, cs = 6;
        for (int s = 0; s < 7; s++)
        {
            float sh = s == 0 ? 7 : 4.6f;
            m.Box(b + new Vector3(-cs, cy, -cs), b + new Vector3(cs, cy + sh, cs), wall);
            // The door panel covers the middle 70% of the storey's front face. It sits .05 in
            // front of the face so it does not coincide with the wall.
            m.Quad(b + new Vector3(-cs * .35f, cy + 1, cs + .05f), b + new Vector3(cs * .35f, cy + 1, cs + .05f), b + new Vector3(cs * .35f, cy + sh - .8f, cs + .05f), b + new Vector3(-cs * .35f, cy + sh - .8f, cs + .05f), new Color(90, 40, 28), Vector3.UnitZ);
            // `Roof` takes absolute coordinates, so `b`'s x, z and y are added here instead of
            // offsetting by `b`.
            CityParts.Roof(m, b.X - cs, b.X + cs, b.Z - cs, b.Z + cs, b.Y + cy + sh, 1.4f, 2.2f, ShanghaiGold, .8f);
            cy += sh + .8f;
            cs *= .9f;
        }
        // The spire starts .6 above the last storey's top. The seven rings above it are spaced .9
        // apart and shrink in radius from .9 to .48.
        Props.Cylinder(m, b + new Vector3(0, cy + .6f, 0), .3f, 9, ShanghaiGold, 6, -1);
        for (int i = 0; i < 7; i++)
            Props.Cylinder(m, b + new Vector3(0, cy + 1.8f + i * .9f, 0), .9f - i * .07f, .25f, ShanghaiGold, 8, -1);
    });

    // Upswept shell from two corners to a raised crown, with rib bands and an offset back pass.
    private static void Shell(SkyRings.MeshBuilder m, Vector3 left, Vector3 right, Vector3 crown, Vector3 back, Color white, Color rib)
    {
        // `Front` and `Back` are quadratic Béziers, so `crown` is a control point and not a point
        // on the curve. At t = .5 the curve is at .25 × (left + right) + .5 × crown, which is
        // halfway from the base midpoint toward the crown.
        Vector3 Front(float t) => (1 - t) * (1 - t) * left + 2 * t * (1 - t) * crown + t * t * right;
        Vector3 Back(float t) => (1 - t) * (1 - t) * left + 2 * t * (1 - t) * (crown + back) + t * t * right;
        // This vector is horizontal and perpendicular to the base line. It nudges the outer
        // normals and sets the underside normal as its opposite.
        Vector3 face = Vector3.Cross(right - left, Vector3.Up);
        for (int i = 0; i < 10; i++)
        {
            float a = i / 10f, b = (i + 1) / 10f;
            // Each of the ten strips joins the front curve to the back curve, whose control point
            // is moved by `back`, giving the shell thickness. Strips 1, 4 and 7 take the rib
            // colour.
            m.Quad(Front(a), Front(b), Back(b), Back(a), i % 3 == 1 ? rib : white,
                (Front(a) + Front(b)) / 2 - (left + right) / 2 + face * .01f);
            // The dark fan closes the open side of the shell. It meets at a point 5% of the way
            // from the base midpoint toward the crown.
            m.Triangle(Front(a), Front(b), (left + right) / 2 + (crown - (left + right) / 2) * .05f, new Color(90, 80, 72), -face);
        }
    }

    /// <summary>
    /// The podium top is at height 8, and every shell's base corners sit at that height.
    /// </summary>
    private static List<Microsoft.Xna.Framework.Graphics.VertexPositionColorNormal> OperaHouse => _opera ??= Make(m =>
    {
        Color buff = new(200, 175, 150), shell = new(248, 246, 240), rib = new(228, 226, 218);
        // platform and concert-hall podium
        m.Box(new Vector3(-75, -6, -60), new Vector3(75, 8, 30), buff);
        m.Box(new Vector3(-30, 8, 10), new Vector3(30, 9.5f, 30), buff);
        // shells in two rows, growing along each row
        foreach (float zi in new float[] { -32, 2 })
            for (int s = 0; s < 4; s++)
            {
                // s = 0..3 gives spans of 26 to 38 and crowns 49.4 to 117.8 above the podium.
                // Crowns lean toward -x by 14 + 3s.
                float x = 40 - s * 20, rise = 26 + s * 12, halfSpan = 13 + s * 2;
                // Because the crown is a Bézier control point, the largest shell (s = 3, rise 62)
                // actually peaks at 8 + 117.8 / 2 = 66.9.
                Shell(m, new Vector3(x, 8, zi - halfSpan), new Vector3(x, 8, zi + halfSpan),
                    new Vector3(x - 14 - s * 3, 8 + rise * 1.9f, zi), new Vector3(9, -2, 0), shell, rib);
            }
        // two smaller shells
        foreach (int p in new[] { 0, 1 })
            Shell(m, new Vector3(-50 + p * 12, 8, -55), new Vector3(-50 + p * 12, 8, -43),
                new Vector3(-56 + p * 8, 34 + p * 6, -49), new Vector3(5, -2, 0), shell, rib);
    });

    /// <summary>
    /// The mast and struts run from the base top at 22 up to 232, so they reach into the pod that
    /// starts at 228.
    /// </summary>
    private static List<Microsoft.Xna.Framework.Graphics.VertexPositionColorNormal> SydneyTower => _sydneyTower ??= Make(m =>
    {
        Color steel = new(200, 205, 210), gold = new(222, 178, 80);
        Vector3 p0 = new(0, 0, -20);
        m.Box(p0 + new Vector3(-22, 0, -20), p0 + new Vector3(22, 22, 20), new Color(170, 165, 158));
        Props.Cylinder(m, p0 + new Vector3(0, 22, 0), 3.6f, 210, steel, 10);
        for (int i = 0; i < 10; i++)                        // ring of mast struts
        {
            float a = i * MathF.PI * 2 / 10;
            // The ten struts are 36 degrees apart. Each one leans inward from radius 14 at the
            // base top to radius 9 at the pod.
            Props.Beam(m, p0 + new Vector3(MathF.Cos(a) * 14, 22, MathF.Sin(a) * 14),
                p0 + new Vector3(MathF.Cos(a) * 9, 232, MathF.Sin(a) * 9), .3f, steel);
        }
        Props.Cylinder(m, p0 + new Vector3(0, 228, 0), 15, 6, gold, 16, 17);       // observation pod
        Props.Cylinder(m, p0 + new Vector3(0, 234, 0), 17, 16, new Color(70, 85, 100), 16);
        for (int i = 0; i < 3; i++)
            Props.Cylinder(m, p0 + new Vector3(0, 236 + i * 5, 0), 17.2f, 1.2f, gold, 16);  // side decks
        Props.Cylinder(m, p0 + new Vector3(0, 250, 0), 17, 8, gold, 16, 12);       // dome
        Props.Cylinder(m, p0 + new Vector3(0, 258, 0), 3, 42, steel, 8, .4f);      // aerial
    });

    private static List<Microsoft.Xna.Framework.Graphics.VertexPositionColorNormal> StMarys => _stMarys ??= Make(m =>
    {
        Color sandstone = new(212, 175, 120);
        m.Box(new Vector3(-13, 0, -110), new Vector3(13, 24, -12), sandstone);        // nave
        // The roof block's eaves are at x ±14, one unit wider than the nave's ±13, and they rise
        // to a 1-wide ridge at height 36.
        m.Block([new Vector3(-14, 24, -110), new Vector3(14, 24, -110), new Vector3(14, 24, -12), new Vector3(-14, 24, -12),
            new Vector3(-.5f, 36, -110), new Vector3(.5f, 36, -110), new Vector3(.5f, 36, -12), new Vector3(-.5f, 36, -12)], new Color(95, 90, 88));  // gabled roof
        m.Box(new Vector3(-12, 0, -12), new Vector3(12, 30, 0), sandstone);           // crossing tower
        // The crossing tower's front face is at z 0, so the door and rose window are placed at z
        // .05, just in front of it.
        CityParts.ArchOpening(m, -3, 3, 0, 6, .05f, new Color(70, 60, 55), true);
        for (int s = 0; s < 16; s++)                         // stained-glass rose
        {
            float a0 = s * MathF.PI * 2 / 16, a1 = (s + 1) * MathF.PI * 2 / 16;
            // There are 16 wedges of radius 4.5 around the centre at height 19, alternating blue
            // on even indices and red on odd ones.
            m.Triangle(new Vector3(0, 19, .05f), new Vector3(MathF.Cos(a0) * 4.5f, 19 + MathF.Sin(a0) * 4.5f, .05f),
                new Vector3(MathF.Cos(a1) * 4.5f, 19 + MathF.Sin(a1) * 4.5f, .05f), s % 2 == 0 ? new Color(60, 70, 120) : new Color(140, 40, 50), Vector3.UnitZ);
        }
        foreach (float xx in new float[] { -15, 15 })          // twin front towers with spires
        {
            m.Box(new Vector3(xx - 4.5f, 0, -12), new Vector3(xx + 4.5f, 46, -2), sandstone);
            m.Cone(new Vector3(xx, 46, -7), 5.2f, 30, 8, sandstone, MathF.PI / 8);
            // The twin towers' front faces are at z -2, so the belfry openings at -1.95 sit .05 in
            // front of them.
            CityParts.ArchOpening(m, xx - 1.4f, xx + 1.4f, 30, 38, -1.95f, new Color(70, 60, 55), true);
        }
    });

    private static List<Microsoft.Xna.Framework.Graphics.VertexPositionColorNormal> BondiPavilion => _bondi ??= Make(m =>
    {
        Color render = new(244, 240, 228);
        m.Box(new Vector3(-45, 0, -20), new Vector3(45, 9, 0), render);                 // arcade
        // With a step of 4.2, centres run from -42 to 42, giving 21 arches 2.8 wide. The last arch
        // spans 40.6 to 43.4 and stays inside the 45 half-width.
        for (float x = -42; x < 43; x += 4.2f)
            CityParts.ArchOpening(m, x - 1.4f, x + 1.4f, 0, 4.5f, .05f, new Color(110, 90, 70), false);
        CityParts.Roof(m, -45, 45, -20, 0, 9, 3, .8f, new Color(185, 85, 55), 0);
        foreach (float t in new[] { -45f, 45f })            // wing pavilions
        {
            m.Box(new Vector3(t - 6, 0, -22), new Vector3(t + 6, 12, 2), render);
            CityParts.Roof(m, t - 6, t + 6, -22, 2, 12, 3.5f, .6f, new Color(185, 85, 55), 0);
        }
    });

    /// <summary>
    /// Draws a flat ellipse in the xy plane at `c`, facing +z. It is a fan of `sides` wedges with
    /// radii `rx` and `ry`, and a count of zero draws nothing.
    /// </summary>
    private static void SydneyDisc(SkyRings.MeshBuilder m, Vector3 c, float rx, float ry, Color color, int sides = 14)
    {
        for (int i = 0; i < sides; i++)
        {
            float a0 = i * MathF.PI * 2 / sides, a1 = (i + 1) * MathF.PI * 2 / sides;
            m.Triangle(c, c + new Vector3(MathF.Cos(a0) * rx, MathF.Sin(a0) * ry, 0),
                c + new Vector3(MathF.Cos(a1) * rx, MathF.Sin(a1) * ry, 0), color, Vector3.UnitZ);
        }
    }

    private static void SydneyEndWindows(SkyRings.MeshBuilder m, float x, float z0, float z1, float y0, float y1, float pitchZ, float pitchY, float w, float h, Color color)
    {
        // The windows face away from x = 0 and sit .05 out along that normal. At x = 0 the sign is
        // zero, which gives a zero normal and no offset.
        Vector3 n = new(MathF.Sign(x), 0, 0);
        // A row is added only while its top fits under `y1`. Within a row, each window is centred
        // in its `pitchZ` cell. For example, with z0 0, z1 10, pitch 2 and width 1, windows start
        // at .5, 2.5, 4.5, 6.5 and 8.5.
        for (float yy = y0; yy + h <= y1; yy += pitchY)
            for (float z = z0 + (pitchZ - w) / 2; z + w <= z1; z += pitchZ)
                m.Quad(new Vector3(x + n.X * .05f, yy, z), new Vector3(x + n.X * .05f, yy, z + w),
                    new Vector3(x + n.X * .05f, yy + h, z + w), new Vector3(x + n.X * .05f, yy + h, z), color, n);
    }

    /// <summary>
    /// Length runs along x and beam along z. The hull's deck is at 1.8: the cream band below it
    /// starts at 1.3 and the yellow cabin above it rises to 4.6.
    /// </summary>
    private static void SydneyFerry(SkyRings.MeshBuilder m, Vector3 c, float length, float beam)
    {
        // The hull is double-ended: every part is mirrored in x about `c`, and only the mast and
        // flag are off centre.
        float halfLength = length / 2, halfBeam = beam / 2;
        Color yellow = new(240, 196, 64), glass = new(45, 60, 70);
        // The hull widens from a keel at -2, which is 80% of the length and 40% of the beam, to
        // the full-beam deck at 1.8.
        m.Block([c + new Vector3(-halfLength * .8f, -2, -halfBeam * .4f), c + new Vector3(halfLength * .8f, -2, -halfBeam * .4f),
            c + new Vector3(halfLength * .8f, -2, halfBeam * .4f), c + new Vector3(-halfLength * .8f, -2, halfBeam * .4f),
            c + new Vector3(-halfLength * .82f, 1.8f, -halfBeam), c + new Vector3(halfLength * .82f, 1.8f, -halfBeam),
            c + new Vector3(halfLength * .82f, 1.8f, halfBeam), c + new Vector3(-halfLength * .82f, 1.8f, halfBeam)], SydneyGreen);
        // Each end block tapers the keel to a narrow forefoot at y -1. It also narrows the deck to
        // 35% of the beam at the full length.
        foreach (int end in new[] { -1, 1 })
            m.Block([c + new Vector3(end * halfLength * .8f, -2, -halfBeam * .4f), c + new Vector3(end * halfLength * .95f, -1, -.3f),
                c + new Vector3(end * halfLength * .95f, -1, .3f), c + new Vector3(end * halfLength * .8f, -2, halfBeam * .4f),
                c + new Vector3(end * halfLength * .82f, 1.8f, -halfBeam), c + new Vector3(end * halfLength, 1.8f, -halfBeam * .35f),
                c + new Vector3(end * halfLength, 1.8f, halfBeam * .35f), c + new Vector3(end * halfLength * .82f, 1.8f, halfBeam)], SydneyGreen);
        // The band sticks out .05 beyond the beam so it shows over the hull sides.
        m.Box(c + new Vector3(-halfLength * .82f, 1.3f, -halfBeam - .05f), c + new Vector3(halfLength * .82f, 1.8f, halfBeam + .05f), new Color(235, 235, 228));
        m.Box(c + new Vector3(-halfLength * .74f, 1.8f, -halfBeam * .92f), c + new Vector3(halfLength * .74f, 4.6f, halfBeam * .92f), yellow);
        // Windows are 1.6 wide on a 2.2 pitch and start at -.7 × halfLength. For length 26 they
        // start at x -9.1 and stop before 7.7, which gives eight per side.
        foreach (int side in new[] { -1, 1 })
            for (float x = -halfLength * .7f; x < halfLength * .7f - 1.4f; x += 2.2f)
                m.Quad(c + new Vector3(x, 2.7f, side * halfBeam * .93f), c + new Vector3(x + 1.6f, 2.7f, side * halfBeam * .93f),
                    c + new Vector3(x + 1.6f, 4, side * halfBeam * .93f), c + new Vector3(x, 4, side * halfBeam * .93f), glass, new Vector3(0, 0, side));
        m.Box(c + new Vector3(-halfLength * .76f, 4.6f, -halfBeam * .95f), c + new Vector3(halfLength * .76f, 5, halfBeam * .95f), SydneyGreen);
        m.Box(c + new Vector3(-halfLength * .55f, 5, -halfBeam * .82f), c + new Vector3(halfLength * .55f, 7.4f, halfBeam * .82f), SydneyCream);
        foreach (int side in new[] { -1, 1 })
        {
            for (float x = -halfLength * .5f; x < halfLength * .5f - 1.2f; x += 2)
                m.Quad(c + new Vector3(x, 5.8f, side * halfBeam * .83f), c + new Vector3(x + 1.4f, 5.8f, side * halfBeam * .83f),
                    c + new Vector3(x + 1.4f, 6.9f, side * halfBeam * .83f), c + new Vector3(x, 6.9f, side * halfBeam * .83f), glass, new Vector3(0, 0, side));
        }
        m.Box(c + new Vector3(-halfLength * .58f, 7.4f, -halfBeam * .86f), c + new Vector3(halfLength * .58f, 7.7f, halfBeam * .86f), SydneyGreen);
        // A wheelhouse stands at each end of the upper deck. Its glass sits on the outer face,
        // reaching .05 past the 2 half-width, and its roof overhangs by .2.
        foreach (int end in new[] { -1, 1 })
        {
            Vector3 sole = c + new Vector3(end * halfLength * .45f, 7.7f, 0);
            m.Box(sole - new Vector3(2, 0, halfBeam * .45f), sole + new Vector3(2, 2.2f, halfBeam * .45f), SydneyCream);
            m.Box(sole + new Vector3(end > 0 ? 1.9f : -2.05f, .9f, -halfBeam * .4f), sole + new Vector3(end > 0 ? 2.05f : -1.9f, 1.8f, halfBeam * .4f), glass);
            m.Box(sole - new Vector3(2.2f, -2.2f, halfBeam * .5f), sole + new Vector3(2.2f, 2.5f, halfBeam * .5f), SydneyGreen);
        }
        // The funnel rises from the upper deck at 7.7 to 10.9 and is capped by a green band up to
        // 11.7.
        Props.Cylinder(m, c + new Vector3(0, 7.7f, 0), halfBeam * .22f, 3.2f, SydneyCream, 10);
        Props.Cylinder(m, c + new Vector3(0, 10.9f, 0), halfBeam * .23f, .8f, SydneyGreen, 10);
        Props.Beam(m, c + new Vector3(halfLength * .2f, 7.7f, 0), c + new Vector3(halfLength * .2f, 13, 0), .15f, Color.White);
        CityParts.Flag(m, c + new Vector3(halfLength * .2f, 13, 0), new Vector3(-1.8f, 0, 0), new Vector3(0, -.9f, 0), FlagKind.Australia, true);
    }

    /// <summary>
    /// The deck runs from z -45 to 29, its top is at 2.2, and its edges are at x ±8.
    /// </summary>
    private static List<Microsoft.Xna.Framework.Graphics.VertexPositionColorNormal> SydneyWharf => _sydneyWharf ??= Make(m =>
    {
        Color concrete = new(150, 135, 115);
        m.Box(new Vector3(-8, -6, -45), new Vector3(8, 2.2f, 29), concrete);
        // Piles are placed every 6 from z -44 to 22, with one at each edge, giving 24 in all. They
        // rise 8.4 from -6 to 2.4, just above the deck top.
        for (float z = -44; z < 28; z += 6)
            foreach (float x in new[] { -7.6f, 7.6f })
                Props.Cylinder(m, new Vector3(x, -6, z), .35f, 8.4f, new Color(80, 70, 60), 6);
        // The shelter posts are placed every 8 from z -40 to 8, giving seven pairs that hold the
        // roof eaves at 6.4.
        for (float z = -40; z <= 12; z += 8)
            foreach (float x in new[] { -5f, 5f })
                Props.Beam(m, new Vector3(x, 2.2f, z), new Vector3(x, 6.4f, z), .25f, SydneyCream);
        // The gabled roof's ridge is 2 wide at height 8.2, and its z range -42 to 14 covers every
        // post row.
        m.Block([
            new Vector3(-7, 6.4f, -42), new Vector3(7, 6.4f, -42), new Vector3(7, 6.4f, 14), new Vector3(-7, 6.4f, 14),
            new Vector3(-1, 8.2f, -42), new Vector3(1, 8.2f, -42), new Vector3(1, 8.2f, 14), new Vector3(-1, 8.2f, 14)
        ], SydneyGreen);
        // The sign board's back is flush with the roof end at z 14, and the lettering is placed on
        // its front face at 14.3.
        m.Box(new Vector3(-4, 6.6f, 14), new Vector3(4, 8.2f, 14.3f), SydneyCream);
        DubaiText(m, "WHARF", new Vector3(0, 7.4f, 14.3f), .2f, SydneyGreen);
        foreach (float z in new[] { -30f, -6f })
            m.Box(new Vector3(-3, 2.2f, z - 1.5f), new Vector3(3, 2.8f, z + 1.5f), new Color(200, 190, 175));
        // The ferry lies along x beside the wharf and is centred at z -12.
        SydneyFerry(m, new Vector3(17, 0, -12), 26, 7.5f);
    });

    private static List<Microsoft.Xna.Framework.Graphics.VertexPositionColorNormal> SydneyManly => _sydneyManly ??= Make(m =>
    {
        // At length 70, the cabin windows run from x -24.5 and stop before 23.1, which gives 22
        // per side.
        SydneyFerry(m, Vector3.Zero, 70, 12.5f);
    });
}

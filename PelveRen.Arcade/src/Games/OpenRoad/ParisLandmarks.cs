/*
 * Builds low-poly Paris scenery by adding boxes, quads, blocks, blobs, cylinders and beams to a
 * MeshBuilder. There are two kinds of entry point. The void methods add geometry to a builder the
 * caller supplies, at a given position, and take any variation from a System.Random the caller
 * owns. The list-valued properties build a fixed model once through Make and cache the vertex
 * list. Methods that take a second glow builder send lit windows and lamps into it at night, so
 * the caller can draw them apart. Y is up, and most fronts face +Z.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using PelveRen.Arcade.Games.SkyRings;

namespace PelveRen.Arcade.Games.OpenRoad;

public static class ParisLandmarks
{
    /// <summary>
    /// Palette for Block. Stone is only the tint-0 end of the facade colour, because Block blends
    /// it toward a warmer stone by stoneTint.
    /// </summary>
    private static readonly Color Stone = new Color(232, 222, 196);
    private static readonly Color StoneShade = new Color(210, 198, 170);
    private static readonly Color Zinc = new Color(118, 128, 142);
    private static readonly Color Iron = new Color(32, 34, 38);
    /// <summary>
    /// Shopfront colours. Block picks one per building, and that is its first rng draw.
    /// </summary>
    private static readonly Color[] ShopColors =
    {
        new Color(40, 70, 60), new Color(120, 30, 35), new Color(30, 45, 80), new Color(60, 45, 35), new Color(150, 110, 40),
    };

    /// <summary>
    /// A Haussmann apartment block: stone facade, a shopfront ground floor with an optional awning,
    /// window ledges, iron-railed balconies on the second and top floors, and a zinc mansard roof
    /// with dormers and chimneys. At night random windows glow warm.
    /// </summary>
    public static void Block(MeshBuilder m, MeshBuilder glow, float w, float d, int floors, System.Random rng, bool night, float stoneTint = 0f)
    {
        // stoneTint 0 keeps Stone and 1 gives the warmer colour. Values in between blend linearly.
        Color stone = Color.Lerp(Stone, new Color(205, 185, 160), stoneTint);
        // Top of the facade: 4.2 for the ground floor and string course, then 3.1 per upper floor.
        // For example, floors = 5 gives 19.7. The floor loop and the roof both rely on this same
        // spacing.
        float eaves = 4.2f + floors * 3.1f;
        // Main body
        m.Box(new Vector3(-w / 2, 0, -d), new Vector3(w / 2, eaves, 0), stone);
        // Ground floor: a shopfront with windows, sometimes under an awning
        Color shop = ShopColors[rng.Next(ShopColors.Length)];
        // The shopfront slab stands 0.12 in front of the facade plane at z = 0, so the panes at
        // 0.13 sit just in front of it.
        m.Box(new Vector3(-w / 2, 0, 0), new Vector3(w / 2, 3.8f, 0.12f), shop);
        // Panes are 2.4 wide, one every 3.2, stopping 2 short of the right edge. For w = 12 this
        // gives x = -5.2, -2.0 and 1.2, three panes, because 4.4 fails the test.
        for (float x = -w / 2 + 0.8f; x < w / 2 - 2f; x += 3.2f)
        {
            // Because && short-circuits, this draw happens only at night. So with the same seed,
            // the awning and every later choice can differ between day and night builds. Lit shop
            // panes stay in m and only change colour.
            m.Quad(new Vector3(x, 0.4f, 0.13f), new Vector3(x + 2.4f, 0.4f, 0.13f), new Vector3(x + 2.4f, 3.2f, 0.13f), new Vector3(x, 3.2f, 0.13f),
                night && rng.NextDouble() < 0.7 ? new Color(255, 210, 140) : new Color(60, 75, 90), Vector3.UnitZ);
        }
        // 60% chance of an awning. The first four corners form its underside and the last four its
        // top. It slopes from 3.6-3.75 at the wall down to 2.9-3.05 at 2.2 out, inset 0.5 at each
        // end.
        if (rng.NextDouble() < 0.6)
        {
            Color aw = new[] { new Color(170, 30, 40), new Color(30, 80, 60), new Color(200, 160, 40), new Color(30, 50, 110) }[rng.Next(4)];
            m.Block(new[]
            {
                new Vector3(-w / 2 + 0.5f, 3.6f, 0.1f), new Vector3(w / 2 - 0.5f, 3.6f, 0.1f), new Vector3(w / 2 - 0.5f, 2.9f, 2.2f), new Vector3(-w / 2 + 0.5f, 2.9f, 2.2f),
                new Vector3(-w / 2 + 0.5f, 3.75f, 0.1f), new Vector3(w / 2 - 0.5f, 3.75f, 0.1f), new Vector3(w / 2 - 0.5f, 3.05f, 2.2f), new Vector3(-w / 2 + 0.5f, 3.05f, 2.2f),
            }, aw);
        }
        // String course above the ground floor
        m.Box(new Vector3(-w / 2 - 0.1f, 3.8f, 0), new Vector3(w / 2 + 0.1f, 4.2f, 0.35f), StoneShade);
        // Upper floors: windows, with iron balconies on the second and top floors
        int cols = System.Math.Max(2, (int)(w / 2.6f));
        // cols is at least 2, so narrow blocks still get two window columns, each w / cols wide.
        // For example, w = 12 gives 4 columns 3 wide, centred at -4.5, -1.5, 1.5 and 4.5.
        float colW = w / cols;
        for (int f = 0; f < floors; f++)
        {
            // Each floor starts 3.1 above the one below, counting from the 4.2 string course. This
            // matches the spacing used for eaves.
            float y = 4.2f + f * 3.1f;
            for (int c = 0; c < cols; c++)
            {
                float x = -w / 2 + (c + 0.5f) * colW;
                // At night 45% of upper windows light. A lit pane goes into glow instead of m,
                // while its ledge always stays in m.
                bool lit = night && rng.NextDouble() < 0.45;
                (lit ? glow : m).Quad(new Vector3(x - 0.55f, y + 0.5f, 0.03f), new Vector3(x + 0.55f, y + 0.5f, 0.03f), new Vector3(x + 0.55f, y + 2.5f, 0.03f), new Vector3(x - 0.55f, y + 2.5f, 0.03f),
                    lit ? new Color(255, 215, 150) : new Color(70, 85, 100), Vector3.UnitZ);
                m.Box(new Vector3(x - 0.7f, y + 2.5f, 0), new Vector3(x + 0.7f, y + 2.75f, 0.14f), StoneShade); // window ledge
            }
            // Balconies go on the second floor (f == 1) and the top floor. With floors = 1 only
            // the top-floor test holds. With floors = 2 both tests name the same floor, so it is
            // built once.
            if (f == 1 || f == floors - 1)
            {
                // continuous balcony + iron railing
                m.Box(new Vector3(-w / 2 + 0.2f, y + 0.4f, 0), new Vector3(w / 2 - 0.2f, y + 0.55f, 0.75f), StoneShade);
                m.Box(new Vector3(-w / 2 + 0.2f, y + 1.45f, 0.7f), new Vector3(w / 2 - 0.2f, y + 1.55f, 0.78f), Iron);                     // top rail
                m.Box(new Vector3(-w / 2 + 0.2f, y + 0.6f, 0.72f), new Vector3(w / 2 - 0.2f, y + 0.68f, 0.76f), Iron);                      // bottom rail
                // Balusters 0.05 thick, one every 0.9, between the bottom and top rails.
                for (float x = -w / 2 + 0.4f; x < w / 2 - 0.2f; x += 0.9f) // iron fence
                {
                    m.Box(new Vector3(x, y + 0.55f, 0.72f), new Vector3(x + 0.05f, y + 1.45f, 0.76f), Iron);
                }
            }
        }
        // Mansard roof: two slopes with a flat zinc crown and dormer windows
        m.Box(new Vector3(-w / 2 - 0.2f, eaves - 0.2f, -d - 0.2f), new Vector3(w / 2 + 0.2f, eaves + 0.35f, 0.45f), StoneShade);
        // The lower four corners of the mansard cover the whole footprint just above the cornice.
        // The upper four are 3.4 higher and pulled in: 0.3 at the sides, 1.6 from the back, and to
        // 1.4 behind the facade. This gives steep slopes under a flat crown.
        float roof = 3.4f;
        m.Block(new[]
        {
            new Vector3(-w / 2, eaves + 0.35f, -d), new Vector3(w / 2, eaves + 0.35f, -d), new Vector3(w / 2, eaves + 0.35f, 0.2f), new Vector3(-w / 2, eaves + 0.35f, 0.2f),
            new Vector3(-w / 2 + 0.3f, eaves + roof, -d + 1.6f), new Vector3(w / 2 - 0.3f, eaves + roof, -d + 1.6f), new Vector3(w / 2 - 0.3f, eaves + roof, -1.4f), new Vector3(-w / 2 + 0.3f, eaves + roof, -1.4f),
        }, Zinc);
        // Dormers go on every second column, starting with the first. With 4 columns, columns 0
        // and 2 get one. Each juts from -0.9 to 0.1 in z, with a pane just in front of it.
        for (int c = 0; c < cols; c += 2)
        {
            float x = -w / 2 + (c + 0.5f) * colW;
            m.Box(new Vector3(x - 0.6f, eaves + 0.6f, -0.9f), new Vector3(x + 0.6f, eaves + 2.4f, 0.1f), Color.Lerp(Zinc, Color.White, 0.25f));
            m.Quad(new Vector3(x - 0.4f, eaves + 0.9f, 0.12f), new Vector3(x + 0.4f, eaves + 0.9f, 0.12f), new Vector3(x + 0.4f, eaves + 2.1f, 0.12f), new Vector3(x - 0.4f, eaves + 2.1f, 0.12f), new Color(70, 85, 100), Vector3.UnitZ);
        }
        // Chimney stacks with chimney pots
        foreach (float x in new[] { -w / 2 + 1.2f, w / 2 - 1.2f })
        {
            // One stack near each side wall, centred halfway back at z = -d/2. Each rises 1.2
            // above the roof crown and is topped by three pots 0.35 apart.
            m.Box(new Vector3(x - 0.6f, eaves + 1.0f, -d / 2 - 0.5f), new Vector3(x + 0.6f, eaves + roof + 1.2f, -d / 2 + 0.5f), new Color(190, 120, 90));
            for (int i = 0; i < 3; i++) Props.Cylinder(m, new Vector3(x - 0.35f + i * 0.35f, eaves + roof + 1.2f, -d / 2), 0.12f, 0.5f, new Color(200, 100, 60), 5);
        }
    }

    /// <summary>
    /// Each cached model below follows the same pattern. On first read the property builds its
    /// vertices through Make and stores them in the backing field. Every later read returns that
    /// same list, so a caller that changes it changes it for every other caller too.
    /// </summary>
    private static List<VertexPositionColorNormal> _arch;
    public static List<VertexPositionColorNormal> Arch => _arch ??= Make(m =>
    {
        var stone = new Color(225, 215, 190);
        // Two piers, one from 7.3 to 22.5 on each side of the centre, 29 high and 22 deep. The
        // 14.6 gap between them is the opening.
        foreach (float side in new[] { -1f, 1f }) m.Box(new Vector3(side > 0 ? 7.3f : -22.5f, 0, -11), new Vector3(side > 0 ? 22.5f : -7.3f, 29, 11), stone);
        // The attic sits on the piers. Above it comes a darker cornice that overhangs 0.6 on every
        // side, then the top block up to 50.
        m.Box(new Vector3(-22.5f, 29, -11), new Vector3(22.5f, 45, 11), stone);
        m.Box(new Vector3(-23.1f, 45, -11.6f), new Vector3(23.1f, 46.5f, 11.6f), Color.Lerp(stone, Color.Black, 0.1f));
        m.Box(new Vector3(-22.5f, 46.5f, -11), new Vector3(22.5f, 50, 11), stone);
        // Intrados: the curved soffit, faceted
        const int seg = 10;
        // Semicircular vault of radius 7.3 centred at height 21.7, so its crown lands at 29, the
        // underside of the attic. Angle 0 starts at x = -7.3 and PI ends at x = 7.3, in ten
        // facets.
        for (int s = 0; s < seg; s++)
        {
            float a0 = s * MathF.PI / seg, a1 = (s + 1) * MathF.PI / seg;
            float x0 = -MathF.Cos(a0) * 7.3f, x1 = -MathF.Cos(a1) * 7.3f;
            float y0 = 21.7f + MathF.Sin(a0) * 7.3f, y1 = 21.7f + MathF.Sin(a1) * 7.3f;
            // Soffit quad for this facet, facing down and darker than the stone.
            m.Quad(new Vector3(x0, y0, -11), new Vector3(x1, y1, -11), new Vector3(x1, y1, 11), new Vector3(x0, y0, 11), Color.Lerp(stone, Color.Black, 0.15f), new Vector3(0, -1, 0));
            // Fills this facet solid up to height 29, closing the gap between the curve and the
            // attic.
            m.Block(new[] { new Vector3(x0, y0, -11), new Vector3(x1, y1, -11), new Vector3(x1, y1, 11), new Vector3(x0, y0, 11), new Vector3(x0, 29, -11), new Vector3(x1, 29, -11), new Vector3(x1, 29, 11), new Vector3(x0, 29, 11) }, stone);
        }
        // Relief panels on both faces of the piers
        foreach (float side in new[] { -1f, 1f })
        {
            // Panels run from 10 to 19 out on each side, set 0.05 in front of each face at z =
            // ±11. Their normals point away from the arch along z.
            foreach (float z in new[] { -11.05f, 11.05f })
                m.Quad(new Vector3(side * 10f, 6, z), new Vector3(side * 19, 6, z), new Vector3(side * 19, 18, z), new Vector3(side * 10f, 18, z), Color.Lerp(stone, Color.Black, 0.2f), new Vector3(0, 0, MathF.Sign(z)));
        }
        // Frieze blocks 1.4 wide, one every 3 from -20.5, fourteen in all (the last starts at
        // 18.5). They sit on both faces at height 41 to 42.6.
        for (float x = -20.5f; x < 21.5f; x += 3f)
        {
            foreach (float z in new[] { -11.08f, 11.08f })
                m.Box(new Vector3(x, 41, z - 0.15f), new Vector3(x + 1.4f, 42.6f, z + 0.15f), Color.Lerp(stone, Color.Black, 0.12f));
        }
        // Tricolour hanging in the middle of the arch
        m.Quad(new Vector3(-1.5f, 10f, 0), new Vector3(-0.5f, 10f, 0), new Vector3(-0.5f, 21, 0), new Vector3(-1.5f, 21, 0), new Color(0, 60, 150), Vector3.UnitZ);
        m.Quad(new Vector3(-0.5f, 10f, 0), new Vector3(0.5f, 10f, 0), new Vector3(0.5f, 21, 0), new Vector3(-0.5f, 21, 0), new Color(245, 245, 245), Vector3.UnitZ);
        m.Quad(new Vector3(0.5f, 10f, 0), new Vector3(1.5f, 10f, 0), new Vector3(1.5f, 21, 0), new Vector3(0.5f, 21, 0), new Color(220, 30, 45), Vector3.UnitZ);
    });

    /// <summary>
    /// Centreline of a tower leg at height fraction t, where t = 0 is the ground and t = 1 is
    /// height 300. The distance out shrinks as 62(1 - t)^2.1 + 2.5, so t = 0 is 64.5 out and t = 1
    /// only 2.5. sx and sz pick the corner, and 0 for both gives the axis.
    /// </summary>
    static Vector3 TowerLeg(float t, float sx, float sz)
    {
        float y = t * 300;
        float r = 62f * MathF.Pow(1 - t, 2.1f) + 2.5f;
        return new Vector3(sx * r, y, sz * r);
    }

    private static List<VertexPositionColorNormal> _tower;
    public static List<VertexPositionColorNormal> Tower => _tower ??= Make(m =>
    {
        var iron = new Color(125, 95, 70);
        // Four curved corner legs with cross bracing, thinning as they rise
        foreach (var (sx, sz) in new[] { (-1f, -1f), (1f, -1f), (1f, 1f), (-1f, 1f) })
        {
            const int Seg = 14;
            for (int s = 0; s < Seg; s++)
            {
                // Legs stop at t = 0.92 (height 276), split into 14 segments. Beam thickness falls
                // from 7 at the foot to about 1.5 at the top.
                float t0 = s / (float)Seg * 0.92f, t1 = (s + 1) / (float)Seg * 0.92f;
                float r = 6f * (1 - t0) + 1f;
                Props.Beam(m, TowerLeg(t0, sx, sz), TowerLeg(t1, sx, sz), r, iron);
                // (-sz, sx) is the next corner round the square; for example (-1, -1) gives (1,
                // -1). So d0 to d1 is a diagonal from this leg to its neighbour one segment
                // higher. Only even segments with t1 above 0.2, that is above the first platform,
                // get one.
                Vector3 d0 = TowerLeg(t0, sx, sz), d1 = TowerLeg(t1, -sz, sx);
                if (s % 2 == 0 && t1 > 0.2f) Props.Beam(m, d0, d1, 0.8f, iron);
            }
        }
        // Arches between the legs below the first platform
        foreach (var (ax, az, bx, bz) in new[] { (-1f, -1f, 1f, -1f), (1f, -1f, 1f, 1f), (1f, 1f, -1f, 1f), (-1f, 1f, -1f, -1f) })
        {
            // Each arch spans two adjacent legs at t = 0.19, about 42.3 out at height 57. The
            // cosine term eases the position from one leg to the other. The sine term drops the
            // middle 18 lower, to about 39.
            for (int s = 0; s < 8; s++)
            {
                float a0 = s * MathF.PI / 8, a1 = (s + 1) * MathF.PI / 8;
                Vector3 p0 = Vector3.Lerp(TowerLeg(0.19f, ax, az), TowerLeg(0.19f, bx, bz), (1 - MathF.Cos(a0)) / 2) - new Vector3(0, MathF.Sin(a0) * 18, 0);
                Vector3 p1 = Vector3.Lerp(TowerLeg(0.19f, ax, az), TowerLeg(0.19f, bx, bz), (1 - MathF.Cos(a1)) / 2) - new Vector3(0, MathF.Sin(a1) * 18, 0);
                Props.Beam(m, p0, p1, 1.2f, iron);
            }
        }
        // Three square platform slabs at heights 57, 115.5 and 270. Each reaches 3 beyond the leg
        // centreline at its height: about 45.3 at t = 0.19 and about 6 at t = 0.9.
        foreach (float t in new[] { 0.19f, 0.385f, 0.9f })
        {
            float w = TowerLeg(t, 1, 1).X + 3;
            m.Box(new Vector3(-w, t * 300 - 2, -w), new Vector3(w, t * 300 + 1.5f, w), iron);
        }
        // TowerLeg(0.92, 0, 0) is the point (0, 276, 0) on the axis where the legs end. The mast
        // runs from there to 312.
        Props.Beam(m, TowerLeg(0.92f, 0, 0), new Vector3(0, 312, 0), 1.6f, iron); // antenna mast
    });

    private static List<VertexPositionColorNormal> _basilica;
    public static List<VertexPositionColorNormal> Basilica => _basilica ??= Make(m =>
    {
        var white = new Color(242, 240, 232);
        var shade = new Color(222, 218, 205);
        // Nave, transept and porch
        m.Box(new Vector3(-30, 0, -60), new Vector3(30, 22, 0), white);
        m.Box(new Vector3(-42, 0, -45), new Vector3(42, 18, -20), white);
        m.Box(new Vector3(-16, 0, 0), new Vector3(16, 16, 8), white);
        // Three dark door panels 6 wide, at x = -9, 0 and 9, just in front of the porch face.
        for (int i = -1; i <= 1; i++) m.Quad(new Vector3(i * 9 - 3, 0, 8.05f), new Vector3(i * 9 + 3, 0, 8.05f), new Vector3(i * 9 + 3, 9, 8.05f), new Vector3(i * 9 - 3, 9, 8.05f), new Color(90, 85, 80), Vector3.UnitZ);
        // Base of the drum on the nave roof. The dome, lantern and cross are all placed as offsets
        // from here.
        var apex = new Vector3(0, 22, -32);
        // The pilasters stand at radius 15.2, just outside the drum's radius of 15. The main dome
        // starts at apex + 16, the drum top.
        Props.Cylinder(m, apex, 15, 16, shade, 16);
        for (int i = 0; i < 16; i++)
        {
            float a = i * MathF.Tau / 16;
            m.Box(apex + new Vector3(MathF.Cos(a) * 15.2f - 0.6f, 2, MathF.Sin(a) * 15.2f - 0.6f), apex + new Vector3(MathF.Cos(a) * 15.2f + 0.6f, 14, MathF.Sin(a) * 15.2f + 0.6f), white);
        }
        // The main dome rises 30. The lantern, its small dome and the cross stack above it, at
        // +44, +50 and +55 to +59.
        Dome(m, apex + new Vector3(0, 16, 0), 15.5f, 30, white);
        // Lantern and cross
        Props.Cylinder(m, apex + new Vector3(0, 44, 0), 3, 6, white, 10);
        Dome(m, apex + new Vector3(0, 50, 0), 3.2f, 6, white);
        Props.Beam(m, apex + new Vector3(0, 55, 0), apex + new Vector3(0, 59, 0), 0.5f, new Color(200, 180, 120));
        // Corner towers
        foreach (var (x, z) in new[] { (-22f, -12f), (22f, -12f), (-14f, 2f), (14f, 2f) })
        {
            // Four smaller towers at the corners of the nave and porch. Each has a base at height
            // 16 and a dome starting 8 above it.
            var b = new Vector3(x, 16, z);
            Props.Cylinder(m, b, 5, 8, shade, 12);
            Dome(m, b + new Vector3(0, 8, 0), 5.3f, 10, white);
        }
        // Bell tower
        m.Box(new Vector3(-6, 0, -76), new Vector3(6, 70, -64), white);
        Dome(m, new Vector3(0, 70, -70), 6.5f, 12, white);
    });

    /// <summary>
    /// Dome with the given rise, made of 6 rings of 16 quads, 96 quads in all.
    /// </summary>
    static void Dome(MeshBuilder m, Vector3 at, float radius, float height, Color color)
    {
        // Point on ring r (0 at the base, 6 at the top) and spoke s. Height rises linearly with t.
        // The ring radius follows a circle, sqrt(1 - t^2), and is pulled in by a further 15% at
        // most. For example, r = 3 gives t = 0.5 and about 0.80 of the radius. At r = 6 the ring
        // closes to a single top point.
        Vector3 P(int r, int s)
        {
            float t = r / 6f, ring = radius * MathF.Sqrt(MathF.Max(0, 1 - t * t)) * (1 - 0.15f * t);
            float a = s * MathF.Tau / 16;
            return at + new Vector3(MathF.Cos(a) * ring, t * height, MathF.Sin(a) * ring);
        }
        // Each quad's normal runs from a point 0.2 of the rise above the base to the midpoint of
        // the quad's diagonal. This points outward and tilts upward near the top.
        for (int r = 0; r < 6; r++)
            for (int s = 0; s < 16; s++)
                m.Quad(P(r, s), P(r, s + 1), P(r + 1, s + 1), P(r + 1, s), color, ((P(r, s) + P(r + 1, s + 1)) / 2) - (at + new Vector3(0, height * 0.2f, 0)));
    }

    private static List<VertexPositionColorNormal> _moulin;
    public static List<VertexPositionColorNormal> MoulinRouge => _moulin ??= Make(m =>
    {
        var red = new Color(190, 25, 35);
        // Red hall 28 wide, 20 deep and 11 high, with a cream band at the top. Six lit windows,
        // from x = -12 to 8, face the front.
        m.Box(new Vector3(-14, 0, -20), new Vector3(14, 11, 0), red);
        m.Box(new Vector3(-14.3f, 10.5f, -20.3f), new Vector3(14.3f, 11.5f, 0.3f), new Color(240, 220, 160));
        for (float x = -12; x < 12; x += 4)
            m.Quad(new Vector3(x, 1, 0.03f), new Vector3(x + 2.8f, 1, 0.03f), new Vector3(x + 2.8f, 4, 0.03f), new Vector3(x, 4, 0.03f), new Color(250, 210, 120), Vector3.UnitZ);
        // Windmill
        Props.Cylinder(m, new Vector3(-6, 11, -4), 3.2f, 6, red, 8, 2.4f);
        // Conical cap on the windmill drum at height 17. A short dark beam runs forward from its
        // centre to z = -1.6.
        m.Cone(new Vector3(-6, 17, -4), 2.8f, 2.5f, 8, new Color(120, 20, 25), 0);
        Props.Beam(m, new Vector3(-6, 17, -4), new Vector3(-6, 17, -1.6f), 0.5f, new Color(60, 40, 30));
        // A low dark step along the front, and a pale sign board on the roof toward the right.
        m.Box(new Vector3(-10, 0, 0), new Vector3(10, 0.9f, 4), new Color(70, 20, 30));
        m.Box(new Vector3(4, 12, -1), new Vector3(13, 15, -0.4f), new Color(250, 230, 160));
    });

    private static List<VertexPositionColorNormal> _redSails;
    public static List<VertexPositionColorNormal> RedSails => _redSails ??= Make(m =>
    {
        // Four arms a quarter turn apart, offset by 0.4 rad. All lie in the XY plane around the
        // origin, so turning the mesh about Z spins them in place.
        for (int i = 0; i < 4; i++)
        {
            float yaw = i * MathF.PI / 2 + 0.4f;
            Vector3 dir = new Vector3(MathF.Cos(yaw), MathF.Sin(yaw), 0);
            Vector3 tang = new Vector3(-dir.Y, dir.X, 0);
            Props.Beam(m, Vector3.Zero, dir * 7, 0.3f, new Color(120, 20, 25));
            // Sail cloth runs from 1.2 to 7 along the arm and reaches 1.4 to one side. Bars every
            // 1.1 from 1.5 give five cross bars, from 1.5 to 5.9.
            m.Quad(dir * 1.2f, dir * 7, dir * 7 + tang * 1.4f, dir * 1.2f + tang * 1.4f, new Color(220, 40, 50), Vector3.UnitZ);
            for (float t = 1.5f; t < 7; t += 1.1f) Props.Beam(m, dir * t, dir * t + tang * 1.4f, 0.1f, new Color(255, 220, 140));
        }
    });

    // ------------------------------------------------------------------
    // A cabaret dancer figure.

    private static List<VertexPositionColorNormal> _dancer;
    public static List<VertexPositionColorNormal> Dancer => _dancer ??= Make(m =>
    {
        // The figure stands with its feet at the origin. It reaches about 1.75 at the hair and
        // about 2.1 at the feather tips, and stacked cylinders from 0.55 to 1.45 form the skirt,
        // waist and bodice.
        var skin = new Color(235, 195, 165);
        Props.Cylinder(m, new Vector3(0.12f, 0, 0), 0.06f, 0.95f, new Color(30, 30, 35), 6, 0.08f);       // cane
        Props.Cylinder(m, new Vector3(0, 0.55f, 0), 0.55f, 0.25f, new Color(250, 250, 250), 12, 0.42f);   // white petticoat
        Props.Cylinder(m, new Vector3(0, 0.75f, 0), 0.48f, 0.25f, new Color(200, 30, 40), 12, 0.3f);      // red skirt
        Props.Cylinder(m, new Vector3(0, 0.95f, 0), 0.32f, 0.1f, new Color(30, 30, 35), 12, 0.2f);        // waistband
        Props.Cylinder(m, new Vector3(0, 1.0f, 0), 0.17f, 0.45f, new Color(30, 30, 35), 8, 0.2f);         // bodice
        Props.Cylinder(m, new Vector3(0, 1.45f, 0), 0.06f, 0.1f, skin, 6);                                 // neck
        m.Blob(new Vector3(0, 1.62f, 0), new Vector3(0.11f, 0.13f, 0.11f), skin, 3);                            // head
        m.Blob(new Vector3(0, 1.72f, -0.03f), new Vector3(0.12f, 0.07f, 0.12f), new Color(60, 30, 20), 4);      // hair
        // Three feathers fan out from the hair. Their roots sit at x = -0.1, 0 and 0.1, and their
        // tips at -0.25, 0 and 0.25.
        foreach (float x in new[] { -0.1f, 0, 0.1f }) Props.Beam(m, new Vector3(x, 1.75f, -0.05f), new Vector3(x * 2.5f, 2.1f, -0.15f), 0.05f, new Color(240, 60, 120)); // feathers
        foreach (float s in new[] { -1f, 1f })
        {
            // Arms mirrored by s, reaching out and a little forward toward +z.
            Props.Beam(m, new Vector3(s * 0.18f, 1.4f, 0), new Vector3(s * 0.42f, 1.05f, 0.15f), 0.07f, skin);  // arm out
            Props.Beam(m, new Vector3(s * 0.42f, 1.05f, 0.15f), new Vector3(s * 0.5f, 0.85f, 0.3f), 0.06f, skin); // forearm
        }
    });

    private static List<VertexPositionColorNormal> _kick;
    public static List<VertexPositionColorNormal> Kick => _kick ??= Make(m =>
    {
        // The leg hangs from the origin down to about -0.9, with the shoe at its end. So a
        // rotation about the origin swings it from the hip.
        Props.Cylinder(m, new Vector3(0, -0.9f, 0), 0.06f, 0.9f, new Color(30, 30, 35), 6, 0.09f);          // leg
        m.Box(new Vector3(-0.05f, -0.98f, -0.02f), new Vector3(0.05f, -0.9f, 0.16f), new Color(200, 30, 40));    // red shoe
        Props.Cylinder(m, new Vector3(0, -0.3f, 0), 0.2f, 0.25f, new Color(250, 250, 250), 8, 0.12f);        // white frill
    });

    // ------------------------------------------------------------------
    // A plane tree: tapering trunk with a bark patch and a wide canopy.

    public static void PlaneTree(MeshBuilder m, Vector3 foot, float size, System.Random rng,
                                 Color leaves)
    {
        // All offsets scale with size. With size = 1, the trunk is 5 high and the main canopy is
        // centred at 7.5 with radii 3.6, 3 and 3.6. There are two rng.Next() draws, one per canopy
        // blob.
        var bark = new Color(170, 160, 135);
        Props.Cylinder(m, foot, 0.28f * size, 5f * size, bark, 6, 0.2f * size);
        // Darker bark patch reaching 0.29 out each side, just wider than the trunk's base radius
        // of 0.28.
        m.Box(foot + new Vector3(-0.29f, 1.5f, -0.1f) * size, foot + new Vector3(0.29f, 2.1f, 0.1f) * size, new Color(130, 125, 105));
        m.Blob(foot + new Vector3(0, 7.5f, 0) * size, new Vector3(3.6f, 3f, 3.6f) * size, leaves, rng.Next());
        m.Blob(foot + new Vector3(1.2f, 6.2f, 0.8f) * size, new Vector3(2.2f, 1.9f, 2.2f) * size, Color.Lerp(leaves, Color.Black, 0.1f), rng.Next());
    }

    // ------------------------------------------------------------------
    // A tricolour on a pole.

    public static void Flag(MeshBuilder m, Vector3 foot, float facing)
    {
        // facing is an angle in the XZ plane, in radians. 0 points the flag along +X and PI/2
        // along +Z.
        Props.Beam(m, foot, foot + new Vector3(0, 7, 0), 0.08f, new Color(200, 200, 205));
        Vector3 outward = new Vector3(MathF.Cos(facing), 0, MathF.Sin(facing));
        var stripes = new[] { new Color(0, 60, 150), new Color(245, 245, 245), new Color(220, 30, 45) };
        for (int i = 0; i < 3; i++)
        {
            Vector3 a = foot + new Vector3(0, 6.9f, 0) + outward * (i * 0.6f);
            Vector3 b = a + outward * 0.6f;
            // Stripes 0.6 wide, laid end to end out from the pole and hanging 1.2 down from 6.9.
            // The normal, cross(outward, Up), is +Z when outward is +X.
            m.Quad(a, b, b - new Vector3(0, 1.2f, 0), a - new Vector3(0, 1.2f, 0), stripes[i], Vector3.Cross(outward, Vector3.Up));
        }
    }

    // ------------------------------------------------------------------
    // A spectator with random clothes, skin and hair, arms raised or down, sometimes waving a flag.

    public static void Fan(MeshBuilder m, Vector3 foot, float yaw, System.Random rng, FlagKind flag = FlagKind.France,
        Color? wearing = null)
    {
        // Draws from rng in a fixed order: shirt, skin, hair, trouser, height, head blob, then the
        // arm branches. The shirt draw happens even when wearing overrides it, so the later draws
        // fall as they would without wearing.
        var shirts = new[]
        {
            new Color(230, 50, 50), new Color(245, 245, 245), new Color(40, 80, 170),
            new Color(250, 210, 40), new Color(60, 160, 80), new Color(240, 130, 40),
            new Color(35, 35, 40), new Color(200, 60, 140), new Color(120, 170, 220),
        };
        var skins = new[] { new Color(235, 195, 165), new Color(215, 170, 135), new Color(170, 120, 85), new Color(110, 75, 55) };
        var hairs = new[] { new Color(40, 30, 25), new Color(90, 60, 35), new Color(200, 170, 110), new Color(150, 150, 150), new Color(30, 30, 30) };
        Color shirt = shirts[rng.Next(shirts.Length)];
        if (wearing is { } colours) shirt = colours;
        Color skin = skins[rng.Next(skins.Length)];
        Color hair = hairs[rng.Next(hairs.Length)];
        Color trouser = new[] { new Color(40, 50, 80), new Color(50, 50, 55), new Color(130, 120, 95), new Color(70, 90, 120) }[rng.Next(4)];
        // Height scale between 0.92 and 1.06. Every local coordinate goes through P, which scales
        // by h, turns by yaw about Y and moves to foot.
        float h = 0.92f + (float)rng.NextDouble() * 0.14f;
        var rot = Matrix.CreateRotationY(yaw);
        Vector3 P(float x, float y, float z) => foot + Vector3.Transform(new Vector3(x, y, z) * h, rot);

        // Tapered box. Its bottom face spans x0 to x1 at y0 and its top face spans tx0 to tx1 at
        // y1, both running from -dz to dz in depth.
        void Limb(float x0, float x1, float y0, float tx0, float tx1, float y1, float dz, Color col)
        {
            m.Block(new[] { P(x0, y0, -dz), P(x1, y0, -dz), P(x1, y0, dz), P(x0, y0, dz), P(tx0, y1, -dz), P(tx1, y1, -dz), P(tx1, y1, dz), P(tx0, y1, dz) }, col);
        }

        // Legs and torso
        Limb(-0.15f, -0.03f, 0, -0.14f, -0.02f, 0.85f, 0.08f, trouser);
        Limb(0.03f, 0.15f, 0, 0.02f, 0.14f, 0.85f, 0.08f, trouser);
        Limb(-0.17f, 0.17f, 0.82f, -0.21f, 0.21f, 1.42f, 0.11f, shirt);
        // Red spots appear only on the exact white shirt, including one passed in through wearing,
        // and then only 40% of the time. They sit at z 0.115 to 0.13, just in front of the torso's
        // face at 0.11.
        if (shirt == new Color(245, 245, 245) && rng.NextDouble() < 0.4)
        {
            var red = new Color(210, 30, 40);
            foreach (var (bx, by) in new[] { (-0.1f, 1.0f), (0.08f, 1.12f), (-0.05f, 1.28f), (0.12f, 1.33f) })
            {
                m.Box(P(bx - 0.035f, by - 0.035f, 0.115f), P(bx + 0.035f, by + 0.035f, 0.13f), red);
            }
        }
        Limb(-0.05f, 0.05f, 1.42f, -0.05f, 0.05f, 1.5f, 0.05f, skin);                              // neck
        m.Blob(P(0, 1.6f, 0), new Vector3(0.1f, 0.12f, 0.1f) * h, skin, rng.Next());                     // head
        m.Box(P(-0.105f, 1.63f, -0.11f), P(0.105f, 1.74f, 0.06f), hair);                           // hair back
        // Arms are raised 55% of the time, and each raised arm is bare or sleeved independently. A
        // fan with raised arms holds a flag 25% of the time, so about 14% of all fans hold one.
        if (rng.NextDouble() < 0.55)
        {
            // Arms raised, bare or in sleeves
            Limb(-0.27f, -0.2f, 1.36f, -0.36f, -0.29f, 1.92f, 0.04f, rng.NextDouble() < 0.5 ? skin : shirt);
            Limb(0.2f, 0.27f, 1.36f, 0.29f, 0.36f, 1.92f, 0.04f, rng.NextDouble() < 0.5 ? skin : shirt);
            // And sometimes a small flag held up high
            if (rng.NextDouble() < 0.25)
            {
                // The pole runs from the raised right hand at 1.95 up to 2.35. Flag gets the pole
                // top, a vector 0.54 h along the fan's turned X axis, a vector 0.36 h downward,
                // and the chosen FlagKind.
                var pole = P(0.33f, 1.95f, 0);
                var flagTop = P(0.33f, 2.35f, 0);
                Props.Beam(m, pole, flagTop, 0.02f, new Color(200, 200, 200));
                CityParts.Flag(m, flagTop, Vector3.Transform(Vector3.UnitX, rot) * (0.54f * h), new Vector3(0, -0.36f * h, 0), flag, true);
            }
        }
        else
        {
            // Lowered arms hang from the shoulders at 1.4 down to 0.95, always in sleeves.
            Limb(-0.27f, -0.2f, 0.95f, -0.25f, -0.18f, 1.4f, 0.045f, shirt);
            Limb(0.2f, 0.27f, 0.95f, 0.18f, 0.25f, 1.4f, 0.045f, shirt);
        }
    }

    // ------------------------------------------------------------------
    // A cafe umbrella over a round table, with two chairs.

    public static void Cafe(MeshBuilder m, Vector3 foot, System.Random rng)
    {
        // The only rng draw here picks the canopy cloth; everything else is fixed.
        var cloth = new[] { new Color(200, 40, 45), new Color(240, 240, 235), new Color(40, 90, 70) }[rng.Next(3)];
        // The pedestal carries a slab top at 0.72. The pole rises to 2.4, and the canopy starts at
        // 2.
        Props.Cylinder(m, foot, 0.3f, 0.75f, new Color(40, 40, 42), 6, 0.05f);
        Props.Cylinder(m, foot + new Vector3(0, 0.72f, 0), 0.4f, 0.05f, new Color(200, 200, 195), 8);      // table top
        Props.Beam(m, foot, foot + new Vector3(0, 2.4f, 0), 0.05f, new Color(200, 200, 200));              // pole
        m.Cone(foot + new Vector3(0, 2f, 0), 1.3f, 0.6f, 8, cloth, 0);                                    // open canopy
        foreach (float x in new[] { -0.6f, 0.6f })
        {
            // Two box chairs, 0.4 square and 0.85 high, 0.6 to each side of the table.
            m.Box(foot + new Vector3(x - 0.2f, 0, -0.2f), foot + new Vector3(x + 0.2f, 0.85f, 0.2f), new Color(140, 90, 55)); // chairs
        }
    }

    // ------------------------------------------------------------------
    // The Paris lamppost: a cast-iron pole with a lantern that glows warm at night.

    public static void Lantern(MeshBuilder m, MeshBuilder glow, Vector3 foot, bool night)
    {
        // The base stands 0.8 high and the pole reaches 3.8. The lantern box from 3.8 to 4.4 goes
        // into glow in a warm colour at night, and into m otherwise. The hood sits on top at 4.4.
        var iron = new Color(35, 45, 40);
        Props.Cylinder(m, foot, 0.15f, 0.8f, iron, 6, 0.08f);         // base
        Props.Cylinder(m, foot + new Vector3(0, 0.8f, 0), 0.07f, 3f, iron, 6);  // pole
        (night ? glow : m).Box(foot + new Vector3(-0.25f, 3.8f, -0.25f), foot + new Vector3(0.25f, 4.4f, 0.25f),
            night ? new Color(255, 220, 150) : new Color(230, 235, 220));
        m.Cone(foot + new Vector3(0, 4.4f, 0), 0.38f, 0.4f, 6, iron, 0);   // hood
    }

    // ------------------------------------------------------------------
    // A stone bridge: deck with two parapets, carried on piers and faceted arches.

    public static void RiverBridge(MeshBuilder m, float length, float deck)
    {
        // The deck runs along +Z from 0 to length. It is 14 wide, with a 1.2 thick slab whose top
        // is at height deck.
        var stone = new Color(220, 210, 185);
        // Deck
        m.Box(new Vector3(-7, deck - 1.2f, 0), new Vector3(7, deck, length), stone);
        // Two parapets
        foreach (float side in new[] { -7f, 7f })
        {
            m.Box(new Vector3(side - 0.3f, deck, 0), new Vector3(side + 0.3f, deck + 1f, length), Color.Lerp(stone, Color.White, 0.1f));
        }
        // Piers
        int pillars = System.Math.Max(2, (int)(length / 30f));
        // pillars is at least 2 and grows by one per 30 of length. There are pillars + 1 piers,
        // one at each end and the rest evenly between. For example, length 100 gives 3 spans of
        // about 33.3, with piers at 0, 33.3, 66.7 and 100.
        float spacing = length / pillars;
        for (int i = 0; i <= pillars; i++)
        {
            float z = i * spacing;
            // Each pier is 4 deep and rises from -4 to the arch springing, which sits a quarter
            // span below the deck underside.
            m.Box(new Vector3(-7.5f, -4, z - 2), new Vector3(7.5f, deck - 1.2f - spacing * 0.25f, z + 2), stone);
        }
        // Arches between the piers, faceted
        for (int i = 0; i < pillars; i++)
            for (int s = 0; s < 8; s++)
            {
                // Each span is a half-ellipse between the pier faces, with half-width spacing/2 -
                // 2 and rise spacing/4, in eight facets. Each facet is filled solid up to the deck
                // underside. With spacing 33.3 and deck 10, the arch springs at about 0.47 and its
                // crown meets the deck underside at 8.8.
                float a0 = s * MathF.PI / 8, a1 = (s + 1) * MathF.PI / 8;
                float z0 = i * spacing + spacing / 2 - MathF.Cos(a0) * (spacing / 2 - 2);
                float z1 = i * spacing + spacing / 2 - MathF.Cos(a1) * (spacing / 2 - 2);
                float y0 = deck - 1.2f - spacing * 0.25f + MathF.Sin(a0) * spacing * 0.25f;
                float y1 = deck - 1.2f - spacing * 0.25f + MathF.Sin(a1) * spacing * 0.25f;
                m.Block(new[] { new Vector3(-7, y0, z0), new Vector3(7, y0, z0), new Vector3(7, y1, z1), new Vector3(-7, y1, z1),
                    new Vector3(-7, deck - 1.2f, z0), new Vector3(7, deck - 1.2f, z0), new Vector3(7, deck - 1.2f, z1), new Vector3(-7, deck - 1.2f, z1) }, stone);
            }
    }

    /// <summary>
    /// Runs the build callback on a fresh MeshBuilder and returns its Vertices, the list that the
    /// cached properties store.
    /// </summary>
    private static List<VertexPositionColorNormal> Make(Action<MeshBuilder> build)
    {
        var m = new MeshBuilder();
        build(m);
        return m.Vertices;
    }
}

/*
 * Builds coloured geometry for scenery. Procedural glass towers, factories, warehouses and field
 * pieces are appended to a caller's MeshBuilder using the caller's Random. Fixed landmarks are
 * built once through Make and cached as vertex lists in static fields. Tower picks a shape and
 * passes the work to Slab, Twisted, Crown and Spire, which all share the same lit and glow
 * builders: solid surfaces go to lit, while night window strips and red lights go to glow. Tower,
 * Factory and Warehouse put the building's front on z = 0 and extend it back into negative z.
 * Several helpers draw from the Random only when night is true, so a seeded Random makes different
 * later choices by day and by night.
 */
using System;
using System.Collections.Generic;
using PelveRen.Arcade.Games.SkyRings;
using Microsoft.Xna.Framework;

namespace PelveRen.Arcade.Games.OpenRoad;

/// <summary>Landmark and scenery meshes: glass towers, a church, a windmill, a castle, port and farm pieces,
/// and roadside structures.</summary>
public static class Landmarks
{
    /// <summary>
    /// Shared colours used by several meshes below: the water tower, crane, tank, wheel stand,
    /// podium and overpass.
    /// </summary>
    static readonly Color Steel = new(150, 155, 165), DarkSteel = new(70, 74, 82), Concrete = new(185, 182, 175);

    /// <summary>
    /// Caches for the fixed landmark meshes. Each stays null until its property is first read, then
    /// holds the list Make returned. Every later read hands back that same list, so a caller that
    /// edits it changes it for all others.
    /// </summary>
    static List<VertexPositionColorNormal> _church, _windmill, _sails, _castle, _waterTower, _pylon, _container,
        _crane, _tank, _chalet, _wheelStand, _bigWheel, _busStop, _mast;

    /// <summary>A glass tower of the given height with storeys spaced by the floor step. Its shape is a box,
    /// a stepped pyramid, a drum, a twisted shaft or twin towers, each with a roof crown. At night some
    /// storeys glow.</summary>
    public static void Tower(MeshBuilder lit, MeshBuilder glow, float w, float d, float h, Random rng,
        bool night, int floorStep = 1)
    {
        // Tower colours: one of the seven Glass tints, and a frame that is either a pale metal or
        // the glass darkened by 35%.
        var glass = Glass[rng.Next(Glass.Length)];
        var frame = rng.NextDouble() < 0.5 ? new Color(215, 220, 228) : Color.Lerp(glass, Color.Black, 0.35f);
        // rng.Next(5) gives 0 to 4. Value 3 always falls through to the twin-tower default, and so
        // does 4 when h is 70 or lower.
        int shape = rng.Next(5);
        // zc is the footprint centre in z. With depth d the tower spans z from -d to 0, which puts
        // its front face, and the lobby Slab builds there, on z = 0.
        float zc = -d / 2f;
        switch (shape)
        {
            case 0: // box, sometimes with a stepped podium
                // A podium appears only on towers over 60 tall, and then 60% of the time. It is
                // 1.2w wide, flush with the tower front at z = 0, and reaches 0.1d further back
                // than the tower.
                if (h > 60 && rng.NextDouble() < 0.6)
                {
                    lit.Box(new Vector3(-w * 0.6f, 0, zc - d * 0.6f), new Vector3(w * 0.6f, 9, zc + d * 0.5f), Concrete);
                    // Floor bands for the podium use step 1. With the podium 9 tall, bands fall at
                    // 3.4 and 6.8, because the loop stops 1 below the top.
                    Bands(glow, lit, -w * 0.6f, w * 0.6f, zc - d * 0.6f, zc + d * 0.5f, 0, 9, 1, rng, night, frame, 0.35f);
                }
                Slab(lit, glow, -w / 2, w / 2, zc - d / 2, zc + d / 2, 0, h, glass, frame, rng, night, floorStep);
                Crown(lit, glow, 0, h, zc, w, d, rng, night, frame);
                break;
            case 1: // stepped pyramid — each setback band uses your floor height
            {
                // y is the height reached so far. sw and sd are the current step's footprint,
                // which shrinks to 74% after each band.
                float y = 0, sw = w, sd = d;
                // Two to four steps.
                int steps = 2 + rng.Next(3);
                for (int i = 0; i < steps; i++)
                {
                    // Each band except the last takes h/2, h/4, h/6 in turn, and the last takes
                    // whatever is left, so the stack ends exactly at h. With three steps the bands
                    // are 0.5h, 0.25h and 0.25h; with four they are 0.5h, 0.25h, about 0.167h and
                    // about 0.083h.
                    float band = i == steps - 1 ? h - y : h * (0.5f / (i + 1));
                    Slab(lit, glow, -sw / 2, sw / 2, zc - sd / 2, zc + sd / 2, y, y + band, glass, frame, rng, night, floorStep);
                    // A frame ledge 0.6 thick, 0.4 wider than the step on each side, caps each
                    // band.
                    lit.Box(new Vector3(-sw / 2 - 0.4f, y + band - 0.6f, zc - sd / 2 - 0.4f), new Vector3(sw / 2 + 0.4f, y + band, zc + sd / 2 + 0.4f), frame);
                    y += band; sw *= 0.74f; sd *= 0.74f;
                }
                // The loop shrinks sw and sd once more after the last band, so dividing by 0.74
                // recovers the top band's footprint for the crown.
                Crown(lit, glow, 0, h, zc, sw / (0.74f), sd / 0.74f, rng, night, frame);
                break;
            }
            case 2: // drum with lit storey bands wrapping it
            {
                // The drum's radius is half the shorter side, so the drum fits inside the w by d
                // footprint.
                float r = MathF.Min(w, d) / 2f;
                Props.Cylinder(lit, new Vector3(0, 0, zc), r, h, glass, 14, -1f);
                // Storey rings come every 3.3 times floorStep and stop 1 below the top; each is a
                // thin shell 0.08 outside the glass. At night every ring is warm-coloured and 40%
                // of them go into glow; the rest stay in lit.
                for (float yy = 3.3f * floorStep; yy < h - 1; yy += 3.3f * floorStep)
                    Props.Cylinder(night && rng.NextDouble() < 0.4 ? glow : lit, new Vector3(0, yy - 0.3f, zc),
                        r + 0.08f, 0.3f, night ? new Color(255, 215, 140) : frame, 14, -1f);
                // A cap 2.5 tall at 85% of the radius. The spire, when drawn, sits on top of it.
                Props.Cylinder(lit, new Vector3(0, h, zc), r * 0.85f, 2.5f, frame, 14, -1f);
                // 60% of drums get a spire of 0.15h.
                if (rng.NextDouble() < 0.6) Spire(lit, glow, new Vector3(0, h + 2.5f, zc), h * 0.15f, night);
                break;
            }
            case 4 when h > 70f: // twist: four corner lines rotating ~80°, on a dark round plinth
            {
                // Twisted gets a square plan with sides equal to the shorter of w and d, and the
                // plinth and crown are scaled from the same side.
                float side = MathF.Min(w, d);
                Twisted(lit, glow, side, side, h, zc, glass, frame, rng, night, floorStep);
                // The plinth radius of 0.75 times the side exceeds the square's half-diagonal of
                // about 0.707 times the side, so it covers the corners at every rotation.
                Props.Cylinder(lit, new Vector3(0, 0, zc), side * 0.75f, 7f, new Color(58, 60, 66), 12, -1f);
                // The crown is 0.6 of the side and is not rotated. Its half-diagonal of about 0.42
                // of the side lies inside the circle the turned top storey always contains, so it
                // stays within that outline.
                Crown(lit, glow, 0, h, zc, side * 0.6f, side * 0.6f, rng, night, frame);
                break;
            }
            default: // twin towers joined by a bridge
            {
                // At w = 50 the towers are 21 wide with 8 between.
                float towerWidth = w * 0.42f;
                // spacing is what remains of w after two towers: w × (1 − 0.84) = 0.16w.
                float spacing = (w - 2 * towerWidth);
                float hA = h * (0.85f + (float)rng.NextDouble() * 0.15f);
                // The second tower starts at w/2 - towerWidth, so it ends flush at w/2. Its height
                // hA is 85% to 100% of h.
                foreach ((float x0, float th) in new[] { (-w / 2, h), (-w / 2 + towerWidth + spacing, hA) })
                {
                    Slab(lit, glow, x0, x0 + towerWidth, zc - d / 2, zc + d / 2, 0, th, glass, frame, rng, night, floorStep);
                    // Each tower gets its own crown, at its own height and centred on its own x.
                    Crown(lit, glow, x0 + towerWidth / 2, th, zc, towerWidth, d, rng, night, frame);
                }
                // The bridge sits at 45% of h, is 4 tall and 0.4d deep, and spans exactly the gap
                // between the two inner faces.
                float roofY = h * 0.45f;
                lit.Box(new Vector3(-w / 2 + towerWidth, roofY, zc - d * 0.2f), new Vector3(-w / 2 + towerWidth + spacing, roofY + 4, zc + d * 0.2f), frame);
                break;
            }
        }
    }

    /// <summary>
    /// Builds one rectangular glass block into lit, between the given bounds, with floor bands from
    /// Bands, mullions and corner posts. Only a block that starts at ground level also gets a
    /// lobby. Callers pass x0 &lt; x1, z0 &lt; z1 and y0 &lt; y1, and the z1 side is treated as the
    /// front.
    /// </summary>
    static void Slab(MeshBuilder lit, MeshBuilder glow, float x0, float x1, float z0, float z1, float y0, float y1,
        Color glass, Color frame, Random rng, bool night, int floorStep)
    {
        // Three glass bands, darker at the foot and more mirrored at the top.
        bool deepBands = rng.NextDouble() < 0.5;
        Color mirror = new Color(205, 220, 238);
        for (int band = 0; band < 3; band++)
        {
            // Each band is one third of the height, so for y0 = 0 and y1 = 90 they run 0–30, 30–60
            // and 60–90. The tints are 12% darker at the foot, plain glass in the middle, and 30%
            // toward the pale mirror colour at the top.
            float by0 = y0 + (y1 - y0) * band / 3f, by1 = y0 + (y1 - y0) * (band + 1) / 3f;
            Color tint = band switch
            {
                0 => Color.Lerp(glass, Color.Black, 0.12f),
                1 => glass,
                _ => Color.Lerp(glass, mirror, 0.3f),
            };
            lit.Box(new Vector3(x0, by0, z0), new Vector3(x1, by1, z1), tint);
        }
        // Floor bands, then vertical mullions on each face.
        Bands(glow, lit, x0, x1, z0, z1, y0, y1, floorStep, rng, night, deepBands ? Color.Lerp(glass, Color.Black, 0.45f) : frame, deepBands ? 1f : 0.3f);
        // deepBands is a per-slab coin flip. It picks either dark deep floor bands with 3
        // spacing, or thin frame-coloured ones with 1.7 spacing. A floorStep above 1 doubles
        // either pitch.
        float pitch = (deepBands ? 3f : 1.7f) * (floorStep > 1 ? 2 : 1);
        // The step is at least the pitch and also at least the face width over 18, which holds any
        // face to at most 17 mullions. For a 40-wide face with thin bands, 40/18 ≈ 2.22 beats 1.7,
        // so mullions stand at 2.22, 4.44 and so on up to about 37.8.
        float step = MathF.Max(pitch, (x1 - x0) / 18f);
        // Mullions are 0.2 wide and stand 0.1 proud of the front (z1) and back (z0) faces. The
        // loop stops 0.5 short of the far edge.
        for (float x = x0 + step; x < x1 - 0.5f; x += step)
        {
            lit.Box(new Vector3(x - 0.1f, y0, z1), new Vector3(x + 0.1f, y1, z1 + 0.1f), frame);
            lit.Box(new Vector3(x - 0.1f, y0, z0 - 0.1f), new Vector3(x + 0.1f, y1, z0), frame);
        }
        step = MathF.Max(pitch, (z1 - z0) / 18f);
        // The same spacing rule applies to the two side faces, at x1 and x0, stepping along z.
        for (float z = z0 + step; z < z1 - 0.5f; z += step)
        {
            lit.Box(new Vector3(x1, y0, z - 0.1f), new Vector3(x1 + 0.1f, y1, z + 0.1f), frame);
            lit.Box(new Vector3(x0 - 0.1f, y0, z - 0.1f), new Vector3(x0, y1, z + 0.1f), frame);
        }
        // Corner mullions run up the whole band.
        foreach ((float cx, float cz) in new[] { (x0, z0), (x1, z0), (x1, z1), (x0, z1) })
            lit.Box(new Vector3(cx - 0.45f, y0, cz - 0.45f), new Vector3(cx + 0.45f, y1 + 0.3f, cz + 0.45f), frame);
        // Only a block that starts at the ground gets the lobby below. The upper steps of the
        // stepped pyramid return here.
        if (y0 > 0.1f) return;
        var dark = new Color(58, 60, 66);
        // A dark plinth 7 tall, 0.3 outside the glass all round, forms the ground storey.
        lit.Box(new Vector3(x0 - 0.3f, 0, z0 - 0.3f), new Vector3(x1 + 0.3f, 7, z1 + 0.3f), dark);
        // The lobby window is half the block width, capped at 10, and centred on x. A 14-wide
        // block gets a 7-wide window and a 30-wide block gets one 10 wide.
        float lw = MathF.Min(10f, (x1 - x0) * 0.5f), lcx = (x0 + x1) / 2;
        // The window quad sits at z1 + 0.32, just in front of the plinth face at z1 + 0.3. It is
        // warm at night and blue-grey by day, and it stays in lit either way.
        lit.Quad(new Vector3(lcx - lw / 2, 0.2f, z1 + 0.32f), new Vector3(lcx + lw / 2, 0.2f, z1 + 0.32f),
            new Vector3(lcx + lw / 2, 6, z1 + 0.32f), new Vector3(lcx - lw / 2, 6, z1 + 0.32f),
            night ? new Color(255, 225, 170) : new Color(120, 150, 170), Vector3.UnitZ);
        // Mullions fall at quarter widths. The 0.01 allowance lets the last one, on the right
        // edge, survive float rounding, which gives five in all.
        for (float xx = lcx - lw / 2; xx <= lcx + lw / 2 + 0.01f; xx += lw / 4)
            lit.Box(new Vector3(xx - 0.08f, 0, z1 + 0.3f), new Vector3(xx + 0.08f, 6, z1 + 0.4f), dark);
        // A pale canopy 0.4 thick at height 4.4, one unit wider than the window on each side,
        // reaches 3.1 out from the plinth front.
        lit.Box(new Vector3(lcx - lw / 2 - 1, 4.4f, z1 + 0.3f), new Vector3(lcx + lw / 2 + 1, 4.8f, z1 + 3.4f), new Color(200, 205, 212));
    }

    /// <summary>
    /// Adds a ring of horizontal band boxes around a footprint at each storey, every 3.4 times
    /// floorStep from y0, stopping 1 below y1. A span shorter than one step plus 1 gets no bands.
    /// depth is each band's thickness below its storey line. The Random is drawn only when night is
    /// true; then each storey has a 45% chance of a warm strip in glow, from 0.4 to 2.4 above the
    /// line.
    /// </summary>
    static void Bands(MeshBuilder glow, MeshBuilder lit, float x0, float x1, float z0, float z1, float y0, float y1,
        int floorStep, Random rng, bool night, Color band, float depth = 0.35f)
    {
        for (float yy = y0 + 3.4f * floorStep; yy < y1 - 1; yy += 3.4f * floorStep)
        {
            lit.Box(new Vector3(x0 - 0.06f, yy - depth, z0 - 0.06f), new Vector3(x1 + 0.06f, yy, z1 + 0.06f), band);
            if (night && rng.NextDouble() < 0.45)
                glow.Box(new Vector3(x0 - 0.04f, yy + 0.4f, z0 - 0.04f), new Vector3(x1 + 0.04f, yy + 2.4f, z1 + 0.04f),
                    new Color(255, 215, 140));
        }
    }

    /// <summary>
    /// Stacks storey blocks whose corners turn about the plan centre (0, zc) in proportion to
    /// height, so the shaft turns 80 degrees between the ground and h whatever its height. Each
    /// storey is one eight-corner Block, listed bottom four then top four, and its top is turned a
    /// little further than its bottom.
    /// </summary>
    static void Twisted(MeshBuilder lit, MeshBuilder glow, float w, float d, float h, float zc, Color glass, Color frame, Random rng, bool night, int floorStep)
    {
        float turn = MathHelper.ToRadians(80f);
        // For h = 80 this is 1 degree per metre, so a 3.4-tall storey turns 3.4 degrees from
        // bottom to top.
        float turnPerMetre = turn / h;
        Vector3 Corner(float x, float z, float y)
        {
            // Rotates the plan point (x, z) about the y axis by the angle for height y, then
            // shifts it to zc. Points at y = 0 are not rotated.
            float a = y * turnPerMetre, c = MathF.Cos(a), s = MathF.Sin(a);
            return new Vector3(x * c - z * s, y, zc + x * s + z * c);
        }
        var mirror = new Color(205, 220, 238);
        for (float y0 = 0; y0 < h - 0.1f; y0 += 3.4f * floorStep)
        {
            // The last storey is clipped to h so the top lands exactly on the roof.
            float y1 = MathF.Min(h, y0 + 3.4f * floorStep);
            // The tint moves from 10% darker at the foot to 30% toward the mirror colour at the
            // top, by the storey's base height over h.
            Color tint = Color.Lerp(Color.Lerp(glass, Color.Black, 0.1f), Color.Lerp(glass, mirror, 0.3f), y0 / h);
            // A glowing storey goes wholly into glow, in warm light instead of glass.
            bool glowing = night && rng.NextDouble() < 0.4;
            (glowing ? glow : lit).Block(new[] { Corner(-w/2,-d/2,y0), Corner(w/2,-d/2,y0), Corner(w/2,d/2,y0), Corner(-w/2,d/2,y0),
                Corner(-w/2,-d/2,y1), Corner(w/2,-d/2,y1), Corner(w/2,d/2,y1), Corner(-w/2,d/2,y1) },
                glowing ? new Color(255, 215, 140) : tint);
            // Floor plates, stepped out from the glass and twisting with it.
            float o = 0.35f;
            // Floor plates are 0.4 thick at the top of each storey and 0.35 wider on every side.
            // They go into lit even when the storey glows.
            lit.Block(new[] { Corner(-w/2-o,-d/2-o,y1-0.4f), Corner(w/2+o,-d/2-o,y1-0.4f), Corner(w/2+o,d/2+o,y1-0.4f), Corner(-w/2-o,d/2+o,y1-0.4f),
                Corner(-w/2-o,-d/2-o,y1), Corner(w/2+o,-d/2-o,y1), Corner(w/2+o,d/2+o,y1), Corner(-w/2-o,d/2+o,y1) }, frame);
        }
    }

    /// <summary>
    /// Caps a roof at height h, centred on (x, zc), with a w by d parapet, a red light at each
    /// corner and one of four toppers chosen by rng.Next(4). The corner lights go into glow
    /// whatever the night flag is.
    /// </summary>
    static void Crown(MeshBuilder lit, MeshBuilder glow, float x, float h, float zc, float w, float d, Random rng, bool night, Color frame)
    {
        foreach ((Vector3 a, Vector3 b) in new[] { (new Vector3(x - w / 2, h, zc - d / 2), new Vector3(x + w / 2, h, zc - d / 2)),
            (new Vector3(x + w / 2, h, zc - d / 2), new Vector3(x + w / 2, h, zc + d / 2)),
            (new Vector3(x + w / 2, h, zc + d / 2), new Vector3(x - w / 2, h, zc + d / 2)),
            (new Vector3(x - w / 2, h, zc + d / 2), new Vector3(x - w / 2, h, zc - d / 2)) })
        {
            // Each edge, running from a to b round the rim, gets a beam 0.6 above the roof. The
            // light is placed at a, so each corner gets exactly one.
            Props.Beam(lit, a + new Vector3(0, 0.6f, 0), b + new Vector3(0, 0.6f, 0), 1.2f, frame);
            glow.Box(a + new Vector3(-0.3f, 1.2f, -0.3f), a + new Vector3(0.3f, 1.7f, 0.3f), new Color(255, 50, 40));
        }
        switch (rng.Next(4))
        {
            case 0: // rooftop plant with antennas
            {
                // The plant box's half-extents are 0.32 of the roof, so it covers 64% of each
                // side, and it stands 5 tall.
                float rw = w * 0.32f, rd = d * 0.32f;
                lit.Box(new Vector3(x - rw, h, zc - rd), new Vector3(x + rw, h + 5, zc + rd), new Color(150, 152, 158));
                // Louvre strips run every 0.7 from 0.6 up, ending below 4.6: six strips, at 0.6,
                // 1.3, 2.0, 2.7, 3.4 and 4.1 above the roof.
                for (float yy = h + 0.6f; yy < h + 4.6f; yy += 0.7f)
                    lit.Box(new Vector3(x - rw - 0.08f, yy, zc - rd - 0.08f), new Vector3(x + rw + 0.08f, yy + 0.18f, zc + rd + 0.08f), new Color(110, 112, 118));
                for (int g = 0; g < 3; g++)
                {
                    // Three antennas stand along a diagonal of the plant top, each 4 to 12 tall,
                    // with a red light at the tip of each whatever the night flag is.
                    var at = new Vector3(x - rw * 0.6f + g * rw * 0.6f, h + 5, zc + (g - 1) * rd * 0.5f);
                    float top = 4f + (float)rng.NextDouble() * 8f;
                    Props.Beam(lit, at, at + new Vector3(0, top, 0), 0.2f, new Color(190, 190, 195));
                    glow.Box(at + new Vector3(-0.2f, top, -0.2f), at + new Vector3(0.2f, top + 0.4f, 0.2f), new Color(255, 50, 40));
                }
                break;
            }
            // A spire of 0.2h, taller than the drum's 0.15h.
            case 1: Spire(lit, glow, new Vector3(x, h, zc), h * 0.2f, night); break;
            case 2: // slanted roof
                // A wedge in Block's bottom-then-top order: the roof rises from 0.2w at the −x
                // edge to 0.55w at the +x edge.
                lit.Block(new[] { new Vector3(x - w / 2, h, zc - d / 2), new Vector3(x + w / 2, h, zc - d / 2),
                    new Vector3(x + w / 2, h, zc + d / 2), new Vector3(x - w / 2, h, zc + d / 2),
                    new Vector3(x - w / 2, h + w * 0.2f, zc - d / 2), new Vector3(x + w / 2, h + w * 0.55f, zc - d / 2),
                    new Vector3(x + w / 2, h + w * 0.55f, zc + d / 2), new Vector3(x - w / 2, h + w * 0.2f, zc + d / 2) }, frame);
                break;
            default: // helipad
                // The pad is a disc 0.6 thick with a radius of 0.35 of the shorter side. The white
                // bar is 3 long and lies just on top of it.
                Props.Cylinder(lit, new Vector3(x, h, zc), MathF.Min(w, d) * 0.35f, 0.6f, new Color(70, 75, 80), 12, -1f);
                lit.Box(new Vector3(x - 1.5f, h + 0.6f, zc - 0.25f), new Vector3(x + 1.5f, h + 0.65f, zc + 0.25f), Color.White);
                break;
        }
    }

    /// <summary>
    /// A six-sided cone of radius 1.6, rising height above at, with a thin mast from 0.9 to 1.25 of
    /// height. At night only, a red glow box 1 tall sits at the mast tip.
    /// </summary>
    static void Spire(MeshBuilder lit, MeshBuilder glow, Vector3 at, float height, bool night)
    {
        lit.Cone(at, 1.6f, height, 6, new Color(210, 215, 222), 0f);
        Props.Beam(lit, at + new Vector3(0, height * 0.9f, 0), at + new Vector3(0, height * 1.25f, 0), 0.3f, new Color(200, 200, 205));
        if (night) glow.Box(at + new Vector3(-0.5f, height * 1.25f, -0.5f), at + new Vector3(0.5f, height * 1.25f + 1, 0.5f), new Color(255, 60, 60));
    }

    /// <summary>
    /// Seven glass tints; Tower picks one per building.
    /// </summary>
    static readonly Color[] Glass = { new Color(70, 120, 165), new Color(55, 95, 125), new Color(95, 145, 160), new Color(130, 140, 160), new Color(150, 120, 90), new Color(60, 75, 90), new Color(110, 160, 175) };

    /// <summary>
    /// Eight container colours, public for other code; Container itself is built white. The crane's
    /// hanging box uses the same colour as the second entry.
    /// </summary>
    public static readonly Color[] ContainerColors =
    {
        new Color(190, 60, 45), new Color(40, 90, 160), new Color(230, 160, 40), new Color(60, 140, 90),
        new Color(200, 200, 205), new Color(120, 60, 120), new Color(50, 55, 60), new Color(220, 100, 40),
    };

    /// <summary>
    /// Six pairs of gore colours; each pair fits Balloon's a and b arguments.
    /// </summary>
    public static readonly (Color, Color)[] BalloonColors =
    {
        (new Color(230, 60, 50), new Color(250, 220, 60)),
        (new Color(40, 110, 200), new Color(240, 240, 240)),
        (new Color(120, 60, 170), new Color(250, 170, 40)),
        (new Color(40, 160, 90), new Color(250, 250, 250)),
        (new Color(240, 120, 160), new Color(70, 190, 220)),
        (new Color(250, 150, 30), new Color(200, 40, 50)),
    };

    // ---------------------------------------------------------------- bigger landmarks

    public static List<VertexPositionColorNormal> Church => _church ??= Make(m =>
    {
        // The church faces +z. The nave runs from z −22 to 0, and the bell tower, centred at z
        // 0.5, stands 3.5 in front of it, with the clock and door on that front face.
        var stone = new Color(238, 234, 222);
        var slate = new Color(160, 60, 45);
        // nave
        m.Box(new Vector3(-5, 0, -22), new Vector3(5, 8, 0), stone);
        // The roof is a Block whose top four corners pair up on a ridge at x 0, height 13. It
        // overhangs the walls by 0.6 at the sides.
        m.Block(new[] {
            new Vector3(-5.6f, 8, -22.4f), new Vector3(5.6f, 8, -22.4f), new Vector3(5.6f, 8, 0.2f), new Vector3(-5.6f, 8, 0.2f),
            new Vector3(0, 13, -22.4f), new Vector3(0, 13, -22.4f), new Vector3(0, 13, 0.2f), new Vector3(0, 13, 0.2f) }, slate);
        // gable end walls (triangles)
        m.Triangle(new Vector3(-5, 8, 0.02f), new Vector3(5, 8, 0.02f), new Vector3(0, 12.6f, 0.02f), stone, Vector3.UnitZ);
        // The back gable faces −z, so its normal is flipped to match.
        m.Triangle(new Vector3(-5, 8, -22.02f), new Vector3(5, 8, -22.02f), new Vector3(0, 12.6f, -22.02f), stone, -Vector3.UnitZ);
        // bell tower at the front end
        m.Box(new Vector3(-3, 0, -2.5f), new Vector3(3, 20, 3.5f), stone);
        // The steeple collapses all four top corners to one apex at height 32, over the tower
        // centre, making a pyramid.
        m.Block(new[] {
            new Vector3(-3.3f, 20, -2.8f), new Vector3(3.3f, 20, -2.8f), new Vector3(3.3f, 20, 3.8f), new Vector3(-3.3f, 20, 3.8f),
            new Vector3(0, 32, 0.5f), new Vector3(0, 32, 0.5f), new Vector3(0, 32, 0.5f), new Vector3(0, 32, 0.5f) }, new Color(70, 85, 80));
        // The upright runs from 32 to 34.5, and the arm at 33.6 crosses it.
        Props.Beam(m, new Vector3(0, 32, 0.5f), new Vector3(0, 34.5f, 0.5f), 0.2f, new Color(200, 170, 70));
        Props.Beam(m, new Vector3(-0.8f, 33.6f, 0.5f), new Vector3(0.8f, 33.6f, 0.5f), 0.2f, new Color(200, 170, 70));   // cross arm
        // a clock face on the tower front, with its two hands
        m.Quad(new Vector3(-1.3f, 15, 3.55f), new Vector3(1.3f, 15, 3.55f), new Vector3(1.3f, 17.6f, 3.55f),
            new Vector3(-1.3f, 17.6f, 3.55f), new Color(240, 240, 235), Vector3.UnitZ);
        // Each layer sits a little further out than the last: the tower wall at z 3.5, the clock
        // face at 3.55 and the hands at 3.62.
        Props.Beam(m, new Vector3(0, 16.3f, 3.62f), new Vector3(0, 17.3f, 3.62f), 0.12f, new Color(30, 30, 30));
        Props.Beam(m, new Vector3(0, 16.3f, 3.62f), new Vector3(0.7f, 16.3f, 3.62f), 0.12f, new Color(30, 30, 30));
        // side windows
        for (int i = 0; i < 4; i++)
            foreach (float sx in new[] { -1f, 1f })
                m.Quad(new Vector3(sx * 5.03f, 2.5f, -6 - i * 4), new Vector3(sx * 5.03f, 2.5f, -4.5f - i * 4),
                    new Vector3(sx * 5.03f, 6.2f, -4.5f - i * 4), new Vector3(sx * 5.03f, 6.2f, -6 - i * 4),
                    new Color(70, 80, 100), new Vector3(sx, 0, 0));
        // door
        m.Quad(new Vector3(-1, 0, 3.55f), new Vector3(1, 0, 3.55f), new Vector3(1, 3.2f, 3.55f),
            new Vector3(-1, 3.2f, 3.55f), new Color(110, 70, 45), Vector3.UnitZ);
    });

    /// <summary>
    /// The windmill body without its sails, built once on first read.
    /// </summary>
    public static List<VertexPositionColorNormal> Windmill => _windmill ??= Make(m =>
    {
        // Three drums are stacked: a brick base up to 3, the body from 3 to 13, and a thin gallery
        // disc at 6. The cap blob sits at 13.6.
        Props.Cylinder(m, Vector3.Zero, 4.2f, 3f, new Color(150, 75, 60), 8, 4f);
        Props.Cylinder(m, new Vector3(0, 3, 0), 3.9f, 10f, new Color(90, 95, 92), 8, 2.6f);
        Props.Cylinder(m, new Vector3(0, 6, 0), 4.6f, 0.4f, new Color(120, 100, 80), 8, -1f);
        m.Blob(new Vector3(0, 13.6f, 0.2f), new Vector3(2.9f, 2.2f, 3.1f), new Color(70, 75, 72), 4);
        // The axle points out along +z from the cap at height 13.5 and is 1.8 long. Sails is a
        // separate mesh built about the origin in the xy plane, facing that same way.
        Props.Beam(m, new Vector3(0, 13.5f, 0), new Vector3(0, 13.5f, 1.8f), 0.6f, new Color(60, 50, 40));
    });

    public static List<VertexPositionColorNormal> Sails => _sails ??= Make(m =>
    {
        var cloth = new Color(230, 225, 210);
        for (int i = 0; i < 4; i++)
        {
            // Four arms 90 degrees apart, turned by 0.3 radian. d runs out along the arm, and e is
            // d turned a quarter turn in the plane; the lattice and cloth hang on the e side.
            float a = i * MathF.PI / 2 + 0.3f;
            Vector3 d = new(MathF.Cos(a), MathF.Sin(a), 0), e = new(-d.Y, d.X, 0);
            Props.Beam(m, Vector3.Zero, d * 11, 0.35f, new Color(90, 70, 50));
            // Cross battens run every 1.5 from 2 to below 11, giving six at 2, 3.5, 5, 6.5, 8 and
            // 9.5, each 1.8 long. A rail along the outer edge closes them.
            for (float s = 2f; s < 11f; s += 1.5f) Props.Beam(m, d * s, d * s + e * 1.8f, 0.12f, cloth);
            Props.Beam(m, d * 2 + e * 1.8f, d * 11 + e * 1.8f, 0.12f, cloth);
            // The cloth quad stops 0.2 short of each edge of the lattice and faces +z only.
            m.Quad(d * 2.2f + e * 0.2f, d * 10.8f + e * 0.2f, d * 10.8f + e * 1.7f, d * 2.2f + e * 1.7f,
                new Color(235, 230, 220), Vector3.UnitZ);
        }
    });

    /// <summary>A castle: crenellated curtain walls with round corner towers, an inner keep with a flag,
    /// and a gate.</summary>
    public static List<VertexPositionColorNormal> Castle => _castle ??= Make(m =>
    {
        // The castle is square about the origin: wall centrelines at ±16, towers on the corners,
        // the keep in the middle and the gate on the +z side.
        var stone = new Color(165, 158, 145);
        var slate = new Color(70, 85, 120);
        // castellated outer wall
        foreach ((Vector2 a, Vector2 b) in new[] { (new Vector2(-16, -16), new Vector2(16, -16)), (new Vector2(16, -16), new Vector2(16, 16)), (new Vector2(16, 16), new Vector2(-16, 16)), (new Vector2(-16, 16), new Vector2(-16, -16)) })
        {
            Vector2 u = Vector2.Normalize(b - a);
            // Taking the Min and Max of the endpoints makes each box correct whichever way the
            // edge runs. Padding by 1.2 gives walls 2.4 thick and 10 tall, overlapping at the
            // corners.
            m.Box(Vector3.Min(new Vector3(a.X, 0, a.Y), new Vector3(b.X, 0, b.Y)) - new Vector3(1.2f, 0, 1.2f), Vector3.Max(new Vector3(a.X, 10, a.Y), new Vector3(b.X, 10, b.Y)) + new Vector3(1.2f, 0, 1.2f), stone);
            float len = Vector2.Distance(a, b);
            // Merlons come every 2.4 along the centreline, from 1 to below len − 1. For a 32-long
            // wall that is thirteen, from 1 to 29.8.
            for (float s = 1f; s < len - 1f; s += 2.4f)
            {
                Vector2 p = a + u * s;
                m.Box(new Vector3(p.X - 0.6f, 10, p.Y - 0.6f), new Vector3(p.X + 0.6f, 11.3f, p.Y + 0.6f), stone);
            }
        }
        // corner towers with conical slate roofs
        foreach ((float cx, float cz) in new[] { (-16f, -16f), (16f, -16f), (16f, 16f), (-16f, 16f) })
        {
            // Towers are 4 in radius and 15 tall, 5 above the wall top, with cones 0.6 wider than
            // the drum.
            Props.Cylinder(m, new Vector3(cx, 0, cz), 4f, 15f, Color.Lerp(stone, Color.White, 0.08f), 10, -1f);
            m.Cone(new Vector3(cx, 15, cz), 4.6f, 7f, 10, slate, 0f);
        }
        // inner keep with battlements + a standard
        m.Box(new Vector3(-7, 0, -7), new Vector3(7, 22, 7), Color.Lerp(stone, Color.Black, 0.05f));
        // One s runs along all four keep edges at once, so each side gets a merlon at the same
        // offset.
        for (float s = -6; s <= 6; s += 2.4f)
            foreach ((float px, float pz) in new[] { (s, -7f), (s, 7f), (-7f, s), (7f, s) })
                m.Box(new Vector3(px - 0.6f, 22, pz - 0.6f), new Vector3(px + 0.6f, 23.4f, pz + 0.6f), stone);
        Props.Beam(m, new Vector3(0, 22, 0), new Vector3(0, 30, 0), 0.2f, new Color(80, 80, 80));
        // The flag lies in the x = 0 plane, running 3 along +z from the pole, between heights 27.5
        // and 29.8.
        m.Quad(new Vector3(0, 27.5f, 0), new Vector3(0, 27.5f, 3), new Vector3(0, 29.8f, 3), new Vector3(0, 29.8f, 0), new Color(200, 40, 40), Vector3.UnitX);
        // gate
        m.Quad(new Vector3(-2.5f, 0, 17.25f), new Vector3(2.5f, 0, 17.25f), new Vector3(2.5f, 6, 17.25f), new Vector3(-2.5f, 6, 17.25f), new Color(70, 50, 35), Vector3.UnitZ);
    });

    /// <summary>A water tower: four braced legs, the tank, a conical lid and a conical bottom.</summary>
    public static List<VertexPositionColorNormal> WaterTower => _waterTower ??= Make(m =>
    {
        // Legs splay from ±3.9 at the ground to ±3 at the tank base at height 22.
        foreach ((float sx, float sz) in new[] { (-3f, -3f), (3f, -3f), (3f, 3f), (-3f, 3f) })
            Props.Beam(m, new Vector3(sx * 1.3f, 0, sz * 1.3f), new Vector3(sx, 22, sz), 0.5f, Steel);
        // Two diagonal braces cross at height 10, corner to corner.
        Props.Beam(m, new Vector3(-3.6f, 10, -3.6f), new Vector3(3.6f, 10, 3.6f), 0.25f, Steel);
        Props.Beam(m, new Vector3(3.6f, 10, -3.6f), new Vector3(-3.6f, 10, 3.6f), 0.25f, Steel);
        Props.Cylinder(m, new Vector3(0, 22, 0), 6f, 6f, new Color(120, 170, 200), 14, -1f);
        m.Cone(new Vector3(0, 28, 0), 6.3f, 2.5f, 14, new Color(100, 140, 170), 0f);
        // The negative height turns this cone downward, a point 2 deep under the tank floor at 22.
        m.Cone(new Vector3(0, 22, 0), 6f, -2f, 14, new Color(100, 140, 170), 0f);
    });

    /// <summary>A lattice transmission pylon with two cross arms.</summary>
    public static List<VertexPositionColorNormal> Pylon => _pylon ??= Make(m =>
    {
        // Legs run from feet at ±4 to tops at ±1.2 at height 24, and from each top to a single
        // peak at 34.
        var steel = new Color(170, 172, 178);
        // four legs tapering in to the arms, a peak above, lattice bracing on each face
        Vector3[] feet = { new(-4, 0, -4), new(4, 0, -4), new(4, 0, 4), new(-4, 0, 4) };
        Vector3[] tops = { new(-1.2f, 24, -1.2f), new(1.2f, 24, -1.2f), new(1.2f, 24, 1.2f), new(-1.2f, 24, 1.2f) };
        for (int i = 0; i < 4; i++)
        {
            Props.Beam(m, feet[i], tops[i], 0.35f, steel);
            Props.Beam(m, tops[i], new Vector3(0, 34, 0), 0.25f, steel);
            // Each face joins leg i to the next leg, wrapping leg 3 back to leg 0. The face is
            // split into three panels by height, and each panel gets two diagonals from one leg at
            // the panel's foot to the other leg at its head, crossing as an X.
            Vector3 foot0 = feet[i], foot1 = feet[(i + 1) % 4], top1 = tops[(i + 1) % 4], top0 = tops[i];
            for (int s = 0; s < 3; s++)
            {
                float lo = s / 3f, hi = (s + 1) / 3f;
                Props.Beam(m, Vector3.Lerp(foot0, top0, lo), Vector3.Lerp(foot1, top1, hi), 0.12f, steel);
                Props.Beam(m, Vector3.Lerp(foot1, top1, lo), Vector3.Lerp(foot0, top0, hi), 0.12f, steel);
            }
        }
        // Cross arms run along x: 19 wide at height 24 and 13 wide at 31.
        Props.Beam(m, new Vector3(-9.5f, 24, 0), new Vector3(9.5f, 24, 0), 0.4f, steel);
        Props.Beam(m, new Vector3(-6.5f, 31, 0), new Vector3(6.5f, 31, 0), 0.35f, steel);
    });

    /// <summary>A white shipping container with ribbed sides.</summary>
    public static List<VertexPositionColorNormal> Container => _container ??= Make(m =>
    {
        // The container is 2.44 by 2.6 by 12 along z, centred on x and z, with its floor at 0.
        var tone = Color.White;
        m.Box(new Vector3(-1.22f, 0, -6), new Vector3(1.22f, 2.6f, 6f), tone);
        // Ribs come every 0.9 from −5.4 to below 6, thirteen per side. Each is 0.1 thick,
        // straddles the side wall, and is 12% darker than the body.
        for (float z = -5.4f; z < 6f; z += 0.9f)
            foreach (float side in new[] { -1f, 1f })
                m.Box(new Vector3(side * 1.22f - 0.05f, 0.1f, z - 0.12f), new Vector3(side * 1.22f + 0.05f, 2.5f, z + 0.12f), Color.Lerp(tone, Color.Black, 0.12f));
    });

    /// <summary>A container gantry crane with a long boom and a container hanging from the spreader.</summary>
    public static List<VertexPositionColorNormal> Crane => _crane ??= Make(m =>
    {
        // The crane straddles z from −8 to 8 with its boom running along z. The hanging container
        // is centred under the hoist at z 20.
        var orange = new Color(225, 120, 40);
        // four portal legs, 18 wide, 40 tall
        foreach (float x in new[] { -9f, 9f })
        foreach (float z in new[] { -8f, 8f })
            Props.Beam(m, new Vector3(x, 0, z), new Vector3(x, 40, z), 1.2f, orange);
        // the boom, running past the legs at both ends
        foreach (float x in new[] { -9f, 9f })
        {
            // Each boom rail runs from z −22 to 45 at the leg tops, reaching 14 behind and 37 in
            // front of the legs.
            Props.Beam(m, new Vector3(x, 40, -22), new Vector3(x, 40, 45), 1.4f, orange);
            // a brace between the legs on each side
            Props.Beam(m, new Vector3(x, 12, -8), new Vector3(x, 12, 8), 0.8f, orange);
        }
        foreach (float z in new[] { -8f, 8f })
            Props.Beam(m, new Vector3(-9, 40, z), new Vector3(9, 40, z), 1.2f, orange);
        // the machinery house, an A-frame above it and stays out to both boom ends
        m.Box(new Vector3(-6, 37, -4), new Vector3(6, 43, 4), new Color(235, 235, 230));
        // The A-frame rises from the rear leg tops at z −8 to an apex at (0, 52, −8). The two
        // stays run from that apex to just inside each boom end, at z 44 and −21.
        Props.Beam(m, new Vector3(-9, 40, -8), new Vector3(0, 52, -8), 0.6f, orange);
        Props.Beam(m, new Vector3(9, 40, -8), new Vector3(0, 52, -8), 0.6f, orange);
        Props.Beam(m, new Vector3(0, 52, -8), new Vector3(0, 41, 44), 0.25f, DarkSteel);
        Props.Beam(m, new Vector3(0, 52, -8), new Vector3(0, 41, -21), 0.25f, DarkSteel);
        // the hoist cable and a container partly lowered — something to land on or sidle past
        Props.Beam(m, new Vector3(0, 39, 20), new Vector3(0, 18, 20), 0.15f, DarkSteel);
        // The box spans z 14 to 26, centred on the cable at 20, and its top at 18 meets the cable
        // end.
        m.Box(new Vector3(-1.22f, 15.4f, 12 + 2), new Vector3(1.22f, 18, 12 + 14), new Color(40, 90, 160));
    });

    /// <summary>
    /// A storage tank 20 across and 14 tall, built once on first read.
    /// </summary>
    public static List<VertexPositionColorNormal> Tank => _tank ??= Make(m =>
    {
        // squat white cylinder with a shallow conical lid
        Props.Cylinder(m, Vector3.Zero, 10f, 14f, new Color(225, 225, 220), 16, -1f);
        m.Cone(new Vector3(0, 14, 0), 10.2f, 1.5f, 16, new Color(200, 200, 198), 0f);
        // a spiral stair climbing around the side
        for (int i = 0; i < 12; i++)
        {
            // Twelve steps of 0.32 radian and 1.15 up, at radius 10.4, just outside the wall at
            // 10. The stair turns 3.84 radian, about 220 degrees, and ends at 13.8, just under the
            // rim at 14.
            float a = i * 0.32f, b = (i + 1) * 0.32f;
            Props.Beam(m, new Vector3(MathF.Cos(a) * 10.4f, i * 1.15f, MathF.Sin(a) * 10.4f),
                new Vector3(MathF.Cos(b) * 10.4f, (i + 1) * 1.15f, MathF.Sin(b) * 10.4f), 0.4f, DarkSteel);
        }
    });

    /// <summary>A factory hall: sawtooth roofs with skylights, loading doors along the front, and one to three
    /// striped smokestacks with smoke puffs behind it.</summary>
    public static void Factory(MeshBuilder m, float w, float d, Random rng)
    {
        // The hall spans z from −d to 0, with its front on z 0, and is 10 tall in one of four wall
        // colours.
        Color brick = new Color[] { new(170, 150, 130), new(140, 145, 150), new(160, 90, 70), new(200, 195, 185) }[rng.Next(4)];
        m.Box(new Vector3(-w / 2, 0, -d), new Vector3(w / 2, 10, 0), brick);
        // sawtooth shed roofs
        for (float x = -w / 2; x < w / 2 - 0.5f; x += 6f)
        {
            // Teeth are 6 wide along x, and the last one is clipped to the wall end; a leftover of
            // 0.5 or less gets no tooth. Each Block puts its top four corners on the x edge at
            // 13.5, so the tooth is vertical at x and slopes down to 10 at x1.
            float x1 = MathF.Min(x + 6f, w / 2);
            m.Block(new[] { new Vector3(x, 10, -d), new Vector3(x1, 10, -d), new Vector3(x1, 10, 0), new Vector3(x, 10, 0),
                new Vector3(x, 13.5f, -d), new Vector3(x, 13.5f, -d), new Vector3(x, 13.5f, 0), new Vector3(x, 13.5f, 0) },
                new Color(110, 115, 120));
            // The skylight glazes that vertical face, 0.05 to its +x side and facing +x.
            m.Quad(new Vector3(x + 0.05f, 10.3f, 0.02f), new Vector3(x + 0.05f, 13.2f, 0.02f), new Vector3(x + 0.05f, 13.2f, -d), new Vector3(x + 0.05f, 10.3f, -d),
                new Color(150, 190, 210), Vector3.UnitX);
        }
        // loading doors along the front
        for (float x = -w / 2 + 4; x < w / 2 - 4; x += 9f)
            m.Quad(new Vector3(x, 0, 0.03f), new Vector3(x + 4.5f, 0, 0.03f), new Vector3(x + 4.5f, 5, 0.03f), new Vector3(x, 5, 0.03f),
                new Color(90, 95, 100), Vector3.UnitZ);
        // smokestacks
        int stacks = 1 + rng.Next(3);
        for (int s = 0; s < stacks; s++)
        {
            // Stacks are spaced evenly across the width, 4 behind the back wall. With w = 60 and
            // three stacks they stand at x −20, 0 and 20.
            Vector3 at = new(-w / 2 + w * (s + 0.5f) / stacks, 0, -d - 4f);
            // Each stack is 30 to 55 tall, built from six bands of one sixth of that height.
            float sh = 30f + (float)rng.NextDouble() * 25f;
            for (int b = 0; b < 6; b++)
            {
                // Band b starts at radius 2.2 − 0.15b and ends 0.15 smaller, which is where band b
                // + 1 starts, so the stack tapers without a step. The bands alternate red and
                // white.
                float t0 = b / 6f, rr = 2.2f - b * 0.15f;
                Props.Cylinder(m, at + new Vector3(0, sh * t0, 0), rr, sh / 6f, b % 2 == 0 ? new Color(200, 70, 55) : new Color(235, 235, 235), 10, rr - 0.15f);
            }
            // Four puffs rise above the stack top. Each is 2.2 higher, 3.5 further along x and 1.5
            // further along z than the last, and larger.
            for (int pl = 0; pl < 4; pl++)
                m.Blob(at + new Vector3(pl * 3.5f, sh + 2 + pl * 2.2f, pl * 1.5f), new Vector3(2.4f + pl, 1.8f + pl * 0.6f, 2.4f + pl), new Color(232, 232, 236), 20 + pl);
        }
    }

    /// <summary>A warehouse block: a low pitched roof and a row of corrugated shutter doors along the front.</summary>
    public static void Warehouse(MeshBuilder m, float w, float d, Random rng)
    {
        // The wall colour is one of four; the shed spans z from −d to 0 and is 9 tall.
        Color wall = new Color[] { new(150, 160, 170), new(190, 185, 175), new(100, 120, 140), new(170, 130, 100) }[rng.Next(4)];
        m.Box(new Vector3(-w / 2, 0, -d), new Vector3(w / 2, 9, 0), wall);
        // The roof Block overhangs by 0.4 and pinches its top four corners to a ridge along x over
        // the middle of the depth, 2 above the eaves.
        m.Block(new[] { new Vector3(-w / 2 - 0.4f, 9, -d - 0.4f), new Vector3(w / 2 + 0.4f, 9, -d - 0.4f), new Vector3(w / 2 + 0.4f, 9, 0.4f), new Vector3(-w / 2 - 0.4f, 9, 0.4f),
            new Vector3(-w / 2 - 0.4f, 11, -d / 2), new Vector3(w / 2 + 0.4f, 11, -d / 2), new Vector3(w / 2 + 0.4f, 11, -d / 2), new Vector3(-w / 2 - 0.4f, 11, -d / 2) }, Color.Lerp(wall, Color.Black, 0.3f));
        // Shutters are 5 wide and come every 8, starting 3 in from the left. Because x stays below
        // w/2 − 5, every shutter ends inside the right end of the wall.
        for (float x = -w / 2 + 3; x < w / 2 - 5; x += 8f)
        {
            // The door sits at z 0.03, and the corrugation strips at 0.05 lie in front of it: nine
            // strips 0.08 tall, at 0.5, 1.1 and so on up to 5.3.
            m.Quad(new Vector3(x, 0, 0.03f), new Vector3(x + 5, 0, 0.03f), new Vector3(x + 5, 5.5f, 0.03f), new Vector3(x, 5.5f, 0.03f), new Color(205, 205, 200), Vector3.UnitZ);
            // corrugations
            for (float y = 0.5f; y < 5.5f; y += 0.6f)
                m.Quad(new Vector3(x, y, 0.05f), new Vector3(x + 5, y, 0.05f), new Vector3(x + 5, y + 0.08f, 0.05f), new Vector3(x, y + 0.08f, 0.05f), new Color(160, 160, 158), Vector3.UnitZ);
        }
    }

    /// <summary>A chalet: a white ground floor, a timbered upper storey, a steep roof, a balcony with a flower box,
    /// and front windows.</summary>
    public static List<VertexPositionColorNormal> Chalet => _chalet ??= Make(m =>
    {
        // The chalet is 10 by 12, with its front, balcony and windows on the +z side.
        var wood = new Color(120, 75, 45);
        m.Box(new Vector3(-5, 0, -6), new Vector3(5, 3, 6), new Color(235, 232, 225));   // white ground floor
        m.Box(new Vector3(-5, 3, -6), new Vector3(5, 7, 6), wood);                       // the timbered upper storey
        // The roof Block overhangs by 1.5 all round, with a ridge along z at height 10.5.
        m.Block(new[] { new Vector3(-6.5f, 7, -7.5f), new Vector3(6.5f, 7, -7.5f), new Vector3(6.5f, 7, 7.5f), new Vector3(-6.5f, 7, 7.5f), new Vector3(0, 10.5f, -7.5f), new Vector3(0, 10.5f, -7.5f), new Vector3(0, 10.5f, 7.5f), new Vector3(0, 10.5f, 7.5f) }, new Color(80, 60, 50));
        // The front gable triangle peaks at 10.2, below the ridge, and sits 0.02 in front of the
        // wall.
        m.Triangle(new Vector3(-5, 7, 6.02f), new Vector3(5, 7, 6.02f), new Vector3(0, 10.2f, 6.02f), wood, Vector3.UnitZ);
        // balcony
        m.Box(new Vector3(-5.2f, 4, 6), new Vector3(5.2f, 4.3f, 7.4f), wood);
        // The rail stands on the outer 0.2 of the balcony floor and rises 1, to 5.3.
        m.Box(new Vector3(-5.2f, 4.3f, 7.2f), new Vector3(5.2f, 5.3f, 7.4f), Color.Lerp(wood, Color.White, 0.15f));
        // Three ground-floor windows at x −3, 0 and 3, each 1.6 wide.
        foreach (float wx in new[] { -3f, 0f, 3f })
            m.Quad(new Vector3(wx - 0.8f, 1, 6.03f), new Vector3(wx + 0.8f, 1, 6.03f), new Vector3(wx + 0.8f, 2.4f, 6.03f), new Vector3(wx - 0.8f, 2.4f, 6.03f), new Color(70, 80, 100), Vector3.UnitZ);
        // flower box full of geraniums
        for (float f = -4.8f; f < 5; f += 0.8f)
            m.Box(new Vector3(f, 5.3f, 7.2f), new Vector3(f + 0.5f, 5.7f, 7.5f), new Color(220, 50, 60));
    });

    // ---------------------------------------------------------------- hilltop

    /// <summary>The stand for the big wheel: two A-frames meeting at the axle, on a red base.</summary>
    public static List<VertexPositionColorNormal> WheelStand => _wheelStand ??= Make(m =>
    {
        // Two A-frames stand at z −3 and 3. Each has legs from x ±12 on the ground leaning in to
        // an apex at height 32, z ±1.2, and the axle from −1.5 to 1.5 spans both apexes.
        foreach (float sx in new[] { -3f, 3f })
        {
            Props.Beam(m, new Vector3(-12f, 0, sx), new Vector3(0f, 32, sx * 0.4f), 1.0f, Steel);
            Props.Beam(m, new Vector3(12f, 0, sx), new Vector3(0f, 32, sx * 0.4f), 1.0f, Steel);
        }
        Props.Beam(m, new Vector3(0, 32, -1.5f), new Vector3(0, 32, 1.5f), 1.4f, DarkSteel);
        m.Box(new Vector3(-8, 0, -6), new Vector3(8, 2.5f, 6), new Color(200, 60, 60));
    });

    /// <summary>The big wheel itself, centred on its axle: two rims, spokes and sixteen coloured gondolas.</summary>
    public static List<VertexPositionColorNormal> BigWheel => _bigWheel ??= Make(m =>
    {
        // Four gondola colours cycle round the sixteen cars by i % 4.
        Color[] gondolas = { new(230, 60, 60), new(60, 140, 230), new(240, 200, 50), new(80, 190, 100) };
        for (int i = 0; i < 16; i++)
        {
            // Segment i runs from angle a0 to a1, a sixteenth of a turn each, on a circle of
            // radius 28 in the xy plane. Segment 15 ends at 2π, back at the start.
            float a0 = i * MathHelper.TwoPi / 16f, a1 = (i + 1) * MathHelper.TwoPi / 16f;
            Vector3 p0 = new Vector3(MathF.Cos(a0), MathF.Sin(a0), 0) * 28f, p1 = new Vector3(MathF.Cos(a1), MathF.Sin(a1), 0) * 28f;
            // Each rim point is used on both rims, 1.2 either side of the wheel plane. Spokes run
            // from the axle to p0 on each rim.
            foreach (float z in new[] { -1.2f, 1.2f })
            {
                Props.Beam(m, p0 + new Vector3(0, 0, z), p1 + new Vector3(0, 0, z), 0.5f, new Color(235, 235, 240));   // rim
                Props.Beam(m, new Vector3(0, 0, z), p0 + new Vector3(0, 0, z), 0.2f, new Color(200, 200, 210));        // spoke
            }
            // A gondola hangs 0.6 to 3.4 below each rim point. If the wheel is placed at the
            // stand's axle height of 32, the lowest car, at p0.y = −28, clears the ground by 0.6.
            m.Box(p0 + new Vector3(-1.3f, -3.4f, -1.2f), p0 + new Vector3(1.3f, -0.6f, 1.2f), gondolas[i % gondolas.Length]);
        }
    });

    /// <summary>
    /// A striped, guyed mast, built once on first read.
    /// </summary>
    public static List<VertexPositionColorNormal> Mast => _mast ??= Make(m =>
    {
        // Nine segments 10 tall, 90 in all, alternate red and white with four sides each. Segment
        // i starts at radius 1.2 − 0.08i, and its last argument is the next segment's starting
        // radius, reaching 0.48 at the top.
        for (int i = 0; i < 9; i++)
            Props.Cylinder(m, new Vector3(0, i * 10f, 0), 1.2f - i * 0.08f, 10f, i % 2 == 0 ? new Color(210, 60, 50) : new Color(240, 240, 240), 4, 1.2f - (i + 1) * 0.08f);
        // Three guy anchors lie 30 from the foot and 120 degrees apart; (−15, ±26) is about 30 out
        // at 120 and 240 degrees. Each wire runs to height 60 on the mast.
        foreach ((float gx, float gz) in new[] { (30f, 0f), (-15f, 26f), (-15f, -26f) })
            Props.Beam(m, new Vector3(gx, 0, gz), new Vector3(0, 60, 0), 0.08f, new Color(60, 60, 60));
    });

    /// <summary>A bus shelter: posts, a roof, a glass back wall, a bench and a stop sign.</summary>
    public static List<VertexPositionColorNormal> BusStop => _busStop ??= Make(m =>
    {
        // The shelter faces +z. The posts and glass back wall are near z −0.7, the roof spans −1
        // to 0.6, the bench sits in front of the glass, and the sign stands to the right at x 2.2.
        var rail = new Color(60, 65, 72);
        foreach (float x in new[] { -2f, 2f })
            Props.Beam(m, new Vector3(x, 0, -0.7f), new Vector3(x, 2.5f, -0.7f), 0.1f, rail);
        m.Box(new Vector3(-2.1f, 2.5f, -1), new Vector3(2.1f, 2.65f, 0.6f), rail);
        // The glass sits 0.02 behind the post line and faces +z.
        m.Quad(new Vector3(-2f, 0.2f, -0.72f), new Vector3(2f, 0.2f, -0.72f), new Vector3(2f, 2.4f, -0.72f), new Vector3(-2f, 2.4f, -0.72f),
            new Color(150, 190, 210), Vector3.UnitZ);                                                  // glass
        m.Box(new Vector3(-1.5f, 0.45f, -0.6f), new Vector3(1.5f, 0.55f, -0.2f), new Color(120, 85, 60)); // bench
        m.Box(new Vector3(2.2f, 0f, -0.2f), new Vector3(2.3f, 2.8f, -0.1f), rail);                  // sign
        m.Box(new Vector3(2.0f, 2.2f, -0.3f), new Vector3(2.5f, 2.8f, 0f), new Color(30, 110, 200));
    });

    // ---------------------------------------------------------------- fields

    /// <summary>A row of tilted solar panels on posts — a lot of blue glass facing the sky.</summary>
    public static void SolarRow(MeshBuilder m, float length)
    {
        // The row runs along x and is centred on the origin. The panel rises from height 0.8 at z
        // 1.2 to 2.3 at z −0.8, a rise of 1.5 over a run of 2.
        Color panel = new(35, 55, 95), frame = new(180, 185, 190);
        // up is the panel normal. (0, 0.8, 0.6) has unit length and is at right angles to the
        // slope (0, 1.5, −2), since 0.8 × 1.5 − 0.6 × 2 = 0.
        var up = new Vector3(0, 0.8f, 0.6f);
        float a = -length / 2f, b = length / 2f;
        m.Quad(new Vector3(a, 0.8f, 1.2f), new Vector3(b, 0.8f, 1.2f), new Vector3(b, 2.3f, -0.8f), new Vector3(a, 2.3f, -0.8f), panel, up);
        // Frame strips are 0.06 wide, come every 2.1 and sit 0.01 in front of the panel; the loop
        // stops 0.5 short of the end.
        for (float x = a + 2.1f; x < b - 0.5f; x += 2.1f)
            m.Quad(new Vector3(x, 0.8f, 1.21f), new Vector3(x + 0.06f, 0.8f, 1.21f), new Vector3(x + 0.06f, 2.3f, -0.79f), new Vector3(x, 2.3f, -0.79f), frame, up);
        // A mid rail crosses the panel at its halfway height, about 1.55.
        m.Quad(new Vector3(a, 1.53f, 0.24f), new Vector3(b, 1.53f, 0.24f), new Vector3(b, 1.58f, 0.17f), new Vector3(a, 1.58f, 0.17f), frame, up);
        // Leg pairs come every 6, starting 1 in from the left: a short front leg to the low edge
        // and a tall back leg to the high edge.
        for (float x = a + 1; x < b; x += 6)
        {
            Props.Beam(m, new Vector3(x, 0, 1), new Vector3(x, 0.8f, 1), 0.1f, frame);
            Props.Beam(m, new Vector3(x, 0, -0.6f), new Vector3(x, 2.25f, -0.6f), 0.1f, frame);
        }
    }

    /// <summary>A vine row: a hedge of leaves between two end posts, sometimes with a grape bunch — the row runs along x.</summary>
    public static void VineRow(MeshBuilder m, float length, Color leaves, Random rng)
    {
        // The hedge is a Block from 0.4 to 1.25 high, 0.44 thick at the foot and 0.64 at the top,
        // darkened by a random 0 to 15%.
        float a = -length / 2, b = length / 2;
        m.Block(new[] { new Vector3(a, 0.4f, -0.22f), new Vector3(b, 0.4f, -0.22f), new Vector3(b, 0.4f, 0.22f), new Vector3(a, 0.4f, 0.22f),
            new Vector3(a, 1.25f, -0.32f), new Vector3(b, 1.25f, -0.32f), new Vector3(b, 1.25f, 0.32f), new Vector3(a, 1.25f, 0.32f) }, Color.Lerp(leaves, Color.Black, (float)rng.NextDouble() * 0.15f));
        foreach (float x in new[] { a, b })
            Props.Beam(m, new Vector3(x, 0, 0), new Vector3(x, 1.5f, 0), 0.12f, new Color(120, 95, 70));
        // Half the rows get one bunch at a random x along the row, on the +z side at 0.27 to 0.34,
        // just outside the leaves at that height.
        if (rng.NextDouble() < 0.5)
        {
            float x = a + (float)rng.NextDouble() * length;
            m.Box(new Vector3(x, 0.5f, 0.27f), new Vector3(x + 0.35f, 0.8f, 0.34f), new Color(90, 40, 90));
        }
    }

    /// <summary>A hot-air balloon standing over its basket: twelve gores in two alternating colours, with ropes
    /// from the wicker up to the envelope's mouth.</summary>
    public static void Balloon(MeshBuilder m, Color a, Color b)
    {
        // The envelope is centred at height 16. Ring 0 is the crown point at 24, and ring 7 is the
        // mouth.
        var centre = new Vector3(0, 16, 0);
        // Rings from the crown down, pinched in towards the mouth.
        Vector3 P(int ring, int gore)
        {
            // t runs from 0 to 1 over the seven rings, and u sweeps from straight up down to 63
            // degrees below the horizontal. From t 0.5 on, heights are stretched by 1.25, and from
            // t 0.6 on, the radius is pinched. Ring 4 is near the widest, with r about 8 close to
            // the centre's height; ring 7 has r about 1.6 at a height of about 7.1.
            float t = ring / 7f, u = MathF.PI / 2 - t * MathF.PI * 0.85f;
            float r = MathF.Cos(u) * 8f * (t > 0.6f ? 1 - (t - 0.6f) * 1.4f : 1), y = MathF.Sin(u) * 8f * (t > 0.5f ? 1.25f : 1);
            // Gore angles are twelfths of a turn. Gore 12 lands on the same angle as gore 0, which
            // closes the envelope.
            float a2 = gore * MathHelper.TwoPi / 12;
            return centre + new Vector3(MathF.Cos(a2) * r, y, MathF.Sin(a2) * r);
        }
        for (int r = 0; r < 7; r++)
            for (int g = 0; g < 12; g++)
            {
                // Even gores take a and odd gores take b; with twelve gores the two colours
                // alternate all the way round.
                Color c = g % 2 == 0 ? a : b;
                var p0 = P(r, g); var p1 = P(r, g + 1); var p2 = P(r + 1, g); var p3 = P(r + 1, g + 1);
                // The quad's normal is the direction from the centre to the panel's middle,
                // pointing outward.
                m.Quad(p0, p1, p3, p2, c, (p0 + p3) / 2 - centre);
            }
        // the wicker on the ground, ropes up to the mouth
        float mouthHeight = P(7, 0).Y;
        m.Box(new Vector3(-0.8f, 0, -0.8f), new Vector3(0.8f, 1.1f, 0.8f), new Color(140, 100, 60));
        // mouthHeight is about 7.1, and the ropes end there.
        foreach ((float bx, float bz) in new[] { (-.7f, -.7f), (.7f, -.7f), (.7f, .7f), (-.7f, .7f) })
            Props.Beam(m, new Vector3(bx, 1.1f, bz), new Vector3(bx * 2.4f, mouthHeight, bz * 2.4f), 0.05f, new Color(60, 50, 40));
    }

    /// <summary>A fruit tree: a trunk, a leafy crown and six fruit around it.</summary>
    public static void FruitTree(MeshBuilder m, Vector3 foot, float size, Color leaves, Color fruit, Random rng)
    {
        // Every part scales with size: the trunk is 1.2 size tall, and the crown centre is 2.1
        // size above the foot with radii of 1.4, 1.1 and 1.4 times size.
        Props.Cylinder(m, foot, 0.18f * size, 1.2f * size, new Color(100, 75, 55), 6, 0.12f * size);
        var centre = foot + new Vector3(0, 2.1f * size, 0);
        m.Blob(centre, new Vector3(1.4f, 1.1f, 1.4f) * size, leaves, rng.Next());
        for (int i = 0; i < 6; i++)
        {
            // Six fruit sit at random angles, 1.35 out from the crown centre horizontally and from
            // 0.4 below to 0.8 above it, all times size. Each fruit is a cube of side 0.24 size.
            float a = (float)rng.NextDouble() * MathF.PI * 2, y = (float)rng.NextDouble() * 1.2f - 0.4f;
            var p = centre + new Vector3(MathF.Cos(a) * 1.35f, y, MathF.Sin(a) * 1.35f) * size;
            m.Box(p - new Vector3(0.12f) * size, p + new Vector3(0.12f) * size, fruit);
        }
    }

    /// <summary>A jetty — posts sunk in the lake, a plank deck on top.</summary>
    public static void Jetty(MeshBuilder m, float length, float deck)
    {
        // The deck is 2.4 wide and 0.25 thick, with its top at height deck, and runs from z 0 out
        // to length.
        var wood = new Color(140, 110, 80);
        m.Box(new Vector3(-1.2f, deck - 0.25f, 0), new Vector3(1.2f, deck, length), wood);
        // Post pairs come every 3 from z 1, reaching from 4 below the deck to 0.6 above it. For a
        // length of 10 they stand at z 1, 4 and 7.
        for (float z = 1; z < length; z += 3)
            foreach (float x in new[] { -1.1f, 1.1f })
                Props.Beam(m, new Vector3(x, deck - 4f, z), new Vector3(x, deck + 0.6f, z), 0.2f, Color.Lerp(wood, Color.Black, 0.25f));
    }

    /// <summary>An overpass along x: a concrete deck with asphalt, parapets with posts along both edges,
    /// and four piers down to the ground.</summary>
    public static void Overpass(MeshBuilder m, float span, float clear)
    {
        // clear is the height of the deck's underside. The concrete deck is 1.4 thick and 10 wide
        // across z, topped by a 0.05 layer of asphalt.
        float deck = clear + 1.4f;
        m.Box(new Vector3(-span / 2, clear, -5f), new Vector3(span / 2, deck, 5f), Concrete);
        m.Box(new Vector3(-span / 2, deck, -5f), new Vector3(span / 2, deck + 0.05f, 5f), new Color(70, 72, 78));
        foreach (float z in new[] { -5f, 5f })
        {
            // Parapets 0.5 thick and 1.1 tall run along each edge. Posts 7 tall come every 25,
            // starting 10 in from the −x end; for a span of 80 they stand at x −30, −5 and 20.
            m.Box(new Vector3(-span / 2, deck, z - 0.25f), new Vector3(span / 2, deck + 1.1f, z + 0.25f), Color.Lerp(Concrete, Color.White, 0.2f));
            for (float x = -span / 2 + 10; x < span / 2; x += 25)
                Props.Beam(m, new Vector3(x, deck, z), new Vector3(x, deck + 7, z), 0.2f, DarkSteel);
        }
        // Four piers, each 2.4 by 7, run from 6 below ground up to the deck underside: two at x ±9
        // and two 6 in from each end. For a span of 80 they stand at −34, −9, 9 and 34; at a span
        // of 30 the end piers fall on the inner ones.
        foreach (float x in new[] { -9f, 9f, -span / 2 + 6, span / 2 - 6 })
            m.Box(new Vector3(x - 1.2f, -6, -3.5f), new Vector3(x + 1.2f, clear, 3.5f), Color.Lerp(Concrete, Color.Black, 0.08f));
    }

    /// <summary>
    /// Runs the build action on a new MeshBuilder and returns its Vertices list. Each cached
    /// landmark property calls it once.
    /// </summary>
    static List<VertexPositionColorNormal> Make(Action<MeshBuilder> build)
    {
        var m = new MeshBuilder();
        build(m);
        return m.Vertices;
    }
}

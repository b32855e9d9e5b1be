/*
 * Builds the static scenery meshes for a set of Copenhagen set pieces: a winding orange bicycle
 * deck with riders, a painted gateway whose arch carries lettering, a planetarium drum, a brick
 * castle behind water, and swans with swan boats. Each property runs a builder callback through
 * Make on first read and stores the result in its backing field with ??=, so the geometry is built
 * once and the same list is returned afterwards. Every piece is assembled from the builder's
 * primitives plus the Props and CityParts helpers, in local coordinates with Y up.
 */
using System;
using System.Collections.Generic;
using PelveRen.Arcade.Games.SkyRings;
using Microsoft.Xna.Framework;

namespace PelveRen.Arcade.Games.OpenRoad;

public static partial class Circuits
{
    /// <summary>
    /// The deck is 36 segments; segment i spans path parameters i/36 to (i+1)/36, so the deck
    /// covers SnakePath from 0 to 1.
    /// </summary>
    static List<VertexPositionColorNormal> CphBicycleSnake =>
        _cphSnake ??= Make(m =>
        {
            // The orange deck winding along the path: white railings each side, piers below
            // and a tall post every sixth segment.
            Color red = new(225, 95, 40);
            Color white = new(235, 235, 232);
            for (int i = 0; i < 36; i++)
            {
                Vector3 a = SnakePath(i / 36f), b = SnakePath((i + 1) / 36f);
                // The direction is flattened to the XZ plane, so the side offset stays horizontal
                // even where the path climbs.
                Vector3 f = Vector3.Normalize(new Vector3(b.X - a.X, 0, b.Z - a.Z));
                // Rotating the forward vector 90° in XZ gives the perpendicular; the 2.2 scale
                // makes the deck 4.4 wide.
                Vector3 side = new Vector3(-f.Z, 0, f.X) * 2.2f;
                // The Block takes the four bottom corners and then the same four raised by .35,
                // giving a slab .35 thick.
                m.Block(new[] { a - side, b - side, b + side, a + side,
                    a - side + new Vector3(0, .35f, 0), b - side + new Vector3(0, .35f, 0),
                    b + side + new Vector3(0, .35f, 0), a + side + new Vector3(0, .35f, 0) }, red);
                // The 1.05 factor sets each railing just outside the deck edge, 2.31 from the
                // centre line.
                foreach (float s in new[] { -1.05f, 1.05f })
                {
                    // The top rail runs the length of the segment at height 1.4.
                    Props.Beam(m, a + side * s + new Vector3(0, 1.4f, 0), b + side * s + new Vector3(0, 1.4f, 0), .07f, white);
                    // A baluster stands at each segment's start, from the deck top at .35 up to
                    // the rail.
                    Props.Beam(m, a + side * s + new Vector3(0, .35f, 0), a + side * s + new Vector3(0, 1.4f, 0), .05f, white);
                }
                // Piers fall on i = 0, 3, …, 33, which gives 12 piers, each reaching 3.5 below the
                // deck.
                if (i % 3 == 0)
                    Props.Beam(m, a + new Vector3(0, -3.5f, 0), a, .45f, white);
                // i % 6 == 3 picks i = 3, 9, 15, 21, 27 and 33, so six tall posts stand on the
                // positive side only, rising from the rail at 1.4 to 4.2.
                if (i % 6 == 3)
                    Props.Beam(m, a + side * 1.05f + new Vector3(0, 1.4f, 0), a + side * 1.05f + new Vector3(0, 4.2f, 0), .08f, white);
            }
            // Four riders on the deck, each facing the way of their lane.
            foreach ((float s, bool right) in new[] { (.22f, false), (.47f, true), (.62f, false), (.8f, true) })
            {
                Vector3 p = SnakePath(s), n = SnakePath(s + .01f);
                // Heading comes from a sample .01 further along; riders marked right have it
                // reversed so they face back along the path.
                Vector3 f = Vector3.Normalize(new Vector3(n.X - p.X, 0, n.Z - p.Z)) * (right ? -1 : 1);
                var mb = new MeshBuilder();
                // The rider is built in its own builder at local X ±.8, so that offset turns with
                // the rider's heading.
                CphRider(mb, new Vector3(right ? -.8f : .8f, .35f, 0), right ? new Color(200, 60, 50) : new Color(40, 50, 70),
                    new Color(30, 30, 34), new Color(40, 40, 50), new Color(200, 170, 110), !right, right);
                // Atan2(f.X, f.Z) is the yaw that turns local +Z onto f; the rotation is applied
                // before the translation to p.
                Props.Append(m, mb.Vertices, Matrix.CreateRotationY(MathF.Atan2(f.X, f.Z)) * Matrix.CreateTranslation(p));
            }
        });

    static List<VertexPositionColorNormal> CphChristiania =>
        _cphChristiania ??= Make(m =>
        {
            Color trunk = new(110, 80, 55);
            Color[] paints = { new(220, 60, 50), new(250, 200, 40), new(60, 150, 80), new(50, 90, 190),
                new(150, 70, 170), new(240, 130, 40), new(40, 170, 190) };
            // Walls each side of the gateway, painted with coloured panels.
            foreach (float side in new[] { -1f, 1f })
            {
                // The two walls span x 3.5 to 22 and −22 to −3.5, leaving a 7-wide opening for the
                // gateway, with their front faces at z = 0.
                m.Box(new Vector3(side > 0 ? 3.5f : -22, -2, -1), new Vector3(side > 0 ? 22 : -3.5f, 3.6f, 0), new Color(190, 180, 160));
                for (int r = 0; r < 9; r++)               // painted panels along the wall
                {
                    // Nine panels, each 2 wide, start at 3.7 or −21.8 and end at 21.7 or −3.8,
                    // inside the wall's ends.
                    float x = (side > 0 ? 3.7f : -21.8f) + r * 2f;
                    float x2 = x + 2f;
                    // The modulo terms give each panel its own bottom and top; for r = 1, y = 0.3
                    // + 2·0.3 = 0.9 and y2 = 2.2 + 3·0.35 = 3.25.
                    float y = 0.3f + (r * 7 % 5) * 0.3f, y2 = 2.2f + (r * 3 % 4) * 0.35f;
                    // At z = .03 the panel sits just in front of the wall face; its bottom rises
                    // .4 to the right and its top drops .5 to the left.
                    m.Quad(new Vector3(x, y, .03f), new Vector3(x2, y + .4f, .03f),
                        new Vector3(x2, y2, .03f), new Vector3(x, y2 - .5f, .03f),
                        paints[(r + (side > 0 ? 3 : 0)) % paints.Length], Vector3.UnitZ);
                }
            }
            // The gateway: two wooden posts under a dark arch.
            foreach (float side in new[] { -3.4f, 3.4f })
                m.Box(new Vector3(side - .3f, -1, -.3f), new Vector3(side + .3f, 5.6f, .3f), trunk);
            // Ten slices cover angles 0 to π; x = −cos·3.7 runs from −3.7 to 3.7, and the arch is
            // 1.2 tall and .3 deep.
            for (int i = 0; i < 10; i++)
            {
                float a = i * MathF.PI / 10, b = (i + 1) * MathF.PI / 10;
                m.Block(new[] {
                    new Vector3(-MathF.Cos(a) * 3.7f, 5.2f + MathF.Sin(a) * 1.3f, -.15f),
                    new Vector3(-MathF.Cos(b) * 3.7f, 5.2f + MathF.Sin(b) * 1.3f, -.15f),
                    new Vector3(-MathF.Cos(b) * 3.7f, 5.2f + MathF.Sin(b) * 1.3f, .15f),
                    new Vector3(-MathF.Cos(a) * 3.7f, 5.2f + MathF.Sin(a) * 1.3f, .15f),
                    new Vector3(-MathF.Cos(a) * 3.7f, 6.4f + MathF.Sin(a) * 1.3f, -.15f),
                    new Vector3(-MathF.Cos(b) * 3.7f, 6.4f + MathF.Sin(b) * 1.3f, -.15f),
                    new Vector3(-MathF.Cos(b) * 3.7f, 6.4f + MathF.Sin(b) * 1.3f, .15f),
                    new Vector3(-MathF.Cos(a) * 3.7f, 6.4f + MathF.Sin(a) * 1.3f, .15f) }, new Color(30, 40, 35));
            }
            {
                // The name along the arch in coloured letters on the dark ground.
                Color[] gl = { new(240, 60, 50), new(250, 210, 40), new(90, 200, 90), new(250, 140, 40), new(80, 160, 240) };
                // Each letter takes its column count plus one spacing column, at .13 per cell;
                // halving the total centres the word on x = 0.
                string txt = "CHRISTIANIA"; float width = 0;
                foreach (char letter in txt) width += (CphLetters[letter][0].Length + 1) * .13f;
                float xc = -width / 2;
                for (int li = 0; li < txt.Length; li++)
                {
                    string[] pat = CphLetters[txt[li]];
                    // px is the letter's centre, used to find the arch height above it.
                    float px = xc + pat[0].Length * .13f / 2;
                    // Solving −cos(a)·3.7 = px for a gives the arch's underside height at that x,
                    // and the clamp keeps Acos inside its domain; at px = 0, a = π/2 and y = 5.45
                    // + 1.3 = 6.75.
                    float y = 5.45f + MathF.Sin(MathF.Acos(Math.Clamp(-px / 3.7f, -1, 1))) * 1.3f;
                    for (int row = 0; row < 5; row++)
                        for (int col = 0; col < pat[row].Length; col++)
                            if (pat[row][col] == '#')
                            {
                                // Row 0 is the top of the pattern, so (4 − row) turns rows into
                                // heights.
                                float cx = xc + col * .13f, cy = y + (4 - row) * .13f;
                                // At z = .17 the letters sit just in front of the arch face at
                                // .15.
                                m.Quad(new Vector3(cx, cy, .17f), new Vector3(cx + .13f, cy, .17f),
                                    new Vector3(cx + .13f, cy + .13f, .17f), new Vector3(cx, cy + .13f, .17f),
                                    gl[li % gl.Length], Vector3.UnitZ);
                            }
                    // The cursor advances by the letter width plus the spacing column, matching
                    // the width sum above.
                    xc += (pat[0].Length + 1) * .13f;
                }
            }
            // A dirt path running in through the gateway.
            m.Box(new Vector3(-3, -.3f, -40), new Vector3(3, .05f, 0), new Color(150, 130, 100));
            // Woodland beyond the gateway: slender trunks and big canopies.
            foreach ((float fx, float fz, float ch) in new[] {
                (-9, -10, 4.5f), (8, -14, 5), (-14, -26, 5.5f), (12, -30, 4.8f), (2, -36, 5f), (-4, -20, 3.5f) })
            {
                Props.Beam(m, new Vector3(fx, 0, fz), new Vector3(fx, ch, fz), .4f, new Color(90, 70, 55));
                m.Blob(new Vector3(fx, ch + 2.6f, fz), new Vector3(ch * .7f, 2.8f, ch * .7f),
                    new Color(80, 130, 60), (int)(fx * fz));
            }
            // Buildings beyond the gateway: a brown one, and a yellow one with a blue mural.
            m.Box(new Vector3(6, -1, -26), new Vector3(16, 5, -18), new Color(120, 85, 55));
            // The first five arguments match the brown box's x and z extents and its top at 5.
            CityParts.Roof(m, 6, 16, -26, -18, 5, 3f, .4f, new Color(60, 60, 58));
            m.Box(new Vector3(-17, -1, -18), new Vector3(-8, 4.5f, -11), new Color(230, 200, 60));
            // The mural sits at z = −10.95, just in front of the yellow building's face at −11.
            m.Quad(new Vector3(-16, 1, -10.95f), new Vector3(-9, 1.5f, -10.95f),
                new Vector3(-9, 3.8f, -10.95f), new Vector3(-16, 3.2f, -10.95f), new Color(60, 120, 200), Vector3.UnitZ);
            CityParts.Roof(m, -17, -8, -18, -11, 4.5f, 2.5f, .4f, new Color(150, 60, 50));
        });

    static List<VertexPositionColorNormal> CphPlanetarium =>
        _cphPlanetarium ??= Make(m =>
        {
            // A drum of pale and patina panels under a conical roof, with low blocks beside it.
            var C = new Vector3(0, 0, -16);
            var c = new DrumCentre { c = C };
            Color pale = new(196, 176, 150), patina = new(150, 130, 112);
            for (int i = 0; i < 24; i++)
            {
                // There are 24 panels of 15° each; the angles feed PlanetariumRimHeight so the rim
                // height can vary around the drum.
                float a0 = i * MathHelper.TwoPi / 24, a1 = (i + 1) * MathHelper.TwoPi / 24;
                // The offsets from the centre at the panel's two edges are summed into an outward
                // normal through the panel's middle.
                Vector3 o0 = DrumPoint(i, 0, ref c) - C, o1 = DrumPoint(i + 1, 0, ref c) - C;
                // Each wall panel runs from height −3 up to the rim, and every third panel is
                // patina, which makes 8 of 24.
                m.Quad(DrumPoint(i, -3, ref c), DrumPoint(i + 1, -3, ref c), DrumPoint(i + 1, PlanetariumRimHeight(a1), ref c), DrumPoint(i, PlanetariumRimHeight(a0), ref c),
                    i % 3 == 0 ? patina : pale, o0 + o1);
                // the roof rising from the rim to its apex
                m.Triangle(C + new Vector3(0, 26, 0), DrumPoint(i, PlanetariumRimHeight(a0), ref c), DrumPoint(i + 1, PlanetariumRimHeight(a1), ref c), new Color(60, 72, 86), new Vector3(0, 1, .3f));
            }
            // The low blocks stand in front of the drum, on z 0 to 8.
            m.Box(new Vector3(-12, -3, 0), new Vector3(12, 2.5f, 8), new Color(170, 165, 158));
            m.Box(new Vector3(-8, 2.5f, -1), new Vector3(8, 9, 5), new Color(120, 150, 170));
            // The pale slab overhangs the block below by .3 on each side.
            m.Box(new Vector3(-8.3f, 9, -1.3f), new Vector3(8.3f, 9.4f, 5.3f), new Color(230, 230, 228));
        });

    static List<VertexPositionColorNormal> CphRosenborg =>
        _cphRosenborg ??= Make(m =>
        {
            // The brick castle behind the water: a granite quay and jetty in front, sandstone
            // bands, three gabled dormers on the slate roof, a tower with a copper spire, three
            // round corner towers, and trees about the grounds.
            Color sand = new(225, 205, 160), slate = new(66, 74, 80), dark = new(55, 60, 66);
            // Water fills z 8 to 20 with its surface at .1; the quay edge and the jetty stand
            // above it.
            m.Box(new Vector3(-50, -3, 8), new Vector3(50, .1f, 20), CphWater);
            m.Box(new Vector3(-50, -3, 20), new Vector3(50, .6f, 21.2f), CphGranite);
            // The jetty crosses the water from 8 to 21, reaching the quay, and stands 1.1 high.
            m.Box(new Vector3(-4, 0, 8), new Vector3(4, 1.1f, 21), CphGranite);
            m.Box(new Vector3(-26, -3, -12), new Vector3(26, 22, 6), DanishBrick);
            // The sandstone bands are .2 larger than the walls on each side, so they stand proud
            // of the brick.
            foreach (float h in new[] { 5.5f, 11f, 16.5f })
                m.Box(new Vector3(-26.2f, h, -12.2f), new Vector3(26.2f, h + .6f, 6.2f), sand);
            Windows(m, -25, 25, 1.4f, 21, 6.05f, 3.4f, 5.5f, 1.4f, 3, dark);
            // The eaves at height 22 overhang the walls by .4; the ridge at 34 is narrowed to ±24
            // and only .2 deep, which gives a hipped roof.
            m.Block(new[] {
                new Vector3(-26, 22, -12.4f), new Vector3(26, 22, -12.4f), new Vector3(26, 22, 6.4f), new Vector3(-26, 22, 6.4f),
                new Vector3(-24, 34, -3.1f), new Vector3(24, 34, -3.1f), new Vector3(24, 34, -2.9f), new Vector3(-24, 34, -2.9f) }, slate);
            // The dormers at x −15, 0 and 15 reach z 6.2, past the wall face at 6.
            foreach (float x in new[] { -15f, 0f, 15f })
            {
                // a gabled dormer with scrolls each side and a finial
                m.Box(new Vector3(x - 4, 22, 3.6f), new Vector3(x + 4, 30, 6.2f), DanishBrick);
                Pediment(m, x - 4, x + 4, 30, 4, 3.6f, 6.2f, DanishBrick);
                foreach (float s in new[] { -1f, 1f })
                    m.Blob(new Vector3(x + s * 4, 27, 6), new Vector3(.6f, 1.2f, .4f), sand, (int)x);
                m.Cone(new Vector3(x, 34, 5), .5f, 2.4f, 6, sand, 0);
                // The window at z 6.25 sits just in front of the dormer face.
                m.Quad(new Vector3(x - 1, 24, 6.25f), new Vector3(x + 1, 24, 6.25f),
                    new Vector3(x + 1, 27.5f, 6.25f), new Vector3(x - 1, 27.5f, 6.25f), dark, Vector3.UnitZ);
            }
            // The tower: banded brick over an arched gate, stacked copper domes and a gilt-tipped spire.
            var t = new Vector3(-22, 0, 9);
            // The tower occupies x −27 to −17 and z 4 to 14, covering the castle's front-left
            // corner.
            m.Box(t + new Vector3(-5, -3, -5), t + new Vector3(5, 30, 5), DanishBrick);
            foreach (float h in new[] { 8f, 16f, 24f })
                m.Box(t + new Vector3(-5.2f, h, -5.2f), t + new Vector3(5.2f, h + .6f, 5.2f), sand);
            ParisArch(m, t + new Vector3(0, 0, 5), Vector3.UnitX, 2.8f, 3.4f, Vector3.UnitZ, dark, false);
            CityParts.Dome(m, t + new Vector3(0, 30, 0), 5.6f, 4f, Copper, 8, 3);
            Props.Cylinder(m, t + new Vector3(0, 33.5f, 0), 2.4f, 4f, Copper, 8, 2f);
            CityParts.Dome(m, t + new Vector3(0, 37.5f, 0), 2.6f, 2.4f, Copper, 8, 2);
            // The vertical offsets chain together: 39.6 + 3 = 42.6, where the cone starts, and
            // 42.6 + 14 = 56.6, where the gilt ball sits.
            Props.Cylinder(m, t + new Vector3(0, 39.6f, 0), 1.2f, 3f, Copper, 8, 1f);
            m.Cone(t + new Vector3(0, 42.6f, 0), 1.2f, 14f, 8, Copper, 0);
            m.Blob(t + new Vector3(0, 56.6f, 0), new Vector3(.4f, .4f, .4f), Gilt, 3);
            // round corner towers with copper caps
            foreach ((float x, float z) in new[] { (26f, 6f), (26f, -12f), (-26f, -12f) })
            {
                // The cylinders start at −3 and are 31 tall, ending at 28, where the caps begin.
                Props.Cylinder(m, new Vector3(x, -3, z), 3f, 31f, DanishBrick, 8, -1f);
                CityParts.Dome(m, new Vector3(x, 28, z), 3.2f, 2.6f, Copper, 8, 2);
                Props.Cylinder(m, new Vector3(x, 30.4f, z), 1.2f, 2.5f, Copper, 8, .9f);
                m.Cone(new Vector3(x, 32.9f, z), 1f, 8f, 8, Copper, 0);
            }
            // Seven trees stand around the castle, some of them in front of the quay.
            foreach ((float x, float z) in new[] { (-42f, -6f), (38f, -4f), (-44f, 14f), (42f, 30f), (-38f, 34f), (34f, -20f), (-36f, -24f) })
            {
                Props.Beam(m, new Vector3(x, 0, z), new Vector3(x, 6, z), .6f, new Color(90, 70, 55));
                m.Blob(new Vector3(x, 9.5f, z), new Vector3(5, 4.4f, 5), new Color(70, 125, 60), (int)(x + z));
            }
        });

    static List<VertexPositionColorNormal> CphSwans =>
        _cphSwans ??= Make(m =>
        {
            // Three swans on the water, and two big swan boats on their hulls.
            Color white = new(248, 248, 246);
            // The first three entries are swans near full size; the two with grow 2.6 are the swan
            // boats.
            foreach ((float x, float z, float grow) in new[] { (0, 0f, 1f), (3, 2f, .9f), (-4, 5f, 1f),
                                                               (16, -10f, 2.6f), (-18, -6f, 2.6f) })
            {
                Vector3 o = new Vector3(x, 0, z);
                // The hull appears only when grow is above 2; at 2.6 it is 6.24 long, 4.68 wide
                // and its top is at .52.
                if (grow > 2) m.Box(o + new Vector3(-1.2f, -.6f, -.9f) * grow, o + new Vector3(1.2f, .2f, .9f) * grow, new Color(240, 240, 238));
                // Every offset and size is scaled by grow around o, so a boat is the same swan
                // enlarged; the neck, head and beak all extend toward +X, so every swan faces that
                // way.
                m.Blob(o + new Vector3(0, .2f, 0) * grow, new Vector3(.6f, .35f, .35f) * grow, white, (int)x);    // back
                Props.Beam(m, o + new Vector3(.4f, .3f, 0) * grow, o + new Vector3(.65f, 1.15f, 0) * grow, .13f * grow, white);   // neck
                m.Blob(o + new Vector3(.75f, 1.2f, 0) * grow, new Vector3(.16f, .1f, .1f) * grow, white, 2);                 // head
                Props.Beam(m, o + new Vector3(.85f, 1.18f, 0) * grow, o + new Vector3(1f, 1.12f, 0) * grow, .06f * grow, new Color(230, 120, 40)); // beak
            }
        });
}

/*
 * Builds the static meshes for a group of New York landmarks: the Bow Bridge lake and fountain
 * terrace, the bronze bull, the stepped stair sculpture, two glass towers on a podium, and the
 * ferry. Each property uses ??=, so the lambda passed to Make runs only while its backing field is
 * null, and later reads return the same list. Each lambda adds geometry to the builder m, through
 * its Quad, Box, Block, Blob and Triangle calls and through helpers such as Props.Beam, NyFlat and
 * NyPerson. Every Random has a fixed seed, so scattered stones, figures and headings land in the
 * same places on every build.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using PelveRen.Arcade.Games.SkyRings;

namespace PelveRen.Arcade.Games.OpenRoad;

public static partial class Circuits
{
    // Central Park: the lake spanned by the Bow Bridge, with willows on the shore,
    // strollers on the deck and rowboats on the water, plus a round fountain with
    // a copper statue on the paved terrace to the east.
    private static List<VertexPositionColorNormal> NyBowBridge => _nyBowBridge ??= Make(m =>
    {
        var pond = new Color(72, 118, 120);
        var stone = new Color(236, 228, 208);
        var stoneD = new Color(150, 142, 128);
        // The fixed seed 7 feeds the stone jitter and sizes, the willows and the planter blobs, in
        // that order. Reordering those calls changes every later value.
        var rng = new Random(7);
        NyFlat(m, new Vector3(-12, 0.8f, -21), 30, 10, pond, 16);
        // This rectangle joins the two NyFlat pools centred at (-12,-21) and (-16,-61). It spans z
        // -24 to -52, the stretch the bridge crosses at z -38.
        m.Quad(new Vector3(-38, 0.8f, -24), new Vector3(4, 0.8f, -24), new Vector3(4, 0.8f, -52), new Vector3(-38, 0.8f, -52), pond, Vector3.UnitY);
        NyFlat(m, new Vector3(-16, 0.8f, -61), 36, 14, pond, 16);
        for (int i = 0; i < 30; i++)
        {
            // Even i places a stone on the northern ring (30.5 by 10.5 around (-12,-21)) and odd i
            // on the southern ring (36.5 by 14.5 around (-16,-61)). Each angle is jittered by up
            // to 0.2 rad. For i=0, a is about 0 to 0.2, which gives p near (18.5, 0.6, -21), and
            // that stone is kept.
            float a = i * MathHelper.TwoPi / 30 + (float)rng.NextDouble() * 0.2f;
            var p = i % 2 == 0
                ? new Vector3(-12 + MathF.Cos(a) * 30.5f, 0.6f, -21 + MathF.Sin(a) * 10.5f)
                : new Vector3(-16 + MathF.Cos(a) * 36.5f, 0.6f, -61 + MathF.Sin(a) * 14.5f);
            // Stones whose z falls between -26 and -50 are skipped, so none sit in the channel
            // under the bridge.
            if (!(p.Z < -26 && p.Z > -50))
                m.Blob(p, new Vector3(1.4f, 0.7f, 1.2f) * (0.7f + (float)rng.NextDouble() * 0.8f), stoneD, rng.Next());
        }
        foreach (var (x, z) in new[] { (-46f, -18f), (21f, -30f), (15f, -43f), (-51f, -35f), (-56f, -56f), (22f, -64f), (-30f, -80f) })
            CityParts.Tree(m, new Vector3(x, 0, z), CityTree.Willow, 1.5f, rng, Color.Green);
        // With xc=-17 and half=23, the span runs from x=-40 to x=6, which matches the twelve
        // segments and the two abutments below.
        var b = new BridgeSpan { xc = -17, half = 23f };
        for (int i = 0; i < 12; i++)
        {
            // There are twelve equal segments of 46/12 ≈ 3.83 units. For i=0, x0=-40 and
            // x1≈-36.17.
            float x0 = -40f + i * 46f / 12, x1 = -40f + (i + 1) * 46f / 12;
            // The deck slab is 0.3 thick and follows ParabolaHigh at both ends of the segment. It
            // spans z -40.4 to -35.6, a 4.8-wide deck centred on z -38.
            m.Block(new[] { new Vector3(x0, ParabolaHigh(x0, ref b) - 0.3f, -40.4f), new Vector3(x1, ParabolaHigh(x1, ref b) - 0.3f, -40.4f), new Vector3(x1, ParabolaHigh(x1, ref b) - 0.3f, -35.6f), new Vector3(x0, ParabolaHigh(x0, ref b) - 0.3f, -35.6f),
                                  new Vector3(x0, ParabolaHigh(x0, ref b),          -40.4f), new Vector3(x1, ParabolaHigh(x1, ref b),          -40.4f), new Vector3(x1, ParabolaHigh(x1, ref b),          -35.6f), new Vector3(x0, ParabolaHigh(x0, ref b),          -35.6f) },
                stone, new Color(150, 118, 88));
            foreach (float z in new[] { -40.4f, -35.6f })
            {
                // The normal points away from the deck centreline z=-38: -1 on the z=-40.4 face
                // and +1 on the z=-35.6 face.
                var n = new Vector3(0, 0, MathF.Sign(z - -38));
                // This fascia fills each side from the lower arch curve up to the underside of the
                // deck.
                m.Quad(new Vector3(x0, ParabolaLow(x0, ref b), z), new Vector3(x1, ParabolaLow(x1, ref b), z), new Vector3(x1, ParabolaHigh(x1, ref b) - 0.3f, z), new Vector3(x0, ParabolaHigh(x0, ref b) - 0.3f, z), Color.Lerp(stone, Color.Black, 0.12f), n);
                // The arch rib is pushed 0.1 outward along the face normal so it sits proud of the
                // fascia.
                Props.Beam(m, new Vector3(x0, ParabolaLow(x0, ref b), z + n.Z * 0.1f), new Vector3(x1, ParabolaLow(x1, ref b), z + n.Z * 0.1f), 0.35f, stone);
                // The handrail runs 1.1 above the deck. A post stands at each segment's x0, and
                // the two thin diagonals cross to form an X in each railing panel.
                Props.Beam(m, new Vector3(x0, ParabolaHigh(x0, ref b) + 1.1f, z), new Vector3(x1, ParabolaHigh(x1, ref b) + 1.1f, z), 0.16f, stone);
                Props.Beam(m, new Vector3(x0, ParabolaHigh(x0, ref b), z), new Vector3(x0, ParabolaHigh(x0, ref b) + 1.1f, z), 0.16f, stone);
                Props.Beam(m, new Vector3(x0, ParabolaHigh(x0, ref b) + 0.1f, z), new Vector3(x1, ParabolaHigh(x1, ref b) + 1f, z), 0.07f, stone);
                Props.Beam(m, new Vector3(x0, ParabolaHigh(x0, ref b) + 1, z), new Vector3(x1, ParabolaHigh(x1, ref b) + 0.1f, z), 0.07f, stone);
            }
        }
        foreach (float x in new[] { -40f, 6f })
        {
            // Each abutment extends 6 units outward, away from xc. At x=-40 it covers -46..-40,
            // and at x=6 it covers 6..12. Its top meets the deck underside.
            m.Box(new Vector3(x - (x < b.xc ? 6 : 0), -0.5f, -41.4f), new Vector3(x + (x < b.xc ? 0 : 6), ParabolaHigh(x, ref b) - 0.3f, -34.6f), stoneD);
            foreach (float z in new[] { -40.4f, -35.6f })
            {
                // A stone post, a dark urn and a green planting blob stand at each of the four
                // deck-end corners.
                Props.Beam(m, new Vector3(x, ParabolaHigh(x, ref b), z), new Vector3(x, ParabolaHigh(x, ref b) + 1.2f, z), 0.3f, stone);
                Props.Cylinder(m, new Vector3(x, ParabolaHigh(x, ref b) + 1.2f, z), 0.3f, 0.7f, new Color(60, 66, 62), 8, 0.6f);
                m.Blob(new Vector3(x, ParabolaHigh(x, ref b) + 2, z), new Vector3(0.6f, 0.4f, 0.6f), new Color(70, 130, 60), rng.Next());
            }
        }
        // The strollers' feet take their height from ParabolaHigh, so they stand on the curved
        // deck.
        NyPerson(m, new Vector3(-20, ParabolaHigh(-20, ref b), -37.2f), 0.4f, 6, sitting: false);
        NyPerson(m, new Vector3(-19.4f, ParabolaHigh(-19.4f, ref b), -37.4f), 0.2f, 13, sitting: false);
        NyPerson(m, new Vector3(-8, ParabolaHigh(-8, ref b), -39), 2.6f, 22, sitting: false);
        // Each tuple gives a rowboat's x, z and heading in radians.
        foreach (var (x, z, a) in new[] { (-22f, -16f, 0.4f), (-4f, -64f, 2.2f), (-36f, -60f, 1.1f) })
        {
            // The rotation is applied before the translation, so the hull turns about its own
            // centre and then moves to the water level of 0.8.
            var wm = Matrix.CreateRotationY(a) * Matrix.CreateTranslation(x, 0.8f, z);
            var d = new Color(60, 110, 80);
            NyBox(m, wm, new Vector3(-1.6f, -0.2f, -0.6f), new Vector3(1.6f, 0.35f, 0.6f), d);
            // The rower sits 0.25 up in boat space and faces across the hull (a + π/2). The seed
            // (int)(x*3+100) gives 34 for x=-22.
            NyPerson(m, Vector3.Transform(new Vector3(0, 0.25f, 0), wm), a + MathHelper.PiOver2, (int)(x * 3 + 100), sitting: true);
        }
        var paving = new Color(214, 194, 160);
        var copper = new Color(82, 112, 96);
        // The terrace slab covers x 14..40 and z -28..-2 and is 0.14 high. The beam forms a
        // parapet along its z=-28 edge.
        m.Box(new Vector3(14, 0, -28), new Vector3(40, 0.14f, -2), paving);
        Props.Beam(m, new Vector3(14, 0.7f, -28), new Vector3(40, 0.7f, -28), 0.6f, paving);
        var c = new Vector3(27, 0.14f, -15);
        // The basin rim has radius 6.4. The water disc of radius 5.9 sits 0.6 up, inside it.
        Props.Cylinder(m, c, 6.4f, 0.7f, paving, 18, topRadius: -1);
        NyFlat(m, c + new Vector3(0, 0.6f, 0), 5.9f, 5.9f, new Color(90, 140, 150), 18);
        // The pedestal pieces stack end to end: 0 to 2.4, then 2.4 + 0.6 = 3.0, then 3.0 + 1.9 =
        // 4.9, then 4.9 + 0.4 = 5.3, where the figure's torso block begins.
        Props.Cylinder(m, c, 1.4f, 2.4f, paving, 10, topRadius: -1);
        Props.Cylinder(m, c + new Vector3(0, 2.4f, 0), 0.6f, 0.6f, copper, 10, topRadius: 3.2f);
        Props.Cylinder(m, c + new Vector3(0, 3.0f, 0), 0.45f, 1.9f, copper, 8, topRadius: -1);
        Props.Cylinder(m, c + new Vector3(0, 4.9f, 0), 0.4f, 0.4f, copper, 8, topRadius: 1.6f);
        m.Block(new[] { c + new Vector3(-0.45f, 5.3f, -.4f), c + new Vector3(0.45f, 5.3f, -.4f), c + new Vector3(0.45f, 5.3f, .4f), c + new Vector3(-0.45f, 5.3f, .4f),
                        c + new Vector3(-0.25f, 7, -.22f), c + new Vector3(.25f, 7, -.22f), c + new Vector3(.25f, 7, .22f), c + new Vector3(-.25f, 7, .22f) }, copper);
        m.Blob(c + new Vector3(0, 7.3f, 0), new Vector3(.22f, .28f, .22f), copper, 3);
        // The two wing triangles mirror across z with s = ±1 and share the +X normal.
        foreach (float s in new[] { -1f, 1f })
            m.Triangle(c + new Vector3(0, 6.6f, s * .15f), c + new Vector3(0, 8.4f, s * 1.3f), c + new Vector3(0, 5.6f, s * 1.1f), copper, Vector3.UnitX);
        Props.Beam(m, c + new Vector3(.2f, 6.6f, 0), c + new Vector3(1, 6.9f, 0), .14f, copper);
        // Six figures line the terrace at x = 16, 20.1, … 36.5. Their z cycles through -5, -8 and
        // -11.
        for (int i = 0; i < 6; i++)
            NyPerson(m, new Vector3(16 + i * 4.1f, 0.14f, -5 - (i % 3) * 3), (float)rng.NextDouble() * 6.3f, rng.Next(100), sitting: false);
    });

    // BULL: the bronze charging bull on its granite plinth, with passers-by
    // gathered on the paving around it.
    private static List<VertexPositionColorNormal> NyBull => _nyBull ??= Make(m =>
    {
        var bronze = new Color(118, 84, 50);
        var polishedBronze = new Color(212, 172, 100);
        NyFlat(m, new Vector3(0, .05f, -2.5f), 7.5f, 5.5f, new Color(178, 172, 164), 14);    // paving
        m.Box(new Vector3(-3.4f, 0, -3.6f), new Vector3(3.6f, .3f, -0.6f), new Color(105, 100, 96)); // granite plinth
        // The anchor sits on the plinth top (y 0.3) at the plinth's z centre, -2.1. All bull
        // coordinates are given through Offset against it.
        var at = new Anchor { o = new Vector3(0, .3f, -2.1f) };
        // The torso runs from x -2.1 to 1 and rises from 2.5 at the rear to 3.1 at the shoulders.
        m.Block(new[] { Offset(-2.1f, 1.2f, -.7f, ref at), Offset(1, 1, -.95f, ref at), Offset(1, 1, .95f, ref at), Offset(-2.1f, 1.2f, .7f, ref at),
                        Offset(-2.1f, 2.5f, -.55f, ref at), Offset(1, 3.1f, -.8f, ref at), Offset(1, 3.1f, .8f, ref at), Offset(-2.1f, 2.5f, .55f, ref at) }, bronze);
        m.Block(new[] { Offset(1, 1, -.95f, ref at), Offset(1.9f, 1, -.6f, ref at), Offset(1.9f, 1, .6f, ref at), Offset(1, 1, .95f, ref at),
                        Offset(1, 3.1f, -.8f, ref at), Offset(1.9f, 2.2f, -.55f, ref at), Offset(1.9f, 2.2f, .55f, ref at), Offset(1, 3.1f, .8f, ref at) }, bronze);
        // Shoulder and head blocks share faces with the torso: the torso ends at x=1, the
        // shoulders run to 1.9, and the head tapers from 1.85 to 2.8.
        m.Block(new[] { Offset(1.85f, .9f, -.5f, ref at), Offset(2.75f, .6f, -.32f, ref at), Offset(2.75f, .6f, .32f, ref at), Offset(1.85f, .9f, .5f, ref at),
                        Offset(1.85f, 2.05f, -.5f, ref at), Offset(2.8f, 1.1f, -.3f, ref at), Offset(2.8f, 1.1f, .3f, ref at), Offset(1.85f, 2.05f, .5f, ref at) }, bronze);
        m.Box(Offset(2.7f, .55f, -.28f, ref at), Offset(2.95f, .95f, .28f, ref at), polishedBronze);
        // Each side s = ±1 gets two horn segments, a front leg, a hind leg and a haunch blob. The
        // haunch seeds 5+(int)s come to 4 and 6.
        foreach (float s in new[] { -1f, 1f })
        {
            Props.Beam(m, Offset(2.0f, 1.85f, s * .4f, ref at), Offset(2.2f, 2.1f, s * 1.0f, ref at), .2f, polishedBronze);
            Props.Beam(m, Offset(2.2f, 2.1f, s * 1.0f, ref at), Offset(2.65f, 2.55f, s * 1.1f, ref at), .14f, polishedBronze);
            Props.Beam(m, Offset(1.3f, 1.4f, s * .5f, ref at), Offset(2.15f, 0, s * .55f, ref at), .36f, bronze);
            Props.Beam(m, Offset(-1.7f, 1.6f, s * .42f, ref at), Offset(-2.7f, 0, s * .48f, ref at), .38f, bronze);
            m.Blob(Offset(-1.6f, 1.5f, s * .42f, ref at), new Vector3(.6f, .5f, .3f), bronze, 5 + (int)s);
        }
        // Three chained beams curl the tail up and over, each starting where the last one ended.
        Props.Beam(m, Offset(-2.1f, 2.3f, 0, ref at), Offset(-2.65f, 2.9f, .25f, ref at), .16f, bronze);
        Props.Beam(m, Offset(-2.65f, 2.9f, .25f, ref at), Offset(-2.4f, 3.45f, .55f, ref at), .14f, bronze);
        Props.Beam(m, Offset(-2.4f, 3.45f, .55f, ref at), Offset(-1.95f, 3.3f, .8f, ref at), .12f, bronze);
        var rng = new Random(3);
        foreach (var (x, z) in new[] { (4.6f, -1.2f), (5.3f, -3.4f), (-3.8f, -5.2f), (1.2f, -5.6f), (-5.2f, -1.4f), (.2f, 1.2f) })
            NyPerson(m, new Vector3(x, .05f, z), MathF.Atan2(-x, -2.1f - z), rng.Next(100), sitting: false);      // facing the bull
    });

    // VESSEL: ten flights of copper-toned stairs wound round a common centre,
    // standing on a plaza with visitors.
    private static List<VertexPositionColorNormal> NyVessel => _nyVessel ??= Make(m =>
    {
        var step = new Color(186, 120, 78);    // rose-gold tread
        var rib = new Color(120, 76, 50);      // underside
        var core = new VesselCore { c = new Vector3(0, 0, -27) };
        NyFlat(m, core.c + new Vector3(0, .06f, 0), 32, 30, new Color(198, 192, 184), 20);
        // Each step links flight s to flight s+1 with two tread blocks, one reaching back half a
        // step and one reaching forward half a step.
        for (int s = 0; s < 10; s++)           // ten flights
        {
            for (int i = 0; i < 16; i++)       // sixteen steps each, odd flights offset by half a step
            {
                // For odd s, v is shifted by 0.5, so for s=1 and i=0, v=0.5.
                float v = i + .5f * (s & 1);
                var o = FlaredPoint(v, s, ref core);
                foreach (float side in new[] { -.5f, .5f })
                {
                    var edge = FlaredPoint(v + side, s + 1, ref core);
                    // The outward direction is horizontal and measured from the core centre
                    // through the middle of the tread.
                    var mid = (o + edge) / 2;
                    var outward = Vector3.Normalize(new Vector3(mid.X - core.c.X, 0, mid.Z - core.c.Z));
                    // tang is a unit vector, so each tread is 2 wide, rim to rim.
                    var tang = Vector3.Normalize(Vector3.Cross(edge - o, outward));    // across the stair, brim to brim
                    var drop = -outward * .7f;        // tread depth, toward the centre
                    // The top face is the four corners o±tang and edge±tang. The bottom face
                    // repeats them shifted by drop.
                    m.Block(new[] { o - tang, o + tang, edge + tang, edge - tang,
                                    o - tang + drop, o + tang + drop, edge + tang + drop, edge - tang + drop },
                        step, rib);
                }
            }
        }
        var rng = new Random(11);              // visitors on the plaza
        for (int i = 0; i < 12; i++)
        {
            // Visitors fall in a ring 13 to 27 units from the core centre, in any direction.
            float a = (float)rng.NextDouble() * MathHelper.TwoPi, r = 13 + (float)rng.NextDouble() * 14;
            NyPerson(m, core.c + new Vector3(MathF.Cos(a) * r, .06f, MathF.Sin(a) * r),
                (float)rng.NextDouble() * 6.3f, rng.Next(100), sitting: false);
        }
    });

    // HUDSON YARDS: the podium, the tall tower with its wedge-shaped sky deck
    // and glass railing, and a second tower to the west.
    private static List<VertexPositionColorNormal> NyHudsonYards => _nyHudsonYards ??= Make(m =>
    {
        var glass = new Color(122, 148, 170);
        var stone = new Color(178, 194, 208);
        // The podium is 108 by 50 and 22 high, with its front face at z=-2.
        m.Box(new Vector3(-80, 0, -52), new Vector3(28, 22, -2), new Color(196, 192, 184));   // podium
        // Each of the three bands is 5 tall and sits 0.05 in front of the podium face.
        foreach (float y in new[] { 1f, 8f, 15f })                                            // window bands
            m.Quad(new Vector3(-79, y, -1.95f), new Vector3(27, y, -1.95f), new Vector3(27, y + 5, -1.95f), new Vector3(-79, y + 5, -1.95f), new Color(92, 118, 140), Vector3.UnitZ);
        // The tower starts at y 24, two above the podium roof. Its top slopes from 387 at the back
        // corner down to 336 at the front-left.
        m.Block(new[] { new Vector3(-20, 24, -46), new Vector3(20, 24, -46), new Vector3(20, 24, -6), new Vector3(-20, 24, -6),
                        new Vector3(-20, 372, -46), new Vector3(20, 387, -46), new Vector3(20, 350, -6), new Vector3(-20, 336, -6) }, glass);
        for (float x = -19; x < 19; x += 2.6f)    // mullions
        {
            // The mullion tops follow the sloped front edge, from 336 at x=-20 to 350 at x=20,
            // minus 2. At x=-19, t=1/40, which gives 336.35 - 2 = 334.35.
            var ceil = MathHelper.Lerp(336, 350, (x + 20) / 40) - 2f;
            m.Quad(new Vector3(x, 25, -5.95f), new Vector3(x + .5f, 25, -5.95f), new Vector3(x + .5f, ceil, -5.95f), new Vector3(x, ceil, -5.95f), stone, Vector3.UnitZ);
        }
        // The sky deck is a 2.5-thick wedge at y 332..334.5. It is 18 wide at the facade (z -6)
        // and narrows to 3 at its tip (z 16).
        m.Block(new[] { new Vector3(-9, 332, -6), new Vector3(9, 332, -6), new Vector3(1.5f, 332, 16), new Vector3(-1.5f, 332, 16),
                        new Vector3(-9, 334.5f, -6), new Vector3(9, 334.5f, -6), new Vector3(1.5f, 334.5f, 16), new Vector3(-1.5f, 334.5f, 16) }, new Color(150, 156, 162));
        // The railing panels follow the wedge's two slanted edges and are 1.7 tall. Their normals
        // tilt outward and forward.
        foreach (float s in new[] { -1f, 1f })    // glass railing along the deck
            m.Quad(new Vector3(s * 9, 334.5f, -6), new Vector3(s * 1.5f, 334.5f, 16), new Vector3(s * 1.5f, 336.2f, 16), new Vector3(s * 9, 336.2f, -6), new Color(205, 222, 232), new Vector3(s, 0, .3f));
        // the second tower
        m.Block(new[] { new Vector3(-72, 24, -44), new Vector3(-44, 24, -44), new Vector3(-44, 24, -12), new Vector3(-72, 24, -12),
                        new Vector3(-72, 268, -44), new Vector3(-44, 252, -44), new Vector3(-44, 232, -12), new Vector3(-72, 250, -12) }, new Color(140, 160, 176));
        for (float x = -71; x < -45; x += 2.6f)
        {
            // These mullions use the same scheme across the 28-wide front of the second tower,
            // with tops falling from 250 to 232.
            var ceil = MathHelper.Lerp(250, 232, (x + 72) / 28) - 2f;
            m.Quad(new Vector3(x, 25, -11.95f), new Vector3(x + .5f, 25, -11.95f), new Vector3(x + .5f, ceil, -11.95f), new Vector3(x, ceil, -11.95f), stone, Vector3.UnitZ);
        }
    });

    // STATEN ISLAND FERRY
    private static List<VertexPositionColorNormal> NyFerry => _nyFerry ??= Make(m =>
    {
        var orange = new Color(240, 118, 30);
        var white = new Color(240, 240, 235);
        // hull
        m.Box(new Vector3(-24, -3, -6.5f), new Vector3(24, 3, 6.5f), orange);
        // Both ends get a flared bow block, 13 wide at x=±24 and widening at deck height to reach
        // x=±32.
        foreach (float s in new[] { -1f, 1f })
            m.Block(new[] { new Vector3(s * 24, -3, -6.5f), new Vector3(s * 29, -2, -2), new Vector3(s * 29, -2, 2), new Vector3(s * 24, -3, 6.5f),
                            new Vector3(s * 24, 3, -7.2f), new Vector3(s * 32, 3, -2.8f), new Vector3(s * 32, 3, 2.8f), new Vector3(s * 24, 3, 7.2f) }, orange);
        // The waterline band stands 0.2 proud of the hull sides so it is not hidden by them.
        m.Box(new Vector3(-24.2f, 0.2f, -6.7f), new Vector3(24.2f, 0.9f, 6.7f), NyDark);                 // waterline
        // lower deck, and the upper deck
        m.Box(new Vector3(-26, 3, -6.8f), new Vector3(26, 6.2f, 6.8f), orange);
        // Each glass band is slightly wider than its deck box, so the windows show on the outside.
        m.Box(new Vector3(-25, 4.2f, -6.85f), new Vector3(25, 5.6f, 6.85f), NyGlass);
        m.Box(new Vector3(-23, 6.2f, -6.4f), new Vector3(23, 9.2f, 6.4f), orange);
        m.Box(new Vector3(-22, 7.3f, -6.45f), new Vector3(22, 8.6f, 6.45f), NyGlass);
        // cabin, wheelhouses at both ends with masts, flag
        m.Box(new Vector3(-15, 9.2f, -5), new Vector3(15, 11.2f, 5), white);
        m.Box(new Vector3(-14, 9.8f, -5.05f), new Vector3(14, 10.8f, 5.05f), NyGlass);
        foreach (float s in new[] { -1f, 1f })
        {
            // The wheelhouses sit at x=±16, near each end of the cabin, and each carries a mast.
            m.Box(new Vector3(s * 16 - 2.4f, 9.2f, -3), new Vector3(s * 16 + 2.4f, 12.6f, 3), white);
            m.Box(new Vector3(s * 16 - 2.45f, 11.2f, -3.05f), new Vector3(s * 16 + 2.45f, 12.2f, 3.05f), NyGlass);
            Props.Beam(m, new Vector3(s * 16, 12.6f, 0), new Vector3(s * 16, 15.5f, 0), 0.18f, white);
        }
        // The flagstaff rises from the lower deck roof at x=-27, past the hull's straight section.
        // The flag hangs from its top.
        Props.Beam(m, new Vector3(-27, 6.2f, 0), new Vector3(-27, 11, 0), 0.12f, white);
        CityParts.Flag(m, new Vector3(-27, 11, 0), new Vector3(-2, 0, 0.3f), new Vector3(0, -1.2f, 0), FlagKind.Usa, false);
    });
}

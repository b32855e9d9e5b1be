/*
 * Builds and caches triangle meshes for a set of landmark models, one private static property
 * each. On first read, a property calls Make with a builder callback, and the callback appends
 * boxes, quads, blobs, cones, cylinders and beams in each model's own local coordinates. The
 * result is stored through ??=, so later reads return that same list without rebuilding it. The
 * builders share palette colours such as DanishBrick, Copper and Gilt, and the helper calls on m,
 * Props and CityParts. Apart from the wall, which follows the RidgeProfile and RidgeCrest
 * functions, every position is a fixed literal.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using PelveRen.Arcade.Games.SkyRings;

namespace PelveRen.Arcade.Games.OpenRoad;

public static partial class Circuits
{
    private static List<VertexPositionColorNormal> BeijingGreatWall
    {
        // The callback runs only while the backing field is null; after that, every read returns
        // the cached list.
        get => _beijingGreatWall ??= Make(m =>
        {
            Color wall = new(178, 166, 142);      // pale limestone tiles
            Color crenel = new(196, 186, 162);    // crenellations / inner walls
            // The 1320-unit ridge is split into 54 equal segments of about 24.44 units. Segment i
            // covers -660 + i*step to -660 + (i+1)*step, so i = 53 ends at 660.
            float step = 1320f / 54f;
            // There is one colour per slope strip, indexed by the same c as the strip loop below,
            // so this array must hold four entries.
            Color[] slopeColours = [new Color(92, 122, 70), new Color(112, 130, 80),
                                  new Color(118, 124, 90), new Color(92, 112, 72)];
            for (int i = 0; i < 54; i++)
            {
                // segA and segB are the cross-sections at the two ends of segment i. Each profile
                // is computed twice, once as segB of one segment and again as segA of the next.
                Vector3[] segA = RidgeProfile(-660f + i * step);
                Vector3[] segB = RidgeProfile(-660f + (i + 1) * step);
                for (int c = 0; c < 4; c++)
                {
                    // Strip c joins points c and c+1, so RidgeProfile must return at least five points. The
                    // two strips with c < 2 face +Z and the other two face -Z.
                    m.Quad(segA[c], segB[c], segB[c + 1], segA[c + 1], slopeColours[c],
                        c < 2 ? new Vector3(0, 1, 1) : new Vector3(0, 1, -1));
                }
            }
            // Inner walls + crenellations.
            for (int i = 0; i < 54; i++)
            {
                // This pass walks the same 54 intervals as the slope pass, but along the single
                // crest line.
                Vector3 center = RidgeCrest(-660f + i * step);
                Vector3 next = RidgeCrest(-660f + (i + 1) * step);
                // Consecutive RidgeCrest points must differ in X or Z, or this normalizes a zero vector.
                Vector3 edge = Vector3.Normalize(new Vector3(next.X - center.X, 0f, next.Z - center.Z));
                // Rotating the horizontal edge direction by 90 degrees in XZ gives a sideways
                // offset of 3.6, making the band 7.2 wide. For example, edge (1,0,0) gives across
                // (0,0,3.6).
                Vector3 across = new Vector3(-edge.Z, 0f, edge.X) * 3.6f;
                // The bottom four corners sit 4 below the crest and the top four sit 8 above it,
                // listed in the same order, so the band is 12 tall and hugs the ridge.
                Vector3[] band =
                [
                    center - across - new Vector3(0, 4, 0), next - across - new Vector3(0, 4, 0),
                    next + across - new Vector3(0, 4, 0), center + across - new Vector3(0, 4, 0),
                    center - across + new Vector3(0, 8, 0), next - across + new Vector3(0, 8, 0),
                    next + across + new Vector3(0, 8, 0), center + across + new Vector3(0, 8, 0),
                ];
                m.Block(band, wall, crenel);
                foreach (float side in new[] { -1f, 1f })
                {
                    // One merlon stands at the segment midpoint on each side, 0.9 × 3.6 = 3.24
                    // from the centre line, resting on the band top at +8.
                    Vector3 merlon = Vector3.Lerp(center, next, 0.5f) + across * side * 0.9f + new Vector3(0, 8, 0);
                    // Each merlon is a 2.8 × 2 × 2.8 box, and it passes null where the band passes
                    // crenel.
                    m.Box(merlon - new Vector3(1.4f, 0f, 1.4f), merlon + new Vector3(1.4f, 2f, 1.4f), wall, null);
                }
                // Watchtower every fourth segment.
                if (i % 4 == 0)
                {
                    Vector3 t = center;
                    // The tower is 15 × 15 and runs from 4 below the crest, level with the band
                    // bottom, up to 18. The cap above is 16 × 16 from 18 to 19.4.
                    m.Box(t + new Vector3(-7.5f, -4, -7.5f), t + new Vector3(7.5f, 18, 7.5f), wall, crenel);
                    m.Box(t + new Vector3(-8f, 18, -8f), t + new Vector3(8f, 19.4f, 8f), crenel);
                    // Firing slits on the outward face.
                    for (int s = -1; s <= 1; s++)
                    {
                        // There are three 2 × 3.5 slits centred at x offsets -4, 0 and 4. At z
                        // 7.55 they sit just outside the tower face at 7.5, and they face +Z
                        // whatever the wall direction.
                        m.Quad(t + new Vector3(s * 4f - 1f, 11f, 7.55f), t + new Vector3(s * 4f + 1f, 11f, 7.55f),
                            t + new Vector3(s * 4f + 1f, 14.5f, 7.55f), t + new Vector3(s * 4f - 1f, 14.5f, 7.55f),
                            new Color(60, 54, 48), Vector3.UnitZ);
                    }
                    // Only towers with i % 4 == 0 reach this test, so i = 4, 16, 28, 40 and 52 get
                    // roofs (five of them). The base height of 8 + 11.4 = 19.4 matches the top of
                    // the tower cap.
                    if (i % 12 == 4) // an upturned roof - grey tiles on the Beijing blocks
                    {
                        CityParts.Roof(m, t.X - 5f, t.X + 5f, t.Z - 5f, t.Z + 5f,
                            t.Y + 8f + 11.4f, 3.2f, 0.8f, BeijingGreyTiles, 0.5f);
                    }
                }
            }
        });
    }

    private static List<VertexPositionColorNormal> CityHall
    {
        get => _cityHall ??= Make(m =>
        {
            Color recess = new(70, 60, 55); // window recess
            // Long red-brick range.
            m.Box(new Vector3(-36f, 0f, -60f), new Vector3(36f, 26f, 0f), DanishBrick);
            // The strips are 1.1 wide with 1.1 gaps, starting at x = -35 and stepping by 2.2,
            // which gives 33 strips along the top front edge.
            for (float x = -35f; x < 36f; x += 2.2f) // brick texture
            {
                m.Box(new Vector3(x, 26f, -0.8f), new Vector3(x + 1.1f, 27.6f, 0f), DanishBrick);
            }
            CityParts.Roof(m, -36f, 36f, -60f, -2f, 26f, 9f, 0.4f, Copper);
            // Arched basement + round-headed windows per bay.
            for (float x = -30f; x < 31f; x += 6f)
            {
                // x takes the values -30, -24 and so on up to 30, giving eleven bays. Each opening
                // spans x ± 2, and 0.05 lifts it just in front of the facade at z = 0.
                CityParts.ArchOpening(m, x - 2f, x + 2f, 0f, 4f, 0.05f, recess);
            }
            Windows(m, -34f, 34f, 8f, 24f, 0.05f, 3f, 5f, 1.2f, 3f, recess);
            // Courtyard rear wall + a short clock tower over the centre bay.
            m.Box(new Vector3(-3f, 12f, 0f), new Vector3(3f, 18f, 0.6f), DanishBrick);
            // The face sits at z 0.9, ahead of the 0.6-deep panel it hangs on.
            m.Blob(new Vector3(0f, 15f, 0.9f), new Vector3(1.1f, 2.4f, 0.6f), Gilt, 3); // round clock face
            // Tower: 80 m brick shaft with a copper spire and a gilt tip.
            m.Box(new Vector3(28f, 0f, -8f), new Vector3(36f, 80f, 0f), DanishBrick);
            // This makes two window openings, one from 30 to 38 and one from 50 to 58. Each is 4
            // wide, centred on the tower's front at z = 0.
            foreach (float y in new float[] { 30f, 50f }) // band of long pointed windows
            {
                m.Quad(new Vector3(30f, y, 0.05f), new Vector3(34f, y, 0.05f),
                    new Vector3(34f, y + 8f, 0.05f), new Vector3(30f, y + 8f, 0.05f),
                    recess, Vector3.UnitZ);
            }
            Props.Cylinder(m, new Vector3(32f, 66f, 0.05f), 2.4f, 0.1f, new Color(240, 235, 220)); // clock face
            // The belfry is inset 0.5 on every side of the 8 × 8 shaft and runs from 80 to 86.
            m.Box(new Vector3(28.5f, 80f, -7.5f), new Vector3(35.5f, 86f, -0.5f), DanishBrick);
            // With a base at 86 and a height of 16, the spire top lands at 102, where the gilt
            // beam starts.
            m.Cone(new Vector3(32f, 86f, -4f), 5.2f, 16f, 4, Copper, MathF.PI / 4f); // lantern + spire ...
            Props.Beam(m, new Vector3(32f, 102f, -4f), new Vector3(32f, 106f, -4f), 0.3f, Gilt); // ... up to 106 m
        });
    }

    private static List<VertexPositionColorNormal> Tivoli
    {
        get => _tivoli ??= Make(m =>
        {
            Color stucco = new(240, 228, 200);
            Color lampColor = new(255, 235, 160);
            // Neoclassical front gate: two towers + a paired central arch.
            foreach (float cx in new[] { -6f, 6f })
            {
                m.Box(new Vector3(cx - 1.5f, 0f, -3f), new Vector3(cx + 1.5f, 10f, 0f), stucco);
            }
            // The lintel spans -7.5 to 7.5, exactly the outer edges of the two towers at ±6 ± 1.5.
            m.Box(new Vector3(-7.5f, 10f, -3f), new Vector3(7.5f, 13f, 0f), stucco);
            CityParts.Dome(m, new Vector3(0f, 13f, -1.5f), 4f, 4f, Copper, sides: 12, rings: 3); // clock dome
            // String of lamps over the gate (the "4,000 light bulbs").
            for (int i = 0; i <= 12; i++)
            {
                // a runs from 0 to π in 13 steps, which places the lamps on a 4.4-radius
                // semicircle centred at height 5. For example, i = 0 gives (-4.4, 5), i = 6 gives
                // (0, 9.4) and i = 12 gives (4.4, 5).
                float a = i * MathF.PI / 12f;
                m.Box(new Vector3(-MathF.Cos(a) * 4.4f - 0.2f, 5 + MathF.Sin(a) * 4.4f - 0.2f, 0.05f),
                    new Vector3(-MathF.Cos(a) * 4.4f + 0.2f, 5 + MathF.Sin(a) * 4.4f + 0.2f, 0.3f), lampColor);
            }
            // Odeonen: a long neoclassical hall with columns across the front.
            m.Box(new Vector3(14f, 0f, -24f), new Vector3(40f, 16f, -8f), new Color(248, 246, 240));
            // x takes 16, 20 and so on up to 36, giving six openings. At -7.95 they sit just in
            // front of the hall face at z = -8.
            for (float x = 16f; x < 39f; x += 4f)
            {
                CityParts.ArchOpening(m, x - 1.2f, x + 1.2f, 4f, 9f, -7.95f, new Color(60, 80, 110), true);
            }
            foreach (float x in new[] { 14f, 40f })
            {
                // The end pavilions stand at the hall's two ends. Each cylinder starts on the roof
                // at 16 and rises 6 to 22, with the cupola above at 23.5 and the pin at 25.5.
                Props.Cylinder(m, new Vector3(x, 16f, -8f), 2.4f, 6f, new Color(248, 246, 240), 10);
                m.Blob(new Vector3(x, 23.5f, -8f), new Vector3(2.8f, 3f, 2.8f), Copper, 4); // cupola
                m.Cone(new Vector3(x, 25.5f, -8f), 1f, 3f, 8, Gilt); // pin
            }
            // Star Flyer: a tall red mast with a gilt ring and swings hanging round it.
            Props.Cylinder(m, new Vector3(-20f, 0f, -30f), 1.6f, 80f, new Color(200, 60, 60), 10, 1.2f);
            // The ring sits at 62 on the 80-tall mast and has radius 9.
            Props.Cylinder(m, new Vector3(-20f, 62f, -30f), 9f, 1.5f, Gilt, 16);
            for (int i = 0; i < 12; i++)
            {
                float a = i * MathF.PI * 2f / 12f;
                // Each of the 12 swings, spaced 30 degrees apart, hangs from the ring edge at
                // radius 9 and height 62 down to radius 11 and height 55. The chains therefore
                // splay outward, and a seat cube sits at each chain end.
                Vector3 top = new(-20f + MathF.Cos(a) * 11f, 55f, -30f + MathF.Sin(a) * 11f);
                Props.Beam(m, new Vector3(-20f + MathF.Cos(a) * 9f, 62f, -30f + MathF.Sin(a) * 9f), top,
                    0.06f, new Color(60, 60, 60));
                m.Box(top - new Vector3(0.4f, 0.4f, 0.4f), top + new Vector3(0.4f, 0.4f, 0.4f), new Color(250, 200, 40));
            }
            // The crown sits at 81, just above the mast top at 80.
            m.Blob(new Vector3(-20f, 81f, -30f), new Vector3(2.2f, 2.2f, 2.2f), Gilt, 9); // Star Flyer crown
        });
    }

    private static List<VertexPositionColorNormal> RoundTower
    {
        get => _roundTower ??= Make(m =>
        {
            // With radius 8 about z = -9, the tower's front reaches z = -1.
            Vector3 foot = new(0f, 0f, -9f);
            // Tycho Brahe's observatory: a tall round brick tower.
            Props.Cylinder(m, foot, 8f, 35f, DanishBrick, 18);
            // y takes 6, 13, 20 and 27, giving four bands; the next value, 34, fails the test.
            for (float y = 6f; y < 33f; y += 7f)
            {
                for (int seg = 0; seg < 18; seg += 3) // window bands give the ring texture
                {
                    // seg takes 0, 3, 6 and so on up to 15, giving six windows per band. Adding y,
                    // in radians, rotates each band by a different amount, so windows do not line
                    // up between bands.
                    float a = seg * MathF.PI * 2f / 18f + y;
                    Vector3 o = new(MathF.Cos(a), 0f, MathF.Sin(a));
                    Vector3 t = new(-o.Z, 0f, o.X);
                    // Each window is 1.2 wide along the tangent t and 2.4 tall. It sits at radius
                    // 8.05, just outside the 8-radius wall, with outward normal o.
                    m.Quad(foot + o * 8.05f - t * 0.6f + new Vector3(0, y, 0),
                        foot + o * 8.05f + t * 0.6f + new Vector3(0, y, 0),
                        foot + o * 8.05f + t * 0.6f + new Vector3(0, y + 2.4f, 0),
                        foot + o * 8.05f - t * 0.6f + new Vector3(0, y + 2.4f, 0),
                        new Color(240, 238, 230), o);
                }
            }
            // Iron railing posts round the top platform.
            for (int s = 0; s < 24; s++)
            {
                float a = s * MathF.PI * 2f / 24f;
                // There are 24 posts at 15-degree steps on the rim radius 8, each running from the
                // platform at 35 up to 36.2.
                Props.Beam(m, foot + new Vector3(MathF.Cos(a) * 8f, 35f, MathF.Sin(a) * 8f),
                    foot + new Vector3(MathF.Cos(a) * 8f, 36.2f, MathF.Sin(a) * 8f), 0.12f, new Color(40, 40, 40));
            }
            // This 3-radius drum runs from 35 to 38, and the dome starts from its top.
            Props.Cylinder(m, foot + new Vector3(0, 35f, 0), 3f, 3f, new Color(240, 238, 230), 12);
            CityParts.Dome(m, foot + new Vector3(0, 38f, 0), 3.1f, 2.6f, Copper, sides: 12, rings: 3);
            // Tickets hall to one side.
            m.Box(new Vector3(-30f, 0f, -40f), new Vector3(-7f, 22f, -10f), DanishBrick);
            CityParts.Roof(m, -30f, -7f, -40f, -10f, 22f, 7f, 0.4f, Copper);
        });
    }

    private static List<VertexPositionColorNormal> Ship
    {
        get => _ship ??= Make(m =>
        {
            Color hull = new(60, 40, 30);
            // Tapered hull + deck + boot stripe.
            m.Block(
            [
                new Vector3(-2f, -1.5f, -9f), new Vector3(2f, -1.5f, -9f), new Vector3(2f, -1.5f, 8f), new Vector3(-2f, -1.5f, 8f),
                new Vector3(-2.8f, 1.2f, -10f), new Vector3(2.8f, 1.2f, -10f), new Vector3(2.8f, 1.2f, 9f), new Vector3(-2.8f, 1.2f, 9f),
            ], hull);
            // This is a 0.2-thick deck on the gunwale ring at 1.2, inset from its 2.8 half-width.
            m.Box(new Vector3(-2.6f, 1.2f, -9.5f), new Vector3(2.6f, 1.4f, 8.5f), new Color(170, 130, 90)); // deck
            // The stripe runs from 0.4 to 0.7 and is 2.85 wide, wider than the hull at that
            // height, so it stands proud of the flared sides.
            m.Box(new Vector3(-2.85f, 0.4f, -10f), new Vector3(2.85f, 0.7f, 9f), new Color(240, 230, 210)); // white boot stripe
            // Masts + rigging + yard beams.
            foreach (float mz in new[] { -3f, 4f })
            {
                // The mast runs from the deck top at 1.4 up to 15. The rigging lines below run
                // from the deck edges at ±2.6 to a point at 13 on the mast, and the yard crosses
                // at 10 with a span of 7.
                Props.Beam(m, new Vector3(0f, 1.4f, mz), new Vector3(0f, 15f, mz), 0.25f, new Color(110, 80, 55));
                Props.Beam(m, new Vector3(-2.6f, 1.4f, mz), new Vector3(0f, 13f, mz), 0.04f, new Color(50, 45, 40)); // rigging
                Props.Beam(m, new Vector3(2.6f, 1.4f, mz), new Vector3(0f, 13f, mz), 0.04f, new Color(50, 45, 40));
                Props.Beam(m, new Vector3(-3.5f, 10f, mz), new Vector3(3.5f, 10f, mz), 0.15f, new Color(110, 80, 55));
            }
            // The bowsprit rises from the bow at z 9 forward to z 14.
            Props.Beam(m, new Vector3(0f, 2f, 9f), new Vector3(0f, 4f, 14f), 0.2f, new Color(110, 80, 55)); // bowsprit
            // The flag is a 0.05-thick box on the forward mast at z 4, between 13.5 and 14.2.
            m.Box(new Vector3(-0.5f, 13.5f, 4f), new Vector3(0.5f, 14.2f, 4f + 0.05f), new Color(200, 16, 46)); // Dannebrog
        });
    }

    private static List<VertexPositionColorNormal> MarbleChurch
    {
        get => _marbleChurch ??= Make(m =>
        {
            Color marble = new(225, 220, 205);
            Vector3 foot = new(0f, 0f, -30f);
            // Rotunda ringed by 24 columns.
            Props.Cylinder(m, foot, 24f, 20f, marble, 24);
            for (int i = 0; i < 24; i++)
            {
                float a = i * MathF.PI * 2f / 24f;
                // The 24 columns stand 15 degrees apart at radius 25, one unit outside the
                // 24-radius wall, and are 14 tall.
                Props.Cylinder(m, foot + new Vector3(MathF.Cos(a) * 25f, 0f, MathF.Sin(a) * 25f), 0.6f, 14f, marble, 6);
            }
            // Drum and the famous copper dome with its lantern.
            Props.Cylinder(m, foot + new Vector3(0, 20f, 0), 17f, 10f, marble, 24);
            // The dome has radius 17.5, just wider than the 17-radius drum, and starts on the drum
            // top at 30.
            CityParts.Dome(m, foot + new Vector3(0, 30f, 0), 17.5f, 18f, Copper, sides: 24, rings: 6);
            for (int i = 0; i < 12; i++) // 12 gilt dome ribs
            {
                float a = i * MathF.PI * 2f / 12f;
                // Each rib climbs from radius 17.6 at the dome base (30) inward to radius 5 at 47,
                // just below the lantern at 48.
                Props.Beam(m, foot + new Vector3(MathF.Cos(a) * 17.6f, 30f, MathF.Sin(a) * 17.6f),
                    foot + new Vector3(MathF.Cos(a) * 5f, 47f, MathF.Sin(a) * 5f), 0.5f, Gilt);
            }
            // The lantern runs from 48 to 54, and the gilt spike continues from 54 to 58.
            Props.Cylinder(m, foot + new Vector3(0, 48f, 0), 3f, 6f, Copper, 10, 2f);
            Props.Beam(m, foot + new Vector3(0, 54f, 0), foot + new Vector3(0, 58f, 0), 0.3f, Gilt);
            // In front of it, the portico.
            m.Box(new Vector3(-9f, 0f, -8f), new Vector3(9f, 15f, 0f), marble);
            CityParts.Columns(m, -7f, 7f, 1.5f, 0f, 13f, 4, 0.7f, marble);
            Pediment(m, -9f, 9f, 15f, 4f, -2f, 2f, marble);
        });
    }

    private static List<VertexPositionColorNormal> Amalienborg
    {
        get => _amalienborg ??= Make(m =>
        {
            Color rococo = new(232, 222, 200);
            Color bronze = new(80, 125, 105);
            // Palaces in two facing files.
            foreach (float x in new[] { -42f, 42f })
            {
                // Each palace is 48 wide, so the inner ends sit at ±18, 18 tall, and runs from z
                // -40 to -18.
                m.Box(new Vector3(x - 24f, 0f, -40f), new Vector3(x + 24f, 18f, -18f), rococo);
                // At -17.95 the windows sit just in front of each palace face at z = -18.
                Windows(m, x - 23f, x + 23f, 3f, 17f, -17.95f, 3f, 5f, 1.3f, 2.6f, new Color(70, 80, 90));
                // The risalit projects 1.5 forward, to z -16.5, and rises 3 above the main block
                // to 21, where the pediment starts.
                m.Box(new Vector3(x - 5f, 0f, -18f), new Vector3(x + 5f, 21f, -16.5f), rococo); // central risalit
                Pediment(m, x - 5f, x + 5f, 21f, 3.5f, -17.5f, -16.5f, rococo);
                CityParts.Roof(m, x - 24f, x + 24f, -40f, -18f, 18f, 7f, 0.3f, Copper);
            }
            // Courtyard: granite slab + statue on a plinth.
            m.Box(new Vector3(-18f, 0f, -40f), new Vector3(18f, 0.2f, 0f), new Color(170, 165, 155));
            m.Box(new Vector3(-3f, 0f, -24f), new Vector3(3f, 6f, -16f), rococo);
            m.Blob(new Vector3(0f, 8.5f, -20f), new Vector3(1.4f, 1.6f, 3f), bronze, 3);
            Props.Beam(m, new Vector3(0f, 9f, -18f), new Vector3(0f, 11f, -17f), 0.8f, bronze);
            m.Blob(new Vector3(0f, 11f, -20.5f), new Vector3(0.7f, 1.6f, 0.7f), bronze, 4);
            // Two guards at the gates, beside sentry boxes.
            foreach (float x in new[] { -16f, 16f })
            {
                m.Box(new Vector3(x - 1f, 0f, -3f), new Vector3(x + 1f, 3f, -1f), new Color(140, 30, 30));
                // A four-sided cone caps each sentry box at height 3, centred on the box's depth
                // at z -2.
                m.Cone(new Vector3(x, 3f, -2f), 1.3f, 0.8f, 4, new Color(140, 30, 30), MathF.PI / 4f);
                m.Box(new Vector3(x - 0.2f, 0f, 0f), new Vector3(x + 0.2f, 1.6f, 0.35f), new Color(30, 40, 70), null); // trousers
                // The belt is 0.21 wide against the trousers' 0.2 and sticks out slightly in
                // depth, so it shows over them.
                m.Box(new Vector3(x - 0.21f, 1.1f, 0.33f), new Vector3(x + 0.21f, 1.18f, 0.37f), new Color(240, 240, 240)); // white belt
                m.Box(new Vector3(x - 0.08f, 1.6f, 0.08f), new Vector3(x + 0.08f, 1.75f, 0.27f), new Color(230, 190, 160)); // neck
                // The pieces stack upward: trousers from 0 to 1.6, neck from 1.6 to 1.75, and
                // bearskin from 1.75 to 2.3.
                m.Box(new Vector3(x - 0.15f, 1.75f, 0.03f), new Vector3(x + 0.15f, 2.3f, 0.32f), new Color(20, 20, 22)); // bearskin
            }
        });
    }

    private static List<VertexPositionColorNormal> Gefion
    {
        get => _gefion ??= Make(m =>
        {
            Color green = new(85, 120, 100);
            m.Box(new Vector3(-12f, -2f, -12f), new Vector3(12f, 1.5f, 6f), new Color(180, 170, 155)); // quay
            // The pond fills from the quay top at 1.5 up to 1.8, and the waterfalls start from the
            // same height.
            m.Box(new Vector3(-10f, 1.5f, -10f), new Vector3(10f, 1.8f, 4f), new Color(60, 120, 160)); // pond
            m.Blob(new Vector3(0f, 3f, -5f), new Vector3(6f, 2.5f, 4f), new Color(120, 115, 105), 3); // plinth
            for (int i = 0; i < 4; i++) // the four sons, harnessed chest-deep
            {
                // The sons sit at x -4.5, -1.5, 1.5 and 4.5, and odd i is nudged 0.6 in z. The
                // last argument differs for each of the four blobs (5 to 8).
                m.Blob(new Vector3(-4.5f + i * 3, 4.2f, -2.5f + (i % 2) * 0.6f), new Vector3(1f, 1.2f, 1.9f), green, 5 + i);
            }
            m.Blob(new Vector3(0f, 5.5f, -6.5f), new Vector3(0.8f, 2.2f, 0.8f), green, 9); // behind: plough stock
            Props.Beam(m, new Vector3(0.6f, 6.5f, -6.3f), new Vector3(1.6f, 8.5f, -6f), 0.2f, green); // handle
            foreach (float x in new[] { -5f, 0f, 5f })
            {
                // Each fall starts at the pond top (1.8) and ends at 4.5 and z 2. Scaling x by 1.2
                // fans the outer two out to ±6, while the middle one stays at 0.
                Props.Beam(m, new Vector3(x, 1.8f, 0f), new Vector3(x * 1.2f, 4.5f, 2f), 0.35f, new Color(230, 240, 250)); // waterfall
            }
        });
    }
}

/*
 * Builds three fixed scenery meshes for Rome (Piazza Navona, the Trevi fountain and the
 * Vittoriano) as vertex lists of VertexPositionColorNormal. Each property hands Make a lambda that
 * adds boxes, blobs, blocks, quads, beams, cones and domes to the builder m in absolute
 * coordinates. The property stores the returned list in its backing field through ??=, so the
 * lambda runs on the first read and later reads return that stored list. Detail faces such as
 * windows, arches and panels sit 0.05 in front of the wall they decorate so the two surfaces are
 * not coplanar. Crowds and rocks come from Random instances with fixed seeds, so they land in the
 * same places on every build.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using PelveRen.Arcade.Games.SkyRings;

namespace PelveRen.Arcade.Games.OpenRoad;

// Vorbeifahr-Szenen Rom: Piazza Navona, Trevi-Brunnen und Vittoriano.
public static partial class Circuits
{
    // Piazza Navona: Vierströmebrunnen mit Obelisk, zwei Seitenbrunnen, Kirche mit Kuppel, Häuserzeilen.
    private static List<VertexPositionColorNormal> RomeNavona => _romeNavona ??= Make(m =>
    {
        // Light stone for the central rock and the base under the obelisk. The four stream blobs
        // use a copy darkened by 10 percent.
        var rock = new Color(212, 200, 176);
        var stone = new Color(198, 160, 142);        // Obelisk-Granit, rotbraun.
        // Fixed seed 17, so the 18 people at the end of the lambda get the same positions,
        // headings and variant numbers every time the mesh is built.
        var rng = new System.Random(17);

        // Platz, flach.
        m.Box(new Vector3(-44, -0.5f, -34), new Vector3(44, 0.4f, 2), new(204, 194, 178));

        // Der Brunnen der vier Ströme in der Mitte...
        var fc = new Vector3(0, 0, -15);
        // The fountain centre fc sits at z -15, inside the square's slab, which spans z -34 to 2
        // and x -44 to 44.
        Props.FountainTier(fc, 11f, 7.5f, m);
        // Rocky core of the fountain, centred 2.2 above the basin. The streams and figures below
        // are placed around it by offsets from fc.
        m.Blob(fc + new Vector3(0, 2.2f, 0), new Vector3(4.6f, 3.6f, 3.4f), rock, 2);
        // Four stream blobs on roughly diagonal offsets. The last argument is x times ten,
        // truncated, giving -26, 24, 28 and -24, so each blob gets a different integer.
        foreach (var (x, z) in new (float x, float z)[] { (-2.6f,-1.6f), (2.4f,1.6f), (2.8f,-1.8f), (-2.4f, 1.8f) })   // Ströme.
            m.Blob(fc + new Vector3(x, 1.4f, z), new Vector3(2.2f, 1.8f, 1.8f), Color.Lerp(rock, Color.Black, 0.1f), (int)(x * 10));
        foreach (var (x, z, a) in new (float x, float z, float a)[]   // ...mit vier Figuren, je mit Kopf und Wasserstrahl.
        {
            (-4.2f, 2.8f, 0.4f), (4.2f, 2.8f, -0.4f), (-4.2f, -2.8f, 2.7f), (4.2f, -2.8f, -2.7f),
        })
        {
            // Each figure sits 4.2 out on x and 2.8 out on z from the centre. The angle a controls
            // where its water jet ends.
            var spout = fc + new Vector3(x, 2.4f, z);
            m.Blob(spout, new Vector3(1.3f, 0.7f, 0.7f), Marble, (int)(z * 7));
            // MathF.Sign(x) * -1.1 moves the head toward the centre line. A figure at x -4.2 gets
            // its head at x -3.1.
            m.Blob(spout + new Vector3(MathF.Sign(x) * -1.1f, 0.9f, 0), new(0.4f, 0.45f, 0.4f), Marble, (int)(x * 7));   // Kopf.
            // Jet end for the first figure (x -4.2, a 0.4): x offset 1.2 + sin 0.4 ≈ 1.59 and z
            // offset cos 0.4 × 0.6 ≈ 0.55. The four angles therefore spray in different
            // directions.
            Props.Beam(m, spout + new Vector3(MathF.Sign(x) * -0.8f, 0.6f, 0), spout + new Vector3(MathF.Sign(x) * -1.2f + MathF.Sin(a), 2.4f, MathF.Cos(a) * 0.6f), 0.3f, Marble); // Wasserstrahl.
        }
        // Slanted brown beam rising from (3, 3) to (4.5, 7.5) relative to fc.
        Props.Beam(m, fc + new Vector3(3, 3, 0.5f), fc + new Vector3(4.5f, 7.5f, 0.8f), 0.35f, new(130, 110, 80));
        // Green blob placed just past the upper end of that beam.
        m.Blob(fc + new Vector3(4.6f, 7.8f, 0.8f), new(1.6f, 0.6f, 1.6f), new(90, 120, 70), 4);
        m.Blob(fc + new Vector3(-1.4f, 3.6f, 2.6f), new(0.9f, 0.6f, 0.6f), new(210, 185, 140), 6);
        // Obelisk auf dem Felsen: Sockel, Schaft, Spitze und Bekrönung.
        m.Box(fc + new Vector3(-1.5f, 5.4f, -1.5f), fc + new Vector3(1.5f, 6.8f, 1.5f), rock);
        // Obelisk shaft as an eight-corner block: a 2.1-wide bottom ring at 6.8 (the top of the
        // base box) and a 1.4-wide top ring at 23, listed in the same order. The shaft therefore
        // tapers.
        m.Block(new[] { fc + new Vector3(-1.05f, 6.8f, -1.05f), fc + new Vector3(1.05f, 6.8f, -1.05f), fc + new Vector3(1.05f, 6.8f, 1.05f), fc + new Vector3(-1.05f, 6.8f, 1.05f),
                        fc + new Vector3(-0.7f, 23.0f, -0.7f), fc + new Vector3(0.7f, 23.0f, -0.7f), fc + new Vector3(0.7f, 23.0f, 0.7f), fc + new Vector3(-0.7f, 23.0f, 0.7f) }, stone);
        // Four-segment cone on the shaft top at 23, turned by a quarter of pi.
        m.Cone(fc + new Vector3(0, 23.0f, 0), 0.95f, 1.5f, 4, stone, MathF.PI / 4);              // Spitze.
        m.Blob(fc + new Vector3(0, 24.9f, 0), new(0.35f, 0.3f, 0.5f), new(220, 190, 110), 8);    // goldene Bekrönung.

        // Zwei Seitenbrunnen.
        foreach (var side in new float[] { -1, 1 })
        {
            // Side fountains at x -34 and 34, on the same z as the central fountain.
            var tx = side * 34f;
            var tc = new Vector3(tx, 0, -15);
            Props.FountainTier(tc, 5.5f, 4, m);
            // The integer is 9 plus the side, giving 8 on the left and 10 on the right.
            m.Blob(tc + new Vector3(0, 1.4f, 0), new(1.5f,1.2f,1.5f), rock, 9 + (int)side);
            m.Blob(tc + new Vector3(0, 3.4f, 0), new(0.5f,1.3f,0.5f), Marble, 11 + (int)side);
        }

        // Kirchenfassade mit Säulen, Giebel und Portal, zwei Seitenflügel und zwei Türme.
        Color sandstone = new(232, 220, 194);   // Sandstein-Cremeweiss.
        // Church front, 18 wide, 22 high and 7 deep. Its face is at z -31.
        m.Box(new Vector3(-9, 0, -38), new Vector3(9, 22, -31), sandstone);
        // Columns stand at z -30.4, in front of the face, and rise from 0 through a height of 15,
        // which is where the beam box above begins.
        CityParts.Columns(m, -6, 6, -30.4f, 0, 15, 4, 0.6f, sandstone);            // Kolonnaden.
        // Beam box reaches z -29.6, so it projects past the columns.
        m.Box(new Vector3(-7, 15, -31.2f), new Vector3(7, 16.6f, -29.6f), sandstone);   // Pediment-Balken.
        // Pediment over the beam box, spanning x -7 to 7 from height 16.6 and using the beam box's
        // z range.
        Pediment(m, -7, 7, 16.6f, 3.4f, -31.2f, -29.6f, sandstone);                 // Dach.
        // Door opening at z -30.95, 0.05 in front of the face at -31.
        CityParts.ArchOpening(m, -1.4f, 1.4f, 0, 4.5f, -30.95f, new(85, 68, 52)); // Haupt-Eingang.
        foreach (var side in new float[] { -1, 1 })
        {
            // Wing as an eight-corner block, 20 high. Its inner edge joins the church at x ±9 (z
            // -31 to -38) and its outer edge at x ±15 lies further back (z -34 to -40), so the
            // wings angle away from the square.
            m.Block(new[] { new Vector3(side * 9, 0, -31), new Vector3(side * 15, 0, -34), new Vector3(side * 15, 0, -40), new Vector3(side * 9, 0, -38),
                            new Vector3(side * 9, 20, -31), new Vector3(side * 15, 20, -34), new Vector3(side * 15, 20, -40), new Vector3(side * 9, 20, -38) }, sandstone);
            // Towers stand at x ±18.5, just outside the wings. Each is a 28-high body with a
            // narrower stage from 28 to 34.
            var mx = side * 18.5f;
            m.Box(new Vector3(mx - 3.5f, 0, -41), new Vector3(mx + 3.5f, 28, -33.5f), sandstone);
            m.Box(new Vector3(mx - 2.8f, 28, -40.3f), new Vector3(mx + 2.8f, 34, -34.2f), sandstone);
            // Opening at z -34.15, 0.05 in front of the upper stage's face at -34.2.
            CityParts.ArchOpening(m, mx - 1.2f, mx + 1.2f, 29, 32, -34.15f, new(70, 62, 55));
            // Dome centred at z -37.2, about the middle of the upper stage's z range (-40.3 to
            // -34.2).
            CityParts.Dome(m, new Vector3(mx, 34.0f, -37.2f), 2.8f, 2.6f, RomeLead, 10, 3);
            // Thin gold spire from 36.6 to 38.6, which starts 2.6 above the dome base at 34.
            Props.Beam(m, new Vector3(mx, 36.6f, -37.2f), new Vector3(mx, 38.6f, -37.2f), 0.18f, new(200, 170, 80));
        }

        // Kuppel hinter der Fassade: Tambour mit Fenstern, Kuppel und Laterne.
        var pc = new Vector3(0, 22, -50);
        // Nave body behind the front. Its top at 22 matches pc.Y, so the drum cylinder starts on
        // the roof.
        m.Box(new Vector3(-12, 0, -64), new Vector3(12, 22, -38), sandstone);
        // Drum centred on pc at z -50, with 9 passed for both of its size arguments.
        Props.Cylinder(m, pc, 9, 9, sandstone, 16, -1);
        // Stepping i by 2 over 16 angles gives eight windows, one every 45 degrees.
        for (int i = 0; i < 16; i += 2)
        {
            // Window angle: i = 2 gives a = 2π/8 = 45 degrees.
            var a = i * MathF.Tau / 16;
            // Outward unit direction of the window on the xz plane. It is also passed as the
            // quad's normal.
            var rad = new Vector3(MathF.Cos(a), 0, MathF.Sin(a));
            // Corners lie at radius 9.05, just outside the drum. (-rad.Z, 0, rad.X) is
            // perpendicular to rad, so the window runs along the wall. Because the whole vector is
            // scaled by 0.9, each window is 1.8 wide and spans 1.8 to 5.85 above pc.
            m.Quad(pc + rad * 9.05f + new Vector3(-rad.Z, 2, rad.X) * 0.9f, pc + rad * 9.05f + new Vector3(rad.Z, 2, -rad.X) * 0.9f,
                   pc + rad * 9.05f + new Vector3(rad.Z, 6.5f, -rad.X) * 0.9f, pc + rad * 9.05f + new Vector3(-rad.Z, 6.5f, rad.X) * 0.9f,
                   new(70, 62, 55), rad);
        }
        // Main dome based at y 31, nine above the drum base.
        CityParts.Dome(m, pc + new Vector3(0, 9, 0), 9.4f, 10.5f, RomeLead, 16, 5);
        // Lantern cylinder on the dome at y 41.3.
        Props.Cylinder(m, pc + new Vector3(0, 19.3f, 0), 2.2f, 4.5f, sandstone, 8, -1);    // Laterne oben.
        // Cone base at 23.8 above pc, which is 19.3 plus the 4.5 passed to the lantern cylinder.
        m.Cone(pc + new Vector3(0, 23.8f, 0), 2.4f, 2.6f, 8, RomeLead);

        // Häuserzeilen an den Seiten.
        foreach (var side in new float[] { -1, 1 })
        {
            // Left row spans x -44 to -26 and right row spans 26 to 44. Both leave the church area
            // between them free.
            var x0 = side < 0 ? -44f : 26f;
            var x1 = side < 0 ? -26f : 44f;
            // The left row uses RomeOchre and the right row a brick red.
            m.Box(new Vector3(x0, 0, -34), new Vector3(x1, 17, -26), side < 0 ? RomeOchre : new Color(205, 120, 80));
            // Fenster.
            Windows(m, x0 + 1, x1 - 1, 4, 16, -25.95f, 2.6f, 3.6f, 1.1f, 2.2f, new(60, 85, 60));
        }
        // Eighteen standing people drawn from rng: x in -36 to 36, z in -25 to -1, heading 0 to
        // 6.3 (about one full turn) and a variant number 0 to 99. Changing the order of these rng
        // calls moves every person.
        for (int i = 0; i < 18; i++) NyPerson(m, new(-36 + (float)rng.NextDouble() * 72, 0.4f, -25 + (float)rng.NextDouble() * 24), (float)rng.NextDouble() * 6.3f, rng.Next(100), sitting: false);
    });

    // Trevi-Brunnen: Becken vor einer Palastfassade mit Mittelbogen, Figuren und Felsen.
    private static List<VertexPositionColorNormal> RomeTrevi => _romeTrevi ??= Make(m =>
    {
        Color marble = new(226, 215, 192);
        // Marble darkened by 18 percent. It is used for the cornice, niches, relief panels and
        // tondo.
        Color dark = Color.Lerp(marble, Color.Black, 0.18f);
        Color rockBright = new(204, 194, 168);   // Felsen.
        // Fixed seed 19. The sitting people on the rim, the rocks and the standing crowd all draw
        // from it in that order, so inserting a draw earlier shifts everything after it.
        var rng = new System.Random(19);

        // Piazza davor und das Becken.
        m.Box(new Vector3(-27, -0.5f, -4), new Vector3(27, 0.6f, 16), new Color(200, 192, 178));
        // Water surface at y 0.68, centred at z 3, with 21 and 9.5, just inside the rim's 21.4 and
        // 9.9.
        NyFlat(m, new Vector3(0f, 0.68f, 3f), 21f, 9.5f, RomeWater, 20);
        // Water quad filling the strip from z -3 to 3 behind the rim's half ellipse.
        m.Quad(new Vector3(-21, 0.68f, -3), new Vector3(21, 0.68f, -3), new Vector3(21, 0.68f, 3), new Vector3(-21, 0.68f, 3), RomeWater, Vector3.UnitY);

        // Beckenrand aus Marmor im Halbbogen, mit Leuten darauf.
        for (int i = 0; i < 10; i++)
        {
            // Ten segments over π radians, 18 degrees each, trace the half ellipse on the +z side.
            float a1 = i * MathF.PI / 10, a2 = (i + 1) * MathF.PI / 10;
            // Point on the ellipse with radii 21.4 on x and 9.9 on z around (0, 3). i = 0 gives
            // (21.4, 0.95, 3), and a = π/2 reaches z 12.9.
            var p1 = new Vector3(MathF.Cos(a1) * 21.4f, 0.95f, 3 + MathF.Sin(a1) * 9.9f);
            var p2 = new Vector3(MathF.Cos(a2) * 21.4f, 0.95f, 3 + MathF.Sin(a2) * 9.9f);
            Props.Beam(m, p1, p2, 0.7f, marble);
            // Every even segment, five in all, gets a sitting person on its midpoint, raised 0.3.
            // Both sums are twice the midpoint and 6 is twice 3, so the heading is the midpoint's
            // direction seen from the basin centre.
            if (i % 2 == 0) NyPerson(m, (p1 + p2) / 2 + new Vector3(0, 0.3f, 0), MathF.Atan2(p1.X + p2.X, p1.Z + p2.Z - 6), rng.Next(100), sitting: true);
        }

        // Palastfassade mit Attika, Fenstern und Pilastern.
        m.Box(new Vector3(-24.5f, 0, -18), new Vector3(24.5f, 22, -4), marble);  // Fassade.
        // The cornice is 0.2 wider than the façade on each side and projects to z -3.6.
        m.Box(new Vector3(-24.7f, 22, -18), new Vector3(24.7f, 23.4f, -3.6f), dark);  // Attikagesims.
        foreach (var side in new float[] { -1, 1 })
        {
            // Window bands from ±11.5 to ±23.5 on z -3.95, 0.05 in front of the façade at -4.
            Windows(m, side < 0 ? -23.5f : 11.5f, side < 0 ? -11.5f : 23.5f, 6, 21, -3.95f, 3.0f, 4.8f, 1.4f, 2.6f, new(62, 58, 54));
            // Je vier Pilaster pro Seite, als Wandvorsprung.
            foreach (float ox in new float[] { 11.4f, 15.4f, 19.4f, 23.6f })
                m.Box(new Vector3(side * ox - 0.45f, 2, -4), new Vector3(side * ox + 0.45f, 22, -3.55f), marble);
        }
        // The central block projects to z -2.4 and carries the arch, niches and attic.
        m.Box(new Vector3(-10, 0, -6), new Vector3(10, 21, -2.4f), marble);   // Vorbau um den Bogen.
        foreach (var side in new float[] { -1, 1 })
        {
            // Seitenteile: Sockel, Säulen, Nische mit Figur, Relieffeld.
            m.Box(new Vector3(side * 3.4f - (side<0?6.4f:0), 0, -2.4f), new Vector3(side * 3.4f + (side>0?6.4f:0), 3, -0.6f), marble);
            // Columns from height 3, the plinth top, through 16, ending at 19 where the cornice
            // box starts.
            CityParts.Columns(m, side * 4.6f, side * 8.6f, -1.4f, 3, 16, 2, 0.72f, marble);
            // Niche on z -2.35, 0.05 in front of the block face at -2.4, centred at ±6.6 and 1.9
            // wide.
            CityParts.ArchOpening(m, side * 6.6f - 0.95f, side * 6.6f + 0.95f, 7.5f, 11, -2.35f, dark);
            // The integer is 30 plus the side, giving 29 or 31.
            m.Blob(new Vector3(side * 6.6f, 9.4f, -2.2f), new Vector3(0.5f, 1.4f, 0.4f), Marble, 30 + (int)side);
            m.Quad(new Vector3(side * 5.6f, 13, -2.35f), new Vector3(side * 7.6f, 13, -2.35f), new Vector3(side * 7.6f, 16.5f, -2.35f), new Vector3(side * 5.6f, 16.5f, -2.35f), dark, Vector3.UnitZ);
        }
        // Central arch, 7.2 wide, from 3 up to 12.5.
        CityParts.ArchOpening(m, -3.6f, 3.6f, 3f, 12.5f, -2.35f, new Color(178, 168, 150));   // Mittelbogen.
        m.Box(new Vector3(-10.5f, 19, -2.6f), new Vector3(10.5f, 21, -0.4f), marble);   // Gesims über dem Mittelbogen.
        // Attic from 21 to 26.5, with its front at z -1.4.
        m.Box(new Vector3(-10, 21, -5), new Vector3(10, 26.5f, -1.4f), marble);   // Attika über dem Mittelbogen.
        // Tondo 0.05 in front of that attic front.
        m.Quad(new Vector3(-6, 22, -1.35f), new Vector3(6, 22, -1.35f), new Vector3(6, 25.6f, -1.35f), new Vector3(-6, 25.6f, -1.35f), dark, Vector3.UnitZ);   // Tondo.
        // Figuren auf der Attika und eine Gruppe in der Mitte.
        foreach (float wx in new float[] { -8.6f, -4.6f, 4.6f, 8.6f }) m.Blob(new Vector3(wx, 27.6f, -2.5f), new Vector3(0.45f, 1.2f, 0.45f), Marble, (int)wx + 50);
        // Central group on the attic, topped by a gold box from 30.4 to 31.6.
        m.Blob(new Vector3(0, 28.5f, -2.6f), new Vector3(2.2f, 2, 0.6f), Marble, 61);
        m.Box(new Vector3(-0.8f, 30.4f, -2.8f), new Vector3(0.8f, 31.6f, -2.2f), new Color(205,175,90));
        // Mittelfigur auf halbrundem Sockel im Bogen.
        CityParts.Dome(m, new Vector3(0, 3.4f, -1.2f), 2.2f, 0.9f, Marble, 10, 2);
        // Statue body as a tapered block from 4.3 to 7.6, standing on the low dome.
        m.Block(new[] { new Vector3(-0.8f,4.3f,-1.8f),new Vector3(0.8f,4.3f,-1.8f),new Vector3(0.8f,4.3f,-0.6f),new Vector3(-0.8f,4.3f,-0.6f),
                        new Vector3(-0.55f,7.6f,-1.6f),new Vector3(0.55f,7.6f,-1.6f),new Vector3(0.55f,7.6f,-0.8f),new Vector3(-0.55f,7.6f,-0.8f) }, Marble);
        // Head blob just above the body top at 7.6.
        m.Blob(new Vector3(0, 8.1f, -1.2f), new Vector3(0.42f, 0.5f, 0.42f), Marble, 62);
        // Beam from the body's right side, angled forward and down.
        Props.Beam(m, new Vector3(0.5f, 7, -1.2f), new Vector3(1.6f, 6.4f, -0.4f), 0.3f, Marble);
        // Zwei Seitengruppen vor dem Bogen, je mit Figur.
        foreach (float wx in new float[] { -1, 1 })
        {
            // Group bases at x ±3.4, one forward of the arch at z 1 and raised 1.
            var groupBase = new Vector3(wx * 3.4f, 1, 1);
            // The bottom ring's back corners are at 0.4 and the front at 1.4. The top ring rises
            // to 2.6 at the front, so the block slopes upward toward +z.
            m.Block(new[] { groupBase + new Vector3(-0.5f,0.4f,-1.4f),groupBase + new Vector3(0.5f,0.4f,-1.4f),groupBase + new Vector3(0.5f,1.4f,0.8f),groupBase + new Vector3(-0.5f,1.4f,0.8f),
                            groupBase + new Vector3(-0.5f,1.4f,-1.4f),groupBase + new Vector3(0.5f,1.4f,-1.4f),groupBase + new Vector3(0.45f,2.6f,0.9f),groupBase + new Vector3(-0.45f,2.6f,0.9f) }, Marble);
            // Thick beam from the block top, angled forward, with a small box at its upper end.
            Props.Beam(m, groupBase + new Vector3(0, 2.3f, 0.7f), groupBase + new Vector3(0, 3.4f, 1.3f), 0.5f, Marble);
            m.Box(groupBase + new Vector3(-0.25f, 3.2f, 1.1f), groupBase + new Vector3(0.25f, 3.6f, 1.9f), Marble);
            // Two thin beams at x ±0.3 under the group, angled forward and down.
            foreach (float s in new float[] { -0.3f, 0.3f }) Props.Beam(m, groupBase + new Vector3(s, 1.8f, 0.8f), groupBase + new Vector3(s, 1.4f, 1.9f), 0.2f, Marble);
            // Figure set 1.4 outward on x, away from the arch centre.
            m.Blob(groupBase + new Vector3(wx * 1.4f, 1.6f, 0.6f), new(0.5f, 1.1f, 0.5f), Marble, 63 + (int)wx);
        }
        // Felsen vor der Fassade.
        for (var i = 0; i < 16; i++)
        {
            // Sixteen rocks spaced 1.75 apart, spanning x -13 to 13.25.
            var x = -13 + i * 1.75f;
            // Random height from 1.2 to 2.4, used as the blob's centre y. Rock size stays fixed,
            // so only elevation varies.
            float r = 1.2f + (float)rng.NextDouble() * 1.2f;
            // Indices divisible by three (0, 3, …, 15, six rocks) are darkened by 12 percent.
            // rng.Next() uses the full integer range here.
            m.Blob(new Vector3(x, r, -2.4f + (float)rng.NextDouble() * 2f), new(1.6f,1.3f,1.4f), i % 3 == 0 ? Color.Lerp(rockBright, Color.Black, 0.12f) : rockBright, rng.Next());
        }
        // Wasserfälle über die Felsen ins Becken.
        foreach (float wx in new float[] { -9f,-5.5f,-1.2f,1.2f,5.5f,9f })
            m.Quad(new Vector3(wx - 0.8f, 3, -0.6f), new Vector3(wx + 0.8f, 3, -0.6f), new Vector3(wx + 0.9f, 0.7f, 1.2f), new Vector3(wx - 0.9f, 0.7f, 1.2f), new Color(205, 235, 240), new Vector3(0, 0.6f, 1));
        // Twelve standing people between z 13.6 and 15.6, just beyond the rim's furthest point at
        // 12.9.
        for (int i = 0; i < 12; i++) NyPerson(m, new(-24 + (float)rng.NextDouble() * 48, 0.6f, 13.6f + (float)rng.NextDouble() * 2), (float)rng.NextDouble() * 6.3f, rng.Next(100), sitting: false); // nah am Becken.

        // Häuser an den Seiten, mit Fenstern auch auf der Innenseite und Ziegeldach.
        foreach (var (x0, x1, z0, hz, col) in new[] { (-44f,-27f,-18f, 4f, RomeOchre), (26f,34f,-18f,-7f, new Color(200,112,78)) })
        {
            // Each tuple gives x range, back z, front z hz and colour. The left house spans z -18
            // to 4 and the right one -18 to -7.
            m.Box(new Vector3(x0, 0, z0), new Vector3(x1, 18, hz), col);
            // Front windows 0.05 in front of the house front at hz.
            Windows(m, x0 + 1, x1 - 1, 4, 17, hz + 0.05f, 2.6f, 3.6f, 1.1f, 2.2f, new(60, 85, 60));
            // Fenster auf der zum Platz gewandten Seitenwand.
            float inx = x0 < 0 ? x1 + 0.05f : x0 - 0.05f;
            // Side-wall grid: z starts at z0 + 1 in steps of 2.6 while below hz - 1.5, and y runs
            // 4, 7.6, 11.2 and 14.8. That gives 8 × 4 windows on the left house and 4 × 4 on the
            // right.
            for (float zz = z0 + 1; zz < hz - 1.5f; zz += 2.6f)
                for (float yy = 4; yy < 16; yy += 3.6f)
                    m.Quad(new Vector3(inx, yy, zz), new Vector3(inx, yy, zz + 1.1f), new Vector3(inx, yy + 2.2f, zz + 1.1f), new Vector3(inx, yy + 2.2f, zz), new(60, 85, 60), new Vector3(x0 < 0 ? 1 : -1, 0, 0));
            // Tiled roof over the same x and z range, at height 18.
            CityParts.Roof(m, x0, x1, z0, hz, 18, 2.2f, 0.4f, new Color(175, 85, 55));
        }
    });


    // Rom, Vittoriano: Marmorstufen, Sockelbau, Säulenhalle, Seitenbauten mit Figurengruppen, Mittelbau mit goldener Figur.
    private static List<VertexPositionColorNormal> Vittoriano => _vittoriano ??= Make(m =>
    {
        // Treppenstufen.
        for (int i = 0; i < 5; i++) m.Box(new Vector3(-50 + i*3, i*2.4f, -10 - i*3), new Vector3(50 - i*3, i*2.4f + 2.4f, 4 - i*3), Marble);
        // Dark green-grey for the two figure groups on the side blocks.
        var dark = new Color(110, 125, 105);

        // Base block, 124 wide and 32 high, behind the steps. The five steps shrink by 3 on each
        // side and move back 3 per step, topping out at 12.
        m.Box(new Vector3(-62, 0, -60), new Vector3(62, 32, -24), Marble);   // breiter Sockelbau
        // Slab from 32 to 34 that the colonnade stands on.
        m.Box(new Vector3(-36, 32, -50), new Vector3(36, 34, -26), Marble);
        // die 16-Säulen-Halle.
        CityParts.Columns(m, -34, 34, -27, 34, 16, 16, 1f, Marble);
        // Entablature starting at 50, the 34 and 16 passed to Columns added together.
        m.Box(new Vector3(-36, 50, -50), new Vector3(36, 55, -25), Marble);
        // Seitenbauten mit dunklen Figurengruppen obenauf.
        foreach (var s in new float[] { -40, 40 })
        {
            // Side blocks span x 34 to 46 (mirrored), overlapping the colonnade's ends at ±36 and
            // rising to 58.
            m.Box(new Vector3(s - 6, 32, -50), new Vector3(s + 6, 58, -26), Marble);
            // Two dark blobs stacked at heights 62 and 66 above each side block.
            m.Blob(new Vector3(s, 62, -38), new Vector3(4, 3, 4), dark, 3);
            m.Blob(new Vector3(s, 66, -38), new Vector3(1.5f, 3, 1.5f), dark, 4);
        }
        // Mittelbau mit goldener Figur.
        m.Box(new Vector3(-6, 10, -24), new Vector3(6, 26, -14), Marble);
        // Gold blob at height 30 over the central block, whose top is at 26.
        m.Blob(new Vector3(0,  30, -18), new Vector3(3, 4, 4.5f), new Color(175,150,80), 5);
    });
}

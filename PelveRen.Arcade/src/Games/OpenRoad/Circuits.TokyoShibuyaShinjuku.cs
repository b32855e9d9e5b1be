/*
 * Builds Tokyo landmark meshes: a pine-tree helper and five landmark vertex lists. Each list is
 * made by passing Make a lambda that adds boxes, blobs, cones, quads, blocks and helper shapes to
 * a MeshBuilder. The result is stored on first read through ??= and returned from then on. The
 * monster head is the one part built in a second builder and then appended to the main mesh with a
 * transform. The shrine draws its barrel colours and tree layout from a fixed-seed random source.
 */
namespace PelveRen.Arcade.Games.OpenRoad;

using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using PelveRen.Arcade.Games.SkyRings;

public static partial class Circuits
{
    /// <summary>
    /// The trunk leans from foot to foot + (1.2, 4.2, 0.3) × size, and three flattened blobs form
    /// the crown along it. Every offset and size is multiplied by size, so the tree scales about
    /// foot. Trees whose seeds differ by less than three share at least one blob seed.
    /// </summary>
    private static void TokyoPineTree(MeshBuilder m, Vector3 foot, float size, int seed)
    {
        Vector3 up = new Vector3(1.2f, 4.2f, 0.3f) * size;
        Props.Beam(m, foot, foot + up, 0.45f * size, new Color(92, 72, 56));
        m.Blob(foot + up + new Vector3(0, 0.4f, 0) * size, new Vector3(2.6f, 0.9f, 2.2f) * size, TokyoPine, seed);
        m.Blob(foot + new Vector3(-0.3f, 3.2f, 0.6f) * size, new Vector3(2.0f, 0.7f, 1.7f) * size, TokyoPine, seed + 1);
        m.Blob(foot + new Vector3(2.4f, 2.9f, -0.6f) * size, new Vector3(1.8f, 0.6f, 1.5f) * size, TokyoPine, seed + 2);
    }

    // Hachiko: Bronzefigur auf einem Steinsockel inmitten eines Beetrings.
    private static List<VertexPositionColorNormal> TokyoHachiko => _tokyoHachiko ??= Make(m =>
    {
        Color bronze = new(128, 104, 72);
        Color stone = new(104, 102, 98);
        // The ground plate is 6.4 by 6.4 and 0.45 high, and everything else stands on its top.
        m.Box(new Vector3(-3.2f, 0f, -3.2f), new Vector3(3.2f, 0.45f, 3.2f), new Color(160, 155, 146));
        for (int i = 0; i < 10; i++)
        {
            // Ten shrubs sit 36 degrees apart on a circle of radius 2.5, with seeds 3 to 12. For
            // example, i = 1 gives a = 0.628 rad and a centre at (2.02, 0.85, 1.47).
            float a = i * MathHelper.TwoPi / 10;
            m.Blob(new Vector3(MathF.Cos(a) * 2.5f, 0.85f, MathF.Sin(a) * 2.5f), new Vector3(0.8f, 0.5f, 0.8f),
                new Color(62, 108, 56), i + 3);
        }
        // Sockel und Deckplatte
        m.Box(new Vector3(-0.85f, 0.45f, -1.1f), new Vector3(0.85f, 2.3f, 1.1f), stone);
        // The cap overhangs the pedestal by 0.1 on each side and is tinted 15 percent toward
        // white. Its top at y 2.5 is the figure origin below.
        m.Box(new Vector3(-0.95f, 2.3f, -1.2f), new Vector3(0.95f, 2.5f, 1.2f), Color.Lerp(stone, Color.White, 0.15f));
        // Tafel vorne am Sockel
        m.Box(new Vector3(-0.4f, 1.2f, 1.09f), new Vector3(0.4f, 1.9f, 1.14f), new Color(70, 60, 45));

        // Every figure point goes through Q, which hands this one origin by ref to ScaledOffset.
        var o = new FigureOrigin { o = new(0, 2.5f, 0) };

        Vector3 Q(float u, float v, float w) => ScaledOffset(u, v, w, ref o);

        // Bronzefigur auf der Deckplatte
        {
            // Every blob and beam size in the figure carries the same literal factor 2.2, so
            // resizing the figure means changing all of them together.
            m.Blob(Q(-0.22f, 0.24f, 0), new Vector3(0.3f, 0.25f, 0.24f) * 2.2f, bronze, 1); // Rumpf
            foreach (float ez in new[] { -0.14f, 0.14f }) m.Blob(Q(-0.08f, 0.05f, ez), new Vector3(0.14f, 0.06f, 0.07f) * 2.2f, bronze, 2);
            m.Blob(Q(0.02f, 0.5f, 0), new Vector3(0.2f, 0.34f, 0.19f) * 2.2f, bronze, 3);
            foreach (float ez in new[] { -0.08f, 0.08f })
                Props.Beam(m, Q(0.12f, 0.45f, ez), Q(0.15f, 0.02f, ez), 0.09f * 2.2f, bronze);
            m.Blob(Q(0.1f, 0.9f, 0), new Vector3(0.16f, 0.15f, 0.14f) * 2.2f, bronze, 4);
            m.Blob(Q(0.27f, 0.85f, 0), new Vector3(0.11f, 0.07f, 0.07f) * 2.2f, bronze, 5);
            m.Cone(Q(0.06f, 1f, 0.07f), 0.05f * 2.2f, 0.14f * 2.2f, 5, bronze);
            Props.Beam(m, Q(0.06f, 1.02f, -0.08f), Q(0.13f, 0.95f, -0.15f), 0.06f * 2.2f, bronze);
            // The six beams join consecutive points 60 degrees apart on a circle of radius 0.08
            // around (-0.36, 0.52) in the x–y plane. k = 5 runs from 300 to 360 degrees, which
            // closes the ring where k = 0 starts.
            for (int k = 0; k < 6; k++)
            {
                float a = k * MathHelper.TwoPi / 6, b = (k + 1) * MathHelper.TwoPi / 6;
                Props.Beam(m, Q(-0.36f + MathF.Cos(a) * 0.08f, 0.52f + MathF.Sin(a) * 0.08f, 0), Q(-0.36f + MathF.Cos(b) * 0.08f, 0.52f + MathF.Sin(b) * 0.08f, 0), 0.06f * 2.2f, bronze);
            }
        }
    });

    // 109: drei kleine Spitzdächer-Türme in Reihe; Flugsteige dazwischen in bester 109-Tradition.
    private static List<VertexPositionColorNormal> Tokyo109 => _tokyo109 ??= Make(m => {
        for (int i = 0; i < 3; i++)
        {
            // The towers stand at x 6, 10.8 and 15.6. Each is a 1.2 by 0.7 shaft up to 2.9 with a
            // wider cap up to 3.5.
            float x = 6f + i * 4.8f;
            m.Box(new Vector3(x - 0.6f, 0f, -0.35f), new Vector3(x + 0.6f, 2.9f, 0.35f), new Color(190, 127, 91));
            m.Box(new Vector3(x - 0.8f, 2.9f, -0.45f), new Vector3(x + 0.8f, 3.5f, 0.45f), new Color(140, 59, 54));
        }
        // The six-sided cone is centred at x 15.7 on the third tower's cap height of y 3.5.
        m.Cone(new Vector3(15.7f, 3.5f, 0), 2.6f, 3f, 6, new Color(62, 66, 72));

        for (int i = 0; i < 2; i++)
        {
            // i = 0 gives a slab from x -4 to -8, 4 high, and i = 1 gives a slab from -9 to -13, 5
            // high. The two stand 1 apart.
            float a = -4f - i * 5f, ab = a - 4f;
            m.Box(new Vector3(a, 0, -0.7f), new Vector3(ab, 4f + i, -0.2f), new Color(241, 235, 224));
            // Window strips step 0.5 upward from y 0.6 while below 3.6. Each strip is 0.3 high and
            // reaches 0.05 past the slab at both ends.
            for (float y = 0.6f; y < 3.6f; y += 0.5f)
                m.Quad(new Vector3(a - 0.05f, y, -0.66f), new Vector3(ab + 0.05f, y, -0.66f), new Vector3(ab + 0.05f, y + 0.3f, -0.66f), new Vector3(a - 0.05f, y + 0.3f, -0.66f),
                    new Color(244, 205, 96), -Vector3.UnitZ);
            // A narrow dark panel stands 0.9 to 1.3 beyond each slab's end ab and is raised by i,
            // like the slab height.
            m.Box(new Vector3(ab - 1.3f, 0.8f + i, -0.4f), new Vector3(ab - 0.9f, 3.2f + i, -0.24f), new Color(46, 58, 96));
        }

        // Flugsteig
        for (int i = 0; i < 4; i++)
        {
            // The beams start at x 4, 5.8, 7.6 and 9.4. Each leans 0.8 toward -x while rising from
            // y 3 to 4.7, the underside of the red box.
            float x = 4 + i * 1.8f;
            Props.Beam(m, new Vector3(x, 3f, 0), new Vector3(x - 0.8f, 4.7f, 0), 0.2f, new Color(60, 104, 86));
        }
        m.Box(new Vector3(x: 10.1f, 4.7f, -0.35f), new Vector3(x: 13.7f, 5.6f, 0.35f), new Color(204, 56, 50));
        m.Box(new Vector3(x: 10.3f, 5.25f, -0.3f), new Vector3(x: 12.3f, 5.55f, 0.3f), new Color(244, 233, 190));
    });

    // Kabukicho: rotes Tor aus zwei Säulen mit geschwungenem Schildbalken, Lichtern und beidseitiger Leuchtschrift.
    private static List<VertexPositionColorNormal> TokyoKabukicho => _tokyoKabukicho ??= Make(m =>
    {
        Color red = new(222, 30, 36), neon = new(255, 252, 240), yellow = new(255, 236, 160);
        foreach (float x in new[] { -7.2f, 7.2f }) // Torsäulen auf dunklem Sockel
        {
            // Each pillar starts on top of a 0.9 by 0.9 dark plinth that is 0.6 high.
            m.Box(new Vector3(x - 0.45f, 0, -0.45f), new Vector3(x + 0.45f, 0.6f, 0.45f), TokyoDark);
            Props.Cylinder(m, new Vector3(x, 0.6f, 0), 0.3f, 7.8f, red, 8);
        }
        for (int i = 0; i < 12; i++)
        {
            // The twelve segments are 1.3 wide (15.6 / 12) and tile x -7.8 to 7.8 edge to edge,
            // because each segment's dx equals the next segment's x.
            float x = -7.8f + 15.6f * i / 12f, dx = x + 1.3f;
            // The top corners sit at y 8.2 and the bottom corners follow Sag. So the beam is 0.73
            // deep at x = ±7.8 and has zero depth at x = 0, and each straight segment spans the
            // curve between its two ends.
            m.Block(new[] { new Vector3(x, 8.2f, -0.35f), new Vector3(dx, 8.2f, -0.35f), new Vector3(dx, 8.2f, 0.35f), new Vector3(x, 8.2f, 0.35f),
                new Vector3(x, Sag(x), -0.35f), new Vector3(dx, Sag(dx), -0.35f), new Vector3(dx, Sag(dx), 0.35f), new Vector3(x, Sag(x), 0.35f) }, red); // Schildbalken mit geschwungener Unterkante
            // Two lights per segment sit 0.33 and 0.98 in from its left end, each centred 0.1
            // above the curve at that x.
            foreach (float sl in new[] { x + 0.33f, x + 0.98f })
                m.Box(new Vector3(sl - 0.14f, Sag(sl) - 0.05f, -0.2f), new Vector3(sl + 0.14f, Sag(sl) + 0.25f, 0.2f), yellow); // Lichter an der Unterkante
            m.Box(new Vector3(x + 0.5f, 8f, -0.2f), new Vector3(x + 0.8f, 8.25f, 0.2f), yellow); // Licht an der Oberkante
        }
        int[] glyphSeeds = { 11, 12, 13, 14, 1, 15, 16 }; // Schriftzeichen, hinten in umgekehrter Reihenfolge
        for (int i = 0; i < glyphSeeds.Length; i++)
        {
            float x = -6.45f + i * 1.9f;
            TokyoGlyph(m, x, 8.75f, 1.55f, 0.37f, neon, glyphSeeds[i]);
            // The back row at z -0.37 takes seeds from the opposite end, and only this row passes
            // the trailing -1. So at x -6.45 the front shows seed 11 and the back shows seed 16,
            // and a viewer behind the gate meets seed 11 first on their left.
            TokyoGlyph(m, x, 8.75f, 1.55f, -0.37f, neon, glyphSeeds[glyphSeeds.Length - 1 - i], -1);
        }

        // Sag is a static local function, so the loop above may call it before its declaration.
        // For example, Sag(5) = 8.2 - 0.3 = 7.9.
        static float Sag(float x) => 8.2f - 0.012f * x * x; // Unterkante des Schildbalkens
    });

    // Godzilla: breites Gebäude mit schlankem Turm, auf dem der Kopf des Ungeheuers sitzt.
    private static List<VertexPositionColorNormal> TokyoGodzilla => _tokyoGodzilla ??= Make(m =>
    {
        Color concrete = new(198, 190, 178), bright = new(220, 216, 208), band = new(62, 76, 92), // Beton, helle Kanten, Fensterbänder
            skin = new(64, 70, 66), plates = new(208, 206, 196), teeth = new(238, 234, 220); // Haut, Rückenplatten, Zähne
        // The main block is 48 wide and 31 high, and runs 38 deep from its front face at z = 0.
        m.Box(new(-24, 0, -38), new(24, 31, 0), concrete); // Hauptbau
        // Bands begin at y 5, 9.2, 13.4, 17.6, 21.8 and 26 and are 1.8 high. Each quad sits 0.05
        // outside its face so it does not coincide with the box surface.
        for (float by = 5f; by < 28f; by += 4.2f) // Fensterbänder vorne und an der linken Seite
        {
            m.Quad(new(-23, by, 0.05f), new(23, by, 0.05f), new(23, by + 1.8f, 0.05f), new(-23, by + 1.8f, 0.05f), band, Vector3.UnitZ);
            m.Quad(new(-24.05f, by, -37), new(-24.05f, by, -1), new(-24.05f, by + 1.8f, -1), new(-24.05f, by + 1.8f, -37), band, -Vector3.UnitX);
        }
        // Erdgeschoss und Dachkranz
        m.Box(new(-23.5f, 0, -0.5f), new(23.5f, 4, 0.3f), band);
        // The roof rim overhangs the main block by 0.3 on every side. Its top at y 31 is the floor
        // for both the tower and the head.
        m.Box(new(-24.3f, 30, -38.3f), new(24.3f, 31, 0.3f), bright);
        m.Box(new(-21, 8, 0.1f), new(-17, 28, 1.2f), new(205, 30, 35)); // hohes rotes Schild
        // Both glyphs lie at z 1.25, just in front of the red sign's face at z 1.2.
        TokyoGlyph(m, -20.4f, 22f, 2.8f, 1.25f, Color.White, 21);
        TokyoGlyph(m, -20.4f, 17.5f, 2.8f, 1.25f, Color.White, 22);

        // schlanker Turm mit Fensterbändern
        m.Box(new(-22, 31, -36), new(8, 128, -16), bright);
        // Tower bands step 3.4 from y 34 while below 126, so the last one spans 125.8 to 127.3,
        // under the tower top at 128.
        for (float ry = 34; ry < 126; ry += 3.4f)
        {
            m.Quad(new(-21, ry, -15.95f), new(7, ry, -15.95f), new(7, ry + 1.5f, -15.95f), new(-21, ry + 1.5f, -15.95f), band, Vector3.UnitZ);
            m.Quad(new(-22.05f, ry, -35), new(-22.05f, ry, -17), new(-22.05f, ry + 1.5f, -17), new(-22.05f, ry + 1.5f, -35), band, -Vector3.UnitX);
        }
        m.Box(new(-22.5f, 128, -36.5f), new(8.5f, 131, -15.5f), concrete); // Dachabschluss des Turms
        // Kopf des Ungeheuers, getrennt gebaut und vergrößert auf den Hauptbau gesetzt.
        var head = new MeshBuilder();
        // Head parts use local coordinates with the base at the origin and the snout toward +z.
        // They reach m only through the transformed append at the end.
        head.Blob(new Vector3(0, 0.6f, -3f), new(6, 3, 5), skin, 41);
        head.Blob(new Vector3(0, 4, -1), new(4.2f, 6, 4.2f), skin, 42);
        head.Blob(new Vector3(0, 9.6f, 2f), new(3.0f, 2.6f, 4.4f), skin, 43);
        head.Blob(new Vector3(0, 10.2f, 5.4f), new(2.3f, 1.3f, 2.8f), skin, 44); // Schnauze
        head.Blob(new Vector3(0, 7.5f, 4.8f), new(2f, 0.9f, 2.7f), skin, 45); // Unterkiefer
        head.Blob(new Vector3(0, 8.7f, 4.4f), new(1.7f, 0.8f, 2.3f), new(120, 40, 40), 46); // Maulinneres
        // along runs along local z toward the snout and side picks the side in x.
        for (float along = 3.4f; along < 7.6f; along += 0.7f) // Zahnreihen oben und unten
            foreach (float side in new[] { -1.45f, 1.45f })
            {
                // Upper teeth hang from y 9.4 to 8.7. Lower teeth rise from 7.9 to 8.4, set 0.3
                // further back in z and 10 percent further inward in x.
                Props.Beam(head, new Vector3(side, 9.4f, along), new Vector3(side * 0.95f, 8.7f, along), 0.3f, teeth);
                Props.Beam(head, new Vector3(side * 0.9f, 7.9f, along - 0.3f), new Vector3(side * 0.9f, 8.4f, along - 0.3f), 0.25f, teeth);
            }
        foreach (float side in new[] { -2.25f, 2.25f }) // Augen und Brauenwülste
        {
            // Both eyes use seed 47 and differ only in the sign of side.
            head.Blob(new Vector3(side, 10.9f, 2.8f), new(0.35f, 0.3f, 0.5f), new Color(240, 200, 80), 47);
            // Each brow beam runs from side × 1.05 at y 11.6 behind the eye to side × 0.9 at y
            // 11.4 in front of it.
            Props.Beam(head, new Vector3(side * 1.05f, 11.6f, 1.6f), new Vector3(side * 0.9f, 11.4f, 4f), 0.5f, skin);
        }
        for (int c = 0; c < 6; c++) // Rückenplatten
        {
            // u runs from 0 to 1 in steps of 0.2, so plates grow from h = 1.1 at the top to 2.8 at
            // the bottom. For example, c = 5 gives a base at (0, 2.2, -5.8) and a tip at (0, 4.44,
            // -8.32).
            float u = c / 5f, h = 1.1f + 1.7f * u;
            Vector3 a = new Vector3(0, 11.2f - 9f * u, -2.4f - 3.4f * u);
            Vector3 w = a + new Vector3(0, h * 0.8f, -h * 0.9f);
            // Each base is 0.7 wide in x and h long in z. It narrows to 0.16 by 0.3 at the tip,
            // which tapers the plate.
            head.Block(new[] { a + new Vector3(-0.35f, 0, -h * 0.5f), a + new Vector3(0.35f, 0, -h * 0.5f), a + new Vector3(0.35f, 0, h * 0.5f), a + new Vector3(-0.35f, 0, h * 0.5f),
                w + new Vector3(-0.08f, 0, -0.15f), w + new Vector3(0.08f, 0, -0.15f), w + new Vector3(0.08f, 0, 0.15f), w + new Vector3(-0.08f, 0, 0.15f) }, plates);
        }
        var claw = new Vector3(-5.6f, 1.2f, 6.6f); // Klaue
        Props.Beam(head, new Vector3(-3.8f, 2f, -1f), claw, 1.7f, skin);
        head.Blob(claw, new(1.1f, 0.7f, 1f), skin, 48);
        // Each of the three fingers gets a skin segment, then a tooth-coloured talon that drops
        // 1.2 from the finger's end.
        foreach (float a in new[] { -0.7f, 0f, 0.7f })
        {
            Props.Beam(head, claw + new Vector3(a, 0, 0.6f), claw + new Vector3(a * 1.2f, -0.4f, 1.5f), 0.32f, skin);
            Props.Beam(head, claw + new Vector3(a * 1.2f, -0.4f, 1.5f), claw + new Vector3(a * 1.2f, -1.6f, 1.7f), 0.26f, teeth);
        }
        // The matrix product scales before it translates, so a local point p lands at 1.5 p + (11,
        // 31, -10). The head base then sits on the roof at y 31, and the snout centre (0, 10.2,
        // 5.4) ends at (11, 46.3, -1.9).
        Props.Append(m, head.Vertices, Matrix.CreateScale(1.5f) * Matrix.CreateTranslation(11, 31, -10));
    });

    // Meiji-Schrein: Weg durch einen Hain, großes Tor am Eingang, bunte Fässer am Weg, Pavillon mit Seitengängen
    // und dahinter die Haupthalle.
    private static List<VertexPositionColorNormal> TokyoMeiji => _tokyoMeiji ??= Make(m =>
    {
        // The fixed seed 31 makes every build yield the same barrels and trees. Barrels draw
        // first, so changing the barrel loops shifts the whole tree layout.
        Color cypress = new(132, 112, 90), green = new(90, 146, 124), white = new(236, 230, 214),
            wood = new(176, 146, 108), stone = new(172, 168, 158); System.Random rnd = new(31);
        m.Box(new(-5, 0, -98), new(5, 0.12f, 2), new(208, 202, 190)); // Weg vom Eingang zum Schrein (in die Tiefe, -z)
        foreach (float cx in new[] { -4.8f, 4.8f })
        {
            // Posts stand at x ±4.8 on the gate line z -4 and taper toward topRadius 0.55, while
            // the plinths use a wider 0.85.
            Props.Cylinder(m, new Vector3(cx, 0, -4), 0.62f, 12, cypress, sides: 10, topRadius: 0.55f); // Torpfosten
            Props.Cylinder(m, new Vector3(cx, 0, -4), 0.85f, 1.1f, TokyoDark, sides: 10);            // Pfostensockel
        }
        m.Box(new Vector3(-7.2f, 9, -4.35f), new Vector3(7.2f, 9.8f, -3.65f), cypress); // unterer Querbalken
        m.Box(new Vector3(-0.35f, 9.8f, -4.3f), new Vector3(0.35f, 11.6f, -3.7f), cypress); // Mittelstütze
        for (int i = 0; i < 8; i++)
        { // geschwungener oberer Querbalken aus Segmenten
            // Eight 2.15-wide segments tile x -8.6 to 8.6. The 0.012 x² term lifts the beam from
            // 11.6 at the centre to about 12.49 at the ends, and each segment's upper face is 1.5
            // higher and 0.15 wider on both z sides.
            float ax = -8.6f + i * 17.2f / 8f, bx = ax + 2.15f;
            float ay = 11.6f + 0.012f * ax * ax, by = 11.6f + 0.012f * bx * bx;
            m.Block(new[] { new Vector3(ax, ay, -4.55f), new Vector3(bx, by, -4.55f), new Vector3(bx, by, -3.45f), new Vector3(ax, ay, -3.45f),
                new Vector3(ax, ay + 1.5f, -4.7f), new Vector3(bx, by + 1.5f, -4.7f), new Vector3(bx, by + 1.5f, -3.3f), new Vector3(ax, ay + 1.5f, -3.3f) }, cypress);
        }
        // White is listed twice, so rnd.Next(7) picks it for about two barrels in seven.
        var barrelColours = new[] { new Color(242, 238, 228), new Color(242, 238, 228), new Color(200, 40, 38), new Color(36, 62, 140), new Color(228, 186, 64), new Color(40, 40, 40), new Color(245, 245, 240) }; // Fassfarben
        for (int r = 0; r < 3; r++)
        {
            // r = 0, 1, 2 gives racks at x -8.4, -9.3 and -10.2, with tops at 0.35, 1.4 and 2.45.
            float rx = -8.4f - r * 0.9f; var rh = 0.35f + r * 1.05f; // Reihen hintereinander, nach außen höher
            m.Box(new(rx - 0.6f, 0, -36.6f), new(rx + 0.6f, rh, -13.4f), TokyoWood); // Holzgestell
            // Barrels sit every 1.25 from z -36 while above -13.5, which gives 18 per rack with
            // the last at -14.75.
            for (float z = -36; z < -13.5f; z += 1.25f) // Fässer längs des Gestells
                Props.Cylinder(m, new(rx, rh, z), 0.56f, 0.95f, barrelColours[rnd.Next(barrelColours.Length)], sides: 6);
        }
        for (int i = 0; i < 46; i++) // Bäume des Hains beidseits des Wegs
        {
            float x = (rnd.Next(2) == 0 ? -1 : 1) * (11 + (float)rnd.NextDouble() * 34), z = -8 - (float)rnd.NextDouble() * 96;
            // A skipped candidate has already used three draws, so fewer than 46 trees can be
            // placed.
            if (MathF.Abs(x) < 28 && z < -48) continue; // Platz für Pavillon und Haupthalle
            float h = 13 + (float)rnd.NextDouble() * 9;
            // With h = 20, the trunk ends at 10 and the crown is centred at 13.2 with a vertical
            // size of 7.2.
            Props.Beam(m, new Vector3(x, 0, z), new Vector3(x, h * 0.5f, z), 0.7f, new Color(88, 72, 58));
            m.Blob(new Vector3(x, h * 0.66f, z), new Vector3(4.5f, h * 0.36f, 4.5f), Color.Lerp(new Color(38, 74, 44), new Color(62, 100, 56), (float)rnd.NextDouble()), i);
        }
        m.Box(new Vector3(-10, 0, -60), new Vector3(10, 0.6f, -53), stone); // niedrige Steinplattform mit Pavillon
        foreach (float x in new[] { -8.5f, -3f, 3f, 8.5f }) Props.Cylinder(m, new Vector3(x, 0.6f, -56.5f), 0.4f, 5.4f, wood, sides: 8);
        // The walls fill x 3.6 to 8.4 on each side, leaving x -3.6 to 3.6 open.
        foreach (float x in new[] { -6f, 6f }) m.Box(new Vector3(x - 2.4f, 0.6f, -57.5f), new Vector3(x + 2.4f, 5.4f, -55.5f), white); // helle Wände
        m.Box(new Vector3(-9.5f, 5.4f, -59), new Vector3(9.5f, 6.4f, -54), wood); CityParts.Roof(m, -9.5f, 9.5f, -59, -54, 6.4f, 3, 2.4f, green, 0.4f); // Balkenkranz + geschwungenes Dach
        foreach (float x in new[] { -1f, 1f }) // Seitengänge links und rechts
        {
            // The sign of x only picks a side. A positive x builds the corridor from the platform
            // edge at 10 out to 40, a negative x from -40 to -10.
            m.Box(new Vector3(x > 0 ? 10 : -40, 0, -57.5f), new Vector3(x > 0 ? 40 : -10, 3.4f, -55.5f), white);
            CityParts.Roof(m, x > 0 ? 10 : -40, x > 0 ? 40 : -10, -58, -55, 3.4f, 1.4f, 1.2f, green);
        }
        m.Box(new Vector3(-18, 0, -92), new Vector3(18, 1.2f, -68), stone); // Haupthalle
        m.Box(new Vector3(-15, 1.2f, -90), new Vector3(15, 6.6f, -71), white);
        // px takes -14, -10, … 14 for eight columns, and the bound 14.1 keeps 14 inside. The
        // columns stand at z -70, 1 in front of the wall at -71.
        for (float px = -14; px <= 14.1f; px += 4) Props.Cylinder(m, new Vector3(px, 1.2f, -70), 0.35f, 5.4f, wood, sides: 8); // Säulen vorne
        m.Box(new Vector3(-15.5f, 5.8f, -90.5f), new Vector3(15.5f, 6.6f, -69.5f), wood); CityParts.Roof(m, -16, 16, -91, -69, 6.6f, 6.5f, 3.2f, green, 0.5f); // Balkenkranz + hohes, weit ausschwingendes Dach
        // The canopy runs from z -69 forward to -63.5 and drops about 2 over that run. The posts
        // at x ±6.5, z -64 stand under its front edge.
        m.Block(new[] { new Vector3(-7, 6.4f, -69), new Vector3(7, 6.4f, -69), new Vector3(7, 4.4f, -63.5f), new Vector3(-7, 4.4f, -63.5f),
            new Vector3(-7, 7, -69), new Vector3(7, 7, -69), new Vector3(7, 4.9f, -63.5f), new Vector3(-7, 4.9f, -63.5f) }, green); // vorgezogenes Vordach
        foreach (float hx in new[] { -6.5f, 6.5f }) Props.Cylinder(m, new Vector3(hx, 0, -64), 0.3f, 4.5f, wood, sides: 6);
        // grüner Balken quer über der Haupthalle
        Props.Beam(m, new Vector3(-12, 13.3f, -80), new Vector3(12, 13.3f, -80), 0.6f, new Color(60, 100, 86));
    });
}

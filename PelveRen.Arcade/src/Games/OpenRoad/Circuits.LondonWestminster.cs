using Microsoft.Xna.Framework;

using Vertex = Microsoft.Xna.Framework.Graphics.VertexPositionColorNormal;
using MeshBuilder = PelveRen.Arcade.Games.SkyRings.MeshBuilder;

namespace PelveRen.Arcade.Games.OpenRoad;

public static partial class Circuits
{
    // The Horse Guards: a Portland block with its archway, clock turret and lead cupola,
    // a wing and a house to either side, and a trooper in a sentry box by the railings.
    private static List<Vertex> LondonHorseGuards => _londonHorseGuards ??= Make(m =>
    {
        var lead = new Color(78, 86, 96);
        var mullion = new Color(58, 64, 72);
        m.Box(new(-36, -0.4f, -14), new(36, 0.1f, 18), new(200, 190, 168)); // honey gravel
        m.Box(new(-14, -5, -32), new(14, 17, -12), Portland);
        // The windows sit 0.05 in front of the wall at z -12, so the two surfaces never share a
        // plane and flicker. The same gap is used at -13.95 and -5.95 below.
        Windows(m, -13, 13, 4, 16, -11.95f, 3.2f, 6, 1.4f, 3, mullion);
        ParisArch(m, new(0, 0, -12), Vector3.UnitX, 5, 4, Vector3.UnitZ, new(40, 40, 44), false);
        Pediment(m, -8, 8, 17, 3, -12.6f, -11.6f, Portland);
        CityParts.Roof(m, -14, 14, -32, -12, 17, 4, 0.3f, lead);
        m.Box(new(-4.5f, 17, -26), new(4.5f, 27, -17), Portland);

        // The clock faces on the turret: a white dial with two hands.
        foreach (var n in new[] { Vector3.UnitZ, Vector3.UnitX, -Vector3.UnitX })
        {
            // This turns the face normal into a horizontal axis along the face: UnitZ gives UnitX,
            // UnitX gives UnitZ, and -UnitX gives -UnitZ. The back face (-Z) gets no dial.
            var across = new Vector3(n.Z, 0, n.X);
            // The turret spans x -4.5..4.5 and z -26..-17, so stepping 4.5 out from its centre
            // puts the dial on each face.
            var c = new Vector3(0, 23, -21.5f) + n * 4.5f;
            ParisDisc(m, c, across, 2.3f, n, new(245, 242, 232), 14);
            // Both hands sit 0.15 out along the normal so they stay in front of the dial. The time
            // shown is fixed.
            Props.Beam(m, c + n * 0.15f, c + n * 0.15f + Vector3.UnitY * 1.7f, 0.18f, new(20, 20, 22));
            Props.Beam(m, c + n * 0.15f, c + n * 0.15f + across * 1.2f, 0.2f, new(20, 20, 22));
        }

        // The lantern and its lead cupola.
        m.Box(new(-5, 27, -26.5f), new(5, 28, -16.5f), Portland);
        Props.Cylinder(m, new(0, 28, -21.5f), 3, 4, Portland, 8, -1);
        CityParts.Dome(m, new(0, 32, -21.5f), 3.3f, 3.0f, LondonLead, 8);
        Props.Cylinder(m, new(0, 35, -21.5f), 0.8f, 2.2f, LondonLead, 6, 0.2f);
        Props.Beam(m, new(0, 37, -21.5f), new(0, 39, -21.5f), 0.12f, LondonGold);

        // side mirrors the wings and houses. The ternaries keep the smaller x as the first corner,
        // as every Box call here passes it.
        foreach (var side in new[] { -1f, 1f })
        {
            m.Box(new(side > 0 ? 14 : -30, -5, -30), new(side > 0 ? 30 : -14, 13, -14), Portland);
            Windows(m, side > 0 ? 15 : -29, side > 0 ? 29 : -15, 3, 12, -13.95f, 3.2f, 5, 1.3f, 2.8f, mullion);
            CityParts.Roof(m, side > 0 ? 14 : -30, side > 0 ? 30 : -14, -30, -14, 13, 3, 0.3f, lead);
            m.Box(new(side > 0 ? 28 : -38, -5, -30), new(side > 0 ? 38 : -28, 15, -6), Portland);
            Windows(m, side > 0 ? 29 : -37, side > 0 ? 37 : -29, 3, 14, -5.95f, 3, 5.5f, 1.4f, 3, mullion);
            Pediment(m, side > 0 ? 28 : -38, side > 0 ? 38 : -28, 15, 2.6f, -7, -5.6f, Portland);
            CityParts.Roof(m, side > 0 ? 28 : -38, side > 0 ? 38 : -28, -30, -6, 15, 3, 0.3f, lead);

            // The sentry box: back wall, two side walls, a roof and pediment, the trooper inside.
            var x = side * 9f;
            m.Box(new(x - 2.1f, 0, 13.6f), new(x + 2.1f, 4.8f, 14), Portland);
            foreach (var o in new[] { -2.1f, 1.8f })
                m.Box(new(x + o, 0, 14), new(x + o + 0.3f, 4.8f, 17.4f), Portland);
            m.Box(new(x - 2.4f, 4.8f, 13.4f), new(x + 2.4f, 5.4f, 17.8f), Portland);
            Pediment(m, x - 2.4f, x + 2.4f, 5.4f, 1.1f, 17.2f, 17.8f, Portland);
            LondonTrooper(m, new(x, 0, 15.6f));
        }

        // Posts go every 0.9 along the gravel edge at z 18. The first test leaves 2.6 clear either
        // side of x ±9 for the sentry boxes, whose roofs are 2.4 wide each way. The second test
        // leaves x -3..3 open for the arch.
        for (var xx = -36f; xx <= 36f; xx += 0.9f) // the railings, open at the boxes and the arch
            if (MathF.Abs(MathF.Abs(xx) - 9) > 2.6f && MathF.Abs(xx) > 3)
                Props.Beam(m, new(xx, 0, 18), new(xx, 2.2f, 18), 0.07f, new(25, 25, 28));
    });

    // Westminster Abbey: the nave under one long lead roof with its aisles and flying
    // buttresses, the north transept front, the crossing, the Lady Chapel to the east,
    // and the west front with its two towers, clock and great window.
    private static List<Vertex> LondonAbbey => _londonAbbey ??= Make(m =>
    {
        var portland = new Color(208, 197, 168);
        var stone = new Color(186, 175, 148);
        var iron = new Color(54, 56, 64);
        var glass = new Color(70, 70, 120);
        m.Box(new(-46, -5, -9), new(40, 31, 9), portland);
        // Corners go bottom four, then top four, in the same order round. The ridge pair sits 0.1
        // either side of z=0 instead of meeting, so each roof face keeps four distinct corners.
        // The 0.4 past the ±9 walls is the eaves overhang.
        m.Block([new(-46, 31, -9.4f), new(40, 31, -9.4f), new(40, 31, 9.4f), new(-46, 31, 9.4f),
                 new(-46, 38, -0.1f), new(40, 38, -0.1f), new(40, 38, 0.1f), new(-46, 38, 0.1f)], LondonLead); // one long lead roof

        foreach (var side in new[] { -1f, 1f })
        {
            m.Box(new(-46, -5, side > 0 ? 9 : -16), new(40, 16, side > 0 ? 16 : -9), portland);
            m.Block([new(-46, 16, side * 16.4f), new(40, 16, side * 16.4f), new(40, 16, side * 9),
                     new(-46, 16, side * 9), new(-46, 20, side * 9.4f), new(40, 20, side * 9.4f),
                     new(40, 20, side * 9), new(-46, 20, side * 9)], LondonLead);
        }

        // x runs -42, -36 … 36. The skip drops -12, -6 and 0, the bays the transept (x -14..4)
        // covers. Windows and buttresses are built on the +Z side only.
        for (var x = -42f; x < 38; x += 6)
        {
            if (x > -15 && x < 5) continue; // the transept crosses here
            ParisArch(m, new(x, 3, 16), Vector3.UnitX, 2.6f, 8, Vector3.UnitZ, iron, true);
            ParisArch(m, new(x, 21, 9), Vector3.UnitX, 2.6f, 6, Vector3.UnitZ, iron, true);

            // Pinnacles on the buttresses.
            m.Box(new(x + 2.1f, -5, 18.5f), new(x + 3.9f, 23, 20.5f), portland);
            m.Cone(new(x + 3, 23, 19.5f), 1.2f, 4.5f, 4, portland, MathF.PI / 4);
            Props.Beam(m, new(x + 3, 29, 9.4f), new(x + 3, 20, 19.5f), 0.8f, portland); // flying buttress
        }

        // The north transept: its gable, rose window, three portals and the flanking turrets.
        m.Box(new(-14, -5, -24), new(4, 31, 26), portland);
        // The ridge runs along z at x -5, the middle of the transept's -14..4.
        m.Block([new(-14.4f, 31, -24), new(4.4f, 31, -24), new(4.4f, 31, 26), new(-14.4f, 31, 26),
                 new(-5.1f, 39, -24), new(-4.9f, 39, -24), new(-4.9f, 39, 26), new(-5.1f, 39, 26)], LondonLead);
        Pediment(m, -14, 4, 31, 8, 25.4f, 26.4f, portland);
        // The glass disc is 0.05 further out and 0.9 smaller in radius, so a ring of stone shows
        // round it.
        ParisDisc(m, new(-5, 23, 26.4f), Vector3.UnitX, 6, Vector3.UnitZ, stone, 16);   // the rose window
        ParisDisc(m, new(-5, 23, 26.45f), Vector3.UnitX, 5.1f, Vector3.UnitZ, glass, 16);
        foreach (var (x, half) in new[] { (-11f, 3f), (-5f, 4.4f), (1f, 3f) }) // the portals
            ParisArch(m, new(x, 0, 26.4f), Vector3.UnitX, half, 7, Vector3.UnitZ, iron, true);
        foreach (var tx in new[] { -14.5f, 4.5f })
        {
            m.Box(new(tx - 1.5f, -5, 24), new(tx + 1.5f, 36, 27), portland);
            m.Cone(new(tx, 36, 25.5f), 1.6f, 7, 6, portland);
        }

        // The crossing: a squat lantern with a pinnacle at each corner.
        m.Box(new(-13, 31, -8), new(3, 42, 8), portland);
        foreach (var px in new[] { -13f, 3 })
            foreach (var pz in new[] { -8f, 8 })
                m.Cone(new(px, 42, pz), 1.1f, 4, 6, portland);

        // The Lady Chapel at the east end: a Portland block, its buttress turrets capped in lead.
        m.Box(new(-64, -5, -12), new(-46, 26, 12), portland);
        CityParts.Roof(m, -64, -46, -12, 12, 26, 5, 0.2f, LondonLead); // one roof for the whole block
        for (var x = -62f; x <= -48; x += 7)
            foreach (var zt in new[] { -12.5f, 12.5f })
            {
                Props.Cylinder(m, new(x, 0, zt), 1.3f, 28, portland, 8, -1);
                CityParts.Dome(m, new(x, 28, zt), 1.4f, 2.4f, LondonLead, 8);
            }

        // The west towers: string course, belfry openings, a tall window each,
        // battlements and four pinnacled corner turrets.
        foreach (var tz in new[] { -12f, 12f })
        {
            // With tz = ±12 the towers span z 5.5..18.5 on each side, which leaves exactly the
            // ±5.5 gap the west front box fills.
            m.Box(new(40, -5, tz - 6.5f), new(52, 64, tz + 6.5f), portland);
            m.Box(new(39.6f, 46, tz - 6.9f), new(52.4f, 47.2f, tz + 6.9f), stone);
            foreach (var dz in new[] { -2.4f, 2.4f })
                ParisArch(m, new(52, 49, tz + dz), Vector3.UnitZ, 2.4f, 9, Vector3.UnitX, iron, true);
            // Sign(tz) puts this opening on each tower's outer face (z ±18.5) and turns it away
            // from the other tower.
            ParisArch(m, new(46, 49, tz + MathF.Sign(tz) * 6.5f), Vector3.UnitX, 2.6f, 9, new(0, 0, MathF.Sign(tz)), iron, true);
            ParisArch(m, new(52, 22, tz), Vector3.UnitZ, 3, 12, Vector3.UnitX, iron, true);
            for (var x = 40.5f; x < 52; x += 2.2f)
                foreach (var z in new[] { tz - 6.5f, tz + 6.5f })
                    m.Box(new(x, 64, z - 0.3f), new(x + 1, 65.2f, z + 0.3f), portland);
            foreach (var (cx, cz) in new[] { (40f, tz - 6.5f), (52f, tz - 6.5f), (40f, tz + 6.5f), (52f, tz + 6.5f) })
            {
                Props.Cylinder(m, new(cx, 60, cz), 1.1f, 7, portland, 8, -1);
                m.Cone(new(cx, 67, cz), 1.2f, 5, 8, portland);
            }
        }

        // The clock on the north tower.
        ParisDisc(m, new(52, 39, 12), Vector3.UnitZ, 2.1f, Vector3.UnitX, new(40, 60, 120), 12);
        ParisDisc(m, new(52.05f, 39, 12), Vector3.UnitZ, 0.5f, Vector3.UnitX, LondonGold, 8);

        // The west front between the towers: its gable, the great window and the door.
        m.Box(new(40, -5, -5.5f), new(50, 40, 5.5f), portland);
        m.Block([new(40, 40, -5.5f), new(50, 40, -5.5f), new(50, 40, 5.5f), new(40, 40, 5.5f),
                 new(40, 46, -0.1f), new(50, 46, -0.1f), new(50, 46, 0.1f), new(40, 46, 0.1f)], portland);
        ParisArch(m, new(50, 13, 0), Vector3.UnitZ, 7, 16, Vector3.UnitX, glass, true);
        ParisArch(m, new(50, 0, 0), Vector3.UnitZ, 4, 6, Vector3.UnitX, iron, true);
    });

    // A river clipper: twin hulls, a white deck, the glazed cabin with its band,
    // and the wheelhouse on top.
    private static List<Vertex> LondonClipper => _londonClipper ??= Make(m =>
    {
        var paint = new Color(28, 50, 96);
        // Each hull's underside stops at x 15 while its top reaches 19 and narrows to 0.6, which
        // rakes the bow forward.
        foreach (var sz in new[] { -2.6f, 2.6f })
            m.Block([new(-16, -1.4f, sz - 0.9f), new(15, -1.4f, sz - 0.9f), new(15, -1.4f, sz + 0.9f), new(-16, -1.4f, sz + 0.9f),
                     new(-16, 1, sz - 1.3f), new(19, 1.2f, sz - 0.3f), new(19, 1.2f, sz + 0.3f), new(-16, 1, sz + 1.3f)], paint);
        // The deck spans z ±3.9, the outer edge of both hulls (2.6 + 1.3).
        m.Box(new(-16, 1, -3.9f), new(17, 1.5f, 3.9f), new(240, 240, 240));
        m.Box(new(-12, 1.5f, -3.4f), new(11, 3.6f, 3.4f), new(120, 150, 170));      // the glass
        m.Box(new(-12.05f, 2, -3.45f), new(11.05f, 2.3f, 3.45f), new(200, 30, 40)); // the route band
        m.Box(new(-12.2f, 3.6f, -3.5f), new(11.2f, 3.9f, 3.5f), new(240, 240, 240));
        m.Box(new(4, 3.9f, -1.5f), new(8, 5.3f, 1.5f), new(240, 240, 240));          // the wheelhouse
        m.Box(new(7.9f, 4.3f, -1.4f), new(8.05f, 5.1f, 1.4f), new(60, 75, 90));
    });

    // Battersea Power Station: the long brick hall between two taller end blocks,
    // pilaster strips and tall windows, a raised centre, and the four white chimneys
    // standing on the corners.
    private static List<Vertex> LondonBattersea => _londonBattersea ??= Make(m =>
    {
        var brick = new Color(156, 86, 64);
        var brickDark = new Color(128, 68, 52);
        var white = new Color(240, 238, 232);

        m.Box(new(-62, -5, -48), new(62, 38, 48), brick, new Color(80, 80, 85));
        foreach (var side in new[] { -1f, 1f })
            m.Box(new(side > 0 ? 42 : -64, -5, -50), new(side > 0 ? 64 : -42, 50, 50),
                brick, new Color(80, 80, 85));
        for (var bx = -60f; bx < 60; bx += 5)
        {
            // bx runs -60 to 55 in steps of 5. Strips with |bx| above 40 fall on the end blocks
            // and reach their z 50 face and height 50. The hall's strips stop at 38, with a window
            // between each pair.
            bool outer = MathF.Abs(bx) > 40;
            m.Box(new(bx, 0, outer ? 50 : 48), new(bx + 1.4f, outer ? 50 : 38, (outer ? 50 : 48) + 0.8f), brickDark);
            if (!outer)
                m.Quad(new(bx + 2, 6, 48.05f), new(bx + 3.6f, 6, 48.05f),
                    new(bx + 3.6f, 34, 48.05f), new(bx + 2, 34, 48.05f), new(60, 58, 60), Vector3.UnitZ);
        }
        foreach (var ex in new[] { -64f, 64 })
            for (var z = -48f; z < 48; z += 6)
                m.Box(new(ex - 0.8f, 0, z), new(ex + 0.8f, 50, z + 1.4f), brickDark);

        m.Box(new(-20, 38, -20), new(20, 44, 20), brick);

        // x ±53 is the middle of each end block (42..64), so the chimneys stand on the end-block
        // tops at y 50.
        foreach (var cx in new[] { -53f, 53 })
            foreach (var cz in new[] { -40f, 40 })
            {
                var b = new Vector3(cx, 50, cz);
                m.Box(b + new Vector3(-6, 0, -6), b + new Vector3(6, 4, 6), white);
                m.Box(b + new Vector3(-5, 4, -5), b + new Vector3(5, 7, 5), white);
                // The sections stack from y 7: 7+6 gives 13, and 13+38 gives 51. Each taper ends
                // at the radius the next part starts with.
                Props.Cylinder(m, b + new Vector3(0, 7, 0), 4.6f, 6, white, 12, 3.8f);
                Props.Cylinder(m, b + new Vector3(0, 13, 0), 3.8f, 38, white, 12, 3.1f);
                Props.Cylinder(m, b + new Vector3(0, 51, 0), 3.4f, 1.4f, white, 12, -1);
                Props.Cylinder(m, b + new Vector3(0, 52.35f, 0), 2.5f, 0.1f, new(50, 50, 52), 12, -1);
            }
    });
}

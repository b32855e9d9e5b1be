using Microsoft.Xna.Framework;
using PelveRen.Arcade.Games.SkyRings;
using static PelveRen.Arcade.Games.OpenRoad.CityParts;
using static PelveRen.Arcade.Games.OpenRoad.Props;

namespace PelveRen.Arcade.Games.OpenRoad;

/// <summary>London landmark backdrops for the circuits (warship, Walkie-Talkie, Piccadilly
/// Circus, Eros, Wellington Arch, deckchairs). Meshes are built on first use and cached.</summary>
public static partial class Circuits
{
    private static List<VertexPositionColorNormal> LondonBelfast => _londonBelfast ??= Make(m =>
    {
        var hull = new Color(168, 172, 176); // hull grey
        var slate = new Color(118, 126, 136);
        var blueGrey = new Color(84, 100, 120);
        var deck = new Color(150, 140, 120);

        // Hull, flaring from the keel out to the deck edge.
        m.Block(new Vector3[]
        {
            new(-64, -6, -7), new(62, -6, -7), new(62, -6, 7), new(-64, -6, 7),
            new(-68, 5, -9.5f), new(64, 5, -9.5f), new(64, 5, 9.5f), new(-68, 5, 9.5f),
        }, hull, deck);
        // Bow, tapering to the stem.
        m.Block(new Vector3[]
        {
            new(62, -6, -7), new(80, -3, -0.3f), new(80, -3, 0.3f), new(62, -6, 7),
            new(64, 5, -9.5f), new(84, 7, -0.4f), new(84, 7, 0.4f), new(64, 5, 9.5f),
        }, hull, deck);
        // Camouflage panels along both sides.
        foreach (var z in new float[] { -1, 1 })
        {
            // Panels stand just outboard of the flared hull, whose side is about 8.14 out at y -1
            // and 9.39 at y 4.5, against 9.1 and 9.56 here. The normal tilts slightly up with the
            // flare.
            var n = new Vector3(0, 0.15f, z);
            foreach (var (x0, x1, y0, paint) in new[] { (-60f, -38f, 4.5f, slate), (-30f, -6, 4.8f, blueGrey), (6f, 26, 4.2f, slate), (36f, 58, 4.8f, blueGrey) })
                m.Quad(new Vector3(x0, -1, z * 9.1f), new Vector3(x1, -1, z * 9.1f), new Vector3(x1 - 6, y0, z * 9.56f), new Vector3(x0 + 4, y0, z * 9.56f), paint, n);
        }

        // Superstructure tiers.
        m.Box(new Vector3(-26, 5, -6), new Vector3(20, 11, 6), hull);
        m.Box(new Vector3(10, 11, -4.5f), new Vector3(21, 18, 4.5f), hull);
        m.Box(new Vector3(13, 18, -3), new Vector3(20, 21, 3), slate);

        // Raked funnels with soot-dark caps.
        foreach (var fx in new float[] { -16, 0 })
        {
            // The top is shifted 1.6 toward the stern and narrowed from 2.2 to 1.9, giving the
            // rake.
            m.Block(new Vector3[] { new(fx - 3, 11, -2.2f), new(fx + 3, 11, -2.2f), new(fx + 3, 11, 2.2f), new(fx - 3, 11, 2.2f), new(fx - 4.6f, 22, -1.9f), new(fx + 1.4f, 22, -1.9f), new(fx + 1.4f, 22, 1.9f), new(fx - 4.6f, 22, 1.9f) }, hull);
            // The cap overhangs the funnel top by 0.2 on each side.
            m.Box(new Vector3(fx - 4.8f, 22, -2), new Vector3(fx + 1.6f, 23, 2), new Color(30, 30, 32)); // soot top
        }

        // Tripod masts, each with a yard across it.
        foreach (var (fx, fh) in new[] { (8f, 36f), (-26f, 32f) })
        {
            Beam(m, new Vector3(fx, 11, 0), new Vector3(fx - 2, fh, 0), 0.7f, hull);
            // Tripod legs meet the leaning pole near fh - 8. For fh 36 the pole there is about
            // 1.36 astern of fx, and the legs end at 1.6.
            foreach (var lz in new float[] { -3, 3 })
                Beam(m, new Vector3(fx - 3, 11, lz), new Vector3(fx - 1.6f, fh - 8, 0), 0.4f, hull);
            Beam(m, new Vector3(fx - 1.8f, fh - 6, -3), new Vector3(fx - 1.8f, fh - 6, 3), 0.3f, hull);
        }

        // Gun turrets fore and aft, three barrels each, trained outwards.
        foreach (var (tx, th, facing) in new[] { (44f, 5f, 1f), (30f, 7.5f, 1f), (-38f, 7.5f, -1f), (-52f, 5f, -1f) })
        {
            // Only the raised turrets at 7.5 get a barbette from the deck at y 5 up to their base,
            // which lifts them above the deck-level ones.
            if (th > 5) m.Box(new Vector3(tx - 4, 5, -4), new Vector3(tx + 4, th, 4), hull);
            m.Block(new Vector3[] { new(tx - 4, th, -3.4f), new(tx + 4, th, -3.4f), new(tx + 4, th, 3.4f), new(tx - 4, th, 3.4f), new(tx - 3.2f, th + 3, -2.8f), new(tx + 3, th + 3, -2.8f), new(tx + 3, th + 3, 2.8f), new(tx - 3.2f, th + 3, 2.8f) }, slate);
            // facing is +1 forward and -1 aft, so barrels run from 3 to 12 units out toward bow or
            // stern, rising 0.8 over their length.
            foreach (var gz in new float[] { -1.4f, 0, 1.4f })
                Beam(m, new Vector3(tx + facing * 3, th + 1.5f, gz), new Vector3(tx + facing * 12, th + 2.3f, gz), 0.4f, slate);
        }

        // Flagpole at the stern.
        Beam(m, new Vector3(-67, 5, 0), new Vector3(-67, 11, 0), 0.15f, hull);
        Flag(m, new Vector3(-67, 11, 0), new Vector3(-3, 0, 0), new Vector3(0, -1.8f, 0), FlagKind.Britain);
    });

    private static List<VertexPositionColorNormal> LondonWalkieTalkie => _londonWalkieTalkie ??= Make(m =>
    {
        var glassNight = new Color(176, 196, 206);
        var glassDay = new Color(138, 156, 170);
        // Seven lamp bands use off from -0.9 to 0.9 in 0.3 steps. The bound of 0.91 keeps the last
        // band when float drift lands it just above 0.9.
        var warmLamps = new Color(232, 236, 240);
        // StoreyPoint maps ring i and face coordinates u, a in -1..1 to a point. For example,
        // StoreyPoint(0, -1, -1) is (12, 6, 13), and ring 14 sits at x -16.
        Vector3 StoreyPoint(int i, float u, float a) => new(12 - i * 2, 14 + u * 8, 19 + a * 6);
        // Fourteen storeys use rings 0 to 14. The crown and the lit bands also read ring 14, so
        // they must change with this count.
        for (int i = 0; i < 14; i++)
        {
            // Glazed faces, storey by storey: front and back, then the two sides.
            foreach (var side in new[] { -1f, 1f })
                m.Quad(StoreyPoint(i, -1, side), StoreyPoint(i, 1, side), StoreyPoint(i + 1, 1, side), StoreyPoint(i + 1, -1, side), glassNight, new Vector3(0, -0.2f, side));
            foreach (var side in new[] { -1f, 1f })
                m.Quad(StoreyPoint(i, side, -1), StoreyPoint(i, side, 1), StoreyPoint(i + 1, side, 1), StoreyPoint(i + 1, side, -1), glassDay, new Vector3(side, 0, 0));
        }
        // Roof garden crown.
        m.Quad(StoreyPoint(14, -1, 1), StoreyPoint(14, 1, 1), StoreyPoint(14, 1, -1), StoreyPoint(14, -1, -1), new Color(175, 205, 190), Vector3.UnitY);
        // Lit window bands across the front face.
        for (float off = -0.9f; off <= 0.91f; off += 0.3f)
            for (int i = 0; i < 14; i += 2)
                Beam(m, StoreyPoint(i, off, 1) + new Vector3(0, 0, 0.3f), StoreyPoint(i + 2, off, 1) + new Vector3(0, 0, 0.3f), 0.5f, warmLamps);
        // Low neighbouring block behind.
        m.Box(new Vector3(-20, -5, -40), new Vector3(20, 8, -12), new Color(90, 96, 104));
    });

    private static List<VertexPositionColorNormal> LondonPiccadillyLights => _londonPiccadilly ??= Make(m =>
    {
        var stone = new Color(222, 212, 188);
        var shadow = new Color(70, 76, 84);
        m.Box(new Vector3(-26, -5, -24), new Vector3(18, 26, 0), stone);
        m.Box(new Vector3(18, -5, -24), new Vector3(26, 26, -8), stone);
        // Rounded corner drum and the roof over the whole block.
        Cylinder(m, new Vector3(18, -5, -8), 8, 31, stone, 16);
        Roof(m, -26, 26, -24, 0, 26, 5, 0.3f, new Color(90, 96, 104), 0);
        // Upper-floor windows; the middle floors are kept clear for the screens.
        Windows(m, -25, 18, 22, 25.6f, 0.05f, 3, 4, 1.4f, 2.2f, shadow);
        // Lit shopfronts along the ground floor.
        for (float gx = -25; gx < 15; gx += 5)
            m.Quad(new Vector3(gx + 0.4f, 0.4f, 0.05f), new Vector3(gx + 4.6f, 0.4f, 0.05f), new Vector3(gx + 4.6f, 4.2f, 0.05f), new Vector3(gx + 0.4f, 4.2f, 0.05f), new Color(250, 225, 170), Vector3.UnitZ);
        // Dark backing wall for the advertising screens.
        m.Box(new Vector3(-25, 6, 0), new Vector3(18, 21.2f, 0.6f), new Color(18, 18, 22));
        // Advertising panels in front of the backing wall, each with an inset block of a second colour.
        foreach (var (x0, x1, y0, y1, a, b) in new (float, float, float, float, Color, Color)[]
        {
            (-24.5f, -12, 6.5f, 14, new(220, 20, 30), new(250, 250, 250)),       // panel 1: red/white
            (-11.5f, 0, 6.5f, 14, new(20, 60, 200), new(240, 240, 255)),         // panel 2: blue/white
            (0.5f, 9, 6.5f, 11, new(250, 200, 30), new(200, 20, 30)),            // panel 3: yellow/red
            (0.5f, 9, 11.5f, 14, new(240, 240, 240), new(30, 30, 30)),           // panel 4: white/dark
            (9.5f, 17.5f, 6.5f, 14, new(40, 180, 90), new(255, 255, 255)),        // panel 5: green/white
            (-24.5f, -4, 14.5f, 20.7f, new(30, 30, 40), new(255, 80, 180)),       // upper row: dark/pink
            (-3.5f, 9, 14.5f, 20.7f, new(250, 120, 30), new(255, 255, 255)),      // upper row: orange/white
            (9.5f, 17.5f, 14.5f, 20.7f, new(90, 40, 170), new(80, 230, 250)),     // upper row: purple/cyan
        })
        {
            // The backing wall face is at z 0.6, panels at 0.65 and insets at 0.7, so each layer
            // sits just in front of the one behind.
            m.Quad(new Vector3(x0, y0, 0.65f), new Vector3(x1, y0, 0.65f), new Vector3(x1, y1, 0.65f), new Vector3(x0, y1, 0.65f), a, Vector3.UnitZ);
            var pw = x1 - x0; var ph = y1 - y0; // panel size, for placing the inset
            // The inset spans 15 to 70 percent of the width and 35 to 62 percent of the height.
            // For panel 1 that is x -22.625 to -15.75 and y 9.125 to 11.15.
            m.Quad(new Vector3(x0 + pw * 0.15f, y0 + ph * 0.35f, 0.7f), new Vector3(x0 + pw * 0.7f, y0 + ph * 0.35f, 0.7f), new Vector3(x0 + pw * 0.7f, y0 + ph * 0.62f, 0.7f), new Vector3(x0 + pw * 0.15f, y0 + ph * 0.62f, 0.7f), b, Vector3.UnitZ);
        }
        // Curved screens wrapping the corner drum, alternating red and cyan.
        for (int i = 0; i < 4; i++)
        {
            // Four slices of 22.5 degrees cover the drum's exposed quarter, from facing +Z at (18,
            // 0.1) to facing +X at (26.1, -8). Radius 8.1 keeps the screens 0.1 off the drum.
            float a = i * MathF.PI / 2 / 4, b = (i + 1) * MathF.PI / 2 / 4;
            var pt = new Vector3(18 + MathF.Sin(a) * 8.1f, 0, -8 + MathF.Cos(a) * 8.1f);
            var pt2 = new Vector3(18 + MathF.Sin(b) * 8.1f, 0, -8 + MathF.Cos(b) * 8.1f);
            // The normal points from the drum axis out through the slice midpoint.
            m.Quad(pt + new Vector3(0, 7, 0), pt2 + new Vector3(0, 7, 0), pt2 + new Vector3(0, 20, 0), pt + new Vector3(0, 20, 0), i % 2 == 0 ? new Color(250, 60, 40) : new Color(40, 200, 250), (pt + pt2) / 2f - new Vector3(18, 0, -8));
        }
    });

    private static List<VertexPositionColorNormal> LondonEros => _londonEros ??= Make(m =>
    {
        var bronze = new Color(150, 148, 144);
        var verdigris = new Color(70, 92, 84);
        var aluminium = new Color(205, 210, 216);
        Cylinder(m, Vector3.Zero, 4, 0.6f, bronze);
        Cylinder(m, new Vector3(0, 0.6f, 0), 3.4f, 0.4f, bronze);
        Cylinder(m, new Vector3(0, 1, 0), 2.6f, 1, verdigris);
        Cylinder(m, new Vector3(0, 2, 0), 2.3f, 0.05f, new Color(80, 120, 150)); // water in the basin
        // The column tops out at 1 + 3.2 = 4.2, where the archer's plinth starts. That plinth ends
        // at 4.8, where the body beam starts.
        Cylinder(m, new Vector3(0, 1, 0), 1, 3.2f, verdigris, 8, 0.55f); // tapering central column
        for (int i = 0; i < 4; i++)
        {
            float a = i * MathF.PI / 2;
            m.Blob(new Vector3(MathF.Cos(a) * 0.9f, 2.6f, MathF.Sin(a) * 0.9f), new Vector3(0.4f, 0.7f, 0.4f), verdigris, i);
        }
        // The archer on top of the column.
        Cylinder(m, new Vector3(0, 4.2f, 0), 0.5f, 0.6f, verdigris, 8, 1.1f);
        Beam(m, new Vector3(0, 4.8f, 0), new Vector3(0.05f, 6, 0), 0.14f, aluminium);
        m.Blob(new Vector3(0.05f, 6.5f, 0), new Vector3(0.22f, 0.55f, 0.2f), aluminium, 5);
        m.Blob(new Vector3(0.05f, 7.2f, 0.05f), new Vector3(0.13f, 0.15f, 0.13f), aluminium, 6);
        Beam(m, new Vector3(0.05f, 6.2f, 0), new Vector3(-0.35f, 5.5f, -0.3f), 0.12f, aluminium); // arm back
        foreach (var s in new float[] { -1, 1 })
            m.Triangle(new Vector3(0.05f, 6.8f, -0.15f), new Vector3(0.05f + s * 0.9f, 7.6f, -0.6f), new Vector3(0.05f + s * 0.4f, 6, -0.4f), aluminium, new Vector3(s, 0, -1)); // wings spread
        Beam(m, new Vector3(0.05f, 6.8f, 0.15f), new Vector3(-0.2f, 6.9f, 1.1f), 0.06f, aluminium); // drawn bow
        Beam(m, new Vector3(-0.2f, 7.4f, 1), new Vector3(-0.2f, 6.4f, 1), 0.05f, aluminium); // chord
    });

    private static List<VertexPositionColorNormal> LondonWellingtonArch => _londonWellington ??= Make(m =>
    {
        // Two stone piers with coupled columns and recessed panels, joined by the arch.
        foreach (var s in new float[] { -1, 1 })
        {
            m.Box(new Vector3(s > 0 ? 6 : -14, -3, -5.5f), new Vector3(s > 0 ? 14 : -6, 17, 5.5f), Portland);
            // Columns stand at z ±6.3, 0.8 proud of the pier faces at ±5.5. Their height of 16
            // from y 0 meets the cornice underside at 16.
            foreach (var d in new float[] { -5.5f, 5.5f })
                foreach (var ox in new float[] { 7.6f, 12.2f })
                    Cylinder(m, new Vector3(s * ox, 0, d + MathF.Sign(d) * 0.8f), 0.65f, 16, Portland); // coupled columns
            // Recessed panels sit 0.05 off the pier face, between the coupled columns at x 7.6 and
            // 12.2, shaded 12 percent darker.
            foreach (var d in new float[] { -5.55f, 5.55f })
                m.Quad(new Vector3(s * 8.8f, 4, d), new Vector3(s * 11, 4, d), new Vector3(s * 11, 12, d), new Vector3(s * 8.8f, 12, d),
                    Color.Lerp(Portland, Color.Black, 0.12f), new Vector3(0, 0, MathF.Sign(d)));
        }
        // Ten slices of a half circle of radius 6 centred at y 9: slice 0 starts at (-6, 9) and
        // the crown is at (0, 15). Each block fills up to y 17, the pier top, and radius 6 meets
        // the piers' inner faces at x ±6.
        for (int i = 0; i < 10; i++)
        {
            float a = i * MathF.PI / 10, b = (i + 1) * MathF.PI / 10;
            float ax = -MathF.Cos(a) * 6, bx = -MathF.Cos(b) * 6;
            float ay = 9 + MathF.Sin(a) * 6, by = 9 + MathF.Sin(b) * 6;
            m.Block(new Vector3[] { new(ax, ay, -5.5f), new(bx, by, -5.5f), new(bx, by, 5.5f), new(ax, ay, 5.5f), new(ax, 17, -5.5f), new(bx, 17, -5.5f), new(bx, 17, 5.5f), new(ax, 17, 5.5f) }, Portland);
        }
        // The cornice overhangs the piers by 1 in x and 1.6 in z. The attic above ends at 21.5,
        // where the quadriga is placed.
        m.Box(new Vector3(-15, 16, -7.1f), new Vector3(15, 18, 7.1f), Portland); // cornice
        m.Box(new Vector3(-14, 18, -5.5f), new Vector3(14, 21.5f, 5.5f), Portland); // attic block
        // Quadriga on top.
        ParisQuadriga(m, new Vector3(0, 21.5f, 0), 1.6f, LondonBronze);
    });

    private static List<VertexPositionColorNormal> LondonDeckchairs => _londonDeckchairs ??= Make(m =>
    {
        var frame = new Color(170, 130, 85);
        var slats = new Color(40, 130, 70); var canvas = new Color(245, 245, 240);
        for (int i = 0; i < 6; i++)
        {
            // Odd chairs shift 0.3 along x, giving x of -6, -3.5, -1.6, 0.9, 2.8 and 5.3.
            float x = -6 + i * 2.2f + i % 2 * 0.3f;
            // Rotation comes before translation, so each chair turns about its own origin. Yaw
            // cycles -0.25, 0, 0.25 radians, and odd chairs move 0.6 back.
            var loungerXf = Matrix.CreateRotationY((i % 3 - 1) * 0.25f) * Matrix.CreateTranslation(x, 0.3f, i % 2 * 0.6f);
            // Each chair gets its own builder so its transform touches only its own vertices when
            // appended.
            var lounger = new MeshBuilder();
            foreach (var side in new float[] { -0.3f, 0.3f })
            {
                Beam(lounger, new Vector3(side, 0, -0.5f), new Vector3(side, 1, -0.75f), 0.05f, frame); // back legs
                Beam(lounger, new Vector3(side, 0, 0.45f), new Vector3(side, 0.45f, 0.1f), 0.05f, frame); // front pegs
            }
            for (int s = 0; s < 3; s++) // alternating fabric bands
            {
                // Three bands of 0.187 cover -0.28 to about 0.28, inside the frame sides at ±0.3.
                float u = -0.28f + s * 0.187f;
                // The normal (0, 0.8, 0.6) is nearly perpendicular to the sling, which rises 0.6
                // while running 0.85 back.
                lounger.Quad(new Vector3(u, 0.35f, 0.15f), new Vector3(u + 0.187f, 0.35f, 0.15f), new Vector3(u + 0.187f, 0.95f, -0.7f), new Vector3(u, 0.95f, -0.7f),
                    s % 2 == 0 ? slats : canvas, new Vector3(0, 0.8f, 0.6f));
            }
            Append(m, lounger.Vertices, loungerXf);
        }
    });
}

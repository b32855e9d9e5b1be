using PelveRen.Arcade.Games.SkyRings;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace PelveRen.Arcade.Games.OpenRoad;

// Bespoke track environments, assembled once from primitives (Props) by MeshBuilder and cached.
public static partial class Circuits
{
    // A temple approach: a shopping street, a two-roofed gate with its great lantern, a small
    // shrine and the main hall, all shifted 38 units down the track.
    static List<VertexPositionColorNormal> TokyoSensoji => _tokyoSensoji ??= Make(outer =>
    {
        var m = new MeshBuilder();
        var cream = new Color(240, 236, 226);
        var plinth = new Color(172, 166, 158);
        var red = new Color(205, 32, 30);
        // A fixed seed gives the same awning colours and trees on every build. The awnings draw
        // from it first and the trees after, so any new draw placed earlier changes every later
        // result.
        var rng = new Random(17);
        var shop = new[] { new Color(230, 80, 120), new Color(250, 210, 70), new Color(70, 150, 210),
            new Color(240, 240, 235), new Color(120, 190, 90), new Color(235, 120, 50) };

        // The street up to the gate: shopfronts on both sides with doorways, awnings, flags,
        // tiled roofs and a red lantern at each door.
        m.Box(new Vector3(-3.1f, 0f, -62f), new Vector3(3.1f, 0.1f, 0f), new Color(186, 178, 166));
        foreach (int side in new[] { -1, 1 })
            for (int row = 0; row < 12; row++)
            {
                // Rows are 4.6 apart but each shop is 4.3 deep, leaving a 0.3 gap. The twelfth
                // shop runs from z -51.6 to -55.9, short of the gate platform at -61.
                float near = -1f - row * 4.6f, far = near - 4.3f, x0 = side * 3.2f;
                // Min and Max keep the corners ordered on both sides; on the left, x0 is -3.2 and
                // the back wall is -7.5.
                m.Box(new Vector3(MathF.Min(x0, side * 7.5f), 0f, far),
                      new Vector3(MathF.Max(x0, side * 7.5f), 3.4f, near), cream);
                // a recessed doorway with a shuttered fascia above it
                var faceN = new Vector3(-side, 0, 0);
                // The fascia quads sit 0.05 in front of the shop box, on the road side, so they
                // don't share a plane with its face and flicker.
                float facade = x0 - side * 0.05f;
                m.Quad(new Vector3(facade, 0.3f, far + 0.3f), new Vector3(facade, 0.3f, near - 0.3f),
                       new Vector3(facade, 2.4f, near - 0.3f), new Vector3(facade, 2.4f, far + 0.3f),
                       new Color(70, 55, 48), faceN);
                m.Quad(new Vector3(facade, 2.6f, far), new Vector3(facade, 2.6f, near),
                       new Vector3(facade, 3.3f, near), new Vector3(facade, 3.3f, far), Vermilion, faceN);
                // a row of shopfront awnings down the face of the building
                for (int a = 0; a < 3; a++)
                {
                    // Awnings start at far+0.5, +1.7 and +2.9, each 1 long, so the last ends 0.4
                    // short of near. Each one also stands 0.1 taller than the one before.
                    float zn = far + 0.5f + a * 1.2f;
                    m.Box(new Vector3(MathF.Min(x0, x0 - side * 0.5f), 0.8f, zn),
                          new Vector3(MathF.Max(x0, x0 - side * 0.5f), 1.3f + a * 0.1f, zn + 1f),
                          shop[rng.Next(shop.Length)]);
                }
                // and a red band on the back face
                float backX = side * 7.55f;
                // Likewise 0.05 behind the back face at 7.5, facing outward with the opposite
                // normal.
                m.Quad(new Vector3(backX, 2.6f, far), new Vector3(backX, 2.6f, near),
                       new Vector3(backX, 3.3f, near), new Vector3(backX, 3.3f, far), Vermilion, -faceN);
                // the tiled roof over the shop
                m.Block(new[] { new Vector3(side * 2.4f, 3.3f, far - 0.1f), new Vector3(side * 2.4f, 3.3f, near + 0.1f),
                    new Vector3(side * 8.1f, 3.3f, near + 0.1f), new Vector3(side * 8.1f, 3.3f, far - 0.1f),
                    new Vector3(side * 5.2f, 5.0f, far - 0.1f), new Vector3(side * 5.2f, 5.0f, near + 0.1f),
                    new Vector3(side * 5.4f, 5.0f, near + 0.1f), new Vector3(side * 5.4f, 5.0f, far - 0.1f) }, JapanTiles);
                Props.Cylinder(m, new Vector3(side * 2.75f, 2.5f, (near + far) / 2), 0.28f, 0.55f, red, 6, -1f);
            }
        // the gate's platform and its columns
        m.Box(new Vector3(-11.5f, 0f, -71f), new Vector3(11.5f, 0.6f, -61f), plinth);
        // The columns start on the platform top at 0.6 and reach 8.2, into the lower roof box at
        // 8.
        foreach (float gx in new[] { -10.5f, -3.6f, 3.6f, 10.5f })
            foreach (float gz in new[] { -69.5f, -62.5f })
                Props.Cylinder(m, new Vector3(gx, 0.6f, gz), 0.45f, 7.6f, Vermilion, 8, -1f);
        // the guardian halls either side of the passage
        foreach (float x0 in new[] { -7f, 7f })
        {
            m.Box(new Vector3(x0 - 3.1f, 0.6f, -69f), new Vector3(x0 + 3.1f, 7.0f, -63f), new Color(70, 42, 36));
        }
        // the gate itself: a lower roof, then the upper storey with its white band and main roof
        m.Box(new Vector3(-11f, 8f, -70f), new Vector3(11f, 9.2f, -62f), Vermilion);
        CityParts.Roof(m, -11f, 11f, -70f, -62f, 9.2f, 1.6f, 2.2f, JapanTiles, 0.6f);
        m.Box(new Vector3(-9.5f, 10.4f, -69f), new Vector3(9.5f, 15f, -63f), Vermilion);
        // This is 0.1 larger than the storey on x and z, so the band shows outside it.
        m.Box(new Vector3(-9.6f, 12.8f, -69.1f), new Vector3(9.6f, 14.2f, -62.9f), cream);
        CityParts.Roof(m, -9.5f, 9.5f, -69f, -63f, 15f, 5f, 2.8f, JapanTiles, 1f);

        // the great red lantern in the gateway, dark rings top and bottom
        m.Blob(new Vector3(0f, 4.6f, -66f), new Vector3(1.9f, 2.3f, 1.9f), red, 9);
        Props.Cylinder(m, new Vector3(0, 2.1f, -66f), 1.35f, 0.4f, TokyoDark, 12, -1f);
        Props.Cylinder(m, new Vector3(0, 6.7f, -66f), 1.35f, 0.4f, TokyoDark, 12, -1f);
        m.Box(new Vector3(-1.1f, 3.8f, -64.25f), new Vector3(1.1f, 5.4f, -63.95f), TokyoDark);

        // a small shrine on an octagonal base, incense smoke rising above it
        var wood = new Color(100, 88, 66);
        Props.Cylinder(m, new Vector3(0f, 0f, -76f), 1.3f, 0.8f, wood, 8, -1f);
        Props.Cylinder(m, new Vector3(0f, 0.8f, -76f), 1.7f, 0.9f, wood, 8, 2.1f);
        foreach (var (px, pz) in new[] { (-1.4f, -77.4f), (1.4f, -77.4f), (1.4f, -74.6f), (-1.4f, -74.6f) })
            Props.Beam(m, new Vector3(px, 1.7f, pz), new Vector3(px, 2.8f, pz), 0.15f, wood);
        CityParts.Roof(m, -1.7f, 1.7f, -77.7f, -74.3f, 2.8f, 1.2f, 0.5f, wood, 0.3f);
        for (int k2 = 0; k2 < 3; k2++)
            m.Blob(new Vector3(0.4f * k2, 4.4f + k2 * 1.3f, -76f + 0.3f * k2),
                   new Vector3(0.9f + k2 * 0.4f, 0.7f, 0.9f + k2 * 0.4f), new Color(222, 222, 220), 60 + k2);

        // the main hall on its raised plinth, with a ramp up from the shrine
        m.Box(new Vector3(-20f, -1f, -122f), new Vector3(20f, 2.4f, -84f), plinth);
        // The ramp climbs from a 0.1 top at z -78 to the plinth's 2.4 at -84.
        m.Block(new[] { new Vector3(-7f, 0f, -84f), new Vector3(7f, 0f, -84f), new Vector3(7f, 0f, -78f), new Vector3(-7f, 0f, -78f),
                        new Vector3(-7f, 2.4f, -84f), new Vector3(7f, 2.4f, -84f), new Vector3(7f, 0.1f, -78f), new Vector3(-7f, 0.1f, -78f) }, plinth);
        // the hall, its dark doorway, a white band and a colonnade along the front
        m.Box(new Vector3(-16.5f, 2.4f, -118f), new Vector3(16.5f, 12f, -88f), Vermilion);
        m.Quad(new Vector3(-10f, 2.4f, -87.95f), new Vector3(10f, 2.4f, -87.95f), new Vector3(10f, 8f, -87.95f), new Vector3(-10f, 8f, -87.95f), new Color(55, 30, 26), Vector3.UnitZ);
        // These sit 0.05 and 0.06 in front of the hall face at -88, and their normals face down
        // the street.
        m.Quad(new Vector3(-16f, 8.6f, -87.94f), new Vector3(16f, 8.6f, -87.94f), new Vector3(16f, 11f, -87.94f), new Vector3(-16f, 11f, -87.94f), cream, Vector3.UnitZ);
        // Eight columns from -14 to 14; the steps are exact in float, so 14 is reached. Each
        // column reaches 12, the hall's top.
        for (float px = -14f; px <= 14f; px += 4f) Props.Cylinder(m, new Vector3(px, 2.4f, -86.5f), 0.45f, 9.6f, Vermilion, 8, -1f);
        // the eave beam, a lantern in the doorway and the great roof
        m.Box(new Vector3(-17f, 11f, -119f), new Vector3(17f, 12.4f, -86f), Vermilion);
        m.Blob(new Vector3(0, 6.6f, -86.5f), new Vector3(1.3f, 1.7f, 1.3f), red, 19);
        CityParts.Roof(m, -18f, 18f, -119f, -85f, 12.4f, 6f, 5f, JapanTiles, 1.4f);
        // the steep upper roof with its gable ends
        m.Block(new[] { new Vector3(-13f, 14.6f, -113f), new Vector3(13f, 14.6f, -113f), new Vector3(13f, 14.6f, -91f), new Vector3(-13f, 14.6f, -91f),
                        new Vector3(-13f, 27.5f, -102.3f), new Vector3(13f, 27.5f, -102.3f), new Vector3(13f, 27.5f, -101.7f), new Vector3(-13f, 27.5f, -101.7f) }, JapanTiles);
        // The gables sit 0.05 outside the roof ends, with their peak at 26.6, below the 27.5
        // ridge, so they stay within the slopes.
        foreach (float gx in new[] { -13.05f, 13.05f })
            m.Triangle(new Vector3(gx, 15.2f, -111.5f), new Vector3(gx, 15.2f, -92.5f), new Vector3(gx, 26.6f, -102f), new Color(120, 44, 32), new Vector3(gx, 0, 0));
        // the ridge beam and its upturned ends
        Props.Beam(m, new Vector3(-14f, 27.8f, -102f), new Vector3(14f, 27.8f, -102f), 1f, Color.Lerp(JapanTiles, Color.Black, 0.3f));
        foreach (float hz in new[] { -14f, 14f })
            Props.Beam(m, new Vector3(hz, 27.6f, -102f), new Vector3(hz * 1.08f, 29.4f, -102f), 0.8f, Color.Lerp(JapanTiles, Color.Black, 0.3f));
        // a roofed porch over the ramp on two masts
        foreach (float fx in new[] { -7.4f, 7.4f })
            Props.Cylinder(m, new Vector3(fx, 0f, -79.5f), 0.4f, 9.2f, Vermilion, 8, -1f);
        // The eaves at 9.2 rest on top of the 9.2-tall masts.
        m.Block(new[] { new Vector3(-8.4f, 9.2f, -78.4f), new Vector3(8.4f, 9.2f, -78.4f), new Vector3(8.4f, 9.2f, -86f), new Vector3(-8.4f, 9.2f, -86f),
                        new Vector3(-6f, 12.2f, -81f), new Vector3(6f, 12.2f, -81f), new Vector3(6f, 12.2f, -83f), new Vector3(-6f, 12.2f, -83f) }, JapanTiles);
        // plane trees around the hall
        foreach (var (tx, tz) in new[] { (-27f, -92f), (27f, -96f), (-25f, -112f), (26f, -116f) })
            CityParts.Tree(m, new Vector3(tx, 0f, tz), CityTree.Plane, 1.4f, rng, new Color(96, 140, 60));

        // Everything above is laid out in local coordinates and moved 38 units along +Z only here,
        // so the gate centred at z -66 ends up at -28 and the hall front at -88 ends up at -50.
        Props.Append(outer, m.Vertices, Matrix.CreateTranslation(0, 0, 38f));
    });

    // Two strings of paper lanterns slung between gallows masts on either side of the road.
    static List<VertexPositionColorNormal> TokyoLanterns => _tokyoLanterns ??= Make(m =>
    {
        var dark = new Color(105, 82, 60);
        var red = new Color(212, 38, 34);
        var paper = new Color(250, 244, 228);
        foreach (float mastX in new[] { -6.6f, 6.6f })     // a gallows mast on each side
        {
            Props.Beam(m, new Vector3(mastX, 0f, 0f), new Vector3(mastX, 7.6f, 0f), 0.22f, dark);
            Props.Beam(m, new Vector3(mastX, 7.2f, -1.4f), new Vector3(mastX, 7.2f, 1.4f), 0.14f, dark);
        }
        foreach (float z in new[] { -1.3f, 1.3f })          // two strings, near each end of the crossbars
        {
            // the suspension line and its shallow catenary droop
            Vector3 Hang(float u) => new(-6.6f + 13.2f * u, 6.85f - 0.32f * 4f * u * (1f - u), z);
            // Segments 0 to 11 make twelve, and the last ends exactly at Hang(1).
            for (int s = 0; s <= 11; s++) Props.Beam(m, Hang(s / 12f), Hang((s + 1) / 12f), 0.04f, TokyoDark);
            // Only the eleven interior points get a lantern, so none hangs at a mast.
            for (int n = 1; n <= 11; n++)
            {
                var at = Hang(n / 12f);
                // red lanterns alternate with creamy ones, and the colours stagger between strings
                var light = ((n + (z > 0 ? 1 : 0)) % 2 == 0) ? red : paper;
                // Each piece starts where the one below ends (-0.86, -0.78, -0.48, -0.18), and the
                // cap's top meets the line at 0.
                Props.Cylinder(m, at - new Vector3(0, 0.86f, 0), 0.2f, 0.08f, TokyoDark, 6, -1f);       // bail
                Props.Cylinder(m, at - new Vector3(0, 0.78f, 0), 0.24f, 0.3f, light, 6, 0.32f);          // base
                Props.Cylinder(m, at - new Vector3(0, 0.48f, 0), 0.32f, 0.3f, light, 6, 0.24f);          // widest
                Props.Cylinder(m, at - new Vector3(0, 0.18f, 0), 0.2f, 0.18f, TokyoDark, 6, -1f);        // top cap
            }
        }
    });

    // A festival ground: a drum tower hung with striped curtains, lantern ropes running up to it
    // from four poles, food stalls round the edge and a portable shrine on its carrying poles.
    static List<VertexPositionColorNormal> TokyoMatsuri => _tokyoMatsuri ??= Make(m =>
    {
        var red = new Color(212, 38, 34);
        var white = new Color(250, 247, 240);
        var gold = new Color(225, 180, 62);
        var carved = new Color(32, 24, 22);
        var rng = new Random(23);

        var drumTower = new Vector3(0, 0, -14f);
        foreach (var (sx, sz) in new[] { (-2.6f, -2.6f), (2.6f, -2.6f), (2.6f, 2.6f), (-2.6f, 2.6f) })
            Props.Beam(m, drumTower + new Vector3(sx, 0, sz), drumTower + new Vector3(sx, 7.4f, sz), 0.25f, TokyoWood);
        // a striped curtain around all four sides, with a rail above it
        foreach (var side in new[] { Vector3.UnitZ, Vector3.UnitX, -Vector3.UnitZ, -Vector3.UnitX })
        {
            // This turns the outward direction a quarter turn about Y, giving the direction the
            // curtain runs along that side.
            var flat = new Vector3(side.Z, 0, -side.X);
            for (int s = 0; s < 8; s++)
            {
                // Eight 0.65 strips cover -2.6 to +2.6. With an even count, each side starts red
                // and ends white.
                Vector3 a = drumTower + side * 2.65f + flat * (-2.6f + s * 0.65f), b = a + flat * 0.65f;
                m.Quad(a + new Vector3(0, 0.4f, 0), b + new Vector3(0, 0.4f, 0), b + new Vector3(0, 3.8f, 0), a + new Vector3(0, 3.8f, 0), s % 2 == 0 ? red : white, side);
            }
            // Rails run ±2.9 at 2.9 out, so the four of them meet at the corners.
            Props.Beam(m, drumTower + side * 2.9f - flat * 2.9f + new Vector3(0, 5f, 0), drumTower + side * 2.9f + flat * 2.9f + new Vector3(0, 5f, 0), 0.12f, TokyoWood);
        }
        // The drum deck sits level with the curtain tops at 3.8. The drum rises from 4.2 to 5.2,
        // where its skin disc sits.
        m.Box(drumTower + new Vector3(-3f, 3.8f, -3f), drumTower + new Vector3(3f, 4.2f, 3f), TokyoWood);
        Props.Cylinder(m, drumTower + new Vector3(0, 4.2f, 0), 0.8f, 1f, new Color(150, 92, 52), 10, -1f);    // taiko drum
        Props.Cylinder(m, drumTower + new Vector3(0, 5.2f, 0), 0.78f, 0.04f, new Color(235, 225, 200), 10, -1f);
        // The eave height of 7.4 matches the top of the corner posts.
        CityParts.Roof(m, drumTower.X - 2.8f, drumTower.X + 2.8f, drumTower.Z - 2.8f, drumTower.Z + 2.8f, 7.4f, 1.6f, 0.6f, JapanTiles, 0.4f);

        // lantern ropes from four tall poles up to the top of the drum tower
        var top = drumTower + new Vector3(0, 7.2f, 0);
        // The poles sit at z -1 and -27, symmetric about the tower at -14.
        foreach (var corner in new[] { new Vector3(-13f, 0, -1f), new Vector3(13f, 0, -1f), new Vector3(-13f, 0, -27f), new Vector3(13f, 0, -27f) })
        {
            // This is a straight line from the pole top to the tower top, lowered by 0.6 at its
            // middle.
            Vector3 Rope(float u) => Vector3.Lerp(corner + new Vector3(0, 5.6f, 0), top, u) - new Vector3(0, 0.6f * 4f * u * (1f - u), 0);
            Props.Beam(m, corner, corner + new Vector3(0, 5.6f, 0), 0.16f, TokyoWood);          // pole
            for (int s = 0; s < 6; s++)                                                       // rope
                Props.Beam(m, Rope(s / 6f), Rope((s + 1) / 6f), 0.04f, TokyoDark);
            for (int n = 1; n < 6; n++)                                                       // banded paper
            {
                // The body is 0.5 tall and its 0.1 cap ends at +0.6, touching the rope point.
                var at = Rope(n / 6f) - new Vector3(0, 0.6f, 0);
                Props.Cylinder(m, at, 0.26f, 0.5f, n % 2 == 0 ? red : white, 6, 0.22f);
                Props.Cylinder(m, at + new Vector3(0, 0.5f, 0), 0.16f, 0.1f, TokyoDark, 6, -1f);
            }
        }

        // food stalls along the back and down both sides, awnings in festival colours
        var awnings = new[] { red, new Color(40, 90, 170), new Color(230, 140, 30), red, new Color(40, 130, 80) };
        var stalls = new StallCtx { m = m, rng = rng, white = white, red = red };
        for (int w = 0; w < 4; w++)
            MatsuriStall(new Vector3(-6.75f + w * 4.5f, 0, -26f), Vector3.UnitZ, awnings[w % awnings.Length], ref stalls);
        for (int row = 0; row < 3; row++)
        {
            MatsuriStall(new Vector3(-12f, 0, -7f - row * 5.5f), Vector3.UnitX, awnings[(row + 1) % awnings.Length], ref stalls);
            MatsuriStall(new Vector3(12f, 0, -7f - row * 5.5f), -Vector3.UnitX, awnings[(row + 3) % awnings.Length], ref stalls);
        }

        // a portable shrine resting on trestles and its carrying poles, a gold bird on the roof
        var shrine = new Vector3(0, 0, -5f);
        foreach (float tx in new[] { -2f, 2f })
            m.Box(shrine + new Vector3(tx - 0.2f, 0, -1f), shrine + new Vector3(tx + 0.2f, 0.9f, 1f), TokyoWood);
        foreach (float pz in new[] { -0.6f, 0.6f })
            Props.Beam(m, shrine + new Vector3(-3.4f, 1f, pz), shrine + new Vector3(3.4f, 1f, pz), 0.18f, new Color(205, 190, 160));
        m.Box(shrine + new Vector3(-0.8f, 1.1f, -0.8f), shrine + new Vector3(0.8f, 1.5f, 0.8f), carved);
        m.Box(shrine + new Vector3(-0.62f, 1.5f, -0.62f), shrine + new Vector3(0.62f, 2.4f, 0.62f), gold);
        CityParts.Roof(m, shrine.X - 0.8f, shrine.X + 0.8f, shrine.Z - 0.8f, shrine.Z + 0.8f, 2.4f, 0.9f, 0.35f, carved, 0.25f);
        m.Blob(shrine + new Vector3(0, 3.6f, 0), new Vector3(0.22f, 0.3f, 0.32f), gold, 71);
        foreach (float wing in new[] { -1f, 1f })
            Props.Beam(m, shrine + new Vector3(0, 3.6f, 0), shrine + new Vector3(wing * 0.5f, 3.9f, -0.2f), 0.08f, gold);
    });
}

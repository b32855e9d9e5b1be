using Microsoft.Xna.Framework;
using PelveRen.Arcade.Games.SkyRings;

namespace PelveRen.Arcade.Games.OpenRoad;

/// <summary>
/// Detail meshes for the New York landmarks. Rockefeller Center has two low limestone
/// buildings flanking the Channel Gardens, the sunken rink ringed by flags, and gilded and
/// bronze statues. 30 Rock is a stepped limestone tower. St. Patrick's Cathedral has aisles,
/// transepts, a rose window and twin spires.
/// </summary>
public static partial class Circuits
{
    // Rockefeller Center from Fifth Avenue: two low limestone buildings either side of the
    // Channel Gardens, the sunken plaza with its rink and flags, Prometheus and Atlas.
    private static List<VertexPositionColorNormal> NyRockefeller =>
        _nyRockefeller ??= Make(m =>
        {
            Color stone = new Color(218, 208, 188); // limestone
            Color gold = new Color(228, 184, 74);
            // Spans x -30 to 46 so it also runs under the Atlas plinth at x 36 to 42.
            m.Box(new Vector3(-30, 0, -92), new Vector3(46, 0.06f, 2), new Color(198, 194, 186)); // pavement
            foreach (float side in new[] { -1f, 1f })
            {
                // The east building spans x 8 to 30 and the west -30 to -8, leaving a 16-wide gap
                // for the Channel Gardens.
                float xMin = side > 0 ? 8f : -30f, xMax = side > 0 ? 30f : -8f;
                m.Box(new Vector3(xMin, 0, -46), new Vector3(xMax, 24, 0), stone);
                m.Box(new Vector3(xMin + 2, 24, -44), new Vector3(xMax - 2, 27.5f, -2), stone);
                Windows(m, xMin + 1, xMax - 1, 6, 23, 0.05f, 2.4f, 3.4f, 1.2f, 2.2f, NyGlass);
                // The shop front and gilded band sit proud of the z = 0 facade so they don't
                // z-fight with it.
                m.Quad(new Vector3(xMin + 7, 0.1f, 0.05f), new Vector3(xMax - 7, 0.1f, 0.05f),
                       new Vector3(xMax - 7, 3.4f, 0.05f), new Vector3(xMin + 7, 3.4f, 0.05f), NyGlass, Vector3.UnitZ);
                m.Box(new Vector3(xMin + 6, 3.6f, 0.05f), new Vector3(xMax - 6, 5.0f, 0.4f), gold);
                // Windows go on each building's inner face, toward the gardens. The normal (-side,
                // 0, 0) points toward x = 0.
                float xFace = side > 0 ? xMin - 0.05f : xMax + 0.05f;
                // Rows sit at y 6, 9.4, 12.8, 16.2 and 19.6. The top pane ends at 21.8, under the
                // roof line at 24.
                for (float z = -44; z < -3f; z += 2.4f)
                    for (float y = 6; y < 22; y += 3.4f)
                        m.Quad(new Vector3(xFace, y, z), new Vector3(xFace, y, z + 1.2f),
                               new Vector3(xFace, y + 2.2f, z + 1.2f), new Vector3(xFace, y + 2.2f, z), NyGlass, new Vector3(-side, 0, 0));
            }
            // Channel Gardens: a row of planters with alternating flower colours.
            for (int t = 0; t < 6; t++)
            {
                // Planter t spans z - 4.6 to z with a gap of 2 between planters. For example, t =
                // 0 covers -9.6 to -5 and t = 5 covers -42.6 to -38.
                float z = -5 - t * 6.6f;
                m.Box(new Vector3(-2.4f, 0, z - 4.6f), new Vector3(2.4f, 0.6f, z), Color.Lerp(stone, Color.Black, 0.15f),
                      t % 2 == 0 ? new Color(225, 80, 115) : new Color(245, 205, 60));
            }
            // ---- sunken plaza and rink --------------------------------------------------
            Color steel = new Color(190, 186, 178);
            // Tops stack at 0.06 for the pavement, 0.07 for the plaza and 0.1 for the rink, so no
            // two surfaces share a height. Skaters stand at 0.1.
            m.Box(new Vector3(-20, 0, -86), new Vector3(20, 0.07f, -50), new Color(150, 148, 146)); // plaza floor
            m.Box(new Vector3(-14, 0, -80), new Vector3(14, 0.1f, -55), new Color(226, 236, 246)); // skating rink
            // The railings leave a gap from x -3 to 3, the same gap the front row of flags skips.
            Props.Beam(m, new Vector3(-20, 1, -50), new Vector3(-3, 1, -50), 0.5f, steel); // front railings
            Props.Beam(m, new Vector3(3, 1, -50), new Vector3(20, 1, -50), 0.5f, steel);
            foreach (float side in new[] { -20f, 20f })
                Props.Beam(m, new Vector3(side, 1, -50), new Vector3(side, 1, -86), 0.5f, steel); // side railings
            // The fixed seed gives the same skaters on every build. Adding or reordering a draw
            // shifts every skater after it. Positions stay within x -12 to 12 and z -78 to -57,
            // inside the rink.
            var rng = new Random(4);
            for (int i = 0; i < 9; i++) // skaters out on the ice
                NyPerson(m, new Vector3(-12 + (float)rng.NextDouble() * 24, 0.1f, -78 + (float)rng.NextDouble() * 21),
                         (float)rng.NextDouble() * 6.3f, rng.Next(100), false);
            // Flags round the plaza, each pole taking the next kind in turn.
            var kinds = System.Enum.GetValues<FlagKind>();
            var poles = new FlagCycle { m = m, kinds = kinds };
            // FlagPole advances poles.f on every call, so the order of the calls below
            // decides which kind each pole gets, cycling through all kinds.
            void Flag(float x, float z) => FlagPole(x, z, ref poles);
            // The 18.1 bound lets x = 18 through despite float drift. x = -2 and 2 are skipped,
            // leaving eight front poles.
            for (float x = -18; x <= 18.1f; x += 4)
                if (MathF.Abs(x) > 3f)
                    Flag(x, -48.5f);
            // Eight rows from -54 to -85.5 with a pole on each side give 16 side poles, so 24
            // flags in all.
            for (float z = -54; z > -86; z -= 4.5f)
            {
                Flag(-21.5f, z);
                Flag(21.5f, z);
            }
            // Prometheus: a dark wall with a glassy water sheet, the gilded figure above it
            // holding the fire, inside its ring.
            m.Box(new Vector3(-9, 0, -88), new Vector3(9, 3.6f, -84.5f), new Color(78, 76, 80)); // wall
            // 0.05 in front of the wall face at -84.5.
            m.Quad(new Vector3(-8, 0.2f, -84.45f), new Vector3(8, 0.2f, -84.45f), new Vector3(8, 3.2f, -84.45f),
                   new Vector3(-8, 3.2f, -84.45f), new Color(170, 205, 225), Vector3.UnitZ);
            Vector3 gp = new Vector3(0, 6.2f, -85.5f); // figure
            m.Blob(gp, new Vector3(1.6f, 0.65f, 0.6f), gold, 21);
            m.Blob(gp + new Vector3(1.9f, 0.45f, 0), new Vector3(0.45f, 0.45f, 0.45f), gold, 22);
            Props.Beam(m, gp + new Vector3(-1.2f, -0.1f, 0), gp + new Vector3(-3.2f, -0.9f, 0.1f), 0.42f, gold);
            Props.Beam(m, gp + new Vector3(-1.2f, 0.2f, 0), gp + new Vector3(-3f, 0.9f, -0.1f), 0.42f, gold);
            Props.Beam(m, gp + new Vector3(1.4f, 0.3f, 0), gp + new Vector3(2.6f, 2f, 0), 0.3f, gold);
            m.Blob(gp + new Vector3(2.7f, 2.5f, 0), new Vector3(0.35f, 0.6f, 0.35f), new Color(250, 150, 50), 23);
            for (int i = 0; i < 18; i++) // the ring behind the figure
            {
                // c is the next angle, so the last of the 18 segments ends back at angle 0 and
                // closes the ring.
                float a = i * MathF.PI * 2 / 18, c = (i + 1) * MathF.PI * 2 / 18;
                Props.Beam(m, gp + new Vector3(MathF.Cos(a) * 4.2f, MathF.Sin(a) * 4.2f, -0.6f),
                           gp + new Vector3(MathF.Cos(c) * 4.2f, MathF.Sin(c) * 4.2f, -0.6f), 0.35f, gold);
            }
            // ---- Atlas: a bronze figure on a plinth holding up the celestial sphere.
            Color plinth = new Color(110, 105, 102);
            m.Box(new Vector3(36, 0, -6), new Vector3(42, 2.4f, 0), plinth); // plinth
            Vector3 ap = new Vector3(39, 2.4f, -3); // the figure
            Props.Beam(m, ap + new Vector3(-0.5f, 0, 0), ap + new Vector3(-0.3f, 2.4f, 0), 0.55f, NyBronze);
            Props.Beam(m, ap + new Vector3(0.9f, 0, 0.3f), ap + new Vector3(0.3f, 2.2f, 0), 0.55f, NyBronze);
            m.Blob(ap + new Vector3(0, 3.4f, 0), new Vector3(0.9f, 1.3f, 0.6f), NyBronze, 24);
            Props.Beam(m, ap + new Vector3(-0.7f, 4.2f, 0), ap + new Vector3(-1.6f, 5.6f, 0), 0.4f, NyBronze);
            Props.Beam(m, ap + new Vector3(0.7f, 4.2f, 0), ap + new Vector3(1.6f, 5.6f, 0), 0.4f, NyBronze);
            // The centre is 10.6 up. With radius 3 the sphere's bottom at 7.6 sits just below the
            // arm tips at 8.0.
            Vector3 sphere = ap + new Vector3(0, 8.2f, 0);
            // The sphere: three rings about its centre.
            foreach (var (ax, ay) in new[] {
                (Vector3.UnitX, Vector3.UnitZ),
                (Vector3.UnitX, Vector3.UnitY),
                (Vector3.Normalize(new Vector3(1f, 0.4f, 0f)), Vector3.Normalize(new Vector3(-0.2f, 0.5f, 1f))) })
                for (int i = 0; i < 14; i++)
                {
                    // In each pair ax and ay are unit length and orthogonal (the third pair's dot
                    // product is 0). So each ring is a true circle of radius 3 in 14 segments.
                    float a = i * MathF.PI * 2 / 14, c = (i + 1) * MathF.PI * 2 / 14;
                    Props.Beam(m, sphere + (ax * MathF.Cos(a) + ay * MathF.Sin(a)) * 3f,
                               sphere + (ax * MathF.Cos(c) + ay * MathF.Sin(c)) * 3f, 0.22f, NyBronze);
                }
        });

        private static List<VertexPositionColorNormal> Ny30Rock =>
        _ny30Rock ??= Make(m =>
        {
            Color lime = new Color(212, 202, 182), stripe = new Color(96, 102, 112);
            // Stepped setbacks: each tier narrower and shallower than the one below.
            void Setback(float halfWidth, float zFront, float zBack, float yBottom, float yTop)
                => m.Box(new Vector3(-halfWidth, yBottom, zBack), new Vector3(halfWidth, yTop, zFront), lime, stripe);
            // Each tier starts where the last ends. Its front steps back (0, -2, -4, -8, -12) and
            // its back steps forward.
            Setback(22, 0, -46, 0, 46);
            Setback(17, -2, -44, 46, 110);
            Setback(12.5f, -4, -42, 110, 238);
            Setback(11, -8, -38, 238, 251);
            // The roof cap below overhangs this tier by 1 on every side.
            Setback(8.5f, -12, -34, 251, 259);
            // the roof cap
            m.Box(new Vector3(-9.5f, 259, -35), new Vector3(9.5f, 260.2f, -11), new Color(170, 170, 172));
            m.Box(new Vector3(-6, 30, 0.05f), new Vector3(6, 33, 0.4f), new Color(235, 230, 220)); // main-level sign
        });

        // ---- St. Patrick's Cathedral, New York: a twin-towered neo-Gothic cathedral,
        // Latin cross with side aisles and flying buttresses, transepts, an apse, and the
        // rose window over the portal.
        private static List<VertexPositionColorNormal> NyStPatricks =>
        _nyStPatricks ??= Make(m =>
        {
            Color limestone = new Color(236, 232, 222), dark = Color.Lerp(limestone, Color.Black, 0.12f);
            Color copper = new Color(112, 120, 128), glass = new Color(62, 68, 98);
            // Nave: 26 wide, 30 tall, with a copper roof ridged at 43.
            m.Box(new Vector3(-13, 0, -86), new Vector3(13, 30, -10), limestone);
            // The bottom corners overhang the nave walls by 1. The top four, listed in the same
            // order, pinch to a 0.4-wide ridge.
            m.Block(new[] {
                    new Vector3(-14, 30, -10), new Vector3(14, 30, -10), new Vector3(14, 30, -86), new Vector3(-14, 30, -86),
                    new Vector3(-0.2f, 43, -10), new Vector3(0.2f, 43, -10), new Vector3(0.2f, 43, -86), new Vector3(-0.2f, 43, -86) }, copper);
            // Side aisles: lean-to roofs, lancet windows, flying buttresses up to the nave wall.
            foreach (float sideX in new[] { -1f, 1f })
            {
                // The lean-to is 17 high against the nave and 14 at the outer wall. It is inset
                // from the nave ends at z -10 and -86.
                m.Block(new[] {
                        new Vector3(sideX * 13, 0, -14), new Vector3(sideX * 22, 0, -14), new Vector3(sideX * 22, 0, -84), new Vector3(sideX * 13, 0, -84),
                        new Vector3(sideX * 13, 17, -14), new Vector3(sideX * 22, 14, -14), new Vector3(sideX * 22, 14, -84), new Vector3(sideX * 13, 17, -84) },
                        limestone, copper);
                Vector3 outN = new Vector3(sideX, 0, 0);
                // Bays fall at -20, -27.5, ... -80. The three at -42.5, -50 and -57.5 are dropped,
                // leaving six per side.
                for (float d = -20f; d > -82f; d -= 7.5f)
                {
                    if (d < -42 && d > -64) continue; // no bays where the transepts cross
                    NyLancet(m, new Vector3(sideX * 22, 3, d), Vector3.UnitZ, outN, 2.6f, 8f, glass);
                    NyLancet(m, new Vector3(sideX * 13, 18.5f, d), Vector3.UnitZ, outN, 2.4f, 9f, glass);
                    // Runs from the aisle pier top up to the nave wall at 26, below its eaves at
                    // 30.
                    Props.Beam(m, new Vector3(sideX * 22.4f, 13.5f, d - 3.7f), new Vector3(sideX * 13.4f, 26, d - 3.7f), 0.9f, limestone); // buttress arm
                    m.Cone(new Vector3(sideX * 22.4f, 13.5f, d - 3.7f), 0.9f, 5, 4, dark, MathF.PI / 4); // finial on the pier
                }
            }
            // Transepts: 20 deep, crossing the nave, ridge at 43.
            m.Box(new Vector3(-30, 0, -64), new Vector3(30, 30, -44), limestone);
            // The ridge runs along x at z -54, midway between the transept faces at -44 and -64.
            m.Block(new[] {
                    new Vector3(-31, 30, -44), new Vector3(31, 30, -44), new Vector3(31, 30, -64), new Vector3(-31, 30, -64),
                    new Vector3(-31, 43, -53.8f), new Vector3(31, 43, -53.8f), new Vector3(31, 43, -54.2f), new Vector3(-31, 43, -54.2f) }, copper);
            foreach (float sideX in new[] { -1f, 1f })
            {
                NyLancet(m, new Vector3(sideX * 26, 6, -44), Vector3.UnitX, Vector3.UnitZ, 4, 18, glass); // transept window
                m.Cone(new Vector3(sideX * 30, 30, -44), 1.1f, 8, 4, limestone, MathF.PI / 4);
            }
            // Centred on the nave's back end with the nave's half-width, so half of it stands
            // behind the nave.
            Props.Cylinder(m, new Vector3(0, 0, -86), 13f, 30f, limestone, 10);
            m.Cone(new Vector3(0, 30, -86), 13.6f, 12, 10, copper, 0f); // apse cone
            // West front between the towers: gable, portals and the rose window.
            m.Box(new Vector3(-11, 0, -12), new Vector3(11, 31, 0), limestone);
            Pediment(m, -11, 11, 31, 11, -12, 0, limestone);
            CityParts.ArchOpening(m, -6, 6, 0, 9, 0.04f, dark, true); // great central portal
            CityParts.ArchOpening(m, -4.2f, 4.2f, 0, 8.5f, 0.08f, // doors inside
                                  new Color(95, 78, 58), true);
            // Rim, glass and tracery step out to 0.06, 0.1 and 0.15 so each layer draws in front
            // of the one under it.
            NyDisc(m, new Vector3(0, 22, 0.06f), 4.4f, Vector3.UnitZ, dark); // rose window rim
            NyDisc(m, new Vector3(0, 22, 0.1f), 3.8f, Vector3.UnitZ, glass); // rose glass
            for (int i = 0; i < 8; i++)
            {
                float a = i * MathF.PI * 2 / 8;
                Props.Beam(m, new Vector3(0, 22, 0.15f), new Vector3(MathF.Cos(a) * 3.8f, 22 + MathF.Sin(a) * 3.8f, 0.15f), 0.22f, limestone);
            }
            foreach (float sx in new[] { -10.5f, 10.5f })
                m.Cone(new Vector3(sx, 31, -0.5f), 0.9f, 6, 4, limestone, MathF.PI / 4);
            foreach (float sx in new[] { -1f, 1f })
            {
                float towerX = sx * 17.5f;
                // The tower spans towerX ± 6.5, so its inner face at x ±11 meets the edge of the
                // west front.
                m.Box(new Vector3(towerX - 6.5f, 0, -13), new Vector3(towerX + 6.5f, 50, 0), limestone);
                foreach (float wx in new[] { towerX - 6.5f, towerX + 6.5f })
                    m.Box(new Vector3(wx - 0.9f, 0, -1.4f), new Vector3(wx + 0.9f, 48, 0.9f), dark); // corner buttresses
                NyLancet(m, new Vector3(towerX, 7, 0), Vector3.UnitX, Vector3.UnitZ, 3, 10, glass); // tower portal
                NyLancet(m, new Vector3(towerX, 20, 0), Vector3.UnitX, Vector3.UnitZ, 2.6f, 8, glass);
                NyLancet(m, new Vector3(towerX - 2.1f, 32, 0), Vector3.UnitX, Vector3.UnitZ, 2.2f, 13f, NyDark);
                NyLancet(m, new Vector3(towerX + 2.1f, 32, 0), Vector3.UnitX, Vector3.UnitZ, 2.2f, 13f, NyDark);
                // On the tower's outer side face, facing away from the nave.
                NyLancet(m, new Vector3(towerX + sx * 6.5f, 32, -6.5f), Vector3.UnitZ, new Vector3(sx, 0, 0), 3.4f, 13f, NyDark);
                m.Box(new Vector3(towerX - 7, 50, -13.5f), new Vector3(towerX + 7, 51.5f, 0.5f), dark); // belfry ledge
                Props.Cylinder(m, new Vector3(towerX, 51.5f, -6.5f), 5.6f, 6, limestone, 8);
                // Sits on the belfry top (51.5 + 6). The tip is at 99.5, just above where the
                // cross beam starts.
                m.Cone(new Vector3(towerX, 57.5f, -6.5f), 5.5f, 42, 8, limestone, MathF.PI / 8);
                foreach (float dxo in new[] { -5.8f, 5.8f })
                    foreach (float dzo in new[] { -5.8f, 5.8f })
                        m.Cone(new Vector3(towerX + dxo, 51.5f, -6.5f + dzo), 1, 9, 4, limestone, MathF.PI / 4);
                Props.Beam(m, new Vector3(towerX, 99, -6.5f), new Vector3(towerX, 102.5f, -6.5f), 0.25f, new Color(210, 175, 85));
                Props.Beam(m, new Vector3(towerX - 1, 101.5f, -6.5f), new Vector3(towerX + 1, 101.5f, -6.5f), 0.25f, new Color(210, 175, 85));
            }
        });
}

/*
 * Builds six cached prop meshes for a Beijing road circuit: a row of pedicabs and bikes, the drum
 * and bell towers, a hutong lane, a marble boat on a lake, and a cell-covered blue cube. Each
 * property builds its vertex list on first read through Make and keeps it in its underscore field
 * with ??=, so later reads return the same list. Shapes come from MeshBuilder boxes, quads, blocks
 * and blobs plus the CityParts and Props helpers. Vehicles are built in their own MeshBuilder and
 * merged in with a transform by Props.Append. Each Random has a fixed seed, so every build gives
 * the same layout.
 */
using PelveRen.Arcade.Games.SkyRings;
using Microsoft.Xna.Framework;

namespace PelveRen.Arcade.Games.OpenRoad;

public static partial class Circuits
{
    /// <summary>
    /// Each vehicle gets its own MeshBuilder so it can be modelled at the origin and then placed by
    /// a matrix when its vertices are appended to m.
    /// </summary>
    static List<VertexPositionColorNormal> BeijingRickshaws => _beijingRickshaws ??= Make(m =>
    {
        // Three red/yellow pedicabs along the waiting bay and five flat bikes on the pavement
        Color[] cols = [new(190, 36, 34), new(226, 180, 50), new(190, 36, 34)];
        // The pedicabs are spaced 3.4 apart, at x = -6, -2.6 and 0.8, with the middle one yellow
        // between two red ones.
        for (int k = 0; k < 3; k++)
        {
            var p = new MeshBuilder();
            BeijingPedicab(p, cols[k]);
            Props.Append(m, p.Vertices, Matrix.CreateTranslation(-6 + k * 3.4f, 0, 0));
        }
        for (int k = 0; k < 5; k++)
        {
            var p = new MeshBuilder();
            // Even k gets yellow and odd k gets orange, so the five bikes run yellow, orange,
            // yellow, orange, yellow.
            BeijingBike(p, k % 2 == 0 ? new Color(242, 196, 40) : new Color(236, 110, 36));
            // The rotation is applied before the translation, so each bike turns a quarter turn
            // about its own origin and then moves to x = 5, 5.7, 6.4, 7.1 or 7.8.
            Props.Append(m, p.Vertices, Matrix.CreateRotationY(MathF.PI / 2) * Matrix.CreateTranslation(5 + k * 0.7f, 0, -0.2f));
        }

    });

    static List<VertexPositionColorNormal> BeijingDrumTower => _beijingDrumTower ??= Make(m =>
    {
        Color red = new(150, 64, 52), dark = new(42, 32, 30);
        m.Box(new Vector3(-26, -1, -34), new Vector3(26, 15, 0), red);
        // Three arches 5.6 wide and 6 high are centred at x = -9, 0 and 9 on the base's front face
        // at z = 0.
        foreach (float dx in new[] { -9f, 0f, 9f })
            CityParts.ArchOpening(m, dx - 2.8f, dx + 2.8f, 0f, 6f, 0.05f, dark);
        // Terrace plinth
        m.Box(new Vector3(-26.4f, 15, -34.4f), new Vector3(26.4f, 16.2f, 0.4f), new Color(116, 112, 108));
        // Main hall block ringed by red pillars
        m.Box(new Vector3(-18, 16.2f, -28), new Vector3(18, 26, -6), PalaceRed);
        // The 20.01 bound keeps x = 20 in the loop even if the float sum drifts, giving nine
        // pillar positions, -20 to 20, in two rows at z = -31 and -3, for 18 pillars of height 10.
        for (float x = -20; x <= 20.01f; x += 5f)
            foreach (float z in new[] { -31f, -3f })
                Props.Cylinder(m, new Vector3(x, 16.2f, z), 0.45f, 10f, PalaceRed, 8, -1);
        // Eight dark red panels along the front face
        for (float x = -14f; x < 15f; x += 4f)
            m.Quad(new Vector3(x - 1.4f, 17f, -5.95f), new Vector3(x + 1.4f, 17f, -5.95f), new Vector3(x + 1.4f, 24f, -5.95f), new Vector3(x - 1.4f, 24f, -5.95f), new Color(120, 32, 28), Vector3.UnitZ);
        // The panels sit at z = -5.95, just in front of the hall face at z = -6, so the two
        // surfaces do not overlap. This band tops the pillars at y 25.4 to 27, and the green slab
        // under the lower roof starts at 27.2.
        m.Box(new Vector3(-21, 25.4f, -32), new Vector3(21, 27, -2), BeijingPainted);
        m.Box(new Vector3(-22.6f, 26.8f, -33.6f), new Vector3(22.6f, 27.2f, -0.4f), BeijingGlazeGreen);
        CityParts.Roof(m, -21, 21, -32, -2, 27.2f, 3.0f, 2.4f, BeijingGreyTiles, 1.0f);
        m.Box(new Vector3(-16, 29, -26), new Vector3(16, 34, -8), PalaceRed);
        m.Box(new Vector3(-16.5f, 33f, -26.5f), new Vector3(16.5f, 34.4f, -7.5f), BeijingPainted);
        // The upper storey runs from y 29 to 34.4, and its roof starts at that top.
        CityParts.Roof(m, -17, 17, -27, -7, 34.4f, 9.0f, 3.0f, BeijingGreyTiles, 1.4f);
        // The ridge beam runs along x at z = -17, the middle of the upper block's -27 to -7 depth.
        Props.Beam(m, new Vector3(-13, 43.6f, -17), new Vector3(13, 43.6f, -17), 0.7f, BeijingGlazeGreen);
    });

    /// <summary>
    /// Built like the drum tower: a stone base, then a marble storey with an arch, then two roofs,
    /// with each part starting at the height where the one below ends.
    /// </summary>
    static List<VertexPositionColorNormal> BeijingBellTower => _beijingBellTower ??= Make(m =>
    {
        Color grey = new(152, 152, 150), marble = new(170, 170, 168), dark = new(40, 38, 38);
        Color greyTile = new(70, 74, 78);
        // Stone base with its arched passage
        m.Box(new Vector3(-15, -1, -32), new Vector3(15, 14, -2), grey);
        // The arch is set at z = -1.95, just in front of the base face at z = -2.
        CityParts.ArchOpening(m, -3, 3, 0, 6f, -1.95f, dark);
        m.Box(new Vector3(-15.4f, 14, -32.4f), new Vector3(15.4f, 15.5f, -1.6f), marble);
        // Fifteen merlons, 0.8 wide, run from x = -14.5 to 13.5 along the front edge of the marble
        // cap.
        for (float bx = -14.5f; bx < 15; bx += 2f)
            m.Box(new Vector3(bx - 0.4f, 15.5f, -2.1f), new Vector3(bx + 0.4f, 16.2f, -1.6f), marble);
        m.Box(new Vector3(-12.5f, 15.5f, -29.5f), new Vector3(12.5f, 16.4f, -4.5f), WhiteMarble);
        Props.Beam(m, new Vector3(-12.3f, 17.4f, -4.7f), new Vector3(12.3f, 17.4f, -4.7f), 0.25f, WhiteMarble);
        // Thirteen posts at x = -12, -10 and so on up to 12 join the marble terrace top at y 16.4
        // to the rail at y 17.4.
        for (float px = -12f; px < 12.5f; px += 2f)
            Props.Beam(m, new Vector3(px, 16.4f, -4.7f), new Vector3(px, 17.4f, -4.7f), 0.25f, WhiteMarble);
        m.Box(new Vector3(-10, 16.4f, -27), new Vector3(10, 28, -7), marble);
        // As on the base, this arch sits 0.05 in front of its face, at z = -6.95 against the
        // storey face at -7.
        CityParts.ArchOpening(m, -3, 3, 16.4f, 22.5f, -6.95f, dark);
        m.Box(new Vector3(-11, 26.8f, -28), new Vector3(11, 28.2f, -6), BeijingGlazeGreen);
        CityParts.Roof(m, -11.5f, 11.5f, -28.5f, -5.5f, 28.2f, 2.6f, 2.4f, greyTile, 1.0f);
        m.Box(new Vector3(-8, 30.4f, -25), new Vector3(8, 33.6f, -9), marble);
        CityParts.Roof(m, -9, 9, -26, -8, 33.6f, 7.5f, 2.6f, greyTile, 1.3f);
        // The ridge beam is centred at z = -17, the middle of the top block's -25 to -9 depth.
        Props.Beam(m, new Vector3(-7.5f, 41.3f, -17), new Vector3(7.5f, 41.3f, -17), 0.6f, BeijingGlazeGreen);
    });

    /// <summary>
    /// The lane runs from z = 0 back to z = -40 between walls at x = ±3, with courtyard houses
    /// beyond each wall out to x = ±14.
    /// </summary>
    static List<VertexPositionColorNormal> BeijingHutongLane => _beijingHutongLane ??= Make(m =>
    {
        // Walls either side of the lane, capped in darker brick
        Color wall = new(120, 122, 124), darkBrick = new(78, 80, 84);
        // The fixed seed only picks the bike colours, so the same three colours come back on every
        // build.
        var rng = new Random(44);
        // side = -1 builds the left half and side = 1 mirrors it to the right.
        foreach (float side in new float[] { -1, 1 })
        {
            // This front wall and its cap run across the lane mouth from x = ±3 out to ±12.
            m.Box(new Vector3(side > 0 ? 3 : -12, 0, -2), new Vector3(side > 0 ? 12 : -3, 4, 0), wall);
            m.Box(new Vector3(side > 0 ? 2.8f : -12.2f, 4, -2.2f), new Vector3(side > 0 ? 12.2f : -2.8f, 4.5f, 0.2f), darkBrick);
            // Walls along the lane edge with darker caps
            m.Box(new Vector3(side * 3 - 0.3f, 0, -40), new Vector3(side * 3 + 0.3f, 3.8f, -2), wall);
            // Each roof block is a wedge: its base spans z = bz ± 5 at y 4, and its top narrows to
            // a ridge at bz ± 0.2, y 6.6, running along x.
            m.Box(new Vector3(side * 3 - 0.45f, 3.8f, -40), new Vector3(side * 3 + 0.45f, 4.2f, -2), darkBrick);
            // Tiled roofs along each side
            foreach (float bz in new float[] { -10f, -24f, -36f })
                m.Block(new[] { new Vector3(side * 3.5f, 4, bz - 5), new Vector3(side * 14, 4, bz - 5), new Vector3(side * 14, 4, bz + 5), new Vector3(side * 3.5f, 4, bz + 5),
                                new Vector3(side * 3.5f, 6.6f, bz - 0.2f), new Vector3(side * 14, 6.6f, bz - 0.2f), new Vector3(side * 14, 6.6f, bz + 0.2f), new Vector3(side * 3.5f, 6.6f, bz + 0.2f) }, BeijingGreyTiles);
        }
        // Paved strip down the middle of the lane
        m.Box(new Vector3(-2.7f, 0, -40), new Vector3(2.7f, 0.05f, 0), new Color(150, 148, 144));
        // Red gateway with its doors, lintel and small roof
        m.Box(new Vector3(5.2f, 0, -1.4f), new Vector3(8.8f, 3.6f, 0.15f), PalaceRed);
        // The door panel sits at z 0.17, just in front of the gate box face at 0.15.
        m.Quad(new Vector3(5.6f, 0.3f, 0.17f), new Vector3(8.4f, 0.3f, 0.17f), new Vector3(8.4f, 3.1f, 0.17f), new Vector3(5.6f, 3.1f, 0.17f), new Color(160, 32, 28), Vector3.UnitZ);
        // This thin dark beam at x = 7 marks the seam between the two door leaves.
        Props.Beam(m, new Vector3(7, 0.3f, 0.2f), new Vector3(7, 3.1f, 0.2f), 0.06f, new Color(60, 20, 18));
        m.Box(new Vector3(5.6f, 3.1f, 0.15f), new Vector3(8.4f, 3.5f, 0.25f), BeijingPainted);
        CityParts.Roof(m, 4.8f, 9.2f, -1.6f, 0.8f, 4f, 1.3f, 0.5f, BeijingGreyTiles, 0.3f);
        // A short stone cylinder stands just outside each gate post, at x = 5 and x = 9.
        foreach (float px in new[] { 5f, 9f })
            Props.Cylinder(m, new Vector3(px, 0, 0.6f), 0.4f, 0.8f, new Color(170, 168, 160), 8, -1);
        foreach (float lx in new[] { 5.6f, 8.4f })
        {
            Props.Beam(m, new Vector3(lx, 3.6f, 0.3f), new Vector3(lx, 3.2f, 0.6f), 0.04f, darkBrick);
            // Each lantern hangs below a sloping hook and uses (int)lx, 5 or 8, as its blob seed,
            // so the two lanterns differ.
            m.Blob(new Vector3(lx, 2.8f, 0.6f), new Vector3(0.32f, 0.38f, 0.32f), new Color(210, 34, 30), (int)lx);
        }
        // A tree by the lane
        Props.Beam(m, new Vector3(-8, 0, -16f), new Vector3(-7.5f, 6.5f, -16), 0.6f, new Color(90, 72, 56));
        // The canopy centre at y 8.8 sits above the trunk top at 6.5, so the trunk ends inside the
        // canopy.
        m.Blob(new Vector3(-7.5f, 8.8f, -16f), new Vector3(4.6f, 3f, 4.6f), new Color(72, 112, 58), 3);
        // Two parked pedicabs and three bikes
        foreach ((float pz, Color bodyC) in new[] { (-4f, new Color(190, 36, 34)), (-9f, new Color(40, 80, 160)) })
        {
            var p = new MeshBuilder();
            BeijingPedicab(p, bodyC);
            // A -π/2 turn lines each pedicab up along the lane at x = -0.8, one at z = -4 and one
            // at z = -9.
            Props.Append(m, p.Vertices, Matrix.CreateRotationY(-MathF.PI / 2) * Matrix.CreateTranslation(-0.8f, 0, pz));
        }
        foreach (float sx in new[] { -10.5f, -9.6f, 10.8f })
        {
            var p = new MeshBuilder();
            // rng.Next(3) picks one of the three colours for each bike, in loop order.
            BeijingBike(p, new Color[] { new(40, 40, 42), new(242, 196, 40), new(30, 90, 160) }[rng.Next(3)]);
            Props.Append(m, p.Vertices, Matrix.CreateRotationY(0.15f) * Matrix.CreateTranslation(sx, 0, 0.5f));
        }
    });

    /// <summary>
    /// The lake's front edge is at z = -5, with a marble kerb at z -5 to -4. The boat is centred
    /// about z = -21, its bow pointing along +x.
    /// </summary>
    static List<VertexPositionColorNormal> BeijingMarbleBoat => _beijingMarbleBoat ??= Make(m =>
    {
        Color water = new(70, 122, 132), marble = new(238, 236, 230), stone = new(232, 218, 188);
        // This one generator feeds the window colours first and the willow trees after, so any
        // change to the window count also changes the trees.
        var rng = new Random(12);
        // Lake water with a marble edge along the road side
        m.Box(new Vector3(-34, -0.6f, -42), new Vector3(34, 0.15f, -5), water);
        m.Box(new Vector3(-34, 0, -5), new Vector3(34, 0.5f, -4), WhiteMarble);
        // Hull with flaring sides
        m.Block(new[] { new Vector3(-17, -0.5f, -24.4f), new Vector3(15, -0.5f, -24.4f), new Vector3(15, -0.5f, -17.6f), new Vector3(-17, -0.5f, -17.6f),
                        new Vector3(-18, 2.2f, -25.2f), new Vector3(15, 2.2f, -25.2f), new Vector3(15, 2.2f, -16.8f), new Vector3(-18, 2.2f, -16.8f) },
            marble);
        // Tapered ends of the hull
        m.Block(new[] { new Vector3(15, -0.5f, -24.4f), new Vector3(21, 0.4f, -21.2f), new Vector3(21, 0.4f, -20.8f), new Vector3(15, -0.5f, -17.6f),
                        new Vector3(15, 2.2f, -25.2f), new Vector3(24, 3.8f, -21.2f), new Vector3(24, 3.8f, -20.8f), new Vector3(15, 2.2f, -16.8f) },
            marble);
        // The stern narrows to 3.2 at its base and 4 at its top, blunter than the bow's 0.4-wide
        // point at x = 21 to 24.
        m.Block(new[] { new Vector3(-17, -0.5f, -24.4f), new Vector3(-21, 0.6f, -22.6f), new Vector3(-21, 0.6f, -19.4f), new Vector3(-17, -0.5f, -17.6f),
                        new Vector3(-18, 2.2f, -25.2f), new Vector3(-22, 3f, -23f), new Vector3(-22, 3f, -19f), new Vector3(-18, 2.2f, -16.8f) },
            marble);
        // Deck slab
        m.Box(new Vector3(-18.1f, 0.15f, -25.1f), new Vector3(15, 0.7f, -16.9f), new Color(150, 150, 146));
        // A disc and its housing on each side of the hull
        foreach (float faceZ in new[] { -25.2f, -16.8f })
        {
            // The face at -16.8 lies above -21 and gets outward +z; the face at -25.2 gets -z.
            var outward = new Vector3(0, 0, faceZ > -21 ? 1 : -1);
            BeijingDisc(m, new Vector3(-2.2f, 1.6f, faceZ + outward.Z * .6f), Vector3.UnitX, Vector3.UnitY, 2.6f, 10, stone, outward);
            // Min and Max keep the housing box's corners in order whichever way outward points, so
            // it always spans from the hull face to the disc 0.6 beyond.
            m.Box(new Vector3(-4.8f, 1.6f, MathF.Min(faceZ, faceZ + outward.Z * .6f)), new Vector3(0.4f, 4.2f, MathF.Max(faceZ, faceZ + outward.Z * .6f)), stone);
        }
        var railCols = new[] { new Color(90, 150, 200), new Color(200, 160, 60), new Color(170, 70, 80) };
        // Each tuple is x start, x end, base height, storey height. The lower storey spans y 2.2
        // to 6, its cornice 6 to 6.4, and the upper storey starts at 6.4 and reaches 9.6.
        foreach ((float rx0, float rx1, float rh0, float rh1) in new[] { (-14f, 12f, 2.2f, 3.8f), (-11f, 9f, 6.4f, 3.2f) })
        {
            m.Box(new Vector3(rx0, rh0, -24.6f), new Vector3(rx1, rh0 + rh1, -17.4f), stone);
            // Lower storey: wx = -12.8 to 10.6, ten windows; upper: -9.8 to 5.8, seven.
            for (float wx = rx0 + 1.2f; wx < rx1 - 1f; wx += 2.6f)
            {
                var paint = railCols[rng.Next(railCols.Length)];
                CityParts.ArchOpening(m, wx - 0.7f, wx + 0.7f, rh0 + 0.8f, rh0 + rh1 - 1.3f, -17.35f, paint);
                m.Quad(new Vector3(wx - 0.7f, rh0 + 0.8f, -24.65f), new Vector3(wx + 0.7f, rh0 + 0.8f, -24.65f), new Vector3(wx + 0.7f, rh0 + rh1 - .6f, -24.65f), new Vector3(wx - 0.7f, rh0 + rh1 - .6f, -24.65f), paint, -Vector3.UnitZ);
            }
            // The cornice overhangs the storey by 0.4 on every side, and its top at rh0 + rh1 +
            // 0.4 is the next level's base: 6.4 after the lower storey and 10 after the upper one.
            m.Box(new Vector3(rx0 - .4f, rh0 + rh1, -25), new Vector3(rx1 + .4f, rh0 + rh1 + .4f, -17), marble);
        }
        // The roof starts at y = 10, the top of the upper cornice.
        CityParts.Roof(m, -11.4f, 9.4f, -24.4f, -17.6f, 10f, 1.8f, .6f, BeijingGreyTiles, .4f);
        // Each tree draws from the same rng, so the four willows differ from each other but are
        // the same on every build.
        foreach ((float tx, float tz) in new[] { (-28f, -10f), (27f, -12f), (-24f, -45f), (22f, -46f) })
            CityParts.Tree(m, new Vector3(tx, 0, tz), CityTree.Willow, 1.2f, rng, new Color(110, 160, 70));
        // Rocks along the shore
        foreach (float rx in new[] { -31f, -19f, 18f, 30f })
            m.Blob(new Vector3(rx, 0.5f, -6), new Vector3(1.6f, .9f, 1.1f), new Color(128, 124, 116), (int)rx + 60);
    });

    // Water Cube: a blue box on a dark base, its front, sides and roof covered in lighter cells
    static List<VertexPositionColorNormal> BeijingWaterCube => _beijingWaterCube ??= Make(m =>
    {
        // CellScatter carries the target builder, the cell palette and the random generator
        // through every ScatterDiscs call.
        var scatter = new CellScatter { m = m }; Color skin = new(72, 150, 214);
        scatter.cells = new[] { new Color(130, 196, 238), new Color(170, 218, 246), new Color(96, 170, 226), new Color(200, 232, 250) };
        // The cube is 120 wide, 120 deep and 31 tall. The dark base band is 0.2 larger on each
        // side, so it shows around the lower 3.5.
        scatter.m.Box(new(-60, 0, -120), new(60, 31, 0), skin);
        scatter.m.Box(new(-60.2f, 0, -120.2f), new(60.2f, 3.5f, .2f), new Color(40, 60, 80));
        // The seed is set after the two boxes, before any cell is placed.
        scatter.rng = new(77);
        // Cells over the front, both sides and the roof
        ScatterDiscs(new(-60, 3.5f, 0), Vector3.UnitX, Vector3.UnitY, 120, 27.5f, Vector3.UnitZ, 110, ref scatter);
        ScatterDiscs(new(-60, 3.5f, 0), -Vector3.UnitZ, Vector3.UnitY, 120, 27.5f, -Vector3.UnitX, 90, ref scatter);
        ScatterDiscs(new(60, 3.5f, 0), -Vector3.UnitZ, Vector3.UnitY, 120, 27.5f, Vector3.UnitX, 90, ref scatter);
        // The roof patch starts at the front-left corner (-60, 31, 0) and spans 120 along x and
        // 120 back along -z.
        ScatterDiscs(new(-60, 31, 0), Vector3.UnitX, -Vector3.UnitZ, 120, 120, Vector3.UnitY, 70, ref scatter);
    });
}

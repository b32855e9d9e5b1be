/*
 * Places the roadside scenery for each piece of the Open Road route: turbines, fans, herds, crops,
 * plants and flowers, town streets and skylines, the neon Outrun look, coastal props, posts,
 * rails, fences, trees and rocks. Each method takes a piece's start distance s0 and a Random, and
 * works in route coordinates: distance along the road and a signed offset across it, whose sign
 * picks the side. It converts these with _route.World and appends geometry to the piece's Lit
 * mesh, or to its Glow mesh for emissive parts. Most placements first test _route.Free or
 * _route.RiverAt, so they skip occupied ground and river crossings. All choices draw from one
 * Random in sequence, so adding or reordering a draw shifts every later choice in that piece.
 */
namespace PelveRen.Arcade.Games.OpenRoad;

using System;
using System.Linq;
using PelveRen.Arcade.Engine;
using PelveRen.Arcade.Games.SkyRings;
using Microsoft.Xna.Framework;

/// <summary>
/// Decoration for Open Road, built piece by piece into lit and glow meshes.
/// </summary>
public sealed partial class LandBuilder
{
    /// <summary>
    /// Places a small wind farm on one side of the road. One offset and one bearing are shared by
    /// all turbines, so the row stands in line and faces the same way. Each tower is also recorded
    /// as a Turbine with its hub position, bearing, scale, a phase from 0 to 6 and the rotor kind.
    /// </summary>
    void Turbines(LandPiece piece, Random rng, float s0)
    {
        int side = rng.Next(2) == 0 ? -1 : 1;
        // The offset is 110 to 270 out. For example, side -1 with a draw of 0.5 gives -190.
        float at = side * (110f + (float)rng.NextDouble() * 160f);
        float bearing = (float)rng.NextDouble() * 0.6f + 0.3f;
        // Two to four turbines.
        int count = 2 + rng.Next(3);
        for (int j = 0; j < count; j++)
        {
            // Turbines are spread evenly along the piece, 10 in from its start. With four turbines
            // they sit a quarter piece apart, and each one also steps 25 further from the road.
            float s = s0 + j * (PieceLength / count) + 10f;
            // A blocked spot is dropped rather than moved, so a farm can end up with fewer
            // turbines or none.
            if (!_route.Free(s, at + side * j * 25f, 40f)) continue;
            // The base is sunk 0.5 so it does not float on uneven ground.
            Vector3 at0 = _route.World(s, at + side * j * 25f, -0.5f);
            float scale = 0.8f + (float)rng.NextDouble() * 0.3f;
            Props.Append(piece.Lit, Props.TurbineTower,
                Matrix.CreateScale(scale) * Matrix.CreateRotationY(bearing) * Matrix.CreateTranslation(at0));
            // The hub offset is scaled and turned by the same matrix as the tower and then added
            // to its base, so it follows both. At scale 0.8 the hub is 56.4 above the base.
            piece.Turbines.Add(new Turbine(
                at0 + Vector3.Transform(new Vector3(0, 70.5f, 2.8f),
                    Matrix.CreateScale(scale) * Matrix.CreateRotationY(bearing)),
                bearing, scale, (float)rng.NextDouble() * 6f, SpinnerKind.Rotor));
        }
    }

    /// <summary>A roadside fan, turned roughly towards the road.</summary>
    void Fan(MeshBuilder m, Random rng, float s, int side) =>
        Place(m, Fans[rng.Next(Fans.Length)], s, side * (4.9f + (float)rng.NextDouble() * 2.5f),
            0.4f, TowardsRoad(s, side) + ((float)rng.NextDouble() - 0.5f) * 1.2f);

    /// <summary>
    /// Adds the small countryside dressing for a touring piece: fans, an occasional herd or corn
    /// field, edge plants, rocks and logs, and flower patches.
    /// </summary>
    void TourExtras(LandPiece piece, Random rng, float s0, ZoneSpan zone)
    {
        float R(float a, float b) => a + (float)rng.NextDouble() * (b - a);
        var lit = piece.Lit;
        float mid = s0 + 50f;
        // Marks the piece as mountain when a climb's position along the route lies from 7500
        // before the piece middle to 1000 after it. Climbs with no distance along are ignored.
        bool mountain = _route.Climbs.Any(r => _route.DistanceAlong(r.AtM) is { } a && a >= mid - 7500f && a <= mid + 1000f);
        // The finish only counts once _finish is above zero.
        bool sheltered = Math.Abs(mid - StartArch) < 120f || (_finish > 0 && Math.Abs(mid - _finish) < 160f);
        bool paved = Landscapes.Paved(_route, zone);
        // The first matching case wins: sheltered gives 30 fans, paved 18 and mountain 22.
        // Anywhere else there is a 30% chance of 4 fans and otherwise none.
        int posts = sheltered ? 30 : paved ? 18 : mountain ? 22 : rng.NextDouble() < 0.3 ? 4 : 0;
        for (int i = 0; i < posts; i++)
        {
            float s = s0 + R(0, PieceLength);
            // A fan over a river is skipped, and the loop still uses up its count.
            if (_route.RiverAt(s) != null) continue;
            Fan(lit, rng, s, rng.Next(2) == 0 ? -1 : 1);
        }
        var scene = Landscapes.For(_route, zone);
        // Sheep and llamas only belong to a landscape with grassland in it.
        if ((zone.Kind == Zone.Coast || scene is Scene.Outskirts or Scene.FlowerFields) && rng.NextDouble() < 0.45)
        {
            // On the coast the herd always goes on the side away from the water. Elsewhere the
            // side is random.
            int lakeward = zone.Kind == Zone.Coast ? -zone.LakeSide : (rng.Next(2) == 0 ? -1 : 1);
            // Each breed has its own model scale, varied by ±10% per animal below.
            var herd = new[] { ("q-cow", 0.26f), ("q-sheep", 0.23f), ("q-horse", 0.27f), ("q-pig", 0.17f), ("q-llama", 0.33f) };
            var (breed, scale) = herd[rng.Next(herd.Length)];
            float start = s0 + R(10, 70);
            float at = lakeward * R(16, 30);
            // Five animals of one breed, scattered ±12 along the road and from 4 nearer to 10
            // further out than the herd's offset.
            for (int i = 0; i < 5; i++)
                Place(lit, breed, start + R(-12, 12), at + lakeward * R(-4, 10), scale * R(0.9f, 1.1f), R(0, 6.3f));
        }
        if (scene == Scene.Outskirts && rng.NextDouble() < 0.2)
        {
            // Corn is still growing here.
            int side = rng.Next(2) == 0 ? -1 : 1;
            float start = s0 + R(0, 60);
            // Four rows of eight stalks make 32 plants, 2.5 apart along the road (17.5 long) and
            // in rows 2.2 apart, from 12 to 18.6 out.
            for (int row = 0; row < 4; row++)
                for (int k = 0; k < 8; k++)
                    Place(lit, "q-corn-1", start + k * 2.5f, side * (12 + row * 2.2f), 1.2f, R(0, 6.3f));
        }
        // Bushes, grass, plants and rocks at the edge, away from paved ground.
        if (!paved)
        {
            // snowRock is only used as a flag: "snow" switches the bush and rock choices below to
            // their snowy models.
            string snowRock = _theme.SnowLine <= 0 ? "snow" : "";
            for (int i = 0; i < 10; i++)
            {
                int side = rng.Next(2) == 0 ? -1 : 1;
                float s = s0 + R(0, PieceLength);
                double take = rng.NextDouble();
                // The thresholds split the draws roughly 45% grass, 25% plants, 15% bushes, 10%
                // rocks and 5% logs or stumps.
                if (take < 0.45)
                    Place(lit, rng.Next(2) == 0 ? "q-grass-2" : "q-grass-short", s, side * R(4.6f, 8f), R(0.7f, 1.1f), R(0, 6.3f));
                else if (take < 0.7)
                    Place(lit, $"q-plant-{rng.Next(1, 4)}", s, side * R(5f, 10f), R(0.8f, 1.3f), R(0, 6.3f));
                else if (take < 0.85)
                    Place(lit, snowRock == "snow" ? "q-bush-snow-1" : (rng.Next(2) == 0 ? "q-bush-2" : "q-bushberries-1"), s, side * R(6f, 14f), R(1f, 1.6f), R(0, 6.3f));
                else if (take < 0.95)
                    Place(lit, snowRock == "snow" ? $"q-rock-snow-{rng.Next(1, 3)}" : $"q-rock-moss-{rng.Next(1, 4)}", s, side * R(6f, 20f), R(1.5f, 3.5f), R(0, 6.3f));
                else
                    Place(lit, rng.Next(2) == 0 ? "q-woodlog" : "q-treestump-moss", s, side * R(8f, 18f), 1f, R(0, 6.3f));
            }
            // Flower patches.
            if (_theme.Flowers is { Length: > 0 } colours && !Night)
                for (int k = 0; k < 5; k++)
                {
                    int side = rng.Next(2) == 0 ? -1 : 1;
                    float s = s0 + R(0, PieceLength);
                    float across = side * R(5f, 16f);
                    // A whole patch is skipped over a river or when something lies within 9 of its
                    // centre.
                    if (_route.RiverAt(s) != null || !_route.Free(s, across, 9f)) continue;
                    Color colour = colours[rng.Next(colours.Length)];
                    // Six to thirteen flowers of one colour, clustered within ±1.5 along and ±1.2
                    // across.
                    for (int i = 0, n = rng.Next(6, 14); i < n; i++)
                        Flower(lit, s + R(-1.5f, 1.5f), across + R(-1.2f, 1.2f), colour, R(0.16f, 0.28f));
                }
        }
    }

    /// <summary>A little stem with a crossed pair of quads for a head.</summary>
    void Flower(MeshBuilder m, float s, float u, Color colour, float size)
    {
        // The position comes from the route, but its height is replaced by the terrain height at
        // that spot, so the flower stands on the ground.
        var at = _route.World(s, u, 0);
        at.Y = _route.Ground(s, u);
        Color stem = Color.Lerp(_theme.Grass, Color.Black, 0.2f);
        // The stem is one quad 0.03 wide and 1.6 × size tall. For size 0.2 that is 0.32 tall, with
        // a head 0.2 square on top.
        m.Quad(at + new Vector3(-0.015f, 0, 0), at + new Vector3(0.015f, 0, 0), at + new Vector3(0.015f, size * 1.6f, 0), at + new Vector3(-0.015f, size * 1.6f, 0), stem, Vector3.UnitZ);
        var head = at + new Vector3(0, size * 1.6f, 0);
        float half = size * 0.5f;
        m.Quad(head + new Vector3(-half, -half, 0), head + new Vector3(half, -half, 0), head + new Vector3(half, half, 0), head + new Vector3(-half, half, 0), colour, Vector3.UnitZ);
        // The second head quad lies at right angles to the first, so the head has width from any
        // horizontal direction.
        m.Quad(head + new Vector3(0, -half, -half), head + new Vector3(0, -half, half), head + new Vector3(0, half, half), head + new Vector3(0, half, -half), colour, Vector3.UnitX);
    }

    /// <summary>
    /// Lines a town piece with kerbside houses, a skyline of lit buildings farther back,
    /// streetlights, traffic lights, parked cars and sometimes a bus.
    /// </summary>
    void TourCity(LandPiece piece, Random rng, float s0, ZoneSpan zone)
    {
        float R(float a, float b) => a + (float)rng.NextDouble() * (b - a);
        var lit = piece.Lit;
        // city is 1 when the piece middle is at the zone's centre and falls to 0 at about 45% of
        // the zone length from it. For example, a middle 30% into the zone gives 1 - 0.2 × 2.2 =
        // 0.56.
        float city = 1 - MathF.Min(1, MathF.Abs((s0 + 50 - zone.Start) / zone.Length - 0.5f) * 2.2f);
        string[] buildings = ["q-house-2story-balcony", "q-house-2story-sign", "q-house-3story-balcony",
            "q-house-2story-gableroof", "q-house-2story-columns", "q-house-2story-wide", "q-house-1story-sign"];
        foreach (int side in new[] { -1, 1 })
        {
            // Houses sit on the kerb, one after another, spaced by their scaled
            // footprint so no two overlap however long they are.
            float s = s0 + R(0, 3);
            while (s < s0 + PieceLength)
            {
                int pick = rng.Next(buildings.Length);
                // Only the first four house models go through Styles.Painted.
                string model = pick < 4 ? Styles.Painted(buildings[pick], rng) : buildings[pick];
                var m = Scenery.Get(model);
                float scale = R(4.6f, 5.4f);
                // The model's X extent times its scale is the house's length along the road. Its Z
                // extent sets its depth, pushing the centre back so the front stays near 10.5 out.
                // For example, 4 units at scale 5 gives 20, so the house is centred at s + 10.
                float footprint = (m.Max.X - m.Min.X) * scale;
                Place(lit, model, s + footprint / 2, side * (10.5f + (m.Max.Z - m.Min.Z) * scale / 2), scale,
                      TowardsRoad(s + footprint / 2, side));
                // Only a house's start is checked against the piece end, so the last house can
                // reach past it.
                s += footprint + R(0.2f, 1.5f);
            }
            // The skyline behind and the lit windows built from it.
            float skyline = s0 + R(0, 10);
            while (skyline < s0 + PieceLength)
            {
                // Each building gets fresh builders, so its walls and windows can be placed with
                // one transform and split between Lit and Glow.
                var walls = new MeshBuilder();
                var windows = new MeshBuilder();
                // The top height is 60 + 90 × city, so it reaches 150 at the zone centre and 60 at
                // its ends.
                float width = R(14f, 24f), depth = R(14f, 22f), height = R(25f, 60 + 90 * city);
                Props.Building(walls, windows, width, depth, height, rng, Night);
                float distance = side * R(60f, 140f);
                // The building is generated before this test, so a rejected one still uses its
                // random draws and the skyline still advances.
                if (_route.Free(skyline, distance, 25f))
                {
                    Shadow(skyline, distance, MathF.Max(width, depth) * 0.6f, height);
                    var facing = At(skyline, distance, TowardsRoad(skyline, side), 0.3f);
                    Props.Append(lit, walls.Vertices, facing);
                    Props.Append(piece.Glow, windows.Vertices, facing);
                }
                skyline += R(25f, 45f);
            }
            // streetlights over the kerb
            for (float p = s0 + (side > 0 ? 6 : 18); p < s0 + PieceLength; p += 24f)
                Place(lit, "q-streetlight-single", p, side * 4.7f, 6.5f, TowardsRoad(p, side));
        }
        // Traffic lights on every other piece.
        if ((int)(s0 / PieceLength) % 2 == 0)
            foreach (int side in new[] { -1, 1 })
                Place(lit, "q-trafficlight", s0 + 50f, side * 4.6f, 5.2f, Facing(-_route.Forward(s0 + 50f)));

        // Parked cars at the kerb, nose to tail, pointed along the road either way,
        // and the odd bus.
        {
            // Cars start 2 to 10 in and are spaced 10 to 22 apart, each on a random side 5.6 out.
            float p = s0 + R(2, 10);
            while (p < s0 + PieceLength)
            {
                int side = rng.Next(2) == 0 ? -1 : 1;
                string model = new[] { "q-basiccar", "q-taxi", "q-copcar", "q-simplecarhigh", "q-ambulance" }[rng.Next(5)];
                // Adding π turns about half the cars to face the other way along the road.
                Place(lit, model, p, side * 5.6f, 1.1f, AlongRoad(p) + (rng.Next(2) == 0 ? 0f : MathF.PI));
                p += R(10f, 22f);
            }
            // One bus at most, with a 35% chance, somewhere from 10 to 90 into the piece.
            if (rng.NextDouble() < 0.35)
                Place(lit, rng.Next(2) == 0 ? "q-bus" : "q-schoolbus", s0 + R(10f, 90f), (rng.Next(2) == 0 ? -1 : 1) * 6, 2.8f, AlongRoad(s0) + MathF.PI / 2);
        }
    }

    /// <summary>
    /// Builds the neon Outrun look: glowing cross stripes and lengthwise lanes on the ground, two
    /// rows of palms and a gate every 500. It adds neon towers in the city and otherwise sometimes
    /// a dark pyramid with light beams.
    /// </summary>
    void Outrun(LandPiece piece, Random rng, float s0, ZoneSpan zone)
    {
        float R(float a, float b) => a + (float)rng.NextDouble() * (b - a);
        var lit = piece.Lit;
        var glow = piece.Glow;
        // neon cross stripes every 20m, emissive so night reads them from anywhere;
        // every fifth one cyan, the rest pink
        float[] lanes = { -300, -200, -140, -95, -60, -35, -18, 18, 35, 60, 95, 140, 200, 300 };
        // Stripes start at the first multiple of 20 at or after s0. This keeps them on a fixed
        // grid across piece boundaries.
        for (float s = MathF.Ceiling(s0 / 20f) * 20; s < s0 + PieceLength; s += 20f)
        {
            if (_route.RiverAt(s) != null) continue;
            var hue = (int)(s / 20f) % 5 == 0 ? Styles.NeonCyan : Styles.NeonPink;
            foreach (int side in new[] { -1, 1 })
                for (int i = 0; i < 14; i++)
                {
                    // Each side has 14 segments, each 22 wide, from 6 out to 314 out. Segment 0
                    // spans 6 to 28.
                    float a = side * (6f + i * 22f), b = side * (6f + (i + 1) * 22f);
                    var p = _route.World(s, a, 0.08f); var q = _route.World(s, b, 0.08f);
                    // The forward vector times 0.18 gives each stripe a depth of 0.36 along the
                    // road. The stripes are drawn 0.08 up.
                    var u = _route.Forward(s) * 0.18f;
                    // Scaling the colour by 0.85 dims it a little.
                    glow.Quad(p - u, q - u, q + u, p + u, hue * 0.85f, Vector3.UnitY);
                }
        }
        // purple lanes running along the road, wider the further out they are
        foreach (float lane in lanes)
            for (float s = s0; s < s0 + PieceLength; s += 10f)
            {
                if (_route.RiverAt(s) != null) continue;
                var a = _route.World(s, lane, 0.08f); var b = _route.World(s + 10, lane, 0.08f);
                // The half-width grows with distance out. Lane 18 gives 0.156, and lane 300 gives
                // 0.72, a lane 1.44 wide.
                var u = _route.Right(s) * (0.12f + MathF.Abs(lane) * 0.002f);
                glow.Quad(a - u, b - u, b + u, a + u, Styles.NeonPurple * 0.9f, Vector3.UnitY);
            }
        // staggered double row of palms
        foreach (int side in new[] { -1, 1 })
            for (float s = MathF.Ceiling(s0 / 24f) * 24 + (side > 0 ? 12 : 0); s < s0 + PieceLength; s += 24f)
            {
                // Palms sit on multiples of 24, with the positive side shifted by 12, so the two
                // sides alternate.
                if (_route.RiverAt(s) != null) continue;
                Put(lit, Props.Palm, s, side * 7.5f, R(0, 6), R(0.9f, 1.15f), 0.2f);
            }
        // a neon gate at every 500m mark
        float mark = MathF.Ceiling(s0 / 500f) * 500;
        // mark is the first multiple of 500 at or after s0. The mark > 0 test leaves out distance
        // zero.
        if (mark >= s0 && mark < s0 + PieceLength && mark > 0)
        {
            // Even multiples of 500 get pink and odd ones cyan.
            var hue = (int)(mark / 500f) % 2 == 0 ? Styles.NeonPink : Styles.NeonCyan;
            // The gate sits on the centre line, turned along the road.
            var ahead = At(mark, 0, AlongRoad(mark), 0f);
            var gate = new MeshBuilder();
            Props.NeonGate(gate, hue);
            Props.Append(glow, gate.Vertices, ahead);
        }
        // glowing towers in the city, otherwise now and then a dark pyramid far off
        if (zone.Kind == Zone.City)
            foreach (int side in new[] { -1, 1 })
            {
                float s = s0 + R(0, 10);
                while (s < s0 + PieceLength)
                {
                    var walls = new MeshBuilder(); var windows = new MeshBuilder();
                    Props.Building(walls, windows, R(12f, 22f), R(12f, 20f), R(20f, 90f),
                                   rng, true, false, rng.Next(2) == 0 ? Styles.NeonPink : Styles.NeonCyan);
                    // Towers stand 14 to 60 out and must be clear within 20. Rejected ones still
                    // advance s.
                    float across = side * R(14f, 60f);
                    if (_route.Free(s, across, 20f))
                    {
                        var tower = At(s, across, TowardsRoad(s, side), 0.3f);
                        Props.Append(lit, walls.Vertices, tower);
                        Props.Append(glow, windows.Vertices, tower);
                    }
                    s += R(18f, 30f);
                }
            }
        else if (rng.NextDouble() < 0.25)
        {
            // a dark pyramid well off the road, with neon beams going up from its corners
            int side = rng.Next(2) == 0 ? -1 : 1;
            float s = s0 + R(0, PieceLength);
            float across = side * R(120f, 300f); // out past any ribbon, not up its edge
            // The pyramid is the method's last step, so returning here only drops the pyramid.
            if (!_route.Free(s, across, 60f)) return;
            var at = _route.World(s, across, -1f);
            float radius = R(25f, 60f);
            var pyramid = new MeshBuilder();
            // A four-sided cone makes the pyramid. Its height is 0.9 × radius and its yaw is
            // 0.785, about π/4.
            pyramid.Cone(Vector3.Zero, radius, radius * 0.9f, 4, new Color(20, 8, 40), 0.785f);
            Props.Append(lit, pyramid.Vertices, Matrix.CreateTranslation(at));
            var beams = new MeshBuilder();
            for (int k = 0; k < 4; k++)
            {
                // The corners are taken at 0.785 plus quarter turns, the same yaw given to the
                // cone. Each beam runs from a point 0.2 up on the rim to the apex.
                float a = 0.785f + k * MathF.PI / 2;
                Props.Beam(beams, new Vector3(MathF.Cos(a) * radius, 0.2f, MathF.Sin(a) * radius),
                           new Vector3(0, radius * 0.9f, 0), 0.5f, Styles.NeonCyan);
            }
            // The beams are built around the origin and moved with the same translation as the
            // pyramid.
            Props.Append(glow, beams.Vertices, Matrix.CreateTranslation(at));
        }
    }

    /// <summary>
    /// Dresses a lakeside coast piece. The lighthouse, boats and umbrellas go on the water side,
    /// and the house and trees go inland.
    /// </summary>
    void Coast(LandPiece piece, Random rng, float s0, ZoneSpan zone)
    {
        float R(float a, float b) => a + (float)rng.NextDouble() * (b - a);
        var lit = piece.Lit;
        // LakeSide is the sign of the water side. Inland props use -side.
        int side = zone.LakeSide;
        // lighthouse near the middle of the lake section, past the inner bank
        float mid = (zone.Start + zone.End) / 2;
        // Only the piece holding the zone's midpoint gets the lighthouse, so each zone has at most
        // one.
        if (mid >= s0 && mid < s0 + PieceLength)
        {
            Put(lit, Props.Lighthouse, mid, side * 55, 0, 1, 1.5f);
            // The lamp is 17 above the route point at the lighthouse, drawn as a glowing cylinder.
            var lamp = _route.World(mid, side * 55, 0) + new Vector3(0, 17, 0);
            Props.Cylinder(piece.Glow, lamp, 1.2f, 2.3f, new Color(255, 240, 170));
        }
        // boats out on the water
        for (int i = 0; i < 2; i++)
            if (rng.NextDouble() < 0.6)
                Put(lit, Props.Boat, s0 + R(0, PieceLength), side * R(70f, 700f), R(0, 6), R(1f, 1.6f), 0);
        // beach umbrellas on dry sand
        for (int i = 0; i < 5; i++)
        {
            float s = s0 + R(0, PieceLength), u = side * R(14f, 26f);
            // Umbrellas only go where the ground is at least 0.3 above the water level, so none
            // stand in the water.
            if (_route.Ground(s, u) > zone.WaterLevel + 0.3f)
                Put(lit, Props.Umbrella, s, u, R(0, 6), 1, 0.2f);
        }
        if (rng.NextDouble() < 0.35)
        {
            float s = s0 + R(10f, 90f);
            // The model is picked from house-a to house-d.
            Place(lit, $"house-{(char)('a' + rng.Next(4))}", s, -side * R(16f, 30f), 8, TowardsRoad(s, -side));
        }
        for (int i = 0; i < 3; i++)
            Place(lit, "tree", s0 + R(0, PieceLength), -side * R(10f, 40f), R(3.5f, 5.5f), R(0, 6));
        // A 12% chance of a wind farm.
        if (rng.NextDouble() < 0.12) Turbines(piece, rng, s0);
        // Twenty-five trees before the detail setting, inland only, from 45 to 420 out.
        Trees(lit, rng, s0, 25, 45f, 420f, false, -side);
    }

    /// <summary>
    /// Adds edge furniture outside towns and the neon world. Marker posts come first, then guard
    /// rails in the mountains, or else wire fences and rail fences for some landscapes.
    /// </summary>
    void Roadside(LandPiece piece, Random rng, float s0)
    {
        // True where a point sits on another road.
        bool OnARoad(Vector3 p) => _route.RoadDistance(new Vector2(p.X, -p.Z)) is { } gap && gap < 3.9f;
        // The zone is taken at the piece middle and used for the whole piece.
        var lit = piece.Lit;
        var zone = _route.ZoneAt(s0 + PieceLength / 2);
        // Not inside a town, nor in the neon world.
        if (Landscapes.Paved(_route, zone) || Neon) return;
        var scene = Landscapes.For(_route, zone);
        // Posts are dimmer at night.
        var lined = Night ? new Color(150, 150, 150) : new Color(240, 240, 240);
        // posts every 25m
        for (float s = MathF.Ceiling(s0 / 25f) * 25; s < s0 + PieceLength; s += 25f)
            foreach (int side in new[] { -1, 1 })
            {
                if (_route.RiverAt(s) != null) continue;
                var at = _route.World(s, side * 4.7f, 0);
                // OnARoad tests a 2D point with Z negated and rejects anything within 3.9 of a
                // road.
                if (OnARoad(at)) continue;
                // A white post 0.14 square and 1 tall, with a dark band from 0.75 to 0.9.
                lit.Box(at + new Vector3(-0.07f, 0, -0.07f), at + new Vector3(0.07f, 1.0f, 0.07f), lined);
                lit.Box(at + new Vector3(-0.075f, 0.75f, -0.075f), at + new Vector3(0.075f, 0.9f, 0.075f), new Color(25, 25, 25));
            }
        // Mountain pieces get guard rails and then return, so they never get fences.
        if (zone.Kind == Zone.Mountains)
        {
            // guard rails along both edges, each section with a post under its start
            var metal = new Color(190, 195, 200);
            foreach (float post in new[] { -4.4f, 4.4f })
                for (float s = s0; s < s0 + PieceLength; s += 4f)
                {
                    // The rail runs in 4-long sections at ±4.4.
                    var a = _route.World(s, post, 0.75f);
                    var b = _route.World(s + 4, post, 0.75f);
                    // The heights are replaced by the road height plus 0.75, so the rail follows
                    // the road's level and not the ground at the edge.
                    a.Y = _route.HeightAt(s) + 0.75f;
                    b.Y = _route.HeightAt(s + 4) + 0.75f;
                    // A section is dropped if either end or its middle lies on another road.
                    if (OnARoad(a) || OnARoad(b) || OnARoad((a + b) / 2)) continue;
                    Props.Beam(lit, a, b, 0.30f, metal);
                    // The post under each section's start reaches 0.8 down.
                    Props.Beam(lit, new Vector3(a.X, a.Y - 0.8f, a.Z), a, 0.12f, new Color(120, 120, 125));
                }
            return;
        }
        // a post-and-wire fence a few paces back
        if (zone.Kind == Zone.Coast || scene is Scene.Outskirts or Scene.GreenValley or Scene.LakeForest)
        {
            var wood = new Color(110, 85, 60);
            // Wire fence posts stand every 40 on the grid, on the negative side only, sunk 0.3.
            for (float s = MathF.Ceiling(s0 / 40f) * 40; s < s0 + PieceLength; s += 40f)
            {
                if (_route.RiverAt(s) == null)
                {
                    // Fence recessed off the track.
                    var post = _route.World(s, -7.5f, -0.3f);
                    var top = post + new Vector3(0, 8f, 0);
                    Props.Beam(lit, post, top, 0.25f, wood);
                    var bar = _route.Right(s) * 0.9f;
                    // The crossbar is 1.8 across the road direction and 0.5 below the post top.
                    Props.Beam(lit, top - bar - new Vector3(0, 0.5f, 0), top + bar - new Vector3(0, 0.5f, 0), .15f, wood);
                    // The wires run to where the next post would be, even past the piece end or
                    // over a river.
                    var next = _route.World(s + 40, -7.5f, -0.3f) + new Vector3(0, 8f, 0);
                    var nb = _route.Right(s + 40) * .9f;
                    foreach (float k in new[] { -1f, 1f })
                        Props.Beam(lit, top + bar * k - new Vector3(0, .55f, 0), next + nb * k - new Vector3(0, .55f, 0), .04f, new Color(40, 40, 40));
                }
            }
        }
        // a rail fence on one side in the outskirts and the orchards
        if ((scene is Scene.Outskirts or Scene.Orchards) && rng.NextDouble() < 0.6)
        {
            int side = rng.Next(2) == 0 ? -1 : 1;
            var post = new Color(150, 120, 85);
            // A rail fence 10.5 out, in 3 sections, with 1.2 posts and rails at 1.0 and 0.55.
            for (float s = s0; s < s0 + PieceLength; s += 3f)
            {
                if (_route.RiverAt(s) == null)
                {
                    var at = _route.World(s, side * 10.5f, 0);
                    var on = _route.World(s + 3, side * 10.5f, 0);
                    Props.Beam(lit, at, at + new Vector3(0, 1.2f, 0), 0.14f, post);
                    Props.Beam(lit, at + new Vector3(0, 1.0f, 0), on + new Vector3(0, 1.0f, 0), 0.08f, post);
                    Props.Beam(lit, at + new Vector3(0, 0.55f, 0), on + new Vector3(0, 0.55f, 0), 0.08f, post);
                }
            }
        }
    }

    /// <summary>
    /// Scatters simple trees across a band of offsets, either on one given side or on random sides.
    /// </summary>
    void Trees(MeshBuilder m, Random rng, float s0, int count, float from, float to, bool conifers = false, int onlySide = 0)
    {
        // The count is cut by the detail setting and truncated. For example, 25 × 0.5 gives 12.
        count = (int)(count * GraphicsDetail.TreeShareAt(_detail));
        for (int i = 0; i < count; i++)
        {
            int side = onlySide != 0 ? onlySide : rng.Next(2) == 0 ? -1 : 1;
            float s = s0 + (float)rng.NextDouble() * PieceLength;
            float u = side * (from + (float)rng.NextDouble() * (to - from));
            // never in the lake
            var zone = _route.ZoneAt(s);
            // The zone is looked up for each tree, so trees are kept off the lake side wherever
            // the zone changes.
            if ((zone.Kind is Zone.Lakeside or Zone.Coast) && side == zone.LakeSide) continue;
            if (_route.RiverAt(s) != null) continue;
            // nor where the road or anything else already is
            if (!_route.Free(s, u, 9f)) continue;
            // nothing planted far up a cliff face above the road
            if (_route.World(s, u, -0.3f).Y - _route.HeightAt(s) > 260f) continue;
            // The size is 6 to 13.
            SimpleTree(m, rng, s, u, 6f + (float)rng.NextDouble() * 7f, conifers);
        }
    }

    void SimpleTree(MeshBuilder m, Random rng, float s, float u, float size, bool conifer)
    {
        // The tree is a trunk box under either a blob crown or two stacked cones. Its shadow's
        // radius is 0.34 × size.
        var at = _route.World(s, u, -0.3f);            // sunk a little into the slope
        var crown = _theme.Trees[rng.Next(_theme.Trees.Length)];
        Shadow(s, u, size * 0.34f, size);
        // The trunk is 0.6 wide and 0.3 × size tall.
        m.Box(at + new Vector3(-0.3f, 0, -0.3f), at + new Vector3(0.3f, size * 0.3f, 0.3f), new Color(95, 70, 50));
        // Broadleaf crowns in autumn and on about a third of the rest; conifers are
        // always cones.
        if (!conifer && (_theme.Season == "autumn" || rng.NextDouble() < 0.35))
        {
            m.Blob(at + new Vector3(0, size * 0.62f, 0), new Vector3(size * 0.33f, size * 0.38f, size * 0.33f), crown, rng.Next());
            return;
        }
        // A yaw from 0 to 1. The upper cone adds 0.5, so the facets of the two tiers do not line
        // up.
        float yaw = (float)rng.NextDouble();
        m.Cone(at + new Vector3(0, size * 0.2f, 0), size * 0.34f, size * 0.55f, 6, crown, yaw);
        // On snowy themes the upper tier is 55% of the way to the snow colour. Otherwise it is
        // only lifted 8% towards white.
        var snow = Snowy ? Color.Lerp(crown, _theme.Snow, 0.55f) : Color.Lerp(crown, Color.White, 0.08f);
        m.Cone(at + new Vector3(0, size * 0.5f, 0), size * 0.25f, size * 0.5f, 6, snow, yaw + 0.5f);
    }

    /// <summary>
    /// Scatters rock blobs on random sides 8 to 68 out, skipping spots that are not clear within 9.
    /// </summary>
    void Rocks(MeshBuilder m, Random rng, float s0, int count)
    {
        for (int i = 0; i < count; i++)
        {
            float s = s0 + (float)rng.NextDouble() * PieceLength;
            float u = (rng.Next(2) == 0 ? -1 : 1) * (8f + (float)rng.NextDouble() * 60f);
            if (!_route.Free(s, u, 9f)) continue;
            var at = _route.World(s, u, -0.4f);
            // Size is 0.8 to 3.3, and height is 0.7 of it.
            float size = 0.8f + (float)rng.NextDouble() * 2.5f;
            Shadow(s, u, size, size * 0.7f);
            // Each rock is darkened by up to 20% from the theme's rock colour.
            m.Blob(at, new Vector3(size, size * 0.7f, size), Color.Lerp(_theme.Rock, Color.Black, (float)rng.NextDouble() * 0.2f), rng.Next());
        }
    }
}

/*
 * Builds the scenery for one road piece: tower and steel-arch bridges over a river, a city-side
 * recipe chosen by Scene, kerb barriers, and helpers that place blocks, towers and trees. Every
 * builder takes a [from, to) or [s0, s0 + PieceLength) window and only emits geometry whose route
 * distance falls inside it, so a structure spanning several pieces is drawn once, part by part.
 * Placement mostly asks _route.Free and Reserved first and skips a spot on failure, and Stand
 * decides whether a building was placed before its Shadow is cast. All random sizes and counts
 * come from the one rng passed in, so call order fixes the outcome for a given seed.
 */
using System;
using Microsoft.Xna.Framework;
using PelveRen.Arcade.Engine;
using PelveRen.Arcade.Games.SkyRings;

namespace PelveRen.Arcade.Games.OpenRoad;

/// <summary>
/// Turns a Route into scenery. Each small region is its own recipe: coastal avenues
/// and quays, old towns packed with cobbles, wide roads full of tall towers, forest
/// over old castles, windmills over desert, mountain passes above cloud. Scattered
/// props fill the gaps; HeightAt keeps roads, walls and bridges level.
/// </summary>
public sealed partial class LandBuilder
{
    /// <summary>
    /// A tower bridge: two stone towers with turrets, high rails between them
    /// and stay cables running out to the banks.
    /// </summary>
    private void Bascule(LandPiece piece, River river, float from, float to, float depth, float floor)
    {
        var g = piece.Lit;
        var stone = new Color(205, 195, 170);
        var dark = new Color(80, 95, 105);
        var steel = new Color(95, 150, 200);
        // Tower spacing scales with the river but is capped: HalfWidth 60 gives half = 27, towers
        // at S−27 and S+27; HalfWidth 100 would give 45, clamped to 40.
        float half = MathF.Min(river.HalfWidth * 0.45f, 40f);
        float[] towers = { river.S - half, river.S + half };
        foreach (float tz in towers)
        {
            // Each tower belongs only to the piece whose [from, to) window holds its position, so
            // neighbouring pieces never build it twice.
            if (tz < from || tz >= to) continue;
            Vector3 r = _route.Right(tz), f = _route.Forward(tz);
            // The pier is a block whose 28 × 18 footprint sits at floor and whose top stops depth
            // below the road deck (height deck − depth − floor).
            float deck = _route.HeightAt(tz);
            Vector3 c = _route.World(tz, 0f, 0f); c.Y = floor;
            g.Block(new[] { c - r * 14f - f * 9f, c + r * 14f - f * 9f, c + r * 14f + f * 9f, c - r * 14f + f * 9f,
                c - r * 14f - f * 9f + new Vector3(0, deck - depth - floor, 0), c + r * 14f - f * 9f + new Vector3(0, deck - depth - floor, 0),
                c + r * 14f + f * 9f + new Vector3(0, deck - depth - floor, 0), c - r * 14f + f * 9f + new Vector3(0, deck - depth - floor, 0) },
                new Color(170, 165, 150));
            foreach (float side in new[] { -1f, 1f })
            {
                // Two stone towers, 8.5 m either side of the centre line, rise 42 m from depth
                // below the road surface.
                Vector3 tower = OverRoad(tz, side * 8.5f, -depth);
                g.Block(new[] { tower - r * 4f - f * 6f, tower + r * 4f - f * 6f, tower + r * 4f + f * 6f, tower - r * 4f + f * 6f,
                    tower - r * 4f - f * 6f + new Vector3(0, 42, 0), tower + r * 4f - f * 6f + new Vector3(0, 42, 0),
                    tower + r * 4f + f * 6f + new Vector3(0, 42, 0), tower - r * 4f + f * 6f + new Vector3(0, 42, 0) }, stone);
                foreach (float s2 in new[] { -1f, 1f })
                    foreach (float s3 in new[] { -1f, 1f })
                    {
                        // Four corner turrets per tower: cylinders reaching from 6 m below the
                        // top, each capped by an eight-sided cone.
                        Vector3 pr = tower + r * s2 * 3.8f + f * s3 * 5.8f + new Vector3(0, 42f, 0);
                        Props.Cylinder(g, pr - new Vector3(0, 6f, 0), 1.1f, 8f, stone, 8, -1f);
                        g.Cone(pr + new Vector3(0, 2f, 0), 1.3f, 5f, 8, dark, 0f);
                    }
                // A four-sided cone turned by π/4 so its faces line up with the square tower top.
                g.Cone(tower + new Vector3(0, 42f, 0), 5.5f, 9f, 4, dark, MathF.PI / 4f);
                // dark slats on the front and back faces
                foreach (float s2 in new[] { -1f, 1f })
                    for (int k = 0; k < 3; k++)
                    {
                        // Slats sit 0.05 m outside the 6 m half-depth face so they don't fight
                        // with it, at heights 12, 21 and 30 m.
                        Vector3 a = tower + f * s2 * 6.05f + new Vector3(0, 12 + k * 9, 0);
                        g.Quad(a - r * 0.8f, a + r * 0.8f, a + r * 0.8f + new Vector3(0, 4, 0), a - r * 0.8f + new Vector3(0, 4, 0), new Color(50, 55, 60), f * s2);
                    }
            }
            // block over the road between the towers
            Vector3 w = OverRoad(tz, 0f, 8f);
            g.Block(new[] { w - r * 5f - f * 5f, w + r * 5f - f * 5f, w + r * 5f + f * 5f, w - r * 5f + f * 5f,
                w - r * 5f - f * 5f + new Vector3(0, 6, 0), w + r * 5f - f * 5f + new Vector3(0, 6, 0),
                w + r * 5f + f * 5f + new Vector3(0, 6, 0), w - r * 5f + f * 5f + new Vector3(0, 6, 0) }, stone);
            // One shadow per tower position, 14 wide and 42 tall, cast only when that tower was
            // built in this piece.
            Shadow(tz, 0f, 14f, 42f);
        }

        // high rails between the two towers, braced every 4m
        float[] rises = { 33f, 36.5f };
        // Two walkway levels, 33 and 36.5 m; each gets a lower and an upper chord 2.6 m apart,
        // held 6 m clear of each tower.
        for (int t = 0; t < rises.Length; t++)
        {
            float rise = rises[t];
            foreach (float side in new[] { -1f, 1f })
            {
                // The height lambda ignores s, so each chord is a level line between the towers.
                Curve(g, towers[0] + 6f, towers[1] - 6f, side * 2.6f, (float _) => rise, from, to, 0.5f, steel, 8f);
                Curve(g, towers[0] + 6f, towers[1] - 6f, side * 2.6f, (float _) => rise + 2.6f, from, to, 0.5f, steel, 8f);
                for (float s2 = towers[0] + 6f; s2 < towers[1] - 6f; s2 += 4f)
                {
                    if (s2 < from || s2 >= to) continue;
                    // Each brace runs diagonally from the lower chord at s up to the upper chord 4
                    // m further on, making a zigzag truss.
                    Props.Beam(g, OverRoad(s2, side * 2.6f, rise), OverRoad(s2 + 4f, side * 2.6f, rise + 2.6f), 0.2f, steel);
                }
            }
        }

        // stay cables from the towers out to the banks
        foreach (float side in new[] { -1f, 1f })
        {
            // Stay cables run from river.S − Reach to the first tower and from the second tower to
            // river.S + Reach; StayHeight returns 33 everywhere outside the towers, so these are
            // level too.
            Curve(g, river.S - river.Reach, towers[0] - 6f, side * 4.6f, StayHeight, from, to, 0.8f, steel, 5f);
            Curve(g, towers[1] + 6f, river.S + river.Reach, side * 4.6f, StayHeight, from, to, 0.8f, steel, 5f);
            // Hangers every 6 m from the bank inward drop from the cable to the deck.
            for (float s2 = river.S - river.Reach + 6f; s2 < river.S + river.Reach; s2 += 6f)
            {
                if (s2 < from || s2 >= to) continue;
                // The stretch between the towers, widened by 6 m each way, already has the rails,
                // so no hangers go there.
                if (s2 >= towers[0] - 6f && s2 <= towers[1] + 6f) continue;
                // Vertical hanger from the deck (height 0 over the road) up to StayHeight at the
                // same s.
                Props.Beam(g, OverRoad(s2, side * 4.6f, 0f), OverRoad(s2, side * 4.6f, StayHeight(s2)), 0.08f, steel);
            }
        }

        // A local function, callable above its declaration; it captures towers and rises,
        // returning 36.5 between the towers and 33 otherwise.
        float StayHeight(float s) => (s >= towers[0] && s < towers[1]) ? rises[1] : rises[0];
    }

    /// <summary>
    /// A steel lattice arch: two inclined rib tubes apex to springline over the road,
    /// with cross-bracing between and end posts down to the deck.
    /// </summary>
    private void SteelArch(LandPiece piece, River river, float from, float to, float depth, float floor)
    {
        var g = piece.Lit;
        var steel = new Color(125, 130, 135);
        Color concrete = new Color(200, 190, 170);
        // Arch feet sit at 80% of the river's half width: HalfWidth 100 gives half = 80, feet at
        // S−80 and S+80.
        float half = river.HalfWidth * 0.8f;
        float a = river.S - half, b = river.S + half;
        // Rise is half the half-span clamped to 30–90 m, so half = 80 gives a 40 m crown.
        float rise = Math.Clamp(half * 0.5f, 30f, 90f);
        // spring is how far the lower rib hangs below the upper one, at least 4 m; it tracks the
        // deck height at a over floor, minus 2.
        float spring = MathF.Max(4f, _route.HeightAt(a) - floor - 2f);

        // A triangle profile: rise at river.S, zero at a and b, negative beyond them.
        float UpperRib(float s) => (half - MathF.Abs(s - river.S)) / half * rise;    // arch inner edge height
        // Stays spring below UpperRib along the whole span, so at a and b the lower rib ends
        // spring under the upper one.
        float LowerRib(float s) => UpperRib(s) - spring;                            // arch outer edge height

        // two inclined ribs each side of the road
        foreach (float side in new[] { -1f, 1f })
        {
            float off = side * 9f;
            Curve(g, a, b, off, UpperRib, from, to, 1.4f, steel, 8f);
            Curve(g, a, b, off, LowerRib, from, to, 1.4f, steel, 8f);
            // Stations every 8 m from a; stopping 0.1 m short of b keeps a station from landing on
            // b itself.
            for (float s = a; s < b - 0.1f; s += 8f)
            {
                if (s < from || s >= to) continue;
                Props.Beam(g, OverRoad(s, off, UpperRib(s)), OverRoad(s, off, LowerRib(s)), 0.6f, steel);
                Props.Beam(g, OverRoad(s, off, UpperRib(s)), OverRoad(s + 8f, off, LowerRib(s + 8f)), 0.45f, steel);
                // Hangers from the deck only where the upper rib is over 3 m up; with rise 40 and
                // half 80 that leaves out about 6 m at each end.
                if (UpperRib(s) > 3f) Props.Beam(g, OverRoad(s, off * 0.95f, 0f), OverRoad(s, off, UpperRib(s)), 0.25f, steel);
            }
        }

        // cross braces between the two ribs, every 16m
        for (float s = a + 8f; s < b; s += 16f)
        {
            if (s < from || s >= to) continue;
            // Braces skip stations where the crown is 7 m or lower; with rise 40 and half 80 that
            // is within 14 m of each foot.
            if (UpperRib(s) <= 7f) continue;
            Props.Beam(g, OverRoad(s, -9f, LowerRib(s)), OverRoad(s, 9f, LowerRib(s)), 0.6f, steel);
            Props.Beam(g, OverRoad(s, -9f, UpperRib(s)), OverRoad(s, 9f, LowerRib(s)), 0.35f, steel);
        }

        // end posts from the ribs' ends down to the deck on each side
        foreach (float end in new[] { a - 6f, b + 6f })
        {
            // Abutments sit 6 m beyond each foot and, like everything else, only in the piece that
            // owns that s.
            if (end < from || end >= to) continue;
            Vector3 r = _route.Right(end), f = _route.Forward(end);
            foreach (float side in new[] { -1f, 1f })
            {
                Vector3 c = _route.World(end, side * 11f, 0f); c.Y = floor;
                // Each abutment rises from floor to 34 m above the road at that point, tapering
                // from a 10 × 14 base to an 8.8 × 12.4 top.
                float deck = _route.HeightAt(end) + 34f;
                g.Block(new[] { c - r * 5f - f * 7f, c + r * 5f - f * 7f, c + r * 5f + f * 7f, c - r * 5f + f * 7f,
                    c - r * 4.4f - f * 6.2f + new Vector3(0, deck - floor, 0), c + r * 4.4f - f * 6.2f + new Vector3(0, deck - floor, 0),
                    c + r * 4.4f + f * 6.2f + new Vector3(0, deck - floor, 0), c - r * 4.4f + f * 6.2f + new Vector3(0, deck - floor, 0) }, concrete);
                // script plaque on the end face
                for (int k = 0; k < 2; k++)
                {
                    // Plaques go on the face turned towards the river: +f for the near end, −f for
                    // the far end; they sit 10 and 18 m under the top.
                    Vector3 p = c + f * 7.05f * (end < river.S ? 1 : -1) + new Vector3(0, deck - floor - 10 - k * 8, 0);
                    g.Quad(p - r * 1.5f, p + r * 1.5f, p + r * 1.5f + new Vector3(0, 5, 0), p - r * 1.5f + new Vector3(0, 5, 0), new Color(70, 70, 72), f);
                }
            }
            Shadow(end, 0f, 12f, 34f);
        }

        // piers under the approach deck, every 30m
        for (float s = river.S - river.Reach + 15f; s < river.S + river.Reach - 5f; s += 30f)
        {
            if (s < from || s >= to) continue;
            // Piers every 30 m along the approaches, but none within 12 m of either arch foot,
            // where the abutments stand.
            if (s >= a - 12f && s <= b + 12f) continue;
            // A 4 m thick pier from floor up to depth below the road surface.
            Props.Beam(g, _route.World(s, 0f, 0f) with { Y = floor }, OverRoad(s, 0f, -depth), 4f, concrete);
        }
    }

    private void City(LandPiece piece, Random rng, float s0, ZoneSpan zone, Scene scene, City city)
    {
        // Uniform float in [lo, hi) drawn from the shared rng, so each call advances the piece's
        // random sequence.
        float R(float lo, float hi) => lo + (float)rng.NextDouble() * (hi - lo);
        // Crowd decoration level: 1 at the lowest detail setting, 2 otherwise.
        int deco = (int)_detail <= 0 ? 1 : 2;
        // Water side for lake and coast zones: LakeSide 0 is taken as −1 (left); every other zone
        // gives 0.
        int side = zone.Kind is Zone.Lakeside or Zone.Coast ? (zone.LakeSide == 0 ? -1 : zone.LakeSide) : 0;

        switch (scene)
        {
            case Scene.CityAvenue:
                // both sides: two rows of trees, flag poles and blocks
                foreach (int sd in new[] { -1, 1 })
                {
                    // On avenues the crowd sits at 5.3 m, with a deco level that follows the
                    // detail setting.
                    Crowd(piece, rng, s0, sd, 5.3f, deco, 0.85f, city.Flag);
                    for (float s = Grid(s0, 12f); s < s0 + PieceLength; s += 12f)
                    {
                        CityTreeAt(piece, rng, s, sd * 9.5f, city.Tree, 1.05f);
                        CityTreeAt(piece, rng, s + 6f, sd * 19f, city.Tree, 1f);
                    }
                    // Flag poles every 24 m, 4 m off the grid, at 8 m out; turned a quarter turn
                    // from the road heading.
                    for (float s = Grid(s0, 24f) + 4f; s < s0 + PieceLength; s += 24f)
                        if (_route.Free(s, sd * 8, 9) && !Reserved(s, sd * 8, 2)) CityParts.FlagPole(piece.Lit, _route.World(s, sd * 8, 0), Facing(_route.Forward(s)) - MathF.PI / 2f, city.Flag);
                    // Avenue blocks stand 24 m back behind the tree rows and get one more storey
                    // than the city's usual range.
                    CityBlocks(piece, rng, s0, sd, 24f, city.Street, city.Floors.fewest + 1, city.Floors.most + 1);
                }
                Barriers(piece, s0);
                break;

            case Scene.CityStreets:     // bridge and main street share this recipe, the bridge gets a busier crowd
            case Scene.CityBridge:
                // shops and flats either side, crowd, lamps, kerbside clutter, parked cars
                foreach (int sd in new[] { -1, 1 })
                {
                    CityBlocks(piece, rng, s0, sd, 10.5f, city.Street, city.Floors.fewest, city.Floors.most);
                    // Same recipe for both scenes except crowd density: 4 on the bridge, 2.2 on
                    // the street.
                    Crowd(piece, rng, s0, sd, 5f, 1, scene == Scene.CityBridge ? 4f : 2.2f, city.Flag);
                    Lamps(piece, s0, sd, 4.8f, 20f);
                    Kerbside(piece, rng, s0, sd, 7.6f, city);
                    Parked(piece, rng, s0, sd, 7.4f, city, 0.5f);
                }
                break;

            case Scene.CityClimb:
                // up the hill: old-town blocks, lamps and flag poles
                foreach (int sd in new[] { -1, 1 })
                {
                    Crowd(piece, rng, s0, sd, 5.2f, deco, 0.75f, city.Flag);
                    CityBlocks(piece, rng, s0, sd, 9.5f, city.Old, city.OldFloors.fewest, city.OldFloors.most);
                    Lamps(piece, s0, sd, 8.2f, 18f);
                    for (float s = Grid(s0, 30f) + 15f; s < s0 + PieceLength; s += 30f)
                        if (_route.Free(s, sd * 7.8f, 9) && !Reserved(s, sd * 7.8f, 2)) CityParts.FlagPole(piece.Lit, _route.World(s, sd * 7.8f, 0), Facing(_route.Forward(s)) - MathF.PI / 2f, city.Flag);
                }
                Barriers(piece, s0);
                break;

            // Below, downtown peaks at 1 when the point 50 m past s0 sits mid-zone and falls to 0
            // once it is about 45% of the zone length from the middle (1 − 2.2 × offset).
            case Scene.CityTowers:
            {
                // a dense grid of towers: wide slabs, taller needles, a few super-towers
                float downtown = 1f - MathF.Min(1f, MathF.Abs((s0 + 50f - zone.Start) / zone.Length - 0.5f) * 2.2f);
                foreach (int sd in new[] { -1, 1 })
                {
                    // dense strip right at the kerb, then a taller wall set further back
                    float s = s0 + R(0, 6);
                    while (s < s0 + PieceLength)
                    {
                        float w = R(16, 28), d = R(16, 26);
                        // Height cap mixes Towers and downtown: Towers 1 gives 60 + 140 = 200 m at
                        // downtown 1 and 60 + 56 = 116 m at downtown 0.
                        float h = R(30, 60 + 140 * city.Towers * (0.4f + 0.6f * downtown));
                        // Lots are tested at 20 m out across their half width; a reserved lot is
                        // skipped but s still advances past it.
                        if (!Reserved(s + w / 2f, sd * 20, w / 2f, true)) CityTower(piece, rng, s + w / 2f, sd, R(11.5f, 13.5f), w, d, h, city);
                        s += w + R(2, 6);
                    }
                    // A second, taller row 48–80 m back, spaced 28–45 m, with its own random
                    // start.
                    float su = s0 + R(0, 15);
                    while (su < s0 + PieceLength)
                    {
                        if (!Reserved(su, sd * 60, 20, true)) CityTower(piece, rng, su, sd, R(48, 80), R(20, 32), R(20, 30), R(60, 100f + 180 * city.Towers * (0.4f + 0.6f * downtown)), city);
                        su += R(28, 45);
                    }
                    // distant super-towers far back
                    if ((int)_detail > 0 || rng.NextDouble() < 0.5)
                        for (float sd2 = s0 + R(0, 30); sd2 < s0 + PieceLength; sd2 += R(40, 70))
                            if (!Reserved(sd2, sd * 200, 40)) TowerAt(piece, rng, sd2, sd, R(130, 300), R(25, 40), R(25, 40), R(80, 260) * city.Towers, 4);
                    // Beyond the towers, below: super-towers 130–300 m back are always tried at
                    // higher detail and half the time at the lowest.
                    Crowd(piece, rng, s0, sd, 5f, 1, 2.6f, city.Flag);
                    Lamps(piece, s0, sd, 4.8f, 24f);
                    // Planters every 24 m, shifted 12 m on the right so the two sides alternate.
                    for (float sp = Grid(s0, 24f) + (sd > 0 ? 12 : 0); sp < s0 + PieceLength; sp += 24f)
                        if (!Reserved(sp, sd * 8, 2)) Planter(piece, rng, sp, sd * 8);
                    Kerbside(piece, rng, s0, sd, 9f, city);
                    Parked(piece, rng, s0, sd, 7f, city, 0.6f);
                }
                break;
            }

            case Scene.CityOldTown:
                foreach (int sd in new[] { -1, 1 })
                {
                    CityBlocks(piece, rng, s0, sd, 7.5f, city.Old, city.OldFloors.fewest, city.OldFloors.most);
                    Crowd(piece, rng, s0, sd, 5f, 1, 2.4f, city.Flag);
                    Lamps(piece, s0, sd, 5.6f, 18f);
                    Parked(piece, rng, s0, sd, 6.4f, city, 0.4f);
                    // Four pieces in ten get up to three café attempts per side, each at a random
                    // s and kept off reserved or busy ground.
                    if (rng.NextDouble() < 0.4) for (int k = 0; k < 3; k++)
                    {
                        float s = s0 + R(5, 95);
                        if (_route.Free(s, sd * 6.3f, 9) && !Reserved(s, sd * 6.3f, 2)) ParisLandmarks.Cafe(piece.Lit, _route.World(s, sd * 6.3f, 0), rng);
                    }
                }
                break;

            case Scene.CityPark:
                // parkland both sides: trees, lamps, benches
                foreach (int sd in new[] { -1, 1 })
                {
                    // Seven trees per side at lowest detail, fourteen otherwise, scattered 9–110 m
                    // out with random size.
                    for (int i = 0; i < ((int)_detail <= 0 ? 7 : 14); i++)
                    {
                        float s = s0 + R(0, PieceLength);
                        float u = sd * R(9, 110);
                        if (!Reserved(s, u, 4)) CityTreeAt(piece, rng, s, u, city.ParkTree, R(0.85f, 1.25f));
                    }
                    Lamps(piece, s0, sd, 5.2f, 30f);
                    Crowd(piece, rng, s0, sd, 5f, 1, 3.5f, city.Flag);
                    // Benches every 40 m; after them, cities with Towers over 0.5 try a high-rise
                    // 150–260 m back, and when that spot is reserved a row of blocks is laid 130 m
                    // back instead.
                    for (float s = Grid(s0, 40f) + 20f; s < s0 + PieceLength; s += 40f)
                        Furnish(piece, rng, s, sd * 6.2f, Furniture.Bench);
                    // the occasional high-rise towering over the trees behind
                    if (city.Towers > 0.5f)
                        for (float s = s0 + R(0, 30); s < s0 + PieceLength; s += R(35, 60))
                            if (!Reserved(s, sd * 200, 40)) TowerAt(piece, rng, s, sd, R(150, 260), R(22, 36), R(22, 34), R(60, 220) * city.Towers, 4);
                            else CityBlocks(piece, rng, s0, sd, 130f, city.Street, city.Floors.fewest, city.Floors.most);
                }
                break;

            case Scene.CityQuay:
            {
                // road along the water edge, buildings on the land side, the far bank across
                Quay(piece, s0, zone, side);
                for (float s = Grid(s0, 12); s < s0 + PieceLength; s += 12) { CityTreeAt(piece, rng, s, side * 7.5f, city.Tree, 1f); CityTreeAt(piece, rng, s + 6, -side * 7.5f, city.Tree, 1f); }
                Crowd(piece, rng, s0, side, 5f, 1, 3f, city.Flag);
                Crowd(piece, rng, s0, -side, 5f, 1, 2.5f, city.Flag);
                Lamps(piece, s0, side, 5.6f, 24f);
                CityBlocks(piece, rng, s0, -side, 13f, city.Front, city.Floors.fewest, city.Floors.most + 1);
                FarBank(piece, rng, s0, zone, side, city);
                if (rng.NextDouble() < 0.5)
                {
                    // A boat 40–160 m out, limited to half the water's width when the zone records
                    // one; with no width recorded it may go up to 250 m.
                    float z = s0 + R(10, 90), u = zone.Across > 0 ? MathF.Min(zone.Across * 0.5f, R(40, 160f)) : R(40, 250);
                    // Narrow water (under 200 m across) gets a small 1.6 scale boat; wider water a
                    // 2–3.5 scale one.
                    Afloat(piece, Props.Boat, z, side * u, zone.WaterLevel, R(0, 6.3f), zone.Across < 200 ? 1.6f : R(2, 3.5f));
                }
                break;
            }

            case Scene.CityBeach:
                // palm-lined promenade with a little semi-highrise behind it
                for (float s = Grid(s0, 14); s < s0 + PieceLength; s += 14) { CityTreeAt(piece, rng, s, side * 9.5f, CityTree.Palm, 1f); CityTreeAt(piece, rng, s + 7, -side * 8.5f, city.Tree == CityTree.Palm ? CityTree.Palm : city.Tree, 1f); }
                // A kiosk every 60 m on the water side, 13 m out.
                for (float s = Grid(s0, 60f) + 30f; s < s0 + PieceLength; s += 60f) Furnish(piece, rng, s, side * 13, Furniture.Kiosk);
                for (int i = 0; i < ((int)_detail <= 0 ? 5 : 12); i++)
                {
                    float s = s0 + R(0, PieceLength), u = side * R(16, 54);
                    // Umbrellas are only put on ground at least 0.2 m above the water level, so
                    // none stand in the sea.
                    if (_route.Free(s, u, 9) && _route.Ground(s, u) > zone.WaterLevel + 0.2f) Put(piece.Lit, Props.Umbrella, s, u, R(0f, 6.3f), R(0.9f, 1.2f), 0.1f);
                }
                Crowd(piece, rng, s0, side, 5f, 1, 2.2f, city.Flag);
                Crowd(piece, rng, s0, -side, 5f, 1, 3f, city.Flag);
                Lamps(piece, s0, -side, 5f, 30f);
                // Beach blocks are two to four storeys taller than the city's usual range.
                CityBlocks(piece, rng, s0, -side, 12f, city.Front, city.Floors.fewest + 2, city.Floors.most + 4);
                // Four pieces in ten get a boat 120–400 m out on the water side.
                if (rng.NextDouble() < 0.4) Afloat(piece, Props.Boat, s0 + R(10, 90), side * R(120, 400), zone.WaterLevel, R(0f, 6.3f), R(1.5f, 3f));
                break;

            case Scene.CityDesert:
                // palms, camels, towers far off across the flat
                foreach (int sd in new[] { -1, 1 })
                {
                    if (rng.NextDouble() < 0.5) CityTreeAt(piece, rng, s0 + R(0, PieceLength), sd * R(10, 40), CityTree.Palm, R(0.8f, 1.1f));
                    if (rng.NextDouble() < 0.35)
                    {
                        float s = s0 + R(10, 90), u = sd * R(25, 70);
                        // A small herd spaced 3 m apart along s, each jittered ±2 m across and
                        // turned at random.
                        for (int k = 0; k < rng.Next(1, 4); k++) Put(piece.Lit, Camel, s + k * 3, u + R(-2, 2), R(0f, 6.3f), 1f, 0.1f);
                    }
                    // Towers far off across the flat, 260–400 m back, spaced 50–90 m apart.
                    for (float s = s0 + R(0, 40); s < s0 + PieceLength; s += R(50, 90))
                        if (!Reserved(s, sd * 300, 40)) TowerAt(piece, rng, s, sd, R(260, 400), R(25, 40), R(25, 40), R(100, 300) * city.Towers, 4);
                }
                // Desert lamps run on the right side only, every 40 m.
                Lamps(piece, s0, 1, 5f, 40f);
                break;
        }
        // Landmarks for the city are added after every scene, whichever recipe ran.
        CitySights(piece, s0, city);
    }

    /// <summary>
    /// Barriers down both kerbs. Bridge decks have their own barriers; this is for the ground.
    /// </summary>
    private void Barriers(LandPiece piece, float s0)
    {
        // Boards sit on a fixed BoardLength grid counted from zero; only those starting inside
        // this piece are placed, and a board is dropped when a river lies under either of its
        // ends, since bridge decks carry their own.
        for (float s = MathF.Floor(s0 / BoardLength) * BoardLength; s < s0 + PieceLength; s += BoardLength)
            if (s >= s0)
                foreach (int sd in new[] { -1, 1 })
                    if (_route.Free(s, sd * 4.75f, 3) && _route.RiverAt(s) is null && _route.RiverAt(s + BoardLength) is null)
                        Barrier(piece, s, sd, Row(s, sd));
    }

    private void CityBlocks(LandPiece piece, Random rng, float s0, int side, float setback, Facade style, int fewest, int most)
    {
        // Per facade: lot width range (lo to hi) and lot depth fh. Tokyo lots, for example, are
        // 7–12 m wide and 14 m deep.
        var (lo, hi, fh) = style switch
        {
            Facade.Tokyo or Facade.Neon => (7f, 12f, 14f),           // narrow lots, deep
            Facade.Ottoman or Facade.Machiya => (6f, 10f, 12f),       // narrow town houses, low eaves
            Facade.Brownstone or Facade.Arabic or Facade.Sandstone or Facade.Colonial => (8f, 14f, 14f),
            Facade.Hutong or Facade.Pavilion => (14f, 22f, 16f),
            Facade.Apartment => (20f, 30f, 16f),
            Facade.Bund => (22f, 34f, 22f),
            Facade.PalaceWall => (30f, 40f, 30f),
            Facade.Nyhavn => (6f, 9f, 12f),
            Facade.Copenhagen => (12f, 20f, 14f),
            _ => (12f, 22f, 14f),
        };
        // The first lot starts up to 2 m into the piece; lots go on while their start is inside
        // the piece, so the last may run past its end.
        for (float s = s0 + (float)rng.NextDouble() * 2f; s < s0 + PieceLength;)
        {
            float w = lo + (float)rng.NextDouble() * (hi - lo);
            float center = s + w / 2f;
            // s moves on before the Reserved test, so a rejected lot still uses up its width and
            // leaves a gap.
            s += w + 0.05f;
            // Reserved is tested at the middle of the lot's depth, setback + fh/2 out, across half
            // the lot width.
            if (Reserved(center, side * (setback + fh / 2f), w / 2f, true)) continue;
            var body = new MeshBuilder();
            var glow = new MeshBuilder();
            // Storeys are drawn inclusive of both bounds: fewest 3, most 5 gives 3, 4 or 5.
            int storeys = rng.Next(fewest, most + 1);
            CityParts.Building(body, glow, style, w, fh, storeys, rng, Night);
            // The shadow is cast only if Stand placed the building; its height is 4 + 3.3 per
            // storey, 20.5 m for five.
            if (Stand(piece, body, glow, center, side * setback, TowardsRoad(center, side), 4f, 0.6f))
                Shadow(center, side * (setback + fh / 2f), w * 0.55f, 4f + storeys * 3.3f);
        }
    }

    private void CityTower(LandPiece piece, Random rng, float s, int side, float setback, float w, float d, float h, City city)
    {
        var body = new MeshBuilder();
        var glow = new MeshBuilder();
        // Signs below are built in the tower's local frame, on the face at z just above 0.
        Landmarks.Tower(body, glow, w, d, h, rng, Night, FloorStep);
        if (city.Screens)
        {
            // big ad boards or neon signs down the front face
            var signs = new Color[] { new(255, 50, 60), new(255, 220, 60), new(60, 170, 255),
                new(255, 80, 180), new(80, 230, 140), new(255, 255, 255), new(255, 140, 40) };
            // One to three boards, stacked 9 m apart from 6 m up, each with up to 4 m of random
            // lift.
            for (int i = 0, n = rng.Next(1, 4); i < n; i++)
            {
                float y = 6 + i * 9 + (float)rng.NextDouble() * 4f;
                // Boards stop once one would start within 10 m of the roof.
                if (y > h - 10) break;
                float bw = w * (0.5f + 0.4f * (float)rng.NextDouble());
                // bx keeps the board inside the face: a board 70% of w can shift at most 15% of w
                // off centre.
                float bx = ((float)rng.NextDouble() - 0.5f) * (w - bw);
                var c = signs[rng.Next(signs.Length)];
                // dark backing so it reads as a board, not a fixture
                body.Box(new Vector3(bx - bw / 2f - 0.3f, y - 0.3f, 0.2f), new Vector3(bx + bw / 2f + 0.3f, y + 6.3f, 0.6f), new Color(25, 25, 30));
                // Lit panel, a random inner block and a white strip, each set slightly further out
                // in z so they layer in front of the backing.
                glow.Box(new Vector3(bx - bw / 2f, y, 0.6f), new Vector3(bx + bw / 2f, y + 6f, 0.7f), c);
                glow.Box(new Vector3(bx - bw * 0.3f, y + 1.5f, 0.72f), new Vector3(bx + bw * 0.05f, y + 4.5f, 0.76f), signs[rng.Next(signs.Length)]);
                glow.Box(new Vector3(bx + bw * 0.15f, y + 2f, 0.72f), new Vector3(bx + bw * 0.4f, y + 3f, 0.76f), Color.White);
            }
        }
        // The Free check comes after the mesh is built, so a rejected tower has still drawn from
        // rng.
        if (!_route.Free(s, side * (setback + d / 2f), MathF.Max(w, d) * 0.6f)) return;
        // The footprint passed to Stand is half the shorter side; the shadow covers 60% of the
        // longer side at the full height.
        if (Stand(piece, body, glow, s, side * setback, TowardsRoad(s, side), MathF.Min(w, d) * 0.5f, 1f))
            Shadow(s, side * (setback + d / 2f), MathF.Max(w, d) * 0.6f, h);
    }

    /// <summary>A city tree with a fitted shadow under it.</summary>
    private void CityTreeAt(LandPiece piece, Random rng, float s, float u, CityTree kind, float size)
    {
        // Trees are refused before the route's start, over a river, on ground that is not free, or
        // where a 2 m radius is reserved.
        if (s < 0 || _route.RiverAt(s) is not null || !_route.Free(s, u, 9) || Reserved(s, u, 2, true)) return;   // a tree in the sea is no parkland
        // Tree colour is the theme's first tree colour moved a quarter of the way towards its
        // grass colour.
        Color tint = Color.Lerp(_theme.Trees[0], _theme.Grass, 0.25f);
        // Planted 0.1 m below the surface so the trunk base does not float on slopes.
        CityParts.Tree(piece.Lit, _route.World(s, u, -0.1f), kind, size, rng, tint);
        var (rx, h) = CityParts.TreeSize(kind);
        // The shadow uses the kind's base radius and height scaled by size, so a 1.25 park tree
        // gets a shadow 25% larger.
        Shadow(s, u, rx * size, h * size);
    }
}

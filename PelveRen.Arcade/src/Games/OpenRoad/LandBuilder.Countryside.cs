/*
 * Dresses each roadside land piece with props chosen by zone: planters, traffic, industrial
 * estates, suburbs, vineyards, orchards, flower and bulb fields, energy parks, villages,
 * pinewoods, chalets and lakeside jetties and harbours. Each builder takes the piece, a seeded
 * Random and the piece's start distance s0, then walks positions along (s) and across (u) the
 * road. It converts those to world positions through _route and skips spots where _route.RiverAt
 * is non-null or _route.Free fails. Small props are merged into piece.Lit, while larger models are
 * built in their own MeshBuilder and handed to Stand, which can refuse them. Sails and wheels are
 * registered in piece.Turbines so they can turn, and most placements also add a Shadow.
 */
using System;
using System.Collections.Generic;
using PelveRen.Arcade.Engine;
using PelveRen.Arcade.Games.SkyRings;
using Microsoft.Xna.Framework;

namespace PelveRen.Arcade.Games.OpenRoad;

// Fills the land / lake pieces beyond the road: fields, trees, houses,
// villages, industrial estates, a big wheel, lake jetties and moored boats.
// Same statics-into-one-mesh approach as Scenery.
public sealed partial class LandBuilder
{
    /// <summary>
    /// Plants one decorative tree in a concrete tub at (s, u), skipping the spot when a river
    /// crosses s or _route.Free reports no room within 9 units.
    /// </summary>
    private void Planter(LandPiece piece, Random rng, float s, float u)
    {
        // The river test depends only on s, so a river anywhere at this distance rules out
        // planters on both sides.
        if (_route.RiverAt(s) != null || !_route.Free(s, u, 9f)) return;
        Vector3 centre = _route.World(s, u, 0f);
        MeshBuilder builder = piece.Lit;
        // concrete base with a soil lip
        builder.Box(centre + new Vector3(-0.8f, 0f, -0.8f), centre + new Vector3(0.8f, 0.6f, 0.8f), new Color(165, 160, 150));
        // The trunk starts on top of the 0.6-high base, and the crown blob sits above it at 3.4.
        Props.Cylinder(builder, centre + new Vector3(0f, 0.6f, 0f), 0.12f, 2.2f, new Color(95, 75, 55));
        // The crown takes a random theme tree colour mixed 30% toward the grass colour; the extra
        // rng.Next() is passed to Blob as its own seed.
        builder.Blob(centre + new Vector3(0f, 3.4f, 0f), new Vector3(1.4f, 1.5f, 1.4f), Color.Lerp(_theme.Trees[rng.Next(_theme.Trees.Length)], _theme.Grass, 0.3f), rng.Next());
        // The shadow arguments 1.4 and 4.5 follow the crown radius and the overall height.
        Shadow(s, u, 1.4f, 4.5f);
    }

    /// <summary>
    /// Scatters parked or passing cars along both kerbs, and sometimes one bus, over a single
    /// piece.
    /// </summary>
    private void Traffic(LandPiece piece, Random rng, float s0)
    {
        // R returns a uniform float in [a, b) from the shared rng, so every call advances the
        // piece's random sequence.
        float R(float a, float b) => a + (float)rng.NextDouble() * (b - a);
        // The first car lands 2 to 10 units into the piece, and later cars follow at gaps of 10 to
        // 22 until the piece ends.
        float s = s0 + R(2f, 10f);
        while (s < s0 + PieceLength)
        {
            // Each car picks its own side, at u = ±5.6.
            int dir = rng.Next(2) == 0 ? -1 : 1;
            // "q-taxi" appears twice among the six names, so a taxi is drawn with probability 2/6
            // and every other model with 1/6.
            string[] cars = ["q-basiccar", "q-taxi", "q-copcar", "q-simplecarhigh", "q-ambulance", "q-taxi"];
            // Half the cars get half a turn added to their heading, so they face against the
            // along-road direction.
            Place(piece.Lit, cars[rng.Next(cars.Length)], s, dir * 5.6f, 1.1f, AlongRoad(s) + (rng.Next(2) == 0 ? 0f : MathF.PI), 0f);
            s += R(10f, 22f);
        }
        // the occasional bus
        if (rng.NextDouble() < 0.3)
            Place(piece.Lit, rng.Next(2) == 0 ? "q-bus" : "q-schoolbus", s0 + R(10f, 90f), (rng.Next(2) == 0 ? -1 : 1) * 6, 2.8f, AlongRoad(s0) + MathF.PI / 2f, 0f);
    }

    /// <summary>
    /// Stands the big-wheel landmark at distance from the road on the given side, then registers
    /// its rotating wheel.
    /// </summary>
    private void BigWheel(LandPiece piece, float s, int side, float distance)
    {
        float u = side * distance;
        MeshBuilder b = new();
        // The stand's vertices are copied into a fresh builder so Stand can position that mesh as
        // a whole.
        b.Vertices.AddRange(Landmarks.WheelStand);
        float yaw = TowardsRoad(s, side);
        // If Stand refuses the spot, the wheel, its spinner and its shadow are all dropped.
        if (!Stand(piece, b, null, s, u, yaw, 14f, 0f)) return;
        Vector3 p = _route.World(s, u, 0f);
        // The spinner is centred 32 units above the ground point and shares the stand's yaw, so
        // the wheel turns in the stand's plane.
        piece.Turbines.Add(new Turbine(p + new Vector3(0f, 32f, 0f), yaw, 1f, s, SpinnerKind.BigWheel));
        Shadow(s, u, 16f, 60f);
    }

    /// <summary>
    /// Builds an industrial estate: rows of sheds, clutter of containers and tanks, and a pipe rack
    /// on each side, plus an occasional crane and the usual traffic.
    /// </summary>
    private void Industrial(LandPiece piece, Random rng, float s0, ZoneSpan zone)
    {
        float R(float a, float b) => a + (float)rng.NextDouble() * (b - a);
        MeshBuilder sheds = piece.Lit;
        foreach (int side in new[] { -1, 1 })
        {
            // rows of factory units and warehouses
            for (float s = s0 + R(0f, 8f); s < s0 + PieceLength; s += 0f)
            {
                // Each shed gets a random length along the road and a random width across it, and
                // the loop advances by its length plus a 6 to 15 unit gap.
                float len = R(30f, 55f);
                float wid = R(25f, 40f);
                MeshBuilder shedMesh = new();
                float cx = s + len / 2f;
                // Factory and warehouse bodies are equally likely.
                if (rng.NextDouble() < 0.5) Landmarks.Factory(shedMesh, len, wid, rng);
                else Landmarks.Warehouse(shedMesh, len, wid, rng);
                float roadGap = R(16f, 24f);
                float u = side * (roadGap + wid / 2f);
                // A shed is only stood when the ground at its centre is free for half its length,
                // and the shadow is only added when Stand accepts it.
                if (_route.Free(cx, u, len * 0.5f) && Stand(piece, shedMesh, null, cx, side * roadGap, TowardsRoad(cx, side), wid * 0.4f, 0.5f))
                    Shadow(cx, u, MathF.Max(len, wid) * 0.55f, 14f);
                // The loop header adds nothing, so this line is the only thing that moves s
                // forward.
                s += len + R(6f, 15f);
            }

            // clutter of containers, pipes and fuel tanks between the sheds
            for (int i = 0; i < 3; i++)
            {
                // Three clutter clusters are tried per side, each 70 to 120 units out.
                float s = s0 + R(5f, 95f);
                float u = side * R(70f, 120f);
                if (!_route.Free(s, u, 12f)) continue;
                // Each cluster is four columns 2.6 apart heading away from the road, each a stack
                // of 1 to 3 containers lifted 2.6 per level, so one cluster holds 4 to 12
                // containers.
                for (int j = 0; j < 4; j++)
                    for (int k = 0, n = 1 + rng.Next(3); k < n; k++)
                        Container(piece, s, u + side * j * 2.6f, AlongRoad(s) + MathF.PI / 2f, k * 2.6f, Landmarks.ContainerColors[rng.Next(Landmarks.ContainerColors.Length)]);
                Shadow(s, u + side * 4, 7f, 6f);
            }
            // Each side has a 35% chance of one fuel tank far out, at 130 to 200 units.
            if (rng.NextDouble() < 0.35)
            {
                float s = s0 + R(10f, 90f);
                float u = side * R(130f, 200f);
                MeshBuilder m = new();
                m.Vertices.AddRange(Landmarks.Tank);
                if (Stand(piece, m, null, s, u, 0f, 10f, 0.3f)) Shadow(s, u, 11f, 15f);
            }

            // a pipe rack along the fence line
            Color steel = new(150, 155, 160);
            // Rack posts every 5 units at u = ±11: each post is 2 high and links to the next
            // position by rails at heights 2 and 1.
            for (float s = s0; s < s0 + PieceLength; s += 5f)
            {
                // A blocked spot skips both its post and its rails, which leaves a gap in the
                // rack.
                if (_route.RiverAt(s) != null || !_route.Free(s, side * 11, 9f)) continue;
                Vector3 left = _route.World(s, side * 11, 0f);
                Vector3 right = _route.World(s + 5f, side * 11, 0f);
                Props.Beam(sheds, left, left + new Vector3(0f, 2f, 0f), 0.08f, steel);
                Props.Beam(sheds, left + new Vector3(0f, 2f, 0f), right + new Vector3(0f, 2f, 0f), 0.05f, steel);
                Props.Beam(sheds, left + new Vector3(0f, 1f, 0f), right + new Vector3(0f, 1f, 0f), 0.04f, steel);
            }
        }
        // a tower crane now and then
        if ((int)(s0 / PieceLength) % 3 == 1)
        {
            // Only pieces whose index (s0 / PieceLength) leaves remainder 1 mod 3 get a crane, so
            // it appears on every third piece.
            int side = rng.Next(2) == 0 ? -1 : 1;
            float s = s0 + R(20f, 80f);
            float u = side * R(150f, 200f);
            MeshBuilder m = new();
            m.Vertices.AddRange(Landmarks.Crane);
            if (Stand(piece, m, null, s, u, TowardsRoad(s, side) + MathF.PI, 10f, 0f)) Shadow(s, u, 12f, 50f);
        }
        // Traffic draws from the same rng, so it runs after the estate to keep every earlier draw
        // in the same order.
        Traffic(piece, rng, s0);
    }

    /// <summary>
    /// Drops one container model at (s, u), rotated by yaw and raised by up for stacking; a river
    /// at s cancels it.
    /// </summary>
    private void Container(LandPiece piece, float s, float u, float yaw, float up, Color colour)
    {
        if (_route.RiverAt(s) != null) return;
        Vector3 p = _route.World(s, u, 0f);
        // The extra -0.1 sinks the container slightly into the ground, and Append gets the colour
        // with a factor of 0.85.
        Props.Append(piece.Lit, Landmarks.Container, Matrix.CreateRotationY(yaw) * Matrix.CreateTranslation(p.X, p.Y + up - 0.1f, p.Z), colour, 0.85f);
    }

    /// <summary>
    /// Lines both sides with two rows of houses, hedges, apartment blocks further out and
    /// streetlamps, then scatters trees.
    /// </summary>
    private void Suburbs(LandPiece piece, Random rng, float s0)
    {
        float R(float a, float b) => a + (float)rng.NextDouble() * (b - a);
        MeshBuilder houses = piece.Lit;
        string[] small = ["house-a", "house-b", "house-c", "house-d", "q-house-1story-gableroof", "q-house-2story-gableroof"];
        foreach (int side in new[] { -1, 1 })
        {
            // The front row sits about 18 units out and the back row about 42, each with 0 to 3
            // units of jitter.
            float[] rows = [18f, 42f];
            foreach (float row in rows)
            {
                for (float s = s0 + R(0f, 6f); s < s0 + PieceLength; s += R(16f, 22f))
                {
                    string model = small[rng.Next(small.Length)];
                    // Only the "q-" models go through Styles.Painted, and those are scaled to
                    // 4.2–4.8 against 7.5–9 for the other models.
                    if (model.StartsWith("q-")) model = Styles.Painted(model, rng);
                    float size = model.StartsWith("q-") ? R(4.2f, 4.8f) : R(7.5f, 9f);
                    // Back-row houses (row > 30) get half a turn added to the road-facing yaw.
                    Place(houses, model, s, side * (row + R(0f, 3f)), size, TowardsRoad(s, side) + (row > 30 ? MathF.PI : 0f), 0f);
                    // Half the houses get a garden tree a few units further along and 4 to 7 units
                    // nearer the road; rng.Next(1, 6) picks variants 1 to 5.
                    if (rng.NextDouble() < 0.5)
                        Place(houses, "q-commontree-" + rng.Next(1, 6), s + R(5f, 9f), side * (row - R(4f, 7f)), R(3f, 4.2f), R(0f, 6.3f), 0f);
                }
            }
            // low hedges lining the row in front of the houses
            for (float s = s0; s < s0 + PieceLength; s += 6f)
            {
                // Hedge segments are 5.4 long every 6 units, leaving 0.6 gaps, and blocked spots
                // are skipped.
                if (_route.RiverAt(s) != null || !_route.Free(s, side * 10, 9f)) continue;
                Vector3 a = _route.World(s, side * 10, 0f);
                Vector3 b = _route.World(s + 5.4f, side * 10, 0f);
                Props.Beam(houses, a + new Vector3(0f, 0.45f, 0f), b + new Vector3(0f, 0.45f, 0f), 0.9f, Color.Lerp(_theme.Trees[0], _theme.Grass, 0.3f));
            }
            // taller apartment blocks further off
            for (float s = s0 + R(0f, 20f); s < s0 + PieceLength; s += R(35f, 55f))
            {
                // Each block is built as a body mesh and a separate windows mesh, with Night
                // passed to the building generator; Stand gets both.
                MeshBuilder body = new(), windows = new();
                float bw = R(18f, 30f), bd = R(12f, 16f), bh = R(14f, 32f);
                Props.Building(body, windows, bw, bd, bh, rng, Night);
                float u = side * R(75f, 130f);
                // The shadow is shifted back toward the road by half the block depth.
                if (Stand(piece, body, windows, s, u, TowardsRoad(s, side), bd * 0.5f, 0.3f)) Shadow(s, u - side * bd / 2f, MathF.Max(bw, bd) * 0.55f, bh);
            }
            // a few streetlamps along the suburban street
            for (float s = s0 + (side > 0 ? 10 : 30); s < s0 + PieceLength; s += 40f)
                Place(houses, "q-streetlight-single", s, side * 5, 6.5f, TowardsRoad(s, side), 0f);
        }

        // The trees are scattered 140 to 420 units out, which keeps them beyond the apartment
        // band.
        Trees(houses, rng, s0, 20, 140f, 420f);
        // Only 40% of suburban pieces get traffic.
        if (rng.NextDouble() < 0.4)
            Traffic(piece, rng, s0);
    }

    /// <summary>
    /// Lays vine rows across the fields on both sides, sometimes adds a line of poplars and a
    /// house, then scatters trees.
    /// </summary>
    private void Vineyards(LandPiece piece, Random rng, float s0)
    {
        float R(float a, float b) => a + (float)rng.NextDouble() * (b - a);
        MeshBuilder rows = piece.Lit;
        Color leaf = Color.Lerp(new Color(80, 125, 45), _theme.Grass, 0.25f);

        foreach (int side in new[] { -1, 1 })
        {
            // Rows are 3.2 apart, or 5 at Low detail and below.
            float step = _detail <= GraphicsLevel.Low ? 5f : 3.2f;
            // The start snaps to a multiple of step, so rows sit on one global grid and stay
            // evenly spaced from one piece to the next.
            for (float s = MathF.Ceiling(s0 / step) * step; s < s0 + PieceLength; s += step)
            {
                if (_route.RiverAt(s) != null) continue;
                // u takes 12, 28, 44 and 60, so there are four 16-wide bays per side; the Free
                // check samples the middle of each bay (u + 8).
                for (float u = 12f; u < 76f; u += 16f)
                {
                    float v = u + 8f;
                    if (!_route.Free(s, side * v, 6f)) continue;
                    MeshBuilder row = new();
                    Landmarks.VineRow(row, 15.4f, leaf, rng);
                    // The row is 15.4 long and is stretched between the bay's inner and outer
                    // edges, sunk 0.05 into the ground.
                    Props.Append(rows, row.Vertices, Span(_route.World(s, side * u, -0.05f), _route.World(s, side * (u + 16f), -0.05f)));
                }
            }
        }
        // poplar rows standing between the fields towards the road
        foreach (int side in new[] { -1, 1 })
        {
            // Each side has a 50% chance of a line of poplars.
            if (rng.NextDouble() >= 0.5) continue;
            float u = side * R(80f, 95f);
            for (float s = s0 + R(0f, 8f); s < s0 + PieceLength; s += 9f)
            {
                if (!_route.Free(s, u, 9f)) continue;
                Vector3 p = _route.World(s, u, -0.2f);
                // Each poplar is a six-sided cone 9 high, using the first theme tree colour
                // darkened 20%.
                rows.Cone(p, 1.1f, 9f, 6, Color.Lerp(_theme.Trees[0], Color.Black, 0.2f), (float)rng.NextDouble());
                Shadow(s, u, 1.1f, 9f);
            }
        }
        // a chateau and farm buildings off to the side
        if (rng.NextDouble() < 0.35)
            Place(rows, $"house-{(char)('a' + rng.Next(4))}", s0 + R(20f, 80f), (rng.Next(2) == 0 ? -1 : 1) * R(100f, 140f), 9f, R(0f, 6.3f), 0f);
        // Scattered trees start at 150 units, beyond the vineyard bays and poplars.
        Trees(rows, rng, s0, 15, 150f, 420f);
    }

    /// <summary>
    /// Plants staggered rows of fruit trees on both sides, with a fruit colour set by the theme
    /// season, sometimes adds a barn, then scatters trees.
    /// </summary>
    private void Orchards(LandPiece piece, Random rng, float s0)
    {
        float R(float a, float b) => a + (float)rng.NextDouble() * (b - a);
        MeshBuilder builder = piece.Lit;
        // Seasons "dry" and "lavender" give orange fruit, "autumn" a darker red, and any other
        // season a bright red.
        Color fruit = _theme.Season is "dry" or "lavender" ? new Color(240, 150, 30) : _theme.Season == "autumn" ? new Color(200, 40, 35) : new Color(215, 45, 40);
        Color leaf = Color.Lerp(_theme.Trees[0], _theme.Grass, 0.2f);
        float step = _detail <= GraphicsLevel.Low ? 12f : 8f;
        foreach (int side in new[] { -1, 1 })
        {
            // Tree rows sit at u = 13, 20, …, 48, six rows 7 apart.
            for (float u = 13f; u < 55f; u += 7f)
            {
                for (float s = MathF.Ceiling(s0 / step) * step; s < s0 + PieceLength; s += step)
                {
                    // Odd grid steps are pushed 3.5 further out, so trees stagger: with step 8, s
                    // = 16 (step 2) stays on u, while s = 24 (step 3) moves to u + 3.5.
                    float v = side * (u + (((int)(s / step) & 1) == 0 ? 0f : 3.5f));
                    if (_route.RiverAt(s) != null || !_route.Free(s, v, 5f)) continue;
                    Landmarks.FruitTree(builder, _route.World(s, v, -0.1f), R(0.9f, 1.15f), leaf, fruit, rng);
                    Shadow(s, v, 1.5f, 3.5f);
                }
            }
        }
        // an open barn up where the orchard meets the bush
        if (rng.NextDouble() < 0.3)
            Put(builder, Props.Barn, s0 + R(20f, 80f), (rng.Next(2) == 0 ? -1 : 1) * R(70f, 90f), R(0f, 6.3f), 1f, 0.1f);
        // Scattered trees start at 90 units, just past the orchard and the barn band.
        Trees(builder, rng, s0, 20, 90f, 420f);
    }

    /// <summary>
    /// Flower-field pieces add only landmarks here, an occasional windmill and farmhouse with a
    /// barn, plus scattered trees.
    /// </summary>
    private void FlowerFields(LandPiece piece, Random rng, float s0)
    {
        float R(float a, float b) => a + (float)rng.NextDouble() * (b - a);
        MeshBuilder builder = piece.Lit;
        // windmills dotted along the verges now and then
        if ((int)(s0 / PieceLength) % 6 == 2)
            Windmill(piece, s0 + R(30f, 70f), (rng.Next(2) == 0 ? -1 : 1) * R(40f, 80f));
        // a farmhouse now and then up against the bushes
        if (rng.NextDouble() < 0.3)
        {
            int side = rng.Next(2) == 0 ? -1 : 1;
            float s = s0 + R(20f, 70f);
            Place(builder, $"house-{(char)('a' + rng.Next(4))}", s, side * R(70f, 90f), 9f, TowardsRoad(s, side), 0f);
            // The barn stands 18 units further along and 95 out, turned a quarter turn from the
            // house, on the house's side.
            Put(builder, Props.Barn, s + 18f, side * 95f, TowardsRoad(s, side) + MathF.PI / 2f, 1f, 0.1f);
        }
        Trees(builder, rng, s0, 15, 120f, 420f);
    }

    // ---- bulb fields - ground colour in across-road bands ---------------------------

    // Alternating across-road bands of blossom and green, in patches of fields.
    private Color? Tulips(float s, float u)
    {
        // Returns the ground colour for a bulb field at (s, u), or null outside 11–300 units from
        // the road and on fields the noise leaves unplanted.
        float d = MathF.Abs(u);
        if (d < 11f || d > 300f) return null;
        // Fields are 70 across by 90 along, and the +2000 keeps the across index positive here.
        // For example, u = -50 and s = 95 give cell (27, 1).
        float cell = Noise.Cell((int)MathF.Floor((u + 2000f) / 70f), (int)MathF.Floor(s / 90f), _route.Seed + 71);
        // About 15% of fields get no bulb colour.
        if (cell < 0.15f) return null;
        // Bands are 5 units along the road: s = 12 gives band 2 (crop), and s = 17 gives band 3
        // (green).
        int band = (int)MathF.Floor(s / 5f);
        // not every band and not every tile - fields, not a tiling pattern
        if ((band & 1) == 1) return Color.Lerp(_theme.Grass, new Color(70, 110, 50), 0.4f);
        Color[] crops = [
            new Color(225, 40, 50),   // tulips
            new Color(250, 210, 40),  // daffodils
            new Color(240, 120, 170), // hyacinth
            new Color(250, 245, 240), // allium
            new Color(150, 70, 170),  // tulips, purple
            new Color(245, 130, 40),  // tulips, orange
        ];
        // One crop per field comes from its noise value: cell = 0.5 gives 48 % 6 = 0, the red
        // tulips.
        return crops[(int)(cell * 97) % crops.Length];
    }

    // ---- energy park - solar panels with the odd single turbine ----------------------

    private void EnergyPark(LandPiece piece, Random rng, float s0)
    {
        // solar rows on either side of the road
        MeshBuilder rows = piece.Lit;
        // Panel rows are 6 apart across the road, or 9 at Low detail and below.
        float pitch = _detail <= GraphicsLevel.Low ? 9f : 6f;
        foreach (int side in new[] { -1, 1 })
        {
            // Each side skips its solar rows 25% of the time.
            if (rng.NextDouble() < 0.25) continue;
            for (float u = 14f; u < 80f; u += pitch)
            {
                for (float s = s0 + 2f; s < s0 + PieceLength - 10f; s += 32f)
                {
                    // Each 28-long panel is centred 15 past the loop position, so it runs from s +
                    // 1 to s + 29, inside the 32 stride.
                    float ss = s + 15f;
                    if (_route.RiverAt(ss) != null || !_route.Free(ss, side * u, 8f)) continue;
                    MeshBuilder panel = new();
                    Landmarks.SolarRow(panel, 28f);
                    Vector3 a = _route.World(ss - 14f, side * u, -0.05f);
                    Vector3 b = _route.World(ss + 14f, side * u, -0.05f);
                    // Left-side rows are spanned in reverse, so the panel orientation mirrors
                    // across the road.
                    Props.Append(rows, panel.Vertices, side > 0 ? Span(a, b) : Span(b, a));
                }
            }
        }
        // plus a couple of turbines now and then, a little off the road
        if (rng.NextDouble() < 0.7)
            Turbines(piece, rng, s0);
        Trees(rows, rng, s0, 10, 120f, 420f);
    }

    // ---- windmill - a mill facing the road with turning sails ------------------------

    private void Windmill(LandPiece piece, float s, float u)
    {
        // Stands a windmill at (s, u), turned toward the road, and registers its sails as a
        // spinner.
        MeshBuilder mill = new();
        mill.Vertices.AddRange(Landmarks.Windmill);
        int side = MathF.Sign(u);
        // u = 0 gives a zero sign, so it falls back to the right-hand side.
        float yaw = TowardsRoad(s, side == 0 ? 1 : side);
        if (!Stand(piece, mill, null, s, u, yaw, 5f, 0.2f)) return;
        Vector3 p = _route.World(s, u, 0f);
        // The hub height comes from the lowest ground sampled at u and ±3.5 around it, minus 0.2,
        // matching the sunk base.
        float ground = MathF.Min(_route.Ground(s, u), MathF.Min(_route.Ground(s, u - 3.5f), _route.Ground(s, u + 3.5f))) - 0.2f;
        // The hub offset (0, 13.5, 1.9) is rotated by the mill's yaw, so the sails sit in front of
        // the tower's face.
        Vector3 hub = new Vector3(p.X, ground, p.Z) + Vector3.Transform(new Vector3(0f, 13.5f, 1.9f), Matrix.CreateRotationY(yaw));
        piece.Turbines.Add(new Turbine(hub, yaw, 1f, s, SpinnerKind.Sails));
        Shadow(s, u, 5f, 18f);
    }

    // ---- village sights - a church mid-village and a mill on the way out -------------

    private void VillageSights(LandPiece piece, Random rng, float s0, ZoneSpan zone)
    {
        float mid = (zone.Start + zone.End) / 2f;
        // The mid > 60 test leaves out a church whose midpoint falls within the first 60 units.
        if (mid >= s0 && mid < s0 + PieceLength && mid > 60f)
        {
            // The side and the mill decisions come from noise keyed on the zone start rather than
            // rng, so they stay the same whichever piece evaluates them.
            int side = Noise.Cell((int)zone.Start, 7, _route.Seed) < 0.5f ? -1 : 1;
            MeshBuilder church = new();
            church.Vertices.AddRange(Landmarks.Church);
            if (Stand(piece, church, null, mid, side * 24, TowardsRoad(mid, side), 6f, 0.3f)) Shadow(mid, side * 34, 9f, 20f);
        }
        float millAt = zone.End - 60f;
        // The mill appears in about 60% of villages, 45 units out on a side from its own noise
        // key.
        if (millAt >= s0 && millAt < s0 + PieceLength && Noise.Cell((int)zone.Start, 8, _route.Seed) < 0.6f)
            Windmill(piece, millAt, (Noise.Cell((int)zone.Start, 9, _route.Seed) < 0.5f ? -1 : 1) * 45);
    }

    // ---- pinewoods - more trees, dark and snow-capped higher up ----------------------

    private void Pinewoods(LandPiece piece, Random rng, float s0)
    {
        float R(float a, float b) => a + (float)rng.NextDouble() * (b - a);
        MeshBuilder builder = piece.Lit;
        // denser than the generic scatter
        string prefix = _theme.SnowLine <= 0f ? "snow-" : "";
        // The spacing multiplier stretches the 5–8 gap: ×2.2 at Low and below, ×1.4 at Medium, ×1
        // above.
        float spacing = _detail <= GraphicsLevel.Low ? 2.2f : _detail == GraphicsLevel.Medium ? 1.4f : 1f;
        foreach (int side in new[] { -1, 1 })
        {
            for (float s = s0 + R(0f, 4f); s < s0 + PieceLength; s += R(5f, 8f) * spacing)
                Place(builder, $"q-pinetree-{prefix}{(prefix == "" ? rng.Next(1, 5) : rng.Next(1, 3))}", s, side * R(7.5f, 14f), R(4.5f, 6.5f), R(0f, 6.3f), 0f);
        }
        // woodpile or two
        if (rng.NextDouble() < 0.3)
        {
            int side = rng.Next(2) == 0 ? -1 : 1;
            float s = s0 + R(10f, 90f);
            // Six logs in two layers of three: i % 3 offsets each log slightly along and across,
            // and i / 3 gives the second layer -0.6 in the last argument.
            for (int i = 0; i < 6; i++)
                Place(builder, "q-woodlog", s + (i % 3) * 0.1f, side * (8.5f + (i % 3) * 0.7f), 1.4f, AlongRoad(s) + MathF.PI / 2f, -0.6f * (i / 3));
        }
        Rocks(builder, rng, s0, 5);
        // Pinewoods scatter 140 trees from 16 units out, far more than other zones; the final true
        // is passed only here.
        Trees(builder, rng, s0, 140, 16f, 420f, true);
    }

    // ---- chalets - Alps, and any hilly biome -----------------------------------------

    // larger timber chalets with the cows standing outside
    private void Chalets(LandPiece piece, Random rng, float s0)
    {
        // Places one chalet in 35% of pieces, with three cows wandering around it.
        float R(float a, float b) => a + (float)rng.NextDouble() * (b - a);
        if (rng.NextDouble() > 0.35) return;
        int side = rng.Next(2) == 0 ? -1 : 1;
        float s = s0 + R(10f, 90f);
        float u = side * R(18f, 60f);
        MeshBuilder body = new();
        body.Vertices.AddRange(Landmarks.Chalet);
        if (Stand(piece, body, null, s, u, TowardsRoad(s, side), 6f, 1f)) Shadow(s, u, 7f, 10f);
        for (int i = 0; i < 3; i++)
            Put(piece.Lit, Props.Cow, s + R(-20f, 20f), u + side * R(8f, 20f), R(0f, 6.3f), 1f, 0.1f);
    }

    /// <summary>
    /// In 40% of lakeside pieces, places a short jetty on the lake side, a boat beyond it and a
    /// house on the opposite side.
    /// </summary>
    private void Jetties(LandPiece piece, Random rng, float s0, ZoneSpan zone)
    {
        float R(float a, float b) => a + (float)rng.NextDouble() * (b - a);
        if (rng.NextDouble() > 0.4) return;
        int side = zone.LakeSide;
        float s = s0 + R(15f, 85f);
        float u = side * 16;
        if (_route.RiverAt(s) != null || !_route.Free(s, u, 10f)) return;
        MeshBuilder wood = new();
        Landmarks.Jetty(wood, 26f, 0.9f);
        Vector3 c = _route.World(s, u, 0f);
        // The jetty is turned to face out toward the lake, and it sits at the zone's water level
        // rather than at the ground.
        float yaw = Facing(side * _route.Right(s));
        Props.Append(piece.Lit, wood.Vertices, Matrix.CreateRotationY(yaw) * Matrix.CreateTranslation(c.X, zone.WaterLevel, c.Z));
        Put(piece.Lit, Props.Boat, s + 3f, side * 34f, AlongRoad(s), 0.8f, 0f);

        // the lake is usually ringed by houses, so add one a little further off
        Place(piece.Lit, $"house-{(char)('a' + rng.Next(4))}", s, -side * R(14f, 22f), 7.5f, TowardsRoad(s, -side), 0f);
    }

    /// <summary>
    /// Builds a harbour on the lake side: a long jetty with boats on even pieces, and quayside
    /// cranes, containers and a warehouse inland.
    /// </summary>
    private void Harbour(LandPiece piece, Random rng, float s0, ZoneSpan zone)
    {
        float R(float a, float b) => a + (float)rng.NextDouble() * (b - a);
        int side = zone.LakeSide;
        // a long jetty with boats tied up
        if ((int)(s0 / PieceLength) % 2 == 0)
        {
            // The jetty is 70 long and 1.6 wide, against 26 by 0.9 for the lakeside jetties.
            float s = s0 + R(20f, 80f);
            float u = side * 14;
            if (_route.RiverAt(s) == null && _route.Free(s, u, 10f))
            {
                MeshBuilder wood = new();
                Landmarks.Jetty(wood, 70f, 1.6f);
                Vector3 c = _route.World(s, u, 0f);
                float yaw = Facing(side * _route.Right(s));
                Props.Append(piece.Lit, wood.Vertices, Matrix.CreateRotationY(yaw) * Matrix.CreateTranslation(c.X, zone.WaterLevel, c.Z));
                for (int i = 0; i < 3; i++)
                    Put(piece.Lit, Props.Boat, s + (i % 2 == 0 ? 6 : -6), side * (30 + i * 18), AlongRoad(s), R(0.9f, 1.4f), 0f);
            }
        }

        // the odd hoist or crane on the quayside
        if ((int)(s0 / PieceLength) % 3 == 0)
        {
            // A crane goes on every third piece, 25 to 35 units inland, facing the road.
            float s = s0 + R(10f, 90f);
            float u = -side * R(25f, 35f);
            MeshBuilder m = new();
            m.Vertices.AddRange(Landmarks.Crane);
            if (Stand(piece, m, null, s, u, TowardsRoad(s, -side), 10f, 0f)) Shadow(s, u, 12f, 50f);
        }

        // containers and sheds behind the quay
        for (int row = 0; row < 2; row++)
        {
            // Two container yards of three columns, each a stack of 1 to 3, are tried 45 to 80
            // units inland.
            float s = s0 + R(5f, 95f);
            float u = -side * R(45f, 80f);
            if (!_route.Free(s, u, 12f)) continue;
            for (int i = 0; i < 3; i++)
                for (int k = 0, n = 1 + rng.Next(3); k < n; k++)
                    Container(piece, s, u - side * i * 2.6f, AlongRoad(s) + MathF.PI / 2f, k * 2.6f, Landmarks.ContainerColors[rng.Next(Landmarks.ContainerColors.Length)]);
            Shadow(s, u - side * 3, 6f, 6f);
        }
        // Half the harbour pieces also get a warehouse 95 to 110 units inland.
        if (rng.NextDouble() < 0.5)
        {
            float s = s0 + R(10f, 70f);
            float wid = R(30f, 45f);
            float wlen = R(20f, 30f);
            MeshBuilder m = new();
            Landmarks.Warehouse(m, wid, wlen, rng);
            if (Stand(piece, m, null, s, -side * R(95f, 110f), TowardsRoad(s, -side), wlen * 0.4f, 0.5f)) Shadow(s, -side * 115, wid * 0.5f, 11f);
        }
    }
}

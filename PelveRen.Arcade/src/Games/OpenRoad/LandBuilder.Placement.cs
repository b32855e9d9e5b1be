/*
 * Builds one road piece's scenery. Decorate picks a routine from the zone kind and scene, and
 * those routines call Place for named scenery models and Put for prebuilt prop vertex lists. Both
 * skip spots over a river, too close to the route or near another road; otherwise they move the
 * model to road coordinates (s along, u across) and add a ground shadow through Shadow. At night
 * lit geometry is tinted and some parts go into a glow mesh, the lowest graphics level thins busy
 * models by a position hash, and tours can swap stock models for styled copies.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using PelveRen.Arcade.Engine;
using PelveRen.Arcade.Games.SkyRings;

namespace PelveRen.Arcade.Games.OpenRoad;

/// Builds chunks of scenery as the player drives: meshes along each side of
/// the road.
public sealed partial class LandBuilder
{
    /// A pylon pair either side of the channel, with cables down to the deck
    /// and piers under the approaches.
    private void CableStayed(LandPiece piece, River river, float from, float to, float depth, float floor) {
        // All steel and cable geometry goes into the lit mesh; only the tower warning light goes
        // into Glow.
        var b = piece.Lit;
        var steel = new Color(232, 234, 238);
        var cable = new Color(215, 218, 225);
        float span = river.Reach;
        // Two tower positions, each 55% of the half-width from the channel centre; with S = 1000
        // and HalfWidth = 100 they stand at 945 and 1055.
        float[] ss = [river.S - river.HalfWidth * 0.55f, river.S + river.HalfWidth * 0.55f];
        // Height grows with the channel (HalfWidth 100 gives 42 m), clamped so narrow rivers still
        // get 45 m and wide ones stop at 95 m.
        float height = Math.Clamp(river.HalfWidth * 0.42f, 45f, 95f);
        // Tower top: the route centreline at t, raised by height above the road surface there.
        Vector3 Top(float t) { var p = _route.World(t, 0, 0); p.Y = _route.HeightAt(t) + height; return p; }

        foreach (float s in ss) {
            // A tower is built only by the piece whose [from, to) range holds it, so neighbouring
            // pieces do not emit it twice.
            if (s < from || s >= to) continue;
            var side = _route.Right(s);
            // center sits at floor level under the centreline; the leg feet are offset sideways
            // from it.
            var center = _route.World(s, 0, 0) with { Y = floor };
            float deckY = _route.HeightAt(s) - depth;
            var apex = Top(s);
            // Two legs, 8.5 m either side: each rises to a knee at deck level pulled 1.2 m inward,
            // then leans to 1.2 m beside the apex, giving an A shape.
            foreach (float r in new float[] { -1, 1 }) {
                var foot = center + side * r * 8.5f;
                var knee = new Vector3(foot.X, deckY, foot.Z) - side * r * 1.2f;
                Props.Beam(b, foot, knee, 2.6f, steel);
                Props.Beam(b, knee, apex + side * r * 1.2f, 2.2f, steel);
            }
            // Cross beam 1.5 m under the deck, reaching 7.5 m to each side.
            Props.Beam(b, center + new Vector3(0, deckY - floor - 1.5f, 0) - side * 7.5f,
                center + new Vector3(0, deckY - floor - 1.5f, 0) + side * 7.5f, 2f, steel);
            // Cap beam across the top, 4 m above the apex.
            Props.Beam(b, apex - side * 1.4f + new Vector3(0, 4, 0), apex + side * 1.4f + new Vector3(0, 4, 0), 2.4f, steel);
            if (Night)
                piece.Glow.Box(apex + new Vector3(-0.6f, 6.5f, -0.6f), apex + new Vector3(0.6f, 7.7f, 0.6f),
                    new Color(255, 60, 50));
            // Tower shadow with a 9 m radius on the centreline.
            Shadow(s, 0f, 9f, height);
        }
        // Cables start 14 m from each tower and repeat every 12 m up to the tower's offset from
        // the channel plus 1 m; r runs them both ways. With HalfWidth 100, d takes 14, 26, 38 and
        // 50.
        foreach (float s in ss) for (float d = 14; d < river.HalfWidth * 0.55f + 1f; d += 12)
        foreach (float r in new float[] { -1, 1 }) {
            float u = s + r * d;
            // The anchor u must lie in this piece and inside the bridge reach; the tower itself
            // may belong to another piece.
            if (u < from || u >= to || MathF.Abs(u - river.S) > span) continue;
            // Top takes the tower's s, not u, so each cable starts at its own tower.
            var top = Top(s);
            foreach (float side in new float[] { -1, 1 }) {
                var deck = _route.World(u, side * 4.3f, 0); deck.Y = _route.HeightAt(u) + 0.3f;
                // The tower end drops by d / HalfWidth × 14 m (d = 50, HalfWidth = 100 gives 7 m)
                // and sits 1 m sideways; the deck end is 4.3 m off centre, 0.3 m above the road.
                Props.Beam(b, top + _route.Right(s) * side * 1f - new Vector3(0, d / river.HalfWidth * 14, 0), deck, 0.14f, cable);
            }
        }

        // Piers roughly every 45 m hold the deck, clear of the towers and
        // of the channel.
        int bays = Math.Max(2, (int)MathF.Round(2f * span / 45f));
        // With span 200, 2·200/45 rounds to 9 bays, so interior piers fall about 44.4 m apart; the
        // floor of 2 still leaves one pier.
        for (int bay = 1; bay < bays; bay++) {
            // bay 0 and bay == bays would sit at the reach ends, so only interior positions are
            // tried.
            float u = river.S - span + bay * 2 * span / bays;
            // Piers are skipped within 30 m of either tower and within half the half-width of the
            // channel centre.
            if (u < from || u >= to || ss.Any(t => MathF.Abs(t - u) < 30) || MathF.Abs(u - river.S) < river.HalfWidth * 0.5f)
                continue;
            var center = _route.World(u, 0, 0);
            float deckY = _route.HeightAt(u) - depth;
            // Pier from the floor up to deck level, 3 m thick.
            Props.Beam(b, new Vector3(center.X, floor, center.Z), new Vector3(center.X, deckY, center.Z), 3f, new Color(178, 175, 168));
            Shadow(u, 0f, 3f, deckY - floor);
        }
    }

    /// On the lowest graphics level busy models are thinned out; the choice
    /// hangs on the position only, so every drive agrees.
    private static bool Thinned(string name, float s, float u) {
        // Stride 3 keeps about one in three vehicles, streetlights and "fan-" models, and stride 2
        // about half the trees. The checks run in order, so a name with both "car" and "tree" gets
        // 3. All other names are never thinned.
        int stride = name.Contains("fan-") || name.Contains("streetlight") || name.Contains("car")
            || name.Contains("taxi") || name.Contains("ambulance") ? 3
            : name.Contains("tree") || name.Contains("willow") ? 2 : 1;
        if (stride == 1) return false;
        // Cells of 1/1.7 m along and 1/2.3 m across are mixed by two multipliers and an XOR, so
        // the result depends only on the spot.
        int h = (int)MathF.Floor(s * 1.7f) * 73856093 ^ (int)MathF.Floor(u * 2.3f) * 19349663;
        // The uint cast keeps a negative hash from giving a negative remainder; only a remainder
        // of zero keeps the model.
        return (uint)h % (uint)stride != 0;
    }

    // Scenery: scaled, yawed and set down on the lowest ground under it.
    private void Place(MeshBuilder m, string name, float s, float u, float size, float yaw, float sink = 0f) {
        // Thinning tests the stock name before any tour swap.
        if (_detail == GraphicsLevel.Lowest && Thinned(name, s, u)) return;
        // Models within 1 m of the centreline skip this and the next two checks; others are
        // dropped wherever a river crosses at s.
        if (_route.RiverAt(s) != null && MathF.Abs(u) > 1f) return;
        // Clearance grows with size: a size-9 model needs 10.5 m.
        if (MathF.Abs(u) > 1f && !_route.Free(s, u, 6f + size * 0.5f)) return;
        // Where the route shares ground with other roads, Clear tests a ring of radius size/2
        // against them.
        if (MathF.Abs(u) > 1f && _route.Shares(s) && !Clear(s, u, size * 0.5f)) return;
        // On a tour a stock model may be swapped for a styled one, scattered
        // in copies whose count follows the graphics level.
        if (Tour && !name.StartsWith("q-")) {
            // Seeded from position and route seed, so the same spot gets the same style and
            // scatter on every build.
            var r = new Random((int)(s * 31 + u * 17) ^ _route.Seed);
            var (m2, mulScale, copies, spread) = Styles.TourModel(name, r, _theme);
            if (m2 != name) {
                // Copies per level: Lowest 1, Low half, Medium about three quarters rounded up (4
                // copies → (12 + 3) / 4 = 3), higher all. A single-copy style stays single.
                int n = copies == 1 ? 1 : _detail switch { GraphicsLevel.Lowest => 1, GraphicsLevel.Low => Math.Max(1, copies / 2), GraphicsLevel.Medium => Math.Max(1, (copies * 3 + 3) / 4), _ => copies };
                bool treeish = m2.Contains("tree") || m2.Contains("willow");
                for (int i = 0; i < n; i++) {
                    // Scattered copies land within ±spread × size of the spot; a single copy sits
                    // on it.
                    float ox = copies == 1 ? 0 : ((float)r.NextDouble() * 2 - 1) * spread * size;
                    float oz = copies == 1 ? 0 : ((float)r.NextDouble() * 2 - 1) * spread * size;
                    // Scattered copies vary from 0.85 to 1.15 of the styled scale.
                    float sc = size * mulScale * (copies == 1 ? 1f : 0.85f + 0.3f * (float)r.NextDouble());
                    // Trees beyond FarTree become SimpleTree at the model's scaled height. That
                    // path bypasses the recursive checks, so it repeats the river and a 9 m free
                    // test here.
                    if (treeish && MathF.Abs(u + oz) > FarTree) {
                        var mod = Scenery.Get(m2);
                        if (_route.RiverAt(s + ox) == null && _route.Free(s + ox, u + oz, 9f))
                            SimpleTree(m, r, s + ox, u + oz, (mod.Max.Y - mod.Min.Y) * sc, m2.Contains("pine"));
                        continue;
                    }
                    // Recursive Place repeats thinning and the river, free and clearance checks at
                    // the offset spot.
                    Place(m, m2, s + ox, u + oz, sc, copies == 1 ? yaw : (float)r.NextDouble() * 6.3f, sink);
                }
                // The stock model is not also placed once a swap has happened.
                return;
            }
        }
        var model = Scenery.Get(name);
        // Far "q-" trees and willows, except stumps, also collapse into SimpleTree, seeded from
        // position.
        if (MathF.Abs(u) > FarTree && name.StartsWith("q-") && (name.Contains("tree-") || name.Contains("willow")) && !name.Contains("stump"))
        { SimpleTree(m, new Random((int)(s * 13 + u * 7) ^ _route.Seed), s, u, (model.Max.Y - model.Min.Y) * size, name.Contains("pine")); return; }
        // Houses sink by 5% of their scale.
        if (name.StartsWith("q-house")) sink += size * 0.05f;
        var p = _route.World(s, u, 0);
        // Ground is the lowest of the centre and two points 0.4 × size across, so the model does
        // not float on a cross slope.
        float ground = MathF.Min(p.Y, MathF.Min(_route.Ground(s, u - size * 0.4f), _route.Ground(s, u + size * 0.4f)));
        // Scale, then yaw, then move; subtracting model.Min.Y × size sets the model's base on the
        // ground.
        var world = Matrix.CreateScale(size) * Matrix.CreateRotationY(yaw)
            * Matrix.CreateTranslation(p.X, ground - model.Min.Y * size - sink, p.Z);
        // At night vertices blend 45% toward a dark blue; Leaves may also recolour foliage.
        model.AddTo(m, world, Night ? new Color(20, 25, 50) : null,
            Night ? 0.45f : 0f, Leaves(name, s, u));
        // Finish and flag models cast no shadow.
        if (name is not ("finish" or "flag")) {
            Shadow(s, u, MathF.Max(model.Max.X - model.Min.X, model.Max.Z - model.Min.Z) * size * 0.5f,
                (model.Max.Y - model.Min.Y) * size);
        }
    }

    private void Shadow(float s, float u, float radius, float height) {
        // Nothing is drawn without a shadow list, or for a radius under 0.1.
        if (shadows is not { } out_ || radius < 0.1f) return;
        // Stretch away from the sun; longer as it gets low.
        var sun = _theme.SunDirection;
        var flat = new Vector2(sun.X, sun.Z);
        // Horizontal over vertical sun strength, with the vertical part floored at 0.3; sun (0.8,
        // 0.6, 0) gives 0.8 / 0.6 ≈ 1.33.
        float stretch = flat.Length() / MathF.Max(0.3f, sun.Y);
        // Points away from the sun horizontally; an overhead sun falls back to UnitX.
        var dir = flat.LengthSquared() > 1e-6f ? -Vector2.Normalize(flat) : Vector2.UnitX;
        var f = _route.Forward(s); var r = _route.Right(s);
        // Projects the shadow direction onto the road's forward and right axes to turn it into
        // road coordinates.
        float dot = dir.X * f.X + dir.Y * f.Z, dotr = dir.X * r.X + dir.Y * r.Z;
        // Height 20 with stretch 1.33 gives 10.7, but radius 3 caps it at 6.
        float len = MathF.Min(height * stretch * 0.4f, radius * 2.0f);
        // The footprint centre moves half the length away from the sun.
        float cs = s + dot * len * 0.5f, cu = u + dotr * len * 0.5f;
        VertexPositionColorTexture V(float a, float b, float tu, float tv) {
            // V turns a local point (a along the shadow, b across) into road s and u, set 0.08
            // above the ground.
            var q = cs + dot * a - dotr * b;
            var w = cu + dotr * a + dot * b;
            return new VertexPositionColorTexture(_route.World(q, w, 0.08f), Color.White,
                new Vector2(tu, tv));
        }
        // Larger footprints are cut into a grid of up to 6×6 quads so they
        // follow the ground.
        float along = radius * 1.15f + len * 0.5f, across = radius * 1.15f;
        // Cells are about 1.5 m: along 9 gives ceil(6) = 6; a tiny footprint gets one quad.
        int n = Math.Clamp((int)MathF.Ceiling(MathF.Max(along, across) / 1.5f), 1, 6);
        for (int ai = 0; ai < n; ai++) for (int bi = 0; bi < n; bi++) {
            float a0 = -along + 2 * along * ai / n, a1 = -along + 2 * along * (ai + 1) / n;
            float b0 = -across + 2 * across * bi / n, b1 = -across + 2 * across * (bi + 1) / n;
            float t0 = (float)ai / n, t1 = (float)(ai + 1) / n, v0 = (float)bi / n, v1 = (float)(bi + 1) / n;
            var a = V(a0, b0, t0, v0); var bq = V(a1, b0, t1, v0);
            var c = V(a1, b1, t1, v1); var d = V(a0, b1, t0, v1);
            // Two triangles per cell, texture coordinates spanning 0 to 1 over the whole grid.
            out_.AddRange([a, bq, c, a, c, d]);
        }
    }

    private static (float Radius, float Height) Size(IReadOnlyList<VertexPositionColorNormal> prop) {
        // Sizes is static and shared by every builder, so lookup and insert happen under its lock.
        lock (Sizes) {
            // The cache is keyed by the vertex list itself, so each prop is measured once.
            if (Sizes.TryGetValue(prop, out var size)) return size;
            var min = new Vector3(float.MaxValue); var max = new Vector3(float.MinValue);
            foreach (var v in prop) { min = Vector3.Min(min, v.Position); max = Vector3.Max(max, v.Position); }
            // Radius is half the larger horizontal extent; height is the vertical extent.
            return Sizes[prop] = (MathF.Max(max.X - min.X, max.Z - min.Z) * 0.5f, max.Y - min.Y);
        }
    }

    private Func<Color, Color>? Leaves(string name, float s, float u) {
        // Only common trees in spring or lavender seasons are recoloured.
        if (!name.StartsWith("q-commontree") || _theme.Season is not ("spring" or "lavender")) return null;
        // Bloom varies per third-of-a-metre cell and is fixed by the route seed.
        float bloom = Noise.Cell((int)(s * 3), (int)(u * 3), _route.Seed + 41);
        Color to; float amount;
        // Lavender tints every common tree; spring turns trees white below 0.2 bloom and pink
        // below 0.4, and leaves the rest alone.
        if (_theme.Season == "lavender") { to = new Color(160, 170, 135); amount = 0.5f; }
        else if (bloom < 0.2f) { to = new Color(255, 250, 245); amount = 0.75f; }
        else if (bloom < 0.4f) { to = new Color(250, 175, 205); amount = 0.7f; }
        else return null;
        // Only greenish vertices change: G above R by more than 10 and above B. Trunks keep their
        // colour.
        return c => c.G > c.R + 10 && c.G > c.B ? Color.Lerp(c, to, amount) : c;
    }

    private void Lamp(LandPiece piece, float s, int side) {
        // Body and light parts are built separately and appended with the same transform to the
        // lit and glow meshes.
        var b = new MeshBuilder(); var g = new MeshBuilder();
        Props.StreetLamp(b, g, Night);
        // Stands 4.5 m out on the given side, turned toward the road, less a quarter turn.
        var m = At(s, side * 4.5f, Facing(-side * _route.Right(s)) - MathF.PI / 2);
        Props.Append(piece.Lit, b.Vertices, m);
        Props.Append(piece.Glow, g.Vertices, m);
    }

    private void Put(MeshBuilder m, IReadOnlyList<VertexPositionColorNormal> prop, float s, float u, float yaw,
        float scale = 1f, float sink = 0.1f) {
        // Props need a fixed 9 m clearance, unlike Place's size-based one.
        if (_route.RiverAt(s) != null || !_route.Free(s, u, 9f)) return;
        if (_route.Shares(s) && !Clear(s, u, Size(prop).Radius * scale)) return;
        var p = _route.World(s, u, 0);
        var world = Matrix.CreateScale(scale) * Matrix.CreateRotationY(yaw) * Matrix.CreateTranslation(p.X, p.Y - sink, p.Z);
        Props.Append(m, prop, world, Night ? new Color(20, 25, 50) : null, Night ? 0.45f : 0f);
        // Boats cast no shadow; the test compares list identity.
        if (!ReferenceEquals(prop, Props.Boat)) {
            var (r, h) = Size(prop);
            Shadow(s, u, r * scale, h * scale);
        }
    }

    /// Whether the spot and eight points around it at `radius` all keep at
    /// least 4.5 m from any other road.
    private bool Clear(float s, float u, float radius) {
        var v = _route.Plane(s, u);
        // Steps 0–7 walk a ring at 45° intervals; step 8 tests the centre.
        for (int i = 0; i <= 8; i++) {
            var p = i == 8 ? v : v + new Vector2(MathF.Cos(i * (MathF.PI / 4)), MathF.Sin(i * (MathF.PI / 4))) * radius;
            if (_route.RoadDistance(p) is < 4.5f) return false;
        }
        return true;
    }

    /// <summary>
    /// Rotates first, then moves to the road point; sink lowers it by passing a negative height.
    /// </summary>
    private Matrix At(float s, float u, float yaw, float sink = 0f)
        => Matrix.CreateRotationY(yaw) * Matrix.CreateTranslation(_route.World(s, u, -sink));

    /// <summary>
    /// Yaw for a direction, zero along +Z.
    /// </summary>
    private static float Facing(Vector3 direction) => MathF.Atan2(direction.X, direction.Z);
    private float AlongRoad(float s) => -_route.HeadingAt(s);
    private float TowardsRoad(float s, int side) => Facing(-side * _route.Right(s));

    private void Decorate(LandPiece piece, System.Random rng, float s0) {
        var b = piece.Lit;
        // Uniform value in [a, n).
        float R(float a, float n) => a + (float)rng.NextDouble() * (n - a);
        int Side() => rng.Next(2) == 0 ? -1 : 1;

        // Whether that side holds the lake or the sea in this zone.
        var zone = _route.ZoneAt(s0 + 50);
        // Only lakeside and coast zones have water, on their LakeSide.
        bool Water(int side) => zone.Kind is Zone.Lakeside or Zone.Coast && side == zone.LakeSide;
        // Neon routes hand everything to Outrun and skip the extras, flag and clouds below.
        if (Neon) { Outrun(piece, rng, s0, zone); return; }
        var scene = Landscapes.For(_route, zone);
        bool paris = Landscapes.Paris(scene);
        // Paris scenes also return early, after their own sights.
        if (paris) { Paris(piece, rng, s0, zone, scene); CitySights(piece, s0, _route.Circuit); return; }

        // A city circuit builds its own streets; a wild one keeps the zone
        // scenery.
        var city = _route.Circuit;
        // A non-wild city circuit builds everything itself and returns; wild circuits fall
        // through.
        if (city != null && !city.Wild) { City(piece, rng, s0, zone, scene, city); return; }

        switch (zone.Kind) {
            // These cases come before plain City, so a city with another scene reaches TourCity. A
            // countryside with no listed scene falls to Farmland.
            case Zone.City or Zone.Countryside when scene == Scene.Downtown:
                Downtown(piece, rng, s0, zone);
                break;
            case Zone.City or Zone.Countryside when scene == Scene.Industrial:
                Industrial(piece, rng, s0, zone);
                break;
            case Zone.City:
                TourCity(piece, rng, s0, zone);
                break;
            case Zone.Countryside when scene == Scene.Vineyards:
                Vineyards(piece, rng, s0);
                break;
            case Zone.Countryside when scene == Scene.Orchards:
                Orchards(piece, rng, s0);
                break;
            case Zone.Countryside when scene == Scene.FlowerFields:
                FlowerFields(piece, rng, s0);
                break;
            case Zone.Countryside when scene == Scene.EnergyPark:
                EnergyPark(piece, rng, s0);
                break;
            case Zone.Countryside when scene == Scene.Suburbs:
                Suburbs(piece, rng, s0);
                break;
            case Zone.Forest:
                if (scene == Scene.Pinewoods) { Pinewoods(piece, rng, s0); break; }
                foreach (int side in new[] { -1, 1 }) {
                    // Every 7–11 m: 25% birches, otherwise tree clusters 8–16 m out.
                    for (float d = s0 + R(0, 5); d < s0 + PieceLength; d += R(7, 11))
                        if (rng.NextDouble() < 0.25) Put(b, Props.Birch, d, side * R(9, 15), R(0, 6), R(0.8f, 1.3f), 0.1f);
                        else Place(b, rng.NextDouble() < 0.5 ? "trees-tall" : "trees", d,
                            side * R(8, 16), R(9, 12), R(0, MathF.PI * 2));
                    // Three "forest" blocks further out, 30–75 m, sunk 0.3.
                    for (int i = 0; i < 3; i++) Place(b, "forest", s0 + R(0, PieceLength), side * R(30, 75), R(2.2f, 2.8f), R(0, MathF.PI * 2), 0.3f);
                }
                Rocks(b, rng, s0, 4);
                Trees(b, rng, s0, 120, 70, 420, false, 0);
                break;
            case Zone.Village:
                foreach (int side in new[] { -1, 1 }) {
                    for (float d = s0 + R(0, 6); d < s0 + PieceLength; d += R(13, 18)) {
                        // The 20 m either side of the start stay clear.
                        if (d is > -20 and < 20) continue;
                        // Mostly houses, with the odd garage to vary it.
                        string deco = rng.NextDouble() < 0.15 ? "garage"
                            : $"house-{(char)('a' + rng.Next(4))}";
                        float hw = R(7.5f, 9f);
                        // Set back 9.5 m plus half the width plus up to 2 m, so the near edge
                        // stays about 9.5 m from the centreline.
                        Place(b, deco, d, side * (9.5f + hw / 2 + R(0, 2)), hw, TowardsRoad(d, side));
                    }
                }
                // A lamp every 30 m, switching sides by the parity of d / 30; from s0 = 0, d = 15
                // goes left and 45 right.
                for (float d = s0 + 15; d < s0 + PieceLength; d += 30) Lamp(piece, d, (int)(d / 30) % 2 == 0 ? -1 : 1);
                if (rng.NextDouble() < 0.5)
                    Place(b, rng.Next(3) switch { 0 => "truck-red", 1 => "truck-green", _ => "truck-yellow" },
                        s0 + R(5, 95), Side() * 5.3f, 1.6f, AlongRoad(s0));
                if (rng.NextDouble() < 0.25) Place(b, "fountain", s0 + R(20, 80), Side() * 30, 8f, 0f);
                Trees(b, rng, s0, 35, 60, 420, false, 0);
                VillageSights(piece, rng, s0, zone);
                break;
            case Zone.Lakeside:
                // Trees go only on the dry side.
                foreach (int side in new[] { -1, 1 }) if (!Water(side))
                    for (int i = 0; i < 6; i++)
                        if (rng.NextDouble() < 0.3) Put(b, Props.Birch, s0 + R(0, PieceLength), side * R(9, 40), R(0, 6), R(0.9f, 1.3f), 0.1f);
                        else Place(b, "tree", s0 + R(0, PieceLength), side * R(9, 40), R(3.5f, 5.5f), R(0, MathF.PI * 2));
                if (rng.NextDouble() < 0.2)
                    Place(b, "tents", s0 + R(10, 90), -zone.LakeSide * R(28, 45), R(2.2f, 2.6f), AlongRoad(s0));
                if (rng.NextDouble() < 0.4)
                    Put(b, Props.Boat, s0 + R(0, PieceLength), zone.LakeSide * R(60, 300), R(0, 6), 1f, 0f);
                Trees(b, rng, s0, 30, 50, 420, false, -zone.LakeSide);
                Jetties(piece, rng, s0, zone);
                break;
            case Zone.Coast:
                Coast(piece, rng, s0, zone);
                if (scene == Scene.Harbour) Harbour(piece, rng, s0, zone);
                break;
            case Zone.Mountains:
                foreach (int side in new[] { -1, 1 })
                    for (int i = 0; i < 3; i++) Place(b, "tree", s0 + R(0, PieceLength), side * R(9, 30), R(3.5f, 6), R(0, MathF.PI * 2));
                Rocks(b, rng, s0, 10);
                Trees(b, rng, s0, 60, 30, 300, true, 0);
                Chalets(piece, rng, s0);
                break;
            default:
                Farmland(piece, rng, s0);
                break;
        }

        // Extras on top of the zone's own scenery.
        TourExtras(piece, rng, s0, zone);
        // Wild worlds crown the skyline.
        if (_route.Circuit is { Wild: true }) Alpe(piece, rng, s0, zone);
        Sights(piece, rng, s0, zone, scene);
        // Next multiple of 1000 m: s0 = 2950 gives 3000, placed if inside this piece; s = 0 gets
        // no flag.
        float flag = MathF.Ceiling(s0 / 1000) * 1000;
        if (flag >= s0 && flag < s0 + PieceLength && flag > 0)
            Place(b, "flag", flag, 4.8f, 2.2f, Facing(-_route.Right(flag)));
        if (rng.NextDouble() < _theme.Clouds) {
            float s = s0 + R(0, PieceLength);
            var at = _route.World(s, Side() * R(40, 600), 0);
            float hh = _route.HeightAt(s) + R(160f, 280);
            float size = R(30, 65);
            // Night clouds are dark blue, full haze makes them white, otherwise light grey.
            var tint = Night ? new Color(60, 65, 95) : _theme.Haze >= 1.0f ? Color.White : new Color(205, 210, 220);
            // One to three puffs: the first at full size, the rest 50–80% and offset.
            for (int i = 0, n = rng.Next(1, 4); i < n; i++) {
                float sz = size * (i == 0 ? 1f : R(0.5f, 0.8f));
                var off = new Vector3(R(-1, 1) * size * 0.9f, R(-0.1f, 0.15f) * size, R(-1, 1) * size * 0.5f);
                var p = at + off;
                var world = Matrix.CreateScale(sz, sz * R(0.35f, 0.5f), sz * 0.7f)
                    * Matrix.CreateRotationY(R(0, 6))
                    * Matrix.CreateTranslation(p.X, hh + p.Y - at.Y, p.Z);
                Scenery.Get("cloud").AddTo(b, world, tint, 0.5f);
            }
        }
    }

    /// Open farmland: trees, now and then a farmstead with cows, hay bales,
    /// wind turbines or a few tents.
    private void Farmland(LandPiece piece, System.Random rng, float s0) {
        var b = piece.Lit;
        float R(float a, float n) => a + (float)rng.NextDouble() * (n - a);
        int Side() => rng.Next(2) == 0 ? -1 : 1;
        foreach (int side in new[] { -1, 1 })
            for (int j = 0; j < 2; j++)
                Place(b, "tree", s0 + R(0, PieceLength), side * R(10, 45), R(3.5f, 5.5f), R(0, MathF.PI * 2));
        if (rng.NextDouble() < 0.4) {
            int side = Side();
            float s = s0 + R(20, 70);
            float u = side * R(30, 55);
            float yaw = TowardsRoad(s, side);
            // A farmstead: a house facing the road, with barn, silo and tall trees offset from it.
            Place(b, $"house-{(char)('a' + rng.Next(4))}", s, u, 9f, yaw);
            Put(b, Props.Barn, s + 18, u + side * 6, yaw + MathF.PI / 2, 1f, 0.1f);
            Put(b, Props.Silo, s + 28, u + side * 12, 0, 1f, 0.1f);
            Place(b, "trees-tall", s - 11, u + side * 4, 9f, R(0, MathF.PI * 2));
            for (int i = 0; i < 4; i++)
                Put(b, Props.Cow, s + R(-15, 30), side * R(14, 26), R(0, MathF.PI * 2));
        }
        if (rng.NextDouble() < 0.35) {
            int side = Side();
            float s = s0 + R(10, 60);
            for (int i = 0; i < 6; i++)
                Put(b, Props.Bale, s + R(0, 40), side * R(18, 70), R(0, 6));
        }
        // 18% of farmland pieces get wind turbines.
        if (rng.NextDouble() < 0.18) Turbines(piece, rng, s0);
        // Now and then a few tents beside the road.
        if (rng.NextDouble() < 0.06) Place(b, "tents", s0 + R(10, 90), Side() * R(30, 50), 2.3f, AlongRoad(s0));
        Trees(b, rng, s0, 25, 45, 420, false, 0);
    }
}

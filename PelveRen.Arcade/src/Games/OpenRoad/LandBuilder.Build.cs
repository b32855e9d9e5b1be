/*
 * Builds the meshes for one stretch of road: a grid of ground triangles on both sides of the road,
 * then the road surface, water, scenery, city props and arches. Build is the entry point. It
 * samples the route into a grid of rows along the road and columns across it, computes smoothed
 * normals, and emits triangles through Ground. It then calls the decorating passes with one seeded
 * Random, so a piece comes out identical every time it is rebuilt. The building, shadows, glowMesh
 * and cobbleMesh fields are pointed at the current piece before the passes that write into them
 * run, so Build must not run on two pieces at once.
 */
using PelveRen.Arcade.Engine;
using PelveRen.Arcade.Games.SkyRings;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Linq;
using System.Collections.Generic;

namespace PelveRen.Arcade.Games.OpenRoad;

/// <summary>Builds the terrain, and what stands on it, for one piece of road at a time.</summary>
public sealed partial class LandBuilder
{
    /// <summary>
    /// Keeps one LandPiece of its own, which Build clears and refills whenever the caller passes no
    /// piece, so that piece is only valid until the next call. A null detail level means the global
    /// setting is read on every build.
    /// </summary>
    public LandBuilder(Route route, SkyTheme theme, float finish, RideStyle style = RideStyle.Nature, GraphicsLevel? detail = null)
    {
        _route = route;
        _theme = theme;
        _finish = finish;
        _style = style;
        _detailLevel = detail;
        _piece = new LandPiece();
    }

    public LandPiece Build(int k, LandPiece into = null)
    {
        var piece = into ?? _piece;
        // The piece is cleared first, so anything a caller had in a reused piece is lost.
        piece.Clear();
        var lit = piece.Lit;
        var from = k * PieceLength;
        const int rows = 20;
        var points = new Vector3[rows + 1, Columns.Length];
        // Intrusions are only sampled when either end of the piece shares ground with another part
        // of the route; otherwise every entry stays zero.
        var meandering = _route.Shares(from) || _route.Shares(from + PieceLength);
        var intrusions = new float[rows + 1, Columns.Length];
        for (var r = 0; r <= rows; r++)
            for (var c = 0; c < Columns.Length; c++)
            {
                points[r, c] = _route.World(from + r * RowStep, Columns[c], 0f);
                intrusions[r, c] = meandering ? _route.Intrusion(from + r * RowStep, Columns[c]) : 0f;
                var sank = intrusions[r, c];
                // A vertex inside another stretch's ground is pushed down to 0.8 of its intrusion,
                // so it sits under that stretch's surface rather than poking through it.
                if (sank > 0f) points[r, c].Y -= sank * 0.8f;
            }
        building = piece;
        // At Low detail or below, shadows is null, so the Shadow calls in the later passes have no
        // mesh to write to.
        shadows = _detail <= GraphicsLevel.Low ? null : piece.Shadows;
        var normals = GroundNormals(points, from, rows);
        var road = Columns.Length / 2;
        for (var r = 0; r < rows; r++)
        {
            var distance = from + (r + 0.5f) * RowStep;
            var zone = _route.ZoneAt(distance);
            for (var c = 0; c < Columns.Length - 1; c++)
            {
                // Columns[road - 1] and Columns[road] are -4.1 and 4.1, so cell road - 1 spans the
                // road itself, which Road draws instead of the ground.
                if (c == road - 1) continue; // the centre gap is the road's
                var u = (Columns[c] + Columns[c + 1]) / 2f;
                var a = (points[r, c], normals[r, c]);
                var b = (points[r, c + 1], normals[r, c + 1]);
                var d = (points[r + 1, c], normals[r + 1, c]);
                var e = (points[r + 1, c + 1], normals[r + 1, c + 1]);
                float least = float.MinValue;
                if (meandering)
                {
                    // A cell is dropped when all four corners sink deeper than the skirt, meaning
                    // it is fully under the other road. It is also dropped when any corner sinks
                    // more than twice its widened width plus the skirt. With u = 100 the skirt is
                    // 1.5 + 3 = 4.5.
                    var widened = Columns[c + 1] - Columns[c] + 2f;
                    var skirt = 1.5f + 0.03f * MathF.Abs(u);
                    var ia = intrusions[r, c];
                    var ib = intrusions[r, c + 1];
                    var ic = intrusions[r + 1, c];
                    var id = intrusions[r + 1, c + 1];
                    if (MathF.Min(MathF.Min(ia, ib), MathF.Min(ic, id)) > skirt) continue;
                    if (MathF.Max(MathF.Max(ia, ib), MathF.Max(ic, id)) > 2f * widened + skirt) continue;
                }
                if (c == road || c == road - 2)
                {
                    var across = _route.RiverAt(distance);
                    if (across != null)
                    {
                        // Cells road and road - 2 are the two strips touching the road edge. Their
                        // outer column (road + 1, or road - 2 itself) is tested against the road
                        // height, and over a river the strip is skipped where the bank falls away
                        // more than 1 below the deck.
                        var side = c == road ? c + 1 : c;
                        if (MathF.Min(points[r, side].Y, points[r + 1, side].Y) < _route.HeightAt(distance) - 1f) continue; // the flanks take over at the banks
                    }
                }
                // When meandering, the threshold is 0.15 times the cell width. For the 4.1 to 5.2
                // strip that is 1.1 × 0.15 = 0.165, in the doubled-area units Ground compares
                // against.
                least = meandering ? (Columns[c + 1] - Columns[c]) * 5f * 0.03f : float.MinValue;
                // The split diagonal alternates in a checkerboard: even cells cut a to e, odd
                // cells cut b to d. This keeps the ground from showing long parallel creases.
                if ((r + c) % 2 == 0)
                {
                    Ground(piece, zone, distance, u, a, b, e, least);
                    Ground(piece, zone, distance, u, a, e, d, least);
                }
                else
                {
                    Ground(piece, zone, distance, u, a, b, d, least);
                    Ground(piece, zone, distance, u, b, e, d, least);
                }
            }
            // Road and Water write into glowMesh and cobbleMesh, so these fields have to point at
            // this piece before those calls.
            glowMesh = piece.Glow;
            cobbleMesh = piece.Cobbles;
            Road(lit, from + r * RowStep, from + (r + 1) * RowStep, zone);
            Water(lit, zone, from + r * RowStep, from + (r + 1) * RowStep);
        }

        // With a lap of 10 pieces, piece 13 gets cycle 3, the same seed as piece 3. Decorate and
        // Roadside then draw the same random numbers in the same order, so adding or removing a
        // draw in either pass changes every prop after it.
        var cycle = _route.LapLength > 0 ? k % (int)(_route.LapLength / PieceLength) : k; // so a returning patch of land reads the same each time round
        var rng = new Random(_route.Seed * 7919 + cycle);
        Decorate(piece, rng, from);
        Rivers(piece, from);
        Roadside(piece, rng, from);
        Banners(piece, k);
        // The finish arch is drawn only in the piece whose half-open range [from, from +
        // PieceLength) contains _finish. The start gantry uses the same test, so each arch lands
        // in exactly one piece.
        if (_finish >= from && _finish < from + PieceLength) { Arch(lit, _finish); ArchBanner(piece, _finish); }
        if (from <= StartArch && from + PieceLength > StartArch) { Arch(lit, StartArch); ArchBanner(piece, StartArch); } // the start gantry
        if (_route.LapLength > 0)
        {
            var circuit = _route.Circuit;
            // On circuits that are not one-way, the start gantry is repeated one lap further on
            // each time round. A copy is left out when it falls within 40 of the finish arch.
            if (circuit == null || !circuit.OneWay)
            {
                var appears = _route.LapLength + StartArch; // the start gantry, one lap on
                while (appears < from + PieceLength)
                {
                    if (appears >= from && MathF.Abs(appears - _finish) > 40f) Arch(lit, appears);
                    appears += _route.LapLength;
                }
            }
        }
        // Runs after every pass has added to Lit, so it works on the finished vertex list.
        Coplanar.Separate(piece.Lit.Vertices);
        return piece;
    }

    /// <summary>
    /// Each normal is the cross product of a vector across the grid and a vector along it, using
    /// central differences. The extra before and after rows, one RowStep outside the piece, come
    /// straight from World, so the end rows of neighbouring pieces get matching normals.
    /// </summary>
    private Microsoft.Xna.Framework.Vector3[,] GroundNormals(Vector3[,] points, float s0, int rows)
    {
        var columns = Columns.Length;
        var before = new Vector3[columns];
        var after = new Vector3[columns];
        for (var k = 0; k < columns; k++)
        {
            before[k] = _route.World(s0 - RowStep, Columns[k], 0);
            after[k] = _route.World(s0 + (rows + 1) * RowStep, Columns[k], 0);
        }
        var result = new Vector3[rows + 1, columns];
        Vector3 Point(int r, int k) => r < 0 ? before[k] : r > rows ? after[k] : points[r, k];
        for (var r = 0; r <= rows; r++)
            for (var k = 0; k < columns; k++)
            {
                // Next to the road gap the difference is one-sided: column road never looks left
                // to road - 1, and column road - 1 never looks right. This stops normals being
                // averaged across the road. The outer edges clamp to the last column.
                var left = k == Columns.Length / 2 ? k : Math.Max(0, k - 1);
                var right = k == Columns.Length / 2 - 1 ? k : Math.Min(columns - 1, k + 1);
                var n = Vector3.Cross(Point(r, right) - Point(r, left), Point(r + 1, k) - Point(r - 1, k));
                // Normals are flipped to point up. A near-zero cross product falls back to
                // straight up instead of dividing by zero.
                result[r, k] = n.LengthSquared() < 1e-8f ? Vector3.UnitY : Vector3.Normalize(n.Y < 0 ? -n : n);
            }
        return result;
    }

    /// <summary>One triangle of ground, left out where it is degenerate or, seen from above, thinner than <paramref name="least"/>.</summary>
    private void Ground(LandPiece piece, ZoneSpan zone, float s, float u, (Vector3 Position, Vector3 Normal) a, (Vector3 Position, Vector3 Normal) b, (Vector3 Position, Vector3 Normal) c, float least = float.MinValue)
    {
        // This is the negated XZ cross product of b - a and c - a, so twice the triangle's area
        // seen from above, signed by winding. With a positive least, slivers and triangles folded
        // back on themselves both fall below it and are dropped.
        if ((b.Position.X - a.Position.X) * -(c.Position.Z - a.Position.Z) + (b.Position.Z - a.Position.Z) * (c.Position.X - a.Position.X) < least) return;
        var face = Vector3.Cross(b.Position - a.Position, c.Position - a.Position);
        if (face.LengthSquared() < 1e-10f) return;
        face.Normalize();
        // The absolute vertical part of the face normal is passed as the steepness, so 1 means
        // flat and near 0 means a cliff.
        var color = GroundColor(zone, s, u, (a.Position + b.Position + c.Position) / 3f, MathF.Abs(face.Y));
        // Texture coordinates are measured from the grain-tile corner just below the triangle's
        // smallest X and Z. The UVs stay small and the grain lines up across neighbouring
        // triangles. With a tile of 4 and a smallest X of 9.3, ox is 8 and that vertex gets 0.325.
        var ox = MathF.Floor(MathF.Min(a.Position.X, MathF.Min(b.Position.X, c.Position.X)) / Surfaces.GrainTile) * Surfaces.GrainTile;
        var oz = MathF.Floor(MathF.Min(a.Position.Z, MathF.Min(b.Position.Z, c.Position.Z)) / Surfaces.GrainTile) * Surfaces.GrainTile;
        VertexPositionColorNormalTexture V((Vector3 Position, Vector3 Normal) v) =>
            new(v.Position, color, v.Normal, new Vector2((v.Position.X - ox) / Surfaces.GrainTile, (v.Position.Z - oz) / Surfaces.GrainTile));
        piece.Ground.Add(V(a));
        piece.Ground.Add(V(b));
        piece.Ground.Add(V(c));
    }

    /// <summary>A flat quad of ground in one colour, as two triangles facing up.</summary>
    private static void GroundQuad(LandPiece piece, Vector3 a, Vector3 b, Vector3 c, Vector3 d, Color color)
    {
        // The normal comes from a, b and c only and is flipped upward, so d is assumed to lie in
        // the same plane. The two triangles keep the caller's corner order.
        var n = Vector3.Cross(b - a, c - a);
        if (n.LengthSquared() < 1e-10f) return;
        n.Normalize();
        if (n.Y < 0f) n = -n;
        var ox = MathF.Floor(MathF.Min(MathF.Min(a.X, b.X), MathF.Min(c.X, d.X)) / Surfaces.GrainTile) * Surfaces.GrainTile;
        var oz = MathF.Floor(MathF.Min(MathF.Min(a.Z, b.Z), MathF.Min(c.Z, d.Z)) / Surfaces.GrainTile) * Surfaces.GrainTile;
        VertexPositionColorNormalTexture V(Vector3 p) => new(p, color, n, new Vector2((p.X - ox) / Surfaces.GrainTile, (p.Z - oz) / Surfaces.GrainTile));
        var va = V(a);
        var vb = V(b);
        var vc = V(c);
        var vd = V(d);
        piece.Ground.AddRange([va, vb, vc, va, vc, vd]);
    }

    /// <summary>
    /// Gives 36 ascending offsets, from -420 to -4.1 and then 4.1 to 420. They are finely spaced
    /// near the road and coarser far away, and the middle pair ±4.1 bounds the road gap Build
    /// skips.
    /// </summary>
    private static float[] BuildColumns()
    {
        float[] halves = [4.1f, 5.2f, 7f, 9.5f, 13f, 18f, 25f, 34f, 46f, 62f, 82f, 108f, 140f, 180f, 230f, 290f, 350f, 420f];
        var columns = new List<float>();
        columns.AddRange(halves.Reverse().Select(u => -u));
        columns.AddRange(halves);
        return columns.ToArray();
    }

    /// <summary>
    /// Reads the global setting whenever no level was given to the constructor.
    /// </summary>
    GraphicsLevel _detail { get => _detailLevel ?? GraphicsDetail.Current; }
    bool Night { get => _theme.Night; }
    bool Neon { get => _style == RideStyle.Neon; }
    bool Tour { get => _style == RideStyle.Nature; }
    bool Snowy { get => _theme.SnowLine <= 0f; }

    /// <summary>Street lamps along one side of a city street; hanging lamps are strung on a span across the road instead.</summary>
    private void Lamps(LandPiece piece, float s0, int side, float u, float every)
    {
        // Circuit is dereferenced without a check, so this is only meaningful on a city route.
        var city = _route.Circuit;
        if (city.Lamp == LampKind.Hanging)
        {
            // Hanging lamps are built once, for the left-side call. A post stands 7.4 high at each
            // of -u and u, with wires to a lamp 6.6 high over the centre line. At night the lamp
            // box goes onto the glow mesh in a warm colour.
            if (side > 0) return; // one span across the road serves both sides
            for (var s = Grid(s0, every); s < s0 + PieceLength; s += every)
            {
                if (_route.RiverAt(s) is not null || !_route.Free(s, u, 9f) || !_route.Free(s, -u, 9f)) continue;
                var left = _route.World(s, -u, 7.4f);
                var right = _route.World(s, u, 7.4f);
                var pole = new Color(70, 75, 70);
                Props.Beam(piece.Lit, _route.World(s, -u, 0f), left, 0.18f, pole);
                Props.Beam(piece.Lit, _route.World(s, u, 0f), right, 0.18f, pole);
                var lamp = _route.World(s, 0f, 6.6f);
                var wire = new Color(40, 40, 40);
                Props.Beam(piece.Lit, left, lamp + new Vector3(0f, 0.5f, 0f), 0.03f, wire);
                Props.Beam(piece.Lit, right, lamp + new Vector3(0f, 0.5f, 0f), 0.03f, wire);
                piece.Lit.Cone(lamp, 0.55f, 0.5f, 8, new Color(60, 65, 60), 0f);
                (Night ? piece.Glow : piece.Lit).Box(lamp - new Vector3(0.25f, 0.25f, 0.25f), lamp + new Vector3(0.25f, 0.02f, 0.25f),
                    Night ? new Color(255, 220, 150) : new Color(235, 235, 225), null);
            }
            return;
        }
        // Right-side lamps are offset by half a spacing, so the two kerbs stagger instead of
        // facing each other.
        for (var s = Grid(s0, every) + (side > 0 ? every / 2f : 0f); s < s0 + PieceLength; s += every)
        {
            if (_route.RiverAt(s) is not null || !_route.Free(s, side * u, 9f) || Reserved(s, side * u, 1f)) continue;
            var body = new MeshBuilder();
            var glow = new MeshBuilder();
            CityParts.Lamp(body, glow, city.Lamp, Night);
            var place = At(s, side * u, TowardsRoad(s, side), 0f);
            Props.Append(piece.Lit, body.Vertices, place, null, 0f);
            Props.Append(piece.Glow, glow.Vertices, place, null, 0f);
        }
    }

    /// <summary>Street furniture scattered along one kerb.</summary>
    private void Kerbside(LandPiece piece, Random rng, float s0, int side, float u, City city)
    {
        // Starts up to 20 in and steps 18 to 42 at random. Each step draws three numbers from rng,
        // so the count of draws depends on the piece.
        for (var s = s0 + (float)rng.NextDouble() * 20f; s < s0 + PieceLength; s += 18f + (float)rng.NextDouble() * 24f)
            Furnish(piece, rng, s, side * u, city.Kerbside[rng.Next(city.Kerbside.Length)]);
    }

    private void Furnish(LandPiece piece, Random rng, float s, float u, Furniture kind)
    {
        if (_route.RiverAt(s) is not null || !_route.Free(s, u, 9f) || Reserved(s, u, 2f)) return;
        var body = new MeshBuilder();
        var glow = new MeshBuilder();
        CityParts.Furnish(body, glow, kind, Night, rng);
        // Furniture is turned to face the road. A u of exactly 0 counts as the right side.
        var place = At(s, u, TowardsRoad(s, MathF.Sign(u) < 0 ? -1 : 1), 0f);
        Props.Append(piece.Lit, body.Vertices, place, null, 0f);
        Props.Append(piece.Glow, glow.Vertices, place, null, 0f);
        Shadow(s, u, 0.8f, 2f);
    }

    /// <summary>Vehicles parked along one kerb; the long ones stand further out and further on.</summary>
    private void Parked(LandPiece piece, Random rng, float s0, int side, float u, City city, float chance)
    {
        for (var s = s0 + (float)rng.NextDouble() * 10f; s < s0 + PieceLength; s += 14f + (float)rng.NextDouble() * 20f)
        {
            if (rng.NextDouble() > chance) continue;
            var vehicle = city.Traffic[rng.Next(city.Traffic.Length)];
            // Buses, trucks and trams take 4 of room instead of 2. They move 2 further along and 2
            // further out (u + room - 2), while small vehicles sit at u itself. Half of them face
            // against the road direction.
            var large = vehicle is Vehicle.Bus or Vehicle.Truck or Vehicle.Tram;
            float room = large ? 4 : 2;
            var at = s + (large ? 2 : 0);
            if (_route.RiverAt(at) is null && _route.Free(at, side * (u + room - 2f), 9f) && !Reserved(at, side * u, room))
                Put(piece.Lit, CityParts.VehicleMesh(vehicle, rng.Next(8)), at, side * (u + room - 2f),
                    Facing(_route.Forward(at)) + (rng.Next(2) == 0 ? 0f : MathF.PI), 1f, 0f);
        }
    }

    /// <summary>A stone quay wall down to the water on one side of the road, with a parapet along its top.</summary>
    private void Quay(LandPiece piece, float s0, ZoneSpan zone, int river)
    {
        var lit = piece.Lit;
        // Walls are 5 long, stopping just short of the piece end so float rounding adds no extra
        // sliver. Each wall runs from road level at u = river × 11 down to 1 below the water and
        // faces out along river × Right(s).
        for (var s = s0; s < s0 + PieceLength - 0.1f; s += 5f)
        {
            var next = s + 5f;
            var top = _route.World(s, river * 11, 0f);
            var topNext = _route.World(next, river * 11, 0f);
            lit.Quad(top, topNext, new Vector3(topNext.X, zone.WaterLevel - 1f, topNext.Z), new Vector3(top.X, zone.WaterLevel - 1f, top.Z),
                new Color(190, 182, 165), river * _route.Right(s));
            Props.Beam(lit, top + new Vector3(0f, 0.45f, 0f), topNext + new Vector3(0f, 0.45f, 0f), 0.5f, new Color(215, 208, 192));
        }
    }

    /// <summary>The city on the other side of the water: towers or blocks, whichever the city has there.</summary>
    private void FarBank(LandPiece piece, Random rng, float s0, ZoneSpan zone, int river, City city)
    {
        // No far bank is drawn when there is none, or when it is more than 400 away.
        if (zone.Across <= 0f || zone.Across > 400f) return;
        if (city.TowersAcross)
        {
            // Towers stand 15 to 75 beyond the far shore, 22 to 36 wide and 22 deep. Their height
            // is 60 to 220 scaled by the city's tower factor. A spot is skipped when a landmark
            // has it reserved.
            for (var s = s0 + (float)rng.NextDouble() * 10f; s < s0 + PieceLength; s += 30f + (float)rng.NextDouble() * 25f)
                if (!Reserved(s, river * (zone.Across + 30f), 20f))
                    TowerAt(piece, rng, s, river, zone.Across + 15f + (float)rng.NextDouble() * 60f, 22f + (float)rng.NextDouble() * 14f, 22f,
                        (60f + (float)rng.NextDouble() * 160f) * city.Towers, FloorStep);
            return;
        }
        CityBlocks(piece, rng, s0, river, zone.Across + 10f, city.FarSide ?? city.Street, city.Floors.Item1, city.Floors.Item2);
    }

    /// <summary>Puts a prop on the water, if there is water there and no river crossing.</summary>
    private void Afloat(LandPiece piece, List<VertexPositionColorNormal> prop, float s, float u, float level, float yaw, float scale)
    {
        // Skipped at a river crossing, or where the ground comes within 0.5 of the water level.
        // The prop is scaled, then turned, then placed with its origin at the water level.
        if (_route.RiverAt(s) is not null || _route.Ground(s, u) > level - 0.5f) return;
        var at = _route.World(s, u, 0f);
        Props.Append(piece.Lit, prop, Matrix.CreateScale(scale) * Matrix.CreateRotationY(yaw) * Matrix.CreateTranslation(at.X, level, at.Z), null, 0f);
    }

    /// <summary>The city's landmarks that fall in this piece, on every lap.</summary>
    private void CitySights(LandPiece piece, float s0, City city)
    {
        // The sights' lap offsets are added to the start of the lap that holds s0. Each sight is
        // kept only if it lands in this piece's half-open range, so it appears once per lap.
        var lapStart = s0 - _route.LapAt(s0).Item2;
        foreach (var sight in city.Sights)
        {
            var s = lapStart + sight.At;
            if (s < s0 || s >= s0 + PieceLength) continue;
            var mesh = sight.Mesh();
            // A sight on the centre line faces along the road; any other turns towards the road,
            // plus its own Turn.
            var yaw = (sight.U == 0f ? Facing(_route.Forward(s)) : TowardsRoad(s, sight.U < 0f ? -1 : 1)) + sight.Turn;
            var at = _route.World(s, sight.U, 0f);
            // A sight on land sits at the lowest of its own ground and the ground 6 to either
            // side, then 0.3 lower, so its base does not float on a slope.
            var y = sight.Afloat ? _route.ZoneAt(s).WaterLevel : MathF.Min(at.Y, MathF.Min(_route.Ground(s, sight.U - 6f), _route.Ground(s, sight.U + 6f))) - 0.3f;
            var place = Matrix.CreateRotationY(yaw) * Matrix.CreateTranslation(at.X, y, at.Z);
            Props.Append(piece.Lit, mesh, place, Night ? new Color(20, 25, 50) : default(Color?), Night ? 0.4f : 0f);
            if (sight.Spin is { } spin)
                piece.Turbines.Add(new Turbine(Vector3.Transform(sight.Hub, place), yaw, sight.SpinSize, s, spin));
            if (!sight.Afloat)
            {
                var (width, depth) = Size(mesh);
                // Landmark shadows are 0.8 of the mesh width, with depth capped at 120.
                Shadow(s, sight.U, width * 0.8f, MathF.Min(depth, 120f));
            }
        }
    }

    /// <summary>Whether a spot is kept clear for one of the city's landmarks; buildings also stay out of the view towards it.</summary>
    private bool Reserved(float s, float u, float room, bool building = false)
    {
        var city = _route.Circuit;
        if (city == null) return false;
        var into = _route.LapAt(s).Item2;
        foreach (var sight in city.Sights)
        {
            var gap = MathF.Abs(into - sight.At);
            // The distance round the lap wraps. With a lap of 3000, into 2950 and a sight at 50,
            // the gap is min(2900, 100) = 100.
            gap = MathF.Min(gap, city.Lap - gap);
            // For buildings only: a land sight off the centre line and within 150 plus its room of
            // the road keeps a corridor clear before it. The corridor covers the same side, nearer
            // the road than the sight plus the asked-for room, over Room + min(300, 2.5|U|)
            // leading up to it. This test uses the unwrapped position.
            if (building && !sight.Afloat && sight.U != 0f && MathF.Abs(sight.U) < 150f + sight.Room && MathF.Sign(u) == MathF.Sign(sight.U)
                && MathF.Abs(u) < MathF.Abs(sight.U) + room && into < sight.At && into > sight.At - sight.Room - MathF.Min(300f, 2.5f * MathF.Abs(sight.U)))
                return true;
            if (gap >= sight.Room + room) continue;
            // Within the gap along the road, a spot is reserved if it is close across the road, or
            // if it lies between the road and a land sight on that side.
            if (MathF.Abs(u - sight.U) < sight.Room + room) return true;
            if (sight.U != 0f && !sight.Afloat && MathF.Sign(u) == MathF.Sign(sight.U) && MathF.Abs(u) < MathF.Abs(sight.U)) return true;
        }
        return false;
    }

    Color? CityGround(ZoneSpan zone, Scene scene, float s, float u, float a, float h, ref bool grass)
    {
        // Water counts as sea only in a lakeside or coast zone, on the zone's lake side, and
        // before the far bank if there is one.
        var sea = (zone.Kind is Zone.Lakeside or Zone.Coast) && MathF.Sign(u) == zone.LakeSide && (zone.Across <= 0f || a < zone.Across);
        var concrete = new Color(178, 172, 162);
        switch (scene)
        {
            case Scene.CityDesert: {
                // The desert blends the two sands using a sine banding along and across the road,
                // shifted by noise.
                var haze = 0.5f + 0.5f * MathF.Sin(s / 23f + u / 9f + Noise.Value(s / 80, u / 80, _route.Seed) * 4f);
                return Color.Lerp(new Color(232, 200, 150), new Color(205, 165, 110), haze * 0.6f);
            }
            case Scene.CityPark:
                // Park paths run to 6.5 from the centre. Beyond that the ground is marked as grass
                // through the ref flag.
                if (a < 6.5f) return new Color(195, 185, 160);
                grass = true;
                return Color.Lerp(_theme.Grass, _theme.HighGrass, 0.2f);
            case Scene.CityAvenue:
                if (a < 24f) return a < 13f ? new Color(118, 114, 110) : new Color(196, 190, 178);
                break;
            case Scene.CityBeach:
                if (sea) return a < 12f ? new Color(225, 222, 212) : _theme.Sand;
                break;
            case Scene.CityQuay:
                if (sea && a < 11.5f) return concrete;
                break;
        }
        if (sea) return _theme.Water;
        // Fallbacks below the scene cases: water, then concrete to 9.5, then paved tiles to 230.
        if (a < 9.5f) return concrete; // the road itself
        if (a < 230f)
        {
            // Tiles are cells 60 across by 80 along. About a tenth of the noise range gives pale
            // green and half gives dark grey; the rest is light paving. Beyond 230, null leaves
            // the colour to the caller.
            var tile = Noise.Cell((int)MathF.Floor((u + 2000f) / 60f), (int)MathF.Floor(s / 80f), _route.Seed + 23);
            return tile < 0.1f ? Color.Lerp(_theme.Grass, Color.White, 0.05f) : tile < 0.6f ? new Color(128, 126, 128) : new Color(158, 154, 146);
        }
        return null;
    }

    /// <summary>A camel, built once.</summary>
    private static List<VertexPositionColorNormal> Camel => _camel ??= Build(m =>
    {
        var hide = new Color(190, 150, 100);
        foreach (var (x, z) in new[] { (-0.3f, -0.8f), (0.3f, -0.8f), (-0.3f, 0.8f), (0.3f, 0.8f) })
            Props.Beam(m, new Vector3(x, 0, z), new Vector3(x, 1.3f, z), 0.15f, hide);
        m.Blob(new Vector3(0, 1.6f, 0), new Vector3(0.5f, 0.45f, 1.1f), hide, 1);
        m.Blob(new Vector3(0, 2.1f, -0.1f), new Vector3(0.35f, 0.4f, 0.45f), hide, 2);
        Props.Beam(m, new Vector3(0, 1.7f, 0.9f), new Vector3(0, 2.4f, 1.4f), 0.22f, hide);
        m.Blob(new Vector3(0, 2.45f, 1.6f), new Vector3(0.16f, 0.15f, 0.3f), hide, 3);
        m.Box(new Vector3(-0.42f, 1.75f, -0.35f), new Vector3(0.42f, 1.9f, 0.25f), new Color(170, 40, 40), null);
    });

    /// <summary>Runs a build on a fresh mesh and returns its vertices.</summary>
    private static List<VertexPositionColorNormal> Build(Action<MeshBuilder> build)
    {
        // Gives each build a fresh mesh and hands back that mesh's own vertex list.
        var m = new MeshBuilder();
        build(m);
        return m.Vertices;
    }

}

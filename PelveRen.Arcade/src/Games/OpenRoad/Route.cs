using Microsoft.Xna.Framework;
using PelveRen.Arcade.Games.SkyRings;

namespace PelveRen.Arcade.Games.OpenRoad;

/// <summary>A road: a centreline with heading, height, gradient and zones, laid
/// out once. On a straight the world is x = u, z = -s; a bend turns the heading.</summary>
public sealed class Route
{
    /// <summary>Spacing of the centreline samples.</summary>
    public const float Step = 2;
    /// <summary>Half the asphalt.</summary>
    public const float RoadHalfWidth = 3.5f;
    /// <summary>How far from the road the land runs out.</summary>
    public const float LandHalfWidth = 420;

    /// <summary>Bends tighter than this claim a span in which the road may pass
    /// near itself again.</summary>
    public const float MinBendRadius = 600;

    public const float MinHairpinRadius = 16;

    /// <summary>Lateral acceleration allowed in a corner, in m/s².</summary>
    public const float CorneringGrip = 6;

    /// <summary>Deceleration the speed profile brakes with, in m/s².</summary>
    public const float Braking = 3;

    readonly float[] _x, _y, _heading, _height, _grade, _maxSpeed;
    readonly List<ZoneSpan> _zones;
    readonly List<River> _rivers;

    // The real map's ground, where there is any: (x, y) -> metres relative to
    // the road datum, null where there is none. Null on every procedural route.
    readonly Func<Vector2, float?> _land;
    const float ZoneBlend = 120;

    // Route spans where another stretch of the road may be close by.
    readonly List<(float from, float to)> _shared;

    int _gridX, _gridY, _gridW, _gridH;
    const float SampleStep = 12, Cell = 48;
    const float Blend = 4;
    public const float ParisRiver = 135;
    public const float CityBeach = 60;
    const float RunIn = 400;

    public int Seed { get; }
    public TerrainKind Terrain { get; }
    public float Length { get; }
    public IReadOnlyList<ZoneSpan> Zones => _zones;
    public IReadOnlyList<River> Rivers => _rivers;
    public IReadOnlyList<Climb> Climbs { get; }
    public float TotalClimb { get; }
    public float MaxGrade { get; }
    /// <summary>The bends laid into the centreline. Empty on a straight road.</summary>
    public IReadOnlyList<Bend> Bends { get; }
    /// <summary>Length of one lap in route metres; zero where the road has no laps.</summary>
    public float LapLength { get; private init; }

    /// <summary>The circuit the route was built from; null on every procedural route.</summary>
    public City Circuit { get; private init; }

    /// <summary>[lap, lap-local s] of a route position (lap 0 when there is no lap notion).</summary>
    public (int lap, float s) LapAt(float s) =>
        LapLength > 0 && s >= 0 ? ((int)(s / LapLength), s % LapLength) : (0, s);

    public bool Real => _land != null;

    /// <summary>The map's ground at a point on the plan, or null where there is none.</summary>
    public float? LandAt(Vector2 p) => _land?.Invoke(p);

    /// <summary>The ground a point is actually on: the nearest stretch of road
    /// wins, whichever pass of it that is.</summary>
    public float GroundAt(Vector2 p, float near)
    {
        (float s, float u, float d) a = Refine(near, p);
        // With no shared spans there is no grid, and the near position alone decides.
        if (_samples.Length > 0)
        {
            // The search reaches only about as far as the own distance. If another pass lies
            // nearer, its refined position wins.
            float q = NearestSample(p, a.d, null);
            if (!float.IsNaN(q))
            {
                var b = Refine(q, p);
                if (b.d < a.d) a = b;
            }
        }
        return Ground(a.s, a.u);
    }

    /// <summary>How far a point is from the road, in metres. Null where the
    /// route has no samples or none lies near.</summary>
    public float? RoadDistance(Vector2 p)
    {
        if (_samples.Length == 0) return null;
        // Points more than about 60 m plus one cell from every shared sample get null.
        float q = NearestSample(p, 60f, null);
        return float.IsNaN(q) ? null : Refine(q, p).d;
    }

    (float s, Vector2 p)[] _samples = [];

    // A uniform grid over the samples: _first holds each cell's start in
    // _order, so a lookup never allocates.
    int[] _first = [], _order = [];

    /// <summary>
    /// Every per-sample array has the same length, Length / Step + 1, which Sample relies on.
    /// </summary>
    Route(int seed, TerrainKind terrain, float length, float[] x, float[] y, float[] heading,
        float[] height, float[] grade, List<ZoneSpan> zones, List<River> rivers,
        List<Bend> bends = null, Func<Vector2, float?> land = null)
    {
        _land = land;
        Seed = seed;
        Terrain = terrain;
        Length = length;
        _x = x;
        _y = y;
        _heading = heading;
        _height = height;
        _grade = grade;
        _zones = zones;
        _rivers = rivers;
        Bends = bends ?? new List<Bend>();
        _maxSpeed = CorneringSpeeds(heading);
        // SharedSpans reads Bends, Length and the centreline through PlaneAt, and fills _samples
        // and the grid. So it runs only once those are set.
        _shared = SharedSpans();
        float climb = 0;
        // Only rises count: climbing 50 m and dropping 50 m totals 50.
        for (int i = 1; i < height.Length; i++) climb += Math.Max(0, height[i] - height[i - 1]);
        TotalClimb = climb;
        MaxGrade = grade.Max();
        Climbs = FindClimbs();
    }

    float Sample(float[] values, float s)
    {
        // The index is held at most n − 2 so i + 1 stays valid. At s = Length, i = n − 2 with
        // fraction 1, giving the last value. At least two samples are needed.
        float f = Math.Clamp(s, 0, Length) / Step;
        int i = Math.Min((int)f, values.Length - 2);
        return MathHelper.Lerp(values[i], values[i + 1], f - i);
    }

    /// <summary>Height is keyed by route position. Beyond either end it carries
    /// on at the endpoint's grade.</summary>
    public float HeightAt(float s)
    {
        if (s < 0) return _height[0] + s * _grade[0] / 100;
        if (s > Length) return _height[^1] + (s - Length) * _grade[^1] / 100;
        return Sample(_height, s);
    }

    public float GradeAt(float s) => Sample(_grade, s);

    /// <summary>The route position of a point <paramref name="metres"/> from the start, or null
    /// where that lies off either end of the road.</summary>
    public float? DistanceAlong(float metres) => metres >= 0 && metres <= Length ? metres : null;
    public float HeadingAt(float s) => Sample(_heading, s);

    /// <summary>Centreline point at route position <paramref name="s"/>. Before
    /// the start it follows the opening heading, beyond the end the finishing one.</summary>
    public Vector2 PlaneAt(float s)
    {
        if (s < 0) return new Vector2(_x[0], _y[0]) + Direction(_heading[0]) * s;
        if (s > Length) return new Vector2(_x[^1], _y[^1]) + Direction(_heading[^1]) * (s - Length);
        return new Vector2(Sample(_x, s), Sample(_y, s));
    }

    static Vector2 Direction(float heading) =>
        new(MathF.Sin(heading), MathF.Cos(heading));

    /// <summary>Forward / right / world in the road's own frame: on a straight
    /// forward = -Z, right = +X, world = (u, -s).</summary>
    public Vector3 Forward(float s)
    {
        float heading = HeadingAt(s);
        return new Vector3(MathF.Sin(heading), 0, -MathF.Cos(heading));
    }
    public Vector3 Right(float s)
    {
        float heading = HeadingAt(s);
        // This is the plan's right vector (cos h, −sin h) with y flipped to −Z.
        return new Vector3(MathF.Cos(heading), 0, MathF.Sin(heading));
    }
    public Vector3 World(float s, float u, float lift = 0)
    {
        Vector2 p = Plane(s, u);
        // The plan's y becomes world −Z.
        return new Vector3(p.X, Ground(s, u) + lift, -p.Y);
    }

    public ZoneSpan ZoneAt(float s)
    {
        // Zones must be in route order. The first whose end lies past s wins, and past every end
        // the last.
        foreach (var z in _zones) if (s < z.End) return z;
        return _zones[^1];
    }

    /// <summary>The zone after the given one, or null at the last.</summary>
    ZoneSpan NextZone(ZoneSpan zone)
    {
        int i = _zones.IndexOf(zone);
        return i + 1 < _zones.Count ? _zones[i + 1] : null;
    }

    /// <summary>Terrain height at (s, u), negative u being left.</summary>
    public float Ground(float s, float u)
    {
        // The tarmac and its edge are the road's own height on any route.
        if (MathF.Abs(u) <= RoadHalfWidth + 0.6f) return HeightAt(s);
        // Outside every shared span only this stretch's own bank is used.
        if (!Shares(s)) return OwnGround(s, u);
        // Where another stretch of road runs close, the point may belong to it.
        return SharedGround(Plane(s, u), s, MathF.Abs(u));
    }

    /// <summary>The ground a point is at when its nearest centreline is its own:
    /// tarmac on the road, a bank beside it.</summary>
    float OwnGround(float s, float u)
    {
        float road = HeightAt(s);
        float a = MathF.Abs(u);
        if (a <= RoadHalfWidth + 0.6f) return road;
        if (_land != null) return RealGround(Plane(s, u), road, a, ZoneAt(s));
        ZoneSpan zone = ZoneAt(s);
        // The relief is read in world space, so it bends with the road.
        var root = PlaneAt(s);
        float heading = HeadingAt(s);
        float x = root.X + MathF.Cos(heading) * u;
        float y = root.Y - MathF.Sin(heading) * u;
        float surface = Relief(zone, s, u, x, y, road);
        // Blend into the neighbouring zone's relief near the boundary.
        var next = NextZone(zone);
        // The relief starts mixing towards the next zone 60 m before the boundary, over
        // ZoneBlend. At the boundary t = SmoothStep(60 / 120) = 0.5 from either side, so the two
        // meet halfway.
        if (next != null && s > zone.End - 60f)
        {
            float t = MathHelper.SmoothStep(0, 1,
                Math.Clamp((s - (zone.End - 60f)) / ZoneBlend, 0, 1));
            surface = MathHelper.Lerp(surface, Relief(next, s, u, x, y, road), t);
        }
        else
        {
            int i = _zones.IndexOf(zone);
            if (i > 0 && s < zone.Start + 60f)
            {
                float t = MathHelper.SmoothStep(0, 1,
                    Math.Clamp((zone.Start + 60f - s) / ZoneBlend, 0, 1));
                surface = MathHelper.Lerp(surface, Relief(_zones[i - 1], s, u, x, y, road), t);
            }
        }
        // The relief fades in between 4.5 m and 34.5 m off the centreline, leaving the verge near
        // road height.
        float clearing = MathHelper.SmoothStep(0, 1, Math.Clamp((a - 4.5f) / 30, 0, 1));
        // Paved surfaces are level at their inner edge; the dip stays on the
        // natural verge.
        var paved = Landscapes.Paved(this, zone);
        // This is a ditch of −0.35 m × sin over 4.1 m to 9 m out. It is zero at both edges and
        // deepest at about 6.55 m.
        float inner = a < 9 && !paved ? -0.35f * MathF.Sin((a - RoadHalfWidth - 0.6f) / 4.9f * MathF.PI) : 0;
        float h = road + inner + surface * clearing;
        // The cut down to the water on the shore side, eased in from the road.
        if (zone.Across > 0 && MathF.Sign(u) == zone.LakeSide && a > 11.5f && a < zone.Across)
        {
            // ease is the distance to the nearer edge of the cut, so the ground drops over 2 m
            // from either side.
            float ease = MathF.Min(a - 11.5f, zone.Across - a);
            h = MathHelper.Lerp(road, zone.WaterLevel - 2, Math.Clamp(ease / 2, 0, 1));
        }
        // A river's bed: down below the water it carries.
        var river = RiverAt(s);
        if (river != null)
        {
            float d = MathF.Abs(s - river.S);
            // The bed is at full depth where d ≤ Reach − BankWidth and rejoins the ground at
            // Reach.
            float t = MathHelper.SmoothStep(0, 1, Math.Clamp((river.Reach - d) / river.BankWidth, 0, 1));
            h = MathHelper.Lerp(h, river.WaterLevel - 2.5f, t);
        }
        return h;
    }

    /// <summary>The ground beside a road laid on a real map: the map's height,
    /// held close to the road near it and free further out.</summary>
    float RealGround(Vector2 p, float road, float a, ZoneSpan zone)
    {
        bool village = zone.Kind == Zone.Village;
        float land = _land(p) ?? road;
        // Near the road, map height may differ from road height only by a slope growing from 4.5 m
        // out, 0.3 m per metre (0.12 in a village). From 8 m out it gives way to the raw map over
        // 26 m (70 m in a village), squared so the hold lasts longer. At 20 m with the map 10 m
        // above the road: slope 4.65, t ≈ 0.44, ground ≈ road + 5.7.
        float slope = MathF.Max(0, a - 4.5f) * (village ? 0.12f : 0.3f);
        float near = Math.Clamp(land - road, -slope, slope);
        float t = MathHelper.SmoothStep(0, 1, Math.Clamp((a - 8) / (village ? 70 : 26), 0, 1));
        bool paved = Landscapes.Paved(this, zone);
        float inner = a < 9 && !paved ? -0.35f * MathF.Sin((a - RoadHalfWidth - 0.6f) / 4.9f * MathF.PI) : 0;
        return road + inner + MathHelper.Lerp(near, land - road, t * t);
    }

    /// <summary>Merges the spans where the road may meet itself and builds the
    /// sample grid over them. A real map is shared along its whole length.</summary>
    List<(float from, float to)> SharedSpans()
    {
        // Spans arrive sorted by start, which the merge relies on. A real map gets one unbounded
        // span, clamped to 0..Length when sampling.
        List<(float from, float to)> spans = _land == null
            ? Spans(Bends)
            : new List<(float from, float to)> { (float.NegativeInfinity, float.PositiveInfinity) };
        var merged = new List<(float from, float to)>();
        foreach (var (from, to) in spans)
        {
            // Overlapping or touching spans fold into the previous one.
            if (merged.Count > 0 && from <= merged[^1].to)
                merged[^1] = (merged[^1].from, MathF.Max(merged[^1].to, to));
            else
                merged.Add((from, to));
        }
        var samples = new List<(float s, Vector2 p)>();
        foreach (var (from, to) in merged)
            for (float s = MathF.Max(0, from); s <= MathF.Min(Length, to); s += SampleStep)
                samples.Add((s, PlaneAt(s)));
        _samples = samples.ToArray();
        if (_samples.Length == 0) return merged;

        // The grid runs 20 cells (960 m) past the outermost samples. Lookups outside it find
        // nothing.
        const int margin = 20; // cells of grid beyond the outermost samples
        _gridX = (int)MathF.Floor(_samples.Min(q => q.p.X) / Cell) - margin;
        _gridY = (int)MathF.Floor(_samples.Min(q => q.p.Y) / Cell) - margin;
        _gridW = (int)MathF.Floor(_samples.Max(q => q.p.X) / Cell) - _gridX + margin + 1;
        _gridH = (int)MathF.Floor(_samples.Max(q => q.p.Y) / Cell) - _gridY + margin + 1;
        int[] cells = _samples.Select(q => CellIndex(CellOf(q.p))).ToArray();
        // This is a counting sort into compressed rows. Each sample bumps the slot after its cell,
        // and the running sum turns counts into start offsets. Cell c then holds _order[_first[c]
        // .. _first[c+1]). Counts 2, 0, 1 give _first 0, 2, 2, 3, and the extra slot bounds the
        // last cell.
        _first = new int[_gridW * _gridH + 1];
        foreach (int c in cells) _first[c + 1]++;
        for (int i = 0; i < _gridW * _gridH; i++) _first[i + 1] += _first[i];
        _order = new int[_samples.Length];
        // The clone serves as write cursors, so _first itself stays as the start table.
        var next = (int[])_first.Clone();
        for (int i = 0; i < cells.Length; i++) _order[next[cells[i]]++] = i;
        return merged;
    }

    static (int x, int y) CellOf(Vector2 p) =>
        ((int)MathF.Floor(p.X / Cell), (int)MathF.Floor(p.Y / Cell));

    /// <summary>
    /// Row-major from (_gridX, _gridY). It is valid only for cells inside the grid, which Look
    /// checks first.
    /// </summary>
    int CellIndex((int x, int y) c) => (c.y - _gridY) * _gridW + (c.x - _gridX);

    /// <summary>Whether another stretch of the road may lie near route position s.</summary>
    public bool Shares(float s)
    {
        foreach (var (from, to) in _shared)
            if (s >= from && s <= to) return true;
        return false;
    }

    /// <summary>The plan position at route position s, lateral offset u.</summary>
    public Vector2 Plane(float s, float u)
    {
        float heading = HeadingAt(s);
        return PlaneAt(s) + new Vector2(MathF.Cos(heading), -MathF.Sin(heading)) * u;
    }

    /// <summary>Route position of the nearest sample to p within reach, or NaN.
    /// Searches ring by ring outward from p's cell.</summary>
    float NearestSample(Vector2 p, float reach, Func<float, bool> skip = null)
    {
        var (cx, cy) = CellOf(p);
        float best = float.NaN, bestD = float.MaxValue;

        void Look(int gx, int gy)
        {
            if (gx < _gridX || gy < _gridY || gx >= _gridX + _gridW || gy >= _gridY + _gridH) return;
            int cell = CellIndex((gx, gy));
            for (int j = _first[cell]; j < _first[cell + 1]; j++)
            {
                var (s, q) = _samples[_order[j]];
                if (skip?.Invoke(s) ?? false) continue;
                float d = Vector2.DistanceSquared(q, p);
                if (d < bestD)
                {
                    bestD = d;
                    best = s;
                }
            }
        }

        // Rings run to one past reach / Cell. With reach 60 and Cell 48 that is rings 0 to 3.
        for (int ring = 0, rings = (int)MathF.Ceiling(reach / Cell) + 1; ring <= rings; ring++)
        {
            if (ring == 0) Look(cx, cy);
            else
            {
                for (int gx = cx - ring; gx <= cx + ring; gx++)
                {
                    Look(gx, cy - ring);
                    Look(gx, cy + ring);
                }
                for (int gy = cy - ring + 1; gy <= cy + ring - 1; gy++)
                {
                    Look(cx - ring, gy);
                    Look(cx + ring, gy);
                }
            }
            // A sample in any later ring lies at least ring × Cell from p. Once the best so far is
            // that close, no further ring can beat it.
            if (!float.IsNaN(best) && MathF.Sqrt(bestD) <= ring * Cell) break;
        }
        // A hit is accepted up to one Cell past reach, since whole cells are searched.
        if (float.IsNaN(best) || !(MathF.Sqrt(bestD) <= reach + Cell)) return float.NaN;
        return best;
    }

    /// <summary>The stretch of road p is on, and the nearest other stretch
    /// clearly apart from it, if any.</summary>
    ((float s, float u, float d) near, (float s, float u, float d)? other) Nearest(Vector2 p, float s, float own)
    {
        float q = NearestSample(p, own + SampleStep, null);
        var near = Refine(float.IsNaN(q) ? s : q, p);
        // If the grid finds nothing within the caller's own distance plus half a metre, the
        // caller's route position is refined instead.
        if (near.d > own + 0.5f) near = Refine(s, p);
        // Samples within 2d + 30 route metres of the nearest point count as the same stretch, so
        // one bend's own curve is not taken for a second pass. At d = 10 that excludes 50 m either
        // side.
        float apart = 2 * near.d + 30;
        float o = NearestSample(p, 4 * near.d + SampleStep, t => MathF.Abs(t - near.s) <= apart);
        (float s, float u, float d)? other = float.IsNaN(o) ? null : Refine(o, p);
        return (near, other);
    }

    /// <summary>Slides a route position onto the foot of the perpendicular from
    /// p: (s, lateral offset, distance).</summary>
    (float s, float u, float d) Refine(float s, Vector2 p)
    {
        // There are three projections of p onto the heading, each clamped to 6 m. So s moves at
        // most 18 m in all from where it started.
        for (int i = 0; i < 3; i++)
        {
            float heading = HeadingAt(s);
            s += Math.Clamp(Vector2.Dot(p - PlaneAt(s), Direction(heading)), -6, 6);
        }
        float h = HeadingAt(s);
        // u is taken along (cos h, −sin h), the same right vector Plane uses, so positive u is
        // right of travel.
        float u = Vector2.Dot(p - PlaneAt(s), new Vector2(MathF.Cos(h), -MathF.Sin(h)));
        return (s, u, Vector2.Distance(p, PlaneAt(s)));
    }

    /// <summary>The ground at a point near two stretches of road: the nearer
    /// one's, blended towards the other's as they come level.</summary>
    float SharedGround(Vector2 p, float s, float own)
    {
        var (near, other) = Nearest(p, s, own);

        float GroundOf((float s, float u, float d) r)
        {
            if (_land == null) return OwnGround(r.s, r.u);
            if (r.d <= RoadHalfWidth + 0.6f) return HeightAt(r.s);
            return RealGround(p, HeightAt(r.s), r.d, ZoneAt(r.s));
        }

        float ground = GroundOf(near);
        // Past four times the own distance the other stretch is ignored, matching the 4 × near.d
        // reach Nearest searches with.
        if (other is not { } far || far.d >= 4 * near.d) return ground;
        // The pull towards the other stretch grows with near.d / far.d. It is nothing at a ratio
        // of 0.25 or less and half at 1, where the distances match, so the ground is continuous
        // between two passes. Near 10 m and far 20 m give a ratio of 0.5 and t ≈ 0.13.
        float t = 0.5f * MathHelper.SmoothStep(0, 1, (near.d / MathF.Max(far.d, 0.001f) - 0.25f) / 0.75f);
        return MathHelper.Lerp(ground, GroundOf(far), t);
    }

    /// <summary>Whether (s, u) belongs to this stretch of road rather than another.</summary>
    public bool Owns(float s, float u) => Intrusion(s, u) <= 1.5f + 0.03f * MathF.Abs(u);

    /// <summary>How much closer another stretch of road is to (s, u) than this one.</summary>
    public float Intrusion(float s, float u)
    {
        if (!Shares(s)) return 0;
        float a = MathF.Abs(u);
        Vector2 p = Plane(s, u);
        // The search reaches only about as far as this stretch lies, so a positive result means
        // another stretch is nearer.
        float q = NearestSample(p, a, null);
        return float.IsNaN(q) ? 0 : a - Refine(q, p).d;
    }

    /// <summary>Whether (s, u) is this stretch's own and no other stretch of road
    /// lies within <paramref name="clearance"/> of it.</summary>
    public bool Free(float s, float u, float clearance = 9)
    {
        if (!Shares(s)) return true;
        float a = MathF.Abs(u);
        Vector2 p = Plane(s, u);
        if (!Owns(s, u)) return false;
        // Samples within this many route metres of s are the point's own stretch and are skipped.
        // A real map uses the narrower a + 8.
        float own = _land != null ? a + 8 : a + clearance + 20;
        float q = NearestSample(p, clearance, t => MathF.Abs(t - s) <= own);
        return float.IsNaN(q) || Refine(q, p).d > clearance;
    }

    public River RiverAt(float s)
    {
        foreach (var river in _rivers)
            if (MathF.Abs(s - river.S) < river.Reach) return river;
        return null;
    }

    /// <summary>The relief's amplitude scale: the circuit's, or the terrain kind's.</summary>
    float Amplitude => Circuit?.Hills ?? Terrain switch
    {
        TerrainKind.Flat => 0.45f, TerrainKind.Rolling => 1.0f, TerrainKind.Hilly => 1.4f, _ => 1.8f,
    };

    /// <summary>The relief beside the road, as a pure function of (zone, s, u, world).</summary>
    float Relief(ZoneSpan zone, float s, float u, float x, float y, float road)
    {
        float a = MathF.Abs(u);
        // Read in world space, so every zone blending here sees the same terrain.
        float n = Noise.Fbm(x / 190, y / 190, Seed);
        float detail = Noise.Fbm(x / 55, y / 55, Seed + 11);
        float wild = MathF.Max(0, a - 220); // rough ground off the road's close strip
        var look = zone.Kind;
        if (look == Zone.Countryside && Landscapes.Urban(Landscapes.For(this, zone))) look = Zone.City;
        // On a circuit the city look covers everything but the water side of a shore.
        if (Circuit is { Wild: false }
            && (look is not (Zone.Lakeside or Zone.Coast) || MathF.Sign(u) != zone.LakeSide
                || zone.Across > 0 && a >= zone.Across)
            && zone.Look.GetValueOrDefault() != Scene.CityDesert) look = Zone.City;
        switch (look)
        {
            // A settlement is built up around the road, not on it: level plots
            // close in, hills only from 70 m out.
            case Zone.Village:
                if (a < 70)
                    return (detail - 0.5f) * 1.5f;
                // Hills ramp in from 70 m out over 60 m, full by 130 m.
                return ((n - 0.35f) * 22 + wild * 0.12f * n) * Amplitude
                    * Math.Clamp((a - 70) / 60f, 0, 1);
            case Zone.Forest:
                return ((n - 0.3f) * 34 + (detail - 0.5f) * 5 + wild * 0.25f * n) * Amplitude;
            case Zone.Lakeside:
                if (MathF.Sign(u) == zone.LakeSide)
                {
                    // The shore falls to the water and rises again far out.
                    float shore = MathHelper.SmoothStep(0, 1,
                        Math.Clamp(MathF.Min(s - zone.Start, zone.End - s) / 160, 0, 1));
                    // lift is relative to the road, since the relief is added on top of it. The
                    // shore settles at WaterLevel − RoadHalfWidth.
                    float lift = zone.WaterLevel - RoadHalfWidth - road;
                    float fold = Math.Clamp((a - 14) / 10, 0, 1);
                    float rise = MathF.Max(0, a - 300) * (0.25f + 0.4f * n);
                    return MathHelper.Lerp((n - 0.3f) * 20 * Amplitude, lift + rise, shore * fold);
                }
                break;
            case Zone.City:
                // Low ground close to the road, rising only well beyond it.
                if (a < 230)
                    return (detail - 0.5f) * 0.8f;
                return ((n - 0.35f) * 30 + wild * 0.2f * n) * Amplitude * Math.Clamp((a - 230) / 80, 0, 1);
            case Zone.Coast:
                if (MathF.Sign(u) == zone.LakeSide)
                {
                    if (zone.Look.GetValueOrDefault() == Scene.CityBeach)
                    {
                        // A beach: sand just above the water, then a promenade
                        // stepping down to it.
                        float one = MathHelper.SmoothStep(0, 1,
                            Math.Clamp(MathF.Min(s - zone.Start, zone.End - s) / 200, 0, 1));
                        float foot = MathHelper.Lerp(zone.WaterLevel + 0.5f - road,
                            zone.WaterLevel - 1 - road
                                - 6 * Math.Clamp((a - CityBeach) / 30, 0, 1),
                            Math.Clamp((a - CityBeach + 2) / 6, 0, 1));
                        return MathHelper.Lerp((n - 0.3f) * 20 * Amplitude,
                            MathHelper.Lerp(-0.2f, foot, Math.Clamp((a - 11) / 6, 0, 1)), one);
                    }
                    float shore = MathHelper.SmoothStep(0, 1,
                        Math.Clamp(MathF.Min(s - zone.Start, zone.End - s) / 200, 0, 1));
                    float bank = Math.Clamp((a - 10) / 30, 0, 1);
                    float water = zone.WaterLevel - 1 - bank * 6 - road;
                    // A sloping bank down to the water, not a sheer wall.
                    return MathHelper.Lerp((n - 0.3f) * 20 * Amplitude, water,
                        shore * Math.Clamp((a - 8) / 6, 0, 1));
                }
                return ((n - 0.2f) * 40 + wild * 0.35f * n) * Amplitude; // the headland the coast road clings to
            case Zone.Mountains:
                // The main relief grows over the first ZoneBlend metres out, so it starts at road
                // level.
                return ((n - 0.25f) * 50 * Math.Clamp(a / ZoneBlend, 0, 1) + (detail - 0.5f) * 8 + wild * (0.6f + 1.1f * n)) * Amplitude;
        }
        // Countryside, and a lakeside's landward side: open beside the road, rough further off.
        return ((n - 0.35f) * 24 + (detail - 0.5f) * 2.5f + wild * 0.18f * n) * Amplitude;
    }

    /// <summary>A straight, level road along world -Z.</summary>
    public static Route Flat(float length)
    {
        int n = (int)MathF.Ceiling(length / Step) + 1;
        // Length rounds up to whole steps: 101 m gives 52 samples and 102 m.
        length = (n - 1) * Step;
        var y = new float[n];
        for (int i = 0; i < n; i++) y[i] = i * Step;
        return new Route(0, TerrainKind.Flat, length, new float[n], y, new float[n], new float[n], new float[n],
            [new ZoneSpan(Zone.Countryside, 0, length, "TRACK", 0)], []);
    }

    public static Route City(City city, int seed, float length)
    {
        if (city.Real is { } map) return FromMap(city, map, seed, length);
        int n = (int)MathF.Ceiling(length / Step) + 1;
        length = (n - 1) * Step;
        float lap = city.Lap;
        // One lap past the length is laid out so stretches, crossings and corners cover the whole
        // route.
        int laps = (int)MathF.Ceiling(length / lap) + 1;
        int lapSamples = (int)(lap / Step);

        // The stretches' grades, repeated lap after lap.
        var grades = new float[Math.Max(n, lapSamples + 1)];
        var zones = new List<ZoneSpan>();
        for (int l = 0; l < laps; l++)
        {
            float r = l * lap;
            foreach (var stretch in city.Stretches)
            {
                zones.Add(new ZoneSpan(stretch.Kind, r, r + stretch.Length, stretch.Name, stretch.LakeSide, 0, stretch.Look, stretch.Across));
                for (int j = (int)(r / Step); j < Math.Min(grades.Length, (int)((r + stretch.Length) / Step)); j++)
                {
                    float t = (j * Step - r) / stretch.Length;
                    grades[j] = stretch.Grades[Math.Min(stretch.Grades.Length - 1, (int)(t * stretch.Grades.Length))];
                }
                r += stretch.Length;
            }
        }
        // Smooth the grade schedule; before the start it wraps to the end of the lap.
        int half = 15;
        var smooth = new float[n];
        for (int i = 0; i < n; i++)
        {
            float sum = 0; int count = 0;
            // The window is 31 samples (60 m). Indices before the start read from the lap's end,
            // and past the route's end the window shortens.
            for (int k = i - half; k <= Math.Min(n - 1, i + half); k++) { sum += grades[k < 0 ? k + lapSamples : k]; count++; }
            smooth[i] = sum / count;
        }

        // Height is the integral of the smoothed grade.
        var height = new float[n];
        float Lowest(float from, float to)
        {
            float low = float.MaxValue;
            for (int k = Math.Max(0, (int)(from / Step)); k <= Math.Min(n - 1, (int)(to / Step)); k++)
                low = MathF.Min(low, height[k]);
            return low;
        }
        height[0] = city.StartHeight;
        // This is the trapezoid rule on percent grades: 4 % then 6 % over 2 m add 0.1 m.
        for (int i = 1; i < n; i++) height[i] = height[i - 1] + (smooth[i - 1] + smooth[i]) / 200 * Step;

        // Water sits a fixed clearance below the lowest road along its shore.
        for (int i = 0; i < zones.Count; i++)
            if (zones[i].Kind is Zone.Lakeside or Zone.Coast)
                zones[i] = zones[i] with { WaterLevel = Lowest(zones[i].Start, zones[i].End) - 1.8f };

        // Every lap's crossings, their water below the lowest road either side.
        var rivers = new List<River>();
        for (int L = 0; L < laps; L++)
            foreach (var c in city.Crossings)
            {
                float cs = L * lap + c.At;
                if (cs - c.HalfWidth <= length)
                {
                    // Each crossing's water sits c.Below under the lowest road within 30 m either
                    // side of it.
                    float under = MathF.Min(Lowest(cs - c.HalfWidth - 30, cs - c.HalfWidth),
                        Lowest(cs + c.HalfWidth, cs + c.HalfWidth + 30));
                    rivers.Add(new River(cs, under - c.Below,
                        c.HalfWidth, 30, c.Kind, true, c.Name));
                }
            }

        // Every lap's corners; a corner sharper than 150 degrees is grouped by its lap.
        var bends = new List<Bend>();
        for (int L = 0; L < laps; L++)
            foreach (var (at, deg, radius) in city.Corners)
            {
                float h = MathHelper.ToRadians(deg);
                // Corners over 150° take their lap number as a group, so each lap's hairpins form
                // one group.
                bends.Add(new Bend(L * lap + at, Bend.LengthFor(h, radius), h, radius, MathF.Abs(deg) > 150 ? L : -1));
            }
        // The wander is zero, so a circuit turns only at its corners.
        var (px, py, heading) = Lay(n, _ => 0, bends);
        return new Route(seed, city.Terrain, length, px, py, heading, height, smooth, zones, rivers, bends) { LapLength = lap, Circuit = city };
    }

    /// <summary>A circuit from a recorded road: its own centreline and heights,
    /// carried straight on past the recording's end, with the map's ground
    /// beside it.</summary>
    static Route FromMap(City city, AlpeData.RealRoad road, int seed, float length)
    {
        int n = (int)MathF.Ceiling(length / Step) + 1;
        length = (n - 1) * Step;
        int vertices = road.X.Length; // the recorded road; beyond it, straight
        var x = new float[n]; var y = new float[n]; var height = new float[n];
        var grade = new float[n]; var heading = new float[n];
        for (int i = 0; i < n; i++)
        {
            (float x0, float y0, float rel) pt = i < vertices
                ? (road.X[i], road.Y[i], road.Height[i] - AlpeData.Base)
                : (x[i - 1] + MathF.Sin(MathF.Atan2(x[vertices - 1] - x[vertices - 2],
                    y[vertices - 1] - y[vertices - 2])) * Step,
                   y[i - 1] + MathF.Cos(MathF.Atan2(x[vertices - 1] - x[vertices - 2],
                    y[vertices - 1] - y[vertices - 2])) * Step, height[i - 1]);
            x[i] = pt.x0; y[i] = pt.y0; height[i] = pt.rel;
        }
        for (int i = 0; i < n; i++)
        {
            int a = Math.Max(0, i - 1), b = Math.Min(n - 1, i + 1);
            float h = MathF.Atan2(x[b] - x[a], y[b] - y[a]);
            // WrapAngle keeps the heading continuous past ±π, so Sample's lerp and
            // CorneringSpeeds' differences see no jump.
            if (i > 0) h = heading[i - 1] + MathHelper.WrapAngle(h - heading[i - 1]);
            heading[i] = h;
            // This is a central difference in percent, one-sided at the ends.
            grade[i] = (height[b] - height[a]) / ((b - a) * Step) * 100;
        }
        // Zones from the circuit's stretches; the last runs on to the end.
        var zones = new List<ZoneSpan>();
        float r = 0;
        foreach (var stretch in city.Stretches)
        {
            zones.Add(new ZoneSpan(stretch.Kind, r, r + stretch.Length, stretch.Name,
                stretch.LakeSide, 0, stretch.Look, stretch.Across));
            r += stretch.Length;
        }
        if (r < length)
            zones[^1] = zones[^1] with { End = length };
        // Each recorded bend becomes a 50 m bend starting 25 m before Item1, turning Item2 × π,
        // all in group 0.
        var bends = road.Virages.Select(v => new Bend(v.Item1 - 25, 50, v.Item2 * MathF.PI, 10, 0)).ToList();
        var land = AlpeData.Land;
        return new Route(seed, city.Terrain, length, x, y, heading, height, grade, zones, [], bends,
            p => land.At(p.X, p.Y) is { } m ? m - AlpeData.Base : null) { LapLength = city.Lap, Circuit = city };
    }

    public static Route Generate(int seed, TerrainKind terrain, float length)
    {
        if (Circuits.For(terrain) is { } circuit) return City(circuit, seed, length);
        var rng = new Random(seed);
        int n = (int)MathF.Ceiling(length / Step) + 1;
        length = (n - 1) * Step;

        var zones = PlanZones(rng, terrain, length);
        var grade = PlanGrades(rng, terrain, zones, n);

        // A gentle wander of the heading: three waves at different wavelengths.
        const float turn = 0.42f, wander = 0.26f, ripple = 0.1f;
        float p1 = (float)rng.NextDouble() * 10f;
        float p2 = (float)rng.NextDouble() * 10f;
        float p3 = (float)rng.NextDouble() * 10f;
        Func<float, float> wave = s =>
            turn * MathF.Sin(s / 1150f + p1) +
            wander * MathF.Sin(s / 460f + p2) +
            ripple * MathF.Sin(s / 190f + p3);

        // Heights before the geometry: the integral of the grade.
        var height = new float[n];
        height[0] = terrain == TerrainKind.Alpine ? 320 : 40;
        for (int i = 1; i < n; i++)
        {
            height[i] = height[i - 1] + (grade[i - 1] + grade[i]) / 200f * Step;
        }

        // Water sits below the lowest road along its shore, further below on a coast.
        for (int i = 0; i < zones.Count; i++)
        {
            if (zones[i].Kind is Zone.Lakeside or Zone.Coast)
            {
                int from = (int)(zones[i].Start / Step), to = Math.Min(n - 1, (int)(zones[i].End / Step));
                float water = float.MaxValue;
                for (int k = from; k <= to; k++) water = MathF.Min(water, height[k]);
                // Water sits 1.2 m under the lowest road along a lake, 2.5 m along a coast.
                zones[i] = zones[i] with { WaterLevel = water - (zones[i].Kind == Zone.Coast ? 2.5f : 1.2f) };
            }
        }

        // A river through some of the longer open zones.
        var rivers = new List<River>();
        foreach (var z in zones.Where(zn => zn.Kind is Zone.Village or Zone.Countryside or Zone.Forest && zn.Length > 600f))
        {
            // A zone keeps a river with chance 0.55, placed 30–70 % along it and never in the
            // first 150 m.
            if (rng.NextDouble() > 0.55) continue;
            float s = z.Start + z.Length * (0.3f + 0.4f * (float)rng.NextDouble());
            if (s < 150 || s > length) continue;
            int i = (int)(s / Step);
            rivers.Add(new River(s, height[i] - 5, 9, 16f, BridgeKind.Girder, true, ""));
        }
        var bends = PlanBends(new Random(seed * 31), terrain, zones, grade, rivers, length);
        while (true)
        {
            var (px, py, heading) = Lay(n, wave, bends);
            // Where two passes of the road come too close, drop the bend most to
            // blame (a whole hairpin group at once) and lay the line again.
            if (bends.Count > 0 && Clear(px, py, Spans(bends)) is { } clash)
            {
                // The culprit is the overlapping bend with the largest angle, hairpins weighted by
                // 0.1, so a single bend over about 18° goes before a hairpin group. With no
                // overlap it is the bend whose middle is nearest clash.to. Each pass removes at
                // least one bend, and with none left the test is skipped, so the loop ends.
                var both = bends.Where(b => b.End > clash.from && b.Start < clash.to).ToList();
                var culprit = both.Count > 0
                    ? both.MaxBy(b => MathF.Abs(b.Angle) * (b.Group >= 0 ? 0.1f : 1))
                    : bends.MinBy(b => MathF.Abs((b.Start + b.End) / 2 - clash.to));
                // A grouped culprit takes its whole group with it.
                bends = bends.Where(b => culprit.Group >= 0 ? b.Group != culprit.Group : b != culprit).ToList();
                continue;
            }
            var route = new Route(seed, terrain, length, px, py, heading, height, grade, zones, rivers, bends);
            // Bridges test Free, which reads the shared spans and samples built by the
            // constructor.
            route.AddBridges();
            return route;
        }
    }

    public IEnumerable<River> Bridges => _rivers.Where(r => r.Kind != BridgeKind.None);

    /// <summary>Adds a bridge at each clear crest standing well above the ground
    /// to either side of it.</summary>
    void AddBridges()
    {
        int n = _height.Length;
        int reach = 150; // samples either side that must lie no higher
        int look = 400; // samples either side searched for the lowest ground
        float last = 300; // where the last bridge ended
        var added = new List<River>();
        // i runs from reach to n − reach so the crest window stays inside the array.
        for (int i = reach; i < n - reach; i++)
        {
            float s = i * Step;
            float h = _height[i];
            if (s < 500 || s > Length - 1100) continue; // a bridge keeps off the ends
            bool crest = true;
            // A crest has no sample higher within 150 samples (300 m) either side.
            for (int k = i - reach; k <= i + reach && crest; k++) crest = _height[k] <= h;
            if (!crest) continue;
            float lo = float.MaxValue, hi = float.MaxValue;
            for (int k = Math.Max(0, i - look); k < i; k++) lo = MathF.Min(lo, _height[k]);
            for (int k = i + 1; k <= Math.Min(n - 1, i + look); k++) hi = MathF.Min(hi, _height[k]);
            // The clearance is the smaller drop to the lowest road within 800 m on each side.
            // Under 3 m there is no bridge.
            float clearance = MathF.Min(h - lo, h - hi);
            if (clearance < 3) continue;

            // The span runs out to where the road drops below a set level.
            float water = h - clearance * 0.35f;
            // The span ends where the road falls below 35 % of the clearance under the crest. The
            // half-span is 85 % of the longer side.
            int l = i, r = i;
            while (l > 0 && _height[l - 1] > water) l--;
            while (r < n - 1 && _height[r + 1] > water) r++;
            float half = MathF.Max(s - l * Step, r * Step - s) * 0.85f;
            if (half < 18 || half > LandHalfWidth) continue;
            // Bridges stand at least 700 m apart and keep 800 m from the end.
            if (s - half < last + 700 || s + half > Length - 800) continue;
            if (Noise.Cell(i, 77, Seed) > 0.55f) continue;
            // Not over a shore, and not beside a hairpin group.
            if (ZoneAt(s).Kind is Zone.Lakeside or Zone.Coast) continue;
            if (Bends.Any(b => b.Group >= 0 && b.End > s - half - 300 && b.Start < s + half + 300)) continue;
            // Clear of other stretches of road, and of any river.
            if (Free(s, 30, 60) && Free(s, -30, 60)
                && Free(s - half, 30, 40) && Free(s + half, -30, 40)
                && !_rivers.Any(river => MathF.Abs(river.S - s) < river.Reach + half + 200))
            {
                // Under 6 m of clearance it is an arch, capped at a 70 m half-span. Under 11 m it
                // is a viaduct, otherwise a girder.
                var kind = clearance < 6 ? BridgeKind.Arch : clearance < 11 ? BridgeKind.Viaduct : BridgeKind.Girder;
                if (kind == BridgeKind.Arch) half = MathF.Min(half, 70);
                bool onPier = kind != BridgeKind.Viaduct || Noise.Cell(i, 78, Seed) < 0.5f;
                float depth = kind switch { BridgeKind.Arch => 6, BridgeKind.Viaduct => 16, _ => 28 };
                float floor = h;
                for (int k = l; k <= r; k++) floor = MathF.Min(floor, _height[k]);
                // The bottom is the lower of the span's lowest road and the kind's depth under the
                // crest, 2 m deeper on piers.
                float bottom = MathF.Min(floor, h - depth) - (onPier ? 2 : 0);
                string name = BridgeNames[(int)(Noise.Cell(i, 79, Seed) * BridgeNames.Length) % BridgeNames.Length];
                added.Add(new River(s, bottom, half * 0.8f, half * 0.2f + 12f, kind, onPier, name));
                last = s + half;
            }
        }
        // Added after the loop: Free reads the river list while it runs.
        _rivers.AddRange(added);
    }

    /// <summary>Bends to lay: hairpin groups up the steep mountain climbs, then
    /// single bends (with a returning bend where needed) by zone character.</summary>
    static List<Bend> PlanBends(Random rng, TerrainKind terrain, List<ZoneSpan> zones, float[] grade, List<River> rivers, float length)
    {
        float Deg(float d) => MathHelper.ToRadians(d);
        float R(float a, float b) => a + (float)rng.NextDouble() * (b - a);
        var bends = new List<Bend>();
        var busy = new List<(float from, float to)>(); // every reserved span
        // A span is open if it starts past 250 m, ends 150 m before the end, overlaps nothing
        // reserved, and keeps 150 m from every river.
        bool Open(float from, float to) => from > 250 && to < length - 150
            && !busy.Any(b => from < b.to && to > b.from)
            && !rivers.Any(r => r.S > from - 150 && r.S < to + 150);
        int group = 0;
        bool alpine = terrain == TerrainKind.Alpine;
        if (terrain is TerrainKind.Hilly or TerrainKind.Alpine)
        {
            foreach (var zone in zones.Where(z => z.Kind == Zone.Mountains))
            {
                int i = (int)((zone.Start + 150) / Step), stop = Math.Min(grade.Length - 1, (int)((zone.End - 150) / Step));
                while (i < stop)
                {
                    if (MathF.Abs(grade[i]) < 4) { i++; continue; }
                    int start = i, sign = Math.Sign(grade[i]);
                    while (i < stop && grade[i] * sign >= 4) i++;
                    float from = start * Step, to = i * Step;
                    if (to - from < (alpine ? 500 : 900)) continue; // too short to climb in hairpins
                    float dir = rng.Next(2) == 0 ? -1 : 1;
                    float s = from + RunIn - 200 + R(0, 150);
                    do
                    {
                        float r = R(17, 24);
                        float arc = Bend.LengthFor(MathF.PI, r);
                        // An even count of alternating ±π hairpins, so a group ends on the heading
                        // it began with.
                        int count = alpine ? rng.Next(3, 6) * 2 : rng.Next(1, 3) * 2;
                        var legs = new List<float>();
                        float Total() => count * arc + legs.Take(count - 1).Sum();
                        for (int k = 0; k < count - 1; k++)
                            legs.Add(alpine ? R(80, 200) : R(110, 250));
                        // Hairpins are dropped in pairs until the group fits before the climb's
                        // end less 60 m. If even two do not fit, the climb takes no more
                        // groups.
                        while (count > 2 && s + Total() > to - 60f) { count -= 2; }
                        if (s + Total() > to - 60f) break;
                        if (Open(s - RunIn, s + Total() + 60f))
                        {
                            busy.Add((s - RunIn, s + Total() + 60f));
                            float d = dir, at = s;
                            for (int k = 0; k < count; k++)
                            {
                                bends.Add(new Bend(at, arc, d * MathF.PI, r, group));
                                at += arc + (k < count - 1 ? legs[k] : 0);
                                d = -d;
                            }
                            group++;
                        }
                        // On non-Alpine terrain the body runs once, giving at most one group per
                        // climb.
                        s += Total() + 60f + RunIn + R(0, 300);
                    } while (alpine);
                }
            }
        }
        float turned = 0;
        for (float s = 300; s < length - 300;)
        {
            var zone = zones.First(z => s < z.End);
            // No bends along a shore.
            if (zone.Kind is Zone.Lakeside or Zone.Coast) { s = zone.End + 100; continue; }
            var (lead, maxDeg, radius) = zone.Kind switch
            {
                Zone.Village => (R(150, 350), Deg(R(50, 90)), R(22, 40)),
                Zone.City => (R(200, 450), Deg(R(80, 95)), R(28, 45)),
                Zone.Mountains => (R(120f, 350), Deg(R(50, 135f)), R(28, 70)),
                Zone.Forest => terrain == TerrainKind.Flat
                    ? (R(300, 700), Deg(R(25, 70)), R(80, 220))
                    : (R(170, 450), Deg(R(35, 100)), R(45, 160)),
                _ => terrain == TerrainKind.Flat
                    ? (R(350, 800), Deg(R(25, 65)), R(100, 260))
                    : (R(220, 550), Deg(R(30, 90)), R(55, 200)),
            };
            // s advances by lead even when the span is taken, so the loop always ends.
            s += lead;
            // Turn back once the road has turned far one way.
            float angle = (MathF.Abs(turned) > Deg(20) ? -MathF.Sign(turned) : rng.Next(2) == 0 ? -1 : 1) * maxDeg;
            float arc = Bend.LengthFor(angle, radius);
            // If this bend would leave the road more than 50° off, a returning bend follows. It
            // turns 80–100 % of the angle, after a straight of 60 to 200 m.
            bool stacks = MathF.Abs(turned + angle) > Deg(50);
            float gap = R(60f, 200);
            float back = radius * R(0.9f, 1.2f);
            float reverse = -angle * R(0.8f, 1);
            float backArc = Bend.LengthFor(reverse, back);
            float end = s + arc + (stacks ? gap + backArc : 0);
            if (Open(s - 30, end + 30))
            {
                bends.Add(new Bend(s, arc, angle, radius, -1));
                busy.Add((s - 30, end + 30));
                if (stacks) bends.Add(new Bend(s + arc + gap, backArc, reverse, back, -1));
                turned += angle + (stacks ? reverse : 0);
                s = end;
            }
        }
        // Lay and Spans need bends in order of start, and hairpins and single bends were added
        // separately.
        bends.Sort((p, q) => p.Start.CompareTo(q.Start));
        return bends;
    }

    static (float[] x, float[] y, float[] heading) Lay(int n, Func<float, float> wave, List<Bend> bends)
    {
        // The wander holds still through each hairpin group and its approach.
        var windows = bends.Where(b => b.Group >= 0).GroupBy(b => b.Group)
            .Select(g => (from: g.Min(b => b.Start) - RunIn, to: g.Max(b => b.End) + 60f)).ToList();
        var x = new float[n];
        var y = new float[n];
        var heading = new float[n];
        float row = 0, yaw = 0;
        int b = 0;
        for (int j = 0; j < n; j++)
        {
            float s = j * Step;
            // row stops inside each hairpin group's window, from RunIn before to 60 m after.
            // There the heading changes only by the group's bends.
            if (j > 0 && !windows.Any(w => s > w.from && s <= w.to))
                row += Step;
            while (b < bends.Count && bends[b].End <= s) yaw += bends[b++].Angle;
            float within = 0;
            for (int k = b; k < bends.Count && bends[k].Start < s; k++)
                within += bends[k].HeadingAt(s);
            // Heading is the wander at row, plus every finished bend's whole angle, plus the
            // HeadingAt(s) of each bend in progress.
            heading[j] = wave(row) + yaw + within;
            if (j == 0) continue;
            // Step along the heading at the segment's midpoint.
            float mid = (heading[j - 1] + heading[j]) / 2;
            x[j] = x[j - 1] + MathF.Sin(mid) * Step;
            y[j] = y[j - 1] + MathF.Cos(mid) * Step;
        }
        return (x, y, heading);
    }

    /// <summary>Route spans around tight bends (and hairpin groups) where the
    /// road may come back near itself, sorted by start.</summary>
    static List<(float from, float to)> Spans(IReadOnlyList<Bend> bends)
    {
        var spans = new List<(float from, float to)>();
        foreach (var set in bends.Where(b => b.Radius < MinBendRadius)
                     .GroupBy(b => b.Group < 0 ? -1 - (int)b.Start : b.Group))
        {
            float first = set.Min(b => b.Start);
            float last = set.Max(b => b.End);
            // The margin grows by the longest straight inside a group or by the group's whole
            // extent, whichever is more. A lone 100 m bend gets 420 + 100 + 100 = 620 m either
            // side. A group also gets RunIn before it.
            float longest = set.Count() > 1 ? set.Zip(set.Skip(1), (a, b) => b.Start - a.End).Max() : 0;
            float margin = LandHalfWidth + MathF.Max(longest, last - first) + 100;
            spans.Add((first - margin - (set.Count() > 1 ? RunIn : 0), last + margin));
        }
        spans.Sort();
        return spans;
    }

    /// <summary>The first pair of route positions where the road comes too close
    /// to itself, or null. Outside the shared spans, two stretches may not come
    /// near each other at all.</summary>
    static (float from, float to)? Clear(float[] x, float[] y, List<(float from, float to)> spans)
    {
        bool Together(float a, float r) =>
            spans.Any(sp => a >= sp.from && a <= sp.to && r >= sp.from && r <= sp.to);
        // Every 8th sample (16 m) is binned into 128 m cells, and ±6 cells covers the 700 m test
        // distance.
        const float cell = 128, span = 700;
        const int stride = 8;
        int reach = (int)MathF.Ceiling(span / cell);
        var cells = new Dictionary<(int x, int y), List<int>>();
        for (int i = 0; i < x.Length; i += stride)
        {
            var key = ((int)MathF.Floor(x[i] / cell), (int)MathF.Floor(y[i] / cell));
            if (!cells.TryGetValue(key, out var group)) cells[key] = group = [];
            group.Add(i);
        }
        for (int i = 0; i < x.Length; i += stride)
        {
            var cx = (int)MathF.Floor(x[i] / cell);
            var cy = (int)MathF.Floor(y[i] / cell);
            for (int gx = cx - reach; gx <= cx + reach; gx++)
                for (int gy = cy - reach; gy <= cy + reach; gy++)
                    if (cells.TryGetValue((gx, gy), out var group))
                        foreach (int j in group)
                            if (j > i)
                            {
                                var d = MathF.Sqrt((x[i] - x[j]) * (x[i] - x[j])
                                                 + (y[i] - y[j]) * (y[i] - y[j]));
                                var separation = (j - i) * Step;
                                // There are two kinds of clash. One is points under 13 m apart
                                // with more than 60 m of road between them. The other is
                                // points within 700 m whose road distance exceeds 1.6 d + 100,
                                // outside a shared span. At d = 300 that allows 580 m of road
                                // between them.
                                if (d < 13 && separation > 60f
                                    || d < span && separation > 1.6f * d + 100
                                                && !Together(i * Step, j * Step))
                                    return (i * Step, j * Step);
                            }
        }
        return null;
    }

    /// <summary>Cornering speed per sample: v = sqrt(grip / curvature), capped at
    /// 40 m/s, then lowered so the car can brake down to each corner ahead.</summary>
    static float[] CorneringSpeeds(float[] heading)
    {
        var v = new float[heading.Length];
        for (int i = 0; i < v.Length; i++)
        {
            // Curvature is a central difference of heading over two steps. A 20 m radius gives k =
            // 0.05 and v = √(6 / 0.05) ≈ 11 m/s. Below 1e-4 (radius over 10 km) the cap of 40
            // applies.
            float k = MathF.Abs(heading[Math.Min(i + 1, v.Length - 1)] - heading[Math.Max(i - 1, 0)]) / (2 * Step);
            v[i] = k < 1e-4f ? 40 : MathF.Min(40, MathF.Sqrt(CorneringGrip / k));
        }
        // Walking backwards, v² = v_next² + 2·Braking·Step caps each sample at what can still
        // brake to the next. 11 m/s ahead allows √(121 + 12) ≈ 11.5 m/s here.
        for (int i = v.Length - 2; i >= 0; i--)
            v[i] = MathF.Min(v[i], MathF.Sqrt(v[i + 1] * v[i + 1] + 2 * Braking * Step));
        return v;
    }

    /// <summary>The fastest the road allows at route position <paramref name="s"/>;
    /// 40 m/s beyond either end.</summary>
    public float MaxSpeedAt(float s) => s < 0 || s > Length ? 40 : Sample(_maxSpeed, s);

    /// <summary>A sequence of zones, each a different kind from the one before,
    /// drawn by the terrain's weights.</summary>
    private static List<ZoneSpan> PlanZones(Random rng, TerrainKind terrain, float length)
    {
        var mix = terrain switch
        {
            TerrainKind.Hilly => new[] {(Zone.Mountains, 2), (Zone.Forest, 3), (Zone.Village, 2),
                                        (Zone.Lakeside, 2), (Zone.Countryside, 3), (Zone.City, 2), (Zone.Coast, 2)},
            TerrainKind.Alpine => new[] {(Zone.Mountains, 5), (Zone.Forest, 3), (Zone.Village, 2),
                                         (Zone.Lakeside, 1), (Zone.Countryside, 1)},
            _ => new[] {(Zone.Countryside, 4), (Zone.Forest, 3), (Zone.Village, 2),
                (Zone.Lakeside, 2), (Zone.City, 2), (Zone.Coast, 2)},
        };

        var list = new List<ZoneSpan>();
        var seen = new HashSet<string>();
        float s = 0;
        // The first zone is always a village.
        var previous = Zone.Village; // the route starts in a village
        while (s < length)
        {
            float len = previous switch
            {
                Zone.Village => 500 + (float)rng.NextDouble() * 400,
                Zone.Mountains => 2500 + (float)rng.NextDouble() * 2500,
                Zone.Lakeside => 1400 + (float)rng.NextDouble() * 1400,
                Zone.City => 1500 + (float)rng.NextDouble() * 1200,
                Zone.Coast => 2000 + (float)rng.NextDouble() * 1800,
                _ => 1500 + (float)rng.NextDouble() * 2000,
            };
            var names = ZoneNames[previous];
            string name = names[rng.Next(names.Length)];
            // There are up to four redraws for an unused name, after which a repeat stands.
            for (int tries = 0; tries < 4 && !seen.Add(name); tries++) name = names[rng.Next(names.Length)];
            list.Add(new ZoneSpan(previous, s, s + len, name, rng.Next(2) == 0 ? -1 : 1));
            s += len;

            // The next zone is never the same kind as this one.
            int totalWeight = mix.Where(c => c.Item1 != previous).Sum(c => c.Item2);
            int roll = rng.Next(totalWeight);
            foreach (var (zone, weight) in mix.Where(c => c.Item1 != previous))
            {
                if ((roll -= weight) < 0) { previous = zone; break; }
            }
        }
        // The last zone runs at least 2000 m past the end.
        list[^1] = list[^1] with { End = MathF.Max(list[^1].End, length + 2000) };
        return list;
    }

    /// <summary>Grade per sample: runs of constant grade by terrain and zone,
    /// kept between a ceiling and a floor, smoothed, and flat along lakes.</summary>
    static float[] PlanGrades(Random rng, TerrainKind terrain, List<ZoneSpan> zones, int n)
    {
        float R(float a, float t) => a + (float)rng.NextDouble() * (t - a);
        var grades = new float[n];
        float s = 0, height = 0;
        bool up = rng.Next(2) == 0;
        int z = 0;
        while (s < n * Step)
        {
            while (z < zones.Count - 1 && s >= zones[z].End) z++;
            var zone = zones[z].Kind;
            float len, grade;
            switch (terrain)
            {
                case TerrainKind.Flat:
                    len = R(400, 1200);
                    grade = Math.Clamp(R(-1, 1), -1.2f, 1.2f);
                    break;
                case TerrainKind.Rolling:
                    len = R(250, 800);
                    grade = (up ? 1 : -1) * R(0.5f, 4);
                    break;
                case TerrainKind.Hilly:
                    len = zone == Zone.Mountains ? R(800, 2000) : R(400, 1400);
                    grade = (up ? 1 : -1) * (zone == Zone.Mountains ? R(4, 8) : R(1, 6.5f));
                    break;
                default: // Alpine sustains climbs into the mountains
                    len = zone == Zone.Mountains ? R(1500, 4000) : R(400, 1500);
                    grade = (up ? 1 : -1) * (zone == Zone.Mountains ? R(5, 9) : R(1, 6));
                    break;
            }
            // A run stops at its zone's end but is at least 50 m long.
            len = MathF.Min(len, MathF.Max(zones[z].End - s, 50));
            float ceiling = terrain == TerrainKind.Alpine ? 1500 : 420;
            // height here is relative to the start. A run that would pass the ceiling turns down,
            // and one that would pass the floor turns up.
            if (height + grade / 100 * len > ceiling) grade = -MathF.Abs(grade);
            if (height + grade / 100 * len < (terrain == TerrainKind.Alpine ? -250 : -30)) grade = MathF.Abs(grade);
            // Level along a lake, gentle through a village, a city or along a coast.
            if (zone == Zone.Lakeside) grade = 0;
            else if (zone == Zone.Village) grade = Math.Clamp(grade, -3, 3);
            else if (zone is Zone.City or Zone.Coast) grade = Math.Clamp(grade, -2, 2);
            // After a descent the next run climbs. After a climb it climbs again with chance 0.3.
            up = grade < 0 || rng.NextDouble() < 0.3;
            for (int i = (int)(s / Step); i < Math.Min(n, (int)((s + len) / Step)); i++) grades[i] = grade;
            height += grade / 100 * len;
            s += len;
        }
        var smoothed = grades;
        // Three passes of a 71-sample (142 m) box filter round the grade changes.
        for (int pass = 0; pass < 3; pass++) smoothed = MovingAverage(smoothed, 35);
        // Lakes are levelled after smoothing, 220 m in from each end, so the ramps into them keep
        // their smoothed grade.
        foreach (var lake in zones.Where(zn => zn.Kind == Zone.Lakeside))
            for (int i = (int)((lake.Start + 220) / Step); i < Math.Min(n, (int)((lake.End - 220) / Step)); i++)
                smoothed[i] = 0;
        return smoothed;
    }

    static float[] MovingAverage(float[] values, int half)
    {
        var result = new float[values.Length];
        double sum = 0; int added = 0, first = 0, next = -1;
        for (int i = 0; i < values.Length; i++)
        {
            // This is a running sum over a sliding window. Near the ends the window is cut short
            // and averages fewer samples.
            while (next < Math.Min(values.Length - 1, i + half)) { sum += values[++next]; added++; }
            while (first < i - half) { sum -= values[first++]; added--; }
            result[i] = (float)(sum / added);
        }
        return result;
    }

    List<Climb> FindClimbs()
    {
        var list = new List<Climb>();
        for (int i = 0; i < _grade.Length; )
        {
            if (_grade[i] < 2) { i++; continue; }
            int start = i, flat = 0;
            // A climb ends after 30 samples (60 m) below 2 %, and those samples are then taken off
            // its end.
            while (i < _grade.Length && flat < 30) { flat = _grade[i] < 2 ? flat + 1 : 0; i++; }
            int end = Math.Min(_grade.Length - 1, i - flat);
            float length = (end - start) * Step;
            float rise = _height[end] - _height[start];
            // A climb is kept if it is at least 400 m long and averages over 3 %. 600 m rising 24
            // m is 4 % and counts.
            if (length >= 400f && rise / length > 0.03f && start * Step < Length)
                list.Add(new Climb(start * Step, length, rise));
        }
        return list;
    }

    static readonly Dictionary<Zone, string[]> ZoneNames = new()
    {
        // Generic place names only.
        [Zone.Countryside] = ["OPEN FIELDS", "FARMLAND", "GREEN MEADOWS", "HAY COUNTRY", "WINDY PLAINS"],
        [Zone.Forest] = ["PINE FOREST", "DARK WOODS", "BIRCH GROVE", "DEER FOREST", "OLD OAKS"],
        [Zone.Village] = ["OAKBY", "MILLBROOK", "STONEHAM", "LINDHOLM", "ASHFORD", "BAKKEBY", "ROSENDAL", "KILDEVANG"],
        [Zone.Lakeside] = ["BLUE LAKE", "MIRROR LAKE", "SWAN LAKE", "SILVER WATER"],
        [Zone.Mountains] = ["HIGH PASS", "EAGLE RIDGE", "STONE PEAKS", "COLD SUMMIT", "GIANT STEPS"],
        [Zone.City] = ["NEW HAVEN", "METRO CITY", "PORT ROYAL", "NORDBY", "STEELTOWN", "RIVERTON"],
        [Zone.Coast] = ["SEA VIEW", "WHITE CLIFFS", "GULL BAY", "SANDY SHORE", "STORM COAST"],
    };

    static readonly string[] BridgeNames = ["HIGH BRIDGE", "KING'S BRIDGE", "GOLDEN SPAN", "OLD MILL BRIDGE",
        "STONE BRIDGE", "GREAT BELT", "SKY BRIDGE", "IRON BRIDGE", "EAGLE CROSSING", "RIVER SPAN",
        "HARBOUR BRIDGE", "VALLEY VIADUCT"];
}

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace PelveRen.Arcade.Games.PixelSprint;

/// <summary>A position on the circuit.</summary>
/// <param name="Index">The nearest sample.</param>
/// <param name="S">Distance along the track from the start line, in metres.</param>
/// <param name="Lateral">Signed metres from the centre line; positive is left.</param>
public readonly record struct TrackPosition(int Index, float S, float Lateral);

/// <summary>Elevation change to add over a stretch of the circuit.</summary>
/// <param name="From">Control-point index where the change begins.</param>
/// <param name="To">Control-point index where it ends. An index past the last control point runs to the end of the lap.</param>
/// <param name="GradePercent">Rise per 100 m of run along the road. Negative descends.</param>
public readonly record struct Hill(int From, int To, float GradePercent);

/// <summary>
/// A closed racing circuit. All simulation works in world coordinates over a
/// dense centre line; the output window is rendered from whatever part of that
/// line falls inside it.
/// </summary>
public sealed class Track
{
    public string Name { get; }

    /// <summary>Half the width of the tarmac.</summary>
    public const float RoadHalfWidth = 6f;
    public float Length { get; }
    public Vector2 Min { get; }
    public Vector2 Max { get; }

    /// <summary>Width of the curb beside the tarmac, world metres.</summary>
    public const float CurbWidth = 1f;

    /// <summary>Sample-to-sample spacing along the road, metres.</summary>
    public const float Spacing = 0.5f;
    public IReadOnlyList<Vector2> Samples => _points;
    public IReadOnlyList<Vector2> SampleTangents => _tangents;

    /// <summary>Metres climbed over the lap.</summary>
    public float Climb { get; }

    /// <summary>The steepest grade on the circuit, percent.</summary>
    public float MaxGrade { get; }

    /// <summary>
    /// Grade at or above which the road goes dark red. Physics has several
    /// bands (see <see cref="PhysicsLab"/>); this one is the classic "hill!"
    /// threshold.
    /// </summary>
    public const float SteepGrade = 8f;

    /// <summary>Perpendicular distance from the centre line to the barrier.</summary>
    public const float WallDistance = 11.5f;

    /// <summary>Thickness of the band at the start/finish line drawn as stripes,
    /// world metres.</summary>
    public const float WallThickness = 1.6f;
    private readonly Vector2[] _points;
    private readonly Vector2[] _tangents;
    private readonly float[] _elevation;
    private readonly (float From, float To, float Grade)[] _hills;

    /// <summary>The pit lane beside the road and its stalls.</summary>
    public const int PitSpots = 6;
    public const float PitSpotSpacing = 7f;
    public const float PitLateral = 9f;
    public const float PitLength = 44f;

    private const int SmoothPasses = 3;

    /// <summary>Samples averaged on each side per smoothing pass.</summary>
    private const int SmoothRadius = 20;

    /// <summary>Distance along the circuit to the mouth of the pit lane.</summary>
    public float PitStart { get; }

    /// <summary>−1 or 1, to the right or left of the direction of travel.</summary>
    public int PitSide { get; }

    /// <summary>The distance along the circuit where stall <paramref name="spot"/> is.</summary>
    public float PitSpotS(int spot)
        => Wrap(PitStart + 1f + PitSpotSpacing * (spot + 0.5f));

    /// <summary>The world position of stall <paramref name="spot"/>.</summary>
    public Vector2 PitSpotPosition(int spot)
        => PointAt(PitSpotS(spot))
           + NormalAt(PitSpotS(spot)) * PitSide * PitLateral;

    /// <summary>How far ahead <paramref name="to"/> is of <paramref name="from"/> on
    /// the loop: a number 0..Length.</summary>
    public float Ahead(float from, float to) => Wrap(to - from);

    private readonly Dictionary<(int, int), List<int>> _grid = new();

    public Track(string name, Vector2[] controlPoints, Hill[] hills)
    {
        Name = name;
        (_points, Length, float[] controlS) = Resample(controlPoints);
        // Hill indices become distances along the lap; From must index a real control point, while
        // To may run past the last one to reach Length. Descents are rescaled before use.
        _hills = BalanceHills(hills.Select(h => (
            controlS[h.From],
            h.To >= controlPoints.Length ? Length : controlS[h.To],
            h.GradePercent)));

        _tangents = new Vector2[_points.Length];
        for (int i = 0; i < _points.Length; i++)
        {
            // A central difference across both neighbours, wrapped at both ends because the loop
            // is closed. Two coincident neighbours give a zero vector and a NaN tangent.
            Vector2 d = _points[(i + 1) % _points.Length]
                        - _points[(i + _points.Length - 1) % _points.Length];
            _tangents[i] = Vector2.Normalize(d);
        }

        _elevation = new float[_points.Length];
        // Elevation starts at zero on the start line and integrates grade per sample: 5% over 0.5
        // m adds 0.025 m.
        for (int i = 1; i < _points.Length; i++)
        {
            float g = GradeAt(i * Spacing);
            _elevation[i] = _elevation[i - 1] + g / 100f * Spacing;
            if (g > 0) Climb += g / 100f * Spacing;
            MaxGrade = Math.Max(MaxGrade, g);
        }

        // This padding is wider than the 13.1 m past which Shade draws plain grass, so the road
        // and barrier always fit inside Min..Max.
        const float view = 14.1f;
        Min = new Vector2(_points.Min(p => p.X), _points.Min(p => p.Y)) - new Vector2(view);
        Max = new Vector2(_points.Max(p => p.X), _points.Max(p => p.Y)) + new Vector2(view);

        // Samples are bucketed into Cell-sized squares. A 3×3 neighbourhood spans at least one
        // cell width in every direction, so any sample within 14 m of a query is found.
        for (int i = 0; i < _points.Length; i++)
        {
            (int, int) cell = CellOf(_points[i]);
            if (!_grid.TryGetValue(cell, out var list)) _grid[cell] = list = [];
            list.Add(i);
        }

        (PitStart, PitSide) = PlacePit();
    }

    /// <summary>
    /// Picks the least-turning stretch in the first half of the lap for the pit,
    /// and the side of the road it sits on from the direction the circuit winds.
    /// </summary>
    private (float S, int Side) PlacePit()
    {
        int n = _points.Length;
        // Shoelace sum. Its sign gives the winding, and flipping the side with it always puts the
        // pit on the inside of the loop.
        float signedArea = 0f;
        for (int i = 0; i < n; i++)
        {
            Vector2 a = _points[i], b = _points[(i + 1) % n];
            signedArea += a.X * b.Y - b.X * a.Y;
        }
        int side = signedArea > 0 ? 1 : -1;

        // Turning between neighbouring samples, summed over the pit's length below.
        var turn = new float[n];
        // The clamp guards against float dot products slightly above 1, which would make Acos
        // return NaN.
        for (int i = 0; i < n; i++)
            turn[i] = MathF.Acos(Math.Clamp(Vector2.Dot(_tangents[i],
                _tangents[(i + 1) % n]), -1f, 1f));
        // For example, 44 m / 0.5 m gives 88 samples of turning per candidate.
        int chord = (int)(PitLength / Spacing);

        float bestTurn = float.MaxValue, bestS = 6f;
        // Candidates start 6 m past the line and step 1 m up to half a lap. On a lap shorter than
        // 12 m, 6 m is kept as the default.
        for (float s = 6f; s < Length * 0.5f; s += 1f)
        {
            int i = (int)(s / Spacing);
            float signed = 0f;
            for (int k = 0; k < chord; k++)
                signed += turn[(i + k) % n];

            // A small distance term breaks ties in favour of the earlier stretch.
            float score = signed + s * 0.002f;
            if (score < bestTurn) { bestTurn = score; bestS = s; }
        }

        return (bestS, side);
    }

    /// <summary>The pit stretch's total turning, accumulated a sample at a time the
    /// way everything else reads the road.</summary>
    public float PitTurning()
    {
        float turning = 0f;
        for (float s = PitStart; s < PitStart + PitLength; s += Spacing)
            turning += MathF.Acos(Math.Clamp(Vector2.Dot(
                TangentAt(s), TangentAt(s + Spacing)), -1f, 1f));
        return turning;
    }

    /// <summary>The distance along the circuit, folded into 0..Length.</summary>
    public float Wrap(float s) => (s % Length + Length) % Length;

    public Vector2 PointAt(float s)
    {
        float f = Wrap(s) / Spacing;
        // The extra modulo covers f rounding up to the sample count. The last sample interpolates
        // toward the first.
        int i = (int)f % _points.Length;
        return Vector2.Lerp(_points[i], _points[(i + 1) % _points.Length], f - (int)f);
    }

    public Vector2 TangentAt(float s)
    {
        float f = Wrap(s) / Spacing;
        int i = (int)f % _tangents.Length;
        return Vector2.Normalize(
            Vector2.Lerp(_tangents[i], _tangents[(i + 1) % _tangents.Length], f - (int)f));
    }

    public Vector2 NormalAt(float s)
    {
        Vector2 t = TangentAt(s);
        // This is the left-hand normal, matching the positive-left sign of TrackPosition.Lateral.
        return new Vector2(-t.Y, t.X);
    }

    public float GradeAt(float s)
    {
        float p = Wrap(s);
        float total = 0f;
        foreach (var h in _hills)
        {
            // Each end blends over HillRamp, centred on it: rise is 0 at From−5 m and 1 at From+5
            // m. Hills are not wrapped, so none carries past the start line, and overlapping hills
            // add.
            float rise = Smooth((p - h.From) / HillRamp + 0.5f);
            float fade = Smooth((h.To - p) / HillRamp + 0.5f);
            total += h.Grade * rise * fade;
        }
        return total;
    }

    /// <summary>
    /// Scales the descents so that together they drop as far as the climbs rise;
    /// climbs are left as drawn.
    /// </summary>
    private static (float From, float To, float Grade)[] BalanceHills(IEnumerable<(float From, float To, float Grade)> hills)
    {
        var list = hills.ToList();
        // Each hill is weighted by run × grade. For example, 100 m at 6% (600) against 200 m at
        // −2% (400) gives k = 1.5, so the descent becomes −3%. With no climbs or no descents
        // nothing changes. The ramps are ignored, so the balance is approximate.
        float up = list.Where(h => h.Grade > 0).Sum(h => (h.To - h.From) * h.Grade);
        float down = list.Where(h => h.Grade < 0).Sum(h => (h.To - h.From) * -h.Grade);
        float k = up > 0 && down > 0 ? up / down : 1f;
        return list.Select(h => (h.From, h.To, h.Grade < 0 ? h.Grade * k : h.Grade)).ToArray();
    }

    /// <summary>The tint each run of the colour coding is blended towards.</summary>
    public static readonly Color UphillColor = new(176, 116, 56);
    public static readonly Color SteepColor = new(150, 36, 36);
    public static readonly Color DownhillColor = new(56, 96, 176);

    /// <summary>
    /// A patch of road re-toned by the grade under it: orange as the surface
    /// angles upward, red from <see cref="SteepGrade"/>, blue downhill. The tint
    /// reaches at most <paramref name="strength"/>.
    /// </summary>
    public static Color HillTint(Color road, float grade, float strength = 0.75f)
    {
        // Steep is tested before the general uphill case. Tint grows as grade/5 (2% gives 0.4) up
        // to strength, and ±0.3% stays untinted.
        if (grade >= SteepGrade) return Color.Lerp(road, SteepColor, strength);
        if (grade > 0.3f) return Color.Lerp(road, UphillColor, Math.Min(grade / 5f, strength));
        if (grade < -0.3f) return Color.Lerp(road, DownhillColor, Math.Min(-grade / 5f, strength));
        return road;
    }

    /// <summary>Elevation in metres above the start line.</summary>
    public float ElevationAt(float s) => _elevation[(int)(Wrap(s) / Spacing) % _elevation.Length];

    /// <summary>Where a world position lies relative to the centre line.</summary>
    /// <param name="hint">A previous <see cref="TrackPosition.Index"/>; when given,
    /// only the 40 samples either side of it are searched.</param>
    public TrackPosition Locate(Vector2 p, int hint = -1)
    {
        int best = -1;
        float bestDist = float.MaxValue;

        if (hint >= 0)
        {
            // The window is ±40 samples, 20 m each way, with no fallback. A car that moved further
            // gets the nearest sample inside the window.
            for (int d = -40; d <= 40; d++)
            {
                int i = (hint + d + _points.Length) % _points.Length;
                float dist = Vector2.DistanceSquared(p, _points[i]);
                if (dist < bestDist) { bestDist = dist; best = i; }
            }
        }
        else
        {
            best = NearestInGrid(p, out bestDist);
            // The query is farther than the grid reaches, so it falls back to scanning every
            // sample.
            if (best < 0)
                for (int i = 0; i < _points.Length; i++)
                {
                    float dist = Vector2.DistanceSquared(p, _points[i]);
                    if (dist < bestDist) { bestDist = dist; best = i; }
                }
        }

        Vector2 offset = p - _points[best];
        Vector2 tangent = _tangents[best];
        float along = Vector2.Dot(offset, tangent);
        // A 2D cross product, positive to the left. Along lets S vary smoothly between samples.
        float lateral = tangent.X * offset.Y - tangent.Y * offset.X;

        // Wrap is needed because along can push sample 0 below zero or the last sample past
        // Length.
        return new TrackPosition(best, Wrap(best * Spacing + along), lateral);
    }

    /// <summary>The nearest centre-line sample in the 3×3 cell neighbourhood, by
    /// squared distance, or −1 when there is none.</summary>
    private int NearestInGrid(Vector2 p, out float bestDist)
    {
        bestDist = float.MaxValue;
        int best = -1;
        (int cx, int cy) = CellOf(p);
        for (int ox = -1; ox <= 1; ox++)
        for (int oy = -1; oy <= 1; oy++)
            if (_grid.TryGetValue((cx + ox, cy + oy), out var indices))
                foreach (int i in indices)
                {
                    float dist = Vector2.DistanceSquared(p, _points[i]);
                    if (dist < bestDist) { bestDist = dist; best = i; }
                }
        return best;
    }

    private static (int, int) CellOf(Vector2 p)
        => ((int)MathF.Floor(p.X / Cell), (int)MathF.Floor(p.Y / Cell));

    private const float Cell = 14f;
    private const float HillRamp = 10f;
    private static float Smooth(float x)
    {
        x = Math.Clamp(x, 0f, 1f);
        return x * x * (3f - 2f * x);
    }

    /// <summary>
    /// Catmull–Rom through the control points, so corners are curves rather than
    /// kinks, then points are snapped to <see cref="Spacing"/> so that distance
    /// along the circuit is meaningful for position and draft thresholds.
    /// </summary>
    private static (Vector2[] Points, float Length, float[] ControlS) Resample(Vector2[] control)
    {
        int n = control.Length;
        var dense = new List<Vector2>();
        for (int i = 0; i < n; i++)
        {
            Vector2 p0 = control[(i - 1 + n) % n];
            Vector2 p1 = control[i];
            Vector2 p2 = control[(i + 1) % n];
            Vector2 p3 = control[(i + 2) % n];
            for (int k = 0; k < 60; k++)
                dense.Add(Vector2.CatmullRom(p0, p1, p2, p3, k / 60f));
        }

        var (uniform, cumulative, scale) = ResampleClosed(dense);
        // controlS holds each control point's fraction of the lap (0..1). That fraction survives
        // smoothing and is scaled by the final length below. Index i*60 is exact because
        // Catmull–Rom at t = 0 returns p1.
        float rawLength = uniform.Length * Spacing;

        float[] controlS = Enumerable.Range(0, n)
            .Select(i => cumulative[i * 60] / scale / rawLength)
            .ToArray();

        var smoothed = uniform;
        // Each pass averages 41 samples, 10 m either side, pulling corners inward.
        for (int pass = 0; pass < SmoothPasses; pass++)
            smoothed = BoxSmooth(smoothed, SmoothRadius);

        // The smoothing shortens and shifts corners away from their control
        // points, so radii and lengths below describe what is actually driven,
        // not the drawn spline.
        var (final, _, _) = ResampleClosed(smoothed);
        float length = final.Length * Spacing;

        return (final, length, controlS.Select(f => f * length).ToArray());
    }

    private static (Vector2[] Uniform, float[] Cumulative, float Scale) ResampleClosed(IReadOnlyList<Vector2> source)
    {
        // The first point is appended so the closing segment back to the start is measured.
        var closed = source.Append(source[0]).ToList();
        var cumulative = new float[closed.Count];
        for (int i = 1; i < closed.Count; i++)
            cumulative[i] = cumulative[i - 1] + Vector2.Distance(closed[i - 1], closed[i]);

        // The count truncates and scale stretches the step to span the whole loop: 100.3 m gives
        // 200 points with scale 1.003.
        int points = (int)(cumulative[^1] / Spacing);
        float scale = cumulative[^1] / (points * Spacing);

        var uniform = new Vector2[points];
        int cursor = 0;
        for (int i = 0; i < points; i++)
        {
            float target = i * Spacing * scale;
            while (cursor < cumulative.Length - 2 && cumulative[cursor + 1] < target) cursor++;
            float seg = cumulative[cursor + 1] - cumulative[cursor];
            uniform[i] = Vector2.Lerp(closed[cursor], closed[cursor + 1],
                seg > 0 ? (target - cumulative[cursor]) / seg : 0);
        }
        return (uniform, cumulative, scale);
    }

    private static Vector2[] BoxSmooth(Vector2[] points, int radius)
    {
        int n = points.Length;
        var smoothed = new Vector2[n];
        for (int i = 0; i < n; i++)
        {
            Vector2 sum = Vector2.Zero;
            // The double modulo keeps negative offsets in range.
            for (int o = -radius; o <= radius; o++) sum += points[((i + o) % n + n) % n];
            smoothed[i] = sum / (2 * radius + 1);
        }
        return smoothed;
    }

    /// <summary>The circuit itself, top-down, rendered into a texture covering the
    /// view's area, with the road's hill colours baked in.</summary>
    public Texture2D Render(GraphicsDevice device, TrackView view)
    {
        int width = view.Area.Width, height = view.Area.Height;
        var pixels = new Color[width * height];

        for (int y = 0; y < height; y++)
            for (int x = 0; x < width; x++)
            {
                // Sampled at the pixel centre.
                Vector2 world = view.ToWorld(new Vector2(
                    view.Area.X + x + 0.5f, view.Area.Y + y + 0.5f));
                pixels[y * width + x] = Shade(world, x, y);
            }

        var texture = new Texture2D(device, width, height);
        texture.SetData(pixels);
        return texture;
    }

    /// <summary>The world colour at a point.</summary>
    private Color Shade(Vector2 world, int px, int py)
    {
        bool checker = ((px + py) & 1) == 0;
        int grass = Hash(px, py);

        int nearest = NearestInGrid(world, out float nearestDist);
        float distance = nearest < 0 ? float.MaxValue : MathF.Sqrt(nearestDist);

        // Far grass returns before Locate and skips the per-pixel search.
        if (distance > 13.1f)
        {
            return grass >= 40
                ? (checker ? new Color(30, 60, 34) : new Color(28, 56, 32))
                : new Color(26, 52, 30);
        }

        // The grid result is passed as the hint, so Locate only scans ±40 samples.
        TrackPosition pos = Locate(world, nearest);
        float lateral = MathF.Abs(pos.Lateral);
        float s = pos.S;
        int dash = (int)(s / 1.5f);

        // Past the wall there is a light edge up to 12.1 m, then a dashed barrier in 1.5 m dashes.
        if (lateral > WallDistance)
        {
            bool dashed = dash % 2 == 0;
            return lateral < 12.1f
                ? new Color(150, 150, 170)
                : dashed ? new Color(60, 60, 75) : new Color(42, 42, 54);
        }

        // The pit lane is drawn in the grass band between the curb's outer edge (7 m) and the
        // wall.
        if (lateral > RoadHalfWidth + CurbWidth)
        {
            if (PitShade(pos, checker) is { } pit) return pit;

            return grass >= 30
                ? (checker ? new Color(46, 122, 52) : new Color(42, 112, 48))
                : new Color(58, 140, 60);
        }

        if (lateral > RoadHalfWidth)
            return dash % 2 == 0 ? new Color(220, 50, 50) : new Color(236, 236, 236);

        // The start/finish checker uses 2×2-pixel blocks.
        if (s < WallThickness)
            return ((px >> 1) + (py >> 1)) % 2 == 0 ? Color.White : new Color(20, 20, 20);

        float grade = GradeAt(s);
        var road = checker ? new Color(78, 78, 88) : new Color(72, 72, 82);
        if (grass < 12) road = new Color(88, 88, 98);
        road = HillTint(road, grade);

        // Centre dashes run 3 m on and 3 m off.
        if (lateral < 0.22f && s % 6f < 3f) return new Color(170, 170, 180);
        return road;
    }

    /// <summary>The pit lane beside the road: a yellow line along its edge, white
    /// stall markings, and the lane's surface; null outside it.</summary>
    private Color? PitShade(TrackPosition pos, bool dither)
    {
        // Ahead wraps, so a lane crossing the start line still matches. Offside is positive on the
        // pit side.
        float alongPit = Ahead(PitStart, pos.S);
        float offside = pos.Lateral * PitSide;
        if (alongPit > PitLength || offside < 7.4f
            || offside > 11.1f) return null;

        // A yellow edge is drawn from 7.4 m to 8 m out.
        if (offside < RoadHalfWidth + CurbWidth + 1f) return new Color(230, 200, 40);

        float alongStalls = alongPit - 1f;
        if (alongPit >= 1f && alongPit <= PitLength - 1f
                           && alongStalls % PitSpotSpacing < 0.6f)
            return new Color(220, 220, 220);

        return dither ? new Color(52, 52, 62) : new Color(48, 48, 58);
    }

    private static int Hash(int x, int y)
    {
        // The multiplications overflow and wrap in an unchecked context. The mask gives 0..255,
        // which Shade thresholds at 12, 30 and 40.
        int h = x * 374761393 + y * 668265263;
        h = (h ^ (h >> 13)) * 1274126177;
        return (h ^ (h >> 16)) & 0xFF;
    }
}

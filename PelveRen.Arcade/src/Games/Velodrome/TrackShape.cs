using System;
using System.Linq;
using Microsoft.Xna.Framework;

namespace PelveRen.Arcade.Games.Velodrome;

/// <summary>
/// The track, in plan: a 250 m lap of straights and two bends eased in and out with a
/// smootherstep curvature ramp, sampled every 5 cm. The banking follows the bend,
/// from the straight's 13 degrees to the bend's 42.
/// </summary>
public static class TrackShape
{
    /// <summary>One lap, in metres.</summary>
    public const float Lap = 250f;

    public const float Straight = 40f;

    /// <summary>The measurement line, in metres up the track.</summary>
    public const float MeasureLine = 0.20f;

    /// <summary>The rideable width, in metres.</summary>
    public const float Width = 7.5f;

    /// <summary>The sprinter's line, in metres up the track.</summary>
    public const float SprinterLine = 0.85f;

    /// <summary>The stayer's line, in metres up the track.</summary>
    public const float StayerLine = 2.5f;

    public const float StraightBank = 13f;

    /// <summary>The bank at the middle of a bend, in degrees.</summary>
    public const float BendBank = 42f;

    public const float BendLength = 85f;
    public const float Transition = 22f;

    private const float Step = 0.05f;

    /// <summary>The curvature at the middle of a bend.</summary>
    public static readonly float MaxCurvature = 0.04986655f;

    /// <summary>The tightest radius on the track, at the middle of a bend.</summary>
    public static readonly float MinRadius = 1f / MaxCurvature;

    public static readonly float Radius;
    public static readonly float HalfLength;

    private static readonly float[] _x, _y, _heading;

    static TrackShape()
    {
        // The lap is 250 / 0.05 = 5000 samples. Only the first half (2500 samples) is integrated,
        // and the arrays hold one extra closing sample.
        int steps = (int)Math.Round(Lap / Step);
        int half = steps / 2;
        _x = new float[steps + 1];
        _y = new float[steps + 1];
        _heading = new float[steps + 1];
        double x = 0, y = 0, h = 0;
        for (int i = 0; i < half; i++)
        {
            _x[i] = (float)x; _y[i] = (float)y; _heading[i] = (float)h;
            double k = Curvature((i + 0.5f) * Step);
            // The step uses the heading at its midpoint rather than at its start, so each bend
            // turns through its curvature without drifting outward.
            double mid = h + k * Step / 2;                          // heading at the midpoint
            x += Math.Cos(mid) * Step; y += Math.Sin(mid) * Step; h += k * Step;
        }
        // the second half is the first turned half a circle about the centre
        float cx = (float)(x / 2), cy = (float)(y / 2);
        // Subtracting half the half-lap's chord puts the lap's centre at the origin. That is what
        // lets the second half be a plain negation.
        for (int i = 0; i < half; i++)
        {
            _x[i] -= cx; _y[i] -= cy;
            _x[i + half] = -_x[i]; _y[i + half] = -_y[i];
            _heading[i + half] = _heading[i] + MathF.PI;
        }
        // The closing sample's heading is 2π ahead, so interpolating from the last sample into it
        // never swings back through a whole turn.
        _x[steps] = _x[0]; _y[steps] = _y[0]; _heading[steps] = _heading[0] + MathF.PI * 2;
        // By the half-turn symmetry, this is the start point's distance from the centre, which is
        // half the gap between the straights at s=0.
        Radius = -_y[0];
        HalfLength = _x.Max(MathF.Abs);
    }

    private static float Wrap(float s) => ((s % Lap) + Lap) % Lap;

    /// <summary>Bends run from s=20 and s=145, each BendLength long, eased over Transition
    /// metres at both ends.</summary>
    public static float Curvature(float s)
    {
        // m is measured from the first bend's start. Folding by half a lap makes the bend at 145
        // reuse it: s=150 gives m=5.
        float m = Wrap(s) - 20f;
        if (m >= Lap / 2) m -= Lap / 2;
        if (m < 0 || m > BendLength) return 0;
        // t climbs over the first 22 m, holds at 1 for the middle 41 m and falls over the last 22.
        // At m=11, t=0.5 and the curvature is half its peak.
        float t = Math.Min(Math.Min(m, BendLength - m) / Transition, 1f);
        return MaxCurvature * t * t * t * (t * (6 * t - 15) + 10);   // smootherstep
    }

    public static float BendAmount(float s) => Curvature(s) / MaxCurvature;

    private static (Vector2 Pos, Vector2 Forward) Plan(float s)
    {
        float at = Wrap(s) / Step;
        // Keeps i+1 inside the arrays even when the position lands on the closing sample.
        int i = Math.Min((int)at, _x.Length - 2);
        float f = at - i;
        float x = MathHelper.Lerp(_x[i], _x[i + 1], f), y = MathHelper.Lerp(_y[i], _y[i + 1], f);
        float h = MathHelper.Lerp(_heading[i], _heading[i + 1], f);
        // The plan's y turns into world Z with its sign flipped, for both position and heading.
        return (new Vector2(x, -y), new Vector2(MathF.Cos(h), -MathF.Sin(h)));
    }

    public static float Bank(float s) => MathHelper.ToRadians(MathHelper.Lerp(StraightBank, BendBank, BendAmount(s)));

    /// <summary>Level, perpendicular to Forward in plan.</summary>
    public static Vector3 Outward(float s) { var f = Plan(s).Forward; return new Vector3(-f.Y, 0, f.X); }

    public static Vector3 Forward(float s) { var f = Plan(s).Forward; return new Vector3(f.X, 0, f.Y); }

    /// <summary>Up the banked surface, across the track.</summary>
    public static Vector3 Across(float s)
    {
        float b = Bank(s);
        return Outward(s) * MathF.Cos(b) + Vector3.Up * MathF.Sin(b);
    }

    /// <summary>The banked surface's normal.</summary>
    public static Vector3 Normal(float s) => Vector3.Normalize(Vector3.Cross(Across(s), Forward(s)));

    /// <summary>
    /// The plan curve is shifted 0.2 m inward, so u counts metres up the banked surface from the
    /// inner edge.
    /// </summary>
    public static Vector3 World(float s, float u, float lift = 0f)
        => new Vector3(Plan(s).Pos.X, 0, Plan(s).Pos.Y) - Outward(s) * MeasureLine + Across(s) * u + Normal(s) * lift;

    public static (float S, float T) Locate(Vector3 p)
    {
        float best = 0, bestD = float.MaxValue;
        // A coarse 1 m search picks the starting guess that the projections refine.
        for (float s = 0; s < Lap; s += 1)
        {
            var q = Plan(s).Pos;
            float d = (q.X - p.X) * (q.X - p.X) + (q.Y - p.Z) * (q.Y - p.Z);
            if (d < bestD) { bestD = d; best = s; }
        }
        return Locate(p, best);
    }

    /// <summary>Refines a position near a known s with a few projections onto the track's
    /// heading.</summary>
    public static (float S, float T) Locate(Vector3 p, float near)
    {
        float s = Wrap(near);
        var flat = new Vector3(p.X, 0, p.Z);
        for (int i = 0; i < 4; i++)
        {
            var pos = Plan(s).Pos;
            float along = Vector3.Dot(flat - new Vector3(pos.X, 0, pos.Y), Forward(s));
            // The ±20 m clamp stops a far point from jumping past a bend in one projection.
            s = Wrap(s + Math.Clamp(along, -20f, 20f));
        }
        var q = Plan(s).Pos;
        float across = Vector3.Dot(flat - new Vector3(q.X, 0, q.Y), Outward(s));
        // Dividing by the bank's cosine turns level distance into distance up the slope. Adding
        // MeasureLine undoes the inward shift.
        return (s, (across + MeasureLine) / MathF.Cos(Bank(s)));
    }

    /// <summary>
    /// This is the level distance from the measurement line, held no further in than the inner
    /// edge.
    /// </summary>
    private static float Offset(float s, float u)
        => Math.Max(-MeasureLine, (u - MeasureLine) * MathF.Cos(Bank(s)));

    /// <summary>A line further out travels further per lap; a rider on the measurement
    /// line is scaled by exactly 1.</summary>
    public static float PathScale(float s, float u)
        => 1f / (1f + Curvature(s) * Offset(s, u));

    /// <summary>The rider's frame on the banked surface. With a speed given, the up
    /// direction leans part way toward the lean that speed needs in the curve.</summary>
    public static Matrix RiderWorld(float s, float u, float speed = -1f)
    {
        var forward = Forward(s);
        var normal0 = Normal(s);
        var normal = normal0;
        if (speed >= 0)
        {
            float pathCurvature = Curvature(s) / (1f + Curvature(s) * Offset(s, u));
            // Lean is atan(v²κ/g), capped at 1 rad. At 15 m/s mid-bend (κ≈0.05), 225·0.05/9.81 ≈
            // 1.15, giving about 0.85 rad.
            float heel = MathF.Min(1f, MathF.Atan(speed * speed * pathCurvature / 9.81f));
            if (heel > 0)
            {
                var wanted = Vector3.Up * MathF.Cos(heel) - Outward(s) * MathF.Sin(heel);
                // The up direction moves at most a quarter of the way toward the lean, reaching
                // that share at 7 m/s.
                normal = Vector3.Normalize(Vector3.Lerp(normal0, wanted, MathHelper.Lerp(0f, 0.25f, Math.Clamp(speed / 7f, 0f, 1f))));
            }
        }
        // Rebuilds right and forward so all three axes stay perpendicular after the lean.
        var right = Vector3.Normalize(Vector3.Cross(forward, normal));
        forward = Vector3.Normalize(Vector3.Cross(normal, right));
        // The third row holds the negated forward, so the matrix's Forward (−Z) points along the
        // track.
        var frame = new Matrix(
            right.X, right.Y, right.Z, 0,
            normal.X, normal.Y, normal.Z, 0,
            -forward.X, -forward.Y, -forward.Z, 0, 0, 0, 0, 1);

        return frame * Matrix.CreateTranslation(World(s, u, lift: 0.01f));
    }
}

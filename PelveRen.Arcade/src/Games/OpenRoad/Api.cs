/*
 * RobotBrain simulates a robot rider's power as a random drift around a target wattage, then
 * scales it by the road grade. Rider holds one rider's race state, whether local, robot or remote.
 * It merges power carried from earlier tiles with its live tracker. RideResultRow is one row of
 * finished results.
 */
using System;
using Microsoft.Xna.Framework;
using PelveRen.Arcade.Online;

namespace PelveRen.Arcade.Games.OpenRoad;

public sealed class RobotBrain(double targetWatts, int seed)
{
    private const double Tau = 6, Sigma = .05;
    private readonly Random _rng = new(seed);
    private double _x;
    public double TargetWatts { get; } = targetWatts;

    public double Next(double dt, double gradePercent)
    {
        // Box-Muller standard normal sample; using 1 - NextDouble keeps the log argument in (0,
        // 1], so it never takes log of zero.
        double z = Math.Sqrt(-2 * Math.Log(1 - _rng.NextDouble())) * Math.Cos(2 * Math.PI * _rng.NextDouble());
        // Mean-reverting step that decays toward zero with time constant Tau, with noise scaled by
        // sqrt(dt).
        _x += -_x / Tau * dt + Sigma * Math.Sqrt(dt) * z;
        // The clamp keeps output within ±20% of the target before terrain scaling.
        _x = Math.Clamp(_x, -.2, .2);
        return TargetWatts * (1 + _x) * TerrainFactor(gradePercent);
    }

    public static double TerrainFactor(double gradePercent)
    {
        // Climbs add 2% per grade point above 1, capped at 8% grade: 5% gives 1.08.
        if (gradePercent > 1) return 1 + Math.Min(gradePercent - 1, 7) * .02;
        // Descents drop 13% per point below -2, floored at 0.35 from -7%: -5% gives 0.61.
        if (gradePercent < -2) return Math.Max(.35, 1 + (gradePercent + 2) * .13);
        return 1;
    }
}

public sealed partial class Rider(string name, Color color, bool isPlayer)
{
    public string Name { get; } = name;
    public Color Color { get; } = color;
    public bool IsPlayer { get; } = isPlayer;
    public RobotBrain? Robot { get; set; }
    public bool RemoteRobot { get; set; }
    public bool IsRobot => Robot != null || RemoteRobot;
    public Guid? RemoteId { get; set; }
    public double LastHeard, RemoteAverage;
    public readonly RemoteMotion Motion = new();
    public int RemoteMax;
    public bool Demo;
    public int? Level;
    // Power carried from earlier tiles of a chained ride, merged into the live
    // tracker's weighted average so a fresh tile doesn't reset this leg's stats.
    public double CarriedSeconds, CarriedAverage;
    public int CarriedMax;
    public double S, Speed, Watts;
    public float Lane, LaneTarget, LaneTimer;
    public Rider? Wheel;
    public double Draft, Effort;
    public bool Passing, Blocked;
    public float Crank;
    public double Climbed;
    public double? FinishTime;
    /// <summary>
    /// Time-weighted merge: 600 s carried at 200 W plus 300 s live at 260 W gives 220 W.
    /// </summary>
    public double AverageWatts => IsRemote ? RemoteAverage :
        CarriedSeconds > 0 ? (CarriedAverage * CarriedSeconds + Power.Average * Power.Elapsed) / (CarriedSeconds + Power.Elapsed)
        : Power.Average;
    public int MaxWatts => IsRemote ? RemoteMax : Math.Max(CarriedMax, Power.Max);
    public GhostTrack Passed { get; } = new();
    public PelveRen.Core.PowerTracker Power { get; } = new();
}

public sealed record RideResultRow(int Position, string Name, Color Color, bool IsPlayer,
    double Time, double Distance, double AverageWatts, int MaxWatts, bool Estimated,
    int? Level = null, bool IsRobot = false);

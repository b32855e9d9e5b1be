using System;

namespace PelveRen.Arcade.Games.PixelSprint;

/// <summary>A computer rider's power: Ornstein-Uhlenbeck mean reversion toward
/// the target, band clamp ±25%. Seeded, so a rider's course is repeatable.</summary>
public sealed class OpponentRider(double targetWatts, int seed)
{
    readonly Random _rng = new(seed);
    public double TargetWatts { get; } = targetWatts;
    /// <summary>
    /// Relative deviation from the target; it starts at 0, so the first outputs sit near the
    /// target.
    /// </summary>
    double _x;

    public double Next(double dt)
    {
        // Ornstein-Uhlenbeck: mean reversion + Gaussian jitter (Box-Muller).
        const double Tau = 5.0, Sigma = 0.06;
        // 1 - NextDouble lies in (0, 1], so Log never receives 0.
        var gaussian = Math.Sqrt(-2 * Math.Log(1 - _rng.NextDouble())) * Math.Cos(2 * Math.PI * _rng.NextDouble());
        _x += -_x / Tau * dt + Sigma * Math.Sqrt(dt) * gaussian;
        // Keeps the output within 75%-125% of the target, so 200 W ranges from 150 to 250 W.
        _x = Math.Clamp(_x, -0.25, 0.25);

        return TargetWatts * (1 + _x);
    }
}

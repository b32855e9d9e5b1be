namespace PelveRen.Core;

/// <summary>
/// A rider on a bike: pedal power against gravity, rolling resistance and air. Speeds in m/s,
/// grades in percent, CdA in m², masses in kg (rider and bike).
/// </summary>
public static class CyclingPhysics
{
    private const double Gravity = 9.81;
    /// <summary>Air density at sea level, kg/m³.</summary>
    private const double AirDensity = 1.225;
    /// <summary>What the bike adds to the rider's weight.</summary>
    private const double BikeKg = 8;

    public static double MassFor(double weightKg) => weightKg + BikeKg;

    /// <summary>The force against the rider at this speed, in newtons: the slope and the tyres
    /// whatever the speed, the air growing with its square.</summary>
    private static double Resistance(double speed, double gradePercent, double crr, double cda, double mass)
    {
        var angle = Math.Atan(gradePercent / 100);
        return mass * Gravity * (Math.Sin(angle) + crr * Math.Cos(angle)) + 0.5 * AirDensity * cda * speed * speed;
    }

    /// <summary>The speed these watts hold on this grade once the rider has settled: where the power
    /// the resistance takes equals the power given. Downhill, gravity alone can keep a speed.</summary>
    public static double SteadySpeed(double watts, double gradePercent, double crr, double cda, double mass)
    {
        watts = Math.Max(0, watts);
        // The power needed rises with speed above where the slope stops pulling, so halving the
        // bracket finds the one speed that takes exactly these watts.
        double low = 0, high = 40;
        for (var i = 0; i < 60; i++)
        {
            var mid = (low + high) / 2;
            if (mid * Resistance(mid, gradePercent, crr, cda, mass) < watts) low = mid;
            else high = mid;
        }
        return (low + high) / 2;
    }

    /// <summary>How fast the speed changes, m/s², with these watts at this speed: drive minus
    /// resistance over the mass. Standing still the drive is taken at 1 m/s, so a rider can start;
    /// at <paramref name="maxSpeed"/> the bike gains no more.</summary>
    public static double Acceleration(double watts, double speed, double gradePercent, double crr, double drag,
        double mass = 85, double maxSpeed = 30)
    {
        var drive = Math.Max(0, watts) / Math.Max(speed, 1);
        var a = (drive - Resistance(speed, gradePercent, crr, drag, mass)) / mass;
        return speed >= maxSpeed ? Math.Min(0, a) : a;
    }
}

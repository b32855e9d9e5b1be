namespace PelveRen.Arcade.Games.Hexathlon;

/// <summary>Everything that turns a pedalled event into a distance. The integer points are the score; this is the show.</summary>
public static class Athlete
{
    /// <summary>The FTP fraction below which the athlete stands still.</summary>
    public const double StandStillFraction = 0.25;

    /// <summary>Speed factor over the hurdles.</summary>
    public const double HurdleSpeedFactor = 0.78;

    /// <summary>
    /// Used in the projectile range v² sin(2θ) / g.
    /// </summary>
    public const double Gravity = 9.81;

    /// <summary>Fraction of a projectile's range the long jump achieves.</summary>
    public const double LongJumpRange = 0.7;

    /// <summary>Javelin release speed factor and range factor.</summary>
    public const double JavelinRelease = 2.7;
    public const double JavelinRange = 0.85;

    /// <summary>Discus release speed factor and release angle.</summary>
    public const double DiscusRelease = 2.2;
    public const double DiscusAngle = 38;

    /// <summary>Legal sector either side of straight on, in degrees.</summary>
    public const double LegalSectorDegrees = 25;

    /// <summary>Sprint speed, m/s, at an FTP fraction: below standing it is nothing, then root-like climb to a hard-won top speed.</summary>
    public static double TopSpeed(double ftpFraction) =>
        ftpFraction < StandStillFraction ? 0
            : 11.2 * Math.Sqrt(Math.Clamp(ftpFraction / 1.8, 0, 1.25));

    private static double Deg(double degrees) => degrees * Math.PI / 180;

    /// <summary>
    /// 10 m/s at 45° gives 0.7 x 100 / 9.81 = 7.1 m.
    /// </summary>
    public static double LongJump(double speed, double angle) =>
        LongJumpRange * speed * speed * Math.Sin(2 * Deg(angle)) / Gravity;

    public static double Javelin(double speed, double angle)
    {
        // Release speed is 2.7 times run speed: 8 m/s becomes 21.6 m/s, about 40 m at 45°.
        double a = JavelinRelease * speed;
        return JavelinRange * a * a * Math.Sin(2 * Deg(angle)) / Gravity;
    }

    public static double Discus(double spinSpeed, double errorDegrees)
    {
        double v = DiscusRelease * spinSpeed;
        // The release angle is fixed at 38°. Sector error costs cos(1.5 x error), so 25° off keeps
        // about 79% of the distance.
        return v * v * Math.Sin(2 * Deg(DiscusAngle)) / Gravity * Math.Cos(Deg(errorDegrees) * 1.5);
    }

    /// <summary>Height, m: speed buys jump height, technique (angle about the stooped sweet spot) buys how much of it you keep.</summary>
    /// <param name="timing">1 is perfect, lower means scraping the bar coming down.</param>
    public static double HighJump(double speed, double angle, double timing)
    {
        // The factor is 1 at 62° and falls quadratically, floored at 0.6 from about 28° either
        // side.
        double stooped = Math.Max(0.6, 1 - Math.Pow((angle - 62) / 45, 2));
        // 10 m/s with perfect timing clears (0.55 + 1.4) x 1 = 1.95 m.
        return (0.55 + 0.14 * speed) * stooped * timing;
    }
}

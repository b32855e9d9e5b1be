namespace PelveRen.Arcade.Games.Hexathlon;

/// <summary>The rival: a number rather than a body.</summary>
public static class Rival
{
    /// <summary>Their mark for one field event, with a little random spread.</summary>
    public static double FieldMark(EventKind kind, double ftpFraction, Random rng)
    {
        // The rival reaches 95-99% of the top speed for its FTP fraction.
        double speed = Athlete.TopSpeed(ftpFraction) * (0.95 + 0.04 * rng.NextDouble());
        double noise = 0.9 + 0.1 * rng.NextDouble();
        // The rival uses ideal angles. High jump heights are rounded down to 5 cm steps.
        return kind switch
        {
            EventKind.LongJump => Athlete.LongJump(speed, 45) * noise,
            EventKind.Javelin => Athlete.Javelin(speed, 45) * noise,
            EventKind.Discus => Athlete.Discus(speed, 0) * noise,
            _ => Math.Floor(Athlete.HighJump(speed * 0.93, 62, 1) * (0.96 + 0.04 * noise) * 20) / 20,
        };
    }
}

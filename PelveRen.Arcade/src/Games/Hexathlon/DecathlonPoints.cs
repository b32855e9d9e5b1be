namespace PelveRen.Arcade.Games.Hexathlon;

/// <summary>Decathlon scoring tables turning a mark into points.</summary>
public static class DecathlonPoints
{
    /// <summary>100 m / 110 m hurdles (seconds) and long jump / high jump (m) / discus (m).</summary>
    public static int For(EventKind kind, double? mark)
    {
        // A missing mark scores 0.
        if (mark is not { } m) return 0;
        // Jumps are scored in centimetres, so metres are scaled by 100: 7.00 m gives 0.14354 x
        // 480^1.4 = 814. A 10.00 s sprint gives 25.4347 x 8^1.81 = 1096. Marks past the zero point
        // score 0, and fractions are truncated.
        return kind switch
        {
            EventKind.Sprint100 => Track(m, 25.4347, 18, 1.81),
            EventKind.Hurdles110 => Track(m, 5.74352, 28.5, 1.92),
            EventKind.LongJump => Field(m * 100, 0.14354, 220, 1.4),
            EventKind.HighJump => Field(m * 100, 0.8465, 75, 1.42),
            EventKind.Discus => Field(m, 12.91, 4, 1.1),
            _ => Field(m, 10.14, 7, 1.08),   // javelin
        };
    }

    /// <summary>Points = A (B - T)^C for times under B seconds.</summary>
    private static int Track(double seconds, double a, double b, double c) =>
        seconds >= b ? 0 : (int)(a * Math.Pow(b - seconds, c));

    /// <summary>Points = A (P - B)^C for metres (or centimetres) over B.</summary>
    private static int Field(double mark, double a, double b, double c) =>
        mark <= b ? 0 : (int)(a * Math.Pow(mark - b, c));
}

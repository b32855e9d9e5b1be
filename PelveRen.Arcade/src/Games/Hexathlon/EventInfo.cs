/*
 * Holds the fixed order of the six events and, for each kind, its display name, instruction line
 * and qualifying mark, plus how a mark is judged and printed. In every switch, any kind other than
 * the five named ones falls to the high jump.
 */
namespace PelveRen.Arcade.Games.Hexathlon;

/// <summary>The six-event program with per-event texts, qualifying marks and formatting.</summary>
public static class EventInfo
{
    /// <summary>
    /// Run order of the meet. Meet.Index indexes into it, and the HUD shows its length as the event
    /// count.
    /// </summary>
    public static readonly EventKind[] Program =
    [
        EventKind.Sprint100, EventKind.LongJump, EventKind.Javelin,
        EventKind.Hurdles110, EventKind.Discus, EventKind.HighJump,
    ];

    public static string Name(EventKind kind) => kind switch
    {
        EventKind.Sprint100 => "100 METRES",
        EventKind.Hurdles110 => "110 M HURDLES",
        EventKind.LongJump => "LONG JUMP",
        EventKind.Javelin => "JAVELIN",
        EventKind.Discus => "DISCUS",
        _ => "HIGH JUMP",
    };

    public static string HowTo(EventKind kind) => kind switch
    {
        EventKind.Sprint100 => "PEDAL ON 'SET' - SPRINT ALL THE WAY!",
        EventKind.Hurdles110 => "SPRINT AND PRESS TO JUMP EACH HURDLE",
        EventKind.LongJump => "SPRINT, PRESS AT THE BOARD, HOLD FOR 45 DEG, RELEASE",
        EventKind.Javelin => "SPRINT, PRESS AT THE LINE, HOLD FOR 45 DEG, RELEASE",
        EventKind.Discus => "PEDAL TO SPIN, PRESS WHEN THE ARROW HITS THE GREEN SECTOR",
        _ => "SPRINT, PRESS AT THE MARK, HOLD FOR 60 DEG, RELEASE",
    };

    /// <summary>
    /// Only the two races are timed, so for them a lower mark is better.
    /// </summary>
    public static bool IsTimed(EventKind kind) =>
        kind is EventKind.Sprint100 or EventKind.Hurdles110;

    /// <summary>
    /// Seconds for the timed events and metres for the rest.
    /// </summary>
    public static double Qualify(EventKind kind) => kind switch
    {
        EventKind.Sprint100 => 14.0,
        EventKind.Hurdles110 => 19.0,
        EventKind.LongJump => 4.2,
        EventKind.Javelin => 32.0,
        EventKind.Discus => 24.0,
        _ => 1.4,
    };

    /// <summary>
    /// A null mark never qualifies. Timed events need a time at or under the mark, and the others
    /// need a distance at or over it, so 13.8 s meets the 14.0 sprint mark while 4.1 m misses the
    /// 4.2 long jump mark.
    /// </summary>
    public static bool Meets(EventKind kind, double? mark) =>
        mark is { } m && (IsTimed(kind) ? m <= Qualify(kind) : m >= Qualify(kind));

    public static string Format(EventKind kind, double? mark) =>
        mark is { } m ? (IsTimed(kind) ? $"{m:0.00} S" : $"{m:0.00} M") : "NO MARK";
}

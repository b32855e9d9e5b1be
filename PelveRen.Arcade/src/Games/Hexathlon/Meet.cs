/*
 * Tracks a meet's progress: Index selects the current event from EventInfo.Program, each finished
 * event's EventResult joins Results, and the point totals are sums over those results. CreateEvent
 * builds the screen for a given kind.
 */
using PelveRen.Arcade.Engine;
using PelveRen.Core;

namespace PelveRen.Arcade.Games.Hexathlon;

/// <summary>The decathlon meet being built event by event.</summary>
public sealed class Meet(HexSettings settings)
{
    public HexSettings Settings { get; } = settings;
    public int Index { get; set; }
    public List<EventResult> Results { get; } = [];
    public PowerTracker Power { get; } = new();

    /// <summary>
    /// Array indexing throws if Index passes the last event; IsLast is true from the sixth event
    /// on.
    /// </summary>
    public EventKind Current => EventInfo.Program[Index];
    public bool IsLast => Index >= EventInfo.Program.Length - 1;
    public int Points => Results.Sum(r => r.Points);
    public int RivalPoints => Results.Sum(r => r.RivalPoints);

    public Screen CreateEvent() => CreateEvent(Current);

    public Screen CreateEvent(EventKind kind) => kind switch
    {
        EventKind.Sprint100 => new SprintEvent(this, false),
        EventKind.Hurdles110 => new SprintEvent(this, true),
        EventKind.LongJump => new LongJumpEvent(this),
        EventKind.Javelin => new JavelinEvent(this),
        EventKind.Discus => new DiscusEvent(this),
        _ => new HighJumpEvent(this),
    };
}

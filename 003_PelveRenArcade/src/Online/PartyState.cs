namespace PelveRen.Arcade.Online;

/// <summary>
/// Snapshot of the 2p launch lobby: player names, the server's current
/// wall-clock for countdown math, and (when resolved) the race/match ids,
/// title and shared start.
/// </summary>
public sealed record PartyState(
    DateTimeOffset ServerNow,
    List<PartyMember> Members,
    bool? RaceTrack,
    long? RaceId,
    long? MatchId,
    string Title,
    string StartedBy,
    DateTimeOffset? StartAt)
{
    /// <summary>
    /// Depends only on RaceId, so a snapshot with MatchId or StartAt set but no RaceId reports
    /// false.
    /// </summary>
    public bool HasRace => RaceId is not null;
}

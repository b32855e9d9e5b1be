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
    /// True once the party has a race to join: a road race (RaceId) or a track match (MatchId).
    /// </summary>
    public bool HasRace => RaceId is not null || MatchId is not null;
}

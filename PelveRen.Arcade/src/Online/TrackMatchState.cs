namespace PelveRen.Arcade.Online;

/// <summary>
/// One roster entry in a live Track match.
/// </summary>
public sealed record TrackMatchPlayer(Guid PlayerId, string Name, int Ftp, int Slot, string? Country = null);

/// <summary>
/// Snapshot of a live Track match from the server. `MatchId` null = not yet
/// formed.
/// </summary>
public sealed record TrackMatchState(
    long? MatchId,
    int? Event,
    int? Km,
    int? Seed,
    DateTimeOffset? StartAt,
    DateTimeOffset ServerNow,
    int? Slot,
    int Waiting,
    List<TrackMatchPlayer> Players);

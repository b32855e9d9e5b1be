namespace PelveRen.Arcade.Online;

/// One leaderboard row, as the API returns it
public sealed record ScoreRow(Guid Id, string Game, string Category,
    Guid PlayerId, string Name, string GroupCode, int Score, bool LowerIsBetter,
    int? AvgWatts, int? Ftp, int? PctFtp, string? Team, string AppVersion, DateTimeOffset CreatedAt);

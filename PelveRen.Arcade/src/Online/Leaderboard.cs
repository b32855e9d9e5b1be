using PelveRen.Arcade.Engine;

namespace PelveRen.Arcade.Online;

/// <summary>
/// One of the categories a game's leaderboard is broken into: its key, its label, and how its scores
/// read.
/// </summary>
public sealed record ScoreCategory(string Key, string Label, ScoreFormat Format = ScoreFormat.Points)
{
    /// <summary>A finish time, which the best of is the smallest.</summary>
    public bool LowerIsBetter => Format == ScoreFormat.Time;
}

/// <summary>
/// One game's whole leaderboard: its title, which categories it's broken into, whether one score is
/// one player's or a team's, and which category is used when none is chosen.
/// </summary>
public sealed record LeaderboardGame(
    string Id,
    string Title,
    IReadOnlyList<ScoreCategory> Categories,
    bool Team = false,
    Func<SettingsStore, string>? DefaultKey = null)
{
    /// <summary>
    /// An unknown key gives null despite the !, so callers must pass a key from Categories.
    /// </summary>
    public ScoreCategory Category(string key) => Categories.FirstOrDefault(c => c.Key == key)!;
}

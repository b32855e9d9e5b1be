using PelveRen.Core;

namespace PelveRen.Arcade.Online;

/// <summary>
/// Everything a finished round reports for the standings - the game, its
/// riders' power, the standings bucket and the score.
/// </summary>
public sealed class RoundReport {
    /// <summary>The game's key: "openroad", "tower", "hex", "invaders", "sprint" or a co-op game's own.</summary>
    public required string Game { get; init; }

    /// <summary>
    /// The whole round - every rider of a team (one of them for a single-rider
    /// round), by seat.
    /// </summary>
    public required System.Collections.Generic.IReadOnlyList<PowerTracker> Riders { get; init; }

    /// <summary>Scores this ride for the standing.</summary>
    public int Score { get; init; }

    /// <summary>The standings bucket, or null when this round is not ranked.</summary>
    public string? Category { get; init; }

    /// <summary>Why the ride is not ranked ("AUTO-JUMP IS NOT RANKED", "DISQUALIFIED - NOT RANKED"), or null.</summary>
    public string? NotRanked { get; init; }

    /// <summary>The saved ride: a Tower climb, a hex meet, or the player's own rider of a race or a team.</summary>
    public PelveRen.Core.PowerTracker? Ride { get; init; }

    /// <summary>
    /// Defaults to the UTC time at which the report object is created.
    /// </summary>
    public System.DateTimeOffset PlayedAt { get; init; } = System.DateTimeOffset.UtcNow;

    /// <summary>The rider's FTP setting.</summary>
    public int? Ftp { get; init; }

    /// <summary>Percent of FTP when the round computes it itself (Coop); otherwise derived from Ftp and AverageWatts (see RoundReports.PctFtp).</summary>
    public int? PctFtp { get; init; }

    /// <summary>The round's team, as one caption: every rider's name in seat order (Coop fills it).</summary>
    public string? Team { get; init; }

    /// <summary>The Open Road ride's facts, for badges.</summary>
    public PelveRen.Arcade.Badges.OpenRoadFacts? OpenRoad { get; init; }

    /// <summary>The riders' average watts, weighted by each rider's elapsed time.</summary>
    public int AverageWatts {
        // Example: 200 W for 600 s and 100 W for 300 s gives 150000 / 900 = 166.7, which rounds to
        // 167. No riders or no elapsed time gives 0 rather than a division by zero.
        get {
            double elapsed = Riders.Sum(p => p.Elapsed);
            return elapsed > 0 ? (int)System.Math.Round(Riders.Sum(p => p.Average * p.Elapsed) / elapsed) : 0;
        }
    }
}

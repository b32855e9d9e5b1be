namespace PelveRen.Arcade.Online;

/// A score that could not be sent, kept on disk until it goes or its owner chooses not to.
/// Kind says which wire shape it takes: an ordinary score, or a ride (Open Road) that
/// also carries average watts, and may be team. A row written before Kind existed has
/// none, which leaves it reading as a score, what it always was
public sealed class QueuedEntry
{
    /// <summary>
    /// These strings are stored with each row, so renaming them would leave rows already on disk
    /// matching neither kind.
    /// </summary>
    public const string ScoreKind = "score";
    public const string RideKind = "ride";

    /// <summary>
    /// The JSON reader sets only the properties present in a row, so a row without Kind keeps this
    /// default.
    /// </summary>
    public string Kind { get; set; } = ScoreKind;
    /// <summary>
    /// A fresh id is made per instance. A row read back replaces it with its stored id.
    /// </summary>
    public Guid Id { get; set; } = Guid.NewGuid();
    public DateTimeOffset PlayedAt { get; set; }
    /// the game's name on the leaderboard (Leaderboards.All[n].Id, say) - written on
    /// its own, not to disk, since the file's position already names the board; any
    /// entry already on disk reads back as "", which still resolves to the first
    [System.Text.Json.Serialization.JsonIgnore]
    public string Game { get; set; } = "";
    /// <summary>
    /// One of the board's category ids, such as a TowerKey or RideKey result.
    /// </summary>
    public string Category { get; set; }
    /// the score as submitted
    public int Score { get; set; }
    /// true where a lower score ranks higher, as with times
    public bool LowerIsBetter { get; set; }
    /// <summary>
    /// Ftp and PctFtp stay null unless set, matching the nullable pair in ScoreRow.
    /// </summary>
    public int? Ftp { get; set; }
    public int? PctFtp { get; set; }
    /// a co-op score's team: left unset, it submits
    /// as the one rider's own
    public string? Team { get; set; }
    // and a ride's watts, the duration it was scored at, the kilojoules read on the
    // dashboard - each only set when Kind is RideKind, all left null otherwise
    public int? AvgWatts { get; set; }
    /// the ride's length in seconds; 0 if the queued ride was not timed
    public int Seconds { get; set; }
    /// always set with AvgWatts, see above
    public int Kj { get; set; }
}

using System.Threading.Tasks;

namespace PelveRen.Arcade.Online;

/// <summary>
/// Sent-dance metadata shown by the cooldown result screen.
/// </summary>
public sealed class SubmittedRound
{
    /// <summary>
    /// Server score id for leaderboard and reward actions.
    /// </summary>
    internal System.Guid? ScoreId { get; init; }

    /// <summary>
    /// Rank lookup results fill in a little after the score is sent.
    /// The cooldown screen shows local send status meanwhile.
    /// </summary>
    internal Task<(RankInfo? daily, RankInfo? allTime)>? Ranks { get; set; }

    /// <summary>
    /// Saved stats shown immediately after the round ends.
    /// No network request is needed to show its own score.
    /// </summary>
    public required RoundReport Report { get; init; }

    /// <summary>
    /// Explanation when this round skipped the online score service.
    /// It keeps replay and guest cases from pretending to send.
    /// </summary>
    public string? NotSent { get; init; }

    /// <summary>
    /// New score endpoint accepted the round.
    /// Rank lookup can fail without undoing this flag.
    /// </summary>
    public bool Sent { get; internal set; }

    /// <summary>
    /// Picks the text that matches known send and rank facts.
    /// NotSent wins because it is known locally and never changes.
    /// Rank text appends to scoring text only after send succeeds.
    /// </summary>
    public string StatusText(OnlineService online)
    {
        if (NotSent is not null) { return NotSent; }

        if (ScoreId is null)
        {
            if (!Sent) { return "RIDE SAVED - SENDS WHEN ONLINE"; }
            return "RIDE SAVED ONLINE";
        }
        // A missing profile name hides the send state once a score id exists.
        if (!online.Profile.HasName) { return "SET YOUR NAME IN YOUR PROFILE TO GO ONLINE"; }
        if (!Sent)
        {
            return online.Failing
                ? "OFFLINE - SAVED, SENDS LATER"
                : "SENDING...";
        }

        // Ranks can be replaced at any time, so it is read once here so the completion checks and
        // Result all use the same task.
        Task<(RankInfo? daily, RankInfo? allTime)>? ranks = Ranks;
        if (ranks is null || !ranks.IsCompleted) { return "SENT - CHECKING YOUR PLACE..."; }
        // A faulted or canceled lookup still reports the send as done.
        if (!ranks.IsCompletedSuccessfully) { return "SENT"; }

        var (daily, allTime) = ranks.Result;
        // A null rank interpolates as empty, e.g. "# TODAY". Daily 3, all-time 12 of 480 gives "#3
        // TODAY  -  #12 OF 480 ALL TIME".
        string ended = $"#{daily?.Rank} TODAY  -  #{allTime?.Rank} OF {allTime?.Total} ALL TIME";
        // All-time is checked first, so it wins when the round is a new best on both boards.
        if (IsNewBest(allTime)) { return "NEW ALL-TIME BEST!  " + ended; }
        if (IsNewBest(daily)) { return "NEW DAILY BEST!  " + ended; }
        return ended;
    }

    /// <summary>
    /// New-best badge appears only when the finished round's score is the single best entry on the board.
    /// Ties are not badged.
    /// </summary>
    private bool IsNewBest(RankInfo? info)
        => info is not null && info.Best is int best
            && info.BestEntries == 1 && best == Report.Score;

    /// <summary>
    /// Delayed rank results can still earn a badge.
    /// Scoring text stays immediate until the lookup finishes.
    /// </summary>
    public bool NewBest
    {
        get
        {
            // Read once so both checks and both Result reads use the same task.
            Task<(RankInfo? daily, RankInfo? allTime)>? ranks = Ranks;
            return ranks is not null && ranks.IsCompletedSuccessfully
                && (IsNewBest(ranks.Result.daily) || IsNewBest(ranks.Result.allTime));
        }
    }
}

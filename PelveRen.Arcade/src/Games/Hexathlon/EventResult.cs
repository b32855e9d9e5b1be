namespace PelveRen.Arcade.Games.Hexathlon;

/// <summary>One scored event: the mark, the points, and the rival's mark and points to hold it against.</summary>
public sealed record EventResult(
    EventKind Kind,
    double? Mark,
    int Points,
    double RivalMark,
    int RivalPoints,
    bool Qualified,
    double AverageWatts,
    int MaxWatts);

namespace PelveRen.Arcade.Online;

/// <summary>What a personal goal counts.</summary>
public enum GoalKind
{
    Off,
    Rides,
    Minutes,
    Km,
    /// <summary>No goal, as the screens say it.</summary>
    None = Off,
    /// <summary>Days ridden: a ride a day counts, so it is the rides goal.</summary>
    Days = Rides,
}

/// <summary>The span a leaderboard covers.</summary>
public enum Period
{
    Day,
    Week,
    All,
}

/// <summary>How a score is shown.</summary>
public enum ScoreFormat
{
    Points,
    Time,
    Distance,
}

/// <summary>What happens to a ride once it is finished.</summary>
public enum StravaAfter
{
    Ask,
    Post,
    Never,
}

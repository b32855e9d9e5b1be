namespace PelveRen.Arcade.Online;

/// <summary>What a personal goal counts.</summary>
public enum GoalKind
{
    Off,
    Rides,
    Minutes,
    Km,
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

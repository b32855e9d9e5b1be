using PelveRen.Arcade.Engine;
using PelveRen.Core;

namespace PelveRen.Arcade.Games.Velodrome;

/// <summary>
/// The timed events the track offers.
/// </summary>
public enum TrackEvent
{
    Pursuit,
    TimeTrial,
    TeamPursuit,
    Scratch,
    Elimination,
    Keirin,
    Sprint,
}

/// <summary>How the rival is ridden.</summary>
public enum TrackOpponent
{
    Robot,
    Ghost,
}

public enum CommentaryStyle
{
    Classic,
    FriendlyCoach,
    ToughCoach,
}

/// <summary>
/// The viewpoints the track's cameras can choose between.
/// </summary>
public enum TrackCamera
{
    Chase,
    Side,
    Tv,
    Front,
    High,
}

public enum TrackOutcome
{
    Racing,
    /// <summary>Still being ridden, as the race itself says it.</summary>
    Open = Racing,
    Won,
    Lost,
    Caught,
    WasCaught,
    Finished,
    Eliminated,
    /// <summary>Given up before the line (a team pursuit with too few riders left).</summary>
    Abandoned,
}

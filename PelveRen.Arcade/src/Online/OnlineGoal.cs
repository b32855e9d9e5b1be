namespace PelveRen.Arcade.Online;

/// <summary>
/// Amount's unit follows Kind: rides, minutes or km. Text says 60 as "1 HOUR", 120 as "2 HOURS" and
/// 90 as "90 MIN". Off is never met and Of gives 0 for it. Any other kind with Amount 0 is met by
/// any week.
/// </summary>
public readonly record struct WeeklyGoal(GoalKind Kind, int Amount)
{
    /// The hub's Edit-goal list: a few sensible notches per metric, and the
    /// way to stop having one at all.
    public static readonly WeeklyGoal[] Choices =
    {
        new(GoalKind.Rides, 2), new(GoalKind.Rides, 3), new(GoalKind.Rides, 4),
        new(GoalKind.Rides, 5), new(GoalKind.Rides, 7),
        new(GoalKind.Minutes, 1 * 60), new(GoalKind.Minutes, 2 * 60),
        new(GoalKind.Minutes, 3 * 60), new(GoalKind.Minutes, 5 * 60), new(GoalKind.Minutes, 8 * 60),
        new(GoalKind.Km, 50), new(GoalKind.Km, 100), new(GoalKind.Km, 200), new(GoalKind.Km, 300),
        new(GoalKind.Off, 0),
    };

    /// "3 RIDES", "2 HOURS", "100 KM" - the way the goal is said on the screen.
    /// Minutes that make whole hours are said in hours, the rest in minutes.
    public string Text => Kind switch
    {
        GoalKind.Rides => $"{Amount} RIDES",
        GoalKind.Minutes => Amount % 60 == 0 ? $"{Amount / 60} HOUR{(Amount == 60 ? "" : "S")}" : $"{Amount} MIN",
        GoalKind.Km => $"{Amount} KM",
        _ => "OFF",
    };

    /// The goal metric within one of the server's training rows.
    public double Of(TrainingDay week) => Kind switch
    {
        GoalKind.Rides => week.Rides,
        GoalKind.Minutes => week.Minutes,
        GoalKind.Km => week.Km,
        _ => 0,
    };

    /// With nothing to aim at there is nothing to meet.
    public bool Met(TrainingDay week) => Kind != GoalKind.Off && Of(week) >= Amount;
}

/// One row of the server's training totals: the day it is keyed by, and the
/// rides, minutes, distance and energy counted for it.
public sealed record TrainingDay(DateOnly Day, int Rides, double Minutes, double Km, double KiloJoules);

using System.Text.Json;
using PelveRen.Arcade.Engine;

namespace PelveRen.Arcade.Online;

/// <summary>One FTP estimate, whatever produced it (ramp test, workout, round).</summary>
public sealed record FtpPoint(DateOnly Day, int Ftp, string Source);

/// <summary>
/// The training log. A round is the session here: each finished ride adds to
/// its day's rides, minutes, distance and work.
///
/// The log is kept as one settings entry, appended to, and summed into
/// weekly buckets.
/// </summary>
public sealed class Training(SettingsStore settings)
{
    const string DaysKey = "training.days", GoalKindKey = "goal.kind", GoalAmountKey = "goal.amount";

    // A year and a bit of history: the log stays tiny, and the signal the
    // coach actually wants is weeks, not months.
    const int KeepDays = 400;

    public WeeklyGoal Goal
    {
        get => new((GoalKind)settings.GetInt(GoalKindKey, (int)GoalKind.Days),
                   settings.GetInt(GoalAmountKey, 3));
        set { settings.Set(GoalKindKey, (int)value.Kind); settings.Set(GoalAmountKey, value.Amount); settings.Save(); }
    }

    public List<TrainingDay> Days()
    {
        // A malformed entry reads as an empty log instead of throwing.
        try
        { return JsonSerializer.Deserialize<List<TrainingDay>>(settings.GetString(DaysKey, "[]")) ?? []; }
        catch (JsonException)
        { return []; }
    }

    /// <summary>
    /// Log a finished round. Returns true when this ride is what just met the
    /// week's goal — the caller plays the fanfare, and plays it exactly once
    /// in a week however many times the coach rides after it.
    /// </summary>
    public bool Record(RoundReport report, DateOnly? today = null)
    {
        var ride = report.Ride;
        // Rides under a minute or with more than 3 demo seconds are not logged.
        if (ride is null || ride.Elapsed < OnlineRules.MinRideSeconds || ride.DemoSeconds > OnlineRules.MaxDemoSeconds) return false;
        return Record((today ?? DateOnly.FromDateTime(DateTime.Now)), ride.Elapsed / 60,
                      report.OpenRoad?.Km ?? 0, ride.KiloJoules);
    }

    public bool Record(DateOnly day, double minutes, double km, double kiloJoules)
    {
        // Measured before this ride is added, so the result is true only for the ride that first
        // crosses the goal and false for every later ride that week.
        bool wasMet = Goal.Met(Week(day));

        // Drops days 400 or more days before the ride's day, so the log is trimmed only when
        // something is recorded.
        var days = Days().Where(d => d.Day.DayNumber > day.DayNumber - KeepDays).ToList();
        int at = days.FindIndex(d => d.Day == day);
        var today = at >= 0 ? days[at] : new TrainingDay(day, 0, 0, 0, 0);
        today = today with
        {
            Rides = today.Rides + 1,
            Minutes = today.Minutes + minutes,
            Km = today.Km + km,
            KiloJoules = today.KiloJoules + kiloJoules,
        };
        if (at >= 0) days[at] = today; else days.Add(today);

        // Saved sorted by day, so a newly added day lands in order.
        settings.Set(DaysKey, JsonSerializer.Serialize(days.OrderBy(d => d.Day).ToList()));
        settings.Save();

        return !wasMet && Goal.Met(Week(day));
    }

    // ── Weeks ─────────────────────────────────────────────────────────────
    // ISO-ish weeks: Monday first, because that is what a training plan means
    // by "week 12" and the strip is "this week" to a coach.

    public static DateOnly WeekOf(DateOnly day) => day.AddDays(-(((int)day.DayOfWeek + 6) % 7));

    public TrainingDay Week(DateOnly day)
        => Sum(WeekOf(day), Days().Where(d => WeekOf(d.Day) == WeekOf(day)));

    private static TrainingDay Sum(DateOnly day, IEnumerable<TrainingDay> days)
    {
        var all = days.ToList();
        return new TrainingDay(day, all.Sum(d => d.Rides), all.Sum(d => d.Minutes),
                               all.Sum(d => d.Km), all.Sum(d => d.KiloJoules));
    }

    /// <summary>The last <paramref name="count"/> weeks, oldest first — the chart.</summary>
    public List<TrainingDay> Weeks(DateOnly today, int count)
    {
        var days = Days();
        var monday = WeekOf(today);
        return Enumerable.Range(0, count)
                         .Select(i => monday.AddDays(-7 * (count - 1 - i)))
                         .Select(m => Sum(m, days.Where(d => WeekOf(d.Day) == m)))
                         .ToList();
    }

    /// <summary>
    /// Consecutive weeks the goal has been met, counting this week if it has
    /// been. Zero when there is no goal.
    /// </summary>
    public int WeekStreak(DateOnly today)
    {
        var goal = Goal;
        if (goal.Kind == GoalKind.None) return 0;

        var week = WeekOf(today);
        int streak = goal.Met(Week(today)) ? 1 : 0;
        // An unmet current week does not end the streak. It counts back from last week and stops
        // at the first unmet week.
        for (var back = week.AddDays(-7); goal.Met(Week(back)); back = back.AddDays(-7))
            streak++;
        return streak;
    }

    // ── FTP over time ─────────────────────────────────────────────────────

    public List<FtpPoint> FtpHistory()
    {
        try
        { return JsonSerializer.Deserialize<List<FtpPoint>>(settings.GetString(FtpKey, "[]")) ?? []; }
        catch (JsonException)
        { return []; }
    }

    const string FtpKey = "ftp.history";

    /// <summary>
    /// Note an FTP estimate. One a day is enough — the trend is the point, and
    /// a ramp test can produce three estimates in ten minutes.
    /// </summary>
    public static void NoteFtp(SettingsStore settings, int ftp, string source,
                               DateOnly? today = null)
    {
        var day = today ?? DateOnly.FromDateTime(DateTime.Now);
        var history = new Training(settings).FtpHistory();

        // An unchanged estimate adds no point, even on a later day, so the history holds only
        // changes.
        if (history.Count > 0 && history[^1].Ftp == ftp) return;
        // A new value on the same day replaces that day's point, keeping at most one per day.
        if (history.Count > 0 && history[^1].Day == day)
            history[^1] = new FtpPoint(day, ftp, source);
        else
            history.Add(new FtpPoint(day, ftp, source));

        settings.Set(FtpKey, JsonSerializer.Serialize(history));
    }
}

using System.Text.Json;
using PelveRen.Arcade.Engine;
using PelveRen.Core;

namespace PelveRen.Arcade.Online;

/// <summary>
/// The rider's FTP and the rides it comes from. FitRace never makes anyone do a test to figure it out:
/// a real ride near the top of the rider's power does that in passing. Until then FTP is what they
/// last typed in.
///
/// Detection waits for a few rides before it takes over from the number typed in, and after that a
/// better ride only ever moves it up.
/// </summary>
public sealed class FtpBook(SettingsStore settings)
{
    /// <summary>Rides logged before detection takes over from the number the player typed in.</summary>
    public const int RidesToLearn = 3;

    /// <summary>Shorter than this and a mean-maximal power means nothing worth keeping.</summary>
    public const int MinRideSeconds = 5 * 60;

    /// <summary>Six weeks: how long a ride's number is kept.</summary>
    public const int KeepDays = 42;

    private const string AutoKey = "ftp.auto";
    private const string RidesKey = "ftp.rides";
    private const string EffortsKey = "ftp.efforts";
    private const string SourceKey = "ftp.source";
    private const string NoticeKey = "ftp.notice";

    public bool Auto => settings.GetBool(AutoKey, false);
    public int Rides => settings.GetInt(RidesKey, 0);
    /// <summary>
    /// Never negative once more than three rides are in.
    /// </summary>
    public int RidesLeft => Math.Max(0, RidesToLearn - Rides);

    /// <summary>YOU, TEST or RIDES: what the number in the profile comes from.</summary>
    public string Source => Auto ? settings.GetString(SourceKey, "RIDES") : "YOU";

    public int Ftp => PlayerProfile.LoadFtp(settings);

    /// <summary>Why the number just changed, for the next menu to say once.</summary>
    public string? TakeNotice()
    {
        string notice = settings.GetString(NoticeKey, "");
        if (notice.Length == 0)
            return null;

        settings.Set(NoticeKey, "");
        settings.Save();
        return notice;
    }

    public List<Effort> Efforts()
    {
        try
        {
            // A missing or unreadable list counts as no rides rather than failing the round.
            return JsonSerializer.Deserialize<List<Effort>>(settings.GetString(EffortsKey, "[]")) ?? [];
        }
        catch (JsonException)
        {
            return [];
        }
    }

    /// <summary>
    /// What a ride's power says the FTP is: the strongest the rider held for an hour, for twenty minutes
    /// and for five minutes, each scaled down the way a test of that length reads, and the highest of
    /// the three.
    /// </summary>
    public static int? Estimate(IReadOnlyList<float> seconds)
    {
        double best = 0;
        // Each window's best is scaled by its factor. Example: hour 230 W → 230, twenty minutes
        // 250 W → 237.5, five minutes 300 W → 255, so the estimate is 255.
        foreach (var (window, factor) in new[] { (3600, 1d), (1200, 0.95), (MinRideSeconds, 0.85) })
        {
            if (MeanMax(seconds, window) is double power)
                best = Math.Max(best, power * factor);
        }

        // Null for a ride shorter than five minutes, or one with no power at all.
        return best <= 0 ? null : (int)Math.Round(best);
    }

    /// <summary>The best mean-maximal power over a window, or null if there isn't a window of it.</summary>
    public static double? MeanMax(IReadOnlyList<float> seconds, int window)
    {
        // A running sum over the last `window` seconds. Example: window 3 over 100, 200, 300, 0
        // gives means 200 and 166.7, so 200.
        if (window <= 0 || seconds.Count < window)
            return null;

        double total = 0, best = 0;
        for (int i = 0; i < seconds.Count; i++)
        {
            total += seconds[i];
            if (i >= window)
                total -= seconds[i - window];
            if (i >= window - 1)
                best = Math.Max(best, total / window);
        }

        return best;
    }

    /// <summary>
    /// Called after every round: files away a ride good enough to count. A ride with somebody else on
    /// the road doesn't count.
    /// </summary>
    public void Record(RoundReport report, DateOnly? today = null)
    {
        var ride = report.Ride ?? (report.Riders.Count == 1 ? report.Riders[0] : null);
        // A ride counts only if it is solo, at least five minutes long, and has no more than three
        // seconds of demo.
        if (ride == null || report.Riders.Count > 1 || ride.Elapsed < MinRideSeconds || ride.DemoSeconds > OnlineRules.MaxDemoSeconds)
            return;

        Record(ride.History, today ?? DateOnly.FromDateTime(DateTime.Now));
    }

    public void Record(IReadOnlyList<float> seconds, DateOnly today)
    {
        var score = Estimate(seconds);
        if (score is not int watts)
            return;

        // A ride exactly 42 days old is dropped; one 41 days old is kept. The new ride is added
        // after the pruning, so it always survives.
        var efforts = Efforts().Where(e => e.Day.DayNumber > today.DayNumber - KeepDays).ToList();
        efforts.Add(new(today, watts));
        settings.Set(EffortsKey, JsonSerializer.Serialize(efforts));
        // Rides reads this new count below, so the third ride is the one that switches detection
        // on.
        settings.Set(RidesKey, Rides + 1);

        int best = efforts.Max(e => e.Watts);
        // Read before Set changes it, so the notice can show the old value.
        int ftp = Ftp;

        // Until enough rides are in, the player's own number stands; once they are, the best ride takes
        // over, and after that a better one raises it.
        if (!Auto && Rides >= RidesToLearn)
        {
            // Auto and the source must be stored before Set, because Set reads Source through
            // Auto. At takeover the best ride replaces the typed number even if it is lower.
            settings.Set(AutoKey, true);
            settings.Set(SourceKey, "RIDES");
            Set(best, $"FTP SET FROM YOUR RIDES: {best} W");
        }
        else if (Auto && best > ftp)
        {
            Set(best, $"FTP UP: {ftp} → {Clamp(best)} W");
        }

        settings.Save();
    }

    /// <summary>Adopts the result of a test taken on the fitrace web app. Whatever FitRace thought before is dropped.</summary>
    public void TestResult(int ftp)
    {
        // Read before it's overwritten, for the notice.
        int old = Ftp;
        // Same order as in Record: Auto and source first, since Set reads Source.
        settings.Set(AutoKey, true);
        settings.Set(SourceKey, "TEST");
        settings.Set(EffortsKey, "[]");
        Set(ftp, $"FTP TEST: {old} → {Clamp(ftp)} W");
        settings.Save();
    }

    /// <summary>
    /// Example: 700 W is stored as 600, and 40 W as 60.
    /// </summary>
    private static int Clamp(int watts) => Math.Clamp(watts, PlayerProfile.MinFtp, PlayerProfile.MaxFtp);

    private void Set(int watts, string notice)
    {
        settings.Set(PlayerProfile.FtpKey, Clamp(watts));
        settings.Set(NoticeKey, notice);
        Training.NoteFtp(settings, Clamp(watts), Source);
    }

    /// <summary>One ride's number: the day it was ridden, and what it works out to.</summary>
    public sealed record Effort(DateOnly Day, int Watts);
}

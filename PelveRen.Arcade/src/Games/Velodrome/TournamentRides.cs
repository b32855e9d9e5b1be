/*
 * Keeps, in a SettingsStore as JSON, a list of unposted tournament rounds for each event and a
 * capped history of tournament sittings, and turns a group of rounds into one shareable ride. Add
 * and Note each load their list, change it and save it straight away. Add also hands back older
 * rounds that a long gap has cut off. Share drops rounds that StravaLink already reports as
 * posted, merges the laps of the rest into one joined .fit, and builds a RideShare with a picture
 * card. When no outcome is given, that share's Posted callback removes the rounds it covered from
 * the pending list.
 */
using System.IO;
using System.Text.Json;
using PelveRen.Arcade.Engine;
using PelveRen.Arcade.Games.OpenRoad;
using PelveRen.Arcade.Menu;
using PelveRen.Arcade.Online;
using PelveRen.Arcade.Ride;
using PelveRen.Core;

namespace PelveRen.Arcade.Games.Velodrome;

/// <summary>
/// One track tournament the rider rode: its event, its rounds, and its result
/// once the tournament was decided.
/// </summary>
public sealed record TournamentSitting(TrackEvent Event, List<TournamentRide> Rides, TrackTournament.Result? Outcome = null);

public static class TournamentRides
{
    /// <summary>
    /// Holds the sittings history that Sittings reads and Note writes; pending rounds live under
    /// per-event keys instead.
    /// </summary>
    const string SittingsKey = "strava.tours";
    /// <summary>
    /// Note keeps only the newest this many sittings each time it saves, so older ones are dropped.
    /// </summary>
    public const int MaxSittings = 40;

    /// <summary>
    /// Each event gets its own key, built from the event's string form.
    /// </summary>
    static string Key(TrackEvent e) => $"strava.tour.{e}";

    public static List<TournamentRide> Pending(SettingsStore s, TrackEvent e)
    {
        try
        {
            // A missing key falls back to "[]", which gives an empty list. Malformed JSON also
            // gives an empty list, because only JsonException is caught.
            return JsonSerializer.Deserialize<List<TournamentRide>>(s.GetString(Key(e), "[]")) ?? new();
        }
        catch (JsonException)
        {
            return new List<TournamentRide>();
        }
    }

    static void Keep(SettingsStore s, TrackEvent e, List<TournamentRide> rides)
    {
        // An empty list removes the key instead of storing "[]", and Pending then reads its
        // default.
        if (rides.Count == 0) s.Remove(Key(e));
        else s.Set(Key(e), JsonSerializer.Serialize(rides));
        s.Save();
    }

    /// <summary>
    /// Shared by Add and Note, and measured between the Ended times of two rides.
    /// </summary>
    public static readonly TimeSpan Apart = TimeSpan.FromHours(6);

    /// The ride just finished joins its tournament's stretch; rounds left behind
    /// more than six hours earlier can only have been given up, and are returned to be posted.
    public static List<TournamentRide> Add(SettingsStore s, TrackEvent e, TournamentRide ride)
    {
        var rides = Pending(s, e);
        var abandoned = new List<TournamentRide>();
        // Only the last stored ride is compared. Example: if it ended at 10:00 and this one ends
        // at 17:00, the 7h gap is over 6h, so the old rounds are returned and a fresh list starts
        // with this ride. A gap of exactly 6h keeps them together.
        if (rides.Count > 0 && ride.Ended - rides[^1].Ended > Apart)
        {
            abandoned = rides;
            rides = new();
        }
        rides.Add(ride);
        Keep(s, e, rides);
        return abandoned;
    }

    public static void Remove(SettingsStore s, TrackEvent e, IReadOnlyList<TournamentRide> posted)
    {
        var rides = Pending(s, e);
        // Rounds are matched by file path only, so every stored entry with a posted file is
        // removed.
        rides.RemoveAll(r => posted.Any(p => p.File == r.File));
        Keep(s, e, rides);
    }

    public static void Clear(SettingsStore s, TrackEvent e) => Keep(s, e, new List<TournamentRide>());

    /// <summary>The rider's recent tournaments, with the result of each one
    /// that was won out.</summary>
    public static List<TournamentSitting> Sittings(SettingsStore s)
    {
        try
        {
            return JsonSerializer.Deserialize<List<TournamentSitting>>(s.GetString(SittingsKey, "[]")) ?? new();
        }
        catch (JsonException)
        {
            return new List<TournamentSitting>();
        }
    }

    /// Notes a finished round in the rider's recent tournaments, starting a new
    /// one when the last of its event is decided or was ridden too long ago.
    public static void Note(SettingsStore s, TrackEvent e, TournamentRide ride, TrackTournament.Result? outcome)
    {
        var all = Sittings(s);
        int n = all.FindLastIndex(x => x.Event == e);
        // A new sitting starts if the event has none yet, its latest is decided, the gap is over
        // six hours, or a different event's sitting follows it. Example: with [Sprint, Keirin]
        // stored, a Sprint ride gives n=0, which is not last, and the last is Keirin, so a new
        // Sprint sitting is appended.
        if (n < 0 || all[n].Outcome.HasValue || ride.Ended - all[n].Rides[^1].Ended > Apart || (n != all.Count - 1 && all[^1].Event != e))
        {
            all.Add(new TournamentSitting(e, new(), null));
            n = all.Count - 1;
        }
        all[n].Rides.Add(ride);
        // Only Champion and RunOver close a sitting. Any other value, or null, leaves it open for
        // the next round.
        if (outcome is TrackTournament.Result.Champion or TrackTournament.Result.RunOver)
            all[n] = all[n] with { Outcome = outcome };
        // TakeLast drops the oldest sittings beyond MaxSittings.
        s.Set(SittingsKey, JsonSerializer.Serialize(all.TakeLast(MaxSittings).ToList()));
        s.Save();
    }

    /// <summary>The rounds still to post, and whether any of them were already.</summary>
    public static (List<TournamentRide> Rides, bool Posted) NotPosted(StravaLink strava, IReadOnlyList<TournamentRide> rides)
    {
        var left = rides.Where(r => strava.PostedAt(r.File) == null).ToList();
        // Posted is true when at least one round was filtered out.
        return (left, left.Count < rides.Count);
    }

    /// The rounds a card covers: ROUND 1, ROUNDS 1-2.
    public static string Range(IReadOnlyList<TournamentRide> rides) =>
        rides.Count == 1 || rides[0].Round == rides[^1].Round
            ? $"ROUND {rides[^1].Round}"
            : $"ROUNDS {rides[0].Round}-{rides[^1].Round}";

    /// Joins the rounds into one .fit, publishable like an endurance tour of
    /// its own race laps. Rode in one sitting they are one unbroken run, and
    /// that is what the file shows.
    public static RideShare? Share(ArcadeContext ctx, TrackEvent e, IReadOnlyList<TournamentRide> rides, TrackTournament.Result? outcome, int weight, bool postNow, bool asks = false)
    {
        var (left, posted) = NotPosted(ctx.Strava, rides);
        rides = left;
        // If every round is already posted there is nothing to share, so the method returns null.
        if (rides.Count == 0) return null;
        var laps = new List<FitLap>();
        var counted = new List<TournamentRide>();
        foreach (var r in rides)
        {
            try
            {
                var read = FitFile.Read(File.ReadAllBytes(r.File));
                // Rounds whose file can't be parsed or read are skipped without error. From here
                // on, counted holds only the rounds that supplied laps, and titles, stats and
                // Covers use counted.
                if (read is null) continue;
                laps.AddRange(read);
                counted.Add(r);
            }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException) { }
        }
        if (laps.Count == 0) return null;
        // Sorting by start time keeps the joined file chronological, whatever order the rounds
        // came in.
        laps.Sort((a, b) => a.Start.CompareTo(b.Start));
        string e_name = TrackSettings.EventNames[(int)e];
        // The stage and the "Out in round" title use the last counted ride's round.
        int round = counted[^1].Round, won = counted.Count(r => r.Won);
        string title = outcome switch
        {
            TrackTournament.Result.Champion => "World champion!",
            TrackTournament.Result.RunOver => $"Out in round {round}",
            _ => $"Tournament: {Range(counted).ToLowerInvariant()}",
        };
        string stravaTitle = $"FitRace Track Tournament {Titled(e_name)} · {Titled(Range(counted))}{(outcome == TrackTournament.Result.Champion ? " · World champion" : "")}";
        string? file = null;
        try
        {
            // The name comes from the first lap's start time, so the same event in the same minute
            // gets the same path, and a later share overwrites it.
            file = JoinedFile(ctx, e, laps[0].Start);
            Directory.CreateDirectory(Path.GetDirectoryName(file)!);
            File.WriteAllBytes(file, FitFile.Write(laps));
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException) { file = null; }
        var samples = laps.SelectMany(l => l.Samples).ToList();
        // With no samples the average is 0, and W/KG shows an empty string whenever PerKilo gives
        // null.
        double average = samples.Count > 0 ? samples.Average(s => s.Watts) : 0f;
        var picture = new RidePicture
        {
            Kind = "TOURNAMENT",
            Place = "track",
            Title = title,
            Subtitle = $"{e_name} TOURNAMENT  ·  {TrackTournament.Stage(round)}",
            Stats =
            [
                new("ROUNDS WON", $"{won} / {counted.Count}"),
                new("RIDDEN", RideScreen.FormatTime(samples.Count)),
                new("AVG POWER", $"{average:0} W"),
                new("W/KG", PlayerProfile.PerKilo(average, weight) ?? ""),
            ],
            RowsTitle = "ROUNDS",
            Rows = [.. counted.TakeLast(7).Select(r => new PictureRow($"{r.Round}  {TrackTournament.RoundName(r.Round)}", (r.Won ? "WON" : "LOST") + "  " + r.Result, false, r.Won ? UiColors.Good : UiColors.Bad))],
            AveragePower = average,
            Power = [.. samples.Select(s => s.Watts)],
        };
        // With no outcome, the label shows the round range and the Posted callback clears the
        // counted rounds from the pending list. It also asks only when no round had been posted
        // before and there is an outcome or asks was set.
        return new RideShare(ctx, file, stravaTitle, picture, postNow)
        {
            PostLabel = outcome == null || posted ? $"POST {Range(counted)} ›" : "POST ›",
            Posted = outcome == null ? () => Remove(ctx.Settings, e, counted) : null,
            Covers = [.. counted.Select(r => r.File)],
            Asks = (outcome != null || asks) && !posted,
        };
    }

    /// <summary>Same place and moment, same file.</summary>
    public static string JoinedFile(ArcadeContext ctx, TrackEvent e, DateTime start) =>
        Path.Combine(ctx.RidesFolder, "Tournaments",
            RideFiles.Clean($"{start.ToLocalTime():yyyy-MM-dd HHmm} FitRace Track tournament {TrackSettings.EventNames[(int)e]}") + ".fit");

    /// SETTINGS SPRINT -> Settings Sprint.
    static string Titled(string caps)
    {
        string sentence = RideShare.Sentence(caps);
        // If RideShare.Sentence gives nothing, the caps text is used unchanged.
        if (string.IsNullOrEmpty(sentence)) return caps;
        // Each word that now starts lowercase gets its first letter upper-cased, and the rest of
        // the word keeps the sentence casing.
        return string.Join(' ', sentence.Split(' ')
            .Select(w => w.Length > 0 && char.IsLower(w[0]) ? char.ToUpperInvariant(w[0]) + w[1..] : w));
    }
}

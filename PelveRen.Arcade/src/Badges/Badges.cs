/*
 * Awards badges from finished rides and keeps their record in the settings store. Record is where
 * awarding happens: it drops rides without real watts, reads the lifetime stats and the earned map
 * from settings, folds the report into the stats, awards badges through a local helper, writes
 * both back and saves, then queues the new badges. DrawToasts, called each frame, shows that queue
 * one badge at a time. Earned, Stats and PartyGamesPlayed re-read settings on every access, so the
 * store holds all badge state and only the toast queue lives in this object.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using PelveRen.Arcade.Engine;
using PelveRen.Arcade.Games.OpenRoad;
using PelveRen.Arcade.Online;
using Microsoft.Xna.Framework;

namespace PelveRen.Arcade.Badges;

/// <summary>
/// The badges the game awards, and the record of which ones this device has earned.
/// </summary>
public sealed class BadgeBook
{
    /// <summary>Every badge the game can award, in the order the book shows them.</summary>
    public static readonly IReadOnlyList<Badge> All =
    [
        new("first-ride", "FIRST RIDE", "FINISH YOUR FIRST OPEN ROAD RIDE", "1ST", BadgeKind.Ride),
        new("km-50", "HALF CENTURY", "RIDE 50 KM IN OPEN ROAD", "50", BadgeKind.Ride,
            s => (s.OpenRoadKm, 50)),
        new("km-100", "CENTURY", "RIDE 100 KM IN OPEN ROAD", "100", BadgeKind.Ride,
            s => (s.OpenRoadKm, 100)),
        new("km-1000", "THOUSAND CLUB", "RIDE 1000 KM IN OPEN ROAD", "1K", BadgeKind.Ride,
            s => (s.OpenRoadKm, 1000)),
        new("climber", "CLIMBER", "CLIMB 300 M IN ONE RIDE", "↑", BadgeKind.Ride),
        new("hour", "HOUR OF POWER", "RIDE FOR AN HOUR IN ONE GO", "60", BadgeKind.Ride),
        new("podium", "PODIUM", "FINISH IN THE TOP 3 OF A FIELD OF 4 OR MORE", "3", BadgeKind.Ride),
        new("winner", "WINNER", "WIN A RIDE AGAINST 3 OR MORE RIVALS", "★", BadgeKind.Ride),
        new("ghost", "GHOSTBUSTER", "BEAT YOUR OWN GHOST", "G", BadgeKind.Ride),
        new("daily-1", "DAILY RIDER", "FINISH A DAILY CHALLENGE", "D", BadgeKind.Daily),
        new("daily-7", "DAILY HABIT", "FINISH 7 DAILY CHALLENGES", "7D", BadgeKind.Daily,
            s => (s.Dailies, 7)),
        new("live-1", "GOING LIVE", "FINISH A LIVE RACE", "L", BadgeKind.Live),
        new("live-win", "LIVE WINNER", "WIN A LIVE RACE", "★", BadgeKind.Live),
        new("streak-3", "ON A ROLL", "RIDE 3 DAYS IN A ROW", "3", BadgeKind.Habit,
            s => (s.Streak, 3)),
        new("streak-7", "WEEK STREAK", "RIDE 7 DAYS IN A ROW", "7", BadgeKind.Habit,
            s => (s.Streak, 7)),
        new("kj-5000", "FURNACE", "BURN 5000 KJ ACROSS ALL GAMES", "KJ", BadgeKind.Habit,
            s => (s.KiloJoules, 5000)),
        new("all-games", "ALL-ROUNDER", "PLAY EVERY PARTY GAME", "ALL", BadgeKind.Party),
    ];

    /// <summary>Looks a badge up by id, or null for one this build does not know.</summary>
    public static Badge? Find(string id) => All.FirstOrDefault(b => b.Id == id);

    /// <summary>
    /// partyGames is the list of game ids the all-games badge is checked against. For builds a
    /// second book over another store with the same list but its own empty toast queue.
    /// </summary>
    public BadgeBook(SettingsStore settings, IReadOnlyList<string> partyGames)
    {
        this.settings = settings;
        this.partyGames = partyGames;
    }

    /// <summary>Every badge this device has earned, with the day it was earned.</summary>
    public IReadOnlyDictionary<string, DateOnly> Earned => LoadEarned();

    /// <summary>The number of party games offered, so the book can show how close "all games" is.</summary>
    public int PartyGameCount => partyGames.Count;
    /// <summary>How many of the party games the rider has played.</summary>
    public int PartyGamesPlayed => partyGames.Count(LoadStats().GamesPlayed.Contains);

    /// <summary>The same book over different settings.</summary>
    public BadgeBook For(SettingsStore other) => new(other, partyGames);

    /// <summary>Everything accumulated so far.</summary>
    public BadgeStats Stats => LoadStats();

    /// <summary>
    /// Folds a finished ride into the running stats, awards whatever it unlocked, and returns
    /// those badges for the caller to surface. Rides without real watts count toward nothing.
    /// </summary>
    public List<Badge> Record(RoundReport report, DateOnly? today = null)
    {
        // Returns before anything is loaded, so such a ride changes no stats, not even the set of
        // games played, and queues no toast.
        if (!OnlineRules.RealWatts(report.Riders))
        {
            return new();
        }

        // This one day is used for every date the call stores: earned dates, the streak day and
        // the daily day.
        var day = today ?? DailyChallenge.Today();
        var stats = LoadStats();
        var earned = LoadEarned();
        var newly = new List<Badge>();

        // Skips ids already earned, which keeps the first earned date, and ids Find does not know.
        // So a badge reached twice in one call, as hour can be through both the ride time and the
        // open-road seconds, is added to newly only once.
        void Award(string id)
        {
            if (earned.ContainsKey(id) || Find(id) is not { } badge)
            {
                return;
            }

            earned[id] = day;
            newly.Add(badge);
        }

        // GamesPlayed is a set, so replaying a game adds nothing; the game is added even when the
        // report carries no ride.
        stats.GamesPlayed.Add(report.Game);

        var ride = report.Ride;
        if (ride is not null)
        {
            stats.KiloJoules += ride.KiloJoules;
            // Rides with Elapsed below 60 never touch the streak, though their kilojoules above
            // still count.
            if (ride.Elapsed >= 60)
            {
                // Only the first qualifying ride of a day moves the streak; later ones that day
                // find LastRideDay already equal to day.
                if (stats.LastRideDay != day)
                {
                    // Consecutive days extend the streak and anything else restarts it: with
                    // LastRideDay yesterday a streak of 3 becomes 4, while a gap of a day or more,
                    // or a null LastRideDay, sets it to 1. BestStreak only rises.
                    stats.Streak = stats.LastRideDay == day.AddDays(-1) ? stats.Streak + 1 : 1;
                    stats.BestStreak = Math.Max(stats.BestStreak, stats.Streak);
                    stats.LastRideDay = day;
                }
            }
            if (ride.Elapsed >= 3600)
            {
                Award("hour");
            }
        }

        if (report.OpenRoad is { } open)
        {
            // Distance counts whether or not the ride was finished.
            stats.OpenRoadKm += open.Km;
            if (open.Finished)
            {
                Award("first-ride");
            }
            if (open.Climbed >= 300)
            {
                Award("climber");
            }
            if (open.Seconds >= 3600)
            {
                Award("hour");
            }
            // Podium and winner both need a finished ride in a field of at least 4; position 1 in
            // such a field earns both in the same call.
            if (open.Finished && open.Riders >= 4 && open.Position <= 3)
            {
                Award("podium");
            }
            if (open.Finished && open.Riders >= 4 && open.Position == 1)
            {
                Award("winner");
            }
            if (open.BeatGhost)
            {
                Award("ghost");
            }
            // Counts at most one daily per day: a second finished daily on the same day neither
            // raises Dailies nor moves LastDailyDay. Dailies feeds daily-7 through the threshold
            // loop below.
            if (open.Finished && open.Daily && stats.LastDailyDay != day)
            {
                stats.Dailies++;
                stats.LastDailyDay = day;
                Award("daily-1");
            }
            // Any finished live race earns live-1; the win needs position 1 with at least 2
            // riders, a smaller field than the 4 the open-road winner needs.
            if (open.Finished && open.Live)
            {
                Award("live-1");
                if (open.Position == 1 && open.Riders >= 2)
                {
                    Award("live-win");
                }
            }
        }

        // Awarded once every party game id is in GamesPlayed, other games in the set being
        // ignored; with an empty list the check passes at once.
        if (partyGames.All(stats.GamesPlayed.Contains))
        {
            Award("all-games");
        }

        // Thresholds on a single lifetime number: one rule instead of one branch per badge.
        foreach (var badge in All.Where(b => b.Progress is not null))
        {
            // Runs after this ride has been folded in, so the ride counts: OpenRoadKm going from
            // 98 to 101.4 gives (101.4, 100) for km-100 and awards it. Every recorded ride
            // rechecks all thresholds, not just the ones it touched.
            var (have, need) = badge.Progress!(stats);
            if (have >= need)
            {
                Award(badge.Id);
            }
        }

        // Both maps are written to the store before Save, and toasts are queued only after Save
        // returns, so a badge is announced only once its record has been written.
        SaveStats(stats);
        SaveEarned(earned);
        settings.Save();
        foreach (var badge in newly)
        {
            toasts.Enqueue(badge);
        }
        // newly holds the badges in award order, the same order they were queued.
        return newly;
    }

    /// <summary>
    /// The announcements that say a badge has been earned, shown one at a time.
    /// </summary>
    private readonly Queue<Badge> toasts = new();

    private const double ToastSeconds = 4.5;
    /// <summary>
    /// -1 means the front toast has not been drawn yet; its clock starts on its first draw, not
    /// when it was queued.
    /// </summary>
    private double toastStart = -1;

    public void DrawToasts(UiCanvas ui, double time)
    {
        if (toasts.Count == 0)
        {
            return;
        }
        if (toastStart < 0)
        {
            toastStart = time;
        }
        var age = time - toastStart;
        // Once past 4.5 seconds the toast is dropped and nothing is drawn this frame; the next
        // toast starts timing on the following call.
        if (age > ToastSeconds)
        {
            toasts.Dequeue();
            toastStart = -1;
            return;
        }

        var badge = toasts.Peek();
        // Fades in over the first quarter second and out over the last: at age 0.1 alpha is 0.4,
        // at 2 it is 1, at 4.4 it is (4.5 - 4.4) * 4 = 0.4.
        var alpha = (float)Math.Clamp(Math.Min(age * 4, (ToastSeconds - age) * 4), 0, 1);
        const float width = 200;
        const float height = 34;
        var left = (Ui.W - width) / 2;
        // The same alpha slides the panel down: at 0 it sits fully above the screen at -34, at 1
        // its top is at -34 + 44 = 10.
        var top = -height + (height + 10) * alpha;
        ui.Panel(left, top, width, height, 10, UiColors.GlassLight);
        BadgeIcon(ui, badge, left + 19, top + height / 2, 12, true);
        ui.Text("NEW BADGE", left + 38, top + 7, 6, badge.Color, UiWeight.Bold, UiAlign.Left);
        ui.Text(badge.Title, left + 38, top + 15, 10, UiColors.Text, UiWeight.Bold, UiAlign.Left);
    }

    /// <summary>
    /// Locked badges keep their icon but draw in greys. Icons longer than two characters, such as
    /// 1ST or 100, are drawn at three quarters of the radius.
    /// </summary>
    public static void BadgeIcon(UiCanvas ui, Badge badge, float cx, float cy, float radius, bool earned)
    {
        ui.Circle(cx, cy, radius + 1.5f, earned ? Color.White * 0.9f : UiColors.Line);
        ui.Circle(cx, cy, radius, earned ? badge.Color : new Color(48, 54, 76));
        var size = radius * (badge.Icon.Length > 2 ? 0.75f : 1f);
        ui.Text(badge.Icon, cx, cy - size * 0.62f, size, earned ? Color.White : UiColors.TextFaint,
            UiWeight.Bold, UiAlign.Center);
    }

    // --- storage ---------------------------------------------------------------------------

    Dictionary<string, DateOnly> LoadEarned()
    {
        var earned = new Dictionary<string, DateOnly>();
        // Stored as id=yyyy-MM-dd entries joined by '|'; an empty or missing setting gives an
        // empty map.
        foreach (var entry in settings.GetString("badges.earned", "").Split('|', StringSplitOptions.RemoveEmptyEntries))
        {
            var part = entry.Split('=');
            // Entries without exactly one '=' or with an unreadable date are skipped; a repeated
            // id keeps its last date.
            if (part.Length == 2 && DateOnly.TryParseExact(part[1], "yyyy-MM-dd",
                    CultureInfo.InvariantCulture, DateTimeStyles.None, out var day))
            {
                earned[part[0]] = day;
            }
        }
        return earned;
    }

    void SaveEarned(Dictionary<string, DateOnly> earned)
    {
        // Writes the format LoadEarned reads; the ids in All contain neither '|' nor '='.
        settings.Set("badges.earned", string.Join('|', earned.Select(kv => $"{kv.Key}={kv.Value:yyyy-MM-dd}")));
    }

    /// <summary>
    /// Empty or malformed text gives null, and a null LastRideDay makes the next streak start at 1.
    /// </summary>
    static DateOnly? Day(string text) =>
        DateOnly.TryParseExact(text, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var day)
            ? day : null;

    BadgeStats LoadStats()
    {
        // A missing or unreadable number leaves the out value at 0; invariant culture matches how
        // SaveStats writes it.
        double.TryParse(settings.GetString("badges.km", "0"), NumberStyles.Float, CultureInfo.InvariantCulture, out var km);
        double.TryParse(settings.GetString("badges.kj", "0"), NumberStyles.Float, CultureInfo.InvariantCulture, out var kj);
        return new BadgeStats
        {
            OpenRoadKm = km,
            KiloJoules = kj,
            Dailies = settings.GetInt("badges.dailies", 0),
            Streak = settings.GetInt("badges.streak", 0),
            BestStreak = settings.GetInt("badges.bestStreak", 0),
            LastRideDay = Day(settings.GetString("badges.lastRideDay", "")),
            LastDailyDay = Day(settings.GetString("badges.lastDailyDay", "")),
            GamesPlayed = settings.GetString("badges.games", "").Split(',', StringSplitOptions.RemoveEmptyEntries).ToHashSet(),
        };
    }

    void SaveStats(BadgeStats s)
    {
        // Km keeps three decimals and kJ one, so each save rounds: 12.34567 km is stored as
        // 12.346.
        settings.Set("badges.km", s.OpenRoadKm.ToString("0.###", CultureInfo.InvariantCulture));
        settings.Set("badges.kj", s.KiloJoules.ToString("0.#", CultureInfo.InvariantCulture));
        settings.Set("badges.dailies", s.Dailies);
        settings.Set("badges.streak", s.Streak);
        settings.Set("badges.bestStreak", s.BestStreak);
        settings.Set("badges.lastRideDay", s.LastRideDay?.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) ?? "");
        settings.Set("badges.lastDailyDay", s.LastDailyDay?.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) ?? "");
        // Sorted so the same set always writes the same string.
        settings.Set("badges.games", string.Join(',', s.GamesPlayed.Order()));
    }

    readonly SettingsStore settings;
    readonly IReadOnlyList<string> partyGames;
}

/// <summary>What has to happen for an earned badge.</summary>
public enum BadgeKind
{
    Ride,
    Daily,
    Live,
    Habit,
    Party,
}

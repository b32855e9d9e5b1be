/*
 * Turns a date into one shared race and shows a screen for it. The static class fixes the Danish
 * calendar day, derives a seed and a themed title from it, and pins every race-shaping setting.
 * The screen builds all of its state in OnEnter, which must run before Update or DrawUi because
 * the fields start as null!. Update polls two online tasks, for today's board and the player's
 * rank, and moves their results into fields that DrawUi reads. When the Danish day changes,
 * everything is rebuilt.
 */
using System;
using System.Threading.Tasks;
using PelveRen.Arcade.Engine;
using PelveRen.Arcade.Menu;
using PelveRen.Arcade.Online;
using Microsoft.Xna.Framework;

namespace PelveRen.Arcade.Games.OpenRoad;

/// <summary>One shared challenge per Danish day: everyone rides the SAME generated route
/// (seeded by date), and the fastest time of the day leads the board. Each weekday has its
/// own distance and terrain.</summary>
public static class DailyChallenge
{
    /// <summary>
    /// Leaderboard category sent with both the board query and the rank query, so both read the
    /// same daily table.
    /// </summary>
    public const string Category = "daily";

    /// <summary>
    /// Indexed by (int)DayOfWeek, where Sunday is 0, so the seven entries must stay in
    /// Sunday-to-Saturday order.
    /// </summary>
    private static readonly (int Distance, TerrainKind Terrain, string Name)[] Week =
    {
        (15, TerrainKind.Alpine,  "SUNDAY IN THE MOUNTAINS"),
        (10, TerrainKind.Rolling, "MONDAY ROLLER"),
        (8,  TerrainKind.Hilly,   "HILLY TUESDAY"),
        (15, TerrainKind.Flat,    "FLAT-OUT WEDNESDAY"),
        (12, TerrainKind.Rolling, "THURSDAY CLASSIC"),
        (6,  TerrainKind.Hilly,   "FRIDAY KICKER"),
        (25, TerrainKind.Rolling, "SATURDAY LONG RIDE"),
    };

    /// <summary>Windows ships no IANA database; "Europe/Copenhagen" exists on macOS/Linux.</summary>
    private static TimeZoneInfo FindDenmark()
    {
        // The IANA id is tried first, then the Windows id for the zone that contains Copenhagen; a
        // lookup that fails moves on to the next id.
        foreach (string id in new[] { "Europe/Copenhagen", "Romance Standard Time" })
            try { return TimeZoneInfo.FindSystemTimeZoneById(id); }
            catch (Exception e) when (e is TimeZoneNotFoundException or InvalidTimeZoneException) { }
        // Fixed UTC+1 with no daylight saving, so in summer this fallback puts the day boundary
        // one hour later than CEST would.
        return TimeZoneInfo.CreateCustomTimeZone("CET", TimeSpan.FromHours(1), "CET", "CET");
    }

    /// <summary>
    /// Resolved once when the type is first used and shared by every Today call.
    /// </summary>
    private static readonly TimeZoneInfo Denmark = FindDenmark();

    /// <summary>The Danish day NOW: CET in winter, CEST in summer.</summary>
    public static DateOnly Today(DateTimeOffset now) => DateOnly.FromDateTime(TimeZoneInfo.ConvertTime(now, Denmark).DateTime);
    /// <summary>
    /// Both overloads go through the same conversion; the parameterized one can be given a fixed
    /// instant.
    /// </summary>
    public static DateOnly Today() => Today(DateTimeOffset.UtcNow);

    /// <summary>Deterministic across .NET builds (string hashing isn't contractually stable).</summary>
    public static int Seed(DateOnly day) => (int)((uint)(day.DayNumber * 2654435761L) % 999983u) + 1;

    /// <summary>
    /// Uses the same weekday index as Week, so the title always matches the distance and terrain in
    /// Settings.
    /// </summary>
    public static string Title(DateOnly day) => Week[(int)day.DayOfWeek].Name;

    /// <summary>My settings, with everything that shapes the race fixed: the day's distance and
    /// terrain, five robots in one power band. Style, hills, steering, demo power, ghost and FTP
    /// stay mine.</summary>
    public static RideSettings Settings(DateOnly day, RideSettings mine)
    {
        var theme = Week[(int)day.DayOfWeek];
        // Only the listed properties are set, and any other RideSettings property keeps its
        // default. Daily = day tags the ride as the challenge for that date.
        return new RideSettings
        {
            Goal = RideGoal.Distance, Distance = theme.Distance, Miles = false, Terrain = theme.Terrain,
            WorldSpeed = 1, Robots = 5,
            // The same robot power band for everyone.
            MinWatts = 170, MaxWatts = 250,
            Style = mine.Style, TrainerHills = mine.TrainerHills, Steering = mine.Steering,
            DemoWatts = mine.DemoWatts, Ghost = mine.Ghost, Ftp = mine.Ftp, Daily = day
        };
    }
}

public sealed class DailyChallengeScreen : ModernScreen
{
    private OptionsMenu _menu = null!;
    private DateOnly _day;
    private RideSettings _settings = null!;
    private Route _route = null!;
    private System.Collections.Generic.List<LeaderboardRow> _rows = new();
    private Task<System.Collections.Generic.List<LeaderboardRow>>? _board;
    private Task<RankInfo?>? _rank;
    private RankInfo? _mine;
    private bool _failed;
    private double _lastUpdate;

    /// <summary>
    /// Settings, route and menu are all rebuilt from the current day. This lets Update call it
    /// again after midnight.
    /// </summary>
    public override void OnEnter()
    {
        _day = DailyChallenge.Today();
        _settings = DailyChallenge.Settings(_day, RideSettings.Load(Ctx.Settings));
        // The route comes from the day's seed. The same seed is handed to RideScreen below, so the
        // profile preview and the ride use one seed.
        _route = Route.Generate(DailyChallenge.Seed(_day), _settings.Terrain, _settings.RouteLength);

        _menu = new OptionsMenu([new MenuItem("START TODAY'S RIDE")
        {
            Activate = () => Ctx.Screens.Push(new RideScreen(_settings, DailyChallenge.Seed(_day)))
        }])
        { RowHeight = 17 };
        // Starts the first queries right away, so the board can show results without waiting for a
        // poll.
        Fetch();
    }

    private void Fetch()
    {
        // When online is off, both tasks stay null and DrawUi shows the offline message.
        if (!Ctx.Online.Enabled) return;
        _board = Ctx.Online.Leaderboard("ride", DailyChallenge.Category, Period.Day, null, limit: 8);
        _rank = Ctx.Online.PlayerRank("ride", DailyChallenge.Category, Period.Day, null);
    }

    public override void Update(float dt)
    {
        UpdateWorld(dt);
        // Compared every frame. After Danish midnight, OnEnter rebuilds the challenge, and the
        // early return skips this frame's polling and input.
        if (DailyChallenge.Today() != _day) { OnEnter(); return; } // midnight passed
        if (Ctx.Time - _lastUpdate > 0.5) Fetch();
        _lastUpdate = Ctx.Time;
        // The task is cleared once it is read, so each result is applied only once. A faulted
        // board sets _failed but keeps any earlier rows.
        if (_board is { IsCompleted: true } board)
        {
            _board = null;
            _failed = !board.IsCompletedSuccessfully;
            if (board.IsCompletedSuccessfully) _rows = board.Result;
        }
        if (_rank is { IsCompleted: true } rank)
        {
            _rank = null;
            // If the rank query fails, the previous rank stays on screen.
            if (rank.IsCompletedSuccessfully) _mine = rank.Result;
        }
        // Back is checked before the menu sees input, so the screen pops without also activating
        // an item.
        if (Ctx.Input.Pressed(InputAction.Back)) { Ctx.Screens.Pop(); return; }
        _menu.Update(Ctx);
    }

    public override void DrawUi(UiCanvas ui)
    {
        Shade(ui);
        Title(ui, "Daily challenge", $"{DailyChallenge.Title(_day)}  ·  {_day:dddd d MMMM}".ToUpperInvariant());

        // Left: the challenge itself.
        float px = 18, py = 50, panelWidth = 230;
        ui.Panel(px, py, panelWidth, 196);
        ui.Text($"{_settings.Distance} KM", px + 12, py + 10, 18, UiColors.Text, UiWeight.Bold);
        ui.Text(RideSettings.TerrainNames[(int)_settings.Terrain],
            px + 14 + ui.Measure($"{_settings.Distance} KM", 18, UiWeight.Bold), py + 18, 8, UiColors.Accent, UiWeight.Bold);
        RideProfile.DrawUi(ui, px + 12, py + 38, panelWidth - 24, 44, _route, 0, _settings.GoalMetres);
        // Total climbing, and the race setup that is the same for everyone today.
        float climbing = 0;
        // Sums only the rises between samples taken 2 m apart. For example, heights of 100, 101
        // and 100.5 add 1 m, and the 0.5 m drop is ignored.
        for (float metres = 0; metres < _settings.GoalMetres; metres += 2f)
            climbing += Math.Max(0, _route.HeightAt(metres + 2f) - _route.HeightAt(metres));
        ui.Text($"CLIMBING {climbing:0} M   ·   5 ROBOTS   ·   FAST",
            px + 12, py + 88, 6.5f, UiColors.TextDim, UiWeight.SemiBold);
        ui.Text("THE SAME ROUTE FOR EVERYONE TODAY.", px + 12, py + 102, 7, UiColors.Text, UiWeight.SemiBold);
        ui.Text("RIDE IT AS OFTEN AS YOU LIKE: YOUR BEST TIME COUNTS.", px + 12, py + 112, 7, UiColors.TextDim, UiWeight.SemiBold);
        _menu.DrawUi(ui, (int)px + 18, (int)py + 140, (int)panelWidth - 36, Ctx.Time, 8.5f);

        // Right: today's fastest times, and where I stand.
        float boardX = 262, boardWidth = 200;
        ui.Panel(boardX, py, boardWidth, 196);
        ui.Text("TODAY'S BEST", boardX + 12, py + 10, 8, UiColors.Accent, UiWeight.Bold);
        if (_mine?.Rank is { } mine)
            ui.Text($"YOU: #{mine} OF {_mine!.Total}", boardX + boardWidth - 12, py + 10, 8, UiColors.Live, UiWeight.Bold, UiAlign.Right);
        // The first matching message wins: offline, then failure, then loading (a pending board
        // with no rows yet), then empty.
        string? state = !Ctx.Online.Enabled ? "ONLINE IS OFF" : _failed ? "NO CONNECTION"
            : _board != null && _rows.Count == 0 ? "LOADING…" : _rows.Count == 0 ? "NO TIMES YET TODAY. BE THE FIRST!" : null;
        if (state != null) ui.Text(state, boardX + 12, py + 34, 7.5f, UiColors.TextDim, UiWeight.SemiBold);
        for (int i = 0; i < _rows.Count; i++)
        {
            var row = _rows[i];
            float rowY = py + 28 + i * 19;
            // The player's own row gets a highlight bar.
            if (row.PlayerId == Ctx.Online.Profile.PlayerId) ui.Round(boardX + 6, rowY - 2, boardWidth - 12, 17, 4, UiColors.Accent * 0.35f);
            // The first three places get gold, silver and bronze discs with dark numbers. The rest
            // get a glass disc.
            var medal = i switch { 0 => UiColors.Gold, 1 => new Color(200, 205, 215), 2 => new Color(205, 140, 90), _ => UiColors.GlassLight };
            ui.Circle(boardX + 18, rowY + 6.5f, 6, medal);
            ui.Text($"{i + 1}", boardX + 18, rowY + 2, 6.5f, i < 3 ? Color.Black * 0.8f : UiColors.Text, UiWeight.Bold, UiAlign.Center);
            ui.Text(ui.Fit(row.Name, 92, 8, UiWeight.SemiBold), boardX + 30, rowY + 1.5f, 8, UiColors.Text, UiWeight.SemiBold);
            ui.Text(Leaderboards.FormatScore(row.Score, ScoreFormat.Time), boardX + boardWidth - 12, rowY + 1.5f, 8, UiColors.Text, UiWeight.Bold, UiAlign.Right);
        }
        Hint(ui, Ctx.TouchFirst ? "" : "ENTER START   ESC BACK");
    }
}

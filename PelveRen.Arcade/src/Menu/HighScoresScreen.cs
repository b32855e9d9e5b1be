/*
 * Lets the player choose a game or training, a board, a period and a global or group scope from an
 * options menu, and shows the matching online top-ten list beside it. Each Update passes input to
 * the menu and then calls Fetch. Fetch compares the current selection with what is shown and
 * starts asynchronous requests once the selection has stayed unchanged for FetchDelay seconds.
 * DrawUi reads the task fields every frame and shows a status message until the relevant task has
 * completed successfully, then draws the rows. The selector fields are shared by the menu
 * callbacks, the query and the drawing code.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PelveRen.Arcade.Engine;
using PelveRen.Arcade.Games;
using PelveRen.Arcade.Hud;
using PelveRen.Arcade.Online;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace PelveRen.Arcade.Menu;

/// <summary>Leaderboards: one selector per game's categories plus training achievements.</summary>
public sealed class HighScoresScreen : ModernScreen
{
    /// <summary>
    /// Seconds a selection must stay unchanged before requests start; every change restarts this
    /// wait.
    /// </summary>
    const float FetchDelay = 0.3f;
    /// <summary>
    /// Indexed by (int)_period.
    /// </summary>
    static readonly string[] PeriodNames = ["TODAY", "THIS WEEK", "ALL TIME"];
    /// <summary>
    /// Indexed by _metric. Index 2 is treated as a streak: its period reads CURRENT, its values get
    /// a DAYS suffix, and Fetch casts the same index to TrainingMetric.
    /// </summary>
    static readonly string[] MetricNames = ["KJ", "MINUTES", "STREAK"];

    List<LeaderboardGame> _games = [];
    OptionsMenu _menu = default!;
    /// <summary>
    /// Index into _games; the value _games.Count means the TRAINING entry appended after the game
    /// titles.
    /// </summary>
    int _game;
    /// <summary>
    /// Index into the current game's Categories; only meaningful when not Training.
    /// </summary>
    int _board;
    int _metric;
    Period _period;
    bool _myGroup;

    // Debounced fetch state: everything about WHAT's shown collected together.
    sealed record Query(string Game, string Board, Period Period, string? Group);
    /// <summary>
    /// _shown is the query the task fields belong to, _pending is the latest selection waiting out
    /// the delay, and _pendingFor is how long it has waited.
    /// </summary>
    Query? _shown, _pending;
    float _pendingFor;
    Task<List<LeaderboardRow>>? _scores;
    Task<List<TrainingRow>>? _training;
    Task<RankInfo?>? _rank;

    OnlineService Online => Ctx.Online;
    bool Training => _game == _games.Count;               // last row in the game selector
    /// <summary>
    /// Clamped to the last game so that reading Game while TRAINING is selected still yields an
    /// entry.
    /// </summary>
    LeaderboardGame Game => _games[Math.Min(_game, _games.Count - 1)];

    public override void OnEnter()
    {
        // Only boards for games that are available here.
        var named = Ctx.Games.Select(g => g.Id).ToHashSet();
        _games = Leaderboards.All.Where(g => named.Contains(g.Id)).ToList();
        // FindIndex gives -1 when there is no "ride" game, and Math.Max turns that into the first
        // tab.
        _game = Math.Max(0, _games.FindIndex(g => g.Id == "ride"));   // the flagship tab
        PickDefaultBoard();

        _menu = new OptionsMenu([
            MenuItem.Choice("GAME", [.._games.Select(g => g.Title), "TRAINING"],
                () => _game, i => { _game = i; PickDefaultBoard(); }, wrap: true),
            MenuItem.Choice("BOARD",
                () => Training ? MetricNames : [..Game.Categories.Select(c => c.Label)],
                () => Training ? _metric : _board, i => { if (Training) _metric = i; else _board = i; }, wrap: true,
                value: BoardValue),
            MenuItem.Choice("PERIOD", PeriodNames, () => (int)_period, i => _period = (Period)i, wrap: true,
                value: () => Training && _metric == 2 ? "CURRENT" : PeriodNames[(int)_period]),
            new MenuItem("SHOW") {
                Value = () => _myGroup ? Online.Profile.HasGroup ? "GROUP " + Online.Profile.Group : "MY GROUP" : "GLOBAL",
                Change = _ => _myGroup = !_myGroup },
            new MenuItem("PROFILE") {
                Value = () => Online.Profile.HasName ? Online.Profile.Name : "SET YOUR NAME",
                Activate = () => Ctx.Screens.Push(new ProfileScreen()) },
        ]) { RowHeight = 15 };
        // Index 4 is the PROFILE row, so an online player without a name starts there.
        if (!Online.Profile.HasName && Online.Enabled) _menu.Selected = 4;
    }

    /// <summary>
    /// Runs on enter and on every GAME change, so _board is reset to a valid index for the new
    /// game's categories. A null DefaultKey, or a key with no matching category, gives -1, which is
    /// clamped to 0.
    /// </summary>
    void PickDefaultBoard()
    {
        if (Training) return;
        var key = Game.DefaultKey?.Invoke(Ctx.Settings);
        var i = Game.Categories.ToList().FindIndex(c => c.Key == key);
        _board = Math.Max(0, i);
    }

    string BoardValue()
    {
        if (Training) return MetricNames[_metric];
        var label = Game.Categories[_board].Label;
        // A 30-character label becomes its first 21 characters plus a period, 22 in total.
        return label.Length <= 22 ? label : label[..21] + ".";   // keep it in the row
    }

    public override void Update(float dt)
    {
        var input = Ctx.Input;
        UpdateWorld(dt);
        // Back pops the screen and returns before the menu sees this frame's input.
        if (input.Pressed(InputAction.Back)) { Ctx.Screens.Pop(); return; }
        _menu.Update(Ctx);
        // Runs after the menu so that a change made this frame is already in the query.
        Fetch(dt);
    }

    /// <summary>
    /// Training queries use "training" as the game and the metric name as the board. Group is null
    /// in global mode, so switching scope always changes the query.
    /// </summary>
    Query Current() => new(Training ? "training" : Game.Id,
        Training ? MetricNames[_metric] : Game.Categories[_board].Key,
        _period, _myGroup ? Online.Profile.Group : null);

    void Fetch(float dt)
    {
        if (!Online.Enabled) return;
        var wanted = Current();
        // Record equality compares all four members, so any change in game, board, period or group
        // counts as new.
        if (wanted == _shown) return;
        // Example: the player changes period at time 0, which sets _pending and resets the timer;
        // a request starts on the first frame where the accumulated dt reaches 0.3, unless another
        // change restarts the count.
        if (wanted != _pending) { _pending = wanted; _pendingFor = 0; return; }
        if ((_pendingFor += dt) < FetchDelay) return;

        _shown = wanted;
        // Clearing the tasks first means DrawList shows a message rather than the previous query's
        // rows.
        _scores = null; _training = null; _rank = null;
        // _shown is already set, so nothing is retried until the query changes, for example when a
        // group code is entered.
        if (_myGroup && string.IsNullOrEmpty(wanted.Group)) return;  // can't show a group that isn't set
        // Both lists ask for 10 rows; only score boards also request the player's own rank.
        if (Training) _training = Online.Training((TrainingMetric)_metric, _period, wanted.Group, 10);
        else { _scores = Online.Leaderboard(wanted.Game, wanted.Board, _period, wanted.Group, 10); _rank = Online.PlayerRank(wanted.Game, wanted.Board, _period, wanted.Group); }
    }

    public override void DrawUi(UiCanvas ui)
    {
        Shade(ui, 1.3f);
        Title(ui, "High scores", "EVERYONE'S BEST  ·  DEMO WATTS ARE NEVER SENT");

        float x = 30, y = 58, labelW = 150;
        // Panel height follows the menu's row count and RowHeight.
        ui.Panel(x - 14, y - 12, labelW + 28, _menu.Items.Count * _menu.RowHeight + 18, 8f);
        _menu.DrawUi(ui, x, y, labelW, Ctx.Time, 7.5f);
        float after = y + _menu.Items.Count * _menu.RowHeight + 14;
        ui.Paragraph("SHOW: MY GROUP LISTS ONLY YOU AND FRIENDS WITH THE SAME GROUP CODE.", x - 10, after, labelW + 20, UiTheme.Caption, UiColors.TextDim, UiWeight.SemiBold, maxLines: 3);

        // Online status doubles as the diagnostic: if nothing ever works, it says why.
        ui.Text(Online.Status, x - 10, 256f, UiTheme.Caption, Online.Failing ? UiColors.Bad : UiColors.TextFaint, UiWeight.SemiBold, UiAlign.Left);

        DrawList(ui, 212, 46f, 252f);
    }

    void DrawList(UiCanvas ui, float x, float y, float w)
    {
        // The list panel extends to 10 units above the bottom of the UI.
        float h = Ui.H - y - 10f;
        ui.Panel(x, y, w, h, 8f);
        string header = Training
            ? "TRAINING: " + _metric switch { 0 => "MOST KJ", 1 => "MOST MINUTES", _ => "LONGEST STREAK (DAYS)" }
            : Game.Title + ": " + Game.Categories[_board].Label;
        ui.Text(ui.Fit(header, w - 24, UiTheme.Nav, UiWeight.Bold), x + 12, y + 9, UiTheme.Nav, UiColors.Accent, UiWeight.Bold, UiAlign.Left);
        string show = _myGroup ? Online.Profile.HasGroup ? "GROUP " + Online.Profile.Group : "MY GROUP" : "GLOBAL";
        ui.Text((Training && _metric == 2 ? "CURRENT" : PeriodNames[(int)_period]) + "  ·  " + show, x + 12, y + 20, UiTheme.Caption, UiColors.TextDim, UiWeight.SemiBold, UiAlign.Left);

        float rowY = y + 34;
        // Messages take priority in this order: online off, group missing, loading (no task or
        // unfinished), failed. Rows are drawn only when none applies, so the Result reads below
        // are on a task that completed successfully.
        string? why = !Online.Enabled ? "ONLINE IS OFF IN THIS VERSION"
            : _myGroup && !Online.Profile.HasGroup ? "SET YOUR GROUP CODE TO SEE MY GROUP" : null;
        Task? task = Training ? _training : _scores;
        if (why is null) why = task is null || !task.IsCompleted ? "LOADING…"
            : !task.IsCompletedSuccessfully ? "NO CONNECTION - TRY AGAIN LATER" : null;
        if (why is not null) { ui.Text(why, x + w / 2, rowY + 50, UiTheme.Nav, UiColors.TextDim, UiWeight.SemiBold, UiAlign.Center); return; }
        if (Training) DrawTraining(ui, x, rowY, w, _training!.Result!);
        else DrawScores(ui, x, rowY, w, _scores!.Result!);
    }

    /// <summary>Gold/silver/bronze discs for the top three, plain numbers after.</summary>
    static void Medal(UiCanvas ui, long rank, float cx, float cy)
    {
        // Ranks 1 to 3 get medal colours and dark text; every other rank gets a plain disc.
        Color bg = rank switch { 1 => UiColors.Gold, 2 => new(200, 205, 215), 3 => new(205, 140, 90), _ => UiColors.GlassLight };
        ui.Circle(cx, cy, 5.5f, bg);
        ui.Text(rank.ToString(), cx, cy - 3.6f, 6f, rank <= 3 ? Color.Black * 0.8f : UiColors.Text, UiWeight.Bold, UiAlign.Center);
    }

    void DrawScores(UiCanvas ui, float x, float y, float w, List<LeaderboardRow> rows)
    {
        var category = Game.Categories[_board];
        if (rows.Count == 0) { ui.Text("NO SCORES YET - BE THE FIRST!", x + w / 2, y + 50, UiTheme.Nav, UiColors.TextDim, UiWeight.SemiBold, UiAlign.Center); return; }

        ui.Text("NAME", x + 28, y, 5.5f, UiColors.TextFaint, UiWeight.Bold, UiAlign.Left);
        ui.Text("SCORE", x + w - 48, y, 5.5f, UiColors.TextFaint, UiWeight.Bold, UiAlign.Right);
        ui.Text("FTP", x + w - 12, y, 5.5f, UiColors.TextFaint, UiWeight.Bold, UiAlign.Right);
        y += 10;
        foreach (var r in rows)
        {
            bool me = r.PlayerId == Online.Profile.PlayerId;
            if (me) ui.Round(x + 6, y - 2.5f, w - 12, 13, 3f, UiColors.Accent * 0.35f);   // yours, stand out
            Medal(ui, r.Rank, x + 16, y + 4);
            // Team games label a row with its team name when that is non-empty and otherwise with
            // the player name. Team rows draw no avatar and no flag.
            string label = Game.Team ? r.Team is { Length: > 0 } team ? team : r.Name : r.Name;
            float lx = x + 28;
            if (!Game.Team) { AvatarDrawing.Avatar(ui, Picture(r.PlayerId), lx, y - 0.5f, 9.5f, UiColors.Line, r.Name); lx += 13; }
            // Text returns the drawn width, which places the flag just after the name.
            var nameW = ui.Text(ui.Fit(label, w - 137, 7, UiWeight.SemiBold), lx, y, 7, me ? Color.White : UiColors.Text, UiWeight.SemiBold, UiAlign.Left);
            if (!Game.Team) Flags.Flag(ui, r.Country, lx + nameW + 4, y + 0.8f, 6.5f);
            ui.Text(Leaderboards.FormatScore(r.Score, category.Format), x + w - 48, y, 7, UiColors.Text, UiWeight.Bold, UiAlign.Right);
            // A missing PctFtp shows as a dash.
            ui.Text(r.PctFtp is { } pct ? $"{pct}%" : "-", x + w - 12, y, 7, UiColors.TextDim, UiWeight.SemiBold, UiAlign.Right);
            y += 13;
        }
        // The footer appears only after the rank request succeeds; a pending or failed rank
        // request leaves the list drawn without it.
        if (_rank is not null && _rank.IsCompletedSuccessfully)
        {
            var info = _rank.Result;
            // A rank line needs both Rank and Best. Without them, the text depends on whether the
            // player has set a name.
            var mine = info is { Rank: { } rank, Best: { } best }
                ? $"YOU: #{rank} OF {info.Total}  ·  BEST {Leaderboards.FormatScore(best, category.Format)}"
                : Online.Profile.HasName ? "YOU: NO SCORE HERE YET" : "SET YOUR NAME TO JOIN IN";
            ui.Text(mine, x + 12, 246f, 7, UiColors.Live, UiWeight.Bold, UiAlign.Left);
        }
    }

    /// <summary>The player's own avatar from their profile, everyone else's from the avatar store.</summary>
    Texture2D Picture(Guid player) => player == Online.Profile.PlayerId
        ? Online.Avatars.Texture(Ctx.Graphics, Online.Profile.Avatar)
        : Online.Avatars.Of(Ctx.Graphics, player);

    /// <summary>
    /// Same row layout as DrawScores, but there is a single value column and every row has an
    /// avatar and a flag. The name is fitted to w - 117 here, against w - 137 for scores, because
    /// there is one less column.
    /// </summary>
    void DrawTraining(UiCanvas ui, float x, float y, float w, List<TrainingRow> rows)
    {
        if (rows.Count == 0) { ui.Text("NO RIDES YET", x + w / 2, y + 50, UiTheme.Nav, UiColors.TextDim, UiWeight.SemiBold, UiAlign.Center); return; }

        ui.Text("NAME", x + 28, y, 5.5f, UiColors.TextFaint, UiWeight.Bold, UiAlign.Left);
        ui.Text(MetricNames[_metric], x + w - 12, y, 5.5f, UiColors.TextFaint, UiWeight.Bold, UiAlign.Right);
        y += 10;
        foreach (var r in rows)
        {
            bool me = r.PlayerId == Online.Profile.PlayerId;
            if (me) ui.Round(x + 6, y - 2.5f, w - 12, 13, 3f, UiColors.Accent * 0.35f);
            Medal(ui, r.Rank, x + 16, y + 4);
            AvatarDrawing.Avatar(ui, Picture(r.PlayerId), x + 28, y - 0.5f, 9.5f, UiColors.Line, r.Name);
            var nameW = ui.Text(ui.Fit(r.Name, w - 117f, 7, UiWeight.SemiBold), x + 41, y, 7, me ? Color.White : UiColors.Text, UiWeight.SemiBold, UiAlign.Left);
            Flags.Flag(ui, r.Country, x + 41 + nameW + 4, y + 0.8f, 6.5f);
            // Streak values get a DAYS suffix; kJ and minutes are shown as plain numbers.
            ui.Text(_metric == 2 ? $"{r.Value} DAYS" : r.Value.ToString(), x + w - 12, y, 7, UiColors.Text, UiWeight.Bold, UiAlign.Right);
            y += 13;
        }
    }
}

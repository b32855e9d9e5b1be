/*
 * Runs the track setup menu. On entry it loads the saved track settings and builds an options menu
 * whose rows depend on the chosen event. Each frame it polls two online calls: the player's rank
 * today in the current category, and the live race schedule. A call starts only when none is
 * pending, and its result is collected on a later frame once the task completes, so drawing never
 * waits on the network. Starting a race, opening the tournament, going online and backing out each
 * save the settings first. DrawUi shows the menu, a countdown to the next live race and a record
 * panel.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using PelveRen.Arcade.Engine;
using PelveRen.Arcade.Games.OpenRoad;
using PelveRen.Arcade.Menu;
using PelveRen.Arcade.Online;

namespace PelveRen.Arcade.Games.Velodrome;

public sealed class TrackSetupScreen : ModernScreen
{
    /// <summary>
    /// Assigned in OnEnter before BuildMenu runs; the menu closures write into this same instance,
    /// so their changes are what the later Save calls store.
    /// </summary>
    private TrackSettings _settings = null!;
    private OptionsMenu _menu = null!;
    /// <summary>
    /// Non-null while a rank request is in flight, which blocks a new one from starting.
    /// </summary>
    private Task<RankInfo?>? _rankCall;
    private RankInfo? _rank;
    /// <summary>
    /// Category of the latest rank request; it starts empty, so the first non-empty category
    /// triggers a request and an empty one never does.
    /// </summary>
    private string _rankFor = "";
    private Task<List<TrackSlot>>? _liveCall;
    private TrackSlot? _nextLive;
    /// <summary>
    /// Seconds added to local UTC to estimate the server clock, see ServerNow.
    /// </summary>
    private double _liveOffset;
    /// <summary>
    /// Ctx.Time after which the schedule may be fetched again; setting it to zero makes the next
    /// Update fetch at once.
    /// </summary>
    private double _nextLiveFetch;
    /// <summary>
    /// Local time the schedule request was sent, used to halve the round trip.
    /// </summary>
    private DateTime _liveAsked;

    // the same track the game runs on, only with nobody on it wanting a result
    public override void DrawHighRes(GraphicsDevice device, Rectangle area) =>
        VelodromeWorld.Get(device).Draw(area);

    /// <summary>
    /// The world skips an update whose time equals the last one, so several callers in the same
    /// frame advance it only once.
    /// </summary>
    protected override void UpdateWorld(float dt) =>
        VelodromeWorld.Get(Ctx.Graphics).Update(Ctx.Time, dt);

    public override void OnEnter()
    {
        _settings = TrackSettings.Load(Ctx.Settings);
        BuildMenu();
    }

    /// <summary>
    /// Choice index i maps to field size MinField + i; the list holds MaxField - MinField + 1
    /// entries, one per allowed size, and each caller passes its own value text.
    /// </summary>
    private static MenuItem Riders(TrackSettings s, Func<string> value) =>
        MenuItem.Choice("RIDERS", Enumerable.Range(TrackSettings.MinField, TrackSettings.MaxField - TrackSettings.MinField + 1).Select(n => n.ToString()).ToArray(),
            () => s.Field - TrackSettings.MinField, i => s.Field = TrackSettings.MinField + i, value: value);

    /// <summary>
    /// Rebuilds every row from the current event; selected restores the cursor after a rebuild and
    /// is clamped to the new row count. The first three rows are fixed actions and EVENT is row 3,
    /// which is why the event handler passes 3 and DrawUi draws its divider after three rows.
    /// </summary>
    private void BuildMenu(int selected = 0)
    {
        var s = _settings;
        var items = new List<MenuItem>
        {
            new("START RACE") { Activate = Start, Hint = s.Event switch
            {
                TrackEvent.Pursuit => "STANDING START ON THE LINE. CATCH THE OTHER RIDER AND YOU WIN AT ONCE",
                TrackEvent.TimeTrial => "ALONE AGAINST THE CLOCK. YOUR TIME GOES ON THE HIGH SCORES",
                TrackEvent.TeamPursuit => "FOUR IN A LINE: PULL, SWING UP, HOLD THE WHEEL. TIMED ON THE THIRD RIDER",
                TrackEvent.Scratch => "EVERYONE STARTS TOGETHER. FIRST OVER THE LINE WINS. STEER UP AND DOWN THE BANKING (STEERING, BELOW)",
                TrackEvent.Keirin => "THREE LAPS BEHIND THE DERNY, NO PASSING IT. THEN IT PULLS OFF: SPRINT",
                TrackEvent.Sprint => "YOU AND ONE ROBOT, THREE LAPS. IT SITS ON YOUR WHEEL AND JUMPS LATE",
                _ => "EVERY TWO LAPS THE LAST RIDER OVER THE LINE IS OUT. DON'T BE LAST",
            } },
            new("TOURNAMENT") { Activate = OpenTournament, Hint = "SOLO: 15 ROUNDS FROM CLUB TO WORLDS. WIN AND THE ROBOTS GET STRONGER" },
            new("RACE ONLINE") { Value = () => "LIVE", Activate = () => { _settings.Save(Ctx.Settings); Ctx.Screens.Push(new LiveTrackLobbyScreen(_nextLive?.StartAt)); },
                Hint = "A RACE EVERY 15 MINUTES AGAINST RIDERS ANYWHERE" },
            MenuItem.Choice("EVENT", TrackSettings.EventNames, () => (int)s.Event, i =>
            {
                // A distance the new event does not offer falls back to its default, and the menu
                // is rebuilt so the rows match the event.
                s.Event = (TrackEvent)i;
                if (!s.Distances.Contains(s.Metres)) s.Metres = s.DefaultMetres;
                BuildMenu(selected: 3);
            }, wrap: true),
        };
        // Elimination puts a rider count where other events put a distance, and shows the lap
        // count alongside.
        if (s.Event == TrackEvent.Elimination)
            items.Add(Riders(s, () => $"{s.Field}  ({s.Laps} LAPS)"));
        else
            items.Add(MenuItem.Choice("DISTANCE", () => s.Distances.Select(TrackSettings.DistanceText).ToArray(),
                () => Array.IndexOf(s.Distances, s.Metres), i => s.Metres = s.Distances[i],
                value: () => $"{s.Distance}  ({s.Laps} LAPS)"));

        switch (s.Event)
        {
            // Both pursuits share the opponent toggle and rival power; the team version adds a row
            // for the teammates' effort.
            case TrackEvent.Pursuit or TrackEvent.TeamPursuit:
                bool team = s.Event == TrackEvent.TeamPursuit;
                // Change ignores direction and flips between Robot and Ghost; HasGhost is re-read
                // from the ghost store every time the value is drawn.
                items.Add(new MenuItem("OPPONENT")
                {
                    Value = () => s.Opponent == TrackOpponent.Robot ? team ? "ROBOT TEAM" : "ROBOT"
                        : HasGhost ? "YOUR RECORD (GHOST)" : "GHOST - NO RECORD YET",
                    Change = _ => s.Opponent = s.Opponent == TrackOpponent.Robot ? TrackOpponent.Ghost : TrackOpponent.Robot,
                    Hint = team ? "A ROBOT TEAM, OR YOUR OWN TEAM RECORD AT THIS DISTANCE"
                        : "A ROBOT AT A SHARE OF YOUR FTP, OR YOUR OWN BEST RIDE AT THIS DISTANCE",
                });
                // Steps of 5 percent clamped to 70..140: at 135, one press up gives 140 and a
                // second press stays at 140.
                items.Add(new MenuItem(team ? "RIVAL TEAM" : "ROBOT POWER")
                {
                    Value = () => $"{s.RobotPercent}% FTP = {s.RobotWatts} W",
                    Change = d => s.RobotPercent = Math.Clamp(s.RobotPercent + d * 5, 70, 140),
                });
                if (team)
                    items.Add(new MenuItem("TEAMMATES")
                    {
                        Value = () => $"{s.TeamPercent}% FTP",
                        Change = d => s.TeamPercent = Math.Clamp(s.TeamPercent + d * 5, 70, 140),
                        Hint = "HOW HARD YOUR ROBOT TEAMMATES PULL AT THE FRONT",
                    });
                break;
            case TrackEvent.TimeTrial:
                // The ghost flag only switches on or off here; the value text tells whether a
                // record exists to ride against.
                items.Add(new MenuItem("GHOST")
                {
                    Value = () => s.Ghost ? HasGhost ? "YOUR RECORD" : "ON (NO RECORD YET)" : "OFF",
                    Change = _ => s.Ghost = !s.Ghost,
                    Hint = "YOUR RECORD AT THIS DISTANCE RIDES ALONGSIDE, SEE-THROUGH",
                });
                break;
            default: // bunch events and the sprint
                // Scratch and keirin get a rider count; the sprint, against one robot, does not.
                if (s.Event is TrackEvent.Scratch or TrackEvent.Keirin)
                    items.Add(Riders(s, () => s.Field.ToString()));
                items.Add(new MenuItem(s.Event == TrackEvent.Sprint ? "ROBOT POWER" : "ROBOTS")
                {
                    Value = () => $"{(s.Event == TrackEvent.Sprint ? "" : "AROUND ")}{s.RobotPercent}% FTP = {s.RobotWatts} W",
                    Change = d => s.RobotPercent = Math.Clamp(s.RobotPercent + d * 5, 70, 140),
                });
                // Steering is stored straight into Ctx.Settings rather than TrackSettings, so a
                // change takes effect at once, outside _settings.Save.
                items.Add(MenuItem.Choice("STEERING", Steering.Names, () => (int)Steering.Load(Ctx.Settings),
                    i => Steering.Save(Ctx.Settings, (SteeringMode)i), wrap: true,
                    hint: "AUTO: JUST RIDE, THE SHIFTERS CHANGE GEAR. AUTO + STEER: STEER TO TAKE OVER. MANUAL: YOU STEER"));
                break;
        }
        // The commentary style is likewise read and written directly in Ctx.Settings; the mute
        // state is shown here but changed elsewhere.
        items.Add(MenuItem.Choice("SPEAKER", Commentary.StyleNames, () => (int)TrackCommentator.LoadStyle(Ctx.Settings),
            i => TrackCommentator.SaveStyle(Ctx.Settings, (CommentaryStyle)i), wrap: true,
            value: () => Commentary.StyleNames[(int)TrackCommentator.LoadStyle(Ctx.Settings)]
                + (TrackCommentator.Load(Ctx.Settings) ? "" : "  (MUTED)"),
            hint: "WHO TALKS IN THE RACE: CLASSIC IS A TV COMMENTATOR, THE FRIENDLY COACH YOUR BIGGEST FAN, THE TOUGH COACH TELLS YOU OFF. "
                + (Ctx.TouchFirst ? "THE SPEAKER BUTTON MUTES HIM" : "THE SPEAKER BUTTON OR M MUTES HIM")));
        // Menus longer than 8 rows use 15-unit rows so they still fit the panel.
        _menu = new OptionsMenu(items)
        {
            Selected = Math.Clamp(selected, 0, items.Count - 1),
            RowHeight = items.Count > 8 ? 15 : 16,
        };
    }

    /// <summary>
    /// Whole-kilometre distances use s.Km as their text and others use metres, so 750 gives
    /// "track.best.750m"; team pursuit records sit under their own prefix.
    /// </summary>
    public static string BestKey(TrackSettings s)
    {
        string at = s.Metres % 1000 == 0 ? s.Km.ToString() : $"{s.Metres}m";
        return s.Event == TrackEvent.TeamPursuit ? "track.best.team." + at : "track.best." + at;
    }

    private static string Clock(DateTimeOffset at) => at.ToLocalTime().ToString("HH:mm");

    /// <summary>
    /// Estimated server time, so countdowns match the server's schedule and not the local clock.
    /// </summary>
    private DateTimeOffset ServerNow => DateTimeOffset.UtcNow.AddSeconds(_liveOffset);

    private bool HasGhost => new GhostStore(Ctx.Settings).Load(_settings.GhostKey) is not null;

    private void Start()
    {
        _settings.Save(Ctx.Settings);
        // The race gets a random seed from 1 to 99999, since the upper bound of Next is exclusive.
        Ctx.Screens.Push(new TrackScreen(_settings, Ctx.Random.Next(1, 100000)));
    }

    private void OpenTournament()
    {
        _settings.Save(Ctx.Settings);
        // The tournament opens on the current event if it is one of TrackTournament.Events,
        // otherwise on the enum's zero value.
        Ctx.Screens.Push(new TrackTournamentScreen(Array.IndexOf(TrackTournament.Events, _settings.Event) is var i && i >= 0 ? _settings.Event : 0));
    }

    private void Back()
    {
        _settings.Save(Ctx.Settings);
        Ctx.Screens.Pop();
    }

    public override void Update(float dt)
    {
        UpdateWorld(dt);
        string category = _settings.Category ?? "";
        // The rank is cleared as soon as the category changes. If a request is still pending, the
        // new one waits until that call finishes and is discarded.
        if (Ctx.Online.Enabled && _rankFor != category && _rankCall is null)
        {
            _rankFor = category;
            _rank = null;
            if (category.Length > 0) _rankCall = Ctx.Online.PlayerRank("ride", category, Period.Day, null);
        }
        if (_rankCall is { IsCompleted: true } rankCall)
        {
            _rankCall = null;
            // A result is kept only if it still matches the current category. A failed call leaves
            // _rank null, and with _rankFor already set it is not repeated until the category
            // changes.
            if (rankCall.IsCompletedSuccessfully && _rankFor == (_settings.Category ?? "")) _rank = rankCall.Result;
        }
        // The schedule is polled at most every 20 seconds of Ctx.Time while online.
        if (Ctx.Online.Enabled && _liveCall is null && Ctx.Time >= _nextLiveFetch)
        {
            _nextLiveFetch = Ctx.Time + 20;
            _liveAsked = DateTime.UtcNow;
            _liveCall = Ctx.Online.TrackSchedule();
        }
        if (_liveCall is { IsCompleted: true } liveCall)
        {
            _liveCall = null;
            if (liveCall.IsCompletedSuccessfully && liveCall.Result.Count > 0)
            {
                // Offset is the server stamp minus local now, plus half the round trip, taking the
                // stamp as made mid-trip. If the server runs 5 s ahead and the reply takes 0.4 s,
                // the stamp minus now is 4.8, and adding 0.2 gives 5.0. Only the first slot is
                // used, and an empty reply keeps the previous one.
                _liveOffset = (liveCall.Result[0].ServerNow - DateTimeOffset.UtcNow).TotalSeconds + (DateTime.UtcNow - _liveAsked).TotalSeconds / 2;
                _nextLive = liveCall.Result[0];
            }
        }
        // Within 30 s of its start the slot is dropped and a fetch is forced, so the panel moves
        // on to the following race.
        if (_nextLive is { } next && next.StartAt <= ServerNow.AddSeconds(30)) { _nextLive = null; _nextLiveFetch = 0; }

        // Back returns before the menu update, so the same press is not also handled by the menu.
        if (Ctx.Input.Pressed(InputAction.Back)) { Back(); return; }
        _menu.Update(Ctx);
    }

    private void DrawNextLive(UiCanvas ui, float x, float y, float w)
    {
        ui.Panel(x, y, w, 52, 8);
        // Scales the live dot's brightness between 0.2 and 1.0.
        float pulse = 0.6f + 0.4f * MathF.Sin((float)Ctx.Time * 4);
        ui.Circle(x + 13, y + 11.5f, 2.5f, UiColors.Live * pulse);
        ui.Text("NEXT LIVE RACE", x + 19, y + 8, 6.5f, UiColors.Live, UiWeight.Bold);
        TrackSlot? n = _nextLive;
        if (n is null)
        {
            ui.Text(Ctx.Online.Enabled ? "EVERY 15 MINUTES" : "ONLINE IS OFF", x + 12, y + 21, 8, UiColors.Text, UiWeight.Bold);
            ui.Text(ui.Fit(":05 SCRATCH · :20 TEAM PURSUIT · :35 ELIMINATION · :50 PURSUIT", w - 24, 5, UiWeight.SemiBold), x + 12, y + 36, 5, UiColors.TextDim, UiWeight.SemiBold);
            return;
        }
        // Rounded up to whole seconds and never negative: 125.3 s becomes 126 and is shown as
        // 2:06.
        var wait = TimeSpan.FromSeconds(Math.Max(0, Math.Ceiling((n.StartAt - ServerNow).TotalSeconds)));
        ui.Text($"{Clock(n.StartAt)} {LiveTrackLobbyScreen.RaceName(n)}", x + 12, y + 20, 8, UiColors.Text, UiWeight.Bold);
        ui.Text($"{(int)wait.TotalMinutes}:{wait.Seconds:00}", x + w - 12, y + 7, 8, UiColors.Text, UiWeight.Bold, UiAlign.Right);
        ui.Text((n.Riders == 1 ? "1 RIDER" : $"{n.Riders} RIDERS") + " SIGNED UP · RACE ONLINE TO JOIN", x + 12, y + 36, 6, UiColors.TextDim, UiWeight.SemiBold);
    }

    public override void DrawUi(UiCanvas ui)
    {
        Shade(ui);
        Title(ui, "Track", "SOLO AGAINST ROBOTS OR YOUR GHOST, A TOURNAMENT, OR LIVE AGAINST RIDERS ANYWHERE");
        const float mx = 30, my = 62, rw = 214;
        // Panel height follows the row count, so it grows and shrinks with each rebuild.
        ui.Panel(mx - 14, my - 12, rw + 28, _menu.Items.Count * _menu.RowHeight + 18, 8);
        _menu.DrawUi(ui, mx, my, rw, Ctx.Time);
        ui.Fill(mx - 4, my + 3 * _menu.RowHeight - 3.5f, rw + 8, 0.6f, UiColors.Line);
        if (_menu.Items[_menu.Selected].Hint is { } hint)
            ui.Paragraph(hint, mx - 6, my + _menu.Items.Count * _menu.RowHeight + 12, rw + 12, 6.5f, UiColors.TextDim, UiWeight.SemiBold, maxLines: 2);
        DrawNextLive(ui, 290, 176, 172);

        const float px = 290, py = 50, pw = 172, ph = 118;
        ui.Panel(px, py, pw, ph, 8);
        ui.Text(_settings.Title, px + 12, py + 10, 7, UiColors.Accent, UiWeight.Bold);
        // Best times are stored as integer milliseconds, and 0 means no record.
        int best = Ctx.Settings.GetInt(BestKey(_settings), 0);
        ui.Text(_settings.Bunch ? "YOUR WINS" : "YOUR RECORD", px + 12, py + 26, 6.5f, UiColors.TextDim, UiWeight.Bold);
        // Bunch events show a win count per event instead of a time, and the sprint adds its best
        // last 200 m from milliseconds (10850 shows 10.85 S). The panel returns early.
        if (_settings.Bunch)
        {
            ui.Text($"{Ctx.Settings.GetInt($"track.wins.{_settings.Event}", 0)}", px + 12, py + 35, 16, UiColors.Text, UiWeight.Bold);
            if (_settings.Event == TrackEvent.Sprint && Ctx.Settings.GetInt(TrackResultsScreen.Best200Key, 0) is > 0 and var b200)
                ui.Text($"BEST LAST 200 M  {b200 / 1000.0:0.00} S", px + 12, py + 68, 7.5f, UiColors.Text, UiWeight.SemiBold);
            ui.Text($"{_settings.Field} RIDERS  ·  {_settings.Laps} LAPS", px + 12, py + ph - 20, 6.5f, UiColors.TextDim, UiWeight.SemiBold);
            Hint(ui, Ctx.TouchFirst ? "" : "↑↓ CHOOSE   ← → CHANGE   ENTER START   ESC BACK");
            return;
        }
        ui.Text(best > 0 ? TrackScreen.TrackTime(best / 1000.0) : "NONE YET", px + 12, py + 35, 16, UiColors.Text, UiWeight.Bold);
        // Average speed is GoalMetres over seconds times 3.6: 4000 m in 270 s is 14.81 m/s, which
        // shows as 53.3 KM/H.
        if (best > 0) ui.Text($"{_settings.GoalMetres / (best / 1000.0) * 3.6:0.0} KM/H", px + pw - 12, py + 42, 7, UiColors.TextDim, UiWeight.SemiBold, UiAlign.Right);
        ui.Fill(px + 12, py + 62, pw - 24, 0.6f, UiColors.Line);
        ui.Text("TODAY", px + 12, py + 68, 6.5f, UiColors.TextDim, UiWeight.Bold);
        // The player's rank and best time if ranked today; the field size if others have times but
        // the player does not; otherwise no times. Online being off overrides all of these.
        string today = Ctx.Online.Enabled
            ? _rank is { Rank: { } n } ? $"#{n} OF {_rank.Total}  ·  {TrackScreen.TrackTime(_rank.Best.GetValueOrDefault() / 1000.0)}"
                : _rank is not null && _rank.Total > 0 ? $"{_rank.Total} RIDERS - NOT YOU YET" : "NO TIMES YET TODAY"
            : "ONLINE IS OFF";
        ui.Text(today, px + 12, py + 78, 7.5f, UiColors.Text, UiWeight.SemiBold);
        ui.Text($"{_settings.Laps} LAPS  ·  250 M A LAP", px + 12, py + ph - 20, 6.5f, UiColors.TextDim, UiWeight.SemiBold);
        Hint(ui, Ctx.TouchFirst ? "" : "↑↓ CHOOSE   ← → CHANGE   ENTER START   ESC BACK");
    }
}

/*
 * Shows how a velodrome race ended and records its results once, on entry. OnEnter compares the
 * finish time with the stored best and the ghost, works out splits, places, the flying 200 and win
 * counts, records any tournament round, reports the round online, and builds the menu and share.
 * Picture and DrawUi then read only the fields OnEnter filled. OnEnter must therefore run before
 * Update or DrawUi, since _menu and _online stay unassigned until then.
 */
using PelveRen.Arcade.Badges;
using PelveRen.Arcade.Games.OpenRoad;
using PelveRen.Arcade.Games.PixelSprint;
using PelveRen.Arcade.Hud;
using PelveRen.Arcade.Menu;
using PelveRen.Arcade.Online;
using PelveRen.Arcade.Engine;
using PelveRen.Arcade.Ride;
using PelveRen.Core;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;

namespace PelveRen.Arcade.Games.Velodrome;

/// <summary>How a track ride ended, what the rider did about it, and where they rank.</summary>
public sealed class TrackResultsScreen : ModernScreen
{
    private readonly TrackSettings _settings;
    private readonly TrackRaceBase _race;
    /// <summary>
    /// Assigned at the end of OnEnter; Update and DrawUi call into it without a check.
    /// </summary>
    private OptionsMenu _menu = null!;
    private readonly int _seed;
    private readonly bool _live;
    private readonly RideRecorder? _log;
    /// <summary>
    /// Cumulative split values, one per boundary and formatted as times. Each is an interpolated
    /// position in the track's metres samples, except a finishing split, which is ResultTime.
    /// </summary>
    private readonly List<double> _splits;
    /// <summary>
    /// Replaced by the bunch race's finishing order in OnEnter; it stays empty for every other race
    /// kind.
    /// </summary>
    private List<string> _placings;
    private SubmittedRound _online = null!;
    /// <summary>
    /// Set only when the settings carry a tournament round above zero; it picks the menu's first
    /// item and draws the tournament panel.
    /// </summary>
    private TrackTournament.Result? _tour;
    private int _tourRound;
    /// <summary>
    /// True only for a full-distance ride with a power reading that beat the stored best.
    /// </summary>
    private bool _newRecord;
    private bool _beatGhost;
    private string? _ghostLine;
    /// <summary>
    /// Best time in whole milliseconds for these settings; 0 means none is stored.
    /// </summary>
    private int _best;

    /// <summary>Your fastest time for the last 200 of a bunch race: the flying 200 record.</summary>
    public const string Best200Key = "track.sprint.best200";

    /// <summary>
    /// The seed is kept so RACE AGAIN can use seed + 1 and the tournament screen can receive it.
    /// </summary>
    public TrackResultsScreen(TrackSettings settings, TrackRaceBase race, int seed, bool live = false, RideRecorder? log = null)
    {
        _settings = settings;
        _race = race;
        _seed = seed;
        _live = live;
        _log = log;
        _splits = new List<double>();
        _placings = new List<string>();
    }

    /// <summary>
    /// Goals up to 1000 m split every lap; longer goals split every 1000 m. A 4000 m goal gives
    /// four kilometre splits.
    /// </summary>
    private double SplitEvery => _settings.GoalMetres <= 1000 ? TrackShape.Lap : 1000;

    /// <summary>
    /// Both use the shared VelodromeWorld for the device, so the track keeps drawing and moving
    /// behind the results.
    /// </summary>
    public override void DrawHighRes(GraphicsDevice device, Rectangle area) => VelodromeWorld.Get(device).Draw(area);
    protected override void UpdateWorld(float dt) => VelodromeWorld.Get(Ctx.Graphics).Update(Ctx.Time, dt);

    public override void OnEnter()
    {
        Ctx.Hub.SetSimulation(0, 0.004, 0.51);

        // Without a power reading, nothing is saved as a record, a flying 200, a win or a ghost.
        var noPower = Ctx.Hub.PowerW is null;
        var player = _race.Player;
        var bestKey = TrackSetupScreen.BestKey(_settings);
        _best = Ctx.Settings.GetInt(bestKey, 0);

        // Only a full-distance ride with a finish time can set a record or face the ghost.
        if (_race is { FullDistance: true, ResultTime: { } time })
        {
            // Seconds become whole milliseconds, e.g. 62.3456 s gives 62346.
            var ms = (int)Math.Round(time * 1000);
            if (!noPower && (_best == 0 || ms < _best))
            {
                _newRecord = true;
                _best = ms;
                Ctx.Settings.Set(bestKey, ms);
                Ctx.Settings.Save();
            }

            // The ride's ghost record is used with the null-forgiving operator, so this code
            // relies on FinishTrack returning one here.
            var mine = _race.FinishTrack();
            var store = new GhostStore(Ctx.Settings);
            var rival = store.Load(_settings.GhostKey);
            if (rival is not null)
            {
                // A positive gap means the stored ghost was slower. For example, ghost 64.20 s and
                // ride 63.85 s gives 0.35 s beaten.
                var gap = rival.Result - mine!.Result;
                _beatGhost = gap > 0;
                _ghostLine = _beatGhost ? $"BEAT YOUR RECORD'S GHOST BY {gap:0.00} S" : $"YOUR RECORD WAS {-gap:0.00} S FASTER";
            }

            if (!noPower) store.Offer(_settings.GhostKey, mine!, false);
        }

        // Copied to a list so FindIndex can search the samples.
        var metres = _race.Track.Metres.ToList();
        // The loop runs the goal divided by the split distance, rounded, times. A 3000 m goal with
        // 1000 m splits gives three boundaries.
        for (int i = 1; i <= (int)Math.Round(_settings.GoalMetres / SplitEvery); i++)
        {
            var at = i * SplitEvery;
            // A boundary within half a metre of the goal is the finish. It adds the result time
            // only for a full-distance ride and always ends the loop.
            if (at >= _settings.GoalMetres - 0.5)
            {
                if (_race.ResultTime is not { } end) break;
                if (_race.FullDistance) _splits.Add(end);
                break;
            }

            // This finds the first sample at or past the boundary. It stops if the boundary was
            // never reached (-1) or was passed at the very first sample (0).
            var whole = metres.FindIndex(m => m >= at);
            if (whole < 1) break;
            // This interpolates between the two samples around the boundary. Samples 990 m at 59
            // and 1005 m at 60 with a boundary at 1000 give 59 + 10/15 = 59.667. The 0.01 floor
            // avoids dividing by zero when two samples are equal.
            var frac = (at - metres[whole - 1]) / Math.Max(metres[whole] - metres[whole - 1], 0.01);
            _splits.Add((whole - 1) + frac);
        }

        // A bunch place falls back to last in the field. Other races count as first when won,
        // caught or finished, and as second otherwise.
        var place = _race is BunchRace bunch ? bunch.Place ?? _settings.Field
            : _race.Outcome is TrackOutcome.Won or TrackOutcome.Caught or TrackOutcome.Finished ? 1 : 2;
        // A race with no opponent has a field of one rider.
        var field = _race is BunchRace ? _settings.Field
            : _race is TrackRace { Opponent: null } ? 1 : 2;

        if (_race is BunchRace done)
        {
            _placings = done.Placings();
            // The flying 200 is saved only when none is stored or the new one is faster.
            if (done.Flying200 is { } two && !noPower)
            {
                var ms = (int)Math.Round(two * 1000);
                var best = Ctx.Settings.GetInt(Best200Key, 0);
                if (best == 0 || ms < best)
                {
                    Ctx.Settings.Set(Best200Key, ms);
                    Ctx.Settings.Save();
                }
            }

            // Wins are counted per event and saved straight away.
            if (place == 1 && !noPower)
            {
                Ctx.Settings.Set($"track.wins.{_settings.Event}", Ctx.Settings.GetInt($"track.wins.{_settings.Event}", 0) + 1);
                Ctx.Settings.Save();
            }
        }

        // The round is stored with its win flag, result text, robot level, time, power, distance,
        // place and field. Record returns the run's new state, which drives the menu and the
        // tournament panel.
        if (_settings.TournamentRound > 0)
        {
            _tourRound = _settings.TournamentRound;
            var round = new TournamentRound(_tourRound, place == 1, BigResult, _settings.RobotPercent,
                _race.ResultTime ?? _race.Time, player.Power.Average, player.Distance, place, field, DateTime.UtcNow);
            _tour = TrackTournament.Record(Ctx.Settings, _settings.Event, place == 1, round);
        }

        // The score is the finish time in milliseconds only for a full-distance ride, otherwise 0.
        // NotRanked carries the reason a ride gets no ranked time.
        _online = Ctx.FinishRound(new RoundReport
        {
            Game = "ride",
            Score = _race.FullDistance && _race.ResultTime is { } record ? (int)Math.Round(record * 1000) : 0,
            Category = _race.FullDistance ? _settings.Category : null,
            NotRanked = _race is BunchRace ? "BUNCH RACES COUNT FOR BADGES, NOT TIMES" : _race.FullDistance ? null : "A CATCH ENDS THE RACE EARLY: NOT RANKED",
            Riders = new[] { player.Power },
            Ride = player.Power,
            OpenRoad = new OpenRoadFacts(Math.Max(0, player.Distance) / 1000, 0, player.Power.Elapsed, place, field, _race.Outcome != TrackOutcome.WasCaught, false, false, _beatGhost),
        });

        // Priority for the first item: a live race returning to friends, then a live race, then a
        // tournament run, then a fresh race with the next seed.
        MenuItem final;
        if (_live && FriendsScreen.Returning)
            final = new MenuItem("RIDE AGAIN WITH FRIENDS") { Activate = () => Ctx.Screens.Replace(new FriendsScreen()) };
        else if (_live)
            final = new MenuItem("NEXT LIVE RACE") { Activate = () => Ctx.Screens.Replace(new LiveTrackLobbyScreen()) };
        else if (_tour is { } tour)
            final = new MenuItem(tour == TrackTournament.Result.Champion || tour == TrackTournament.Result.RunOver ? "THE WHOLE RUN ›" : "THE RUN SO FAR ›")
            {
                Activate = () => Ctx.Screens.Replace(new TournamentRunScreen(_settings.Event, tour, _tourRound, _settings, _seed)),
                Hint = "HOW FAR YOU'VE GOT, THE RUN IN NUMBERS, AND THE NEXT ROUND",
            };
        else
            final = new MenuItem("RACE AGAIN") { Activate = () => Ctx.Screens.Replace(new TrackScreen(_settings, _seed + 1)) };

        var shown = new List<MenuItem> { final };
        // The ride is saved first so its file name reaches the share. The share's own items follow
        // the first item.
        var share = Share(SaveRide(), place == 1);
        if (share.StravaItem() is { } strava) shown.Add(strava);
        shown.Add(share.ShareItem());
        if (_tour is not null) shown.Add(new MenuItem("TOURNAMENT") { Activate = () => Ctx.Screens.Pop() });
        // Rows shrink by one unit once more than three items are shown.
        _menu = new OptionsMenu(shown) { RowHeight = shown.Count > 3 ? 15 : 16 };
        share.Ask();
    }

    private string RideTitle => "FitRace Track " + _settings.Title;

    /// <summary>The share for this ride; in a tournament, the run's saved rides are collected and shared when due.</summary>
    private RideShare Share(string? file, bool won)
    {
        // Outside a tournament, this ride is shared on its own, using the link's auto setting.
        var link = Ctx.Strava;
        if (_tour is not { } tour)
            return new RideShare(Ctx, file, RideTitle, Picture(), link.Auto);

        var ev = _settings.Event;
        // A saved tournament ride is noted and added to the run's list. If Add hands back rides
        // and auto sharing is on and connected, they are sent at once.
        if (file is not null)
        {
            var attempt = new TournamentRide(file, _tourRound, won, BigResult, DateTime.UtcNow);
            TournamentRides.Note(Ctx.Settings, ev, attempt, tour);
            var sending = TournamentRides.Add(Ctx.Settings, ev, attempt);
            if (sending.Count > 0 && link.Auto && link.Connected)
                TournamentRides.Share(Ctx, ev, sending, null, _settings.Weight, true);
        }

        // Pending rides are read before a finished run clears them, so the final share still holds
        // them.
        var pending = TournamentRides.Pending(Ctx.Settings, ev);
        var final = tour == TrackTournament.Result.Champion || tour == TrackTournament.Result.RunOver;
        if (final) TournamentRides.Clear(Ctx.Settings, ev);
        // When nothing is pending, or the tournament share returns null, a share with no file and
        // auto sharing off is used.
        return (pending.Count > 0
            ? TournamentRides.Share(Ctx, ev, pending, final ? tour : null, _settings.Weight, final && link.Auto)
            : null) ?? new RideShare(Ctx, null, RideTitle, Picture(), false);
    }

    private string SubText
    {
        get
        {
            var prefix = _settings.Title;
            // A non-ghost robot opponent adds its target watts. Team pursuit adds turns led,
            // singular for one, plus DROPPED when it applies.
            var suffix = _race switch
            {
                TrackRace { Opponent: { IsGhost: false, Robot: { } robot } } => $"  ·  VS ROBOT {robot.TargetWatts:0} W",
                TeamPursuitRace team => $"  ·  YOU LED {team.TurnsLed} TURN{(team.TurnsLed == 1 ? "" : "S")}" + (team.Dropped ? "  ·  DROPPED" : ""),
                _ => "",
            };
            return prefix + suffix;
        }
    }

    /// <summary>
    /// Order matters: bunch races always show a place, and any other race without a finish time
    /// shows distance before the team check is reached.
    /// </summary>
    private string BigLabel => _race switch
    {
        BunchRace => "YOUR PLACE",
        _ when _race.ResultTime is null => "DISTANCE",
        TeamPursuitRace => "TEAM TIME",
        _ => "YOUR TIME",
    };

    /// <summary>
    /// A bunch race shows its ordinal place over the field size, with a missing place shown as
    /// last. Otherwise it shows the finish time, or the distance in kilometres.
    /// </summary>
    private string BigResult => _race switch
    {
        BunchRace bunch => $"{ResultsScreen.Ordinal(bunch.Place ?? _settings.Field)} / {_settings.Field}",
        _ when _race.ResultTime is { } time => TrackScreen.TrackTime(time),
        _ => $"{_race.Player.Distance / 1000d:0.00} KM",
    };

    private RidePicture Picture()
    {
        var player = _race.Player;
        var seconds = _race.ResultTime ?? _race.Time;
        // Rows are capped at seven. Bunch rows swap YOU for the profile name and are marked as the
        // rider's. Other rows show cumulative split times, not per-lap differences.
        var rows = _race is BunchRace
            ? _placings.Take(7).Select((name, i) => new PictureRow($"{i + 1}  {(name == "YOU" && Ctx.Online.Profile.HasName ? Ctx.Online.Profile.Name : name)}", "", name == "YOU")).ToList()
            : _splits.Take(7).Select((t, i) => new PictureRow(SplitEvery < 1000 ? $"LAP {i + 1}" : $"KM {i + 1}", TrackScreen.TrackTime(t))).ToList();
        return new RidePicture
        {
            Kind = _live ? "LIVE TRACK RACE" : "VELODROME",
            Place = "track",
            Title = Title(),
            Subtitle = (_newRecord ? "NEW RECORD  ·  " : "") + SubText,
            Stats = new[]
            {
                new PictureStat(BigLabel, BigResult),
                new PictureStat("AVG POWER", $"{player.Power.Average:0} W"),
                new PictureStat("W/KG", PlayerProfile.PerKilo(player.Power.Average, _settings.Weight) ?? ""),
                new PictureStat("AVG SPEED", $"{Math.Max(0, player.Distance) / Math.Max(seconds, 1) * 3.6:0.0} KM/H"),
            },
            RowsTitle = _race is BunchRace ? "FINISHING ORDER" : rows.Count > 0 ? "SPLITS" : "",
            Rows = rows,
            Power = player.Power.History.ToArray(),
            AveragePower = player.Power.Average,
        };
    }

    private string? SaveRide()
    {
        // With no recorder there is no file, and the share gets null.
        if (_log is null) return null;
        var (name, message) = RideFiles.Save(Ctx, _log, _race.Player.Power, RideTitle);
        // A non-empty message from the save is shown as a notice.
        if (message.Length > 0) Ctx.Notices.Show("STRAVA / GARMIN", message);
        return name;
    }

    public override void Update(float dt)
    {
        UpdateWorld(dt);
        // Back leaves the screen before the menu sees any input this frame.
        if (Ctx.Input.Pressed(InputAction.Back)) { Ctx.Screens.Pop(); return; }
        _menu.Update(Ctx);
    }

    private string Title()
    {
        // Names the other side for the title line: a lowercased opponent name, your record, or the
        // rival team.
        var rival = _race switch
        {
            TrackRace { Opponent: { } opponent } => "the " + opponent.Name.ToLowerInvariant(),
            TeamPursuitRace team => team.AgainstGhost ? "your record" : "the rival team",
            _ => "",
        };
        return _race switch
        {
            BunchRace bunch => _race.Outcome == TrackOutcome.Eliminated ? "Out in " + ResultsScreen.Ordinal(bunch.Place ?? 0).ToLowerInvariant() + " place"
                : bunch.Place == 1 ? "You won!" : "You finished " + ResultsScreen.Ordinal(bunch.Place ?? 0).ToLowerInvariant(),
            _ => _race.Outcome switch
            {
                TrackOutcome.Caught => "You caught " + rival + "!",
                TrackOutcome.WasCaught => "Caught by " + rival,
                TrackOutcome.Won => "You won!",
                TrackOutcome.Lost => $"{char.ToUpperInvariant(rival[0])}{rival[1..]} wins",
                _ => "Finished",
            },
        };
    }

    public override void DrawUi(UiCanvas ui)
    {
        Shade(ui, 1.3f);
        var player = _race.Player;
        Title(ui, Title(), SubText);
        if (_tour is { } tour) DrawTournament(ui, tour);

        const float left = 18, top = 50, width = 230;
        // Stat rows sit 12 units apart, starting 58 below the panel top.
        void Row(int i, string name, string value)
        {
            ui.Text(name, left + 12, top + 58 + i * 12, 7, UiColors.TextDim, UiWeight.SemiBold);
            ui.Text(value, left + width - 12, top + 58 + i * 12, 7, UiColors.Text, UiWeight.Bold, UiAlign.Right);
        }

        ui.Panel(left, top, width, 150);
        var label = BigLabel;
        var value = BigResult;
        ui.Text(label, left + 12, top + 10, 6.5f, UiColors.TextDim, UiWeight.Bold);
        ui.Text(value, left + 12, top + 19, 22, _newRecord ? UiColors.Gold : UiColors.Text, UiWeight.Bold);
        // A new record shows in gold. Otherwise the stored best is shown for timed races only.
        if (_newRecord) ui.Text("NEW RECORD!", left + width - 12, top + 12, 7.5f, UiColors.Gold, UiWeight.Bold, UiAlign.Right);
        else if (_best > 0 && _race is not BunchRace) ui.Text("RECORD " + TrackScreen.TrackTime(_best / 1000d), left + width - 12, top + 12, 6.5f, UiColors.TextDim, UiWeight.Bold, UiAlign.Right);
        var seconds = _race.ResultTime ?? _race.Time;
        Row(0, "AVERAGE SPEED", $"{Math.Max(0, player.Distance) / Math.Max(seconds, 1) * 3.6:0.0} KM/H");
        // Percent of FTP: 250 W average against a 300 W FTP shows 83%.
        Row(1, "AVERAGE POWER", $"{player.Power.Average:0} W  ·  {PlayerProfile.PerKilo(player.Power.Average, _settings.Weight)} W/KG  ({player.Power.Average / _settings.Ftp * 100:0}% FTP)");
        Row(2, "MAX POWER", $"{player.Power.Max} W" + (_log?.AverageHeartRate is { } heart ? $"  ·  HEART {heart} AVG / {_log.MaxHeartRate} MAX" : ""));
        // The fourth row shows the opponent's time, the other team's time, or the flying 200
        // speed; 12.00 s gives 200 / 12 × 3.6 = 60.0 km/h.
        switch (_race)
        {
            case TrackRace { OpponentTime: { } rivalTime, Opponent: { } rival }:
                Row(3, rival.IsGhost ? "YOUR RECORD" : "ROBOT", _race.Outcome == TrackOutcome.Caught ? "CAUGHT" : TrackScreen.TrackTime(rivalTime));
                break;
            case TeamPursuitRace { TheirTime: { } theirs } team:
                Row(3, team.AgainstGhost ? "TEAM RECORD" : "RIVAL TEAM", _race.Outcome == TrackOutcome.Caught ? "CAUGHT" : TrackScreen.TrackTime(theirs));
                break;
            case BunchRace { Flying200: { } two }:
                Row(3, "LAST 200 M", $"{two:0.00} S  ·  {200 / two * 3.6:0.0} KM/H");
                break;
        }
        if (_ghostLine is not null) ui.Text(_ghostLine, left + 12, top + 110, 7, _beatGhost ? UiColors.Good : UiColors.TextDim, UiWeight.Bold);
        OnlineLine.DrawUi(ui, Ctx.Online, _online, left + width - 12, top + 132);

        const float splitLeft = 262, splitWidth = 200;
        ui.Panel(splitLeft, top, splitWidth, 150);
        if (_race is BunchRace)
        {
            ui.Text("FINISHING ORDER", splitLeft + 12, top + 10, 6.5f, UiColors.Accent, UiWeight.Bold);
            // At most nine placings are shown, with the rider's row highlighted behind the text.
            for (int i = 0; i < Math.Min(_placings.Count, 9); i++)
            {
                var at = top + 24 + i * 13.5f;
                var mine = _placings[i] == "YOU";
                if (mine) ui.Round(splitLeft + 6, at - 2.5f, splitWidth - 12, 13, 3, UiColors.Accent * 0.35f);
                ui.Text($"{i + 1}", splitLeft + 14, at, 7.5f, UiColors.TextDim, UiWeight.Bold);
                ui.Text(mine && Ctx.Online.Profile.HasName ? Ctx.Online.Profile.Name : _placings[i], splitLeft + 30, at, 7.5f, mine ? Color.White : UiColors.Text, UiWeight.SemiBold);
            }
        }
        else
        {
            ui.Text(_race is TeamPursuitRace ? "TEAM SPLITS (THIRD RIDER)" : "SPLITS", splitLeft + 12, top + 10, 6.5f, UiColors.Accent, UiWeight.Bold);
            double previous = 0;
            for (int i = 0; i < _splits.Count; i++)
            {
                // Differences between cumulative splits give each lap; splits of 18.2 and 34.9
                // show lap 2 as 16.7.
                var lap = _splits[i] - previous;
                previous = _splits[i];
                var at = top + 26 + i * 14;
                ui.Text(SplitEvery < 1000 ? $"LAP {i + 1}" : $"KM {i + 1}", splitLeft + 12, at, 7.5f, UiColors.TextDim, UiWeight.SemiBold);
                ui.Text(TrackScreen.TrackTime(lap), splitLeft + 90, at, 7.5f, UiColors.Text, UiWeight.Bold, UiAlign.Right);
                ui.Text(TrackScreen.TrackTime(_splits[i]), splitLeft + splitWidth - 12, at, 7.5f, UiColors.TextDim, UiWeight.SemiBold, UiAlign.Right);
            }
            if (_splits.Count == 0)
                ui.Text(SplitEvery < 1000 ? "NOT A LAP RIDDEN" : "UNDER A KILOMETRE RIDDEN", splitLeft + 12, top + 28, 7, UiColors.TextDim, UiWeight.SemiBold);
        }

        // The sponsor line drops lower when the tournament panel takes the space at 214.
        SponsorCard.DrawLine(ui, "track", 286, _tour is null ? 214 : 247);
        // The menu top is 266 minus its total height, capped at 220. Four rows of 15 start at 206;
        // two rows of 16 would start at 234 and are capped.
        _menu.DrawUi(ui, 34, Math.Min(220, 266 - _menu.Items.Count * _menu.RowHeight), 180, Ctx.Time);
    }

    private void DrawTournament(UiCanvas ui, TrackTournament.Result tour)
    {
        var best = TrackTournament.Best(Ctx.Settings, _settings.Event);
        var lives = TrackTournament.LivesLeft(Ctx.Settings, _settings.Event);
        // The last arm covers every other result, including a run that is over, and reports the
        // best number of rounds won.
        var (note, colour) = tour switch
        {
            TrackTournament.Result.Advanced => ($"ROUND {_tourRound} WON! NEXT: {TrackTournament.RoundName(_tourRound + 1)}, ROBOTS {TrackTournament.RobotPercent(_tourRound + 1)}% FTP", UiColors.Good),
            TrackTournament.Result.Champion => ("WORLD CHAMPION! ALL 15 ROUNDS WON", UiColors.Gold),
            TrackTournament.Result.LostALife => ($"ROUND {_tourRound} LOST: {lives} {(lives == 1 ? "LIFE" : "LIVES")} LEFT", UiColors.Bad),
            _ => ($"RUN OVER IN ROUND {_tourRound} ({TrackTournament.Stage(_tourRound)}). YOUR BEST: {best} ROUND{(best == 1 ? "" : "S")} WON", UiColors.Bad),
        };
        const float x = 230, y = 214;
        ui.Panel(x, y, 232, 30);
        ui.Text("TOURNAMENT", x + 10, y + 5, 6, UiColors.TextDim, UiWeight.Bold);
        // The note is fitted into 212 units of width so long round names stay inside the panel.
        ui.Text(ui.Fit(note, 212, 7, UiWeight.Bold), x + 10, y + 15, 7, colour, UiWeight.Bold);
    }
}

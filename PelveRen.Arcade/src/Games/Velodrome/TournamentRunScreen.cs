/*
 * Shows the result of a tournament round, or the end of a run, reading the stored run state for
 * one event through TrackTournament and Ctx.Settings. OnEnter has to run before Update or DrawUi,
 * since it loads the round log and builds the menu. Each frame, Update advances the shared
 * velodrome background and the menu. DrawUi works out lives, best run, titles and log totals
 * afresh and lays out the road, the run statistics, the recent rounds, the menu and, while the run
 * goes on, a preview of the next round. Riding replaces this screen with a TrackScreen, while Back
 * or TOURNAMENT pops it.
 */
using System.Collections.Generic;
using System.Linq;
using PelveRen.Arcade.Engine;
using PelveRen.Arcade.Menu;
using PelveRen.Arcade.Online;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace PelveRen.Arcade.Games.Velodrome;

/// <summary>
/// The run between a round's riding and the next one, or the screen a run ends
/// on: where the road stands, what the round just cost, and what next is.
/// </summary>
public sealed class TournamentRunScreen(
    TrackEvent e, TrackTournament.Result result, int round, TrackSettings mine, int seed = 1)
    : ModernScreen
{
    private readonly TrackEvent _event = e;
    private readonly TrackTournament.Result _result = result;
    private readonly int _round = round;
    private readonly TrackSettings _mine = mine;
    private readonly int _seed = seed;
    /// <summary>
    /// Stays null until OnEnter builds it, so Update and DrawUi must not run before OnEnter.
    /// </summary>
    private OptionsMenu _menu = null!;
    /// <summary>
    /// Empty until OnEnter fills it; an empty log still draws, with zero totals and the "no rounds"
    /// line.
    /// </summary>
    private List<TournamentRound> _log = [];

    /// <summary>
    /// Only Champion and RunOver end a run; Advanced and LostALife leave a next round to ride.
    /// </summary>
    private bool Over =>
        _result == TrackTournament.Result.Champion || _result == TrackTournament.Result.RunOver;

    /// <summary>
    /// Worked out from the stored settings on every read, not kept, so the menu text, the ride
    /// action and the preview all ask for it separately.
    /// </summary>
    private int Next => TrackTournament.Round(Ctx.Settings, _event);

    /// <summary>
    /// The background is the shared velodrome world, fetched per device rather than owned by this
    /// screen.
    /// </summary>
    public override void DrawHighRes(GraphicsDevice device, Rectangle area) =>
        VelodromeWorld.Get(device).Draw(area);

    protected override void UpdateWorld(float dt) =>
        VelodromeWorld.Get(Ctx.Graphics).Update(Ctx.Time, dt);

    public override void OnEnter()
    {
        // A run just over reads back what it was: the road that won the title, the
        // run that ended out of lives.
        _log = Over
            ? TrackTournament.LastRun(Ctx.Settings, _event)
            : TrackTournament.RunLog(Ctx.Settings, _event);
        _menu = new OptionsMenu(
        [
            new MenuItem(Over
                    ? "START A NEW RUN"
                    : _result == TrackTournament.Result.LostALife
                        ? $"RIDE ROUND {Next} AGAIN"
                        : $"RIDE ROUND {Next}")
            {
                // The seed goes up by one so the next ride doesn't repeat the course seed passed
                // in; Replace means the player never comes back to this screen.
                Activate = () => Ctx.Screens.Replace(new TrackScreen(
                    TrackTournament.Settings(_event, Next, _mine), _seed + 1, null)),
                Hint = Over ? "ROUND ONE, ALL THREE LIVES" : $"{TrackTournament.RoundName(Next)}: WIN TO GO THROUGH",
            },
            new MenuItem("TOURNAMENT") { Activate = () => Ctx.Screens.Pop(), Hint = "THE LADDER, ANOTHER EVENT, YOUR DEVICES" },
        ])
        { RowHeight = 15 };
    }

    public override void Update(float dt)
    {
        UpdateWorld(dt);
        // Back is handled before the menu and returns at once, so the same press cannot also reach
        // the menu in that frame.
        if (Ctx.Input.Pressed(InputAction.Back)) { Ctx.Screens.Pop(); return; }
        _menu.Update(Ctx);
    }

    /// <summary>
    /// RunOver has no case of its own and falls to the default text.
    /// </summary>
    private string Heading => _result switch
    {
        TrackTournament.Result.Advanced => $"Round {_round} won!",
        TrackTournament.Result.Champion => "World champion!",
        TrackTournament.Result.LostALife => $"Round {_round} lost",
        _ => "The run is over",
    };

    public override void DrawUi(UiCanvas ui)
    {
        Shade(ui, 1.3f);
        var lives = TrackTournament.LivesLeft(Ctx.Settings, _event);
        var best = TrackTournament.Best(Ctx.Settings, _event);
        var titles = TrackTournament.Titles(Ctx.Settings, _event);
        var won = _log.Count(l => l.Won);
        var lost = _log.Count - won;
        var evName = TrackSettings.EventNames[(int)_event];

        Title(ui, Heading,
            Over
                ? _result == TrackTournament.Result.Champion
                    ? $"{evName}: ALL {TrackTournament.Rounds} ROUNDS WON" + (titles > 1 ? $"  ·  TITLE NUMBER {titles}" : "")
                    : $"{evName}: OUT IN ROUND {_round} ({TrackTournament.Stage(_round)})  ·  YOUR BEST RUN: {best} WON"
                : $"{evName} TOURNAMENT  ·  {TrackTournament.RoundName(_round)}");

        // The road: rounds won, lives, and how far it is yet to go.
        const float lx = 18, ly = 48, lw = 444;
        ui.Panel(lx, ly, lw, 46);
        // A champion has won every round; a run that is over otherwise was lost in _round, so one
        // fewer, for example out in round 4 gives 3; a live run has won every round before Next.
        var roundsWon = Over ? (_result == TrackTournament.Result.Champion ? TrackTournament.Rounds : _round - 1) : Next - 1;
        ui.Text($"{roundsWon} OF {TrackTournament.Rounds} ROUNDS WON", lx + 12, ly + 7, 6.5f,
            UiColors.Accent, UiWeight.Bold, align: UiAlign.Left);
        // Integer division truncates: with 8 rounds, 3 won gives 300 / 8 = 37%.
        ui.Text($"{roundsWon * 100 / TrackTournament.Rounds}% OF THE WAY TO THE WORLDS", lx + lw / 2, ly + 7, 6.5f,
            UiColors.TextDim, UiWeight.Bold, align: UiAlign.Center);
        if (!Over)
        {
            ui.Text("LIVES", lx + lw - 56, ly + 7, 6.5f, UiColors.TextDim, UiWeight.Bold, UiAlign.Right);
            // One heart per possible life, 13 units apart, filled for the first lives still left
            // and greyed for the ones spent.
            for (var k = 0; k < TrackTournament.Lives; k++)
                PelveRen.Arcade.Hud.HudUi.Heart(ui, lx + lw - 46 + k * 13, ly + 10,
                    k < lives ? UiColors.Bad : UiColors.Line);
        }
        else
        {
            // Titles take the place of the best run once at least one has been won.
            ui.Text(titles > 0 ? $"WORLD TITLES: {titles}" : $"BEST RUN: {best} WON", lx + lw - 12,
                ly + 7, 6.5f, titles > 0 ? UiColors.Gold : UiColors.TextDim, UiWeight.Bold, align: UiAlign.Right);
        }
        // A finished run passes 0 as the current round, so no round on the road is marked as the
        // one to ride next.
        TrackTournament.DrawRoad(ui, lx + 10, ly + 26, lw - 20, Over ? 0 : Next, _log, Ctx.Time, Over);

        // Left: the run so far, in numbers. Right: round by round.
        const float py = 100, pw = 214, ph = 112;
        ui.Panel(lx, py, pw, ph);
        ui.Text(Over ? "THE WHOLE RUN" : "THE RUN SO FAR", lx + 12, py + 8, 6.5f,
            UiColors.Accent, UiWeight.Bold, align: UiAlign.Left);

        var sec = _log.Sum(l => l.Seconds);
        // Negative distances count as zero, so one odd entry cannot lower the total.
        var metres = _log.Sum(l => System.Math.Max(0d, l.Metres));
        // A time-weighted mean: 200 W for 60 s and 300 W for 120 s give (12000 + 36000) / 180,
        // about 267 W; with no time ridden it is 0, and the rows below show "-".
        var avg = sec > 0 ? _log.Sum(l => l.AverageWatts * l.Seconds) / sec : 0;
        void Row(int y, string name, string value)
        {
            ui.Text(name, lx + 12, py + 22 + y * 12.5f, 6.5f, UiColors.TextDim, UiWeight.SemiBold, UiAlign.Left);
            ui.Text(ui.Fit(value, pw - 100, 7f, UiWeight.Bold), lx + pw - 12, py + 22 + y * 12.5f, 7f, UiColors.Text,
                UiWeight.Bold, align: UiAlign.Right);
        }
        var straight = 0;
        // Counts wins back from the latest round and stops at the first loss, so a log ending lost
        // gives 0 and shows "-".
        for (var k = _log.Count - 1; k >= 0 && _log[k].Won; k--) straight++;
        // The latest round's robot strength, or round one's before any round is ridden.
        var robotsNow = _log.Count > 0 ? _log[^1].RobotPercent : TrackTournament.RobotPercent(1);
        Row(0, "ROUNDS RIDDEN", $"{_log.Count}  ·  {won} WON, {lost} LOST");
        Row(1, "TIME ON THE BIKE", TrackTournament.Duration(sec));
        Row(2, "AVERAGE POWER", avg > 0 ? $"{avg:0} W  ·  {PlayerProfile.PerKilo(avg, _mine.Weight)} W/KG" : "-");
        // The Max guard keeps a zero FTP from dividing by zero; 200 W on an FTP of 250 shows 80%.
        Row(3, "OF YOUR FTP", avg > 0 ? $"{avg / System.Math.Max(1, _mine.Ftp) * 100:0}%" : "-");
        Row(4, "DISTANCE", $"{metres / 1000:0.0} KM");
        Row(5, "WINS IN A ROW", straight > 0 ? $"{straight}" : "-");
        // Dividing by 100.0 keeps the fraction: an FTP of 250 at 90% shows 225 W.
        Row(6, "ROBOTS NOW", $"{robotsNow}% FTP = {System.Math.Round(_mine.Ftp * robotsNow / 100.0):0} W");

        const float px = lx + pw + 8, pwRound = lw - pw - 8;
        ui.Panel(px, py, pwRound, ph);
        ui.Text("ROUND BY ROUND", px + 12, py + 8, 6.5f, UiColors.Accent, UiWeight.Bold, align: UiAlign.Left);
        ui.Text("RESULT", px + 128, py + 8, 5.5f, UiColors.TextFaint, UiWeight.Bold, align: UiAlign.Right);
        ui.Text("POWER", px + 172, py + 8, 5.5f, UiColors.TextFaint, UiWeight.Bold, align: UiAlign.Right);
        ui.Text("ROBOTS", px + pwRound - 12, py + 8, 5.5f, UiColors.TextFaint, UiWeight.Bold, align: UiAlign.Right);
        // Seven rows is as many as the panel holds: 22 + 7 × 12.5 = 109.5 against a height of 112.
        var rows = _log.TakeLast(7).ToList();
        if (rows.Count == 0)
            ui.Text("NO ROUNDS RIDDEN YET", px + 12, py + 24, 7f, UiColors.TextDim, UiWeight.SemiBold, UiAlign.Left);
        for (var k = 0; k < rows.Count; k++)
        {
            var l = rows[k];
            var ly2 = py + 22 + k * 12.5f;
            // Only the latest round gets a tinted band, green for a win and red for a loss.
            if (k == rows.Count - 1)
                ui.Round(px + 6, ly2 - 2.5f, pwRound - 12, 12, 3, (l.Won ? UiColors.Good : UiColors.Bad) * 0.18f);
            ui.Text(l.Won ? "✓" : "×", px + 12, ly2, 7f, l.Won ? UiColors.Good : UiColors.Bad, UiWeight.Bold, align: UiAlign.Left);
            ui.Text($"R{l.Round}", px + 24, ly2, 7f, UiColors.Text, UiWeight.Bold, align: UiAlign.Left);
            ui.Text(TrackTournament.Stage(l.Round), px + 44, ly2 + 0.8f, 5.5f, UiColors.TextDim, UiWeight.SemiBold, align: UiAlign.Left);
            ui.Text(l.Result, px + 128, ly2, 7f, UiColors.Text, UiWeight.SemiBold, align: UiAlign.Right);
            ui.Text($"{l.AverageWatts:0} W", px + 172, ly2, 7f, UiColors.TextDim, UiWeight.SemiBold, align: UiAlign.Right);
            ui.Text($"{l.RobotPercent}%", px + pwRound - 12, ly2, 7f, UiColors.TextDim, UiWeight.SemiBold, align: UiAlign.Right);
        }

        _menu.DrawUi(ui, 34, 222, 170, Ctx.Time);
        if (!Over)
        {
            // Built the same way as the ride action, so the preview shows the settings that riding
            // will start with.
            var next = TrackTournament.Settings(_event, Next, _mine);
            const float wx = 230, wy = 218;
            ui.Panel(wx, wy, 232, 34);
            ui.Text($"NEXT: ROUND {Next} OF {TrackTournament.Rounds}", wx + 10, wy + 6, 6f,
                UiColors.Accent, UiWeight.Bold, align: UiAlign.Left);
            // Elimination shows the field size instead of a distance.
            var bodyDist = _event == TrackEvent.Elimination ? $"ELIMINATION OF {next.Field}" : $"{next.Distance} {evName}";
            ui.Text(ui.Fit($"{TrackTournament.RoundName(Next)}  ·  {bodyDist}  ·  ROBOTS {next.RobotPercent}% = {next.RobotWatts} W",
                        212, 6.5f, UiWeight.Bold), wx + 10, wy + 17, 6.5f, UiColors.Text, UiWeight.Bold, align: UiAlign.Left);
        }
    }
}

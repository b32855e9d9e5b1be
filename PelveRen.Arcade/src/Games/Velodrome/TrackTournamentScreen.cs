using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using PelveRen.Arcade.Engine;
using PelveRen.Arcade.Menu;

namespace PelveRen.Arcade.Games.Velodrome;

/// <summary>
/// The tournament's own screen: the ladder of an event's fifteen rounds, the lives left, the best
/// run and the titles won, and the next round to ride.
/// </summary>
public sealed class TrackTournamentScreen(TrackEvent e) : ModernScreen
{
    private TrackEvent _event = e;
    private TrackSettings _mine = null!;
    private OptionsMenu _menu = null!;

    /// <summary>
    /// Read from the stored settings each time, so it shows what the last round left behind.
    /// </summary>
    private int Next => TrackTournament.Round(Ctx.Settings, _event);

    public override void DrawHighRes(GraphicsDevice device, Rectangle area) =>
        VelodromeWorld.Get(device).Draw(area);

    protected override void UpdateWorld(float dt) =>
        VelodromeWorld.Get(Ctx.Graphics).Update(Ctx.Time, dt);

    public override void OnEnter()
    {
        _mine = TrackSettings.Load(Ctx.Settings);
        _menu = new OptionsMenu(
        [
            new MenuItem("RIDE")
            {
                Value = () => $"ROUND {Next} OF {TrackTournament.Rounds}",
                Activate = Start,
                Hint = "WIN AND THE ROBOTS GET STRONGER. A ROUND LOST COSTS A LIFE AND IS RIDDEN AGAIN",
            },
            MenuItem.Choice("EVENT", TrackTournament.Events.Select(ev => TrackSettings.EventNames[(int)ev]).ToArray(),
                () => Array.IndexOf(TrackTournament.Events, _event), i => _event = TrackTournament.Events[i], wrap: true,
                hint: "EVERY EVENT HAS A LADDER OF ITS OWN"),
            new MenuItem("DEVICES") { Activate = () => Ctx.Screens.Push(new DevicesScreen()), Hint = "YOUR TRAINER, POWER AND HEART RATE" },
        ])
        { RowHeight = 16 };
    }

    /// <summary>The next round, raced the way the run screen starts it: a new seed each time.</summary>
    private void Start() =>
        Ctx.Screens.Push(new TrackScreen(TrackTournament.Settings(_event, Next, _mine), Ctx.Random.Next(1, 100000)));

    public override void Update(float dt)
    {
        UpdateWorld(dt);
        // Returns after popping so the menu does not also act on this frame's input.
        if (Ctx.Input.Pressed(InputAction.Back)) { Ctx.Screens.Pop(); return; }
        _menu.Update(Ctx);
    }

    public override void DrawUi(UiCanvas ui)
    {
        Shade(ui);
        var evName = TrackSettings.EventNames[(int)_event];
        Title(ui, "Tournament", $"{evName}: {TrackTournament.Rounds} ROUNDS FROM CLUB TO WORLDS, {TrackTournament.Lives} LIVES");
        var next = Next;
        var log = TrackTournament.RunLog(Ctx.Settings, _event);

        // Left: the menu and its hint.
        const int mx = 30, my = 62, rw = 190;
        ui.Panel(mx - 14, my - 12, rw + 28, _menu.Items.Count * _menu.RowHeight + 18, 8);
        _menu.DrawUi(ui, mx, my, rw, Ctx.Time);
        if (_menu.Items[_menu.Selected].Hint is { } hint)
            ui.Paragraph(hint, mx - 6, my + _menu.Items.Count * _menu.RowHeight + 12, rw + 12, 6.5f, UiColors.TextDim, UiWeight.SemiBold, maxLines: 2);

        // Left, below: the run - its road, the lives, the next round, the best and the titles.
        const float rx = 16, ry = 148, rpw = 218, rph = 86;
        ui.Panel(rx, ry, rpw, rph, 8);
        ui.Text(log.Count > 0 ? "THE RUN SO FAR" : "A NEW RUN", rx + 12, ry + 8, 6.5f, UiColors.Accent, UiWeight.Bold);
        var lives = TrackTournament.LivesLeft(Ctx.Settings, _event);
        for (var k = 0; k < TrackTournament.Lives; k++)
            Hud.HudUi.Heart(ui, rx + rpw - 40 + k * 13, ry + 11, k < lives ? UiColors.Bad : UiColors.Line);
        TrackTournament.DrawRoad(ui, rx + 10, ry + 24, rpw - 20, next, log, Ctx.Time, false);
        var round = TrackTournament.Settings(_event, next, _mine);
        ui.Text(ui.Fit($"NEXT: ROUND {next} · {TrackTournament.RoundName(next)}", rpw - 24, 7, UiWeight.Bold), rx + 12, ry + 42, 7, UiColors.Text, UiWeight.Bold);
        var race = _event == TrackEvent.Elimination ? $"ELIMINATION OF {round.Field}" : $"{round.Distance} {evName}";
        ui.Text(ui.Fit($"{race}  ·  ROBOTS {round.RobotPercent}% = {round.RobotWatts} W", rpw - 24, 6.5f, UiWeight.SemiBold), rx + 12, ry + 54, 6.5f, UiColors.TextDim, UiWeight.SemiBold);
        var best = TrackTournament.Best(Ctx.Settings, _event);
        var titles = TrackTournament.Titles(Ctx.Settings, _event);
        ui.Text($"BEST RUN: {best} WON", rx + 12, ry + 68, 6.5f, UiColors.TextDim, UiWeight.Bold);
        ui.Text($"WORLD TITLES: {titles}", rx + rpw - 12, ry + 68, 6.5f, titles > 0 ? UiColors.Gold : UiColors.TextDim, UiWeight.Bold, UiAlign.Right);

        // Right: the ladder, round by round.
        const float px = 246, py = 50, pw = 218, ph = 206;
        ui.Panel(px, py, pw, ph, 8);
        ui.Text("THE LADDER", px + 12, py + 8, 6.5f, UiColors.Accent, UiWeight.Bold);
        ui.Text("ROBOTS", px + pw - 12, py + 8, 5.5f, UiColors.TextFaint, UiWeight.Bold, UiAlign.Right);
        for (var k = 1; k <= TrackTournament.Rounds; k++)
        {
            var y = py + 22 + (k - 1) * 12f;
            var won = log.FirstOrDefault(l => l.Round == k && l.Won);
            var lost = log.Count(l => l.Round == k && !l.Won);
            if (k == next) ui.Round(px + 6, y - 2.5f, pw - 12, 12, 3, UiColors.Accent * 0.18f);
            if (won != null) ui.Text("✓", px + 12, y, 7f, UiColors.Good, UiWeight.Bold);
            else if (k == next) ui.Text("›", px + 12, y, 7f, UiColors.Accent, UiWeight.Bold);
            ui.Text($"R{k}", px + 22, y, 7f, k <= next ? UiColors.Text : UiColors.TextFaint, UiWeight.Bold);
            ui.Text(TrackTournament.RoundName(k), px + 42, y + 0.8f, 5.5f, k == next ? UiColors.Text : UiColors.TextDim, UiWeight.SemiBold);
            // Each life lost on the round, then its winning result or the robots waiting there.
            if (lost > 0) ui.Text(string.Concat(Enumerable.Repeat("×", lost)), px + 150, y, 7f, UiColors.Bad, UiWeight.Bold, UiAlign.Right);
            ui.Text(won != null ? won.Result : $"{TrackTournament.RobotPercent(k)}%", px + pw - 12, y, 7f,
                won != null ? UiColors.Good : k == next ? UiColors.Text : UiColors.TextFaint, UiWeight.SemiBold, UiAlign.Right);
            // A line between the stages.
            if (k % 3 == 0 && k < TrackTournament.Rounds) ui.Fill(px + 8, y + 10.5f, pw - 16, 0.6f, UiColors.Line);
        }

        Hint(ui, Ctx.TouchFirst ? "" : "↑↓ CHOOSE   ← → EVENT   ENTER RIDE   ESC BACK");
    }
}

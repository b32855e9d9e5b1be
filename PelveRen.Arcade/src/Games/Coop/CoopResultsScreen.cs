/*
 * Shows the end of a tandem round. OnEnter reports the round through Ctx.FinishRound and builds a
 * one-item menu whose action replaces this screen with a fresh one from the again factory. Update
 * pops the screen on Back and otherwise passes input to that menu. DrawUi stacks the title, the
 * summary lines, a per-rider stats table with team energy, and then per-rider power graphs. The
 * graph panel's height is squeezed so it fits above the menu, which is anchored to the bottom edge
 * at 256.
 */
using PelveRen.Arcade.Engine;
using PelveRen.Arcade.Hud;
using PelveRen.Arcade.Menu;
using PelveRen.Arcade.Online;
using Microsoft.Xna.Framework;

namespace PelveRen.Arcade.Games.Coop;

/// <summary>Tandem results: a row per rider, then each person's power over the run.</summary>
public sealed class CoopResultsScreen(string title, string[] lines, Team team, Func<Engine.Screen> again, string game, int score) : PartyScreen
{
    private readonly string _title = title;
    private readonly string[] _lines = lines;
    private readonly Team _team = team;
    private readonly Func<Engine.Screen> _again = again;
    private readonly string _game = game;
    private readonly int _score = score;

    private OptionsMenu? _menu;
    private SubmittedRound? _online;

    public override void OnEnter()
    {
        Ctx.Hub.SetSimulation(0, 0.004, 0.51);
        _online = Ctx.FinishRound(RoundReports.Coop(_game, _team, _score, Ctx.Online.Profile.Name));
        _menu = new OptionsMenu([new MenuItem("PLAY AGAIN") { Activate = () => Ctx.Screens.Replace(_again()) }]);
    }

    public override void Update(float dt)
    {
        if (Ctx.Input.Pressed(InputAction.Back))
        {
            Ctx.Screens.Pop();
            return;
        }

        // Relies on OnEnter having created the menu before the first Update.
        _menu!.Update(Ctx);
    }

    public override void DrawUi(UiCanvas ui)
    {
        ModernScreen.Shade(ui, 0.6f);
        Title(ui, CoopText.TitleCase(_title));

        const float width = 442;
        if (_lines.Length > 0)
            ui.Text(ui.Fit(_lines[0], width, 9, UiWeight.Bold), 19, 33, 9, UiColors.Text, UiWeight.Bold);
        for (int i = 1; i < _lines.Length; i++)
            ui.Text(ui.Fit(_lines[i], width, 7, UiWeight.SemiBold), 19, 45 + (i - 1) * 10, 7, UiColors.TextDim, UiWeight.SemiBold);

        float x = 16f;
        const float w = 448f;
        // Extra lines sit 10 apart from 45. With three lines, top is 45 + 20 + 5 = 70; with zero
        // or one line, Max keeps it at 50.
        float top = 45 + Math.Max(0, _lines.Length - 1) * 10 + 5;

        // Tandem summary.
        int n = _team.Players.Count;
        // 19 for the header, 12 per rider row and 16 for the team energy row. Two riders give 59.
        float tableHeight = 19 + n * 12 + 16;
        HudUi.Panel(ui, x, top, w, tableHeight, 10);
        string[] heads = ["ON BIKE", "AVG W", "% FTP", "MAX W", "KJ"];
        // Columns are right-aligned 56 apart, with the last ending 12 inside the panel. KJ lands
        // at 452 and ON BIKE at 452 - 4 * 56 = 228.
        float Col(int i) => x + w - 12 - (heads.Length - 1 - i) * 56;
        float y = top + 7;
        ui.Text("PLAYER", x + 12, y, 6.5f, UiColors.TextDim, UiWeight.Bold);
        for (int i = 0; i < heads.Length; i++)
            ui.Text(heads[i], Col(i), y, 6.5f, UiColors.TextDim, UiWeight.Bold, UiAlign.Right);
        y += 11;

        foreach (var p in _team.Players)
        {
            var pw = p.Power;
            ui.Round(x + 12, y + 1, 3, 7, 1.2f, p.Color);
            ui.Text(ui.Fit(p.Name, 120, 7.5f, UiWeight.Bold), x + 20, y, 7.5f, p.Color, UiWeight.Bold);
            string[] vals =
            [
                $"{(int)(pw.Elapsed / 60)}:{(int)(pw.Elapsed % 60):00}",
                $"{pw.Average:0}",
                $"{pw.Average / p.Ftp * 100:0}",
                $"{pw.Max}",
                $"{pw.KiloJoules:0}",
            ];
            for (int i = 0; i < vals.Length; i++)
                ui.Text(vals[i], Col(i), y, 7.5f, i == 2 ? UiColors.Accent : UiColors.Text, UiWeight.Bold, UiAlign.Right);
            y += 12;
        }

        ui.Fill(x + 12, y + 1, w - 24, 0.6f, UiColors.Line);
        HudUi.Stat(ui, x + 12, y + 5, w - 24, "TEAM ENERGY", $"{_team.TotalKiloJoules:0} KJ", UiColors.Gold, 7);

        // The menu grows upward from 256 by one row height per item.
        float menuTop = 256 - _menu!.Items.Count * _menu.RowHeight;

        // Each rider's power curve, side by side under the table.
        float graphsTop = top + tableHeight + 6;
        // The graph panel is capped at 70 and shrinks to leave a 16-unit gap above the menu.
        float graphsHeight = Math.Min(70f, menuTop - 16 - graphsTop);
        HudUi.Panel(ui, x, graphsTop, w, graphsHeight, 10);
        const float gap = 10f;
        // The graphs split the inner width evenly with 10 between them. For two riders, each is
        // (448 - 24 - 10) / 2 = 207 wide.
        float graphW = (w - 24 - gap * (n - 1)) / n;
        for (int i = 0; i < n; i++)
        {
            var p = _team.Players[i];
            float gx = x + 12 + i * (graphW + gap);
            ui.Text(ui.Fit(p.Name, graphW - 50, 6.5f, UiWeight.Bold), gx, graphsTop + 6, 6.5f, p.Color, UiWeight.Bold);
            ui.Text($"AVG {p.Power.Average:0} W", gx + graphW, graphsTop + 6, 6.5f, UiColors.TextDim, UiWeight.Bold, UiAlign.Right);
            // A rider with no samples never took a turn, so text replaces the graph.
            if (p.Power.History.Count > 0)
                PowerGraph.DrawUi(ui, gx, graphsTop + 16, graphW, graphsHeight - 22, p.Power.History, p.Power.Average);
            else
                ui.Text("NOT ON THE BIKE", gx + graphW / 2, graphsTop + graphsHeight / 2, 6.5f, UiColors.TextFaint, UiWeight.Bold, UiAlign.Center);
        }

        HudUi.Menu(ui, _menu, 30, menuTop, 160, Ctx.Time, 8);
        OnlineLine.DrawUi(ui, Ctx.Online, _online, 466, 256);
    }
}

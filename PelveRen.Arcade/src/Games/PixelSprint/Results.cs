/*
 * Draws the end-of-race screens for PixelSprint. ResultsScreen reports the finished round when it
 * is entered and builds a menu that either replays or re-rolls a single race, or moves a Grand
 * Prix on. Each frame it draws the placings table, followed by either the season standings or the
 * player's power panel. GrandPrixFinalScreen opens from that menu after the last race and shows
 * the final standings, the player's season totals and a power chart, with an option to start a new
 * Grand Prix. Both screens assign _menu in OnEnter, so Update and DrawUi rely on OnEnter having
 * run first.
 */
using PelveRen.Arcade.Engine;
using PelveRen.Arcade.Hud;
using PelveRen.Arcade.Menu;
using PelveRen.Arcade.Online;
using PelveRen.Core;
using Microsoft.Xna.Framework;

namespace PelveRen.Arcade.Games.PixelSprint;

/// <summary>Everything the results screen needs.</summary>
public sealed record RaceResult(List<ResultRow> Rows, PowerTracker PlayerPower, double? PlayerBestLap);

/// <summary>Placings plus the player's full power stats. Grand Prix adds points and the next race.</summary>
public sealed class ResultsScreen : PartyScreen
{
    private RaceSetup setup;
    private RaceResult result;

    public ResultsScreen(RaceSetup setup, RaceResult result)
    {
        this.setup = setup;
        this.result = result;
    }

    /// <summary>
    /// Null for a single race; every choice between the single-race and Grand Prix layout or menu
    /// branches on this.
    /// </summary>
    private GrandPrix? GrandPrix => setup.GrandPrix;

    /// <summary>
    /// Both stay null until OnEnter assigns them, and Update and DrawUi read them without checks.
    /// </summary>
    private OptionsMenu _menu = null!;
    private Online.SubmittedRound _online = null!;

    public override void OnEnter()
    {
        Ctx.Hub.SetSimulation(0, 0.004, 0.51);
        // The round summary built from the setup and result goes to FinishRound, and the returned
        // handle is kept so DrawUi can pass it to OnlineLine each frame.
        _online = Ctx.FinishRound(RoundReports.Sprint(setup, result));

        // Held in a local so the menu lambdas below capture it.
        SprintSettings settings = setup.Settings;
        // A single race offers a rerun of the same setup or a fresh single race whose random track
        // draw is given the current track index. In a Grand Prix, the last race leads to the final
        // standings; otherwise Advance runs before CurrentRace, so the next RaceScreen is built
        // from the advanced state. Quitting just pops this screen.
        _menu = GrandPrix is null
            ? new OptionsMenu([
                new MenuItem("RACE AGAIN") { Activate = () => Ctx.Screens.Replace(new RaceScreen(setup)) },
                new MenuItem("NEW TRACK")
                {
                    Activate = () => Ctx.Screens.Replace(new RaceScreen(
                        RaceSetup.Single(settings, Tracks.RandomIndex(Ctx.Random, setup.TrackIndex), Ctx.Random))),
                },
            ])
            : new OptionsMenu([
                GrandPrix.IsLastRace
                    ? new MenuItem("FINAL STANDINGS") { Activate = () => Ctx.Screens.Replace(new GrandPrixFinalScreen(GrandPrix, settings)) }
                    : new MenuItem("NEXT RACE") { Activate = () => { GrandPrix.Advance(); Ctx.Screens.Replace(new RaceScreen(GrandPrix.CurrentRace(settings))); } },
                new MenuItem("QUIT GRAND PRIX") { Activate = () => Ctx.Screens.Pop() },
            ]);
    }

    public override void Update(float dt)
    {
        // Back pops the screen and returns, so the menu gets no input on the frame the screen
        // closes.
        if (Ctx.Input.Pressed(InputAction.Back)) { Ctx.Screens.Pop(); return; }
        _menu.Update(Ctx);
    }

    public override void DrawUi(UiCanvas ui)
    {
        ModernScreen.Shade(ui, 0.6f);
        // First throws if no row is marked as the player, so Rows must always contain the player's
        // row.
        ResultRow me = result.Rows.First(r => r.IsPlayer);

        // Ordinal returns upper case, so position 2 becomes "2ND" and then "You finished 2nd".
        string head = me.Position == 1 ? "You won!" : "You finished " + Ordinal(me.Position).ToLowerInvariant();
        // RaceNumber is shown plus one, so a value of 0 in a four-race season reads "1/4".
        string sub = GrandPrix is { } gp
            ? $"GRAND PRIX RACE {gp.RaceNumber + 1}/{gp.RaceCount}  ·  {setup.Track.Name}"
            : setup.Track.Name;
        Title(ui, head, sub);

        const float x = 16f;
        float width = 448;

        // DrawRaceTable returns the bottom edge of its panel; the next panel starts 4 units below
        // it.
        float tableEnd = DrawRaceTable(ui, x, 46, width) + 4;

        if (GrandPrix is { } grandPrix)
        {
            DrawStandings(ui, grandPrix, x, tableEnd, width);
        }
        else
        {
            PowerTracker power = result.PlayerPower;
            const float panelHeight = 72;
            HudUi.Panel(ui, x, tableEnd, width, panelHeight);
            ui.Text("YOUR RIDE", x + 12, tableEnd + 6, 6.5f, UiColors.Accent, UiWeight.Bold, UiAlign.Left);
            ui.Text($"AVG {power.Average:0} W  ·  MAX {power.Max} W  ·  {power.KiloJoules:0} KJ  ·  {RaceScreen.FormatTime(power.Elapsed)}", x + width - 12, tableEnd + 6, 6.5f, UiColors.TextDim, UiWeight.Bold, UiAlign.Right);
            PowerGraph.DrawUi(ui, x + 12, tableEnd + 17, width - 24, panelHeight - 23, power.History, power.Average, (setup.Settings.MinWatts, setup.Settings.MaxWatts));
        }

        // The menu is anchored so its last row ends at y 256; with two items and a row height of
        // 12 it would start at 232.
        float menuY = 256 - _menu.Items.Count * _menu.RowHeight;
        HudUi.Menu(ui, _menu, 30, menuY, 160, Ctx.Time);
        OnlineLine.DrawUi(ui, Ctx.Online, _online, 466, 256);
    }

    private float DrawRaceTable(UiCanvas ui, float x, float y, float width)
    {
        bool showPoints = GrandPrix is not null;
        // 20 units of header, 10 per row and 4 of padding, so four riders give a 64-unit panel.
        float panelHeight = 20 + result.Rows.Count * 10 + 4;
        HudUi.Panel(ui, x, y, width, panelHeight);

        // These are the right edges of the right-aligned columns. With points shown, the columns
        // shift left to leave the right edge for PTS; without points, BEST LAP takes the right
        // edge.
        float cTimeR = x + (showPoints ? 160 : 170), cAvgR = x + (showPoints ? 225 : 245);
        float cMaxR = x + (showPoints ? 285 : 315), cLapR = x + (showPoints ? 355 : width - 12), cPtsR = x + width - 12;
        float t = y + 7;
        ui.Text("#", x + 12, t, 6, UiColors.TextFaint, UiWeight.Bold, UiAlign.Left);
        ui.Text("RIDER", x + 33, t, 6, UiColors.TextFaint, UiWeight.Bold, UiAlign.Left);
        ui.Text("TIME", cTimeR, t, 6, UiColors.TextFaint, UiWeight.Bold, UiAlign.Right);
        ui.Text("AVG W", cAvgR, t, 6, UiColors.TextFaint, UiWeight.Bold, UiAlign.Right);
        ui.Text("MAX W", cMaxR, t, 6, UiColors.TextFaint, UiWeight.Bold, UiAlign.Right);
        ui.Text("BEST LAP", cLapR, t, 6, UiColors.TextFaint, UiWeight.Bold, UiAlign.Right);
        if (showPoints) { ui.Text("PTS", cPtsR, t, 6, UiColors.TextFaint, UiWeight.Bold, UiAlign.Right); }

        // Rows start 12 units below the header text and step down 10 units each, matching the
        // panel height computed above.
        float rowY = y + 19;
        foreach (ResultRow row in result.Rows)
        {
            RowGround(ui, x, rowY, width, row.IsPlayer);
            ui.Text(row.Position.ToString(), x + 12, rowY, 7, UiColors.TextFaint, UiWeight.Bold, UiAlign.Left);
            ui.Round(x + 24, rowY + 1.5f, 4, 6, 1, row.Color);
            ui.Text(row.Name, x + 33, rowY, 7, row.IsPlayer ? Color.White : UiColors.Text, row.IsPlayer ? UiWeight.SemiBold : UiWeight.Medium, UiAlign.Left);
            // A rider without a finish time is shown as DNF, and a missing best lap shows as "-".
            ui.Text(row.Time is { } time ? RaceScreen.FormatTime(time) : "DNF", cTimeR, rowY, 7, UiColors.Text, UiWeight.Bold, UiAlign.Right);
            ui.Text($"{row.AverageWatts:0}", cAvgR, rowY, 7, UiColors.Text, UiWeight.SemiBold, UiAlign.Right);
            ui.Text($"{row.MaxWatts}", cMaxR, rowY, 7, UiColors.TextDim, UiWeight.SemiBold, UiAlign.Right);
            ui.Text(row.BestLap is { } bestLap ? $"{bestLap:0.0} S" : "-", cLapR, rowY, 7, UiColors.TextDim, UiWeight.SemiBold, UiAlign.Right);
            if (showPoints)
            {
                // Only reached when showPoints is true, which means GrandPrix is non-null here.
                ui.Text($"+{GrandPrix.PointsFor(row.Position)}", cPtsR, rowY, 7, UiColors.Accent, UiWeight.Bold, UiAlign.Right);
            }
            rowY += 10;
        }
        // Returns the panel's bottom edge so the caller can place the next panel below it.
        return y + panelHeight;
    }

    private static void DrawStandings(UiCanvas ui, GrandPrix gp, float x, float y, float width)
    {
        // Each entry unpacks as name, color, player flag, points and wins. The rank printed is the
        // list position plus one, so the order returned by Standings decides the ranking.
        var standings = gp.Standings();
        HudUi.Panel(ui, x, y, width, 20 + standings.Count * 10 + 4);
        float cWinsR = x + width - 12, cPtsR = x + width - 70;
        float t = y + 7;
        ui.Text("GRAND PRIX STANDINGS", x + 12, t, 6, UiColors.Accent, UiWeight.Bold, UiAlign.Left);
        ui.Text("POINTS", cPtsR, t, 6, UiColors.TextFaint, UiWeight.Bold, UiAlign.Right);
        ui.Text("WINS", cWinsR, t, 6, UiColors.TextFaint, UiWeight.Bold, UiAlign.Right);

        float rowY = y + 19;
        for (int i = 0; i < standings.Count; i++)
        {
            var (name, color, isPlayer, points, wins) = standings[i];
            RowGround(ui, x, rowY, width, isPlayer);
            ui.Text((i + 1).ToString(), x + 12, rowY, 7, UiColors.TextFaint, UiWeight.Bold, UiAlign.Left);
            ui.Round(x + 24, rowY + 1.5f, 4, 6, 1, color);
            ui.Text(name, x + 33, rowY, 7, isPlayer ? Color.White : UiColors.Text, isPlayer ? UiWeight.SemiBold : UiWeight.Medium, UiAlign.Left);
            ui.Text(points.ToString(), cPtsR, rowY, 7, UiColors.Text, UiWeight.Bold, UiAlign.Right);
            ui.Text(wins.ToString(), cWinsR, rowY, 7, UiColors.TextDim, UiWeight.SemiBold, UiAlign.Right);
            rowY += 10;
        }
    }

    /// <summary>Highlight behind the player's row.</summary>
    internal static void RowGround(UiCanvas ui, float x, float y, float w, bool me)
    {
        // Draws nothing for other riders. The 10.5-unit highlight starts 1.5 above the text line
        // and slightly overlaps the 10-unit row step.
        if (me) { ui.Round(x + 5, y - 1.5f, w - 10, 10.5f, 3, UiColors.Accent * 0.28f); }
    }

    /// <summary>Position with an upper-case English ordinal suffix.</summary>
    public static string Ordinal(int n)
    {
        string number = n.ToString();
        // The checks run in order: 11 to 13, including 111 to 113, always take TH before the
        // last-digit rule, so 12 gives "12TH" but 22 gives "22ND".
        int tens = n % 100;
        if (tens is >= 11 and <= 13) { return number + "TH"; }
        return (n % 10) switch { 1 => number + "ST", 2 => number + "ND", 3 => number + "RD", _ => number + "TH" };
    }
}

/// <summary>Grand Prix winner screen: the overall standings and the player's totals.</summary>
public sealed class GrandPrixFinalScreen : PartyScreen
{
    private GrandPrix gp;
    private SprintSettings settings;

    public GrandPrixFinalScreen(GrandPrix gp, SprintSettings settings)
    {
        this.gp = gp;
        this.settings = settings;
    }

    private OptionsMenu _menu = null!;

    public override void OnEnter()
    {
        Ctx.Hub.SetSimulation(0, 0.004, 0.51);
        // The only option starts a fresh Grand Prix from the same settings and opens its first
        // race.
        _menu = new OptionsMenu([
            new MenuItem("NEW GRAND PRIX") { Activate = () => Ctx.Screens.Replace(new RaceScreen(new GrandPrix(settings, Ctx.Random).CurrentRace(settings))) },
        ]);
    }

    public override void Update(float dt)
    {
        if (Ctx.Input.Pressed(InputAction.Back)) { Ctx.Screens.Pop(); return; }
        _menu.Update(Ctx);
    }

    public override void DrawUi(UiCanvas ui)
    {
        ModernScreen.Shade(ui, 0.6f);

        var standings = gp.Standings();
        (string champion, _, bool playerWon, _, _) = standings[0];
        Title(ui, playerWon ? "Champion!" : "Grand Prix over", playerWon ? "YOU WON THE GRAND PRIX" : "WINNER: " + champion);

        const float x = 16, y = 46;
        const float leftWidth = 240;
        // The left panel is at least 78 units tall so it can hold the five stats on the right.
        // Four riders need only 64 units, so the height is raised to 78.
        float leftHeight = Math.Max(20 + standings.Count * 10 + 4, 78);
        HudUi.Panel(ui, x, y, leftWidth, leftHeight);
        float cPtsR = x + leftWidth - 60, cWinsR = x + leftWidth - 12;
        float t = y + 7;
        ui.Text("FINAL STANDINGS", x + 12, t, 6, UiColors.Accent, UiWeight.Bold, UiAlign.Left);
        ui.Text("POINTS", cPtsR, t, 6, UiColors.TextFaint, UiWeight.Bold, UiAlign.Right);
        ui.Text("WINS", cWinsR, t, 6, UiColors.TextFaint, UiWeight.Bold, UiAlign.Right);

        float rowY = y + 19;
        for (int i = 0; i < standings.Count; i++)
        {
            var (name, color, isPlayer, points, wins) = standings[i];
            ResultsScreen.RowGround(ui, x, rowY, leftWidth, isPlayer);
            ui.Text((i + 1).ToString(), x + 12, rowY, 7, UiColors.TextFaint, UiWeight.Bold, UiAlign.Left);
            ui.Round(x + 24, rowY + 1.5f, 4, 6, 1, color);
            ui.Text(name, x + 33, rowY, 7, isPlayer ? Color.White : UiColors.Text, isPlayer ? UiWeight.SemiBold : UiWeight.Medium, UiAlign.Left);
            ui.Text(points.ToString(), cPtsR, rowY, 7, UiColors.Text, UiWeight.Bold, UiAlign.Right);
            ui.Text(wins.ToString(), cWinsR, rowY, 7, UiColors.TextDim, UiWeight.SemiBold, UiAlign.Right);
            rowY += 10;
        }

        // Right: deep per-player stats + power chart.
        const float rx = x + leftWidth + 8, rWidth = 464 - rx;
        HudUi.Panel(ui, rx, y, rWidth, leftHeight);
        ui.Text("YOUR GRAND PRIX", rx + 12, y + 7, 6, UiColors.Accent, UiWeight.Bold, UiAlign.Left);
        float ry = y + 20, rw = rWidth - 24;
        // Stat returns the height it used, and each line adds 1.5 units of gap before the next
        // stat.
        ry += HudUi.Stat(ui, rx + 12, ry, rw, "RACES", gp.RaceCount.ToString(), null, 7.5f) + 1.5f;
        ry += HudUi.Stat(ui, rx + 12, ry, rw, "AVERAGE", $"{gp.PlayerAverageWatts:0} W", null, 7.5f) + 1.5f;
        ry += HudUi.Stat(ui, rx + 12, ry, rw, "MAX", $"{gp.PlayerMaxWatts} W", null, 7.5f) + 1.5f;
        ry += HudUi.Stat(ui, rx + 12, ry, rw, "ENERGY", $"{gp.PlayerKiloJoules:0} KJ", null, 7.5f) + 1.5f;
        HudUi.Stat(ui, rx + 12, ry, rw, "TIME", RaceScreen.FormatTime(gp.PlayerSeconds), null, 7.5f);

        // The chart sits 6 units below the taller left panel, so its position follows the number
        // of riders.
        float chartY = y + leftHeight + 6, chartW = 448;
        const float chartH = 66;
        HudUi.Panel(ui, x, chartY, chartW, chartH);
        ui.Text("POWER", x + 12, chartY + 6, 6.5f, UiColors.TextDim, UiWeight.Bold, UiAlign.Left);
        ui.Text($"AVG {gp.PlayerAverageWatts:0} W", x + chartW - 12, chartY + 6, 6.5f, UiColors.TextDim, UiWeight.Bold, UiAlign.Right);
        PowerGraph.DrawUi(ui, x + 12, chartY + 16, chartW - 24, chartH - 22, gp.PlayerHistory, gp.PlayerAverageWatts, (settings.MinWatts, settings.MaxWatts));

        float menuY = 256 - _menu.Items.Count * _menu.RowHeight;
        HudUi.Menu(ui, _menu, 30, menuY, 160, Ctx.Time);
    }
}

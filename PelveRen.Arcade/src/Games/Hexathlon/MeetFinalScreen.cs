/*
 * Shows the end-of-meet result and lets the player start another meet. OnEnter runs the one-off
 * work: it stores a new high score, reports the round through Ctx.FinishRound and keeps the result
 * for the online line, and builds the menu. Update and DrawUi then depend on that menu. DrawUi
 * stacks its panels top-down: title and points, the standings, then a workout graph sized to fit
 * the space left above the menu.
 */
using PelveRen.Arcade.Engine;
using PelveRen.Core;
using Microsoft.Xna.Framework;

namespace PelveRen.Arcade.Games.Hexathlon;

/// <summary>The meet's result: the medal, the points, the standings and a <seealso cref="Hud.PowerGraph"/> of the workout.</summary>
public sealed class MeetFinalScreen(Meet meet, bool outOfCompetition) : HexPartyScreen
{
    Meet _meet = meet;
    bool _outOfCompetition = outOfCompetition;
    OptionsMenu _menu = null!;
    Online.SubmittedRound? _online;
    bool _newHighScore;

    public override void OnEnter()
    {
        base.OnEnter();
        Ctx.Hub.SetSimulation(0, 0.004, 0.51);
        // Strictly greater, so equalling the stored high score is not reported as a new one.
        if (_meet.Points > HexSettings.HighScore(Ctx.Settings))
        {
            _newHighScore = true;
            HexSettings.SaveHighScore(Ctx.Settings, _meet.Points);
        }
        _online = Ctx.FinishRound(Online.RoundReports.Hexathlon(_meet, _outOfCompetition));
        // The single menu item replaces this screen with the screen that CreateEvent returns from
        // a new Meet built on the same settings.
        _menu = new OptionsMenu([new MenuItem("COMPETE AGAIN") { Activate = () => Ctx.Screens.Replace(new Meet(_meet.Settings).CreateEvent()) }]);
    }

    public override void Update(float dt)
    {
        if (Ctx.Input.Pressed(InputAction.Back))
        {
            Ctx.Screens.Pop();
            return;
        }
        _menu.Update(Ctx);
    }

    public override void DrawUi(UiCanvas ui)
    {
        Menu.ModernScreen.Shade(ui, 0.6f);
        // A tie with the rival gives silver, and a disqualified meet gets no medal at all.
        bool gold = _meet.Points > _meet.RivalPoints && !_outOfCompetition;
        Title(ui, _outOfCompetition ? "Disqualified" : (gold ? "Gold medal!" : "Silver medal"), null);
        ui.Text(_newHighScore ? $"NEW HIGH SCORE: {_meet.Points} POINTS!" : $"{_meet.Points} POINTS",
            19, 33, 9, _newHighScore ? UiColors.Gold : UiColors.Text, UiWeight.Bold, UiAlign.Left);
        if (!_outOfCompetition)
        {
            Medal(ui, 446, 27, gold);
        }

        const float left = 16;
        float top = 48;
        const float width = 448;
        top += Standings(ui, _meet, left, top, width, false) + 6;
        // The graph takes the height between the standings and the menu, minus margins and the 22
        // px header, clamped to 24..70; e.g. one 14 px row with top at 120 gives 246 - 14 - 6 -
        // 120 - 22 = 84, clamped to 70.
        float graphHeight = Math.Clamp(246 - _menu.Items.Count * _menu.RowHeight - 6 - top - 22, 24, 70);
        PowerTracker power = _meet.Power;
        Hud.HudUi.Panel(ui, left, top, width, graphHeight + 22, 10);
        ui.Text("YOUR WORKOUT", left + 12, top + 6, 6.5f, UiColors.TextDim, UiWeight.Bold, UiAlign.Left);
        // Elapsed seconds are shown as m:ss, e.g. 125 s becomes 2:05.
        ui.Text($"AVG {power.Average:0} W  ·  MAX {power.Max} W  ·  {power.KiloJoules:0} KJ  ·  {(int)(power.Elapsed / 60):0}:{(int)(power.Elapsed % 60):00}", left + width - 12, top + 6, 6.5f, UiColors.TextDim, UiWeight.Bold, UiAlign.Right);
        Hud.PowerGraph.DrawUi(ui, left + 12, top + 16, width - 24, graphHeight, power.History, power.Average);

        Hud.HudUi.Menu(ui, _menu, 30, 256 - _menu.Items.Count * _menu.RowHeight, 160, Ctx.Time, 8);
        Online.OnlineLine.DrawUi(ui, Ctx.Online, _online, 466, 256);
    }

    /// <summary>A medal on two ribbons: gold or silver.</summary>
    static void Medal(UiCanvas ui, float cx, float cy, bool gold)
    {
        var ribbon = gold ? UiColors.Gold : new Color(205, 212, 225);
        var disc = gold ? new Color(200, 140, 30) : new Color(140, 148, 165);
        // Ribbons in the rival's colour and yours
        ui.Round(cx - 9, cy - 20, 7, 14, 1.5f, HexSprites.RivalVest);
        ui.Round(cx + 2, cy - 20, 7, 14, 1.5f, new Color(60, 120, 230));
        ui.Circle(cx, cy, 11, disc);
        // The smaller inner circle covers the disc and leaves a 2 px rim in the disc colour, and
        // the numeral is drawn in that rim colour.
        ui.Circle(cx, cy, 9, ribbon);
        ui.Text(gold ? "1" : "2", cx, cy - 6, 10, disc, UiWeight.Bold, UiAlign.Center);
    }
}

/*
 * `[[PelveRen.Arcade/src/Games/GearTower/TowerResultsScreen.cs]]`
 */
using PelveRen.Arcade.Engine;
using PelveRen.Arcade.Menu;
using PelveRen.Arcade.Online;
using PelveRen.Core;

namespace PelveRen.Arcade.Games.GearTower;

public sealed class TowerResultsScreen : PartyScreen
{
    private readonly TowerSettings _settings;
    private readonly TowerResult _result;
    private OptionsMenu _menu = null!;
    private SubmittedRound? _online;
    private bool _newHighScore;

    public TowerResultsScreen(TowerSettings settings, TowerResult result)
    {
        _settings = settings;
        _result = result;
    }

    public override void OnEnter()
    {
        Ctx.Hub.SetSimulation(0, 0.004, 0.51);
        // The comparison is strictly greater, so tying the stored best is not a new high score; a
        // new best is saved at once.
        if (_result.Score > TowerSettings.HighScore(Ctx.Settings))
        {
            _newHighScore = true;
            TowerSettings.SaveHighScore(Ctx.Settings, _result.Score);
        }
        // The submission result is kept for the results panel and may be null.
        _online = Ctx.FinishRound(RoundReports.Tower(_settings, _result));
        // Replace rather than push, so replaying does not leave old results screens stacked under
        // the new run.
        _menu = new OptionsMenu(new MenuItem("PLAY AGAIN") { Activate = () => Ctx.Screens.Replace(new TowerScreen(_settings)) });
    }

    public override void Update(float dt)
    {
        if (Ctx.Input.Pressed(InputAction.Back)) { Ctx.Screens.Pop(); return; }
        _menu.Update(Ctx);
    }

    public override void DrawUi(UiCanvas ui)
    {
        PowerTracker p = _result.Power;
        DrawResults(ui, _menu, _online, _result.OutOfLives ? "Game over" : "Workout done",
            _newHighScore ? $"NEW HIGH SCORE: {_result.Score}!" : $"SCORE {_result.Score}",
            _newHighScore ? UiColors.Gold : UiColors.Text,
            left: [
                ("LEVELS CLEARED", _result.LevelsCleared.ToString()),
                ("JUMPS / BOTTLES", $"{_result.Jumps} / {_result.Bottles}"),
                ("TIME", FormatTime(p.Elapsed)),
                ("ENERGY", $"{p.KiloJoules:0} KJ"),
            ],
            right: [
                ("AVERAGE", $"{p.Average:0} W"),
                ("MAX", $"{p.Max} W"),
                ("RIDING AVG", $"{_result.Ride.Average:0} W"),
                ("CLIMBING AVG", $"{_result.Climb.Average:0} W"),
                ("CLIMBING TIME", FormatTime(_result.Climb.Elapsed) + " OF " + FormatTime(p.Elapsed)),
            ],
            history: p.History, average: p.Average);
    }

    /// <summary>
    /// Truncates to whole minutes and seconds: 125.7 s gives "2:05".
    /// </summary>
    private static string FormatTime(double seconds) => $"{(int)(seconds / 60)}:{(int)(seconds % 60):00}";
}

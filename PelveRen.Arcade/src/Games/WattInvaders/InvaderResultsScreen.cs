/*
 * Shows the end-of-game summary for a Watt Invaders round. OnEnter saves a beaten high score,
 * finishes the round through the context, and builds a one-item menu. Update lets Back pop the
 * screen and otherwise passes input to that menu. DrawUi turns the result record and its power
 * tracker into labelled rows for the shared results layout.
 */
using Microsoft.Xna.Framework;
using PelveRen.Arcade.Engine;
using PelveRen.Arcade.Hud;
using PelveRen.Arcade.Menu;
using PelveRen.Arcade.Online;

namespace PelveRen.Arcade.Games.WattInvaders;

public sealed record InvaderResult(int Score, int WavesCleared, int Killed, int Shots, int Hits,
    int Overdrives, Core.PowerTracker Power, bool OutOfLives);

public sealed class InvaderResultsScreen(InvaderSettings settings, InvaderResult result) : PartyScreen
{
    private OptionsMenu _menu = null!;
    private SubmittedRound _online = null!;
    private bool _newHighScore;

    public override void OnEnter()
    {
        Ctx.Hub.SetSimulation(0, 0.004, 0.51);
        // Only a strictly higher score counts, so tying the stored best neither saves nor shows
        // the gold "NEW HIGH SCORE" line.
        if (result.Score > InvaderSettings.HighScore(Ctx.Settings))
        {
            _newHighScore = true;
            InvaderSettings.SaveHighScore(Ctx.Settings, result.Score);
        }
        _online = Ctx.FinishRound(RoundReports.Invaders(settings, result));
        // Replace swaps this results screen for a fresh game with the same settings, so results
        // screens do not pile up on the stack.
        _menu = new OptionsMenu([new MenuItem("PLAY AGAIN") { Activate = () => Ctx.Screens.Replace(new InvadersScreen(settings)) }]);
    }

    public override void Update(float dt)
    {
        if (Ctx.Input.Pressed(InputAction.Back)) { Ctx.Screens.Pop(); return; }
        _menu.Update(Ctx);
    }

    public override void DrawUi(UiCanvas ui)
    {
        var power = result.Power;
        // With zero shots the hit rate shows 0% instead of dividing by zero; 40 shots with 30 hits
        // gives 75%. Elapsed seconds become minutes:seconds, so 125 s shows "2:05".
        DrawResults(ui, _menu, _online,
            result.OutOfLives ? "Game over" : "Workout done",
            _newHighScore ? $"NEW HIGH SCORE: {result.Score}!" : $"SCORE {result.Score}",
            _newHighScore ? UiColors.Gold : UiColors.Text,
            [("WAVES CLEARED", result.WavesCleared.ToString()),
             ("INVADERS DOWN", result.Killed.ToString()),
             ("SHOTS / HIT RATE", $"{result.Shots} / {(result.Shots > 0 ? 100.0 * result.Hits / result.Shots : 0):0}%"),
             ("OVERDRIVES", result.Overdrives.ToString())],
            [("AVERAGE", $"{power.Average:0} W"), ("MAX", $"{power.Max} W"),
             ("ENERGY", $"{power.KiloJoules:0} KJ"),
             ("TIME", $"{(int)(power.Elapsed / 60)}:{(int)(power.Elapsed % 60):00}")],
            power.History, power.Average, null);
    }
}

/*
 * Shows the result of the event just finished and what the player can do next. OnEnter builds the
 * menu once. While the player is still in the competition and the meet is not on its last event,
 * NEXT advances the meet and replaces this screen with the next event. Otherwise FINAL RESULTS
 * replaces it with the final screen, which is told whether the player was knocked out. QUIT and
 * the Back input both pop this screen. DrawUi stacks the qualifying verdict, the player and rival
 * cards side by side, and the running standings.
 */
using PelveRen.Arcade.Engine;
using PelveRen.Arcade.Hud;
using PelveRen.Arcade.Menu;
using Microsoft.Xna.Framework;

namespace PelveRen.Arcade.Games.Hexathlon;

/// <summary>One event, scored and written down: itemised points, the standing so far, and what comes next.</summary>
public sealed class EventResultScreen(Meet meet, EventResult result) : HexPartyScreen
{
    private PelveRen.Arcade.Engine.OptionsMenu _menu = null!;
    /// <summary>
    /// A missed qualifying mark only ends the meet when the qualifying setting is on; with it off,
    /// the miss is only reported in the note.
    /// </summary>
    private bool OutOfCompetition => meet.Settings.Qualifying && !result.Qualified;

    public override void OnEnter()
    {
        base.OnEnter();
        Ctx.Hub.SetSimulation(0, 0.004, 0.51);

        var items = new List<MenuItem>();
        if (!OutOfCompetition && !meet.IsLast)
        {
            // Index + 1 is only read here, inside the check that the meet is not on its last
            // event.
            var next = EventInfo.Program[meet.Index + 1];
            items.Add(new MenuItem("NEXT: " + EventInfo.Name(next)) { Activate = () =>
            {
                // Index is advanced before CreateEvent is called, the same order the quick-start
                // screen uses to land on a chosen event.
                meet.Index++;
                Ctx.Screens.Replace(meet.CreateEvent());
            } });
        }
        else
        {
            items.Add(new MenuItem("FINAL RESULTS") { Activate = () => Ctx.Screens.Replace(new MeetFinalScreen(meet, OutOfCompetition)) });
        }
        items.Add(new MenuItem("QUIT") { Activate = () => Ctx.Screens.Pop() });
        _menu = new OptionsMenu(items);
    }

    public override void Update(float dt)
    {
        if (Ctx.Input.Pressed(InputAction.Back)) { Ctx.Screens.Pop(); return; }
        _menu.Update(Ctx);
    }

    public override void DrawUi(UiCanvas ui)
    {
        ModernScreen.Shade(ui, 0.6f);
        Title(ui, AsTitle(EventInfo.Name(result.Kind)));
        ui.Text($"EVENT {meet.Index + 1}/{EventInfo.Program.Length}", 462, 18, 7.5f, UiColors.TextDim, UiWeight.Bold, UiAlign.Right);

        string q = "QUALIFYING " + EventInfo.Format(result.Kind, EventInfo.Qualify(result.Kind));
        string qualNote = result.Qualified
            ? q + " - QUALIFIED!"
            : OutOfCompetition ? q + " - NOT QUALIFIED  ·  OUT OF THE COMPETITION" : q + " - NOT QUALIFIED";
        ui.Text(qualNote, 19, 33, 8, result.Qualified ? UiColors.Good : UiColors.Bad, UiWeight.Bold);

        // The two cards split 448 wide with an 8 gap, so each is 220 wide and the rival card
        // starts at 16 + 220 + 8 = 244.
        float x = 16, y = 48, gap = 8;
        float w = (448 - gap) / 2;
        MarkCard(ui, x, y, w, "YOU", EventInfo.Format(result.Kind, result.Mark), result.Points,
            HexSprites.PlayerVest, UiColors.Gold, $"THIS EVENT: {result.AverageWatts:0} W AVG  ·  {result.MaxWatts} W MAX");
        MarkCard(ui, x + w + gap, y, w, "RIVAL", EventInfo.Format(result.Kind, result.RivalMark), result.RivalPoints,
            HexSprites.RivalVest, UiColors.Bad, $"RIDES AT {meet.Settings.RivalPercent}% OF YOUR FTP = {meet.Settings.Ftp * meet.Settings.RivalPercent / 100} W");

        Standings(ui, meet, x, y + 56, 448, true);

        // The menu's top is 256 minus its total row height, so its bottom edge stays at 256
        // whether it has two or three items.
        HudUi.Menu(ui, _menu, 30, 256 - _menu.Items.Count * _menu.RowHeight, 200, Ctx.Time);
    }

    /// <summary>
    /// Draws one 50-high card: name and vest dot, the mark large on the left, points large on the
    /// right, and a footer line shrunk to fit inside 10 of padding each side.
    /// </summary>
    private static void MarkCard(UiCanvas ui, float x, float y, float w, string who, string mark, int points,
        Color vest, Color pointsColour, string line)
    {
        HudUi.Panel(ui, x, y, w, 50);
        ui.Round(x + 10, y + 8, 4, 6, 1, vest);
        ui.Text(who, x + 18, y + 7, 7, UiColors.TextDim, UiWeight.Bold);
        ui.Text("PTS", x + w - 10, y + 7, 6.5f, UiColors.TextFaint, UiWeight.Bold, UiAlign.Right);
        ui.Text(mark, x + 10, y + 15, 18, UiColors.Text, UiWeight.Bold);
        ui.Text(points + "", x + w - 10, y + 15, 18, pointsColour, UiWeight.Bold, UiAlign.Right);
        ui.Text(ui.Fit(line, w - 20, 6, UiWeight.SemiBold), x + 10, y + 39, 6, UiColors.TextFaint, UiWeight.SemiBold);
    }
}

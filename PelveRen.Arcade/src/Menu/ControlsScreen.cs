/*
 * Shows a fixed table of controls, one column per input kind, with notes below it. Any back,
 * confirm or pointer press closes it. Nothing is read from or written to settings.
 */
using PelveRen.Arcade.Engine;

using PelveRen.Arcade.Hud;

using Microsoft.Xna.Framework;

namespace PelveRen.Arcade.Menu;

/// <summary>
/// The keys game by game (gear and steering keys differ: D-pad up is Zwift Ride's own shift).
/// Read-only, so it never sits on Settings and there is nothing to reset.
/// </summary>
public sealed class ControlsScreen : ModernScreen
{
    /// <summary>
    /// Each tuple is one row: the action, then the keyboard, trainer, touch and pad columns. "-"
    /// means no control, and (*) and (**) point to the notes under the table.
    /// </summary>
    static readonly (string Action, string Keys, string Trainer, string Touch, string Xbox)[] Rows =
    [
        ("PAUSE / QUIT", "ESC OR P", "ON/OFF", "II TOP RIGHT", "START"),
        ("SELECT", "ENTER/SPACE", "A", "TAP", "A"),
        ("BACK / RESUME", "ESC", "B", "‹ BY THE TITLE", "B"),
        ("MENU MOVE", "ARROWS", "D-PAD", "TAP", "D-PAD/STICK"),
        ("GEARS", "E / Q", "SHIFTERS **", "+ / − BUTTONS", "LB / RB"),
        ("STEER / AIM", "← →", "D-PAD/SHIFT", "← → BUTTONS", "STICK"),
        ("JUMP / THROW", "SPACE", "ANY BUTTON", "TAP / HOLD", "A"),
        ("STEERING MODE", "TAB", "Y", "AUTO STEER SWITCH", "Y"),
        ("LOOK ROUND", "C / DRAG", "POWER-UP", "DRAG / CAM", "X / R STICK"),
        ("ZOOM · VIEWS", "Z X WHEEL · V · H", "-", "PINCH · BUTTON", "TRIGGERS · STICKS"),
        ("DEMO WATTS", "↑ ↓  (*)", "-", "-", "-"),
        ("FULLSCREEN", "F11", "-", "-", "-"),
    ];

    public override void Update(float dt)
    {
        UpdateWorld(dt);

        var input = Ctx.Input;
        // Any of the three inputs closes the screen.
        if (input.Pressed(InputAction.Back) || input.Pressed(InputAction.Confirm) || input.PointerPressed)
            Ctx.Screens.Pop();
    }

    public override void DrawUi(UiCanvas ui)
    {
        Shade(ui, 1f);
        Title(ui, "Controls", "THE SAME IN EVERY GAME");

        const float x = 16f;
        const float y = 48f;
        const float w = 448f;

        // The x position of each column. heads[0] is empty because the first column holds the
        // action names, so the header loop starts at 1.
        float[] cols = [x + 10f, x + 106f, x + 190f, x + 270f, x + 362f];
        string[] heads = ["", "KEYBOARD", "ZWIFT RIDE", "TOUCH / MOUSE", "XBOX PAD"];

        const float row = 11f;
        // The panel height: 20 for the header + 12 rows × 11 + 6 gives 158.
        var h = 20f + Rows.Length * row + 6f;
        HudUi.Panel(ui, x, y, w, h, 10);

        for (var i = 1; i < heads.Length; i++)
            ui.Text(heads[i], cols[i], y + 7, 6.5f, UiColors.Accent, UiWeight.Bold);

        var ry = y + 20f;
        for (var i = 0; i < Rows.Length; i++)
        {
            var (action, keys, trainer, touch, xbox) = Rows[i];
            // Even rows get a faint band so each row can be followed across.
            if (i % 2 == 0) ui.Round(x + 4, ry - 2, w - 8, row, 3, Color.White * 0.04f);
            ui.Text(action, cols[0], ry, 7f, UiColors.Text, UiWeight.Bold);
            ui.Text(keys, cols[1], ry, 7f, UiColors.TextDim, UiWeight.SemiBold);
            ui.Text(trainer, cols[2], ry, 7f, UiColors.TextDim, UiWeight.SemiBold);
            ui.Text(touch, cols[3], ry, 7f, UiColors.TextDim, UiWeight.SemiBold);
            ui.Text(xbox, cols[4], ry, 7f, UiColors.TextDim, UiWeight.SemiBold);
            ry += row;
        }

        // Word-wrapped notes under the table: one shorter line with a marker would ride off the panel.
        var ny = y + h + 7;

        // Paragraph returns the drawn height, which is added with a 1-unit gap so the notes stack
        // downwards.
        foreach (var note in new[]
        {
            "(*) NO TRAINER: CHANGE THE DEMO WATTS WHILE PLAYING (ON A PHONE: − AND +). FIRE CREW USES ← → (↑ ↓ AIM THE HOSE THERE).",
            "(**) ZWIFT RIDE: WHERE YOU STEER, THE SHIFTERS STEER AND THE D-PAD UP/DOWN CHANGES GEAR. ZWIFT PLAY: SQUEEZE THE PADDLES TO STEER; ITS SHIFT BUTTONS ALWAYS CHANGE GEAR.",
            "OPEN ROAD AND THE TRACK ON STEERING AUTO: NOBODY STEERS, THE SHIFTERS CHANGE GEAR.",
            "TEAM GAMES: THE PARTNER USES FINGER/MOUSE, WASD/ARROWS OR XBOX PAD.",
        })
            ny += ui.Paragraph(note, x + 4, ny, w - 8, 6, UiColors.TextDim, UiWeight.SemiBold, 2) + 1f;

        Hint(ui, "ANY BUTTON: BACK");
    }
}

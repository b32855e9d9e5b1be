/*
 * Dims the whole screen and draws a centred panel holding the menu of rows it is given; Back or
 * pause closes it. Its panel grows with the row count, so every row fits without scrolling.
 */
using Microsoft.Xna.Framework;

namespace PelveRen.Arcade.Engine;

/// <summary>The game stopped under a veil, with the game's own choices: resume, restart, quit.
/// Back, or pause again, resumes.</summary>
public sealed class PauseOverlay : Screen
{
    private readonly OptionsMenu _menu;

    public PauseOverlay(IReadOnlyList<MenuItem> items) => _menu = new OptionsMenu(items) { RowHeight = 16 };

    public override bool IsOverlay => true;

    public override void Update(float dt)
    {
        // Checked before the menu, so the press that closes the overlay is not also handled by a
        // row.
        if (Ctx.Input.Pressed(InputAction.Back) || Ctx.Input.PausePressed)
        {
            Ctx.Screens!.Pop();
            return;
        }
        _menu.Update(Ctx);
    }

    public override void Draw(Canvas canvas)
    {
    }

    public override void DrawUi(UiCanvas ui)
    {
        ui.Fill(0, 0, ArcadeContext.Width, ArcadeContext.Height, Color.Black * 0.55f);
        const float w = 180;
        // 40 units for the title and margins plus one row each: three rows at 16, with RowExtra at
        // 0, give an 88-unit panel.
        var h = 40 + _menu.Items.Count * _menu.RowHeight;
        var x = (ArcadeContext.Width - w) / 2;
        var y = (ArcadeContext.Height - h) / 2;
        ui.Panel(x, y, w, h, 10);
        ui.Fill(x + 10, y, w - 20, 2.5f, UiColors.Accent);
        ui.Text("PAUSED", x + w / 2, y + 10, 11, UiColors.Text, UiWeight.Bold, UiAlign.Center);
        _menu.DrawUi(ui, (int)(x + 18), (int)(y + 34), (int)(w - 36), Ctx.Time);
    }
}

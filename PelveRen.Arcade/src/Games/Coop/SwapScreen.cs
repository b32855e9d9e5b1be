using PelveRen.Arcade.Engine;
using PelveRen.Arcade.Hud;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace PelveRen.Arcade.Games.Coop;

/// <summary>
/// The swap break between riders: the game waits behind this overlay until the
/// countdown runs out or someone confirms (a tap, Enter or the A button), then the
/// swap goes through.
/// </summary>
public sealed class SwapScreen(Team team, Action done) : Screen
{
    /// <summary>
    /// The break lasts twelve seconds, and a confirm counts only after the first 1.5.
    /// </summary>
    private const float Seconds = 12;

    private readonly Team _team = team;
    private readonly Action _done = done;
    private float _left = Seconds;

    public override bool IsOverlay => true;

    public override void OnEnter()
    {
        Ctx.Sfx.Play("lap");            // the bell
        Ctx.Hub.SetSimulation(0, 0.004, 0.51);   // no resistance while the riders change over
    }

    public override void Update(float dt)
    {
        InputState input = Ctx.Input;
        // A _left value below 10.5 means 1.5 s have passed.
        bool ready = _left < Seconds - 1.5f
            && (input.Pressed(InputAction.Confirm) || input.PointerPressed || input.GamePadPressed(Buttons.A));

        // The riders get a beat to read the screen before a confirm counts.
        if ((_left -= dt) <= 0 || ready)
        {
            // The overlay pops before the callback swaps the riders. The return keeps a popped
            // screen from going on to beep.
            Ctx.Screens.Pop();
            _done();
            Ctx.Sfx.Play("go");
            return;
        }

        // A beep sounds when the whole second drops to 3, 2, 1 or 0. Going from 3.02 to 2.98
        // crosses from 3 to 2 and beeps once.
        int beep = (int)_left;
        if (beep < 4 && (int)(_left + dt) != beep) Ctx.Sfx.Play("beep");
    }

    public override void Draw(Canvas c)
    {
    }

    public override void DrawUi(UiCanvas ui)
    {
        ui.Fill(0, 0, ArcadeContext.Width, ArcadeContext.Height, Color.Black * 0.65f);
        // The swap has not happened yet, so the next rider is the one getting on.
        CoopPlayer onBike = _team.NextRider;
        CoopPlayer offBike = _team.Rider;

        // A centred panel.
        float w = 300;
        float h = 160;
        float x = (ArcadeContext.Width - w) / 2;

        // Two player cards stacked in the panel, left-main + right-tag.
        void Player(float py, CoopPlayer p, string role, string what, Color colour)
        {
            ui.Round(x + 20, py, w - 40, 17, 5, UiColors.GlassLight);
            ui.Round(x + 26, py + 4.5f, 3, 8, 1.2f, p.Color);
            ui.Text(ui.Fit(p.Name, 110, 8.5f, UiWeight.Bold), x + 34, py + 3.5f, 8.5f, p.Color, UiWeight.Bold);
            ui.Text(role, x + w - 26, py + 2.3f, 6, colour, UiWeight.Bold, UiAlign.Right);
            ui.Text(what, x + w - 26, py + 9, 5.5f, UiColors.TextDim, UiWeight.SemiBold, UiAlign.Right);
        }

        float py0 = (ArcadeContext.Height - h) / 2;
        float cx = x + w / 2;

        ui.Panel(x, py0, w, h, 12, new Color(14, 18, 32) * 0.96f);

        // Accent bar at the panel top edge.
        ui.Fill(x + 12, py0, w - 24, 3, UiColors.Accent);

        ui.TextShadow("SWAP!", cx, py0 + 9, 26, UiColors.Accent, UiWeight.Bold, UiAlign.Center);
        Player(py0 + 46, onBike, "ON THE BIKE!", "PEDAL", UiColors.Good);
        Player(py0 + 67, offBike, "OFF THE BIKE", "TAKE THE CONTROLS", UiColors.Text);

        // The count is rounded up, so it starts at 12 and shows 1, never 0, in the last second.
        ui.Text($"{(int)Math.Ceiling(_left)}", cx, py0 + 90, 30, Color.White, UiWeight.Bold, UiAlign.Center);
        HudUi.Meter(ui, x + 60, py0 + 130, w - 120, _left / Seconds, UiColors.Accent);
        ui.Text(Ctx.TouchFirst ? "TAP THE SCREEN WHEN READY" : "TAP THE SCREEN (OR ENTER) WHEN READY",
            cx, py0 + h - 17, 6.5f, UiColors.TextDim, UiWeight.SemiBold, UiAlign.Center);
    }
}

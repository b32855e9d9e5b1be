using PelveRen.Arcade.Engine;
using PelveRen.Arcade.Hud;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace PelveRen.Arcade.Games.Coop;

/// <summary>
/// Shared machinery for the turn-taking games. One rider at a time pedals while the
/// partner steers with the keys or the stick, and the team swaps riders on a timer
/// (or at the level's end) through a countdown overlay.
/// </summary>
public abstract class CoopGameScreen : Screen
{
    /// <summary>Height of the in-game team bar.</summary>
    protected const float TeamBarHeight = 15f;

    /// <summary>The settings this round was set up with — partner, swap timing, demo watts.</summary>
    protected CoopSettings Settings { get; }

    /// <summary>Both riders.</summary>
    protected Team Team { get; }

    /// <summary>The watts the rider on the bike is putting out now.</summary>
    protected double Watts { get; private set; }

    /// <summary>Seconds since the game started.</summary>
    protected float Clock { get; private set; }

    /// <summary>No trainer — the spinner plays the demo rider's watts.</summary>
    protected bool DemoPower => !Ctx.Hub.PowerW.HasValue;

    /// <summary>The rider on the bike against their own FTP (1.0 = riding at FTP).</summary>
    protected double Fraction => Watts / Team.Rider.Ftp;

    /// <summary>
    /// The team is built once from these settings, which also supply the swap timing and demo watts
    /// each time the screen is entered.
    /// </summary>
    protected CoopGameScreen(CoopSettings settings)
    {
        Settings = settings;
        Team = new Team(settings);
    }

    /// <summary>Start the game.</summary>
    protected abstract void Start();

    /// <summary>One frame of play.</summary>
    protected abstract void UpdateGame(float dt);

    /// <summary>End the game, as asked from the pause menu.</summary>
    protected abstract void EndGame();

    /// <summary>False while play is held — no resistance, no power recorded, and no swap is started.</summary>
    protected virtual bool Running => true;

    /// <summary>The trainer's grade multiplier, at 1.0 on the flat.</summary>
    protected virtual double TrainerGrade => 1;

    public override void OnEnter()
    {
        // Demo watts and the swap timer restart from the settings before the game's own Start
        // runs.
        _demoWatts = Settings.DemoWatts;
        _swapTimer = Settings.SwapSeconds;
        Start();
    }

    public override void OnExit()
    {
        // Leaving puts the trainer back on the flat (grade 0), so no game resistance outlasts the
        // screen.
        Ctx.Hub.SetSimulation(0, 0.004, 0.51);
    }

    /// <summary>
    /// Each entry pops the overlay first. QUIT pops twice and takes this game screen off as well.
    /// SWAP NOW only flags the swap, which opens on the next running frame.
    /// </summary>
    private void OpenPause() => Ctx.Screens.Push(new PauseOverlay(
    [
        new MenuItem("RESUME") { Activate = () => Ctx.Screens.Pop() },
        new MenuItem("SWAP NOW") { Activate = () => { Ctx.Screens.Pop(); RequestSwap(); } },
        new MenuItem("END GAME") { Activate = () => { Ctx.Screens.Pop(); EndGame(); } },
        new MenuItem("QUIT") { Activate = () => { Ctx.Screens.Pop(); Ctx.Screens.Pop(); } }
    ]));

    public override void OnAppHidden() => OpenPause();

    /// <summary>Whether the shifters steer in this game rather than only change gear.</summary>
    protected virtual bool ShiftersSteer => false;

    public sealed override void Update(float dt)
    {
        InputState input = Ctx.Input;
        // Pausing returns at once, so the clock, the power record and the swap timer do not
        // advance on that frame.
        if (input.PausePressed) { OpenPause(); return; }

        // Without a trainer the demo power is the only lever.
        if (DemoPower)
        {
            // The demo power moves ten watts per step and is held to 0–900, like the setup row. At
            // 890 W, two steps give 900, not 910.
            _demoWatts = Math.Clamp(_demoWatts
                + 10 * (input.DemoPowerStep(DemoKeysLeftRight) + _demoControl.Step(input, dt)),
                0, 900);
        }

        // Gear changes go to the virtual bike's gearing.
        _gears.Update(Ctx, ShiftersSteer);

        // Riders turn the pedals; without a trainer the demo watts stand in.
        Watts = Ctx.Hub.PowerW ?? _demoWatts;
        // The clock keeps running while play is held; only the power record and the swap timer
        // stop.
        Clock += dt;
        if (Running)
        {
            // Power is recorded against whoever is on the bike now, and is flagged when it came
            // from the demo watts.
            Team.Rider.Power.Add(dt, Watts, DemoPower);

            // A computer partner never swaps.
            if (Settings.SwapSeconds > 0 && !Team.ComputerPartner)
            {
                // The timer is not reset here. It stays at or below zero until the swap screen's
                // callback sets it back.
                if ((_swapTimer -= dt) <= 0) RequestSwap();
            }
        }

        // A pending swap opens the swap screen; once it closes, the riders change
        // over and the swap timer starts again.
        if (_swapPending && Running)
        {
            // The flag is cleared before the push so only one swap screen opens. The early return
            // skips the game step and the resistance update, and the swap screen zeroes resistance
            // itself.
            _swapPending = false;
            Ctx.Screens.Push(new SwapScreen(Team, () =>
            {
                // This runs when the swap screen closes: the riders change, the full swap time
                // starts again, then the game does its own bookkeeping.
                Team.Swap();
                _swapTimer = Settings.SwapSeconds;
                OnSwapped();
            }));
            return;
        }
        UpdateGame(dt);
        // Held play gets grade 0, so the rider feels no game resistance.
        Ctx.Hub.SetSimulation(_gears.Apply(Running ? TrainerGrade : 0), 0.004, 0.51);
    }

    // The swap request waits for the next running frame; a computer partner never swaps.
    protected void RequestSwap() => _swapPending = !Team.ComputerPartner;

    /// <summary>Lives for the team — at least three, or one per player.</summary>
    protected int TeamLives => Math.Max(3, Team.Players.Count);

    /// <summary>A life was lost — the riders swap.</summary>
    protected void LifeLost() => RequestSwap();

    /// <summary>The pointer is over the pause button or the demo watts spinner — touches not to steer with.</summary>
    protected bool PointerOnHud =>
        ScreenControls.PauseButton.Contains(Ctx.Input.Pointer.ToPoint())
        || (DemoPower && _demoControl.Contains(Ctx.Input.Pointer));

    /// <summary>
    /// A level came to an end; with the swap timer off, the riders swap here.
    /// </summary>
    protected void LevelFinished()
    {
        // With the swap timer off, a level end is the only automatic swap.
        if (Settings.SwapSeconds <= 0) RequestSwap();
    }

    /// <summary>The riders have swapped — bookkeeping for the game.</summary>
    protected virtual void OnSwapped()
    {
    }

    /// <summary>
    /// Whether the demo power uses the left/right keys instead of up/down, leaving the
    /// other pair of arrow keys to the partner's steering.
    /// </summary>
    protected virtual bool DemoKeysLeftRight => false;

    /// <summary>
    /// Whether this pair of arrow keys drives the demo power rather than the steering.
    /// </summary>
    private bool ArrowsForDemo(bool leftRight) => DemoPower && DemoKeysLeftRight == leftRight;

    /// <summary>What the partner is steering this frame — X to the right, Y to the front, -1 to 1.</summary>
    protected float PartnerX
    {
        get
        {
            InputState input = Ctx.Input;
            // Stick and keys add, then clamp. A stick at 0.6 with D held gives 1.6, clamped to 1.
            // A and D together cancel, leaving the stick value.
            float turn = input.Stick.X;
            // The left/right arrows steer only when the demo power is not using them.
            bool steerArrows = !ArrowsForDemo(leftRight: true);
            if (input.KeyDown(Keys.A) || (steerArrows && input.KeyDown(Keys.Left)) || input.GamePadDown(Buttons.DPadLeft)) turn -= 1;
            if (input.KeyDown(Keys.D) || (steerArrows && input.KeyDown(Keys.Right)) || input.GamePadDown(Buttons.DPadRight)) turn += 1;
            return Math.Clamp(turn, -1, 1);
        }
    }

    /// <summary>What the partner is steering this frame — X to the right, Y to the front, -1 to 1.</summary>
    protected float PartnerY
    {
        get
        {
            InputState input = Ctx.Input;
            float steer = input.Stick.Y;
            // The up/down arrows likewise stay with steering unless the demo power has them.
            bool steerArrows = !ArrowsForDemo(leftRight: false);
            if (input.KeyDown(Keys.W) || (steerArrows && input.KeyDown(Keys.Up)) || input.GamePadDown(Buttons.DPadUp)) steer += 1;
            if (input.KeyDown(Keys.S) || (steerArrows && input.KeyDown(Keys.Down)) || input.GamePadDown(Buttons.DPadDown)) steer -= 1;
            return Math.Clamp(steer, -1, 1);
        }
    }

    protected string PartnerVerb { get; set; } = "AIMS";   // what the partner is doing - steering, helping, just along for the ride

    /// <summary>
    /// The in-game bar every team game wears — the rider on the bike, their watts and
    /// FTP, centre cells named by the caller, the partner and their verb, and the
    /// swap countdown when they take turns.
    /// </summary>
    protected void DrawTeamBar(UiCanvas ui, params (string Label, string Value)[] middle)
    {
        // The bar spans the 480-wide UI canvas, the same width the swap screen shades.
        const float W = ArcadeContext.Width;
        ui.Fill(0, 0, W, TeamBarHeight, new Color(10, 12, 22) * 0.84f);
        ui.Fill(0, TeamBarHeight, W, 0.6f, UiColors.Line);

        CoopPlayer rider = Team.Rider;
        ui.Round(5, 3.5f, 3, 8, 1.2f, rider.Color);
        float x = 12 + ui.Text(ui.Fit(rider.Name, 64, 7, UiWeight.Bold), 12, 4, 7, rider.Color, UiWeight.Bold) + 6;
        x += ui.Text($"{Watts:0}", x, 2.5f, 9, UiColors.Text, UiWeight.Bold) + 1.5f;
        x += ui.Text("W", x, 4.4f, 6.5f, UiColors.TextDim, UiWeight.SemiBold) + 5;
        // Bands against FTP: below 75% is live, up to 105% is good, up to 130% is gold, and beyond
        // that is bad. At an FTP of 250, 280 W is 112% and shows gold.
        Color fitnessColour = Fraction < 0.75 ? UiColors.Live
            : Fraction < 1.05 ? UiColors.Good
            : Fraction < 1.3 ? UiColors.Gold
            : UiColors.Bad;
        ui.Text($"{Fraction * 100:0}% FTP", x, 4.4f, 6.5f, fitnessColour, UiWeight.Bold);

        // Each cell is its label, 4, then its value. The 14 gap is counted only between cells,
        // though the loop also adds it after the last. Cells of 54 and 44 give 112, so drawing
        // starts at 184.
        float total = middle.Sum(m => ui.Measure(m.Label, 6.5f, UiWeight.Bold) + 4
            + ui.Measure(m.Value, 8.5f, UiWeight.Bold)) + 14f * (middle.Length - 1);
        float cx = W / 2 - total / 2;
        foreach (var (label, value) in middle)
        {
            cx += ui.Text(label, cx, 4.4f, 6.5f, UiColors.TextDim, UiWeight.Bold) + 4;
            cx += ui.Text(value, cx, 2.8f, 8.5f, UiColors.Text, UiWeight.Bold) + 14;
        }

        // The right side is laid out right to left from just left of the pause button, taking off
        // each width as it is drawn.
        float right = ScreenControls.PauseButton.X - 6;
        if (!Team.ComputerPartner)
        {
            // The timer shows minutes and seconds: 95.4 s shows as 1:35.
            string time = Settings.SwapSeconds > 0
                ? $"{(int)(_swapTimer / 60)}:{(int)(_swapTimer % 60):00}"
                : "AT LEVEL END";
            // Under ten seconds the countdown turns to the accent colour.
            bool urgent = Settings.SwapSeconds > 0 && _swapTimer < 10;
            right -= ui.Text(time, right, 2.8f, 8.5f, urgent ? UiColors.Accent : UiColors.Text, UiWeight.Bold, UiAlign.Right) + 4;
            right -= ui.Text("SWAP", right, 4.4f, 6.5f, UiColors.TextDim, UiWeight.Bold, UiAlign.Right) + 10;
        }
        CoopPlayer partner = Team.Partner;
        right -= ui.Text(partner.Name + " " + PartnerVerb, right, 4f, 7, partner.Color, UiWeight.Bold, UiAlign.Right) + 4;
        // The partner's chip sits to the left of their name, mirroring the rider's chip on the
        // left.
        ui.Round(right - 3, 3.5f, 3, 8, 1.2f, partner.Color);

        HudUi.PauseButton(ui);

        // Without a trainer the demo watts spinner is drawn too.
        if (DemoPower)
            _demoControl.DrawUi(ui, _demoWatts, Ctx.TouchFirst,
                DemoKeysLeftRight ? "← →" : "↑↓", null);
    }

    /// <summary>A mode card for the setup screen, in the family's panel.</summary>
    protected static void DrawCard(UiCanvas ui, float y, string title, Color colour,
        params (string Text, Color Colour)[] lines)
    {
        // Cards are centred on x 240. Width is the widest line plus 40, capped at 440. Height is
        // 32, plus 11 per line, plus 3 more if there are any lines, so three lines give 68.
        const float Cx = 240;
        float w = ui.Measure(title, 16f, UiWeight.Bold);
        foreach (var (text, _) in lines) w = Math.Max(w, ui.Measure(text, 8.5f, UiWeight.SemiBold));
        w = Math.Min(w + 40, 440);
        float h = 32 + lines.Length * 11 + (lines.Length > 0 ? 3 : 0);
        HudUi.Panel(ui, Cx - w / 2, y, w, h, 10f);
        ui.Fill(Cx - w / 2 + 10, y, w - 20, 2.5f, colour);
        ui.Text(title, Cx, y + 7, 16f, Color.Lerp(Color.White, colour, 0.25f), UiWeight.Bold, UiAlign.Center);
        // Lines are fitted to the card's inner width, which the cap can make narrower than the
        // text.
        for (int i = 0; i < lines.Length; i++)
            ui.Text(ui.Fit(lines[i].Text, w - 20, 8.5f, UiWeight.SemiBold), Cx, y + 30 + i * 11,
                8.5f, lines[i].Colour, UiWeight.SemiBold, UiAlign.Center);
    }

    /// <summary>A short rounded callout, faded by <paramref name="fade"/>.</summary>
    protected static void DrawCallout(UiCanvas ui, string text, float cx, float y, Color colour,
        float size = 9f, float fade = 1f)
    {
        // This draws a pill: padding of one size on each side and a radius of half the height. At
        // size 9 the height is 16.8.
        float w = ui.Measure(text, size, UiWeight.Bold) + size * 2;
        float h = size * 1.2f + 6;
        ui.Round(cx - w / 2, y - 3, w, h, h / 2, UiColors.Glass * fade);
        ui.Text(text, cx, y, size, colour * fade, UiWeight.Bold, UiAlign.Center);
    }

    private readonly VirtualGears _gears = new(11);
    private float _swapTimer;
    private bool _swapPending;
    private int _demoWatts;
    private readonly DemoWattsControl _demoControl =
        new(new Rectangle(180, 256, 120, 12));
}

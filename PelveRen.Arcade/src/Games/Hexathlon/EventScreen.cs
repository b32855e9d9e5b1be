/*
 * Base for every event screen. On entry it loads the stadium and athlete textures. Each frame it
 * turns bike power, or an adjustable demo wattage when the hub reports none, into Watts, feeds the
 * meet-wide and per-event power trackers, lets AutoTechnique press for the player, and then hands
 * off to the event's UpdateEvent. Subclasses read Fraction and TopSpeed for speed and test
 * ActionPressed and ActionHeld for the single button. They show messages through Say and end with
 * Finish, which records an EventResult in the Meet and swaps in the result screen. The UI layer
 * draws the event's own UI, then a fading banner, then the side panel.
 */
using PelveRen.Arcade.Engine;
using PelveRen.Arcade.Hud;
using PelveRen.Core;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace PelveRen.Arcade.Games.Hexathlon;

/// <summary>Shared HUD and plumbing for the six track-and-field events.</summary>
public abstract class EventScreen(Meet meet, EventKind kind) : Screen
{
    /// <summary>
    /// Width of the play area in UI units; the side panel starts here and banners are centred on
    /// half of it.
    /// </summary>
    protected const int PanelX = 352;
    /// <summary>
    /// Degrees per second the take-off angle rises while the action is held, so reaching 45 degrees
    /// takes 0.6 s.
    /// </summary>
    public const double AngleRate = 75.0;

    private readonly DemoWattsControl _demoControl = ScreenControls.PanelDemoControl(PanelX);

    protected Meet Meet { get; } = meet;
    protected EventKind Kind { get; } = kind;
    protected HexSettings Settings => Meet.Settings;
    protected Stadium Stadium { get; private set; } = null!;
    protected AthleteTextures Me { get; private set; } = null!;
    protected AthleteTextures Them { get; private set; } = null!;
    protected PowerTracker EventPower { get; } = new();
    protected float Clock { get; private set; }
    protected double Watts { get; private set; }
    /// <summary>
    /// Share of FTP; for example, 300 W at an FTP of 200 gives 1.5, shown as 150% in the panel.
    /// </summary>
    protected double Fraction => Watts / Settings.Ftp;
    protected double TopSpeed => Athlete.TopSpeed(Fraction);
    /// <summary>
    /// True when the hub reports no power, which switches Watts over to the demo value.
    /// </summary>
    protected bool DemoPower => Ctx.Hub.PowerW is null;
    private int _demoWatts;
    /// <summary>
    /// The Auto flags let AutoTechnique act for the player. They are cleared at the start of every
    /// Update, so an automatic press lasts one frame.
    /// </summary>
    protected bool ActionPressed => Ctx.Input.Pressed(InputAction.Jump)
        || ScreenControls.ActionPressed(Ctx.Input, _demoControl) || AutoPress;
    protected bool ActionHeld => Ctx.Input.Held(InputAction.Jump)
        || ScreenControls.ActionHeld(Ctx.Input, _demoControl) || AutoHold;

    string? _banner;
    string? _subBanner;
    float _bannerUntil;
    Color _bannerColor;
    bool _finished;
    protected bool AutoPress, AutoHold;
    private readonly VirtualGears _gears = new(11);

    protected abstract void Start();
    protected abstract void UpdateEvent(float dt);
    protected abstract void DrawScene(Canvas c);
    protected abstract IEnumerable<(string, string)> Info();

    public override void OnEnter()
    {
        Stadium = new Stadium(Ctx.Graphics);
        Me = new AthleteTextures(Ctx.Graphics, HexSprites.PlayerVest);
        Them = new AthleteTextures(Ctx.Graphics, HexSprites.RivalVest);
        _demoWatts = Settings.DemoWatts;
        // Start runs after the textures exist and before the intro banner, which shows the name
        // and instructions for 3 s.
        Start();
        Say(EventInfo.Name(Kind), EventInfo.HowTo(Kind), 3f, Palette.Accent);
    }

    public override void OnExit()
    {
        Stadium.Dispose();
        Me.Dispose();
        Them.Dispose();
        // Resets the trainer's simulated grade when leaving the event.
        Ctx.Hub.SetSimulation(0);
    }

    /// <summary>
    /// RESTART pops the overlay and replaces this screen with a fresh one of the same kind, so
    /// nothing is recorded. QUIT pops both the overlay and this event screen.
    /// </summary>
    void OpenPause() => Ctx.Screens.Push(new PauseOverlay([
        new MenuItem("RESUME") { Activate = () => Ctx.Screens.Pop() },
        new MenuItem("RESTART EVENT")
        {
            Activate = () =>
            {
                Ctx.Screens.Pop();
                Ctx.Screens.Replace(Meet.CreateEvent(Kind));
            },
        },
        new MenuItem("QUIT") { Activate = () => { Ctx.Screens.Pop(); Ctx.Screens.Pop(); } },
    ]));

    public override void OnAppHidden() => OpenPause();

    public sealed override void Update(float dt)
    {
        var input = Ctx.Input;
        // Pausing returns before any time passes, so Clock and the power trackers do not advance
        // this frame.
        if (input.PausePressed) { OpenPause(); return; }
        // Demo wattage moves in steps of 10 W and stays within 0 to 900.
        if (DemoPower)
            _demoWatts = Math.Clamp(_demoWatts
                + 10 * (input.DemoPowerStep() + _demoControl.Step(input, dt)), 0, 900);
        _gears.Update(Ctx);
        Watts = Ctx.Hub.PowerW ?? _demoWatts;

        Clock += dt;
        Meet.Power.Add(dt, Watts, DemoPower);
        EventPower.Add(dt, Watts);
        // Order matters here: the flags are cleared, AutoTechnique may set them, and UpdateEvent
        // then reads them through ActionPressed and ActionHeld.
        AutoPress = AutoHold = false;
        if (Settings.AutoTechnique) AutoTechnique();
        UpdateEvent(dt);
        // The grade sent to the trainer is 1 plus the virtual gear's offset.
        Ctx.Hub.SetSimulation(1 + _gears.GradeOffset);
    }

    /// <summary>Overridden by events that can time the action themselves.</summary>
    protected virtual void AutoTechnique() { }

    protected void Say(string text, string? sub = null, float seconds = 1.8f, Color? color = null)
    {
        _banner = text;
        _subBanner = sub;
        // Expiry is measured on the event Clock, which does not advance while paused.
        _bannerUntil = Clock + seconds;
        _bannerColor = color ?? Palette.TextBright;
    }

    /// <summary>Locks in the result and hands it to the result screen.</summary>
    protected void Finish(double? mark, double rivalMark)
    {
        // This guard ensures the result is recorded and the screen replaced only once, even if an
        // event calls Finish again.
        if (_finished) return;
        _finished = true;
        var result = new EventResult(
            Kind,
            mark,
            DecathlonPoints.For(Kind, mark),
            rivalMark,
            DecathlonPoints.For(Kind, rivalMark),
            EventInfo.Meets(Kind, mark),
            EventPower.Average,
            EventPower.Max);
        Meet.Results.Add(result);
        Ctx.Screens.Replace(new EventResultScreen(Meet, result));
    }

    public sealed override void Draw(Canvas c) => DrawScene(c);

    /// <summary>Event-specific UI drawn beneath the banner and the side panel.</summary>
    protected virtual void DrawSceneUi(UiCanvas ui) { }

    public sealed override void DrawUi(UiCanvas ui)
    {
        DrawSceneUi(ui);
        // The banner stays opaque until its last 0.25 s and then fades linearly; with 0.1 s left
        // the fade factor is 0.4.
        if (_banner is not null && Clock < _bannerUntil)
            Flash(ui, 86, _banner, _subBanner, _bannerColor,
                Math.Clamp((_bannerUntil - Clock) / 0.25f, 0, 1));
        DrawPanel(ui);
    }

    /// <summary>Draws an event sprite anchored on its feet, rotation in radians.</summary>
    protected static void DrawAthlete(Canvas c, Texture2D sprite, float screenX, float feetY,
        float rotation = 0, bool flip = false)
    {
        // Unrotated sprites pivot on the bottom centre so the feet sit on feetY. Rotated ones
        // pivot on their centre, raised by half the sprite height so they turn about the body's
        // middle.
        var origin = new Vector2(sprite.Width / 2f, rotation == 0 ? sprite.Height : sprite.Height / 2f);
        var pos = rotation == 0 ? new Vector2(screenX, feetY) : new Vector2(screenX, feetY - sprite.Height / 2f);
        // Positions are rounded to whole pixels.
        c.Batch.Draw(sprite, new Vector2(MathF.Round(pos.X), MathF.Round(pos.Y)), null, Color.White,
            rotation, origin, 1f, flip ? SpriteEffects.FlipHorizontally : SpriteEffects.None, 0);
    }

    /// <summary>Rotating take-off angle gauge with the ideal band marked.</summary>
    protected static void DrawAngleMeter(Canvas c, float x, float y, double angle, double ideal)
    {
        var origin = new Vector2(x, y);
        // Draws dots every 6 degrees from 0 to 90 at radius 16. Sine is subtracted because screen
        // y grows downward.
        for (int a = 0; a <= 90; a += 6)
        {
            var r = MathHelper.ToRadians(a);
            c.Fill((int)(x + MathF.Cos(r) * 16), (int)(y - MathF.Sin(r) * 16), 1, 1, Palette.TextDim);
        }
        // The ideal-angle tick runs from radius 12 to 19, so it sticks out past the needle's
        // length of 16.
        var ir = MathHelper.ToRadians((float)ideal);
        c.Line(origin + new Vector2(MathF.Cos(ir), -MathF.Sin(ir)) * 12,
            origin + new Vector2(MathF.Cos(ir), -MathF.Sin(ir)) * 19, Palette.Good);
        var ar = MathHelper.ToRadians((float)angle);
        c.Line(origin, origin + new Vector2(MathF.Cos(ar), -MathF.Sin(ar)) * 16, Palette.Accent);
        c.Text($"{angle:0}", (int)x + 4, (int)y + 2, Palette.Accent);
    }

    private static void Flash(UiCanvas ui, float y, string title, string? subtitle, Color colour, float fade)
    {
        const float cx = PanelX / 2f;
        // Width is the wider of title and subtitle plus 40, capped at PanelX - 16 so the banner
        // stays inside the play area.
        var w = Math.Max(ui.Measure(title, 16, UiWeight.Bold),
            subtitle is null ? 0 : ui.Measure(subtitle, 8.5f, UiWeight.SemiBold)) + 40;
        w = Math.Min(w, PanelX - 16);
        var height = subtitle is null ? 30 : 44;
        ui.Round(cx - w / 2, y, w, height, 10, UiColors.Glass * fade);
        ui.Fill(cx - w / 2 + 10, y, w - 20, 2.5f, colour * fade);
        ui.Text(ui.Fit(title, w - 20, 16, UiWeight.Bold), cx, y + 6, 16,
            Color.Lerp(Color.White, colour, 0.25f) * fade, UiWeight.Bold, UiAlign.Center);
        if (subtitle is not null)
            ui.Text(ui.Fit(subtitle, w - 20, 8.5f, UiWeight.SemiBold), cx, y + 28, 8.5f,
                UiColors.Text * fade, UiWeight.SemiBold, UiAlign.Center);
    }
    private void DrawPanel(UiCanvas ui)
    {
        HudUi.SidePanel(ui, PanelX);
        const float x = PanelX + 5;
        const float w = 118;
        var y = 5f;
        // The panels stack downward, with y advanced by each block's height plus a 5-unit gap.
        y += HudUi.RiderPanel(ui, x, y, w, Watts, Settings.Ftp, EventPower, Ctx.Hub.CadenceRpm,
            $"GEAR {_gears.Gear}") + 5;
        var info = Info().ToList();
        // The height fits the event's info rows at 10.5 units each, plus the header and the points
        // block.
        var height = 36f + info.Count * 10.5f + 32f;
        HudUi.Panel(ui, x, y, w, height);
        var yy = y + 6;
        ui.Text($"EVENT {Meet.Index + 1}/{EventInfo.Program.Length}", x + 7, yy, 6.5f,
            UiColors.TextDim, UiWeight.Bold);
        ui.Text($"{Fraction * 100:0}% FTP", x + w - 7, yy, 6.5f, UiColors.TextFaint, UiWeight.Bold,
            UiAlign.Right);
        yy += 10;
        ui.Text(ui.Fit(EventInfo.Name(Kind), w - 14, 10, UiWeight.Bold), x + 7, yy, 10,
            UiColors.Accent, UiWeight.Bold);
        yy += 18;
        foreach (var (label, value) in info)
            yy += HudUi.Stat(ui, x + 7, yy, w - 14, label, value);
        yy += 3;
        ui.Fill(x + 7, yy, w - 14, 0.8f, UiColors.Line);
        yy += 5;
        yy += HudUi.Stat(ui, x + 7, yy, w - 14, "POINTS", Meet.Points.ToString(), UiColors.Gold);
        HudUi.Stat(ui, x + 7, yy, w - 14, "RIVAL", Meet.RivalPoints.ToString(), UiColors.Bad);
        y += height + 5;

        // The meet graph takes up to 30 units, but only what is left above 228 after the panels;
        // under 12 units it is skipped.
        var graphHeight = Math.Min(30, 228 - y - 14);
        if (graphHeight >= 12)
        {
            HudUi.Panel(ui, x, y, w, graphHeight + 14);
            ui.Text("MEET", x + 7, y + 5, 6, UiColors.TextDim, UiWeight.Bold);
            ui.Text($"AVG {Meet.Power.Average:0} W", x + w - 7, y + 5, 6, UiColors.TextFaint,
                UiWeight.Bold, UiAlign.Right);
            PowerGraph.DrawUi(ui, x + 7, y + 13, w - 14, graphHeight - 3,
                Meet.Power.History, Meet.Power.Average);
        }
        // The demo control is passed only while demo power is in use.
        HudUi.PanelFooter(ui, Ctx, PanelX,
            DemoPower ? _demoControl : null,
            _demoWatts, Settings.AutoTechnique ? "AUTO TECHNIQUE ON" : "BUTTON/TAP = ACTION",
            Settings.AutoTechnique);
    }
}

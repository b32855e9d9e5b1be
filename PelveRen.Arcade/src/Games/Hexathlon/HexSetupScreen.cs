/*
 * Setup screen for a meet. OnEnter loads the saved settings and builds a menu whose closures edit
 * that one settings object in place. START and Back both save it first. START pushes the first
 * event on top of this screen, leaving this screen beneath it on the stack. The right-hand panel
 * lists the programme with each event's qualifying mark and the stored high score.
 */
using PelveRen.Arcade.Engine;
using PelveRen.Arcade.Hud;
using PelveRen.Arcade.Menu;

namespace PelveRen.Arcade.Games.Hexathlon;

/// <summary>The meet card: settings and the programme before anyone moves.</summary>
public sealed class HexSetupScreen : HexPartyScreen
{
    private HexSettings _settings = null!;
    private OptionsMenu _menu = null!;

    public override void OnEnter()
    {
        base.OnEnter();
        _settings = HexSettings.Load(Ctx.Settings);
        // s is the same object as _settings, so edits made through the menu are the ones Start and
        // Back save.
        var s = _settings;
        // Steps and ranges: FTP moves by 5 W within 80 to 500 and is locked while FTP is
        // automatic. The rival moves by 10% within 60 to 250. Demo watts move by 10 W within 0 to
        // 900. The toggles flip whichever way is pressed.
        _menu = new OptionsMenu(
        [
            new MenuItem("START") { Activate = Start },
            new MenuItem("YOUR FTP")
            {
                Value = () => Ctx.Ftp.Auto ? $"{s.Ftp} W  AUTO" : $"{s.Ftp} W",
                Change = d => { if (!Ctx.Ftp.Auto) s.Ftp = Math.Clamp(s.Ftp + d * 5, 80, 500); },
            },
            new MenuItem("RIVAL")
            {
                Value = () => $"{s.RivalPercent}% = {s.Ftp * s.RivalPercent / 100} W",
                Change = d => s.RivalPercent = Math.Clamp(s.RivalPercent + d * 10, 60, 250),
            },
            new MenuItem("QUALIFYING") { Value = () => s.Qualifying ? "ON" : "OFF", Change = _ => s.Qualifying = !s.Qualifying },
            new MenuItem("AUTO TECHNIQUE") { Value = () => s.AutoTechnique ? "ON" : "OFF", Change = _ => s.AutoTechnique = !s.AutoTechnique },
            new MenuItem("DEMO WATTS")
            {
                Value = () => $"{s.DemoWatts} W",
                Change = d => s.DemoWatts = Math.Clamp(s.DemoWatts + d * 10, 0, 900),
            },
        ]);
    }

    private void Start()
    {
        _settings.Save(Ctx.Settings);
        // Push rather than Replace keeps this screen on the stack under the meet.
        Ctx.Screens.Push(new Meet(_settings).CreateEvent());
    }

    private void Back()
    {
        _settings.Save(Ctx.Settings);
        Ctx.Screens.Pop();
    }

    public override void Update(float dt)
    {
        if (Ctx.Input.Pressed(InputAction.Back)) { Back(); return; }
        _menu.Update(Ctx);
    }

    public override void DrawUi(UiCanvas ui)
    {
        ModernScreen.Shade(ui, 0.5f);
        Title(ui, "Hexathlon", "SIX-EVENT ARCADE ATHLETICS - PEDAL TO RUN");

        HudUi.Menu(ui, _menu, 30, 62, 220, Ctx.Time);

        float px = 290, py = 52, pw = 174;
        HudUi.Panel(ui, px, py, pw, 100, 8);
        ui.Text("THE PROGRAM", px + 10, py + 7, 7, UiColors.Accent, UiWeight.Bold);
        ui.Text("QUALIFY", px + pw - 10, py + 7.5f, 6, UiColors.TextFaint, UiWeight.Bold, UiAlign.Right);
        for (int i = 0; i < EventInfo.Program.Length; i++)
        {
            var kind = EventInfo.Program[i];
            // Rows step 10.5 down from py + 21, so with six events the last sits at py + 73.5,
            // clear of the high score line at py + 85.
            float y = py + 21 + i * 10.5f;
            ui.Text((i + 1) + "", px + 10, y, 7, UiColors.TextFaint, UiWeight.Bold);
            ui.Text(EventInfo.Name(kind), px + 21, y, 7, UiColors.Text, UiWeight.SemiBold);
            ui.Text(EventInfo.Format(kind, EventInfo.Qualify(kind)), px + pw - 10, y, 7, UiColors.TextDim, UiWeight.SemiBold, UiAlign.Right);
        }
        ui.Text($"HIGH SCORE {HexSettings.HighScore(Ctx.Settings)} PTS", px + 10, py + 85, 7.5f, UiColors.Gold, UiWeight.Bold);

        TextPanel(ui, 18, 166, 446,
        [
            "PEDAL = RUN (OR SPIN IN THE DISCUS CIRCLE). SHIFTERS = GEARS.",
            "PRESS AT THE LINE: THE ATHLETE PLANTS. HOLD FOR THE ANGLE, RELEASE TO JUMP OR THROW.",
            "!REAL DECATHLON POINTS - SPEED IS SCALED TO YOUR FTP.",
            "A SHORT 180% FTP EFFORT IS WORLD-CLASS SPRINTING.",
        ]);

        HudUi.Devices(ui, Ctx.Hub, 24, 244);
    }
}

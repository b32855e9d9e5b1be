using Microsoft.Xna.Framework;
using PelveRen.Arcade.Engine;
using PelveRen.Arcade.Online;
using PelveRen.Core;

namespace PelveRen.Arcade.Menu;

/// <summary>
/// The ramp test on the trainer: 20 W more every minute, as long as you can. After the first three minutes the test
/// ends by itself once your power (the last five seconds) has stayed below 90% of what the trainer asks for more
/// than 6 seconds. You can also stop it yourself (ESC twice). The new FTP is 75% of the BEST ONE MINUTE you held,
/// and the bar below the numbers shows the running minute.
///
/// Without a trainer the watts come from the demo watts control (Up/Down or the demo power keys).
/// The state machine is plain code: intro, the ramp, the result.
/// </summary>
public sealed partial class FtpTestScreen : ModernScreen
{
    /// <summary>The usual ramp: up 20 W every minute, as long as you can.</summary>
    public const int StepWatts = 20, StepSeconds = 60;

    /// <summary>Fewer seconds than this → no result.</summary>
    public const int MinSeconds = 180;

    /// <summary>The FTP is this share of the best minute.</summary>
    public const double Factor = 0.75;

    /// <summary>Below this share of what the trainer asks → the test is over (pedaling has stopped).</summary>
    public const double GiveUpBelow = 0.9;

    /// <summary>How many seconds below it before the test ends.</summary>
    public const double GiveUpSeconds = 6;

    /// <summary>ESC a second time within this many seconds and the test really stops - the first press only
    /// warns ("Stop the test? Press ESC again"), so a single stray Escape in the middle of a ride must not end it.</summary>
    const double StopAgainSeconds = 4;

    /// <summary>Where we start: 45% of the rider's own FTP, rounded to 10 W, but at least 60 W.</summary>
    public static int StartWatts(int ftp) => Math.Max(60, (int)Math.Round(ftp * 0.45 / 10.0) * 10);

    /// <summary>
    /// Whole minutes only, so the target jumps at each minute mark. With start 110 W and 125 s
    /// ridden, the target is 110 + 20 × 2 = 150 W.
    /// </summary>
    public static int TargetAt(int start, double seconds) => start + StepWatts * (int)(seconds / StepSeconds);

    /// <summary>The best minute of the test × <see cref="Factor"/>, rounded; null = fewer than three minutes or no
    /// best minute, no result. Static and side-effect free so it is testable on its own.</summary>
    public static int? Result(System.Collections.Generic.IReadOnlyList<float> seconds) =>
        seconds.Count < MinSeconds || FtpBook.MeanMax(seconds, StepSeconds) is not { } peak ? null : (int)Math.Round(peak * Factor);

    Phase _phase;
    PowerTracker _power = new();
    OptionsMenu _menu;
    double _time;

    /// <summary>When ESC was first pressed ("sure?"): a second ESC within <see cref="StopAgainSeconds"/> ends the
    /// test.</summary>
    double _stopAsked = -100;
    readonly DemoWattsControl _demoControl = new DemoWattsControl(new Rectangle(170, 236, 140, 16));

    double _below;

    int _start, _old, _demo;
    int? _result;
    bool _saved;
    enum Phase { Intro, Ramp, Done }

    int Target => TargetAt(_start, _time);

    public override void OnEnter()
    {
        _old = Ctx.Online.Profile.Ftp;
        _start = StartWatts(_old);
        // The demo begins no lower than the first step of the ramp.
        _demo = Math.Max(_start, Ctx.Settings.GetInt("ride.demoWatts", 200));
        // This is the same call that OnExit makes.
        Ctx.Hub.SetSimulation(0, 0.004, 0.51);
        _menu = new OptionsMenu([new MenuItem("START THE TEST") { Activate = Begin }]) { RowHeight = 16 };
    }

    /// <summary>Nothing must stay set if one leaves mid test - otherwise the user's next ride gets the same ramp being
    /// done here.</summary>
    public override void OnExit() => Ctx.Hub.SetSimulation(0, 0.004, 0.51);

    void Begin()
    {
        _phase = Phase.Ramp;
        _time = _below = 0;
        // A fresh tracker, so the best minute and graph hold only this test's seconds.
        _power = new PowerTracker();
    }

    void Leave() => Ctx.Screens.Pop();

    public override void Update(float dt)
    {
        UpdateWorld(dt);
        var input = Ctx.Input;

        // Intro and result share this path. ESC leaves the screen, and anything else goes to the
        // menu.
        if (_phase != Phase.Ramp)                     // the world keeps turning behind it, but pedalling is over
        {
            // ESC leaves it.
            if (input.Pressed(InputAction.Back)) Ctx.Screens.Pop();
            else _menu.Update(Ctx);
            return;
        }

        // ESC twice (within the window) and the test stops here and now - the first press only asks.
        if (input.Pressed(InputAction.Back) || input.Pressed(InputAction.Pause))
        {
            // The initial -100 keeps the first press of the first test from counting as a second
            // one.
            if (_time - _stopAsked < StopAgainSeconds) { Finish(); return; }
            else _stopAsked = _time;
        }

        bool demo = Ctx.Hub.PowerW is null;
        if (demo)
        {
            int nudge = _demoControl.Step(input, dt);
            // These keys overwrite the control's step, and Down is checked last, so it wins when
            // both are held.
            if (input.PressedOrRepeat(InputAction.Up) || input.PressedOrRepeat(InputAction.DemoPowerUp)) nudge = 1;
            if (input.PressedOrRepeat(InputAction.Down) || input.PressedOrRepeat(InputAction.DemoPowerDown)) nudge = -1;
            // Demo watts move in 10 W steps and stay within 0 to 1500.
            _demo = Math.Clamp(_demo + nudge * 10, 0, 1500);
        }
        int watts = Ctx.Hub.PowerW ?? _demo;

        // Time moves on before the ERG target and the sample are taken, so both use this frame's
        // step.
        _time += dt;
        Ctx.Hub.SetErg(Target);
        _power.Add(dt, watts, demo);   // without a trainer it is the demo

        // Still pedalling? The last five seconds against what the trainer asks: you can't keep up → the test is over.
        var seconds = _power.History;
        // With fewer than five seconds of history, the current reading stands in for the average.
        var recent = seconds.Count >= 5 ? seconds.Skip(seconds.Count - 5).Average() : watts;
        // The counter only grows while the five-second average stays under 90% of the target, and
        // any second at or above it resets it to zero, so the 6 seconds must be unbroken. Nothing
        // counts before 180 s. With a target of 300 W, an average under 270 W for more than 6 s in
        // a row ends the test.
        _below = _time > MinSeconds && recent < Target * GiveUpBelow ? _below + dt : 0;
        if (_below > GiveUpSeconds) Finish();
    }

    public override void DrawUi(UiCanvas ui)
    {
        Shade(ui, 1.2f);
        switch (_phase)
        {
            case Phase.Intro:  DrawIntro(ui);  break;
            case Phase.Ramp:   DrawRamp(ui);   break;
            default:           DrawDone(ui);   break;
        }
    }

    void DrawIntro(UiCanvas ui)
    {
        Title(ui, "FTP test", $"A RAMP: {StepWatts} W MORE EVERY MINUTE, AS LONG AS YOU CAN");

        const float x = 30f, y = 70f, w = 180f;
        ui.Panel(x - 14, y - 12, w + 28, _menu.Items.Count * _menu.RowHeight + 18);
        _menu.DrawUi(ui, (int)x, (int)y, (int)w, Ctx.Time, 8f);

        const float px = 250f, py = 50f, pw = 212f;
        ui.Panel(px, py, pw, 170);
        ui.Text("HOW IT WORKS", px + 12, py + 10, 6.5f, UiColors.Accent, UiWeight.Bold);
        string[] lines =
        {
            $"1. IT STARTS EASY AT {_start} W.",
            $"2. EVERY MINUTE IT GOES UP {StepWatts} W. THE TRAINER",
            "   HOLDS THE WATTS (ERG): JUST KEEP PEDALLING.",
            "3. WHEN THE PEDALS WON'T GO ROUND ANY MORE,",
            Ctx.TouchFirst ? "   IT STOPS BY ITSELF (OR TAP ‹ TWICE)." : "   IT STOPS BY ITSELF (OR PRESS ESC TWICE).",
            "YOUR FTP = 75% OF YOUR BEST MINUTE.",
        };
        for (int i = 0; i < lines.Length; i++)
            ui.Text(lines[i], px + 12, py + 26 + i * 12, 7f, i == lines.Length - 1 ? UiColors.Text : UiColors.TextDim, UiWeight.SemiBold);

        ui.Fill(px + 12, py + 104, pw - 24, 0.6f, UiColors.Line);
        var ftp = Ctx.Ftp;                             // ONE definition of "the FTP you ride on" (see FtpBook)
        ui.Text("YOUR FTP NOW", px + 12, py + 112, 6.5f, UiColors.TextDim, UiWeight.Bold);
        ui.Text($"{_old} W", px + 12, py + 121, 16, UiColors.Text, UiWeight.Bold);
        string line = ftp.Source switch
        {
            "TEST"  => "FROM YOUR LAST FTP TEST",
            "RIDES" => "WORKED OUT FROM YOUR RIDES",
            _ when ftp.RidesLeft <= 0 => "SET BY YOU",
            _ => $"SET BY YOU · AUTO AFTER {ftp.RidesLeft} MORE RIDE{(ftp.RidesLeft == 1 ? "" : "S")}",
        };
        ui.Text(line, px + 12, py + 145, 6.5f, UiColors.TextDim, UiWeight.SemiBold);
        ui.Text("AFTER THE TEST IT KEEPS UP WITH YOU BY ITSELF.", px + 12, py + 155, 6f, UiColors.TextFaint, UiWeight.SemiBold);

        Hint(ui, Ctx.TouchFirst ? "" : "↑↓ CHOOSE   ENTER START   ESC BACK");
    }

    void DrawRamp(UiCanvas ui)
    {
        int watts = Ctx.Hub.PowerW ?? _demo, target = Target;
        // This is the time into the current minute. At 125 s it is 5 s into step 3: the bar is
        // 5/60 full and reads "+20 W IN 55 S".
        double step = _time % StepSeconds;
        Title(ui, "FTP test", $"STEP {(int)(_time / StepSeconds) + 1}  ·  {TimeSpan.FromSeconds(_time):m\\:ss}");

        const float x = 240f, y = 54f;
        ui.Panel(x - 130, y, 260, 112, radius: 10, color: UiColors.GlassLight);
        ui.Text("HOLD", x - 66, y + 10, 7, UiColors.TextDim, UiWeight.Bold, UiAlign.Center);
        ui.Text($"{target}", x - 66, y + 20, 30, UiColors.Accent, UiWeight.Bold, UiAlign.Center);
        ui.Text("YOU", x + 66, y + 10, 7, UiColors.TextDim, UiWeight.Bold, UiAlign.Center);
        // The colour follows the short average while the number shows the current watts. Green is
        // at least 97% of the target, gold at least 90%, and red below that.
        double share = target > 0 ? _power.ShortAverage / target : 1;
        var color = share >= 0.97 ? UiColors.Good : share >= GiveUpBelow ? UiColors.Gold : UiColors.Bad;
        ui.Text($"{watts}", x + 66, y + 20, 30, color, UiWeight.Bold, UiAlign.Center);

        ui.Fill(x, y + 14, 0.6f, 44, UiColors.Line);
        float cx = x - 110, w = 220, by = y + 70;
        ui.Round(cx, by, w, 6, 3, UiColors.Line);                                   // the bar: this very minute
        ui.Round(cx, by, w * (float)(step / StepSeconds), 6, 3, UiColors.Accent);
        ui.Text($"+{StepWatts} W IN {StepSeconds - (int)step} S", x, by + 10, 7, UiColors.TextDim, UiWeight.Bold, UiAlign.Center);
        // This only shows while the give-up counter runs, so never before 180 s.
        if (_below > 0) ui.Text("HOLD IT!", x, y + 96, 9, UiColors.Bad, UiWeight.Bold, UiAlign.Center);
        // The best minute - the same number that will be saved.
        else if (FtpBook.MeanMax(_power.History, StepSeconds) is { } peak)
            ui.Text($"BEST MINUTE {peak:0} W  =  FTP {peak * Factor:0} W", x, y + 97, 7f, UiColors.Text, UiWeight.Bold, UiAlign.Center);

        DrawGraph(ui, 30f, 176f, 420f, 48f);

        // Without a trainer: the demo watts control.
        if (Ctx.Hub.PowerW is null)
            _demoControl.DrawUi(ui, _demo, Ctx.TouchFirst, "↑↓");

        if (_time - _stopAsked < StopAgainSeconds)
            ui.Text(Ctx.TouchFirst ? "STOP THE TEST? TAP ‹ AGAIN" : "STOP THE TEST? PRESS ESC AGAIN", x, 232, 8, UiColors.Gold, UiWeight.Bold, UiAlign.Center);
        Hint(ui, Ctx.TouchFirst ? "" : "ESC TWICE: STOP THE TEST");
    }

    /// <summary>The whole test in one picture: the rider's second-by-second power as a line against the ramp that
    /// asks for it (a bar per step, the steps reached so far highlighted).</summary>
    void DrawGraph(UiCanvas ui, float x, float y, float w, float h)
    {
        ui.Panel(x - 6, y - 6, w + 12, h + 12, 6);
        var s = _power.History;
        // The graph spans at least 8 minutes and otherwise stays 30 s ahead of now. At 600 s it
        // spans 630 s.
        double span = Math.Max(_time + 30, 8 * 60);
        // The scale is 10% above the higher of the ramp at the right edge and the best second.
        // DefaultIfEmpty gives 0 for an empty history, so the ramp alone sets it then.
        double cap = Math.Max(TargetAt(_start, span) * 1.10, s.DefaultIfEmpty().Max() * 1.10);
        for (int step = 0; step * StepSeconds < span; step++)
        {
            // One pixel less than the slot leaves a gap between step bars.
            float bx = x + (float)(step * StepSeconds / span * w), bw = (float)(StepSeconds / span * w) - 1;
            float bh = (float)(TargetAt(_start, step * StepSeconds) / cap * h);
            // Steps already begun are highlighted.
            ui.Fill(bx, y + h - bh, bw, bh, step * StepSeconds <= _time ? UiColors.Accent * 0.25f : UiColors.Line * 0.6f);
        }
        // Each entry is one second, drawn as a flat segment from the second before. With a single
        // entry nothing is drawn.
        for (int i = 1; i < s.Count; i++)
        {
            float x0 = x + (float)((i - 1) / span * w), x1 = x + (float)(i / span * w);
            float py = y + h - (float)(s[i] / cap * h);
            ui.Fill(x0, py - 0.6f, Math.Max(0.8f, x1 - x0), 1.2f, UiColors.Text);
        }
    }

    void DrawDone(UiCanvas ui)
    {
        // One second back, so a test ending exactly on a minute mark shows the step actually
        // ridden rather than the one just starting.
        Title(ui, "FTP test", $"{TimeSpan.FromSeconds(_time):m\\:ss}  ·  LAST STEP {TargetAt(_start, Math.Max(0, _time - 1))} W");

        const float x = 110f, y = 54f, w = 260f;
        ui.Panel(x, y, w, 130f, radius: 10, color: UiColors.GlassLight);
        if (_result is { } ftp)
        {
            ui.Text("YOUR FTP", x + w / 2, y + 12, 7.5f, UiColors.Accent, UiWeight.Bold, UiAlign.Center);
            ui.Text($"{ftp} W", x + w / 2, y + 24, 30, UiColors.Text, UiWeight.Bold, UiAlign.Center);
            ui.Text(PlayerProfile.PerKilo(ftp, Ctx.Online.Profile.Weight) + " W/KG", x + w - 14, y + 12, 7.5f, UiColors.TextDim, UiWeight.Bold, UiAlign.Right);

            int delta = ftp - _old;
            ui.Text(delta != 0 ? $"{(delta > 0 ? "+" : "")}{delta} W  (WAS {_old} W)" : $"THE SAME AS BEFORE ({_old} W)", x + w / 2, y + 66, 8, delta >= 0 ? UiColors.Good : UiColors.Gold, UiWeight.Bold, UiAlign.Center);
            // This is the same best minute that Result turns into the FTP.
            ui.Text($"BEST MINUTE {FtpBook.MeanMax(_power.History, StepSeconds):0} W  ·  AVERAGE {_power.Average:0} W", x + w / 2, y + 84, 7, UiColors.TextDim, UiWeight.SemiBold, UiAlign.Center);
            ui.Text(_saved ? "SAVED. FROM NOW ON IT KEEPS UP WITH YOU BY ITSELF." : "DEMO WATTS: NOT SAVED AS YOUR FTP", x + w / 2, y + 104, 7, _saved ? UiColors.Good : UiColors.Bad, UiWeight.Bold, UiAlign.Center);
        }
        else
        {
            ui.Text("TOO SHORT TO TELL", x + w / 2, y + 40, 14, UiColors.Text, UiWeight.Bold, UiAlign.Center);
            // With MinSeconds at 180, this reads 3 minutes.
            ui.Text($"RIDE AT LEAST {MinSeconds / 60} MINUTES. YOUR FTP STAYS {_old} W.", x + w / 2, y + 70, 7.5f, UiColors.TextDim, UiWeight.SemiBold, UiAlign.Center);
        }
        _menu.DrawUi(ui, 200, 200, 80, Ctx.Time, 8f);
    }
}

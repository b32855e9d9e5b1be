namespace PelveRen.Arcade.Menu;

using PelveRen.Arcade.Engine;
using PelveRen.Core;
using Microsoft.Xna.Framework;

/// <summary>
/// <para><strong>This is the Devices menu screen in the arcade UI: it shows the status of the trainer, the
/// heart-rate monitor and the controller, and lets you test them.</strong></para>
///
/// <para>From here the rider can run a resistance test (a timed series of simulated hills), ask the hub to search
/// for devices again, send the connection log when a share action is available, and open the help pages. Every
/// status is read live from <see cref="Hub"/> each frame; controller button presses show on the controller card for
/// a few seconds.</para>
/// </summary>
public sealed class DevicesScreen : ModernScreen
{
    private double _testStart = -1d;       // < 0 ⇒ not testing; ≥ 0 ⇒ seconds (ctx.Time) when it began
    /// <summary>
    /// Each grade is held for 6 seconds, so the four-step test lasts 24 seconds in all.
    /// </summary>
    private const float TestStepSeconds = 6f;

    // The resistance test raises the simulated grade: flat, then up a hill, up a bigger one, easy again.
    private static readonly int[] TestGrades = { 0, 4, 8, 0 };

    private string? _line;                 // a one-line message shown on the left
    private OptionsMenu? _menu;
    /// <summary>
    /// Recent controller presses as (name, time) pairs, oldest first; Update keeps only those under
    /// 4 seconds old and at most the newest 5.
    /// </summary>
    private readonly List<(string name, double at)> _pressed = new();

    /// <summary><see cref="Hub"/> is the hub this screen reads to draw its statuses; <see cref="Testing"/> is true
    /// while a resistance test (a timed sequence of grade changes) is running.</summary>
    private IBikeHub Hub => Ctx.Hub;
    private bool Testing => _testStart >= 0;

    /// <summary><see cref="OnEnter"/> builds the screen's menu (the "TEST RESISTANCE" / "SEARCH AGAIN" /
    /// "SEND LOG" / "HELP & GUIDE" / "WHAT WORKS" / "CONTROLS" / "DONE" rows and their hint lines).
    /// <para>The "TEST RESISTANCE" value is a lambda so that it is re-evaluated every frame and shows "STOP" while a
    /// test is running.</para></summary>
    public override void OnEnter()
    {
        var withShare = new MenuItem[]
        {
            // "SEARCH AGAIN" first stops any resistance test still running, then asks the hub to drop its current
            // connections and look again — useful after closing another app, or after waking the trainer.
            new("TEST RESISTANCE") { Value = () => Testing ? "STOP" : "", Activate = ToggleTest, Hint = "FITRACE MAKES HILLS OF 4 AND 8 %: PEDAL, AND IT SHOULD GET HEAVIER, THEN EASY AGAIN" },
            new("SEARCH AGAIN") { Activate = () => { StopTest(); Ctx.Hub.SearchAgain(); _line = "LOOKING FOR YOUR DEVICES AGAIN…"; }, Hint = "LETS GO OF EVERYTHING AND LOOKS AGAIN: AFTER CLOSING ANOTHER APP, OR WAKING THE TRAINER" },
        };

        // "SEND LOG" is only offered when a log-share action is wired, hence the conditional below.
        var share = Ctx.ShareLog;
        // SEND LOG, when present, sits between SEARCH AGAIN and HELP & GUIDE, so the menu has 6 or
        // 7 rows, and DrawUi sizes the left panel from that count.
        _menu = new(withShare.Concat(share is null
            ? Array.Empty<MenuItem>()
            : new[] { new MenuItem("SEND LOG") { Activate = () => SendLog(share), Hint = "WHAT FITRACE AND YOUR DEVICES SAID TO EACH OTHER: SEND IT WHEN SOMETHING DROPS OR STOPS WORKING" } })
            .Concat(new MenuItem[]
            {
                new("HELP & GUIDE") { Value = () => "›", Activate = () => Ctx.Screens.Push(new DeviceGuideScreen("Help & guide", DeviceGuide.Help)), Hint = "WHAT TO DO WHEN SOMETHING WON'T CONNECT OR FEELS WRONG" },
                new("WHAT WORKS") { Value = () => "›", Activate = () => Ctx.Screens.Push(new DeviceGuideScreen("What works", DeviceGuide.WhatWorks)), Hint = "THE TRAINERS, POWER METERS, STRAPS AND CONTROLLERS FITRACE TALKS TO" },
                new("CONTROLS") { Value = () => "›", Activate = () => Ctx.Screens.Push(new ControlsScreen()), Hint = "EVERY BUTTON ON THE KEYBOARD, ZWIFT RIDE, TOUCH AND XBOX PAD" },
                new("DONE") { Activate = () => Ctx.Screens.Pop() },
            })
            .ToArray());
        _menu.RowHeight = 15;
    }

    /// <summary><see cref="OnExit"/> stops any running resistance test when you leave the screen, so the trainer
    /// goes back to flat and easy.</summary>
    public override void OnExit() => StopTest();

    private void ToggleTest()
    {
        // Activating the row while a test runs stops it instead of restarting it.
        if (Testing) { StopTest(); return; }

        // Clears any earlier message so that, once the test stops, the selected row's hint shows
        // again.
        _line = null;
        if (!Hub.TrainerConnected)
        {
            // Nothing to control until the trainer is connected.
            _line = "NO TRAINER CONNECTED - WAKE IT (PEDAL) AND SEARCH AGAIN";
            return;
        }
        if (!Hub.TrainerControllable)
        {
            // A Cycling Power-only trainer can report watts but FITRACE cannot set its resistance.
            _line = Hub.TrainerProtocol == "CYCLING POWER"
                ? "THIS TRAINER ONLY SENDS WATTS (CYCLING POWER): FITRACE CAN'T SET ITS RESISTANCE"
                : "THE TRAINER DIDN'T GIVE FITRACE CONTROL: CLOSE OTHER APPS USING IT AND SEARCH AGAIN";
            return;
        }
        // Only the start time is stored here; Update sends the first grade on the next frame.
        _testStart = Ctx.Time;
    }

    private void StopTest()
    {
        // Without this guard, leaving the screen or searching again would push a flat grade to the
        // trainer even when no test had changed it.
        if (!Testing) return;
        _testStart = -1;
        // The last two arguments match those sent on every test step, so only the grade changes.
        Hub.SetSimulation(0, 0.004, 0.51);   // flat and easy again
    }

    // Which step of the test we're on: index into TestGrades, or -1 if not testing. Integer division by the 6-second
    // step length gives the index.
    private int TestStep => Testing ? (int)((Ctx.Time - _testStart) / TestStepSeconds) : -1;

    private async Task SendLog(Func<Task<bool>> share)
    {
        // Set before the share runs, so this text stays after a successful share and is only
        // replaced on failure.
        _line = "SEND IT TO WHOEVER HELPS YOU WITH FITRACE";
        bool ok;
        try { ok = await share(); } catch { ok = false; }   // sharing is best-effort; never crash the screen on it
        if (!ok) _line = "THE LOG COULDN'T BE SHARED";
    }

    /// <summary><see cref="Update"/> is this screen's per-frame tick: keeps the 3D backdrop spinning, records any new
    /// controller button presses into a small fade-out list, advances a running resistance test (switching grades
    /// every 6 seconds, stopping after the last one finishes), reacts to the BACK action, and updates the menu.</summary>
    public override void Update(float dt)
    {
        UpdateWorld(dt);
        foreach (var b in Ctx.Input.PadPressedNow)
            _pressed.Add((ButtonName(b), Ctx.Time));
        // Example: with presses 1 s, 3 s and 5 s old, only the first two remain.
        _pressed.RemoveAll(p => Ctx.Time - p.at > 4);
        // Presses are appended in time order, so trimming the front drops the oldest: seven
        // presses within 4 seconds leave the last five.
        if (_pressed.Count > 5) _pressed.RemoveRange(0, _pressed.Count - 5);

        if (Testing)
        {
            // The current grade is sent every frame; once the last grade has been shown for its 6 seconds the
            // trainer goes back to flat and the test ends.
            if (TestStep >= TestGrades.Length)
            {
                // StopTest sets the trainer back to flat before this message replaces the running
                // test's text.
                StopTest();
                _line = "DONE: DID IT GET HEAVIER ON THE HILLS? IF NOT, SEE HELP & GUIDE";
            }
            else Ctx.Hub.SetSimulation(TestGrades[TestStep], 0.004, 0.51);
        }

        // Returns before the menu update, so the same Back press isn't also handled by the menu on
        // this frame.
        if (Ctx.Input.Pressed(InputAction.Back)) { Ctx.Screens.Pop(); return; }
        // OnEnter must have run first; it creates the menu.
        _menu!.Update(Ctx);
    }

    // Names the shifters and power-ups for what they actually do on the bike, rather than their enum names.
    private static string ButtonName(PadButton b) => b switch
    {
        PadButton.LeftShiftUp => "LEFT SHIFT +",
        PadButton.LeftShiftDown => "LEFT SHIFT −",
        PadButton.RightShiftUp => "RIGHT SHIFT +",
        PadButton.RightShiftDown => "RIGHT SHIFT −",
        PadButton.Left => "LEFT POWER-UP",
        PadButton.Right => "RIGHT POWER-UP",
        PadButton.LeftA => "LEFT ON/OFF",
        PadButton.RightA => "RIGHT ON/OFF",
        _ => b.ToString().ToUpperInvariant(),
    };

    /// <summary><see cref="DrawUi"/> is where this screen's text and panels are drawn, given the shared
    /// <see cref="PelveRen.Arcade.Engine.UiCanvas"/>. The left column holds the menu, the running test or the
    /// selected row's hint, and the recent connection events; the right column holds the trainer, heart-rate and
    /// controller cards.</summary>
    public override void DrawUi(UiCanvas ui)
    {
        Shade(ui, 1.3f);
        Title(ui, "Devices", subtitle: "SEE AND TEST YOUR TRAINER, HEART RATE AND CONTROLLER");

        // Panel metrics: the left column holds the menu, with the test or hint text below it.
        const int col = 30, top = 62, width = 168;
        // Example: 7 rows at 15 each plus 18 of padding gives a 123-high panel; without SEND LOG
        // it is 108.
        float used = _menu!.Items.Count * _menu.RowHeight + 18;
        // The panel's top (top - 12 = 50) plus its height plus a 10 gap: 183 with 7 rows.
        float below = top - 12 + used + 10f;

        ui.Panel(col - 14, top - 12, width + 28, used, radius: 8f);
        _menu.DrawUi(ui, col, top, width, Ctx.Time, size: 8);

        float y = below;
        // Draw can run after the last step has passed but before Update ends the test; this bound
        // keeps TestGrades from being indexed past its end. Example: 13.2 s in, step 13.2 / 6 = 2,
        // grade 8.
        if (Testing && TestStep < TestGrades.Length)
        {
            int g = TestGrades[TestStep];
            // Seconds left in the current step: 13.2 s in, 13.2 % 6 = 1.2, so 4.8 remain, shown as
            // "5".
            float remain = TestStepSeconds - (float)((Ctx.Time - _testStart) % TestStepSeconds);
            ui.Text(g > 0 ? $"HILL {g} %  ·  {remain:0} S" : $"FLAT  ·  {remain:0} S", col - 10, y, 9, g > 0 ? UiColors.Accent : UiColors.Text, UiWeight.Bold);
            // Step 0 is the opening flat and step 3 the closing one; both have grade 0, so the
            // step index picks the wording.
            ui.Paragraph(g > 0 ? "PEDAL: IT SHOULD FEEL HEAVIER NOW" : TestStep == 0 ? "PEDAL GENTLY…" : "IT SHOULD BE EASY AGAIN", col - 10, y + 14, width + 20, 6.5f, UiColors.TextDim, UiWeight.SemiBold, 2);
        }
        else if ((_line ?? _menu.Items[_menu.Selected].Hint) is { } hint)
            ui.Paragraph(hint, col - 10, y, width + 20, 6.5f, _line is not null ? UiColors.Text : UiColors.TextDim, UiWeight.SemiBold, 3);

        // What the trainer and strap have said recently, newest first.
        var events = Ctx.Hub.Events;
        if (events.Count > 0)
        {
            // The connection list starts a fixed 30 below the text, whichever text was drawn.
            float ey = y + 30;
            ui.Text("CONNECTIONS", col - 10, ey, 6, UiColors.Accent, UiWeight.Bold);
            // The last five events, reversed so the newest is at the top; i spaces them 8 apart.
            foreach (var (line, i) in events.TakeLast(5).Reverse().Select((e, i) => (e, i)))
                ui.Text(ui.Fit(line, width + 20, 5.5f, UiWeight.SemiBold), col - 10, ey + 10 + i * 8, 5.5f, line.Contains("LOST") || line.Contains("DIDN'T") ? UiColors.Bad : UiColors.TextDim, UiWeight.SemiBold);
        }

        // ---- right column: the current connection statuses.
        float x = 230, cardW = 234;

        DrawCard(ui, x, 50, cardW, 62, "TRAINER", Ctx.Hub.TrainerConnected, Ctx.Hub.TrainerStatus,
            more: !Ctx.Hub.TrainerConnected ? "PEDAL TO WAKE IT, CLOSE OTHER APPS"
                : (Ctx.Hub.TrainerProtocol ?? "?") + "  ·  RESISTANCE: " + (Ctx.Hub.TrainerControllable ? "FITRACE SETS IT" : "NOT SET BY FITRACE"),
            big: Ctx.Hub.TrainerConnected ? $"{Ctx.Hub.PowerW ?? 0} W" : null,
            small: Ctx.Hub.CadenceRpm is { } rpm && Ctx.Hub.TrainerConnected ? $"{rpm:0} RPM" : null);
        // Power bar under the trainer card: the watts as a fraction of a 600 W scale.
        if (Ctx.Hub.TrainerConnected)
        {
            // Example: 150 W fills 0.25 of the bar; 600 W or more fills it; no reading counts as
            // 0.
            float barW = cardW - 24, frac = Math.Clamp((Ctx.Hub.PowerW ?? 0f) / 600f, 0f, 1f);
            ui.Round(x + 12, 102, barW, 4, 2, UiColors.Line);
            // The track is always drawn; the fill appears only above 0 W and is at least 4 wide so
            // a low reading still shows.
            if (frac > 0f) ui.Round(x + 12, 102, Math.Max(4f, barW * frac), 4, 2, UiColors.Accent);
        }

        // A named monitor comes first; a heart rate with no monitor name is labelled as coming
        // from the trainer.
        string hrRight = Ctx.Hub.HeartRateMonitor ?? (Ctx.Hub.HeartRateBpm is not null ? "FROM THE TRAINER" : "NONE FOUND YET");
        // The card shows as connected when either a heart rate or a monitor name is present.
        DrawCard(ui, x, 118, cardW, 46, "HEART RATE", Ctx.Hub.HeartRateBpm is not null || Ctx.Hub.HeartRateMonitor is not null,
            hrRight,
            more: Ctx.Hub.HeartRateBpm is null ? "PUT THE STRAP ON (WET ITS PADS): IT'S LOOKED FOR NOW AND THEN" : "",
            big: Ctx.Hub.HeartRateBpm is { } hr ? $"{hr} BPM" : null, small: null);

        string pad = Ctx.Input.GamePadConnected ? "  ·  XBOX PAD CONNECTED" : "";
        // The controller's firmware and battery are shown on its card.
        string? fw = Ctx.Hub.ControllerConnected ? Ctx.Hub.ControllerFirmware : null;
        // Missing firmware or battery parts are skipped; with neither, the text is empty and
        // DrawCard leaves out its detail line.
        string small = string.Join("  ·  ", new[] { fw is null ? null : "FIRMWARE " + fw, Ctx.Hub.ControllerBatteryPercent is { } p ? $"BATTERY {p} %" : null }.Where(p => p is not null)!);
        string presses = _pressed.Count > 0 ? "PRESSED: " + string.Join("  ", _pressed.Select(p => p.name))
            : (Ctx.Hub.ControllerConnected ? "PRESS ITS BUTTONS TO TEST THEM" : "PRESS A BUTTON TO WAKE IT");
        // With no big or small value, the status name gets the wider width; the press line is
        // drawn separately, at card top + 39.
        DrawCard(ui, x, 170, cardW, 54, "CONTROLLER", Ctx.Hub.ControllerConnected, Ctx.Hub.ControllerStatus + pad, more: small,
            big: null, small: null);
        ui.Text(ui.Fit(presses, cardW - 24, 6.5f, UiWeight.Bold), x + 12, 209, 6.5f, _pressed.Count > 0 ? UiColors.Good : UiColors.TextDim, UiWeight.Bold);

        // Shown only for controller firmware whose buttons Zwift locks after a while, with the steps that free them.
        if (ZwiftFirmware.LockedFirmware(fw))
        {
            ui.Panel(x, 228, cardW, 30, 8, UiColors.Bad * 0.25f);
            ui.Text(ui.Fit($"FIRMWARE {fw}: ZWIFT LOCKS THE BUTTONS AFTER A WHILE", cardW - 20, 6.5f, UiWeight.Bold), x + 10, 232, 6.5f, UiColors.Gold, UiWeight.Bold);
            ui.Text(ui.Fit("ONCE A DAY: PAIR IT IN THE ZWIFT APP, PRESS A BUTTON, CLOSE ZWIFT, SEARCH AGAIN", cardW - 20, 5.8f, UiWeight.SemiBold), x + 10, 244, 5.8f, UiColors.Text, UiWeight.SemiBold);
        }

        Hint(ui, Ctx.TouchFirst ? "" : "↑↓ CHOOSE   ENTER SELECT   ESC BACK");
    }

    /// <summary>
    /// Shared card layout: status dot, kind label, upper-cased name, optional detail line, and
    /// right-aligned big and small values; the name narrows to w - 110 when a big value needs the
    /// right side.
    /// </summary>
    private static void DrawCard(UiCanvas ui, float x, float y, float w, float h, string kind, bool on, string name, string more, string? big, string? small)
    {
        ui.Panel(x, y, w, h, radius: 8);
        ui.Circle(x + 14f, y + 12f, 3, on ? UiColors.Good : UiColors.TextFaint);
        ui.Text(kind, x + 22f, y + 8.5f, 6.5f, UiColors.Accent, UiWeight.Bold);
        ui.Text(ui.Fit(name.ToUpperInvariant(), big is not null ? w - 110 : w - 34, 7.5f, UiWeight.Bold), x + 12f, y + 20f, 7.5f, UiColors.Text, UiWeight.Bold);
        if (more.Length > 0) ui.Text(ui.Fit(more, w - 24, 6, UiWeight.SemiBold), x + 12, y + 32, 6, UiColors.TextDim, UiWeight.SemiBold);
        if (big is not null) ui.Text(big, x + w - 12, y + 7, 15, on ? Color.White : UiColors.TextFaint, UiWeight.Bold, UiAlign.Right);
        if (small is not null) ui.Text(small, x + w - 12, y + 25, 7, UiColors.TextDim, UiWeight.Bold, UiAlign.Right);
    }
}

using System;
using Microsoft.Xna.Framework;
using PelveRen.Arcade.Engine;
using PelveRen.Arcade.Online;
using PelveRen.Core;
using static PelveRen.Arcade.Engine.UiColors;

namespace PelveRen.Arcade.Hud;

using Arcade = PelveRen.Arcade.Engine.ArcadeContext;

/// <summary>The HUD building blocks and the screens that compose them. Drawing only; each game
/// keeps owning its own layout.</summary>
public static class HudUi
{
    /// <summary>
    /// PowerWidth and PowerHeight size the power panel, and RiderPanel also uses PowerHeight as its
    /// graph offset. WattsWidth is both the watts column width and the x offset where Row starts a
    /// name.
    /// </summary>
    public const float PowerWidth = 176, PowerHeight = 54, WattsWidth = 30, BetweenTopPanels = 212;

    public static void Panel(UiCanvas ui, float x, float y, float w, float h, float radius = 8)
    {
        // The shadow goes first so the glass fill is drawn over it.
        ui.Shadow(x, y, w, h, radius);
        ui.Round(x, y, w, h, radius, Glass);
    }

    /// <summary>The riding HUD: watts, W/kg, averages, heart rate, a zone bar with an optional
    /// target, then speed and gear down the right.</summary>
    public static void Power(this UiCanvas ui, float x, float y, double watts, int ftp, PowerTracker power,
        double? cadence, string speed, string speedUnit, int gear, int? kg = null, int? heartRate = null,
        int? target = null)
    {
        Panel(ui, x, y, PowerWidth, PowerHeight);
        // Max(1, ftp) keeps a zero or negative FTP from dividing by zero. For example, 250 W at an
        // FTP of 200 gives 1.25.
        var zone = (float)(watts / Math.Max(1, ftp));
        // Below 75% of FTP is Live, 75–105% is Good, 105–130% is Gold, and anything above is Bad.
        var zoneColor = zone < 0.75f ? Live : zone < 1.05f ? Good : zone < 1.3f ? Gold : Bad;
        // Text returns the drawn width, so the "W" sits just after the number however many digits
        // it has.
        var number = ui.Text($"{watts:0}", x + 10, y + 3, 26, Text, UiWeight.Bold);
        ui.Text("W", x + 12 + number, y + 16, 9, TextDim, UiWeight.SemiBold);
        if (kg is { } weight)
        {
            ui.Text(PlayerProfile.PerKilo(watts, weight), x + 106, y + 6, 9, Text, UiWeight.Bold,
                UiAlign.Right);
            ui.Text("W/KG", x + 106, y + 17, 5.5f, TextDim, UiWeight.Bold, UiAlign.Right);
        }
        var average = $"AVG {power.Average:0}  ·  MAX {power.Max}"
                      + (cadence is { } rpm ? $"  ·  {rpm:0} RPM" : "");
        // The average line gets 98 px, less whatever the heart rate takes on the right.
        var innerWidth = 98f;
        if (heartRate is { } bpm)
        {
            var size = ui.Text($"{bpm}", x + 106, y + 33, 8, Text, UiWeight.Bold, UiAlign.Right);
            Heart(ui, x + 106 - size - 5, y + 37, Bad, 0.75f);
            // Removes the heart rate's width plus room for the heart icon and a gap.
            innerWidth -= size + 14;
        }
        ui.Text(ui.Fit(average, innerWidth, 7, UiWeight.SemiBold), x + 10, y + 34, 7, TextDim,
            UiWeight.SemiBold);
        var barX = x + 10; var barY = y + 45; var barWidth = 92f;
        ui.Round(barX, barY, barWidth, 4, 2, Color.White * 0.12f);
        // A full bar means 200% of FTP, so 1.0 fills 46 of 92 px. The 0.02 floor keeps a sliver
        // showing at zero watts.
        ui.Round(barX, barY, Math.Clamp(zone / 2f, 0.02f, 1f) * barWidth, 4, 2, zoneColor);
        // The tick at mid-bar marks FTP.
        ui.Fill(barX + barWidth / 2, barY - 2, 1, 8, Color.White * 0.6f);
        if (target is { } aim)
        {
            // The target uses the same 0–200% scale. With an FTP of 200 and a target of 300, it
            // sits at 0.75, 69 px in.
            var at = barX + Math.Clamp((float)aim / (2f * Math.Max(1, ftp)), 0, 1) * barWidth;
            // The marker turns green within the larger of 8 W or 5% of the target: ±15 W at 300 W,
            // ±8 W at 100 W.
            ui.Round(at - 1.5f, barY - 3, 3, 10, 1.5f,
                Math.Abs(watts - aim) <= Math.Max(8, aim * 0.05) ? Good : Color.White);
        }
        ui.Fill(x + 112, y + 9, 1, 36, Line);
        ui.Text(speed, x + PowerWidth - 9, y + 6, 17, Text, UiWeight.Bold, UiAlign.Right);
        ui.Text(speedUnit, x + PowerWidth - 9, y + 25, 7, TextDim, UiWeight.SemiBold, UiAlign.Right);
        ui.Text($"GEAR {gear}", x + PowerWidth - 9, y + 38, 7.5f, Text, UiWeight.SemiBold, UiAlign.Right);
    }

    /// <summary>A heart drawn from two circles and stacked bars.</summary>
    public static void Heart(UiCanvas ui, float x, float y, Color colour, float scale = 1)
    {
        // The two circles are the lobes. The bars below narrow by 1.15 a row, from 5.1 down to 0.5
        // half-width, to make the point.
        ui.Circle(x - 2.4f * scale, y - 1.5f * scale, 2.8f * scale, colour);
        ui.Circle(x + 2.4f * scale, y - 1.5f * scale, 2.8f * scale, colour);
        for (var row = 0; row < 5; row++)
        {
            var half = (5.1f - row * 1.15f) * scale;
            // Rows step 1.2 but are 1.25 tall, so they overlap and leave no gaps.
            ui.Fill(x - half, y + (-1 + row * 1.2f) * scale, half * 2, 1.25f * scale, colour);
        }
    }

    /// <summary>One leaderboard row: place badge, coloured chip, name, a watt figure and a value
    /// down the right edge.</summary>
    public static void Row(this UiCanvas ui, float x, float y, float w, string place, Color colour, string name,
        string right, bool me, Color? rightColour = null, int? watts = null, float? wattsAt = null)
    {
        // Only the player's own row gets the accent band.
        if (me) ui.Round(x + 3, y - 1.5f, w - 6, 12, 3, Accent * 0.28f);
        ui.Text(place, x + 9, y, 8, TextFaint, UiWeight.Bold);
        ui.Round(x + 21, y + 2, 4, 6, 1, colour);
        // A right-hand cell leaves the name a width of its own.
        var room = wattsAt is { } cell ? w - 8 - cell - WattsWidth - 34 : w - 80;
        ui.Text(ui.Fit(name, room, 8, UiWeight.SemiBold), x + WattsWidth, y, 8, me ? Text : TextDim,
            me ? UiWeight.Bold : UiWeight.SemiBold);
        if (wattsAt is { } column && watts is { } figure)
        {
            // wattsAt is measured leftwards from the right-hand value's edge. The "W" ends there
            // and the figure ends 7 px before it.
            var right2 = x + w - 8 - column;
            ui.Text("W", right2, y + 1.5f, 6, TextFaint, UiWeight.Bold, UiAlign.Right);
            ui.Text($"{figure}", right2 - 7, y, 8, Text, UiWeight.SemiBold, UiAlign.Right);
        }
        // An empty right string draws nothing.
        if (right.Length > 0) ui.Text(right, x + w - 8, y, 8, rightColour ?? TextDim, UiWeight.SemiBold,
            UiAlign.Right);
    }

    /// <summary>A small pill on the world view — gear, ride state, a record.</summary>
    public static float Pill(this UiCanvas ui, float x, float y, string text, Color colour, float size = 7.5f)
    {
        // 8 px of padding on each side of the text.
        var width = ui.Measure(text, size, UiWeight.Bold) + 16;
        // A radius of half the height gives fully rounded ends.
        ui.Round(x, y, width, size + 6.5f, (size + 6.5f) / 2, Glass);
        ui.Text(text, x + 8, y + 3, size, colour, UiWeight.Bold);
        // Returns the width so callers can place pills side by side.
        return width;
    }

    /// <summary>A centred flash over the scene — "NEW RECORD", a rival splitting you.</summary>
    public static void Flash(UiCanvas ui, float y, string title, string? subtitle, Color colour,
        float fade = 1)
    {
        // This holds the screen's centre x, and everything below is centred on it.
        const float centerX = Arcade.Width * 0.5f;
        // The card fits the wider of title and subtitle, plus 40 px.
        var wide = Math.Max(ui.Measure(title, 16, UiWeight.Bold),
            subtitle is null ? 0 : ui.Measure(subtitle, 9, UiWeight.SemiBold)) + 40;
        var height = subtitle is null ? 30 : 44;
        // Every colour is multiplied by fade, so 0 to 1 fades the whole card, alpha included.
        ui.Round(centerX - wide / 2, y, wide, height, 10, Glass * fade);
        ui.Fill(centerX - wide / 2 + 10, y, wide - 20, 2.5f, colour * fade);
        ui.Text(title, centerX, y + 6, 16, Color.Lerp(Color.White, colour, 0.25f) * fade, UiWeight.Bold,
            UiAlign.Center);
        if (subtitle is not null)
            ui.Text(subtitle, centerX, y + 28, 9, TextDim * fade, UiWeight.SemiBold, UiAlign.Center);
    }

    /// <summary>The shared "3 2 1 GO!" for both race screens.</summary>
    public static void StartClock(UiCanvas ui, float y, int n, float cx = Arcade.Width * 0.5f)
    {
        // n of 1 or more shows the count; 0 or less shows "GO!".
        ui.TextShadow(n >= 1 ? n.ToString() : "GO!", cx, y, 48,
            n >= 1 ? Color.White : Good, UiWeight.Bold, UiAlign.Center);
        // Four lights centred on cx, 18 px apart. The first n are red; at n below 1 all four turn
        // green.
        for (var light = 0; light < 4; light++)
            ui.Circle(cx - 27 + light * 18, y + 66, 5.5f,
                light < n ? new Color(255, 60, 50) : (n < 1 ? Good : Color.White * 0.15f));
    }

    /// <summary>The shared title card atop the world view.</summary>
    public static void TitleCard(UiCanvas ui, string title, string line, float y = 200,
        float w = Arcade.Width * 0.5f)
    {
        const float x = Arcade.Width * 0.5f;
        Panel(ui, x - w / 2, y, w, 48, 10);
        ui.Fill(x - w / 2, y, w, 3, Accent);
        ui.Text(ui.Fit(title, w - 20, 16, UiWeight.Bold), x, y + 8, 16, Text, UiWeight.Bold,
            UiAlign.Center);
        ui.Text(ui.Fit(line, w - 20, 9, UiWeight.SemiBold), x, y + 29, 9, TextDim, UiWeight.SemiBold,
            UiAlign.Center);
    }

    /// <summary>+ / −: the on-screen gear buttons.</summary>
    public static void GearButtons(this UiCanvas ui)
    {
        (Rectangle r, string label)[] which = [(ScreenControls.GearUpButton, "+"),
            (ScreenControls.GearDownButton, "−")];
        foreach (var (r, label) in which)
        {
            ui.Shadow(r.X, r.Y, r.Width, r.Height - 2, 6);
            ui.Round(r.X, r.Y, r.Width, r.Height - 2, 6, Glass);
            ui.Text(label, r.Center.X, r.Y + 2, 16, Color.White, UiWeight.Bold, UiAlign.Center);
        }
    }

    /// <summary>
    /// The steering switch. "AUTO STEER" is the preference to ride the line; "AUTO LINE" says
    /// the preference is assisted but the bike is steering right now; otherwise "YOU STEER".
    /// </summary>
    public static float SteerSwitch(this UiCanvas ui, SteeringMode mode, bool autoNow, string? key)
    {
        var r = ScreenControls.SteerSwitch;
        var auto = mode == SteeringMode.Auto;
        var label = auto ? "AUTO STEER" : mode == SteeringMode.Assist && autoNow ? "AUTO LINE" : "YOU STEER";
        if (key is not null) label += $" ({key})";
        // The pill grows to its label: the slot is the floor, not the width.
        var width = Math.Max((float)r.Width, 31 + ui.Measure(label, 7.5f, UiWeight.Bold) + 8);
        ui.Round(r.X, r.Y, width, r.Height, r.Height / 2f, Glass);
        var knobX = r.X + 6;
        var trackY = r.Y + 3.5f;
        ui.Round(knobX, trackY, 17, 7, 3.5f, auto ? Live : Color.White * 0.25f);
        // The knob sits at the right end of the track only in Auto.
        ui.Circle(auto ? knobX + 13.5f : knobX + 3.5f, trackY + 3.5f, 2.8f, Color.White);
        ui.Text(label, r.X + 29, r.Y + 3, 7.5f, auto || autoNow ? Live : Text, UiWeight.Bold);
        // Returns the width drawn, which can exceed the slot.
        return width;
    }

    /// <summary>Pause, where <see cref="ScreenControls.PauseHint"/> says it is.</summary>
    public static void PauseButton(this UiCanvas ui)
    {
        var r = ScreenControls.PauseButton;
        ui.Round(r.X + 1, r.Y + 1, r.Width - 2, r.Height - 2, 3, Glass);
        ui.Round(r.X + 7, r.Y + 4, 2, 7, 1, Color.White);
        ui.Round(r.X + 11.5f, r.Y + 4, 2, 7, 1, Color.White);
    }

    /// <summary>The speaker toggle, beside pause.</summary>
    public static void SpeakerButton(this UiCanvas ui, bool on)
    {
        var r = ScreenControls.SpeakerButton;
        ui.Round(r.X + 1, r.Y + 1, r.Width - 2, r.Height - 2, 3, Glass);
        ui.Round(r.X + 5.5f, r.Y + 6, 2.2f, 3, 0.4f, Color.White);
        // Four thin bars, each further right and taller, form the cone.
        for (var wave = 0; wave < 4; wave++)
            ui.Fill(r.X + 7.7f + wave * 0.6f, r.Y + 6 - wave * 0.6f, 0.7f, 3 + wave * 1.2f,
                Color.White);
        // On adds two sound waves; off adds a red cross.
        if (on)
        {
            ui.Fill(r.X + 11.5f, r.Y + 6.2f, 0.7f, 2.6f, Color.White * 0.9f);
            ui.Fill(r.X + 13, r.Y + 5.2f, 0.7f, 4.6f, Color.White * 0.7f);
        }
        else
            ui.Text("×", r.X + 13.2f, r.Y + 3.4f, 6.5f, Bad, UiWeight.Bold, UiAlign.Center);
    }

    /// <summary>On-screen steering pads under the trainer-mode field; lit by the side that is
    /// steering.</summary>
    public static void SteerButtons(this UiCanvas ui, Rectangle field, float steer)
    {
        var (left, right) = ScreenControls.SteerButtons(field);
        foreach (var (r, dir) in new[] { (left, -1), (right, 1) })
        {
            // A dead band of ±0.2 keeps small steer values from lighting either pad.
            var lit = dir < 0 ? steer < -0.2f : steer > 0.2f;
            ui.Round(r.X, r.Y, r.Width, r.Height, 10, lit ? Accent * 0.8f : GlassLight);
            ui.Text(dir < 0 ? "‹" : "›", r.Center.X, r.Y + r.Height / 2f - 17, 30, Color.White,
                UiWeight.Bold, UiAlign.Center);
        }
    }

    /// <summary>Bike connection lines (settings / scan hubs).</summary>
    public static void Devices(UiCanvas ui, IBikeHub hub, float x, float y)
    {
        // A backdrop so the lines never sit on the bare scene.
        ui.Round(x - 6, y - 5, 150, 26, 6, Glass);
        void Line(float ly, string label, bool on, string status)
        {
            ui.Circle(x + 3, ly + 3.5f, 2.2f, on ? Good : TextFaint);
            ui.Text(ui.Fit($"{label}  {status}", 132, 6, UiWeight.SemiBold), x + 9, ly, 6,
                on ? Text : TextDim, UiWeight.SemiBold);
        }

        // The status text shows only while connected.
        Line(y, "TRAINER", hub.TrainerConnected, hub.TrainerConnected ? hub.TrainerStatus : "NOT CONNECTED");
        Line(y + 10, "CONTROLLER", hub.ControllerConnected,
            hub.ControllerConnected ? $"{hub.ControllerStatus}{hub.ControllerBatteryPercent?.ToString(" 0'%'") ?? ""}" : "NOT CONNECTED");
    }

    /// <summary>The rider panel: watts, a zone bar, AVG·3S·MAX under it and an optional power
    /// history.</summary>
    /// <param name="graphHeight">0 leaves the power history out.</param>
    public static float RiderPanel(UiCanvas ui, float x, float y, float w, double watts, int ftp,
        PowerTracker power, double? cadence, string? label = null, float graphHeight = 30)
    {
        // 52 px for the figures, plus the graph and a 6 px gap when there is one.
        var height = 52 + (graphHeight > 0 ? graphHeight + 6 : 0);
        Panel(ui, x, y, w, height);
        ui.Text("WATTS", x + 8, y + 6, 6.5f, TextDim, UiWeight.Bold);
        if (label is not null)
            ui.Text(label, x + w - 8, y + 6, 6.5f, Text, UiWeight.Bold, UiAlign.Right);
        var number = ui.Text($"{watts:0}", x + 8, y + 13, 22, Text, UiWeight.Bold);
        ui.Text("W", x + 10 + number, y + 24, 8, TextDim, UiWeight.SemiBold);
        var zone = (float)(watts / Math.Max(1, ftp));
        var zoneColor = zone < 0.75f ? Live : zone < 1.05f ? Good : zone < 1.3f ? Gold : Bad;
        var barX = x + 8; var barWidth = w - 16;
        ui.Round(barX, y + 38, barWidth, 3.5f, 1.7f, Color.White * 0.12f);
        ui.Round(barX, y + 38, Math.Clamp(zone / 2f, 0.02f, 1f) * barWidth, 3.5f, 1.7f, zoneColor);
        ui.Fill(barX + barWidth / 2, y + 36.5f, 1, 6.5f, Color.White * 0.6f);
        var detail = $"AVG {power.Average:0} · 3S {power.ShortAverage:0} · MAX {power.Max}"
                     + (cadence is { } rpm ? $" · {rpm:0} RPM" : "");
        ui.Text(ui.Fit(detail, w - 16, 6, UiWeight.SemiBold), x + 8, y + 44, 6, TextDim, UiWeight.SemiBold);
        if (graphHeight > 0)
            PowerGraph.DrawUi(ui, x + 8, y + PowerHeight, w - 16, graphHeight, power.History, power.Average);
        // Returns the height so callers can stack panels.
        return height;
    }

    /// <summary>An options menu inside a glass panel at the given spot.</summary>
    public static void Menu(UiCanvas ui, OptionsMenu menu, float x, float y, float w, double time,
        float size = 8)
    {
        // The glass extends 12 px beyond each side and 10 px above, sized to the item count times
        // the row height.
        Panel(ui, x - 12, y - 10, w + 24, menu.Items.Count * menu.RowHeight + 16);
        menu.DrawUi(ui, (int)x, (int)y, (int)w, time, size);
    }

    /// <summary>The dark side panel trainer mode's sidebar screens share: the divider plus the
    /// resting tone.</summary>
    public static void SidePanel(UiCanvas ui, int panelX)
    {
        // Covers everything from panelX to the right edge, full height.
        ui.Fill(panelX, 0, Arcade.Width - panelX, Arcade.Height, new Color(10, 12, 22));
        ui.Fill(panelX, 0, 0.8f, Arcade.Height, Line);
    }

    /// <summary>A label over a value, right-aligned, for the sidebar's columns. Returns the
    /// height it drew, for rows that follow a variable stack.</summary>
    public static float Stat(UiCanvas ui, float x, float y, float w, string label, string value,
        Color? colour = null, float size = 7)
    {
        ui.Text(label, x, y, size, TextDim, UiWeight.Bold);
        ui.Text(value, x + w, y, size, colour ?? Text, UiWeight.Bold, UiAlign.Right);
        // Line height plus a 3.5 px gap, so size 7 returns 10.5.
        return size + 28f / 8;
    }

    /// <summary>A thin fill bar on a ghost track.</summary>
    public static float Meter(UiCanvas ui, float x, float y, float w, float fraction, Color colour)
    {
        ui.Round(x, y, w, 4, 2, Color.White * 0.1f);
        // Nothing is drawn for zero or less. Any positive fraction shows at least 4 px so the
        // rounded ends stay whole, and fractions above 1 fill the track.
        if (fraction > 0)
            ui.Round(x, y, Math.Max(4, w * Math.Clamp(fraction, 0, 1)), 4, 2, colour);
        // The 4 px bar plus a 4 px gap.
        return 8;
    }

    /// <summary>The sidebar's last rows: the demo strip or trainer status, the steering line, the
    /// pause hint and button.</summary>
    public static void PanelFooter(UiCanvas ui, ArcadeContext ctx, int panelX, DemoWattsControl? demo,
        int demoWatts, string steering, bool steeringOn)
    {
        var x = panelX + 6; var w = Arcade.Width - panelX - 12;
        // The demo strip takes the place of the trainer status line.
        if (demo is not null)
            demo.DrawUi(ui, demoWatts, touch: ctx.TouchFirst);
        else
            ui.Text(ui.Fit(ctx.Hub.TrainerStatus, w, 6.5f, UiWeight.SemiBold), x, 237, 6.5f, Good,
                UiWeight.SemiBold);
        ui.Text(ui.Fit(steering, w, 6, UiWeight.SemiBold), x, 253, 6,
            steeringOn ? Good : TextDim, UiWeight.SemiBold);
        ui.Text(ScreenControls.PauseHint(ctx), x, 260.5f, 6f, TextFaint, UiWeight.SemiBold);
        PauseButton(ui);
    }
}

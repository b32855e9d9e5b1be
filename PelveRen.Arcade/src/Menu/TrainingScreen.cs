using PelveRen.Arcade.Engine;
using PelveRen.Arcade.Online;
using Microsoft.Xna.Framework;

namespace PelveRen.Arcade.Menu;

/// <summary>
/// The Progress tab's Training area: this week's numbers against the goal you chose, the streak,
/// the weeks of the last twelve, and your FTP over six months.
/// </summary>
public sealed class TrainingScreen : ModernScreen
{
    private const int WeeksShown = 12;  // the bars, oldest first, the newest the last one

    private OptionsMenu _menu = null!;

    private Training Training => Ctx.Training;
    private static DateOnly Today => DateOnly.FromDateTime(DateTime.Now);

    public override void OnEnter()
    {
        _menu = new OptionsMenu([
            MenuItem.Choice("WEEKLY GOAL",
                            WeeklyGoal.Choices.Select(g => g.Text).ToArray(),
                            () => Array.IndexOf(WeeklyGoal.Choices, Training.Goal),
                            i => Training.Goal = WeeklyGoal.Choices[i], wraps: true,
                            valueText: () => Training.Goal.Text,
                            hint: "RIDES, TIME OR KILOMETRES A WEEK (MONDAY TO SUNDAY). EVERY RIDE WITH REAL WATTS COUNTS"),
            new MenuItem("FTP TEST") { Activate = () => Ctx.Screens.Push(new FtpTestScreen()),
                                       Hint = "A RAMP TEST: YOUR FTP IN ABOUT 20 MINUTES" },
        ])
        { RowHeight = 15 };
    }

    public override void Update(float dt)
    {
        UpdateWorld(dt);
        // Returns so the popped screen's menu doesn't also take this frame's input.
        if (Ctx.Input.Pressed(InputAction.Back)) { Ctx.Screens.Pop(); return; }
        _menu.Update(Ctx);
    }

    public override void DrawUi(UiCanvas ui)
    {
        Shade(ui);

        var goal = Training.Goal;
        var week = Training.Week(Today);
        int streak = Training.WeekStreak(Today);
        var badges = Ctx.Badges.Stats;
        Title(ui, "Your training", goal.Kind == GoalKind.None
            ? "SET A WEEKLY GOAL TO KEEP A STREAK"
            : $"{goal.Text} A WEEK  ·  {streak} WEEK{(streak == 1 ? "" : "S")} IN A ROW");

        float x0 = 30, y0 = 58, panelW = 170;
        string? goalHint = _menu.Items[_menu.Selected].Hint;
        float hintH = goalHint == null ? 0 : ui.ParagraphHeight(goalHint, panelW + 8, 6, maxLines: 2) + 4;
        ui.Panel(x0 - 14, y0 - 12, panelW + 28, _menu.Items.Count * _menu.RowHeight + 18 + hintH, 8);
        _menu.DrawUi(ui, x0, y0, panelW, Ctx.Time);
        float menuBottom = y0 + _menu.Items.Count * _menu.RowHeight + 4;
        if (goalHint != null) menuBottom += ui.Paragraph(goalHint, x0 - 4, menuBottom, panelW + 8,
                                                         6, UiColors.TextDim, maxLines: 2) + 6;
        // The body never starts above 128, so the panels keep their place when the hint is short.
        float bodyY = Math.Max(128, menuBottom + 4);   // the body row, pushed down when the goal wraps to a third line

        // ---- this week, so far ----
        float sy = bodyY;
        ui.Panel(16, sy, 198, 108, 8);
        ui.Text("THIS WEEK", 28, sy + 9, 7, UiColors.Accent);
        Stat(0, "RIDES", $"{week.Rides}");
        // Whole minutes shown as hours, for example 135.7 becomes 2:15 H.
        Stat(1, "TIME", $"{(int)week.Minutes / 60}:{(int)week.Minutes % 60:00} H");
        Stat(2, "DISTANCE", $"{week.Km:0.0} KM");
        Stat(3, "ENERGY", $"{week.KiloJoules:0} KJ");
        Stat(4, "WEEKS IN A ROW", $"{streak}", streak > 0 ? UiColors.Gold : null);
        Stat(5, "DAYS IN A ROW (BEST)", $"{badges.Streak} ({badges.BestStreak})");

        // ---- the weeks of the last twelve ----
        DrawWeeks(ui, 226, 46, 238, 92, goal);

        // ---- FTP and how it's changed ----
        DrawFtp(ui, 226, 144, 238, 92);

        Hint(ui, Ctx.TouchFirst ? "" : "↑↓ CHOOSE   ← → CHANGE   ESC BACK");

        void Stat(int i, string label, string value, Color? colour = null)
        {
            // values sit at the panel's right edge
            ui.Text(label, 28, sy + 24 + i * 11.5f, 7, UiColors.TextDim, UiWeight.SemiBold, UiAlign.Left);
            ui.Text(value, 202, sy + 24 + i * 11.5f, 7, colour ?? UiColors.Text, UiWeight.Bold, UiAlign.Right);
        }
    }

    // ---- a little bar chart of the last twelve weeks: the newest on the right, the goal (when there is one) drawn on ----

    private void DrawWeeks(UiCanvas ui, float x, float y, float w, float h, WeeklyGoal goal)
    {
        ui.Panel(x, y, w, h, 8);

        var weeks = Training.Weeks(Today, WeeksShown);
        var measure = goal.Kind == GoalKind.None ? GoalKind.Minutes : goal.Kind;   // no goal: the bars show minutes
        // Reads each week in `measure`, so the bars have a value even with no goal set.
        var asGoal = new WeeklyGoal(measure, goal.Amount);
        string unit = measure switch { GoalKind.Rides => "RIDES", GoalKind.Km => "KM", _ => "MINUTES" };
        ui.Text($"THE LAST {WeeksShown} WEEKS  ·  {unit}", x + 10, y + 8, 6.5f, UiColors.Accent);

        // The goal times 1.25 leaves headroom above the goal line, so that line always lies inside
        // the chart. With no goal, the floor of 1 keeps an all-zero twelve weeks from dividing by
        // zero.
        double max = Math.Max(
            goal.Kind == GoalKind.None ? 1 : goal.Amount * 1.25,
            weeks.Max(asGoal.Of));
        // The bars stand on `baseline`, the larger y, and grow up toward `chartTop`.
        float left = x + 10, chartTop = y + 22, right = x + w - 10, baseline = y + h - 18;
        float slot = (right - left) / (float)WeeksShown;

        for (int i = 0; i < weeks.Count; i++)
        {
            double value = asGoal.Of(weeks[i]);
            float barH = (float)(value / max) * (baseline - chartTop);
            bool hit = goal.Kind != GoalKind.None && value >= goal.Amount;
            bool current = i == weeks.Count - 1;
            // The 1.5 minimum leaves a visible stub for a week with nothing in it. A met goal
            // takes colour over the current week.
            ui.Round(left + i * slot + 2, chartTop + (baseline - chartTop) - Math.Max(barH, 1.5f),
                     slot - 4, Math.Max(barH, 1.5f), 1.5f,
                     hit ? UiColors.Good : current ? UiColors.Live : Color.White * 0.3f);
            // Labels weeks 2, 5 and 8. Week 11 is the current one and reads NOW.
            if (i % 3 == 2 || current)
                ui.Text(current ? "NOW" : weeks[i].Day.ToString("d/M"), left + i * slot + slot / 2, chartTop + (baseline - chartTop) + 4,
                        5.5f, UiColors.TextFaint, UiWeight.SemiBold, UiAlign.Center);
        }

        if (goal.Kind != GoalKind.None)
        {
            float gy = chartTop + (baseline - chartTop) - (float)(goal.Amount / max) * (baseline - chartTop);
            ui.Fill(left, gy, right - left, 0.8f, UiColors.Gold * 0.8f);
            ui.Text("GOAL", right, gy - 7, 5.5f, UiColors.Gold, align: UiAlign.Right);
        }
    }

    // ---- FTP over the last six months, the stored points plus the live one, marking where each came from ----

    private void DrawFtp(UiCanvas ui, float x, float y, float w, float h)
    {
        ui.Panel(x, y, w, h, 8);
        var profile = Ctx.Online.Profile;
        var history = Training.FtpHistory();
        // The live FTP is appended only when it differs from the last stored point, so an
        // unchanged value isn't plotted twice.
        if (history.Count == 0 || history[^1].Ftp != profile.Ftp)
            history.Add(new FtpPoint(Today, profile.Ftp, Ctx.Ftp.Source));   // the chart should end on the number the rest of the app reads

        ui.Text("YOUR FTP", x + 10, y + 8, 6.5f, UiColors.Accent);
        ui.Text($"{profile.Ftp} W  ·  {PlayerProfile.PerKilo(profile.Ftp, profile.Weight)} W/KG",
                x + w - 10, y + 8, 6.5f, UiColors.Text, align: UiAlign.Right);

        var from = Today.AddDays(-182);
        var points = history.Where(p => p.Day >= from).ToList();
        // The level that was in force six months ago is moved to the left edge, so the line starts
        // there instead of at the first later change.
        if (history.LastOrDefault(p => p.Day < from) is { } before) points.Insert(0, before with { Day = from });

        float cx = x + 30, cy = y + 22, cw = w - 40, ch = h - 40;
        // The points are never empty here: the live point is appended to an empty history, and if
        // nothing falls inside the window, the last older point is pinned to its start.
        int lo = points.Min(p => p.Ftp), hi = points.Max(p => p.Ftp);
        int pad = Math.Max(10, (hi - lo) / 5);
        // Pads the band and snaps it outward to tens. For example, lo 200 and hi 250 give a pad of
        // 10, so the band runs from 190 to 260. After padding, hi - lo is always at least 20.
        lo = (lo - pad) / 10 * 10;
        hi = (hi + pad + 9) / 10 * 10;

        float YOf(int ftp) => cy + ch - (float)(ftp - lo) / Math.Max(1, hi - lo) * ch;
        // Clamped so a point dated before the window or after today stays on the chart's edge.
        float XOf(DateOnly d) => cx + Math.Clamp((d.DayNumber - from.DayNumber) / 182f, 0, 1) * cw;

        // the axis: the two ends of the band and the middle, so a shift in the FTP reads in watts
        foreach (int v in new[] { lo, (lo + hi) / 2, hi })
        {
            ui.Fill(cx, YOf(v), cw, 0.6f, Color.White * 0.08f);
            ui.Text($"{v}", cx - 4, YOf(v) - 3.5f, 5.5f, UiColors.TextFaint, UiWeight.SemiBold, UiAlign.Right);
        }

        // the line itself, stepping where the number changed - an FTP is a level, not a trend - with each point drawn where it came from
        for (int i = 0; i < points.Count; i++)
        {
            // The last step runs on to today's edge.
            float px = XOf(points[i].Day), nx = i + 1 < points.Count ? XOf(points[i + 1].Day) : cx + cw;
            float py = YOf(points[i].Ftp);
            // At least one unit wide, so two points on the same day still show.
            ui.Fill(px, py - 0.8f, Math.Max(1, nx - px), 1.6f, UiColors.Live);
            if (i + 1 < points.Count)
                ui.Fill(nx - 0.8f, MathF.Min(py, YOf(points[i + 1].Ftp)), 1.6f, MathF.Abs(YOf(points[i + 1].Ftp) - py), UiColors.Live);
            var tone = points[i].Source switch { "TEST" => UiColors.Gold, "RIDES" => UiColors.Good, _ => UiColors.TextDim };
            ui.Circle(px, py, 2.2f, tone);
        }

        ui.Text("6 MONTHS AGO", cx, cy + ch + 4, 5.5f, UiColors.TextFaint, UiWeight.SemiBold, UiAlign.Left);
        ui.Text("TODAY", cx + cw, cy + ch + 4, 5.5f, UiColors.TextFaint, UiWeight.SemiBold, UiAlign.Right);
        ui.Circle(cx + cw / 2 - 40, cy + ch + 7, 2, UiColors.Gold);
        ui.Text("TEST", cx + cw / 2 - 36, cy + ch + 4, 5.5f, UiColors.TextFaint, UiWeight.SemiBold, UiAlign.Left);
        ui.Circle(cx + cw / 2 - 8, cy + ch + 7, 2, UiColors.Good);
        ui.Text("RIDES", cx + cw / 2 - 4, cy + ch + 4, 5.5f, UiColors.TextFaint, UiWeight.SemiBold, UiAlign.Left);
        ui.Circle(cx + cw / 2 + 26, cy + ch + 7, 2,  UiColors.TextDim);
        ui.Text("YOU", cx + cw / 2 + 30, cy + ch + 4, 5.5f, UiColors.TextFaint, UiWeight.SemiBold, UiAlign.Left);
    }
}

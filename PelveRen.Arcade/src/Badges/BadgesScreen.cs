/*
 * Shows every badge in a grid of six columns, with a detail line for the selected one. Update
 * moves the selection by keys or pointer and closes the screen on Back or Confirm. DrawUi reads
 * earned badges and stats from Ctx.Badges every frame, drawing a progress bar on locked threshold
 * badges and the earned date on earned ones.
 */
using System;
using PelveRen.Arcade.Engine;
using PelveRen.Arcade.Menu;

namespace PelveRen.Arcade.Badges;

/// <summary>
/// Every badge, and how close you are to the locked ones.
/// </summary>
public sealed class BadgesScreen : ModernScreen
{
    public override void Update(float dt)
    {
        UpdateWorld(dt);
        var input = Ctx.Input;
        var count = BadgeBook.All.Count;
        if (input.Pressed(InputAction.Back) || input.Pressed(InputAction.Confirm))
        {
            Ctx.Screens.Pop();
            return;
        }
        if (input.PressedOrRepeat(InputAction.Left))
        {
            selected = Math.Max(0, selected - 1);
        }
        if (input.PressedOrRepeat(InputAction.Right))
        {
            selected = Math.Min(count - 1, selected + 1);
        }
        if (input.PressedOrRepeat(InputAction.Up))
        {
            selected = Math.Max(0, selected - Columns);
        }
        // Moves clamp at the ends instead of wrapping; Up and Down step a whole row, so with 17
        // badges Down from 14 lands on 16, not 20.
        if (input.PressedOrRepeat(InputAction.Down))
        {
            selected = Math.Min(count - 1, selected + Columns);
        }
        if (input.PointerPressed)
        {
            var p = input.Pointer;
            var column = (int)((p.X - Left) / TileStep);
            var line = (int)((p.Y - Top) / RowHeight);
            var hit = line * Columns + column;
            if (column is >= 0 and < Columns && line >= 0 && hit < count)
            {
                selected = hit;
            }
        }
    }

    public override void DrawUi(UiCanvas ui)
    {
        Shade(ui, 1.3f);
        var earned = Ctx.Badges.Earned;
        var stats = Ctx.Badges.Stats;
        Title(ui, "Badges", $"{earned.Count} OF {BadgeBook.All.Count} EARNED   ·   DEMO WATTS DON'T COUNT");

        for (var i = 0; i < BadgeBook.All.Count; i++)
        {
            var badge = BadgeBook.All[i];
            var x = Left + i % Columns * TileStep;
            var y = Top + i / Columns * RowHeight;
            var has = earned.ContainsKey(badge.Id);
            var focused = i == selected;
            if (focused)
            {
                ui.Round(x - 1.5f, y - 1.5f, TileW + 3, TileH + 3, 8, badge.Color);
            }
            ui.Round(x, y, TileW, TileH, 7, focused ? UiColors.GlassLight : UiColors.Glass);
            BadgeBook.BadgeIcon(ui, badge, x + TileW / 2, y + Left, 11, has);
            ui.Text(ui.Fit(badge.Title, TileW - 6, 6, UiWeight.Bold), x + TileW / 2, y + 34, 6,
                has ? UiColors.Text : UiColors.TextDim, UiWeight.Bold, UiAlign.Center);
            if (!has && badge.Progress is { } progress)
            {
                var (value, goal) = progress(stats);
                var barWidth = TileW - 18;
                ui.Round(x + 9, y + 46, barWidth, 3, 1.5f, UiColors.Line);
                // Width is at least 3 so an empty bar still shows; 25 of 50 km fills 0.5 * 54 =
                // 27.
                ui.Round(x + 9, y + 46, Math.Max(3, barWidth * (float)Math.Clamp(value / goal, 0, 1)), 3, 1.5f, badge.Color);
            }
            else if (has)
            {
                // Formatted without a culture argument, so the month name follows the current
                // culture.
                ui.Text(earned[badge.Id].ToString("d MMM").ToUpperInvariant(), x + TileW / 2, y + 44, 5.5f, UiColors.TextDim, UiWeight.SemiBold, UiAlign.Center);
            }
        }

        var detail = BadgeBook.All[selected];
        var panel = 232f;
        ui.Panel(Left, panel, 444, 26, 8);
        BadgeBook.BadgeIcon(ui, detail, Left + 15, panel + 13, 8, earned.ContainsKey(detail.Id));
        ui.Text(detail.Title, Left + 30, panel + 5, 7.5f, UiColors.Text, UiWeight.Bold, UiAlign.Left);
        var line = detail.Description;
        if (detail.Progress is { } of && !earned.ContainsKey(detail.Id))
        {
            var (value, goal) = of(stats);
            // Floored so 49.9 of 50 reads 49 / 50 rather than 50 / 50 before the badge is earned.
            line += $"   ·   {Math.Floor(value):0} / {goal:0}";
        }
        else if (detail.Id == "all-games" && !earned.ContainsKey(detail.Id))
        {
            line += $"   ·   {Ctx.Badges.PartyGamesPlayed} / {Ctx.Badges.PartyGameCount}";
        }
        ui.Text(line, Left + 30, panel + 15, 6, UiColors.TextDim, UiWeight.SemiBold, UiAlign.Left);
    }

    const int Columns = 6;
    const float TileW = 72;
    const float TileH = 56;
    /// <summary>
    /// TileStep and RowHeight exceed TileW and TileH by 3, the gap between tiles that the pointer
    /// test in Update relies on.
    /// </summary>
    const float TileStep = 75;
    const float RowHeight = 59;
    const float Left = 18;
    const float Top = 50;

    /// <summary>
    /// Index into BadgeBook.All, starting at the first badge.
    /// </summary>
    int selected;
}

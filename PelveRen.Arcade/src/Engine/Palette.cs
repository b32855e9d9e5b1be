/*
 * Fixed colours for the pixel games: six come straight from UiColors, so the games share the
 * menus' accent, gold, good, bad, live and dim text, while Background, Pink, Text and PanelBorder
 * are set here and TextBright is plain white.
 */
using Microsoft.Xna.Framework;

namespace PelveRen.Arcade.Engine;

/// <summary>The pixel games' own colours, on the 480x270 canvas.</summary>
public static class Palette
{
    public static readonly Color Background = new(12, 14, 28);
    public static readonly Color Accent = UiColors.Accent;
    public static readonly Color Highlight = UiColors.Gold;
    public static readonly Color Good = UiColors.Good;
    public static readonly Color Bad = UiColors.Bad;
    public static readonly Color Cool = UiColors.Live;
    public static readonly Color Pink = new(255, 95, 170);
    public static readonly Color Text = new(215, 222, 238);
    public static readonly Color TextBright = Color.White;
    public static readonly Color TextDim = UiColors.TextDim;
    public static readonly Color PanelBorder = new(70, 80, 110);
}

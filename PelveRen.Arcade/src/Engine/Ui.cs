namespace PelveRen.Arcade.Engine;

/// <summary>The layout's size in units: every UiCanvas is 480 units wide.</summary>
public static class Ui
{
    public const int W = ArcadeContext.Width;
    public const int H = ArcadeContext.Height;
}

/// <summary>Text sizes shared by the menus.</summary>
public static class UiTheme
{
    /// <summary>Small print under a heading.</summary>
    public const float Caption = 6.5f;
    /// <summary>Headings and lines that lead the eye.</summary>
    public const float Nav = 8f;
}

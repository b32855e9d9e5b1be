namespace PelveRen.Arcade.Engine;

/// <summary>
/// Where the x given with the text anchors it; tile titles use Center.
/// </summary>
public enum UiAlign
{
    Left,
    Center,
    Right,
}

public enum UiWeight
{
    Regular,
    SemiBold,
    Bold,
    /// <summary>Between plain and semibold; drawn with the plain face.</summary>
    Medium = Regular,
}

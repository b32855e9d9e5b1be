namespace PelveRen.Arcade.Engine;

/// <summary>Where a picture comes from.</summary>
public enum PictureSource
{
    Camera,
    File,
}

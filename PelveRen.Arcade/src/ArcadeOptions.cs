using PelveRen.Arcade.Engine;
using PelveRen.Arcade.Online;
using PelveRen.Core;
using Microsoft.Xna.Framework;

namespace PelveRen.Arcade;

/// <summary>What the host program hands the game: the hardware, where things are kept, and the
/// platform's own hooks (files, pictures, sharing). Hooks left null are what this platform can't do.</summary>
public sealed class ArcadeOptions
{
    public required IBikeHub Hub { get; init; }
    /// <summary>The settings file; null keeps settings.json in the current directory.</summary>
    public string? SettingsPath { get; init; }
    /// <summary>The server for updates, ads, Strava and invite links; null takes the default.</summary>
    public string? UpdateServer { get; init; }
    /// <summary>A game id (with an optional ":variant") or a screen name to open at once.</summary>
    public string? QuickStartGame { get; init; }
    /// <summary>Where a headless start saves its one picture before it ends.</summary>
    public string? ScreenshotPath { get; init; }
    public double ScreenshotAfterSeconds { get; init; } = 3;
    public string? RidesFolder { get; init; }
    public IAppInstaller? Installer { get; init; }
    public bool PauseWhenHidden { get; init; }
    public bool TouchFirst { get; init; }
    public float UiBoost { get; init; }
    public float TimeScale { get; init; } = 1f;
    public GraphicsLevel DefaultGraphics { get; init; } = GraphicsLevel.High;
    /// <summary>What the last run's crash said, shown once at the start.</summary>
    public string? LastCrash { get; init; }
    public Action<string>? Log { get; init; }
    public Action<Exception>? Crashed { get; init; }
    public Action? EachFrame { get; init; }
    public Func<Point>? TouchOffset { get; init; }
    public Action<GraphicsDeviceManager, ArcadeGame>? Configure { get; init; }
    public IReadOnlyDictionary<PictureSource, Func<Task<byte[]?>>> Pictures { get; init; } = new Dictionary<PictureSource, Func<Task<byte[]?>>>();
    public Func<string, string, Task<string?>>? AskText { get; init; }
    public Action<string>? ShowFile { get; init; }
    public Func<string, byte[], Task<string?>>? SaveFile { get; init; }
    public Func<Task<byte[]?>>? OpenFile { get; init; }
    public Func<string, byte[], Task<bool>>? ShareFile { get; init; }
    public Func<string, byte[], Task<bool>>? SharePicture { get; init; }
    public Func<string, string, Task<bool>>? ShareText { get; init; }
    public Func<Task<bool>>? ShareLog { get; init; }
    public Func<string, byte[], Task<bool>>? SavePicture { get; init; }
}

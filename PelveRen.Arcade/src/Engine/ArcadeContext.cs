using System.Collections.Concurrent;
using PelveRen.Arcade.Badges;
using PelveRen.Arcade.Games;
using PelveRen.Arcade.Menu;
using PelveRen.Arcade.Online;
using PelveRen.Core;
using Microsoft.Xna.Framework.Graphics;

namespace PelveRen.Arcade.Engine;

/// <summary>
/// State shared across the app. The profile-bound members (Settings, Online, Badges) are replaced
/// together by SwitchProfile.
/// </summary>
public sealed class ArcadeContext
{
    /// <summary>
    /// The virtual screen size that overlays centre and size themselves against.
    /// </summary>
    public const int Width = 480;
    public const int Height = 270;

    public required GraphicsDevice Graphics { get; init; }
    public required IBikeHub Hub { get; init; }
    public required InputState Input { get; init; }
    public required SettingsStore Settings { get; set; }
    public required Sfx Sfx { get; init; }
    public required IReadOnlyList<IGameModule> Games { get; init; }
    public Voice Voice { get; } = new();
    public required Action Exit { get; init; }
    public required OnlineService Online { get; set; }
    public required BadgeBook Badges { get; set; }
    public required Profiles Profiles { get; init; }
    public Notices Notices { get; } = new();

    /// <summary>Moves to another profile: the settings are opened from the profile's own files
    /// (<see cref="Profiles.Open"/>), and the online service and the badges are rebuilt over them,
    /// since both were told where the old ones were.</summary>
    public void SwitchProfile(string id)
    {
        // Order matters: Settings is replaced before the online service and the badges are built
        // over it.
        Profiles.SetActive(id);
        Settings = Profiles.Open(id);
        Online = new OnlineService(Settings, null, Server);
        Badges = Badges.For(Settings);
    }

    /// <summary>Records a finished round in the FTP book, the badges and the weekly training goal,
    /// then submits it online.</summary>
    public SubmittedRound FinishRound(RoundReport report)
    {
        // Everything local is recorded before the report goes online.
        Ftp.Record(report);
        Badges.Record(report);
        // A true result shows the goal-met notice. The streak is counted up to today's local date.
        if (Training.Record(report))
        {
            Notices.Show("THIS WEEK", $"GOAL MET: {Training.Goal.Text}! {Training.WeekStreak(DateOnly.FromDateTime(DateTime.Now))} WEEK STREAK");
        }
        return Online.Submit(report);
    }

    /// <summary>
    /// Built anew on each access over the current Settings, so after a profile switch they read the
    /// new profile. They hold nothing between calls.
    /// </summary>
    public FtpBook Ftp => new(Settings);
    public Training Training => new(Settings);

    public float TimeScale { get; init; } = 1f;

    public string RidesFolder { get; init; } = "rides";

    public string BackupsFolder { get; init; } = "backups";
    public Func<string, string, Task<string?>>? AskText { get; init; }
    /// <summary>
    /// Until the host replaces it, asking for a picture yields null.
    /// </summary>
    public Func<RidePicture, Task<byte[]?>> TakePicture { get; internal set; } = _ => Task.FromResult<byte[]?>(null);
    public IReadOnlyDictionary<PictureSource, Func<Task<byte[]?>>> Pictures { get; init; } = new Dictionary<PictureSource, Func<Task<byte[]?>>>();
    public Action<string>? ShowFile { get; init; }
    public Func<string, byte[], Task<string?>>? SaveFile { get; init; }
    public Func<Task<byte[]?>>? OpenFile { get; init; }
    public Func<string, byte[], Task<bool>>? ShareFile { get; init; }
    /// <summary>Opens the rider's browser at the given page.</summary>
    public Action<string>? OpenUrl { get; init; }
    /// <summary>The rider's own Strava link.</summary>
    public StravaLink Strava => new(Settings, Server);
    public Func<string, byte[], Task<bool>>? SharePicture { get; init; }
    /// <summary>Share text to other apps (e.g. Strava) - returns true if the share sheet was shown, false on desktop.</summary>
    public Func<string, string, Task<bool>>? ShareText { get; init; }
    /// <summary>Share the log file itself, attached rather than pasted (mobile: the Android share sheet).</summary>
    public Func<Task<bool>>? ShareLog { get; init; }
    /// <summary>Save an image to the device's photo library (mobile-only).</summary>
    public Func<string, byte[], Task<bool>>? SavePicture { get; init; }
    public bool TouchFirst { get; init; }
    public double Time { get; internal set; }
    /// <summary>Files dropped onto the window. Concurrent, since drops arrive from another thread
    /// than the one that drains them.</summary>
    public ConcurrentQueue<string> DroppedFiles { get; } = new();
    public AppUpdates Updates { get; init; } = new("", null);
    public List<RideShare> Shares { get; } = new();
    public AdBanners Ads { get; init; } = new("", "");
    public string Server { get; init; } = "https://rides.example";
    public Random Random { get; } = new();
    /// <summary>
    /// Null until the host sets it. Screens such as ChoiceOverlay dereference it without a check.
    /// </summary>
    public ScreenStack? Screens { get; internal set; }
}

using PelveRen.Arcade.Badges;
using PelveRen.Arcade.Engine;
using PelveRen.Arcade.Games;
using PelveRen.Arcade.Menu;
using PelveRen.Arcade.Online;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Diagnostics;

namespace PelveRen.Arcade;

/// <summary>The app's own window: one screen stack over the color arcade.</summary>
public sealed class ArcadeGame : Game
{
    private readonly GraphicsDeviceManager _graphics;
    private readonly ArcadeOptions _options;
    private SpriteBatch _batch = null!;
    private RenderTarget2D _target = null!;
    private RenderTarget2D? _world;
    private UiCanvas? _pictureUi;
    private UiCanvas _ui = null!;
    private Canvas _canvas = null!;
    private ArcadeContext _ctx = null!;
    private readonly Queue<(RidePicture Picture, TaskCompletionSource<byte[]?> Result)> _pictures = new();
    /// <summary>
    /// Hosts may call Join and OpenRider outside the game loop. UpdateFrame takes one of each per
    /// frame.
    /// </summary>
    private readonly System.Collections.Concurrent.ConcurrentQueue<string> _joins = new();
    private readonly System.Collections.Concurrent.ConcurrentQueue<byte[]> _incoming = new();
    private int _eventsShown;
    /// <summary>The longest single step of game time; a slower frame is spent as several steps of at most this length.</summary>
    public const float MaxStep = 0.05f;

    /// <summary>Written once thirty frames have been drawn, so a second start that never got that far
    /// puts the top graphics level back: a machine FitRace was never going to draw fast on.</summary>
    private const string DrawnKey = "app.drawn";
    private bool _startedBadly;
    private int _framesDrawn;

    private readonly Stopwatch _frameWork = new();
    private readonly Stopwatch _frameGap = Stopwatch.StartNew();
    private int _gapCount, _gapSlow;
    private double _gapSum, _gapWorst, _workSum, _statsSince;

    public ArcadeGame(ArcadeOptions options)
    {
        _options = options;
        _graphics = new GraphicsDeviceManager(this)
        {
            PreferredDepthStencilFormat = DepthFormat.Depth24,
            PreferMultiSampling = true
        };
        options.Configure?.Invoke(_graphics, this);
        // Only hosts that ask for it tell the top screen when the window loses focus.
        if (options.PauseWhenHidden)
        {
            // _ctx is null until LoadContent, so a focus loss before then is ignored.
            Deactivated += (_, _) => _ctx?.Screens.Top?.OnAppHidden();
        }
    }

    /// <summary>A typed character for the keyboard screens: the window fixes keys to a layout, text comes as itself.</summary>
    public void Type(char c) => _ctx?.Input.AddTyped(c);

    /// <summary>Files dropped onto the window, queued for the screens that take them.</summary>
    public void Drop(string path) => _ctx?.DroppedFiles.Enqueue(path);

    /// <summary>A .fitrace file double-clicked, or handed over by a second start that had a file on its command line.</summary>
    public void OpenRider(byte[] file) => _incoming.Enqueue(file);

    /// <summary>An invitation with a group inside it, or a second start handed one over its command line.</summary>
    public void Join(string link) => _joins.Enqueue(link);

    private void TakeInvitation(string link)
    {
        var code = Invites.CodeFrom(link);
        if (code == null)
        {
            return;
        }
        var profile = _ctx.Online.Profile;
        if (profile.Group != code)
        {
            profile.Save(profile.Name, code);
        }
        _ctx.Notices.Show("RIDE WITH FRIENDS", "YOU'RE IN GROUP " + code);
        if (_ctx.Screens.Top is FriendsScreen)
        {
            _ctx.Screens.Replace(new FriendsScreen());
        }
        else
        {
            _ctx.Screens.Push(new FriendsScreen());
        }
    }

    protected override void LoadContent()
    {
        _batch = new SpriteBatch(GraphicsDevice);
        var pixel = new Texture2D(GraphicsDevice, 1, 1);
        pixel.SetData(new[] { Color.White });
        _canvas = new Canvas(_batch, pixel, new PixelFont(GraphicsDevice));
        // The games' own size; Destination, pictures and screenshots all scale from 480x270.
        _target = new RenderTarget2D(GraphicsDevice, ArcadeContext.Width, ArcadeContext.Height);
        var screen = GraphicsDevice.PresentationParameters;
        _options.Log?.Invoke($"Graphics: {GraphicsDevice.Adapter.Description}, profile {GraphicsDevice.GraphicsProfile}, " +
            $"{screen.BackBufferWidth}x{screen.BackBufferHeight}, depth {screen.DepthStencilFormat}, {screen.MultiSampleCount} samples");
        // Real pixels over the games' own small font; boosts come out as whole multiples so the letters stay sharp.
        _ui = new UiCanvas(GraphicsDevice) { TextBoost = _options.UiBoost };
        // Any boost above 0.1 gives option rows two extra units.
        OptionsMenu.RowExtra = _options.UiBoost > 0.1f ? 2 : 0;
        var profiles = new Profiles(_options.SettingsPath);
        // With no settings path, the app folder is that of settings.json in the current directory.
        var appFolder = Path.GetDirectoryName(Path.GetFullPath(_options.SettingsPath ?? "settings.json"))!;
        var updates = new AppUpdates(OnlineConfig.ServerFor(_options.UpdateServer), _options.Installer, appFolder);
        var settings = profiles.Open(profiles.Active);
        // Before anything draws, so the very first frame is already at the level the player ended last time.
        GraphicsDetail.Load(settings, _options.DefaultGraphics);
        // The speech model read in the background: the first time the detail screen talks is too late,
        // the phone has to say it in the same breath as the word it is reading.
        _ = Task.Run(Voice.Prepare);
        _ = Task.Run(() => Games.OpenRoad.Scenery.Names);
        // The default of "1" means a first start with no record is not treated as a bad one.
        _startedBadly = settings.GetString(DrawnKey, "1") == "0";
        if (_startedBadly && GraphicsDetail.Current != GraphicsLevel.High)
        {
            GraphicsDetail.Save(settings, GraphicsLevel.High);
        }
        // "0" is saved before anything draws. Only MarkDrawn puts it back to "1" after thirty
        // frames, so a start that dies earlier leaves "0" for the next start to find.
        settings.Set(DrawnKey, "0");
        settings.Save();
        _ctx = new ArcadeContext
        {
            Graphics = GraphicsDevice,
            Hub = _options.Hub,
            Input = new InputState(),
            Settings = settings,
            Profiles = profiles,
            Online = new OnlineService(settings, null, _options.UpdateServer),
            Badges = new BadgeBook(settings, GameCatalog.All.Where(g => g.Id != "ride").Select(g => g.Id).ToList()),
            Sfx = new Sfx(),
            Games = GameCatalog.All,
            Exit = Exit,
            TimeScale = _options.TimeScale,
            AskText = _options.AskText,
            TouchFirst = _options.TouchFirst,
            Pictures = _options.Pictures,
            RidesFolder = _options.RidesFolder ?? Path.Combine(Path.GetDirectoryName(Path.GetFullPath(_options.SettingsPath ?? "settings.json"))!, "rides"),
            ShowFile = _options.ShowFile,
            SaveFile = _options.SaveFile,
            OpenFile = _options.OpenFile,
            ShareFile = _options.ShareFile,
            BackupsFolder = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(_options.SettingsPath ?? "settings.json"))!, "backups"),
            Updates = updates,
            Server = OnlineConfig.ServerFor(_options.UpdateServer),
            Ads = new AdBanners(OnlineConfig.ServerFor(_options.UpdateServer), Path.Combine(appFolder, "ads"), updates.DeviceId),
            OpenUrl = _options.Installer != null ? _options.Installer.Open : null,
            SharePicture = _options.SharePicture,
            ShareText = _options.ShareText,
            ShareLog = _options.ShareLog,
            SavePicture = _options.SavePicture
        };
        AdBoards.Source = _ctx.Ads;
        _ctx.TakePicture = picture =>
        {
            // TrySetResult is called in the middle of DrawFrame. Asynchronous continuations keep
            // the caller's code from running inside the draw.
            var done = new TaskCompletionSource<byte[]?>(TaskCreationOptions.RunContinuationsAsynchronously);
            _pictures.Enqueue((picture, done));
            return done.Task;
        };
        _ctx.Screens = new ScreenStack(_ctx);
        _ctx.Screens.Push(new HomeScreen());
        var crashed = _options.LastCrash;
        if (!string.IsNullOrEmpty(crashed))
        {
            // Long crash text is cut to 120 characters.
            _ctx.Notices.Show("FITRACE STOPPED LAST TIME", crashed.Length > 120 ? crashed[..120] : crashed);
        }
        else if (_startedBadly)
        {
            _ctx.Notices.Show("FITRACE STOPPED LAST TIME", "GRAPHICS IS BACK ON HIGH (PROFILE)");
        }
        // "id:hint" form. For "ride:a:b" the id is "ride" and the hint is "a:b", with its colons
        // kept.
        var quickParts = _options.QuickStartGame?.Split(':');
        if (quickParts is [var id, ..])
        {
            var hint = quickParts.Length > 1 ? string.Join(':', quickParts[1..]) : null;
            if (_ctx.Games.FirstOrDefault(g => g.Id == id) is { } quick)
            {
                _ctx.Screens.Push(quick.CreateQuickStart(hint));
                // A game started directly skips the profiles screen.
                return;
            }
        }
        // These names are reached only when no game has a matching id.
        if (_options.QuickStartGame == "controls")
        {
            _ctx.Screens.Push(new ControlsScreen());
        }
        else if (_options.QuickStartGame == "strava")
        {
            _ctx.Screens.Push(new StravaScreen());
        }
        else if (_options.QuickStartGame == "stravarides")
        {
            _ctx.Screens.Push(new StravaRidesScreen());
        }
        else if (_options.QuickStartGame == "devices")
        {
            _ctx.Screens.Push(new DevicesScreen());
        }
        else if (_options.QuickStartGame == "devicehelp")
        {
            _ctx.Screens.Push(new DeviceGuideScreen("Help & guide", DeviceGuide.Help));
        }
        else if (_options.QuickStartGame == "deviceworks")
        {
            _ctx.Screens.Push(new DeviceGuideScreen("What works", DeviceGuide.WhatWorks));
        }
        else if (profiles.Several)
        {
            _ctx.Screens.Push(new ProfilesScreen());
        }
    }

    private Rectangle Destination()
    {
        var bounds = GraphicsDevice.PresentationParameters.Bounds;
        // Letterbox: for a 1920x1200 window the scale is min(4, 4.44) = 4, so the picture is
        // 1920x1080 placed at (0, 60).
        var scale = Math.Min(bounds.Width / 480f, bounds.Height / 270f);
        var w = (int)(ArcadeContext.Width * scale);
        var h = (int)(ArcadeContext.Height * scale);
        return new Rectangle((bounds.Width - w) / 2, (bounds.Height - h) / 2, w, h);
    }

    protected override void Update(GameTime gameTime)
    {
        try
        {
            UpdateFrame(gameTime);
        }
        catch (Exception crash)
        {
            // The host hears of the crash first, then the rethrow still ends the game.
            _options.Crashed?.Invoke(crash);
            throw;
        }
    }

    protected override void Draw(GameTime gameTime)
    {
        // This times the Draw work only, while _frameGap measures from one draw to the next.
        _frameWork.Restart();
        try
        {
            DrawFrame(gameTime);
            NoteFrame(_ctx.Time);
        }
        catch (Exception crash)
        {
            _options.Crashed?.Invoke(crash);
            throw;
        }
    }

    private void UpdateFrame(GameTime gameTime)
    {
        // The frame rate follows the graphics level. It is set only when it changes.
        var wanted = TimeSpan.FromSeconds(1d / GraphicsDetail.FramesPerSecond);
        if (TargetElapsedTime != wanted)
        {
            TargetElapsedTime = wanted;
        }
        _options.EachFrame?.Invoke();
        // The cap of 0.25 s keeps a long stall, such as a dragged window, from turning into a
        // burst of catch-up. At a TimeScale of 1 that is at most five steps.
        var dt = Math.Min((float)gameTime.ElapsedGameTime.TotalSeconds, 0.25f);
        _ctx.Input.SetViewport(Destination());
        if (_options.TouchOffset is { } offset)
        {
            _ctx.Input.SetTouchOffset(offset());
        }
        _ctx.Input.Update(_ctx.Hub, dt, IsActive);
        if (_ctx.Input.Pressed(InputAction.Fullscreen))
        {
            _graphics.ToggleFullScreen();
        }
        // The back arrow of a page that shows its title: the pointer over it lights it, a press goes back.
        var back = ModernScreen.TitleShown && _ctx.Screens.Top is ModernScreen { CanGoBack: true } page
            && ModernScreen.BackArea.Contains(_ctx.Input.Pointer.ToPoint());
        ModernScreen.BackHover = back && !_ctx.TouchFirst;
        if (back && _ctx.Input.PointerPressed)
        {
            _ctx.Input.TapBack();
        }
        // A slow frame is spent in several small steps so the physics meets the same durations as 60 fps
        var steps = Math.Max(1, (int)Math.Ceiling(dt * _ctx.TimeScale / MaxStep - 0.0001f));
        var delta = dt * _ctx.TimeScale / steps;
        for (var step = 0; step < steps; step++)
        {
            _ctx.Time += delta;
            _ctx.Screens.Update(delta);
            // Only the first step of a frame runs before EndFirstStep; the later steps of the same
            // frame run after it.
            if (step == 0)
            {
                _ctx.Input.EndFirstStep();
            }
        }
        _ctx.Online.Update(_ctx.Time);
        if (_ctx.Online.TakeClaimedNotice() is { } claimed)
        {
            _ctx.Notices.Show("YOUR RIDER", claimed);
        }
        _ctx.Voice.Update(dt, _ctx.Screens.Top?.IsOverlay ?? false);
        _ctx.Shares.RemoveAll(share => !share.Tick());
        DeviceNotices();
        if (_incoming.TryDequeue(out var opened))
        {
            _ctx.Screens.Push(new BackupScreen(opened));
        }
        if (_joins.TryDequeue(out var link))
        {
            TakeInvitation(link);
        }
        if (_ctx.Ftp.TakeNotice() is { } ftp)
        {
            _ctx.Notices.Show("YOUR FTP", ftp);
        }
        // The game ends when the last screen leaves the stack.
        if (_ctx.Screens.Top == null)
        {
            Exit();
        }
        base.Update(gameTime);
    }

    /// <summary>
    /// What the device side has decided that the player should know about, said on the next frame it sees: a connection, trainer
    /// control lost, a device that stopped sensing. Usually a batch gathered since the last frame, capped at the three newest
    /// so a noisy burst does not pile the toast list high and push a useful line off the screen.
    /// </summary>
    private void DeviceNotices()
    {
        var total = _ctx.Hub.EventsNoted;
        if (total == _eventsShown)
        {
            return;
        }
        var events = _ctx.Hub.Events;
        // At most three, and never more than the list holds. For example, with 10 shown, a total
        // of 14 and 20 in the list, the three newest are shown. _eventsShown jumps to the total,
        // so the skipped ones are never shown later.
        var fresh = Math.Min(total - _eventsShown, Math.Min(events.Count, 3));
        _eventsShown = total;
        foreach (var note in events.Skip(events.Count - fresh))
        {
            // Notes of ten characters or fewer are shown whole.
            _ctx.Notices.Show("DEVICES", note.Length > 10 ? note[10..] : note);
        }
    }

    /// <summary>
    /// The record that this start got its frames drawn, so the next start keeps the player's graphics level.
    /// </summary>
    private void MarkDrawn()
    {
        _ctx.Settings.Set(DrawnKey, "1");
        _ctx.Settings.Save();
    }

    /// <summary>
    /// Whatever the player changed after the last save is written as the game shuts down,
    /// so the next start keeps it.
    /// </summary>
    protected override void UnloadContent()
    {
        SettingsStore.FlushAll();
        base.UnloadContent();
    }

    private void NoteFrame(double now)
    {
        var gap = _frameGap.Elapsed.TotalMilliseconds;
        _frameGap.Restart();
        _gapSum += gap;
        _workSum += _frameWork.Elapsed.TotalMilliseconds;
        _gapWorst = Math.Max(_gapWorst, gap);
        // 50 ms is the same length as MaxStep; a longer gap means the update had to split its
        // frame.
        if (gap > 50)
        {
            _gapSlow++;
        }
        _gapCount++;
        // Logged about every 30 seconds of game time, which is TimeScale-scaled _ctx.Time.
        if (now - _statsSince < 30 || _gapCount == 0)
        {
            return;
        }
        // Example: 1800 frames over 30000 ms is 60 fps. Max(1, ...) keeps the division away from
        // zero.
        _options.Log?.Invoke($"Frames: {_gapCount * 1000 / Math.Max(1, _gapSum):0} fps, {_gapSum / _gapCount:0.0} ms avg, " +
            $"worst {_gapWorst:0} ms, {_gapSlow} over 50 ms, " +
            $"drawing {_workSum / _gapCount:0.0} ms; " +
            $"heap {GC.GetTotalMemory(false) / 1000000} MB, gen2 GCs {GC.CollectionCount(2)}; " +
            $"graphics {GraphicsDetail.Names[GraphicsDetail.MenuIndex]}; {_ctx.Screens.Top?.GetType().Name}");
        _statsSince = now;
        _gapSum = _gapWorst = _workSum = 0;
        _gapCount = _gapSlow = 0;
    }

    private void DrawFrame(GameTime gameTime)
    {
        // Checked before the increment, so this is true on the 30th draw and only then.
        var first = _framesDrawn == 29;
        _framesDrawn++;
        if (first)
        {
            MarkDrawn();
        }
        var screen = _ctx.Screens.Base;
        var highRes = screen != null && screen.HasHighResLayer ? screen : null;
        // Reset before the stack draws. The next Update reads it for the back arrow, so the arrow
        // follows what the last frame drew.
        ModernScreen.TitleShown = false;
        GraphicsDevice.SetRenderTarget(_target);
        // Over a picture screen the clear stays transparent so the picture shows where the
        // screen draws nothing (the world's open backdrop is cleared to its own colour below)
        GraphicsDevice.Clear(highRes == null ? Palette.Background : Color.Transparent);
        _batch.Begin(sortMode: SpriteSortMode.Deferred, samplerState: SamplerState.PointClamp);
        _ctx.Screens.Draw(_canvas);
        _batch.End();
        // Pictures are made after the stack has drawn into _target, because ComposeWorld lays
        // _target over them. They pass picture: true, so the world is drawn directly rather than
        // from the smaller picture.
        while (_pictures.TryDequeue(out var asked))
        {
            asked.Result.TrySetResult(Picture(asked.Picture, highRes));
        }
        var dest = Destination();
        // ComposeWorld reads this in the same frame to choose between the smaller picture and a
        // direct draw.
        _worldReady = highRes != null && DrawWorldSmaller(highRes, dest);
        GraphicsDevice.SetRenderTarget(null);
        GraphicsDevice.Clear(Color.Black);
        Compose(highRes, dest);
        // A headless start saves one picture once enough time has passed, then ends.
        if (_options.ScreenshotPath is { } shot && _ctx.Time >= _options.ScreenshotAfterSeconds)
        {
            SaveScreenshot(shot, highRes);
            // A headless start can exit before thirty frames, so it marks itself drawn to keep the
            // next start from resetting the graphics level.
            if (_framesDrawn < 30)
            {
                MarkDrawn();
            }
            Exit();
        }
        base.Draw(gameTime);
    }

    /// <summary>The world, the game's own picture over it, then the real-pixel text, badge toasts and notices.</summary>
    private void Compose(Screen? highRes, Rectangle dest)
    {
        ComposeWorld(highRes, dest);
        _ui.Begin(dest);
        _ctx.Screens.DrawUi(_ui);
        _ctx.Badges.DrawToasts(_ui, _ctx.Time);
        _ctx.Notices.Draw(_ui, _ctx.Time);
        _ui.End();
    }

    /// <summary>The world drawn into a smaller picture when the graphics level asks for it; false when it is to be drawn at full size.</summary>
    private bool DrawWorldSmaller(Screen highRes, Rectangle dest)
    {
        var scale = GraphicsDetail.RenderScale;
        if (scale >= 1f || _worldFailed)
        {
            _world?.Dispose();
            _world = null;
            return false;
        }
        // Example: a 1920x1080 destination at a scale of 0.5 gives 960x540. The floor of 16 keeps
        // a tiny window from asking for an empty target.
        var w = Math.Max(16, (int)(dest.Width * scale));
        var h = Math.Max(16, (int)(dest.Height * scale));
        try
        {
            // Made again when the window or the render scale changes the size.
            if (_world is not { } target || target.IsDisposed || target.Width != w || target.Height != h)
            {
                _world?.Dispose();
                _world = new RenderTarget2D(GraphicsDevice, w, h, false, SurfaceFormat.Color, DepthFormat.Depth24);
                _options.Log?.Invoke($"World picture {w}x{h}, depth {_world.DepthStencilFormat}, " +
                    $"{_world.MultiSampleCount} samples (screen: {GraphicsDevice.PresentationParameters.DepthStencilFormat}, " +
                    $"{GraphicsDevice.PresentationParameters.MultiSampleCount})");
            }
            GraphicsDevice.SetRenderTarget(_world);
            GraphicsDevice.Clear(Color.Black);
            highRes.DrawHighRes(GraphicsDevice, new Rectangle(0, 0, w, h));
            return true;
        }
        catch (Exception crash)
        {
            // A device that refuses the smaller picture draws the world at full size from then on.
            _options.Log?.Invoke("Smaller world picture failed, drawing at full size: " + crash.GetType().Name + ": " + crash.Message);
            // This holds for the rest of the run, so DrawWorldSmaller returns false at its first
            // check from now on.
            _worldFailed = true;
            _world?.Dispose();
            _world = null;
            return false;
        }
    }

    private bool _worldReady;
    private bool _worldFailed;

    private void ComposeWorld(Screen? highRes, Rectangle dest, bool picture = false)
    {
        var drawn = false;
        // SpriteBatch.Begin is not where the rules are checked. That is the first Draw call on the batch,
        // which for the scene's meshes is inside the End below, past any catch of the Begin above.
        if (highRes != null && _worldReady && !picture && _world != null)
        {
            try
            {
                // Linear sampling smooths the smaller world picture as it is stretched to full
                // size.
                _batch.Begin(sortMode: SpriteSortMode.Deferred, samplerState: SamplerState.LinearClamp);
                _batch.Draw(_world, dest, Color.White);
                _batch.End();
                drawn = true;
            }
            catch (Exception crash)
            {
                _options.Log?.Invoke("World picture failed on screen, drawing directly: " + crash.GetType().Name + ": " + crash.Message);
                _worldFailed = true;
                try
                {
                    _batch.End();
                }
                catch (InvalidOperationException)
                {
                    // The batch going was the thing being recovered from, and one close failing is
                    // no worse than the frame that arrived at this layout.
                }
            }
        }
        if (!drawn && highRes != null)
        {
            // The world draws only inside the letterboxed area. The viewport is put back so the
            // _target overlay and the UI that follow cover the whole target.
            var previous = GraphicsDevice.Viewport;
            GraphicsDevice.Viewport = new Viewport(dest);
            highRes.DrawHighRes(GraphicsDevice, new Rectangle(0, 0, dest.Width, dest.Height));
            GraphicsDevice.Viewport = previous;
        }
        // Drawn last, over the world, with point sampling so the small pixels stay sharp. A
        // transparent clear lets the world show through.
        _batch.Begin(sortMode: SpriteSortMode.Deferred, samplerState: SamplerState.PointClamp);
        _batch.Draw(_target, dest, Color.White);
        _batch.End();
    }

    /// <summary>
    /// A full-resolution picture a host asked for, or null when it could not be made. This runs between frames,
    /// on its own target, so the screen the player is looking at is left exactly as it was drawn.
    /// </summary>
    private byte[]? Picture(RidePicture picture, Screen? highRes)
    {
        try
        {
            // 1280x720 has the same 16:9 shape as the 480x270 game picture.
            using var target = new RenderTarget2D(GraphicsDevice, PictureCard.Width, PictureCard.Height, false, SurfaceFormat.Color, DepthFormat.Depth24);
            GraphicsDevice.SetRenderTarget(target);
            GraphicsDevice.Clear(Color.Black);
            // The whole scene fills the picture; the card drawn over it says what the ride was.
            var size = new Rectangle(0, 0, target.Width, target.Height);
            ComposeWorld(highRes, size, picture: true);
            _pictureUi ??= new UiCanvas(GraphicsDevice);
            _pictureUi.Begin(size);
            var player = _ctx.Online.Profile;
            // The sponsor of the place the picture was taken, shown on the card.
            var sponsor = picture.Place != null ? AdBoards.Sponsor(picture.Place) : null;
            var sponsored = sponsor != null ? AdBoards.Picture(GraphicsDevice, sponsor) : null;
            PictureCard.Draw(_pictureUi, picture, player.HasName ? player.Name : "", player.Country, sponsored);
            _pictureUi.End();
            GraphicsDevice.SetRenderTarget(null);
            using var memory = new MemoryStream();
            target.SaveAsJpeg(memory, target.Width, target.Height);
            return memory.ToArray();
        }
        catch (Exception crash) when (crash is InvalidOperationException or NotSupportedException or NotImplementedException or IOException)
        {
            // The back buffer is restored so the rest of the frame does not draw into a target
            // that is being disposed.
            GraphicsDevice.SetRenderTarget(null);
            return null;
        }
    }

    private void SaveScreenshot(string path, Screen? highRes)
    {
        // Always three times the game's own size, whatever the window's shape.
        const int width = ArcadeContext.Width * 3;
        const int height = ArcadeContext.Height * 3;
        using var target = new RenderTarget2D(GraphicsDevice, width, height, false, SurfaceFormat.Color, DepthFormat.Depth24);
        GraphicsDevice.SetRenderTarget(target);
        GraphicsDevice.Clear(Color.Black);
        Compose(highRes, new Rectangle(0, 0, target.Width, target.Height));
        GraphicsDevice.SetRenderTarget(null);
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path))!);
        using var stream = File.Create(path);
        target.SaveAsPng(stream, target.Width, target.Height);
    }
}

/*
 * Builds the home page as a grid of four rows of tiles, each with a fixed box and an action that
 * pushes another screen, plus a profile tile that sits outside the grid. Each frame, Update
 * advances the world, checks for app updates and ads, and refreshes the live road and track
 * schedules every 15 seconds or after a pause. It then sends pad, keyboard or pointer input to the
 * tile that should open. The same tile boxes drive hit-testing, pad movement and DrawUi's layout,
 * so moving a box in OnEnter moves all three. A clock offset taken from the road schedule reply
 * aligns every countdown with server time.
 */
using PelveRen.Arcade.Engine;
using PelveRen.Arcade.Games.OpenRoad;
using PelveRen.Arcade.Games.Velodrome;
using PelveRen.Arcade.Hud;
using PelveRen.Arcade.Online;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace PelveRen.Arcade.Menu;

/// <summary>The landing page: games and devices as a modern app.</summary>
public sealed class HomeScreen : ModernScreen
{
    /// <summary>
    /// A float box used both for hit-testing and as the drawing rectangle of a tile.
    /// </summary>
    private readonly record struct RectangleF(float X, float Y, float W, float H)
    {
        /// <summary>
        /// All four edges count as inside: with X 16 and W 220, both x = 16 and x = 236 hit.
        /// </summary>
        public bool Contains(Vector2 p) => p.X >= X && p.X <= X + W && p.Y >= Y && p.Y <= Y + H;
    }

    /// <summary>Touchable controls carry their own box; the grid is for the pad and keyboard.</summary>
    private sealed record Tile(string Id, RectangleF Box, Action Open);

    // The rows are the grid: the highlight and the pad both walk `_rows`.
    private readonly List<Tile>[] _rows = [new(), new(), new(), new()];
    /// <summary>
    /// The highlight starts on the card row, column 0, which is the ride card. Only Move and taps
    /// change it, so it survives re-entering the screen. A column past a row's end is tolerated
    /// because Selected clamps it.
    /// </summary>
    private int _row = 2, _col;
    /// <summary>
    /// Row indexes run top to bottom on screen: the boxes sit at Y 44, 74, 150 and 238.
    /// </summary>
    private const int FtpRow = 0, LiveRow = 1, CardRow = 2, PillRow = 3;
    /// <summary>
    /// Kept out of `_rows`, so the pad can never reach it. Only a tap opens it.
    /// </summary>
    private Tile _profileTile;

    private readonly SponsorStrip _sponsor = new("app", true);

    public override bool CanGoBack => false;

    /// <summary>
    /// Replaces every row with new lists on each entry. This drops any update tile added earlier,
    /// and Update re-adds it if one is still available.
    /// </summary>
    public override void OnEnter()
    {
        _rows[FtpRow] = [
            new("ftp", new(16, 44, 220, 24), () => Ctx.Screens.Push(new FtpTestScreen())),
            new("week", new(244, 44, 220, 24), () => Ctx.Screens.Push(new TrainingScreen()))];
        // The track lobby lambda reads `_nextTrack` when tapped, so it passes the start time of
        // the latest slot received, or null if none has arrived yet.
        _rows[LiveRow] = [
            new("live", new(16, 74, 150, 30), () => Ctx.Screens.Push(new Games.OpenRoad.LiveLobbyScreen())),
            new("tracklive", new(172, 74, 150, 30),
                () => Ctx.Screens.Push(new Games.Velodrome.LiveTrackLobbyScreen(_nextTrack?.StartAt, false))),
            new("friends", new(328, 74, 136, 30), () => Ctx.Screens.Push(new FriendsScreen()))];
        _rows[CardRow] = [
            new("ride", new(16, 150, 220, 78), () =>
                Ctx.Screens.Push(new Games.OpenRoad.RideSetupScreen())),
            new("track", new(244, 150, 220, 78), () =>
                Ctx.Screens.Push(new Games.Velodrome.TrackSetupScreen()))];
        // Pills keep this order left to right and become the pad's columns on the bottom row.
        var pills = new List<(string Id, string Label, Action Open)>
        {
            ("workouts", "WORKOUTS", () => Ctx.Screens.Push(new Games.OpenRoad.WorkoutsScreen())),
            ("party", "PARTY GAMES", () => Ctx.Screens.Push(new PartyGamesScreen())),
            ("badges", "BADGES", () => Ctx.Screens.Push(new PelveRen.Arcade.Badges.BadgesScreen())),
            ("scores", "HIGH SCORES", () => Ctx.Screens.Push(new HighScoresScreen())),
            ("devices", "DEVICES", () => Ctx.Screens.Push(new DevicesScreen())),
            ("controls", "CONTROLS", () => Ctx.Screens.Push(new ControlsScreen())),
        };
        // There is no quit pill on iOS or Mac Catalyst, so the bottom row holds six tiles there
        // and seven elsewhere.
        if (!OperatingSystem.IsIOS() && !OperatingSystem.IsMacCatalyst())
            pills.Add(("quit", "QUIT", Ctx.Exit));
        _rows[PillRow] = [];
        // Running X for the next pill; each pill is placed right after the previous one.
        float px = 16;
        foreach (var (id, label, open) in pills)
        {
            // The id carries the label, so the pill draws its own text.
            float tw = label.Length * 5.2f + 18;
            // Width is estimated at 5.2 per character plus 18 of padding, so "HIGH SCORES" (11
            // characters) gets 75.2. The id becomes "scores:HIGH SCORES", which DrawPill splits at
            // the colon.
            _rows[PillRow].Add(new($"{id}:{label}", new(px, 238, tw, 17), open));
            // Leaves a 6 unit gap before the next pill.
            px += tw + 6;
        }
        // The pill at the top right, opened only by a tap on its box.
        _profileTile = new("profile", new(312, 10, 152, 26), () =>
            Ctx.Screens.Push(new ProfileScreen()));

        // The world ticking behind the page, slowly.
        Ctx.Hub.SetSimulation(gradePercent: 0, crr: 0.004, windCoefficient: 0.51);

        // First launch with no name: they need to know there is a profile to set up.
        if (!Ctx.Online.Profile.HasName && Ctx.Online.Enabled)
            Ctx.Screens.Push(new ProfileScreen());
    }

    /// <summary>
    /// The pending road schedule request. It is null when no request is in flight, so Fetch never
    /// starts a second one.
    /// </summary>
    private Task<List<LiveSlot>>? _scheduleCall;
    private LiveSlot? _nextRace;
    private Task<List<TrackSlot>>? _trackCall;
    private TrackSlot? _nextTrack;
    /// <summary>
    /// Seconds added to local UTC to estimate server time; it stays 0 until a road schedule reply
    /// arrives.
    /// </summary>
    private double _clockOffset;
    /// <summary>
    /// The Ctx.Time at which the schedules are asked for again.
    /// </summary>
    private double _nextFetch;
    /// <summary>
    /// Wall clock time when the last fetch ran, used to halve the round trip.
    /// </summary>
    private DateTime _askedAt;
    /// <summary>
    /// Ctx.Time of the previous Update. A gap of more than half a second means this screen was not
    /// being updated, for example while another screen was on top.
    /// </summary>
    private double _lastUpdate;

    /// <summary>
    /// Pushes the next fetch 15 seconds out before the online check, so with online off it waits
    /// rather than retrying every frame. `??=` keeps a request that is still running.
    /// </summary>
    private void Fetch()
    {
        // Pushes the next fetch 15 seconds out.
        _nextFetch = Ctx.Time + 15;
        if (!Ctx.Online.Enabled) return;
        _askedAt = DateTime.UtcNow;
        _scheduleCall ??= Ctx.Online.LiveSchedule();
        _trackCall ??= Ctx.Online.TrackSchedule();
    }

    /// <summary>
    /// Order matters: the schedule results are taken in before input, and a confirm or tap returns
    /// early once a screen has been opened.
    /// </summary>
    public override void Update(float dt)
    {
        UpdateWorld(dt);
        // Checked on entering, and now and then after a long session.
        Ctx.Updates.CheckNow(DateTimeOffset.UtcNow);
        // Checked every frame alongside updates.
        Ctx.Ads.CheckNow(DateTimeOffset.UtcNow);

        // The id check adds the update tile once per visit to the screen.
        if (Ctx.Updates.Available && !_rows[FtpRow].Any(t => t.Id == "update"))
        {
            // The top row's first slot.
            _rows[FtpRow].Insert(0,
                new("update", new(16 + 82, 13, ($"UPDATE TO {Ctx.Updates.Latest!.Version} ›").Length * 5.2f + 20, 17),
                    () => Ctx.Screens.Push(new UpdateScreen())));
            // Inserting at column 0 shifts the top row right by one. If the highlight is on that
            // row, moving the column keeps it on the same tile: "week" goes from column 1 to
            // column 2.
            if (_row == FtpRow) _col++;
        }
        // On the first frame both timers are 0, so the schedules are fetched at once. Returning
        // after 3 seconds away also fetches at once because the gap exceeds 0.5.
        if (Ctx.Time - _lastUpdate > 0.5 || Ctx.Time >= _nextFetch) Fetch();
        _lastUpdate = Ctx.Time;
        // The pattern captures the finished task before the field is cleared, so the next Fetch
        // may start a fresh request.
        if (_scheduleCall is { IsCompleted: true } done)
        {
            _scheduleCall = null;
            // A failed or empty reply keeps the previous `_nextRace`. Only the first slot in the
            // list is used.
            if (done.IsCompletedSuccessfully && done.Result.Count > 0)
            {
                _nextRace = done.Result[0];
                // The offset is server time minus local time at receipt, plus half the round trip,
                // since the server stamped its time roughly midway. If the server is 3 s ahead and
                // the request took 2 s, the offset is 3 + 1 = 4 s.
                _clockOffset = (_nextRace.ServerNow - DateTimeOffset.UtcNow).TotalSeconds
                             + (DateTime.UtcNow - _askedAt).TotalSeconds / 2;
            }
        }
        if (_trackCall is { IsCompleted: true } tracked)
        {
            _trackCall = null;
            // The track reply sets only the slot; its countdown uses the offset from the road
            // reply.
            if (tracked.IsCompletedSuccessfully && tracked.Result.Count > 0)
                _nextTrack = tracked.Result[0];
        }

        var input = Ctx.Input;
        // Left and right move within a row; up and down change rows.
        if (input.PressedOrRepeat(InputAction.Left)) Move(0, -1);
        if (input.PressedOrRepeat(InputAction.Right)) Move(0, 1);
        if (input.PressedOrRepeat(InputAction.Up)) Move(-1, 0);
        if (input.PressedOrRepeat(InputAction.Down)) Move(1, 0);
        // Opens whatever the pad highlights, and returns so a tap on the same frame is not handled
        // too.
        if (input.Pressed(InputAction.Confirm))
        {
            Ctx.Sfx.Play("select");
            Selected.Open();
            return;
        }
        // A tap goes where the player aimed, not where the highlight sits.
        if (input.PointerPressed)
        {
            var p = input.Pointer;
            // The profile tile is tested before the grid, so it wins wherever its box overlaps a
            // grid tile.
            if (_profileTile.Box.Contains(p))
            {
                Ctx.Sfx.Play("select");
                _profileTile.Open();
                return;
            }
            // Each tile is flattened with its row and column. Where boxes overlap, the one with
            // the smallest area wins. With no hit, FirstOrDefault gives a default tuple whose tile
            // is null.
            var hit = _rows.SelectMany((row, r) => row.Select((t, c) => (t, r, c)))
                .Where(x => x.t.Box.Contains(p))
                .OrderBy(x => x.t.Box.W * x.t.Box.H).FirstOrDefault(); // the smallest box under the finger
            if (hit.t is not null)
            {
                // The highlight jumps to the tapped tile before it opens, so it is still there on
                // return.
                _row = hit.r; _col = hit.c;
                Ctx.Sfx.Play("select");
                hit.t.Open();
            }
        }
    }

    /// <summary>
    /// The column is clamped to the row's last tile: column 6 on the three-tile live row selects
    /// "friends".
    /// </summary>
    private Tile Selected => _rows[_row][Math.Min(_col, _rows[_row].Count - 1)];

    /// <summary>
    /// Takes either a row step or a column step; Update passes one non-zero value per call.
    /// </summary>
    private void Move(int rows, int cols)
    {
        // Up and down choose by X so each card has a partner on the row above.
        if (rows != 0)
        {
            // The horizontal centre of the tile that is highlighted now, before the row changes.
            float centre = Selected.Box.X + Selected.Box.W / 2;
            _row = Math.Clamp(_row + rows, 0, _rows.Length - 1);
            // Picks the tile in the new row whose centre is nearest. Going up from "ride" (centre
            // 126), the live row centres are 91, 247 and 396, so "live" wins with a distance of
            // 35.
            _col = _rows[_row].Select((t, i) => (Math.Abs(t.Box.X + t.Box.W / 2 - centre), i))
                .MinBy(x => x.Item1).i;
        }
        else _col = Math.Clamp(_col + cols, 0, _rows[_row].Count - 1);
        // Plays even when the row or column was already at its limit and nothing moved.
        Ctx.Sfx.Play("move");
    }

    public override void DrawUi(UiCanvas ui)
    {
        // Dims the world drawn behind the page.
        ModernScreen.Shade(ui, 0.8f);

        ui.TextShadow("FitRace", 18, 11, 18, UiColors.Text, UiWeight.Bold);
        const string Tagline = "RIDE. RACE. PLAY.";
        float tagsz = ui.Text(Tagline, 20, 34, 6.5f, UiColors.TextDim, UiWeight.Bold);
        // Text returns the width it drew, so the version follows the tagline and the status below
        // follows both.
        float verw = ui.Text("V" + AppUpdates.Current, 26 + tagsz, 34.5f, 5.5f, UiColors.TextDim, UiWeight.SemiBold);

        // The update button is drawn only while its tile is in the top row.
        var update = _rows[FtpRow].FirstOrDefault(t => t.Id == "update");
        if (update is not null) DrawUpdate(ui, update);

        DrawProfile(ui);
        // Shown only while online calls are failing, after the tagline and version.
        if (Ctx.Online.Failing)
            ui.Text(Ctx.Online.Status, 32 + tagsz + verw, 34.5f, 5.5f, UiColors.Bad, UiWeight.SemiBold);

        // Card(id) searches every row and throws if the id is absent. Every id drawn here is added
        // in OnEnter.
        DrawFtp(ui, Card("ftp"));
        DrawWeek(ui, Card("week"));
        DrawRideCard(ui, Card("ride"));
        DrawTrackCard(ui, Card("track"));
        (DateTimeOffset Starts, string Detail, int Riders)? race =
            _nextRace is { StartAt: var s } && s > ServerNow
                ? (s, _nextRace.Terrain >= RideSettings.OldTerrains
                        ? $"{RideSettings.TerrainName(_nextRace.Terrain)} · " +
                          RideSettings.RaceText(_nextRace.Terrain, _nextRace.DistanceKm)
                        : $"{_nextRace.Title} · {_nextRace.DistanceKm} KM", _nextRace.Riders)
                : null;
        // `race` is null unless the known slot starts after ServerNow. Terrains at or above
        // RideSettings.OldTerrains show the terrain name and race text; lower ones show the slot
        // title and distance.
        DrawLive(ui, Card("live"), "LIVE ROAD RACE", race);
        (DateTimeOffset Starts, string Detail, int Riders)? trackRace =
            _nextTrack is { StartAt: var s2 } && s2 > ServerNow
                ? (s2, LiveTrackLobbyScreen.RaceName(_nextTrack), _nextTrack.Riders)
                : null;
        // Likewise null once the track slot has started, which shows the schedule text instead.
        DrawLive(ui, Card("tracklive"), "LIVE TRACK RACE", trackRace);
        DrawFriends(ui, Card("friends"));

        // The sponsor strip fills the band between the live row (ending at Y 104) and the cards
        // (starting at Y 150).
        _sponsor.Draw(ui, Ctx, 16, 107, 448, 40, 1);

        // A pill's highlight compares the raw column, not Selected's clamped one.
        for (int i = 0; i < _rows[PillRow].Count; i++)
            DrawPill(ui, _rows[PillRow][i], _row == PillRow && _col == i);
    }

    /// <summary>
    /// Tile is a record, so `==` would compare values. Reference equality checks that this is the
    /// very tile that is highlighted.
    /// </summary>
    private bool IsSelected(Tile tile) => ReferenceEquals(Selected, tile);
    /// <summary>
    /// Searches all rows, update tile included, and returns the first tile whose id matches.
    /// </summary>
    private Tile Card(string id) => _rows.SelectMany(row => row).First(t => t.Id == id);

    /// <summary>
    /// Local UTC shifted by the offset measured from the road schedule reply.
    /// </summary>
    private DateTimeOffset ServerNow => DateTimeOffset.UtcNow.AddSeconds(_clockOffset);

    /// <summary>
    /// When selected, the tint is drawn as a halo 2 units larger on each side, under the glass
    /// panel.
    /// </summary>
    private void Card(UiCanvas ui, Tile tile, Color tint)
    {
        var r = tile.Box;
        bool sel = IsSelected(tile);
        if (sel) ui.Round(r.X - 2, r.Y - 2, r.W + 4, r.H + 4, 11, tint);
        ui.Panel(r.X, r.Y, r.W, r.H, 9, sel ? UiColors.GlassLight : UiColors.Glass);
    }

    /// <summary>
    /// Draws the FTP card with its highlight halo and glass panel.
    /// </summary>
    private void DrawFtp(UiCanvas ui, Tile tile)
    {
        var r = tile.Box;
        bool sel = IsSelected(tile);
        if (sel) ui.Round(r.X - 2, r.Y - 2, r.W + 4, r.H + 4, 9, UiColors.Accent);
        ui.Panel(r.X, r.Y, r.W, r.H, 7, sel ? UiColors.GlassLight : UiColors.Glass);

        var ftp = Ctx.Ftp;
        ui.Text("YOUR FTP", r.X + 10, r.Y + 4, 5.5f, UiColors.TextDim, UiWeight.Bold);
        float num = ui.Text($"{Ctx.Online.Profile.Ftp} W", r.X + 10, r.Y + 10.5f, 10f, UiColors.Text, UiWeight.Bold);
        // "TEST" and "RIDES" mean FTP is set automatically. Otherwise a positive RidesLeft counts
        // down ("AUTO IN 1 RIDE", "AUTO IN 3 RIDES"), and zero means the user set it.
        string note = ftp.Source switch
        {
            "TEST" => "AUTO · FROM YOUR TEST",
            "RIDES" => "AUTO · FROM YOUR RIDES",
            _ => ftp.RidesLeft > 0 ? $"AUTO IN {ftp.RidesLeft} RIDE{(ftp.RidesLeft == 1 ? "" : "S")}" : "SET BY YOU",
        };

        // Power per kilo sits beside the figure, and the note's slot narrows by whatever that takes.
        float perKiloW = ui.Text($"{PlayerProfile.PerKilo(Ctx.Online.Profile.Ftp, Ctx.Online.Profile.Weight)} W/KG",
            r.X + 14 + num, r.Y + 13, 6f, UiColors.Text, UiWeight.Bold);

        // The chip is at least 62 wide, or its text width plus 16, and sits 5 units in from the
        // card's right edge.
        float chipW = Math.Max(62, ui.Measure("FTP TEST ›", 6.5f, UiWeight.Bold) + 16), chipX = r.X + r.W - chipW - 5;
        // The note gets the room between the end of the W/KG text and 6 units before the chip.
        float noteMax = chipX - 6 - (r.X + 22 + num + perKiloW);
        // The full note is drawn if it fits. Otherwise, above 24 units, automatic FTP shows just
        // "AUTO" and manual FTP shows the note cut to fit. At 24 or less nothing is drawn.
        if (ui.Measure(note, 6, UiWeight.SemiBold) <= noteMax)
            ui.Text(note, r.X + 22 + num + perKiloW, r.Y + 13, 6, ftp.Auto ? UiColors.Good : UiColors.TextDim, UiWeight.SemiBold);
        else if (noteMax > 24)
            ui.Text(ftp.Auto ? "AUTO" : ui.Fit(note, noteMax, 6, UiWeight.SemiBold),
                r.X + 22 + num + perKiloW, r.Y + 13, 6, ftp.Auto ? UiColors.Good : UiColors.TextDim, UiWeight.SemiBold);

        // The radius is half the height, so the chip is a pill.
        ui.Round(chipX, r.Y + 5, chipW, r.H - 10, (r.H - 10) / 2, sel ? UiColors.Accent : UiColors.AccentDark);
        ui.Text("FTP TEST ›", chipX + chipW / 2, r.Y + 8.5f, 6.5f, Color.White, UiWeight.Bold, UiAlign.Center);
    }

    private void DrawRideCard(UiCanvas ui, Tile tile)
    {
        var r = tile.Box;
        // Card draws the halo and panel in the accent tint.
        Card(ui, tile, UiColors.Accent);
        ui.Text("OPEN ROAD", r.X + 10, r.Y + 10, 6.5f, UiColors.Accent, UiWeight.Bold);
        ui.Text("Ride", r.X + 10, r.Y + 18, 22, UiColors.Text, UiWeight.Bold);
        var settings = RideSettings.Load(Ctx.Settings);
        // Climb takes priority. Next, any terrain with a circuit counts as city laps, and
        // everything else as countryside.
        string mode = settings.Climb ? "UP THE GREAT CLIMB"
                    : Circuits.For(settings.Terrain) is not null ? "LAPS OF A GREAT CITY"
                    : "THROUGH THE COUNTRYSIDE";
        ui.Text(mode, r.X + 10, r.Y + 50, 6f, UiColors.TextDim, UiWeight.SemiBold);
        // Terrain names are indexed by the terrain's enum value.
        ui.Text($"{settings.GoalText} · {RideSettings.TerrainNames[(int)settings.Terrain]}",
            r.X + 10, r.Y + 61, 6.5f, UiColors.Text, UiWeight.SemiBold);
        // The round play button centred 24 in from the right, halfway down the upper part of the
        // card.
        float pillR = 13, pcx = r.X + r.W - 24, pcy = r.Y + 30;
        bool sel = IsSelected(tile);
        ui.Circle(pcx, pcy, pillR, sel ? UiColors.Accent : UiColors.AccentDark);
        ui.Text("▶", pcx + 1, pcy - 6.5f, 11, Color.White, UiWeight.Bold, UiAlign.Center);
    }

    private void DrawTrackCard(UiCanvas ui, Tile tile)
    {
        var r = tile.Box;
        // The track card's own purple replaces the accent for the label, halo and play button.
        var hi = new Color(176, 120, 255);
        Card(ui, tile, hi);
        ui.Text("VELODROME", r.X + 10, r.Y + 10, 6.5f, hi, UiWeight.Bold);
        ui.Text("Track", r.X + 10, r.Y + 18, 22, UiColors.Text, UiWeight.Bold);
        ui.Text("250 M OF BOARDS AND BANKED BENDS", r.X + 10, r.Y + 50, 6f,
            UiColors.TextDim, UiWeight.SemiBold);
        var ts = Games.Velodrome.TrackSettings.Load(Ctx.Settings);
        // The best time is stored in milliseconds under a key derived from the track settings. It
        // is shown only when positive and not in bunch mode, and is converted to seconds for
        // TrackTime.
        int bestMs = Ctx.Settings.GetInt(Games.Velodrome.TrackSetupScreen.BestKey(ts), 0);
        ui.Text(bestMs > 0 && !ts.Bunch
                ? $"{ts.Title} · BEST {Games.Velodrome.TrackScreen.TrackTime(bestMs / 1000.0)}"
                : ts.Title,
            r.X + 10, r.Y + 61, 6.5f, UiColors.Text, UiWeight.SemiBold);
        float pillR = 13, pcx = r.X + r.W - 24, pcy = r.Y + 30;
        bool sel = IsSelected(tile);
        ui.Circle(pcx, pcy, pillR, sel ? hi : new Color(96, 60, 150));
        ui.Text("▶", pcx + 1, pcy - 6.5f, 11, Color.White, UiWeight.Bold, UiAlign.Center);
    }

    /// <summary>The countdown to the next live race, or the schedule when none is known.</summary>
    private void DrawLive(UiCanvas ui, Tile tile, string label, (DateTimeOffset Starts, string Detail, int Riders)? next)
    {
        // Draws the panel of a live race tile, haloed in the live colour when selected.
        var r = tile.Box;
        bool sel = IsSelected(tile);
        if (sel) ui.Round(r.X - 2, r.Y - 2, r.W + 4, r.H + 4, 9, UiColors.Live);
        ui.Panel(r.X, r.Y, r.W, r.H, 7, sel ? UiColors.GlassLight : UiColors.Glass);

        // The dot pulses—present, but not pleading.
        float dot = 0.6f + 0.4f * MathF.Sin((float)Ctx.Time * 4);
        // The dot's alpha is 0.6 ± 0.4, so it swings between 0.2 and 1.0 at 4 radians per second.
        ui.Circle(r.X + 11, r.Y + 9.5f, 2.6f, UiColors.Live * dot);
        ui.Text(label, r.X + 18, r.Y + 6, 6.5f, UiColors.Live, UiWeight.Bold);
        ui.Text("›", r.X + r.W - 9, r.Y + 9, 11f, UiColors.TextFaint, UiWeight.Bold, UiAlign.Right);

        if (next is { } n)
        {
            // Time left to the start, measured against server time rather than the device clock.
            var left = n.Starts - ServerNow;
            // Rounds up and never goes below 0: 61.2 seconds left shows 62, drawn as "1:02".
            var shown = TimeSpan.FromSeconds(Math.Max(0, Math.Ceiling(left.TotalSeconds)));
            var riders = n.Riders == 1 ? "1 SIGNED UP" : $"{n.Riders} SIGNED UP";
            // The rider count is drawn only if it and the label together fit within the tile width
            // minus 40.
            if (ui.Measure(label, 6.5f, UiWeight.Bold) + ui.Measure(riders, 6, UiWeight.SemiBold) < r.W - 40)
                ui.Text(riders, r.X + r.W - 20, r.Y + 6, 6, UiColors.TextDim, UiWeight.SemiBold, UiAlign.Right);
            // Minutes come from TotalMinutes, so 75 minutes shows "75:00" rather than wrapping at
            // the hour.
            float cw = ui.Text($"{(int)shown.TotalMinutes}:{shown.Seconds:00}", r.X + 10, r.Y + 15, 11,
                UiColors.Text, UiWeight.Bold);
            // The detail is cut to fit the room left after the countdown's measured width.
            ui.Text(ui.Fit(n.Detail, r.W - 52 - cw, 7, UiWeight.Bold), r.X + 18 + cw, r.Y + 18.5f, 7,
                UiColors.TextDim, UiWeight.Bold);
        }
        else
        {
            // Nothing is known—say so plainly, instead of dancing a spinner.
            string state = Ctx.Online.Enabled ? "RIDERS ANYWHERE" : "ONLINE IS OFF";
            // The returned width of the schedule line decides whether the state text also fits on
            // the right.
            if (ui.Text("EVERY 15 MINUTES", r.X + 10, r.Y + 17, 8f, UiColors.Text, UiWeight.Bold)
                + ui.Measure(state, 6, UiWeight.SemiBold) < r.W - 36)
                ui.Text(state, r.X + r.W - 20, r.Y + 19, 6, UiColors.TextDim, UiWeight.SemiBold, UiAlign.Right);
        }
    }

    /// <summary>
    /// Draws the friends tile in gold with the group code or a prompt to set one.
    /// </summary>
    private void DrawFriends(UiCanvas ui, Tile tile)
    {
        var r = tile.Box;
        var tint = UiColors.Gold;
        bool sel = IsSelected(tile);
        if (sel) ui.Round(r.X - 2, r.Y - 2, r.W + 4, r.H + 4, 9, tint);
        ui.Panel(r.X, r.Y, r.W, r.H, 7, sel ? UiColors.GlassLight : UiColors.Glass);
        ui.Text("RIDE WITH FRIENDS", r.X + 10, r.Y + 6, 6.5f, tint, UiWeight.Bold);
        ui.Text("›", r.X + r.W - 9, r.Y + 9, 11f, UiColors.TextFaint, UiWeight.Bold, UiAlign.Right);
        var p = Ctx.Online.Profile;
        string who = p.HasGroup ? "GROUP " + p.Group : "SET A GROUP CODE";
        ui.Text(ui.Fit(who, r.W - 30, 8, UiWeight.Bold), r.X + 10, r.Y + 16.5f, 8, UiColors.Text, UiWeight.Bold);
    }

    /// <summary>A pulsing button at the top of the screen, and one tile in the grid, so the pad can reach it.</summary>
    private void DrawUpdate(UiCanvas ui, Tile tile)
    {
        // Draws the update button; it sits in the grid so the pad can reach it.
        var r = tile.Box;
        bool sel = IsSelected(tile);
        // Alpha swings between 0.1 and 0.6. The halo is always drawn, white while selected.
        float pulse = 0.35f + 0.25f * MathF.Sin((float)Ctx.Time * 3);
        ui.Round(r.X - 2, r.Y - 2, r.W + 4, r.H + 4, r.H / 2 + 2, (sel ? Color.White : UiColors.Accent) * pulse);
        ui.Round(r.X, r.Y, r.W, r.H, r.H / 2, sel ? UiColors.Accent : UiColors.AccentDark);
        ui.Text("UPDATE TO " + Ctx.Updates.Latest?.Version + " ›", r.X + r.W / 2, r.Y + 4.5f, 6.5f, Color.White, UiWeight.Bold, UiAlign.Center);
    }

    /// <summary>
    /// Static because everything it needs is in the tile and the flag.
    /// </summary>
    private static void DrawPill(UiCanvas ui, Tile tile, bool selected)
    {
        var r = tile.Box;
        ui.Round(r.X, r.Y, r.W, r.H, r.H / 2, selected ? UiColors.Accent : UiColors.Glass);
        // Takes the text after the first colon. An id with no colon gives IndexOf −1 + 1 = 0, so
        // the whole id.
        var label = tile.Id[(tile.Id.IndexOf(':') + 1)..];
        ui.Text(label, r.X + r.W / 2, r.Y + 4.5f, 6.5f, selected ? Color.White : UiColors.Text, UiWeight.Bold, UiAlign.Center);
    }

    /// <summary>
    /// Draws the profile pill, which is not part of the grid and so is never highlighted.
    /// </summary>
    private void DrawProfile(UiCanvas ui)
    {
        var r = _profileTile.Box;
        var p = Ctx.Online.Profile;
        ui.Round(r.X, r.Y, r.W, r.H, r.H / 2, UiColors.Glass);
        // The level from FTP indexes both LiveLevels.Colors and LiveLevels.Names.
        int lvl = LiveLevels.LevelFor(p.Ftp);
        var picture = Ctx.Online.Avatars.Texture(Ctx.Graphics, p.Avatar);
        // With an avatar, the level is a small badge on its corner. Without one, a larger level
        // circle takes the avatar's place.
        if (picture is not null)
        {
            PelveRen.Arcade.Online.AvatarDrawing.Avatar(ui, picture, r.X + 3, r.Y + 3, 20, Color.White, p.Name);
            ui.Circle(r.X + 21, r.Y + 20, 4.5f, LiveLevels.Colors[lvl]);
            ui.Text(LiveLevels.Names[lvl], r.X + 21, r.Y + 17, 5, Color.Black * 0.8f, UiWeight.Bold, UiAlign.Center);
        }
        else
        {
            ui.Circle(r.X + 13, r.Y + 13, 9.5f, LiveLevels.Colors[lvl]);
            ui.Text(LiveLevels.Names[lvl], r.X + 13, r.Y + 7.5f, 9, Color.Black * 0.8f, UiWeight.Bold, UiAlign.Center);
        }
        // The name is cut to leave room for the flag and the arrow.
        string who = ui.Fit(p.HasName ? p.Name : "SET UP YOUR PROFILE", r.W - 56f, 7.5f, UiWeight.Bold);
        float whoW = ui.Text(who, r.X + 28, r.Y + 5, 7.5f, UiColors.Text, UiWeight.Bold);
        // The flag follows the drawn width of the name.
        Flags.Flag(ui, p.Country, r.X + 28 + whoW + 5, r.Y + 5.5f, 7.5f);
        float sx = r.X + 28;
        // Each indicator moves X on by its label width plus 12: 6 before the text and 6 after.
        foreach (var (label, on) in new[] { ("TRAINER", Ctx.Hub.TrainerConnected),
                                            ("CONTROLLER", Ctx.Hub.ControllerConnected),
                                            ("HR", Ctx.Hub.HeartRateMonitor is not null) })
        {
            ui.Circle(sx + 2, r.Y + 18.5f, 1.8f, on ? UiColors.Good : UiColors.TextFaint);
            sx += 6 + ui.Text(label, sx + 6, r.Y + 15.5f, 5.5f, on ? UiColors.Text : UiColors.TextDim, UiWeight.SemiBold) + 6;
        }
        ui.Text("›", r.X + r.W - 10, r.Y + 7, 9, UiColors.TextFaint, UiWeight.Bold, UiAlign.Right);
    }

    /// <summary>The week at a glance: how far the goal is along, and the streak.</summary>
    private void DrawWeek(UiCanvas ui, Tile tile)
    {
        // Draws the weekly goal card, haloed in the live colour when selected.
        var r = tile.Box;
        bool sel = IsSelected(tile);
        if (sel) ui.Round(r.X - 2, r.Y - 2, r.W + 4, r.H + 4, 9, UiColors.Live);
        ui.Panel(r.X, r.Y, r.W, r.H, 7, sel ? UiColors.GlassLight : UiColors.Glass);

        var training = Ctx.Training;
        var goal = training.Goal;
        // The week is based on the device's local date, not UTC.
        var today = DateOnly.FromDateTime(DateTime.Now);
        var week = training.Week(today);
        ui.Text("THIS WEEK", r.X + 10, r.Y + 4, 5.5f, UiColors.TextDim, UiWeight.Bold);
        // With no goal, the card shows rides and minutes and an invitation, then returns before
        // any progress bar is drawn.
        if (goal.Kind == GoalKind.None)
        {
            ui.Text($"{week.Rides} RIDE{(week.Rides == 1 ? "" : "S")}  ·  {week.Minutes:0} MIN",
                r.X + 10, r.Y + 11, 10, UiColors.Text, UiWeight.Bold);
            ui.Text("SET A WEEKLY GOAL ›", r.X + r.W - 10, r.Y + 13, 6, UiColors.Live,
                UiWeight.Bold, UiAlign.Right);
            return;
        }

        // Progress in the goal's own unit, drawn with no decimals.
        double done = goal.Of(week);
        bool met = done >= goal.Amount;
        // Any kind other than rides or minutes is shown in kilometres.
        string unit = goal.Kind switch { GoalKind.Rides => "RIDES", GoalKind.Minutes => "MIN", _ => "KM" };
        float fw = ui.Text($"{done:0}/{goal.Amount}", r.X + 10, r.Y + 10.5f, 10,
            met ? UiColors.Good : UiColors.Text, UiWeight.Bold);
        ui.Text(unit, r.X + 13 + fw, r.Y + 13, 6, UiColors.TextDim, UiWeight.SemiBold);

        // Text and colour both depend on the streak: gold when positive, with "GOAL MET!" shown
        // only when there is no streak yet.
        int streak = training.WeekStreak(today);
        ui.Text(streak <= 0 ? (met ? "GOAL MET!" : "STREAK: MEET IT THIS WEEK")
                            : $"{streak} WEEK{(streak == 1 ? "" : "S")} IN A ROW",
            r.X + r.W - 10, r.Y + 5, 6, streak > 0 ? UiColors.Gold : UiColors.TextDim,
            UiWeight.Bold, UiAlign.Right);
        // The bar starts 92 in and is 118 wide on the 220 wide card.
        float bx = r.X + 92, bw = r.W - 102, by = r.Y + 15;
        ui.Round(bx, by, bw, 4, 2, Color.White * 0.12f);
        // The fill fraction is clamped to 0..1 and kept at least 4 wide. 3 of 5 rides fills 0.6 ×
        // 118 = 70.8.
        ui.Round(bx, by, Math.Max(4, bw * (float)Math.Clamp(done / goal.Amount, 0, 1)), 4, 2,
            met ? UiColors.Good : UiColors.Live);
    }
}

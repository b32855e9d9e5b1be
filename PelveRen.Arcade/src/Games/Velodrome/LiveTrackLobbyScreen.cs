/*
 * Runs the lobby for online track races: it lists the coming scheduled slots from the server, lets
 * the rider sign up for one or look for a race at once, and replaces itself with a TrackScreen a
 * few seconds before the start. Update drives two polling loops, each with at most one task in
 * flight: a schedule fetch every 5 s while choosing from the list, and a TrackSignup or TrackFind
 * poll every 2 s while waiting. Both replies reset the estimate of the server's clock. A
 * KeepAlive, built with a two-second interval, is given a factory that issues the same signup or
 * find request, but only while no live match is open. _mode picks which menu BuildMenu makes and
 * which panel DrawUi draws, and _handedOver tells OnExit to leave the live link and the membership
 * to the ride.
 */
using PelveRen.Arcade.Engine;
using PelveRen.Arcade.Hud;
using PelveRen.Arcade.Menu;
using PelveRen.Arcade.Online;

namespace PelveRen.Arcade.Games.Velodrome;

/// <summary>
/// Live track racing: a scheduled slot every 15 minutes (:05, :20, :35, :50 past the hour),
/// every slot the same for every rider. Sign up for one and warm up; 30 s before
/// the start the races are made, strongest together, and anyone left over rides the other
/// track. „Race now“ races whoever is looking for the same race at once. The server
/// sets the clock: everyone sees the same start time.
/// </summary>
public sealed class LiveTrackLobbyScreen : ModernScreen
{
    /// <summary>
    /// The order here is the order of the EVENT choice, and its indices are what the menu's
    /// selection maps back to; an event missing from this array is replaced on entry.
    /// </summary>
    private static readonly TrackEvent[] Events =
        { TrackEvent.Pursuit, TrackEvent.TeamPursuit, TrackEvent.Scratch, TrackEvent.Elimination };

    /// <summary>
    /// Choosing shows the menu to pick a race, LookingNow polls TrackFind, and SignedUp polls
    /// TrackSignup for one scheduled slot.
    /// </summary>
    private enum Mode { Choosing, LookingNow, SignedUp }

    /// <summary>
    /// Seconds between match polls while waiting, measured on Ctx.Time.
    /// </summary>
    private const double PollSeconds = 2;
    private const double HandOverSeconds = 8; // hand the ride to the track this long before the start
    /// <summary>
    /// Seconds between schedule fetches while choosing from the list; setting _nextSchedule to 0
    /// forces a fetch on the next frame.
    /// </summary>
    private const double ScheduleSeconds = 5;
    /// <summary>
    /// Sign-up refuses, and the list drops, any slot this close to its start.
    /// </summary>
    private const double CloseSeconds = 30;

    private TrackSettings _settings;
    private OptionsMenu _menu;
    private Mode _mode = Mode.Choosing;
    /// <summary>Set once this lobby has handed the ride to the track: the lobby's own
    /// belongings end when this screen does, so everything goes to the ride instead.</summary>
    private bool _handedOver;

    /// <summary>
    /// In-flight signup or find request; null when none is pending, so that no second poll starts.
    /// </summary>
    private Task<TrackMatchState> _call;
    private Task<List<TrackSlot>> _scheduleCall;
    /// <summary>
    /// Upcoming slots, earliest first; the menu's first rows are built from this list, so a menu
    /// index below its count is also an index into it.
    /// </summary>
    private List<TrackSlot> _slots = new();

    private TrackSlot _race;
    /// <summary>
    /// Wall-clock time the pending match poll was sent, used to credit half the round trip to
    /// _offset.
    /// </summary>
    private DateTime _asked;
    private DateTime _scheduleAsked;
    private double _nextPoll, _nextSchedule;
    /// <summary>
    /// Added to the local UTC clock by ServerNow, so every countdown and cutoff is measured on the
    /// server's clock.
    /// </summary>
    private double _offset;                 // server minus our clock, seconds

    private TrackMatchState _state;
    private LiveTrack _live;
    private string _error;

    private DateTimeOffset? _pick;          // the slot to point at once the schedule arrives
    private bool _groupOnly;                // race only those looking at the same time with your group's code
    private KeepAlive _keepAlive;           // keeps the presence row (and the slot's count) fresh
    private readonly SponsorStrip _sponsor = new("app");

    /// <summary>The group's code while „My group“ is on, else null.</summary>
    private string Group =>
        _groupOnly && Online.Profile.HasGroup ? Online.Profile.Group : null;

    /// <summary>Race now: start whoever is looking for the same race, whoever it is.</summary>
    private readonly bool _raceNow;

    /// <summary>
    /// pick selects a slot to put the cursor on once the schedule contains it; raceNow swaps the
    /// slot list for the find-a-race menu.
    /// </summary>
    public LiveTrackLobbyScreen(DateTimeOffset? pick = null, bool raceNow = false)
    {
        _raceNow = raceNow;
        _pick = pick;
    }

    public override void DrawHighRes(Microsoft.Xna.Framework.Graphics.GraphicsDevice device, Microsoft.Xna.Framework.Rectangle area)
        => VelodromeWorld.Get(device).Draw(area);
    protected override void UpdateWorld(float dt) => VelodromeWorld.Get(Ctx.Graphics).Update(Ctx.Time, dt);

    private OnlineService Online => Ctx.Online;
    /// <summary>
    /// Example: _offset = 2.5 means the server's clock runs 2.5 s ahead, so a start stamped
    /// 12:20:00 counts down to zero at 12:19:57.5 local time.
    /// </summary>
    private DateTimeOffset ServerNow => DateTimeOffset.UtcNow.AddSeconds(_offset);
    private bool Bunch => _settings.Event is TrackEvent.TeamPursuit
                       or TrackEvent.Scratch or TrackEvent.Elimination;
    /// <summary>
    /// Elimination asks for distance 0, so its find requests don't depend on the distance setting.
    /// </summary>
    private int Km => _settings.Event == TrackEvent.Elimination ? 0 : _settings.Km;

    /// <summary>Signed up and nobody else has arrived: the race happens against the rest.</summary>
    private bool Alone => _mode == Mode.SignedUp && _state is { MatchId: not null, Players: not null } m
                          && m.Players.Count < 2;

    public override void OnEnter()
    {
        // The event is checked against Events before the menu reads it.
        _settings = TrackSettings.Load(Ctx.Settings); // the one the rest of track racing uses

        // An old or foreign event would have no menu row: fall back to pursuit.
        if (!Array.Exists(Events, eType => eType == _settings.Event))
        {
            // Resets the distance together with the event, so the DISTANCE row shows a value
            // pursuit offers.
            _settings.Event = TrackEvent.Pursuit;
            _settings.Metres = 4000;
        }

        // Presence, independent of the poll: holds the join open while the rider reads the
        // slots and heartbeats the signed-up row so the lobby count sees it.
        _keepAlive = new KeepAlive(TimeSpan.FromSeconds(2), () => _live == null
            ? _mode == Mode.SignedUp && _race is { } r
                ? Online.TrackSignup(r.StartAt, _settings.Ftp)
                : _mode == Mode.LookingNow
                    ? Online.TrackFind((int)_settings.Event, Km, _settings.Ftp, Group)
                    : null
            : null);
        // Built only after _settings is loaded and corrected, because the EVENT and DISTANCE rows
        // read it.
        BuildMenu();
    }

    public override void OnExit()
    {
        // The KeepAlive is disposed in every case, handed over or not; its factory already stops
        // sending once _live is set.
        _keepAlive?.Dispose();
        if (_handedOver) return; // the ride owns those resources now
        _live?.Dispose();
        // Choosing means nothing was joined, so only a sign-up or a search is left here.
        if (_mode != Mode.Choosing) Online.TrackLeave();
    }

    /// <summary>
    /// Elimination has no distance, so its name is the title alone; other events add the
    /// kilometres.
    /// </summary>
    public static string RaceName(TrackSlot slot)
        => slot.Event == (int)TrackEvent.Elimination ? slot.Title : $"{slot.Title} {slot.Km} KM";

    /// <summary>
    /// Shows the slot's start in the device's local time zone, as 24-hour "HH:mm".
    /// </summary>
    private static string Clock(DateTimeOffset at) => at.ToLocalTime().ToString("HH:mm");

    private string Countdown(DateTimeOffset at)
    {
        // Rounds up and never goes below zero: 75.2 s left becomes 76 s, shown as "1:16", and a
        // start already past shows "0:00".
        var t = TimeSpan.FromSeconds(Math.Max(0, Math.Ceiling((at - ServerNow).TotalSeconds)));
        // Minutes are not wrapped at 60, so a slot 65 minutes away reads "65:00".
        return $"{(int)t.TotalMinutes}:{t.Seconds:00}";
    }

    /// <summary>
    /// selected is the row to keep the cursor on; callers pass _menu.Selected so that a rebuild
    /// does not move the cursor.
    /// </summary>
    private void BuildMenu(int selected = 0)
    {
        var s = _settings;
        var items = new List<MenuItem>();

        if (_mode == Mode.Choosing && !_raceNow)
        {
            // Each row captures its own slot, and Value is a lambda, so the countdown is worked
            // out again every time the row is drawn.
            foreach (var slot in _slots)
                items.Add(new MenuItem($"{Clock(slot.StartAt)}  {RaceName(slot)}")
                {
                    Value = () => slot.Riders > 0
                        ? $"IN {Countdown(slot.StartAt)}  ·  {slot.Riders} IN"
                        : $"IN {Countdown(slot.StartAt)}",
                    Activate = () => SignUp(slot),
                    Hint = "SIGN UP, THEN WARM UP UNTIL THE START",
                });

            // With no slots yet, a placeholder row keeps the list from being empty and shows
            // "OFFLINE" when online play is off.
            if (_slots.Count == 0)
                items.Add(new MenuItem("FINDING THE NEXT RACES")
                {
                    Value = () => Online.Enabled ? "…" : "OFFLINE",
                    Hint = "ONE EVERY 15 MINUTES, 5 PAST THE QUARTER",
                });

            items.Add(new MenuItem("RACE NOW")
            {
                Value = () => "ANY TIME",
                Activate = () => Ctx.Screens.Push(new LiveTrackLobbyScreen(raceNow: true)),
                Hint = "CAN'T WAIT? RACE WHOEVER IS LOOKING FOR THE SAME RACE RIGHT NOW",
            });
            items.Add(new MenuItem("RIDE WITH FRIENDS") { Activate = () => Ctx.Screens.Push(new FriendsScreen()),
                Hint = "YOUR GROUP CODE: MEET YOUR FRIENDS AND START A RACE FOR ALL OF YOU" });
            items.Add(new MenuItem("YOUR PROFILE") { Activate = () => Ctx.Screens.Push(new ProfileScreen()) });
        }
        else if (_mode == Mode.Choosing)
        {
            // The race-now lobby: the rider sets event, distance and group before searching, and
            // StartLooking saves those settings.
            items.Add(new MenuItem("FIND A RACE") { Activate = StartLooking,
                Hint = "RIDERS LOOKING FOR THE SAME RACE RIGHT NOW" });
            // Change flips the group filter only when the profile has a group; without one it
            // always ends false, and Activate opens the profile so the rider can set a group.
            items.Add(new MenuItem("WITH") { Value = () => Group == null ? "ANYONE" : "MY GROUP: " + Group,
                Change = _ => _groupOnly = !_groupOnly && Online.Profile.HasGroup,
                Activate = () => { if (!Online.Profile.HasGroup) Ctx.Screens.Push(new ProfileScreen()); },
                Hint = Online.Profile.HasGroup
                    ? "MY GROUP: ONLY RIDERS WITH YOUR GROUP CODE (FRIENDS, A CLUB) - ALL LOOKING AT THE SAME TIME"
                    : "FOR A RACE AMONG FRIENDS, SET THE SAME GROUP CODE IN YOUR PROFILES" + (Ctx.TouchFirst ? " (TAP)" : " (ENTER)") });
            items.Add(MenuItem.Choice("EVENT", Events.Select(e => TrackSettings.EventNames[(int)e]).ToArray(),
                () => Array.IndexOf(Events, s.Event), i =>
            {
                // Events[i] maps the choice index back, because the names were built in the same
                // order.
                s.Event = Events[i];
                // Keeps the distance if the new event offers it; otherwise uses the event's
                // default.
                if (!Array.Exists(s.Distances, d => d == s.Metres)) s.Metres = s.DefaultMetres;
                // Rebuilt because the DISTANCE row depends on the event (elimination has none),
                // keeping the cursor where it is.
                BuildMenu(_menu.Selected);
            }, preview: true));
            if (s.Event != TrackEvent.Elimination)
                items.Add(MenuItem.Choice("DISTANCE", () => s.Distances.Select(TrackSettings.DistanceText).ToArray(),
                    () => Array.IndexOf(s.Distances, s.Metres), i => s.Metres = s.Distances[i],
                    value: () => s.Distance));
        }
        else
        {
            // While waiting both rows step back: the first returns to choosing and the second
            // saves and closes the screen.
            items.Add(new MenuItem(_mode == Mode.SignedUp ? "CHANGE RACE" : "STOP LOOKING") { Activate = StopLooking });
            items.Add(new MenuItem("LEAVE LOBBY") { Activate = Leave });
        }

        // Every branch adds at least two rows, so the clamp's upper bound is never negative.
        _menu = new OptionsMenu(items) { Selected = Math.Clamp(selected, 0, items.Count - 1), RowHeight = 14 };
    }

    private bool CanRace()
    {
        // Online must be on and the profile must have a name; otherwise the reason goes into
        // _error and the race is not joined.
        if (Online.Enabled && Online.Profile.HasName) return true;
        // A one-line note, like the others (no speech box).
        _error = Online.Enabled ? "SET YOUR NAME FIRST (YOUR PROFILE)" : "ONLINE IS OFF";
        return false;
    }

    private void SignUp(TrackSlot slot)
    {
        if (!CanRace()) return;
        // Example: a slot at 12:20:00 with the server at 12:19:35 is 25 s away, at or under 30, so
        // it is refused.
        if ((slot.StartAt - ServerNow).TotalSeconds <= CloseSeconds)
        {
            _error = "SIGN-UP HAS CLOSED"; // the race is made; the next one is seconds away
            return;
        }
        Begin(Mode.SignedUp, slot);
    }

    private void StartLooking()
    {
        if (CanRace())
        {
            _settings.Save(Ctx.Settings); // only joining a race keeps the rider's settings
            Begin(Mode.LookingNow, null);
        }
    }

    /// <summary>
    /// Shared entry into a waiting mode: _race is the signed-up slot, or null while looking now.
    /// </summary>
    private void Begin(Mode mode, TrackSlot race)
    {
        _mode = mode;
        _race = race;
        // The old match state is cleared because Alone and the hand-over checks read it; a stale
        // match must not start the new wait.
        _state = null;
        _error = null;
        _nextPoll = 0; // ask at once
        BuildMenu();
    }

    /// <summary>
    /// Returns to choosing from either waiting mode: drops any open live link and leaves the
    /// server-side sign-up or search.
    /// </summary>
    private void StopLooking()
    {
        _mode = Mode.Choosing;
        _race = null;
        _state = null;
        _live?.Dispose();
        _live = null;
        Online.TrackLeave();
        _nextSchedule = 0; // the schedule may have moved while we waited
        BuildMenu();
    }

    private void Leave()
    {
        // Settings are saved on the way out, whatever was chosen.
        _settings.Save(Ctx.Settings);
        Ctx.Screens.Pop();
    }

    public override void Update(float dt)
    {
        UpdateWorld(dt);
        // Called every frame; the KeepAlive is told the screen is still running.
        _keepAlive?.Touch();
        // Back steps down one level: from waiting back to choosing, and from choosing out of the
        // lobby.
        if (Ctx.Input.Pressed(InputAction.Back))
        {
            if (_mode != Mode.Choosing) StopLooking();
            else Leave();
            return;
        }

        // The menu is updated first so a row activated this frame (sign-up, stop) has already
        // changed _mode before the checks below.
        _menu.Update(Ctx);
        UpdateSchedule();
        if (_mode == Mode.Choosing) return; // the schedule shows the next races; join one from there

        // Copied to a local so the completed task can be read after _call is cleared for the next
        // poll.
        var call = _call;
        if (call != null && call.IsCompleted)
        {
            _call = null;
            // A failed or null reply keeps the old state and only shows the retry note. Worked
            // offset: if the server's stamp reads 10 s ahead of the local clock when the reply is
            // handled and the request took 0.4 s, _offset becomes 10.2.
            if (call.IsCompletedSuccessfully && call.Result is { } state)
            {
                // The request took time even though the handshake is instant: credit half
                // of the round trip so our clock reads the server's present.
                _offset = (state.ServerNow - DateTimeOffset.UtcNow).TotalSeconds
                          + (DateTime.UtcNow - _asked).TotalSeconds / 2;
                _state = state;
                _error = null;
                // A live link is opened once per match, never for a lone rider, and only if the
                // channel opens; if it doesn't, the next poll reply tries again.
                if (state.MatchId is { } matchId && _live == null && !Alone
                    && Online.OpenChannel(LiveTrack.ChannelName(matchId)) is { } channel)
                    _live = new LiveTrack(state, channel, _offset, Online.Profile.PlayerId);
            }
            else if (_mode != Mode.Choosing) _error = "NO CONNECTION - TRYING AGAIN";
        }

        // The live race positions carry the start; while waiting, only the start time.
        if (_live is { } live)
        {
            // When the start is 8 s or less away, the lobby hands over: _handedOver keeps OnExit
            // from disposing the live link the ride now uses.
            if (live.SecondsToStart <= HandOverSeconds)
            {
                _handedOver = true;
                FriendsScreen.Returning = false;
                // The ride gets settings built from the match and the lobby's settings, with seed
                // 1 when the match has none.
                Ctx.Screens.Replace(new TrackScreen(live.Settings(_settings),
                    live.Match.Seed ?? 1, live));
            }
            // While a live link exists, polling stops; the countdown comes from the link.
            return;
        }

        // Everyone else left before the start: the race goes ahead alone against the robots.
        if (Alone && _state is { StartAt: { } loneStart })
        {
            // Same 8 s cutoff as a live match, but measured with the server offset against the
            // state's start time.
            if ((loneStart - ServerNow).TotalSeconds <= HandOverSeconds)
            {
                _handedOver = true;
                Online.TrackLeave(); // no match will ever fill this race
                // No live link is passed: the ride runs with settings built from the state and a
                // seed of 1 when none was sent.
                Ctx.Screens.Replace(new TrackScreen(LiveTrack.SettingsFor(_state, _settings),
                    _state.Seed ?? 1));
            }
            return;
        }

        // Signed up but the start has gone by (time in hand for the next poll): look again.
        if (_race != null && _state != null
                          && (_race.StartAt - ServerNow).TotalSeconds < HandOverSeconds + 12)
        {
            // Reached only with no live link and not alone. The cutoff is 8 + 12 = 20 s: with a
            // start at 12:05:00 and the server at 12:04:41, 19 s is left, so the rider goes back
            // to choosing.
            StopLooking();
            _error = "YOU MISSED THE START - TRY THE NEXT ONE";
            return;
        }

        // Re-ask all the time: a signed-up rider learns who else the races are made from,
        // a searching rider learns that someone has joined the group.
        if (_call == null && Ctx.Time >= _nextPoll)
        {
            // The next poll is timed from when this one is sent, not from when its reply arrives.
            _nextPoll = Ctx.Time + PollSeconds;
            _asked = DateTime.UtcNow;
            // The same request the KeepAlive sends: TrackSignup for a slot, TrackFind with event,
            // distance, power and group while looking now.
            _call = _race != null
                ? Online.TrackSignup(_race.StartAt, _settings.Ftp)
                : Online.TrackFind((int)_settings.Event, Km, _settings.Ftp, Group);
        }
    }

    /// <summary>Asks the coming races now and then, and points the cursor at yours once
    /// it appears.</summary>
    private void UpdateSchedule()
    {
        var call = _scheduleCall;
        if (call != null && call.IsCompleted)
        {
            _scheduleCall = null;
            // An empty list is ignored, so the last schedule stays on screen and the clock offset
            // is kept.
            if (call.IsCompletedSuccessfully && call.Result.Count > 0)
            {
                // Same half-round-trip estimate as the match poll, taken from the first slot's
                // server stamp.
                _offset = (call.Result[0].ServerNow - DateTimeOffset.UtcNow).TotalSeconds
                          + (DateTime.UtcNow - _scheduleAsked).TotalSeconds / 2;

                // Only start times are compared, so a reply that changes just the rider counts
                // does not rebuild the menu or move the cursor.
                var changed = _slots.Count != call.Result.Count ||
                              _slots.Zip(call.Result).Any(p => p.First.StartAt != p.Second.StartAt);
                _slots = call.Result;
                // Example: pick 12:35 with slots at 12:20, 12:35 and 12:50 gives i = 1, so the
                // cursor lands on the second row.
                var i = _pick is { } at ? _slots.FindIndex(slot => slot.StartAt == at) : -1;
                // The pick is used once, on the first non-empty schedule, whether or not it was
                // found.
                _pick = null;
                if (_mode == Mode.Choosing && (changed || i >= 0))
                    BuildMenu(i >= 0 ? i : _menu.Selected);
            }
        }

        // Scheduled-list screens only, while online; the race-now lobby never fetches slots.
        if (_mode == Mode.Choosing && !_raceNow && Online.Enabled
            && _scheduleCall == null && Ctx.Time >= _nextSchedule)
        {
            _nextSchedule = Ctx.Time + ScheduleSeconds;
            _scheduleAsked = DateTime.UtcNow;
            _scheduleCall = Online.TrackSchedule();
        }

        // A race closes 30 s before its start: drop it from the top of the list.
        if (_mode == Mode.Choosing && _slots.Count > 0
            && (_slots[0].StartAt - ServerNow).TotalSeconds <= CloseSeconds)
        {
            // Only one slot is dropped per frame, and _nextSchedule = 0 asks at once for a fresh
            // list to replace it.
            _slots = _slots.Skip(1).ToList();
            _nextSchedule = 0;
            BuildMenu(_menu.Selected);
        }
    }

    public override void DrawUi(UiCanvas ui)
    {
        Shade(ui);
        if (_raceNow)
        {
            var group = Group;
            Title(ui, "Race now", group != null
                ? "YOUR GROUP " + group + " ONLY  ·  IT STARTS 15 SECONDS AFTER YOU'RE MATCHED"
                : "WHOEVER IS LOOKING FOR THE SAME RACE  ·  IT STARTS 15 SECONDS AFTER YOU'RE MATCHED");
        }
        else Title(ui, "Live track races", "A RACE EVERY 15 MINUTES  ·  EVERYONE STARTS ON THE SAME SECOND");

        const int px = 30, py = 60, pw = 200;
        // The left panel's height follows the row count, so it grows and shrinks with the menu.
        ui.Panel(px - 14, py - 12, pw + 28, _menu.Items.Count * _menu.RowHeight + 18);
        _menu.DrawUi(ui, px, py, pw, Ctx.Time, 7.5f);
        // Hints are shown only while choosing; the waiting menus' rows have none.
        if (_menu.Items[_menu.Selected].Hint is { } sel && _mode == Mode.Choosing)
            ui.Paragraph(sel, px - 6, py + _menu.Items.Count * _menu.RowHeight + 12, pw + 12, 6.5f,
                UiColors.TextDim, UiWeight.SemiBold, 2);
        const float sx = 262f, sy = 50;
        const float sw = 200f;
        // The right panel is fixed at 160 high; the sponsor strip sits 6 below it.
        ui.Panel(sx, sy, sw, 160);
        _sponsor.Draw(ui, Ctx, sx, sy + 166, sw, 32);

        if (_mode == Mode.Choosing)
        {
            DrawChoice(ui, sx, sy, sw);
            if (_error != null)
                ui.Text(_error, sx + 12, sy + 140, 7, UiColors.Bad, UiWeight.Bold, UiAlign.Left);
            return;
        }

        // Signed up shows the slot's name; looking now builds the name from the current settings,
        // like DrawChoice does.
        var race = _race;
        string title = race != null ? RaceName(race)
            : _settings.Event == TrackEvent.Elimination ? "ELIMINATION"
            : _settings.Distance + " " + TrackSettings.EventNames[(int)_settings.Event];
        ui.Text(title, sx + 12, sy + 10, 7.5f, UiColors.Accent, UiWeight.Bold, UiAlign.Left);
        if (_error != null)
            ui.Text(_error, sx + 12, sy + 140, 7, UiColors.Bad, UiWeight.Bold, UiAlign.Left);

        if (_live is { } live) { DrawMatch(ui, live, sx, sy, sw); return; }

        if (race != null)
        {
            // Same rounding and clamping as Countdown, drawn large.
            var t = TimeSpan.FromSeconds(Math.Max(0, Math.Ceiling((race.StartAt - ServerNow).TotalSeconds)));
            ui.Text(Alone ? "STARTS IN" : "SIGNED UP · STARTS " + Clock(race.StartAt),
                sx + 12, sy + 28, 6.5f, UiColors.Live, UiWeight.Bold, UiAlign.Left);
            ui.Text($"{(int)t.TotalMinutes}:{t.Seconds:00}", sx + 12, sy + 37, 18, UiColors.Text, UiWeight.Bold, UiAlign.Left);

            if (Alone)
            {
                ui.Text("NOBODY ELSE CAME.", sx + 12, sy + 66, 7.5f, UiColors.Text, UiWeight.Bold, UiAlign.Left);
                ui.Text("YOU RACE THE ROBOTS INSTEAD.", sx + 12, sy + 78, 7, UiColors.TextDim, UiWeight.SemiBold, UiAlign.Left);
                return;
            }
            // At least 1, because the rider counts themself even before the server has answered.
            int waiting = Math.Max(1, _state?.Waiting ?? 1);
            ui.Text(waiting == 1 ? "JUST YOU SO FAR" : $"{waiting} RIDERS SIGNED UP", sx + 12, sy + 66,
                7.5f, UiColors.Text, UiWeight.Bold, UiAlign.Left);
            // The hint line goes below the paragraph, using the paragraph's returned height plus
            // 8.
            float y = sy + 80 + ui.Paragraph(
                "WARM UP WHILE YOU WAIT. 30 S BEFORE THE START THE RACES ARE MADE, STRONGEST TOGETHER; " +
                "ROBOTS FILL ANY GAPS.",
                sx + 12, sy + 80, sw - 24, 6.5f, UiColors.TextDim, UiWeight.SemiBold, 4) + 8;
            ui.Text("THE RACE STARTS BY ITSELF: STAY HERE.", sx + 12, y, 6.5f, UiColors.Live, UiWeight.Bold, UiAlign.Left);
            return;
        }

        // Pulses between 0 and 1 about every 1.6 s (2π / 4) to show the search is running.
        float pulse = 0.5f + 0.5f * MathF.Sin((float)Ctx.Time * 4f);
        ui.Circle(sx + 17, sy + 33, 3f, UiColors.Live * pulse);
        ui.Text("LOOKING FOR RIDERS…", sx + 24, sy + 29, 8, UiColors.Text, UiWeight.Bold, UiAlign.Left);
        // A missing state counts as 1, so "NOBODY ELSE YET" shows until a reply says otherwise.
        int looking = _state?.Waiting ?? 1;
        ui.Text(looking <= 1 ? "NOBODY ELSE YET. ASK A FRIEND TO JOIN!" : $"{looking} RIDERS LOOKING FOR THIS RACE",
            sx + 12, sy + 46, 7, UiColors.TextDim, UiWeight.SemiBold, UiAlign.Left);
        if (Bunch) ui.Text("THE RACE IS MADE ONCE SOMEONE HAS WAITED 20 S.",
            sx + 12, sy + 58, 6.5f, UiColors.TextFaint, UiWeight.SemiBold, UiAlign.Left);
        ui.Text("OR TRY A RACE AT A FIXED TIME:", sx + 12, sy + 80, 6.5f, UiColors.TextDim, UiWeight.SemiBold, UiAlign.Left);
        ui.Text("MORE RIDERS COME TO THOSE.", sx + 12, sy + 90, 6.5f, UiColors.TextDim, UiWeight.SemiBold, UiAlign.Left);
    }

    /// <summary>Before signing up: the coming races and how the chosen one works.</summary>
    private void DrawChoice(UiCanvas ui, float px, float py, float pw)
    {
        int sel = _menu.Selected;
        // The slot rows come first in the menu, so an index below the slot count means the cursor
        // is on a slot; otherwise it is on a fixed row or the placeholder.
        if (sel < _slots.Count)
        {
            var slot = _slots[sel];
            var t = TimeSpan.FromSeconds(Math.Max(0, Math.Ceiling((slot.StartAt - ServerNow).TotalSeconds)));
            ui.Text(RaceName(slot), px + 12, py + 10, 7.5f, UiColors.Accent, UiWeight.Bold, UiAlign.Left);
            ui.Text("STARTS " + Clock(slot.StartAt) + " · IN", px + 12, py + 28, 6.5f, UiColors.Live, UiWeight.Bold, UiAlign.Left);
            ui.Text($"{(int)t.TotalMinutes}:{t.Seconds:00}", px + 12, py + 37, 18, UiColors.Text, UiWeight.Bold, UiAlign.Left);
            ui.Text(slot.Riders == 1 ? "1 RIDER SIGNED UP" : $"{slot.Riders} RIDERS SIGNED UP",
                px + pw - 12, py + 44, 7, UiColors.Text, UiWeight.Bold, UiAlign.Right);
            float y = py + 70 + ui.Paragraph(How((TrackEvent)slot.Event), px + 12, py + 70, pw - 24,
                7, UiColors.Text, UiWeight.SemiBold, 2) + 4;
            y += ui.Paragraph("SIGN UP, WARM UP AND WAIT FOR THE START. NOBODY ELSE? YOU RACE THE ROBOTS.",
                px + 12, y, pw - 24, 6.5f, UiColors.TextDim, UiWeight.SemiBold, 3);
            // The hourly timetable starts at least 114 below the panel top, or lower if the
            // paragraphs ran long.
            float gradY = Math.Max(py + 114, y + 8);
            ui.Text("EVERY HOUR", px + 12, gradY, 6, UiColors.TextFaint, UiWeight.Bold, UiAlign.Left);
            string[] times = { ":05 SCRATCH", ":20 TEAM PURSUIT", ":35 ELIMINATION", ":50 PURSUIT" };
            // Two columns, two rows: i % 2 picks the column 92 apart and i / 2 the row 9 apart, so
            // entry 3 lands right column, second row.
            for (int i = 0; i < times.Length; i++)
                ui.Text(times[i], px + 12 + i % 2 * 92, gradY + 9 + i / 2 * 9, 6.5f,
                    UiColors.TextDim, UiWeight.SemiBold, UiAlign.Left);
            return;
        }

        // No slot under the cursor on the scheduled screen: show the fixed hourly plan in place of
        // a slot's details.
        if (!_raceNow)
        {
            ui.Text("EVERY HOUR", px + 12, py + 10, 7.5f, UiColors.Accent, UiWeight.Bold, UiAlign.Left);
            string[] packs = { ":05  SCRATCH 5 KM", ":20  TEAM PURSUIT 4 KM", ":35  ELIMINATION", ":50  PURSUIT 4 KM" };
            for (int i = 0; i < packs.Length; i++)
                ui.Text(packs[i], px + 12, py + 28 + i * 12, 7.5f, UiColors.Text, UiWeight.SemiBold, UiAlign.Left);
            ui.Paragraph("SIGN UP FOR ONE ABOVE AND WARM UP. 30 S BEFORE THE START THE RACES ARE MADE, " +
                         "STRONGEST TOGETHER; ROBOTS FILL ANY GAPS.",
                px + 12, py + 84, pw - 24, 6.5f, UiColors.TextDim, UiWeight.SemiBold, 4);
            return;
        }

        // Race now: whoever is looking for the chosen race.
        string title = _settings.Event == TrackEvent.Elimination ? "ELIMINATION"
            : _settings.Distance + " " + TrackSettings.EventNames[(int)_settings.Event];
        ui.Text(title, px + 12, py + 10, 7.5f, UiColors.Accent, UiWeight.Bold, UiAlign.Left);
        float yy = py + 30 + ui.Paragraph(How(_settings.Event), px + 12, py + 30, pw - 24,
            7, UiColors.Text, UiWeight.SemiBold, 2) + 4;
        yy += ui.Paragraph("PRESS FIND A RACE AND WAIT FOR SOMEONE ELSE LOOKING FOR THE SAME RACE.",
            px + 12, yy, pw - 24, 6.5f, UiColors.TextDim, UiWeight.SemiBold, 3) + 8;
        ui.Paragraph("MORE RIDERS COME TO THE RACES AT FIXED TIMES.", px + 12, yy, pw - 24, 6.5f,
            UiColors.TextDim, UiWeight.SemiBold, 2);
    }

    /// <summary>
    /// The default arm covers Elimination and any other value.
    /// </summary>
    private static string How(TrackEvent e) => e switch
    {
        TrackEvent.Pursuit => "ONE AGAINST ONE ON OPPOSITE SIDES.",
        TrackEvent.TeamPursuit => "UP TO 8 RIDERS IN TWO TEAMS; ROBOTS MAKE UP FOUR EACH.",
        TrackEvent.Scratch => "UP TO 8 RIDERS; ROBOTS FILL THE FIELD.",
        _ => "UP TO 8 RIDERS; THE LAST OVER THE LINE IS OUT.",
    };

    private void DrawMatch(UiCanvas ui, LiveTrack live, float px, float py, float pw)
    {
        // Taken from the live link instead of ServerNow, rounded up and clamped at zero like the
        // other countdowns.
        var left = TimeSpan.FromSeconds(Math.Max(0, Math.Ceiling(live.SecondsToStart)));
        ui.Text("STARTS IN", px + 12, py + 28, 6.5f, UiColors.Live, UiWeight.Bold, UiAlign.Left);
        ui.Text($"{(int)left.TotalMinutes}:{left.Seconds:00}", px + 12, py + 37, 18, UiColors.Text, UiWeight.Bold, UiAlign.Left);
        ui.Text(live.Channel.Connected ? "LIVE LINK OK" : "CONNECTING…",
            px + pw - 12, py + 30, 6.5f,
            live.Channel.Connected ? UiColors.Good : UiColors.TextDim, UiWeight.Bold, UiAlign.Right);

        int row = 0;
        bool teams = live.Event == TrackEvent.TeamPursuit;
        // Scratch and elimination show one list topped up with robots; team pursuit shows two
        // teams.
        bool filled = live.Event is TrackEvent.Scratch or TrackEvent.Elimination;
        // Who rides where: the same split the ride itself uses.
        var groups = teams
            ? live.Match.Players.GroupBy(LiveTeams.TeamOf).OrderBy(g => g.Key)
                .Select(g => (Title: g.Key == 0 ? "TEAM 1" : "TEAM 2", Players: g.OrderBy(p => p.Slot).ToList()))
            : new[] { ("", live.Match.Players.OrderBy(p => p.Slot).ToList()) };
        // Each group's title, then its players sorted by slot; for a single group the title is
        // empty and never drawn.
        foreach (var (title, players) in groups)
        {
            if (teams)
                ui.Text($"{title}  ·  + {Math.Max(0, 4 - players.Count)} ROBOTS",
                    px + 12, py + 64 + row++ * 10.5f, 6.5f, UiColors.Accent, UiWeight.Bold, UiAlign.Left);
            foreach (var p in players)
            {
                bool me = p.PlayerId == Online.Profile.PlayerId;
                // Each team header and each rider takes one 10.5-high row, so row counts both.
                float y = py + 64 + row++ * 10.5f;
                // The rider's own avatar comes from the profile and others' by player id; when
                // none is ready, a coloured dot is drawn.
                var avatar = me ? Online.Avatars.Texture(Ctx.Graphics, Online.Profile.Avatar)
                                : Online.Avatars.Of(Ctx.Graphics, p.PlayerId);
                if (avatar != null)
                    AvatarDrawing.Avatar(ui, avatar, px + 12, y, 8, Microsoft.Xna.Framework.Color.White, p.Name);
                else
                    ui.Circle(px + 16, y + 4, 2.5f,
                        me ? OpenRoad.RideRules.PlayerColor : OpenRoad.LiveRide.ColourFor(p.PlayerId));
                // The returned text width places the flag just after the name.
                float w = ui.Text(me ? p.Name + "  (YOU)" : p.Name, px + 24, y, 7f,
                    me ? UiColors.Accent : UiColors.Text, UiWeight.SemiBold, UiAlign.Left);
                Hud.Flags.Flag(ui, me ? Online.Profile.Country : p.Country, px + 24 + w + 4, y + 0.8f, 6.5f);
                ui.Text($"{p.Ftp} W", px + pw - 12, y, 6.5f, UiColors.TextDim, UiWeight.SemiBold, UiAlign.Right);
            }
        }
        // The field is topped up to eight: 5 riders shows "+ 3 ROBOTS".
        if (filled)
            ui.Text($"+ {Math.Max(0, 8 - live.Match.Players.Count)} ROBOTS",
                px + 24, py + 64 + row * 10.5f, 6.5f, UiColors.TextDim, UiWeight.SemiBold, UiAlign.Left);
    }
}

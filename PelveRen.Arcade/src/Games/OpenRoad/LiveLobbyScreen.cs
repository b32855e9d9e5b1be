using PelveRen.Arcade.Engine;
using PelveRen.Arcade.Hud;
using PelveRen.Arcade.Menu;
using PelveRen.Arcade.Online;

namespace PelveRen.Arcade.Games.OpenRoad;

/// <summary>
/// Live road races: one every 15 minutes, the same for every rider. Join one and warm up;
/// 30 s before the start the riders are cut into heats, strongest together, and robots fill
/// each heat. The server sets the clock: everyone starts on the same second.
/// </summary>
public sealed class LiveLobbyScreen : ModernScreen
{
    private const double PollSeconds = 2;
    private const double HandOverSeconds = 8; // hand the ride to the road this long before the start
    private const double ScheduleSeconds = 5;
    private const double CloseSeconds = 30;

    private RideSettings _settings;
    private OptionsMenu _menu;
    /// <summary>The race joined; null while choosing.</summary>
    private LiveSlot _race;
    /// <summary>Set once this lobby has handed the ride to the road: the lobby's own
    /// belongings end when this screen does, so everything goes to the ride instead.</summary>
    private bool _handedOver;

    private Task<LiveRaceState> _call;
    private Task<List<LiveSlot>> _scheduleCall;
    private List<LiveSlot> _slots = new();

    private DateTime _asked;
    private DateTime _scheduleAsked;
    private double _nextPoll, _nextSchedule;
    private double _offset;                 // server minus our clock, seconds

    private LiveRaceState _state;
    private LiveRide _live;
    private string _error;
    private KeepAlive _keepAlive;           // keeps the joined place (and the race's count) fresh
    private readonly SponsorStrip _sponsor = new("app");

    private OnlineService Online => Ctx.Online;
    private DateTimeOffset ServerNow => DateTimeOffset.UtcNow.AddSeconds(_offset);

    public override void OnEnter()
    {
        _settings = RideSettings.Load(Ctx.Settings); // the rider's own feel and FTP ride along
        // Presence, independent of the poll: heartbeats the joined place while the rider waits.
        _keepAlive = new KeepAlive(TimeSpan.FromSeconds(2), () => _live == null && _state is { } s
            ? Online.LiveHeartbeat(s.RaceId)
            : null);
        BuildMenu();
    }

    /// <summary>
    /// The heartbeat stops in every case, including after a hand-over.
    /// </summary>
    public override void OnExit()
    {
        _keepAlive?.Dispose();
        if (_handedOver) return; // the ride owns the live link now
        _live?.Dispose();
        // Only a joined race has a place to give up.
        if (_state != null) Online.LiveLeave(_state.RaceId);
    }

    /// <summary>
    /// A city or the climb by its name and laps; the open-road races by their title and distance.
    /// </summary>
    public static string RaceName(LiveSlot slot) => slot.Terrain >= RideSettings.OldTerrains
        ? $"{RideSettings.TerrainName(slot.Terrain)} · {RideSettings.RaceText(slot.Terrain, slot.DistanceKm)}"
        : $"{slot.Title} {slot.DistanceKm} KM";

    /// <summary>
    /// Start times travel in UTC and are shown in the rider's local time.
    /// </summary>
    private static string Clock(DateTimeOffset at) => at.ToLocalTime().ToString("HH:mm");

    /// <summary>
    /// Rounded up and floored at zero: 61.2 s left shows "1:02" and a past start shows "0:00".
    /// </summary>
    private string Countdown(DateTimeOffset at)
    {
        var t = TimeSpan.FromSeconds(Math.Max(0, Math.Ceiling((at - ServerNow).TotalSeconds)));
        return $"{(int)t.TotalMinutes}:{t.Seconds:00}";
    }

    private void BuildMenu(int selected = 0)
    {
        var items = new List<MenuItem>();
        if (_race == null)
        {
            // Slot rows come first and in _slots order. DrawChoice relies on this when it indexes
            // _slots by the selected row.
            foreach (var slot in _slots)
                items.Add(new MenuItem($"{Clock(slot.StartAt)}  {RaceName(slot)}")
                {
                    Value = () => slot.Riders > 0
                        ? $"IN {Countdown(slot.StartAt)}  ·  {slot.Riders} IN"
                        : $"IN {Countdown(slot.StartAt)}",
                    Activate = () => Join(slot),
                    Hint = "JOIN, THEN WARM UP UNTIL THE START",
                });
            if (_slots.Count == 0)
                items.Add(new MenuItem("FINDING THE NEXT RACES")
                {
                    Value = () => Online.Enabled ? "…" : "OFFLINE",
                    Hint = "ONE EVERY 15 MINUTES",
                });
            items.Add(new MenuItem("RIDE WITH FRIENDS") { Activate = () => Ctx.Screens.Push(new FriendsScreen()),
                Hint = "YOUR GROUP CODE: MEET YOUR FRIENDS AND START A RACE FOR ALL OF YOU" });
            items.Add(new MenuItem("YOUR PROFILE") { Activate = () => Ctx.Screens.Push(new ProfileScreen()) });
        }
        else
        {
            items.Add(new MenuItem("CHANGE RACE") { Activate = LeaveRace });
            items.Add(new MenuItem("LEAVE LOBBY") { Activate = () => Ctx.Screens.Pop() });
        }
        _menu = new OptionsMenu(items) { Selected = Math.Clamp(selected, 0, items.Count - 1), RowHeight = 14 };
    }

    /// <summary>
    /// On refusal the reason is left in _error for the panel to show.
    /// </summary>
    private bool CanRace()
    {
        if (Online.Enabled && Online.Profile.HasName) return true;
        _error = Online.Enabled ? "SET YOUR NAME FIRST (YOUR PROFILE)" : "ONLINE IS OFF";
        return false;
    }

    private void Join(LiveSlot slot)
    {
        if (!CanRace()) return;
        // The heats are made 30 s before the start; after that the race takes nobody new.
        if ((slot.StartAt - ServerNow).TotalSeconds <= CloseSeconds)
        {
            _error = "JOINING HAS CLOSED"; // the heats are made; the next race is minutes away
            return;
        }
        _race = slot;
        _state = null;
        _error = null;
        _nextPoll = 0; // ask at once
        BuildMenu();
    }

    /// <summary>Gives the place up and goes back to the coming races.</summary>
    private void LeaveRace()
    {
        if (_state != null) Online.LiveLeave(_state.RaceId);
        _race = null;
        _state = null;
        _call = null;
        // Leaving also drops any live link that was opened but not yet handed over.
        _live?.Dispose();
        _live = null;
        _nextSchedule = 0; // the schedule may have moved while we waited
        BuildMenu();
    }

    public override void Update(float dt)
    {
        UpdateWorld(dt);
        // Touched every frame; KeepAlive decides when to send, from the two-second interval it was
        // given.
        _keepAlive?.Touch();
        if (Ctx.Input.Pressed(InputAction.Back))
        {
            // Back first gives the race up, and only leaves the lobby from the list.
            if (_race != null) LeaveRace();
            else Ctx.Screens.Pop();
            return;
        }

        _menu.Update(Ctx);
        UpdateSchedule();
        if (_race == null) return; // the schedule shows the next races; join one from there

        var call = _call;
        if (call != null && call.IsCompleted)
        {
            _call = null;
            if (call.IsCompletedSuccessfully && call.Result is { } state)
            {
                // Credit half of the round trip so our clock reads the server's present.
                _offset = (state.ServerNow - DateTimeOffset.UtcNow).TotalSeconds
                          + (DateTime.UtcNow - _asked).TotalSeconds / 2;
                _state = state;
                _error = null;
                // Once the heats are made, the rider's heat gets its live link; without a heat the
                // race was full.
                if (state.HeatsSet && state.Heat == null)
                {
                    LeaveRace();
                    _error = "THE HEATS WERE FULL - TRY THE NEXT ONE";
                    return;
                }
                if (_live != null) _live.Update(state, _offset);
                else if (state.HeatsSet && Online.OpenChannel(LiveRide.ChannelName(state)) is { } channel)
                    _live = new LiveRide(state, channel, _offset);
            }
            else _error = "NO CONNECTION - TRYING AGAIN";
        }

        // From 8 s before the start the road takes over the live link. Set before Replace so
        // that OnExit, run by the replacement, leaves the link to the ride.
        if (_live is { SecondsToStart: <= HandOverSeconds } live)
        {
            _handedOver = true;
            FriendsScreen.Returning = false;
            Ctx.Screens.Replace(new RideScreen(live.Settings(_settings), live.Race.Seed, 0f, live));
            return;
        }

        // No heat by well before the start (time in hand for the next poll): look again.
        if (_live == null && _state != null && (_race.StartAt - ServerNow).TotalSeconds < HandOverSeconds + 12)
        {
            LeaveRace();
            _error = "YOU MISSED THE START - TRY THE NEXT ONE";
            return;
        }

        // Ask all the time: the join until it is taken, then the heartbeat, from which a joined
        // rider learns who else is riding, then which heat they are in.
        if (_call == null && Ctx.Time >= _nextPoll)
        {
            _nextPoll = Ctx.Time + PollSeconds;
            _asked = DateTime.UtcNow;
            _call = _state == null ? Online.LiveJoin(_race.StartAt, _settings.Ftp) : Online.LiveHeartbeat(_state.RaceId);
        }
    }

    /// <summary>Asks for the coming races now and then.</summary>
    private void UpdateSchedule()
    {
        var call = _scheduleCall;
        if (call != null && call.IsCompleted)
        {
            _scheduleCall = null;
            // An empty or failed schedule is ignored, so the old list stays up until a non-empty
            // one arrives.
            if (call.IsCompletedSuccessfully && call.Result.Count > 0)
            {
                _offset = (call.Result[0].ServerNow - DateTimeOffset.UtcNow).TotalSeconds
                          + (DateTime.UtcNow - _scheduleAsked).TotalSeconds / 2;
                var changed = _slots.Count != call.Result.Count ||
                              _slots.Zip(call.Result).Any(p => p.First.StartAt != p.Second.StartAt);
                _slots = call.Result;
                // Rebuilding while joined would replace the leave rows, so the list is only
                // refreshed while choosing.
                if (_race == null && changed) BuildMenu(_menu.Selected);
            }
        }

        if (_race == null && Online.Enabled && _scheduleCall == null && Ctx.Time >= _nextSchedule)
        {
            _nextSchedule = Ctx.Time + ScheduleSeconds;
            _scheduleAsked = DateTime.UtcNow;
            _scheduleCall = Online.LiveSchedule();
        }

        // A race closes 30 s before its start: drop it from the top of the list.
        if (_race == null && _slots.Count > 0
            && (_slots[0].StartAt - ServerNow).TotalSeconds <= CloseSeconds)
        {
            _slots = _slots.Skip(1).ToList();
            _nextSchedule = 0;
            BuildMenu(_menu.Selected);
        }
    }

    public override void DrawUi(UiCanvas ui)
    {
        Shade(ui);
        Title(ui, "Live road races", "A RACE EVERY 15 MINUTES  ·  EVERYONE STARTS ON THE SAME SECOND");

        const int px = 30, py = 60, pw = 200;
        ui.Panel(px - 14, py - 12, pw + 28, _menu.Items.Count * _menu.RowHeight + 18);
        _menu.DrawUi(ui, px, py, pw, Ctx.Time, 7.5f);
        if (_menu.Items[_menu.Selected].Hint is { } sel && _race == null)
            ui.Paragraph(sel, px - 6, py + _menu.Items.Count * _menu.RowHeight + 12, pw + 12, 6.5f,
                UiColors.TextDim, UiWeight.SemiBold, 2);
        const float sx = 262f, sy = 50;
        const float sw = 200f;
        ui.Panel(sx, sy, sw, 160);
        _sponsor.Draw(ui, Ctx, sx, sy + 166, sw, 32);
        if (_error != null)
            ui.Text(ui.Fit(_error, sw - 24, 7, UiWeight.Bold), sx + 12, sy + 140, 7, UiColors.Bad, UiWeight.Bold, UiAlign.Left);

        if (_race == null) { DrawChoice(ui, sx, sy, sw); return; }

        ui.Text(RaceName(_race), sx + 12, sy + 10, 7.5f, UiColors.Accent, UiWeight.Bold, UiAlign.Left);
        ui.Text(_live != null ? "STARTS IN" : "JOINED · STARTS " + Clock(_race.StartAt),
            sx + 12, sy + 28, 6.5f, UiColors.Live, UiWeight.Bold, UiAlign.Left);
        ui.Text(Countdown(_race.StartAt), sx + 12, sy + 37, 18, UiColors.Text, UiWeight.Bold, UiAlign.Left);
        if (_live is { } live) { DrawHeat(ui, live, sx, sy, sw); return; }

        // The rider always counts as one, even before the first answer arrives.
        int joined = Math.Max(1, _state?.Riders ?? 1);
        ui.Text(joined == 1 ? "JUST YOU SO FAR" : $"{joined} RIDERS IN", sx + 12, sy + 66,
            7.5f, UiColors.Text, UiWeight.Bold, UiAlign.Left);
        ui.Text("YOU RIDE IN " + LiveLevels.Describe(LiveLevels.LevelFor(_settings.Ftp)), sx + 12, sy + 78,
            6.5f, UiColors.TextDim, UiWeight.SemiBold, UiAlign.Left);
        float y = sy + 92 + ui.Paragraph(
            "WARM UP WHILE YOU WAIT. 30 S BEFORE THE START THE HEATS ARE MADE, STRONGEST TOGETHER; " +
            "ROBOTS FILL EACH HEAT.",
            sx + 12, sy + 92, sw - 24, 6.5f, UiColors.TextDim, UiWeight.SemiBold, 4) + 6;
        ui.Text("THE RACE STARTS BY ITSELF: STAY HERE.", sx + 12, y, 6.5f, UiColors.Live, UiWeight.Bold, UiAlign.Left);
    }

    /// <summary>Before joining: the coming races and how the chosen one works.</summary>
    private void DrawChoice(UiCanvas ui, float px, float py, float pw)
    {
        int sel = _menu.Selected;
        if (sel < _slots.Count)
        {
            var slot = _slots[sel];
            ui.Text(RaceName(slot), px + 12, py + 10, 7.5f, UiColors.Accent, UiWeight.Bold, UiAlign.Left);
            ui.Text("STARTS " + Clock(slot.StartAt) + " · IN", px + 12, py + 28, 6.5f, UiColors.Live, UiWeight.Bold, UiAlign.Left);
            ui.Text(Countdown(slot.StartAt), px + 12, py + 37, 18, UiColors.Text, UiWeight.Bold, UiAlign.Left);
            ui.Text(slot.Riders == 1 ? "1 RIDER IN" : $"{slot.Riders} RIDERS IN",
                px + pw - 12, py + 44, 7, UiColors.Text, UiWeight.Bold, UiAlign.Right);
            ui.Text(RideSettings.TerrainName(slot.Terrain) + "  ·  " + RideSettings.SpeedNames[Math.Clamp(slot.WorldSpeed, 0, RideSettings.SpeedNames.Length - 1)] + " SPEED",
                px + 12, py + 62, 7, UiColors.Text, UiWeight.SemiBold, UiAlign.Left);
            ui.Paragraph("JOIN, WARM UP AND WAIT FOR THE START. HEATS OF UP TO " + LiveLevels.FieldSize +
                         ", YOUR POWER GROUP TOGETHER; ROBOTS FILL THE REST.",
                px + 12, py + 76, pw - 24, 6.5f, UiColors.TextDim, UiWeight.SemiBold, 4);
            return;
        }
        ui.Text("EVERY 15 MINUTES", px + 12, py + 10, 7.5f, UiColors.Accent, UiWeight.Bold, UiAlign.Left);
        ui.Paragraph("OPEN ROAD, A CITY OR THE ALPE: JOIN ONE ABOVE AND WARM UP. 30 S BEFORE THE START " +
                     "THE HEATS ARE MADE, STRONGEST TOGETHER; ROBOTS FILL ANY GAPS.",
            px + 12, py + 28, pw - 24, 6.5f, UiColors.TextDim, UiWeight.SemiBold, 5);
    }

    /// <summary>The heat: who rides it, their group and country, and the robots that fill it.</summary>
    private void DrawHeat(UiCanvas ui, LiveRide live, float px, float py, float pw)
    {
        ui.Text(live.Channel.Connected ? "LIVE LINK OK" : "CONNECTING…",
            px + pw - 12, py + 30, 6.5f, live.Channel.Connected ? UiColors.Good : UiColors.TextDim, UiWeight.Bold, UiAlign.Right);
        var players = live.Race.Players;
        ui.Text(LiveLevels.HeatName(players.Select(p => p.Level)), px + 12, py + 60, 6.5f, UiColors.Accent, UiWeight.Bold, UiAlign.Left);
        int row = 0;
        foreach (var p in players)
        {
            bool me = p.PlayerId == Online.Profile.PlayerId;
            float y = py + 72 + row++ * 10.5f;
            var avatar = me ? Online.Avatars.Texture(Ctx.Graphics, Online.Profile.Avatar)
                            : Online.Avatars.Of(Ctx.Graphics, p.PlayerId);
            if (avatar != null)
                AvatarDrawing.Avatar(ui, avatar, px + 12, y, 8, Microsoft.Xna.Framework.Color.White, p.Name);
            else
                ui.Circle(px + 16, y + 4, 2.5f, me ? RideRules.PlayerColor : LiveRide.ColourFor(p.PlayerId));
            float w = ui.Text(me ? p.Name + "  (YOU)" : p.Name, px + 24, y, 7f,
                me ? UiColors.Accent : UiColors.Text, UiWeight.SemiBold, UiAlign.Left);
            Flags.Flag(ui, me ? Online.Profile.Country : p.Country, px + 24 + w + 4, y + 0.8f, 6.5f);
            ui.Text(LiveLevels.Names[Math.Clamp(p.Level, 0, 3)], px + pw - 12, y, 6.5f, LiveLevels.Colors[Math.Clamp(p.Level, 0, 3)], UiWeight.Bold, UiAlign.Right);
        }
        // The robots make the heat up to six: 2 riders shows "+ 4 ROBOTS".
        ui.Text($"+ {LiveLevels.RobotsFor(Math.Max(players.Count, 1))} ROBOTS",
            px + 24, py + 72 + row * 10.5f, 6.5f, UiColors.TextDim, UiWeight.SemiBold, UiAlign.Left);
    }
}

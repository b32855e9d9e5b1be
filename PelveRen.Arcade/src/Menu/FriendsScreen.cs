/*
 * Runs a lobby where players who share a group code meet, choose a road or track race, and start
 * it for everyone; the chosen setup is saved to settings after each change. Update polls the party
 * state with PartyPing. Accept estimates the server clock offset and, when a race is announced,
 * requests the road race or track match state; once that arrives, a LiveRide or LiveTrack is
 * opened on a live channel. When that live object is within HandOverSeconds of the start, the
 * screen flags the handover and replaces itself with the ride or track screen, which keeps the
 * link. DrawUi shows the menu on the left and, on the right, what is missing, the lobby, or the
 * race countdown with its riders.
 */
using PelveRen.Arcade.Engine;
using PelveRen.Arcade.Games.OpenRoad;
using PelveRen.Arcade.Games.Velodrome;
using PelveRen.Arcade.Hud;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using PelveRen.Arcade.Online;

namespace PelveRen.Arcade.Menu;

/// <summary>Ride with friends.</summary>
public sealed class FriendsScreen : ModernScreen
{
    /// <summary>
    /// Road distances in km that the menu offers; OnEnter resets any stored value not in this list
    /// to 10.
    /// </summary>
    static readonly int[] RoadKm = { 5, 10, 20, 40 };

    /// <summary>
    /// Measured on Ctx.Time and counted from the moment a party answer arrives, not from when the
    /// request was sent.
    /// </summary>
    const double PollSeconds = 2;
    /// <summary>
    /// Once a connected race is this many seconds or fewer from its start, Update leaves for the
    /// race screen.
    /// </summary>
    const double HandOverSeconds = 8;

    OptionsMenu _menu;
    KeepAlive _keepAlive;
    /// <summary>
    /// Defaults only; OnEnter overwrites them from settings.
    /// </summary>
    int _km = 10, _terrain = 1, _trackKm = 4;
    TrackEvent _event = TrackEvent.Scratch;

    /// <summary>Set when this lobby hands its riders over to a race.</summary>
    public static bool Returning { get; set; }

    /// <summary>The events a group can race together.</summary>
    static readonly TrackEvent[] Events = { TrackEvent.Pursuit, TrackEvent.TeamPursuit, TrackEvent.Scratch, TrackEvent.Elimination };
    /// <summary>
    /// The three outstanding requests: party poll or start, road race state, and track match state;
    /// Update checks each one for completion and clears it.
    /// </summary>
    Task<PartyState> _call;
    Task<LiveRaceState> _roadCall;
    Task<TrackMatchState> _trackCall;
    PartyState _state;
    LiveRide _live;
    LiveTrack _track;
    /// <summary>
    /// UTC time the last party request was sent; Accept uses it to measure the round trip.
    /// </summary>
    DateTime _asked;
    /// <summary>
    /// A Ctx.Time value; 0 at first, so the first eligible frame polls at once.
    /// </summary>
    double _nextPoll;
    /// <summary>
    /// Seconds the server clock runs ahead of the local clock; it is passed to the live objects
    /// when they are created.
    /// </summary>
    double _offset;
    string _error;
    /// <summary>
    /// Tells OnExit not to dispose the live objects, because the race screen now uses them.
    /// </summary>
    bool _handedOver;
    // Typing the group code, on platforms that don't bring their own keyboard.
    bool _editing;
    string _typing = "";
    /// <summary>
    /// Written from the AskText task continuation and applied by Update, so SetCode and BuildMenu
    /// run in the frame loop.
    /// </summary>
    volatile string _answer;

    OnlineService Online => Ctx.Online;
    string Code => Online.Profile.HasGroup ? Online.Profile.Group : null;
    int Ftp => Online.Profile.Ftp;
    /// <summary>
    /// Polling, starting and the right panel's lobby need all three: online on, a name, and a
    /// group.
    /// </summary>
    bool CanRace => Online.Enabled && Online.Profile.HasName && Code != null;
    DateTimeOffset ServerNow => DateTimeOffset.UtcNow.AddSeconds(_offset);
    /// <summary>
    /// True as soon as the server reports a race, even before a live link exists; this switches the
    /// menu to the single OK row.
    /// </summary>
    bool Racing => _live != null || _track != null || (_state?.HasRace ?? false);

    // Where the party rides: false = open road, true = the velodrome.
    bool _onTrack;

    public override void OnEnter()
    {
        var s = Ctx.Settings;
        _onTrack = s.GetBool("friends.track", false);
        // A stored value outside RoadKm falls back to 10; for example, 15 becomes 10.
        _km = RoadKm.Contains(s.GetInt("friends.km", 10)) ? s.GetInt("friends.km", 10) : 10;
        // Clamped so that later indexing into TerrainNames stays in range.
        _terrain = Math.Clamp(s.GetInt("friends.terrain", 1), 0, RideSettings.TerrainNames.Length - 1);
        _event = (TrackEvent)s.GetInt("friends.event", 3);
        // Any stored event that isn't one of the four group events becomes Scratch.
        if (!Events.Contains(_event)) _event = TrackEvent.Scratch;
        _trackKm = s.GetInt("friends.trackkm", 4);
        FitTrackKm();
        // The callback returns a PartyPing task every 3 seconds, or null when there is no group or
        // a live race object already exists.
        _keepAlive = new(TimeSpan.FromSeconds(3), () => Code is { } g && _live == null && _track == null ? Online.PartyPing(g, Ftp) : null);
        BuildMenu();
    }

    public override void OnExit()
    {
        // The keep-alive stops on every exit, handed over or not.
        _keepAlive?.Dispose();
        // Handed over to the race: the race owns the live link from here.
        if (_handedOver) return;
        _live?.Dispose();
        _track?.Dispose();
    }

    /// <summary>
    /// Called after every change, so a later visit opens with the same setup.
    /// </summary>
    void Save()
    {
        var s = Ctx.Settings;
        s.Set("friends.track", _onTrack);
        s.Set("friends.km", _km);
        s.Set("friends.terrain", _terrain);
        s.Set("friends.event", (int)_event);
        s.Set("friends.trackkm", _trackKm);
        s.Save();
    }

    /// <summary>The distances a track event is offered at, in whole kilometres up to 10; an elimination has none.</summary>
    int[] TrackKms => _event == TrackEvent.Elimination
        ? new[] { 0 }
        : new TrackSettings { Event = _event }.Distances.Where(m => m % 1000 == 0 && m <= 10000).Select(m => m / 1000).ToArray();

    /// <summary>Refits the distance when the event changes: an elimination is settled by counting down to one, so it has none of its own.</summary>
    void FitTrackKm()
    {
        var offered = TrackKms;
        // If the current distance isn't offered for the new event, it moves to the last one
        // offered; for example, 4 km with an offer of {3} becomes 3.
        if (!offered.Contains(_trackKm)) _trackKm = offered[^1];
    }

    /// <summary>
    /// Builds one of three menus: no group (invite or set a code), a race already under way (OK
    /// only), or the full lobby setup. The selected row is clamped, so int.MaxValue selects the
    /// last row.
    /// </summary>
    void BuildMenu(int selected = 0)
    {
        var items = new List<MenuItem>();
        if (Code == null)
        {
            items.Add(new("INVITE A FRIEND") { Activate = Invite, Hint = "MAKES A GROUP CODE FOR YOU AND SENDS YOUR FRIENDS A LINK TO IT" });
            items.Add(new("SET GROUP CODE") { Activate = EditCode, Hint = "THE SAME CODE AS YOUR FRIENDS (A CLUB, A FAMILY): THEN YOU MEET HERE" });
        }
        else if (Racing)
        {
            // A race in the air belongs to the lobby: nobody may start a second one over it.
            items.Add(new("OK") { Activate = () => Ctx.Screens.Pop(), Hint = "THE OTHERS RACE ON WITHOUT YOU" });
        }
        else
        {
            items.Add(new("START RACE") { Activate = Start, Hint = "FOR EVERYONE IN THE LOBBY: IT STARTS 20 SECONDS LATER" });
            // Toggling rebuilds the menu because the rows below differ between track and road;
            // selection stays on this row, index 1.
            items.Add(new("WHERE") { Value = () => _onTrack ? "TRACK" : "OPEN ROAD", Change = _ => { _onTrack = !_onTrack; Save(); BuildMenu(1); } });
            if (_onTrack)
            {
                // The event list maps to names through each event's enum value, and the picked
                // index maps back through Events.
                items.Add(MenuItem.Choice("RACE", Events.Select(e => TrackSettings.EventNames[(int)e]).ToArray(),
                    () => Array.IndexOf(Events, _event), i => { _event = Events[i]; FitTrackKm(); Save(); BuildMenu(2); }, true,
                    hint: "A PURSUIT IS FOR TWO; THE OTHERS UP TO 8 (ROBOTS FILL THE FIELD)"));
                // An elimination gets no distance row, since TrackKms offers it only 0.
                if (_event != TrackEvent.Elimination)
                    items.Add(MenuItem.Choice("DISTANCE", () => TrackKms.Select(k => $"{k} KM").ToArray(),
                        () => Array.IndexOf(TrackKms, _trackKm), i => { _trackKm = TrackKms[i]; Save(); },
                        false, () => $"{_trackKm} KM"));
            }
            else
            {
                items.Add(MenuItem.Choice("DISTANCE", () => RoadKm.Select(DistanceText).ToArray(), () => Array.IndexOf(RoadKm, _km), i => { _km = RoadKm[i]; Save(); },
                    false, () => DistanceText(_km)));
                items.Add(new("WHERE") { Value = () => RideSettings.TerrainName(_terrain), Activate = () => Ctx.Screens.Push(new WhereScreen((TerrainKind)_terrain, t => { _terrain = (int)t; Save(); })), Change = d =>
                {
                    // Wraps in both directions: with N terrains, index 0 and d = -1 gives N - 1.
                    _terrain = (_terrain + d + RideSettings.TerrainNames.Length) % RideSettings.TerrainNames.Length;
                    Save();
                }, Hint = "AN OPEN ROAD, A GREAT CITY OR THE ALPE D'HUEZ" + (Ctx.TouchFirst ? " (TAP: SEE THEM ALL)" : " (ENTER: SEE THEM ALL)") });
            }
            // While typing, the caret toggles every third of a second, from the whole part of Time
            // * 3.
            items.Add(new("GROUP CODE") { Value = () => _editing ? _typing + ((int)(Ctx.Time * 3) % 2 == 0 ? "|" : " ") : Code, Activate = EditCode, Hint = "CHANGE IT TO MEET ANOTHER GROUP" });
            items.Add(new("INVITE A FRIEND") { Activate = Invite, Hint = InviteHint() });
        }
        _menu = new(items) { Selected = Math.Clamp(selected, 0, items.Count - 1), RowHeight = 16 };
    }

    string InviteHint() => Code is { } c ? "SENDS A LINK: " + Invites.Link(Ctx.Server, c, "").Replace("https://", "").ToUpperInvariant() : "";

    void Invite()
    {
        // With no group yet, a new code is saved first and the lobby menu is rebuilt with its last
        // row, INVITE A FRIEND, selected.
        if (Code == null) { Online.Profile.Save(Online.Profile.Name, Invites.NewCode()); BuildMenu(int.MaxValue); }
        var link = Invites.Link(Ctx.Server, Code, Online.Profile.Name);
        // Prefers the platform's share sheet, then opening the link with invite=1 appended after ?
        // or &, and finally a notice that shows the link.
        if (Ctx.ShareText is { } share) share("Ride with me in FitRace", "Ride with me in FitRace! Group code " + Code + ": " + link);
        else if (Ctx.OpenUrl is { } open) open(link + (link.Contains('?') ? "&" : "?") + "invite=1");
        else Ctx.Notices.Show("INVITE A FRIEND", link.Replace("https://", "").ToUpperInvariant());
    }

    void EditCode()
    {
        var current = Online.Profile.Group;
        // The platform prompt answers on a task; only a successful, non-null answer is stored in
        // _answer for Update to apply.
        if (Ctx.AskText is { } asker) _ = asker("GROUP CODE (THE SAME AS YOUR FRIENDS)", current).ContinueWith(t =>
        {
            if (t.IsCompletedSuccessfully) { if (t.Result is { } typed) _answer = typed; }
        });
        else { _editing = true; _typing = current; }
    }

    void SetCode(string text)
    {
        Online.Profile.Save(Online.Profile.Name, text);
        // Clearing the state also makes the lobby show as joining until the next answer.
        _state = null;  // The old group's lobby isn't this group's.
        // Polls the new group on the next eligible frame.
        _nextPoll = 0;
        BuildMenu();
    }

    void Start()
    {
        if (!CanRace || Code is not { } group)
            return;
        // A pursuit is for two and nobody else: don't send the group into a race the engine will refuse.
        if (_onTrack && _event == TrackEvent.Pursuit && (_state?.Members.Count ?? 1) != 2)
        {
            _error = "A PURSUIT IS FOR TWO: PICK ANOTHER RACE";
            return;
        }
        _error = null;
        // Stamped so that Accept can halve this request's round trip as well.
        _asked = DateTime.UtcNow;
        // Only one distance is sent: track km on the track, road km otherwise. The answer is a
        // party state handled like a poll.
        _call = Online.PartyStart(group, Ftp, _onTrack, _onTrack ? _trackKm : _km, _terrain, (int)_event);
        Ctx.Sfx.Play("select");
    }

    public override void Update(float dt)
    {
        UpdateWorld(dt);
        _keepAlive?.Touch();
        var input = Ctx.Input;

        // The code typed into the platform's own keyboard comes back here.
        if (_answer is { } typed) { _answer = null; SetCode(typed); }

        if (_editing)
        {
            // Keeps only ASCII letters and digits, in upper case, up to 16 characters.
            foreach (var c in input.Typed.ToUpperInvariant())
                if (char.IsAsciiLetterOrDigit(c) && _typing.Length < 16) _typing += c;
            if (input.KeyPressed(Keys.Back) && _typing.Length > 0) _typing = _typing[..^1];
            // Enter or A saves the typed text, and Escape drops it and keeps the old code. Either
            // way the return below keeps the menu from also reading these keys this frame.
            if (input.KeyPressed(Keys.Enter) || input.GamePadPressed(Buttons.A)) { _editing = false; SetCode(_typing); }
            else if (input.KeyPressed(Keys.Escape)) _editing = false;
            return;
        }
        if (input.Pressed(InputAction.Back))
        {
            Ctx.Screens.Pop();
            return;
        }
        _menu.Update(Ctx);

        // With no online access, name or group, nothing is polled or joined.
        if (!CanRace || Code is not { } group)
            return;

        if (_call is { IsCompleted: true } call)
        {
            _call = null;
            // The next poll waits two seconds whether the call succeeded or not.
            _nextPoll = Ctx.Time + PollSeconds;
            // A successful call with a null state is treated as a failure; Problem(null) gives the
            // generic message.
            if (call.IsCompletedSuccessfully && call.Result is { } state) Accept(state);
            else _error = Problem(call.Exception?.InnerException);
        }

        if (_roadCall is { IsCompleted: true } roadCall)
        {
            _roadCall = null;
            // Connect live as soon as the race exists, lobby members included.
            if (roadCall.IsCompletedSuccessfully && roadCall.Result is { } roadState &&
                Online.OpenChannel(LiveRide.ChannelName(roadState)) is { } roadChannel)
                _live = new(roadState, roadChannel, _offset);
            else
                _error = Problem(roadCall.Exception?.InnerException);
        }

        if (_trackCall is { IsCompleted: true } trackCall)
        {
            _trackCall = null;
            // The track state must carry a MatchId, since the channel is named after it.
            if (trackCall.IsCompletedSuccessfully && trackCall.Result is { MatchId: { } matchId } trackState
                && Online.OpenChannel(LiveTrack.ChannelName(matchId)) is { } trackChannel)
                _track = new(trackState, trackChannel, _offset, Online.Profile.PlayerId);
            else
                _error = Problem(trackCall.Exception?.InnerException);
        }

        // HandOver is set before Replace, so the lobby's OnExit leaves the live object to the race
        // screen.
        if (_live is { SecondsToStart: <= HandOverSeconds } race)
        {
            HandOver();
            Ctx.Screens.Replace(new RideScreen(race.Settings(RideSettings.Load(Ctx.Settings)), race.Race.Seed, 0f, race));
            return;
        }
        if (_track is { SecondsToStart: <= HandOverSeconds } match)
        {
            HandOver();
            // A match without a seed uses seed 1.
            Ctx.Screens.Replace(new TrackScreen(match.Settings(TrackSettings.Load(Ctx.Settings)), match.Match.Seed ?? 1, match));
            return;
        }
        // Polls only when there is no live object, nothing is outstanding, and the poll time has
        // come.
        if (_live == null && _track == null && _call == null && _roadCall == null && _trackCall == null && Ctx.Time >= _nextPoll)
        {
            _asked = DateTime.UtcNow;
            _call = Online.PartyPing(group, Ftp);
        }
    }

    void HandOver()
    {
        _handedOver = true;
        // Returning is static, so it is visible beyond this screen instance.
        Returning = true;
    }

    void Accept(PartyState state)
    {
        // Saved so that the menu is rebuilt only when the racing state flips, not on every poll,
        // which would reset the selection.
        var wasRacing = Racing;
        // Server time less our clock, plus half the round trip.
        _offset = (state.ServerNow - DateTimeOffset.UtcNow).TotalSeconds
            + (DateTime.UtcNow - _asked).TotalSeconds / 2;
        _state = state;
        _error = null;

        // The race is set before its time: the live room takes the riders there.
        if (state.HasRace && _live == null && _track == null && _roadCall == null && _trackCall == null)
        {
            // Too late to join: wait for the next one rather than flash past it.
            if (state.StartAt is { } startAt && (startAt - ServerNow).TotalSeconds < 5)
            {
                _error = "YOU CAME IN TOO LATE FOR THAT ONE";
                if (wasRacing != Racing) BuildMenu();
                return;
            }
            // A road race is known by its RaceId and a track match by its MatchId; RaceId is
            // checked first.
            if (state.RaceId is { } raceId) _roadCall = Online.LiveHeartbeat(raceId);
            else if (state.MatchId is { } matchId) _trackCall = Online.PartyTrackState(matchId);
            Ctx.Sfx.Play("go");
        }
        if (wasRacing != Racing) BuildMenu();
    }

    /// <summary>
    /// Turns a request failure into a one-line message; a null or unrecognised exception gives the
    /// generic retry text.
    /// </summary>
    static string Problem(Exception exception)
    {
        if (exception is OnlineException failure)
        {
            if (failure.MissingFunction) return "RIDE WITH FRIENDS ISN'T ON THIS SERVER YET";
            // A rejection is recognised as the pursuit rule only when its message contains
            // "pursuit".
            if (failure.Rejected && failure.Message.Contains("pursuit")) return "A PURSUIT IS FOR TWO: PICK ANOTHER RACE";
        }
        return "NO CONNECTION - TRYING AGAIN";
    }

    string DistanceText(int km)
    {
        // A group ride on a circuit that loops says what you ride; the world's lap and a one-way road say nothing.
        var c = Circuits.For((TerrainKind)_terrain);
        // The extra RaceText appears only for a known circuit that loops; for example, 10 km on a
        // one-way road reads just "10 KM".
        return c is null || c.OneWay ? $"{km} KM" : $"{km} KM · {RideSettings.RaceText(_terrain, km)}";
    }

    public override void DrawUi(UiCanvas ui)
    {
        Shade(ui, 1.2f);
        Title(ui, "Ride with friends", Code != null ? "GROUP " + Code + "  ·  ANYONE HERE CAN START A RACE FOR EVERYONE" : "FRIENDS WITH THE SAME GROUP CODE MEET HERE");

        const int X = 30;
        const int Y = 62;
        const int Width = 200;
        // The panel height follows the row count, so the hint below always starts 14 px under the
        // last row.
        ui.Panel(X - 14, Y - 12, Width + 28, _menu.Items.Count * _menu.RowHeight + 18);
        _menu.DrawUi(ui, X, Y, Width, Ctx.Time);
        var hintY = Y + _menu.Items.Count * _menu.RowHeight + 14;

        float hintHeight = 12;
        if (_editing) ui.Text("TYPE, THEN ENTER TO SAVE (ESC CANCELS)", X - 6, hintY, 7, UiColors.Accent, UiWeight.SemiBold);
        else if (_menu.Items[_menu.Selected].Hint is { } hint)
        {
            ui.Paragraph(hint, X - 6, hintY, Width + 12, 7, UiColors.TextDim, UiWeight.SemiBold);
            // A wrapped hint pushes the error line down by its measured height plus 3; with no
            // hint, 12 is used.
            hintHeight = ui.ParagraphHeight(hint, Width + 12, 7, UiWeight.SemiBold) + 3;
        }
        if (_error != null)
            ui.Text(ui.Fit(_error, Width + 12, 7, UiWeight.Bold), X - 6, hintY + hintHeight, 7, UiColors.Bad, UiWeight.Bold);

        // DrawRiders repeats this panel's top (50) and height (196) in its row count, so the four
        // values must change together.
        const float px = 262;
        const float py = 50;
        const float pw = 202;
        const float ph = 196;
        ui.Panel(px, py, pw, ph);

        // Nobody can meet yet: say what is missing first.
        var blocked = !Online.Enabled ? "ONLINE IS OFF IN THIS VERSION"
            : !Online.Profile.HasName ? "SET YOUR NAME FIRST (YOUR PROFILE)"
            : Code == null ? "SET A GROUP CODE, THE SAME AS YOUR FRIENDS'."
            : null;
        if (blocked is not null)
        {
            ui.Text(blocked, px + 12, py + 12, 7.5f, UiColors.Text, UiWeight.Bold);
            ui.Text("THEN ALL OF YOU OPEN RIDE WITH FRIENDS:", px + 12, py + 30, 7, UiColors.TextDim, UiWeight.SemiBold);
            ui.Text("YOU SEE EACH OTHER HERE, AND ANYONE", px + 12, py + 41, 7, UiColors.TextDim, UiWeight.SemiBold);
            ui.Text("CAN START A RACE FOR EVERYONE.", px + 12, py + 52, 7, UiColors.TextDim, UiWeight.SemiBold);
            return;
        }

        if (Racing)
        {
            DrawRace(ui, px, py, pw);
            return;
        }

        DrawLobby(ui, px, py, pw);
    }

    void DrawLobby(UiCanvas ui, float px, float py, float pw)
    {
        var members = _state?.Members ?? new List<PartyMember>();
        // Pulses the live dot between 0 and 1 brightness, with sin running at 4 radians a second.
        var beat = 0.5f + 0.5f * MathF.Sin((float)Ctx.Time * 4);
        ui.Circle(px + 16, py + 15, 3, UiColors.Live * beat);
        ui.Text(_state == null ? "JOINING THE LOBBY…" : $"IN THE LOBBY NOW  {members.Count}", px + 24, py + 10, 8, UiColors.Live, UiWeight.Bold);
        DrawRiders(ui, members.Select(m => (m.PlayerId, m.Name, m.Ftp, m.Country)).ToList(), px, py + 28, pw);

        // Say by name who can't ride the chosen terrain yet.
        var needUpdate = _onTrack || _terrain < 4 ? new List<string>() : members.Where(m => m.Terrains <= _terrain).Select(m => m.Name).ToList();
        if (needUpdate.Count > 0)
            ui.Text(ui.Fit(string.Join(", ", needUpdate) + ": UPDATE FITRACE TO RIDE " + RideSettings.TerrainName(_terrain), pw - 24, 7, UiWeight.Bold), px + 12, py + 176, 7, UiColors.Bad, UiWeight.Bold);
        if (_state != null && members.Count <= 1)
        {
            ui.Text("NOBODY ELSE YET.", px + 12, py + 140, 7.5f, UiColors.Text, UiWeight.Bold);
            ui.Text("ASK YOUR FRIENDS TO SET GROUP " + Code, px + 12, py + 152, 7, UiColors.TextDim, UiWeight.SemiBold);
            ui.Text("AND OPEN RIDE WITH FRIENDS.", px + 12, py + 163, 7, UiColors.TextDim, UiWeight.SemiBold);
        }
    }

    void DrawRace(UiCanvas ui, float px, float py, float pw)
    {
        // Takes the start time from the live race, then the match, then the party state; with
        // none, the countdown shows 0:00.
        DateTimeOffset at = _live?.Race.StartAt ?? _track?.Match.StartAt ?? _state?.StartAt ?? ServerNow;
        // Rounds up and never goes below zero; for example, 65.2 s left shows as 1:06.
        var remaining = TimeSpan.FromSeconds(Math.Max(0, Math.Ceiling((at - ServerNow).TotalSeconds)));
        ui.Text(_state?.Title ?? "RACE", px + 12, py + 10, 8, UiColors.Accent, UiWeight.Bold);
        ui.Text("STARTS IN", px + 12, py + 26, 7, UiColors.Live, UiWeight.Bold);
        ui.Text($"{(int)remaining.TotalMinutes}:{remaining.Seconds:00}", px + 12, py + 35, 20, UiColors.Text, UiWeight.Bold);
        if (_state?.StartedBy is { } who)
            ui.Text("STARTED BY " + who, px + pw - 12, py + 28, 7, UiColors.TextDim, UiWeight.SemiBold, UiAlign.Right);
        if ((_live?.Channel ?? _track?.Channel) is { } channel)
            ui.Text(channel.Connected ? "LIVE LINK OK" : "CONNECTING…", px + pw - 12, py + 42, 7, channel.Connected ? UiColors.Good : UiColors.TextDim, UiWeight.Bold, UiAlign.Right);

        // Road race players carry no FTP here, so 0 is used and DrawRiders leaves the watts out.
        List<(Guid Id, string Name, int Ftp, string Country)> riders = _live?.Race.Players.Select(p => (p.PlayerId, p.Name, 0, p.Country)).ToList()
            ?? _track?.Match.Players.Select(p => (p.PlayerId, p.Name, p.Ftp, p.Country)).ToList()
            ?? new List<(Guid, string, int, string Country)>();
        DrawRiders(ui, riders, px, py + 66, pw);
    }

    // Fits every rider that fits: the avatar is 9 px on a 12.5 px row.
    void DrawRiders(UiCanvas ui, List<(Guid Id, string Name, int Ftp, string Country)> riders, float px, float y, float pw)
    {
        const int avatar = 9;
        // The panel is 196 high and starts at 50.
        var rows = (int)((196 - (y - 50) - 8) / 12.5f);
        for (int i = 0; i < Math.Min(riders.Count, rows); i++)
        {
            var (playerId, name, ftp, country) = riders[i];
            var me = playerId == Online.Profile.PlayerId;
            var row = y + i * 12.5f;
            // The local player's avatar comes from the profile, and the others are looked up by
            // player id.
            var avatarTexture = me ? Online.Avatars.Texture(Ctx.Graphics, Online.Profile.Avatar) : Online.Avatars.Of(Ctx.Graphics, playerId);
            if (avatarTexture != null)
                AvatarDrawing.Avatar(ui, avatarTexture, px + 12, row, avatar, Color.White, name);
            else
                ui.Circle(px + 12 + avatar / 2f, row + avatar / 2f, 3, me ? RideRules.PlayerColor : LiveRide.ColourFor(playerId));
            var label = me ? name + "  (YOU)" : name;
            var width = ui.Text(label, px + 12 + avatar + 4, row, 7.5f, me ? UiColors.Accent : UiColors.Text, UiWeight.SemiBold);
            Flags.Flag(ui, me ? Online.Profile.Country : country, px + 12 + avatar + 4 + width + 4, row + 1, 7);
            if (ftp > 0)
                ui.Text($"{ftp} W", px + pw - 12, row, 7, UiColors.TextDim, UiWeight.SemiBold, UiAlign.Right);
        }
        // Riders beyond the rows that fit are counted in one line under the last row.
        if (riders.Count > rows)
            ui.Text($"+{riders.Count - rows} MORE", px + pw - 12, y + rows * 12.5f, 7, UiColors.TextDim, UiWeight.SemiBold, UiAlign.Right);
    }
}

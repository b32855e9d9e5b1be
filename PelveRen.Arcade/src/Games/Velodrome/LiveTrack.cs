/*
 * Runs one rider's side of a live track match over a realtime channel. The shared match state, the
 * channel, a clock offset and the local player's id come in through the constructor. From them the
 * class derives server time and the race clock, agrees the race settings, and builds the race
 * class that fits the match's event. The caller sends the local rider's state with Send and drains
 * peers' messages into the race with Receive. Both use the same short payload keys, and the keys
 * present depend on the race class. Dispose closes the channel.
 */
using System.Text.Json;
using PelveRen.Arcade.Games.OpenRoad;
using PelveRen.Arcade.Online;

namespace PelveRen.Arcade.Games.Velodrome;

// Live velodrome: a track match against other riders over a realtime channel. Messages carry
// race-clock times, measured from the match's shared start.
public sealed class LiveTrack : IDisposable
{
    /// <summary>
    /// Event name for outgoing position broadcasts. Receive skips any incoming message under
    /// another name, after first passing "say" messages to the chat.
    /// </summary>
    public const string PositionEvent = "tk";

    public LiveTrack(TrackMatchState match, RealtimeChannel channel, double clockOffset, Guid me)
    {
        Match = match;
        Channel = channel;
        Chat = new QuickChat();
        Me = me;
        // Seconds added to local UTC to get server time. For example, an offset of 1.5 puts
        // ServerNow 1.5 seconds ahead of the local clock.
        ClockOffset = clockOffset;
    }
    public TrackMatchState Match { get; }
    public RealtimeChannel Channel { get; }
    public QuickChat Chat { get; }
    public Guid Me { get; }
    public double ClockOffset { get; }

    public DateTimeOffset ServerNow => DateTimeOffset.UtcNow.AddSeconds(ClockOffset);
    /// <summary>
    /// With no StartAt, ServerNow is subtracted from itself, giving 0. If the start is 3 seconds
    /// after ServerNow, this is 3 and RaceTime is -3.
    /// </summary>
    public double SecondsToStart => ((Match.StartAt ?? ServerNow) - ServerNow).TotalSeconds;
    // The race clock: negative through the countdown, rolling from zero at the gun.
    public double RaceTime => -SecondsToStart;
    /// <summary>
    /// A missing event maps to the enum value 0.
    /// </summary>
    public TrackEvent Event => (TrackEvent)(Match.Event ?? 0);
    /// <summary>
    /// Everyone in the match except the local rider, matched by id.
    /// </summary>
    public IEnumerable<TrackMatchPlayer> Others => Match.Players.Where(p => p.PlayerId != Me);

    // The first other rider, by name.
    public string OpponentName
    {
        get
        {
            // Names are cleaned in player order and the first is taken. No other riders gives
            // null, and a cleaned name may be empty; both cases fall back to "RIVAL".
            var name = Others.Select(p => PlayerProfile.CleanName(p.Name)).FirstOrDefault();
            return string.IsNullOrEmpty(name) ? "RIVAL" : name;
        }
    }

    /// <summary>
    /// For example, match 42 uses the channel "track-match-42".
    /// </summary>
    public static string ChannelName(long match) => $"track-match-{match}";

    // The agreed race kit: event and distance come from the match; each rider keeps their own
    // robot, trainer and fitness settings.
    public TrackSettings Settings(TrackSettings mine) => SettingsFor(Match, mine);

    /// <summary>
    /// Distance defaults to 4 km when the match has none. The field is fixed at 8 with robot
    /// opponents and no ghost, whatever the local settings say.
    /// </summary>
    public static TrackSettings SettingsFor(TrackMatchState match, TrackSettings mine) => new()
    {
        Event = (TrackEvent)(match.Event ?? 0),
        Km = match.Km ?? 4,
        Field = 8,
        Opponent = TrackOpponent.Robot,
        RobotPercent = mine.RobotPercent,
        TeamPercent = mine.TeamPercent,
        Ghost = false,
        DemoWatts = mine.DemoWatts,
        TrainerHills = mine.TrainerHills,
        Ftp = mine.Ftp,
        Weight = mine.Weight,
    };

    /// <summary>
    /// The match seed, or 1 when absent, goes to every race class. Bunch events get a LiveBunch
    /// roster built from the players, team pursuit gets LiveTeams, and any other event is a single
    /// race against OpponentName.
    /// </summary>
    public TrackRaceBase CreateRace(TrackSettings settings) => Event switch
    {
        TrackEvent.Scratch or TrackEvent.Elimination or TrackEvent.Keirin or TrackEvent.Sprint =>
            new BunchRace(settings, Match.Seed ?? 1, new LiveBunch(Me, Match.Players)),
        TrackEvent.TeamPursuit =>
            new TeamPursuitRace(settings, null, Match.Seed ?? 1, new LiveTeams(Me, Match.Players)),
        _ => new TrackRace(settings, null, Match.Seed ?? 1, OpponentName),
    };

    // This rider's own state, broadcast to the room; "t" is the sender's race time.
    public void Send(TrackRaceBase race, string name)
    {
        // Sender id, name and race time are sent for every race class. Time is rounded to
        // hundredths.
        var payload = new Dictionary<string, object?>
        {
            ["p"] = Me.ToString(),
            ["n"] = name,
            ["t"] = Math.Round(race.Time, 2),
        };
        // The team pursuit fields come from Outgoing(). The nested state under "s" is added only
        // when the race has one, and its "e" is null until finished.
        if (race is TeamPursuitRace team)
        {
            var m = team.Outgoing();
            payload["k"] = m.Team;
            payload["d"] = Math.Round(m.Distance, 2);
            payload["v"] = Math.Round(m.Speed, 2);
            payload["x"] = m.Dropped;
            payload["q"] = m.Pulls;
            payload["a"] = m.Extends;
            payload["g"] = Math.Round(m.Gap, 2);
            payload["w"] = (int)Math.Round(m.Watts);
            if (m.State is { } st)
                payload["s"] = new Dictionary<string, object?>
                {
                    ["f"] = Math.Round(st.Front, 2),
                    ["v"] = Math.Round(st.Speed, 2),
                    ["u"] = Math.Round(st.TurnFrom, 2),
                    ["o"] = st.Order.Select(id => id.ToString()).ToArray(),
                    ["a"] = Math.Round(st.Extra, 1),
                    ["e"] = st.Finish is { } fin ? Math.Round(fin, 2) : (double?)null,
                };
        }
        else if (race is BunchRace bunch)
        {
            // Watts go out as a whole number; the other values are rounded to two places.
            payload["d"] = Math.Round(race.Player.Distance, 2);
            payload["v"] = Math.Round(race.Player.Speed, 2);
            payload["l"] = Math.Round(race.Player.Lane, 2);
            payload["w"] = (int)Math.Round(race.Player.Watts);
            // The robots as this race holds them, one array per robot slot.
            payload["b"] = bunch.Bots.Select(b => new[] { b.Bot, Math.Round(b.S, 2), Math.Round(b.Lane + BunchRace.LaneOffset, 2),
                                                          Math.Round(b.Speed, 2), Math.Round(b.Watts) }).ToArray();
            // The riders that are out, and the host epoch while this rider hosts the robots.
            payload["o"] = bunch.OutIds.Select(id => id.ToString()).ToArray();
            // The epoch key is left out entirely when the race holds no host epoch.
            if (bunch.HostEpoch is { } epoch)
                payload["e"] = epoch;
        }
        else
        {
            // Single races send their finish time, or null while still riding.
            payload["d"] = Math.Round(race.Player.Distance, 2);
            payload["v"] = Math.Round(race.Player.Speed, 2);
            payload["f"] = race.Player.FinishTime is { } finish ? Math.Round(finish, 2) : (double?)null;
            payload["w"] = (int)Math.Round(race.Player.Watts);
        }
        Channel.Broadcast(PositionEvent, payload);
    }

    // Applies everything the room sent this frame to the race.
    public void Receive(TrackRaceBase race)
    {
        // Drains every queued message in one call, so a frame's backlog is applied at once.
        while (Channel.TryReceive(out var name, out var payload))
        {
            if (name == "say")
                Chat.Heard(payload, Me);
            if (name != PositionEvent) continue;
            // A missing key, a wrong JSON kind, a bad format or a short bot array throws one of
            // the caught types. Then only that message is dropped, and any updates already applied
            // from it stay.
            try
            {
                // Messages without a parseable id, or echoing the local rider, are ignored.
                if (!Guid.TryParse(payload.GetProperty("p").GetString(), out var id) || id == Me) continue;
                // The keys t, d and v are required. The keys f and w stay null unless they hold a
                // number.
                var t = payload.GetProperty("t").GetDouble();
                var d = payload.GetProperty("d").GetDouble();
                var v = payload.GetProperty("v").GetDouble();
                var finish = payload.TryGetProperty("f", out var f) && f.ValueKind == JsonValueKind.Number
                    ? (double?)f.GetDouble() : null;
                var w = payload.TryGetProperty("w", out var ww) && ww.ValueKind == JsonValueKind.Number
                    ? (double?)ww.GetDouble() : null;
                if (race is TrackRace single)
                    single.RemoteUpdate(d, v, t, finish, w);
                else if (race is TeamPursuitRace team)
                {
                    TeamState? state = null;
                    // Order ids that fail to parse become Guid.Empty and stay in the list. A
                    // missing extra is read as 0 and a missing finish as null.
                    if (payload.TryGetProperty("s", out var st) && st.ValueKind == JsonValueKind.Object)
                        state = new TeamState(
                            st.GetProperty("f").GetDouble(),
                            st.GetProperty("v").GetDouble(),
                            st.GetProperty("u").GetDouble(),
                            st.GetProperty("o").EnumerateArray()
                                .Select(o => Guid.TryParse(o.GetString(), out var g) ? g : Guid.Empty).ToList(),
                            st.TryGetProperty("a", out var extra) && extra.ValueKind == JsonValueKind.Number ? extra.GetDouble() : 0,
                            st.TryGetProperty("e", out var fin) && fin.ValueKind == JsonValueKind.Number ? fin.GetDouble() : null);
                    // Dropped counts only for a literal true. Pulls, gap, watts and extends
                    // default to 0.
                    team.Incoming(new TeamMessage(
                        id,
                        payload.GetProperty("k").GetInt32(),
                        t,
                        d,
                        v,
                        payload.TryGetProperty("x", out var drop) && drop.ValueKind == JsonValueKind.True,
                        payload.TryGetProperty("q", out var pull) ? pull.GetInt32() : 0,
                        state,
                        payload.TryGetProperty("g", out var gap) && gap.ValueKind == JsonValueKind.Number ? gap.GetDouble() : 0,
                        w ?? 0,
                        payload.TryGetProperty("a", out var extends) && extends.ValueKind == JsonValueKind.Number ? extends.GetInt32() : 0));
                }
                else if (race is BunchRace bunch)
                {
                    // Falls back to "RIDER" when the name is null or cleans to empty.
                    var name2 = PlayerProfile.CleanName(payload.GetProperty("n").GetString() ?? "RIDER");
                    // The final false marks this entry as a human rider, not a robot.
                    bunch.RemoteRider(id, name2.Length > 0 ? name2 : "RIDER",
                                      d, (float)payload.GetProperty("l").GetDouble(), v, w ?? 0, t, false);
                    var host = payload.TryGetProperty("e", out var epoch) && epoch.ValueKind == JsonValueKind.Number;
                    // Because of short-circuiting, FromHost is consulted only when an epoch or a
                    // non-empty robot array is present. Without an epoch, 0 is passed.
                    var bots = payload.TryGetProperty("b", out var riders) && riders.ValueKind == JsonValueKind.Array;
                    // A message carrying robots or a host epoch is only adopted when the sender is
                    // accepted as the robots' host.
                    if ((!host && (!bots || riders.GetArrayLength() == 0))
                        || bunch.FromHost(id, host ? epoch.GetInt32() : 0) != RobotHost.Verdict.Ignore)
                    {
                        if (bots)
                        {
                            // Identities follow the host's robot slots.
                            var local = new LiveBunch(Me, Match.Players);
                            // Each robot entry is [slot, distance, lane, speed, watts], and watts
                            // default to 0 when the entry has only four items. The robot's id
                            // comes from the local roster's BotId for that slot.
                            foreach (var rider in riders.EnumerateArray())
                            {
                                // The slot arrives as a JSON number, so it is read as a double and
                                // truncated.
                                var i = (int)rider[0].GetDouble();
                                // Liveries wrap by slot. With six liveries, for example, slot 7
                                // uses entry 1.
                                var livery = RideRules.RobotLivery[i % RideRules.RobotLivery.Length].Item1;
                                bunch.RemoteRider(local.BotId(i), livery,
                                    rider[1].GetDouble(), (float)rider[2].GetDouble(),
                                    rider[3].GetDouble(), rider.GetArrayLength() > 4 ? rider[4].GetDouble() : 0,
                                    t, true);
                            }
                        }
                        // Unlike the team order list, ids here that fail to parse are dropped
                        // rather than kept as Guid.Empty.
                        if (payload.TryGetProperty("o", out var outs) && outs.ValueKind == JsonValueKind.Array)
                            bunch.RemoteOuts(outs.EnumerateArray()
                                .Select(o => Guid.TryParse(o.GetString(), out var g) ? g : Guid.Empty)
                                .Where(g => g != Guid.Empty));
                    }
                }
            }
            catch (Exception ex) when (ex is KeyNotFoundException or InvalidOperationException
                                         or FormatException or IndexOutOfRangeException)
            {
                // A malformed or partial peer message is skipped.
            }
        }
    }

    /// <summary>
    /// Disposing the tracker closes the channel passed to the constructor.
    /// </summary>
    public void Dispose() => Channel.Dispose();
}

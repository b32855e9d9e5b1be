using PelveRen.Arcade.Online;
using Microsoft.Xna.Framework;

namespace PelveRen.Arcade.Games.OpenRoad;

/// <summary>
/// One shared ride.
///
/// The lobby groups players into heats and records, per heat, the moment the ride
/// begins and a seed. Every client runs the same ride from that instant, and each
/// sends its own rider's position over the heat's channel; the steward also sends
/// the robots' positions.
/// </summary>
public sealed class LiveRide : IDisposable
{
    /// <summary>
    /// Receive handles only this event and "say"; it drops every other event.
    /// </summary>
    public const string PositionEvent = "st";

    /// <summary>
    /// _mine holds the robots this client drives. _made holds every robot built here, even ones
    /// removed from the race, so Steward can average their watts or bring them back.
    /// </summary>
    private readonly List<(Rider Rider, Guid Id)> _mine = [];
    private readonly List<(Rider Rider, Guid Id, double Watts)> _made = [];

    public LiveRaceState Race { get; private set; }
    public RealtimeChannel Channel { get; }

    /// <summary>Quick chat among the heat's riders.</summary>
    public QuickChat Chat { get; }

    /// <summary>Server time minus this machine's, in seconds.</summary>
    public double ClockOffset { get; private set; }

    /// <summary>Server-relative now, corrected for this machine's clock skew.</summary>
    public DateTimeOffset ServerNow => DateTimeOffset.UtcNow.AddSeconds(ClockOffset);

    /// <summary>Seconds until the field may leave — negative once the race is on.</summary>
    public double SecondsToStart => (Race.StartAt - ServerNow).TotalSeconds;

    /// <summary>Race clock: 0 at the start gun, then the ride's own seconds.</summary>
    public double RaceTime => -SecondsToStart;

    public int Level => Race.Level;

    /// <summary>
    /// Seconds between position messages: a bigger heat sends more slowly, between one
    /// and two and a half seconds.
    /// </summary>
    public static double SendSeconds(int riders) => Math.Clamp(riders / 20.0, 1.0, 2.5);

    /// <summary>The name of the heat's realtime channel.</summary>
    public static string ChannelName(LiveRaceState race) =>
        $"live-race-{race.RaceId}-h{race.Heat}";

    // The heat's own rider colours, picked deterministically from the player's id so
    // everyone agrees on colours without it ever being said.
    private static readonly Color[] Colours =
    [
        new Color(230, 50, 50), new Color(60, 110, 255), new Color(50, 200, 80),
        new Color(180, 80, 235), new Color(255, 140, 30), new Color(40, 200, 210),
        new Color(240, 90, 170), new Color(150, 220, 60), new Color(120, 90, 255),
        new Color(255, 100, 80), new Color(70, 170, 255), new Color(200, 160, 110),
    ];

    public LiveRide(LiveRaceState race, RealtimeChannel channel, double clockOffset)
    {
        Race = race;
        Channel = channel;
        Chat = new QuickChat();
        ClockOffset = clockOffset;
    }

    /// <summary>
    /// BotId, First and RunsRobots all read the current player list. A change in who is first
    /// changes what they return.
    /// </summary>
    public void Update(LiveRaceState race, double clockOffset)
    {
        Race = race;
        ClockOffset = clockOffset;
    }

    /// <summary>
    /// The uint cast keeps the index non-negative when the hash is negative.
    /// </summary>
    public static Color ColourFor(Guid id) =>
        Colours[(int)((uint)id.GetHashCode() % (uint)Colours.Length)];

    /// <summary>
    /// The ride the whole heat runs. Identical on every client — seed first — so the
    /// world scene, the robots, the hills and the finish are the same race for
    /// everybody, which is the entire point.
    /// </summary>
    public RideSettings Settings(RideSettings mine) => new()
    {
        Goal = RideGoal.Distance,
        Distance = Race.DistanceKm,
        Laps = RideSettings.LapsFor(
            (TerrainKind)Math.Clamp(Race.Terrain, 0, RideSettings.TerrainNames.Length - 1),
            Race.DistanceKm * 1000),
        Miles = false,
        Terrain = (TerrainKind)Math.Clamp(Race.Terrain, 0, RideSettings.TerrainNames.Length - 1),
        WorldSpeed = Math.Clamp(Race.WorldSpeed, 0, RideSettings.SpeedFactors.Length - 1),
        Robots = LiveLevels.RobotsFor(Math.Max(Race.Players.Count, 1)),
        MinWatts = LiveLevels.RobotWatts[Math.Clamp(Level, 0, 3)].Lo,
        MaxWatts = LiveLevels.RobotWatts[Math.Clamp(Level, 0, 3)].Hi,
        // Feel is personal — it never enters the simulation, so each rider keeps their own.
        Style = mine.Style,
        TrainerHills = mine.TrainerHills,
        Steering = mine.Steering,
        DemoWatts = mine.DemoWatts,
        Ftp = mine.Ftp,
        Weight = mine.Weight,
    };

    /// <summary>
    /// Whether this player carries the robots: the first player in the heat, or anyone
    /// while the heat lists nobody.
    /// </summary>
    public bool RunsRobots(Guid me) =>
        Race.Players.Count == 0 || Race.Players[0].PlayerId == me;

    /// <summary>Who speaks for the robots; null until the robots are set up.</summary>
    public RobotHost? Host { get; private set; }

    /// <summary>The robots this client rides for.</summary>
    public IEnumerable<Rider> MyRobots => _mine.Select(b => b.Rider);

    /// <summary>
    /// Records the robots made for the ride under their ids. This client keeps them if
    /// it is their steward; otherwise they leave the race.
    /// </summary>
    public void SetUpRobots(RideRace race, Guid me, IReadOnlyList<Rider> robots)
    {
        // The host has to exist before the loop, because Host.Mine decides each robot's fate.
        Host = new RobotHost(Race.Players.Select(p => p.PlayerId).ToList(), me, true);
        for (var i = 0; i < robots.Count; i++)
        {
            // BotId(i) depends only on the index, so clients agree on robot ids only if the robots
            // come in the same order. A robot with no brain is recorded at 200 W.
            _made.Add((robots[i], BotId(i), robots[i].Robot?.TargetWatts ?? 200));
            if (Host.Mine) _mine.Add((robots[i], BotId(i)));
            else race.Remove(robots[i]);
        }
    }

    /// <summary>Takes the robots over once their steward has gone quiet, riding each on
    /// from where it was. Returns true on the moment of standing in.</summary>
    public bool Steward(RideRace race)
    {
        // Nothing to do when there is no host yet, when this client already steers, or when there
        // are no robots made here and none heard.
        if (Host is not { } host || host.Mine
            || _made.Count == 0 && !race.Riders.Any(r => r.RemoteRobot)) return false;
        // The callback counts an id as live if a rider with that RemoteId was heard less than 8
        // race seconds ago.
        if (!host.TakeOver(race.Time,
                id => race.Riders.Any(r => r.RemoteId == id
                    && race.Time - r.LastHeard < 8))) return false;
        var offline = race.Riders.Where(r => r.RemoteRobot).ToList();
        // With nothing made here, this uses the middle of the group's band; group 2 gives (220 +
        // 290) / 2 = 255 W.
        var watts = _made.Count > 0
            ? _made.Average(b => b.Watts)
            : (LiveLevels.RobotWatts[Math.Clamp(Level, 0, 3)].Lo
                + LiveLevels.RobotWatts[Math.Clamp(Level, 0, 3)].Hi) / 2.0;
        // Multiplication binds before ^, so the seed is Seed ^ (Epoch * 7919). The same epoch
        // gives the same run of personas.
        var personas = new Random(Race.Seed ^ host.Epoch * 7919);
        foreach (var robot in offline)
        {
            // A robot keeps the average it was heard riding, if there is one.
            var id = robot.RemoteId!.Value;
            // A heard average of 30 W or less is taken as no reading, and the fallback watts are
            // used.
            race.TakeOver(robot,
                new RobotBrain(robot.RemoteAverage > 30 ? robot.RemoteAverage : watts, personas.Next()));
            _mine.Add((robot, id));
        }
        // No robots heard from anyone: early in the ride, bring back the ones made here.
        if (offline.Count == 0 && race.Time < 30)
            foreach (var (rider, id, w) in _made)
            {
                // These robots were removed from the race in SetUpRobots, so they are added back.
                // This happens only in the first 30 race seconds.
                race.Add(rider);
                _mine.Add((rider, id));
            }
        // True once the takeover is accepted, even if no robot was found to ride.
        return true;
    }

    /// <summary>
    /// Another steward holds the robots: hand each of ours back to be driven by its
    /// messages.
    /// </summary>
    private void GiveUp(RideRace race)
    {
        // Robots no longer in the race are skipped, but the list is emptied either way.
        foreach (var (rider, id) in _mine)
            if (race.Riders.Contains(rider)) race.HandOver(rider, id);
        _mine.Clear();
    }

    /// <summary>A robot's id, derived from the first player's id so every client gives
    /// it the same one.</summary>
    public Guid BotId(int index)
    {
        // The 1 added to the index keeps index 0 off the base id, and byte 14 is flipped as well.
        // The index is cut to a byte, so indices 0 to 254 give distinct ids.
        var seed = (Race.Players.Count > 0 ? Race.Players[0].PlayerId : Guid.Empty).ToByteArray();
        seed[15] ^= (byte)(index + 1);
        seed[14] ^= 0xA5;
        return new Guid(seed);
    }

    public void Send(Guid me, string name, Rider rider, double raceTime, bool demo) =>
        Channel.Broadcast(PositionEvent, Message(me, name, rider, raceTime, demo, false));

    /// <summary>The steward sends the position of each robot it rides for, under the
    /// robot's own id.</summary>
    public void SendRobots(Guid me, double raceTime)
    {
        // Only the current steward sends robot positions.
        if (Host is not { } host || !host.Mine) return;
        foreach (var (rider, id) in _mine)
            Channel.Broadcast(PositionEvent,
                Message(id, rider.Name, rider, raceTime, false, true, me, host.Epoch));
    }

    /// <summary>One position message. A steward's message also carries its own id as
    /// <paramref name="host"/> and the epoch of its claim.</summary>
    private Dictionary<string, object?> Message(Guid id, string name, Rider rider, double raceTime,
        bool demo, bool robot, Guid? host = null, int epoch = 0)
    {
        // Values are rounded to two places to keep messages short. "f" stays null until the finish
        // and "r" is null for humans; Receive reads them only as a number or as JSON true.
        var message = new Dictionary<string, object?>
        {
            ["p"] = id.ToString(),
            ["n"] = name,
            ["s"] = Math.Round(rider.S, 2),
            ["l"] = Math.Round(rider.Lane, 2),
            ["v"] = Math.Round(rider.Speed, 2),
            ["w"] = (int)Math.Round(rider.Watts),
            ["t"] = Math.Round(raceTime, 2),
            ["f"] = rider.FinishTime is { } t ? Math.Round(t, 2) : null,
            ["a"] = (int)Math.Round(rider.AverageWatts),
            ["m"] = rider.MaxWatts,
            ["d"] = demo,
            ["g"] = Level,
            // Set on robots only; absent on human riders.
            ["r"] = robot ? true : null,
        };
        // A steward's messages name it and the epoch of its claim.
        if (host is { } steward)
        {
            message["h"] = steward.ToString();
            message["e"] = epoch;
        }
        return message;
    }

    /// <summary>
    /// Used as the speaker for robot messages that name no steward.
    /// </summary>
    private Guid First => Race.Players.Count > 0 ? Race.Players[0].PlayerId : Guid.Empty;

    public void Receive(RideRace race, Guid me)
    {
        // Drains the whole queue on every call.
        while (Channel.TryReceive(out var evt, out var p))
        {
            // Chat is handled here; the event check below then skips it.
            if (evt == "say") Chat.Heard(p, me);
            if (evt != PositionEvent) continue;
            try
            {
                var player = p.GetProperty("p");
                if (!Guid.TryParse(player.GetString(), out var pid) || pid == me) continue;
                // Only a literal JSON true marks a robot. A missing or false "r" counts as human.
                var robot = p.TryGetProperty("r", out var robotEl) && robotEl.ValueKind == System.Text.Json.JsonValueKind.True;
                // A robot's message is weighed by who sent it; without a named steward it
                // counts as the first player's.
                if (robot && Host is { } host)
                {
                    // A missing or unparsable "h" means the first player, and a missing "e" means
                    // epoch 0.
                    var speaker = p.TryGetProperty("h", out var h) && h.ValueKind == System.Text.Json.JsonValueKind.String
                        && Guid.TryParse(h.GetString(), out var hid) ? hid : First;
                    var epoch = p.TryGetProperty("e", out var e) && e.ValueKind == System.Text.Json.JsonValueKind.Number
                        ? e.GetInt32() : 0;
                    // Ignore drops the whole message. After GiveUp, and for any other verdict, the
                    // position is still applied below.
                    switch (host.Heard(speaker, epoch, race.Time))
                    {
                        case RobotHost.Verdict.Ignore: continue;
                        case RobotHost.Verdict.GiveUp: GiveUp(race); break;
                    }
                }
                if (race.Riders.All(r => r.RemoteId != pid))
                {
                    // A name that cleans down to nothing is shown as "RIDER".
                    var name = PlayerProfile.CleanName(p.GetProperty("n").GetString() ?? "RIDER");
                    // A robot takes its livery colour by name; a human keeps the colour
                    // of their id.
                    var livery = robot
                        ? RideRules.RobotLivery.FirstOrDefault(l => l.Item1 == name) : default;
                    // A null Item1 means no livery matched the name, so the colour comes from the
                    // id.
                    var added = race.AddRemote(pid, name.Length > 0 ? name : "RIDER",
                        livery.Item1 is null ? ColourFor(pid) : livery.Item2);
                    added.RemoteRobot = robot;
                    added.S = p.GetProperty("s").GetDouble();
                    // The group is clamped to 0..3 and left null when absent.
                    added.Level = p.TryGetProperty("g", out var lvl) && lvl.ValueKind == System.Text.Json.JsonValueKind.Number
                        ? Math.Clamp(lvl.GetInt32(), 0, 3) : null;
                }
                var finish = p.TryGetProperty("f", out var fEl) && fEl.ValueKind == System.Text.Json.JsonValueKind.Number
                    ? fEl.GetDouble() : (double?)null;
                // A missing key, a wrong value kind or an out-of-range number throws, and the
                // message is skipped below. A rider added just above stays in the race.
                race.UpdateRemote(pid, p.GetProperty("s").GetDouble(),
                    (float)p.GetProperty("l").GetDouble(),
                    p.GetProperty("v").GetDouble(), p.GetProperty("w").GetDouble(),
                    finish, p.GetProperty("t").GetDouble(),
                    p.GetProperty("a").GetDouble(), p.GetProperty("m").GetInt32(),
                    p.TryGetProperty("d", out var d) && d.ValueKind == System.Text.Json.JsonValueKind.True);
            }
            catch (InvalidOperationException) { }
            catch (FormatException) { }
            catch (KeyNotFoundException) { }
        }
    }

    /// <summary>
    /// The ride owns the channel it was given and closes it here.
    /// </summary>
    public void Dispose() => Channel.Dispose();
}

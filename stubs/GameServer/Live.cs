// Stands in for the game's live lobbies: road races every 15 minutes with heats, the friends' party lobby, and track matches (every 15 minutes, or now).
namespace PelveRen.GameServer;

sealed partial class Db
{
    static readonly TimeSpan Quarter = TimeSpan.FromMinutes(15);
    /// <summary>Signing up closes, and heats and matches are made, this long before a start.</summary>
    static readonly TimeSpan Close = TimeSpan.FromSeconds(30);
    /// <summary>A lobby row not refreshed this long is gone: the lobbies ask every two or three seconds.</summary>
    static readonly TimeSpan Fresh = TimeSpan.FromSeconds(15);
    /// <summary>A road rider not heard from this long gives the place up.</summary>
    static readonly TimeSpan Gone = TimeSpan.FromMinutes(3);
    /// <summary>The track's slots sit five minutes past each quarter.</summary>
    static readonly TimeSpan TrackOffset = TimeSpan.FromMinutes(5);
    /// <summary>Every client rides the first four terrains; a heat is up to six riders, a track field eight.</summary>
    const int ClassicTerrains = 4, HeatSize = 6, TrackField = 8;
    long _lastId;

    /// <summary>The rider's power group, as the client sorts them: under 150 W, 150-219, 220-289, 290 and up.</summary>
    static int LevelFor(int ftp) => ftp >= 150 ? (ftp >= 220 ? ftp >= 290 ? 3 : 2 : 1) : 0;

    /// <summary>The first start strictly after a moment, on a grid of that step shifted by the offset.</summary>
    static DateTimeOffset Next(DateTimeOffset after, TimeSpan step, TimeSpan offset) =>
        new(((after.UtcTicks - offset.Ticks) / step.Ticks + 1) * step.Ticks + offset.Ticks, TimeSpan.Zero);

    // ---------------------------------------------------------------
    // Live road races: one every quarter-hour, cut into heats 30 s before the start
    // ---------------------------------------------------------------

    sealed class LiveRider(Guid id)
    {
        public Guid Id = id;
        public string Name = "";
        public int Ftp, Level;
        public int? Heat;
        public DateTimeOffset Seen;
    }

    sealed class LiveRace
    {
        public long Id;
        public DateTimeOffset StartAt;
        public string Title = "";
        public int Seed, DistanceKm, Terrain;
        public bool HeatsSet;
        public List<LiveRider> Riders = [];
    }

    readonly Dictionary<long, LiveRace> _races = [];
    readonly Dictionary<DateTimeOffset, LiveRace> _boards = [];

    /// <summary>The board starting then; its terrain, distance and seed follow from its quarter-hour.</summary>
    LiveRace Board(DateTimeOffset start, int terrains)
    {
        if (_boards.TryGetValue(start, out var race)) return race;
        var n = start.ToUnixTimeSeconds() / 900;
        race = new LiveRace
        {
            Id = ++_lastId, StartAt = start, Title = "LIVE RACE", Seed = new Random((int)n).Next(),
            DistanceKm = (int)(10 + n % 3 * 5), Terrain = (int)(n % terrains),
        };
        return _races[race.Id] = _boards[start] = race;
    }

    /// <summary>Drops the riders gone quiet, and from 30 s before the start makes the heats: strongest together, even heats of up to six.</summary>
    void Tidy(LiveRace race, DateTimeOffset now)
    {
        if (race.HeatsSet) return;
        race.Riders.RemoveAll(r => now - r.Seen > Gone);
        if (now < race.StartAt - Close) return;
        var order = race.Riders.OrderByDescending(r => r.Level).ThenByDescending(r => r.Ftp).ToList();
        var heats = (order.Count + HeatSize - 1) / HeatSize;
        for (var i = 0; i < order.Count; i++) order[i].Heat = i * heats / order.Count;
        race.Riders = order;
        race.HeatsSet = true;
    }

    /// <summary>The race as one rider sees it: before the heats everyone, after them the rider's own heat (none when squeezed out).</summary>
    object LiveState(LiveRace race, Guid player, DateTimeOffset now)
    {
        var me = race.Riders.Find(r => r.Id == player);
        var heat = race.HeatsSet ? me?.Heat : null;
        var field = race.HeatsSet ? race.Riders.Where(r => heat != null && r.Heat == heat).ToList() : race.Riders;
        // The heat's robots ride at its middle rider's group, the same for everyone in it.
        var level = race.HeatsSet ? field.Count > 0 ? field[field.Count / 2].Level : 0 : me?.Level ?? 0;
        return new[]
        {
            new
            {
                RaceId = race.Id, race.StartAt, Kind = 0, race.Title, race.Seed, race.DistanceKm, race.Terrain, WorldSpeed = 0,
                ServerNow = now, race.HeatsSet, Heat = heat, Level = level, Riders = race.Riders.Count,
                Players = field.Select(r => new { PlayerId = r.Id, r.Name, r.Level, Country = Country(r.Id) }).ToList(),
            },
        };
    }

    /// <summary>The next two hours of boards, from the first that is still open, on the terrains the asker knows.</summary>
    public object LiveSchedule(Args a, DateTimeOffset now)
    {
        var player = a.Id("p_player");
        var terrains = Math.Max(1, a.Int("p_terrains"));
        var first = Next(now + Close, Quarter, TimeSpan.Zero);
        return Enumerable.Range(0, 8).Select(i => Board(first + i * Quarter, terrains)).Where(r => r.Terrain < terrains).Select(r =>
        {
            Tidy(r, now);
            return new
            {
                r.StartAt, Kind = 0, r.Title, r.DistanceKm, r.Terrain, WorldSpeed = 0, Riders = r.Riders.Count,
                Joined = r.Riders.Any(x => x.Id == player), ServerNow = now,
            };
        }).ToList();
    }

    public object LiveJoin(Args a, DateTimeOffset now)
    {
        var start = a.When("p_start");
        if (start.UtcTicks % Quarter.Ticks != 0 || start <= now) throw new Refused(400, "22023", "no live race starts then");
        var race = Board(start, ClassicTerrains);
        Tidy(race, now);
        var player = a.Id("p_player");
        var me = race.Riders.Find(r => r.Id == player);
        if (me is null)
        {
            if (race.HeatsSet) throw new Refused(400, "P0001", "the heats are made: take the next race");
            race.Riders.Add(me = new LiveRider(player));
        }
        // Once the heats are made a rider's group stays what it was cut by.
        if (!race.HeatsSet) (me.Name, me.Ftp, me.Level) = (a.Str("p_name"), a.Int("p_ftp"), LevelFor(a.Int("p_ftp")));
        me.Seen = now;
        return LiveState(race, player, now);
    }

    public object LiveHeartbeat(Args a, DateTimeOffset now)
    {
        if (!_races.TryGetValue(a.Long("p_race"), out var race)) return Array.Empty<object>();
        Tidy(race, now);
        var player = a.Id("p_player");
        if (race.Riders.Find(r => r.Id == player) is { } me) me.Seen = now;
        return LiveState(race, player, now);
    }

    /// <summary>Gives the place up; once the heats are made the field stays as it was cut.</summary>
    public object? LiveLeave(Args a, DateTimeOffset now)
    {
        var player = a.Id("p_player");
        if (_races.TryGetValue(a.Long("p_race"), out var race) && !race.HeatsSet) race.Riders.RemoveAll(r => r.Id == player);
        return null;
    }

    // ---------------------------------------------------------------
    // Ride with friends: a lobby per group code, and a race for all of it 20 s after a start
    // ---------------------------------------------------------------

    public sealed record Member(Guid Id, string Name, int Ftp, int Terrains, DateTimeOffset Joined, DateTimeOffset Seen);
    sealed record PartyRace(bool Track, long? RaceId, long? MatchId, string Title, string StartedBy, DateTimeOffset StartAt);
    readonly Dictionary<string, Dictionary<Guid, Member>> _parties = [];
    readonly Dictionary<string, PartyRace> _partyRaces = [];

    /// <summary>Who is in a group's lobby now, in the order they came.</summary>
    public List<Member> PartyMembers(string group, DateTimeOffset now) =>
        _parties.GetValueOrDefault(group)?.Values.Where(m => now - m.Seen <= Fresh).OrderBy(m => m.Joined).ToList() ?? [];

    static string PartyGroup(Args a) => a.Text("p_group")?.ToUpperInvariant() ?? throw new Refused(400, "22023", "a party needs a group code");

    Member Ping(Args a, string group, DateTimeOffset now)
    {
        var party = _parties.TryGetValue(group, out var p) ? p : _parties[group] = [];
        var id = a.Id("p_player");
        var joined = party.TryGetValue(id, out var was) && now - was.Seen <= Fresh ? was.Joined : now;
        return party[id] = new Member(id, a.Str("p_name"), a.Int("p_ftp"), a.Int("p_terrains"), joined, now);
    }

    /// <summary>The lobby, and its race while that is still to start.</summary>
    object PartyState(string group, DateTimeOffset now)
    {
        var race = _partyRaces.GetValueOrDefault(group) is { } r && r.StartAt > now ? r : null;
        return new[]
        {
            new
            {
                ServerNow = now,
                Members = PartyMembers(group, now).Select(m => new { PlayerId = m.Id, m.Name, m.Ftp, Country = Country(m.Id), m.Terrains }).ToList(),
                RaceTrack = race?.Track, race?.RaceId, race?.MatchId, race?.Title, race?.StartedBy, race?.StartAt,
            },
        };
    }

    public object PartyPing(Args a, DateTimeOffset now)
    {
        var group = PartyGroup(a);
        Ping(a, group, now);
        return PartyState(group, now);
    }

    /// <summary>Starts a race for everyone in the lobby, unless one is already on its way.</summary>
    public object PartyStart(Args a, DateTimeOffset now)
    {
        var group = PartyGroup(a);
        var starter = Ping(a, group, now);
        if (_partyRaces.GetValueOrDefault(group) is { } going && going.StartAt > now) return PartyState(group, now);
        var members = PartyMembers(group, now);
        var (track, km, trackEvent) = (a.Int("p_track") != 0, a.Int("p_km"), a.Int("p_event"));
        if (track && trackEvent == 0 && members.Count != 2) throw new Refused(400, "P0001", "a pursuit is for two riders");
        var startAt = now + TimeSpan.FromSeconds(20);
        if (track)
        {
            var match = NewMatch(trackEvent, km, startAt, members.Select(m => (m.Id, m.Name, m.Ftp)));
            _partyRaces[group] = new PartyRace(true, null, match.Id, $"GROUP {group} · TRACK" + (km > 0 ? $" {km} KM" : ""), starter.Name, startAt);
        }
        else
        {
            // One heat of the whole lobby, made at once.
            var race = new LiveRace
            {
                Id = ++_lastId, StartAt = startAt, Title = $"GROUP {group} · {km} KM", Seed = Random.Shared.Next(),
                DistanceKm = km, Terrain = a.Int("p_terrain"), HeatsSet = true,
                Riders = members.Select(m => new LiveRider(m.Id) { Name = m.Name, Ftp = m.Ftp, Level = LevelFor(m.Ftp), Heat = 0, Seen = now }).ToList(),
            };
            _races[race.Id] = race;
            _partyRaces[group] = new PartyRace(false, race.Id, null, race.Title, starter.Name, startAt);
        }
        return PartyState(group, now);
    }

    public object PartyTrackState(Args a, DateTimeOffset now) =>
        _matches.TryGetValue(a.Long("p_match"), out var match) ? MatchState(match, a.Id("p_player"), now) : Array.Empty<object>();

    // ---------------------------------------------------------------
    // Track: a slot every 15 minutes (:05, :20, :35, :50), or whoever is looking for the same race now
    // ---------------------------------------------------------------

    sealed record TrackPlayer(Guid PlayerId, string Name, int Ftp, int Slot);
    sealed record Match(long Id, int Event, int Km, int Seed, DateTimeOffset StartAt, List<TrackPlayer> Players);
    sealed class Signups
    {
        public readonly Dictionary<Guid, (string Name, int Ftp, DateTimeOffset Seen)> Riders = [];
        /// <summary>Who rides which match, once they are made.</summary>
        public Dictionary<Guid, long>? Made;
    }
    sealed record Looker(string Key, string Name, int Ftp, DateTimeOffset Since, DateTimeOffset Seen);

    readonly Dictionary<long, Match> _matches = [];
    readonly Dictionary<DateTimeOffset, Signups> _signups = [];
    readonly Dictionary<Guid, Looker> _looking = [];
    readonly Dictionary<Guid, long> _found = [];

    /// <summary>What a slot races, by its minute past the hour, as the lobby lists them: TrackEvent Scratch 5 km, TeamPursuit 4 km, Elimination, Pursuit 4 km.</summary>
    static (int Event, int Km, string Title) TrackRace(DateTimeOffset start) => start.UtcDateTime.Minute switch
    {
        5 => (3, 5, "SCRATCH"),
        20 => (2, 4, "TEAM PURSUIT"),
        35 => (4, 0, "ELIMINATION"),
        _ => (0, 4, "PURSUIT"),
    };

    Match NewMatch(int trackEvent, int km, DateTimeOffset startAt, IEnumerable<(Guid Id, string Name, int Ftp)> riders)
    {
        var match = new Match(++_lastId, trackEvent, km, Random.Shared.Next(), startAt,
            riders.Select((r, i) => new TrackPlayer(r.Id, r.Name, r.Ftp, i)).ToList());
        return _matches[match.Id] = match;
    }

    object MatchState(Match match, Guid player, DateTimeOffset now) => new[]
    {
        new
        {
            MatchId = (long?)match.Id, Event = (int?)match.Event, Km = (int?)match.Km, Seed = (int?)match.Seed,
            StartAt = (DateTimeOffset?)match.StartAt, ServerNow = now, match.Players.Find(p => p.PlayerId == player)?.Slot,
            Waiting = match.Players.Count,
            Players = match.Players.Select(p => new { p.PlayerId, p.Name, p.Ftp, p.Slot, Country = Country(p.PlayerId) }).ToList(),
        },
    };

    /// <summary>No match yet: how many are waiting for this race.</summary>
    static object Waiting(int trackEvent, int km, DateTimeOffset? startAt, int waiting, DateTimeOffset now) => new[]
    {
        new
        {
            MatchId = (long?)null, Event = (int?)trackEvent, Km = (int?)km, Seed = (int?)null, StartAt = startAt, ServerNow = now,
            Slot = (int?)null, Waiting = waiting, Players = Array.Empty<object>(),
        },
    };

    List<Guid> SignedUp(DateTimeOffset start, DateTimeOffset now) =>
        _signups.GetValueOrDefault(start)?.Riders.Where(r => now - r.Value.Seen <= Fresh).Select(r => r.Key).ToList() ?? [];

    /// <summary>The next hour of slots still open.</summary>
    public object TrackSchedule(Args a, DateTimeOffset now)
    {
        var player = a.Id("p_player");
        var first = Next(now + Close, Quarter, TrackOffset);
        return Enumerable.Range(0, 4).Select(i => first + i * Quarter).Select(start =>
        {
            var (trackEvent, km, title) = TrackRace(start);
            var riders = SignedUp(start, now);
            return new { StartAt = start, Event = trackEvent, Km = km, Title = title, Riders = riders.Count, Joined = riders.Contains(player), ServerNow = now };
        }).ToList();
    }

    public object TrackSignup(Args a, DateTimeOffset now)
    {
        var start = a.When("p_start");
        if ((start.UtcTicks - TrackOffset.Ticks) % Quarter.Ticks != 0 || start <= now) throw new Refused(400, "22023", "no track race starts then");
        var player = a.Id("p_player");
        var slot = _signups.TryGetValue(start, out var s) ? s : _signups[start] = new Signups();
        var (trackEvent, km, _) = TrackRace(start);
        if (slot.Made is null)
        {
            Leave(player, start);
            slot.Riders[player] = (a.Str("p_name"), a.Int("p_ftp"), now);
            if (now >= start - Close) Make(slot, start, trackEvent, km, now);
        }
        if (slot.Made?.GetValueOrDefault(player) is long id and > 0) return MatchState(_matches[id], player, now);
        return Waiting(trackEvent, km, start, SignedUp(start, now).Count, now);
    }

    /// <summary>The slot's matches, strongest together: pairs for a pursuit, even fields of up to eight for the rest; one left over rides alone.</summary>
    void Make(Signups slot, DateTimeOffset start, int trackEvent, int km, DateTimeOffset now)
    {
        var order = slot.Riders.Where(r => now - r.Value.Seen <= Fresh).OrderByDescending(r => r.Value.Ftp).ToList();
        var count = (order.Count + (trackEvent == 0 ? 2 : TrackField) - 1) / (trackEvent == 0 ? 2 : TrackField);
        slot.Made = [];
        for (var m = 0; m < count; m++)
        {
            var match = NewMatch(trackEvent, km, start, order.Where((_, i) => i * count / order.Count == m).Select(r => (r.Key, r.Value.Name, r.Value.Ftp)));
            foreach (var p in match.Players) slot.Made[p.PlayerId] = match.Id;
        }
    }

    /// <summary>Race now: a pursuit goes as soon as two look for it, the others once someone has waited 20 s or the field is full; 15 s later.</summary>
    public object TrackFind(Args a, DateTimeOffset now)
    {
        var player = a.Id("p_player");
        var (trackEvent, km) = (a.Int("p_event"), a.Int("p_km"));
        if (_found.TryGetValue(player, out var id) && _matches[id].StartAt > now) return MatchState(_matches[id], player, now);
        _found.Remove(player);
        var key = $"{trackEvent}/{km}/{a.Text("p_group")}";
        var since = _looking.GetValueOrDefault(player) is { } was && was.Key == key && now - was.Seen <= Fresh ? was.Since : now;
        Leave(player, null);
        _looking[player] = new Looker(key, a.Str("p_name"), a.Int("p_ftp"), since, now);
        var looking = _looking.Where(l => l.Value.Key == key && now - l.Value.Seen <= Fresh).OrderBy(l => l.Value.Since).ToList();
        if (looking.Count >= 2 && (trackEvent == 0 || looking.Count >= TrackField || now - looking[0].Value.Since >= TimeSpan.FromSeconds(20)))
        {
            var match = NewMatch(trackEvent, km, now + TimeSpan.FromSeconds(15),
                looking.Take(trackEvent == 0 ? 2 : TrackField).Select(l => (l.Key, l.Value.Name, l.Value.Ftp)));
            foreach (var p in match.Players) { _looking.Remove(p.PlayerId); _found[p.PlayerId] = match.Id; }
            if (_found.ContainsKey(player)) return MatchState(match, player, now);
        }
        return Waiting(trackEvent, km, null, looking.Count(l => _looking.ContainsKey(l.Key)), now);
    }

    public object? TrackLeave(Args a)
    {
        var player = a.Id("p_player");
        Leave(player, null);
        _found.Remove(player);
        return null;
    }

    /// <summary>Out of race-now and of every slot not yet made, but the one given.</summary>
    void Leave(Guid player, DateTimeOffset? except)
    {
        _looking.Remove(player);
        foreach (var (start, slot) in _signups)
            if (slot.Made is null && start != except) slot.Riders.Remove(player);
    }
}

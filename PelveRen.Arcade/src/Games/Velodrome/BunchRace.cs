using PelveRen.Arcade.Games.OpenRoad;
using PelveRen.Arcade.Online;
using PelveRen.Core;
using Microsoft.Xna.Framework;

namespace PelveRen.Arcade.Games.Velodrome;

/// Elimination, keirin, match sprint and scratch on the road ride engine,
/// laid onto the track.
public sealed class BunchRace : TrackRaceBase
{
    public const float LaneOffset = 3f;
    public const double EliminationEvery = 500;
    /// <summary>
    /// The derny pulls off 750 m from the finish.
    /// </summary>
    public double PullOff => Settings.GoalMetres - 750;
    public const double BunchCdA = .28;

    readonly LiveBunch? _live;
    readonly PelveRen.Arcade.Online.RobotHost? _host;
    readonly RideRace _race;
    readonly Random _rng;
    int _eliminations;
    readonly Rider? _derny;
    readonly TrackRider? _dernyView;
    bool _jumped;
    double? _flyingFrom;
    public double? Flying200 { get; private set; }
    public double? FlyingFrom => _flyingFrom;

    /// The derny's pace as it rolls out, and its top speed.
    public const double DernyStart = 30.0 / 3.6;
    public const double DernyMax = 50.0 / 3.6;
    double _dernyOffAt = -1;

    public override TrackRider Player { get; }

    public bool Elimination => Settings.Event == TrackEvent.Elimination;
    public bool Keirin => Settings.Event == TrackEvent.Keirin;
    public bool MatchSprint => Settings.Event == TrackEvent.Sprint;
    public bool DernyOn => _race.Pacer != null;
    public event Action<string>? Notice;

    /// Everyone who has gone out, in order.
    public IReadOnlyList<string> Eliminated => [.. _out.Select(r => r.IsPlayer ? RideRules.PlayerName : r.Name)];
    public event Action<string>? RiderOut;
    public int? Place { get; private set; }
    public bool Live => _live != null;

    /// The robots this race built, and those of them it runs itself.
    readonly List<Rider> _made = [];
    readonly List<(Rider Rider, int Bot)> _mine = [];
    /// The watts behind each robot we built, for whoever takes it over.
    readonly List<double> _madeWatts = [];
    readonly HashSet<Guid> _remoteBots = [], _applied = [];
    readonly List<Guid> _outIds = [];
    readonly Dictionary<Rider, TrackRider> _view = [];
    readonly Dictionary<Rider, double> _sprint = [], _jumpAt = [];
    readonly List<Rider> _crossed = [], _out = [];
    double _reactAt = -1;

    public BunchRace(TrackSettings settings, int seed, LiveBunch? live = null) : base(settings)
    {
        _live = live;
        _rng = new(seed);
        // In a live race the robots fill the field after the players, never going below zero.
        var robots = live == null ? settings.Field - 1 : Math.Max(0, settings.Field - live.Players.Count);
        var centre = settings.RobotWatts;
        List<int> watts = [.. Enumerable.Range(0, robots)
            .Select(i => (int)Math.Round(centre * (.9 + .2 * (robots == 1 ? .5 : (double)i / (robots - 1)))))];
        var ride = new RideSettings
        {
            Goal = RideGoal.Distance, Distance = (int)Math.Ceiling(settings.GoalMetres / 1000f) + 1, Terrain = TerrainKind.Flat,
            WorldSpeed = 0, Robots = robots, Weight = settings.Weight
        };
        _race = new(Route.Flat(ride.RouteLength + 1000f), ride, watts, seed)
        {
            RobotEffort = Effort, RobotTactics = false, CdA = BunchCdA, Crr = TrackCrr,
            PathScale = r => TrackShape.PathScale((float)r.S, r.Lane + LaneOffset),
            Height = r => TrackShape.World((float)r.S, r.Lane + LaneOffset).Y,
            FreeLanes = (-2.5f, .2f), InsideLane = -2.45f
        };
        foreach (var rider in _race.Riders)
        {
            // Sprint factors run from 1.35 to 1.70. Sprint jumps start 200 to 280 m out; other
            // jumps start 250 to 480 m out.
            _sprint[rider] = 1.35 + .35 * _rng.NextDouble();
            _jumpAt[rider] = settings.Event == TrackEvent.Sprint ? 200 + 80 * _rng.NextDouble() : 250 + 230 * _rng.NextDouble();
        }
        if (settings.Event == TrackEvent.Keirin)
        {
            _derny = new Rider("DERNY", new Color(30, 30, 34), false) { S = 6, Lane = -2.25f };
            _race.Pacer = _derny;
            _dernyView = new TrackRider("DERNY", _derny.Color, false, 0) { Kit = RiderKit.Derny };
        }
        _made.AddRange(_race.Riders.Where(r => r.Robot != null));
        _madeWatts.AddRange(_made.Select(r => r.Robot!.TargetWatts));
        if (live != null) _host = new RobotHost(live.Order, live.Me, false);
        // Solo, or as the robots' owner, we run every robot we built. A follower drops them and
        // sees them as remote riders instead.
        if (_host is not { Mine: false }) _mine.AddRange(_made.Select((r, i) => (r, i)));
        else
            foreach (var rider in _made) _race.Remove(rider);
        if (live != null)
        {
            var grid = live.Players.OrderBy(p => p.Slot)
                .Select(p => p.PlayerId == live.Me ? _race.Player : _race.AddRemote(p.PlayerId, PlayerProfile.CleanName(p.Name), LiveRide.ColourFor(p.PlayerId)))
                .ToList();
            grid.AddRange(_mine.Select(b => b.Rider));
            _race.PlaceOnGrid(grid);
        }
        Player = View(_race.Player);
    }

    /// Someone else runs the robots and rules who goes out.
    bool Follower => _host is { Mine: false };
    public int? HostEpoch => _host is { Mine: true } h ? h.Epoch : null;

    /// Our own robots still racing, for the relay to send to the bunch.
    public IEnumerable<(int Bot, double S, float Lane, double Speed, double Watts)> Bots
        => _host is { Mine: true } ? _mine.Where(b => _race.Riders.Contains(b.Rider)).Select(b => (b.Bot, b.Rider.S, b.Rider.Lane, b.Rider.Speed, b.Rider.Watts)) : [];

    public IReadOnlyList<Guid> OutIds => _outIds;
    Guid IdOf(Rider r) => r.IsPlayer ? _live!.Me : r.RemoteId ?? _live!.BotId(_mine.First(b => b.Rider == r).Bot);
    int BotIndex(Guid id) { for (var i = 0; i < 64; i++) if (_live!.BotId(i) == id) return i; return -1; }

    /// Another racer claims the robots: when we give ours up, each still
    /// racing goes over to them as a remote rider.
    public RobotHost.Verdict FromHost(Guid from, int epoch)
    {
        var v = _host == null ? RobotHost.Verdict.Ignore : _host.Heard(from, epoch, _race.Time);
        if (v == RobotHost.Verdict.GiveUp)
        {
            // Handed-over robots keep their bot id and are remembered as remote robots. That way
            // they still look like robots and can be taken back if the new owner goes quiet.
            foreach (var (rider, bot) in _mine)
                if (_race.Riders.Contains(rider)) { var id = _live!.BotId(bot); _race.HandOver(rider, id); _remoteBots.Add(id); }
            _mine.Clear();
        }
        return v;
    }

    /// If the robots' owner goes quiet, we may take its robots over.
    void Steward()
    {
        if (_host is not { Mine: false } || (_made.Count == 0 && _remoteBots.Count == 0)) return;
        // A remote rider counts as alive if heard from within the last 8 seconds.
        if (!_host.TakeOver(_race.Time, id => _race.Riders.Any(r => r.RemoteId == id && _race.Time - r.LastHeard < 8))) return;
        var handed = _race.Riders.Where(r => r.RemoteId is Guid g && _remoteBots.Contains(g)).ToList();
        foreach (var rider in handed)
        {
            var bot = BotIndex(rider.RemoteId!.Value);
            if (bot < 0) continue;
            // A bot index beyond the robots we built falls back to the default watts, sprint
            // factor and jump point.
            var mine = bot < _made.Count ? _made[bot] : null;
            _race.TakeOver(rider, new RobotBrain(mine != null ? _madeWatts[bot] : Settings.RobotWatts, _rng.Next()));
            _sprint[rider] = mine != null ? _sprint[mine] : 1.5;
            _jumpAt[rider] = mine != null ? _jumpAt[mine] : 360;
            _mine.Add((rider, bot));
        }
        // Nobody to take over: the built-ins come back to the line.
        if (handed.Count == 0 && _race.Time < 30)
            for (var i = 0; i < _made.Count; i++)
            {
                _race.Add(_made[i]);
                _mine.Add((_made[i], i));
            }
    }

    /// A rider someone else sends: added the first time, moved every time.
    public void RemoteRider(Guid id, string name, double s, float trackLane, double speed, double watts, double sentAt, bool robot)
    {
        // Riders already ruled out are never re-added by a late position message, and our own id
        // is never added as a remote rider.
        if (_applied.Contains(id) || id == _live?.Me) return;
        if (_race.Riders.All(r => r.RemoteId != id))
        {
            var rider = _race.AddRemote(id, name, robot
                ? RideRules.RobotLivery[Math.Abs(name.GetHashCode()) % RideRules.RobotLivery.Length].Item2
                : LiveRide.ColourFor(id));
            rider.S = s;
            if (robot) _remoteBots.Add(id);
        }
        // The incoming lane is in track coordinates, so it is shifted back into the race's lanes.
        _race.UpdateRemote(id, s, trackLane - LaneOffset, speed, watts, null, sentAt, watts, (int)watts, false);
    }

    /// Riders the host has ruled out, each taken off once.
    public void RemoteOuts(IEnumerable<Guid> ids)
    {
        // Only a follower applies the host's outs; the host has already removed them itself.
        if (!Follower) return;
        foreach (var id in ids)
            if (_applied.Add(id))
            {
                var rider = id == _live?.Me ? _race.Player : _race.Riders.FirstOrDefault(r => r.RemoteId == id);
                if (rider != null) Eliminate(rider, id);
            }
    }

    public override void SyncTime(double time)
    {
        base.SyncTime(time);
        // The race clock is never stepped backwards.
        _race.SetTime(Math.Max(_race.Time, time));
    }

    TrackRider View(Rider r)
    {
        if (!_view.TryGetValue(r, out var v))
            _view[r] = v = new(r.IsPlayer ? RideRules.PlayerName : r.Name, r.Color, r.IsPlayer, 0) { RobotLook = IsRobot(r), IsRemote = r.IsRemote };
        v.Distance = r.S;
        v.Speed = r.Speed;
        v.Watts = r.Watts;
        v.Crank = r.Crank;
        v.Sprint = r.Watts > SprintFactor * Settings.Ftp;
        // Keeps the drawn lane on the visible track.
        v.Lane = Math.Clamp(r.Lane + LaneOffset, .3f, 6.9f);
        return v;
    }

    public override IEnumerable<TrackRider> Riders
        => _dernyView is { Out: false } ? _race.Riders.Select(View).Append(_dernyView) : _race.Riders.Select(View);
    public bool IsRobot(Rider r) => r.Robot != null || (r.RemoteId is { } id && _remoteBots.Contains(id));

    public override double? ResultTime => null;
    public int RidersLeft => _race.Riders.Count;
    public IReadOnlyList<Rider> Standings => _race.Standings();
    public double SlipstreamNow => _race.Player.Draft;
    public bool Blocked => _race.Player.Blocked;

    /// Where the current dash ends: every 500 m for an elimination, the
    /// finish line for everything else.
    public double NextLine => Elimination ? (_eliminations + 1) * EliminationEvery : Settings.GoalMetres;

    /// The next line ahead of a rider's own position.
    public double LineAhead(double s)
    {
        var l = NextLine;
        // Lines already reached, within half a metre, are skipped. At s = 1000 with the next line
        // at 1000, the result is 1500.
        if (Elimination) while (l <= s + .5) l += EliminationEvery;
        return l;
    }

    double Effort(Rider r)
    {
        var toLine = NextLine - r.S;
        if (!Elimination && toLine < 0)
            return .4;                              // already across the line
        if (MatchSprint) return SprintEffort(r, toLine);
        if (Keirin)
        {
            if (_derny is { } && DernyOn) return Follow(r, 1.0);
            return toLine < _jumpAt[r] ? _sprint[r] * 1.35 : 1.15;
        }
        if (!Elimination && toLine < 300) return _sprint[r];
        var standings = _race.Standings();
        if (Elimination && toLine < 180)
            return standings.IndexOf(r) >= standings.Count - 3 ? _sprint[r] : 1.05;
        // Hold the middle: off the back half of the bunch sits and saves, and at
        // the front the wind is yours to face, so nobody there is crawling.
        var middle = standings[standings.Count / 2].S;
        // The bunch works harder when the leader is well clear of the middle. At 40 m clear, (40 -
        // 12) * .012 = .336, capped at .3. At 20 m clear it is .096. Under 12 m clear it is
        // nothing.
        var shelter = Math.Clamp((standings[0].S - middle - 12) * .012, 0, .3);
        // Each metre behind the middle rider adds 3% effort: 10 m back gives 1.3, 10 m ahead gives
        // .7.
        return Math.Clamp(1 + (middle - r.S) * .03, .7, 1.3) * (1 + shelter)
             * (!Elimination && toLine < 600 ? 1.1 : 1);
    }

    /// Follow or wait until someone jumps, then go flat out for the line.
    double SprintEffort(Rider r, double toLine)
    {
        var me = _race.Player;
        if (!_jumped)
        {
            // The player going clear inside the last 600 m draws a reaction half a
            // second later.
            if (toLine < 600 && me.Speed > Math.Max(r.Speed, 7) + 1.5 && me.S > r.S - 25 && _reactAt < 0)
                _reactAt = Time + .5;
            // The jump is shared by the whole field. Once one robot reaches its jump point, the
            // player's reaction time passes, or the player is 15 m up the road, every robot goes.
            if (toLine < _jumpAt[r] || (_reactAt >= 0 && Time >= _reactAt) || me.S - r.S > 15) _jumped = true;
        }
        // Sprint factors of 1.35 to 1.70 map to 2.6 to 3.2 times target watts.
        return _jumped ? 2.6 + .6 * (_sprint[r] - 1.35) / .35
             : me.S > r.S ? Follow(r, 1) : Hold(r, 7);
    }

    /// The nearest body still in front - the pacer or another rider - to the
    /// power that keeps the gap.
    double Follow(Rider r, double gap)
    {
        var ahead = _race.Riders.Where(o => o != r).Concat(DernyOn ? [_derny!] : []).Where(o => o.S > r.S)
            .MinBy(o => o.S);
        if (ahead == null) return Hold(r, Math.Max(r.Speed, 8));
        // The gap aims for a 1.8 m bike length plus the asked-for gap. It closes or opens at half
        // the error per second, within -1.5 to +3 m/s.
        var closing = ahead.S - r.S - 1.8f - gap;
        return Hold(r, ahead.Speed + Math.Clamp(closing * .5, -1.5, 3));
    }

    /// The share of a rider's target watts that holds a speed on this track.
    double Hold(Rider r, double speed)
    {
        // Drafting cuts drag by up to 30%.
        double ca = .5 * 1.225 * BunchCdA * (1 - .3 * r.Draft) * speed * speed;
        var need = speed * (ca + TrackCrr * Settings.Mass * 9.81)
                 + 30 * Math.Clamp(speed - r.Speed, -2, 2) * .8 * Math.Max(r.Speed, 3);
        double watts = r.Robot?.TargetWatts ?? Settings.RobotWatts;
        // Floors the watts at 1 so the share never divides by zero.
        return Math.Clamp(need / Math.Max(watts, 1), .3, 1.6);
    }

    void MoveDerny(double dt)
    {
        if (_derny is not { } d || _dernyView is not { Out: false }) return;
        // The derny winds up towards what the robots can hold, capped at its top speed.
        var target = Math.Min(DernyMax, CyclingPhysics.SteadySpeed(Settings.RobotWatts * 1.4, 0, TrackCrr, BunchCdA, Settings.Mass));
        var frac = Math.Clamp(d.S / PullOff, 0, 1);
        // Once off, the derny runs 2 m/s above target to get clear of the riders.
        var want = DernyOn ? DernyStart + (target - DernyStart) * frac : target + 2;
        // It accelerates at 4 m/s² up to its rolling pace, then at 1.2 m/s².
        d.Speed = Math.Min(want, d.Speed + (d.Speed < DernyStart ? 4 : 1.2) * dt);
        d.S += d.Speed * dt * TrackShape.PathScale((float)d.S, d.Lane + LaneOffset);
        // Pedal cadence is 1.6 rpm per km/h, capped at 80 rpm, so 40 km/h gives 64 rpm.
        d.Crank = (d.Crank + (float)(Math.Clamp(d.Speed * 3.6 * 1.6, 0, 80) / 60 * MathHelper.TwoPi * dt)) % MathHelper.TwoPi;
        if (DernyOn)
        {
            // Local riders cannot pass the derny and are held 1.8 m behind it. Remote riders are
            // left to their own machines.
            foreach (var r in _race.Riders.Where(r => !r.IsRemote && r.S > d.S - 1.8f))
            {
                r.S = d.S - 1.8f;
                r.Speed = Math.Min(r.Speed, d.Speed);
                r.Blocked = true;
            }
            if (d.S >= PullOff)
            {
                _race.Pacer = null;
                _dernyOffAt = Time;
                Notice?.Invoke("DERNY OFF - RACE!");
            }
        }
        else
        {
            // It drifts up the track at 1.2 lanes a second, no higher than lane 4.1, and
            // disappears 5 seconds after pulling off.
            d.Lane = Math.Min(4.1f, d.Lane + (float)(1.2 * dt));
            if (Time - _dernyOffAt > 5) _dernyView.Out = true;
        }
        _dernyView.Distance = d.S;
        _dernyView.Speed = d.Speed;
        _dernyView.Crank = d.Crank;
        _dernyView.Lane = Math.Clamp(d.Lane + LaneOffset, .3f, 6.9f);
    }

    public double? DernyLeavesIn => DernyOn && _derny is { } d ? Math.Max(0, PullOff - d.S) : null;

    public void Steer(float steer, bool autoLine, double dt, double playerWatts, bool demo)
    {
        if (Over) return;
        Time += dt;
        _race.Step(dt, playerWatts * StartBoost(demo), steer, autoLine, demo: demo);
        MoveDerny(dt);
        if (MatchSprint) TimeFlying();
        Player.Power.Add(dt, playerWatts, demo);
        if (!_race.Player.Finished) Track.Record(Time, _race.Player.S);
        if (Live)
        {
            Steward();
            _race.DropSilent(20);
        }
        if (Elimination)
        {
            // Only the host, or a solo race, decides eliminations, so every machine sees the same
            // outs.
            if (!Follower) CheckElimination();     // one decides, from one clock
        }
        else CheckScratch();
        View(_race.Player);
    }

    public override void Step(double dt, double playerWatts, bool demo = false) => Steer(0, true, dt, playerWatts, demo);

    /// The player's last 200 metres, timed from where they crossed into them.
    void TimeFlying()
    {
        var me = _race.Player;
        var line = Settings.GoalMetres - 200;
        // The crossing time is worked back from the overshoot: 2 m past the line at 16 m/s is
        // 0.125 s earlier.
        if (_flyingFrom == null && me.S >= line) _flyingFrom = Time - (me.S - line) / Math.Max(me.Speed, 1);
        if (_flyingFrom is { } from && Flying200 == null && me.S >= Settings.GoalMetres)
            Flying200 = Time - (me.S - Settings.GoalMetres) / Math.Max(me.Speed, 1) - from;
    }

    void CheckScratch()
    {
        var line = Settings.GoalMetres;
        foreach (var rider in _race.Riders.OrderByDescending(r => r.S))
            if (rider.S >= line && !_crossed.Contains(rider)) _crossed.Add(rider);
        if (!_crossed.Contains(_race.Player)) return;
        Place = _crossed.IndexOf(_race.Player) + 1;
        Player.FinishTime ??= Time;
        Outcome = TrackOutcome.Finished;
    }

    void CheckElimination()
    {
        // A rider half a lap (250 m) behind the leader is out at once.
        var order = _race.Riders.OrderByDescending(r => r.S).ToList();
        // Someone has dropped off the live bunch: they go, and the race goes on.
        if (order.Count > 1 && order[0].S - order[^1].S >= 250)
        {
            // The crossing list restarts for the next line.
            _crossed.Clear();
            var last = order[^1];
            Eliminate(last, _live != null ? IdOf(last) : null);
            return;
        }
        // Back of the field across the line this time drops out.
        var line = NextLine;
        foreach (var r in _race.Riders.OrderByDescending(r => r.S))
            if (r.S >= line && !_crossed.Contains(r)) _crossed.Add(r);
        // Waits until every rider still in has crossed. Riders are added leading first each step,
        // so the last entry is the last across.
        if (_crossed.Count < _race.Riders.Count) return;
        var last2 = _crossed[^1];
        _crossed.Clear();
        Eliminate(last2, _live != null ? IdOf(last2) : null);
    }
    void Eliminate(Rider last, Guid? id)
    {
        if (id is { } g) _outIds.Add(g);
        _eliminations++;
        _out.Add(last);
        _race.Remove(last);
        View(last).Out = true;
        RiderOut?.Invoke(last.IsPlayer ? RideRules.PlayerName : last.Name);
        // The player's place counts the riders still in plus themselves.
        if (last.IsPlayer) { Place = _race.Riders.Count + 1; Outcome = TrackOutcome.Eliminated; }
        else if (_race.Riders.Count == 1) { Place = 1; Outcome = TrackOutcome.Finished; }
    }

    /// Sorted final standings: those across the line first, then the rest; in an
    /// elimination the riders still in, then those out from last to first.
    public List<string> Placings()
    {
        if (!Elimination)
            return [.. _crossed.Concat(_race.Standings().Where(r => !_crossed.Contains(r))).Select(r => r.IsPlayer ? RideRules.PlayerName : r.Name)];
        // Riders out are listed latest first, so the first out ranks last.
        return [.. _race.Standings().Select(r => r.IsPlayer ? RideRules.PlayerName : r.Name).ToList(), .. Eliminated.Reverse()];
    }

    /// <summary>
    /// Laps are 250 m, capped at the race length: 600 m is lap 3.
    /// </summary>
    public override int Lap => Math.Min(Settings.Laps, (int)(Math.Max(0, _race.Player.S) / TrackShape.Lap) + 1);
}

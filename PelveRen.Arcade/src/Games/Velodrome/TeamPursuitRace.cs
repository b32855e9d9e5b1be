using PelveRen.Arcade.Online;

using PelveRen.Core;

using Microsoft.Xna.Framework;

using PelveRen.Arcade.Games.OpenRoad;

namespace PelveRen.Arcade.Games.Velodrome;

/// <summary>
/// Four against four on the track. Each team rides in one line; the rider at the front pulls for a
/// turn and then swings off to the back. Behind the front, the player rides the wheel in the draft
/// and is dropped when the gap grows too large, rejoining once they close it again. The other team
/// is a robot line, a recorded ghost or, online, a live team. Online, each team's captain sends
/// the line's order, front and speed, and the other riders follow that word.
/// </summary>
public sealed class TeamPursuitRace : TrackRaceBase
{
    static readonly Color Ours = new(255, 205, 40);
    static readonly Color Theirs = new(220, 50, 60);
    static readonly Color GhostColour = new(120, 190, 255);

    /// <summary>How far a human leads, in metres, before the team rotates.</summary>
    public const double MaxPlayerTurn = 750;
    public const double DropGap = 30;
    /// <summary>A rider further than this off the wheel is passed over when the front rotates.</summary>
    public const double HandOverGap = 1.0;
    /// <summary>How fast the player's gap to the line closes while leading, in metres per second.</summary>
    const double CloseUpSpeed = 1.5;
    /// <summary>How far a robot leads, in metres, before rotating.</summary>
    public const double RobotTurn = 250;
    public const double MateEffort = 1.12;
    public const double ExtendSeconds = 20;
    public const double MinTurn = 30;

    public override TrackRider Player { get; }
    public TeamLine Us { get; }
    public TeamLine Them { get; }
    public bool AgainstGhost { get; }
    readonly List<TrackRider> _dropped;
    /// <summary>The online teams; null when riding alone.</summary>
    readonly LiveTeams _teams;
    readonly Dictionary<Guid, TrackRider> _byId = new();
    readonly Dictionary<TrackRider, Guid> _idOf = new();
    readonly Dictionary<Guid, int> _pullsSeen = new();
    readonly Dictionary<Guid, double> _heard = new();
    readonly Dictionary<TrackRider, double> _mateGap = new();
    int _pulls;
    int _extends;
    readonly Dictionary<Guid, int> _extendsSeen = new();
    /// <summary>The captain's line as his wire carries it: where his team was, how fast, as of when.</summary>
    (double Front, double Speed, double At) _ourDriver, _theirLine;
    /// <summary>The leader as of the last step; a new leader resets the team's word.</summary>
    TrackRider _driverWas;
    public double TeamSpeed { get; private set; }
    public double Deficit { get; private set; }
    public bool Dropped { get; private set; }
    public double Draft { get; private set; }
    public double NeededWatts { get; private set; }
    public int TurnsLed { get; private set; }
    public double? OurTime { get; private set; }
    public double? TheirTime { get; private set; }
    readonly double _leadWatts, _theirWatts;
    readonly GhostTrack? _ghostTrack;
    double _theirSpeed;
    public string RivalCaptain { get; }
    public bool Live => _teams is not null;
    /// <summary>
    /// Riding alone, this rider is always captain.
    /// </summary>
    public bool Captain => _teams is null || _teams.IsCaptain;
    double _askedAt = -1;
    readonly LineWord _ourWord, _theirWord;

    sealed class LineWord { public double Speed; public RemoteMotion Motion = new(); public double Seen = double.NaN; }

    /// <param name="ghost">Your team record, raced when the opponent chosen is the ghost.</param>
    /// <param name="teams">The live match's two teams; without them, you and three robots against a robot team or your record.</param>
    public TeamPursuitRace(TrackSettings settings, GhostTrack? ghost, int seed, LiveTeams? teams = null) : base(settings)
    {
        Player = new TrackRider(RideRules.PlayerName, RideRules.PlayerColor, true, 0);
        _teams = teams;
        _dropped = new List<TrackRider>();
        _ourWord = new LineWord();
        _theirWord = new LineWord();
        // Robot teammates pull at their share of your FTP; the robot rivals ride at theirs.
        _leadWatts = settings.Ftp * settings.TeamPercent / 100.0;
        _theirWatts = settings.RobotWatts;
        _ghostTrack = teams is null && settings.Opponent == TrackOpponent.Ghost ? ghost : null;
        AgainstGhost = _ghostTrack is not null;
        if (teams is not null)
        {
            // Both teams start on opposite sides of the track, half a lap apart.
            Us = new TeamLine(Line(teams, teams.MyTeam, 0));
            Them = new TeamLine(Line(teams, 1 - teams.MyTeam, 125));
        }
        else
        {
            Us = new TeamLine([Player, .. new[] { "BOLT", "DYNAMO", "PISTON" }.Select(n => new TrackRider(n, Ours, false, 0) { RobotLook = true })]);
            Them = new TeamLine(Enumerable.Range(1, 4).Select(i => AgainstGhost
                ? new TrackRider("GHOST", GhostColour, false, 125) { IsGhost = true }
                : new TrackRider($"RIVAL {i}", Theirs, false, 125) { RobotLook = true }).ToList());
        }
        RivalCaptain = Them.Order[0].IsRemote ? Them.Order[0].Name : "RIVAL";
        // The third wheel, which the team is timed on, starts on the line.
        foreach (var line in new[] { Us, Them }) line.Front = line.TurnFrom = 2 * TeamLine.Spacing;
        _theirLine = (Them.Front, 0, double.NaN);
        LineUp();
    }

    void LineUp()
    {
        foreach (var line in new[] { Us, Them })
            foreach (var r in line.Order)
                r.Distance = line.DistanceOf(r);
    }

    /// <summary>Moves a team's line along from its captain's last word, smoothing between words.
    /// With no word heard yet the line rolls on at the speed it was given.</summary>
    void Follow(TeamLine line, ref (double Front, double Speed, double At) word, LineWord follow, double dt)
    {
        if (double.IsNaN(word.At))
        {
            line.Front += word.Speed * dt;
            follow.Motion = new RemoteMotion();
            follow.Seen = double.NaN;
            follow.Speed = word.Speed;
            return;
        }
        double at = line.Front;
        // Each word is fed to the motion only once. After a reset Seen is NaN, which compares
        // unequal to any time, so the first real word always goes in.
        if (word.At != follow.Seen)
        {
            follow.Seen = word.At;
            follow.Motion.Heard(ref at, ref follow.Speed, word.Front, word.Speed, word.At, Time, 30, 1);
        }
        line.Front = at + follow.Motion.Advance(dt, ref follow.Speed, 1);
    }

    List<TrackRider> Line(LiveTeams live, int team, float start)
    {
        var line = new List<TrackRider>();
        var colour = team == live.MyTeam ? Ours : Theirs;
        foreach (var p in live.Team(team).Take(4))
        {
            TrackRider rider;
            if (p.PlayerId == live.Me)
            {
                rider = Player;
            }
            else
            {
                string name = PlayerProfile.CleanName(p.Name);
                rider = new TrackRider(!string.IsNullOrEmpty(name) ? name : "RIDER", colour, false, start) { IsRemote = true };
            }
            Add(rider, p.PlayerId);
            line.Add(rider);
        }
        var robotNames = team == live.MyTeam ? new[] { "BOLT", "DYNAMO", "PISTON" } : new[] { "RIVAL 2", "RIVAL 3", "RIVAL 4" };
        for (int i = 0; line.Count < 4; i++)
        {
            var rider = new TrackRider(robotNames[i], colour, false, start) { RobotLook = true };
            Add(rider, live.BotId(team, i));
            line.Add(rider);
        }
        return line;
    }

    /// <summary>Riders are known by their ids in the captains' words.</summary>
    void Add(TrackRider rider, Guid id)
    {
        _byId[id] = rider;
        _idOf[rider] = id;
    }

    /// <summary>
    /// Laps are 250 m and capped at Settings.Laps: 600 m gives lap 3.
    /// </summary>
    public override int Lap => Math.Min(Settings.Laps, (int)(Math.Max(0, Us.Third) / TrackShape.Lap) + 1);

    public override IEnumerable<TrackRider> Riders => [.. Us.Order, .. _dropped, .. Them.Order];

    public override double? ResultTime => OurTime;

    public bool PlayerLeads => !Dropped && Us.Leader == Player;
    /// <summary>Your place in the line, 1 at the front.</summary>
    public int Position => Us.Order.IndexOf(Player) + 1;
    public bool RobotLeads => !Us.Leader.IsPlayer && !Us.Leader.IsRemote;
    public double TurnLength => (RobotLeads ? RobotTurn : MaxPlayerTurn) + Us.Extra;
    public double TurnLeft => Math.Max(0, TurnLength - (Us.Front - Us.TurnFrom));
    /// <summary>
    /// The 5 m/s floor keeps a standing start from dividing by zero.
    /// </summary>
    public double TurnSecondsLeft => TurnLeft / Math.Max(TeamSpeed, 5);
    public bool CanCall => !Dropped && (PlayerLeads || RobotLeads);
    /// <summary>A call sent to the captain in the last three seconds and not yet answered.</summary>
    public bool CallAsked => !Captain && _askedAt >= 0 && Time - _askedAt < 3;

    public bool ShiftNow()
    {
        // A call needs more than MinTurn metres already led in this turn; Incoming applies the
        // same rule to mates' calls.
        if (!CanCall || Us.Front - Us.TurnFrom <= MinTurn) return false;
        if (Captain) Rotate();
        else { _pulls++; _askedAt = Time; }
        return true;
    }
    /// <summary>Asks for a longer turn at the front: twenty seconds more, counted in metres.</summary>
    public bool ExtendShift()
    {
        if (!CanCall) return false;
        if (Captain) Extend();
        else { _extends++; _askedAt = Time; }
        return true;
    }
    void Extend()
    {
        // Twenty seconds become metres. A robot lead uses its steady speed, and anyone else uses
        // the current speed with a 10 m/s floor. At 15 m/s the turn grows by 300 m, and it never
        // grows by less than 200 m.
        Us.Extra += ExtendSeconds * (RobotLeads ? CyclingPhysics.SteadySpeed(_leadWatts * MateEffort, 0, TrackCrr, TrackCdA, Settings.Mass) : Math.Max(TeamSpeed, 10));
    }

    public double GapToLine => !Dropped ? 0 : Math.Max(0, Us.BackSlot - Player.Distance);
    public double RejoinedAt { get; private set; }
    public double SkippedAt { get; private set; }
    public bool TooFarToComeThrough => !Dropped && Position == 2 && Deficit > HandOverGap;

    void Rotate()
    {
        if (Us.Leader == Player) TurnsLed++;
        Us.Rotate();
        // After the first rotation, at most Count - 2 gapped riders are passed over. With four
        // riders A to D, A swings off and the front can go to B, C or D, but never back to A.
        for (int i = 0; i < Us.Order.Count - 2 && Gapped(Us.Leader); i++)
        {
            if (Us.Leader == Player) SkippedAt = Time;
            Us.Rotate();
        }
    }
    bool Gapped(TrackRider r) =>
        r != Player ? _mateGap.GetValueOrDefault(r) > HandOverGap : Deficit > HandOverGap;

    public override void Step(double dt, double playerWatts, bool demo = false)
    {
        if (Over) return;
        Time += dt;
        // Robot riders get 1.4 times their power for the first 8 seconds.
        double boost = Time < 8 ? 1.4 : 1;
        double speedWas = TeamSpeed;
        Player.Watts = playerWatts;
        Player.Power.Add(dt, playerWatts, demo);
        var leader = Us.Leader;
        double frontWas = Us.Front;
        bool newLeader = leader != _driverWas;
        if (newLeader)
        {
            _driverWas = leader;
            // A new leader's word starts unheard (At is NaN), so Follow rolls the line on at the
            // current speed. It does not pull it toward the last position the previous leader
            // sent.
            _ourDriver = (Us.Front, TeamSpeed, double.NaN);
        }
        if (PlayerLeads)
        {
            if (newLeader) TeamSpeed = Player.Speed;
            TeamSpeed = Math.Max(0, TeamSpeed + CyclingPhysics.Acceleration(playerWatts * StartBoost(demo), TeamSpeed, 0, TrackCrr, TrackCdA, Settings.Mass, 30) * dt);
            Draft = 0;
            NeededWatts = playerWatts;
            // While leading, any deficit left over closes at 1.5 m/s, so a 3 m gap is gone in 2 s.
            Deficit = Math.Max(0, Deficit - CloseUpSpeed * dt);
            Us.Front += TeamSpeed * dt;
            if (Captain && Us.Front - Us.TurnFrom >= TurnLength) Rotate();
        }
        else if (leader.IsRemote || !Captain && !leader.IsPlayer)
        {
            Follow(Us, ref _ourDriver, _ourWord, dt);
            // TeamSpeed follows the word only once one has been heard; until then it keeps its
            // value.
            if (!double.IsNaN(_ourDriver.At)) TeamSpeed = _ourWord.Speed;
            // The captain also ends a remote leader's turn by distance.
            if (Captain && leader.IsRemote && Us.Front - Us.TurnFrom >= TurnLength) Rotate();
        }
        else
        {
            double watts = _leadWatts * MateEffort * boost;
            TeamSpeed = Math.Max(0, TeamSpeed + CyclingPhysics.Acceleration(watts, TeamSpeed, 0, TrackCrr, TrackCdA, Settings.Mass, 30) * dt);
            Us.Front += TeamSpeed * dt;
            if (Us.Front - Us.TurnFrom >= TurnLength) Rotate();
        }
        // When the leader changed this step, the front's movement over the step is not taken as
        // line speed. The word was reset and the order may have rotated, so TeamSpeed stands in.
        double lineSpeed = newLeader || Us.Leader != leader ? TeamSpeed : (Us.Front - frontWas) / dt;
        if (!PlayerLeads) FollowWheel(dt, playerWatts * StartBoost(demo), Math.Max(0, lineSpeed));
        if (!Dropped && !PlayerLeads) Deficit = Us.TakeUp(Player, Deficit);
        Us.Update(dt);
        foreach (var r in Us.Order.Where(r => r != Player))
        {
            r.Distance = Us.DistanceOf(r);
            r.Speed = TeamSpeed;
            Spin(r, dt);
        }
        foreach (var r in _dropped.Where(r => r.IsRemote)) Coast(r, dt);
        if (!Dropped)
        {
            Player.Distance = Us.DistanceOf(Player) - Deficit;
            if (PlayerLeads) Player.Speed = TeamSpeed;
            Spin(Player, dt);
        }
        RobotWatts(Us, TeamSpeed, (TeamSpeed - speedWas) / dt, 0);
        // Only the captain sets our finish; other riders take it from the captain's state.
        if (OurTime is null && Captain && Us.Third >= Settings.GoalMetres) OurTime = Time;
        Track.Record(Time, Math.Min(Us.Third, Settings.GoalMetres));
        MoveThem(dt);
        Decide();
    }

    /// <summary>The player riding behind the front: the draft grows as the gap closes, and a gap
    /// past <see cref="DropGap"/> drops the player from the line until they ride back onto it.</summary>
    void FollowWheel(double dt, double watts, double lineSpeed)
    {
        if (Dropped)
        {
            Ride(Player, dt, watts, false, 0, false);
            double gap = Us.BackSlot - Player.Distance;
            // Rejoining needs a line to join and an unfinished player within HandOverGap of the
            // back slot.
            if (gap <= HandOverGap && Us.Order.Count > 0 && !Player.Finished)
            {
                Dropped = false;
                _dropped.Remove(Player);
                Us.Join(Player);
                // The remaining gap (at most HandOverGap) carries over as Deficit, so the rider
                // does not jump forward onto the wheel.
                Deficit = Math.Max(0, gap);
                RejoinedAt = Time;
            }
            return;
        }
        double spacing = 0.4 + Deficit;
        Draft = Math.Clamp(1 - (spacing - 0.4) / 7.6, 0, 1);
        double cda = TrackCdA * (1 - 0.35 * Draft);
        Player.Speed = Math.Max(0, Player.Speed + CyclingPhysics.Acceleration(watts, Player.Speed, 0, TrackCrr, cda, Settings.Mass, 30) * dt);
        NeededWatts = HoldWatts(TeamSpeed, 1, Settings.Mass);
        Deficit += (lineSpeed - Player.Speed) * dt;
        // The player cannot ride through the wheel ahead; at zero gap their speed is held to the
        // line's.
        if (Deficit <= 0)
        {
            Deficit = 0;
            Player.Speed = Math.Min(Player.Speed, Math.Max(lineSpeed, TeamSpeed));
        }
        // Distance is set from the line slot before Remove, while the player still has a slot.
        if (Deficit > DropGap)
        {
            Dropped = true;
            Player.Distance = Us.DistanceOf(Player) - Deficit;
            Us.Remove(Player);
            _dropped.Add(Player);
            Player.Lane = 0.45f;
        }
    }

    /// <summary>
    /// Seconds, at our speed with a 4 m/s floor; positive when they are ahead.
    /// </summary>
    public double Gap => (Them.Third - Us.Third) / Math.Max(TeamSpeed, 4);

    void RobotWatts(TeamLine line, double speed, double accel, double phase)
    {
        for (int i = 0; i < line.Order.Count; i++)
        {
            var w = line.Order[i];
            if (w.IsPlayer || w.IsRemote || w.IsGhost) continue;
            // The front robot takes no draft and the others full draft; only speeding up adds
            // power.
            double watts = HoldWatts(speed, i != 0 ? 1 : 0, Settings.Mass) + 30 * Math.Max(0, accel) * speed;
            // The ±4% wobble uses a per-team phase so the two lines do not pulse together.
            w.Watts = watts * (1 + 0.04 * Math.Sin(Time * 0.8 + i * 1.9 + phase));
        }
    }

    /// <summary>What this rider tells the others; the captain adds the line's state.</summary>
    public TeamMessage Outgoing() =>
        new(_teams.Me, _teams.MyTeam, Time, Player.Distance, Player.Speed, Dropped, _pulls,
            Captain ? new TeamState(Us.Front, TeamSpeed, Us.TurnFrom, Us.Order.Select(r => _idOf[r]).ToList(), Us.Extra, OurTime) : null,
            Deficit, Player.Watts, _extends);

    public void Incoming(TeamMessage m)
    {
        // Our own echo and riders not in either line are ignored.
        if (_teams is null || m.Id == _teams.Me || !_byId.TryGetValue(m.Id, out var rider)) return;
        _heard[m.Id] = Time;
        rider.Watts = m.Watts;
        bool ours = m.Team == _teams.MyTeam;
        var line = ours ? Us : Them;
        // Line membership follows the sender's own dropped flag.
        if (m.Dropped && line.Order.Contains(rider))
        {
            line.Remove(rider);
            _dropped.Add(rider);
            rider.Lane = 0.45f;
        }
        else if (!m.Dropped && !line.Order.Contains(rider))
        {
            _dropped.Remove(rider);
            line.Join(rider);
            rider.Lane = 0.45f;
        }
        if (m.Dropped) Remote(rider, m.Distance, m.Speed, m.Time, Time, null, null);
        if (ours)
        {
            // The leader's own report drives our line; the captain's state below does so only when
            // no other remote rider leads.
            if (Us.Leader == rider) _ourDriver = (m.Distance, m.Speed, m.Time);
            _mateGap[rider] = m.Gap;
            bool mayCall = Us.Leader == rider || RobotLeads;
            // Counters only grow, so a repeated or older message never counts the same call twice.
            if (m.Pulls > _pullsSeen.GetValueOrDefault(m.Id))
            {
                _pullsSeen[m.Id] = m.Pulls;
                if (Captain && mayCall && Us.Front - Us.TurnFrom > MinTurn) Rotate();
            }
            if (m.Extends > _extendsSeen.GetValueOrDefault(m.Id))
            {
                _extendsSeen[m.Id] = m.Extends;
                if (Captain && mayCall) Extend();
            }
            var state = m.State;
            if (state is not null && !Captain)
            {
                // Taken before the reorder: a leader moved off has led a turn, and a second rider
                // moved has been passed over.
                bool led = PlayerLeads;
                bool second = Position == 2;
                var moved = Us.SyncOrder(CaptainOrder(state, Us));
                if (led && moved.Contains(Player)) TurnsLed++;
                else if (second && moved.Contains(Player)) SkippedAt = Time;
                // A reorder or a longer turn answers any pending call.
                if (moved.Count > 0) _askedAt = -1;
                Us.TurnFrom = state.TurnFrom;
                if (state.Extra > Us.Extra) _askedAt = -1;
                Us.Extra = state.Extra;
                // The first finish heard is kept.
                OurTime ??= state.Finish;
                if (!Us.Leader.IsPlayer && (!Us.Leader.IsRemote || Us.Leader == rider))
                    _ourDriver = (state.Front, state.Speed, m.Time);
            }
        }
        else if (m.State is { } theirs)
        {
            Them.SyncOrder(CaptainOrder(theirs, Them));
            Them.TurnFrom = theirs.TurnFrom;
            _theirLine = (theirs.Front, theirs.Speed, m.Time);
            TheirTime ??= theirs.Finish;
        }
    }

    /// <summary>The captain's order of the riders still in the line, then any he did not name.</summary>
    List<TrackRider> CaptainOrder(TeamState st, TeamLine line)
    {
        // Unknown ids and dropped riders are left out, and riders the captain did not name are
        // appended so none leave the line.
        var order = st.Order.Where(_byId.ContainsKey).Select(id => _byId[id]).Where(r => !_dropped.Contains(r)).ToList();
        order.AddRange(line.Order.Where(r => !order.Contains(r)));
        return order;
    }

    /// <summary>When anyone on the other team was last heard from; the present time when riding alone.</summary>
    double TheirLastHeard => _teams is not null
        ? _heard.Where(h => LiveTeams.TeamOf(_teams.Players.First(p => p.PlayerId == h.Key)) != _teams.MyTeam)
            .Select(h => h.Value).DefaultIfEmpty(0).Max()
        : Time;

    void MoveThem(double dt)
    {
        double speedWas = _theirSpeed;
        if (Live)
        {
            Follow(Them, ref _theirLine, _theirWord, dt);
            if (!double.IsNaN(_theirLine.At)) _theirSpeed = _theirWord.Speed;
        }
        else if (_ghostTrack is not null)
        {
            Them.Front = Math.Min(_ghostTrack.At(Time) + 3.8f, Settings.GoalMetres + 3.8f);
            if (TheirTime is null && _ghostTrack.At(Time) >= Settings.GoalMetres) TheirTime = _ghostTrack.Result;
            _theirSpeed = _ghostTrack.SpeedAt(Time);
        }
        else
        {
            double watts = _theirWatts * (Time < 8 ? 1.4 : 1);
            _theirSpeed = Math.Max(0, _theirSpeed + CyclingPhysics.Acceleration(watts, _theirSpeed, 0, TrackCrr, TrackCdA, Settings.Mass, 30) * dt);
            Them.Front += _theirSpeed * dt;
            if (Them.Front - Them.TurnFrom >= RobotTurn) Them.Rotate();
            if (TheirTime is null && Them.Third >= Settings.GoalMetres) TheirTime = Time;
        }
        Them.Update(dt);
        foreach (var r in Them.Order)
        {
            r.Distance = Them.DistanceOf(r);
            r.Speed = _theirSpeed;
            Spin(r, dt);
        }
        RobotWatts(Them, _theirSpeed, (_theirSpeed - speedWas) / dt, 0.7);
    }

    void Decide()
    {
        // Once the race is 25 s old, 20 s of silence from the other team ends it. If nobody has
        // been heard at all, the last-heard time counts as 0.
        if (Live && Time - TheirLastHeard > 20 && Time > 25 && TheirTime is null)
        {
            Outcome = OurTime is null ? TrackOutcome.Abandoned : TrackOutcome.Won;
            return;
        }
        // For up to 4 s after our finish we wait for the rival's finish word while they are within
        // 40 m of the goal.
        if (Live && OurTime is { } finished && TheirTime is null && Time - finished < 4 && Them.Third > Settings.GoalMetres - 40) return;
        if (!AgainstGhost)
        {
            // Catching is judged only against a robot or live team, never a ghost.
            if (Us.Third - Them.Front >= CatchGap && TheirTime is null)
            {
                Outcome = TrackOutcome.Caught;
                return;
            }
            if (Them.Third - Us.Front >= CatchGap && OurTime is null)
            {
                Outcome = TrackOutcome.WasCaught;
                return;
            }
        }
        if (OurTime is not { } ourTime) return;
        // Without their finish, it is estimated from the distance left at their speed, floored at
        // 3 m/s. With 60 m left at 15 m/s that is 4 s from now.
        double theirTime = TheirTime ?? Time + (Settings.GoalMetres - Them.Third) / Math.Max(_theirSpeed, 3);
        Outcome = ourTime <= theirTime ? TrackOutcome.Won : TrackOutcome.Lost;
        TheirTime ??= theirTime;
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using PelveRen.Arcade.Games.OpenRoad;
using PelveRen.Arcade.Online;
using PelveRen.Core;
using Microsoft.Xna.Framework;

namespace PelveRen.Arcade.Games.Velodrome;

/// <summary>Everything you choose on the track screen, and where your ride starts.</summary>
public sealed class TrackSettings
{
    public TrackEvent Event;
    public int Metres = 4000;
    public TrackOpponent Opponent;
    public int RobotPercent = 100;
    public int TeamPercent = 100;
    int _field = 8;
    public bool Ghost = true;       // a track event is worth racing yourself
    public int DemoWatts = 200;
    public int TrainerHills = 50;
    public int Ftp = 200;
    public int Weight = 77;
    public int TournamentRound;     // shown ahead of the event name

    /// <summary>The lengths each event is raced at.</summary>
    public static readonly int[] PursuitMetres = { 2000, 3000, 4000 };
    public static readonly int[] TimeTrialMetres = { 500, 1000, 3000, 4000 };
    public static readonly int[] TeamMetres = { 3000, 4000 };
    public static readonly int[] ScratchMetres = { 3000, 5000, 10000 };
    public static readonly int[] EliminationMetres = { 0 };
    public static readonly int[] KeirinMetres = { 1500 };   // six laps
    public static readonly int[] SprintMetres = { 750 };    // three laps

    /// <summary>Every length a run is timed at: the pursuit and time-trial lengths, in order.</summary>
    public static IEnumerable<int> TimedMetres => PursuitMetres.Union(TimeTrialMetres).Order();
    /// <summary>
    /// Kept in the same order as TrackEvent; Load clamps the saved event to this length.
    /// </summary>
    public static readonly string[] EventNames = { "PURSUIT", "TIME TRIAL", "TEAM PURSUIT", "SCRATCH", "ELIMINATION", "KEIRIN", "SPRINT" };

    /// <summary>Kilometres, for the few places the whole distance is wanted.</summary>
    public int Km { get => Metres / 1000; set => Metres = value * 1000; }

    // ELIMINATION has no length of its own: it builds to its last rider, and the distance grows with the field.
    public const int MinField = 4, MaxField = 9;
    /// <summary>
    /// The setter still stores the value during a sprint, so the chosen field returns when the
    /// event changes.
    /// </summary>
    public int Field { get => Event == TrackEvent.Sprint ? 2 : _field; set => _field = value; }   // a match sprint is a 2-rider race, always, and shows no field
    public double Mass => CyclingPhysics.MassFor(Weight);
    /// <summary>The lengths the chosen EVENT is rided at.</summary>
    public int[] Distances => Event switch
    {
        TrackEvent.Pursuit => PursuitMetres,
        TrackEvent.TimeTrial => TimeTrialMetres,
        TrackEvent.TeamPursuit => TeamMetres,
        TrackEvent.Scratch => ScratchMetres,
        TrackEvent.Keirin => KeirinMetres,
        TrackEvent.Sprint => SprintMetres,
        _ => EliminationMetres
    };

    /// <summary>
    /// For example, 4000 shows as "4 KM" and 1500 as "1500 M". DistanceKey gives "4km" and "1500m"
    /// for the same values.
    /// </summary>
    public static string DistanceText(int metres) => metres % 1000 == 0 ? $"{metres / 1000} KM" : $"{metres} M";
    public static string DistanceKey(int metres) => metres % 1000 == 0 ? $"{metres / 1000}km" : $"{metres}m";
    public string Distance => DistanceText(Metres);
    /// <summary>
    /// An elimination's goal grows with the field: 8 riders give 7 × 2 × 250 = 3500 m, which is 14
    /// laps. A sprint or keirin ignores Metres and always uses its default length.
    /// </summary>
    public float GoalMetres => Event switch
    {
        TrackEvent.Elimination => (Field - 1) * 2 * TrackShape.Lap,
        TrackEvent.Sprint or TrackEvent.Keirin => DefaultMetres,   // fixed LAPS, not fixed kilometres
        _ => Metres,
    };
    /// <summary>A sprint and a keirin are raced by laps: 750 M is three laps, 1500 M six.</summary>
    public int Laps => (int)Math.Round(GoalMetres / TrackShape.Lap);
    /// <summary>The watts robot riders aim for.</summary>
    public int RobotWatts => (int)Math.Round(Ftp * RobotPercent / 100.0);
    /// <summary>Whether the event is raced in a bunch rather than alone against the clock.</summary>
    public bool Bunch => Event is TrackEvent.Scratch or TrackEvent.Elimination or TrackEvent.Keirin or TrackEvent.Sprint;
    /// <summary>The ranking category a run is filed under; the bunch events have none.</summary>
    public string? Category => Event switch
    {
        TrackEvent.Pursuit or TrackEvent.TimeTrial => "track-" + DistanceKey(Metres),
        TrackEvent.TeamPursuit => "track-team-" + DistanceKey(Metres),
        _ => null,
    };
    /// <summary>The key a saved ghost is filed under - unlike the ranking category, every event has one.</summary>
    public string? GhostKey => Event == TrackEvent.TeamPursuit ? "track-team-" + DistanceKey(Metres) : "track-" + DistanceKey(Metres);

    /// <summary>The full name - "4 KM PURSUIT".</summary>
    public string Title => (TournamentRound > 0 ? $"ROUND {TournamentRound} · " : "") + Event switch
    {
        TrackEvent.Pursuit => $"{Distance} PURSUIT",
        TrackEvent.TimeTrial => $"{Distance} TIME TRIAL",
        TrackEvent.TeamPursuit => $"{Distance} TEAM PURSUIT",
        TrackEvent.Scratch => $"{Distance} SCRATCH",
        TrackEvent.Keirin => $"KEIRIN · {Field} RIDERS",
        TrackEvent.Sprint => "MATCH SPRINT",
        _ => $"ELIMINATION · {Field} RIDERS"
    };

    /// <summary>The name for the cramped corners - a cup round is a short prefix of it, never a line of its own.</summary>
    public string ShortTitle => (TournamentRound > 0 ? $"R{TournamentRound} · " : "") + Event switch
    {
        TrackEvent.TeamPursuit => "TEAM PURSUIT",
        TrackEvent.Keirin => "KEIRIN",
        TrackEvent.Elimination => "ELIMINATION",
        _ => Title[(TournamentRound > 0 ? $"ROUND {TournamentRound} · ".Length : 0)..]
    };

    public static TrackSettings Load(Engine.SettingsStore s)
    {
        // Loaded values are clamped: event to the known names, robot and team share to 70–140,
        // field to 4–9, and FTP to 60–600.
        var t = new TrackSettings
        {
            Event = (TrackEvent)Math.Clamp(s.GetInt("track.event", 0), 0, EventNames.Length - 1),
            Opponent = s.GetInt("track.opponent", 0) == 1 ? TrackOpponent.Ghost : TrackOpponent.Robot,
            RobotPercent = Math.Clamp(s.GetInt("track.robot", 100), 70, 140),
            TeamPercent = Math.Clamp(s.GetInt("track.team", 100), 70, 140),
            Field = Math.Clamp(s.GetInt("track.field", 8), MinField, MaxField),
            Ghost = s.GetBool("track.ghost", true),
            DemoWatts = s.GetInt("ride.demoWatts", 200),
            TrainerHills = s.GetInt("ride.trainerHills", 50),
            Ftp = Math.Clamp(Online.PlayerProfile.LoadFtp(s), 60, 600),
            Weight = Online.PlayerProfile.LoadWeight(s),
        };
        // An older whole-kilometre key is read when no metres are stored, so a saved 3 becomes
        // 3000. A length the event is not raced at falls back to that event's default.
        var m = s.GetInt("track.metres", s.GetInt("track.km", 4) * 1000);
        t.Metres = t.Distances.Contains(m) ? m : t.DefaultMetres;
        return t;
    }

    /// <summary>The length an event starts at when the saved one does not fit it. Team pursuit stays 4 Km; scratch is a 5 Km standard.</summary>
    public int DefaultMetres => Event switch { TrackEvent.TimeTrial => 1000, TrackEvent.Scratch => 5000, TrackEvent.Elimination => 0, TrackEvent.Keirin => 1500, TrackEvent.Sprint => 750, _ => 4000 };

    public void Save(Engine.SettingsStore s)
    {
        s.Set("track.event", (int)Event);
        s.Set("track.metres", Metres);
        s.Set("track.opponent", (int)Opponent);
        s.Set("track.robot", RobotPercent);
        s.Set("track.team", TeamPercent);
        // The backing field is saved rather than Field, so a sprint's fixed 2 never overwrites the
        // stored bunch size.
        s.Set("track.field", _field);
        s.Set("track.ghost", Ghost);
        s.Save();
    }
}

/// <summary>A rider on a velodrome: a track position along the ribbon, not a point on a lap.</summary>
public sealed partial class TrackRider
{
    public TrackRider(string name, Color color, bool isPlayer, float start)
    {
        Name = name; Color = color; IsPlayer = isPlayer; Start = start; Lane = 0.45f;
        Motion = new RemoteMotion();
        Power = new PowerTracker();
    }
    /// <summary>Accrues the rider's watts over time, so a track ride carries its averages onto its result.</summary>
    public PowerTracker Power { get; }
    public string Name { get; }
    public Color Color { get; }
    public bool IsPlayer { get; }
    public float Start { get; }
    public RobotBrain? Robot { get; init; }        // a robot opponent, riding a fixed watt target
    public bool RobotLook { get; init; }           // shown as a robot without a robot brain
    public bool IsRobot => Robot != null || RobotLook;
    public bool IsGhost { get; init; }             // yourself, replaying your best run
    public RiderKit? Kit { get; init; }            // a real rider's kit
    public float Lane { get; set; }                // 0 firm to 1.3 up top
    public bool IsRemote { get; init; }            // another rider, fed by the server
    /// <summary>
    /// A rider stands when moving above 0.3 m/s but below 8.5 m/s, or at any speed while sprinting,
    /// and never after finishing.
    /// </summary>
    public bool Standing { get => !Finished && Speed > 0.3 && (Speed < 8.5 || Sprint); }

    public double Distance;        // metres around the 250 m track
    public double Speed;           // m/s
    public double Watts;
    public float Crank;            // crank rotation
    public readonly RemoteMotion Motion;    // a live rider's last report - heard late, held FORWARD
    public double? FinishTime;
    public bool Sprint;            // over the sprint share of FTP, which a race turns into a stand
    public bool Out;               // eliminations
    public double LastHeard;       // live riders

    /// <summary>
    /// The position on the ribbon is the start offset plus metres ridden, not wrapped to a lap.
    /// </summary>
    public float TrackS => (float)(Start + Distance);
}

/// <summary>One track event as it is RIDDEN: the shared half - the clock, the draft, the ride.</summary>
public abstract class TrackRaceBase
{
    /// <summary>The drag area of a rider on the boards.</summary>
    public const double TrackCdA = 0.25;
    /// <summary>The board is better surface than a road: a little less rolling.</summary>
    public const double TrackCrr = 0.0025;
    /// <summary>Above this share of FTP a rider counts as sprinting, and stands.</summary>
    public const double SprintFactor = 1.45;
    /// <summary>The gap at which a pursuit rider is caught.</summary>
    public const double CatchGap = 123;

    protected TrackRaceBase(TrackSettings settings) { Settings = settings; Track = new GhostTrack(); }
    public TrackSettings Settings { get; }
    public double Time { get; protected set; }
    public TrackOutcome Outcome { get; protected set; }
    public bool Over => Outcome != TrackOutcome.Open;
    /// <summary>The whole distance ridden to a time of one's own - not ended early by a catch.</summary>
    public bool FullDistance => ResultTime != null && Outcome is not (TrackOutcome.Caught or TrackOutcome.WasCaught);
    public GhostTrack Track { get; }

    /// <summary>The player's lap, read from distance.</summary>
    public virtual int Lap => Math.Min(Settings.Laps, (int)(Math.Max(0, Player.Distance) / TrackShape.Lap) + 1);

    public abstract TrackRider Player { get; }
    public abstract IEnumerable<TrackRider> Riders { get; }
    public abstract void Step(double dt, double playerWatts, bool demo = false);
    public abstract double? ResultTime { get; }

    /// <summary>Move the clock up to a given time, never back.</summary>
    public virtual void SyncTime(double time) => Time = Math.Max(Time, time);

    /// <summary>Stamp the recorded track with the result and hand it back.</summary>
    public GhostTrack FinishTrack()
    {
        // Without a player finish, the result is the clock at the moment of stamping.
        Track.Result = ResultTime ?? Time;
        return Track;
    }

    /// <summary>Just to hold a speed on the board, at a draft - the lower end of the power band.</summary>
    public static double HoldWatts(double speed, double draft, double mass = 85)
        => speed * (0.5 * 1.225 * TrackCdA * (1 - 0.35 * draft) * speed * speed + TrackCrr * mass * 9.81);

    /// <summary>A demo's riders take a flying start, so the clip opens on the boards rather than on pulling away.</summary>
    protected double StartBoost(bool demo) => demo && Time < 6 ? 1.35 : 1;

    /// <summary>Carry a remote rider to now, and the finish its server reported.</summary>
    protected static void Remote(TrackRider r, double distance, double speed, double sentAt, double now, double? finish, double? watts = null)
    {
        // Watts are overwritten only when a report carries them.
        if (watts is { } w) r.Watts = w;   // a live rider's report, sampled now: their finish carries what THEY applied
        var d = r.Distance; var v = r.Speed; r.Motion.Heard(ref d, ref v, distance, speed, sentAt, now, 30, 1.0); r.Distance = d; r.Speed = v;
        // Only the first reported finish is kept; later reports cannot move it.
        r.FinishTime ??= finish;
        r.LastHeard = now;
    }

    /// <summary>Carry a remote rider forward between reports.</summary>
    protected void Coast(TrackRider r, double dt)
    {
        if (r.Finished) return;
        var v = r.Speed;
        // Coasting clamps at the goal but never sets a finish time. A remote rider's finish comes
        // only from a server report.
        r.Distance = Math.Min(Settings.GoalMetres, r.Distance + r.Motion.Advance(dt, ref v, 1.0));
        r.Speed = v;
        Spin(r, dt);
    }

    /// <summary>One rider, power in, metres out. A drafting rider meets less air.</summary>
    protected void Ride(TrackRider r, double dt, double watts, bool demo, double draft = 0, bool record = true)
    {
        if (r.Finished) return;
        r.Watts = watts;
        // At an FTP of 200, a rider sprints above 290 W.
        r.Sprint = watts > SprintFactor * Settings.Ftp;
        if (record) r.Power.Add(dt, watts, demo);
        // Full draft cuts the drag area by 35%: 0.25 becomes 0.1625.
        var cda = TrackCdA * (1 - 0.35 * draft);
        // Speed is floored at zero, so low power never rolls a rider backwards.
        r.Speed = Math.Max(0, r.Speed + CyclingPhysics.Acceleration(watts, r.Speed, 0, TrackCrr, cda, Settings.Mass) * dt);
        var before = r.Distance;
        r.Distance += r.Speed * dt;
        Spin(r, dt);
        if (r.Distance >= Settings.GoalMetres)
        {
            // Interpolates the crossing inside the step, because Time has already been advanced by
            // dt. For example, with the goal at 4000, before 3998 and now 4002, f is 0.5, so the
            // finish is Time minus half a step. The 1e-6 floor avoids dividing by zero when
            // nothing was moved.
            var f = (r.Distance - Settings.GoalMetres) / Math.Max(r.Distance - before, 1e-6);
            r.FinishTime = Time - dt * f;
            r.Distance = Settings.GoalMetres;
        }
    }

    protected static void Spin(TrackRider r, double dt)
    {
        // At 12 m/s the cadence is 12 × 3.6 × 2.1 ≈ 91 rpm, clamped to 50–150. Below 0.5 m/s the
        // crank stops. The modulo keeps the angle within one turn.
        var rpm = r.Speed < 0.5 ? 0 : Math.Clamp(r.Speed * 3.6 * 2.1, 50, 150);
        r.Crank = (r.Crank + (float)(rpm / 60 * MathHelper.TwoPi * dt)) % MathHelper.TwoPi;
    }
}

/// <summary>TWO RIDERS on the boards - you and the robot or ghost, pursuing or racing.</summary>
/// <param name="liveOpponent">A real rider's name, to race instead of a robot. The server reports their distance as they ride.</param>
public sealed class TrackRace(TrackSettings settings, GhostTrack? ghost, int seed, string? liveOpponent = null) : TrackRaceBase(settings)
{
    public override TrackRider Player { get; } = new(RideRules.PlayerName, RideRules.PlayerColor, true, 0);
    /// <summary>
    /// A pursuit opponent starts 125 m along, half of the 250 m lap. Outside a pursuit, the only
    /// opponent is a live rider or the ghost.
    /// </summary>
    public TrackRider? Opponent { get; } = liveOpponent != null
        ? new TrackRider(liveOpponent, new Color(230, 50, 50), false, 125) { IsRemote = true }
        : settings.Event != TrackEvent.Pursuit
                ? settings.Ghost && ghost != null
                        ? new TrackRider("GHOST", new Color(120, 190, 255), false, 0) { IsGhost = true, Lane = 1.3f }   // a time trial has no gap to ride down
                        : null
                : settings.Opponent == TrackOpponent.Ghost && ghost != null
                        ? new TrackRider("GHOST", new Color(120, 190, 255), false, 125) { IsGhost = true }
                        : new TrackRider("ROBOT", new Color(230, 50, 50), false, 125) { Robot = new RobotBrain(settings.RobotWatts, seed) };

    private readonly List<double> _playerSplits = new(), _opponentSplits = new();

    /// <summary>
    /// The ghost recording is used only without a live opponent, and only when the flag that
    /// governs this event asks for it. A pursuit follows Opponent; the other events follow Ghost.
    /// </summary>
    private readonly GhostTrack? _ghostTrack = liveOpponent == null && (settings.Event == TrackEvent.Pursuit ? settings.Opponent == TrackOpponent.Ghost : settings.Ghost) ? ghost : null;

    public override IEnumerable<TrackRider> Riders => Opponent != null ? new[] { Player, Opponent } : new[] { Player };
    /// <summary>
    /// A live race is always judged as a pursuit, so catches apply whatever event is chosen.
    /// </summary>
    public bool Pursuit => Settings.Event == TrackEvent.Pursuit || Live;
    public override double? ResultTime => Player.FinishTime;

    /// <summary>Whether this match is against a live rider.</summary>
    public bool Live => Opponent?.IsRemote == true;
    /// <summary>The opponent's time in - their real finish when they crossed the line, an estimate while they are still riding.</summary>
    public double? OpponentTime => Opponent == null ? null : Opponent.FinishTime ?? Time + (Settings.GoalMetres - Opponent.Distance) / Math.Max(Opponent.Speed, 3);

    /// <summary>The time between the two riders at the last 125 M split both have reached.</summary>
    public double? SplitGap => Math.Min(_playerSplits.Count, _opponentSplits.Count) is > 0 and var n
        ? _playerSplits[n - 1] - _opponentSplits[n - 1]
        : null;

    /// <summary>The gap to the opponent in seconds at your own speed; negative means you lead.</summary>
    public double? LiveGap => Opponent is { } o ? (o.Distance - Player.Distance) / Math.Max(Player.Speed, 4) : null;

    public override void Step(double dt, double playerWatts, bool demo = false)
    {
        // Once an outcome is set, further steps change nothing.
        if (Over) return;
        Time += dt;
        // The player's power is recorded here from the raw watts, and Ride is told not to record.
        // That keeps the demo start boost out of the averages, while the boosted figure still
        // drives the motion and lands in Watts.
        if (!Player.Finished) Player.Power.Add(dt, playerWatts, demo);
        Ride(Player, dt, playerWatts * StartBoost(demo), demo, record: false);
        if (Opponent is { } o)
        {
            if (o.IsRemote) Coast(o, dt);
            else if (o.IsGhost && _ghostTrack != null)
            {
                var before = o.Distance;
                // The ghost is placed straight from its recording at this time, and its speed is
                // derived from the step's movement. Its finish takes the recorded result rather
                // than the step time.
                o.Distance = Math.Min(_ghostTrack.At(Time), Settings.GoalMetres);
                o.Speed = (o.Distance - before) / dt;
                if (!o.Finished && o.Distance >= Settings.GoalMetres) o.FinishTime = _ghostTrack.Result;
                o.Crank = (o.Crank + (float)(o.Speed > 0.5 ? MathHelper.Pi * 3.2f * dt : 0)) % MathHelper.TwoPi;
            }
            else if (!o.Finished) Ride(o, dt, o.Robot!.Next(dt, 0) * (Time < 6 ? 1.35 : 1), false);
        }

        // Splits, recording and judging run after all movement, so each sees this step's
        // positions. The track stops recording once the player finishes, and FinishTrack stamps
        // the result.
        RecordSplits();
        if (!Player.Finished) Track.Record(Time, Player.Distance);
        Judge();
    }

    /// <summary>The time each rider reached every 125 m split.</summary>
    private void RecordSplits()
    {
        while (_playerSplits.Count < (int)(Player.Distance / 125)) _playerSplits.Add(Time);
        // Each loop adds an entry for every 125 m mark passed this step. A fast step crossing two
        // marks stamps both with the current Time.
        if (Opponent is { } o) while (_opponentSplits.Count < (int)(o.Distance / 125)) _opponentSplits.Add(Time);
    }

    /// <summary>Put a server report to work - distance AND speed, held forward across the gap between packets.</summary>
    public void RemoteUpdate(double distance, double speed, double sentAt, double? finish, double? watts = null)
    {
        // Reports are ignored unless the opponent is a remote rider.
        if (Opponent is { IsRemote: true } r) Remote(r, distance, speed, sentAt, Time, finish, watts);
    }

    private void Judge()
    {
        // Live checks come before the catch checks. A return from the grace window below also
        // holds off any catch or finish verdict for that step.
        if (Live && Opponent is { } o)
        {
            // Silent for 20 s is a dropped feed, not a ride.
            if (Time - o.LastHeard > 20 && Time > 25 && !o.Finished) { Outcome = Player.Finished ? TrackOutcome.Won : TrackOutcome.Caught; return; }
            // A rider close to the line gets a few seconds to report their finish.
            if (Player.Finished && !o.Finished && Time - Player.FinishTime < 4 && o.Distance > Settings.GoalMetres - 40) return;
        }
        // Distances count from each rider's own start, so the catch compares metres ridden, not
        // positions on the ribbon. A rider who has already finished cannot be caught.
        if (Opponent is { } p && Pursuit)
        {
            if (Player.Distance - p.Distance >= CatchGap && !p.Finished) { Outcome = TrackOutcome.Caught; return; }
            if (p.Distance - Player.Distance >= CatchGap && !Player.Finished) { Outcome = TrackOutcome.WasCaught; return; }
        }

        if (!Player.Finished) return;
        // Without an opponent, or outside a pursuit, the run only finishes and never wins or
        // loses; a time trial against its ghost ends here.
        if (Opponent == null || !Pursuit) { Outcome = TrackOutcome.Finished; return; }
        var theirs = OpponentTime;
        // Ties go to the player. While the opponent still rides, their time is estimated: 200 m
        // left at 10 m/s is Time + 20 s, and speed is floored at 3 m/s.
        Outcome = Player.FinishTime <= theirs ? TrackOutcome.Won : TrackOutcome.Lost;
    }
}

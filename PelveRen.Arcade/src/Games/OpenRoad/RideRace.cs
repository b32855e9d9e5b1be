using PelveRen.Core;
using PelveRen.Arcade.Online;
using Microsoft.Xna.Framework;

namespace PelveRen.Arcade.Games.OpenRoad;

/// <summary>
/// The peloton sim for a ride. A ride is either a set distance, where riders are ranked by finish
/// time, or a set time, where they are ranked by how far they got.
/// </summary>
public sealed class RideRace
{
    readonly System.Random _rng;
    readonly List<Rider> _riders = new();

    /// <summary>
    /// The player's own ride over time, recorded so it can be raced again as a ghost.
    /// </summary>
    public GhostTrack Track { get; } = new();
    GhostTrack? _ghostTrack;
    const float WheelReach = 25; // metres a rider will look ahead for a wheel to follow

    public Route Route { get; }
    public RideSettings Settings { get; }
    public IReadOnlyList<Rider> Riders => _riders;
    public Rider Player { get; }
    public double Time { get; private set; }

    Rider? _pacer;
    public bool RobotTactics { get; init; } = true;
    public double CdA { get; set; } = 0.32;
    public double Crr { get; set; } = 0.004;

    /// <summary>
    /// The lanes a robot drifts between when it has no wheel to follow.
    /// </summary>
    public (float, float) FreeLanes { get; set; } = (-1.9f, 1.9f);

    readonly List<Rider> _everyone = new();
    bool _everyoneStale = true;

    public Rider? Ghost { get; private set; }

    /// <summary>
    /// Adds a ghost that replays an earlier ride.
    /// </summary>
    public void AddGhost(GhostTrack track)
    {
        _ghostTrack = track;
        // The ghost is kept out of the riders list, so it is absent from standings and results.
        // Step only moves it along the track.
        Ghost = new Rider("GHOST", new Color(120, 190, 255), isPlayer: false)
        {
            Lane = 1.1f,
            LaneTarget = 1.1f,
            S = track.At(0)
        };
    }

    /// <summary>Seconds the player is ahead of the ghost right now, negative when behind.</summary>
    public double? GhostGap
    {
        get
        {
            if (Ghost is null || _ghostTrack is null) return null;
            // A finished distance ride compares the two final times directly.
            if (!TimedRide && Player.FinishTime is { } done) return _ghostTrack.Result - done;
            // The track gives the time the ghost reached the player's current spot, so a positive
            // gap means the ghost got there later. Past the end of the track, the gap is estimated
            // from the distance at the ghost's speed, floored at 4 m/s.
            return _ghostTrack.TimeAt(Player.S) is { } t
                ? t - Time
                : (Player.S - Ghost.S) / Math.Max(Ghost.Speed * Settings.SpeedFactor, 4);
        }
    }
    double _pacerTargetSpeed;

    double Pace(Rider r)
    {
        if (r.Finished || r.Robot is null) return 1;
        // Sitting in a draft, a robot eases off the faster it is going.
        if (r.Draft > 0.2 && !r.Passing)
            return 1 - RideRules.DraftEase * r.Draft * Math.Clamp((r.Speed - 4) / 6, 0, 1);

        // A rider just up the road who is about as strong gets chased down a little harder.
        Rider? rider = null;
        foreach (var o in Everyone)
        {
            double d = o.S - r.S;
            // Only riders 5 to 60 m ahead count, and remote riders are skipped. The loop keeps the
            // nearest of them.
            if (ReferenceEquals(o, r) || o.IsRemote || d < RideRules.BridgeFrom || d > RideRules.BridgeTo) continue;
            if (rider is null || o.S < rider.S) rider = o;
        }
        // The robot chases with 15% more power when that rider is within 0.5 m/s of its speed and
        // rides at least 85% of its target watts.
        if (rider is not null && rider.Speed >= r.Speed - 0.5
            && (rider.Robot?.TargetWatts ?? rider.Effort) >= r.Robot.TargetWatts * 0.85)
            return RideRules.BridgePush;
        return 1;
    }

    /// <summary>
    /// How much shelter a rider is sitting in from whoever is a little way ahead and nearly in line:
    /// most right on the wheel, fading with the gap and with the sideways offset.
    /// </summary>
    double DraftFor(Rider r)
    {
        double best = 0;
        foreach (var o in Everyone)
        {
            double gap = o.S - r.S;
            float side = Math.Abs(o.Lane - r.Lane);
            if (ReferenceEquals(o, r) || gap < RideRules.DraftMinGap || gap > RideRules.DraftMaxGap
                || side > RideRules.DraftMaxLateral) continue;
            // The draft is 1 at a 0.3 m gap and falls to 0 at 8 m. It is halved at the 0.75 m
            // sideways limit. For example, a 4.15 m gap with a 0.375 m offset gives 0.5 × 0.75 =
            // 0.375.
            double along = 1 - (gap - RideRules.DraftMinGap) / (RideRules.DraftMaxGap - RideRules.DraftMinGap);
            best = Math.Max(best, along * (1 - 0.5 * side / RideRules.DraftMaxLateral));
        }
        return best;
    }

    public RideRace(Route route, RideSettings settings, IReadOnlyList<int> robotTargets, int seed)
    {
        Route = route;
        Settings = settings;
        _rng = new System.Random(seed);
        for (int i = 0; i < robotTargets.Count; i++)
        {
            var (name, colour) = RideRules.RobotLivery[i % RideRules.RobotLivery.Length];
            _riders.Add(new Rider(name, colour, isPlayer: false)
            {
                Robot = new RobotBrain(robotTargets[i], _rng.Next())
            });
        }
        Player = new Rider("YOU", RideRules.PlayerColor, isPlayer: true);
        // The player goes into the middle of the list, so they start in a middle grid row.
        _riders.Insert(_riders.Count / 2, Player);

        // Three abreast on the grid.
        float[] lanes = { -1.5f, 0.0f, 1.5f };
        for (int i = 0; i < _riders.Count; i++)
        {
            var rider = _riders[i];
            // Integer division puts three riders in each row, with rows 2.4 m apart: riders 0–2
            // start at −1 m and riders 3–5 at −3.4 m.
            rider.S = -1.0 - (i / 3) * 2.4; // a few metres apart, behind the start line
            rider.Lane = rider.LaneTarget = lanes[i % lanes.Length];
            // The 2–6 s timers stagger each robot's first look for a wheel.
            rider.LaneTimer = 2 + (float)_rng.NextDouble() * 4;
        }
    }

    public bool TimedRide => Settings.Goal == RideGoal.Time;
    /// <summary>
    /// Settings.Duration is taken in minutes.
    /// </summary>
    public double Duration => Settings.Duration * 60.0;
    public double TimeLeft => Math.Max(0, Duration - Time);
    public bool PlayerDone => TimedRide ? Time >= Duration : Player.Finished;

    /// <summary>
    /// Everyone on the road: the field plus the pacer, if there is one.
    /// </summary>
    List<Rider> Everyone
    {
        get
        {
            // Every change to the riders or the pacer must set _everyoneStale. Otherwise drafting,
            // blocking and wheel choice would use an old list.
            if (_everyoneStale)
            {
                _everyone.Clear();
                _everyone.AddRange(_riders);
                if (Pacer is not null) _everyone.Add(Pacer);
                _everyoneStale = false;
            }
            return _everyone;
        }
    }

    public void Remove(Rider rider)
    {
        _riders.Remove(rider);
        _standingsStale = _everyoneStale = true;
    }

    /// <summary>
    /// Drops unfinished remote riders not heard from for the given number of seconds.
    /// </summary>
    public void DropSilent(double seconds)
    {
        // Finished remote riders stay even when silent, so they keep their place in the results.
        bool any = _riders.RemoveAll(r => r.IsRemote && !r.Finished && Time - r.LastHeard > seconds) > 0;
        if (any) _standingsStale = _everyoneStale = true;
    }

    /// <summary>The race clock, aligned to the host's during a host change.</summary>
    public void SetTime(double time) => Time = time;

    public void Step(double dt, double playerWatts, float playerSteer, bool autoLane,
        double? playerCadence = null, bool demo = false)
    {
        // The last step of a timed ride can carry Time past Duration by up to one dt. The Time >
        // Duration checks below and Math.Min in Results allow for that.
        if (TimedRide && Time >= Duration) return;
        Time += dt;
        // Nearest the line first: each rider is held back by Ahead(), which boxes in one another.
        foreach (var r in _riders.OrderByDescending(x => x.S).ToList())
        {
            if (r.IsRemote)
            {
                // Remote riders carry on as last heard, easing towards their reported lane.
                double speed = r.Speed;
                r.S += r.Motion.Advance(dt, ref speed, Settings.SpeedFactor);
                r.Speed = speed;
                r.Lane = RemoteMotion.Ease(r.Lane, r.LaneTarget, dt);
                r.Effort = r.Watts;
                // Cadence is km/h × 2.7, held to 55–100 rpm. For example, 30 km/h gives 81 rpm,
                // and under 15 W the cranks stand still.
                r.Crank = (r.Crank + (float)((r.Watts < 15 ? 0 : System.Math.Clamp(r.Speed * 3.6 * 2.7, 55, 100)) / 60.0 * MathF.Tau * dt)) % MathF.Tau;
                continue;
            }
            double watts = r.IsPlayer ? playerWatts
                : r.Finished ? RideRules.FinishCoastWatts // free-spin down the finishing straight
                : r.Robot!.Next(dt, Route.GradeAt((float)r.S))
                    * (RobotEffort?.Invoke(r) ?? 1.0)
                    * (RobotTactics ? Pace(r) : 1.0);

            r.Watts = watts;
            // This eases towards the new watts over about 3 s. A 0.5 s step moves a sixth of the
            // way, and a step of 3 s or more jumps straight there. An Effort of 0 takes the watts
            // at once.
            r.Effort = r.Effort == 0 ? watts : r.Effort + (watts - r.Effort) * Math.Min(1, dt / RideRules.EffortSeconds);
            if (!r.Finished && !(TimedRide && Time > Duration))
                r.Power.Add(dt, watts, demo && r.IsPlayer);

            double grade = Route.GradeAt((float)r.S);
            // A full draft cuts the frontal area by 30%.
            double area = CdA * (1 - RideRules.DraftSaving * r.Draft);
            r.Speed = Math.Max(0, r.Speed + CyclingPhysics.Acceleration(
                           watts, r.Speed, grade, Crr, area, Settings.Mass, 30.0) * dt);
            // Never faster than the bends just ahead allow.
            r.Speed = Math.Min(r.Speed, Route.MaxSpeedAt((float)r.S + 2));
            double start = r.S;
            double climb = Route.HeightAt((float)r.S);
            // This is read before the rider moves, so the speed change below compares the ground
            // height after the step with the height before it.
            double terrain = Height?.Invoke(r) ?? 0; // the ground right under the rider
            double step = r.Speed * Settings.SpeedFactor * dt * (PathScale?.Invoke(r) ?? 1);
            double next = r.S + step;
            r.Blocked = false;
            // The search reaches 1.8 m plus this step's travel, so a rider who would close past
            // the gap this step is still caught.
            var ahead = Ahead(r, RideRules.RiderLength + step);
            if (ahead is not null && ahead.S - RideRules.RiderLength < next)
            {
                // The rider is held 1.8 m behind the wheel ahead and never moves backwards. It
                // also takes the slower rider's speed, so it does not build speed it cannot use.
                next = Math.Max(r.S, ahead.S - RideRules.RiderLength);
                r.Speed = Math.Min(r.Speed, ahead.Speed);
                r.Blocked = true;
            }
            r.S = next;
            r.Climbed += Math.Max(0, Route.HeightAt((float)r.S) - climb);
            // The player steers unless riding on auto; everyone else picks their own line.
            if (r.IsPlayer && !autoLane) SteerBy(r, playerSteer, dt);
            else ChooseLine(r, dt);

            // Climbing the ground under the rider costs speed, dropping down it gives some back.
            if (Height is not null)
            {
                // This trades speed for height as in v² − 2gΔh. At 10 m/s, a 1 m rise leaves √(100
                // − 19.62) ≈ 8.97 m/s. When the rise would cost more than the rider has, speed
                // stops at 0 rather than going negative.
                double drop = r.Speed * r.Speed - 2 * 9.81 * (Height(r) - terrain);
                r.Speed = Math.Sqrt(Math.Max(0, drop));
            }

            double cadence = r.IsPlayer && playerCadence is { } played ? played
                : watts < 15 ? 0
                : Math.Clamp(r.Speed * 3.6 * 2.7, 55, 100);
            r.Crank = (r.Crank + (float)(cadence / 60.0 * MathF.Tau * dt)) % MathF.Tau;

            if (!TimedRide && !r.Finished && r.S >= Settings.GoalMetres)
            {
                // Worked example of the overshoot: with the goal at 1000 m, a step from 995 m to
                // 1005 m gives overshoot 0.5, so the finish time is set half a step before Time.
                // The 1e-6 floor keeps a zero-length step from dividing by zero.
                double overshoot = (r.S - Settings.GoalMetres) / Math.Max(r.S - start, 1e-6);
                r.FinishTime = Time - dt * overshoot; // interpolate the crossing within the step
            }
        }

        foreach (var r in _riders) r.Draft = DraftFor(r);
        foreach (var r in _riders) r.Passed.Record(Time, r.S);
        _standingsStale = true;

        if (!Player.Finished && !(TimedRide && Time > Duration)) Track.Record(Time, Player.S);

        if (Ghost is not null && _ghostTrack is not null)
        {
            double t = Time;
            Ghost.S = _ghostTrack.At(t);
            // Track positions include SpeedFactor, so dividing by it gives the ghost a speed on
            // the same scale as the riders.
            Ghost.Speed = _ghostTrack.SpeedAt(t) / Settings.SpeedFactor;
            Ghost.Crank = (Ghost.Crank + (float)(Ghost.Speed > 0.5 ? 9.42477822303772 * dt : 0)) % MathF.Tau;
        }
    }

    /// <summary>
    /// What the player rode, ready to be the next ghost: its result is the finish time on a
    /// distance ride and the distance covered on a timed one.
    /// </summary>
    public GhostTrack FinishTrack()
    {
        // An unfinished distance ride records the current clock as its result.
        Track.Result = !TimedRide
            ? Player.FinishTime ?? Time
            : Player.S;
        return Track;
    }

    Rider? Ahead(Rider r, double range)
    {
        Rider? best = null;
        foreach (var o in Everyone)
        {
            if (ReferenceEquals(o, r) || o.IsRemote || o.S <= r.S || o.S - r.S > range
                || MathF.Abs(o.Lane - r.Lane) >= RideRules.RiderWidth) continue;
            if (best is null || o.S < best.S) best = o;
        }
        return best;
    }

    /// <summary>
    /// Whether moving to the lane would run into, or cross through, a rider alongside.
    /// </summary>
    bool SideBlocked(Rider r, float lane)
    {
        foreach (var o in Everyone)
        {
            if (ReferenceEquals(o, r) || o.IsRemote
                || Math.Abs(o.S - r.S) >= RideRules.RiderLength) continue;
            float gap = MathF.Abs(o.Lane - r.Lane);
            float ahead = MathF.Abs(o.Lane - lane);
            // The first check blocks a move that ends within 0.45 of a rider and closer than
            // before. The second catches a move that would jump across a rider's lane in one step.
            if (ahead < RideRules.RiderWidth && ahead < gap) return true;
            if ((o.Lane - r.Lane) * (o.Lane - lane) < 0) return true; // the two pass through one another
        }
        return false;
    }

    void MoveTowards(Rider r, float target, double dt, float speed = RideRules.LaneSpeed)
    {
        // Lanes run from −2.6 to 2.6.
        target = Math.Clamp(target, -RideRules.LaneLimit, RideRules.LaneLimit);
        float step = Math.Clamp(target - r.Lane, -speed * (float)dt, speed * (float)dt);
        // A blocked step is not shortened. The rider holds their lane until the way is open.
        if (step == 0 || SideBlocked(r, r.Lane + step)) return;
        r.Lane += step;
    }

    /// <summary>The controller's steering: the target is wherever the stick says, with the rider's
    /// wheels taking it the rest of the way once it is leaned on.</summary>
    void SteerBy(Rider r, float steer, double dt)
    {
        r.LaneTarget = Math.Clamp(r.Lane + steer, -RideRules.LaneLimit, RideRules.LaneLimit);
        // The move is scaled by the stick, so sideways speed is 1.4 × |steer| per second.
        if (steer != 0) MoveTowards(r, r.Lane + MathF.Sign(steer), dt * MathF.Abs(steer));
    }

    void ChooseLine(Rider r, double dt)
    {
        r.LaneTimer -= (float)dt;
        var held = Ahead(r, 3.5);
        if (r.IsPlayer)
        {
            PlayerLine(r, dt, held);
            return;
        }
        double heldWatts = held is null ? 0 : held.Robot?.TargetWatts ?? held.Effort;

        // A stronger rider goes around the one holding them up.
        bool passing = held is not null
            // Without tactics a rider passes when blocked, or when set a little harder than the
            // rider ahead.
            && (RobotTactics
                ? r.Robot is null
                    ? r.Effort > heldWatts * RideRules.AttackShare && r.Effort > RideRules.AttackAtLeast
                    : r.Robot.TargetWatts > heldWatts * RideRules.StrongerShare
                : r.Blocked || (r.Robot?.TargetWatts ?? r.Watts) > (held.Robot?.TargetWatts ?? held.Watts) * 1.04);
        r.Passing = passing;
        // The wheel is dropped once nearly level with it (within 0.5 m), once it is more than 16 m
        // ahead, or once it has left the field. The pacer is the one rider kept even though it is
        // outside the field.
        if (r.Wheel is { } w && (w.S <= r.S + 0.5 || w.S - r.S > 16
                                 || (!ReferenceEquals(w, Pacer) && !_riders.Contains(w))))
            r.Wheel = null;

        if (held is not null && passing && MathF.Abs(r.LaneTarget - held.Lane) < RideRules.RiderWidth)
        {
            r.Wheel = null; // overtaking is not drafting
            float left = held.Lane - 1.1f;
            float right = held.Lane + 1.1f;
            bool leftFree = left >= -RideRules.LaneLimit && !SideBlocked(r, left);
            bool rightFree = right <= RideRules.LaneLimit && !SideBlocked(r, right);
            r.LaneTarget = leftFree && rightFree ? (MathF.Abs(left - r.Lane) < MathF.Abs(right - r.Lane) ? left : right)
                : leftFree ? left : rightFree ? right : r.LaneTarget;
            // Holding the choice for 3 s keeps the passing line from being re-picked every step.
            r.LaneTimer = 3;
        }
        else if (r.LaneTimer <= 0)
        {
            r.LaneTimer = 2.5f + (float)_rng.NextDouble() * 4; // time to look for a wheel again
            var wheel = Everyone
                .Where(o => !ReferenceEquals(o, r) && o.S > r.S + 1 && o.S - r.S < 14 && o.Speed > r.Speed - 0.8)
                .MinBy(o => o.S - r.S);
            r.Wheel = wheel;
            // Nobody to follow in reach: a rider picks a lane rather than resetting to centre.
            if (wheel is null)
                r.LaneTarget = Math.Clamp(r.Lane + ((float)_rng.NextDouble() * 2 - 1) * 1.2f, FreeLanes.Item1, FreeLanes.Item2);
        }
        if (r.Wheel is { } pick)
            // Tucked in: follow the wheel's lane as it wanders.
            r.LaneTarget = pick.Lane;
        // A rider with no wheel and nobody holding them up drifts at 0.5 rather than 1.4.
        MoveTowards(r, r.LaneTarget, dt, r.Wheel is null && held is null ? RideRules.DriftSpeed : RideRules.LaneSpeed);
    }

    void PlayerLine(Rider r, double dt, Rider? held)
    {
        double heldWatts = held is null ? 0 : RobotTactics ? held.Robot?.TargetWatts ?? held.Effort : Math.Max(held.Effort, held.Watts);
        // An auto-steered player passes when clearly stronger than the rider ahead, or when held
        // up by someone who would be slower than them even riding alone.
        bool passing = held is not null && r.Effort > RideRules.AttackAtLeast
            && (r.Effort > heldWatts * RideRules.AttackShare
                || (r.Blocked && r.Watts > heldWatts * RideRules.AttackShare)
                || (r.Blocked && AloneSpeed(r) > Math.Max(held.Speed, AloneSpeed(held)) + 0.55));
        r.Passing = passing;
        if (held is not null && passing)
        {
            // Overtaking is not drafting: leave the wheel and pick a side to pass on.
            if (MathF.Abs(r.LaneTarget - held.Lane) < RideRules.RiderWidth * 1.5f)
            {
                r.Wheel = null;
                r.LaneTarget = PassingLane(r, held);
            }
            // The short timer means the wheel and line are looked at again soon after the pass.
            r.LaneTimer = 0.5f;
            MoveTowards(r, r.LaneTarget, dt);
        }
        else
        {
            if (r.LaneTimer <= 0)
            {
                r.LaneTimer = 0.25f;
                r.Wheel = BestWheel(r);
                // The rail is where the shortest way round lives, so with nobody to follow a
                // rider rides it when the way there is clear.
                if (r.Wheel is null && InsideLane is { } rail && Clear(r, rail))
                    r.LaneTarget = rail;
            }
            // Following a wheel: tuck in behind it.
            if (r.Wheel is { } w) r.LaneTarget = w.Lane;
            MoveTowards(r, r.LaneTarget, dt);
        }
    }

    /// <summary>
    /// The speed a rider would hold alone at their current effort on the grade they are on.
    /// </summary>
    double AloneSpeed(Rider r) => CyclingPhysics.SteadySpeed(r.Effort, Route.GradeAt((float)r.S), Crr, CdA, Settings.Mass);

    /// <summary>
    /// The wheel an auto-steered player takes: close, nearly in line and not much slower, and near
    /// the inside rail where there is one. The current wheel is kept unless another is clearly better.
    /// </summary>
    Rider? BestWheel(Rider r)
    {
        Rider? best = null;
        double bestCost = double.MaxValue;
        double current = double.MaxValue;
        foreach (var o in Everyone)
        {
            double gap = o.S - r.S;
            if (ReferenceEquals(o, r) || o.Finished || gap < 0.5 || gap > WheelReach) continue;
            double slower = r.Speed - o.Speed;
            // Within 8 m a wheel may be up to 1.5 m/s slower. Further out it may be only 0.6 m/s
            // slower, as there is more ground to lose.
            if (slower > (gap < 8 ? 1.5 : 0.6)) continue;

            // A closer wheel is worth a metre or two of extra lane jump.
            double cost = gap + 3f * MathF.Abs(o.Lane - r.Lane)
                             + 4 * Math.Max(0, slower)
                             + (InsideLane is { } inside ? 2f * Math.Max(0f, o.Lane - inside) : 0f);
            if (ReferenceEquals(o, r.Wheel)) current = cost;
            if (cost < bestCost) { bestCost = cost; best = o; }
        }
        // To switch away from the current wheel, another wheel must cost more than 3 less. This
        // stops the player flicking between two similar wheels.
        return r.Wheel is not null && current < double.MaxValue && bestCost > current - 3
            ? r.Wheel : best;
    }

    /// <summary>
    /// The lane to pass the held rider in: whichever side is clear; with a rail, the outside;
    /// otherwise the side with fewer riders just ahead, then the nearer one.
    /// </summary>
    float PassingLane(Rider r, Rider held)
    {
        float left = held.Lane - 1.1f;
        float right = held.Lane + 1.1f;
        bool leftFree = left >= -RideRules.LaneLimit && !SideBlocked(r, left);
        bool rightFree = right <= RideRules.LaneLimit && !SideBlocked(r, right);
        if (!leftFree && !rightFree) return r.LaneTarget;
        if (!leftFree) return right;
        if (!rightFree) return left;
        if (InsideLane is not null) return right; // pass on the outside, away from the rail

        // Both sides clear: take the one with fewer riders just ahead, then the nearer.
        int blocked(float lane) => Everyone.Count(o => !ReferenceEquals(o, r) && !ReferenceEquals(o, held)
            && o.S > r.S && o.S - r.S < 15 && MathF.Abs(o.Lane - lane) < 0.8f);
        int onLeft = blocked(left), onRight = blocked(right);
        if (onLeft != onRight) return onLeft < onRight ? left : right;
        return MathF.Abs(left - r.Lane) < MathF.Abs(right - r.Lane) ? left : right;
    }

    bool Clear(Rider r, float lane)
    {
        // Checks whether there is a clear path to the lane, because the rider can't
        // hop straight there when someone is blocking the way.
        float from = MathF.Min(r.Lane, lane) - RideRules.RiderWidth;
        float to = MathF.Max(r.Lane, lane) + RideRules.RiderWidth;
        // The corridor runs 0.45 past both ends of the move and from 4.5 m behind to 3.6 m ahead.
        // Riders within 0.225 of the rider's own lane are ignored, because they sit in line rather
        // than across the path.
        foreach (var o in Everyone)
            if (!ReferenceEquals(o, r) && o.S >= r.S - 2.5 * RideRules.RiderLength && o.S <= r.S + 2 * RideRules.RiderLength
                && o.Lane > from && o.Lane < to && MathF.Abs(o.Lane - r.Lane) >= RideRules.RiderWidth / 2) return false;
        return true;
    }

    /// <summary>The lane of the inside rail, where the route has one.</summary>
    public float? InsideLane { get; init; }

    /// <summary>
    /// A multiplier on each robot's watts, when set.
    /// </summary>
    public Func<Rider, double>? RobotEffort { get; set; }

    /// <summary>
    /// A multiplier on the distance each rider covers per step, when set.
    /// </summary>
    public Func<Rider, double>? PathScale { get; set; }

    /// <summary>
    /// The height of the ground under a rider, when set; climbing it costs speed.
    /// </summary>
    public Func<Rider, double>? Height { get; set; }

    /// <summary>
    /// An extra rider on the road for the field to follow and draft, outside the standings.
    /// </summary>
    public Rider? Pacer
    {
        get => _pacer;
        set
        {
            _pacer = value;
            _everyoneStale = true;
        }
    }

    /// <summary>
    /// Adds a rider who is ridden from another machine, and returns it.
    /// </summary>
    public Rider AddRemote(System.Guid id, string name, Color color)
    {
        var rider = new Rider(name, color, isPlayer: false) { RemoteId = id, LastHeard = Time };
        _riders.Add(rider);
        _standingsStale = _everyoneStale = true;
        return rider;
    }

    /// <summary>
    /// A robot takes over a remote rider, keeping the time and power they had ridden so far.
    /// </summary>
    public void TakeOver(Rider r, RobotBrain brain)
    {
        // The carried figures let the robot's totals continue from what the remote rider had
        // already ridden.
        r.CarriedSeconds = Math.Max(0.0, Time);
        r.CarriedAverage = r.RemoteAverage;
        r.CarriedMax = r.RemoteMax;
        r.RemoteId = null;
        r.RemoteRobot = false;
        r.Robot = brain;
        r.Effort = r.Watts;
        _standingsStale = _everyoneStale = true;
    }

    /// <summary>
    /// A robot's rider is handed over to be ridden remotely, keeping the power it had ridden so far.
    /// </summary>
    public void HandOver(Rider r, System.Guid id)
    {
        r.RemoteAverage = r.AverageWatts;
        r.RemoteMax = r.MaxWatts;
        r.Robot = null;
        r.RemoteId = id;
        r.RemoteRobot = true;
        r.LastHeard = Time;
        _standingsStale = _everyoneStale = true;
    }

    /// <summary>
    /// Adds a rider to the field. Ignored when they are already in it.
    /// </summary>
    public void Add(Rider r)
    {
        if (_riders.Contains(r)) return;
        _riders.Add(r);
        _standingsStale = _everyoneStale = true;
    }

    /// <summary>
    /// Lines the given riders up behind the start, three abreast, in that order.
    /// </summary>
    public void PlaceOnGrid(IReadOnlyList<Rider> order)
    {
        float[] lanes = { -1.5f, 0.0f, 1.5f };
        for (int i = 0; i < order.Count; i++)
        {
            order[i].S = -1.0 - (i / 3) * 2.4;
            order[i].Lane = order[i].LaneTarget = lanes[i % lanes.Length];
        }
    }

    /// <summary>
    /// Applies a remote rider's latest reported state: where they are, going <paramref name="speed"/>,
    /// and when that was true.
    /// </summary>
    public void UpdateRemote(System.Guid id, double s, float lane, double speed, double watts,
        double? finish, double sentAt, double average, int max, bool demo)
    {
        var r = _riders.FirstOrDefault(x => x.RemoteId == id);
        if (r is null) return;

        // No line of their own until the first signal, so lane takes theirs rather than easing from
        // wherever the body happened to start.
        if (!r.Motion.Started) r.Lane = lane;
        r.LaneTarget = lane;
        double position = r.S;
        double moving = r.Speed;
        r.Motion.Heard(ref position, ref moving, s, speed, sentAt, Time, 40, Settings.SpeedFactor);
        r.S = position;
        r.Speed = moving;
        r.Watts = watts;
        // Only the first reported finish is kept.
        r.FinishTime ??= finish;
        r.RemoteAverage = average;
        r.RemoteMax = max;
        r.Demo = demo;
        r.LastHeard = Time;
    }

    /// <summary>
    /// The standings ordering of everyone. Cached and invalidated on every position
    /// change so the per-frame call sites — standings screen, results, HUD gaps — do
    /// not re-sort and re-allocate every frame.
    /// </summary>
    readonly List<Rider> _standings = new();
    bool _standingsStale = true;

    public List<Rider> Standings()
    {
        if (!_standingsStale) return _standings;
        _standings.Clear();
        _standings.AddRange(_riders);
        _standings.Sort((a, b) =>
        {
            // Finished riders rank by finish time; the rest by how far along they are.
            int cmp = (!a.Finished).CompareTo(!b.Finished);
            if (cmp == 0) cmp = (a.FinishTime ?? 0).CompareTo(b.FinishTime ?? 0);
            if (cmp == 0) cmp = b.S.CompareTo(a.S);
            return cmp;
        });
        _standingsStale = false;
        return _standings;
    }

    public double GapToPlayer(Rider r)
    {
        if (r.FinishTime is { } theirFinish && Player.FinishTime is { } mineFinish)
            return mineFinish - theirFinish;

        // How long ago the rider in front passed where the other one is now, from their own
        // record; estimated from speed where there is none.
        var (ahead, behind) = r.S >= Player.S ? (r, Player) : (Player, r);
        // The result is positive when r is ahead of the player. Example: with SpeedFactor 1, a 20
        // m gap at 5 m/s with no record estimates 4 s. Speeds below 4 m/s count as 4.
        double gap = ahead.Passed.TimeAt(behind.S) is { } t
            ? Time - t
            : (ahead.S - behind.S) / Math.Max(behind.Speed * Settings.SpeedFactor, 4);
        return ReferenceEquals(r, ahead) ? gap : -gap;
    }

    public List<RideResultRow> Results()
    {
        // On a distance ride an unfinished rider's finish time is estimated from what is left
        // at their current speed.
        var rows = _riders.Select(r =>
        {
            bool extrapolated = !TimedRide && !r.Finished;
            // On a timed ride everyone shares the same time and is ranked only by distance.
            double finishTime = TimedRide
                ? Math.Min(Time, Duration)
                : r.FinishTime ?? Time + (Settings.GoalMetres - r.S) / Math.Max(r.Speed, 2);
            // Distance is capped at the goal, since riders carry on past the line.
            double distance = TimedRide ? r.S : Math.Min(r.S, Settings.GoalMetres);
            return (r, finishTime, distance, extrapolated);
        });
        var ordered = TimedRide
            ? rows.OrderByDescending(x => x.distance)
            : rows.OrderBy(x => x.finishTime);
        return ordered.Select((x, i) => new RideResultRow(
            i + 1, x.r.Name, x.r.Color, x.r.IsPlayer,
            x.finishTime, x.distance,
            x.r.AverageWatts, x.r.MaxWatts, x.extrapolated, x.r.Level, x.r.IsRobot)).ToList();
    }
}

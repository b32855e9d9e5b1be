/*
 * Runs a co-op flying game in which the rider's pedalling effort sets the plane's target altitude
 * and a partner, human or computer, steers it through a generated course of rings. Each update
 * first flies the plane, smoothing effort and blending in altitude assistance, wind and steering,
 * and then, while in Intro or Flying, scores every ring the plane has reached. Passing the last
 * ring lets FinishCourse pick pass or fail, and a shared countdown then moves on to the next
 * course, a retry, or the results screen. `_rings` and `_states` run in parallel, indexed by
 * `_next`, and both the ring checks and the HUD read them. Start must create the renderer before
 * StartCourse, which uses it without a null check.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PelveRen.Arcade.Engine;
using PelveRen.Arcade.Games.Coop;
using PelveRen.Arcade.Hud;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace PelveRen.Arcade.Games.SkyRings;

/// <summary>
/// Sky Rings: power to fly upwards.
/// The rider's power commands altitude and every ring asks for its own power.
/// The partner steers.
/// </summary>
public sealed class SkyScreen : CoopGameScreen
{
    /// <summary>
    /// The fixed 480×270 UI area, passed to both the touch-steer reader and the steer-button
    /// drawing so that hit-testing and drawing use the same layout.
    /// </summary>
    private static readonly Rectangle WholeScreen = new(0, 0, 480, 270);
    /// <summary>
    /// Only Intro and Flying count as running and check rings. Finished, GameOver and Won only
    /// count `_timer` down to their next action.
    /// </summary>
    private enum State { Intro, Flying, Finished, GameOver, Won }
    /// <summary>
    /// Born is the Clock time when the popup was added, and Y is the stacked baseline that Pop
    /// picks.
    /// </summary>
    private sealed record Popup(string Text, float Born, Color Color, int Y);

    private SkyRenderer? _renderer;
    private readonly List<Popup> _popups = [];

    private int _firstCourse;
    private Flight _flight;
    private List<Ring> _rings;
    /// <summary>
    /// Parallel to `_rings`. StartCourse gives it the same length and marks the next ring.
    /// </summary>
    private RingState[] _states;
    private State _state;
    /// <summary>
    /// A single countdown shared by all states: 3.5 s for the intro, 5 s after a course, 4 s before
    /// game over and 6 s before a win.
    /// </summary>
    private float _timer;
    /// <summary>
    /// Seconds left in the post-swap period during which the plane holds the next ring's height.
    /// </summary>
    private float _grace;
    private float _steer, _roll;
    /// <summary>
    /// The smoothed form of Fraction that drives target altitude. It starts at 0.75 so the first
    /// frames don't begin from zero.
    /// </summary>
    private float _wind;
    private double _effort;

    private int _course;
    private int _next;
    private int _hits;
    private int _streak;
    private int _bestStreak;
    private int _score, _fails;
    /// <summary>
    /// Rises on every StartCourse, retries included, and feeds both the ring generator and the
    /// renderer seed.
    /// </summary>
    private int _attempt;
    private int _cleared, _totalHits, _totalRings;
    /// <summary>
    /// Set by FinishCourse, then read by NextCourse to choose advance or retry and by the Finished
    /// card.
    /// </summary>
    private bool _passed;
    /// <summary>How long the rider's own steer keys keep overruling the computer.</summary>
    private float _riderSteering;

    public SkyScreen(CoopSettings settings, int firstCourse = 1) : base(settings)
    {
        // These fields are filled with placeholders so properties and drawing have valid objects
        // before Start runs.
        _firstCourse = firstCourse;
        _flight = new Flight(1);
        _rings = [];
        _states = [];
        _effort = 0.75;
    }

    public override bool HasHighResLayer => true;
    protected override bool Running => _state is State.Intro or State.Flying;
    protected override bool ShiftersSteer => true;
    /// <summary>
    /// One plus a quarter of the climb rate, clamped, which gives a range of 0 to 3.5. For example,
    /// a ClimbRate of 6 gives 1 + 1.5 = 2.5.
    /// </summary>
    protected override double TrainerGrade => 1.0 + Math.Clamp(_flight.ClimbRate / 4f, -1.0, 2.5);

    /// <summary>
    /// Null once every ring has been passed, and later code uses that to stop ring checks and
    /// assistance.
    /// </summary>
    private Ring? NextRing => _next < _rings.Count ? _rings[_next] : null;
    private float TargetAltitude => SkyRules.Altitude(_effort);

    protected override void Start()
    {
        PartnerVerb = "STEERS";
        _renderer = new SkyRenderer(Ctx.Graphics);
        // Keeps the requested starting course within 1..SkyRules.Courses.
        _course = Math.Clamp(_firstCourse, 1, SkyRules.Courses);
        StartCourse();
    }

    public override void OnExit()
    {
        base.OnExit();
        _renderer?.Dispose();
        _renderer = null;
    }

    private void StartCourse()
    {
        _attempt++;
        // The new flight keeps the previous altitude, floored at 20, so a retry or the next course
        // starts at the height the plane was flying.
        _flight = new Flight(_course) { Altitude = Math.Max(20f, _flight.Altitude) };
        _rings = RingCourse.Generate(_course, _attempt);
        _states = new RingState[_rings.Count];
        _states[0] = RingState.Next;
        _next = _hits = 0;
        _state = State.Intro;
        // The plane already flies and rings are already checked during the intro.
        _timer = 3.5f;
        // The renderer seed mixes course and attempt. For example, course 2 on attempt 3 gives 29.
        _renderer!.SetCourse(SkyTheme.For(_course), _course * 13 + _attempt);
        // The plane wears the current rider's colour.
        _renderer.SetPlaneColor(Team.Rider.Color);
        _renderer.Follow(_flight, 0, 0, true);
    }

    protected override void OnSwapped()
    {
        // A new flyer gets a few seconds to find the pedals before the glider falls.
        _grace = 4f;
        _renderer?.SetPlaneColor(Team.Rider.Color);
    }

    protected override void UpdateGame(float dt)
    {
        // Flying runs in every state, so the plane keeps moving behind the result cards too.
        Fly(dt);
        switch (_state)
        {
            case State.Intro:
                if ((_timer -= dt) <= 0)
                    _state = State.Flying;
                CheckRings();
                break;
            case State.Flying:
                CheckRings();
                break;
            case State.Finished:
                if ((_timer -= dt) <= 0)
                    NextCourse();
                break;
            case State.GameOver or State.Won:
                if ((_timer -= dt) <= 0)
                    EndGame();
                break;
        }

        // Popups expire after 1.4 s, the same span DrawUi uses to fade and lift them.
        _popups.RemoveAll(p => Clock - p.Born > 1.4f);
    }

    // ------------------------------------------------------------ flight ----

    private void Fly(float dt)
    {
        // Exponential smoothing toward Fraction with a 0.8 s time constant. At dt = 1/60 each
        // frame closes about 2% of the gap.
        _effort += (Fraction - _effort) * Math.Min(1f, dt / 0.8f);
        float target = TargetAltitude;
        // After a swap the new flyer has a grace period during which the plane
        // holds the next ring's height instead of following the pedals.
        if (_grace > 0)
        {
            _grace -= dt;
            // Once no ring remains, the plane holds its current altitude instead.
            target = NextRing?.Altitude ?? _flight.Altitude;
        }

        // While flying, the target altitude gets assistance toward the next ring.
        Ring? ring = _state is State.Intro or State.Flying ? NextRing : null;
        // Distance still to fly to the next ring. It is MaxValue when no ring applies, which keeps
        // the assistance blend below from running.
        float ahead = ring is null ? float.MaxValue : ring.Distance - _flight.Distance;
        if (ring is not null)
            target = SkyRules.AssistAltitude(target, ring, ahead);

        // Gusts wander around the course's wind strength.
        _wind = SkyRules.Wind(_course)
            * (0.6f * MathF.Sin(_flight.Time * 0.21f + _attempt) + 0.4f * MathF.Sin(_flight.Time * 0.53f + 1f));
        // The rider's own steer keys overrule the computer partner for a few seconds.
        float riderSteer = (Ctx.Input.Held(InputAction.SteerRight) ? 1 : 0)
                            - (Ctx.Input.Held(InputAction.SteerLeft) ? 1 : 0);
        // Any steer key press resets a 3 second window.
        if (riderSteer != 0f)
            _riderSteering = 3f;
        // Close to the next ring, the steering is blended toward the autopilot.
        float autopilot = _flight.AutoSteer(ring, _wind);
        // Because && short-circuits, the window only runs down while the partner is the computer.
        // When it expires the autopilot steers. Otherwise partner and rider inputs add together
        // and are clamped to ±1.
        float steer = Team.ComputerPartner && (_riderSteering -= dt) <= 0
            ? autopilot
            : Math.Clamp(PartnerSteer() + riderSteer, -1f, 1f);
        if (ring is not null && ahead < SkyRules.AssistRange)
        {
            // Compares the plane with where the ring will be on arrival, at Time + ahead / Speed,
            // since ring X varies with time.
            float sideGap = _flight.X - ring.XAt(_flight.Time + ahead / _flight.Speed);
            // The blend weight grows linearly from 0 at AssistRange to 0.5 at the ring. Halfway
            // there it is 0.25.
            if (MathF.Abs(sideGap) < ring.Radius * SkyRules.AssistReach)
                steer = MathHelper.Lerp(steer, autopilot, 0.5f * (1 - ahead / SkyRules.AssistRange));
        }

        // The 6-per-second smoothing only affects roll and the steer-button display. The flight
        // itself receives the unsmoothed steer.
        _steer += (steer - _steer) * Math.Min(1, dt * 6);
        _roll = -_steer * 0.7f;   // bank into the turn
        _flight.Update(dt, target, steer, _wind);
        _renderer?.Follow(_flight, _roll, dt);
    }

    private float PartnerSteer()
    {
        // On-screen ‹ › buttons take priority, then the partner's own input.
        float touch = ScreenControls.ButtonSteer(Ctx.Input, WholeScreen);
        // A non-zero touch reading wins over PartnerX.
        return touch != 0 ? touch : PartnerX;
    }

    // ------------------------------------------------------------ rings ----

    private void CheckRings()
    {
        // The loop scores every ring reached this frame. It ends once NextRing becomes null after
        // the last one.
        while (NextRing is { } ring && _flight.Distance >= ring.Distance)
        {
            // The miss is the straight-line distance in the ring's plane, with X taken at the
            // current time.
            float errX = _flight.X - ring.XAt(_flight.Time);
            float errY = _flight.Altitude - ring.Altitude;
            float miss = MathF.Sqrt(errX * errX + errY * errY);

            // A miss exactly equal to the radius still counts as a hit.
            if (miss <= ring.Radius)
            {
                _hits++; _totalHits++; _streak++; _bestStreak = Math.Max(_bestStreak, _streak);
                int mult = SkyRules.Multiplier(_streak);
                // For example, a streak multiplier of 2 gives 200, and a perfect pass, closer than
                // 35% of the radius, makes it 250.
                int gained = 100 * mult;
                bool perfect = miss < ring.Radius * 0.35f;
                if (perfect) gained += 50;
                _score += gained;
                _states[_next] = RingState.Hit;
                Ctx.Sfx.Play(perfect ? "lap" : "coin");
                Pop(perfect ? $"PERFECT! +{gained}" : mult > 1 ? $"+{gained} X{mult}" : $"+{gained}",
                    perfect ? UiColors.Gold : UiColors.Good);
            }
            else
            {
                _streak = 0;
                _states[_next] = RingState.Missed;
                Ctx.Sfx.Play("bump");
                // Wrong power or wrong place: say out loud whichever error is larger.
                string hint = Math.Abs(errY) > Math.Abs(errX)
                    ? (errY < 0 ? "TOO LOW - MORE WATTS!" : "TOO HIGH - EASE OFF!")
                    : (errX < 0 ? "TOO FAR LEFT" : "TOO FAR RIGHT");
                Pop("MISS! " + hint, UiColors.Bad);
            }

            _totalRings++;
            _next++;
            // Once the last ring is scored, `_next` equals the ring count and the course ends.
            if (_next < _rings.Count)
                _states[_next] = RingState.Next;
            else
                FinishCourse();
        }
    }

    private void FinishCourse()
    {
        // The pass threshold comes from SkyRules.Needed for this course.
        _passed = _hits >= SkyRules.Needed(_course);
        _state = State.Finished;
        _timer = 5f;
        if (_passed)
        {
            // Integer bonus. For example, 7 of 10 rings gives 700, and 10 of 10 gives 1000 + 1000.
            int bonus = _hits * 1000 / _rings.Count + (_hits == _rings.Count ? 1000 : 0);
            _score += bonus;
            _cleared++;
            Ctx.Sfx.Play("finish");
            if (_course == SkyRules.Courses)
            {
                // The final course goes to Won and the results screen, skipping NextCourse.
                _state = State.Won;
                _timer = 6f;
            }
        }
        else
        {
            _fails++;
            Ctx.Sfx.Play("bump");
            // Each failure counts against TeamLives. Below that limit, Finished leads to
            // NextCourse, which replays the same course.
            LifeLost();
            if (_fails >= TeamLives) { _state = State.GameOver; _timer = 4f; }
        }
    }

    private void NextCourse()
    {
        // The course only advances on a pass. A fail replays it with a higher `_attempt`.
        if (_passed)
            _course++;
        // LevelFinished runs on both pass and fail, before the next course starts.
        LevelFinished();
        StartCourse();
    }

    /// <summary>
    /// Each popup younger than 0.6 s pushes the new one down 12 units. With two recent ones it sits
    /// at 82.
    /// </summary>
    private void Pop(string text, Color color) =>
        _popups.Add(new Popup(text, Clock, color, 58 + _popups.Count(p => Clock - p.Born < 0.6f) * 12));

    // ------------------------------------------------------------------ end -

    protected override void EndGame()
    {
        // The best score under "sky.best" is written and saved only when beaten.
        int best = Ctx.Settings.GetInt("sky.best", 0);
        if (_score > best) { Ctx.Settings.Set("sky.best", _score); Ctx.Settings.Save(); }
        // Play again builds a fresh screen on the default first course.
        Ctx.Screens.Replace(new CoopResultsScreen("SKY RINGS", [
            _state == State.Won ? $"ALL COURSES FLOWN!  SCORE {_score}" : $"SCORE {_score}   BEST {Math.Max(best, _score)}",
            $"COURSES {_cleared}   RINGS {_totalHits}/{_totalRings}   BEST STREAK {_bestStreak}"
        ], Team, () => new SkyScreen(Settings), "sky", _score));
    }

    // ----------------------------------------------------------------- draw --

    public override void DrawHighRes(GraphicsDevice device, Rectangle area) =>
        _renderer?.Draw(area, _flight, _roll, _flight.Time, _rings, _states);

    // Everything is drawn in the high-res and text layers.
    public override void Draw(Canvas c) { }

    public override void DrawUi(UiCanvas ui)
    {
        DrawSteerHint(ui);

        DrawTeamBar(ui, [("COURSE", _course.ToString()), ("SCORE", _score.ToString())]);
        DrawAltimeter(ui);
        DrawNextRing(ui);
        DrawProgress(ui);

        // Horizontal centre of the 480-wide UI.
        const float cx = 480 / 2f;
        foreach (var p in _popups)
        {
            // t runs from 0 to 1 over the popup's life. The text rises 10 units and fades as 1 −
            // t², so at t = 0.5 it is 75% opaque.
            float t = (Clock - p.Born) / 1.4f;
            DrawCallout(ui, p.Text, cx, p.Y - t * 10, p.Color, 9, 1 - t * t);
        }

        var theme = SkyTheme.For(_course);
        switch (_state)
        {
            case State.Intro:
                DrawCard(ui, 34, $"COURSE {_course}", UiColors.Accent,
                    (theme.Name, UiColors.Text),
                    ($"{SkyRules.RingCount(_course)} RINGS - NEED {SkyRules.Needed(_course)}", UiColors.TextDim),
                    ($"{Team.Rider.Name} FLIES - {Team.Partner.Name} STEERS", UiColors.Text));
                break;
            case State.Finished:
                DrawCard(ui, 44, _passed ? "COURSE CLEAR!" : "NOT ENOUGH RINGS",
                    _passed ? UiColors.Good : UiColors.Bad,
                    ($"RINGS {_hits}/{_rings.Count}", UiColors.Text),
                    (_passed ? "NEXT COURSE COMING UP" : $"{TeamLives - _fails} TRIES LEFT - {(Team.ComputerPartner ? "FLY IT AGAIN" : "NEXT PILOT")}",
                        UiColors.TextDim));
                break;
            case State.GameOver:
                DrawCard(ui, 54, "GAME OVER", UiColors.Bad);
                break;
            case State.Won:
                DrawCard(ui, 48, "ALL COURSES FLOWN!", UiColors.Gold,
                    ($"SCORE {_score}", UiColors.Text));
                break;
        }

        // Pedalling prompts: right after a swap, or when the plane is low on too little power.
        if (_grace > 0)
            DrawCallout(ui, Team.Rider.Name + ": GET PEDALLING!", cx, 112, Team.Rider.Color, 10);
        else if (Running && _flight.Altitude < 8f && Fraction < 0.35 && (int)(Clock * 3) % 2 == 0)
            DrawCallout(ui, "PEDAL! TOO LOW", cx, 112, UiColors.Bad, 12);

        // During the intro, tell a human partner how to steer.
        if (!Team.ComputerPartner && _state == State.Intro)
            DrawCallout(ui, Team.Partner.Name + ": STEER WITH THE ‹ › BUTTONS", cx, 128, Team.Partner.Color, 8);
    }

    // ---------------------------------------------------------------- HUD ---

    private void DrawAltimeter(UiCanvas ui)
    {
        // Y maps 0..115 m onto 216..34, clamped, so 57.5 m lands at 125 and anything higher pins
        // to the top.
        const float top = 34, bottom = 216, baseAlt = 115;
        float Y(float alt) => bottom - (bottom - top) * Math.Clamp(alt / baseAlt, 0, 1);

        // On the right edge of the screen.
        const float x = 464, h = 182;
        ui.Round(x - 5, 20, 5 + 6 + 5, 9 + h + 10, 5, UiColors.Glass);
        ui.Text("ALT", x + 3, 23, 6, UiColors.TextDim, UiWeight.Bold, UiAlign.Center);
        ui.Round(x, top, 6, h, 2, Color.White * 0.1f);

        // Ticks at 0, 25, 50, 75 and 100 m.
        for (int alt = 0; alt <= baseAlt; alt += 25)
            ui.Fill(x - 3, Y(alt) - 0.35f, 2.2f, 0.7f, Color.White * 0.5f);

        // The next ring pulses; the one after it is drawn as an outline.
        for (int i = Math.Min(_next + 1, _rings.Count - 1); i >= _next && i >= 0; i--)
        {
            // The loop covers next+1, clamped to the last ring, down to next. Once every ring is
            // passed the start is below `_next`, so nothing is drawn.
            var ring = _rings[i];
            // The higher edge of the ring maps to the smaller y, so y0 is the top of the band.
            float y0 = Y(ring.Altitude + ring.Radius);
            float y1 = Y(ring.Altitude - ring.Radius);
            if (i == _next)
                ui.Round(x, y0, 6, y1 - y0, 2,
                         UiColors.Accent * (0.65f + 0.35f * MathF.Sin(Clock * 7)));
            else
            {
                // The outline is built from four 0.8-wide strips.
                var c = UiColors.Accent * 0.7f;
                const float t = 0.8f;
                ui.Fill(x, y0, 6, t, c);
                ui.Fill(x, y1 - t, 6, t, c);
                ui.Fill(x, y0, t, y1 - y0, c);
                ui.Fill(x + 6 - t, y0, t, y1 - y0, c);
            }
        }

        // The white bar is where the watts are taking the plane; the dot is the plane.
        ui.Fill(x - 3, Y(TargetAltitude) - 0.5f, 12.0f, 1f, Color.White);
        var colour = Team.Rider.Color;
        float py = Y(_flight.Altitude);
        ui.Round(x - 2, py - 1.6f, 6 + 4, 3.2f, 1.6f, colour);

        // Numeric badge, so the rider never has to read a bar to know where they stand.
        string label = $"{_flight.Altitude:0} M";
        // The badge is sized to the measured text plus 8 padding and sits left of the bar,
        // tracking the plane's height.
        float lw = ui.Measure(label, 6.5f, UiWeight.Bold);
        ui.Round(x - 10 - lw - 8, py - 5.5f, lw + 8, 11, 5.5f, UiColors.Glass);
        ui.Text(label, x - 14, py - 4.3f, 6.5f, colour, UiWeight.Bold, UiAlign.Right);
    }

    private void DrawNextRing(UiCanvas ui)
    {
        // Shown only during Intro or Flying while a ring remains.
        if (NextRing is not { } ring || _state is not (State.Intro or State.Flying))
            return;
        const float x = 5, w = 128, h = 45;
        // With a human partner the panel sits 47 units higher, above the steer buttons drawn in
        // that case.
        float y = 270 - (Team.ComputerPartner ? 4 : 51) - h;

        HudUi.Panel(ui, x, y, w, h, 6);
        ui.Text("NEXT RING", x + 8, y + 5, 6.5f, UiColors.TextDim, UiWeight.Bold, UiAlign.Left);
        ui.Text($"{Math.Max(0, ring.Distance - _flight.Distance):0} M", x + w - 8, y + 5, 6.5f,
                UiColors.Text, UiWeight.Bold, UiAlign.Right);
        // The number the instructor works with: this ring's effort as watts, and whether more of them or fewer.
        int needed = (int)Math.Round(ring.Fraction * Team.Rider.Ftp / 5.0) * 5;
        // Rounded to the nearest 5 W. For example, a fraction of 0.8 with an FTP of 263 gives
        // 210.4, which becomes 210.
        float needW = ui.Text($"{needed}", x + 8, y + 12, 15, UiColors.Gold, UiWeight.Bold, UiAlign.Left);
        ui.Text("W", x + 10 + needW, y + 19, 7, UiColors.TextDim, UiWeight.SemiBold, UiAlign.Left);

        // Compares the ring's height with where the current effort is taking the plane. The "hold"
        // band is half the ring radius, so ±5 for a radius of 10.
        float delta = ring.Altitude - TargetAltitude;
        float band = ring.Radius * 0.5f;
        string hint = delta > band ? "↑ MORE" : delta < -band ? "↓ LESS" : "HOLD IT";
        var hintColor = delta > band ? UiColors.Good : delta < -band ? UiColors.Live : UiColors.Text;
        ui.Text(hint, x + w - 8, y + 17, 8, hintColor, UiWeight.Bold, UiAlign.Right);

        DrawWattBar(ui, x + 8, y + 35, w - 16, ring);
    }

    /// <summary>What this effort is asking for, the current effort, and how close you are.</summary>
    private void DrawWattBar(UiCanvas ui, float x, float y, float width, Ring ring)
    {
        // Maps fractions 0.30..1.50 across the bar, clamped, so 0.90 lands halfway.
        float X(double fraction) => x + width * (float)Math.Clamp((fraction - 0.30) / 1.20, 0, 1);
        double tolerance = SkyRules.FractionTolerance(ring);
        // The tolerance band is drawn at least 2 units wide even when very narrow.
        float a = X(ring.Fraction - tolerance), b = X(ring.Fraction + tolerance);
        float now = X(_effort);
        // The band brightens while the smoothed effort is within tolerance.
        bool inBand = Math.Abs(_effort - ring.Fraction) <= tolerance;

        ui.Round(x, y, width, 5, 2.5f, Color.White * 0.1f);
        ui.Round(a, y, Math.Max(2, b - a), 5, 2.5f, inBand ? UiColors.Good : UiColors.Good * 0.5f);
        ui.Round(now - 1, y - 2, 2.0f, 5 + 4, 1f, Color.White);
    }

    private void DrawProgress(UiCanvas ui)
    {
        int n = _rings.Count;
        // Dots are spaced 6 apart. The panel is at least 110 wide plus 20 padding.
        float w = n * 6 - 2;
        const float cx = 480 / 2f, pad = 20;
        float width = Math.Max(w, 110) + pad, height = 25;
        float x = cx - width / 2;
        float y = 254 - height;

        HudUi.Panel(ui, x, y, width, height, 6);

        float start = cx - w / 2;
        for (int i = 0; i < n; i++)
        {
            var colour = _states[i] switch
            {
                RingState.Hit => UiColors.Good,
                RingState.Missed => UiColors.Bad,
                RingState.Next => (int)(Clock * 4) % 2 == 0 ? Color.White : UiColors.Accent,
                _ => Color.White * 0.3f,
            };
            // Dot centres sit at start + 2 + 6i.
            ui.Circle(start + i * 6 + 2, y + 7.5f, 2f, colour);
        }

        int needed = SkyRules.Needed(_course);
        // The summary turns green once hits reach the pass threshold.
        ui.Text($"RINGS {_hits}/{n}  ·  NEED {needed}", cx, y + 12.5f, 6.5f,
                _hits >= needed ? UiColors.Good : UiColors.Text, UiWeight.Bold, UiAlign.Center);

        // With a human partner the pills move 20 units in and 50 units up, clear of the steer
        // buttons.
        float right = 480 - (Team.ComputerPartner ? 6 : 26);
        void RightPill(float at, string text, Color colour)
        {
            float pw = ui.Measure(text, 7, UiWeight.Bold) + 16;
            HudUi.Pill(ui, right - pw, at, text, colour, 7);
        }

        float top = 270 - (Team.ComputerPartner ? 34 : 84);
        // Streak pills appear from a streak of 2 onward.
        if (_streak > 1)
            RightPill(top, $"STREAK {_streak}  X{SkyRules.Multiplier(_streak)}", UiColors.Gold);
        // The wind pill shows only for gusts stronger than 1 in either direction.
        if (_wind != 0 && Math.Abs(_wind) > 1f)
            RightPill(top + 16, _wind > 0 ? "WIND ›››" : "‹‹‹ WIND", UiColors.Live);
    }

    private void DrawSteerHint(UiCanvas ui)
    {
        // The buttons are drawn only for a human partner during Intro or Flying, the same cases
        // where touch steering feeds the plane.
        if (Team.ComputerPartner || _state is not (State.Intro or State.Flying))
            return;

        HudUi.SteerButtons(ui, WholeScreen, _steer);
    }
}

/*
 * Runs field events that have a run-up as a state machine, Ready → RunUp → Flight → Landed,
 * repeated for three attempts, after which Finish receives the best mark and the rival's mark.
 * Positions are in metres, with the take-off line at 0 and the run-up starting at minus
 * RunUpLength. Subclasses supply the run-up length and the ideal angle. Their Release sets up the
 * flight and sets State to Flight, and UpdateFlight advances it until it calls Landed.
 * LongJumpEvent and JavelinEvent both integrate a simple projectile under
 * Hexathlon.Athlete.Gravity and differ in launch height, speed scaling and drawing scale.
 */
using PelveRen.Arcade.Engine;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace PelveRen.Arcade.Games.Hexathlon;

/// <summary>Field events with a run-up: press in the yellow zone before the line, hold to raise the angle on the
/// meter, release to let fly. Three attempts; the best mark counts.</summary>
public abstract class RunUpEvent : EventScreen
{
    protected enum Phase { Ready, RunUp, Flight, Landed }

    /// <summary>Pixels per metre.</summary>
    protected const float PxPerMeter = 10f;

    /// <summary>The last 8 m of the run-up are the yellow zone you're to press in.</summary>
    public const double PlantZone = 8;

    const int Attempts = 3;

    protected readonly Runner Athlete = new();
    protected Phase State = Phase.Ready;
    protected double Angle;
    protected bool Holding;
    /// <summary>
    /// Null until the first landed mark; fouls never change it.
    /// </summary>
    protected double? Best;
    protected double RivalMark;

    /// <summary>The last mark (null is a foul).</summary>
    protected double? LastMark;

    /// <summary>Countdown before the run-up and after a landing.</summary>
    protected float Timer;

    /// <summary>
    /// Zero until Start runs the first attempt, which is why Info clamps it to at least 1.
    /// </summary>
    int _attempt;
    /// <summary>
    /// The run-up speed at the moment of the press; the release uses it no matter how long the hold
    /// lasts.
    /// </summary>
    double _plantSpeed;

    protected RunUpEvent(Meet meet, EventKind kind) : base(meet, kind) { }

    /// <summary>Length of the run-up in metres.</summary>
    protected abstract double RunUpLength { get; }

    /// <summary>The best release or take-off angle, in degrees.</summary>
    protected abstract double IdealAngle { get; }

    /// <param name="angle">What you let fly at, in degrees.</param>
    protected abstract void Release(double x, double speed, double angle);

    protected abstract void UpdateFlight(float dt);

    protected override void Start()
    {
        // The rival's mark is drawn once per event, so all three attempts chase the same target.
        RivalMark = Rival.FieldMark(Kind, Settings.RivalFraction, Ctx.Random);
        BeginAttempt(1);
    }

    void BeginAttempt(int attempt)
    {
        _attempt = attempt;
        // Puts the athlete RunUpLength metres behind the line, e.g. at -35 for the long jump.
        Athlete.X = -RunUpLength;
        Athlete.Speed = 0;
        Holding = false;
        Angle = 0;
        State = Phase.Ready;
        // The first attempt gets a 3 s countdown and later attempts get 1.5 s.
        Timer = attempt == 1 ? 3f : 1.5f;
        if (attempt > 1)
        {
            Say($"ATTEMPT {attempt}/{Attempts}", Best is { } best ? $"BEST SO FAR {best:0.00} M" : "NO MARK YET", 1.8f);
        }
    }

    protected override void UpdateEvent(float dt)
    {
        switch (State)
        {
            case Phase.Ready:
                if ((Timer -= dt) <= 0)
                {
                    State = Phase.RunUp;
                }
                break;
            case Phase.RunUp:
                if (!Holding)
                {
                    Athlete.Update(dt, TopSpeed);
                    // A press before the 8 m zone only warns; the athlete keeps running and may
                    // press again.
                    if (ActionPressed && Athlete.X < -PlantZone)
                    {
                        Say("TOO EARLY!", "PRESS IN THE YELLOW ZONE", 0.9f, Palette.Bad);
                    }
                    else if (ActionPressed)
                    {
                        // Only 0.05 m past the line is tolerated at the press; beyond that the
                        // attempt is a foul.
                        if (Athlete.X > 0.05)
                        {
                            Foul();
                        }
                        else
                        {
                            Holding = true;
                            Angle = 0;
                            _plantSpeed = Athlete.Speed;
                            Ctx.Sfx.Play("shift");
                        }
                    }
                    else if (Athlete.X > 0.3)
                    {
                        Foul();                     // Through the line and still running: foul
                    }
                }
                else
                {
                    // The angle climbs at 75 degrees per second up to 80, so 45 degrees takes 0.6
                    // s and the forced release at 80 comes after about 1.07 s. Athlete.Update is
                    // not called while holding, so the athlete stays at the plant spot.
                    Angle = Math.Min(80, Angle + 75 * dt);
                    if (!ActionHeld || Angle >= 80)
                    {
                        Release(Athlete.X, _plantSpeed, Angle);
                        // After release the athlete keeps 30% of the plant speed and coasts down
                        // through the Flight and Landed phases.
                        Athlete.Speed = _plantSpeed * 0.3;
                        Ctx.Sfx.Play("jump");
                    }
                }
                break;
            case Phase.Flight:
                Athlete.Update(dt, 0);
                UpdateFlight(dt);
                break;
            case Phase.Landed:
                Athlete.Update(dt, 0);
                if ((Timer -= dt) <= 0)
                {
                    if (_attempt < Attempts)
                    {
                        BeginAttempt(_attempt + 1);
                    }
                    else
                    {
                        // Best is still null here if all three attempts were fouls.
                        Finish(Best, RivalMark);
                    }
                }
                break;
        }
    }

    /// <summary>Records a landed mark; the best one counts.</summary>
    protected void Landed(double mark)
    {
        // Negative marks are clamped to 0, and a landed 0 still makes Best non-null, unlike a
        // foul.
        LastMark = Math.Max(0, mark);
        Best = Math.Max(Best ?? 0, LastMark.Value);
        State = Phase.Landed;
        Timer = 2.2f;
        // The rival's flag is only "beaten" by a strictly longer mark; otherwise the points for
        // this mark are shown.
        Say($"{LastMark:0.00} M", LastMark > RivalMark ? "BEYOND THE RIVAL'S FLAG!" : $"{DecathlonPoints.For(Kind, LastMark)} POINTS", 2.2f,
            Palette.Accent);
        Ctx.Sfx.Play(LastMark > RivalMark ? "finish" : "coin");
    }

    void Foul()
    {
        // A foul uses up the attempt through the same Landed countdown but leaves Best untouched.
        State = Phase.Landed;
        Timer = 2.2f;
        LastMark = null;
        Say("FOUL!", "PRESS BEFORE THE LINE", 2.2f, Palette.Bad);
        Ctx.Sfx.Play("hit");
    }

    protected override void AutoTechnique()
    {
        if (State != Phase.RunUp)
        {
            return;
        }
        // Aims the press at 0.1 m before the line. It triggers once that spot is within 0.04 s of
        // running at the current speed, e.g. at 10 m/s when within 0.4 m of it.
        double toLine = -0.1 - Athlete.X;
        bool nearZone = toLine <= Athlete.Speed * 0.04;
        if (!Holding && nearZone)
        {
            AutoPress = AutoHold = true;
        }
        // Hold is requested only while the angle is below IdealAngle and is dropped once the angle
        // reaches it.
        if (Holding && Angle < IdealAngle)
        {
            AutoHold = true;
        }
    }

    protected override IEnumerable<(string, string)> Info()
    {
        yield return ("ATTEMPT", $"{Math.Max(1, _attempt)}/{Attempts}");
        yield return ("BEST", Best is { } best ? $"{best:0.00} M" : "-");
        yield return ("RIVAL", $"{RivalMark:0.00} M");
        // While holding, the frozen plant speed is shown rather than the athlete's current speed.
        yield return ("SPEED", $"{(Holding ? _plantSpeed : Athlete.Speed):0.0} M/S");
        yield return ("QUALIFY", $"{EventInfo.Qualify(Kind):0.00} M");
    }

    /// <summary>The yellow plant zone: the last 8 m before the line.</summary>
    protected void DrawPlantZone(Canvas c, double camera, float px)
    {
        // Draws a dot every 0.5 m from -8 up to just before the line, 16 dots in all.
        for (double x = -PlantZone; x < 0; x += 0.5)
        {
            int sx = (int)Stadium.ScreenX(x, camera, px);
            c.Fill(sx, 189, 2, 2, Palette.Accent);
        }
    }

    /// <summary>The runner...</summary>
    protected void DrawRunUpAthlete(Canvas c, double camera, float px = PxPerMeter)
    {
        float sx = Stadium.ScreenX(Athlete.X, camera, px);
        // Crouched before the run-up, the throw pose while holding, otherwise a running frame
        // chosen by position.
        Texture2D frame = State == Phase.Ready ? Me.Set
            : Holding ? Me.Throw
            : Me.Running(Athlete.X);
        DrawAthlete(c, frame, sx, Stadium.FieldFeet);
        if (Holding && State == Phase.RunUp)
        {
            // The meter is offset by PxPerMeter pixels whatever scale px the caller passed.
            DrawAngleMeter(c, sx + PxPerMeter, 156f, Angle, IdealAngle);
        }
    }

    /// <summary>The rival's flag or yours...</summary>
    protected void DrawFlag(Canvas c, double camera, double mark, bool rival, float px = PxPerMeter)
    {
        float sx = Stadium.ScreenX(mark, camera, px);
        // Flags more than a few pixels off either side of the field view are skipped.
        if (sx < -5 || sx > 357)
        {
            return;
        }
        if (rival)
        {
            c.Batch.Draw(Stadium.Flag, new Vector2(MathF.Round(sx), 187f), Color.White);
        }
        else
        {
            c.Fill((int)sx, 190, 1, 6, Palette.Accent);
        }
    }
}

/// <summary>Long jump: 35 m run-up, ideal take-off at 45 degrees.</summary>
public sealed class LongJumpEvent(Meet meet) : RunUpEvent(meet, EventKind.LongJump)
{
    protected override double RunUpLength => 35;
    protected override double IdealAngle => 45;

    const double PitStart = 1.0, PitEnd = 10.5;

    double _x, _y, _vx, _vy;
    /// <summary>
    /// NaN until the first landing; Release here does not reset it.
    /// </summary>
    double _landX = double.NaN;

    protected override void Release(double x, double speed, double angle)
    {
        const double Take = 0.7;
        // Both velocity components are scaled by the square root of 0.7, about 0.837; e.g. 10 m/s
        // at 45 degrees gives vx = vy of about 5.92 m/s.
        double speedKept = Math.Sqrt(Take);
        double a = angle * Math.PI / 180;
        _x = x;
        _y = 0;
        _vx = speed * Math.Cos(a) * speedKept;
        _vy = speed * Math.Sin(a) * speedKept;
        State = Phase.Flight;
    }

    protected override void UpdateFlight(float dt)
    {
        _x += _vx * dt;
        _vy -= Hexathlon.Athlete.Gravity * dt;
        _y += _vy * dt;
        // The mark is the landing x measured from the line, not from the take-off point.
        if (_y <= 0)
        {
            _landX = _x;
            Landed(_x);
        }
    }

    protected override void DrawScene(Canvas c)
    {
        double x = State is Phase.RunUp or Phase.Ready ? Athlete.X : _x;
        // The camera trails 12 m behind the athlete until it reaches -19.5 and then stays there,
        // once the athlete passes -7.5, so the pit and flags stay in view.
        double camera = Math.Min(x - 12, -19.5);
        float Sx(double m) => Stadium.ScreenX(m, camera, PxPerMeter);

        Stadium.Draw(c, camera, PxPerMeter, Clock, false, 2, 0, PanelX);
        int pitY = 162;
        // The 9.5 m pit is 95 px wide at 10 px per metre and runs from y 162 to 195.
        c.Fill((int)Sx(PitStart), pitY, (int)((PitEnd - PitStart) * PxPerMeter), 195 - pitY, new Color(225, 195, 135));
        for (int y = pitY + 2; y < 195; y += 3)             // The raked-over sand
        {
            c.Fill((int)Sx(PitStart), y, (int)((PitEnd - PitStart) * PxPerMeter), 1, new Color(210, 180, 120));
        }
        c.Fill((int)Sx(-0.2), 186, 2, 3, Color.White);
        c.Fill((int)Sx(0), 186, 1, 3, new Color(40, 40, 40));
        DrawFlag(c, camera, RivalMark, rival: true);
        if (Best is { } best)
        {
            DrawFlag(c, camera, best, rival: false);
        }

        switch (State)
        {
            case Phase.Flight:
                DrawAthlete(c, Me.Jump, Sx(_x), Stadium.FieldFeet - (float)(_y * PxPerMeter));
                break;
            // After a foul LastMark is null, so this case is skipped and the default case draws
            // the athlete back on the run-up.
            case Phase.Landed when !double.IsNaN(_landX) && LastMark is not null:
                DrawAthlete(c, Me.Set, Sx(_landX), Stadium.FieldFeet);
                break;
            default:                                            // On the board, or back at the start of the approach
                DrawPlantZone(c, camera, PxPerMeter);
                DrawRunUpAthlete(c, camera);
                break;
        }
    }
}

/// <summary>Javelin: 25 m run-up, thrown from above shoulder height at an ideal 45 degrees.</summary>
public sealed class JavelinEvent(Meet meet) : RunUpEvent(meet, EventKind.Javelin)
{
    protected override double RunUpLength => 25;
    protected override double IdealAngle => 45;

    const float FieldPx = 4f;
    double _x, _y, _vx, _vy;
    double _landX = double.NaN;

    protected override void Release(double x, double speed, double angle)
    {
        const double Plant = 0.85;
        const double From = 1.8;                // The tip leaves your hand above your shoulder
        const double Coef = 2.7;
        // Launch speed is 2.7 × sqrt(0.85), about 2.49, times the plant speed; e.g. 8 m/s gives
        // about 19.9 m/s.
        double v = Coef * speed * Math.Sqrt(Plant);
        double a = angle * Math.PI / 180;
        _x = x;
        _y = From;
        _vx = v * Math.Cos(a);
        _vy = v * Math.Sin(a);
        // Cleared on every release so the Landed pose only uses a landing from a thrown javelin.
        _landX = double.NaN;
        State = Phase.Flight;
    }

    protected override void UpdateFlight(float dt)
    {
        _x += _vx * dt;
        _vy -= Hexathlon.Athlete.Gravity * dt;
        _y += _vy * dt;
        if (_y <= 0)
        {
            _landX = _x;
            Landed(_x);
        }
    }

    protected override void DrawScene(Canvas c)
    {
        double x = State is Phase.RunUp or Phase.Ready ? Athlete.X : _x;
        double camera = Math.Min(x - 12, -19.5);
        float Sx(double m) => Stadium.ScreenX(m, camera, FieldPx);

        // Javelin uses 4 px per metre against 10 for the long jump, so the longer throws fit on
        // screen.
        Stadium.Draw(c, camera, FieldPx, Clock, false, 5, 0, PanelX);
        DrawFlag(c, camera, RivalMark, rival: true, FieldPx);
        if (Best is { } best)
        {
            DrawFlag(c, camera, best, rival: false, FieldPx);
        }
        switch (State)
        {
            case Phase.Flight:
                // Height is drawn at twice the horizontal scale, which makes the arc easier to
                // see.
                DrawAthlete(c, Me.Jump, Sx(_x), Stadium.FieldFeet - (float)(_y * FieldPx * 2));
                break;
            case Phase.Landed when !double.IsNaN(_landX):
                DrawAthlete(c, Me.Set, Sx(_landX), Stadium.FieldFeet);
                break;
            default:
                DrawPlantZone(c, camera, FieldPx);
                DrawRunUpAthlete(c, camera, FieldPx);
                break;
        }
    }
}

/*
 * Runs the high jump as repeated attempts at a rising bar. Each jump waits in Ready and runs up
 * from 15 m before the bar. The player presses near the take-off mark, holds to raise the angle
 * and releases to take off. TakeOff computes the height once and Flight only animates it. Outcome
 * records a clear or a failure, and AfterResult then raises the bar, retries the same height or
 * ends the event. Three failures at one height, or clearing the top height, finish the event with
 * the best cleared height, or no mark if none.
 */
using System;
using PelveRen.Arcade.Engine;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace PelveRen.Arcade.Games.Hexathlon;

public sealed class HighJumpEvent(Meet meet) : EventScreen(meet, EventKind.HighJump)
{
    private const float PxPerMeter = 14f;
    private const double RunUp = 15.0;
    /// <summary>
    /// Positions are metres along the run-up with the bar at 0, so the ideal take-off point is 1.30
    /// m before the bar.
    /// </summary>
    private const double IdealTakeoff = -1.30;
    private const double IdealAngle = 62.0;
    private const double FlightTime = 0.9;
    /// <summary>
    /// Presses before IdealTakeoff minus 5 m, that is before -6.30 m, are rejected as too early.
    /// </summary>
    private const double PlantZone = 5.0;
    private const double StartHeight = 1.30;
    private const double MaxHeight = 2.45;

    private enum Phase { Ready, RunUp, Flight, Result }
    private Phase _phase;
    private readonly Runner _me = new();
    /// <summary>
    /// Starts at 3 so the first jump waits 3 s.
    /// </summary>
    private float _timer = 3;
    private double _bar = StartHeight;
    private int _failuresAtBar;
    private double? _cleared;
    private double _rivalMark;
    private double _angle;
    private bool _holding;
    private double _plantSpeed;
    private double _takeoffX;
    private double _achieved;
    private double _flightT;
    private bool _success;
    private bool _barDown;

    protected override void Start()
    {
        _rivalMark = Rival.FieldMark(Kind, Settings.RivalFraction, Ctx.Random);
        BeginJump();
    }

    /// <summary>
    /// Steps are 10 cm below 1.80 m and 5 cm from there, so 1.70 gives 1.80 and 1.80 gives 1.85.
    /// Rounding to two places keeps repeated additions from drifting.
    /// </summary>
    private static double NextHeight(double h) =>
        Math.Round(h + (h < 1.795 ? 0.10 : 0.05), 2);

    private void BeginJump()
    {
        _me.X = -RunUp;
        _me.Speed = 0;
        _holding = false;
        _angle = 0;
        _barDown = false;
        _phase = Phase.Ready;
        // A result leaves the timer run out, so later attempts get a 1.5 s wait while the first
        // keeps its 3 s.
        if (_timer <= 0) _timer = 1.5f;
    }

    protected override void UpdateEvent(float dt)
    {
        switch (_phase)
        {
            case Phase.Ready:
                if ((_timer -= dt) <= 0) _phase = Phase.RunUp;
                break;
            case Phase.RunUp:
                if (!_holding)
                {
                    _me.Update(dt, TopSpeed);
                    // An early press shows a warning and ends this frame's update without
                    // planting, so the run continues.
                    if (ActionPressed && _me.X < IdealTakeoff - PlantZone)
                    {
                        Say("TOO EARLY!", "PRESS IN THE YELLOW ZONE", 0.9f, Palette.Bad);
                        return;
                    }
                    if (ActionPressed)
                    {
                        _holding = true;
                        _angle = 0;
                        // While holding, the runner is no longer advanced, and the height uses the
                        // speed captured here.
                        _plantSpeed = _me.Speed;
                        Ctx.Sfx.Play("shift");
                    }
                    else if (_me.X > 0 - 0.2)
                    {
                        // Ran straight through the board without a take-off.
                        Outcome(false, "NO TAKE-OFF - RAN UNDER THE BAR");
                    }
                }
                else
                {
                    // The angle is capped at 85 degrees, which forces take-off after about 1.13 s
                    // of holding.
                    _angle = Math.Min(85, _angle + AngleRate * dt);
                    if (!ActionHeld || _angle >= 85) TakeOff();
                }
                break;
            case Phase.Flight:
                _flightT += dt;
                if (_flightT >= FlightTime)
                    Outcome(_success, _success ? "CLEARED!" : "BAR DOWN!");
                break;
            case Phase.Result:
                if ((_timer -= dt) <= 0) AfterResult();
                break;
        }
    }

    private void TakeOff()
    {
        _takeoffX = _me.X;
        // Technique is 1 at the ideal mark and loses up to 0.25 as the take-off point moves up to
        // 1.5 m away; taking off at -2.05 m gives 1 - 0.5 × 0.25 = 0.875.
        var technique = 1 - Math.Min(1.0, Math.Abs(_me.X - IdealTakeoff) / 1.5) * 0.25;
        _achieved = Athlete.HighJump(_plantSpeed, _angle, technique);
        // A clear needs 2 cm of margin over the bar.
        _success = _achieved >= _bar + 0.02;
        _flightT = 0;
        _phase = Phase.Flight;
        Ctx.Sfx.Play("jump");
    }

    private void Outcome(bool cleared, string message)
    {
        _phase = Phase.Result;
        _timer = 2f;
        if (cleared)
        {
            // A clear resets the failure count. Since the bar only rises, the latest clear is also
            // the best.
            _cleared = _bar;
            _failuresAtBar = 0;
            Say($"{_bar:0.00} M", message, 2f, Palette.Accent);
            Ctx.Sfx.Play("finish");
        }
        else
        {
            _failuresAtBar++;
            _barDown = true;
            Say($"{_bar:0.00} M", $"{message} ({_failuresAtBar}/3)", 2f, Palette.Bad);
            Ctx.Sfx.Play("bump");
        }
    }

    private void AfterResult()
    {
        // Ends after a third failure at one height or once the top height is cleared. If nothing
        // was cleared, _cleared is null and Finish records no mark.
        if (_failuresAtBar >= 3 || (_cleared is >= MaxHeight))
        {
            Finish(_cleared, _rivalMark);
            return;
        }
        // The bar rises only after a clear; after a failure the same height is tried again.
        if (_failuresAtBar == 0) _bar = NextHeight(_bar);
        BeginJump();
        Say($"BAR {_bar:0.00} M",
            _failuresAtBar > 0 ? $"ATTEMPT {_failuresAtBar + 1}/3" : null, 1.5f);
    }

    protected override void AutoTechnique()
    {
        if (_phase != Phase.RunUp) return;
        // Presses when the runner is within 0.04 s of travel from the ideal mark (within 0.32 m at
        // 8 m/s). It then holds until the angle reaches 62 degrees, about 0.83 s later.
        if (!_holding && IdealTakeoff - _me.X <= _me.Speed * 0.04)
            AutoPress = AutoHold = true;
        if (_holding && _angle < IdealAngle) AutoHold = true;
    }

    protected override IEnumerable<(string, string)> Info()
    {
        yield return ("BAR", $"{_bar:0.00} M");
        yield return ("ATTEMPT", $"{_failuresAtBar + 1}/3");
        yield return ("BEST", _cleared is { } c ? $"{c:0.00} M" : "-");
        yield return ("RIVAL", $"{_rivalMark:0.00} M");
        yield return ("QUALIFY", $"{EventInfo.Qualify(Kind):0.00} M");
    }

    protected override void DrawScene(Canvas c)
    {
        // The camera follows 8 m behind the runner until it reaches -12 m, then stays there. Sx
        // captures camera, so the reassignment below also moves Sx.
        var camera = Math.Min(_me.X - 8.0, -RunUp + 3);
        float Sx(double x) => Stadium.ScreenX(x, camera, PxPerMeter);
        if (_phase is not (Phase.RunUp or Phase.Ready)) camera = -RunUp + 3;
        Stadium.Draw(c, camera, PxPerMeter, Clock, false, 100, 1000, PanelX);

        const int ground = Stadium.FieldFeet;

        // --- Mat and bar post ---
        c.Fill((int)Sx(0.3), ground - 8, 44, 8, new Color(60, 90, 200));
        c.Fill((int)Sx(0.3), ground - 8, 44, 1, new Color(120, 150, 255));

        // Heights convert at 14 px per metre, so a 1.40 m bar sits 19 px above the ground line.
        var barY = ground - (int)(_bar * PxPerMeter);
        c.Fill((int)Sx(0) - 1, ground - 36, 2, 36, new Color(210, 210, 220));
        // After a failed jump, the result phase shows the bar knocked down onto the mat.
        if (_barDown && _phase == Phase.Result)
            c.Line(new Vector2(Sx(0), barY + 4), new Vector2(Sx(1.2), ground - 9),
                new Color(250, 250, 250), 2);
        else
            c.Fill((int)Sx(0) - 1, barY, 2, 2, new Color(255, 80, 80));

        // Rival's mark.
        var rivalY = ground - (int)(_rivalMark * PxPerMeter);
        c.Fill((int)Sx(0) - 5, rivalY, 4, 1, Palette.Bad);
        c.Text("RIVAL", (int)Sx(0) - 36, rivalY - 3, Palette.Bad);

        switch (_phase)
        {
            case Phase.Flight:
            {
                // u runs from 0 to 1 over the flight, and x moves from the take-off point to 2.2 m
                // past the bar. The 4h·u(1−u) term reaches the jump height (at least 0.8 m)
                // mid-flight, and the 0.6u term ends the athlete 0.6 m up. Rotation reaches its
                // full value at u ≈ 0.71.
                var u = _flightT / FlightTime;
                var x = _takeoffX + (2.2 - _takeoffX) * u;
                var h = Math.Max(_achieved, 0.8);
                var arc = 4 * h * u * (1 - u) + 0.6 * u;
                var spin = -1.7278761f * (float)Math.Clamp(u * 1.4, 0, 1);
                DrawAthlete(c, Me.Jump, Sx(x), ground - (float)(arc * PxPerMeter), spin);
                break;
            }

            case Phase.Result:
                DrawAthlete(c, Me.Jump, Sx(2.2), ground - 8, -MathHelper.PiOver2);
                break;

            default:
            {
                var ax = Sx(_me.X);
                DrawAthlete(c, _phase == Phase.Ready ? Me.Set : _holding ? Me.Throw : Me.Running(_me.X),
                    ax, ground);
                // Run-up marks and take-off board.
                for (double m = IdealTakeoff - PlantZone; m < -0.2; m += 0.5)
                    c.Fill((int)Sx(m), ground + 3, 2, 2, Palette.Accent * 0.6f);
                c.Fill((int)Sx(IdealTakeoff) - 2, ground + 1, 5, 2, Palette.Accent);
                if (_holding)
                    DrawAngleMeter(c, ax + 10, ground - 30, _angle, IdealAngle);
                break;
            }
        }
    }
}

/*
 * Runs a sprint or hurdles race through Marks → Set → Run → Done. It moves the player by TopSpeed
 * and the rival by a top speed fixed at Start, with the rival starting after a reaction delay. In
 * the hurdles, each Barrier records separately whether the player or the rival knocked it. A hit
 * costs the runner speed, and the player clears a barrier only with enough jump height at the
 * moment of crossing. Finish times are interpolated back to the line crossing. After 2.5 s in
 * Done, Finish receives the player's time and the rival's time, or an estimate if the rival is
 * still running.
 */
using PelveRen.Arcade.Engine;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace PelveRen.Arcade.Games.Hexathlon;

/// <summary>The 100 metre sprint, or the 110 metre hurdles with ten hurdles to jump, against a rival.</summary>
public sealed class SprintEvent(Meet meet, bool hurdles) : EventScreen(meet, hurdles ? EventKind.Hurdles110 : EventKind.Sprint100)
{
    double Distance => hurdles ? 110 : 100;

    enum Phase { Marks, Set, Run, Done }

    /// <summary>
    /// One hurdle at X metres, with separate knocked-down flags for the two lanes.
    /// </summary>
    sealed class Barrier(double x)
    {
        public double X { get; } = x;
        public bool MeDown;
        public bool RivalDown;
    }

    const float PxPerMeter = 7f;

    /// <summary>
    /// A jump lasts 0.5 s and peaks at 1.25 m.
    /// </summary>
    const float AirTime = 0.5f;
    const double JumpHeight = 1.25;

    /// <summary>The height you must be at to clear a hurdle.</summary>
    const double ClearHeight = 0.85;

    /// <summary>The rival's reaction time at the start, in seconds.</summary>
    const float RivalReaction = 0.25f;

    readonly Runner _me = new();
    readonly Runner _rival = new();
    readonly List<Barrier> _hurdles = [];
    /// <summary>
    /// _timer starts at 0, so Marks moves on to Set on the first update.
    /// </summary>
    Phase _phase = Phase.Marks;
    float _timer;
    double _raceTime;
    double? _myTime, _rivalTime;
    double _rivalTop;
    float _air = -1;                // Time into the jump, -1 on the ground

    /// <summary>Hurdles slow the top speed.</summary>
    double SpeedFactor => hurdles ? Athlete.HurdleSpeedFactor : 1;

    /// <summary>
    /// A parabola that reaches JumpHeight at half the air time. It is at or above ClearHeight 0.85
    /// only between about 0.108 s and 0.392 s into the jump.
    /// </summary>
    static double Height(float air) => air < 0 ? 0 : 4 * JumpHeight * (air / AirTime) * (1 - air / AirTime);

    protected override void Start()
    {
        // The rival's top speed varies by up to ±2% from race to race.
        _rivalTop = Athlete.TopSpeed(Settings.RivalFraction) * SpeedFactor * (0.98 + Ctx.Random.NextDouble() * 0.04);
        if (!hurdles)
        {
            return;
        }
        // Ten hurdles, the first at 13.72 m, 9.14 m apart
        for (int k = 0; k < 10; k++)
        {
            // The last hurdle stands at 13.72 + 9 × 9.14 = 95.98 m, 14.02 m before the 110 m
            // finish.
            _hurdles.Add(new Barrier(13.72 + 9.14 * k));
        }
    }

    protected override void UpdateEvent(float dt)
    {
        switch (_phase)
        {
            case Phase.Marks:
                if ((_timer -= dt) <= 0)
                {
                    _phase = Phase.Set;
                    _timer = 1.8f;
                    Say("SET", "START PEDALING NOW!", 1.8f, Palette.Accent);
                    Ctx.Sfx.Play("beep");
                }
                break;
            case Phase.Set:
                if ((_timer -= dt) <= 0)
                {
                    _phase = Phase.Run;
                    Say("GO!", null, 0.8f, Palette.Good);
                    Ctx.Sfx.Play("go");
                }
                break;
            default:
                _raceTime += dt;
                if (_myTime is null)
                {
                    double myBefore = _me.X;
                    _me.Update(dt, TopSpeed * SpeedFactor);
                    // A jump ends after AirTime. Because of the else-if, a press can start a new
                    // one only on a later frame, and only in the hurdles while on the ground.
                    if (_air >= 0 && (_air += dt) > AirTime)
                    {
                        _air = -1;
                    }
                    else if (hurdles && _air < 0 && ActionPressed)
                    {
                        _air = 0;
                        Ctx.Sfx.Play("jump");
                    }
                    // Any hurdle crossed between last frame's position and this one is checked at
                    // the current jump height; a miss knocks it and cuts speed to 60%.
                    foreach (var b in _hurdles.Where(h => myBefore < h.X && _me.X >= h.X))
                    {
                        if (Height(_air) < ClearHeight)
                        {
                            b.MeDown = true;
                            _me.Speed *= 0.6;
                            Ctx.Sfx.Play("bump");
                        }
                    }
                    if (_me.X >= Distance)
                    {
                        // Subtracts the time spent beyond the line, e.g. 0.3 m over at 10 m/s
                        // takes 0.03 s off; the 0.1 floor keeps the division finite.
                        _myTime = _raceTime - (_me.X - Distance) / Math.Max(_me.Speed, 0.1);
                        _air = -1;
                        _phase = Phase.Done;
                        _timer = 2.5f;
                        // The player beats the rival if the rival has not finished yet or if the
                        // player is strictly faster.
                        bool beat = _rivalTime is not { } rv || _myTime < rv;
                        Say(EventInfo.Format(Kind, _myTime), beat ? "YOU BEAT THE RIVAL!" : "THE RIVAL WAS FASTER",
                            2.5f, beat ? Palette.Accent : Palette.TextBright);
                        Ctx.Sfx.Play("finish");
                    }
                }
                else
                {
                    _me.Update(dt, 0);
                }
                // The rival starts 0.25 s after GO and has a 7% chance per hurdle to knock it,
                // losing 20% of its speed.
                if (_rivalTime is null && _raceTime > RivalReaction)
                {
                    double before = _rival.X;
                    _rival.Update(dt, _rivalTop);
                    foreach (var b in _hurdles.Where(h => before < h.X && _rival.X >= h.X))
                    {
                        if (Ctx.Random.NextDouble() < 0.07)
                        {
                            b.RivalDown = true;
                            _rival.Speed *= 0.8;
                        }
                    }
                    if (_rival.X >= Distance)
                    {
                        _rivalTime = _raceTime - (_rival.X - Distance) / Math.Max(_rival.Speed, 0.1);
                    }
                }
                else if (_rivalTime is not null)
                {
                    _rival.Update(dt, 0);
                }
                if (_phase == Phase.Done && (_timer -= dt) <= 0)
                {
                    // A rival still running is given the remaining distance at its current speed,
                    // floored at 1 m/s, added to the race time.
                    double rival = _rivalTime ?? (_raceTime + (Distance - _rival.X) / Math.Max(_rival.Speed, 1));
                    Finish(_myTime, rival);
                }
                break;
        }
    }

    protected override void AutoTechnique()
    {
        if (!hurdles || _phase != Phase.Run || _air >= 0)
        {
            return;
        }
        // Jump half an air time before the hurdle, so it's cleared at the peak
        if (_hurdles.FirstOrDefault(h => h.X > _me.X) is { } next && next.X - _me.X <= _me.Speed * AirTime * 0.5 + 0.1)
        {
            AutoPress = true;
        }
    }

    protected override IEnumerable<(string, string)> Info()
    {
        // The comparisons rely on the enum's order: Run and Done come after Marks and Set.
        yield return ("TIME", (int)_phase >= (int)Phase.Run ? $"{_myTime ?? _raceTime:0.00}" : "-");
        yield return ("RIVAL", _rivalTime is { } rv ? $"{rv:0.00}" : (int)_phase >= (int)Phase.Run ? "RUNNING" : "-");
        yield return ("SPEED", $"{_me.Speed:0.0} M/S");
        yield return ("QUALIFY", $"{EventInfo.Qualify(Kind):0.00} S");
    }

    protected override void DrawScene(Canvas c)
    {
        // The camera keeps the player 8 m from the left edge of the view.
        double camera = _me.X - 8;
        float Sx(double x) => Stadium.ScreenX(x, camera, PxPerMeter);
        Stadium.Draw(c, camera, PxPerMeter, Clock, true, 10, 0, PanelX);
        c.Fill((int)Sx(0), Stadium.LaneLine1, 1, 96, Color.White);
        int finishX = (int)Sx(Distance);
        // Draws the finish line as a two-pixel checkerboard, shifting alternate rows one pixel.
        for (int y = Stadium.LaneLine1; y < Stadium.LaneLine3; y += 2)
        {
            c.Fill(finishX + y / 2 % 2, y, 2, 2, y / 2 % 2 == 0 ? Color.White : Color.Black);
        }

        foreach (var b in _hurdles)
        {
            // The rival's lane above, yours below
            DrawHurdle(c, Sx(b.X), Stadium.RivalFeet, b.RivalDown);
            DrawHurdle(c, Sx(b.X), Stadium.PlayerFeet, b.MeDown);
            int mark = (int)Sx(b.X - 2.2);   // The take-off mark, 2.20 m in front
            // Take-off marks are shown only for the player's hurdles still ahead and still
            // standing.
            if (!b.MeDown && b.X > _me.X)
            {
                c.Fill(mark - 1, 192, 3, 1, Palette.Accent);
                c.Fill(mark, 191, 1, 1, Palette.Accent);
            }
        }

        bool set = (int)_phase < (int)Phase.Run;
        Texture2D rivalFrame = set ? Them.Set : Them.Running(_rival.X);
        float rx = Sx(_rival.X);
        // Off-screen, the rival is shown as an arrow label on the side where it is.
        if (rx < -6)
        {
            c.Text("< RIVAL", 2, 128, Palette.Bad, 1);
        }
        else if (rx > 358)
        {
            c.TextRight("RIVAL >", 350, 128, Palette.Bad, 1);
        }
        else
        {
            DrawAthlete(c, rivalFrame, rx, Stadium.RivalFeet);
        }
        Texture2D myFrame = set ? Me.Set
            : _air >= 0 ? Me.Jump
            : Me.Running(_me.X);
        DrawAthlete(c, myFrame, Sx(_me.X), Stadium.PlayerFeet - (float)(Height(_air) * PxPerMeter));
    }

    protected override void DrawSceneUi(UiCanvas ui)
    {
        if ((int)_phase < (int)Phase.Run)
        {
            return;
        }
        const float x = 176;
        // The panel width fits "00.00" plus padding, so it stays fixed while the time counts up.
        float w = ui.Measure("00.00", 18, UiWeight.Bold) + 28;
        Hud.HudUi.Panel(ui, x - w / 2, 209, w, 27, 8);
        // The time turns gold once the player has finished.
        ui.Text($"{_myTime ?? _raceTime:0.00}", x, 211, 18, _myTime is null ? UiColors.Text : UiColors.Gold, UiWeight.Bold, UiAlign.Center);
    }

    void DrawHurdle(Canvas c, float x, int feet, bool down)
    {
        if (x < -10 || x > 362)
        {
            return;
        }
        var tex = Stadium.Hurdle;
        if (down)
        {
            // A knocked hurdle is drawn faded and turned 90 degrees, lying on the track.
            c.Batch.Draw(tex, new Vector2(x + 6, feet - 2), null, Color.White * 0.8f, MathF.PI / 2, new Vector2(4, 10), 1, default, 0);
        }
        else
        {
            c.Batch.Draw(tex, new Vector2(MathF.Round(x - 4), feet - tex.Height), Color.White);
        }
    }
}

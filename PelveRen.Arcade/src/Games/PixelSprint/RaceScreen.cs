using PelveRen.Core;
using PelveRen.Arcade.Engine;
using PelveRen.Arcade.Hud;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Canvas = PelveRen.Arcade.Engine.Canvas;

namespace PelveRen.Arcade.Games.PixelSprint;

/// <summary>The race: an auto-steered bike on an overhead circuit against AI rivals, driven by the
/// rider's power. Each rival rides to its own wattage target; the player's watts come from the
/// trainer, or from the demo adjuster when the trainer reports none. Sitting on a wheel cuts drag,
/// the grass slows you, and the circuit's gradient (scaled by the settings) goes to the trainer.
/// "Easy / Classic" puts the bike under your own control.</summary>
public sealed class RaceScreen : Screen
{
    private RaceSetup _setup;
    private readonly SprintSettings settings;
    private static readonly Rectangle TrackArea = new(0, 0, PanelX, 270);
    // ONE canvas shape: the track on the left, the rider panel on a matching right edge.
    private const int PanelX = 352;

    /// <summary>Demo-wattage adjuster, when the trainer has no power.</summary>
    private readonly DemoWattsControl _demoControl;

    private enum Phase { Countdown, Racing, Finished }

    private readonly List<Car> _cars = [];
    private Track _track = null!;
    private TrackView _view = null!;
    private Texture2D _trackTexture = null!;
    private Car _player = null!;
    private Phase _phase = Phase.Countdown;
    /// <summary>
    /// Starting just under 4 makes the first whole second read 3, not 4. The integer part then
    /// drops 3→2→1, beeping at each drop while above 1. At 1 the race starts, about 2.99 s in.
    /// </summary>
    private float _countdown = 3.99f;
    private float _finishTimer;
    private double _raceTime;
    private readonly VirtualGears _gears = new(11);   // the virtual gears, offsetting the trainer's grade
    private bool _autoSteer;
    private SteerMode _manualMode;
    private float _steerShown;
    private int _demoWatts;
    private int _ftp;
    /// <summary>Terrain under the player, partway through being handed to the trainer.</summary>
    private double _trainerTerrain;
    /// <summary>How long the rider has been off the tarmac / sitting in a draft.</summary>
    private float _grassTime;
    private float _draftTime;

    public RaceScreen(RaceSetup setup)
    {
        _setup = setup;
        settings = _setup.Settings;
        _demoControl = ScreenControls.PanelDemoControl(PanelX);
    }

    public override void OnEnter()
    {
        _track = _setup.Track;
        _view = new TrackView(_track, TrackArea);
        _trackTexture = _track.Render(Ctx.Graphics, _view);
        _autoSteer = settings.Steering == SteerMode.Auto;
        _manualMode = settings.Steering == SteerMode.Classic ? SteerMode.Classic : SteerMode.Easy;
        _demoWatts = settings.DemoWatts;
        // FTP is held between 60 and 600 W before it scales the effort strip.
        _ftp = Math.Clamp(Online.PlayerProfile.LoadFtp(Ctx.Settings), 60, 600);

        // Each rival pedals to its own wattage target; the rider sets their own on the slider.
        foreach (var o in _setup.Opponents)
            _cars.Add(new Car(o.Name, o.Color, false) { Rider = new OpponentRider(o.TargetWatts, Ctx.Random.Next()) });
        _player = new Car(SprintRules.PlayerName, SprintRules.PlayerColor, true);
        _cars.Add(_player);

        for (int i = 0; i < _cars.Count; i++)
        {
            var car = _cars[i];
            // Tracks drawn at below 1.9 scale get the small sprites.
            car.Sprite = CarSprites.Create(Ctx.Graphics, car.Color, small: _view.Scale < SprintRules.SmallCarScale);
            // Stagger along and across the start straight.
            float s = -6f - (i / 2) * 7f;
            float lane = i % 2 == 0 ? -2.8f : 2.8f;
            car.Position = _track.PointAt(s) + _track.NormalAt(s) * lane;
            var tangent = _track.TangentAt(s);
            car.Heading = MathF.Atan2(tangent.Y, tangent.X);
            car.LaneTarget = car.Lane = lane;
            var loc = _track.Locate(car.Position, -1);
            (car.TrackIndex, car.S, car.Lateral) = (loc.Index, loc.S, loc.Lateral);
        }
    }

    public override void OnExit()
    {
        _trackTexture.Dispose();
        foreach (var car in _cars) car.Sprite.Dispose();
        // Out of a ride, leave the trainer flat.
        Ctx.Hub.SetSimulation(0, 0.004, 0.51);
    }

    /// <summary>
    /// With no power from the trainer, the demo setting stands in.
    /// </summary>
    private double PlayerWatts => Ctx.Hub.PowerW ?? _demoWatts;
    private bool DemoPower => !Ctx.Hub.PowerW.HasValue;

    private void OpenPause() => Ctx.Screens.Push(new PauseOverlay([
        new MenuItem("RESUME") { Activate = () => Ctx.Screens.Pop() },
        new MenuItem("RESTART RACE") { Activate = () => { Ctx.Screens.Pop(); Restart(); } },
        new MenuItem(_setup.GrandPrix == null ? "QUIT RACE" : "QUIT GRAND PRIX") { Activate = () => { Ctx.Screens.Pop(); Ctx.Screens.Pop(); } },
    ]));

    public override void OnAppHidden() => OpenPause();

    public override void Update(float dt)
    {
        var input = Ctx.Input;
        if (input.PausePressed) { OpenPause(); return; }
        if (input.Pressed(InputAction.ToggleAutoSteer))
        {
            _autoSteer = !_autoSteer;
            // The held lane starts from where the bike is, so switching off auto-steer doesn't
            // swerve to an old target.
            if (!_autoSteer) _player.LaneTarget = _player.Lane;
            Ctx.Sfx.Play("select");
        }

        _gears.Update(Ctx);   // the virtual trainer responds to pedal shifts
        // Demo power moves in 10 W steps, between 0 and 900 W, and only while the trainer reports
        // no power.
        if (DemoPower) _demoWatts = Math.Clamp(_demoWatts + 10 * (input.DemoPowerStep() + _demoControl.Step(input, dt)), 0, 900);

        switch (_phase)
        {
            case Phase.Countdown:
                int before = (int)_countdown;
                _countdown -= dt;
                _player.Watts = PlayerWatts;
                if ((int)_countdown != before && _countdown > 1) Ctx.Sfx.Play("beep");
                if (_countdown <= 1) { _phase = Phase.Racing; Ctx.Sfx.Play("go"); }
                break;
            case Phase.Racing:
            case Phase.Finished:
                _raceTime += dt;
                StepCars(dt);
                // Results come 12 s after the player finishes, or 2.5 s after their bike has
                // parked.
                if (_phase == Phase.Finished && ((_finishTimer += dt) > 12 || (_player.Parked && _finishTimer > 2.5f)))
                {
                    // Grand Prix: bank the points and head to the standings. A lone race: the verdict.
                    var result = BuildResult();
                    // A lone race has no Grand Prix, so nothing is recorded.
                    _setup.GrandPrix?.Record(result);
                    Ctx.Screens.Replace(new ResultsScreen(_setup, result));
                    return;
                }
                break;
        }
        UpdateTrainer(dt);
    }

    private void Restart() => Ctx.Screens.Replace(new RaceScreen(_setup));

    /// <summary>Push the terrain (the player's road, scaled by the settings) and the conditions under
    /// her to the trainer. The terrain change is eased, because a real gradient builds up under a
    /// rider rather than landing in a step.</summary>
    private void UpdateTrainer(float dt)
    {
        double terrain = _track.GradeAt(_player.S) * settings.HillFactor;
        // This is frame-rate independent easing with a 4 s time constant. A step from 0 to 5%
        // reaches about 3.16% after 4 s and about 4.32% after 8 s.
        _trainerTerrain += (terrain - _trainerTerrain) * (1 - Math.Exp(-dt / SprintRules.TrainerSmoothingSeconds));
        // Both timers reset to 0 the moment the condition ends. The trainer only gets the grass or
        // draft values after 0.8 s without a break, so a brief touch never reaches the legs.
        _grassTime = _player.OnGrass ? _grassTime + dt : 0;
        _draftTime = _player.Drafting ? _draftTime + dt : 0;

        // The virtual gearing offsets what the slope feels like.
        double terrainOffset = _gears.GradeOffset;
        Ctx.Hub.SetSimulation(
            gradePercent: _trainerTerrain + terrainOffset,
            crr: _grassTime > SprintRules.TrainerEffectDelay ? SprintRules.TrainerGrassCrr : 0.004,
            windCoefficient: _draftTime > SprintRules.TrainerEffectDelay ? SprintRules.TrainerDraftWind : SprintRules.TrainerWind);
    }

    private void StepCars(float dt)
    {
        foreach (var car in _cars)
        {
            // Finished bikes skip the race physics. Collisions and drafting ignore them too.
            if (car.Finished) { DriveToPit(car, dt); continue; }

            // Drive: the rider's own watts on the slider, or the rival's target (the player's own
            // pedalling when there's a trainer attached).
            double watts = car.IsPlayer ? PlayerWatts : car.Rider!.Next(dt);
            car.Watts = watts;
            car.Power.Add(dt, watts, car.IsPlayer && DemoPower);
            double grade = _track.GradeAt(car.S) * settings.HillFactor;
            double friction = car.OnGrass ? SprintRules.GrassCrr : 0.004;
            double drag = car.Drafting ? SprintRules.DraftCdA : 0.32;
            const double maxSpeed = 30.0;
            // Speed never goes below zero, so a steep climb stalls the bike rather than rolling it
            // back.
            car.BikeSpeed = Math.Max(0, car.BikeSpeed + CyclingPhysics.Acceleration(watts, car.BikeSpeed, grade, friction, drag: drag, maxSpeed: maxSpeed) * dt);

            float steer;
            if (car.IsPlayer && !_autoSteer && _manualMode == SteerMode.Classic)
                steer = ManualSteer(car);
            else
            {
                if (car.IsPlayer && !_autoSteer) UpdatePlayerLane(car, dt);
                else UpdateLane(car, dt);
                steer = AutoSteer(car, car.Lane);
            }
            // Steer changes by at most 8 per second, so a full swing from -1 to 1 takes 0.25 s.
            car.Steer += Math.Clamp(steer - car.Steer, -8 * dt, 8 * dt);   // the bike holds its line
            // For example, a BikeSpeed of 10 gives 30 units a second. The turn factor is then 30/9
            // = 3.33, capped to 3.2, and below 12.6 it holds at the 1.4 floor.
            float worldSpeed = (float)car.BikeSpeed * SprintRules.SpeedScale;
            // A touch quicker in the slow sections: the bike actually has to come round.
            float turn = Math.Clamp(worldSpeed / SprintRules.MinTurnRadius, SprintRules.MinTurnRate, SprintRules.MaxTurnRate);
            car.Heading = MathHelper.WrapAngle(car.Heading + car.Steer * turn * dt);
            car.Position += new Vector2(MathF.Cos(car.Heading), MathF.Sin(car.Heading)) * worldSpeed * dt;
            car.BumpCooldown -= dt;
            Relocate(car);
        }
        ResolveCollisions(dt);
        // Drafting is worked out after every bike has moved and been separated. The physics
        // therefore uses the previous step's draft flag.
        foreach (var car in _cars) car.Drafting = FindDraft(car);
    }

    /// <summary>Player's lane in easy control: the steer input moves the lane she's holding.</summary>
    private void UpdatePlayerLane(Car car, float dt)
    {
        // The held lane moves up to 9 units a second. ±4.8 keeps the target inside the 6.5 grass
        // edge.
        car.LaneTarget = Math.Clamp(car.LaneTarget + SteerInput() * 9f * dt, -4.8f, 4.8f);
        // The Min keeps a long frame from overshooting the target.
        car.Lane += (car.LaneTarget - car.Lane) * Math.Min(1f, dt * 5);
    }

    /// <summary>The player's steer input: the paddles, or hold Left/Right.</summary>
    private float SteerInput()
    {
        var input = Ctx.Input;
        // On top of the keyboard and the paddles, the on-screen steer buttons over the track.
        float steer = input.PaddleSteer + ScreenControls.ButtonSteer(input, TrackArea);
        if (input.Held(InputAction.SteerLeft)) steer -= 1;
        if (input.Held(InputAction.SteerRight)) steer += 1;
        return _steerShown = Math.Clamp(steer, -1f, 1f);
    }

    /// <summary>Player's own control: the stick turns her wheel. No stick and the bike settles
    /// gently onto the road's heading just ahead.</summary>
    private float ManualSteer(Car car)
    {
        float stick = SteerInput();
        // Small stick movements below 0.1 count as no input and hand over to the settling below.
        if (MathF.Abs(stick) > 0.1f) return stick;

        // The road's heading right ahead, against where the bike is pointed.
        var t = _track.TangentAt(car.S + 4);
        float error = MathHelper.WrapAngle(MathF.Atan2(t.Y, t.X) - car.Heading);
        // The gain of 1.5 gives an error of 0.2 rad a steer of 0.3. The cap of 0.45 keeps the
        // settling well short of full stick.
        return Math.Clamp(error * 1.5f, -0.45f, 0.45f);
    }

    private void DriveToPit(Car car, float dt)
    {
        if (car.IsPlayer) car.Watts = PlayerWatts;   // legs still go round on the trainer

        if (car.Parked) return;
        float pitS = _track.PitSpotS(car.PitSpot);
        float toGo = _track.Ahead(car.S, pitS);
        // Ahead wraps forward round the lap, so a bike slightly past the spot reads as almost a
        // full lap away.
        if (toGo > _track.Length - 3) toGo = 0;      // just past the spot, not a whole lap short
        // Coast in, slower as she gets close.
        float worldSpeed = (float)car.BikeSpeed * SprintRules.SpeedScale;
        // The wanted speed falls with distance: 10 units out gives 1.5 + 9 = 10.5, and from about
        // 16 units out it is capped at 16. It changes by at most 14 per second.
        float want = Math.Min(SprintRules.PitCruiseSpeed, 1.5f + toGo * 0.9f);
        worldSpeed += Math.Clamp(want - worldSpeed, -SprintRules.PitBraking * dt, SprintRules.PitBraking * dt);
        car.BikeSpeed = worldSpeed / SprintRules.SpeedScale;
        // Off the racing line and onto the pit side.
        float targetLane = toGo < SprintRules.PitTurnIn ? _track.PitSide * 9 : Math.Clamp(car.Lane, -4, 4);
        // The look-ahead never reaches past the pit spot. The floor of 2 keeps an aim point in
        // front of the bike on the last stretch.
        float steer = AutoSteer(car, targetLane, Math.Max(toGo, 2));
        car.Steer += Math.Clamp(steer - car.Steer, -8 * dt, 8 * dt);
        float turn = Math.Clamp(worldSpeed / SprintRules.MinTurnRadius, SprintRules.MinTurnRate, SprintRules.MaxTurnRate);
        car.Heading = MathHelper.WrapAngle(car.Heading + car.Steer * turn * dt);
        car.Position += new Vector2(MathF.Cos(car.Heading), MathF.Sin(car.Heading)) * worldSpeed * dt;
        // Finished bikes never go through Relocate. They have no lap counting, wall bumps or grass
        // on the way in.
        var loc = _track.Locate(car.Position, car.TrackIndex);
        (car.TrackIndex, car.S, car.Lateral) = (loc.Index, loc.S, loc.Lateral);
        // At the spot: a perfect stop, lined up with the road.
        if (toGo < 0.8f)
        {
            car.Position = _track.PitSpotPosition(car.PitSpot);
            var t = _track.TangentAt(pitS);
            car.Heading = MathF.Atan2(t.Y, t.X);
            car.BikeSpeed = 0;
            car.Steer = 0;
            car.Parked = true;
        }
    }

    /// <summary>Steer (-1..1) to hold a lane, aiming a little ahead of the bike. <paramref name="maxAhead"/>
    /// caps how far down the track it looks, so a bike bringing itself in off the line doesn't pick an
    /// aim point up on the racing line and cut the corner.</summary>
    private float AutoSteer(Car car, float lane, float maxAhead = float.MaxValue)
    {
        float worldSpeed = (float)car.BikeSpeed * SprintRules.SpeedScale;
        // The aim point sits further ahead with speed: at a BikeSpeed of 10 it is 8 + 0.3·30 = 17
        // units ahead.
        float s = car.S + Math.Min(8f + worldSpeed * 0.3f, maxAhead);
        Vector2 aim = _track.PointAt(s) + _track.NormalAt(s) * lane;
        Vector2 toAim = aim - car.Position;
        // With a gain of 2.2, any angle error above about 0.45 rad gives full steer.
        return Math.Clamp(MathHelper.WrapAngle(MathF.Atan2(toAim.Y, toAim.X) - car.Heading) * 2.2f, -1, 1);
    }

    private void UpdateLane(Car car, float dt)
    {
        car.LaneTimer -= dt;
        // The player only gets here with auto-steer on. Its timer is never reset here, so once it
        // runs out the target is pulled back to 0 every frame. Only an overtake below can move it,
        // and that holds for two seconds.
        if (car.IsPlayer && car.LaneTimer <= 0f) car.LaneTarget = 0f;
        else if (car.LaneTimer <= 0)
        {
            // The rival lanes are -3, -1.5, 0, 1.5 or 3, each held for 3 to 7 seconds.
            car.LaneTarget = (Ctx.Random.Next(5) - 2) * 1.5f;
            car.LaneTimer = 3f + (float)Ctx.Random.NextDouble() * 4f;
        }
        // Overtaking: if someone is just ahead in our lane and we're faster, swing to one side.
        double progress = car.Progress(_track.Length);
        foreach (var other in _cars)
        {
            if (other == car || other.Finished) continue;
            double gap = other.Progress(_track.Length) - progress;
            if (gap > 0 && gap < 12 && MathF.Abs(other.Lateral - car.LaneTarget) < 2.5f
                && other.BikeSpeed <= car.BikeSpeed + 0.3)
            {
                // The bike swings 3.5 to the side away from the rival's offset, within ±4. Only
                // the first match counts.
                car.LaneTarget = Math.Clamp(other.Lateral > 0 ? other.Lateral - 3.5f : other.Lateral + 3.5f, -4, 4);
                car.LaneTimer = 2f;
                break;
            }
        }
        // Rivals ease to their lane at 1.2 per second, slower than the player's 5.
        car.Lane += (car.LaneTarget - car.Lane) * Math.Min(1f, dt * 1.2f);
    }

    private void Relocate(Car car)
    {
        var before = car.S;
        var loc = _track.Locate(car.Position, car.TrackIndex);
        (car.TrackIndex, car.S, car.Lateral) = (loc.Index, loc.S, loc.Lateral);

        // Crossing the line forward = the distance jumping back by more than half the track in one step.
        float delta = car.S - before;
        if (delta < -_track.Length / 2) OnLineCrossed(car);
        else if (delta > _track.Length / 2) car.LapCount -= 1;   // a bump backwards across the line

        const float wall = 10.5f;
        if (MathF.Abs(car.Lateral) > wall)
        {
            // Bumped back onto the track, losing ground and a little speed.
            float side = MathF.Sign(car.Lateral);
            car.Position = _track.PointAt(car.S) + _track.NormalAt(car.S) * side * wall;
            car.Lateral = side * wall;
            var t = _track.TangentAt(car.S);
            car.Heading += MathHelper.WrapAngle(MathF.Atan2(t.Y, t.X) - car.Heading) * 0.5f;
            // The speed cut happens at most once per 0.4 s, so scraping along the wall costs one
            // hit, not one every frame. The position and heading correction still applies every
            // frame.
            if (car.BumpCooldown <= 0)
            {
                // Riders are treated a little more gently than AI
                car.BikeSpeed *= car.IsPlayer ? SprintRules.PlayerWallSpeedKept : 0.55;
                car.BumpCooldown = 0.4f;
                if (car.IsPlayer) Ctx.Sfx.Play("bump");
            }
        }
        // Grass starts at 6.5 off the centre line, inside the wall at 10.5.
        car.OnGrass = MathF.Abs(car.Lateral) > 6.5f;
    }

    private void OnLineCrossed(Car car)
    {
        car.LapCount += 1;
        // Lap 1 starts from the grid, so its "time" is from the lights — not in the table.
        if (car.LapCount >= 1) car.LapTimes.Add(_raceTime - car.LapStart);
        car.LapStart = _raceTime;
        if (car.LapCount >= settings.Laps && !car.Finished)
        {
            car.FinishTime = _raceTime;
            car.PitSpot = _cars.Count(c => c.Finished) - 1;   // 1st on the board sits on the nose
            if (car.IsPlayer) { _phase = Phase.Finished; _finishTimer = 0; Ctx.Sfx.Play("finish"); }
        }
        else if (car.IsPlayer && car.LapCount >= 1)
            Ctx.Sfx.Play("lap");
    }

    private void ResolveCollisions(float dt)
    {
        for (int i = 0; i < _cars.Count; i++)
        {
            for (int j = i + 1; j < _cars.Count; j++)
            {
                var a = _cars[i];
                var b = _cars[j];
                // A bike on the pit approach isn't in the race any more.
                if (a.Finished || b.Finished) continue;
                var delta = b.Position - a.Position;
                float dist = delta.Length();
                // A near-zero distance is skipped so the normal below never divides by zero. Pairs
                // 4 or more apart don't touch.
                if (dist >= 4f || dist < 0.001f) continue;
                bool aBehind = a.Progress(_track.Length) < b.Progress(_track.Length);
                var rear = aBehind ? a : b;
                var front = aBehind ? b : a;
                var normal = (rear.Position - front.Position) / dist;
                // Only the rear bike moves, back out to exactly 4 apart, and it can't be faster
                // than the one it hit. A push that creates a new overlap with a pair already
                // checked is left for the next frame.
                rear.Position += normal * (4f - dist);
                rear.BikeSpeed = Math.Min(rear.BikeSpeed, front.BikeSpeed);
            }
        }
    }

    /// <summary>True if a bike ahead is close and roughly in line.</summary>
    private bool FindDraft(Car car)
    {
        if (car.Finished) return false;
        double progress = car.Progress(_track.Length);
        // Closer than 2 units counts as alongside, not on the wheel.
        return _cars.Any(other => other != car && !other.Finished
            && other.Progress(_track.Length) - progress is > SprintRules.DraftMinGap and < SprintRules.DraftMaxGap
            && MathF.Abs(other.Lateral - car.Lateral) < SprintRules.DraftMaxLateral);
    }

    private List<Car> Standings() => _cars
        .OrderBy(c => c.FinishTime ?? double.MaxValue)
        .ThenByDescending(c => c.Progress(_track.Length))
        .ToList();

    private RaceResult BuildResult() => new(
        Standings().Select((c, i) => new ResultRow(i + 1, c.Name, c.Color, c.IsPlayer, c.FinishTime,
            c.Power.Average, c.Power.Max, c.BestLap, c.Rider?.TargetWatts)).ToList(),
        _player.Power, _player.BestLap);

    public override void Draw(Canvas c)
    {
        c.Batch.Draw(_trackTexture, new Vector2(TrackArea.X, TrackArea.Y), Color.White);
        // Easy control gets a guide showing the line it's holding. Classic control is the player's
        // line to draw.
        if (!_autoSteer && _manualMode == SteerMode.Easy && !_player.Finished) DrawLaneGuide(c);
        // Non-player bikes sort first, so the player's bike is drawn on top.
        foreach (var car in _cars.OrderBy(car => car.IsPlayer)) DrawCar(c, car);
    }

    /// <summary>The line the bike is holding — a few dots down the road on the target lane.</summary>
    private void DrawLaneGuide(Canvas c)
    {
        for (int i = 1; i <= 4; i++)
        {
            float s = _player.S + 5 + i * 3.5f;
            var dot = _view.ToScreen(_track.PointAt(s) + _track.NormalAt(s) * _player.LaneTarget);
            c.Fill((int)dot.X - 1, (int)dot.Y - 1, 2, 2, SprintRules.PlayerColor * (0.9f - i * 0.17f));
        }
    }

    private void DrawCar(Canvas c, Car car)
    {
        var pos = _view.ToScreen(car.Position);
        // The heading snaps to π/16 steps, giving 32 facings round the circle.
        float angle = MathF.Round(car.Heading / (MathF.PI / 16)) * (MathF.PI / 16); // 32 facings
        var centre = new Vector2(car.Sprite.Width / 2f, car.Sprite.Height / 2f);
        c.Batch.Draw(car.Sprite, pos + new Vector2(1, 2), null, Color.Black * 0.4f, angle, centre, 1f, SpriteEffects.None, 0);
        c.Batch.Draw(car.Sprite, pos, null, Color.White, angle, centre, 1f, SpriteEffects.None, 0);
        // The label stays steady through the countdown and blinks twice a second for the first 3 s
        // of racing.
        if (car.IsPlayer && (_phase == Phase.Countdown || ((int)(Ctx.Time * 4) % 2 == 0 && _raceTime < 3)))
            c.TextShadowCentered("YOU", (int)pos.X, (int)pos.Y - 14, Palette.Accent);
    }

    public override void DrawUi(UiCanvas ui)
    {
        // The on-screen steer buttons, whenever the player is steering.
        if (!_autoSteer) HudUi.SteerButtons(ui, TrackArea, _steerShown);

        // One canvas shape all game: the track on the left, a datascreen panel on the right.
        var standings = Standings();
        DrawCards(ui, standings);
        HudUi.SidePanel(ui, PanelX);

        float x = 357, w = 118;
        float y = 5;
        float rowW = w - 14;
        float innerX = x + 7;

        y += RiderPanel(ui, x, y, w, 18) + 4;

        // A status card: lap, position, time, and the two things you steer by.
        HudUi.Panel(ui, x, y, w, 40, 8);
        float cy = y + 5;
        // The clamp shows lap 1 before the first crossing. After the finish it shows the last lap
        // rather than one past it.
        int lap = Math.Clamp(_player.LapCount + 1, 1, settings.Laps);
        ui.Text($"LAP {lap}/{settings.Laps}", innerX, cy, 9, UiColors.Text, UiWeight.Bold);
        ui.Text($"POS {standings.IndexOf(_player) + 1}/{_cars.Count}", innerX + rowW, cy, 9, UiColors.Accent, UiWeight.Bold, UiAlign.Right);
        cy += 13;
        ui.Text(FormatTime(_raceTime), innerX, cy, 7, UiColors.Text, UiWeight.SemiBold);
        if (_player.BestLap is double best)
            ui.Text($"BEST {best:0.0}", innerX + rowW, cy, 7, UiColors.TextDim, UiWeight.SemiBold, UiAlign.Right);
        cy += 10;
        float grade = _track.GradeAt(_player.S) * (float)settings.HillFactor;
        var gradeColour = grade > 0.5f ? new Color(255, 170, 90) : grade < -0.5f ? new Color(110, 170, 255) : UiColors.TextDim;
        ui.Text(MathF.Abs(grade) < 0.5f ? "FLAT" : $"GRADE {grade:+0.0;-0.0}%", innerX, cy, 6.5f, gradeColour, UiWeight.Bold);
        ui.Text(
            _autoSteer ? "AUTO"
            : _manualMode == SteerMode.Classic ? "CLASSIC" : "EASY",
            innerX + rowW, cy, 6.5f, _autoSteer ? UiColors.Good : UiColors.TextDim, UiWeight.Bold, UiAlign.Right);
        y += 44;

        // The field: position, a swatch, name, current watts, ride average.
        float tableH = 14 + standings.Count * 9.5f + 3;
        HudUi.Panel(ui, x, y, w, tableH, 8);
        float r = innerX + 78, a = innerX + rowW;
        ui.Text("#", innerX, y + 4.5f, 5.5f, UiColors.TextFaint, UiWeight.Bold);
        ui.Text("RIDER", innerX + 15, y + 4.5f, 5.5f, UiColors.TextFaint, UiWeight.Bold);
        ui.Text("NOW", r, y + 4.5f, 5.5f, UiColors.TextFaint, UiWeight.Bold, UiAlign.Right);
        ui.Text("AVG", a, y + 4.5f, 5.5f, UiColors.TextFaint, UiWeight.Bold, UiAlign.Right);
        float ry = y + 14;
        for (int i = 0; i < standings.Count; i++)
        {
            var c = standings[i];
            if (c.IsPlayer) ui.Round(x + 3, ry - 1.5f, w - 6, 9.5f, 3, UiColors.Accent * 0.3f);
            ui.Text($"{i + 1}", innerX, ry, 6.5f, UiColors.TextFaint, UiWeight.Bold);
            ui.Round(innerX + 8, ry + 1.2f, 3.5f, 5, 1, c.Color);
            ui.Text(ui.Fit(c.Name, 44, 6.5f, UiWeight.SemiBold), innerX + 15, ry, 6.5f, c.IsPlayer ? Color.White : UiColors.Text, c.IsPlayer ? UiWeight.Bold : UiWeight.SemiBold);
            ui.Text($"{c.Power.ShortAverage:0}", r, ry, 6.5f, UiColors.Text, UiWeight.SemiBold, UiAlign.Right);
            ui.Text($"{c.Power.Average:0}", a, ry, 6.5f, UiColors.TextDim, UiWeight.SemiBold, UiAlign.Right);
            ry += 9.5f;
        }
        y += tableH + 4;

        // The whole circuit's relief with the bunch on it — what's coming up, and who's where on
        // it. Skipped on the flat, where it's all baseline.
        if (settings.HillFactor > 0)
        {
            float profileH = Math.Min(24, 232 - y);
            HudUi.Panel(ui, x, y, w, profileH, 8);
            ElevationProfile.DrawUi(ui, innerX, y + 4, rowW, profileH - 8, _track,
                (float)settings.HillFactor,
                _cars.OrderBy(c => c.IsPlayer).Select(c => new ProfileMarker(c.S, c.Color, c.IsPlayer)));
        }

        string aux = Ctx.TouchFirst
            ? Ctx.Hub.ControllerConnected ? "Y = AUTO-STEER" : ""
            : "TAB / Y = AUTO-STEER";
        HudUi.PanelFooter(ui, Ctx, PanelX, DemoPower ? _demoControl : null, _demoWatts,
            _autoSteer ? "AUTO-STEER ON" : aux, _autoSteer);
    }

    /// <summary>Watts, the rider's average, and a live power graph. The graph fills whatever height
    /// the panel gives it.</summary>
    private float RiderPanel(UiCanvas ui, float x, float y, float w, float graphHeight)
    {
        float h = 52 + graphHeight + 6;
        HudUi.Panel(ui, x, y, w, h, 8);

        var power = _player.Power;
        float innerX = x + 8, rowW = w - 16;
        ui.Text("WATTS", innerX, y + 6, 6.5f, UiColors.TextDim, UiWeight.Bold);
        ui.Text($"GEAR {_gears.Gear}", innerX + rowW, y + 6, 6.5f, UiColors.Text, UiWeight.Bold, UiAlign.Right);

        float numW = ui.Text($"{_player.Watts:0}", innerX, y + 13, 22, UiColors.Text, UiWeight.Bold);
        ui.Text("W", innerX + 2 + numW, y + 24, 8, UiColors.TextDim, UiWeight.SemiBold);

        // The effort against FTP, with FTP marked at the middle of the strip.
        float fraction = (float)(_player.Watts / Math.Max(1, _ftp));
        var zone = fraction < 0.75f ? UiColors.Live : fraction < 1.05f ? UiColors.Good : fraction < 1.3f ? UiColors.Gold : UiColors.Bad;
        float barX = innerX, barW = rowW;
        ui.Round(barX, y + 38, barW, 3.5f, 1.7f, Color.White * 0.12f);
        // The 0.02 floor keeps a sliver visible at 0 W.
        ui.Round(barX, y + 38, Math.Clamp(fraction / 2f, 0.02f, 1f) * barW, 3.5f, 1.7f, zone);
        ui.Fill(barX + barW / 2f, y + 36.5f, 1, 6.5f, Color.White * 0.6f);

        string stats = $"AVG {power.Average:0} · 3S {power.ShortAverage:0} · MAX {power.Max}"
            + (Ctx.Hub.CadenceRpm is { } rpm ? $" · {rpm:0} RPM" : "");
        ui.Text(ui.Fit(stats, rowW, 6, UiWeight.SemiBold), innerX, y + 44, 6, UiColors.TextDim, UiWeight.SemiBold);

        PowerGraph.DrawUi(ui, innerX, y + 54, rowW, graphHeight, power.History, power.Average,
            (settings.MinWatts, settings.MaxWatts));
        return h;
    }

    private void DrawCards(UiCanvas ui, List<Car> standings)
    {
        float cx = TrackArea.Center.X;
        // When the finish line sits in the top half of the screen the cards would land on the
        // action — drop them to the bottom.
        bool finishAbove = _view.ToScreen(_track.PointAt(0)).Y < TrackArea.Center.Y;
        float y = finishAbove ? TrackArea.Bottom - 172 : 12;

        if (_phase == Phase.Countdown)
        {
            string subtitle = _setup.GrandPrix is { } cup
                ? $"GRAND PRIX  ·  RACE {cup.RaceNumber + 1}/{cup.RaceCount}"
                : $"{settings.Laps} LAP{(settings.Laps == 1 ? "" : "S")}  ·  {_cars.Count - 1} RIVAL{(_cars.Count == 2 ? "" : "S")}";
            Card(ui, cx, y, _track.Name, subtitle, UiColors.Accent);
            // At 1 or below the gantry shows GO! with all three lights green.
            StartClock(ui, cx, y + 52, _countdown > 1 ? (int)_countdown : 0);
            string pill = DemoPower ? ScreenControls.DemoHint(Ctx) : "PEDAL!";
            float pw = ui.Measure(pill, 8, UiWeight.Bold) + 16;
            HudUi.Pill(ui, cx - pw / 2, y + 145, pill, UiColors.Text);
        }
        else if (_phase == Phase.Racing && _raceTime < 1)
        {
            StartClock(ui, cx, y + 52, 0);
        }
        else if (_phase == Phase.Finished)
        {
            int position = standings.IndexOf(_player) + 1;
            Card(ui, cx, finishAbove ? TrackArea.Bottom - 56 : 12,
                "FINISH!", position == 1 ? "YOU WON!" : $"{ResultsScreen.Ordinal(position)} OF {_cars.Count}",
                position == 1 ? UiColors.Gold : UiColors.Accent);
        }

        if (_phase == Phase.Racing)
        {
            // Draft / grass flash in the track's top corner.
            if (_player.Drafting || _player.OnGrass)
            {
                HudUi.Pill(ui, 8, 8,
                    _player.Drafting ? "DRAFTING!" : "GRASS!",
                    _player.Drafting ? UiColors.Live : UiColors.Good);
            }
        }
    }

    /// <summary>The ride's open card: the colour rule over the name, the summary under it.</summary>
    private static void Card(UiCanvas ui, float cx, float y, string title, string? subtitle, Color colour)
    {
        float width = Math.Max(ui.Measure(title, 16, UiWeight.Bold), subtitle == null ? 0 : ui.Measure(subtitle, 9, UiWeight.SemiBold)) + 40;
        float height = subtitle == null ? 30 : 44;
        HudUi.Panel(ui, cx - width / 2, y, width, height, 10);
        ui.Fill(cx - width / 2 + 10, y, width - 20, 2.5f, colour);
        ui.Text(title, cx, y + 6, 16, Color.Lerp(Color.White, colour, 0.25f), UiWeight.Bold, UiAlign.Center);
        if (subtitle != null) ui.Text(subtitle, cx, y + 28, 9, UiColors.TextDim, UiWeight.SemiBold, UiAlign.Center);
    }

    /// <summary>The three-light start gantry: red bulbs going out, then green.</summary>
    private static void StartClock(UiCanvas ui, float cx, float y, int lights)
    {
        string text = lights >= 1 ? lights.ToString() : "GO!";
        float width = Math.Max(84, ui.Measure(text, 44, UiWeight.Bold) + 28);
        HudUi.Panel(ui, cx - width / 2, y, width, 86, 14);
        ui.Text(text, cx, y + 4, 44, lights >= 1 ? Color.White : UiColors.Good, UiWeight.Bold, UiAlign.Center);
        for (int i = 0; i < 3; i++)
            ui.Circle(cx - 18 + i * 18, y + 72, 5.5f, lights < 1 ? UiColors.Good : i < lights ? new Color(255, 60, 50) : Color.White * 0.15f);
    }

    public static string FormatTime(double seconds)
    {
        // For example, 75.3 s reads "1:15.3".
        int mins = (int)(seconds / 60);
        double secs = seconds - mins * 60;
        return $"{mins}:{secs:00.0}";
    }
}

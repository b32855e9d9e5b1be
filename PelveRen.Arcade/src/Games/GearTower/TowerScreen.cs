/*
 * Runs one tower level at a time as a screen. Update steps a state machine once per frame: it
 * turns rider power into player speed, moves tires and sparks, tests collisions and eases a
 * trainer grade that is sent to the hub every frame. Power comes from the hub when it reports
 * watts, and otherwise from a demo value the player steps up and down. LoadLevel resets per-level
 * state and rebuilds the static backdrop, while lives, score, jump and bottle counts and the power
 * trackers carry over between levels into the results. Draw renders the playfield left of PanelX,
 * and DrawUi adds banners and the side panel.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using PelveRen.Arcade.Engine;
using PelveRen.Arcade.Hud;
using PelveRen.Core;

namespace PelveRen.Arcade.Games.GearTower;

/// <summary>The tower game. One screen holds the whole loop: ride and jump along the floors past
/// hazards, climb the ladders, dodge the tires the robot throws, reach the trophy on top. The trainer
/// grade comes from where you are: belts push with or against you, fans blow against you and
/// ladders are a climb.</summary>
public sealed class TowerScreen : Screen
{
    /// <summary>
    /// Ready counts down before riding. Walking, Jumping and Climbing run the full update. Falling
    /// and Dying run on timers before LoseLife or Respawn. Cleared and GameOver run on timers
    /// before the next level or the results screen.
    /// </summary>
    private enum State { Ready, Walking, Jumping, Climbing, Falling, Dying, Cleared, GameOver }

    /// <summary>
    /// A thrown tire. While Falling is false it rolls along floor Floor in direction Dir, and once
    /// past the floor's end it falls until it meets the floor below. Scored and LastDx let
    /// CheckCollisions award one jump per pass by watching the sign of the tire-to-player distance
    /// flip.
    /// </summary>
    private sealed class Tire
    {
        public int Floor;
        public float X, Y, Vy;
        public float Angle, Bounce;
        public int Dir;
        public bool Falling;
        public bool Scored;
        public float LastDx;
    }

    /// <summary>
    /// Floating score text. Born is the _clock time it appeared; Update drops it after one second
    /// and Draw raises it 14 pixels per second.
    /// </summary>
    private sealed record Popup(string Text, Vector2 Position, float Born);

    private readonly TowerSettings _settings;
    /// <summary>
    /// Width of the playfield in pixels. The side panel is drawn from here rightwards, and banners
    /// centre on PanelX / 2.
    /// </summary>
    private const int PanelX = 352;

    private readonly DemoWattsControl _demoControl = ScreenControls.PanelDemoControl(PanelX);

    private readonly List<Tire> _tires = new();
    private readonly List<Popup> _popups = new();

    /// <summary>
    /// Read for shifter input in Update; its Apply maps the smoothed trainer grade before that
    /// grade reaches the hub.
    /// </summary>
    private readonly VirtualGears _gears = new(11);
    private TowerTextures _tex = null!;
    private Texture2D _heartUi = null!;
    private TowerLevel _level = null!;
    /// <summary>
    /// Prerendered backdrop of the current level. It is null until the first load, replaced and
    /// disposed in LoadLevel, and disposed again in OnExit.
    /// </summary>
    private Texture2D? _static;

    /// <summary>
    /// Grows by 0.15 per loop, so loop 2 gives 1.3. It scales tire, spark, conveyor and fan speeds
    /// and shortens the tire interval.
    /// </summary>
    private float _speedMultiplier = 1f;
    private int _loop;

    private State _state;
    private float _stateTimer;
    private float _clock;
    private int _levelNumber;

    // Player on the floors. X runs along the girder; JumpY is the jump height; Climbed is distance up the ladder.
    private int _floor;
    private float _x;
    private float _jumpY;
    private float _jumpV;
    private float _climbed;
    private float _fallY;
    /// <summary>
    /// Simulated speed eased toward the physics steady speed; PixelsPerMeter converts it to
    /// on-screen pixels.
    /// </summary>
    private double _bikeSpeed;
    private float _walked;
    /// <summary>
    /// Seconds of grace after a respawn. Update counts it down every frame, so it runs negative,
    /// and any value at or below zero lets hazards hit.
    /// </summary>
    private float _invulnerable;
    private int _lives;
    private int _score;
    /// <summary>
    /// Starts at StartBonus, loses BonusStep every BonusInterval seconds of riding down to zero,
    /// and is added to the score when the trophy is reached.
    /// </summary>
    private int _bonus = TowerRules.StartBonus;
    private float _bonusTimer;

    /// <summary>
    /// When _spawnTimer runs out, _throwTimer starts a half-second windup during which the robot
    /// shows its throwing sprite; the tire appears when the windup ends.
    /// </summary>
    private float _spawnTimer;
    private float _throwTimer;

    private int _demoWatts;
    private double _trainerGrade;
    private double _watts;
    /// <summary>
    /// _power takes every recorded sample with the demo flag; _ridePower and _climbPower split the
    /// same samples by whether the player is climbing.
    /// </summary>
    private readonly PowerTracker _power = new();
    private readonly PowerTracker _ridePower = new();
    private readonly PowerTracker _climbPower = new();
    private int _jumps;
    private int _bottles;
    private int _levelsCleared;

    public TowerScreen(TowerSettings settings) => _settings = settings;

    private Floor CurrentFloor => _level.Floors[_floor];
    private int Dir => CurrentFloor.PlayerDir;
    /// <summary>
    /// True whenever the hub reports no power, and then _demoWatts drives the game.
    /// </summary>
    private bool DemoPower => !Ctx!.Hub.PowerW.HasValue;
    /// <summary>
    /// A StartLives of zero means endless lives: Hit and LoseLife skip the decrement and Respawn
    /// never ends the game.
    /// </summary>
    private bool Infinite => _settings.StartLives == 0;
    private float TireSpeed => _level.Def.TireSpeed * _speedMultiplier;
    private float SparkSpeed => _level.Def.SparkSpeed * _speedMultiplier;

    public override void OnEnter()
    {
        // Builds textures and reads starting lives, demo watts and level from settings before the
        // first LoadLevel; OnExit disposes these textures.
        _tex = new TowerTextures(Ctx!.Graphics);
        _heartUi = PixelArt.CreateLarge(Ctx.Graphics, TowerSprites.Heart, TowerSprites.Colors, 8);
        _lives = _settings.StartLives;
        _demoWatts = _settings.DemoWatts;
        _levelNumber = _settings.StartLevel;
        LoadLevel();
    }

    public override void OnExit()
    {
        _tex.Dispose();
        _heartUi.Dispose();
        _static?.Dispose();
        // On leaving, the simulation is set with zero where UpdateTrainer passes the geared grade,
        // so the trainer is not left on the last in-game grade.
        Ctx!.Hub.SetSimulation(0, 0.004, 0.51);
    }

    private void LoadLevel()
    {
        // ForLevel gives a definition and a loop count. The loop count sets the speed multiplier,
        // so loop 0 gives 1.0 and loop 1 gives 1.15.
        var (definition, loop) = LevelDefs.ForLevel(_levelNumber);
        _loop = loop;
        _speedMultiplier = 1f + 0.15f * loop;
        _level = new TowerLevel(definition);
        _static?.Dispose();
        _static = _level.RenderStatic(Ctx!.Graphics);

        // Old tires go and the player restarts on floor 0 at StartX with zero speed. Lives, score
        // and the counters are not touched here.
        _tires.Clear();

        _floor = 0;
        _x = _level.StartX;
        _jumpY = 0;
        _bikeSpeed = 0;
        _bonus = TowerRules.StartBonus;
        _bonusTimer = 0;
        // UpdateTires does not run during Ready, so the first throw comes two seconds after riding
        // starts, plus the half-second windup.
        _spawnTimer = 2.0f;
        _throwTimer = 0;
        _state = State.Ready;
        // Ready lasts three seconds, and only sparks move during it.
        _stateTimer = 3.0f;
    }

    /// <summary>
    /// END WORKOUT pops the overlay and replaces this screen with the results; QUIT pops both the
    /// overlay and this screen.
    /// </summary>
    private void OpenPause() => Ctx!.Screens.Push(new PauseOverlay(new[]
    {
        new MenuItem("RESUME") { Activate = () => Ctx.Screens.Pop() },
        new MenuItem("END WORKOUT") { Activate = () => { Ctx.Screens.Pop(); ShowResults(); } },
        new MenuItem("QUIT") { Activate = () => { Ctx.Screens.Pop(); Ctx.Screens.Pop(); } },
    }));

    /// <summary>
    /// Sending the app to the background opens the same pause menu.
    /// </summary>
    public override void OnAppHidden() => OpenPause();

    public override void Update(float dt)
    {
        var input = Ctx!.Input;
        // Pausing returns before anything else, so that frame's dt reaches no timer, power record
        // or trainer update.
        if (input.PausePressed) { OpenPause(); return; }
        if (DemoPower)
            _demoWatts = Math.Clamp(_demoWatts + 10 * (input.DemoPowerStep() + _demoControl.Step(input, dt)), 0, 900);
        _gears.Update(Ctx);
        // Hub power is used whenever it has a value; the demo value is used only without it.
        _watts = Ctx.Hub.PowerW ?? _demoWatts;
        _invulnerable -= dt;
        _clock += dt;

        switch (_state)
        {
            case State.Ready:
                UpdateSparks(dt);
                if ((_stateTimer -= dt) <= 0) _state = State.Walking;
                break;

            case State.Walking:
            case State.Jumping:
            case State.Climbing:
                Record(dt);
                UpdateBonus(dt);
                // Jump comes from the jump action, the panel control, or auto-jump when it is
                // enabled and ShouldAutoJump sees something close. The player and tires move
                // before CheckCollisions, so collisions use this frame's positions.
                UpdatePlayer(dt, input.Pressed(InputAction.Jump) || ScreenControls.ActionPressed(input, _demoControl) || _settings.AutoJump && ShouldAutoJump());
                UpdateTires(dt);
                UpdateSparks(dt);
                CheckCollisions();
                break;

            case State.Falling:
                Record(dt);
                // The player sinks below the floor at 160 pixels per second for the 1.1 seconds
                // set when the gap was found.
                _fallY += 160 * dt;
                UpdateTires(dt);
                UpdateSparks(dt);
                // A fall costs its life here in LoseLife, while Dying only respawns because Hit
                // already took the life.
                if ((_stateTimer -= dt) <= 0) LoseLife();
                break;

            case State.Dying:
                Record(dt);
                UpdateTires(dt);
                UpdateSparks(dt);
                if ((_stateTimer -= dt) <= 0) Respawn();
                break;

            case State.Cleared:
                Record(dt);
                // LoadLevel resets position, tires and bonus but keeps score, lives and counters.
                if ((_stateTimer -= dt) <= 0) { _levelNumber++; LoadLevel(); }
                break;

            case State.GameOver:
                if ((_stateTimer -= dt) <= 0) ShowResults();
                break;
        }

        // Runs in every state, so during Ready, Falling, Dying, Cleared and GameOver the grade
        // eases toward zero.
        UpdateTrainer(dt);
        _popups.RemoveAll(p => _clock - p.Born > 1.0);
    }

    /// <summary>
    /// Called only in the riding, falling, dying and cleared states, so Ready and GameOver time is
    /// left out of the averages.
    /// </summary>
    private void Record(float dt)
    {
        _power.Add(dt, _watts, DemoPower);
        (_state == State.Climbing ? _climbPower : _ridePower).Add(dt, _watts);
    }

    /// <summary>
    /// The remainder carries over. If BonusInterval were 2 and the timer reached 2.1, it drops to
    /// 0.1 and the bonus steps once. A single frame never takes more than one step.
    /// </summary>
    private void UpdateBonus(float dt)
    {
        if ((_bonusTimer += dt) < TowerRules.BonusInterval) return;
        _bonusTimer -= TowerRules.BonusInterval;
        _bonus = Math.Max(0, _bonus - TowerRules.BonusStep);
    }

    /// <summary>
    /// Scales watts to a reference rider: at FTP the physics sees ReferenceWatts. For example, 150
    /// W with an FTP of 300 becomes half of ReferenceWatts, so riders move alike at the same
    /// fraction of FTP.
    /// </summary>
    private double EffectiveWatts => _watts * TowerRules.ReferenceWatts / _settings.Ftp;
    private IEnumerable<Hazard> OnFloor(int floor) => _level.Hazards.Where(h => h.Floor == floor);

    /// <summary>
    /// Each fan repeats every FanCycle seconds and blows for the first FanOn of them; Phase offsets
    /// fans so they need not switch together.
    /// </summary>
    private bool FanBlowing(Hazard fan) => (_clock + fan.Phase) % TowerRules.FanCycle < TowerRules.FanOn;

    /// <summary>
    /// First IsZone hazard on the current floor strictly containing x, or null when there is none.
    /// </summary>
    private Hazard? ZoneAt(float x) => OnFloor(_floor).FirstOrDefault(h => h.IsZone && x > h.Left && x < h.Right);

    /// <summary>
    /// Extra speed in pixels per second along the walking direction. A conveyor adds Param times
    /// ConveyorSpeed, so a negative Param slows the player; a blowing fan subtracts FanPush. Both
    /// scale with the loop multiplier.
    /// </summary>
    private float ZoneAssist(Hazard? zone) => zone?.Kind switch
    {
        HazardKind.Conveyor => zone.Param * TowerRules.ConveyorSpeed * _speedMultiplier,
        HazardKind.Fan => FanBlowing(zone) ? -TowerRules.FanPush * _speedMultiplier : 0,
        _ => 0,
    };

    private void UpdatePlayer(float dt, bool jumpPressed)
    {
        // Below StandStillFtpFraction of FTP the target speed is zero, so soft pedalling stops the
        // player rather than crawling.
        double grade = _state == State.Climbing ? TowerRules.ClimbGrade : TowerRules.WalkGrade;
        double trueSpeed = _watts < _settings.Ftp * TowerRules.StandStillFtpFraction ? 0
            : CyclingPhysics.SteadySpeed(EffectiveWatts, grade, 0.004, 0.32, 85.0);
        // Exponential easing with separate time constants for slowing and speeding up. Each frame
        // closes 1 - e^(-dt/tau) of the gap; with dt = 1/60 and tau = 2 that is about 0.83%.
        double tau = trueSpeed < _bikeSpeed ? TowerRules.SlowDownSeconds : TowerRules.SpeedUpSeconds;
        _bikeSpeed += (trueSpeed - _bikeSpeed) * (1 - Math.Exp(-dt / tau));
        float gameSpeed = (float)_bikeSpeed * TowerRules.PixelsPerMeter;

        if (_state == State.Climbing)
        {
            // The ladder at index _floor leads from this floor to the next one up; _climbed is
            // measured up from its Bottom.
            var ladder = _level.Ladders[_floor];
            _climbed += gameSpeed * dt;
            if (_climbed >= ladder.Bottom - ladder.Top) // reached the next floor up
            {
                // The player arrives at the ladder's X on the new floor and is scored there. The
                // return below skips walking on the arrival frame.
                _floor++;
                _x = ladder.X;
                _state = State.Walking;
                AddScore(TowerRules.LadderPoints, new Vector2(_x, CurrentFloor.YAt(_x) - 20));
            }
            return;
        }

        // JumpLeap is added only while moving faster than 1 px/s, so a standing jump stays in
        // place.
        float jumpBonus = _state == State.Jumping && gameSpeed > 1 ? TowerRules.JumpLeap : 0;
        // Zones can push the player backwards, but never faster than 8 px/s.
        float speed = Math.Max(gameSpeed + jumpBonus + ZoneAssist(ZoneAt(_x)), -8);

        // Girder ends are soft walls; the target is where this floor hands off to the next ladder.
        float target = _level.TargetX(_floor), entry = _level.EntryX(_floor);
        _x += Dir * speed * dt;
        // Counts only pedalled distance, without zone or jump speed, and drives the walk
        // animation.
        _walked += gameSpeed * dt;
        // Dir is +1 or -1, so these products test "behind the entry" and "past the target" for
        // either walking direction. The second clamp assigns target exactly, which is what lets the
        // _x == target tests below use equality.
        if ((_x - entry) * Dir < 0) _x = entry;
        if ((_x - target) * Dir > 0) _x = target;

        // Jumps start only from Walking. Negative velocity is upward on screen, and gravity brings
        // _jumpY back to zero, which ends the jump.
        if (_state == State.Walking && jumpPressed) { _state = State.Jumping; _jumpV = -TowerRules.JumpVelocity; Ctx!.Sfx.Play("jump"); }
        if (_state == State.Jumping)
        {
            _jumpV += TowerRules.Gravity * dt;
            _jumpY += _jumpV * dt;
            if (_jumpY >= 0) { _jumpY = 0; _state = State.Walking; }
        }

        if (_state == State.Walking)
        {
            // Gaps are tested only on the ground, so a jump carries the player over one, and
            // landing on one starts a fall. The ladder and trophy tests after it depend on the
            // exact clamp to target.
            if (_level.IsOverGap(_floor, _x)) { Ctx!.Sfx.Play("hit"); _state = State.Falling; _stateTimer = 1.1f; _fallY = 0; }
            else if (_x == target && _floor < _level.TopFloor) { _state = State.Climbing; _climbed = 0; }
            else if (_x == target) // top of the tower: trophy claimed, onto the next level
            {
                // The trophy is at the target of the top floor.
                _state = State.Cleared;
                _stateTimer = 3.5f;
                _levelsCleared++;
                AddScore(_bonus, new Vector2(_x, CurrentFloor.YAt(_x) - 24));
                Ctx!.Sfx.Play("finish");
            }
        }
    }

    /// <summary>
    /// Throws tires from the top floor and moves every tire. Rolling tires follow the floor
    /// surface. Tires past a floor end fall under gravity until they meet the floor below, where
    /// they take that floor's direction.
    /// </summary>
    private void UpdateTires(float dt)
    {
        var def = _level.Def;

        // Throwing pauses while the player falls or dies, but tires already thrown keep moving.
        if (def.Tires && _state is not (State.Falling or State.Dying))
        {
            // Once the countdown has expired and no windup runs, a 0.5 s windup starts;
            // _spawnTimer stays at or below zero until the throw resets it.
            if ((_spawnTimer -= dt) <= 0 && _throwTimer <= 0) _throwTimer = 0.5f;
            if (_throwTimer > 0 && (_throwTimer -= dt) <= 0)
            {
                var top = _level.Floors[_level.TopFloor];
                float x = _level.TireSpawnX;
                _tires.Add(new Tire { Floor = _level.TopFloor, X = x, Y = top.YAt(x) - TowerRules.TireRadius, Dir = top.TireDir, Bounce = (float)Ctx!.Random.NextDouble() * MathF.PI });
                // The level's base interval is divided by the rate for the chosen tire setting and
                // by the loop multiplier, then jittered to 70–130%. For example, base 3, rate 1.5
                // and multiplier 1 give 2 s, so the next throw comes 1.4 to 2.6 s later.
                float interval = def.TireInterval / TowerSettings.TireRate[_settings.Tires] / _speedMultiplier;
                _spawnTimer = interval * (0.7f + 0.6f * (float)Ctx.Random.NextDouble());
                Ctx.Sfx.Play("throw", 0.6f);
            }
        }

        foreach (var tire in _tires)
        {
            var floor = _level.Floors[tire.Floor];
            if (!tire.Falling)
            {
                tire.X += tire.Dir * TireSpeed * dt;
                // Angle advances by distance over radius, so the sprite rolls without slipping.
                tire.Angle += tire.Dir * TireSpeed * dt / TowerRules.TireRadius;
                tire.Bounce += dt * 5;
                // A tire starts falling once it passes the floor end it is heading toward.
                bool offEnd = tire.Dir < 0 ? tire.X < floor.XLeft : tire.X > floor.XRight;
                if (offEnd)
                {
                    tire.Falling = true;
                }
                else
                {
                    // Bouncy levels lift the tire by |sin| of its phase, up to TireBounce; the
                    // random starting phase keeps tires out of step.
                    float hop = def.BouncyTires ? MathF.Abs(MathF.Sin(tire.Bounce)) * TowerRules.TireBounce : 0;
                    tire.Y = floor.YAt(tire.X) - TowerRules.TireRadius - hop;
                }
            }
            else
            {
                // Falling tires drift slowly sideways while gravity speeds them up.
                tire.X += tire.Dir * TowerRules.TireDrift * dt;
                tire.Vy += TowerRules.TireFallGravity * dt;
                tire.Y += tire.Vy * dt;
                // Floor 0 has nothing below, so a tire falling off it keeps going until the
                // removal test drops it.
                if (tire.Floor > 0)
                {
                    var below = _level.Floors[tire.Floor - 1];
                    if (tire.Y + TowerRules.TireRadius >= below.YAt(tire.X))
                    {
                        tire.Floor--;
                        tire.Falling = false;
                        tire.Vy = 0;
                        tire.Dir = below.TireDir;
                        // Cleared so the player can earn a jump over the same tire again on its
                        // new floor.
                        tire.Scored = false;
                        tire.Y = below.YAt(tire.X) - TowerRules.TireRadius;
                    }
                }
            }
        }
        // Removes tires rolling on floor 0 left of DrumRight and tires that have fallen below y
        // 280; && binds tighter than ||.
        _tires.RemoveAll(t => t.Floor == 0 && !t.Falling && t.X < _level.DrumRight || t.Y > 280f);
    }

    /// <summary>
    /// Each spark moves back and forth between X - Param and X + Param, clamped at each end and
    /// reversed there. Position and Moving live on the level's hazard, so they persist between
    /// frames.
    /// </summary>
    private void UpdateSparks(float dt)
    {
        foreach (var spark in _level.Hazards.Where(h => h.Kind == HazardKind.Spark))
        {
            spark.Position += spark.Moving * SparkSpeed * dt;
            if (spark.Position > spark.X + spark.Param) { spark.Position = spark.X + spark.Param; spark.Moving = -1; }
            if (spark.Position < spark.X - spark.Param) { spark.Position = spark.X - spark.Param; spark.Moving = 1; }
        }
    }

    private void CheckCollisions()
    {
        // A climbing player cannot be hit or score.
        if (_state == State.Climbing) return;
        var floor = CurrentFloor;
        // _jumpY is negative in the air, so feet rise above the surface; the body is 13 pixels
        // tall.
        float feet = floor.YAt(_x) + _jumpY;
        float head = feet - 13;

        // The player is 2.5 px either side of _x. The top < feet - 0.5 test means a jump clears an
        // object once the feet are half a pixel above its top.
        bool Overlaps(float cx, float halfWidth, float top, float bottom)
            => MathF.Abs(cx - _x) < 2.5f + halfWidth && bottom > head && top < feet - 0.5f;

        bool boost = _state == State.Jumping;
        bool vulnerable = _invulnerable <= 0;

        foreach (var tire in _tires)
        {
            if (tire.Floor != _floor || tire.Falling) continue;
            float dx = tire.X - _x;
            // A jump point comes when the distance changes sign mid-jump, meaning the player
            // passed over the tire. A zero LastDx, as on the first sighting, is skipped, and
            // Scored limits it to once per tire per floor.
            if (boost && !tire.Scored && tire.LastDx != 0 && Math.Sign(dx) != Math.Sign(tire.LastDx))
            { tire.Scored = true; Scored(new Vector2(_x, feet - 20)); }
            tire.LastDx = dx;
            // dx * Dir > -1 limits hits to tires ahead or level, so a tire more than a pixel
            // behind the player cannot hit.
            if (vulnerable && dx * Dir > -1 && Overlaps(tire.X, 3.5f, tire.Y - 3.5f, tire.Y + 3.5f)) { Hit(); return; }
        }

        foreach (var hazard in OnFloor(_floor))
        {
            float x = hazard.Kind == HazardKind.Spark ? hazard.Position : hazard.X;
            float surface = floor.YAt(x);
            float dx = x - _x;
            // Sparks are never marked Done, so each jump over a moving spark can score again;
            // other jumpable hazards score once.
            if (hazard.IsJumpable && boost && !hazard.Done && hazard.LastDx != 0 && Math.Sign(dx) != Math.Sign(hazard.LastDx))
            { hazard.Done = hazard.Kind != HazardKind.Spark; Scored(new Vector2(_x, feet - 20)); }
            hazard.LastDx = dx;
            switch (hazard.Kind)
            {
                case HazardKind.Cone when vulnerable && Overlaps(x, 2.5f, surface - 7, surface): Hit(); return;
                case HazardKind.Crate when vulnerable && Overlaps(x, 4, surface - 10, surface): Hit(); return;
                case HazardKind.Spark when vulnerable && dx * Dir > -1 && Overlaps(x, 2.5f, surface - 8, surface - 2): Hit(); return;
                // Bottles float BottleHeight above the surface with a 9-pixel box and are
                // collected even while invulnerable.
                case HazardKind.Bottle when !hazard.Done && Overlaps(x, 2.5f, surface - TowerRules.BottleHeight, surface - TowerRules.BottleHeight + 9):
                    hazard.Done = true;
                    _bottles++;
                    AddScore(TowerRules.BottlePoints, new Vector2(x, surface - 34));
                    Ctx!.Sfx.Play("coin");
                    break;
            }
        }
    }

    /// <summary>
    /// Every jump over a tire or hazard counts toward the JUMPS total shown and reported.
    /// </summary>
    private void Scored(Vector2 at)
    {
        _jumps++;
        AddScore(TowerRules.JumpPoints, at);
        Ctx!.Sfx.Play("coin", 0.7f);
    }

    /// <summary>
    /// Estimates time to contact for each threat ahead and jumps when it drops below a threshold
    /// for that kind. A tire 25 px ahead, with walk 60 and tire speed 40 px/s, gives 0.25 s, under
    /// the 0.3 limit, so the player jumps.
    /// </summary>
    private bool ShouldAutoJump()
    {
        if (_state != State.Walking) return false;
        // Floored at 1 so the divisions below never use zero or a backward speed.
        float walk = MathF.Max(1, (float)_bikeSpeed * TowerRules.PixelsPerMeter + ZoneAssist(ZoneAt(_x)));

        foreach (var tire in _tires)
        {
            if (tire.Floor != _floor || tire.Falling) continue;
            float ttc = (tire.X - _x) * Dir;
            if (ttc > 0 && ttc / (walk + TireSpeed) < 0.3f) return true;
        }
        foreach (var hazard in OnFloor(_floor))
        {
            float x = hazard.Kind == HazardKind.Spark ? hazard.Position : hazard.X;
            // Subtracting half the width measures to the hazard's near edge. Gaps trigger within 3
            // pixels of that edge whatever the speed.
            float ttc = (x - _x) * Dir - hazard.Width / 2;
            bool close = hazard.Kind switch
            {
                HazardKind.Gap => ttc < 3,
                HazardKind.Cone or HazardKind.Crate => ttc / walk < 0.2f,
                HazardKind.Spark => ttc / (walk + SparkSpeed) < 0.25f,
                _ => false,
            };
            if (ttc > 0 && close) return true;
        }
        return false;
    }

    private void Hit()
    {
        Ctx!.Sfx.Play("hit");
        _state = State.Dying;
        // The life is taken at the moment of the hit, and Dying respawns after 1.4 s.
        _stateTimer = 1.4f;
        _jumpY = 0;
        if (!Infinite) _lives--;
    }

    private void LoseLife()
    {
        if (!Infinite) _lives--;
        Respawn();
    }

    private void Respawn()
    {
        // With no lives left the game ends; otherwise the player restarts at the entry of the
        // current floor, not the level start.
        if (!Infinite && _lives <= 0) { _state = State.GameOver; _stateTimer = 3.0f; return; }
        _x = _level.EntryX(_floor);
        _jumpY = 0;
        _bikeSpeed = 0;
        _state = State.Walking;
        _invulnerable = TowerRules.RespawnInvulnerable;
        // Clears tires within 70 px of the respawn point so the player is not hit straight away.
        _tires.RemoveAll(t => t.Floor == _floor && MathF.Abs(t.X - _x) < 70);
    }

    private void AddScore(int points, Vector2 at)
    {
        _score += points;
        // Popups use _clock, so they age with game time and freeze while paused.
        _popups.Add(new Popup($"+{points}", at, _clock));
    }

    private void UpdateTrainer(float dt)
    {
        // Target grade on the floors is WalkTrainerGrade plus a zone term: ConveyorTrainerGrade
        // for a belt with negative Param, -1 for one with positive Param, and FanTrainerGrade
        // while a fan blows. Ladders use ClimbTrainerGrade from settings, and other states use
        // zero.
        Hazard? zone = _state is (State.Walking or State.Jumping) ? ZoneAt(_x) : null;
        double target = _state switch
        {
            State.Walking or State.Jumping => TowerRules.WalkTrainerGrade + (zone?.Kind switch
            {
                HazardKind.Conveyor => zone.Param < 0 ? TowerRules.ConveyorTrainerGrade : -1.0,
                HazardKind.Fan when FanBlowing(zone) => TowerRules.FanTrainerGrade,
                _ => 0.0,
            }),
            State.Climbing => _settings.ClimbTrainerGrade,
            _ => 0.0,
        };
        // Same easing as the bike speed, with time constant TrainerSmoothing, so grade changes
        // reach the trainer gradually.
        _trainerGrade += (target - _trainerGrade) * (1 - Math.Exp(-dt / TowerRules.TrainerSmoothing));
        Ctx!.Hub.SetSimulation(_gears.Apply(_trainerGrade), 0.004, 0.51);
    }

    private void ShowResults()
    {
        // The last flag records whether the run ended by running out of lives.
        var result = new TowerResult(_score, _levelsCleared, _jumps, _bottles, _power, _ridePower, _climbPower, _state == State.GameOver);
        Ctx!.Screens.Replace(new TowerResultsScreen(_settings, result));
    }

    public override void Draw(Canvas c)
    {
        // Drawing order sets layering: backdrop, hazards, drum and goal, tires, player, then
        // popups on top.
        c.Fill(0, 0, PanelX, TowerLevel.Height, new Color(6, 6, 16));

        if (_static is not null) c.Batch.Draw(_static, Vector2.Zero, Color.White);

        foreach (var hazard in _level.Hazards) DrawHazard(c, hazard);
        DrawDrum(c);
        DrawGoal(c);

        foreach (var tire in _tires)
            c.Batch.Draw(_tex.Tire, new Vector2(tire.X, tire.Y), null, Color.White, tire.Angle, new Vector2(4, 4), 1, SpriteEffects.None, 0);

        DrawPlayer(c);

        foreach (var popup in _popups)
        {
            float t = _clock - popup.Born;
            c.TextShadowCentered(popup.Text, (int)popup.Position.X, (int)(popup.Position.Y - t * 14), Palette.Accent);
        }
    }

    /// <summary>
    /// Bottles are drawn only until collected. Kinds without a case draw nothing here.
    /// </summary>
    private void DrawHazard(Canvas c, Hazard h)
    {
        var floor = _level.Floors[h.Floor];
        float surface = floor.YAt(h.X);
        switch (h.Kind)
        {
            case HazardKind.Cone:
                c.Batch.Draw(_tex.Cone, new Vector2(MathF.Round(h.X - 3), MathF.Round(surface - 9)), Color.White);
                break;
            case HazardKind.Crate:
                c.Batch.Draw(_tex.Crate, new Vector2(MathF.Round(h.X - 5), MathF.Round(surface - 10)), Color.White);
                break;
            case HazardKind.Spark:
                // The spark sprite alternates ten times a second and jitters vertically.
                var sprite = (int)(_clock * 10) % 2 == 0 ? _tex.Spark1 : _tex.Spark2;
                float jitter = MathF.Sin(_clock * 12) * 1.2f;
                c.Batch.Draw(sprite, new Vector2(MathF.Round(h.Position - 3), MathF.Round(floor.YAt(h.Position) - 9 + jitter)), Color.White);
                break;
            case HazardKind.Bottle when !h.Done:
                float bob = MathF.Sin(_clock * 3 + h.X) * 1.5f;
                c.Batch.Draw(_tex.Bottle, new Vector2(MathF.Round(h.X - 2), MathF.Round(surface - TowerRules.BottleHeight + bob)), Color.White);
                break;
            case HazardKind.Conveyor:
                DrawConveyor(c, h, floor);
                break;
            case HazardKind.Fan:
                DrawFan(c, h, floor);
                break;
        }
    }

    private void DrawConveyor(Canvas c, Hazard belt, Floor floor)
    {
        // Param's sign relative to the player's direction gives the belt's screen direction. For
        // example, Param -1 on a floor walked leftwards scrolls right, so the arrows move the way
        // the belt pushes.
        int pushDir = (int)belt.Param * floor.PlayerDir; // seen from the player's end
        var arrow = belt.Param < 0 ? new Color(255, 90, 60) : new Color(90, 230, 120);
        float scroll = _clock * 16f * pushDir;
        for (int x = (int)belt.Left; x < (int)belt.Right; x++)
        {
            int g = (int)MathF.Round(floor.YAt(x + 0.5f));
            c.Fill(x, g, 1, 3, new Color(45, 45, 55));
            // x minus scroll, taken modulo 8 and made non-negative. Columns at 0 and 1 form a
            // two-pixel stepped arrow repeating every 8 pixels.
            int s = ((int)MathF.Floor(x - scroll) % 8 + 8) % 8;
            if (s <= 1) c.Fill(x, g + (s != 0 ? 1 : 0), 1, 1, arrow);
        }
        // End rollers at both ends of the belt.
        c.Fill((int)belt.Left - 2, (int)floor.YAt(belt.Left) - 1, 3, 5, new Color(120, 120, 135));
        c.Fill((int)belt.Right - 1, (int)floor.YAt(belt.Right) - 1, 3, 5, new Color(120, 120, 135));
    }

    private void DrawFan(Canvas c, Hazard fan, Floor floor)
    {
        int dir = floor.PlayerDir;
        // The box sits at the zone's far end in the walking direction, facing the oncoming player.
        float boxX = dir > 0 ? fan.Right : fan.Left;
        int surface = (int)floor.YAt(boxX);
        bool blowing = FanBlowing(fan);

        // the floor-mounted box at the zone's far end
        int boxMid = (int)boxX;
        int box = boxMid - 7;
        int eye = surface - 17;
        var steel = new Color(110, 120, 140);
        var blade = new Color(210, 225, 245);
        c.Fill(box, eye, 14, 14, steel);
        c.Fill(box + 1, eye + 1, 12, 12, new Color(22, 26, 36));
        c.Fill(boxMid - 1, eye + 14, 2, 3, steel);
        c.Fill(boxMid - 4, surface - 1, 8, 1, steel);
        // While blowing, the blades switch between an X and a plus every 1/24 s; when stopped they
        // show the plus.
        if (blowing && (int)(_clock * 24) % 2 == 0)
        {
            for (int a = -4; a <= 4; a++)
            {
                c.Fill(boxMid + a, eye + 7 + a, 1, 1, blade);
                c.Fill(boxMid + a, eye + 7 - a, 1, 1, blade);
            }
        }
        else
        {
            c.Fill(boxMid - 5, eye + 7, 11, 1, blade);
            c.Fill(boxMid, eye + 2, 1, 11, blade);
        }
        c.Fill(boxMid - 1, eye + 6, 3, 3, new Color(90, 100, 120));
        // The light on top shows green while blowing and red while off.
        c.Fill(boxMid - 1, eye - 3, 3, 2, blowing ? new Color(90, 255, 120) : new Color(255, 80, 80));

        if (!blowing) return; // off — nothing to dodge

        // gusts travel from the box back along the zone
        for (int i = 0; i < 6; i++)
        {
            // Six gusts spaced 17 px apart, each moving 70 px/s from the box and wrapping at the
            // zone width.
            float t = (_clock * 70f + i * 17f) % fan.Width; // 0..width travelled from the box
            float gust = boxX - dir * t;
            int wy = surface - 4 - (i * 5) % 13;
            c.Fill((int)gust - (dir > 0 ? 3 : 0), wy, 3, 1, Color.White * 0.6f);
        }
    }

    private void DrawPlayer(Canvas c)
    {
        // The player blinks during invulnerability by skipping every other tenth of a second.
        bool hurt = _invulnerable > 0 && _state is not (State.Falling or State.Dying) && (int)(_clock * 10) % 2 == 0;
        if (hurt) return;

        var effects = Dir < 0 ? SpriteEffects.FlipHorizontally : SpriteEffects.None;
        var tex = _tex.Walk1;
        float rotation = 0;

        Vector2 pos;
        if (_state == State.Climbing)
        {
            var ladder = _level.Ladders[_floor];
            tex = _tex.Climb;
            // The climbing sprite flips every 5 pixels climbed.
            effects = (int)(_climbed / 5f) % 2 == 0 ? SpriteEffects.None : SpriteEffects.FlipHorizontally;
            pos = new Vector2(ladder.X, ladder.Bottom - _climbed);
        }
        else
        {
            if (_state is State.Jumping or State.Falling) tex = _tex.Jump;
            else tex = (int)(_walked / 6f) % 2 == 0 ? _tex.Walk1 : _tex.Walk2;
            if (_state == State.Dying) rotation = _clock * 12;
            pos = new Vector2(_x, CurrentFloor.YAt(_x) + _jumpY + (_state == State.Falling ? _fallY : 0));
        }

        // Dying spins about the sprite's middle at (6, 8), with the draw point raised 8 px to keep
        // its place; otherwise the origin is the feet at (6, 16).
        var origin = rotation != 0 ? new Vector2(6, 8) : new Vector2(6, 16);
        var drawPos = rotation != 0 ? pos - new Vector2(0, 8) : pos;
        c.Batch.Draw(tex, new Vector2(MathF.Round(drawPos.X), MathF.Round(drawPos.Y)), null, Color.White, rotation, origin, 1, effects, 0);
    }

    private void DrawDrum(Canvas c)
    {
        // The drum stands at the left of floor 0, from x 6 to 20, with flames flickering 8 times a
        // second.
        int g = (int)_level.Floors[0].YAt(12f);
        c.Fill(6, g - 14, 14, 14, new Color(40, 80, 200));
        c.Fill(6, g - 11, 14, 2, new Color(90, 140, 255));
        c.Fill(6, g - 5, 14, 2, new Color(90, 140, 255));
        bool flicker = (int)(_clock * 8) % 2 == 0;
        c.Fill(8, g - 19, 10, 5, new Color(255, 120, 20));
        c.Fill(flicker ? 9 : 11, g - 23, 4, 4, new Color(255, 220, 60));
        c.Fill(flicker ? 14 : 8, g - 21, 3, 3, new Color(255, 170, 30));
    }

    private void DrawGoal(Canvas c)
    {
        var top = _level.Floors[_level.TopFloor];
        // The trophy sits 6 px beyond GoalX in the top floor's walking direction.
        float x = _level.GoalX + top.PlayerDir * 6;
        bool blink = _state == State.Cleared && (int)(_clock * 8) % 2 == 0;
        c.Batch.Draw(_tex.Trophy, new Vector2(x - 5, top.YAt(x) - 12), blink ? Color.White * 0.5f : Color.White);

        // During the windup the robot shows its throwing sprite and a tire held above it.
        var robot = _throwTimer > 0 ? _tex.RobotThrow : _tex.Robot;
        float robotY = top.YAt(_level.RobotX + 12f);
        c.Batch.Draw(robot, new Vector2(_level.RobotX, robotY - robot.Height), Color.White);
        if (_throwTimer > 0) c.Batch.Draw(_tex.Tire, new Vector2(_level.RobotX + 8, robotY - robot.Height - 8), Color.White);
    }

    public override void DrawUi(UiCanvas ui)
    {
        switch (_state)
        {
            case State.Ready: ReadyCard(ui); break;
            case State.Cleared: Banner(ui, 100, "LEVEL CLEAR!", $"+{_bonus} BONUS", UiColors.Gold); break;
            case State.GameOver: Banner(ui, 100, "GAME OVER", null, UiColors.Bad); break;
        }
        DrawPanel(ui);
    }

    private static void Banner(UiCanvas ui, float y, string title, string? subtitle, Color colour)
    {
        float centre = PanelX / 2f;
        // The width fits the wider of title and subtitle plus 44 px of padding.
        float width = Math.Max(ui.Measure(title, 20, UiWeight.Bold), subtitle is null ? 0 : ui.Measure(subtitle, 9, UiWeight.SemiBold)) + 44;
        float height = subtitle is null ? 36 : 50;
        HudUi.Panel(ui, centre - width / 2, y, width, height, 10);
        ui.Fill(centre - width / 2 + 10, y, width - 20, 2.5f, colour);
        ui.Text(title, centre, y + 7, 20, Color.Lerp(Color.White, colour, 0.3f), UiWeight.Bold, UiAlign.Center);
        if (subtitle is not null) ui.Text(subtitle, centre, y + 34, 9, UiColors.TextDim, UiWeight.SemiBold, UiAlign.Center);
    }

    private void ReadyCard(UiCanvas ui)
    {
        float centre = PanelX / 2f;
        float width = 312;
        float x = centre - width / 2;
        float y = 86;

        HudUi.Panel(ui, x, y, width, 76, 10);
        ui.Fill(x + 10, y, width - 20, 2.5f, _level.Def.Girder);

        // The loop is shown counting from 1, and only once the game has looped.
        ui.Text(_loop > 0 ? $"LEVEL {_levelNumber}  ·  LOOP {_loop + 1}" : $"LEVEL {_levelNumber}", centre, y + 9, 7.5f, UiColors.Accent, UiWeight.Bold, UiAlign.Center);
        ui.Text(ui.Fit(_level.Def.Name, width - 20, 20, UiWeight.Bold), centre, y + 19, 20, UiColors.Text, UiWeight.Bold, UiAlign.Center);
        ui.Text(ui.Fit(_level.Def.Tip, width - 20, 8, UiWeight.SemiBold), centre, y + 46, 8, UiColors.Text, UiWeight.SemiBold, UiAlign.Center);
        string hint = DemoPower ? ScreenControls.DemoHint(Ctx!) : "PEDAL TO GO - BUTTONS JUMP - SHIFTERS = GEAR";
        ui.Text(ui.Fit(hint, width - 20, 7, UiWeight.SemiBold), centre, y + 60, 7, UiColors.TextDim, UiWeight.SemiBold, UiAlign.Center);
    }

    private void DrawPanel(UiCanvas ui)
    {
        HudUi.SidePanel(ui, PanelX);
        float x = PanelX + 5;
        float width = 118;

        float bottom = 5;
        // bottom accumulates each tile's height plus a 5 px gap. The level tile is 72 high, hence
        // the later step of 77.
        bottom += HudUi.RiderPanel(ui, x, bottom, width, _watts, _settings.Ftp, _power, Ctx!.Hub.CadenceRpm, $"GEAR {_gears.Gear}", 24) + 5;

        float innerW = width - 14;
        float tileX = x + 7;
        HudUi.Panel(ui, x, bottom, width, 72, 8);
        float cy = bottom + 6;
        ui.Text($"LEVEL {_levelNumber}", tileX, cy, 7, UiColors.TextDim, UiWeight.Bold, UiAlign.Left);
        // Shows the current score once it beats the saved high score.
        ui.Text($"HI {Math.Max(_score, TowerSettings.HighScore(Ctx.Settings))}", tileX + innerW, cy, 7, UiColors.TextFaint, UiWeight.Bold, UiAlign.Right);
        cy += 10;
        ui.Text(ui.Fit(_level.Def.Name, innerW, 7, UiWeight.Bold), tileX, cy, 7,
            Color.Lerp(_level.Def.Girder, Color.White, 0.35f), UiWeight.Bold, UiAlign.Left);
        cy += 9;
        ui.Text(_score.ToString(), tileX, cy, 18, UiColors.Accent, UiWeight.Bold, UiAlign.Left);
        ui.Text("SCORE", tileX + innerW, cy + 8, 6.5f, UiColors.TextDim, UiWeight.Bold, UiAlign.Right);
        cy += 24;

        cy += HudUi.Stat(ui, tileX, cy, innerW, "BONUS", _bonus.ToString(), null, 7);
        if (Infinite) ui.Text("LIVES: ENDLESS", tileX, cy, 7, UiColors.Text, UiWeight.Bold, UiAlign.Left);
        else
        {
            ui.Text("LIVES", tileX, cy, 7, UiColors.TextDim, UiWeight.Bold, UiAlign.Left);
            // Hearts are drawn right to left, one per remaining life.
            for (int i = 0; i < _lives; i++) ui.Image(_heartUi, tileX + innerW - 8 - i * 10, cy + 0.5f, 8, 8f * _heartUi.Height / _heartUi.Width);
        }

        bottom += 77;

        bool climbing = _state == State.Climbing;
        var zone = climbing ? null : ZoneAt(_x);
        // The same conditions that add ConveyorTrainerGrade or FanTrainerGrade in UpdateTrainer
        // switch the badge to PUSH!.
        bool trailing = zone?.Kind == HazardKind.Conveyor && zone.Param < 0
            || zone?.Kind == HazardKind.Fan && FanBlowing(zone);
        var calmGold = new Color(255, 140, 60);

        HudUi.Panel(ui, x, bottom, width, 62, 8);
        cy = bottom + 5;
        string badge = climbing ? "CLIMB!" : trailing ? "PUSH!" : "RIDE";
        Color val = climbing || trailing ? calmGold : UiColors.Good;
        ui.Text(badge, tileX, cy, 13, val, UiWeight.Bold, UiAlign.Left);
        ui.Text($"{_watts / _settings.Ftp * 100:0}%", tileX + innerW - 16, cy + 3.5f, 9, UiColors.Text, UiWeight.Bold, UiAlign.Right);
        ui.Text("FTP", tileX + innerW, cy + 5.5f, 6, UiColors.TextDim, UiWeight.Bold, UiAlign.Right);
        cy += 18;

        cy += HudUi.Stat(ui, tileX, cy, innerW, "RIDE AVG", $"{_ridePower.Average:0} W", null, 6.5f);
        cy += HudUi.Stat(ui, tileX, cy, innerW, "CLIMB AVG", $"{_climbPower.Average:0} W", null, 6.5f);
        cy += HudUi.Stat(ui, tileX, cy, innerW, "JUMPS", _jumps.ToString(), null, 6.5f);
        HudUi.Stat(ui, tileX, cy, innerW, "BOTTLES", _bottles.ToString(), null, 6.5f);

        HudUi.PanelFooter(ui, Ctx, PanelX, DemoPower ? _demoControl : null, _demoWatts,
            _settings.AutoJump ? "AUTO-JUMP ON" : "BUTTON/TAP = JUMP", _settings.AutoJump);
    }
}

/*
 * Runs a pedal-powered take on a marching-invaders shooter. Each Update reads rider power, from
 * the hub or from a demo value adjusted by keys and the panel control, then drives a small state
 * machine through Ready, Playing, Dead, WaveClear and GameOver. While playing, power sets the
 * ship's fire rate and charges an overdrive that adds a spread shot, and steering input or an
 * autopilot moves the ship. The formation, its return fire, a passing UFO, destructible shields
 * and all bullets live in fields that the update helpers share and that Draw and DrawUi read back.
 * Ending by any route builds an InvaderResult from the running counters and replaces this screen
 * with the results screen.
 */
using PelveRen.Arcade.Engine;
using PelveRen.Arcade.Hud;
using PelveRen.Core;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace PelveRen.Arcade.Games.WattInvaders;

/// <summary>A cycling game. You ride, your watts fire, and a marching formation of invaders shoots back.</summary>
public sealed class InvadersScreen(InvaderSettings settings) : Screen
{
    /// <summary>
    /// Demo power control sized to the playfield width; its Step result feeds _demoWatts only while
    /// the hub reports no power.
    /// </summary>
    private readonly DemoWattsControl _demoControl = ScreenControls.PanelDemoControl(FieldW);
    /// <summary>
    /// Last manual steer value, kept so DrawUi can show the steer buttons in their pressed state.
    /// </summary>
    private float _steerShown;

    /// <summary>
    /// Position is in field pixels and velocity in pixels per second; enemy bullets are only ever
    /// given Vy, so they fall straight down.
    /// </summary>
    private sealed class Bullet
    {
        public float X, Y, Vx, Vy;
        public bool Enemy;
    }

    /// <summary>
    /// A destructible barrier whose pixels are a bool grid built from the shield sprite rows,
    /// anchored at its top-left field position.
    /// </summary>
    private sealed class Shield(float x, float y)
    {
        public float X { get; } = x;
        public float Y { get; } = y;

        public bool[,] Solid { get; } = Build();

        /// <summary>
        /// Turns the text rows into a grid indexed [x, y], so the first dimension is the row
        /// length; a '#' marks a solid pixel.
        /// </summary>
        private static bool[,] Build()
        {
            var rows = InvaderSprites.Shield;
            var grid = new bool[rows[0].Length, rows.Length];
            for (int y = 0; y < rows.Length; y++)
            for (int x = 0; x < rows[0].Length; x++)
                grid[x, y] = rows[y][x] == '#';
            return grid;
        }

        public int W => Solid.GetLength(0);
        public int H => Solid.GetLength(1);

        /// <summary>Returns true and nibbles the shield if a bullet at screen point hits it.</summary>
        public bool Hit(float px, float py, Random rng)
        {
            // Truncates to the shield's local grid; a point outside the grid or on an already
            // cleared pixel is a miss and leaves the shield unchanged.
            int ix = (int)(px - X), iy = (int)(py - Y);
            if (ix < 0 || iy < 0 || ix >= W || iy >= H || !Solid[ix, iy]) return false;
            // Clears a rough disk around the impact, with a squared radius limit of 4 plus 0, 1 or
            // 2: an offset of (2, 0) always goes, (1, 2) with squared distance 5 goes only on a
            // roll of 1 or 2, and (2, 2) never goes.
            for (int dy = -2; dy <= 2; dy++)
            for (int dx = -2; dx <= 2; dx++)
            {
                int x = ix + dx, y = iy + dy;
                if (x >= 0 && y >= 0 && x < W && y < H && dx * dx + dy * dy <= 4 + rng.Next(3))
                    Solid[x, y] = false;
            }
            return true;
        }

        /// <summary>An invader walking into the shield eats it.</summary>
        public void Erase(Rectangle area)
        {
            // Converts the field rectangle into grid coordinates and clamps it to the grid, so a
            // rectangle overlapping only part of the shield clears just the overlap, and one
            // outside it clears nothing.
            for (int y = Math.Max(0, area.Top - (int)Y); y < Math.Min(H, area.Bottom - (int)Y); y++)
            for (int x = Math.Max(0, area.Left - (int)X); x < Math.Min(W, area.Right - (int)X); x++)
                Solid[x, y] = false;
        }
    }

    /// <summary>
    /// Phases of play; Update counts _timer down to leave every phase except Playing.
    /// </summary>
    private enum State
    {
        Ready,
        Playing,
        Dead,
        WaveClear,
        GameOver
    }

    private sealed record Blast(Vector2 At, Color Color, float Born);
    private sealed record Popup(string Text, Vector2 At, float Born);

    /// <summary>
    /// The playfield is the left 352 pixels, and the side panel starts right after it.
    /// </summary>
    private const int FieldW = 352;
    private const int PanelX = FieldW;
    private static readonly Rectangle Field = new(0, 0, FieldW, ArcadeContext.Height);

    // Formation.
    private readonly bool[,] _alive = new bool[InvaderRules.Columns, InvaderRules.Rows];
    private readonly List<Bullet> _bullets = [];
    private readonly List<Shield> _shields = [];

    private readonly List<Blast> _blasts = [];
    private readonly List<Popup> _popups = [];
    /// <summary>
    /// Gear state shown in the rider panel; its grade offset is added to the simulation value
    /// Update sends each frame.
    /// </summary>
    private readonly VirtualGears _gears = new(11);
    /// <summary>
    /// Accumulates power over time for the rider panel and the results; Update stops feeding it
    /// once the game is over.
    /// </summary>
    private readonly PowerTracker _power = new();
    private readonly Dictionary<string, Texture2D> _tex = [];

    private State _state = State.Ready;
    /// <summary>
    /// Countdown for the current phase; 2.5 s is the opening Ready delay.
    /// </summary>
    private float _timer = 2.5f;
    /// <summary>
    /// Game time in seconds, against which blasts, popups and blinking effects are aged.
    /// </summary>
    private float _clock;
    private int _wave = 1;

    /// <summary>
    /// Top-left of the formation grid; InvaderX and InvaderY offset each cell from it.
    /// </summary>
    private float _formX;
    private float _formY;

    /// <summary>
    /// +1 marches right, -1 marches left.
    /// </summary>
    private int _formDir = 1;
    private float _stepTimer;        // seconds until the next step
    private bool _frame;             // current animation frame
    /// <summary>
    /// Seconds until the next enemy shot; it only counts down while Playing, so the first shot
    /// comes 1.5 s into play.
    /// </summary>
    private float _enemyFireTimer = 1.5f;

    // The ship.

    private float _shipX = FieldW / 2f;
    /// <summary>
    /// Seconds accumulated toward the next player shot.
    /// </summary>
    private float _fireTimer;

    private double _watts;
    private int _demoWatts;

    // Progress.

    private int _lives;
    private int _score;
    /// <summary>
    /// Overdrive charge from 0 to 1 while inactive, and seconds of overdrive remaining while
    /// active.
    /// </summary>
    private float _overdriveMeter;
    private float _overdriveLeft;

    private float _ufoX = float.NaN;  // NaN = no UFO
    private float _ufoDir;
    /// <summary>
    /// Seconds until the first UFO; later gaps are rolled when each one spawns.
    /// </summary>
    private float _ufoTimer = 18f;

    /// <summary>
    /// Counters reported on the results screen; _shots counts every bullet, spread shots included.
    /// </summary>
    private int _killed, _shots, _hits, _overdrives, _wavesCleared;

    /// <summary>
    /// Demo mode is chosen whenever the hub has no power reading.
    /// </summary>
    private bool DemoPower => !Ctx.Hub.PowerW.HasValue;

    /// <summary>
    /// Starting with zero lives means lives are never spent.
    /// </summary>
    private bool Endless => settings.StartLives == 0;

    /// <summary>
    /// Power as a fraction of FTP, e.g. 300 W at an FTP of 250 gives 1.2; this drives the fire rate
    /// and the overdrive.
    /// </summary>
    private double Fraction => _watts / settings.Ftp;

    /// <summary>
    /// Counts living invaders by scanning the whole grid on every read.
    /// </summary>
    private int Alive => Enumerable.Range(0, InvaderRules.Columns).Sum(c => Enumerable.Range(0, InvaderRules.Rows).Count(r => _alive[c, r]));

    public override void OnEnter()
    {
        (string Key, string[] Rows, Color Tint)[] sprites =
        [
            ("cog1", InvaderSprites.Cog1, InvaderSprites.RowColors[0]),
            ("cog2", InvaderSprites.Cog2, InvaderSprites.RowColors[0]),
            ("wheel1", InvaderSprites.Wheel1, InvaderSprites.RowColors[1]),
            ("wheel2", InvaderSprites.Wheel2, InvaderSprites.RowColors[1]),
            ("helmet1", InvaderSprites.Helmet1, InvaderSprites.RowColors[3]),
            ("helmet2", InvaderSprites.Helmet2, InvaderSprites.RowColors[3]),
            ("ship", InvaderSprites.Ship, new Color(90, 255, 120)),
            ("ufo", InvaderSprites.Ufo, new Color(255, 70, 70))
        ];
        // Builds one texture per sprite frame, tinted per row group, and keys them for Draw;
        // OnExit disposes them.
        foreach ((string key, var rows, var tint) in sprites)
            _tex[key] = PixelArt.Create(Ctx.Graphics, rows, InvaderSprites.Palette(tint));

        // Lives are set once here and not per wave, so they carry across waves.
        _lives = settings.StartLives;
        _demoWatts = settings.DemoWatts;
        StartWave();
    }

    public override void OnExit()
    {
        foreach (var t in _tex.Values)
            t.Dispose();
        // Sets the hub's simulation back to 0 on leaving, since Update otherwise resends it every
        // frame.
        Ctx.Hub.SetSimulation(0);
    }

    private void StartWave()
    {
        // Revives the whole grid and places it; each later wave starts 8 pixels lower for up to
        // six waves, so wave 1 starts at y 36 and wave 7 onward at 84.
        for (int c = 0; c < InvaderRules.Columns; c++)
        for (int r = 0; r < InvaderRules.Rows; r++)
            _alive[c, r] = true;
        _formX = 77;
        _formY = 36 + 8 * Math.Min(_wave - 1, 6);
        _formDir = 1;
        // Clears bullets and rebuilds four fresh shields 80 pixels apart at x 38, 118, 198 and
        // 278; lives, score, step and fire timers and the UFO carry over.
        _bullets.Clear();
        _shields.Clear();
        for (int i = 0; i < 4; i++)
            _shields.Add(new Shield(38 + i * 80, 206f));
        _state = State.Ready;
        _timer = 2.5f;
    }

    private void OpenPause()
    {
        // Pushes a pause overlay above this screen. QUIT pops twice, removing the overlay and then
        // this screen, while END WORKOUT pops the overlay and goes to results.
        Ctx.Screens.Push(new PauseOverlay([
            new MenuItem("RESUME") { Activate = () => Ctx.Screens.Pop() },
            new MenuItem("END WORKOUT")
            {
                Activate = () =>
                {
                    Ctx.Screens.Pop();
                    ShowResults();
                }
            },
            new MenuItem("QUIT") { Activate = () => { Ctx.Screens.Pop(); Ctx.Screens.Pop(); } }
        ]));
    }

    public override void OnAppHidden() => OpenPause();

    public override void Update(float dt)
    {
        var inp = Ctx.Input;
        // Pausing returns before any game time passes, so nothing advances on that frame.
        if (inp.PausePressed)
        {
            OpenPause();
            return;
        }

        // Each demo step changes power by 10 W, kept within 0 to 900 W.
        if (DemoPower)
            _demoWatts = Math.Clamp(_demoWatts + 10 *
                (inp.DemoPowerStep() + _demoControl.Step(inp, dt)), 0, 900);

        _gears.Update(Ctx);
        // Live hub power wins; the demo value is used only without it.
        _watts = Ctx.Hub.PowerW ?? _demoWatts;
        _clock += dt;

        if (_state != State.GameOver)
        {
            _power.Add(dt, _watts, DemoPower);
        }

        switch (_state)
        {
            // Ready lets the ship move but not fire, and the formation stays frozen until the
            // countdown ends.
            case State.Ready:
                MoveShip(dt);
                if ((_timer -= dt) <= 0)
                    _state = State.Playing;
                break;
            case State.Playing:
                MoveShip(dt);
                UpdateOverdrive(dt);
                Fire(dt);
                StepFormation(dt);
                EnemyFire(dt);
                UpdateUfo(dt);
                UpdateBullets(dt);

                // When the last invader dies the wave ends; 2.5 s later WaveClear advances _wave
                // and calls StartWave.
                if (Alive == 0)
                {
                    _state = State.WaveClear;
                    _timer = 2.5f;
                    _wavesCleared++;
                    Ctx.Sfx.Play("finish");
                }

                break;
            // While dead, bullets still fly but cannot hurt the ship, because UpdateBullets checks
            // ship hits only during Playing.
            case State.Dead:
                UpdateBullets(dt);
                if ((_timer -= dt) <= 0)
                {
                    // Out of lives leads to GameOver for 3 s. Otherwise play resumes with enemy
                    // bullets cleared, so the ship does not return into falling fire, while player
                    // bullets stay in flight.
                    if (!Endless && _lives <= 0)
                    {
                        _state = State.GameOver;
                        _timer = 3f;
                    }
                    else
                    {
                        _state = State.Playing;
                        _bullets.RemoveAll(b => b.Enemy);
                    }
                }

                break;
            case State.WaveClear:
                if ((_timer -= dt) <= 0)
                {
                    _wave++;
                    StartWave();
                }

                break;
            case State.GameOver:
                // GameOver shows results after its timer, and OutOfLives comes out true because
                // _state is still GameOver.
                if ((_timer -= dt) <= 0)
                    ShowResults();
                break;
        }

        // Blasts last 0.35 s and popups 1 s of game time.
        _blasts.RemoveAll(b => _clock - b.Born > 0.35f);
        _popups.RemoveAll(p => _clock - p.Born > 1.0f);

        Ctx.Hub.SetSimulation(1.0 + _gears.GradeOffset);
    }

    // ---- Ship -------------------------------------------------------------

    private void MoveShip(float dt)
    {
        float steer = settings.AutoPilot ? AutoSteer() : ManualSteer();
        // A steer value in -1 to 1 scales ShipSpeed, and the ship centre stays 8 pixels from each
        // edge.
        _shipX = Math.Clamp(_shipX + steer * InvaderRules.ShipSpeed * dt, 8f, FieldW - 8f);
    }

    private float ManualSteer()
    {
        var inp = Ctx.Input;
        // Adds the paddle, both keys and the on-screen buttons, then clamps the sum; holding both
        // keys cancels out.
        float steer = inp.PaddleSteer;
        if (inp.Held(InputAction.SteerLeft)) steer -= 1;
        if (inp.Held(InputAction.SteerRight)) steer += 1;
        steer += ScreenControls.ButtonSteer(inp, Field);
        return _steerShown = Math.Clamp(steer, -1f, 1f);
    }

    private float AutoSteer()
    {
        // The threat that counts is the lowest enemy fire above us.
        var threat = _bullets.Where(b => b.Enemy && b.Y > 176 && Math.Abs(b.X - _shipX) < 11)
            .OrderByDescending(b => b.Y).FirstOrDefault();
        // Dodges the lowest enemy bullet below y 176 that is within 11 pixels horizontally, moving
        // away from its x. Within 20 pixels of a wall it always moves toward the middle instead.
        if (threat != null)
        {
            float dodge = (_shipX >= threat.X) ? 1 : -1;
            if (_shipX < 20) dodge = 1;
            if (_shipX > FieldW - 20) dodge = -1;
            return dodge;
        }

        // Otherwise we stand under the invader in the lowest non-empty column and fire.
        float? target = null;
        // Scans each column from the bottom row up and stops at its first living invader, so only
        // the lowest invader per column counts; the deepest row wins, and a tie goes to the column
        // nearest the ship.
        int lowest = -1;
        float bestDist = float.MaxValue;
        for (int c = 0; c < InvaderRules.Columns; c++)
            for (int r = InvaderRules.Rows - 1; r >= 0; r--)
            {
                if (!_alive[c, r]) continue;
                float cx = InvaderX(c) + 5;
                float dist = Math.Abs(cx - _shipX);
                if (r > lowest || (r == lowest && dist < bestDist))
                {
                    lowest = r;
                    bestDist = dist;
                    target = cx;
                }

                break;
            }

        // No target means an empty formation. Otherwise steering is proportional: 12 or more
        // pixels away gives full speed, 6 pixels gives 0.5, and within 2 pixels the ship holds
        // still.
        if (target == null) return 0;
        float diff = target.Value - _shipX;
        return Math.Abs(diff) < 2 ? 0 : Math.Clamp(diff / 12f, -1f, 1f);
    }

    // ---- Overdrive and firing ---------------------------------------------

    private void UpdateOverdrive(float dt)
    {
        // While overdrive runs, the meter neither charges nor drains; once it runs out, charging
        // resumes from 0.
        if (_overdriveLeft > 0)
        {
            _overdriveLeft -= dt;
            return;
        }

        // Above the threshold the meter fills in OverdriveCharge seconds; below it, the meter
        // drains over OverdriveDrain seconds and never goes below 0.
        if (Fraction >= InvaderRules.OverdriveAbove)
            _overdriveMeter += dt / InvaderRules.OverdriveCharge;
        else
            _overdriveMeter = Math.Max(0, _overdriveMeter - dt / InvaderRules.OverdriveDrain);

        // A full meter starts overdrive, resets the meter and pops a message above the ship.
        if (_overdriveMeter >= 1f)
        {
            _overdriveMeter = 0;
            _overdriveLeft = InvaderRules.OverdriveLength;
            _overdrives++;
            _popups.Add(new Popup("OVERDRIVE!", new Vector2(_shipX, 230), _clock));
            Ctx.Sfx.Play("lap");
        }
    }

    private void Fire(float dt)
    {
        // The rate is shots per second at the current power. Zero or less means no fire, and
        // resetting the timer makes the next shot wait a full interval.
        double rate = InvaderRules.FireRate(Fraction);
        if (rate <= 0)
        {
            _fireTimer = 0;
            return;
        }

        // Fires at most one volley per frame, and the timer keeps the remainder: at rate 4 the
        // interval is 0.25 s, so 0.3 s accumulated leaves 0.05 s. If more than a whole interval is
        // still owed after a stall, the backlog is dropped.
        _fireTimer += dt;
        float interval = (float)(1.0 / rate);
        if (_fireTimer < interval) return;
        _fireTimer -= interval;
        if (_fireTimer > interval) _fireTimer = 0;

        void Shoot(float degrees)
        {
            // The angle is measured from straight up: 0 degrees gives Vx 0 and Vy of minus
            // BulletSpeed, and positive degrees lean right.
            float rad = MathHelper.ToRadians(degrees);
            _bullets.Add(new Bullet
            {
                X = _shipX, Y = 244,
                Vx = MathF.Sin(rad) * InvaderRules.BulletSpeed,
                Vy = -MathF.Cos(rad) * InvaderRules.BulletSpeed
            });
            _shots++;
        }

        // Overdrive adds two shots at plus and minus SpreadDegrees beside the centre shot.
        Shoot(0);
        if (_overdriveLeft > 0)
        {
            Shoot(-InvaderRules.SpreadDegrees);
            Shoot(InvaderRules.SpreadDegrees);
        }

        Ctx.Sfx.Play("shift", 0.35f);
    }

    // ---- Formation --------------------------------------------------------

    private float InvaderX(int c) => _formX + c * InvaderRules.CellW;
    private float InvaderY(int r) => _formY + r * InvaderRules.CellH;

    private void StepFormation(float dt)
    {
        // The step interval scales with the living count and is divided by 1 plus 0.12 per wave
        // beyond the first. With 55 alive on wave 1 it is 0.55 s, with 11 alive 0.11 s, and the
        // 0.05 s floor is reached at 5 alive; wave 3 divides by 1.24.
        int alive = Alive;
        // Fewer invaders, faster step.
        float interval = Math.Max(0.05f,
            0.55f * alive / 55f) / (1 + 0.12f * (_wave - 1));

        // _stepTimer starts at 0, so the formation steps on the first Playing frame; each step
        // flips the animation frame.
        _stepTimer -= dt;
        if (_stepTimer > 0) return;
        _stepTimer = interval;
        _frame = !_frame;

        // Bounds of what is actually still there.
        float minX = float.MaxValue, maxX = float.MinValue, maxY = float.MinValue;
        // Bounds come from live invaders only, so a cleared edge column lets the formation march
        // further.
        for (int c = 0; c < InvaderRules.Columns; c++)
        for (int r = 0; r < InvaderRules.Rows; r++)
        {
            if (!_alive[c, r]) continue;
            minX = Math.Min(minX, InvaderX(c));
            maxX = Math.Max(maxX, InvaderX(c) + InvaderRules.InvaderW);
            maxY = Math.Max(maxY, InvaderY(r) + InvaderRules.InvaderH);
        }

        // Moving right, the formation turns once its right edge plus the next 3-pixel step would
        // pass x 348; moving left, once its left edge would pass x 4. A turn drops it 8 pixels
        // instead of stepping sideways, and maxY is raised to match for the lose check.
        if (_formDir > 0 ? maxX + 3 > FieldW - 4 : minX - 3 < 4)
        {
            _formY += 8;
            _formDir = -_formDir;
            maxY += 8;
        }
        else
            _formX += _formDir * 3;

        // They eat shields as they walk.
        foreach (var s in _shields)
        for (int c = 0; c < InvaderRules.Columns; c++)
        for (int r = 0; r < InvaderRules.Rows; r++)
            if (_alive[c, r])
                s.Erase(new Rectangle((int)InvaderX(c), (int)InvaderY(r), InvaderRules.InvaderW, InvaderRules.InvaderH));

        // And if they reach the ground line, you are done.
        if (maxY >= InvaderRules.LoseLine)
        {
            // Reaching the lose line ends the game at once, even in endless mode, zeroing lives
            // and skipping the Dead phase.
            _lives = 0;
            Explode(new Vector2(_shipX, 250), new Color(90, 255, 120));
            _state = State.GameOver;
            _timer = 3f;
            Ctx.Sfx.Play("hit");
        }
    }

    private void EnemyFire(float dt)
    {
        // The next delay is a wave base times a random factor of 0.6 to 1.4. On wave 1 the base is
        // 1.3 s, giving 0.78 to 1.82 s; it falls 0.1 s per wave to a floor of 0.35 s from wave 11.
        _enemyFireTimer -= dt;
        if (_enemyFireTimer > 0) return;
        _enemyFireTimer = Math.Max(0.35f, 1.3f - 0.1f * (_wave - 1))
                          * (0.6f + 0.8f * (float)Ctx.Random.NextDouble());

        // Lowest invader of a random column.
        var shooters = Enumerable.Range(0, InvaderRules.Columns)
            .Select(c => (c, r: Enumerable.Range(0, InvaderRules.Rows).LastOrDefault(r => _alive[c, r], -1)))
            .Where(t => t.r >= 0).ToList();
        if (shooters.Count == 0) return;
        // Picks uniformly among columns that still have an invader and fires from just below the
        // lowest one, centred on its cell. Fall speed is 95 plus 8 per wave, capped at wave 8, so
        // 103 on wave 1 and 159 from wave 8.
        var (c, r) = shooters[Ctx.Random.Next(shooters.Count)];
        _bullets.Add(new Bullet
        {
            X = InvaderX(c) + 5, Y = InvaderY(r) + 8,
            Vy = 95 + 8 * Math.Min(_wave, 8), Enemy = true
        });
    }

    private void UpdateUfo(float dt)
    {
        // Without a UFO, the spawn timer counts down. On spawn a side is picked at random, the UFO
        // enters from just off that edge, and the next gap of 15 to 25 s is rolled; that gap only
        // counts down once this UFO is gone.
        if (float.IsNaN(_ufoX))
        {
            if ((_ufoTimer -= dt) > 0) return;
            _ufoDir = Ctx.Random.Next(2) == 0 ? 1 : -1;
            _ufoX = _ufoDir > 0 ? -16 : FieldW;
            _ufoTimer = 15f + (float)Ctx.Random.NextDouble() * 10;
        }

        // Crosses at 45 pixels per second and clears itself a few pixels past either edge;
        // starting at -16 keeps it inside the -20 limit on its first frame.
        _ufoX += _ufoDir * 45f * dt;
        if (_ufoX < -20 || _ufoX > FieldW + 4) _ufoX = float.NaN;
    }

    private void UpdateBullets(float dt)
    {
        // Iterates a copy, so bullets can be removed from _bullets mid-loop.
        foreach (var b in _bullets.ToList())
        {
            b.X += b.Vx * dt;
            b.Y += b.Vy * dt;
            // Bullets leave play above y 14, below the screen or outside the field width.
            if (b.Y < 14 || b.Y > ArcadeContext.Height || b.X < 0 || b.X > FieldW)
            {
                _bullets.Remove(b);
                continue;
            }

            // Shields stop everything.
            if (_shields.Any(s => s.Hit(b.X, b.Y, Ctx.Random) || s.Hit(b.X, b.Y + (b.Enemy ? 3 : 0), Ctx.Random)))
            {
                // A shield hit removes a bullet from either side; for enemy bullets a second point
                // 3 pixels lower is also tested, since they are drawn 4 pixels tall.
                _bullets.Remove(b);
                continue;
            }

            if (b.Enemy)
            {
                // Ship hit box: within 6.5 pixels of the ship centre horizontally, with the
                // bullet's bottom past ShipY and its top above y 254.
                if (_state == State.Playing && Math.Abs(b.X - _shipX) < 6.5f && b.Y + 4 > InvaderRules.ShipY && b.Y < 254)
                {
                    _bullets.Remove(b);
                    ShipHit();
                }

                continue;
            }

            // Player bullet against the UFO, then against the formation.
            if (!float.IsNaN(_ufoX) && b.X > _ufoX && b.X < _ufoX + 16 && b.Y > 22 && b.Y < 30)
            {
                // The UFO scores one of four values picked at random, and the hit removes both the
                // UFO and the bullet.
                int pts = new[] { 50, 100, 150, 300 }[Ctx.Random.Next(4)];
                AddScore(pts, new Vector2(_ufoX + 8, 26));
                Explode(new Vector2(_ufoX + 8, 26), new Color(255, 70, 70));
                _ufoX = float.NaN;
                _bullets.Remove(b);
                _hits++;
                continue;
            }

            bool struck = false;
            // The inner break plus the struck flag end both loops after the first invader hit, so
            // one bullet kills at most one invader; each hit box reaches 3 pixels below the
            // sprite.
            for (int c = 0; c < InvaderRules.Columns && !struck; c++)
            for (int r = 0; r < InvaderRules.Rows; r++)
            {
                if (!_alive[c, r]) continue;
                float x = InvaderX(c), y = InvaderY(r);
                if (b.X < x || b.X > x + InvaderRules.InvaderW || b.Y < y || b.Y > y + InvaderRules.InvaderH + 3) continue;
                _alive[c, r] = false;
                _killed++;
                _hits++;
                AddScore(InvaderRules.PointsForRow(r), new Vector2(x + 5, y));
                Explode(new Vector2(x + 5, y + 4), InvaderSprites.RowColors[r]);
                Ctx.Sfx.Play("bump", 0.5f);
                _bullets.Remove(b);
                struck = true;
                break;
            }
        }
    }

    private void ShipHit()
    {
        Explode(new Vector2(_shipX, 250), new Color(90, 255, 120));
        Ctx.Sfx.Play("hit");
        // Endless mode keeps lives unchanged; either way, the ship sits out 1.5 s in Dead.
        if (!Endless) _lives--;
        _state = State.Dead;
        _timer = 1.5f;
    }

    private void Explode(Vector2 at, Color color) => _blasts.Add(new Blast(at, color, _clock));

    private void AddScore(int points, Vector2 at)
    {
        _score += points;
        // Only scores above 30 get a floating label.
        if (points > 30)
            _popups.Add(new Popup($"+{points}", at, _clock));
    }

    private void ShowResults()
    {
        // OutOfLives is true only when the game ended in GameOver; ending from the pause menu
        // reports false.
        var result = new InvaderResult(_score, _wavesCleared, _killed, _shots, _hits, _overdrives, _power,
            OutOfLives: _state == State.GameOver);
        Ctx.Screens.Replace(new InvaderResultsScreen(settings, result));
    }

    // ---- Drawing ----------------------------------------------------------

    public override void Draw(Canvas c)
    {
        c.Fill(0, 0, FieldW, ArcadeContext.Height, new Color(4, 4, 14));

        // Stars.
        var stars = new Random(3);
        // A fixed seed re-creates the same 70 star positions on every frame. Each star is lit for
        // half a second out of every 3.5 s, staggered by its index.
        for (int i = 0; i < 70; i++)
        {
            int x = stars.Next(FieldW), y = stars.Next(ArcadeContext.Height);
            bool twinkle = ((int)(_clock * 2 + i) % 7) == 0;
            c.Fill(x, y, 1, 1, twinkle ? Color.White : new Color(60, 60, 100));
        }

        // Ground, and the line your field of fire ends at.
        c.Fill(0, 256, FieldW, 1, new Color(90, 255, 120));
        c.Fill(0, 238, FieldW, 1, new Color(255, 70, 70) * 0.25f);

        // Shields.
        foreach (var s in _shields)
        for (int y = 0; y < s.H; y++)
        for (int x = 0; x < s.W; x++)
            if (s.Solid[x, y])
                c.Fill((int)s.X + x, (int)s.Y + y, 1, 1, new Color(90, 255, 120));

        // Formation.
        for (int col = 0; col < InvaderRules.Columns; col++)
        for (int row = 0; row < InvaderRules.Rows; row++)
        {
            if (!_alive[col, row]) continue;
            // Row 0 uses the cog sprites, rows 1 and 2 the wheels and the rest the helmets; the
            // frame flag from StepFormation chooses 1 or 2.
            string key = row == 0 ? "cog" : row <= 2 ? "wheel" : "helmet";
            c.Batch.Draw(_tex[key + (_frame ? "2" : "1")], new Vector2(MathF.Round(InvaderX(col)), MathF.Round(InvaderY(row))),
                Color.White);
        }

        if (!float.IsNaN(_ufoX))
            c.Batch.Draw(_tex["ufo"], new Vector2(MathF.Round(_ufoX), 22), Color.White);

        // Bullets.
        foreach (var b in _bullets)
        {
            // Enemy bullets zig-zag as two 1×2 segments that swap sides every 0.05 s.
            if (b.Enemy)
            {
                // Squiggles downwards.
                int j = (int)(_clock * 20) % 2;
                c.Fill((int)b.X + j, (int)b.Y, 1, 2, new Color(255, 120, 120));
                c.Fill((int)b.X + 1 - j, (int)b.Y + 2, 1, 2, new Color(255, 120, 120));
            }
            else
                c.Fill((int)b.X, (int)b.Y, 1, 4, _overdriveLeft > 0 ? Palette.Accent : Color.White);
        }

        // The ship.
        if (_state is not (State.Dead or State.GameOver) || (_state == State.Dead && (int)(_clock * 8) % 2 == 0 && _timer < 0.6f))
            c.Batch.Draw(_tex["ship"], new Vector2(MathF.Round(_shipX - 6), 248),
                _overdriveLeft > 0 && (int)(_clock * 10) % 2 == 0 ? Palette.Accent : Color.White);

        // Each blast is eight 2×2 dots on a ring that grows from radius 2 to 11 over its 0.35 s
        // life while fading out.
        foreach (var bl in _blasts)
        {
            float life = (_clock - bl.Born) / 0.35f;
            for (int i = 0; i < 8; i++)
            {
                float a = i * MathHelper.TwoPi / 8;
                var p = bl.At + new Vector2(MathF.Cos(a), MathF.Sin(a)) * (2 + life * 9);
                c.Fill((int)p.X, (int)p.Y, 2, 2, bl.Color * (1 - life));
            }
        }

        // Popups rise 14 pixels per second from where they spawned.
        foreach (var pu in _popups)
            c.TextShadowCentered(pu.Text, (int)pu.At.X, (int)(pu.At.Y - (_clock - pu.Born) * 14),
                Palette.Accent, 1);
    }

    /// <summary>
    /// Draws a centred banner in the field: its width is the wider text plus 40 pixels, and its
    /// height is 30, or 44 with a subtitle line.
    /// </summary>
    private static void FieldFlash(UiCanvas ui, string title, string? line, Color colour)
    {
        float cx = FieldW / 2f;
        float w = Math.Max(ui.Measure(title, 16, UiWeight.Bold),
            line == null ? 0 : ui.Measure(line, 8f, UiWeight.SemiBold)) + 40f;
        float h = line == null ? 30f : 44f;
        float y = 112;
        HudUi.Panel(ui, cx - w / 2, y, w, h, 10f);
        ui.Fill(cx - w / 2 + 10f, y, w - 20f, 2.5f, colour);
        ui.Text(title, cx, y + 6, 16f, Color.Lerp(Color.White, colour, 0.3f), UiWeight.Bold, UiAlign.Center);
        if (line != null)
            ui.Text(line, cx, y + 28, 8f, UiColors.TextDim, UiWeight.SemiBold, UiAlign.Center);
    }

    public override void DrawUi(UiCanvas ui)
    {
        if (!settings.AutoPilot)
            HudUi.SteerButtons(ui, Field, _steerShown);

        // Banners show only during Ready, WaveClear and GameOver.
        switch (_state)
        {
            case State.Ready: FieldFlash(ui, $"WAVE {_wave}",
                DemoPower ? ScreenControls.DemoHint(Ctx) : "PEDAL TO FIRE - STEER LEFT/RIGHT", UiColors.Accent); break;
            case State.WaveClear: FieldFlash(ui, "WAVE CLEARED!", null, UiColors.Good); break;
            case State.GameOver: FieldFlash(ui, "GAME OVER", null, UiColors.Bad); break;
        }

        // ---- The side panel ----
        HudUi.SidePanel(ui, FieldW);
        float px = PanelX + 5, gap = 5f, pw = 118f;
        // sy walks down the panel, advanced by the height the rider panel returns.
        float sy = gap;

        sy += HudUi.RiderPanel(ui, px, sy, pw, _watts, settings.Ftp, _power, Ctx.Hub.CadenceRpm, $"GEAR {_gears.Gear}") + gap;

        // ---- The game ----
        float iw = pw - 14, cx = px + 7;
        HudUi.Panel(ui, px, sy, pw, 108f);
        // y advances by fixed offsets and by the heights that HudUi.Stat and HudUi.Meter return.
        float y = sy + 6;
        ui.Text($"WAVE {_wave}", cx, y, 7f, UiColors.TextDim, UiWeight.Bold);
        // The high score shown is the better of the stored one and the current score.
        ui.Text($"HI {Math.Max(_score, InvaderSettings.HighScore(Ctx.Settings))}", cx + iw, y,
            7f, UiColors.TextFaint, UiWeight.Bold, UiAlign.Right);
        y += 10;
        ui.Text($"{_score}", cx, y, 18f, UiColors.Accent, UiWeight.Bold);
        ui.Text("SCORE", cx + iw, y + 8, 6.5f, UiColors.TextDim, UiWeight.Bold, UiAlign.Right);
        y += 24;

        if (Endless)
            ui.Text("LIVES: ENDLESS", cx, y, 7f, UiColors.Text, UiWeight.Bold);
        else
        {
            ui.Text("LIVES", cx, y, 7f, UiColors.TextDim, UiWeight.Bold);
            // One icon per remaining life, drawn right to left 12 pixels apart.
            for (int i = 0; i < _lives; i++)
                ui.Round(cx + iw - 9 - i * 12, y, 9f, 7f, 2f, UiColors.Live); // a ship icon
        }

        y += 12;
        double rate = InvaderRules.FireRate(Fraction);
        y += HudUi.Stat(ui, cx, y, iw, "FIRE", $"{rate:0.0}/S", rate > 0 ? UiColors.Good : UiColors.Bad);
        // The meter shows the fire rate as a fraction of MaxShots.
        y += HudUi.Meter(ui, cx, y, iw, (float)(rate / InvaderRules.MaxShots), UiColors.Good);

        bool over = _overdriveLeft > 0;
        y += HudUi.Stat(ui, cx, y, iw, "OVERDRIVE",
            over ? $"{_overdriveLeft:0.0}S" : ">120% FTP",
            over ? UiColors.Accent : UiColors.TextDim);
        // During overdrive the bar shows the time remaining, otherwise the charge.
        float om = over ? _overdriveLeft / InvaderRules.OverdriveLength : _overdriveMeter;
        y += HudUi.Meter(ui, cx, y, iw, om, over && (int)(_clock * 8) % 2 == 0 ? Color.White : UiColors.Accent);

        // Hit rate counts UFO and invader hits against every bullet fired, spread shots included.
        HudUi.Stat(ui, cx, y, iw, "HIT RATE", _shots > 0 ? $"{100.0 * _hits / _shots:0}%" : "-");

        HudUi.PanelFooter(ui, Ctx, PanelX, DemoPower ? _demoControl : null, _demoWatts,
            settings.AutoPilot ? "AUTO-PILOT ON" : Ctx.TouchFirst ? "STEER: BUTTONS/BARS" : "← → / BARS = STEER",
            settings.AutoPilot);
    }
}

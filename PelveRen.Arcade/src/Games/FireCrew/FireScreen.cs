/*
 * Runs a cooperative firefighting level. The rider's pedalling, through
 * FireRules.WaterSpeed(Fraction), sets the speed of the water, and the partner, or AutoAim, sets
 * the cannon's angle. Each UpdateGame tick steps a state machine. While Playing it emits water
 * particles, grows and spreads the fire values in the shared _fire grid, moves trapped people
 * toward being saved or lost, and checks for a cleared or burned-down building. UpdateParticles
 * moves the water, and HitWater turns drops that land on burning windows into lower fire values.
 * StartLevel rebuilds _fire, _people, _floors and the building texture for each level, and every
 * draw method reads that same state. TraceArc replays the particle motion for the aim preview and
 * for the pressure warning.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using PelveRen.Arcade.Engine;
using PelveRen.Arcade.Games.Coop;
using PelveRen.Arcade.Hud;

namespace PelveRen.Arcade.Games.FireCrew;

// A burning building of five columns. The rider's pedalling sets the water
// pressure of the fire engine's cannon and the partner aims it, either by
// clicking a window or with the shifters. People trapped inside are saved once
// the fire around them is out, and lost if their window burns too long. Fire
// spreads to neighbouring windows, more readily upward and faster each level.
// The building is lost when too much of it has burned, and the team has
// TeamLives buildings.
public sealed class FireScreen : CoopGameScreen
{
    /// <summary>
    /// Only the Playing state reports running; Intro, the end cards and GameOver all report false.
    /// </summary>
    protected override bool Running => _state == State.Playing;
    protected override bool DemoKeysLeftRight => true;
    protected override bool ShiftersSteer => true;

    /// <summary>
    /// Flow: Intro, then Playing, then Cleared or Lost, which each go back to Intro through
    /// StartLevel; GameOver ends in EndGame.
    /// </summary>
    private enum State { Intro, Playing, Cleared, Lost, GameOver }
    private enum Kind { Water, Flame, Smoke, Steam, Splash }

    /// <summary>
    /// Life counts down to removal, and MaxLife turns it into an age fraction for colouring; Kind
    /// selects both the motion rule and the colour.
    /// </summary>
    private sealed class Particle
    {
        public Vector2 Pos, Vel;
        public float Life, MaxLife, Size;
        public Kind Kind;
    }

    /// <summary>
    /// Danger adds up the seconds spent in a window at 0.85 fire or more and never drops; the
    /// person is lost at 3. Safe adds up the seconds while reachable and resets to 0 otherwise; the
    /// person is saved at 1.5.
    /// </summary>
    private sealed class Person
    {
        public int Col, Floor;
        public float Danger, Safe;
        public Color Shirt;
    }

    /// <summary>
    /// Born is the Clock value at creation; the popup rises 14 px per second and is removed after
    /// 1.2 seconds.
    /// </summary>
    private sealed record Popup(string Text, Vector2 At, float Born, Color Color);

    // Region arithmetic lives in FireRules (unit-tested); screen-space maths here.
    private float WaterSpeed => FireRules.WaterSpeed(Fraction);
    /// <summary>
    /// Top edge of the building on screen: one CellH per floor above Ground, plus 8 px for the roof
    /// coping. It changes whenever _floors changes.
    /// </summary>
    private int BuildingTop => FireRules.Ground - _floors * FireRules.CellH - 8;

    /// <summary>
    /// Seed reseeds the lit-window pattern on every frame, so each tower's lights stay in place.
    /// </summary>
    private readonly record struct Tower(int X, int W, int H, Color Color, int Seed);

    private Texture2D? _building;
    private State _state;
    /// <summary>
    /// Fire intensity per [column, floor], with floor 0 at street level; 0 or less means out, and
    /// growth clamps it at 1. StartLevel replaces the array with one sized to the level's floor
    /// count.
    /// </summary>
    private float[,] _fire = new float[FireRules.Cols, 6];
    private int _floors;
    /// <summary>
    /// Countdown in seconds, used by Intro, Cleared, Lost and GameOver.
    /// </summary>
    private float _timer = 3f;
    private int _level = 1;
    /// <summary>
    /// Cannon elevation in degrees above horizontal; the manual aiming branch clamps it to 5–88.
    /// </summary>
    private float _angle = 40f;
    /// <summary>
    /// Carries fractional particles between frames, so the emission rate does not depend on the
    /// frame rate.
    /// </summary>
    private float _emit;
    /// <summary>
    /// Window chosen by a click; null while steering with shifters or pointing freely.
    /// </summary>
    private Point? _target;
    /// <summary>
    /// Seconds of manual control left before the computer partner takes over; any shifter input
    /// resets it to 3.
    /// </summary>
    private float _riderAiming;
    /// <summary>
    /// Horizontal acceleration in px/s² added to water, and scaled into flame and smoke drift; its
    /// sign gives the direction.
    /// </summary>
    private float _wind;
    /// <summary>
    /// Building loss, which ends the level at 1.0.
    /// </summary>
    private double _damage;
    private int _score, _saved, _lost, _buildingsLost, _extinguished;

    private readonly List<Particle> _particles = new();
    private readonly List<Person> _people = new();
    private readonly List<Popup> _popups = new();
    private readonly List<Tower> _skyline = new();

    public FireScreen(CoopSettings settings) : base(settings) { }

    protected override void Start()
    {
        // A fixed seed gives the same skyline on every run. Towers start at -10 so the left edge
        // is covered, and x moves on 18–39 px each time, so wide towers overlap.
        var rng = new Random(5);
        for (int x = -10; x < ArcadeContext.Width;)
        {
            int w = 16 + rng.Next(26), h = 40 + rng.Next(90);
            _skyline.Add(new Tower(x, w, h,
                rng.Next(2) == 0 ? new Color(22, 20, 48) : new Color(30, 26, 60), rng.Next()));
            x += 18 + rng.Next(22);
        }
        StartLevel();
    }

    public override void OnExit()
    {
        // Besides the base exit work, the building texture created by RenderBuilding is released
        // here.
        base.OnExit();
        _building?.Dispose();
    }

    private void StartLevel()
    {
        var rng = Ctx.Random;
        // Clears any window chosen in the previous level before the grid is resized.
        _target = null;
        _floors = FireRules.Floors(_level);
        _fire = new float[FireRules.Cols, _floors];
        _people.Clear();
        _particles.Clear();
        _damage = 0;
        // Wind starts at level 3 with a random sign and a size of 12 + 4·level; for example, level
        // 3 gives ±24 and level 5 gives ±32.
        _wind = _level >= 3 ? (rng.Next(2) == 0 ? -1 : 1) * (12 + 4 * _level) : 0;

        // Number of seed fires: 2 + level, capped at half the cells. Level 1 gives 3. A random
        // cell can be picked twice, which leaves fewer distinct fires, and each starts at
        // 0.35–0.65.
        int starts = Math.Min(2 + _level, FireRules.Cols * _floors / 2);
        for (int i = 0; i < starts; i++)
            _fire[rng.Next(FireRules.Cols), rng.Next(_floors)] = 0.35f + 0.3f * (float)rng.NextDouble();

        // Trapped people: 1 + level/2 in integer division, capped at 4. Levels 1, 2 and 6 give 1,
        // 2 and 4.
        int trapped = Math.Min(1 + _level / 2, 4);
        for (int i = 0; i < trapped; i++)
        {
            // A person may only start in an unlit window that touches a burning one and holds
            // nobody else, so everyone begins next to a fire.
            var free = Cells()
                .Where(c => _fire[c.X, c.Y] == 0 && Neighbors(c.X, c.Y).Any(n => _fire[n.X, n.Y] > 0)
                            && !_people.Any(p => p.Col == c.X && p.Floor == c.Y))
                .ToList();
            // With no qualifying window left, fewer people are placed than the count asked for.
            if (free.Count == 0)
                break;
            var c = free[rng.Next(free.Count)];
            var shirts = new[]
            {
                new Color(80, 160, 255), new Color(255, 220, 80), new Color(120, 230, 120),
                new Color(240, 130, 220),
            };
            _people.Add(new Person { Col = c.X, Floor = c.Y, Shirt = shirts[rng.Next(shirts.Length)] });
        }

        // The texture is rebuilt each level because its height depends on _floors and its brick
        // noise on _level.
        _building?.Dispose();
        _building = RenderBuilding();

        _state = State.Intro;
        _timer = 3f;
    }

    /// <summary>
    /// Yields every cell column by column; Point.X is the column and Point.Y is the floor.
    /// </summary>
    private IEnumerable<Point> Cells()
    {
        for (int c = 0; c < FireRules.Cols; c++)
            for (int f = 0; f < _floors; f++)
                yield return new Point(c, f);
    }

    /// <summary>
    /// Up to four orthogonal neighbours, clipped at the grid edges; corner cells get two.
    /// </summary>
    private IEnumerable<Point> Neighbors(int c, int f)
    {
        if (c > 0) yield return new Point(c - 1, f);
        if (c < FireRules.Cols - 1) yield return new Point(c + 1, f);
        if (f > 0) yield return new Point(c, f - 1);
        if (f < _floors - 1) yield return new Point(c, f + 1);
    }

    /// <summary>
    /// A 30×20 pane inset 8 px into its cell. Floor 0 sits just above Ground, and higher floors
    /// have smaller Y.
    /// </summary>
    private static Rectangle Window(int col, int floor) =>
        new(FireRules.BuildingLeft + col * FireRules.CellW + 8, FireRules.Ground - (floor + 1) * FireRules.CellH + 8, 30, 20);

    protected override void UpdateGame(float dt)
    {
        switch (_state)
        {
            case State.Intro:
                Aim(dt);
                // Aiming already works during the intro countdown, but no water flows until
                // Playing.
                if ((_timer -= dt) <= 0) _state = State.Playing;
                break;
            case State.Playing:
                Aim(dt);
                Spray(dt);
                UpdateFires(dt);
                UpdatePeople(dt);
                CheckEnd();
                break;
            case State.Cleared:
            case State.Lost:
                if ((_timer -= dt) <= 0)
                {
                    // Only a cleared building advances the level; a lost one replays the same
                    // level number with a newly randomised layout.
                    if (_state == State.Cleared) _level++;
                    LevelFinished();
                    StartLevel();
                }
                break;
            case State.GameOver:
                if ((_timer -= dt) <= 0) EndGame();
                break;
        }

        // Particles and popups keep moving in every state, so streams and smoke settle while the
        // cards show.
        UpdateParticles(dt);
        _popups.RemoveAll(p => Clock - p.Born > 1.2f);
    }

    // The partner aims by clicking a window (the cannon then swings onto it),
    // clicking elsewhere to point straight there, or holding the shifters. A
    // computer partner takes over after three seconds without steering.
    private void Aim(float dt)
    {
        var i = Ctx.Input;
        // Partner steering input plus the shift keys; a positive value raises the cannon.
        float shift = PartnerY + (i.Held(InputAction.ShiftUp) ? 1 : 0) - (i.Held(InputAction.ShiftDown) ? 1 : 0);
        if (shift != 0)
            _riderAiming = 3f;
        // Once the 3-second window runs out, AutoAim replaces all manual input, pointer clicks
        // included, until the next shifter input.
        if (Team.ComputerPartner && (_riderAiming -= dt) <= 0)
            AutoAim(dt);
        else
        {
        // A click on a window sets a target. A click anywhere else points the barrel straight at
        // the pointer, and the Math.Max keeps the horizontal distance at least 1, so a point
        // behind the nozzle gives a steep angle, not a backward one.
        if (i.PointerDown && !PointerOnHud)
        {
            var w = WindowAt(i.Pointer);
            if (w is Point p)
                _target = p;
            else
            {
                _target = null;
                _angle = MathHelper.ToDegrees(MathF.Atan2(FireRules.NozzleY - i.Pointer.Y, Math.Max(1f, i.Pointer.X - FireRules.NozzleX)));
            }
        }
        // Shifters cancel any target and turn the cannon at 45° per second.
        if (shift != 0)
        {
            _target = null;
            _angle += shift * 45f * dt;
        }
        else if (_target is Point q)
        {
            // Swings toward the solved angle at up to 120° per second; when the window is out of
            // reach it heads for 45° instead.
            float want = AngleTo(Window(q.X, q.Y).Center.ToVector2()) ?? 45f;
            _angle += Math.Clamp(want - _angle, -120f * dt, 120f * dt);
        }
        _angle = Math.Clamp(_angle, 5f, 88f);
        }
    }

    private Point? WindowAt(Vector2 p)
    {
        // Floor rather than a cast, so points left of or below the building give negative indices
        // and return null instead of truncating to cell 0.
        int col = (int)MathF.Floor((p.X - FireRules.BuildingLeft) / FireRules.CellW);
        int floor = (int)MathF.Floor((FireRules.Ground - p.Y) / FireRules.CellH);
        if (col < 0 || col >= FireRules.Cols || floor < 0 || floor >= _floors)
            return null;
        return new Point(col, floor);
    }

    // The flatter of the two arcs that lands on the target at the current
    // pressure, or null when the stream cannot reach it.
    private float? AngleTo(Vector2 target)
    {
        // Solves the projectile equation for the lower root: tan θ = (v² − √(v⁴ − g(g·dx² +
        // 2·dy·v²))) / (g·dx), with dy measured upward because screen Y grows downward. Wind is
        // not included. For example, with g = 300, v = 400, dx = 200 and dy = 100, the square root
        // is about 111355, giving 0.81, or roughly 39°.
        float dx = target.X - FireRules.NozzleX;
        float dy = FireRules.NozzleY - target.Y;
        // Speed is floored at 1, so zero pressure still yields a definite result, normally null.
        float v = Math.Max(WaterSpeed, 1f);
        const float g = FireRules.Gravity;
        float v2 = v * v;
        float disc = v2 * v2 - g * (g * dx * dx + 2 * dy * v2);
        if (disc < 0)
            return null;
        return MathHelper.ToDegrees(MathF.Atan((v2 - MathF.Sqrt(disc)) / (g * dx)));
    }

    // The computer partner: aim at the fiercest fire next to a trapped person,
    // otherwise at the fiercest fire.
    private void AutoAim(float dt)
    {
        // Burning cells sorted first by whether they are within one step of a person (their own
        // window counts), then by intensity; the first one is the target.
        var targets = Cells().Where(c => _fire[c.X, c.Y] > 0)
            .OrderByDescending(c => _people.Any(p => Math.Abs(p.Col - c.X) + Math.Abs(p.Floor - c.Y) <= 1) ? 1 : 0)
            .ThenByDescending(c => _fire[c.X, c.Y])
            .ToList();
        // With nothing burning, the angle stays where it is.
        if (targets.Count == 0)
            return;
        float want = AngleTo(Window(targets[0].X, targets[0].Y).Center.ToVector2()) ?? 45f;
        // Turns at 70° per second, slower than the manual 120, and does not apply the 5–88 clamp.
        _angle += Math.Clamp(want - _angle, -70f * dt, 70f * dt);
    }

    private void Spray(float dt)
    {
        float speed = WaterSpeed;
        // With no pressure, nothing is emitted, and _emit does not build up a backlog.
        if (speed <= 0)
            return;

        _emit += dt * FireRules.ParticlesPerSecond;
        while (_emit >= 1f)
        {
            _emit -= 1f;
            // Each drop gets ±1.5° of spread and 97–103% of the set speed, and starts 6 px along
            // the barrel.
            float a = MathHelper.ToRadians(_angle + ((float)Ctx.Random.NextDouble() - 0.5f) * 3f);
            float v = speed * (0.97f + 0.06f * (float)Ctx.Random.NextDouble());
            var fwd = new Vector2(MathF.Cos(a), -MathF.Sin(a));
            _particles.Add(new Particle
            {
                Kind = Kind.Water, Pos = new Vector2(FireRules.NozzleX, FireRules.NozzleY) + fwd * 6f, Vel = fwd * v,
                Life = 4f, MaxLife = 4f, Size = 2f
            });
        }
    }

    private void UpdateFires(float dt)
    {
        // Growth per second and spread chance both rise with level; level 1 gives 0.05 and 0.12.
        float rate = 0.04f + 0.01f * _level;
        float spreadAt = 0.10f + 0.02f * _level;
        var rng = Ctx.Random;
        double burning = 0;

        // Cells lit during this pass that come later in the order also grow on this same tick.
        foreach (var c in Cells().ToList())
        {
            ref float f = ref _fire[c.X, c.Y];
            if (f <= 0) continue;
            f = Math.Min(1f, f + rate * dt);
            burning += f;

            // Only fires above 0.6 spread. Upward neighbours (higher floor) are weighted 1.6 and
            // the others 0.7, so at level 1 the upward chance is about 0.19 per second for each
            // unlit neighbour. New fires start at 0.15.
            if (f > 0.6f)
                foreach (var n in Neighbors(c.X, c.Y))
                    if (_fire[n.X, n.Y] <= 0 && rng.NextDouble() < spreadAt * dt * (n.Y > c.Y ? 1.6 : 0.7))
                        _fire[n.X, n.Y] = 0.15f;

            var w = Window(c.X, c.Y);
            // Flames at about 56·f per second and smoke at 7·f per second, as chances per frame,
            // so each kind adds at most one particle per window per frame.
            if (rng.NextDouble() < 28f * f * dt * 2)
                _particles.Add(new Particle
                {
                    Kind = Kind.Flame,
                    Pos = new(w.X + 3 + (float)rng.NextDouble() * (w.Width - 6), w.Bottom - 2),
                    Vel = new(((float)rng.NextDouble() - 0.5f) * 16f + _wind * 0.2f, -35f - 35f * (float)rng.NextDouble()),
                    Life = 0.5f + 0.4f * (float)rng.NextDouble(), MaxLife = 0.9f, Size = 2 + rng.Next(2)
                });
            if (rng.NextDouble() < 7f * f * dt)
                _particles.Add(new Particle
                {
                    Kind = Kind.Smoke,
                    Pos = new(w.X + (float)rng.NextDouble() * w.Width, w.Y),
                    Vel = new(_wind * 0.5f + ((float)rng.NextDouble() - 0.5f) * 8f,
                        -14f - 10f * (float)rng.NextDouble()),
                    Life = 2.5f, MaxLife = 2.5f, Size = 3f
                });
        }

        // The building takes damage in proportion to how much of it is burning.
        _damage += 0.005 * burning * dt;
    }

    private void UpdatePeople(float dt)
    {
        // Iterates a copy because people are removed inside the loop.
        foreach (var p in _people.ToList())
        {
            if (_fire[p.Col, p.Floor] >= 0.85f)
                p.Danger += dt;

            // A person is safe once their own window is out and every window
            // around it has died down.
            bool reachable = _fire[p.Col, p.Floor] <= 0
                && Neighbors(p.Col, p.Floor).All(n => _fire[n.X, n.Y] < 0.25f);
            // Safe time only builds up over an unbroken stretch; a neighbour flaring back to 0.25
            // resets it.
            p.Safe = reachable ? p.Safe + dt : 0;

            var w = Window(p.Col, p.Floor);
            // Saving is checked before losing, so someone who reaches both thresholds on the same
            // tick counts as saved.
            if (p.Safe >= 1.5f)
            {
                _people.Remove(p);
                _saved++;
                AddScore(500, new Vector2(w.Center.X, w.Y - 4), Palette.Good, "SAVED!");
                Ctx.Sfx.Play("finish");
            }
            else if (p.Danger >= 3f)
            {
                _people.Remove(p);
                _lost++;
                _popups.Add(new Popup("OH NO!", new Vector2(w.Center.X, w.Y - 4), Clock, Palette.Bad));
                Ctx.Sfx.Play("hit");
            }
        }
    }

    private void CheckEnd()
    {
        // Loss is checked first, so a building that burns down on the tick its last fire goes out
        // still counts as lost.
        if (_damage >= 1.0)
        {
            _buildingsLost++;
            _state = _buildingsLost >= TeamLives ? State.GameOver : State.Lost;
            LifeLost();
            _timer = 3.5f;
            Ctx.Sfx.Play("hit");
        }
        else if (_people.Count == 0 && Cells().All(c => _fire[c.X, c.Y] <= 0))
        {
            // Bonus scales with the undamaged share; for example, damage 0.25 gives 750.
            int bonus = (int)((1.0 - _damage) * 1000);
            AddScore(bonus, new Vector2(353, BuildingTop - 10), Palette.Accent, $"BONUS +{bonus}");
            _state = State.Cleared;
            _timer = 3.5f;
            Ctx.Sfx.Play("finish");
        }
    }

    private void UpdateParticles(float dt)
    {
        var rng = Ctx.Random;
        // HitWater adds steam and splash while _particles is being enumerated, so new particles
        // collect here and are appended after the loop.
        var spawned = new List<Particle>();
        foreach (var p in _particles)
        {
            p.Life -= dt;
            p.Pos += p.Vel * dt;
            // Water feels gravity and wind, splash feels gravity only, smoke grows by 2.5 px per
            // second, flame accelerates upward, and steam drifts at a constant velocity.
            switch (p.Kind)
            {
                case Kind.Water:
                    p.Vel.Y += FireRules.Gravity * dt;
                    p.Vel.X += _wind * dt;
                    HitWater(p, spawned, rng);
                    break;
                case Kind.Splash:
                    p.Vel.Y += FireRules.Gravity * dt;
                    break;
                case Kind.Smoke:
                    p.Size += dt * 2.5f;
                    break;
                case Kind.Flame:
                    p.Vel.Y -= 20f * dt;
                    break;
            }
        }
        _particles.AddRange(spawned);
        // Particles also go once they pass x 490 or rise above y −20.
        _particles.RemoveAll(p => p.Life <= 0 || p.Pos.X > 490 || p.Pos.Y < -20);
    }

    private void HitWater(Particle p, List<Particle> spawned, Random rng)
    {
        void Splash(Vector2 at, int count, Color? _ = null)
        {
            for (int j = 0; j < count; j++)
                spawned.Add(new Particle
                {
                    Kind = Kind.Splash, Pos = at,
                    Vel = new(((float)rng.NextDouble() - 0.5f) * 70f,
                        -30f - 50f * (float)rng.NextDouble()),
                    Life = 0.35f, MaxLife = 0.35f, Size = 1
                });
        }

        // Drops that reach the street die there, splashing one time in three.
        if (p.Pos.Y >= FireRules.Ground)
        {
            p.Life = 0;
            if (rng.Next(3) == 0) Splash(new Vector2(p.Pos.X, FireRules.Ground), 1);
            return;
        }
        // Drops outside the building box, or over bare wall or an unlit window below, are not
        // consumed and keep flying.
        if (p.Pos.X < FireRules.BuildingLeft || p.Pos.Y < BuildingTop)
            return;
        int col = (int)((p.Pos.X - FireRules.BuildingLeft) / FireRules.CellW);
        int floor = (int)((FireRules.Ground - p.Pos.Y) / FireRules.CellH);
        if (col < 0 || col >= FireRules.Cols || floor < 0 || floor >= _floors)
            return;
        var w = Window(col, floor);
        // Panes are enlarged by 3 px on each side, so near misses still count.
        w.Inflate(3, 3);
        if (!w.Contains(p.Pos.ToPoint()))
            return;
        ref float f = ref _fire[col, floor];
        // Drops are consumed only by burning windows, so an extinguished window stops absorbing
        // water.
        if (f <= 0) return;
        p.Life = 0;
        f -= FireRules.WaterPerDrop;
        if (rng.Next(3) == 0)
            spawned.Add(new Particle
            {
                Kind = Kind.Steam, Pos = p.Pos,
                Vel = new(((float)rng.NextDouble() - 0.5f) * 20f, -25f - 20f * (float)rng.NextDouble()),
                Life = 0.9f, MaxLife = 0.9f, Size = 2
            });
        // Clamping to 0 means the next drop returns early at the unlit check above, so each fire
        // is scored and counted once.
        if (f <= 0)
        {
            f = 0;
            _extinguished++;
            AddScore(50, new Vector2(w.Center.X, w.Y), Palette.Cool, null);
            Ctx.Sfx.Play("coin", 0.6f);
            for (int j = 0; j < 12; j++)
                spawned.Add(new Particle
                {
                    Kind = Kind.Steam, Pos = new(w.Center.X, w.Center.Y),
                    Vel = new(((float)rng.NextDouble() - 0.5f) * 40f, -20f - 40f * (float)rng.NextDouble()),
                    Life = 1.2f, MaxLife = 1.2f, Size = 3
                });
        }
    }

    /// <summary>
    /// With no text, the popup shows "+points".
    /// </summary>
    private void AddScore(int points, Vector2 at, Color color, string? text)
    {
        _score += points;
        _popups.Add(new Popup(text ?? $"+{points}", at, Clock, color));
    }

    protected override void EndGame()
    {
        // Levels cleared is _level − 1 because _level only rises on a clear; the factory lets the
        // results screen start a new game.
        Ctx.Screens.Replace(new CoopResultsScreen("FIRE CREW",
            new[] { $"SCORE {_score}", $"LEVELS CLEARED {_level - 1}   FIRES OUT {_extinguished}   PEOPLE SAVED {_saved}" },
            Team, () => new FireScreen(Settings), "fire", _score));
    }

    public override void Draw(Canvas c)
    {
        DrawBackground(c);

        // Drawn at x 234; RenderBuilding offsets each window by the same 234 so its frames line up
        // with the panes drawn in DrawWindows.
        if (_building is { } b)
            c.Batch.Draw(b, new Vector2(234, BuildingTop), Color.White);

        DrawWindows(c);
        DrawStreet(c);
        DrawTruck(c);
        DrawParticles(c);
        DrawAimArc(c);
        DrawTarget(c);

        foreach (var p in _popups)
            c.TextShadowCentered(p.Text, (int)p.At.X, (int)(p.At.Y - (Clock - p.Born) * 14f), p.Color);
    }

    private void DrawBackground(Canvas c)
    {
        // Night sky with a low smoky horizon.
        var night = new Color(8, 8, 30);
        var dawn = new Color(60, 30, 80);
        // Sky gradient in 4 px bands from night at the top toward dawn near the street.
        for (int y = 0; y < FireRules.Ground; y += 4)
            c.Fill(0, y, ArcadeContext.Width, 4, Color.Lerp(night, dawn, y / 236f));

        // Reseeding every frame keeps the stars in the same places; only their twinkle depends on
        // Clock.
        var rng = new Random(9);
        for (int i = 0; i < 60; i++)
        {
            int x = rng.Next(ArcadeContext.Width), y = rng.Next(140);
            // A star shows white when (Clock·1.5 + i) mod 9 is 0, so stars take turns being
            // bright.
            c.Fill(x, y, 1, 1, (int)(Clock * 1.5 + i) % 9 == 0 ? Color.White : new Color(140, 140, 190));
        }
        // Moon with a faint glow.
        for (int r = 16; r >= 8; r -= 4)
            FillCircle(c, 60, 44, r, new Color(255, 250, 220) * (r == 8 ? 1f : 0.06f));
        // A small darker spot on the moon, drawn over the glow rings of radius 16 and 12 at 6% and
        // the full disc of radius 8.
        FillCircle(c, 57, 42, 2, new Color(220, 215, 190));

        // Distant skyline.
        foreach (var t in _skyline)
        {
            int bt = FireRules.Ground - t.H;
            c.Fill(t.X, bt, t.W, t.H, t.Color);
            // Reseeded from the tower's Seed so the same windows stay lit on every frame.
            var wr = new Random(t.Seed);
            for (int y = bt + 4; y < 232; y += 6)
                for (int x = t.X + 3; x < t.X + t.W - 3; x += 5)
                    if (wr.Next(5) == 0)
                        c.Fill(x, y, 2, 2, new Color(255, 220, 120) * 0.7f);
        }
    }

    private void DrawWindows(Canvas c)
    {
        foreach (var cell in Cells())
        {
            var w = Window(cell.X, cell.Y);
            float f = _fire[cell.X, cell.Y];
            if (f > 0)
            {
                // Three glow rectangles, each 5×4 px larger than the one inside it, at 6%·f alpha;
                // where they overlap the glow builds up toward the pane.
                for (int i = 3; i >= 1; i--)
                {
                    var g = w;
                    g.Inflate(i * 5, i * 4);
                    c.Fill(g.X, g.Y, g.Width, g.Height, new Color(255, 120, 30) * (0.06f * f));
                }
                // Flicker runs from 0.5 to 1.0, with the phase offset by cell so neighbouring
                // windows do not pulse together.
                float flicker = 0.75f + 0.25f * MathF.Sin(Clock * 17f + cell.X * 3 + cell.Y);
                c.Fill(w.X, w.Y, w.Width, w.Height,
                    Color.Lerp(new Color(120, 30, 10), new Color(255, 170, 40), f * flicker));
                c.Fill(w.X, w.Bottom - 6, w.Width, 6,
                    Color.Lerp(new Color(255, 120, 20), new Color(255, 240, 150), f * flicker));
            }
            else
                c.Fill(w.X, w.Y, w.Width, w.Height, new Color(28, 34, 60));
        }

        foreach (var p in _people)
        {
            var w = Window(p.Col, p.Floor);
            int ox = w.Center.X - 3, oy = w.Bottom - 12;
            // The raised arm switches pose every 0.2 seconds.
            bool wave = (int)(Clock * 5) % 2 == 0;
            c.Fill(ox + 1, oy, 4, 4, new Color(240, 190, 140));
            c.Fill(ox, oy + 4, 6, 6, p.Shirt);
            c.Fill(wave ? ox - 3 : ox - 2, wave ? oy - 2 : oy + 1, 2, 4, new Color(240, 190, 140));
            c.Fill(ox + 6, oy + 4, 2, 3, new Color(240, 190, 140));
            // HELP! flashes once a person has begun taking danger time.
            if (p.Danger > 0 && (int)(Clock * 8) % 2 == 0)
                c.TextCentered("HELP!", w.Center.X, w.Y - 9, Palette.Bad, 1);
        }
    }

    private void DrawStreet(Canvas c)
    {
        c.Fill(0, FireRules.Ground, ArcadeContext.Width, 34, new Color(40, 40, 50));
        c.Fill(0, FireRules.Ground, ArcadeContext.Width, 2, new Color(90, 90, 100));
        for (int x = 10; x < ArcadeContext.Width; x += 40)
            c.Fill(x, 254, 20, 2, new Color(200, 200, 120) * 0.6f);

        // Fire alarm box and the hose on the ground.
        c.Fill(140, 224, 7, 12, new Color(220, 40, 40));
        c.Fill(139, 223, 9, 3, new Color(240, 70, 70));
        c.Line(new Vector2(140, 231), new Vector2(110, 234), new Color(200, 180, 120), 2f);
    }

    private void DrawTruck(Canvas c)
    {
        // The truck is drawn at fixed pixel positions, with 206 as the top of its cab.
        int x = 6, y = 206;
        var red = new Color(210, 30, 30);
        c.Fill(x, y + 6, 96, 18, red);
        c.Fill(x + 70, y, 26, 24, red);
        c.Fill(x + 76, y + 3, 16, 9, new Color(150, 210, 240));
        c.Fill(x, y + 16, 96, 3, Color.White);
        for (int i = 0; i < 6; i++)                      // ladder along the top
            c.Fill(x + 6 + i * 10, y + 9, 6, 5, new Color(170, 20, 20));
        bool flash = (int)(Clock * 6) % 2 == 0;
        c.Fill(x + 74, y - 3, 8, 3, flash ? new Color(80, 150, 255) : new Color(30, 50, 120));
        c.Fill(x + 84, y - 3, 8, 3, flash ? new Color(30, 50, 120) : new Color(80, 150, 255));
        foreach (int wx in new[] { x + 14, x + 44, x + 80 })
        {
            FillCircle(c, wx, y + 25, 5, new Color(20, 20, 20));
            FillCircle(c, wx, y + 25, 2, new Color(150, 150, 150));
        }

        // The hose and its nozzle, pivoting on the hitch.
        c.Line(new Vector2(x + 8, y + 5), new Vector2(x + 66, y + 5), new Color(200, 200, 200), 1f);
        for (int i = x + 10; i < x + 66; i += 6)
            c.Fill(i, y + 3, 1, 3, new Color(200, 200, 200));

        // Hitch block; the barrel is a 10 px line from the nozzle along _angle.
        c.Fill(102, 200, 12, 6, new Color(90, 90, 100));
        float a = MathHelper.ToRadians(_angle);
        var dir = new Vector2(MathF.Cos(a), -MathF.Sin(a));
        var tip = new Vector2(FireRules.NozzleX, FireRules.NozzleY) + dir * 10f;
        c.Line(new Vector2(FireRules.NozzleX, FireRules.NozzleY), tip, new Color(220, 200, 80), 3f);
    }

    private void DrawParticles(Canvas c)
    {
        foreach (var p in _particles)
        {
            // Age fraction from 0 (new) to 1 (expired).
            float t = 1f - p.Life / p.MaxLife;
            Color col;
            switch (p.Kind)
            {
                case Kind.Water:
                    col = t < 0.02f ? Color.White : new Color(120, 190, 255);
                    break;
                case Kind.Splash:
                    col = new Color(170, 215, 255);
                    break;
                case Kind.Steam:
                    col = Color.White * (0.7f * (1f - t));
                    break;
                case Kind.Smoke:
                    col = new Color(70, 65, 75) * (0.6f * (1f - t));
                    break;
                // Flame: pale yellow to orange over the first 30% of life, then orange to dark red
                // while fading to 40%.
                default:
                    col = t < 0.3f
                        ? Color.Lerp(new Color(255, 250, 180), new Color(255, 170, 40), t / 0.3f)
                        : Color.Lerp(new Color(255, 120, 20), new Color(120, 20, 10), (t - 0.3f) / 0.7f)
                          * (1f - t * 0.6f);
                    break;
            }
            // Size is truncated to whole pixels and the square is centred on the position.
            int s = (int)p.Size;
            c.Fill((int)p.Pos.X - s / 2, (int)p.Pos.Y - s / 2, s, s, col);
        }
    }

    private void DrawTarget(Canvas c)
    {
        if (_target is not Point p || _state is not (State.Intro or State.Playing))
            return;
        // A target whose floor is outside the current grid is not drawn.
        if (p.Y >= _floors)
            return;
        var w = Window(p.X, p.Y);
        w.Inflate(4, 4);
        var col = (int)(Clock * 4) % 2 == 0 ? Palette.Cool : Color.White;
        c.Rect(w.X, w.Y, w.Width, w.Height, col);
        c.Rect(w.X - 1, w.Y - 1, w.Width + 2, w.Height + 2, col * 0.5f);
    }

    // The stream drawn as dots in the physics the particles follow, so the dot a
    // player aims at is the one that flies.
    private void DrawAimArc(Canvas c)
    {
        if (_state is not (State.Intro or State.Playing))
            return;
        float speed = WaterSpeed;
        // Dots are dimmed when there is no pressure; TraceArc still draws an arc by using a speed
        // of at least 60.
        var trace = TraceArc(dot => c.Fill((int)dot.X, (int)dot.Y, 1, 1,
            speed <= 0 ? Palette.TextDim * 0.5f : Color.White * 0.55f));
        if (speed > 0 && trace.Hits)
            c.Fill((int)trace.End.X - 2, (int)trace.End.Y - 2, 5, 5, Palette.Accent * 0.8f);
    }

    private (bool Hits, Vector2 End) TraceArc(Action<Vector2>? dot = null)
    {
        // Same stepping as UpdateParticles: the position moves with the old velocity, then gravity
        // and wind are applied, here in fixed 0.025 s steps for up to 1.75 seconds.
        float a = MathHelper.ToRadians(_angle);
        var pos = new Vector2(FireRules.NozzleX, FireRules.NozzleY);
        var vel = new Vector2(MathF.Cos(a), -MathF.Sin(a)) * Math.Max(WaterSpeed, 60f);
        for (int i = 0; i < 70; i++)
        {
            pos += vel * 0.025f;
            vel.Y += FireRules.Gravity * 0.025f;
            vel.X += _wind * 0.025f;
            // Touching the ground ends the trace as a miss.
            if (pos.Y >= FireRules.Ground)
                break;
            // A hit means reaching the building's bounding box, not any particular window.
            if (pos.X >= FireRules.BuildingLeft && pos.Y >= BuildingTop)
                return (true, pos);
            // Every second step is drawn, so the dots are spaced 0.05 seconds apart.
            if (i % 2 == 0)
                dot?.Invoke(pos);
        }
        return (false, pos);
    }

    public override void DrawUi(UiCanvas ui)
    {
        DrawTeamBar(ui, ("LEVEL", _level.ToString()), ("SCORE", _score.ToString()));

        // Pressure: the water speed the rider's power gives, labelled with the
        // share of FTP being ridden.
        const float bx = 5, by = 239, bw = 128, bh = 27;
        HudUi.Panel(ui, bx, by, bw, bh, 6);
        float speed = WaterSpeed;
        // The bar fills in proportion to speed over 470, clamped to the bar's width.
        float frac = Math.Clamp(speed / 470f, 0f, 1);
        ui.Text("PRESSURE", bx + 8, by + 5, 6.5f, UiColors.TextDim, UiWeight.Bold, UiAlign.Left);
        ui.Text(speed <= 0 ? "NONE" : $"{Fraction * 100:0}% FTP", bx + bw - 8, by + 5,
            6.5f, speed <= 0 ? UiColors.Bad : UiColors.Text, UiWeight.Bold, UiAlign.Right);
        float ax = bx + 8, ay = by + 17, aw = 112f;
        ui.Round(ax, ay, aw, 4.5f, 2.2f, Color.White * 0.1f);
        if (frac > 0)
            ui.Round(ax, ay, Math.Max(4.5f, aw * frac), 4.5f, 2.2f,
                Color.Lerp(new Color(80, 160, 255), new Color(255, 80, 60), frac));
        // The still-air reach of each floor, on the same scale as the bar.
        for (int f = 1; f <= _floors; f++)
        {
            // One tick per floor at (150 + 50·f)/470 of the bar; for example, floor 1 sits at
            // about 0.43 and floor 4 at about 0.74.
            float tick = Math.Clamp((150 + 50 * f) / 470f, 0f, 1f);
            ui.Fill(ax + aw * tick, ay - 1.5f, 0.8f, 7.5f, Color.White * 0.55f);
        }

        const float bdx = 347;
        HudUi.Panel(ui, bdx, by, bw, bh, 6);
        ui.Text("BUILDING", bdx + 8, by + 5, 6.5f, UiColors.TextDim, UiWeight.Bold, UiAlign.Left);
        float px = bdx + bw - 8;
        // px moves left by the value ui.Text returns plus 6, so SAVED is placed to the left of
        // LOST.
        px -= ui.Text($"LOST {_lost}", px, by + 5, 6.5f,
            _lost > 0 ? UiColors.Bad : UiColors.TextDim, UiWeight.Bold, UiAlign.Right) + 6;
        ui.Text($"SAVED {_saved}", px, by + 5, 6.5f,
            _saved > 0 ? UiColors.Good : UiColors.TextDim, UiWeight.Bold, UiAlign.Right);
        // The meter shows the share still standing and turns red once damage passes 0.7.
        HudUi.Meter(ui, bdx + 8, by + 17, 112f, 1f - (float)Math.Clamp(_damage, 0, 1),
            _damage > 0.7 ? UiColors.Bad : UiColors.Good);

        if (_wind != 0)
        {
            string wind = _wind > 0 ? "WIND ›››" : "‹‹‹ WIND";
            float ww = ui.Measure(wind, 7, UiWeight.Bold) + 16;
            HudUi.Pill(ui, 240 - ww / 2, 236, wind, UiColors.Live, 7);
        }

        // Nag when there is no pressure or the stream falls short of the building.
        if (_state == State.Playing && (speed <= 0 || !TraceArc().Hits)
            && (int)(Clock * 3) % 2 == 0)
            DrawCallout(ui, speed <= 0 ? "PEDAL! NO PRESSURE" : "MORE PRESSURE!",
                70, 146, UiColors.Gold, 9);

        switch (_state)
        {
            case State.Intro:
                DrawCard(ui, 58, $"LEVEL {_level}", UiColors.Accent,
                    (Team.Rider.Name + " PUMPS - " + Team.Partner.Name + " AIMS", UiColors.Text));
                break;
            case State.Cleared:
                DrawCard(ui, 58, "ALL CLEAR!", UiColors.Good);
                break;
            case State.Lost:
                DrawCard(ui, 58, "BUILDING LOST!", UiColors.Bad,
                    ($"{TeamLives - _buildingsLost} LEFT - {(Team.ComputerPartner ? "TRY AGAIN" : "NEXT RIDER")}",
                        UiColors.Text));
                break;
            case State.GameOver:
                DrawCard(ui, 58, "GAME OVER", UiColors.Bad);
                break;
        }
    }

    /// <summary>
    /// Fills a circle row by row with spans 2·⌊√(r² − dy²)⌋ + 1 wide; r = 2 gives rows 1, 3, 5, 3
    /// and 1 px wide.
    /// </summary>
    private static void FillCircle(Canvas c, int cx, int cy, int r, Color color)
    {
        for (int dy = -r; dy <= r; dy++)
        {
            int half = (int)MathF.Sqrt(r * r - dy * dy);
            c.Fill(cx - half, cy + dy, half * 2 + 1, 1, color);
        }
    }

    private Texture2D RenderBuilding()
    {
        // Width covers every column plus 8 px; height is Ground − BuildingTop, which is one CellH
        // per floor plus 8.
        int w = FireRules.Cols * FireRules.CellW + 8, h = FireRules.Ground - BuildingTop;
        var px = new Color[w * h];
        // Seeded by level, so a given level always gets the same brick texture.
        var rng = new Random(_level);
        for (int y = 0; y < h; y++)
            for (int x = 0; x < w; x++)
            {
                // Mortar on every sixth row, plus a vertical joint every 12 px that shifts by 6 on
                // alternate courses, giving staggered bricks.
                bool mortar = y % 6 == 5 || (x + (y / 6 % 2) * 6) % 12 == 11;
                int n = rng.Next(12);
                px[y * w + x] = mortar
                    ? new Color(90, 55, 50)
                    : new Color(150 + n, 62 + n / 2, 50);
            }

        // Concrete coping along the roof.
        for (int x = 0; x < w; x++)
            for (int t = 0; t < 5; t++)
                px[t * w + x] = t == 0 ? new Color(200, 190, 180) : new Color(120, 110, 105);

        foreach (var cell in Cells())
        {
            var r = Window(cell.X, cell.Y);
            // Converts the screen-space pane into texture coordinates.
            r.Offset(-234, -BuildingTop);
            // Dark frame round each window, a light sill below it.
            for (int y = r.Y - 2; y < r.Bottom + 3; y++)
                for (int x = r.X - 2; x < r.Right + 2; x++)
                    if (x >= 0 && x < w && y >= 0 && y < h)
                        px[y * w + x] = y >= r.Bottom ? new Color(190, 185, 175) : new Color(60, 50, 50);
        }

        // The texture is owned by this screen and disposed in StartLevel and OnExit.
        var texture = new Texture2D(Ctx.Graphics, w, h);
        texture.SetData(px);
        return texture;
    }
}

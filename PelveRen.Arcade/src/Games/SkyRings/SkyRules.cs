namespace PelveRen.Arcade.Games.SkyRings;

public static class SkyRules
{
    public const int Courses = 10;
    public const float MinAltitude = 5f;
    public const float AltitudeRange = 100f;
    /// <summary>Speed at which the glider slides up or down the sky.</summary>
    public const float MaxClimb = 12f;
    /// <summary>How quickly the glider chases its ideal height.</summary>
    public const float Climb = 1.1f;
    /// <summary>Maximum speed side to side, before the course's crosswind.</summary>
    public const float MaxSideSpeed = 16f;
    /// <summary>How eagerly the glider turns towards the pedal being pushed.</summary>
    public const float SideResponse = 2.5f;
    /// <summary>Lateral distance at which the glider is stopped at the valley wall.</summary>
    public const float Valley = 42f;
    /// <summary>Distance along the course of the first ring.</summary>
    public const float FirstRing = 260f;

    /// <summary>The ring assist covers this many metres ahead of a ring at most.</summary>
    public const float AssistRange = 120f;
    /// <summary>How far off a ring's height, in ring radii, the assist still reaches.</summary>
    public const float AssistReach = 1.8f;

    /// <summary>Height above ground for a sustained power fraction.</summary>
    public static float Altitude(double ftpFraction) =>
        MinAltitude + AltitudeRange * (float)Math.Clamp((ftpFraction - 0.30) / 1.20, 0, 1);

    /// <summary>
    /// Inverse of Altitude with no clamp: 42.5 m gives 0.75, and heights outside 5–105 m give
    /// fractions outside 0.30–1.50.
    /// </summary>
    public static double FractionFor(float altitude) =>
        0.30 + 1.20 * (altitude - MinAltitude) / AltitudeRange;

    /// <summary>
    /// Course 1 flies at 30 m/s, course 10 at 39 m/s.
    /// </summary>
    public static float Speed(int course) => 30 + (course - 1);

    public static int RingCount(int course) => 14 + course;

    /// <summary>
    /// Course 1 spaces rings 210 m apart, course 10 147 m.
    /// </summary>
    public static float Spacing(int course) => 210 - 7 * (course - 1);

    /// <summary>
    /// Course 1 rings have radius 10, course 10 rings 6.85.
    /// </summary>
    public static float RingRadius(int course) => 10f - 0.35f * (course - 1);

    public static double MinFraction => 0.50;

    /// <summary>
    /// Course 1 tops out at 0.95 and course 10 at 1.31.
    /// </summary>
    public static double MaxFraction(int course) => 0.95 + 0.04 * (course - 1);

    /// <summary>
    /// Course 1 allows 17 m; from course 8 it holds at 38 m.
    /// </summary>
    public static float MaxLateral(int course) => Math.Min(38f, 14 + 3 * course);

    /// <summary>
    /// Zero before course 6, then 3 m rising to 7 m at course 10.
    /// </summary>
    public static float MovingAmplitude(int course) => course < 6 ? 0 : 3 + (course - 6);

    /// <summary>
    /// Still air before course 5, then 5 m/s rising to 8 m/s at course 10.
    /// </summary>
    public static float Wind(int course) => course < 5 ? 0f : 2f + 0.6f * course;

    /// <summary>Rings to pass for the course to count.</summary>
    public static int Needed(int course) => (int)Math.Ceiling(RingCount(course) * 0.6);

    /// <summary>Most the line can climb or drop between one ring and the next.</summary>
    public static float MaxAltitudeStep(int course) =>
        Math.Min(40f, 10f * Spacing(course) / Speed(course) * 0.5f);

    /// <summary>Most the line can swing sideways between one ring and the next.</summary>
    public static float MaxSideStep(int course) =>
        MaxSideSpeed * Spacing(course) / Speed(course) * 0.45f;

    /// <summary>
    /// Pulls the wanted height towards a ring that is within the assist's reach of it,
    /// more strongly the nearer the ring is.
    /// </summary>
    /// <param name="wanted">The height the rider is asking for.</param>
    /// <param name="ring">The next ring.</param>
    /// <param name="ahead">Metres to the ring.</param>
    public static float AssistAltitude(float wanted, Ring ring, float ahead)
    {
        if (ahead <= 0 || ahead > AssistRange)
            return wanted;
        var error = ring.Altitude - wanted;
        // With radius 10 the pull reaches 18 m above or below the ring.
        var beyond = MathF.Abs(error) - ring.Radius * AssistReach;
        if (beyond > 0)
            return wanted;
        // The pull is at most 60% of the gap and fades to nothing at 120 m; at 60 m ahead it is
        // 30%, so the height never passes the ring's.
        return wanted + error * 0.6f * (1 - ahead / AssistRange);
    }

    /// <summary>How close to a ring's power fraction the rider has to be: the assist's reach with a fifth more, as a fraction.</summary>
    public static double FractionTolerance(Ring ring) =>
        ring.Radius * AssistReach * 1.2 * 1.20 / AltitudeRange;

    /// <summary>Score multiplier for a streak of rings, from one to five.</summary>
    public static int Multiplier(int streak) => Math.Clamp(streak, 1, 5);
}

/// <summary>A ring of the course, a little further along each time.</summary>
/// <param name="Index">The ring's place in the course.</param>
/// <param name="Distance">How far along the course it stands.</param>
/// <param name="X">Lateral offset, for flying the line rather than the centre.</param>
/// <param name="Altitude">Height above ground, set by the power it rewards.</param>
/// <param name="Radius">How far off the right height the glider can be and still count it through.</param>
/// <param name="Swing">How far it swings from its line, or zero when it holds still.</param>
public sealed record Ring(
    int Index,
    float Distance,
    float X,
    float Altitude,
    float Radius,
    float Swing,
    float SwingPeriod)
{
    public float Distance { get; init; } = Distance;
    public float X { get; init; } = X;
    public float Altitude { get; init; } = Altitude;
    public float Radius { get; init; } = Radius;
    public float Swing { get; init; } = Swing;
    public float SwingPeriod { get; init; } = SwingPeriod;

    public float XAt(float time)
    {
        if (Swing == 0)
            return X;
        // Index offsets the phase so neighbouring swinging rings are out of step.
        return X + Swing * MathF.Sin(time * MathF.PI * 2 / SwingPeriod + Index);
    }

    /// <summary>How hard to be pedalling for this ring.</summary>
    public double Fraction => SkyRules.FractionFor(Altitude);
}

/// <summary>A generated stretch of sky.</summary>
public static class RingCourse
{
    /// <summary>The same course for a course number and seed.</summary>
    /// <param name="course">The course number.</param>
    /// <param name="seed">A fixed seed replays the same sky every time.</param>
    public static List<Ring> Generate(int course, int seed)
    {
        // The same seed and course always replay the same draws, so any draw added, removed or
        // reordered below changes every generated course.
        var random = new Random((seed * 31) + course);

        var count = SkyRules.RingCount(course);
        var spacing = SkyRules.Spacing(course);
        var floor = SkyRules.Altitude(SkyRules.MinFraction);
        var ceiling = SkyRules.Altitude(SkyRules.MaxFraction(course));
        var maxX = SkyRules.MaxLateral(course);
        var maxStep = SkyRules.MaxAltitudeStep(course);
        var maxSideStep = SkyRules.MaxSideStep(course);
        var moving = SkyRules.MovingAmplitude(course);

        var rings = new List<Ring>();
        var x = 0f;
        // Starts at 42.5 m, the height the flight starts at, so the first ring is within a step of
        // the glider.
        var altitude = SkyRules.Altitude(0.75);
        var pattern = Pattern.Free;
        var patternFor = 0;
        var side = 1;

        for (var i = 0; i < count; i++)
        {
            // The post-decrement means a new run starts on the first ring, and a count of 3 or 4
            // gives a run of 4 or 5 rings; setting the count to 0 ends the run at the next ring.
            if (patternFor-- <= 0)
            {
                // The first courses keep to free rings, climbs and dives.
                Pattern[] patterns = course <= 2
                    ? [Pattern.Free, Pattern.Climb, Pattern.Dive, Pattern.Free]
                    : Enum.GetValues<Pattern>();
                pattern = patterns[random.Next(patterns.Length)];
                patternFor = 3 + random.Next(2);
                side = random.Next(2) == 0 ? -1 : 1;
            }

            // Flips before use, so the first slalom ring goes to the opposite side from the one
            // drawn.
            if (pattern == Pattern.Slalom)
                side = -side;

            (float x, float altitude) want = pattern switch
            {
                Pattern.Slalom => (side * maxX * 0.7f, altitude + (float)(random.NextDouble() - 0.5) * maxStep * 0.4f),
                Pattern.Climb => (x + (float)(random.NextDouble() - 0.5) * maxSideStep, altitude + maxStep * (0.5f + (0.5f * (float)random.NextDouble()))),
                Pattern.Dive => (x + (float)(random.NextDouble() - 0.5) * maxSideStep, altitude - maxStep * (0.5f + (0.5f * (float)random.NextDouble()))),
                Pattern.Wave =>
                    (
                        maxX * 0.8f * MathF.Sin(i * 0.9f) * side,
                        ((floor + ceiling) / 2) + ((ceiling - floor) * 0.45f * MathF.Cos(i * 0.9f))
                    ),
                _ => ((float)(random.NextDouble() * 2 - 1) * maxX, floor + (float)random.NextDouble() * (ceiling - floor)),
            };

            // Each ring stays within a step of the last and inside the window; a climb or dive ends once it reaches the top or bottom.
            x = Math.Clamp(Math.Clamp(want.x, x - maxSideStep, x + maxSideStep), -maxX, maxX);
            altitude = Math.Clamp(Math.Clamp(want.altitude, altitude - maxStep, altitude + maxStep), floor, ceiling);
            if (pattern == Pattern.Climb && altitude >= ceiling - 1)
                patternFor = 0;
            if (pattern == Pattern.Dive && altitude <= floor + 1)
                patternFor = 0;

            // On later courses some rings swing from side to side, where there is room.
            var swing = moving > 0 && random.NextDouble() < 0.4 && Math.Abs(x) + moving < 40;

            // SwingPeriod is drawn for every ring, so whether a ring swings does not shift the
            // draws for later rings.
            rings.Add(new Ring(
                Index: i,
                Distance: SkyRules.FirstRing + (i * spacing),
                X: x,
                Altitude: altitude,
                Radius: SkyRules.RingRadius(course),
                Swing: swing ? moving : 0,
                SwingPeriod: 3 + ((float)random.NextDouble() * 2)));
        }

        return rings;
    }

    /// <summary>What a run of rings asks of the rider.</summary>
    enum Pattern
    {
        /// <summary>Whatever the line happens to want.</summary>
        Free,
        /// <summary>The line alternates from side to side while holding its power.</summary>
        Slalom,
        /// <summary>Power steps up along the whole line.</summary>
        Climb,
        /// <summary>Power steps down along the whole line.</summary>
        Dive,
        /// <summary>Power follows a gentle wave between the foot and the top.</summary>
        Wave,
    }
}

/// <summary>The glider's flight as it moves along the course.</summary>
public sealed class Flight(int course)
{
    public float Distance, X, Altitude = SkyRules.Altitude(0.75), SideSpeed, ClimbRate, Time;

    /// <summary>Forward speed in m/s.</summary>
    public float Speed { get; } = SkyRules.Speed(course);

    public void Update(float dt, float targetAltitude, float steer, float wind)
    {
        Time += dt;
        Distance += Speed * dt;

        // Ten metres below the target gives 11 m/s; beyond about 10.9 m the rate holds at 12 m/s.
        ClimbRate = Math.Clamp((targetAltitude - Altitude) * SkyRules.Climb, -SkyRules.MaxClimb, SkyRules.MaxClimb);
        Altitude = Math.Max(SkyRules.MinAltitude, Altitude + (ClimbRate * dt));

        // The side speed eases towards what the steering and the wind ask for.
        var wanted = (Math.Clamp(steer, -1, 1) * SkyRules.MaxSideSpeed) + wind;
        // Capped at 1 so a frame longer than 0.4 s lands on the wanted speed instead of
        // overshooting it.
        SideSpeed += (wanted - SideSpeed) * Math.Min(1, dt * SkyRules.SideResponse);
        X += SideSpeed * dt;

        // The valley walls stop the glider.
        if (Math.Abs(X) > SkyRules.Valley)
        {
            X = Math.Clamp(X, -SkyRules.Valley, SkyRules.Valley);
            // Zeroing the side speed stops it pressing on into the wall.
            SideSpeed = 0;
        }
    }

    /// <summary>Steering towards the next ring, for riding unaided.</summary>
    public float AutoSteer(Ring? next, float wind)
    {
        // With no ring ahead, steer back to the centre, at full lock from 20 m out.
        if (next == null)
            return Math.Clamp(-X / 20, -1, 1);

        // The 0.7 s floor keeps the correction bounded as the ring comes level or falls behind.
        var reach = Math.Max(0.7f, (next.Distance - Distance) / Speed);
        // Aims at where a swinging ring will be on arrival, capped at the fastest sideways speed
        // the glider can reach.
        var slip = Math.Clamp((next.XAt(Time + reach) - X) / reach, -SkyRules.MaxSideSpeed, SkyRules.MaxSideSpeed);
        // Wind is subtracted because Update adds it back, and 0.6 of the gap to the current side
        // speed makes up for the eased response.
        return Math.Clamp((slip - wind + ((slip - SideSpeed) * 0.6f)) / SkyRules.MaxSideSpeed, -1, 1);
    }
}

namespace PelveRen.Arcade.Games.OpenRoad;

using PelveRen.Arcade.Engine;
using PelveRen.Arcade.Online;
using PelveRen.Core;

// Everything the pre-ride screens fill in: the goal and its number, the route's terrain
// and how many rival riders (0 is to ride alone), the power their targets sit between,
// how hard the trainer's hills are, the speed the world plays at, and — offline — the
// fixed power a single rider holds to the line. Plus the rider's own weight, for gravity.
// It's saved between rides, and turned into a label for the leaderboard.
public sealed class RideSettings
{
    public int Distance = 10;
    public int Laps = 3;
    public int Duration = 30;
    /// <summary>
    /// The goal as picked. Goal reports Distance over it on a climb, and Save writes this field, so
    /// the pick survives a climb.
    /// </summary>
    private RideGoal _goal;

    // The route choices: distances in the rider's unit, and minutes for a time ride.
    public static readonly int[] Distances = [2, 5, 10, 15, 20, 25, 30, 40, 50, 60, 80, 100];
    public static readonly int[] Minutes = [5, 10, 15, 20, 30, 45, 60, 75, 90, 120];

    public bool Miles;   // distances in miles instead of kilometres

    // How the rider steers.
    public SteeringMode Steering;

    // The lap counts a course race offers — how many rounds of the circuit to ride.
    public static readonly int[] LapChoices = [1, 2, 3, 4, 5, 6, 8, 10, 12, 15, 20];

    // The world's look, saved by its word.
    public RideStyle Style;
    public static readonly string[] StyleNames = ["NATURE", "NEON"];

    public DateOnly? Daily;
    public Workout Workout;

    // A climb is always ridden to its finish, so it reads as a distance goal.
    public RideGoal Goal
    {
        get => Climb ? RideGoal.Distance : _goal;
        set => _goal = value;
    }

    // The terrain names, saved by their index: the first four are the classic terrains,
    // the cities and the climb follow.
    public const int OldTerrains = 4;

    public static readonly string[] TerrainNames =
    [
        "FLAT", "ROLLING", "HILLY", "ALPINE", "PARIS", "NEW YORK", "LONDON",
        "TOKYO", "SHANGHAI", "DUBAI", "ROME", "SYDNEY", "RIO DE JANEIRO",
        "ISTANBUL", "BEIJING", "COPENHAGEN", "ALPE D'HUEZ",
    ];

    public TerrainKind Terrain = TerrainKind.Rolling;

    // A terrain's name as a key — the bit the leaderboard can keep apart by (lower-cased,
    // its valid characters only, so "NEW YORK" reads "newyork" in a path or a query string).
    public static string TerrainKey(TerrainKind terrain) =>
        new([.. TerrainNames[(int)terrain].ToLowerInvariant().Where(char.IsAsciiLetterOrDigit)]);

    // A terrain's name by index, held to the list.
    public static string TerrainName(int terrain) => TerrainNames[Math.Clamp(terrain, 0, TerrainNames.Length - 1)];

    // A one-way circuit is a climb, ridden to its finish.
    public bool Climb
    {
        get
        {
            // Circuits.For can give null. A terrain with no circuit is then neither a climb nor
            // lapped, and is ridden by distance.
            var circuit = Circuits.For(Terrain);
            return circuit is { OneWay: true };
        }
    }

    // A closed circuit is raced in laps.
    public bool Lapped
    {
        get
        {
            var circuit = Circuits.For(Terrain);
            return circuit is { OneWay: false };
        }
    }

    /// <summary>
    /// 0 for a terrain with no circuit or a one-way one. Otherwise it is the nearest whole number
    /// of laps, never under 1: a 3000 m lap over 10000 m gives 3, and over 1000 m gives 1.
    /// </summary>
    public static int LapsFor(TerrainKind terrain, float metres)
    {
        var circuit = Circuits.For(terrain);
        return circuit is not { OneWay: false } ? 0 : Math.Max(1, (int)MathF.Round(metres / circuit.Lap));
    }

    public static string LapsText(int laps) => laps == 1 ? "1 LAP" : $"{laps} LAPS";

    /// <summary>
    /// km is read as kilometres whatever the Miles setting.
    /// </summary>
    public static string RaceText(int terrain, int km)
    {
        var circuit = Circuits.For((TerrainKind)Math.Clamp(terrain, 0, TerrainNames.Length - 1));
        return circuit is null ? $"{km} KM" : circuit.OneWay ? "THE CLIMB" : LapsText(LapsFor((TerrainKind)terrain, km * 1000));
    }

    // What one of the rider's distance units is in metres.
    public double MetresPerUnit => Miles ? 1609.344 : 1000;
    public string DistanceUnit => Miles ? "MI" : "KM";   // what the digits count, everywhere outside the item line
    public string SpeedUnit => Miles ? "MPH" : "KM/H";
    /// <summary>
    /// A climb rides to the circuit's Finish and a lapped course rides Laps whole laps. Anything
    /// else is Distance in the rider's unit, so 10 mi is 16093.44 m.
    /// </summary>
    public float GoalMetres => Climb ? Circuits.For(Terrain)!.Finish : Lapped ? Laps * Circuits.For(Terrain)!.Lap : (float)(Distance * MetresPerUnit);

    // The rider's mass, from their weight.
    public double Mass => CyclingPhysics.MassFor(Weight);
    // How fast the world plays: a factor on the rider's speed.
    public static readonly string[] SpeedNames = ["REAL", "FAST", "TURBO"];
    public static readonly double[] SpeedFactors = [1, 1.5, 2];
    public double SpeedFactor => SpeedFactors[Math.Clamp(WorldSpeed, 0, SpeedFactors.Length - 1)];

    // Option text for the goal, in the rider's distance unit.
    public string GoalText => Climb ? "THE CLIMB" : Goal switch
    {
        RideGoal.Time => $"{Duration} MIN",
        _ => Lapped ? LapsText(Laps) : $"{Distance} {DistanceUnit}",
    };
    /// <summary>
    /// The leaderboard label. REAL speed adds no word, so 10 km of rolling at FAST reads "10 KM
    /// ROLLING FAST".
    /// </summary>
    public string Category => GoalText + " " + TerrainNames[(int)Terrain] + (WorldSpeed == 0 ? "" : " " + SpeedNames[WorldSpeed]);

    // How much road to build — the goal with a little room to finish; a time goal takes
    // a generous top speed over its minutes.
    public float RouteLength => Goal != RideGoal.Distance
        ? (float)(Duration * 60 * RideRules.MaxRouteSpeed * SpeedFactor) + 2000
        : GoalMetres + 600;

    // A distance in the rider's unit for the card.
    public string FormatDistance(double metres, int decimals = 1) =>
        (metres / MetresPerUnit).ToString(decimals == 2 ? "0.00" : "0.0") + " " + DistanceUnit;

    // A speed (the CyclingPhysics metres-per-second) in the rider's unit.
    public double ToSpeedUnit(double metresPerSecond) => metresPerSecond * 3600 / MetresPerUnit;

    public int Robots = 5;                  // 0 rides alone
    public int MinWatts = 170;
    public int MaxWatts = 240;
    public int TrainerHills = 50;
    public static readonly int[] TrainerHillsSteps = [0, 25, 50, 75, 100];
    public int DemoWatts = 200;             // the fixed power a rider with nothing wired up holds to the line
    /// <summary>
    /// An index into SpeedNames and SpeedFactors; 0 is REAL.
    /// </summary>
    public int WorldSpeed = 1;
    public int Ftp = 200;
    public int Weight = 77;
    public bool Ghost = true;

    /// <summary>
    /// The listed value closest to value, the earlier one on a tie; Distances turns 12 into 10.
    /// </summary>
    private static int Nearest(int[] values, int value) => values.MinBy(v => Math.Abs(v - value));

    // The choice before or after the current one in a list, held at the list's ends.
    public static int Step(int[] values, int current, int direction) =>
        values[Math.Clamp(Array.IndexOf(values, Nearest(values, current)) + direction, 0, values.Length - 1)];

    // Every rival's target power: spread evenly between the two caps, a touch of luck on
    // top, and handed out in a random order.
    public List<int> RobotTargets(Random rng)
    {
        var targets = new List<int>();
        int span = MaxWatts - MinWatts;
        for (int i = 0; i < Robots; i++)
        {
            // Five rivals on 170–240 W sit at 170, 187.5, 205, 222.5 and 240 before luck. A lone
            // rival gets the midpoint.
            double even = Robots == 1 ? 0.5 : (double)i / (Robots - 1);       // picks span the range evenly
            // Luck stays under a quarter of the gap between picks (±3.5 W in that example), so
            // neighbouring picks never swap order.
            double luck = Robots == 1 ? 0 : (rng.NextDouble() - 0.5) * span / (Robots * 2.0);
            targets.Add((int)Math.Round(Math.Clamp(MinWatts + span * even + luck, MinWatts, MaxWatts)));
        }
        // Shuffled so a rival's place in the list says nothing about its power. Zero rivals give
        // an empty list.
        return targets.OrderBy(_ => rng.Next()).ToList();
    }

    // Roughly how long this ride takes: the midpoint of the rivals' power (or the demo
    // power when alone) held at its steady speed over the route's grades, at the rider's
    // mass and the world's speed.
    public double EstimatedSeconds(Route route)
    {
        double watts = Robots > 0 ? (MinWatts + MaxWatts) / 2.0 : DemoWatts;
        // The route is sampled every 50 m, each slice at the grade where it starts.
        const float sampleMetres = 50;
        double seconds = 0;
        // This stops at the goal or the route's end, whichever comes first. World speed divides
        // the time, so FAST cuts it by a third.
        for (float metres = 0; metres < Math.Min(GoalMetres, route.Length); metres += sampleMetres)
            seconds += sampleMetres / (CyclingPhysics.SteadySpeed(watts, route.GradeAt(metres), 0.004, 0.32, Mass) * SpeedFactor);
        return seconds;
    }

    public void Save(SettingsStore s)
    {
        // This is the picked goal, not Goal, which a climb reports as distance.
        s.Set("ride.goal", (int)_goal);
        s.Set("ride.distance", Distance);
        s.Set("ride.laps", Laps);
        s.Set("ride.minutes", Duration);
        s.Set("ride.miles", Miles);
        s.Set("ride.terrain", (int)Terrain);
        s.Set("ride.robots", Robots);
        s.Set("ride.minWatts", MinWatts);
        s.Set("ride.maxWatts", MaxWatts);
        s.Set("ride.trainerHills", TrainerHills);
        s.Set("ride.steering", (int)Steering);
        s.Set("ride.demoWatts", DemoWatts);
        s.Set("ride.worldSpeed", WorldSpeed);
        s.Set("ride.world", Style == RideStyle.Neon ? "neon" : "nature");  // the word, not the ordinal
        // FTP is written only while the FtpBook isn't automatic.
        if (!new FtpBook(s).Auto)
            s.Set("profile.ftp", Ftp);
        s.Set("ride.ghost", Ghost);
        s.Save();
    }

    /// <summary>
    /// List values snap to the nearest offered choice, indexes are clamped, any goal but 1 reads as
    /// 0, and FTP is held to 60–600. The watt caps are taken as saved. With no saved world word,
    /// the older ride.style value 2 means neon.
    /// </summary>
    public static RideSettings Load(SettingsStore s) => new()
    {
        Goal = (RideGoal)(s.GetInt("ride.goal") == 1 ? 1 : 0),
        Distance = Nearest(Distances, s.GetInt("ride.distance", 10)),
        Laps = Nearest(LapChoices, s.GetInt("ride.laps", 3)),
        Duration = Nearest(Minutes, s.GetInt("ride.minutes", 30)),
        Miles = s.GetBool("ride.miles"),
        Terrain = (TerrainKind)Math.Clamp(s.GetInt("ride.terrain", 1), 0, TerrainNames.Length - 1),
        Robots = Math.Clamp(s.GetInt("ride.robots", 5), 0, RideRules.MaxRobots),
        MinWatts = s.GetInt("ride.minWatts", 170),
        MaxWatts = s.GetInt("ride.maxWatts", 240),
        TrainerHills = Nearest(TrainerHillsSteps, s.GetInt("ride.trainerHills", 50)),
        Steering = PelveRen.Arcade.Engine.Steering.Load(s),
        DemoWatts = s.GetInt("ride.demoWatts", 200),
        WorldSpeed = Math.Clamp(s.GetInt("ride.worldSpeed", 1), 0, SpeedFactors.Length - 1),
        Style = s.GetString("ride.world", s.GetInt("ride.style") == 2 ? "neon" : "nature") == "neon" ? RideStyle.Neon : RideStyle.Nature,
        Ftp = Math.Clamp(PlayerProfile.LoadFtp(s), LiveLevels.MinFtp, LiveLevels.MaxFtp),
        Weight = PlayerProfile.LoadWeight(s),
        Ghost = s.GetBool("ride.ghost", true),
    };

    public RideSettings() { }
}

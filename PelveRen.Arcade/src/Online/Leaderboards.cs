using PelveRen.Arcade.Engine;
using PelveRen.Arcade.Games;
using PelveRen.Arcade.Games.GearTower;
using PelveRen.Arcade.Games.Hexathlon;
using PelveRen.Arcade.Games.OpenRoad;
using PelveRen.Arcade.Games.PixelSprint;
using PelveRen.Arcade.Games.Velodrome;
using PelveRen.Arcade.Games.WattInvaders;
using System.Globalization;

namespace PelveRen.Arcade.Online;

/// Every leaderboard's category list (their canonical, URL-safe names)
public static class Leaderboards
{
    /// <summary>
    /// Ids must stay unique, since Find returns the first match. Where Current is given, it uses
    /// the same key builder as that game's category list, so the saved settings map to a listed
    /// category id.
    /// </summary>
    public static IReadOnlyList<LeaderboardGame> All { get; } =
    [
        new("sprint", "PIXEL SPRINT", SprintCategories(), false, null),
        new("tower", "GEAR TOWER", TowerCategories(), false,
            store => { var s = TowerSettings.Load(store); return TowerKey(s.StartLives, s.ClimbEffort); }),
        new("hex", "HEXATHLON",
        [
            new(HexKey(true, false), "QUALIFYING", ScoreFormat.Points),
            new(HexKey(false, false), "NO QUALIFYING", ScoreFormat.Points),
            new(HexKey(true, true), "QUALIFYING + AUTO TECHNIQUE", ScoreFormat.Points),
            new(HexKey(false, true), "NO QUALIFYING + AUTO TECHNIQUE", ScoreFormat.Points),
        ], false, null),
        new("invaders", "WATT INVADERS", InvaderCategories(), false,
            store => { var s = InvaderSettings.Load(store); return InvaderKey(s.StartLives, s.AutoPilot); }),
        new("fire", "FIRE CREW", CoopCategories(), true, null),
        new("sky", "SKY RINGS", CoopCategories(), true, null),
        new("ride", "OPEN ROAD", RideCategories(), false,
            store => RideKey(RideSettings.Load(store))),
    ];

    /// Category by its id; null if unknown
    public static LeaderboardGame? Find(string id) => All.FirstOrDefault(g => g.Id == id);

    // === per-game key builders shared with each game's score saving ===

    private static string LivesKey(int lives) => lives == 0 ? "endless" : lives + "l";
    /// <summary>
    /// Zero lives reads as endless, matching LivesKey. For example, 3 gives "3 LIVES" here and "3l"
    /// as the key.
    /// </summary>
    private static string LivesLabel(int lives) => lives == 0 ? "ENDLESS" : lives + " LIVES";

    /// category key of a Gear Tower run; effort indexes TowerSettings.EffortGrades
    public static string TowerKey(int lives, int effort) =>
        LivesKey(lives) + "-" + TowerSettings.EffortGrades[effort].Name.ToLowerInvariant();

    /// all lives options x effort grades
    private static List<ScoreCategory> TowerCategories() =>
    [
        .. TowerSettings.LivesOptions.SelectMany(lives =>
            TowerSettings.EffortGrades.Select((grade, e) => new ScoreCategory(
                TowerKey(lives, e), $"{LivesLabel(lives)} - {grade.Name} {grade.Grade:0}%", ScoreFormat.Points)))
    ];

    /// category key of a Hexathlon run: qualifying or open, plus auto technique
    public static string HexKey(bool qualifying, bool auto) =>
        (qualifying ? "qual" : "open") + (auto ? "-auto" : "");

    /// Watt Invaders category key: lives + (autopilot off, on)
    public static string InvaderKey(int lives, bool autoPilot) =>
        LivesKey(lives) + (autoPilot ? "-auto" : "");

    /// categories are the cross of lives options and autopilot
    private static List<ScoreCategory> InvaderCategories() =>
    [
        .. new[] { false, true }.SelectMany(auto => InvaderSettings.LivesOptions.Select(lives =>
            new ScoreCategory(InvaderKey(lives, auto), LivesLabel(lives) + (auto ? " + AUTOPILOT" : ""),
                ScoreFormat.Points)))
    ];

    /// category key of a Pixel Sprint ride: track + hills setting
    public static string SprintKey(Track track, int hills) =>
        track.Name.ToLowerInvariant().Replace(' ', '-') + "-" + SprintSettings.HillNames[hills].ToLowerInvariant();

    /// every hills setting on every track
    private static List<ScoreCategory> SprintCategories() =>
    [
        .. Tracks.All.SelectMany(track => Enumerable.Range(0, SprintSettings.HillNames.Length)
            .Select(hills => new ScoreCategory(SprintKey(track, hills),
                track.Name + " - " + (hills == 0 ? "NO" : SprintSettings.HillNames[hills]) + " HILLS",
                ScoreFormat.Time)))
    ];

    /// category key of a co-op score: solo with one player, team with more
    public static string CoopKey(int players) => players == 1 ? "solo" : "team";

    /// two per co-op game: solo and team
    private static List<ScoreCategory> CoopCategories() =>
    [
        new ScoreCategory(CoopKey(1), "1 RIDER + CPU", ScoreFormat.Points),
        new ScoreCategory(CoopKey(2), "TEAM OF 2-4", ScoreFormat.Points),
    ];

    /// category key of one Open Road race: the daily ride, or the distance/time
    /// goal + terrain + world speed that RideSettings.Category names
    public static string RideKey(RideSettings s) => s.Daily is not null ? "daily" :
        (s.Climb ? "climb" :
            s.Goal == RideGoal.Time ? $"{s.Duration}min" :
            s.Lapped ? $"{s.Laps}laps" :
            $"{s.Distance}{(s.Miles ? "mi" : "km")}")
        + "-" + RideSettings.TerrainKey(s.Terrain)
        + (s.WorldSpeed == 0 ? "" : "-" + RideSettings.SpeedNames[s.WorldSpeed].ToLowerInvariant());

    /// Daily Challenge, track distances, then per world speed and terrain the distance and time goals
    private static List<ScoreCategory> RideCategories()
    {
        // Daily comes first. RideKey returns "daily" whenever Daily is set, whatever the other
        // settings are.
        var list = new List<ScoreCategory> { new("daily", "DAILY CHALLENGE", ScoreFormat.Time) };
        // The same distance key under "track-" and under "track-team-" gives solo and team boards
        // separate ids.
        foreach (int metres in TrackSettings.TimedMetres)
            list.Add(new("track-" + TrackSettings.DistanceKey(metres), "TRACK " + TrackSettings.DistanceText(metres), ScoreFormat.Time));
        foreach (int metres in TrackSettings.TeamMetres)
            list.Add(new("track-team-" + TrackSettings.DistanceKey(metres), "TRACK TEAM " + TrackSettings.DistanceText(metres), ScoreFormat.Time));
        // Speed 0 adds no suffix to the id. Other speeds index RideSettings.SpeedNames in RideKey,
        // so that array must be at least as long as SpeedFactors.
        for (int speed = 0; speed < RideSettings.SpeedFactors.Length; speed++)
        {
            // Every terrain value is listed, including those with no circuit, which get distance
            // goals instead.
            foreach (TerrainKind terrain in Enum.GetValues<TerrainKind>())
            {
                // a one-way circuit is a single ride
                var circuit = Circuits.For(terrain);
                // A one-way circuit gets exactly one category, built from the default settings
                // plus terrain and speed. No lap, distance or minute variants are listed for it.
                if (circuit is not null && circuit.OneWay)
                {
                    var cup = new RideSettings { Terrain = terrain, WorldSpeed = speed };
                    list.Add(new ScoreCategory(RideKey(cup), cup.Category, ScoreFormat.Time));
                }
                else
                {
                    // A looped circuit lists lap counts in place of distances. It still gets the
                    // minute goals below, which sit outside this if.
                    if (circuit is not null)
                    {
                        // a looped circuit rides a set number of laps
                        foreach (int laps in RideSettings.LapChoices)
                        {
                            var loop = new RideSettings { Goal = RideGoal.Distance, Laps = laps, Terrain = terrain, WorldSpeed = speed };
                            list.Add(new ScoreCategory(RideKey(loop), loop.Category, ScoreFormat.Time));
                        }
                    }
                    else
                        foreach (bool miles in new[] { false, true })
                            foreach (int d in RideSettings.Distances)
                            {
                                // Each distance is listed twice, once with "km" and once with
                                // "mi". For example, 10 gives "10km-…" and "10mi-…".
                                var goal = new RideSettings { Goal = RideGoal.Distance, Distance = d, Miles = miles, Terrain = terrain, WorldSpeed = speed };
                                list.Add(new ScoreCategory(RideKey(goal), goal.Category, ScoreFormat.Time));
                            }
                    // Time goals score the distance ridden, so they use the Distance format. Every
                    // other ride category here uses Time.
                    foreach (int min in RideSettings.Minutes)
                    {
                        var time = new RideSettings { Goal = RideGoal.Time, Duration = min, Terrain = terrain, WorldSpeed = speed };
                        list.Add(new ScoreCategory(RideKey(time), time.Category, ScoreFormat.Distance));
                    }
                }
            }
        }
        return list;
    }

    /// a submitted score as a string, per the category's Format: time, distance k.mm km, points whole
    public static string FormatScore(long score, ScoreFormat format) => format switch
    {
        // times come as milliseconds; shown S.CC under a minute, M:SS.D under an hour,
        // H:MM:SS beyond
        ScoreFormat.Time => score < 60_000
            ? string.Create(CultureInfo.InvariantCulture, $"{score / 1000}.{score % 1000 / 10:00} S")
            : score < 3_600_000 ? string.Create(CultureInfo.InvariantCulture, $"{score / 60_000}:{score % 60_000 / 1000:00}.{score % 1000 / 100}")
            : string.Create(CultureInfo.InvariantCulture, $"{score / 3_600_000}:{score % 3_600_000 / 60_000:00}:{score % 60_000 / 1000:00}"),
        // distances come as metres; shown as kilometres with two decimals
        ScoreFormat.Distance => string.Create(CultureInfo.InvariantCulture, $"{score / 1000}.{score % 1000 / 10:00} KM"),
        _ => score.ToString(CultureInfo.InvariantCulture),
    };
}

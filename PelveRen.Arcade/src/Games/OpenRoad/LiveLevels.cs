using System.Linq;
using Microsoft.Xna.Framework;

namespace PelveRen.Arcade.Games.OpenRoad;

/// <summary>
/// The live ride groups: the power bands riders are sorted into by FTP, their names,
/// ranges and colours, and the watts the robots ride at in each.
/// </summary>
public static class LiveLevels
{
    /// <summary>
    /// RobotsFor fills the field up to this many riders.
    /// </summary>
    public const int FieldSize = 6;
    public const int MinFtp = 60;
    public const int MaxFtp = 600;

    /// <summary>
    /// Bands break at 150, 220 and 290 W: 219 W gives 1 (C), 220 W gives 2 (B).
    /// </summary>
    public static int LevelFor(int ftp) =>
        ftp >= 150 ? (ftp >= 220 ? ftp >= 290 ? 3 : 2 : 1) : 0;

    public static string Describe(int level) =>
        $"GROUP {Names[Math.Clamp(level, 0, 3)]} ({Ranges[Math.Clamp(level, 0, 3)]})";

    /// <summary>The heat's name from its riders' groups: «GROUP B» for one group,
    /// «GROUPS A+B» for several, empty for none.</summary>
    public static string HeatName(IEnumerable<int> levels)
    {
        // Highest group first, so levels {0, 2} read "GROUPS B+D".
        var names = levels.Distinct().OrderDescending().Select(l => Names[Math.Clamp(l, 0, 3)]).ToList();
        return names.Count switch
        {
            0 => "",
            1 => $"GROUP {names[0]}",
            _ => $"GROUPS {string.Join('+', names)}",
        };
    }

    /// <summary>
    /// Names, Ranges, Colors and RobotWatts are all indexed by level 0..3 and must stay four long,
    /// in the same order.
    /// </summary>
    public static readonly string[] Names = ["D", "C", "B", "A"];
    public static readonly string[] Ranges = ["UNDER 150 W", "150-219 W", "220-289 W", "290+ W"];
    public static readonly Color[] Colors =
        [new(240, 200, 40), new(70, 140, 255), new(60, 200, 90), new(235, 60, 60)];

    /// <summary>The robots' power range, low to high, for each group.</summary>
    public static readonly (int Lo, int Hi)[] RobotWatts =
        [(110, 150), (150, 220), (220, 290), (290, 360)];

    /// <summary>Robots to add so the field reaches six riders, never more than eight.</summary>
    public static int RobotsFor(int riders) => Math.Clamp(FieldSize - riders, 0, RideRules.MaxRobots);
}

/*
 * Holds the PixelSprint race options, reads them from and writes them to a SettingsStore under
 * "sprint." keys, and derives values from them for a race: the hill factor, the chosen track, an
 * estimated finish time and the bots' target watts. Load clamps opponents, steering, hills, track
 * and race count into range, but reads the wattages, laps and demo watts as they are stored.
 */
using PelveRen.Arcade.Engine;
using PelveRen.Core;

namespace PelveRen.Arcade.Games.PixelSprint;

/// <summary>The configurable race parameters.</summary>
public sealed class SprintSettings
{
    public int Opponents = 3;
    public int MinWatts = 200;
    public int MaxWatts = 250;
    public int Laps = 10;
    public SteerMode Steering = SteerMode.Classic;
    public int Hills = 1;
    public int DemoWatts = 220;
    /// <summary>-1 = a new random loop each race.</summary>
    public int TrackIndex = -1;
    /// <summary>A whole season instead of one race.</summary>
    public bool GrandPrixMode;
    /// <summary>Races in a Grand Prix.</summary>
    public int Races = 4;

    /// <summary>
    /// 0 gives 0 and 1 gives 0.5; any other value, including 2, gives full hills.
    /// </summary>
    public double HillFactor => Hills switch { 0 => 0, 1 => 0.5, _ => 1.0 };

    public static readonly string[] HillNames = ["OFF", "LIGHT", "FULL"];
    public static readonly string[] SteerNames = ["EASY", "AUTO", "CLASSIC"];

    public static SprintSettings Load(SettingsStore s) => new()
    {
        Opponents = Math.Clamp(s.GetInt("sprint.opponents", 3), 1, SprintRules.MaxOpponents), MinWatts = s.GetInt("sprint.minWatts", 200),
        MaxWatts = s.GetInt("sprint.maxWatts", 250), Laps = s.GetInt("sprint.laps", 10),
        Steering = (SteerMode)Math.Clamp(s.GetInt("sprint.steering", s.GetBool("sprint.autoSteer", false) ? 1 : 2), 0, 2),
        Hills = Math.Clamp(s.GetInt("sprint.hills", 1), 0, 2), DemoWatts = s.GetInt("sprint.demoWatts", 220),
        TrackIndex = Math.Clamp(s.GetInt("sprint.track", -1), -1, Tracks.All.Count - 1),
        GrandPrixMode = s.GetBool("sprint.grandPrix", false),
        Races = Math.Clamp(s.GetInt("sprint.races", 4), 2, Tracks.All.Count),
    };

    public void Save(SettingsStore s)
    {
        s.Set("sprint.opponents", Opponents); s.Set("sprint.minWatts", MinWatts); s.Set("sprint.maxWatts", MaxWatts);
        s.Set("sprint.laps", Laps); s.Set("sprint.steering", (int)Steering); s.Set("sprint.hills", Hills);
        s.Set("sprint.demoWatts", DemoWatts); s.Set("sprint.track", TrackIndex);
        s.Set("sprint.grandPrix", GrandPrixMode); s.Set("sprint.races", Races);
        s.Save();
    }

    /// <summary>
    /// A fixed track index wins; only -1 draws a random track, passing avoid along.
    /// </summary>
    public int PickTrack(Random rng, int avoid = -1)
        => TrackIndex >= 0 ? TrackIndex : Tracks.RandomIndex(rng, avoid);

    /// <summary>Rough finish time (s) at the middle of the power band.</summary>
    public double EstimatedSeconds(Track track)
    {
        // Uses the midpoint of the power band, so 200 to 250 W estimates at 225 W. Time is laps
        // times track length divided by that scaled speed.
        double avg = CyclingPhysics.SteadySpeed((MinWatts + MaxWatts) / 2.0, 0, 0.004, 0.32, 85) * SprintRules.SpeedScale;
        return Laps * track.Length / avg;
    }

    /// <summary>Bot target watts spread evenly across the throttle band with per-bot jitter, shuffled.</summary>
    public List<int> OpponentTargets(Random rng)
    {
        var targets = new List<int>();
        int band = MaxWatts - MinWatts;
        for (int i = 0; i < Opponents; i++)
        {
            // Tiers run evenly from 0 to 1, so three bots on 200 to 250 W aim at 200, 225 and 250.
            // A lone bot takes the midpoint, and the special case avoids dividing by zero.
            double tier = Opponents == 1 ? 0.5 : (double)i / (Opponents - 1);
            // Jitter is at most a quarter of the band per bot, about ±4 W in that example. The
            // clamp keeps the end bots inside the band.
            double jitter = Opponents == 1 ? 0 : (rng.NextDouble() - 0.5) * band / (Opponents * 2.0);
            targets.Add((int)Math.Round(Math.Clamp(MinWatts + band * tier + jitter, MinWatts, MaxWatts)));
        }
        // Sorting by random keys shuffles the list, so a bot's slot does not reveal its tier. Zero
        // opponents give an empty list.
        return [.. targets.OrderBy(_ => rng.Next())];
    }
}

using PelveRen.Arcade.Games.Coop;
using PelveRen.Arcade.Games.GearTower;
using PelveRen.Arcade.Badges;
using PelveRen.Arcade.Games.Hexathlon;
using PelveRen.Arcade.Games.OpenRoad;
using PelveRen.Arcade.Games.PixelSprint;
using PelveRen.Arcade.Games.WattInvaders;

namespace PelveRen.Arcade.Online;

/// <summary>
/// Builds each game's round report.
/// </summary>
public static class RoundReports {
    /// <summary>
    /// Example: 250 W at an FTP of 200 gives 125. An FTP of zero or less gives 0.
    /// </summary>
    private static int Percent(double watts, int ftp)
        => ftp <= 0 ? 0 : (int)Math.Round(watts / ftp * 100);

    /// <summary>
    /// NotRanked checks the same three rules in the same order as Category, so the reason shown is
    /// the first rule the settings break.
    /// </summary>
    public static RoundReport Tower(TowerSettings s, TowerResult r) => new() {
        Game = "tower",
        Riders = [r.Power],
        Ride = r.Power,
        Category = s.AutoJump || s.StartLevel != 1 || s.Tires != 1
            ? null
            : Leaderboards.TowerKey(s.StartLives, s.ClimbEffort),
        NotRanked = s.AutoJump ? "AUTO-JUMP IS NOT RANKED"
            : s.StartLevel != 1 ? "RANKED FROM LEVEL 1 ONLY"
            : s.Tires != 1 ? "RANKED WITH NORMAL TIRES ONLY"
            : null,
        Score = r.Score,
        Ftp = s.Ftp,
    };

    public static RoundReport Hexathlon(Meet meet, bool disqualified) => new() {
        Game = "hex",
        Riders = [meet.Power],
        Ride = meet.Power,
        Category = disqualified ? null : Leaderboards.HexKey(meet.Settings.Qualifying, meet.Settings.AutoTechnique),
        NotRanked = disqualified ? "DISQUALIFIED - NOT RANKED" : null,
        Score = meet.Points,
        Ftp = meet.Settings.Ftp,
    };

    /// <summary>
    /// Invaders rounds are always ranked. Autopilot is part of the standings key, so it is kept
    /// apart instead of being excluded.
    /// </summary>
    public static RoundReport Invaders(InvaderSettings s, InvaderResult r) => new() {
        Game = "invaders",
        Riders = [r.Power],
        Ride = r.Power,
        Category = Leaderboards.InvaderKey(s.StartLives, s.AutoPilot),
        Score = r.Score,
        Ftp = s.Ftp,
    };

    /// <summary>A race is ranked by the player's best lap, in milliseconds.</summary>
    public static RoundReport Sprint(RaceSetup setup, RaceResult r) => new() {
        Game = "sprint",
        Riders = [r.PlayerPower],
        Ride = r.PlayerPower,
        Category = r.PlayerBestLap is null ? null : Leaderboards.SprintKey(setup.Track, setup.Settings.Hills),
        NotRanked = r.PlayerBestLap is null ? "NO LAP TIME" : null,
        Score = r.PlayerBestLap is double lap ? (int)Math.Round(lap * 1000) : 0,
    };

    /// <summary>
    /// An Open Road ride: a timed ride scores the metres ridden, a set distance the finishing
    /// time in milliseconds. An unfinished distance ride and a workout are not ranked.
    /// </summary>
    public static RoundReport Ride(RideSettings s, RideRace race, bool live, bool beatGhost) {
        var me = race.Results().First(r => r.IsPlayer);
        return new RoundReport {
            Game = "ride",
            Riders = [race.Player.Power],
            Ride = race.Player.Power,
            Category = s.Workout != null || me.Estimated ? null : Leaderboards.RideKey(s),
            NotRanked = s.Workout != null ? "WORKOUTS ARE NOT RANKED" : me.Estimated ? "NOT FINISHED - NOT RANKED" : null,
            Score = race.TimedRide ? (int)me.Distance : (int)(me.Time * 1000),
            Ftp = s.Ftp,
            OpenRoad = new OpenRoadFacts(Math.Max(0, me.Distance) / 1000, race.Player.Climbed, me.Time, me.Position,
                race.Riders.Count, !me.Estimated, s.Daily != null, live, beatGhost),
        };
    }

    /// <summary>
    /// A team round: every player's power, the profile's own player as the
    /// saved ride (or the only player), and the team's percent of FTP
    /// weighted by each player's elapsed time.
    /// </summary>
    public static RoundReport Coop(string game, Team team, int score, string profileName, string? notRanked = null) {
        IReadOnlyList<CoopPlayer> players = team.Players;
        double elapsed = players.Sum(p => p.Power.Elapsed);
        // Each player's watts are taken as a fraction of that player's own FTP, then weighted by
        // time. Example: 200 W at FTP 250 for 600 s plus 150 W at FTP 150 for 300 s gives (480 +
        // 300) / 900, which is 87%.
        double ftpSeconds = players.Sum(p => p.Power.Average * p.Power.Elapsed / p.Ftp);
        // The name match ignores case, and the first match wins. An empty profile name never
        // matches. With no match, a lone player is the ride; otherwise Ride is null.
        CoopPlayer? mine = players.FirstOrDefault(p => profileName.Length > 0
                && string.Equals(p.Name, profileName, StringComparison.OrdinalIgnoreCase))
            ?? (players.Count == 1 ? players[0] : null);

        // Any notRanked reason removes the category. The bucket is keyed by team size. PctFtp
        // stays null when no one rode any time.
        return new RoundReport {
            Game = game,
            Riders = players.Select(p => p.Power).ToList(),
            Ride = mine?.Power,
            Category = notRanked == null ? Leaderboards.CoopKey(players.Count) : null,
            NotRanked = notRanked,
            Score = score,
            PctFtp = elapsed > 0 ? (int)Math.Round(ftpSeconds / elapsed * 100) : null,
            Team = string.Join(", ", players.Select(p => p.Name.Trim())),
        };
    }

    /// <summary>The round's percent of FTP: its own figure, else derived from its FTP and average watts, else null.</summary>
    public static int? PctFtp(RoundReport r) {
        // A round's own figure wins even when Ftp is also set.
        if (r.PctFtp is int pct) return pct;
        return r.Ftp is int ftp ? Percent(r.AverageWatts, ftp) : null;
    }
}

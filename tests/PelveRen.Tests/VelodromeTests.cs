/*
 * Checks the velodrome: a pursuit won against a robot and one ended by a catch, a scratch race
 * with every rider placed, team pursuit turns and drops, the tournament ladder and its lives, and
 * round FIT files joined into one. Races step at 0.05 s with capped time, so a race that never
 * ends fails instead of hanging.
 */
using PelveRen.Arcade.Engine;
using PelveRen.Arcade.Games.Velodrome;
using PelveRen.Core;

namespace PelveRen.Tests;

public class VelodromeTests
{
    /// <summary>
    /// Every event here rides at FTP 200 against robots at 100 percent.
    /// </summary>
    static TrackSettings Event(TrackEvent e, int metres) => new() { Event = e, Metres = metres, Ftp = 200, RobotPercent = 100 };

    [Fact]
    public void PursuitAgainstARobotIsRiddenToTheLineForATime()
    {
        // Seed 7, stepped at 220 W until over or 600 s.
        var race = new TrackRace(Event(TrackEvent.Pursuit, 2000), null, 7);
        while (!race.Over && race.Time < 600) race.Step(0.05, 220);

        Assert.Equal(TrackOutcome.Won, race.Outcome);
        Assert.True(race.FullDistance);
        // The winning time lands between 150 and 250 s.
        Assert.InRange(race.ResultTime!.Value, 150, 250);
    }

    [Fact]
    public void PursuitCatchEndsTheRaceShortOfTheDistance()
    {
        // At 450 W over 4000 m the race ends with a catch before the full distance.
        var race = new TrackRace(Event(TrackEvent.Pursuit, 4000), null, 7);
        while (!race.Over && race.Time < 600) race.Step(0.05, 450);

        Assert.Equal(TrackOutcome.Caught, race.Outcome);
        Assert.False(race.FullDistance);
    }

    [Fact]
    public void ScratchAgainstRobotsFinishesWithEveryonePlaced()
    {
        var s = Event(TrackEvent.Scratch, 3000);
        // A field of 4, so all 4 names must come back placed.
        s.Field = 4;
        var race = new BunchRace(s, 3);
        while (!race.Over && race.Time < 900) race.Step(0.05, 260);

        Assert.Equal(TrackOutcome.Finished, race.Outcome);
        var placings = race.Placings();
        Assert.Equal(4, placings.Count);
        // The player's place matches where "YOU" stands in the placings.
        Assert.Equal(race.Place, placings.IndexOf("YOU") + 1);
    }

    [Fact]
    public void TeamPursuitSwingsTheLeaderOffAndDropsARiderOffTheWheel()
    {
        // The player leads from the start, and no shift is due until the turn has run past
        // MinTurn.
        var race = new TeamPursuitRace(Event(TrackEvent.TeamPursuit, 4000), null, 1);
        Assert.True(race.PlayerLeads);
        Assert.False(race.ShiftNow());   // the turn has only just begun
        while (race.Us.Front - race.Us.TurnFrom <= TeamPursuitRace.MinTurn) race.Step(0.05, 300);

        // Once the turn passes MinTurn a shift is due, and the swing puts the player fourth with
        // one turn led.
        Assert.True(race.ShiftNow());
        Assert.Equal(4, race.Position);
        Assert.Equal(1, race.TurnsLed);

        while (!race.Dropped && race.Time < 120) race.Step(0.05, 0);
        // With 0 W the player falls off the wheel and leaves the order, which keeps 3 riders.
        Assert.True(race.Dropped);
        Assert.DoesNotContain(race.Player, race.Us.Order);
        Assert.Equal(3, race.Us.Order.Count);
    }

    /// <summary>
    /// Builds one round's record; a win reads as a time and place 1, a loss as "CAUGHT" and place
    /// 2.
    /// </summary>
    static TournamentRound Ridden(int round, bool won) =>
        new(round, won, won ? "2:10.00" : "CAUGHT", TrackTournament.RobotPercent(round), 130, 220, 2000, won ? 1 : 2, 2, DateTime.UtcNow);

    [Fact]
    public void TournamentRoundWonClimbsTheLadderAndARoundLostCostsALife()
    {
        var store = new SettingsStore(null);
        const TrackEvent e = TrackEvent.Pursuit;

        // A win moves the ladder from round 1 to round 2, where the robot is given more watts.
        Assert.Equal(TrackTournament.Result.Advanced, TrackTournament.Record(store, e, true, Ridden(1, true)));
        Assert.Equal(2, TrackTournament.Round(store, e));
        Assert.True(TrackTournament.Settings(e, 2, new TrackSettings()).RobotWatts > TrackTournament.Settings(e, 1, new TrackSettings()).RobotWatts);

        Assert.Equal(TrackTournament.Result.LostALife, TrackTournament.Record(store, e, false, Ridden(2, false)));
        Assert.Equal(2, TrackTournament.Round(store, e));
        // A loss keeps round 2 and leaves 2 lives.
        Assert.Equal(2, TrackTournament.LivesLeft(store, e));
    }

    [Fact]
    public void TournamentRunEndsOnTheThirdLifeLostOrTheFifteenthWin()
    {
        var store = new SettingsStore(null);
        const TrackEvent e = TrackEvent.Scratch;
        TrackTournament.Record(store, e, true, Ridden(1, true));
        TrackTournament.Record(store, e, false, Ridden(2, false));
        TrackTournament.Record(store, e, false, Ridden(2, false));

        // One win and then three losses: the third loss ends the run.
        Assert.Equal(TrackTournament.Result.RunOver, TrackTournament.Record(store, e, false, Ridden(2, false)));
        // After the run the ladder is back at round 1 with 3 lives, the last run holds all 4
        // rounds, and the best is 1.
        Assert.Equal((1, 3, 4, 1), (TrackTournament.Round(store, e), TrackTournament.LivesLeft(store, e),
            TrackTournament.LastRun(store, e).Count, TrackTournament.Best(store, e)));

        var result = TrackTournament.Result.Advanced;
        // Winning every round up to Rounds crowns a champion: one title, the ladder back at round
        // 1, and a best of 15.
        for (var round = 1; round <= TrackTournament.Rounds; round++) result = TrackTournament.Record(store, e, true, Ridden(round, true));
        Assert.Equal(TrackTournament.Result.Champion, result);
        Assert.Equal((1, 1, 15), (TrackTournament.Titles(store, e), TrackTournament.Round(store, e), TrackTournament.Best(store, e)));
    }

    static string RoundFile(string dir, DateTime start, int seconds)
    {
        // One sample per second at 250 W and 14, with distance growing by 14 each second.
        var samples = Enumerable.Range(1, seconds).Select(i => new RideSample(i, 250, 95, null, 14, i * 14.0, 0)).ToList();
        var file = Path.Combine(dir, $"round {start:HHmm}.fit");
        File.WriteAllBytes(file, FitFile.Write([new FitLap(start, samples)]));
        return file;
    }

    [Fact]
    public void TournamentRoundsAreJoinedIntoOneFitFileInTheOrderTheyWereRidden()
    {
        var dir = Directory.CreateTempSubdirectory().FullName;
        var start = new DateTime(2025, 5, 1, 10, 0, 0, DateTimeKind.Utc);
        // Listed out of order: the later round comes first.
        List<TournamentRide> rides =
        [
            new(RoundFile(dir, start.AddMinutes(10), 30), 2, false, "CAUGHT", start.AddMinutes(11)),
            new(RoundFile(dir, start, 40), 1, true, "2:10.00", start.AddMinutes(1)),
        ];
        // Share gets a context with only the settings, games, exit and rides folder filled in.
        var ctx = new ArcadeContext
        {
            Graphics = null!, Hub = null!, Input = null!, Sfx = null!, Online = null!, Badges = null!, Profiles = null!,
            Settings = new SettingsStore(null), Games = [], Exit = () => { }, RidesFolder = dir,
        };

        var share = TournamentRides.Share(ctx, TrackEvent.Pursuit, rides, TrackTournament.Result.RunOver, 77, false);
        var laps = FitFile.Read(File.ReadAllBytes(share!.FitFile))!;

        // The joined file orders its laps by start time, so the 40-sample round leads and the
        // 30-sample one follows.
        Assert.Equal(new[] { start, start.AddMinutes(10) }, laps.Select(l => l.Start));
        Assert.Equal(new[] { 40, 30 }, laps.Select(l => l.Samples.Count));
    }
}

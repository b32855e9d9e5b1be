using PelveRen.Arcade.Engine;
using PelveRen.Arcade.Games.Velodrome;
using PelveRen.Core;

namespace PelveRen.Tests;

/// <summary>What the online jobs rest on when played from the program's start.</summary>
public class OnlineJobsTests
{
    [Fact]
    public void ALetterTypedInASlowFrameIsTakenOnce()
    {
        // A slow frame runs the screens in several steps; a code typed there (a group, a rider's)
        // must not gain the letter again in each of them.
        var input = new InputState();
        input.AddTyped('v');
        input.Update(new NullBikeHub(), 0.2f, true);
        Assert.Equal("v", input.Typed);
        input.EndFirstStep();
        Assert.Equal("", input.Typed);
    }

    [Fact]
    public void ALiveTrackRaceAgainstAPersonEndsOnItsResults()
    {
        var ctx = ArcadeTests.Context();
        var settings = new TrackSettings { Event = TrackEvent.Pursuit, Metres = 2000, Ftp = 200 };
        var race = new TrackRace(settings, null, 7, "BENT");
        while (!race.Over && race.Time < 600) race.Step(0.05, 300);

        ctx.Screens!.Push(new TrackResultsScreen(settings, race, 7, live: true));
        Assert.IsType<TrackResultsScreen>(ctx.Screens.Top);
    }
}

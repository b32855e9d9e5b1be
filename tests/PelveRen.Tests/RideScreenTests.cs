using Microsoft.Xna.Framework;
using PelveRen.Arcade.Engine;
using PelveRen.Arcade.Games.OpenRoad;
using PelveRen.Arcade.Online;
using PelveRen.Core;

namespace PelveRen.Tests;

/// <summary>Open Road's ride screen, stepped as the arcade steps it, without a window.</summary>
public class RideScreenTests
{
    /// <summary>Steps the arcade until the ride has handed on.</summary>
    static void RideOut(ScreenStack screens, RideScreen ride, float dt = 0.1f)
    {
        for (var frames = 0; screens.Top == ride; frames++)
        {
            Assert.True(frames < 20_000, "the ride never ended");
            screens.Update(dt);
        }
    }

    [Fact]
    public void ShortRideOnDemoWattsReachesItsFinishAndShowsTheResults()
    {
        var hub = new TestHub();
        var screens = ArcadeTests.Context(hub).Screens!;
        var settings = new RideSettings { Distance = 2, Terrain = TerrainKind.Hilly, Robots = 2, DemoWatts = 300, WorldSpeed = 2 };
        var ride = new RideScreen(settings, 5);
        screens.Push(ride);
        RideOut(screens, ride);

        Assert.IsType<RideResultsScreen>(screens.Top);
        Assert.True(ride.Race.Player.FinishTime > 0);
        Assert.Equal(3, ride.Race.Results().Count);
        // The hills reached the trainer on the way, and it was put back to flat at the end.
        Assert.Contains(hub.Grades, g => Math.Abs(g) > 0.5);
        Assert.Equal(0, hub.Grades[^1]);
    }

    [Fact]
    public void WorkoutRideSendsItsTargetsInErgAndTheDemoRiderRidesThem()
    {
        var hub = new TestHub();
        var screens = ArcadeTests.Context(hub).Screens!;
        var workout = new Workout("TEST", WorkoutKind.Mixed, "", [new WorkoutStep(60, 0.5f, 0.5f, "REST"), new WorkoutStep(60, 1.2f, 1.2f, "WORK")]);
        var ride = new RideScreen(WorkoutsScreen.SettingsFor(new RideSettings { Ftp = 250 }, workout), 3);
        screens.Push(ride);
        RideOut(screens, ride);

        Assert.Equal([125, 300], hub.Ergs.Distinct());
        // No grade while the trainer holds the watts: only flat on the way out.
        Assert.All(hub.Grades, g => Assert.Equal(0, g));
        Assert.InRange(ride.Race.Player.Power.Average, 205, 220);
        Assert.IsType<RideResultsScreen>(screens.Top);
    }

    [Fact]
    public void LiveHeatMovesTheOtherRiderAndSendsOurs()
    {
        var ctx = ArcadeTests.Context(new TestHub());
        var me = ctx.Online.Profile.PlayerId;
        var bo = Guid.NewGuid();
        var race = new LiveRaceState(7, DateTimeOffset.UtcNow.AddSeconds(-1), 0, "LIVE RACE", 9, 10, 1, 0, DateTimeOffset.UtcNow,
            true, 0, 1, 2, [new(me, "ANNA", 1), new(bo, "BO", 1)]);
        // Two ends of the heat's channel, joined by hand instead of by the server.
        var ours = new RealtimeChannel("http://127.0.0.1", "", LiveRide.ChannelName(race), connect: false);
        var theirs = new RealtimeChannel("http://127.0.0.1", "", LiveRide.ChannelName(race), connect: false);
        var live = new LiveRide(race, ours, 0);
        var ride = new RideScreen(live.Settings(new RideSettings()), race.Seed, 0, live);
        ctx.Screens!.Push(ride);
        var rival = ride.Race.Riders.Single(r => r.RemoteId == bo);

        // BO's machine says BO is 120 m down the road at 10 m/s.
        new LiveRide(race, theirs, 0).Send(bo, "BO", new Rider("BO", Color.Red, true) { S = 120, Speed = 10, Watts = 250 }, 1, false);
        theirs.DeliverTo(ours);
        ctx.Screens.Update(0.1f);
        Assert.Equal(120, rival.S, 1);
        for (var i = 0; i < 10; i++) ctx.Screens.Update(0.1f);
        Assert.Equal(130, rival.S, 0);

        // Ours went out too, with the robots this machine rides for the heat.
        ours.DeliverTo(theirs);
        var heard = new List<string>();
        while (theirs.TryReceive(out _, out var payload)) heard.Add(payload.GetProperty("p").GetString()!);
        Assert.Equal(me.ToString(), heard[0]);
        Assert.Equal(1 + LiveLevels.RobotsFor(2), heard.Distinct().Count());
    }
}

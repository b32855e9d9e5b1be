/*
 * Checks the Open Road game: generated routes and their zones and climbs, a city circuit, the land
 * builder, the Alpe d'Huez data, scenery model picks, and the ride race's physics and drafting.
 * Fixed seeds make every generated route repeat from run to run.
 */
using PelveRen.Arcade.Engine;
using PelveRen.Arcade.Games.OpenRoad;
using PelveRen.Core;

namespace PelveRen.Tests;

public class OpenRoadTests
{
    [Fact]
    public void OpenRoadHasItsDistanceClimbsAndZones()
    {
        var route = Route.Generate(7, TerrainKind.Alpine, 30_000);
        Assert.Equal(30_000, route.Length);
        Assert.Equal(Zone.Village, route.Zones[0].Kind);
        // Zones tile the route without gaps: each ends where the next begins, and the last reaches
        // the route's length or beyond.
        Assert.All(route.Zones.Zip(route.Zones.Skip(1)), z => Assert.Equal(z.First.End, z.Second.Start));
        Assert.True(route.Zones[^1].End >= route.Length);
        Assert.NotEmpty(route.Climbs);
        // Every climb is at least 400 long, averages over 3 and ends inside the route.
        Assert.All(route.Climbs, c => Assert.True(c.Length >= 400 && c.AverageGrade > 3 && c.End <= route.Length));
        // The climbs' gains can't add up to more than the route's total climb, give or take 0.01
        // of rounding.
        Assert.True(route.Climbs.Sum(c => c.Gain) <= route.TotalClimb + 0.01f);
    }

    [Fact]
    public void CityCircuitHasItsLapClimbAndStretches()
    {
        var rio = Circuits.Rio;
        // A city route one lap long, so length and lap length agree.
        var route = Route.City(rio, 1, rio.Lap);
        Assert.Equal(rio.Lap, route.Length);
        Assert.Equal(rio.Lap, route.LapLength);
        // The first zones carry the circuit's stretch names in order.
        Assert.Equal(rio.Stretches.Select(s => s.Name), route.Zones.Take(rio.Stretches.Length).Select(z => z.Name));
        var climb = Assert.Single(route.Climbs);
        // The single climb's midpoint must fall in the zone named SANTA TERESA.
        Assert.Equal("SANTA TERESA", route.ZoneAt(climb.Start + climb.Length / 2).Name);
        Assert.InRange(climb.AverageGrade, 5, 8);
    }

    [Fact]
    public void LandBuilderBuildsPiecesOfTheRoadAndTheClimb()
    {
        var alpe = Circuits.AlpeDHuez;
        // The same hilly route in two styles, then the Alpe circuit with its own theme.
        foreach (var (route, theme, style) in new[] {
            (Route.Generate(3, TerrainKind.Hilly, 3000), RideThemes.SpringMorning, RideStyle.Nature),
            (Route.Generate(3, TerrainKind.Hilly, 3000), RideThemes.SpringMorning, RideStyle.Neon),
            (Route.City(alpe, 1, alpe.Lap), alpe.Theme, RideStyle.Nature) })
        {
            var land = new LandBuilder(route, theme, route.Length, style, GraphicsLevel.High);
            // The first 25 pieces must each have ground and lit vertices.
            for (int k = 0; k < 25; k++)
            {
                var piece = land.Build(k);
                Assert.NotEmpty(piece.Ground);
                Assert.NotEmpty(piece.Lit.Vertices);
            }
        }
    }

    [Fact]
    public void AlpeDataMakesTheClimb()
    {
        var road = AlpeData.Road;
        Assert.Equal(21, road.Virages.Length);
        Assert.All(Circuits.AlpeDHuez.Stretches, s => Assert.True(s.Length > 0));
        // The finish lies between the start of the climb and the end of the road.
        Assert.InRange(road.Finish, road.ClimbFrom, road.Length);
        // The near land holds the road's first point and the far land its last.
        Assert.NotNull(AlpeData.Land.At(road.X[0], road.Y[0]));
        Assert.NotNull(AlpeData.Far.At(road.X[^1], road.Y[^1]));
    }

    [Fact]
    public void SceneryHoldsEveryModelATourPicks()
    {
        // A seeded Random makes the 40 picks per model and theme repeat between runs.
        var rng = new Random(1);
        // High summer with its snow line at 0 is added as one more theme to pick from.
        var themes = RideThemes.All.Append(Styles.Outrun).Append(RideThemes.HighSummer with { SnowLine = 0 });
        foreach (var theme in themes)
            foreach (var classic in new[] { "tree", "trees", "trees-tall", "forest", "house-a", "garage", "truck-red", "tents", "cloud" })
                for (int i = 0; i < 40; i++)
                    Assert.Contains(Styles.TourModel(classic, rng, theme).model, Scenery.Names);
    }

    [Fact]
    public void RideRaceMovesRidersByPhysicsAndRanksThem()
    {
        var settings = new RideSettings { Distance = 2, WorldSpeed = 0 };
        var race = new RideRace(Route.Flat(2500), settings, [100], 5);
        // Steps of 0.25 s, capped at 4000 steps (1000 s), at 300 W on a flat road.
        for (int i = 0; i < 4000 && !race.PlayerDone; i++) race.Step(0.25, 300, 0, true);
        Assert.True(race.PlayerDone);
        // By the finish the player's speed has settled, to 2 decimals, at the steady speed for 300
        // W on a 0 grade.
        Assert.Equal(CyclingPhysics.SteadySpeed(300, 0, race.Crr, race.CdA, settings.Mass), race.Player.Speed, 2);
        Assert.Same(race.Player, race.Standings()[0]);
        var rows = race.Results();
        // The player's row holds a ridden time, while the robot behind has an estimated, slower
        // one.
        Assert.True(rows[0].IsPlayer && !rows[0].Estimated);
        Assert.True(rows[1].Estimated && rows[1].Time > rows[0].Time);
    }

    [Fact]
    public void ARobotKeepsThePacersWheel()
    {
        var race = new RideRace(Route.Flat(2500), new RideSettings { Distance = 2, WorldSpeed = 0 }, [200], 5);
        var robot = race.Riders.First(r => r.Robot != null);
        // The pacer shares the robot's lane, so it is the wheel in front of it.
        var pacer = new Rider("DERNY", Microsoft.Xna.Framework.Color.Black, false) { Lane = robot.Lane };
        race.Pacer = pacer;
        // The robot looks for a wheel at once.
        robot.LaneTimer = 0;
        for (int i = 0; i < 40; i++)
        {
            // The pacer holds 5 m ahead of the robot, at its speed.
            (pacer.S, pacer.Speed) = (robot.S + 5, robot.Speed);
            // Forty steps of 0.05 s give the robot 2 s to pick up the pacer's wheel.
            race.Step(0.05, 0, 0, true);
        }
        Assert.Same(pacer, robot.Wheel);
    }
}

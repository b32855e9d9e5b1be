/*
 * Checks the rules and scoring of the party games: the sprint grand prix, gear tower levels, watt
 * invaders, the hexathlon, fire crew, sky rings, the mesh builder's faces, and demo watts kept off
 * the standings. Most tests feed fixed inputs to a rule function and compare the numbers it gives
 * back.
 */
using Microsoft.Xna.Framework;
using PelveRen.Arcade.Engine;
using PelveRen.Arcade.Games.Coop;
using PelveRen.Arcade.Games.FireCrew;
using PelveRen.Arcade.Games.GearTower;
using PelveRen.Arcade.Games.Hexathlon;
using PelveRen.Arcade.Games.PixelSprint;
using PelveRen.Arcade.Games.SkyRings;
using PelveRen.Arcade.Games.WattInvaders;
using PelveRen.Arcade.Online;
using PelveRen.Core;

namespace PelveRen.Tests;

public class PartyGamesTests
{
    [Fact]
    public void SprintGrandPrixLegScoresAndReportsTheBestLap()
    {
        var settings = new SprintSettings { Opponents = 2 };
        // Random(1) keeps the grand prix draw the same on every run.
        var gp = new GrandPrix(settings, new Random(1));
        var setup = gp.CurrentRace(settings);
        Assert.Equal(["RED", "BLUE"], setup.Opponents.Select(o => o.Name));

        var me = new Car(SprintRules.PlayerName, SprintRules.PlayerColor, true);
        // Laps of 31.5 and 29.25 s make the best lap 29.25.
        me.LapTimes.AddRange([31.5, 29.25]);
        me.Power.Add(61, 240);
        Assert.False(me.Finished);
        // Finished turns true once FinishTime is set.
        me.FinishTime = 61;
        Assert.True(me.Finished);
        var result = new RaceResult(
            [new(1, me.Name, me.Color, true, me.FinishTime, 240, 240, me.BestLap, null),
             new(2, "RED", Color.Red, false, 62, 230, 260, 30, 230)],
            me.Power, me.BestLap);
        gp.Record(result);
        // The win is worth 10 points at the head of the standings.
        Assert.Equal(("YOU", 10), (gp.Standings()[0].Name, gp.Standings()[0].Points));
        // The score is the best lap in milliseconds: 29.25 s gives 29250.
        Assert.Equal(29250, RoundReports.Sprint(setup, result).Score);
    }

    [Fact]
    public void TowerFloorsHandOverAtTheLaddersAndBeltsAreZones()
    {
        // A level number past the end of the list wraps round: All.Count + 5 gives the conveyor
        // factory on loop 1.
        var (def, loop) = LevelDefs.ForLevel(LevelDefs.All.Count + 5);
        Assert.Equal(("CONVEYOR FACTORY", 1), (def.Name, loop));
        var level = new TowerLevel(def);
        for (int f = 0; f < level.TopFloor; f++)
        {
            // Each floor's target x is the next floor's entry x, and each ladder's top sits on the
            // surface of the floor above at the ladder's x.
            Assert.Equal(level.TargetX(f), level.EntryX(f + 1));
            Assert.Equal(level.Floors[f + 1].YAt(level.Ladders[f].X), level.Ladders[f].Top);
        }
        Assert.All(level.Hazards.Where(h => h.Kind == HazardKind.Conveyor), h => Assert.True(h.IsZone));

        // Level 4 has a gap hazard to test against.
        var holes = new TowerLevel(LevelDefs.ForLevel(4).Item1);
        var gap = holes.Hazards.First(h => h.Kind == HazardKind.Gap);
        Assert.True(holes.IsOverGap(gap.Floor, gap.X));
        Assert.False(holes.IsOverGap(gap.Floor, gap.Left + 1));
    }

    [Fact]
    public void InvadersFireWithWattsAndShareTheProfileFtp()
    {
        // The fire rate is 0 at 0.2, 4 at 1.0 and 8 at 2.0.
        Assert.Equal(0, InvaderRules.FireRate(0.2));
        Assert.Equal(4, InvaderRules.FireRate(1.0), 6);
        Assert.Equal(8, InvaderRules.FireRate(2.0));
        // Rows 0 to 4 are worth 30, 20, 20, 10 and 10 points.
        Assert.Equal([30, 20, 20, 10, 10], Enumerable.Range(0, 5).Select(InvaderRules.PointsForRow));

        var store = new SettingsStore(null);
        // The FTP saved through the hexathlon's settings is the one invaders loads, so the two
        // games share it.
        new HexSettings { Ftp = 260 }.Save(store);
        var settings = InvaderSettings.Load(store);
        Assert.Equal(260, settings.Ftp);
        settings.Lives = 1;
        settings.AutoPilot = true;
        var report = RoundReports.Invaders(settings, new InvaderResult(1200, 2, 50, 80, 60, 1, new PowerTracker(), true));
        Assert.Equal(("5l-auto", 1200, 260), (report.Category, report.Score, report.Ftp));
    }

    [Fact]
    public void HexathlonMarksScoreDecathlonPoints()
    {
        Assert.Equal(1096, DecathlonPoints.For(EventKind.Sprint100, 10.0));
        Assert.Equal(814, DecathlonPoints.For(EventKind.LongJump, 7.0));
        Assert.Equal(0, DecathlonPoints.For(EventKind.Discus, null));
        Assert.True(EventInfo.Meets(EventKind.Sprint100, 14.0));
        Assert.False(EventInfo.Meets(EventKind.Discus, 23.9));

        // Index 4 is the discus.
        var meet = new Meet(new HexSettings()) { Index = 4 };
        Assert.Equal(EventKind.Discus, meet.Current);
        meet.Results.Add(new EventResult(EventKind.Sprint100, 10.0, 1096, 11, 861, true, 300, 500));
        meet.Results.Add(new EventResult(EventKind.LongJump, null, 0, 6, 0, false, 250, 400));
        var report = RoundReports.Hexathlon(meet, disqualified: true);
        // A disqualified meet scores the sum of its event points, 1096 + 0, and gets no category.
        Assert.Equal((1096, (string?)null), (report.Score, report.Category));
    }

    [Fact]
    public void FireCrewPressureAndTheTeamReport()
    {
        Assert.Equal(0, FireRules.WaterSpeed(0.2));
        Assert.Equal(340, FireRules.WaterSpeed(1.0));
        // Water speed is 0 at 0.2, 340 at 1.0 and 470 at 2.0.
        Assert.Equal(470, FireRules.WaterSpeed(2.0));
        // Rise 1, 2 and 9 give 3, 4 and 6 floors.
        Assert.Equal([3, 4, 6], new[] { 1, 2, 9 }.Select(FireRules.Floors));

        var team = new Team(new CoopSettings { Names = ["ANNA", "BO", "", ""] });
        team.Rider.Power.Add(120, 200);
        // Swap trades rider and partner, so BO rides the second part.
        team.Swap();
        Assert.Equal(("BO", "ANNA"), (team.Rider.Name, team.Partner.Name));
        team.Rider.Power.Add(60, 300);
        var report = RoundReports.Coop("fire", team, 900, "bo");
        Assert.Equal(("team", 900, "ANNA, BO", 117), (report.Category, report.Score, report.Team, report.PctFtp));
        // The report's ride is the second player's power record.
        Assert.Same(team.Players[1].Power, report.Ride);
    }

    [Fact]
    public void SkyCourseIsFlownThroughByHoldingEachRingsPower()
    {
        // Seeds 1, 1 and a course of exactly RingCount(1) rings.
        var rings = RingCourse.Generate(1, 1);
        Assert.Equal(SkyRules.RingCount(1), rings.Count);
        var flight = new Flight(1);
        int hits = 0;
        foreach (var ring in rings)
        {
            // Flies at 1/60 s per frame up to each ring, at that ring's altitude and auto-steered
            // toward it.
            while (flight.Distance < ring.Distance)
                flight.Update(1 / 60f, SkyRules.Altitude(ring.Fraction), flight.AutoSteer(ring, 0), 0);
            // A hit means being within the ring's radius in x and altitude, with the ring's x
            // taken at the flight's time.
            if (new Vector2(flight.X - ring.XAt(flight.Time), flight.Altitude - ring.Altitude).Length() <= ring.Radius) hits++;
        }
        Assert.Equal(rings.Count, hits);
    }

    [Fact]
    public void MeshBuilderFacesAreLitFromOutside()
    {
        var box = new MeshBuilder();
        box.Box(Vector3.Zero, Vector3.One, Color.Red, Color.White);
        // 6 faces of 2 triangles of 3 vertices make 36 vertices, and 6 of them take the second
        // colour.
        Assert.Equal(36, box.Vertices.Count);
        Assert.Equal(6, box.Vertices.Count(v => v.Color == Color.White));
        var cone = new MeshBuilder();
        cone.Cone(Vector3.Zero, 1, 2, 6, Color.Green);
        // A cone with 6 sides gives 36 vertices.
        Assert.Equal(6 * 6, cone.Vertices.Count);
        var cap = new MeshBuilder();
        cap.Cone(Vector3.Zero, MathF.Sqrt(2), 1, 4, Color.Gray, MathF.PI / 4);   // square on a 2 x 2 box
        Assert.True(Vector3.Distance(new Vector3(1, 0, 1), cap.Vertices[0].Position) < 1e-4f);
        // For every triangle, the normal must be of unit length and point away from the mesh's
        // centre.
        foreach (var (mesh, centre) in new[] { (box, new Vector3(0.5f)), (cone, new Vector3(0, 0.5f, 0)) })
            for (int i = 0; i < mesh.Vertices.Count; i += 3)
            {
                var face = (mesh.Vertices[i].Position + mesh.Vertices[i + 1].Position + mesh.Vertices[i + 2].Position) / 3;
                Assert.Equal(1, mesh.Vertices[i].Normal.Length(), 4);
                Assert.True(Vector3.Dot(mesh.Vertices[i].Normal, face - centre) > 0);
            }
    }

    [Fact]
    public void WithoutATrainerTheDemoWattsRideAndStayOffTheStandings()
    {
        IBikeHub hub = new NullBikeHub();
        var settings = new CoopSettings { PlayerCount = 1 };
        var team = new Team(settings);
        // As CoopGameScreen.Update: the hub's power, else the demo watts, flagged as demo.
        team.Rider.Power.Add(90, hub.PowerW ?? settings.DemoWatts, hub.PowerW is null);
        var report = RoundReports.Coop("sky", team, 500, "");
        // NullBikeHub reports no power, so the 220 average comes from the demo watts, and one
        // player rides solo.
        Assert.Equal(("solo", 220), (report.Category, report.AverageWatts));
        // Samples flagged as demo don't count as real watts.
        Assert.False(OnlineRules.RealWatts(report.Riders));
    }
}

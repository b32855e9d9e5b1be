/*
 * Drives the client's online classes against a real game server built in-process by its own
 * Program.Build. One StandInServer is shared by every test in the class through xUnit's class
 * fixture, and each test makes fresh OnlineService clients aimed at its Url. The tests cover
 * submitting a round and reading its rank, moving a rider by code, party lobbies that start road
 * and track races, and joining a live race and talking over its channel. Client work here is
 * queued or socket-driven, so Until polls a condition instead of waiting a fixed time.
 */
using Microsoft.AspNetCore.Builder;
using PelveRen.Arcade.Engine;
using PelveRen.Arcade.Games.OpenRoad;
using PelveRen.Arcade.Online;
using PelveRen.Core;

namespace PelveRen.Tests;

/// <summary>The stand-in of the online server, on a free loopback port for the tests below.</summary>
public sealed class StandInServer : IAsyncLifetime
{
    /// <summary>
    /// Left as null! until xUnit calls InitializeAsync, which runs before any test in the class.
    /// </summary>
    public WebApplication App { get; private set; } = null!;
    public string Url => App.Urls.First();

    public async Task InitializeAsync()
    {
        // Port 0 lets the operating system pick a free port, so a busy fixed port can't stop the
        // run.
        App = PelveRen.GameServer.Program.Build("--urls", "http://127.0.0.1:0");
        await App.StartAsync();
    }

    public async Task DisposeAsync() => await App.DisposeAsync();
}

/// <summary>The online jobs, through the client's own classes against the stand-in.</summary>
public class OnlineServerTests(StandInServer server) : IClassFixture<StandInServer>
{
    /// <summary>
    /// A test that needs RiderFile.Export to read the same store passes its own settings; otherwise
    /// each client gets a store of its own. The profile is saved before any request so the name and
    /// group go with it.
    /// </summary>
    OnlineService Online(string name, string group = "", SettingsStore? settings = null)
    {
        var online = new OnlineService(settings ?? new SettingsStore(null), null, server.Url);
        online.Profile.Save(name, group);
        return online;
    }

    /// <summary>
    /// Checks done before each wait, so a condition that is already true returns at once; otherwise
    /// it waits 20 ms at a time and fails once 10,000 ms have passed.
    /// </summary>
    static async Task Until(Func<bool> done)
    {
        for (var waited = 0; !done(); waited += 20)
        {
            Assert.True(waited < 10_000, "timed out");
            await Task.Delay(20);
        }
    }

    [Fact]
    public async Task FinishedRoundLandsOnItsBoardWithItsRank()
    {
        var online = Online("ANNA");
        var ride = new PowerTracker();
        // Ninety one-second samples at 200 W make the ride and the riders of the report.
        for (var second = 0; second < 90; second++) ride.Add(1, 200);
        var category = Leaderboards.HexKey(true, false);
        var round = online.Submit(new RoundReport { Game = "hex", Category = category, Score = 5000, Riders = [ride], Ride = ride, Ftp = 200 });

        double now = 0;
        // The clock handed to Update moves on by 1 at each poll; the loop ends only when the queue
        // has drained and the status has reached its all-time form.
        await Until(() => { online.Update(now += 1); return online.Queued == 0 && round.StatusText(online).EndsWith("ALL TIME"); });
        // "#1 OF 1" holds only because no other test in this class posts to this hex category.
        Assert.Equal("NEW ALL-TIME BEST!  #1 TODAY  -  #1 OF 1 ALL TIME", round.StatusText(online));
        var board = await online.Leaderboard("hex", category, Period.Day, null);
        Assert.Equal((1L, "ANNA", 5000), (board[0].Rank, board[0].Name, board[0].Score));
    }

    [Fact]
    public async Task RiderSentByCodeComesBackInAnotherProfile()
    {
        var settings = new SettingsStore(null);
        var from = Online("CARL", settings: settings);
        // The rider goes out as the packed export of the sender's settings; the ticket carries the
        // code that fetches it back.
        var ticket = await from.SendRider(RiderFile.Pack(RiderFile.Export(settings)));

        var other = Online("");
        // A second client with an empty name fetches by code and reads the name and player id keys
        // back out of the packed rider.
        var brought = RiderFile.Read((await other.FetchRider(ticket!.Code))!);
        Assert.Equal(("CARL", from.Profile.PlayerId.ToString()), (brought[RiderFile.NameKey], brought[RiderFile.PlayerKey]));
        // A code brings its rider once.
        Assert.Null(await other.FetchRider(ticket.Code));
    }

    [Fact]
    public async Task PartyLobbyStartsARaceForTheWholeGroup()
    {
        var anna = Online("ANNA", "PARTY1");
        var bo = Online("BO", "PARTY1");
        await anna.PartyPing(anna.Profile.Group, 200);
        // The lobby returned to the second ping lists both members, in the order they pinged.
        var lobby = await bo.PartyPing(bo.Profile.Group, 260);
        Assert.Equal(["ANNA", "BO"], lobby!.Members.Select(m => m.Name));

        // The DistanceKm 10 and Terrain 1 checked on the race below come from the 10 and the 1
        // passed here.
        var started = await bo.PartyStart(bo.Profile.Group, 260, false, 10, 1, 3);
        Assert.True(started!.HasRace);
        Assert.Equal("BO", started.StartedBy);
        // Anna, who didn't start it, reaches the race through its id alone.
        var race = await anna.LiveHeartbeat(started.RaceId!.Value);
        Assert.Equal((10, 1, 2), (race!.DistanceKm, race.Terrain, race.Players.Count));
        Assert.Equal("live-race-" + race.RaceId + "-h0", LiveRide.ChannelName(race));

        // A track party race has a match and no road race: it is a race too.
        await anna.PartyPing("PARTY2", 200);
        await bo.PartyPing("PARTY2", 260);
        // With the true flag the start makes a match, so MatchId is set instead of a road race,
        // and HasRace still reports true.
        var pursuit = await anna.PartyStart("PARTY2", 200, true, 2, 0, 0);
        Assert.True(pursuit!.HasRace);
        var match = await bo.PartyTrackState(pursuit.MatchId!.Value);
        Assert.Equal((2, 2), (match!.Km, match.Players.Count));
    }

    [Fact]
    public async Task LiveRaceJoinedAndItsRidersHearEachOther()
    {
        var anna = Online("ANNA");
        var bo = Online("BO");
        // The second board, so the heats can't be made between the two joins.
        var slot = (await anna.LiveSchedule())[1];
        // Both join the same slot by its start time and must land in one race.
        var mine = await anna.LiveJoin(slot.StartAt, 200);
        var theirs = await bo.LiveJoin(slot.StartAt, 260);
        Assert.Equal(mine!.RaceId, theirs!.RaceId);
        Assert.Equal(["ANNA", "BO"], theirs.Players.Select(p => p.Name));

        // The channel names come from each side's own join result, so they meet only if both
        // results describe the same race.
        using var sender = anna.OpenChannel(LiveRide.ChannelName(mine))!;
        using var hearer = bo.OpenChannel(LiveRide.ChannelName(theirs))!;
        var heard = "";
        // Sent again until the other socket has joined and hears it.
        await Until(() =>
        {
            // Each poll either takes what the hearer got or, while the sender is connected, sends
            // the position again, so a message sent before the hearer joined isn't lost to the
            // test.
            if (hearer.TryReceive(out var name, out var payload)) heard = name + " " + payload.GetProperty("p").GetString();
            else if (sender.Connected) sender.Broadcast(LiveRide.PositionEvent, new Dictionary<string, object?> { ["p"] = anna.Profile.PlayerId.ToString() });
            return heard.Length > 0;
        });
        Assert.Equal(LiveRide.PositionEvent + " " + anna.Profile.PlayerId, heard);
        // The sender does not get its own broadcast back.
        Assert.False(sender.TryReceive(out _, out _));
    }
}

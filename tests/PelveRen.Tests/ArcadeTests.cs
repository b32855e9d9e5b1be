/*
 * Exercises the arcade layer through its public pieces: profiles and their settings files, FTP
 * learning and the weekly goal from finished rounds, badges, the hand-over to a running copy,
 * score and board traffic to the database, and controller control of a menu. Context builds a
 * fresh ArcadeContext over a temp folder of its own, and Ride builds a PowerTracker of steady
 * one-second readings that the rounds are fed. Answering stands in for the network under the
 * online client, recording each request with its body and replying through a given function, so
 * the test can check exactly what went out.
 */
using System.Net;
using System.Text.Json;
using PelveRen.Arcade.Badges;
using PelveRen.Arcade.Engine;
using PelveRen.Arcade.Online;
using PelveRen.Core;

namespace PelveRen.Tests;

public class ArcadeTests
{
    /// <summary>The context as ArcadeGame builds it, over a profiles folder of its own.</summary>
    internal static ArcadeContext Context(IBikeHub? hub = null, string? folder = null)
    {
        // Without a folder each call makes a new temp directory. The path given is settings.json;
        // the test below shows that a second profile's settings go to settings.<id>.json beside
        // it.
        var profiles = new Profiles(Path.Combine(folder ?? Directory.CreateTempSubdirectory().FullName, "settings.json"));
        var settings = profiles.Open(profiles.Active);
        // The badge book knows two party games, sprint and tower; the all-games badge in
        // BadgesComeFromTheRoundsThatEarnThem is earned once both have been played.
        var ctx = new ArcadeContext
        {
            Graphics = null!, Hub = hub ?? new NullBikeHub(), Input = new InputState(), Sfx = new Sfx(),
            Settings = settings, Profiles = profiles, Online = new OnlineService(settings, null, "http://127.0.0.1:9"),
            Badges = new BadgeBook(settings, ["sprint", "tower"]), Games = [], Exit = () => { },
        };
        // The screen stack is set after the initializer because it takes the finished context.
        ctx.Screens = new ScreenStack(ctx);
        return ctx;
    }

    /// <summary>A ride of steady watts, one reading a second.</summary>
    internal static PowerTracker Ride(int seconds, double watts, bool demo = false)
    {
        var power = new PowerTracker();
        // Each Add is one second at the given watts. The demo flag marks the readings, and the FTP
        // and badge tests show that such rounds teach nothing.
        for (var s = 0; s < seconds; s++) power.Add(1, watts, demo);
        return power;
    }

    [Fact]
    public void ProfilesKeepTheirOwnSettings()
    {
        var folder = Directory.CreateTempSubdirectory().FullName;
        var ctx = Context(folder: folder);
        ctx.Online.Profile.Save("ANNA", "");
        var second = ctx.Profiles.Add();
        // Switching makes the new profile the active one and moves the online profile over to it,
        // so the next Save lands in that profile and not the first.
        ctx.SwitchProfile(second);
        ctx.Online.Profile.Save("BO", "CLUB");
        // Pending settings are written out so that the fresh Profiles below reads them from disk.
        SettingsStore.FlushAll();

        Assert.True(File.Exists(Path.Combine(folder, $"settings.{second}.json")));
        // A second Profiles over the same folder checks that the active id and each name survived
        // on disk.
        var again = new Profiles(Path.Combine(folder, "settings.json"));
        Assert.Equal(second, again.Active);
        Assert.Equal("BO", new PlayerProfile(again.Open(second)).Name);
        Assert.Equal("ANNA", new PlayerProfile(again.Open(Profiles.First)).Name);
        ctx.SwitchProfile(Profiles.First);
        Assert.Equal("ANNA", ctx.Online.Profile.Name);
    }

    [Fact]
    public void BroughtRiderTakesTheFreshProfileButNeverOneInUse()
    {
        // The first start writes the player's id and secret and whether the last start drew; the
        // rider may have chosen a graphics level before bringing a rider.
        var ctx = Context();
        ctx.Settings.Set("app.drawn", "1");
        ctx.Settings.Set(GraphicsDetail.Key, 3);
        Dictionary<string, string> Rider(string name) => new() { ["online.name"] = name, ["online.playerId"] = Guid.NewGuid().ToString() };

        // The first profile has settings keys but no rider name, so it still counts as fresh: the
        // rider goes into it and no id is added.
        Assert.Equal(Profiles.First, ctx.Profiles.Bring(Rider("CARL")));
        Assert.Equal([Profiles.First], ctx.Profiles.Ids);
        // The first profile now holds a rider, so the next rider gets a new profile, p2.
        Assert.Equal("p2", ctx.Profiles.Bring(Rider("DEE")));
        Assert.Equal("CARL", ctx.Profiles.Open(Profiles.First).GetString("online.name", ""));
    }

    [Fact]
    public void FinishedRoundsLearnTheFtpAndMeetTheWeeklyGoal()
    {
        var ctx = Context();
        // A new context starts with a goal of three rides a week.
        Assert.Equal(new WeeklyGoal(GoalKind.Rides, 3), ctx.Training.Goal);
        for (var round = 1; round <= 3; round++)
        {
            // The rounds are 20 minutes each at 220, 240 and 260 W.
            var ride = Ride(20 * 60, 200 + 20 * round);
            ctx.FinishRound(new RoundReport { Game = "tower", Riders = [ride], Ride = ride });
            // Until the third ride the rider's own FTP stands.
            Assert.Equal(round == 3, ctx.Ftp.Auto);
        }
        // 20 minutes at 260 W reads as 95 %: 247 W.
        Assert.Equal(247, ctx.Ftp.Ftp);
        // Three rides this week meet the three-ride goal, which makes a streak of one week.
        Assert.True(ctx.Training.Goal.Met(ctx.Training.Week(DateOnly.FromDateTime(DateTime.Now))));
        Assert.Equal(1, ctx.Training.WeekStreak(DateOnly.FromDateTime(DateTime.Now)));

        // Demo watts teach nothing.
        var demo = Ride(20 * 60, 400, demo: true);
        ctx.FinishRound(new RoundReport { Game = "tower", Riders = [demo], Ride = demo });
        Assert.Equal(247, ctx.Ftp.Ftp);

        // A test result stands against the rides before it: a weaker ride after it changes nothing.
        ctx.Ftp.TestResult(220);
        var after = Ride(20 * 60, 200);
        ctx.FinishRound(new RoundReport { Game = "tower", Riders = [after], Ride = after });
        // Twenty minutes at 200 W would read as 190 W (95 % of 200), under the test result, so the
        // FTP stays at 220.
        Assert.Equal(220, ctx.Ftp.Ftp);
    }

    [Fact]
    public void ASecondCopyHandsOverToTheRunningOne()
    {
        // The handler ignores what is handed over; HandOver then reaches this listener and returns
        // true.
        SingleInstance.Listen(_ => { });
        // A plain second launch, with nothing to hand over, still finds the running copy.
        Assert.True(SingleInstance.HandOver([]));
    }

    [Fact]
    public void BadgesComeFromTheRoundsThatEarnThem()
    {
        var ctx = Context();
        var day = new DateOnly(2026, 3, 2);
        // Seventy minutes at 180 W over a 30 km road, finished second of five, earns hour,
        // first-ride and podium, in that order.
        var first = Ride(70 * 60, 180);
        var earned = ctx.Badges.Record(new RoundReport
        {
            Game = "ride", Riders = [first], Ride = first,
            OpenRoad = new OpenRoadFacts(Km: 30, Climbed: 120, Seconds: 70 * 60, Position: 2, Riders: 5, Finished: true, Daily: false, Live: false, BeatGhost: false),
        }, day);
        Assert.Equal(["hour", "first-ride", "podium"], earned.Select(b => b.Id));

        var sprint = Ride(120, 200);
        // The rounds fall on three days in a row: sprint on the second, tower on the third, so
        // tower both completes the two party games and makes the three-day streak.
        ctx.Badges.Record(new RoundReport { Game = "sprint", Riders = [sprint], Ride = sprint }, day.AddDays(1));
        Assert.Equal(1, ctx.Badges.PartyGamesPlayed);
        var tower = Ride(120, 200);
        earned = ctx.Badges.Record(new RoundReport { Game = "tower", Riders = [tower], Ride = tower }, day.AddDays(2));
        Assert.Equal(["all-games", "streak-3"], earned.Select(b => b.Id));
        // Nothing is learnt from demo watts.
        var demo = Ride(120, 200, demo: true);
        Assert.Empty(ctx.Badges.Record(new RoundReport { Game = "tower", Riders = [demo], Ride = demo }, day.AddDays(3)));
        // The demo round on the fourth day leaves the streak at three.
        Assert.Equal(3, ctx.Badges.Stats.Streak);
    }

    /// <summary>
    /// The lock guards the list against sends that overlap.
    /// </summary>
    sealed class Answering(Func<HttpRequestMessage, string, HttpResponseMessage> answer) : HttpMessageHandler
    {
        public readonly List<(HttpRequestMessage Request, string Body)> Seen = [];
        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancel)
        {
            var body = await request.Content!.ReadAsStringAsync(cancel);
            lock (Seen) Seen.Add((request, body));
            return answer(request, body);
        }
    }

    [Fact]
    public async Task ScoresAndBoardsGoOutAsTheDatabaseTakesThem()
    {
        // The score landed earlier (409), then the board answers.
        var handler = new Answering((request, _) => request.RequestUri!.AbsolutePath.EndsWith("/rpc/leaderboard")
            ? new HttpResponseMessage(HttpStatusCode.OK) { Content = new StringContent("""[{"rank":1,"player_id":"5d9c0a3e-3b8f-4a51-9b5e-0f6d3a2c1b11","name":"ANNA","group_code":"","score":4200,"lower_is_better":false,"team":"","created_at":"2026-03-02T10:00:00Z","country":"DK"}]""") }
            : new HttpResponseMessage(HttpStatusCode.Conflict));
        var settings = new SettingsStore(null);
        // The client sends through the recording handler, so every request is seen and no network
        // is used.
        var online = new OnlineService(settings, new SupabaseClient("http://db.test/", "eyJhbGciOiJIUzI1NiJ9.e30.sig", handler));
        online.Profile.Save("ANNA", "");
        var board = Leaderboards.Find("tower")!.Categories[0];
        var ride = Ride(120, 200);
        // Submit only queues the round; the requests go out during Update.
        var round = online.Submit(new RoundReport { Game = "tower", Category = board.Key, Score = 4200, Riders = [ride], Ride = ride, Ftp = 250 });
        // Up to 200 frames, 10 ms apart, until the queue is empty; the score insert gets a 409,
        // which still counts as sent.
        for (var frame = 0; frame < 200 && online.Queued > 0; frame++)
        {
            online.Update(frame);
            await Task.Delay(10);
        }

        Assert.Equal(0, online.Queued);
        Assert.True(round.Sent);
        // The score insert is the first request seen.
        var (insert, body) = handler.Seen[0];
        Assert.Equal("http://db.test/rest/v1/scores", insert.RequestUri!.ToString());
        Assert.Equal("return=minimal", insert.Headers.GetValues("Prefer").Single());
        Assert.Equal("Bearer", insert.Headers.Authorization!.Scheme);
        Assert.Equal(online.Profile.Secret, insert.Headers.GetValues("X-Player-Secret").Single());
        var row = JsonDocument.Parse(body).RootElement;
        // avg_watts 200 is the ride's steady power, and pct_ftp 80 is those 200 W out of the 250
        // FTP sent with the round.
        Assert.Equal((4200, "tower", board.Key, 200, 80), (row.GetProperty("score").GetInt32(), row.GetProperty("game").GetString(),
            row.GetProperty("category").GetString(), row.GetProperty("avg_watts").GetInt32(), row.GetProperty("pct_ftp").GetInt32()));
        // The ride's own row follows the score.
        Assert.Contains(handler.Seen, seen => seen.Request.RequestUri!.AbsolutePath == "/rest/v1/rides");

        // The board call posts to the leaderboard rpc, the one path the handler answers with a
        // row, so its body is the last one seen.
        var rows = await online.Leaderboard("tower", board.Key, Period.Week, "CLUB", 5);
        Assert.Equal(("ANNA", 4200, "DK"), (rows[0].Name, rows[0].Score, rows[0].Country));
        var rpc = JsonDocument.Parse(handler.Seen[^1].Body).RootElement;
        Assert.Equal(("week", "CLUB", 5), (rpc.GetProperty("p_period").GetString(), rpc.GetProperty("p_group").GetString(), rpc.GetProperty("p_limit").GetInt32()));
    }

    [Fact]
    public void ControllerButtonsMoveChangeAndActivateTheMenu()
    {
        var pad = new TestHub();
        var ctx = Context(pad);
        // picked starts at -1, so the choice's getter reads index 0 until something is picked.
        int units = 0, picked = -1;
        var started = false;
        var menu = new OptionsMenu(
            new MenuItem("START") { Activate = () => started = true },
            new MenuItem("UNITS") { Change = d => units += d },
            MenuItem.Choice("GRAPHICS", ["LOW", "HIGH"], () => Math.Max(0, picked), i => picked = i));
        void Frame(params PadEvent[] events)
        {
            pad.Push(events);
            ctx.Input.Update(pad, 1 / 60f, false);
            // As in the game, only the top screen runs: the menu's own screen, or the list over it.
            if (ctx.Screens!.Top is null) menu.Update(ctx);
            else ctx.Screens.Update(1 / 60f);
            ctx.Input.EndFirstStep();
        }

        // Each Frame presses and releases a button within one step.
        Frame(new(PadButton.DPadDown, true), new(PadButton.DPadDown, false));
        Assert.Equal(1, menu.Selected);
        // Right, then left twice on UNITS: +1 - 1 - 1 leaves -1.
        Frame(new(PadButton.DPadRight, true), new(PadButton.DPadRight, false));
        Frame(new(PadButton.DPadLeft, true), new(PadButton.DPadLeft, false));
        Frame(new(PadButton.DPadLeft, true), new(PadButton.DPadLeft, false));
        Assert.Equal(-1, units);
        // Up from the top comes round to the bottom.
        Frame(new(PadButton.DPadUp, true), new(PadButton.DPadUp, false));
        // The first up goes from UNITS to START; the second wraps to the last item, index 2.
        Frame(new(PadButton.DPadUp, true), new(PadButton.DPadUp, false));
        Assert.Equal(2, menu.Selected);
        // A choice with nothing to activate lists its options; picking one closes the list.
        Frame(new(PadButton.X, true), new(PadButton.X, false));
        Assert.IsType<ChoiceOverlay>(ctx.Screens!.Top);
        Frame(new(PadButton.DPadDown, true), new(PadButton.DPadDown, false));
        Frame(new(PadButton.X, true), new(PadButton.X, false));
        // The second option, index 1, is picked, and the list is gone from the stack.
        Assert.Equal((1, null), (picked, ctx.Screens.Top));
        // Down from the last item wraps to START, and X runs its Activate.
        Frame(new(PadButton.DPadDown, true), new(PadButton.DPadDown, false));
        Frame(new(PadButton.X, true), new(PadButton.X, false));
        Assert.True(started);
    }
}

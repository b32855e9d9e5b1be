/*
 * The after-ride results screen for an Open Road ride. OnEnter does all the one-off work: it ranks
 * the riders and may store a new personal best. It also compares against or saves a ghost ride,
 * reports the round online, saves the recording and builds the follow-up menu. Update and DrawUi
 * read the _rows, _me and _menu that OnEnter fills, so it must run before them. DrawUi draws a
 * leaderboard panel, a "your ride" panel built from Stat rows, a profile and power strip, and the
 * menu. Picture reuses TitleText, SubText, RideSeconds, RideDistance and Score so the share card
 * matches the screen.
 */
using Microsoft.Xna.Framework;

using System;

using System.Collections.Generic;

using System.Linq;

using PelveRen.Arcade.Engine;

using PelveRen.Arcade.Games.PixelSprint;

using PelveRen.Arcade.Hud;

using PelveRen.Arcade.Menu;

using PelveRen.Arcade.Online;
using PelveRen.Arcade.Ride;

using PelveRen.Core;



namespace PelveRen.Arcade.Games.OpenRoad;



/// <summary>How a ride finished: the classification, the player's ride and what to do next.</summary>

public sealed class RideResultsScreen : ModernScreen

{

    /// <summary>Results of a finished ride; live marks an online race, log the recording to save

    /// (null when nothing was recorded).</summary>

    public RideResultsScreen(RideSettings settings, int seed, Route route, RideRace race,

        bool live = false, RideRecorder log = null)

    {

        this.settings = settings;

        this.seed = seed;

        this.route = route;

        this.race = race;

        this.live = live;

        this.log = log;

        // Empty until OnEnter replaces it with the race's classification.
        this._rows = new List<RideResultRow>();

    }



    private RideSettings settings;

    private int seed;

    private Route route;

    private RideRace race;

    private bool live;

    private RideRecorder log;

    private OptionsMenu _menu;

    /// <summary>
    /// The outcome of Ctx.FinishRound, kept only so DrawUi can pass it to OnlineLine.
    /// </summary>
    private SubmittedRound _online;

    private List<RideResultRow> _rows;

    private RideResultRow _me;

    private bool _newBest;

    /// <summary>
    /// Stored-best score in the same units as the score computed in OnEnter: metres for a timed
    /// ride, milliseconds otherwise; 0 means no best is known.
    /// </summary>
    private int _best;

    /// <summary>
    /// Stays null unless a live race mixes more than one level.
    /// </summary>
    private string _groupLine;

    /// <summary>
    /// Stays null when there was neither a ghost comparison nor a newly saved ghost.
    /// </summary>
    private string _ghostLine;

    private bool _beatGhost;



    /// <summary>The settings key holding the best time or distance for this category.</summary>

    private string BestKey => "ride.best." + settings.Category;



    public override void OnEnter()

    {

        Ctx.Hub.SetSimulation(0, 0.004, 0.51);

        _rows = race.Results();

        // First throws if the classification has no player row, so race.Results must include the
        // player.
        _me = _rows.First(r => r.IsPlayer);



        // A timed ride scores farthest; a set distance, quickest finish.

        int score = race.TimedRide ? (int)_me.Distance : (int)(_me.Time * 1000);

        // Example: a distance ride finished in 3600.5 s scores 3600500, while a timed ride
        // covering 12345.7 m scores 12345, because the cast truncates. GetInt's default of 0
        // stands for "nothing stored yet".
        _best = Ctx.Settings.GetInt(BestKey, 0);

        // Training runs never overwrite the personal best: only a real result counts.

        if (Ctx.Hub.PowerW != null && settings.Workout == null

            && (_best == 0 || (race.TimedRide ? score > _best : score < _best)))

        {

            // Reached only with a power reading present, outside a workout, and with either no
            // best yet or a better score: higher for a timed ride, lower for a set distance. It is
            // saved at once, so leaving the screen cannot lose it.
            _newBest = true;

            _best = score;

            Ctx.Settings.Set(BestKey, score);

            Ctx.Settings.Save();

        }

        // Race the ghost: the player's own stored ride on this exact route.

        if (!live && settings.Workout == null)

        {

            GhostTrack mine = race.FinishTrack();

            var store = new GhostStore(Ctx.Settings);

            GhostTrack ghost = store.Load(settings, seed);

            if (ghost != null)

            {

                // The subtraction is ordered so a positive delta always means the player did
                // better. Example: ghost 60.0 s and player 58.5 s give delta 1.5, shown as "BEAT
                // GHOST BY 1.5 S". A delta of exactly 0 counts as not beaten.
                double delta = race.TimedRide ? mine.Result - ghost.Result : ghost.Result - mine.Result;

                _beatGhost = delta > 0;

                _ghostLine = race.TimedRide

                    ? (_beatGhost ? $"BEAT GHOST BY {delta:0} M" : $"GHOST {-delta:0} M FURTHER")

                    : (_beatGhost ? $"BEAT GHOST BY {delta:0.0} S" : $"GHOST {-delta:0.0} S FASTER");

            }

            // Offer is only called when a power reading exists, because && stops early otherwise.
            // The saved message replaces nothing when a ghost was already compared, so the
            // comparison line wins.
            if (Ctx.Hub.PowerW != null && store.Offer(settings, seed, mine) && ghost == null)

                _ghostLine = "GHOST SAVED: RIDE AGAIN TO RACE IT";

        }

        // _beatGhost is still false here when no ghost was compared, including every live or
        // workout ride.
        _online = Ctx.FinishRound(RoundReports.Ride(settings, race, live, _beatGhost));

        if (live && _me.Level != null)

        {

            // Distinct counts a null level as its own value. The group line therefore appears only
            // when riders span more than one level.
            var levels = _rows.Select(r => r.Level).Distinct().Count();

            if (levels > 1)

            {

                var inMine = _rows.Where(r => r.Level == _me.Level).ToList();

                // Position inside the group follows the order of the filtered rows. Example: the
                // player third among five rows of its level gets the ordinal of 3 and "OF 5".
                _groupLine = $"{ResultsScreen.Ordinal(inMine.IndexOf(_me) + 1)} OF {inMine.Count} IN GROUP {LiveLevels.Names[_me.Level.Value]}";

            }

        }



        // Live races offer no ride-again or new-route items. A new route draws a seed from 1 to
        // 999999; the daily challenge is the day's own route, so it has none.
        var items = live ? new List<MenuItem>() : new List<MenuItem>

        {

            new("RIDE AGAIN") { Activate = () =>

                Ctx.Screens.Replace(new RideScreen(settings, seed)) },

        };

        if (!live && settings.Daily == null)

            items.Add(new("NEW ROUTE") { Activate = () =>

                Ctx.Screens.Replace(new RideScreen(settings, Ctx.Random.Next(1, 1_000_000))) });

        // Which return path is offered depends on whether the race began from the friends screen.
        if (live)

            items.Add(FriendsScreen.Returning

                ? new MenuItem("RIDE AGAIN WITH FRIENDS") { Activate = () =>

                    Ctx.Screens.Replace(new FriendsScreen()) }

                : new MenuItem("NEXT LIVE RACE") { Activate = () =>

                    Ctx.Screens.Replace(new LiveLobbyScreen()) });



        // The same title names the saved file and the shared post.
        string title = "FitRace " + (live ? "Live " : "") + "Open Road " + settings.Category;

        (string filePath, string fileError) = log == null ? (null, "")

            : RideFiles.Save(Ctx, log, race.Player.Power, title);

        // With no recording, the error is "" and the path is null, so no notice appears and the
        // share gets no file.
        if (fileError.Length > 0)

            Ctx.Notices.Show("STRAVA / GARMIN", fileError);

        var share = new RideShare(Ctx, filePath, title, Picture(), Ctx.Strava.Auto);

        // StravaItem can return null, in which case no upload row is added.
        if (share.StravaItem() is { } uploadItem)

            items.Add(uploadItem);

        items.Add(share.ShareItem());

        // Example: a live race with an upload row has three items and keeps height 12. A normal
        // route with upload has four items, ride again, new route, upload and share, so the height
        // drops to 11.
        _menu = new OptionsMenu(items) { RowHeight = items.Count > 3 ? 11 : 12 }; // Strava adds a row; keep it tidy

        // Ask runs last, after every menu item is in place.
        share.Ask();

    }



    /// <summary>
    /// Checks run in order: a workout wins over a solo ride, and a solo ride wins over a finishing
    /// position.
    /// </summary>
    private string TitleText => settings.Workout != null

        ? "Workout done"

        : _rows.Count == 1 ? "Ride complete"

        : _me.Position == 1 ? "You won!" : "You finished " + ResultsScreen.Ordinal(_me.Position).ToLowerInvariant();



    private string SubText

    {

        get

        {

            // The local named route hides the field, hence this.route for the starting zone name.
            string route = settings.Workout != null

                ? $"{settings.Workout.Name}  ·  {settings.Workout.Minutes} MIN"

                : _newBest ? "NEW PERSONAL BEST  ·  " + settings.Category

                           : settings.Category + "  ·  " + this.route.Zones[0].Name + " START";

            return _groupLine == null ? route : _groupLine + "  ·  " + route;

        }

    }



    /// <summary>Elapsed ride time, taken from the player's own rider.</summary>

    private double RideSeconds => race.TimedRide ? race.Duration : (race.Player.FinishTime ?? race.Time);

    /// <summary>How far the player's rider travelled.</summary>

    private double RideDistance => race.TimedRide ? race.Player.S : settings.GoalMetres;



    /// <summary>The data for the shareable result card: headline,</summary>

    /// <summary>stats, power history and the leading finishers.</summary>

    private RidePicture Picture()

    {

        Rider me = race.Player;

        string name = Ctx.Online.Profile.HasName ? Ctx.Online.Profile.Name : "YOU";

        // Math.Max(RideSeconds, 1) keeps the speed division off zero. The card lists at most seven
        // rows, fewer than the nine drawn on screen.
        return new RidePicture

        {

            Kind = live ? "LIVE RACE" : settings.Workout != null ? "WORKOUT" : "OPEN ROAD",

            Title = TitleText,

            Subtitle = SubText,

            Stats = new[]

            {

                new PictureStat(race.TimedRide ? "DISTANCE" : "TIME",

                    race.TimedRide ? settings.FormatDistance(RideDistance, 2) : RideScreen.FormatTime(RideSeconds)),

                new PictureStat("AVG POWER", $"{me.Power.Average:0} W"),

                new PictureStat("W/KG", PlayerProfile.PerKilo(me.Power.Average, settings.Weight) ?? ""),

                race.TimedRide ? new PictureStat("TIME", RideScreen.FormatTime(RideSeconds))

                               : new PictureStat("SPEED", $"{settings.ToSpeedUnit(RideDistance / Math.Max(RideSeconds, 1)):0.0} {settings.SpeedUnit}"),

            },

            RowsTitle = _rows.Count > 1 ? "RESULT" : "",

            Rows = _rows.Count <= 1 ? Array.Empty<PictureRow>() : _rows.Take(7)

                .Select(r => new PictureRow(r.Position + "  " + (r.IsPlayer ? name : r.Name), Score(r), r.IsPlayer)).ToList(),

            Power = me.Power.History.ToArray(),

            AveragePower = me.Power.Average,

        };

    }



    public override void Update(float dt)

    {

        UpdateWorld(dt);

        // Back leaves at once and skips the menu update for that frame.
        if (Ctx.Input.Pressed(InputAction.Back)) { Ctx.Screens.Pop(); return; }

        _menu.Update(Ctx);

    }



    /// <summary>The outcome line: finish time or distance, the player's from its rider.</summary>

    private string Score(RideResultRow r) => race.TimedRide

        ? settings.FormatDistance(r.Distance, 2)

        : RideScreen.FormatTime(r.Time) + (r.Estimated ? "*" : "");



    public override void DrawUi(UiCanvas ui)

    {

        Shade(ui, 1.35f);

        Title(ui, TitleText, SubText);



        // Leaderboard: who finished where, with time or distance and watts.

        const float x = 16, w = 262;

        // Column x positions for the leaderboard, all measured from the panel's left edge.
        float y = 48, nameX = x + 30, scoreX = x + 116, wattX = x + 200, maxX = x + w - 10;

        ui.Panel(x, y, w, 128);

        ui.Text("#", x + 10, y + 8, 6f, UiColors.TextFaint, UiWeight.Bold, UiAlign.Left);

        ui.Text("NAME", nameX, y + 8, 6f, UiColors.TextFaint, UiWeight.Bold, UiAlign.Left);

        ui.Text(race.TimedRide ? "DISTANCE" : "TIME", scoreX, y + 8, 6f, UiColors.TextFaint, UiWeight.Bold);

        ui.Text("AVG W", wattX, y + 8, 6f, UiColors.TextFaint, UiWeight.Bold, UiAlign.Right);

        ui.Text("MAX W", maxX, y + 8, 6f, UiColors.TextFaint, UiWeight.Bold, UiAlign.Right);

        float rowY = y + 19;

        // Nine rows fit the 128-high panel: they start at 19 and step 11.5, so the last ends near
        // 122.5, just above the footnote at 118 plus its small text.
        foreach (var r in _rows.Take(9))

        {

            // A tinted band behind the player's row, drawn before the text so the text sits on
            // top.
            if (r.IsPlayer) ui.Round(x + 5, rowY - 2, w - 10, 11.5f, 3f, UiColors.Accent * 0.35f);

            ui.Text(r.Position.ToString(), x + 10, rowY, 7f, UiColors.TextDim, UiWeight.Bold);

            // In a live race the group name stands in for the colour dot.

            if (live && r.Level is int lv)

                ui.Text(LiveLevels.Names[lv], x + 21, rowY, 7f,

                    r.IsRobot ? LiveLevels.Colors[lv] * 0.5f : LiveLevels.Colors[lv],

                    UiWeight.Bold, UiAlign.Left);

            else

                ui.Circle(x + 23, rowY + 4, 2.5f, r.Color);

            ui.Text(ui.Fit(r.IsPlayer && Ctx.Online.Profile.HasName ? Ctx.Online.Profile.Name : r.Name, 80, 7f, UiWeight.SemiBold),

                nameX, rowY, 7f, r.IsPlayer ? Color.White : r.IsRobot && live ? UiColors.TextDim : UiColors.Text,

                UiWeight.SemiBold, UiAlign.Left);

            ui.Text(Score(r), scoreX, rowY, 7f, UiColors.Text, UiWeight.Bold);

            ui.Text($"{r.AverageWatts:0}", wattX, rowY, 7f, UiColors.Text, UiWeight.SemiBold, UiAlign.Right);

            ui.Text($"{r.MaxWatts}", maxX, rowY, 7f, UiColors.TextDim, UiWeight.SemiBold, UiAlign.Right);

            rowY += 11.5f;

        }

        // The asterisk added by Score is explained only when some row is actually estimated.
        if (_rows.Any(r => r.Estimated))

            ui.Text("* STILL RIDING: ESTIMATED", x + 10, y + 118, 5.5f, UiColors.TextFaint, UiWeight.SemiBold);



        // Your ride: the detail the leaderboard row can't give.

        float rx = 288, rw = 176;

        Rider me = race.Player;

        double seconds = RideSeconds;

        double distance = RideDistance;

        ui.Panel(rx, y, rw, 128);

        ui.Text("YOUR RIDE", rx + 12, y + 8, 6.5f, UiColors.Accent, UiWeight.Bold);

        // The headline time turns gold when this ride set a new best.
        ui.Text(RideScreen.FormatTime(seconds), rx + 12, y + 17, 17f, _newBest ? UiColors.Gold : UiColors.Text, UiWeight.Bold);

        Stat(ui, 0, "DISTANCE", settings.FormatDistance(distance, 2));

        Stat(ui, 1, "AVERAGE SPEED", $"{settings.ToSpeedUnit(distance / Math.Max(seconds, 1)):0.0} {settings.SpeedUnit}");

        Stat(ui, 2, "AVERAGE / MAX", $"{me.Power.Average:0} / {me.Power.Max} W  ·  {PlayerProfile.PerKilo(me.Power.Average, settings.Weight)} W/KG");

        // Null when nothing was recorded or the recording has no heart rate, which drops the heart
        // part of the line.
        int? heart = this.log?.AverageHeartRate;

        Stat(ui, 3, heart.HasValue ? "ENERGY · HEART RATE" : "ENERGY", $"{me.Power.KiloJoules:0} KJ" + (heart.HasValue ? $"  ·  {heart} AVG / {this.log!.MaxHeartRate} MAX BPM" : ""));

        // The factor 3.281 converts metres to feet for mile users.
        Stat(ui, 4, "CLIMBED", settings.Miles ? $"{me.Climbed * 3.281:0} FT" : $"{me.Climbed:0} M");

        // A distance-ride best is stored in milliseconds, so it is divided by 1000.0 back into
        // seconds for formatting.
        if (_best > 0)

            Stat(ui, 5, "YOUR BEST", race.TimedRide ? settings.FormatDistance(_best, 2) : RideScreen.FormatTime(_best / 1000.0), UiColors.Gold);

        if (_ghostLine != null)

            ui.Text(_ghostLine, rx + 12, y + 113, 6.5f, _beatGhost ? UiColors.Good : UiColors.TextDim, UiWeight.Bold);



        // Profile strip and the power history: where the effort went.

        const float gx = 16, gy = 181;

        ui.Panel(gx, gy, 448, 38);

        // At least 100 metres of profile are drawn, even for a very short ride.
        RideProfile.DrawUi(ui, gx + 10, gy + 5, 210, 28, route, 0, (float)Math.Max(distance, 100));

        // The watt band is passed only when robots rode, and null otherwise.
        PowerGraph.DrawUi(ui, gx + 230, gy + 5, 208, 28, me.Power.History, me.Power.Average, settings.Robots > 0 ? (settings.MinWatts, settings.MaxWatts) : null);

        SponsorCard.DrawLine(ui, "road", 196, 225, 120);

        // The menu is anchored by its bottom edge. Example: four items at height 11 start at 266 −
        // 44 = 222.
        _menu.DrawUi(ui, 30, 266 - _menu.Items.Count * _menu.RowHeight, 150, Ctx.Time, 7.5f);

        OnlineLine.DrawUi(ui, Ctx.Online, _online, 466, 256);

    }



    /// <summary>
    /// Stat rows share the right panel's x and width and start at y 92, 10.5 apart. Row 5, the best
    /// line, lands at 144.5.
    /// </summary>
    private static void Stat(UiCanvas ui, int i, string label, string value, Color? color = null)

    {

        float rx = 288, rw = 176, y = 92;

        ui.Text(label, rx + 12, y + i * 10.5f, 6.5f, UiColors.TextDim, UiWeight.SemiBold);

        ui.Text(value, rx + rw - 12, y + i * 10.5f, 6.5f, color ?? UiColors.Text, UiWeight.Bold, UiAlign.Right);

    }

}

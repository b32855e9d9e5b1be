using PelveRen.Arcade.Engine;
using PelveRen.Arcade.Games.PixelSprint;
using PelveRen.Arcade.Hud;
using PelveRen.Arcade.Online;
using PelveRen.Core;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PelveRen.Arcade.Games.OpenRoad;

/// <summary>Rides the Open Road: the route against robots and a ghost, a workout's targets, or a live heat.</summary>
public sealed class RideScreen : Screen
{
    /// <summary>
    /// The touch steering field. Its bottom corners hold the steer buttons, above the steering
    /// switch and the power and profile panels along the foot.
    /// </summary>
    public static readonly Rectangle SteerField = new(0, 0, 480, 184);

    private readonly RideSettings settings;
    private readonly int seed;
    private readonly float totalKm; // the road built is at least this long
    private readonly LiveRide? live; // online: the heat's riders arrive over the relay
    private readonly VirtualGears _gears = new(11);
    private readonly DemoWattsControl _demoControl = new(new Rectangle(10, 66, 150, 14));
    private Route _route;
    private RideRace _race;
    private RideRenderer? _renderer;

    /// <summary>The quick start's look at the scenery: the camera ahead of the rider, looking back.</summary>
    public bool Scenery { get; init; }
    /// <summary>The quick start's look from above: the camera starts pulled right back.</summary>
    public bool FromHelicopter { get; init; }
    /// <summary>The race being ridden, from OnEnter on.</summary>
    internal RideRace Race => _race;

    private Phase _phase = Phase.Countdown;
    /// <summary>
    /// The countdown starts just under 9 so its whole-second part reads 8 on the first frame, never
    /// 9.
    /// </summary>
    private const float CountdownFrom = 8.99f; // beeps at 4..1, GO at 1
    private float _countdown = CountdownFrom;
    private float _doneTimer;
    private float _clock;
    private double _trainerGrade; // the grade the trainer is given, eased

    // Watts for physics; demo without a trainer
    private int _demoWatts;
    private readonly ShownWatts _shownWatts = new();
    private readonly PowerAverage _shownPower = new(3) { Hold = 0.5 };
    private readonly RideRecorder _log = new(); // the rider's power, speed, distance and height
    private string _banner = "";
    private string _bannerSub = "";
    private (string text, float until) _flash;
    private SteeringMode _steering; // how much of the line the rider steers
    private float _manualFor; // seconds since the rider last steered; Assist gives it back to the machine after a beat
    private float _steerShown;
    private bool AutoLineNow => _steering == SteeringMode.Auto || (_steering == SteeringMode.Assist && _manualFor <= 0f);
    public override bool HasHighResLayer => true;
    private Rider Player => _race.Player;
    /// <summary>The workout's watts at this moment of the ride; null on a ride without one.</summary>
    private int? Target => settings.Workout?.TargetAt((float)_race.Time, settings.Ftp);
    /// <summary>Without a trainer the demo rider rides the workout's targets, or the demo watts.</summary>
    private double PlayerWatts => Ctx.Hub.PowerW ?? Target ?? _demoWatts;
    private bool DemoPower => Ctx.Hub.PowerW is null;

    /// <param name="totalKm">Above 0, the road is built at least this long.</param>
    /// <param name="live">From the live lobby or the friends' lobby; the heat and its start are set there.</param>
    public RideScreen(RideSettings settings, int seed, float totalKm = 0, LiveRide? live = null)
    {
        this.settings = settings;
        this.seed = seed;
        this.totalKm = totalKm;
        this.live = live;
    }

    /// <summary>
    /// Seconds as "5:30" under the hour and "1:05:30" from it, whole seconds, never below zero.
    /// </summary>
    public static string FormatTime(double seconds)
    {
        var t = TimeSpan.FromSeconds(Math.Max(0, Math.Floor(seconds)));
        return t.TotalHours >= 1 ? $"{(int)t.TotalHours}:{t.Minutes:00}:{t.Seconds:00}" : $"{t.Minutes}:{t.Seconds:00}";
    }

    public override void OnEnter()
    {
        // The same road the setup screen showed for this seed, the robots drawn from it too, so a
        // live heat builds the same race on every machine.
        _route = Route.Generate(seed, settings.Terrain, Math.Max(settings.RouteLength, totalKm * 1000));
        _race = new RideRace(_route, settings, settings.RobotTargets(new Random(seed)), seed);
        if (live == null && settings.Ghost && new GhostStore(Ctx.Settings).Load(settings, seed) is { } ghost)
            _race.AddGhost(ghost);
        if (live != null) JoinHeat();
        _demoWatts = settings.DemoWatts;
        _steering = settings.Steering;
        MenuWorld.Sleep();
        // Tests and tools ride without a window: the ride runs, only nothing is drawn.
        if (Ctx.Graphics == null) return;
        _renderer = new RideRenderer(Ctx.Graphics) { Showcase = Scenery };
        // A time ride has no line to build an arch for.
        _renderer.SetRoute(_route, _route.Circuit?.Theme ?? RideThemes.For(seed),
            settings.Goal == RideGoal.Distance ? settings.GoalMetres : null, settings.Style);
        if (FromHelicopter) _renderer.Zoom = _renderer.MaxZoom;
        _renderer.Prepare(_race.Riders);
        _renderer.Follow(Player, 0, true);
        Ctx.Ads.Seen("road", AdBoards.Showing("road"));
    }

    /// <summary>
    /// The heat's riders line up as the server lists them, the robots behind: the same grid on
    /// every machine. The robots stay here only when this machine is their steward.
    /// </summary>
    private void JoinHeat()
    {
        var me = Ctx.Online.Profile.PlayerId;
        var robots = _race.Riders.Where(r => r.IsRobot).ToList();
        // The heat's robots ride at its group's watts
        foreach (var robot in robots) robot.Level = live.Level;
        var grid = new List<Rider>();
        foreach (var p in live.Race.Players)
        {
            var rider = p.PlayerId == me ? Player : _race.AddRemote(p.PlayerId, PlayerProfile.CleanName(p.Name), LiveRide.ColourFor(p.PlayerId));
            rider.Level = p.Level;
            grid.Add(rider);
        }
        live.SetUpRobots(_race, me, robots);
        _race.PlaceOnGrid([.. grid, .. robots]);
    }

    private void Flash(string text)
    {
        _flash = (text, _clock + 2.5f);
        Ctx.Sfx.Play("beep");
    }

    public override void OnExit()
    {
        live?.Dispose();
        _renderer?.Dispose();
        _renderer = null;
        // The trainer goes back to flat with these settings whenever the screen is left, whatever
        // the ride had set.
        Ctx.Hub.SetSimulation(0, 0.004, RideRules.TrainerWind);
    }

    private void OpenPause()
    {
        // Restart rides the same road again. Quit pops the overlay and then this screen.
        Ctx.Screens.Push(new PauseOverlay([
            new MenuItem("RESUME") { Activate = () => Ctx.Screens.Pop() },
            new MenuItem("RESTART RIDE") { Activate = () => { Ctx.Screens.Pop(); Ctx.Screens.Replace(new RideScreen(settings, seed, totalKm) { Scenery = Scenery, FromHelicopter = FromHelicopter }); } },
            new MenuItem("QUIT RIDE") { Activate = () => { Ctx.Screens.Pop(); Ctx.Screens.Pop(); } },
        ]));
    }

    /// <summary>
    /// Only offline rides pause when the app is hidden. A live race keeps riding with the heat.
    /// </summary>
    public override void OnAppHidden()
    {
        if (live == null) OpenPause();
    }

    /// <summary>Online, the pause button leaves the race (twice, to be sure); the heat rides on.</summary>
    private double _leaveAskedAt = -10;

    private void LivePause()
    {
        if (_clock - _leaveAskedAt < 3) { Ctx.Screens.Pop(); return; } // second tap, inside 3 s
        _leaveAskedAt = _clock;
        Flash("PAUSE AGAIN TO LEAVE THE RACE");
    }

    public override void Update(float dt)
    {
        // Pause from anywhere, including the countdown
        if (Ctx.Input.PausePressed) { if (live != null) LivePause(); else { OpenPause(); return; } }

        _clock += dt;
        live?.Chat.Update(Ctx.Input, live.Channel, Ctx.Online.Profile.PlayerId, Ctx.Online.Profile.HasName ? Ctx.Online.Profile.Name : "RIDER");
        _shownPower.Configure(Ctx.Settings);
        _shownPower.Add(dt, PlayerWatts);

        // The shifters steer unless the bike rides the line by itself
        _gears.Update(Ctx, _steering != SteeringMode.Auto);
        var stepped = ScreenControls.GearTapped(Ctx.Input);
        if (stepped != 0) _gears.Shift(Ctx, stepped);

        if (DemoPower && settings.Workout == null)
            _demoWatts = Math.Clamp(_demoWatts + 10 * (Ctx.Input.DemoPowerStep() + _demoControl.Step(Ctx.Input, dt)), 0, 1200);
        var steer = Steer(dt);
        if (Ctx.Input.Pressed(InputAction.Helicopter) && _renderer != null)
            _renderer.Zoom = _renderer.Zoom > 1 ? 1 : _renderer.MaxZoom;

        switch (_phase)
        {
            case Phase.Countdown:
                {
                    var before = (int)_countdown;
                    // Online, the heat's seconds to start plus one drives the countdown, so GO at 1
                    // lands as the server's clock reaches the start.
                    _countdown = live != null ? (float)live.SecondsToStart + 1f : _countdown - dt;
                    live?.Receive(_race, Ctx.Online.Profile.PlayerId); // the others line up too
                    if ((int)_countdown != before && (int)_countdown is >= 1 and <= 4) Ctx.Sfx.Play("beep");
                    if (_countdown <= 1)
                    {
                        _phase = Phase.Riding;
                        Ctx.Sfx.Play("go");
                    }
                    break;
                }
            case Phase.Riding:
                Ride(dt, steer);
                _log.Add(dt, PlayerWatts, Ctx.Hub.CadenceRpm, Ctx.Hub.HeartRateBpm, speed: Player.Speed * settings.SpeedFactor,
                    distance: Math.Max(0, Player.S), altitude: _route.HeightAt((float)Player.S));
                // Finish sets Done this frame, so the banner is ready before the next draw.
                if (_race.PlayerDone) Finish();
                break;
            case Phase.Done:
                // The field rides on past the line
                Ride(dt, steer);
                _doneTimer += dt;
                // Results open by themselves after 3.5 s, or on Confirm once 1 s has passed, so
                // the finishing press does not skip the banner.
                if (_doneTimer > 3.5f || (_doneTimer > 1 && Ctx.Input.Pressed(InputAction.Confirm)))
                {
                    Ctx.Screens.Replace(new RideResultsScreen(settings, seed, _route, _race, live != null, _log));
                    return;
                }
                break;
        }
        Trainer(dt);
        _renderer?.Follow(Player, dt);
    }

    /// <summary>Keys, screen buttons and paddles, added together and clamped once; the steering switch.</summary>
    private float Steer(float dt)
    {
        var toggled = ScreenControls.SteerSwitchTapped(Ctx.Input);
        if (Ctx.Input.Pressed(InputAction.ToggleAutoSteer) || toggled)
        {
            _steering = toggled ? Steering.Toggle(Ctx.Settings, _steering) : Steering.Next(_steering, 1);
            if (!toggled) Steering.Save(Ctx.Settings, _steering); // the switch saves where it was tapped, and Load agrees
            _flash = ("STEERING: " + Steering.Names[(int)_steering], _clock + 1.5f);
            Ctx.Sfx.Play("select");
        }
        var steer = (Ctx.Input.Held(InputAction.SteerRight) ? 1 : 0) - (Ctx.Input.Held(InputAction.SteerLeft) ? 1 : 0);
        var sum = Math.Clamp(steer + ScreenControls.ButtonSteer(Ctx.Input, SteerField) + Ctx.Input.PaddleSteer, -1f, 1f);
        // Auto zeroes steering before it is stored for display, so the steer buttons show nothing.
        if (_steering == SteeringMode.Auto) sum = 0;
        _steerShown = sum;
        // Any steering holds the rider's control for a beat; then Assist hands the line back.
        _manualFor = sum != 0 ? RideRules.ManualSteerSeconds : MathF.Max(0, _manualFor - dt);
        return sum;
    }

    /// <summary>One step of the race, with the live link around it.</summary>
    private void Ride(float dt, float steer)
    {
        _race.Step(dt, PlayerWatts, steer, AutoLineNow, Ctx.Hub.CadenceRpm, DemoPower);
        Live();
    }

    /// <summary>
    /// The trainer gets the workout's target in ERG, or else the road's grade under the rider,
    /// scaled by the hills setting, eased, and moved by the gears; the wind drops in a draft.
    /// </summary>
    private void Trainer(float dt)
    {
        if (Target is { } erg)
        {
            Ctx.Hub.SetErg(erg);
            return;
        }
        var grade = _route.GradeAt((float)Player.S) * settings.TrainerHills / 100.0;
        _trainerGrade += (grade - _trainerGrade) * (1 - Math.Exp(-dt / RideRules.TrainerSmoothingSeconds));
        Ctx.Hub.SetSimulation(_gears.Apply(_trainerGrade), _race.Crr,
            RideRules.TrainerWind + (RideRules.TrainerDraftWind - RideRules.TrainerWind) * Player.Draft);
    }

    /// <summary>When the rider's position next goes out on the live link.</summary>
    private double _nextSend;

    /// <summary>
    /// The race clock follows the heat's; the others' positions come in, a quiet steward's robots
    /// are taken over, riders gone silent leave, and this rider (and the robots it rides for) go
    /// out now and then.
    /// </summary>
    private void Live()
    {
        if (live == null) return;
        var me = Ctx.Online.Profile.PlayerId;
        _race.SetTime(Math.Max(_race.Time, live.RaceTime));
        live.Receive(_race, me);
        live.Steward(_race);
        _race.DropSilent(20);
        if (Ctx.Time >= _nextSend)
        {
            _nextSend = Ctx.Time + LiveRide.SendSeconds(live.Race.Players.Count);
            live.Send(me, Ctx.Online.Profile.Name, Player, _race.Time, DemoPower);
            live.SendRobots(me, _race.Time);
        }
    }

    private void Finish()
    {
        _phase = Phase.Done;
        Ctx.Sfx.Play("finish");
        var me = _race.Results().First(r => r.IsPlayer);
        var result = _race.TimedRide ? settings.FormatDistance(me.Distance, 2) : FormatTime(me.Time);
        (_banner, _bannerSub) = settings.Workout != null ? ("WORKOUT DONE", settings.Workout.Name)
            : _race.Riders.Count == 1 ? (_race.TimedRide ? "TIME'S UP!" : "FINISHED!", result)
            : (me.Position == 1 ? "YOU WIN!" : ResultsScreen.Ordinal(me.Position) + " PLACE", result);
    }

    public override void DrawHighRes(GraphicsDevice device, Rectangle area)
        => _renderer?.Draw(area, _race.Riders, (float)Ctx.Time, _race.Ghost);

    private string Me => Ctx.Online.Profile.HasName ? Ctx.Online.Profile.Name : "YOU"; // the rider's online name, or YOU

    public override void Draw(Canvas c) { }

    public override void DrawUi(UiCanvas ui)
    {
        const float w = 480f, h = 270f;
        // Above 4 seconds only the title card is drawn, without the ride's HUD.
        if (_phase == Phase.Countdown && (int)_countdown > 4) { DrawCountdown(ui); return; }
        DrawClock(ui);
        if (DemoPower && settings.Workout == null)
            _demoControl.DrawUi(ui, _demoWatts, Ctx.TouchFirst, "↑↓");
        if (settings.Workout is { } workout) DrawWorkout(ui, workout);
        else if (_race.Riders.Count > 1) DrawStandings(ui);
        ui.Power(10, h - 10 - 54, _shownPower.Shown, settings.Ftp, Player.Power, Ctx.Hub.CadenceRpm,
            $"{settings.ToSpeedUnit(Player.Speed * settings.SpeedFactor):0.0}", settings.SpeedUnit, _gears.Gear, settings.Weight, Ctx.Hub.HeartRateBpm, Target);
        ui.GearButtons();
        live?.Chat.DrawUi(ui, Ctx.TouchFirst);
        ui.PauseButton();
        DrawBand(ui);
        if (_steering != SteeringMode.Auto || _steerShown != 0)
            ui.SteerButtons(SteerField, _steerShown);
        DrawProfile(ui, w - 10 - 160, h - 10 - 54, 160, 54);
        if (_flash.until > _clock)
        {
            var fw = ui.Measure(_flash.text, 13, UiWeight.Bold) + 24;
            ui.Round(w / 2 - fw / 2, 66, fw, 24, 12, Color.Black * 0.55f);
            ui.Text(_flash.text, w / 2, 70, 13, Color.White, UiWeight.Bold, UiAlign.Center);
        }
        if (_phase == Phase.Countdown) DrawCountdown(ui);
        else if (_phase == Phase.Done) DrawBanner(ui);
    }

    /// <summary>The ride's clock: time ridden, or time left on a time goal, and the distance.</summary>
    private void DrawClock(UiCanvas ui)
    {
        ui.Shadow(10, 10, 150, 50, 8);
        ui.Round(10, 10, 150, 50, 8, UiColors.Glass);
        ui.Fill(10, 18, 3, 34, UiColors.Accent);
        // On a city circuit the lap on the right, the ride's short title fitted beside it
        var mid = settings.Lapped && !_race.TimedRide
            ? ui.Text($"LAP {Math.Min(_route.LapAt((float)Math.Max(0, Player.S)).lap + 1, settings.Laps)} OF {settings.Laps}", 151, 17, 7.5f, UiColors.Text, UiWeight.SemiBold, UiAlign.Right)
            : 0;
        var title = settings.Workout?.Name ?? (_race.TimedRide ? settings.GoalText + " RIDE" : settings.GoalText);
        ui.Text(ui.Fit(title, 124 - mid, 7.5f, UiWeight.Bold), 21, 16, 7.5f, UiColors.TextDim, UiWeight.Bold, UiAlign.Left);
        ui.Text(FormatTime(_race.TimedRide ? _race.TimeLeft : _race.Time), 20, 25, 21, UiColors.Text, UiWeight.Bold, UiAlign.Left);
        var ridden = Math.Max(0, Player.S);
        var goal = _race.TimedRide ? "TIME LEFT  ·  " + settings.FormatDistance(ridden, 2)
            : $"{Math.Min(ridden, settings.GoalMetres) / settings.MetresPerUnit:0.00} / {settings.FormatDistance(settings.GoalMetres)}";
        ui.Text(goal, 151, 47, 7, UiColors.TextFaint, UiWeight.SemiBold, UiAlign.Right);
    }

    private void DrawCountdown(UiCanvas ui)
    {
        // The title card until four, then the start clock
        var n = (int)_countdown;
        if (n > 4)
        {
            var title = settings.Workout?.Name ?? (settings.Daily is { } day ? DailyChallenge.Title(day) : settings.Category);
            var vs = settings.Workout != null ? "ERG: THE TRAINER HOLDS THE WATTS"
                : live != null ? "LIVE  ·  " + LiveLevels.Describe(live.Level)
                : _race.Riders.Count > 1 ? $"VS {_race.Riders.Count - 1} ROBOTS" + (_race.Ghost != null ? " AND YOUR GHOST" : "")
                : _race.Ghost != null ? "VS YOUR GHOST" : _route.Zones[0].Name;
            HudUi.TitleCard(ui, title, SponsorCard.WithSponsor(Me + "  " + vs, "road"), 200f, 280f);
            SponsorCard.Draw(ui, "road", 240f, 90f, 176f, 1f, false);
        }
        else HudUi.StartClock(ui, 8f, n);
    }

    private void DrawBanner(UiCanvas ui)
    {
        const float w = 480f;
        ui.Shadow(w / 2 - 150, 76, 300, 70, 12);
        ui.Round(w / 2 - 150, 76, 300, 70, 12, UiColors.Glass);
        ui.Fill(w / 2 - 150, 76, 300, 3, UiColors.Accent);
        ui.Text(ui.Fit(_banner, 280, 24, UiWeight.Bold), w / 2, 86, 24, UiColors.Text, UiWeight.Bold, UiAlign.Center);
        ui.Text(_bannerSub, w / 2, 118, 13, UiColors.Gold, UiWeight.SemiBold, UiAlign.Center);
        // The sponsor card under the verdict, fading in
        SponsorCard.Draw(ui, "road", w / 2, 152, 176, Math.Clamp(_doneTimer * 2, 0, 1), true);
    }

    /// <summary>Seconds to a rider: "+" ahead of you, "-" behind; rounded first, so a gap that
    /// rounds to nothing prints unsigned.</summary>
    private static string GapText(double g)
    {
        var off = Math.Round(Math.Abs(g), 1);
        return off == 0 ? "0.0 S" : (g > 0 ? "+" : "-") + off.ToString("0.0") + " S";
    }

    /// <summary>Up to eight riders around yours, each with the time to you.</summary>
    private void DrawStandings(UiCanvas ui)
    {
        const float w = 480f, panelWidth = 172;
        var order = _race.Standings();
        var upTo = Math.Min(order.Count, 8);
        var x = w - panelWidth - 18; var y = 10f;
        var height = 22 + upTo * 12 + 4;
        ui.Shadow(x, y, panelWidth, height, 8);
        ui.Round(x, y, panelWidth, height, 8, UiColors.Glass);
        var place = order.IndexOf(Player) + 1;
        ui.Text(ResultsScreen.Ordinal(Math.Max(place, 1)) + " OF " + order.Count, x + 9, y + 5, 11, UiColors.Accent, UiWeight.Bold, UiAlign.Left);
        if (live != null) ui.Text(LiveLevels.HeatName(order.Where(r => r.Level is not null).Select(r => r.Level!.Value)), x + panelWidth - 9, y + 7, 7, UiColors.TextDim, UiWeight.Bold, UiAlign.Right);
        // The rider near the middle of the window, clamped to the list's ends
        var first = Math.Clamp(place - 1 - upTo / 2, 0, Math.Max(0, order.Count - upTo));
        for (var i = first; i < first + upTo; i++)
        {
            var r = order[i];
            ui.Row(x, y + 22 + (i - first) * 12, panelWidth, $"{i + 1}", r.Color, r.IsPlayer ? Me : r.Name + (r.IsRemote && !r.IsRobot ? " ●" : ""),
                r.IsPlayer ? "" : GapText(_race.GapToPlayer(r)), r.IsPlayer, null, r.IsPlayer ? (int?)null : _shownWatts.Of(r, r.Watts, Ctx.Time), 40);
        }
    }

    /// <summary>The workout: the step ridden, its time left and target, and the whole ride with where you are.</summary>
    private void DrawWorkout(UiCanvas ui, Workout workout)
    {
        const float w = 480f, width = 200f, height = 74f;
        var x = w - width - 18; var y = 10f;
        var t = (float)_race.Time;
        var (step, number, into) = workout.StepAt(t);
        ui.Shadow(x, y, width, height, 8);
        ui.Round(x, y, width, height, 8, UiColors.Glass);
        ui.Text(ui.Fit(workout.Name, width - 70, 7.5f, UiWeight.Bold), x + 9, y + 6, 7.5f, UiColors.TextDim, UiWeight.Bold, UiAlign.Left);
        ui.Text($"STEP {number + 1} OF {workout.Steps.Count}", x + width - 9, y + 6, 7, UiColors.TextFaint, UiWeight.Bold, UiAlign.Right);
        ui.Text(step.Kind, x + 9, y + 18, 11, Workout.ZoneColour(step.At(into)), UiWeight.Bold, UiAlign.Left);
        ui.Text(FormatTime(step.Seconds - into), x + 9, y + 31, 9, UiColors.Text, UiWeight.SemiBold, UiAlign.Left);
        ui.Text($"{Target} W", x + width - 9, y + 17, 18, UiColors.Text, UiWeight.Bold, UiAlign.Right);
        workout.DrawProfile(ui, x + 9, y + 46, width - 18, 22, t);
    }

    /// <summary>Under the steering switch's row: the switch, the draft, the ghost and the live link.</summary>
    private void DrawBand(UiCanvas ui)
    {
        var bandY = ScreenControls.SteerSwitch.Y;
        var bandX = 10f + ui.SteerSwitch(_steering, AutoLineNow, Ctx.TouchFirst ? null : "Y") + 4;
        // A full draft saves 30% of the effort
        if (Player.Draft > 0.05) bandX += ui.Pill(bandX, bandY, $"DRAFT -{Player.Draft * 30:0}%", UiColors.Good, 7.5f) + 4;
        if (_race.GhostGap is { } ghost && _phase != Phase.Countdown)
            bandX += ui.Pill(bandX, bandY, "GHOST " + GapText(-ghost), ghost >= 0 ? UiColors.Good : UiColors.Bad, 7.5f) + 4;
        if (live is { Channel.Connected: false }) ui.Pill(bandX, bandY, "LIVE LINK LOST · RECONNECTING", UiColors.Bad, 7.5f);
    }

    /// <summary>The road's profile with everyone on it: the whole goal, or on a time ride the road just ahead.</summary>
    private void DrawProfile(UiCanvas ui, float x, float y, float w, float h)
    {
        ui.Shadow(x, y, w, h, 8);
        ui.Round(x, y, w, h, 8, UiColors.Glass);
        var from = _race.TimedRide ? (float)Math.Max(0, Player.S - 1000) : 0;
        var to = _race.TimedRide ? from + 5000 : settings.GoalMetres;
        var markers = _race.Riders.Where(r => !r.IsPlayer).Select(r => new ProfileMarker((float)r.S, r.Color, false))
            .Concat(_race.Ghost is { } g ? [new ProfileMarker((float)g.S, g.Color * 0.6f, false)] : [])
            .Append(new ProfileMarker((float)Player.S, Player.Color, true));
        RideProfile.DrawUi(ui, x + 8, y + 14, w - 16, h - 20, _route, from, to, markers);
        var left = _race.TimedRide ? settings.FormatDistance(Math.Max(0, Player.S)) : settings.FormatDistance(Math.Max(0, settings.GoalMetres - Player.S)) + " TO GO";
        ui.Text(left, x + 8, y + 4, 7, UiColors.TextDim, UiWeight.Bold, UiAlign.Left);
        ui.Text($"{_route.GradeAt((float)Player.S):0.0}%", x + w - 8, y + 4, 7, UiColors.Text, UiWeight.Bold, UiAlign.Right);
    }

    private enum Phase { Countdown, Riding, Done }
}

/*
 * Runs one velodrome race, from the opening title card to the hand-off to the results screen.
 * OnEnter builds the race for the chosen event, or takes it from the live link, and also creates
 * the commentator and renderer that every later call reads. Each frame, Update moves _phase from
 * Countdown to Racing to Done. It feeds the rider's power into the race and then aims the camera,
 * the lap board and the big board. DrawHighRes draws the 3D track and DrawUi draws the HUD panels
 * for the current event. Online, the countdown follows the host's clock, and Live syncs the race
 * and sends it out once a second.
 */
using PelveRen.Arcade.Engine;
using PelveRen.Arcade.Games.OpenRoad;
using PelveRen.Arcade.Games.PixelSprint;
using PelveRen.Arcade.Hud;
using PelveRen.Core;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PelveRen.Arcade.Games.Velodrome;

/// <summary>Races on the velodrome: pursuits, team pursuits and bunch races.</summary>
public sealed class TrackScreen : Screen
{
    private readonly TrackSettings settings;
    private readonly int seed;
    private readonly LiveTrack live; // online: the race arrives over the relay
    /// <summary>
    /// Shared with the road ride's gear logic; its GradeOffset feeds the trainer simulation at the
    /// end of each Update.
    /// </summary>
    private readonly VirtualGears _gears = new(11);
    /// <summary>
    /// The on-screen demo power stepper, placed just under the clock panel. It is only read and
    /// drawn while the hub reports no power.
    /// </summary>
    private readonly DemoWattsControl _demoControl = new(new Rectangle(10, 66, 150, 14));
    /// <summary>
    /// Created in OnEnter; every other member reads it, so none of them may run before OnEnter.
    /// </summary>
    private TrackRaceBase _race;
    private TrackCommentator _speaker;
    private TrackRenderer _renderer;

    private Phase _phase = Phase.Countdown;
    private const float CountdownFrom = 8.99f; // beeps at 4..1, GO at 1
    private const float IntroUntil = 4.4f; // the whole field on screen before the beeps
    /// <summary>
    /// Counts down from CountdownFrom offline. Online it is replaced every frame by the host's
    /// seconds-to-start plus one, so GO lands when the host's clock reaches zero.
    /// </summary>
    private float _countdown = CountdownFrom;
    /// <summary>
    /// Seconds since the finish; the results screen follows after 3.5 s, or after 1 s if Confirm is
    /// pressed.
    /// </summary>
    private float _doneTimer;
    /// <summary>
    /// Time left until the big board is redrawn; reset to 0.2 s after each redraw.
    /// </summary>
    private float _screenTimer;
    /// <summary>
    /// Seconds on this screen, advanced in Update; flash messages and the double tap to leave are
    /// timed against it.
    /// </summary>
    private float _clock;
    private readonly SponsorStrip _screenSponsor = new("track");

    // Watts for physics; demo without a trainer
    private int _demoWatts;
    /// <summary>
    /// Smooths the watts shown for other riders on the panels, keyed by rider and Ctx.Time.
    /// </summary>
    private readonly ShownWatts _shownWatts = new();
    private readonly PowerAverage _shownPower = new(3) { Hold = 0.5 };
    private readonly RideRecorder _log = new(); // the rider's power
    /// <summary>
    /// Set by Finish and drawn by DrawBanner and the big board once the race is Done.
    /// </summary>
    private string _banner = "";
    private string _bannerSub = "";
    private static readonly Rectangle ShiftButton = new(262, 130, 98, 20);
    /// <summary>
    /// Sits 4 px to the right of ShiftButton, on the same row and at the same size.
    /// </summary>
    private static readonly Rectangle ExtendButton = new(ShiftButton.Right + 4, ShiftButton.Y, ShiftButton.Width, 20);
    /// <summary>
    /// A short message and the _clock time after which DrawUi stops showing it. Each new flash
    /// replaces the last.
    /// </summary>
    private (string text, float until) _flash;
    private SteeringMode _steering; // how much of the line the rider steers
    private float _manualFor; // seconds since the rider last steered; Assist gives it back to the machine after a beat
    private float _steerShown;
    /// <summary>
    /// True when the machine holds the line. In Assist that happens once _manualFor has run down to
    /// zero, 2.5 s after the last steering input.
    /// </summary>
    private bool AutoLineNow => _steering == SteeringMode.Auto || (_steering == SteeringMode.Assist && _manualFor <= 0f);
    public override bool HasHighResLayer => true;
    private static readonly Rectangle CameraButton = new(338, 244, 34, 16);
    private TrackRider Player => _race.Player;
    /// <summary>
    /// Trainer power when the hub has a reading, otherwise the demo watts.
    /// </summary>
    private double PlayerWatts => Ctx.Hub.PowerW ?? _demoWatts;
    private bool DemoPower => Ctx.Hub.PowerW is null;

    /// <param name="live">From a relay lobby; the rider's seat in it is chosen there.</param>
    public TrackScreen(TrackSettings settings, int seed = 1, LiveTrack live = null)
    {
        this.settings = settings;
        this.seed = seed;
        this.live = live;
    }

    public override void OnEnter()
    {
        // The saved ghost for this event's key; the pursuit and team pursuit races receive it.
        var ghost = new GhostStore(Ctx.Settings).Load(settings.GhostKey);
        // Online joins the host's race
        _race = live?.CreateRace(settings) ?? (TrackRaceBase)(settings.Event switch
        {
            TrackEvent.TeamPursuit => new TeamPursuitRace(settings, ghost, seed),
            TrackEvent.Scratch or TrackEvent.Elimination or TrackEvent.Keirin or TrackEvent.Sprint
                => new BunchRace(settings, seed),
            _ => new TrackRace(settings, ghost, seed),
        });
        // The commentator's on/off state and style come from the saved settings, so a choice made
        // in an earlier race carries over.
        _speaker = new TrackCommentator(settings, live: live != null, seed, Ctx.Voice) { On = TrackCommentator.Load(Ctx.Settings), Style = TrackCommentator.LoadStyle(Ctx.Settings) };
        // Bunch events report riders going out and general notices. Both go to the flash message
        // and to the commentator.
        if (_race is BunchRace bunchRace)
        {
            bunchRace.RiderOut += name => Flash(name == "YOU" ? "YOU ARE OUT!" : name + " IS OUT!");
            bunchRace.Notice += Flash;
            bunchRace.RiderOut += _speaker.RiderOut;
            bunchRace.Notice += _speaker.Notice;
        }
        // The camera saved in the settings is clamped to a valid TrackCamera, so a stale or
        // out-of-range stored number still picks a real view.
        _renderer = new TrackRenderer(Ctx.Graphics)
        {
            Kit = settings.Bunch ? RiderKit.Road : RiderKit.TrackAero,
            Camera = (TrackCamera)Math.Clamp(Ctx.Settings.GetInt("track.camera", 0), 0, Enum.GetValues<TrackCamera>().Length - 1),
        };
        // Snaps the camera onto the rider straight away, with no easing from an earlier view.
        _renderer.Follow(Player, 0, true);
        _renderer.Prepare(_race.Riders);
        MenuWorld.Sleep();
        Ctx.Ads.Seen("track", AdBoards.Showing("track"));
        _demoWatts = settings.DemoWatts;
        _steering = Steering.Load(Ctx.Settings);
        // Head-to-head races show a start gate at each real rider's start and lane. Ghosts get
        // none, and Update clears all gates six seconds into the race.
        if (_race is TrackRace head)
            foreach (var p in new[] { head.Player, head.Opponent }.Where(r => r is { IsGhost: false }))
                _renderer.StartGates.Add((p.Start, p.Lane));
    }

    private void Flash(string text)
    {
        // The message stays up for 2.5 s of screen time.
        _flash = (text, _clock + 2.5f);
        Ctx.Sfx.Play("beep");
    }

    public override void OnExit()
    {
        if (!_race.Over) Ctx.Voice.Stop(); // leaving mid-race cuts the commentator off
        // The live link and the renderer belong to this screen and are released here. The trainer
        // is then set back to fixed simulation values.
        live?.Dispose();
        _renderer?.Dispose();
        _renderer = null;
        Ctx.Hub.SetSimulation(0, 0.004, 0.51);
    }

    private void OpenPause()
    {
        Ctx.Voice.Stop(); // the commentator goes quiet when the race pauses
        // The speaker choice maps index 0 to OFF and index i to commentary style i − 1. Turning it
        // on first switches the commentator on, then sets the style.
        Ctx.Screens.Push(new PauseOverlay([
            new MenuItem("RESUME") { Activate = () => Ctx.Screens.Pop() },
            MenuItem.Choice("SPEAKER", ["OFF", .. Commentary.StyleNames],
                () => _speaker.On ? (int)_speaker.Style + 1 : 0,
                i => { if (i == 0) { if (_speaker.On) _speaker.Toggle(Ctx.Settings); } else { if (!_speaker.On) _speaker.Toggle(Ctx.Settings); _speaker.SetStyle(Ctx.Settings, (CommentaryStyle)(i - 1)); } }),
            new MenuItem("RESTART RACE") { Activate = () => { Ctx.Screens.Pop(); Ctx.Screens.Replace(new TrackScreen(settings, seed + 1)); } },
            new MenuItem("QUIT RACE") { Activate = () => { Ctx.Screens.Pop(); Ctx.Screens.Pop(); } },
        ]));
    }

    public override void OnAppHidden()
    {
        // Guard: backgrounded but still in Racing state would bleed into the Home screen
        if (live == null) OpenPause();
    }

    /// <summary>Online, the pause button leaves the race (twice, to be sure); the room watches on.</summary>
    private double _leaveAskedAt = -10;

    private void LivePause()
    {
        // A second tap within 3 s of the first leaves. Otherwise this tap is recorded and the
        // warning is flashed.
        if (_clock - _leaveAskedAt < 3) { Ctx.Screens.Pop(); return; } // second tap, inside 3 s
        _leaveAskedAt = _clock;
        Flash("PAUSE AGAIN TO LEAVE THE RACE");
    }

    public override void Update(float dt)
    {
        // Pause from anywhere, including the countdown
        if (Ctx.Input.PausePressed) { if (live != null) LivePause(); else { OpenPause(); return; } }

        _clock += dt;
        if (Ctx.Input.Pressed(InputAction.Commentary) || ScreenControls.SpeakerTapped(Ctx.Input))
        {
            _speaker.Toggle(Ctx.Settings);
            // Toggling the commentator shows its new state for 1.5 s.
            _flash = (_speaker.On ? "COMMENTARY ON" : "COMMENTARY OFF", _clock + 1.5f);
        }
        live?.Chat.Update(Ctx.Input, live.Channel, Ctx.Online.Profile.PlayerId, Ctx.Online.Profile.HasName ? Ctx.Online.Profile.Name : "RIDER");
        _shownPower.Configure(Ctx.Settings);
        // The shown power average sees the same watts the race physics gets below.
        _shownPower.Add(dt, PlayerWatts);

        // The same virtual gears as the road ride
        var road = _race is BunchRace;
        // The second argument is true only in a bunch race where the rider steers at least part of
        // the time.
        _gears.Update(Ctx, road && _steering != SteeringMode.Auto);
        var stepped = ScreenControls.GearTapped(Ctx.Input);
        if (stepped != 0) _gears.Shift(Ctx, stepped);

        // Demo power moves in 10 W steps from both the keyboard and the on-screen control. For
        // example, at 200 W one step up in a frame gives 210 W; the result is always kept between
        // 0 and 1200 W.
        if (DemoPower)
            _demoWatts = Math.Clamp(_demoWatts + 10 * (Ctx.Input.DemoPowerStep() + _demoControl.Step(Ctx.Input, dt)), 0, 1200);

        var steer = 0f;
        if (road)
        {
            var toggled = ScreenControls.SteerSwitchTapped(Ctx.Input);
            if (Ctx.Input.Pressed(InputAction.ToggleAutoSteer) || toggled)
            {
                // The on-screen switch goes through Steering.Toggle; the key cycles to the next
                // mode and is saved here.
                _steering = toggled ? Steering.Toggle(Ctx.Settings, _steering) : Steering.Next(_steering, 1);
                if (!toggled) Steering.Save(Ctx.Settings, _steering); // the switch saves where it was tapped, and Load agrees
                _flash = ("STEERING: " + Steering.Names[(int)_steering], _clock + 1.5f);
                Ctx.Sfx.Play("select");
            }
            // Left and right only place the line. A paddle or a thumbstick is an analogue source on top of the same
            // number, clamped once after the sum.
            steer = (Ctx.Input.Held(InputAction.SteerRight) ? 1 : 0) - (Ctx.Input.Held(InputAction.SteerLeft) ? 1 : 0);
            steer = Math.Clamp(steer + ScreenControls.ButtonSteer(Ctx.Input, Games.OpenRoad.RideScreen.SteerField) + Ctx.Input.PaddleSteer, -1f, 1f);
            // Full auto ignores steering input, so the drawn steer buttons and the Assist timer
            // both see zero.
            if (_steering == SteeringMode.Auto) steer = 0;
            _steerShown = steer;
            // Any steering input restarts the 2.5 s hand-back. With no input the timer runs down
            // by dt and stops at zero.
            _manualFor = steer != 0 ? 2.5f : MathF.Max(0, _manualFor - dt);
        }

        switch (_phase)
        {
            case Phase.Countdown:
                {
                    // The whole-second part before this frame's step; a beep plays only when that
                    // part changes and lands on 4, 3, 2 or 1. From 8.99 the beeps fall as the
                    // count drops below 5, 4, 3 and 2, and GO follows at 1.
                    var before = (int)_countdown;
                    _countdown = live != null ? (float)live.SecondsToStart + 1f : _countdown - dt; // online: the host's clock, not this phone's
                    // While the countdown runs online, the race state comes only from the relay.
                    live?.Receive(_race); // sit here watching; the host is racing
                    if ((int)_countdown != before && (int)_countdown is >= 1 and <= 4) Ctx.Sfx.Play("beep");
                    if (_countdown <= 1)
                    {
                        _phase = Phase.Racing;
                        Ctx.Sfx.Play("go");
                    }
                    break;
                }
            case Phase.Racing:
                // Confirm or the shift button asks the front rider to swing off. The auto-steer
                // key or the extend button asks for 20 more seconds.
                if (_race is TeamPursuitRace team)
                {
                    // Asking for a shift, or to extend the turn
                    if (Ctx.Input.Pressed(InputAction.Confirm) || (Ctx.Input.PointerPressed && ShiftButton.Contains(Ctx.Input.Pointer.ToPoint()))) Call(team, true);
                    if (Ctx.Input.Pressed(InputAction.ToggleAutoSteer) || (Ctx.Input.PointerPressed && ExtendButton.Contains(Ctx.Input.Pointer.ToPoint()))) Call(team, false);
                }
                // Bunch races also take the steer value and who holds the line; the other events
                // only take dt and power.
                if (_race is BunchRace bunch) bunch.Steer(steer, AutoLineNow, dt, PlayerWatts, DemoPower);
                else _race.Step(dt, PlayerWatts, DemoPower);
                // The ride log takes the rider's own power, cadence, heart rate, speed and
                // distance each racing frame. Distance is floored at zero.
                _log.Add(dt, PlayerWatts, Ctx.Hub.CadenceRpm, Ctx.Hub.HeartRateBpm, speed: Player.Speed, distance: Math.Max(0, Player.Distance), altitude: 0);
                Live();
                // Finish sets Done, so this runs once per race.
                if (_race.Over) Finish();
                break;
            case Phase.Done:
                // Online, the race keeps syncing after the finish so the others' results still
                // arrive.
                Live();
                _doneTimer += dt;
                if (_doneTimer > 3.5f || (_doneTimer > 1 && Ctx.Input.Pressed(InputAction.Confirm)))
                {
                    // Replace rather than push, so backing out of the results does not return to a
                    // finished race.
                    Ctx.Screens.Replace(new TrackResultsScreen(settings, _race, seed, live != null, _log));
                    return;
                }
                break;
        }

        // The commentator's third argument is false only during the countdown.
        _speaker.Update(dt, _race, _phase != Phase.Countdown);
        if (Ctx.Input.Pressed(InputAction.Camera) || (Ctx.Input.PointerPressed && CameraButton.Contains(Ctx.Input.Pointer.ToPoint()))) if (_renderer != null) NextCamera();

        if (_renderer != null)
        {
            // Before the beeps the camera sweeps over the whole field
            var intro = _phase == Phase.Countdown && _countdown > IntroUntil;
            // While the intro runs, the camera sweeps from the start of the countdown up to
            // IntroUntil. Progress is (8.99 − countdown) / (8.99 − 4.4), so a countdown of about
            // 6.70 is halfway.
            var (focus, localSpread) = CameraFocus(intro);
            if (intro) _renderer.Intro(focus, (CountdownFrom - _countdown) / (CountdownFrom - IntroUntil), dt, localSpread);
            else _renderer.Follow(focus, dt, false);
            var laps = LapsToGo();
            // The lap board is flagged during an elimination race with more than two riders left,
            // once the countdown is over.
            _renderer.SetLapBoard(laps, _race is BunchRace be && be.Elimination && be.RidersLeft > 2 && _phase != Phase.Countdown);
            _renderer.Excitement = Excitement();
            _renderer.GatesOpen = _phase != Phase.Countdown;
            // Start gates are only shown for the first six seconds of race time.
            if (_race.Time > 6) _renderer.StartGates.Clear(); // the race caught up with them
            // The bell on the last lap, once for each line
            var goal = _race is BunchRace b && b.Elimination ? b.LineAhead(_race.Riders.Where(r => !r.Out && !r.IsGhost).Select(r => r.Distance).DefaultIfEmpty(Player.Distance).Max()) : settings.GoalMetres;
            // _bellFor remembers which goal the bell last rang for. The bell rings once on the
            // last lap to each new line, not on every frame of that lap.
            if (_phase == Phase.Racing && laps == 1 && _bellFor != goal) { _bellFor = goal; Ctx.Sfx.Play("bell", 0.9f); }
        }
        // The virtual gear's grade offset is scaled by the event's hills setting over 50. Track
        // rolling resistance and the trainer wind are passed along with it.
        Ctx.Hub.SetSimulation(_gears.GradeOffset * settings.TrainerHills / 50.0, TrackRaceBase.TrackCrr, RideRules.TrainerWind);
        _screenTimer -= dt;
        if (_screenTimer <= 0 && _renderer != null)
        {
            // This happens every 0.2 s, five times a second, and only when the renderer exists.
            _screenTimer = 0.2f;
            // The big board, five times a second, above the lowest detail
            if (GraphicsDetail.Current > GraphicsLevel.Low)
                _renderer.DrawScreen(_race.Riders, ScreenFocus(), DrawBigScreen);
        }
    }

    /// <summary>
    /// The goal distance the bell last rang for; −1 lets the first last lap ring.
    /// </summary>
    private double _bellFor = -1;

    /// <summary>
    /// A rider that belongs to no race, moved about by CameraFocus to stand for the back of a group
    /// so the camera can frame it.
    /// </summary>
    private TrackRider _lineBack = new("", Color.White, false, 0f); // the field's back wheel, read to frame it

    /// <summary>The rider the camera follows, and the spread ahead of it to put in frame: the whole field during the
    /// intro of a bunch race, the team in a team pursuit, else the rider.</summary>
    private (TrackRider focus, float spread) CameraFocus(bool intro)
    {
        // One shot over everyone during the intro
        if (intro && _race is BunchRace bunchRace && _race.Riders.Count(static r => !r.Out && r.Kit != RiderKit.Derny) > 2)
        {
            var riders = _race.Riders.Where(static r => !r.Out && r.Kit != RiderKit.Derny).ToList();
            _lineBack.Distance = riders.Min(static r => r.TrackS);
            _lineBack.Lane = riders.Average(r => r.Lane);
            var spread = riders.Max(r => r.Lane) - riders.Min(r => r.Lane);
            return (_lineBack, (float)(riders.Max(r => r.TrackS) - _lineBack.Distance) + spread);
        }
        var team = _race as TeamPursuitRace;
        // The team view is only used with the chase or high camera, while the team holds at least
        // two riders and the player is not dropped. In every other case the camera follows the
        // player with no spread.
        if (team == null || team.Dropped || team.Us.Order.Count < 2 || _renderer.Camera is not (TrackCamera.Chase or TrackCamera.High)) return (Player, 0);
        var back = team.Us.Order.Min(static r => r.Distance);
        var front = team.Us.Order.Max(static r => r.Distance);
        _lineBack.Distance = back;
        _lineBack.Lane = 0.45f; // the top of the track
        return (_lineBack, (float)(front - back));
    }

    private void NextCamera()
    {
        var all = Enum.GetValues<TrackCamera>();
        // Wraps past the last TrackCamera back to the first and saves the choice for the next
        // race.
        _renderer.Camera = all[((int)_renderer.Camera + 1) % all.Length];
        Ctx.Settings.Set("track.camera", (int)_renderer.Camera);
        Ctx.Sfx.Play("select");
        _flash = ((_renderer.Camera switch
        {
            TrackCamera.Side => "SIDE CAMERA",
            TrackCamera.Tv => "TV CAMERA",
            TrackCamera.Front => "FRONT CAMERA",
            TrackCamera.High => "HIGH CAMERA",
            _ => "CHASE CAMERA",
        }), _clock + 1.5f);
    }

    /// <summary>Laps to go, in 250 m laps: to the finish, or to the next elimination line.</summary>
    private int? LapsToGo()
    {
        // Before the start the board shows the full lap count.
        if (_phase == Phase.Countdown) return settings.Laps;
        // The leader is the furthest rider still in who is not a ghost. If there is none, the
        // player's distance is used.
        var leaderDistance = _race.Riders.Where(r => !r.Out && !r.IsGhost).Select(r => r.Distance).DefaultIfEmpty(Player.Distance).Max();
        // Laps are rounded up. With a 250 m lap, a leader 240 m from the line gives 0.96, shown as
        // 1; past the line the value drops to 0 or below.
        if (_race is BunchRace bunch && bunch.Elimination) return (int)Math.Ceiling((bunch.LineAhead(leaderDistance) - leaderDistance) / TrackShape.Lap);
        return (int)Math.Ceiling((settings.GoalMetres - leaderDistance) / TrackShape.Lap);
    }

    /// <summary>How loud the hall is: calm far from the line, loudest at it.</summary>
    private float Excitement()
    {
        if (_phase == Phase.Done) return 1f;
        if (_phase == Phase.Countdown) return 0.35f;
        double toLine;
        if (_race is BunchRace bunch && bunch.Elimination) toLine = bunch.LineAhead(Player.Distance) - Player.Distance;
        else toLine = settings.GoalMetres - Player.Distance;
        // Rises in a straight line over the last 500 m. At 250 m to go close is 0.5, so excitement
        // is 0.15 + 0.425 = 0.575; at 500 m or more it stays 0.15, and at the line it reaches 1.
        var close = (float)Math.Clamp(1 - toLine / 500, 0, 1);
        return 0.15f + 0.85f * close;
    }

    /// <summary>Once a second the rider's race goes out on the live link.</summary>
    private double _nextSend;

    private void Live()
    {
        if (live == null) return;
        // Takes the link's race time first, so received positions are placed against the shared
        // clock.
        _race.SyncTime(live.RaceTime);
        live.Receive(_race);
        // Ctx.Time, not _clock, spaces the sends one second apart.
        if (Ctx.Time >= _nextSend)
        {
            _nextSend = Ctx.Time + 1.0;
            live.Send(_race, Ctx.Online.Profile.Name);
        }
    }

    private void Finish()
    {
        _phase = Phase.Done;
        Ctx.Sfx.Play("finish");
        // Names the opponent for the banner: the head-to-head rival, or for a team pursuit either
        // the saved record or the other team.
        var rivalName = _race switch { TrackRace { Opponent: { } rival } => "THE " + rival.Name, TeamPursuitRace t => t.AgainstGhost ? "YOUR RECORD" : "THE OTHER TEAM", _ => "" };
        var resultTime = _race.ResultTime is { } rt ? TrackTime(rt) : "";
        if (_race is BunchRace bunch)
        {
            // A bunch race with no place reads as 0 here.
            var place = bunch.Place.GetValueOrDefault();
            (_banner, _bannerSub) = _race.Outcome == TrackOutcome.Eliminated
                ? ("YOU'RE OUT", $"{Games.PixelSprint.ResultsScreen.Ordinal(place)} OF {settings.Field}")
                : (place == 1 ? "YOU WIN!" : Games.PixelSprint.ResultsScreen.Ordinal(place) + " PLACE",
                    bunch.Elimination ? "LAST ONE STANDING" : bunch.Flying200 is { } f ? $"LAST 200 M IN {f:0.00} S" : settings.Title);
            return;
        }
        (_banner, _bannerSub) = _race.Outcome switch
        {
            TrackOutcome.Caught => ("YOU CAUGHT " + rivalName + "!", TrackTime(_race.Time)),
            TrackOutcome.WasCaught => ("CAUGHT BY " + rivalName, $"AFTER {Player.Distance / 1000:0.00} KM"),
            TrackOutcome.Won => ("YOU WIN!", resultTime),
            TrackOutcome.Lost => (rivalName + " WINS", resultTime),
            _ => ("FINISHED!", resultTime),
        };
    }

    /// <summary>Asks for the front rider to swing off or to stay on for longer; without the captain's say it is only a request.</summary>
    private void Call(TeamPursuitRace team, bool shift)
    {
        // The message names the front rider, or says YOU when the player leads.
        var leader = team.Us.Leader;
        var who = leader.IsPlayer ? "YOU" : leader.Name;
        string said;
        if (team.Dropped) said = "YOU'RE DROPPED";
        else if (!team.CanCall) said = who + " DECIDES THEIR OWN TURN";
        else if (shift)
            said = !team.ShiftNow() ? "THE TURN'S ONLY JUST BEGUN"
                : !team.Captain ? "ASKED THE CAPTAIN: SHIFT"
                : leader.IsPlayer ? "SWINGING OFF" : who + " SWINGS OFF";
        else
            said = !team.ExtendShift() ? null
                : !team.Captain ? "ASKED THE CAPTAIN: +20 S"
                : leader.IsPlayer ? "+20 S: YOU STAY ON THE FRONT" : "+20 S: " + who + " STAYS ON THE FRONT";
        if (said == null) return;
        _flash = (said, _clock + 1.5f);
        Ctx.Sfx.Play("select");
    }

    public static string TrackTime(double seconds)
    {
        // Negative times show as zero. The format is minutes, seconds, then hundredths cut down,
        // not rounded: 65.437 s becomes 1:05.43.
        var t = TimeSpan.FromSeconds(Math.Max(0, seconds));
        return $"{(int)t.TotalMinutes}:{t.Seconds:00}.{t.Milliseconds / 10:00}";
    }

    public override void DrawHighRes(GraphicsDevice device, Rectangle area)
        => _renderer?.Draw(area, _race.Riders.Where(static r => !r.Out)); // the riders still in the race; out of it, not drawn
    private string Me => Ctx.Online.Profile.HasName ? Ctx.Online.Profile.Name : "YOU"; // the rider's online name, or YOU

    /// <summary>Whom the big board follows: the bunch's leader, the team's front rider, else the rider.</summary>
    private TrackRider ScreenFocus() => _race is BunchRace ? (_race.Riders.Where(static r => !r.Out).MaxBy(r => r.Distance) ?? Player) : _race is TeamPursuitRace t ? (t.Us.Order.FirstOrDefault() ?? Player) : Player;

    /// <summary>The big board over the track.</summary>
    private void DrawBigScreen(UiCanvas ui)
    {
        // The board is laid out on a 480-wide canvas, like the HUD.
        const float w = 480f;
        // Live pill
        ui.Round(10, 10, 46, 16, 3, Color.Black * 0.6f);
        ui.Circle(19, 18, 3.5f, new Color(255, 50, 50));
        ui.Text("LIVE", 26, 11.5f, 10, Color.White, UiWeight.Bold, UiAlign.Left);
        // When no sponsor is drawn in the top-right slot, a fixed name takes its place.
        if (!_screenSponsor.Draw(ui, Ctx, w - 10 - 150, 8, 150, 34)) ui.Text("FITRACE VELODROME", w - 10, 12, 9, Color.White * 0.85f, UiWeight.SemiBold, UiAlign.Right);
        // Standing
        ui.Fill(0, 206, w, 64, new Color(8, 10, 18) * 0.86f);
        ui.Fill(0, 206, 7, 64, UiColors.Accent);
        ui.Text(settings.Title, 18, 211, 15, Color.White, UiWeight.Bold, UiAlign.Left);
        // During the countdown the board says READY instead of a time.
        ui.Text(_phase == Phase.Countdown ? "READY" : TrackTime(_race.Time), w - 12, 207, 26, UiColors.Gold, UiWeight.Bold, UiAlign.Right);
        // One status line per event: both distances and the split gap for a head-to-head, a
        // negative gap meaning the rider leads; distance and speed when riding alone; the team's
        // gap; or the first three standings with riders left.
        var status = _race switch
        {
            TrackRace race when race.Opponent is { } head =>
                $"{Me}  {Player.Distance / 1000:0.00} KM     {head.Name}  {head.Distance / 1000:0.00} KM" +
                (race.SplitGap is { } g ? $"     {(g <= 0 ? Me : head.Name)} BY {Math.Abs(g):0.00}" : ""),
            TrackRace => $"{Me}  {Player.Distance / 1000:0.00} KM   {Player.Speed * 3.6:0.0} KM/H",
            TeamPursuitRace t => $"{Me}'S TEAM {(t.Gap <= 0 ? "AHEAD BY" : "BEHIND BY")} {Math.Abs(t.Gap):0.00} S",
            BunchRace b => string.Join("   ", b.Standings.Take(3).Select((r, i) => $"{i + 1}. {(r.IsPlayer ? Me : r.Name)}"))
                + (b.Elimination ? $"     {b.RidersLeft} LEFT" : ""),
            _ => ""
        };
        ui.Text(status, 18, 236, 11, UiColors.TextDim, UiWeight.SemiBold, UiAlign.Left);
        ui.Text($"LAP {_race.Lap}/{settings.Laps}", w - 12, 240, 11, UiColors.TextDim, UiWeight.SemiBold, UiAlign.Right);
        // The verdict appears on the big board once the race is Done.
        if (_phase == Phase.Done) ui.TextShadow(_banner, w / 2, 90, 30, Color.White, UiWeight.Bold, UiAlign.Center);
    }

    /// <summary>
    /// Everything is drawn by DrawHighRes and DrawUi.
    /// </summary>
    public override void Draw(Canvas c) { }

    public override void DrawUi(UiCanvas ui)
    {
        const float w = 480f, h = 270f;
        // While five or more seconds are left, only the title card, the commentator's caption
        // higher up and the speaker button are shown.
        if (_phase == Phase.Countdown && (int)_countdown > 4) { DrawCountdown(ui); DrawCaption(ui, w, 14); ui.SpeakerButton(_speaker.On); return; }
        DrawClock(ui);
        if (DemoPower)
            _demoControl.DrawUi(ui, _demoWatts, Ctx.TouchFirst, "↑↓");
        if (_race is TrackRace pursuit) DrawPursuit(ui, pursuit);
        else if (_race is TeamPursuitRace team) DrawTeam(ui, team);
        else if (_race is BunchRace bunch) DrawBunch(ui, bunch);
        // The power panel shows the smoothed power next to the power the race applied to the
        // rider.
        ui.Power(10, h - 10 - 54, _shownPower.Shown, settings.Ftp, Player.Power, Ctx.Hub.CadenceRpm, $"{Player.Speed * 3.6:0.0}", "KM/H", _gears.Gear, settings.Weight, Ctx.Hub.HeartRateBpm);
        ui.GearButtons();
        live?.Chat.DrawUi(ui, Ctx.TouchFirst);
        ui.PauseButton();
        ui.SpeakerButton(_speaker.On);
        DrawCaption(ui, w);
        // Steering buttons show when the rider steers at least part of the time. In Auto they also
        // show while input is being read.
        if (_race is BunchRace && (_steering != SteeringMode.Auto || _steerShown != 0))
            ui.SteerButtons(Games.OpenRoad.RideScreen.SteerField, _steerShown);
        DrawMap(ui, w - 10 - 92, h - 10 - 54, 92, 54);
        ui.Round(CameraButton.X, CameraButton.Y, CameraButton.Width, CameraButton.Height, 4, UiColors.Glass);
        ui.Text("CAM", CameraButton.Center.X, CameraButton.Y + 3, 8, UiColors.TextDim, UiWeight.Bold, UiAlign.Center);
        // The flash pill is sized to the message, with 12 px on each side.
        if (_flash.until > _clock)
        {
            var fw = ui.Measure(_flash.text, 13, UiWeight.Bold) + 24;
            ui.Round(w / 2 - fw / 2, 66, fw, 24, 12, Color.Black * 0.55f);
            ui.Text(_flash.text, w / 2, 70, 13, Color.White, UiWeight.Bold, UiAlign.Center);
        }
        if (_phase == Phase.Countdown) DrawCountdown(ui);
        else if (_phase == Phase.Done) DrawBanner(ui);
    }

    private void DrawClock(UiCanvas ui)
    {
        ui.Shadow(10, 10, 150, 50, 8);
        ui.Round(10, 10, 150, 50, 8, UiColors.Glass);
        ui.Fill(10, 18, 3, 34, UiColors.Accent);
        // The lap count on the right, the event's short title fitted beside it
        var mid = ui.Text($"LAP {_race.Lap} OF {settings.Laps}", 151, 17, 7.5f, UiColors.Text, UiWeight.SemiBold, UiAlign.Right);
        ui.Text(ui.Fit(settings.ShortTitle, 124 - mid, 7.5f, UiWeight.Bold), 21, 16, 7.5f, UiColors.TextDim, UiWeight.Bold, UiAlign.Left);
        ui.Text(TrackTime(_race.Time), 20, 25, 21, UiColors.Text, UiWeight.Bold, UiAlign.Left);
        var km = Math.Max(0, Player.Distance) / 1000;
        // Elimination has no metre goal, so only the distance ridden
        var goal = settings.Event == TrackEvent.Elimination ? $"{km:0.00} KM" : $"{km:0.00} / {settings.GoalMetres / 1000f:0.##} KM";
        ui.Text(goal, 151, 47, 7, UiColors.TextFaint, UiWeight.SemiBold, UiAlign.Right);
    }

    // The team panel
    private const float TeamWidth = 200f, TeamHeight = 116f;

    private void DrawCountdown(UiCanvas ui)
    {
        // The title card until four, then the start clock
        var n = (int)_countdown;
        // The subtitle names the opponent: a ghost as your record, a live team by its captain, a
        // two-rider bunch by the other rider, otherwise the number of rivals.
        var vs = _race switch
        {
            TrackRace { Opponent: { } ghost } when ghost.IsGhost => "VS YOUR RECORD", TrackRace { Opponent: { } rival } => "VS " + rival.Name,
            TeamPursuitRace t => t.AgainstGhost ? "VS YOUR RECORD" : t.Live ? "VS " + t.RivalCaptain + "'S TEAM" : "VS ROBOT TEAM",
            BunchRace b => b.Live ? "LIVE" : b.Standings.Count == 2 ? "VS " + b.Standings.First(r => !r.IsPlayer).Name : $"VS {b.Standings.Count - 1} RIDERS",
            _ => ""
        };
        // Above four the title card and sponsor show; from four down the start clock shows that
        // count.
        if (n > 4)
        {
            HudUi.TitleCard(ui, settings.Title, Hud.SponsorCard.WithSponsor(vs.Length > 0 ? Me + "  " + vs : Me + "  AGAINST THE CLOCK", "track"), TeamWidth, 240f);
            Hud.SponsorCard.Draw(ui, "track", 240f, 90f, 176f, 1f, false);
        }
        else HudUi.StartClock(ui, 8f, n, 212f);
    }

    private static string GapText(double g)
    {
        // Rounded to hundredths first, so anything under 0.005 shows as 0.00 S, matching
        // GapColour's neutral band. From one minute on it shows minutes: 65.2 gives +1:05.20.
        var off = Math.Round(Math.Abs(g), 2);
        if (off == 0) return "0.00 S";
        var sign = g < 0 ? "-" : "+";
        return off < 60 ? sign + off.ToString("0.00") + " S" : sign + (int)(off / 60) + ":" + (off % 60).ToString("00.00");
    }
    /// <summary>
    /// A negative gap, meaning ahead, is green; a positive gap is red.
    /// </summary>
    private static Color GapColour(double g) => Math.Abs(g) < 0.005 ? UiColors.Text : g < 0 ? UiColors.Good : UiColors.Bad;

    private void DrawBanner(UiCanvas ui)
    {
        const float w = 480f;
        ui.Shadow(w / 2 - 150, 76, 300, 70, 12);
        ui.Round(w / 2 - 150, 76, 300, 70, 12, UiColors.Glass);
        ui.Fill(w / 2 - 150, 76, 300, 3, UiColors.Accent);
        ui.Text(ui.Fit(_banner, 280, 24, UiWeight.Bold), w / 2, 86, 24, UiColors.Text, UiWeight.Bold, UiAlign.Center);
        ui.Text(_bannerSub, w / 2, 118, 13, UiColors.Gold, UiWeight.SemiBold, UiAlign.Center);
        // The sponsor card under the verdict, fading in
        Hud.SponsorCard.Draw(ui, "track", w / 2, 152, 176, Math.Clamp(_doneTimer * 2, 0, 1), true);
    }

    // The commentator's caption, on one or two lines
    private void DrawCaption(UiCanvas ui, float w, float y = 188)
    {
        // Nothing is drawn unless the commentator is on and has a caption showing.
        if (!_speaker.On || !_speaker.Showing || _speaker.Caption is not { } text) return;
        // The box fits the text plus 30 px, capped at 286 px. If the text does not fit in one line
        // it gets a second line and a taller box.
        var cw = Math.Min(286, ui.Measure(text, 6.5f, UiWeight.SemiBold) + 30);
        var x = (w - cw) / 2;
        var lines = ui.Fit(text, cw - 20, 6.5f, UiWeight.SemiBold) != text ? 2 : 1;
        var height = lines == 1 ? 16f : 24f;
        ui.Panel(x, y, cw, height, 5, UiColors.Glass);
        ui.Fill(x, y + 3, 2, height - 6, Color.Yellow * 0.9f);
        ui.Paragraph(text, x + 10, y + 4.5f, cw - 18, 6.5f, UiColors.Text, UiWeight.SemiBold, 2);
    }

    private void DrawPursuit(UiCanvas ui, TrackRace race)
    {
        // Only drawn when the race has an opponent.
        if (race.Opponent is not { } rival) return;
        const float w = 480f, width = 180f;
        var x = w - width - 18; var y = 10f;
        var height = race.Pursuit ? 66f : 50f; // room for the catch line in a pursuit
        ui.Shadow(x, y, width, height, 8);
        ui.Round(x, y, width, height, 8, UiColors.Glass);
        var itsGhost = rival.IsGhost;
        var ahead = Player.Distance >= rival.Distance;
        // A remote rival is marked with a dot after the name.
        var name = itsGhost ? "YOUR RECORD" : rival.IsRemote ? rival.Name + " ●" : rival.Name;
        // The rider in front on the top row
        ui.Row(x, y + (ahead ? 8 : 21), width, ahead ? "1" : "2", Player.Color, Me, $"{Math.Max(0, Player.Distance) / 1000:0.00} KM", true, null, null, 40);
        ui.Row(x, y + (ahead ? 21 : 8), width, ahead ? "2" : "1", rival.Color, name, $"{Math.Max(0, rival.Distance) / 1000:0.00} KM", false, null,
            itsGhost || rival.Finished ? (int?)null : _shownWatts.Of(rival, rival.Watts, Ctx.Time), 40);
        ui.Fill(x + 8, y + 34, width - 16, 1, UiColors.Line);
        // A pursuit shows the gap at the last split where there is one
        if ((race.Pursuit ? race.SplitGap ?? race.LiveGap : race.LiveGap) is { } gap && _race.Time > 1)
        {
            ui.Text(gap <= 0 ? "AHEAD" : "BEHIND", x + 9, y + 40, 7, UiColors.TextFaint, UiWeight.Bold, UiAlign.Left);
            ui.Text(GapText(gap), x + width - 8, y + 37, 12, GapColour(gap), UiWeight.Bold, UiAlign.Right);
        }
        if (race.Pursuit)
        {
            // Metres left till the catch, or till you are caught (red)
            var toCatch = Player.Distance - rival.Distance;
            // The bar fills with the distance gap out of 125 m. For example, 40 m ahead reads
            // CATCH IN 85 M with the bar about a third full, green from the left; when behind, it
            // is red and grows from the right.
            var reach = 125 - Math.Abs(toCatch);
            ui.Text(toCatch >= 0 ? $"CATCH IN {reach:0} M" : $"CATCHING YOU: {reach:0} M", x + 9, y + 53, 7.5f, toCatch >= 0 ? UiColors.TextDim : UiColors.Bad, UiWeight.SemiBold, UiAlign.Left);
            const float bw = 54;
            var bx = x + width - 8 - bw;
            ui.Round(bx, y + 55, bw, 4, 2, Color.White * 0.12f);
            var frac = (float)Math.Clamp(Math.Abs(toCatch) / 125, 0, 1);
            // The bar is at least 2 px wide, so a level race still shows a sliver.
            ui.Round(toCatch >= 0 ? bx : bx + bw - frac * bw, y + 55, Math.Max(2, frac * bw), 4, 2, toCatch >= 0 ? UiColors.Good : UiColors.Bad);
        }
    }

    private void DrawTeam(UiCanvas ui, TeamPursuitRace team)
    {
        const float w = 480f;
        var x = w - TeamWidth - 18; var y = 10f;
        ui.Shadow(x, y, TeamWidth, TeamHeight, 8);
        ui.Round(x, y, TeamWidth, TeamHeight, 8, UiColors.Glass);
        // The other team goes by their captain's name
        ui.Text(team.AgainstGhost ? "VS YOUR TEAM RECORD" : team.Live ? "VS " + team.RivalCaptain + "'S TEAM  LIVE" : "VS ROBOT TEAM", x + 9, y + 7, 7, UiColors.TextFaint, UiWeight.Bold, UiAlign.Left);
        // The gap uses the same sign rule as the pursuit: negative is ahead, in green.
        ui.Text(GapText(team.Gap), x + TeamWidth - 8, y + 4, 12, GapColour(team.Gap), UiWeight.Bold, UiAlign.Right);
        float ours = y + 22;
        for (var i = 0; i < team.Us.Order.Count; i++)
        {
            var rider = team.Us.Order[i];
            // Only the first rider gets the pulling tag with turn seconds left, and not when it is
            // the player. The riders behind are tagged LIVE if remote.
            var tag = i > 0 ? (rider.IsRemote ? "LIVE" : "") : rider.IsPlayer ? "" : $"PULLING · {team.TurnSecondsLeft:0} S";
            ui.Row(x, y + 22 + i * 12, TeamWidth, $"{i + 1}", rider.Color, rider.IsPlayer ? Me : rider.Name, tag, rider.IsPlayer, UiColors.Live, rider.IsPlayer ? (int?)null : _shownWatts.Of(rider, rider.Watts, Ctx.Time), 64);
        }
        // The rival row sits at a fixed height for four riders, whatever this team's size.
        var theirs = ours + 48 + 2; // room for four riders, with the divider under them
        ui.Fill(x + 8, theirs - 2, TeamWidth - 16, 1, UiColors.Line);
        // Only the rival team's front rider is shown.
        if (team.Them.Order.Count > 0)
        {
            var rider = team.Them.Order[0];
            ui.Row(x, theirs + 1, TeamWidth, "VS", rider.Color, rider.IsGhost ? "YOUR TEAM RECORD" : rider.Name + (rider.IsRemote ? " ●" : ""), rider.IsGhost ? "" : "FRONT", false, UiColors.TextFaint, rider.IsGhost ? (int?)null : _shownWatts.Of(rider, rider.Watts, Ctx.Time), 64);
        }
        var gapY = theirs + 14;
        ui.Fill(x + 8, gapY - 3, TeamWidth - 16, 1, UiColors.Line);
        // Below the rival row one status line shows, chosen in order: dropped, leading the turn,
        // or following. Following shows a red gap over 3 m, a call being asked, recently rejoined
        // or sent back within 4 s, too far to come through, or the watts needed.
        if (team.Dropped)
        {
            ui.Text($"DROPPED · {team.GapToLine:0} M TO THE LINE", x + 9, gapY + 1, 8, UiColors.Bad, UiWeight.Bold, UiAlign.Left);
            ui.Text("CATCH THE LAST WHEEL TO GET BACK ON", x + 9, gapY + 13, 7.5f, UiColors.Text, UiWeight.SemiBold, UiAlign.Left);
        }
        else if (team.PlayerLeads)
        {
            ui.Text($"YOU LEAD: {team.TurnSecondsLeft:0} S LEFT", x + 9, gapY + 1, 8, UiColors.Accent, UiWeight.Bold, UiAlign.Left);
            ui.Text(team.CallAsked ? "ASKED THE CAPTAIN..." : "SHIFT NOW TO SWING OFF · EXTEND TO STAY", x + 9, gapY + 13, 7.5f, UiColors.Text, UiWeight.SemiBold, UiAlign.Left);
        }
        else
        {
            // A gap over 3 m turns the line red; up to 0.5 m it counts as on the wheel.
            var on = team.Deficit > 3 ? UiColors.Bad : UiColors.Good;
            ui.Text(team.Deficit > 0.5 ? $"GAP {team.Deficit:0.0} M - CLOSE IT!" : $"ON THE WHEEL  ·  DRAFT {team.Draft * 35:0}%", x + 9, gapY + 1, 8, on, UiWeight.Bold, UiAlign.Left);
            if (team.CallAsked) ui.Text("ASKED THE CAPTAIN...", x + 9, gapY + 13, 7.5f, UiColors.Live, UiWeight.SemiBold, UiAlign.Left);
            else if (team.Time - team.RejoinedAt < 4 && team.RejoinedAt >= 0) ui.Text("BACK ON THE WHEEL!", x + 9, gapY + 13, 7.5f, UiColors.Good, UiWeight.SemiBold, UiAlign.Left);
            else if (team.Time - team.SkippedAt < 4 && team.SkippedAt >= 0) ui.Text("OFF THE WHEEL: SENT TO THE BACK", x + 9, gapY + 13, 7.5f, UiColors.Bad, UiWeight.SemiBold, UiAlign.Left);
            else if (team.TooFarToComeThrough) ui.Text("CLOSE UP TO TAKE YOUR TURN!", x + 9, gapY + 13, 7.5f, UiColors.Bad, UiWeight.SemiBold, UiAlign.Left);
            else
            {
                // No watts hint is given below 2 of team speed. The second rider is told to hold;
                // riders further back get an estimate.
                var need = team.TeamSpeed < 2 ? "" : team.Position == 2 ? $" · HOLD ~{team.NeededWatts:0} W" : $": ABOUT {team.NeededWatts:0} W";
                ui.Text((team.Position == 2 ? "YOUR TURN NEXT" : "HOLD THE WHEEL") + need, x + 9, gapY + 13, 7.5f, UiColors.TextDim, UiWeight.SemiBold, UiAlign.Left);
            }
        }
        // The calls live under the panel
        var asking = team.CanCall;
        // Shift is lit only once the front turn has lasted longer than MinTurn; extend is lit
        // whenever calls are allowed.
        CallButton(ui, ShiftButton, "SHIFT NOW", "A", asking && team.Us.Front - team.Us.TurnFrom > TeamPursuitRace.MinTurn, UiColors.Accent);
        CallButton(ui, ExtendButton, "EXTEND +20 S", "Y", asking, UiColors.Live);
    }

    /// <summary>A call button: the label, and without touch the key it answers to.</summary>
    private void CallButton(UiCanvas ui, Rectangle b, string label, string key, bool on, Color colour)
    {
        ui.Shadow(b.X, b.Y, b.Width, b.Height, 8);
        ui.Round(b.X, b.Y, b.Width, b.Height, 8, UiColors.Glass);
        ui.Fill(b.X + 8, b.Y, b.Width - 16, 2, colour * (on ? 1f : 0.3f));
        // On touch the label is centred; otherwise it is left-aligned to leave room for the key
        // box.
        var textX = Ctx.TouchFirst ? b.Center.X : b.X + 9;
        ui.Text(label, textX, b.Y + 5.5f, 8, on ? UiColors.Text : UiColors.TextFaint, UiWeight.Bold, Ctx.TouchFirst ? UiAlign.Center : UiAlign.Left);
        if (!Ctx.TouchFirst) // no button to tap: the keys this call comes from, boxed in the right corner so the word never runs behind it
        {
            ui.Round(b.Right - 20, b.Y + 4, 12, 12, 3, Color.White * (on ? 0.18f : 0.08f));
            ui.Text(key, b.Right - 14, b.Y + 6, 7, on ? UiColors.Text : UiColors.TextFaint, UiWeight.Bold, UiAlign.Center);
        }
    }

    /// <summary>Up to eight riders around yours, with the gap to the leader, and the event's line under them.</summary>
    private void DrawBunch(UiCanvas ui, BunchRace bunch)
    {
        const float w = 480f;
        var order = bunch.Standings;
        // At most eight rows, with 12 px per row.
        var upTo = Math.Min(order.Count, 8);
        // The footer line: the derny countdown in a keirin; in a match sprint the final 200 m
        // time, the running time, or the distance until timing starts. Other events get none.
        var footLine = bunch.Keirin ? (bunch.DernyLeavesIn is { } cut ? $"DERNY OFF IN {cut:0} M" : "DERNY OFF · SPRINT!")
            : !bunch.MatchSprint ? null
            : bunch.Flying200 is { } s ? $"LAST 200 M  {s:0.00} S"
            : bunch.FlyingFrom is { } start ? $"LAST 200 M  {bunch.Time - start:0.0} S ..."
            : $"200 M TIMED FROM {Math.Max(0, settings.GoalMetres - 200 - Player.Distance):0} M";
        const float panelWidth = 172;
        var x = w - panelWidth - 18; var y = 10f;
        // The extra 22 px holds the divider and the footer line when there is one; otherwise a 4
        // px bottom margin is added.
        var height = 22 + upTo * 12 + (bunch.Elimination || footLine != null ? 22 : 4); // + divider + cut/footer line
        ui.Shadow(x, y, panelWidth, height, 8);
        ui.Round(x, y, panelWidth, height, 8, UiColors.Glass);
        // The rider's place heads the panel
        var finish = order.ToList().FindIndex(r => r.IsPlayer) + 1;
        ui.Text(Games.PixelSprint.ResultsScreen.Ordinal(Math.Max(finish, 1)) + " OF " + order.Count, x + 9, y + 5, 11, UiColors.Accent, UiWeight.Bold, UiAlign.Left);
        // A window of rows centred on the player where it fits. With 12 riders and the player
        // 10th, 10 − 1 − 4 = 5 is clamped to 4, so rows 5 to 12 show.
        var first = Math.Clamp(finish - 1 - upTo / 2, 0, Math.Max(0, order.Count - upTo));
        // The gap to the leader in metres
        var head = order.Count > 0 ? order[0].S : 0;
        for (var i = first; i < first + upTo; i++)
        {
            var r = order[i];
            var gapText = i == 0 ? "" : "+" + (head - r.S).ToString("0") + " M";
            // Remote riders who are not robots get a dot after their name.
            ui.Row(x, y + 22 + (i - first) * 12, panelWidth, $"{i + 1}", r.Color, r.IsPlayer ? Me : r.Name + (r.IsRemote && !bunch.IsRobot(r) ? " ●" : ""), gapText, r.IsPlayer, null, r.IsPlayer ? (int?)null : _shownWatts.Of(r, r.Watts, Ctx.Time), 32);
        }
        if (bunch.Elimination)
        {
            var footY = y + 22 + upTo * 12 + 2;
            ui.Fill(x + 8, footY - 2, panelWidth - 16, 1, UiColors.Line);
            var toLine = bunch.LineAhead(Player.Distance) - Player.Distance;
            // The last of more than one rider is the next to go, so the line text turns red.
            var cutting = finish == order.Count && order.Count > 1; // last place: the next line is at us
            ui.Text($"{bunch.RidersLeft} LEFT  ·  LINE IN {Math.Max(0, toLine):0} M", x + 9, footY + 3, 7.5f,
                cutting ? UiColors.Bad : UiColors.Text, UiWeight.Bold, UiAlign.Left);
        }
        else if (footLine != null)
        {
            var lineY = y + 22 + upTo * 12 + 2;
            ui.Fill(x + 8, lineY - 2, panelWidth - 16, 1, UiColors.Line);
            ui.Text(footLine, x + 9, lineY + 3, 7.5f, bunch.DernyOn ? UiColors.Text : UiColors.Accent, UiWeight.Bold, UiAlign.Left);
        }
        // Status pills beside the steering switch
        var bandY = ScreenControls.SteerSwitch.Y;
        // The pills follow the steering switch left to right, each moved over by the width before
        // it plus 4 px.
        var bandX = 10f + ui.SteerSwitch(_steering, AutoLineNow, Ctx.TouchFirst ? null : "Y") + 4;
        if (bunch.SlipstreamNow > 0.05) bandX += ui.Pill(bandX, bandY, $"DRAFT -{bunch.SlipstreamNow * 30:0}%", UiColors.Good, 7.5f) + 4;
        else if (bunch.Blocked) bandX += ui.Pill(bandX, bandY, "BLOCKED", UiColors.Bad, 7.5f) + 4;
        if (live is { Channel: { Connected: false } }) ui.Pill(bandX, bandY, "LIVE LINK LOST · RECONNECTING", UiColors.Bad, 7.5f);
        // Last place with the line closing
        if (bunch.Elimination && finish == order.Count && order.Count > 1 && bunch.NextLine - Player.Distance is var toNext && toNext > 0 && toNext < 250)
        {
            const float warningY = 92;
            ui.Round(w / 2 - 80, warningY, 160, 20, 10, UiColors.Bad * 0.85f);
            ui.Text("YOU'RE AT THE BACK!", w / 2, warningY + 4, 10, Color.White, UiWeight.Bold, UiAlign.Center);
        }
    }

    /// <summary>Top-down map in the corner: start bar, ghost, you</summary>
    private void DrawMap(UiCanvas ui, float x, float y, float w, float h)
    {
        // The same shape the track is drawn with
        Vector2 ToMap(float s)
        {
            // Maps a track position onto the panel, keeping a 7 px margin on each side inside the
            // track's bounds with 2 m added.
            var p = TrackShape.World(s, 0.4f, 0);
            var span = TrackShape.HalfLength + 2f; var up = TrackShape.Radius + 2f; // the shape's bounds, with a margin
            return new Vector2(x + w / 2 + p.X / span * (w / 2 - 7), y + h / 2 + p.Z / up * (h / 2 - 7));
        }
        ui.Shadow(x, y, w, h, 8);
        ui.Round(x, y, w, h, 8, UiColors.Glass);
        // Faint dots every 2.5 m trace the lap.
        for (float s = 0; s < TrackShape.Lap; s += 2.5f)
        {
            var p = ToMap(s);
            ui.Circle(p.X, p.Y, 1.1f, Color.White * 0.25f);
        }
        var start = ToMap(0);
        ui.Fill(start.X - 0.5f, start.Y - 3, 1.2f, 6, Color.White);
        // Other riders who are still in get smaller dots, with ghosts dimmed. The player is drawn
        // last, on top, with a white ring.
        foreach (var dot in _race.Riders.Where(r => !r.IsPlayer && !r.Out))
        {
            var p = ToMap(dot.TrackS);
            ui.Circle(p.X, p.Y, 2.2f, dot.IsGhost ? dot.Color * 0.6f : dot.Color);
        }
        var you = ToMap(Player.TrackS);
        ui.Circle(you.X, you.Y, 3.6f, Color.White);
        ui.Circle(you.X, you.Y, 2.6f, Player.Color);
    }

    /// <summary>
    /// The stages of the race screen, always in this order.
    /// </summary>
    private enum Phase { Countdown, Racing, Done }
}

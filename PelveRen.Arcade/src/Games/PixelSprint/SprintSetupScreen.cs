/*
 * Builds and draws the Pixel Sprint setup menu from a SprintSettings object loaded on entry. Each
 * menu item changes that object in place through closures, and starting a race or leaving the
 * screen saves it back to Ctx.Settings. BuildMenu is called again whenever the mode changes,
 * because the item list depends on it. The track panel on the right uses a TrackPreviews cache
 * that lives from OnEnter to OnExit.
 */
using System.Linq;
using PelveRen.Arcade.Engine;
using PelveRen.Arcade.Hud;
using PelveRen.Arcade.Menu;
using PelveRen.Core;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace PelveRen.Arcade.Games.PixelSprint;

/// <summary>
/// Sprint setup: how many rivals, what they range between, laps and steering; single race or a
/// Grand Prix; the track shown as a silhouette thumbnail. Devices are shown in the corner.
/// </summary>
public sealed class SprintSetupScreen : PartyScreen
{
    private const int PreviewW = 180, PreviewH = 124;

    private SprintSettings _settings = null!;
    private OptionsMenu _menu = null!;
    private TrackPreviews _previews = null!;

    public override void OnEnter()
    {
        _settings = SprintSettings.Load(Ctx.Settings);
        // Previews are rendered at 180x124 and kept four times larger, so the thumbnail stays
        // sharp when drawn at panel size. They are disposed in OnExit.
        _previews = new TrackPreviews(Ctx.Graphics, PreviewW, PreviewH, upscale: 4);
        _menu = BuildMenu();
    }

    public override void OnExit()
    {
        _previews.Dispose();
    }

    /// <summary>
    /// The selected parameter lets a rebuilt menu keep the cursor where it was. Every closure
    /// captures the same settings object, so edits show up at once through the Value lambdas.
    /// </summary>
    private OptionsMenu BuildMenu(int selected = 0)
    {
        var s = _settings;
        var items = new List<MenuItem>
        {
            new(s.GrandPrixMode ? "START GRAND PRIX" : "START RACE") { Activate = Start },
            new("MODE")
            {
                Value = () => s.GrandPrixMode ? "GRAND PRIX" : "SINGLE RACE",
                Change = _ =>
                {
                    // Grand Prix mode shows RACES where single mode shows TRACK, so the whole list
                    // is rebuilt. Index 1 keeps the cursor on MODE.
                    s.GrandPrixMode = !s.GrandPrixMode;
                    _menu = BuildMenu(selected: 1);
                },
            },
        };

        if (s.GrandPrixMode)
        {
            // At least 2 races, and never more than there are tracks.
            items.Add(new MenuItem("RACES")
            {
                Value = () => s.Races.ToString(),
                Change = d => s.Races = Math.Clamp(s.Races + d, 2, Tracks.All.Count),
            });
        }
        else
        {
            // TrackIndex runs from -1 (random) to Count-1. Adding 1 maps it to 0..Count, and
            // adding Count+1 before the modulo keeps it non-negative. With 5 tracks, index 4 and
            // d=+1 gives (4+1+1+5+1)%6-1 = -1, so it wraps to RANDOM. Index -1 and d=-1 gives
            // (5)%6-1 = 4.
            items.Add(new MenuItem("TRACK")
            {
                Value = () => s.TrackIndex < 0 ? "RANDOM" : Tracks.All[s.TrackIndex].Name,
                Change = d => s.TrackIndex = ((s.TrackIndex + 1 + d + Tracks.All.Count + 1) % (Tracks.All.Count + 1)) - 1,
                Activate = () => Ctx.Screens.Push(new TrackSelectScreen(s.TrackIndex, pick => s.TrackIndex = pick)),
            });
        }

        items.AddRange(new[]
        {
            new MenuItem("OPPONENTS")
            {
                Value = () => s.Opponents.ToString(),
                Change = d => s.Opponents = Math.Clamp(s.Opponents + d, 1, SprintRules.MaxOpponents),
            },
            new MenuItem("MIN WATTS")
            {
                Value = () => $"{s.MinWatts} W",
                Change = d =>
                {
                    // Steps are 10 W within 50-800. Raising MIN above MAX pushes MAX up with it,
                    // so the range never inverts.
                    s.MinWatts = Math.Clamp(s.MinWatts + (d * 10), 50, 800);
                    s.MaxWatts = Math.Max(s.MaxWatts, s.MinWatts);
                },
            },
            new MenuItem("MAX WATTS")
            {
                Value = () => $"{s.MaxWatts} W",
                Change = d =>
                {
                    // This mirrors MIN WATTS: lowering MAX below MIN pulls MIN down.
                    s.MaxWatts = Math.Clamp(s.MaxWatts + (d * 10), 50, 800);
                    s.MinWatts = Math.Min(s.MinWatts, s.MaxWatts);
                },
            },
            new MenuItem("LAPS")
            {
                Value = () => s.Laps.ToString(),
                Change = d => s.Laps = Math.Clamp(s.Laps + d, 1, 99),
            },
            MenuItem.Choice("STEERING", SprintSettings.SteerNames,
                () => (int)s.Steering,
                i => s.Steering = (SteerMode)i, true),
            MenuItem.Choice("HILLS", SprintSettings.HillNames, () => s.Hills, i => s.Hills = i, false),
            new MenuItem("DEMO WATTS")
            {
                Value = () => $"{s.DemoWatts} W",
                Change = d => s.DemoWatts = Math.Clamp(s.DemoWatts + (d * 10), 0, 800),
            },
        });

        return new OptionsMenu(items) { Selected = selected };
    }

    /// <summary>
    /// Settings are saved before the race is built. The race is pushed rather than replacing this
    /// screen, so popping it comes back here.
    /// </summary>
    private void Start()
    {
        _settings.Save(Ctx.Settings);
        // A Grand Prix starts from a fresh GrandPrix object on every start, and the race screen
        // gets its current race.
        var setup = _settings.GrandPrixMode
            ? new GrandPrix(_settings, Ctx.Random).CurrentRace(_settings)
            : RaceSetup.Single(_settings, _settings.PickTrack(Ctx.Random, -1), Ctx.Random);
        Ctx.Screens.Push(new RaceScreen(setup));
    }

    private void Back()
    {
        // Back saves settings too, so edits are kept without starting a race.
        _settings.Save(Ctx.Settings);
        Ctx.Screens.Pop();
    }

    public override void Update(float dt)
    {
        if (Ctx.Input.Pressed(InputAction.Back)) { Back(); return; }

        _menu.Update(Ctx);
    }

    public override void DrawUi(UiCanvas ui)
    {
        ModernScreen.Shade(ui, 0.5f);
        Title(ui, "Pixel Sprint", "TOP-DOWN RACER - YOUR WATTS ARE THE THROTTLE");
        HudUi.Devices(ui, Ctx.Hub, 320, 15);

        HudUi.Menu(ui, _menu, 30, 62, w: 210, Ctx.Time, 8);

        DrawTrackInfo(ui, 266, 46, 198);

        var s = _settings;
        // The factor 3.6 turns the speed into the km/h shown in the label.
        double minKph = CyclingPhysics.SteadySpeed(s.MinWatts, 0, 0.004, 0.32, 85) * 3.6;
        double maxKph = CyclingPhysics.SteadySpeed(s.MaxWatts, 0, 0.004, 0.32, 85) * 3.6;
        // The average uses integer division, so 150-305 W shows AVG 227 W.
        string field = $"!OPPONENTS RIDE {s.MinWatts}-{s.MaxWatts} W, AVG {(s.MinWatts + s.MaxWatts) / 2} W";
        string speeds = $"LIKE {minKph:0}-{maxKph:0} KM/H ON A FLAT ROAD";
        string estimate = EstimateText();
        string steer = s.Steering switch
        {
            SteerMode.Easy => "EASY: PICK A LANE WITH ← → OR A FINGER",
            SteerMode.Auto => "AUTO: THE COMPUTER STEERS, YOU JUST PEDAL",
            _ => "CLASSIC: YOU STEER (WITH A LITTLE HELP)",
        };
        PartyScreen.TextPanel(ui, 18, 206, 234, new[] { field, speeds, estimate, steer });
        ui.Text("SHIFTERS STEER TOO. GEARS: D-PAD ↑↓ / E Q", 466, 248, 6.5f,
            UiColors.TextFaint, UiWeight.SemiBold, UiAlign.Right);

        Hint(ui, Ctx.TouchFirst ? "AUTO-STEER: Y   PAUSE: II OR ON/OFF" : "AUTO-STEER: TAB / Y   PAUSE: ON/OFF / ESC");
    }

    /// <summary>
    /// The estimate is the track's time, or the average over all tracks when the track is random.
    /// </summary>
    private string EstimateText()
    {
        var s = _settings;
        if (s.GrandPrixMode)
        {
            // Grand Prix tracks are chosen at random, so each race is estimated as the all-track
            // average and multiplied by the race count.
            double perRace = Tracks.All.Average(t => s.EstimatedSeconds(t));
            return $"{s.Races} RACES, ABOUT {s.Races * perRace / 60.0:0} MIN IN TOTAL";
        }

        double time = s.TrackIndex >= 0
            ? s.EstimatedSeconds(Tracks.All[s.TrackIndex])
            : Tracks.All.Average(t => s.EstimatedSeconds(t));
        return "RACE TIME ABOUT " + RaceScreen.FormatTime(time)[..^2]; // drop the 1/100ths: it's an estimate
    }

    private void DrawTrackInfo(UiCanvas ui, float x, float y, float w)
    {
        var s = _settings;
        // Grand Prix mode counts as random because its tracks are not picked here.
        bool random = s.GrandPrixMode || s.TrackIndex < 0;
        // Silhouettes cycle through behind the random tile: the pick stays a surprise.
        int shown = random ? (int)(Ctx.Time / 1.2) % Tracks.All.Count : s.TrackIndex;
        // When random, shown advances one track every 1.2 s of Ctx.Time and wraps through all
        // tracks.
        var track = Tracks.All[shown];

        // The inner height keeps the preview's 180:124 aspect. With w=198, innerW is 184 and
        // innerH is about 126.8.
        float innerW = w - 14, innerH = innerW * PreviewH / PreviewW;
        float px = x + 7, py = y + 7, ph = 7 + innerH + 56;
        HudUi.Panel(ui, x, y, w, ph, 8);
        // Random previews are drawn at 40% so the "?" on top stands out.
        ui.Image(_previews.Get(shown), px, py, innerW, innerH, random ? Color.White * 0.4f : Color.White);
        if (random)
        {
            ui.TextShadow("?", px + (innerW / 2), py + (innerH / 2) - 26, 44, UiColors.Accent,
                UiWeight.Bold, UiAlign.Center);
        }

        float y2 = py + innerH + 6;
        string name = s.GrandPrixMode ? $"{s.Races} RANDOM TRACKS" : random ? "RANDOM TRACK" : track.Name;
        ui.Text(name, px, y2, 8.5f, UiColors.Text, UiWeight.Bold, UiAlign.Left);
        if (!random)
        {
            ui.Text($"{track.Length:0} M  ·  CLIMB {track.Climb:0} M  ·  MAX {track.MaxGrade:0}%",
                px + innerW, y2 + 1.5f, 6f, UiColors.TextDim, UiWeight.SemiBold, UiAlign.Right);
            // The length, climb and elevation profile only make sense for one known track.
            ElevationProfile.DrawUi(ui, px, y2 + 13, innerW, 20, track, 1);
        }
        else
        {
            ui.Text(s.GrandPrixMode ? "SAME RIVALS IN EVERY RACE" : "PRESS ENTER ON TRACK TO PICK",
                px, y2 + 14, 6.5f, UiColors.TextDim, UiWeight.SemiBold, UiAlign.Left);
        }

        // The legend for hill colours sits below the info block.
        float y3 = y2 + 38, lx = px;
        foreach (var (col, label) in new[]
        {
            (Track.UphillColor, "UP"), (Track.SteepColor, "STEEP"), (Track.DownhillColor, "DOWN"),
        })
        {
            ui.Round(lx, y3 + 1, 5, 5, 1f, col);
            // Each entry advances past the 8-unit swatch, the width that ui.Text returns for the
            // label, and a 10-unit gap.
            lx += 8 + ui.Text(label, lx + 8, y3, 6f, UiColors.TextDim, UiWeight.SemiBold, UiAlign.Left) + 10;
        }
    }
}

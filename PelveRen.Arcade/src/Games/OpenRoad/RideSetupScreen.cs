/*
 * Sets up an Open Road ride and previews the road it will produce. OnEnter loads the saved
 * settings, draws a random route seed and builds the menu. Each menu item's closures edit those
 * settings in place and rebuild `_menu` when the set of rows depends on what changed. The `_more`
 * flag switches between the main list and the extra settings. DrawUi draws the menu and a preview
 * panel whose route is cached against seed, terrain and length. Settings are saved before the
 * ride, daily challenge, lobby or workout screen is pushed, and before the screen is popped.
 */
using PelveRen.Arcade.Engine;
using PelveRen.Arcade.Hud;
using PelveRen.Arcade.Menu;
using Microsoft.Xna.Framework;

namespace PelveRen.Arcade.Games.OpenRoad;

/// <summary>The set-up for an Open Road: what you ride for, how long, the conditions
/// and the opponents.</summary>
public sealed class RideSetupScreen : ModernScreen
{
    /// <summary>
    /// Loaded once in OnEnter. The menu items change it directly, and Start, Back and the three
    /// side screens save it.
    /// </summary>
    private RideSettings _settings;
    /// <summary>
    /// Replaced by a fresh BuildMenu whenever a change alters which rows exist or what they say.
    /// </summary>
    private OptionsMenu _menu;
    /// <summary>
    /// True while the extra settings list is shown. MORE SETTINGS sets it, and DONE or the back
    /// action clears it.
    /// </summary>
    private bool _more;
    /// <summary>The seed behind the route shown. Held here, not read from the settings,
    /// so NEW ROUTE can choose another.</summary>
    private int _seed;
    /// <summary>
    /// The last generated route. It is only reused while `_routeKey` still matches the current
    /// seed, terrain and length.
    /// </summary>
    private Route _route;
    private (int Seed, TerrainKind Terrain, float Length) _routeKey;

    public override void OnEnter()
    {
        _settings = RideSettings.Load(Ctx.Settings);
        // Random.Next excludes its upper bound, so the seed falls between 1 and 999,999.
        _seed = Ctx.Random.Next(1, 1_000_000);
        _menu = BuildMenu();
    }

    /// <summary>
    /// `selected` is the row to highlight after a rebuild, so the cursor stays on the control just
    /// changed. In the main list WHERE is row 4 and GOAL is row 5.
    /// </summary>
    private OptionsMenu BuildMenu(int selected = 0)
    {
        var s = _settings;
        List<MenuItem> items;
        if (!_more)
        {
            items = [];
            items.Add(new MenuItem("START RIDE") { Activate = Start, Hint = "RIDE THIS ROUTE AGAINST THE ROBOTS" });
            items.Add(new MenuItem("DAILY CHALLENGE")
            {
                Activate = () => { _settings.Save(Ctx.Settings); Ctx.Screens.Push(new DailyChallengeScreen()); },
                Value = () => DailyChallenge.Title(DailyChallenge.Today()),
                Hint = "TODAY'S ROUTE: THE SAME FOR EVERYONE",
            });
            items.Add(new MenuItem("RACE ONLINE")
            {
                Activate = () => { _settings.Save(Ctx.Settings); Ctx.Screens.Push(new LiveLobbyScreen()); },
                Value = () => "LIVE",
                Hint = "RACE RIDERS ANYWHERE: OPEN ROAD EVERY 15 MINUTES, A CITY OR THE ALPE IN BETWEEN",
            });
            items.Add(new MenuItem("WORKOUTS")
            {
                Activate = () => { _settings.Save(Ctx.Settings); Ctx.Screens.Push(new WorkoutsScreen()); },
                Value = () => "ERG",
                Hint = "INTERVALS AND STEADY RIDES: THE TRAINER HOLDS THE WATTS",
            });
            // Enter opens a full picker that reports back through a callback, while left and right
            // step through the terrains in place.
            items.Add(new MenuItem("WHERE")
            {
                Value = () => RideSettings.TerrainName((int)s.Terrain),
                Activate = () => Ctx.Screens.Push(new WhereScreen(s.Terrain, t =>
                {
                    s.Terrain = t;
                    // The menu is rebuilt because the terrain decides whether GOAL and
                    // DISTANCE/LAPS appear as a climb, a city circuit or an open road.
                    _menu = BuildMenu(4);
                })),
                Change = d =>
                {
                    // Adding the count before the modulo keeps a step back from the first terrain
                    // positive. With 5 names, terrain 0 and d = -1 gives (0 - 1 + 5) % 5 = 4, the
                    // last one.
                    s.Terrain = (TerrainKind)(((int)s.Terrain + d + RideSettings.TerrainNames.Length) % RideSettings.TerrainNames.Length);
                    _menu = BuildMenu(4);
                },
                Hint = (Ctx.TouchFirst ? "TAP: ALL THE ROADS, CITIES AND CLIMBS.  ‹ › STEP THROUGH THEM" : "ENTER: ALL THE ROADS, CITIES AND CLIMBS.  ‹ › TO STEP THROUGH THEM"),
            });
            // A climb has a fixed finish, so only non-climb terrains get a changeable goal.
            if (!s.Climb)
            {
                items.Add(new MenuItem("GOAL")
                {
                    Value = () => s.Goal == RideGoal.Time ? "TIME" : (s.Lapped ? "LAPS" : "DISTANCE"),
                    Change = _ => { s.Goal = s.Goal == RideGoal.Distance ? RideGoal.Time : RideGoal.Distance; _menu = BuildMenu(5); },
                    Hint = s.Lapped ? "RIDE A NUMBER OF LAPS, OR FOR AS LONG AS YOU LIKE" : "RIDE A DISTANCE, OR FOR AS LONG AS YOU LIKE",
                });
            }
            else
            {
                items.Add(new MenuItem("GOAL") { Value = () => "THE TOP", Hint = "A CLIMB IS RIDDEN TO THE TOP: NO DISTANCE TO PICK" });
            }
            if (s.Climb)
            {
                items.Add(new MenuItem("DISTANCE") { Value = () => $"{s.GoalMetres / 1000f:0.0} KM", Hint = "FROM BOURG D'OISANS TO THE FINISH AT THE TOP" });
            }
            else if (s.Goal == RideGoal.Time)
            {
                // The TIME row maps the stored duration to its index in Minutes. Array.IndexOf
                // gives -1 when the stored value is not one of the listed choices.
                items.Add(MenuItem.Choice("TIME", RideSettings.Minutes.Select(m => $"{m} MIN").ToArray(),
                    () => Array.IndexOf(RideSettings.Minutes, s.Duration), i => s.Duration = RideSettings.Minutes[i],
                    value: () => $"{s.Duration} MIN"));
            }
            else if (Circuits.For(s.Terrain) is { } city)
            {
                // A city circuit: how many laps, with the distance each comes to.
                items.Add(MenuItem.Choice("LAPS", RideSettings.LapChoices.Select(n => $"{RideSettings.LapsText(n)} · {(n * city.Lap / s.MetresPerUnit):0.#} {s.DistanceUnit}").ToArray(),
                    () => Array.IndexOf(RideSettings.LapChoices, s.Laps), i => s.Laps = RideSettings.LapChoices[i],
                    value: () => $"{RideSettings.LapsText(s.Laps)} · {s.GoalMetres / s.MetresPerUnit:0.#} {s.DistanceUnit}",
                    description: $"{RideSettings.TerrainName((int)s.Terrain)}: A LAP IS {city.Lap / s.MetresPerUnit:0.#} {s.DistanceUnit}, AND THE FINISH IS ON THE LINE WHERE YOU STARTED"));
            }
            else
            {
                // Here the labels are passed as a function, so they are built with whichever
                // distance unit is current when they are read.
                items.Add(MenuItem.Choice("DISTANCE", () => RideSettings.Distances.Select(k => $"{k} {s.DistanceUnit}").ToArray(),
                    () => Array.IndexOf(RideSettings.Distances, s.Distance), i => s.Distance = RideSettings.Distances[i],
                    value: () => $"{s.Distance} {s.DistanceUnit}"));
            }
            items.Add(new MenuItem("WORLD")
            {
                Value = () => RideSettings.StyleNames[(int)s.Style],
                Change = _ => s.Style = s.Style == RideStyle.Nature ? RideStyle.Neon : RideStyle.Nature,
                Hint = "NATURE: FIELDS, TOWNS AND SEASONS.  NEON: A SYNTHWAVE NIGHT",
            });
            // Only the seed changes. CurrentRoute sees a new key on the next draw and generates
            // another road with the same settings.
            items.Add(new MenuItem("NEW ROUTE") { Activate = () => _seed = Ctx.Random.Next(1, 1_000_000), Hint = "THE SAME SETTINGS ON ANOTHER ROAD" });
            items.Add(new MenuItem("MORE SETTINGS") { Activate = () => { _more = true; _menu = BuildMenu(0); }, Hint = "ROBOTS, UNITS, WORLD SPEED, TRAINER HILLS, STEERING, GHOST" });
        }
        else
        {
            items = [];
            items.Add(new MenuItem("UNITS") { Value = () => s.Miles ? "MILES" : "KM", Change = _ => s.Miles = !s.Miles });
            // Index and robot count coincide: row 0 is NONE and rows 1 to 8 are that many robots.
            items.Add(MenuItem.Choice("ROBOTS", Enumerable.Range(0, 9).Select(n => n == 0 ? "NONE" : n.ToString()).ToArray(),
                () => s.Robots, i => s.Robots = i, description: "COMPUTER RIDERS TO RACE AND DRAFT"));
            // Steps of 10 W are kept within 50–800 W, and the upper bound is pushed up so the
            // minimum never exceeds the maximum. With both at 300 and d = +1, both become 310.
            items.Add(new MenuItem("ROBOTS FROM") { Value = () => $"{s.MinWatts} W", Change = d => { s.MinWatts = Math.Clamp(s.MinWatts + d * 10, 50, 800); s.MaxWatts = Math.Max(s.MaxWatts, s.MinWatts); } });
            // The mirror of ROBOTS FROM: lowering the maximum drags the minimum down with it.
            items.Add(new MenuItem("ROBOTS UP TO") { Value = () => $"{s.MaxWatts} W", Change = d => { s.MaxWatts = Math.Clamp(s.MaxWatts + d * 10, 50, 800); s.MinWatts = Math.Min(s.MinWatts, s.MaxWatts); } });
            items.Add(MenuItem.Choice("WORLD SPEED", RideSettings.SpeedNames.Select((n, i) => $"{n} {RideSettings.SpeedFactors[i]:0.#}X").ToArray(),
                () => s.WorldSpeed, i => s.WorldSpeed = i, description: "HOW FAST THE WORLD GOES BY. YOUR WATTS STAY REAL"));
            items.Add(MenuItem.Choice("TRAINER HILLS", RideSettings.TrainerHillsSteps.Select(h => $"{h}%").ToArray(),
                () => Array.IndexOf(RideSettings.TrainerHillsSteps, s.TrainerHills), i => s.TrainerHills = RideSettings.TrainerHillsSteps[i],
                value: () => $"{s.TrainerHills}%", description: "HOW MUCH OF THE ROAD'S GRADE YOUR TRAINER FEELS"));
            items.Add(MenuItem.Choice("STEERING", Steering.Names, () => (int)s.Steering, i => s.Steering = (SteeringMode)i,
                wrap: true, description: "AUTO: JUST RIDE, THE SHIFTERS CHANGE GEAR. AUTO + STEER: STEER TO TAKE OVER. MANUAL: YOU STEER"));
            items.Add(new MenuItem("GHOST") { Value = () => s.Ghost ? "ON" : "OFF", Change = _ => s.Ghost = !s.Ghost, Hint = "RACE A SEE-THROUGH COPY OF YOUR BEST RIDE ON THE SAME ROUTE" });
            // This choice is stored through PowerAverage in the shared settings rather than in
            // `s`. Math.Max(0, …) shows the first choice when the stored seconds match none of the
            // listed ones.
            items.Add(MenuItem.Choice("WATTS SHOWN", PowerAverage.ChoiceNames,
                () => Math.Max(0, Array.IndexOf(PowerAverage.Choices, PowerAverage.SecondsFor(Ctx.Settings))),
                i => PowerAverage.Choose(Ctx.Settings, PowerAverage.Choices[i]),
                description: "YOUR WATTS ON THE SCREEN (ALSO ON THE TRACK): A LONGER AVERAGE IS CALMER. THE RIDE ITSELF USES EVERY READING"));
            // Demo watts may go down to 0, unlike the robots' 50 W floor.
            items.Add(new MenuItem("DEMO WATTS") { Value = () => $"{s.DemoWatts} W", Change = d => s.DemoWatts = Math.Clamp(s.DemoWatts + d * 10, 0, 800), Hint = (Ctx.TouchFirst ? "WITHOUT A TRAINER: − AND + ON THE SCREEN CHANGE THEM IN THE RIDE" : "WITHOUT A TRAINER: ↑↓ IN THE RIDE CHANGES THEM") });
            items.Add(new MenuItem("DONE") { Activate = () => { _more = false; _menu = BuildMenu(8); } });
        }
        // RowHeight 15 is also what DrawUi uses to size the panel and place the separators and
        // hint.
        return new OptionsMenu(items) { Selected = selected, RowHeight = 15 };
    }

    /// <summary>The seeded road for the current setting, kept so a redraw costs nothing.</summary>
    private Route CurrentRoute()
    {
        // Tuple equality compares each field, so a change to any one of the three regenerates the
        // route.
        var key = (_seed, _settings.Terrain, _settings.RouteLength);
        if (_route is null || key != _routeKey)
        {
            _route = Route.Generate(_seed, _settings.Terrain, _settings.RouteLength);
            _routeKey = key;
        }
        return _route;
    }

    private void Start()
    {
        _settings.Save(Ctx.Settings);
        // The seed is handed over so the ride uses the same road the preview showed.
        Ctx.Screens.Push(new RideScreen(_settings, _seed));
    }

    private void Back()
    {
        _settings.Save(Ctx.Settings);
        Ctx.Screens.Pop();
    }

    public override void Update(float dt)
    {
        UpdateWorld(dt);
        // In the extra settings, back returns to the main list rather than leaving the screen. The
        // return stops the menu from also handling this frame's input.
        if (Ctx.Input.Pressed(InputAction.Back))
        {
            if (_more) { _more = false; _menu = BuildMenu(8); }
            else Back();
            return;
        }
        _menu.Update(Ctx);
    }

    private const int Left = 30, Top = 58, Width = 196;

    public override void DrawUi(UiCanvas ui)
    {
        Shade(ui, 1.1f);
        Title(ui, "Open Road", _more ? "MORE SETTINGS" : "OPEN ROADS, GREAT CITIES AND THE ALPE D'HUEZ - AGAINST ROBOTS OR RIDERS ANYWHERE");
        // The choices. Lines above WHERE and MORE SETTINGS set the route's own
        // controls apart from the rest.
        ui.Panel(Left - 14, Top - 12, Width + 28, _menu.Items.Count * _menu.RowHeight + 18);
        _menu.DrawUi(ui, Left, Top, Width, Ctx.Time);
        // The separators are drawn only in the main list, 3.5 units above the tops of rows 4 and
        // 9.
        if (!_more)
            foreach (var row in new[] { 4, 9 })
                ui.Fill(Left - 4, Top + row * _menu.RowHeight - 3.5f, Width + 8, 0.6f, UiColors.Line);
        // The hint tells the rider what the highlighted control does.
        if (_menu.Items[_menu.Selected].Hint is { } hint)
            ui.Paragraph(hint, Left - 6, Top + _menu.Items.Count * _menu.RowHeight + 12, 220, 6.5f, UiColors.TextDim, maxLines: 2);

        DrawRoute(ui, 258, 46, 206);
        Hint(ui, Ctx.TouchFirst ? "" : "↑↓ CHOOSE   ← → CHANGE   ENTER SELECT   ESC BACK");
    }

    /// <summary>What is about to be ridden: the seeded road's own profile, and the
    /// terms of the ride.</summary>
    private void DrawRoute(UiCanvas ui, float x, float y, float w)
    {
        var s = _settings;
        var route = CurrentRoute();
        // For a time goal the preview shows the shorter of the whole route and duration × 60 × 9
        // metres. A 30-minute ride covers min(route length, 16,200).
        var length = s.Goal == RideGoal.Time ? Math.Min(route.Length, s.Duration * 60 * 9f) : s.GoalMetres;
        ui.Panel(x, y, w, 196);
        ui.Text("YOUR ROUTE", x + 12, y + 10, 6.5f, UiColors.TextDim, UiWeight.Bold);
        ui.Text(s.Goal == RideGoal.Time ? $"{s.GoalText} RIDE" : s.GoalText, x + 12, y + 19, 15, UiColors.Text, UiWeight.Bold);
        ui.Text(RideSettings.TerrainNames[(int)s.Terrain], x + w - 12, y + 25, 7.5f, UiColors.Accent, UiWeight.Bold, UiAlign.Right);
        RideProfile.DrawUi(ui, x + 12, y + 42, w - 24, 40, route, 0, length);

        // What the road costs, and what the ride is worth: the estimate takes the
        // robots' middle watts, or the demo watts without them.
        float climb = 0, steepest = 0;
        // The loop samples every 2 m, adding only rises to the total climb and keeping the largest
        // grade. Heights of 100, 101.5 and 101 add 1.5 m of climbing.
        for (float d = 0; d < length; d += 2) { climb += Math.Max(0, route.HeightAt(d + 2) - route.HeightAt(d)); steepest = Math.Max(steepest, route.GradeAt(d)); }
        // 3.281 converts metres to feet.
        var climbText = s.Miles ? $"{climb * 3.281:0} FT" : $"{climb:0} M";
        ui.Text($"CLIMBING {climbText}   ·   STEEPEST {steepest:0}%", x + 12, y + 88, 6.5f, UiColors.Text, UiWeight.SemiBold);
        // Integer division takes the middle robot watts: 150 and 255 give 202.
        var wattsText = s.Robots > 0 ? $"{(s.MinWatts + s.MaxWatts) / 2} W" : $"{s.DemoWatts} W";
        var worth = s.Goal == RideGoal.Time
            ? "FURTHEST DISTANCE IN THE TIME WINS"
            : $"ABOUT {RideScreen.FormatTime(s.EstimatedSeconds(route))} AT {wattsText}";
        ui.Text(worth, x + 12, y + 98, 6.5f, UiColors.TextDim, UiWeight.SemiBold);

        ui.Fill(x + 12, y + 111, w - 24, 0.6f, UiColors.Line);
        ui.Text("THROUGH", x + 12, y + 116, 6.5f, UiColors.Accent, UiWeight.Bold);
        var shown = 0;
        // At most five zones are listed, counting only those that begin before the previewed
        // length.
        foreach (var zone in route.Zones.Where(z => z.Start < length).Take(5))
        {
            var environment = Landscapes.Label(Landscapes.For(route, zone));
            ui.Text(Landscapes.Name(route, zone), x + 12, y + 127 + shown * 10, 7, UiColors.Text, UiWeight.SemiBold);
            ui.Text(environment, x + w - 12, y + 127 + shown * 10, 6.5f, UiColors.TextDim, UiWeight.SemiBold, UiAlign.Right);
            shown++;
        }
        // The ellipsis appears only when more than five zones qualify, and it is placed just below
        // the last row drawn.
        if (route.Zones.Count(z => z.Start < length) > 5)
            ui.Text("…", x + 12, y + 125 + shown * 10, 7, UiColors.TextDim);

        // The opponents line repeats the robot count and watt range from the extra settings, so
        // they can be checked from the main list.
        var opponents = s.Robots == 0 ? "NO ROBOTS: RIDE ON YOUR OWN" : $"{s.Robots} ROBOTS AT {s.MinWatts}-{s.MaxWatts} W";
        ui.Text(opponents, x + 12, y + 182, 6.5f, UiColors.TextDim, UiWeight.SemiBold);
    }
}

using PelveRen.Arcade.Engine;
using PelveRen.Arcade.Games.Velodrome;
using Microsoft.Xna.Framework;

namespace PelveRen.Arcade.Games.OpenRoad;

/// <summary>A 3D road ride against robots; its quick starts also lead to the velodrome screens.</summary>
public sealed class OpenRoadModule : IGameModule
{
    public string Id => "ride";
    public string Title => "OPEN ROAD";
    public string Tagline => "3D ROAD RIDE VS ROBOTS - PICK KM, MILES OR MINUTES";
    public Screen CreateEntryScreen() => new RideSetupScreen();
    public Screen CreateQuickStart(string variant) => new QuickStart(variant);

    private sealed class QuickStart(string variant) : Screen
    {
        public override void Update(float dt)
        {
            // These variants only choose a setup or lobby screen; "setup" is the default arm.
            if (variant is "setup" or "live" or "track" or "tracklive")
            {
                Ctx.Screens.Replace(variant switch
                {
                    "live" => new LiveLobbyScreen(),
                    "track" => new Games.Velodrome.TrackSetupScreen(),
                    "tracklive" => new Games.Velodrome.LiveTrackLobbyScreen(),
                    _ => new RideSetupScreen(),
                });
                return;
            }
            if (variant == "where")
            {
                var s = RideSettings.Load(Ctx.Settings);
                Ctx.Screens.Replace(new WhereScreen(s.Terrain, _ => { }));
                return;
            }
            // "trackrace": skip the setup screen and race straight away with the saved track settings.
            if (variant == "trackrace")
            {
                Ctx.Screens.Replace(new Games.Velodrome.TrackScreen(
                    Games.Velodrome.TrackSettings.Load(Ctx.Settings)));
                return;
            }
            // "tourrun": open the pursuit tour hub at the latest logged round.
            if (variant == "tourrun")
            {
                const Games.Velodrome.TrackEvent ev = Games.Velodrome.TrackEvent.Pursuit;
                var legs = Games.Velodrome.TrackTournament.RunLog(Ctx.Settings, ev);
                // An empty log starts at round 1 and counts as won. Only a lost last leg yields
                // LostALife.
                int nextRound = legs.Count > 0 ? legs[^1].Round : 1;
                var prior = legs.Count > 0 && !legs[^1].Won
                    ? Games.Velodrome.TrackTournament.Result.LostALife
                    : Games.Velodrome.TrackTournament.Result.Advanced;
                Ctx.Screens.Replace(new Games.Velodrome.TournamentRunScreen(
                    ev, prior, nextRound, Games.Velodrome.TrackSettings.Load(Ctx.Settings), 1));
                return;
            }
            // "tourrace": the current pursuit round raced as a tour leg with the tour's settings.
            if (variant == "tourrace")
            {
                const Games.Velodrome.TrackEvent ev = Games.Velodrome.TrackEvent.Pursuit;
                Ctx.Screens.Replace(new Games.Velodrome.TrackScreen(
                    Games.Velodrome.TrackTournament.Settings(ev,
                        Games.Velodrome.TrackTournament.Round(Ctx.Settings, ev),
                        Games.Velodrome.TrackSettings.Load(Ctx.Settings))));
                return;
            }
            var parts = (variant ?? "1").Split('@');
            int planned = int.TryParse(parts[0], out var p) ? p : 1;
            // Suffixes are stripped before parsing. Invariant culture means the decimal point is
            // always ".".
            float totalKm = parts.Length > 1 && float.TryParse(parts[1].Replace(":scenery", "").Replace(":heli", ""),
                System.Globalization.CultureInfo.InvariantCulture, out var km) ? km : 0;
            Ctx.Screens.Replace(new RideScreen(RideSettings.Load(Ctx.Settings), planned, totalKm)
            { Scenery = parts.Length > 1 && parts[1].EndsWith(":scenery"),
              FromHelicopter = parts.Length > 1 && parts[1].EndsWith(":heli") });
        }

        /// <summary>
        /// Nothing to draw, since every path through Update replaces this screen.
        /// </summary>
        public override void Draw(Canvas canvas) { }
    }
}

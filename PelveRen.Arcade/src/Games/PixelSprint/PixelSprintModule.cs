using PelveRen.Arcade.Engine;
using PelveRen.Arcade.Menu;

namespace PelveRen.Arcade.Games.PixelSprint;

/// <summary>
/// Pixel Sprint: a top-down racer where your watts are the throttle, raced against rivals as a
/// single race or a Grand Prix.
/// </summary>
public sealed class PixelSprintModule : IGameModule
{
    public string Id => "sprint";
    public string Title => "PIXEL SPRINT";
    public string Tagline => "TOP-DOWN RACER - YOUR WATTS ARE THE THROTTLE";

    public Screen CreateEntryScreen() => new SprintSetupScreen();

    public Screen CreateQuickStart(string variant) => new QuickStartScreen(variant);

    /// <summary>
    /// Quick-start variants: tracks shows the track picker, setup shows the setup, gp runs a
    /// Grand Prix. Anything else plays a single race.
    /// </summary>
    private sealed class QuickStartScreen : Screen
    {
        private readonly string _variant;

        public QuickStartScreen(string variant) => _variant = variant;

        public override void Update(float dt)
        {
            // Settings are read on every Update, but the screen replaces itself on its first
            // Update, so this runs once in practice.
            var s = SprintSettings.Load(Ctx.Settings);
            Screen next = _variant switch
            {
                "tracks" => new TrackSelectScreen(s.TrackIndex, _ => { }),
                "setup" => new SprintSetupScreen(),
                "gp" => new RaceScreen(new GrandPrix(s, Ctx.Random).CurrentRace(s)),
                _ => new RaceScreen(RaceSetup.Single(s, s.PickTrack(Ctx.Random, -1), Ctx.Random)),
            };
            // Replace, not push: if this screen stayed on the stack, returning to it would run
            // Update and jump away again.
            Ctx.Screens.Replace(next);
        }

        /// <summary>
        /// Nothing to draw, because the screen is gone before it would show.
        /// </summary>
        public override void Draw(Canvas canvas)
        {
        }
    }
}

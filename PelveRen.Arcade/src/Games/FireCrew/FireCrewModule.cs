/*
 * Exposes the fire game to the arcade. The entry path shows a coop setup screen with the how-to
 * lines, and that screen's callback builds a FireScreen from the chosen settings. Quick start goes
 * through a blank screen that swaps itself out on its first update.
 */
using PelveRen.Arcade.Engine;
using PelveRen.Arcade.Games.Coop;

namespace PelveRen.Arcade.Games.FireCrew;

/// <summary>
/// FIRE CREW - team game: one person rides the pump (watts = pressure),
/// the other aims the hose.
/// </summary>
public sealed class FireCrewModule : IGameModule
{
    public string Id => "fire";
    public string Title => "FIRE CREW";
    public string Tagline => "TEAM GAME: ONE PUMPS, ONE AIMS THE HOSE";

    private static readonly string[] HowTo =
    {
        "PUT OUT FIRES, SAVE PEOPLE!",
        "RIDER = PUMP: WATTS = PRESSURE.",
        "HIGH WINDOWS NEED MORE WATTS.",
        "PARTNER = HOSE: TAP A BURNING",
        "WINDOW - THE HOSE AIMS THERE.",
    };

    public Screen CreateEntryScreen()
        => new CoopSetupScreen(Title, HowTo,
            s => new FireScreen(s));

    public Screen CreateQuickStart(string variant)
        => new QuickStart(variant);

    private sealed class QuickStart : Screen
    {
        private readonly string _variant;
        public QuickStart(string variant) => _variant = variant;

        public override void Update(float dt)
        {
            // Replace swaps this blank screen for the real one, which is why Draw is empty. The
            // "setup" variant reopens the setup screen, and any other variant starts play with
            // settings loaded from Ctx.Settings.
            Ctx.Screens.Replace(_variant == "setup"
                ? new CoopSetupScreen("FIRE CREW", HowTo,
                    s => new FireScreen(s))
                : new FireScreen(CoopSettings.Load(Ctx.Settings)));
        }

        public override void Draw(Canvas canvas) { }
    }
}

using PelveRen.Arcade.Engine;

namespace PelveRen.Arcade.Games.WattInvaders;

/// <summary>Watt Invaders: the formation descends and your watts are the ammunition.</summary>
public sealed class WattInvadersModule : IGameModule
{
    public string Id => "invaders";
    public string Title => "WATT INVADERS";
    public string Tagline => "THE HARDER YOU PEDAL, THE FASTER YOU SHOOT";

    public Screen CreateEntryScreen() => new InvaderSetupScreen();

    public Screen CreateQuickStart(string variant) => new QuickStartScreen(variant);

    sealed class QuickStartScreen(string variant) : Screen
    {
        /// <summary>
        /// Settings are loaded at the moment of the first Update, then this screen replaces itself.
        /// </summary>
        public override void Update(float dt) =>
            // "setup" opens the settings screen; anything else plays the last-used settings, skipping setup.
            Ctx.Screens.Replace(variant == "setup"
                ? new InvaderSetupScreen()
                : new InvadersScreen(InvaderSettings.Load(Ctx.Settings)));

        /// <summary>
        /// Draws nothing, since the screen hands off during Update.
        /// </summary>
        public override void Draw(Canvas canvas)
        {
        }
    }
}

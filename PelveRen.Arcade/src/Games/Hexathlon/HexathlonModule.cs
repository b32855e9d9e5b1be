/*
 * Registers the game and its screens. The entry point is the setup screen. A quick start goes
 * through a screen that, on its first update, turns the variant name into a position in the
 * programme and replaces itself with that event.
 */
using PelveRen.Arcade.Engine;
using Microsoft.Xna.Framework;

namespace PelveRen.Arcade.Games.Hexathlon;

/// <summary>Hexathlon - six athletics events scored with real decathlon points.</summary>
public sealed class HexathlonModule : IGameModule
{
    public string Id => "hex";
    public string Title => "HEXATHLON";
    public string Tagline => "SIX-EVENT ARCADE ATHLETICS - PEDAL TO RUN";
    public Screen CreateEntryScreen() => new HexSetupScreen();

    public Screen CreateQuickStart(string variant) => new QuickStartScreen(variant);

    /// <summary>Quick start - lands straight inside the named event.</summary>
    private sealed class QuickStartScreen(string variant) : Screen
    {
        public override void Update(float dt)
        {
            // setup opens the setup screen; any unrecognised variant starts at event index 0.
            if (variant == "setup") { Ctx.Screens.Replace(new HexSetupScreen()); return; }
            var meet = new Meet(HexSettings.Load(Ctx.Settings));
            meet.Index = variant switch
            {
                "long" => 1,
                "javelin" => 2,
                "hurdles" => 3,
                "discus" => 4,
                "high" => 5,
                _ => 0,
            };
            Ctx.Screens.Replace(meet.CreateEvent());
        }
        public override void Draw(Canvas canvas) { }
    }
}

using PelveRen.Arcade.Engine;
using PelveRen.Arcade.Games.Coop;

namespace PelveRen.Arcade.Games.SkyRings;

/// <summary>Two-rider flight game: pilot climbs through the rings, the partner
/// steers with the big 🡐 🡒 arrow buttons in the bottom corners.</summary>
public sealed class SkyRingsModule : IGameModule
{
    public string Id      => "sky";
    public string Title   => "SKY RINGS";
    public string Tagline => "TEAM GAME: WATTS FLY HIGH, PARTNER STEERS";

    public Screen CreateEntryScreen() =>
        new CoopSetupScreen(Title, HowTo, s => new SkyScreen(s, 1));

    public Screen CreateQuickStart(string variant) =>
        new QuickStart(variant);

    /// <summary>Quick start: "setup" goes straight into the setup flow, anything
    /// else straight into play with N bots (1 if not a number).</summary>
    private sealed class QuickStart : Screen
    {
        private readonly string variant;
        public QuickStart(string variant) { this.variant = variant; }

        /// <summary>
        /// Hands off on the first frame, so this screen has nothing of its own to draw.
        /// </summary>
        public override void Update(float dt)
        {
            // Any parsed integer, zero or negative included, goes to SkyScreen unchanged; only
            // text that does not parse as a number falls back to 1.
            Screen next;
            if (variant == "setup")
                next = new CoopSetupScreen("SKY RINGS", HowTo, s => new SkyScreen(s, 1));
            else
                next = new SkyScreen(CoopSettings.Load(Ctx.Settings), int.TryParse(variant, out int n) ? n : 1);
            Ctx.Screens.Replace(next);
        }

        public override void Draw(Canvas canvas) { }
    }
    private static readonly string[] HowTo =
    {
        "FLY THROUGH THE RINGS!",
        "RIDER: WATTS = HEIGHT. MORE",
        "WATTS CLIMB, LESS WATTS DIVE.",
        "PARTNER STEERS WITH THE BIG",
        "← → BUTTONS IN THE CORNERS.",
    };
}

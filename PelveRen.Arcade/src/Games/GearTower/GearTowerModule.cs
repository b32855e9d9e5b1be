/*
 * Plugs the tower game into the arcade engine with its id, title and tagline. The normal entry is
 * the setup screen, and a quick start goes either to setup or straight into a run.
 */
using PelveRen.Arcade.Engine;

namespace PelveRen.Arcade.Games.GearTower;

public sealed class GearTowerModule : IGameModule
{
    public string Id => "tower";
    public string Title => "GEAR TOWER";
    public string Tagline => "PEDAL UP THE TOWER - ONE BUTTON: JUMP";
    public Screen CreateEntryScreen() => new TowerSetupScreen();
    public Screen CreateQuickStart(string variant) => new QuickStartScreen(variant);

    private sealed class QuickStartScreen : Screen
    {
        private readonly string _variant;
        public QuickStartScreen(string variant) => _variant = variant;
        public override void Update(float dt)
        {
            // The variant "setup" opens the setup screen; any other string starts a run at once
            // with the stored settings.
            Screen next = _variant == "setup" ? new TowerSetupScreen() : new TowerScreen(TowerSettings.Load(Ctx.Settings));
            Ctx.Screens.Replace(next);
        }
        public override void Draw(Canvas canvas) { }
    }
}

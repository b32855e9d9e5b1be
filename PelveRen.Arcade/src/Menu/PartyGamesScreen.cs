using PelveRen.Arcade.Engine;
using PelveRen.Arcade.Games;

namespace PelveRen.Arcade.Menu;

/// <summary>
/// The quick games - the ones that start in seconds, alone or with the people in the room. Only
/// their entries are here; everything about a game lives with the game.
/// </summary>
public sealed class PartyGamesScreen : ModernScreen
{
    private OptionsMenu _menu = null!;

    public override void OnEnter()
    {
        // Every game but the one with id "ride" gets an entry, in the order Ctx.Games lists them.
        // Activating an entry pushes that game's own entry screen over this one.
        var items = Ctx.Games.Where(g => g.Id != "ride").Select(g => new MenuItem(g.Title)
        {
            Activate = () => Ctx.Screens.Push(g.CreateEntryScreen()),
            Hint = g.Tagline,
        }).ToList();

        _menu = new OptionsMenu(items) { RowHeight = 17 };
    }

    public override void Update(float dt)
    {
        UpdateWorld(dt);

        // Back is checked before the menu, and the return keeps the menu from also acting on the
        // same frame's input.
        if (Ctx.Input.Pressed(InputAction.Back))
        {
            Ctx.Screens.Pop();
            return;
        }

        _menu.Update(Ctx);
    }

    public override void DrawUi(UiCanvas ui)
    {
        Shade(ui, 1.1f);
        Title(ui, "Party games", "QUICK ARCADE GAMES ON THE BIKE - ALONE OR TOGETHER");

        const int x = 34;
        const int y = 64;
        const int width = 220;

        // A panel behind the list, on top of the world.
        ui.Panel(x - 14, y - 12, width + 28, (_menu.Items.Count * _menu.RowHeight) + 18, 8);
        _menu.DrawUi(ui, x, y, width, Ctx.Time);

        var item = _menu.Items[_menu.Selected];
        if (item.Hint is { } hint)
        {
            ui.Panel(290, 64, 172, 60, 8);
            ui.Text(_menu.Items[_menu.Selected].Label, 302, 74, 9, UiColors.Accent, UiWeight.Bold);
            ui.Paragraph(hint, 302, 92, 150, 6.5f, UiColors.TextDim, UiWeight.SemiBold);
        }

        // Touch-first devices get no key hint.
        Hint(ui, Ctx.TouchFirst ? "" : "↑↓ CHOOSE   ENTER PLAY   ESC BACK");
    }
}

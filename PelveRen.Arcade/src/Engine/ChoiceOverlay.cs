/*
 * Shows an item's options as a centred pop-up list over the current screen, one menu entry per
 * option, each handing its index to the item's PickOption and closing the overlay. Back, or a
 * pointer press outside the panel, closes it without picking. DrawUi works out the panel bounds
 * each frame and Update tests presses against the last ones drawn.
 */
using Microsoft.Xna.Framework;

namespace PelveRen.Arcade.Engine;

public sealed class ChoiceOverlay : Screen
{
    private readonly MenuItem _item;
    private readonly OptionsMenu _menu;

    public ChoiceOverlay(MenuItem item)
    {
        _item = item;
        IReadOnlyList<string> options = item.Options!();
        // Select's index gives each entry's lambda its own i.
        _menu = new OptionsMenu(options.Select((name, i) => new MenuItem(name) { Activate = () => Pick(i) }).ToList())
        {
            RowHeight = 15,
            ShowArrows = false,
            Selected = Math.Clamp(item.OptionIndex?.Invoke() ?? 0, 0, Math.Max(0, options.Count - 1)),
        };
    }

    public override bool IsOverlay => true;

    private void Pick(int index)
    {
        _item.PickOption?.Invoke(index);
        Ctx.Screens!.Pop();
    }

    /// <summary>
    /// Fits the list into 200 pixels: at the row height of 15, up to 13 rows show.
    /// </summary>
    public override void OnEnter() => _menu.VisibleRows = Math.Min(_menu.Items.Count, 200 / _menu.RowHeight);

    public override void Update(float dt)
    {
        InputState input = Ctx.Input;
        if (input.Pressed(InputAction.Back))
        {
            Ctx.Screens!.Pop();
            return;
        }
        if (input.PointerPressed && (input.Pointer.X < _x || input.Pointer.X > _x + _w || input.Pointer.Y < _y || input.Pointer.Y > _y + _h))
        {
            Ctx.Screens!.Pop();
            return;
        }
        _menu.Update(Ctx);
    }

    public override void Draw(Canvas c)
    {
    }

    private float _x, _y, _w, _h;

    public override void DrawUi(UiCanvas ui)
    {
        ui.Fill(0, 0, ArcadeContext.Width, ArcadeContext.Height, Color.Black * 0.6f);

        int view = _menu.VisibleRows > 0 ? _menu.VisibleRows : _menu.Items.Count;
        bool scrolled = _menu.Items.Count > view;
        const float scale = 8;
        float rowH = _menu.RowHeight;
        float widest = _menu.Items.Max(i => ui.Measure(i.Label, scale, UiWeight.Bold));
        _w = Math.Clamp(widest + 48, 160, 440);
        // 34 pixels for the title, then the rows, then 14 below when scrolled or 6 otherwise: 5
        // rows unscrolled give 115 high, placed at y 77.5.
        _h = 34 + view * rowH + (scrolled ? 14 : 6);
        _x = (ArcadeContext.Width - _w) / 2f;
        _y = (ArcadeContext.Height - _h) / 2f;

        ui.Panel(_x, _y, _w, _h, radius: 10);
        ui.Fill(_x + 10, _y, _w - 20, 2.5f, UiColors.Accent);
        ui.Text(_item.Label, _x + _w / 2f, _y + 10, 10, UiColors.Text, UiWeight.Bold, UiAlign.Center);
        _menu.DrawUi(ui, (int)(_x + 18), (int)(_y + 34), (int)(_w - 36), Ctx.Time, scale);
    }
}

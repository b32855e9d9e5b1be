using Microsoft.Xna.Framework;

namespace PelveRen.Arcade.Engine;

/// <summary>
/// A list of <see cref="MenuItem"/> rows: up/down choose (held, they repeat), left/right change
/// the chosen row, confirm activates it. A row with options and nothing to activate opens
/// <see cref="ChoiceOverlay"/>. Long lists scroll under their <see cref="Pinned"/> rows.
/// </summary>
public sealed class OptionsMenu
{
    private int _selected;
    private int _rowHeight = 14;
    /// <summary>The first scrolled row shown under the pinned ones.</summary>
    private int _top;
    /// <summary>Where the last DrawUi put the rows, for the pointer; nothing is hit before it.</summary>
    private float _x, _y, _w;
    private bool _drawn;
    private float _leftArrow = float.NaN, _rightArrow = float.NaN;

    public OptionsMenu(params IReadOnlyList<MenuItem> items) => Items = items;

    public IReadOnlyList<MenuItem> Items { get; }

    public int Selected
    {
        get => _selected;
        set => _selected = Items.Count == 0 ? 0 : Math.Clamp(value, 0, Items.Count - 1);
    }

    /// <summary>Units every row gets on top of its height, for bigger text.</summary>
    public static int RowExtra { get; set; }

    public int RowHeight
    {
        get => _rowHeight + RowExtra;
        set => _rowHeight = value;
    }

    /// <summary>How many rows show at once; 0 shows them all.</summary>
    public int VisibleRows { get; set; }

    /// <summary>Rows at the top that stay in view while the rest scroll.</summary>
    public int Pinned { get; set; }

    /// <summary>The ‹ › around the chosen row's value when left/right change it.</summary>
    public bool ShowArrows { get; set; } = true;

    /// <summary>A tap on another row only chooses it; a second tap activates.</summary>
    public bool TapSelectsFirst { get; set; }

    private int View => VisibleRows > 0 ? Math.Min(VisibleRows, Items.Count) : Items.Count;

    private bool Scrolls => View < Items.Count;

    public void Update(ArcadeContext ctx)
    {
        if (Items.Count == 0) return;
        var input = ctx.Input;
        var before = Selected;
        if (input.PressedOrRepeat(InputAction.Up)) Selected = (Selected - 1 + Items.Count) % Items.Count;
        else if (input.PressedOrRepeat(InputAction.Down)) Selected = (Selected + 1) % Items.Count;
        else if (input.Wheel != 0 && _drawn && input.Pointer.X >= _x - 6 && input.Pointer.X <= _x + _w + 6)
            Selected -= Math.Sign(input.Wheel);

        var item = Items[Selected];
        if (input.Pressed(InputAction.Confirm))
        {
            Activate(ctx, item);
            return;
        }
        if (item.Change is { } change)
        {
            var delta = input.PressedOrRepeat(InputAction.Left) ? -1 : input.PressedOrRepeat(InputAction.Right) ? 1 : 0;
            if (delta != 0)
            {
                change(delta);
                ctx.Sfx.Play("move");
            }
        }

        if (_drawn && input.PointerPressed && RowAt(input.Pointer) is { } row)
        {
            var tapped = Items[row];
            if (row == Selected && tapped.Change is { } stepDown && ShowArrows && Near(input.Pointer.X, _leftArrow))
            {
                stepDown(-1);
                ctx.Sfx.Play("move");
            }
            else if (row == Selected && tapped.Change is { } stepUp && ShowArrows && Near(input.Pointer.X, _rightArrow))
            {
                stepUp(1);
                ctx.Sfx.Play("move");
            }
            else if (TapSelectsFirst && row != Selected) Selected = row;
            else
            {
                Selected = row;
                Activate(ctx, tapped);
                return;
            }
        }
        else if (_drawn && !ctx.TouchFirst && input.MouseMoved && RowAt(input.Pointer) is { } over)
            Selected = over;

        if (Selected != before) ctx.Sfx.Play("move");
    }

    private static bool Near(float x, float arrow) => !float.IsNaN(arrow) && Math.Abs(x - arrow) < 9;

    /// <summary>Confirming a row: its action, else its list of options, else one step on.</summary>
    private static void Activate(ArcadeContext ctx, MenuItem item)
    {
        if (item.Activate is { } activate)
        {
            ctx.Sfx.Play("select");
            activate();
        }
        else if (item.Options is not null)
        {
            ctx.Sfx.Play("select");
            ctx.Screens!.Push(new ChoiceOverlay(item));
        }
        else if (item.Change is { } change)
        {
            ctx.Sfx.Play("move");
            change(1);
        }
    }

    /// <summary>The rows in view, top to bottom: the pinned rows, then a window of the rest that
    /// keeps the chosen row in it.</summary>
    private List<int> Shown()
    {
        var pinned = Math.Clamp(Pinned, 0, View);
        var window = View - pinned;
        if (Selected >= pinned)
        {
            if (Selected < _top) _top = Selected;
            else if (Selected >= _top + window) _top = Selected - window + 1;
        }
        _top = Math.Clamp(_top, pinned, Math.Max(pinned, Items.Count - window));
        return [.. Enumerable.Range(0, pinned), .. Enumerable.Range(_top, Math.Min(window, Items.Count - _top))];
    }

    private int? RowAt(Vector2 p)
    {
        if (p.X < _x - 6 || p.X > _x + _w + 6 || p.Y < _y - 3) return null;
        var n = (int)((p.Y - _y + 3) / RowHeight);
        var shown = Shown();
        return n < shown.Count ? shown[n] : null;
    }

    public void DrawUi(UiCanvas ui, float x, float y, float w, double time, float size = 8)
    {
        (_x, _y, _w, _drawn) = (x, y, w, true);
        _leftArrow = _rightArrow = float.NaN;
        var shown = Shown();
        for (var n = 0; n < shown.Count; n++)
        {
            var i = shown[n];
            var item = Items[i];
            var top = y + n * RowHeight;
            var chosen = i == Selected;
            // The text sits in the middle of the row's band, which starts 3 above the row.
            var textY = top - 3 + (RowHeight - 2) / 2f - ui.Size(size) * 0.6f;
            if (chosen)
            {
                // A slow pulse, so the chosen row reads as alive.
                var glow = 0.85f + 0.15f * MathF.Sin((float)time * 4f);
                ui.Round(x - 6, top - 3, w + 12, RowHeight - 2, 4, UiColors.Accent * glow);
            }
            var value = item.Value?.Invoke();
            var arrows = chosen && ShowArrows && item.Change is not null && value is not null;
            var valueW = value is null ? 0 : ui.Measure(value, size, UiWeight.SemiBold) + (arrows ? 18 : 0);
            var label = ui.Fit(item.Label, Math.Max(20, w - valueW - (value is null ? 0 : 10)), size, UiWeight.Bold);
            ui.Text(label, x, textY, size, chosen ? Color.White : UiColors.Text, chosen ? UiWeight.Bold : UiWeight.SemiBold);
            if (value is null) continue;
            if (arrows)
            {
                _rightArrow = x + w - 3;
                _leftArrow = x + w - valueW + 3;
                ui.Text("›", x + w, textY, size, Color.White, UiWeight.Bold, UiAlign.Right);
                ui.Text(value, x + w - 9, textY, size, Color.White, UiWeight.SemiBold, UiAlign.Right);
                ui.Text("‹", _leftArrow, textY, size, Color.White, UiWeight.Bold, UiAlign.Center);
            }
            else
                ui.Text(value, x + w, textY, size, chosen ? Color.White : UiColors.TextDim, UiWeight.SemiBold, UiAlign.Right);
        }
        if (!Scrolls) return;
        var pinnedRows = Math.Clamp(Pinned, 0, View);
        if (pinnedRows > 0) ui.Fill(x, y + pinnedRows * RowHeight - 3.5f, w, 0.6f, UiColors.Line);
        // Under the rows: which row of how many, and whether there is more above or below.
        var foot = y + shown.Count * RowHeight - 2;
        var more = (_top > pinnedRows ? "↑ " : "") + (_top + View - pinnedRows < Items.Count ? "↓ " : "");
        ui.Text($"{more}{Selected + 1} / {Items.Count}", x + w, foot, 6, UiColors.TextFaint, UiWeight.SemiBold, UiAlign.Right);
    }
}

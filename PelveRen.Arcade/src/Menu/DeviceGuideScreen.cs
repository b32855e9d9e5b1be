namespace PelveRen.Arcade.Menu;

using PelveRen.Arcade.Engine;

/// <summary>
/// <para><strong>A viewer for a list of "paged" help texts — used by the Help & guide and What works screens on the
/// Devices page.</strong> The title is passed in, the bodies come from <c>DeviceGuide.Help</c> or
/// <c>DeviceGuide.WhatWorks</c>; the user moves through the names with up/down and the selected one's words show on
/// the right.</para>
/// </summary>
public sealed class DeviceGuideScreen : ModernScreen
{
    private readonly string _title;
    private readonly IReadOnlyList<(string Name, string Text)> _pages;
    private OptionsMenu? _menu;

    /// <summary>Creates the viewer for one help section, given its heading and its (name, body) pairs.</summary>
    public DeviceGuideScreen(string title, IReadOnlyList<(string Name, string Text)> pages)
    {
        _title = title;
        _pages = pages;
    }

    /// <summary>Builds the navigable list from the given (name, body) pairs, plus a trailing BACK row, and shows at
    /// most 13 rows at a time.</summary>
    public override void OnEnter()
    {
        var rows = new List<MenuItem>();
        // Page rows have an empty action: choosing one only selects it, and the selection alone
        // picks the text shown on the right.
        rows.AddRange(_pages.Select(p => new MenuItem(p.Name) { Activate = () => { } }));
        // BACK comes after every page, at index _pages.Count, which DrawUi relies on to show no
        // page for it.
        rows.Add(new MenuItem("BACK") { Activate = () => Ctx.Screens.Pop() });
        _menu = new(rows) { RowHeight = 14 };
        // Example: 20 pages plus BACK make 21 rows, of which 13 show at once.
        _menu.VisibleRows = Math.Min(_menu.Items.Count, 13);
    }

    /// <summary>Per-frame tick: keeps the 3D backdrop alive and pops this screen on the BACK action.</summary>
    public override void Update(float dt)
    {
        UpdateWorld(dt);
        if (Ctx.Input.Pressed(InputAction.Back)) { Ctx.Screens.Pop(); return; }
        _menu!.Update(Ctx);
    }

    /// <summary>Draws the left-hand name list (selected row highlighted), the right-hand body of the selected
    /// page — split into paragraphs on its line breaks — and the hint line; the trailing BACK row has no page, so
    /// the right panel stays empty for it.</summary>
    public override void DrawUi(UiCanvas ui)
    {
        Shade(ui, 1.3f);
        Title(ui, _title, subtitle: "FITRACE TALKS BLUETOOTH: TRAINERS, POWER METERS, HEART RATE AND ZWIFT CONTROLLERS");
        // LEFT column = the names to choose among (the highlighted one), RIGHT column = that one's words.
        const int col = 30, top = 62, width = 138;
        // Falls back to every row when no visible limit is set; 13 rows at 14 each plus 18 give a
        // 200-high panel.
        int rows = _menu!.VisibleRows > 0 ? _menu.VisibleRows : _menu.Items.Count;
        ui.Panel(col - 14, top - 12, width + 28, rows * _menu.RowHeight + 18, radius: 8);
        _menu.DrawUi(ui, col, top, width, Ctx.Time, size: 7);
        float rx = 200, rightW = 264;
        ui.Panel(rx, 50, rightW, 186, radius: 8);
        if (_menu.Selected < _pages.Count)
        {
            var (name, text) = _pages[_menu.Selected];
            ui.Text(name, rx + 12, 60, 8, UiColors.Accent, UiWeight.Bold);
            // Each line of the text is its own paragraph, with a small gap after it.
            float y = 76;
            // Blank lines are dropped, so they add no extra gap.
            foreach (var part in text.Split('\n', StringSplitOptions.RemoveEmptyEntries))
            {
                // y moves down by the height Paragraph returns plus a gap of 5.
                y += ui.Paragraph(part, rx + 12, y, rightW - 24, 6.5f, UiColors.Text, UiWeight.SemiBold, 8) + 5;
                // The panel ends at 50 + 186 = 236; the check runs after drawing, so no paragraph
                // starts lower than 226.
                if (y > 226) break;   // don't run off the panel's foot
            }
        }
        Hint(ui, Ctx.TouchFirst ? "" : "↑↓ CHOOSE   ESC BACK");
    }
}

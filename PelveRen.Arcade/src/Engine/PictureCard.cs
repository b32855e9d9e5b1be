/*
 * Lays out a shared ride summary as one picture. RidePicture carries the data, and
 * PictureCard.Draw paints it in layers from back to front: background shading, a top bar, the
 * title, stat cells, an optional ranking panel, a power sparkline and a bottom rule. The content
 * sits between x=18 and x=462, so the right edge is the left margin plus the 444-unit full width.
 * Having any rows switches the layout from one full-width column to a narrow left column beside a
 * ranking panel.
 */
namespace PelveRen.Arcade.Engine;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

// What is shared from a session: a 1280x720 picture drawn with UiCanvas on a 480x270 layout.
public readonly record struct PictureStat(string Label, string Value);
public readonly record struct PictureRow(string Left, string Right, bool Highlight = false, Color? Color = null);

public sealed record RidePicture
{
    public required string Kind { get; init; }
    public required string Title { get; init; }
    public string Subtitle { get; init; } = "";
    public string Place { get; init; } = "road";
    public IReadOnlyList<PictureStat> Stats { get; init; } = [];
    public IReadOnlyList<PictureRow> Rows { get; init; } = [];
    public string RowsTitle { get; init; } = "";
    // Power across the whole ride.
    public IReadOnlyList<float>? Power { get; init; }
    /// <summary>
    /// Passed to the power graph together with the samples in Power.
    /// </summary>
    public double AveragePower { get; init; }
}

public static class PictureCard
{
    public const int Width = 1280;
    public const int Height = 720;
    public const string Site = "ride.example";

    /// <summary>
    /// Later calls paint over earlier ones, so the background has to come first.
    /// </summary>
    public static void Draw(UiCanvas ui, RidePicture p, string rider, string country, Texture2D? sponsor = null)
    {
        // Background.
        ui.Fill(0, 0, Ui.W, Ui.H, Color.Black * 0.25f);
        ui.Gradient(0, 0, Ui.W, 90, Color.Black * 0.65f, Color.Transparent);
        ui.Gradient(0, 150, Ui.W, 120, Color.Transparent, Color.Black * 0.8f);

        // Top bar: mark, kind pill and rider's name.
        ui.TextShadow("FitRace", 18, 12, 18f, UiColors.Text, UiWeight.Bold);
        // The pill is the kind text plus 6 units of padding on each side, with its right edge
        // fixed at 462. Its label is centred on the pill's midpoint.
        var pillW = ui.Measure(p.Kind, 6.5f, UiWeight.Bold) + 12;
        ui.Round(462 - pillW, 15, pillW, 13, 6.5f, UiColors.Accent);
        ui.Text(p.Kind, 462 - pillW / 2, 18.5f, 6.5f, Color.White, UiWeight.Bold, UiAlign.Center);
        // The name line is skipped only when both rider and country are empty. Otherwise it is
        // right-aligned 8 units left of the pill and fitted to 160 units.
        var name = country.Length > 0 ? rider + "  ·  " + country : rider;
        if (name.Length > 0)
            ui.Text(ui.Fit(name, 160, 7, UiWeight.Bold), 462 - pillW - 8, 18f, 7f, UiColors.Text, UiWeight.Bold, UiAlign.Right);

        // With rows, the left column is 250 wide and the ranking starts at 278, which leaves a
        // 10-unit gap.
        bool split = p.Rows.Count > 0;
        float left = 18, leftW = split ? 250 : 444;

        // Title and subtitle.
        ui.TextShadow(ui.Fit(p.Title, leftW, 24, UiWeight.Bold), left, 44, 24, UiColors.Text, UiWeight.Bold);
        if (p.Subtitle.Length > 0)
            ui.Text(ui.Fit(p.Subtitle, leftW, 8, UiWeight.SemiBold), left + 1, 76, 8, UiColors.TextDim, UiWeight.SemiBold);

        // Stats: up to four cells two by two beside a ranking, up to five across otherwise.
        var stats = p.Stats.Take(split ? 4 : 5).ToList();
        for (int i = 0; i < stats.Count; i++)
        {
            // Without rows, five cells are each (444 - 4*8)/5 = 82.4 wide, so the last one ends at
            // 18 + 4*90.4 + 82.4 = 462. With rows, 118-wide cells fill two columns at x 18 and
            // 144, on rows at y 98 and 148.
            float cw = split ? 118 : (444f - (stats.Count - 1) * 8) / stats.Count;
            float cx = split ? left + (i % 2) * (cw + 8) : left + i * (cw + 8);
            float cy = split ? 98 + (i / 2) * 50 : 104;
            ui.Panel(cx, cy, cw, 42, 7);
            ui.Text(stats[i].Label, cx + 10, cy + 8, 6f, UiColors.TextDim, UiWeight.Bold);
            ui.Text(ui.Fit(stats[i].Value, cw - 20, 15, UiWeight.Bold), cx + 10, cy + 18, 15f, UiColors.Text, UiWeight.Bold);
        }

        // The ranking, when there is one.
        if (split)
        {
            float bx = 278, by = 98, bw = 462 - bx;
            // At most seven rows are drawn. The panel grows 12 units per row on top of 28, and the
            // rows start 21 below its top.
            int shown = Math.Min(p.Rows.Count, 7);
            ui.Panel(bx, by, bw, 28 + shown * 12, 7);
            ui.Text(p.RowsTitle, bx + 10, by + 8, 6f, UiColors.Accent, UiWeight.Bold);
            for (int i = 0; i < shown; i++)
            {
                var row = p.Rows[i];
                float y = by + 21 + i * 12;
                if (row.Highlight) ui.Round(bx + 5, y - 2, bw - 10, 11.5f, 3, UiColors.Accent * 0.4f);
                // The left text is fitted to the panel width minus 80, which leaves room for the
                // right-aligned value.
                ui.Text(ui.Fit(row.Left, bw - 80, 7, UiWeight.SemiBold), bx + 10, y, 7f,
                    row.Highlight ? Color.White : UiColors.Text, UiWeight.SemiBold);
                ui.Text(row.Right, bx + bw - 10, y, 7f, row.Color ?? UiColors.Text, UiWeight.Bold, UiAlign.Right);
            }
        }

        // Power: the ride's own sparkline.
        if (p.Power is { Count: > 1 } watts)
        {
            ui.Panel(18, 206, 444, 34, 7);
            ui.Text("POWER", 28, 211, 5.5f, UiColors.TextDim, UiWeight.Bold);
            Hud.PowerGraph.DrawUi(ui, 62, 210, 390, 26, watts, p.AveragePower);
        }

        // Bottom rule: the line, an optional sponsor card and the site badge.
        float logoW = ui.Text("RIDE. RACE. PLAY.  ON ANY SMART TRAINER", 18, 251, 6.5f, UiColors.TextDim, UiWeight.Bold);
        float badgeW = ui.Measure(Site, 8, UiWeight.Bold) + 16;
        // The sponsor card fits between the line and the site badge.
        if (sponsor is not null)
        {
            // The sponsor may use the space from the end of the tagline plus 44 to 10 units left
            // of the badge, and at most 22 units of height.
            var (pw, ph) = Hud.SponsorCard.Fit(sponsor, 462 - badgeW - 10 - (left + logoW + 44), 22);
            // The card is right-aligned against that gap and centred vertically in the 22-unit
            // band starting at y=244.
            float px = 462 - badgeW - 10 - pw, py = 244 + (22 - ph) / 2;
            ui.Text("SPONSOR", px - 4, py + ph / 2 - 3, 5, UiColors.TextDim, UiWeight.Bold, UiAlign.Right);
            // This draws a white frame 2 units wider than the image on every side.
            ui.Round(px - 2, py - 2, pw + 4, ph + 4, 3, Color.White);
            ui.Image(sponsor, px, py, pw, ph, AdBoards.Shown(sponsor.Width, sponsor.Height));
        }
        // A corner radius of half the 15-unit height gives the badge fully round ends.
        ui.Round(462 - badgeW, 246, badgeW, 15, 7.5f, Color.White);
        ui.Text(Site, 462 - badgeW / 2, 249.5f, 8, UiColors.AccentDark, UiWeight.Bold, UiAlign.Center);
    }
}

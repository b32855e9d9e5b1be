/*
 * Base for the screens around the events. It creates a stadium backdrop on enter and disposes it
 * on exit, draws it moving behind dark overlays, and gives subclasses the title-case and
 * standings-table helpers. Subclasses that override OnEnter call base.OnEnter first so the stadium
 * exists.
 */
using PelveRen.Arcade.Engine;
using PelveRen.Arcade.Hud;
using PelveRen.Arcade.Menu;
using Microsoft.Xna.Framework;

namespace PelveRen.Arcade.Games.Hexathlon;

/// <summary>The screens around the events: setup, results and the final medals.</summary>
public abstract class HexPartyScreen : PartyScreen
{
    /// <summary>
    /// Nullable, so drawing or exiting before OnEnter does nothing instead of failing.
    /// </summary>
    private Stadium? _stadium;

    public override void OnEnter()
    {
        _stadium = new Stadium(Ctx.Graphics);
    }

    public override void OnExit()
    {
        _stadium?.Dispose();
    }

    protected override void DrawBackdrop(Canvas c)
    {
        _stadium?.Draw(c, Ctx.Time * 2.5, 7f, (float)Ctx.Time, true, 10, 0, 480);
        // A 55% black wash over the whole 480 x 270 screen, then a further band over the top 74
        // pixels where the titles sit.
        c.Fill(0, 0, 480, 270, Color.Black * 0.55f);
        c.Fill(0, 0, 480, 74, Color.Black * 0.3f);
    }

    /// <summary>Capitalises the first letter and lowercases the rest.</summary>
    protected static string AsTitle(string name) =>
        name.Length == 0 ? name : char.ToUpperInvariant(name[0]) + name[1..].ToLowerInvariant();

    /// <summary>
    /// Returns the table's height so callers can place things below it. Height is 41 plus 11 per
    /// result: three results give 74.
    /// </summary>
    protected static float Standings(UiCanvas ui, Meet meet, float x, float y, float w, bool highlightLast)
    {
        var results = meet.Results;
        float height = 41 + results.Count * 11;
        HudUi.Panel(ui, x, y, w, height);

        // Columns are right edges at fixed fractions of the width; for w = 448 they sit at x +
        // 224, about x + 282, about x + 376, and x + 436.
        float colE = x + w * 0.5f, colP = x + w * 0.63f, colR = x + w * 0.84f, colRp = x + w - 12;
        ui.Text("STANDINGS", x + 12, y + 7, 6.5f, UiColors.Accent, UiWeight.Bold);
        // The label width returned by Text puts the vest dot just left of the right-aligned label.
        float lE = ui.Text("YOU", colE, y + 7, 6, UiColors.TextFaint, UiWeight.Bold, UiAlign.Right);
        ui.Round(colE - lE - 7, y + 8, 3.5f, 5, 1, HexSprites.PlayerVest);
        ui.Text("PTS", colP, y + 7, 6, UiColors.TextFaint, UiWeight.Bold, UiAlign.Right);
        float lR = ui.Text("RIVAL", colR, y + 7, 6, UiColors.TextFaint, UiWeight.Bold, UiAlign.Right);
        ui.Round(colR - lR - 7, y + 8, 3.5f, 5, 1, HexSprites.RivalVest);
        ui.Text("PTS", colRp, y + 7, 6, UiColors.TextFaint, UiWeight.Bold, UiAlign.Right);

        float ry = y + 20;
        for (int i = 0; i < results.Count; i++)
        {
            var r = results[i];
            // With highlightLast, a faint band marks the newest result.
            if (highlightLast && i == results.Count - 1)
                ui.Round(x + 5, ry - 2, w - 10, 11, 3, UiColors.Accent * 0.25f);
            // When qualifying is on, the mark of an event that missed its qualifying mark is drawn
            // in the bad colour.
            bool out_ = meet.Settings.Qualifying && !r.Qualified;
            ui.Text(EventInfo.Name(r.Kind), x + 12, ry, 7, UiColors.Text, UiWeight.SemiBold);
            ui.Text(EventInfo.Format(r.Kind, r.Mark), colE, ry, 7, out_ ? UiColors.Bad : UiColors.Text, UiWeight.SemiBold, UiAlign.Right);
            ui.Text(r.Points + "", colP, ry, 7, UiColors.Gold, UiWeight.Bold, UiAlign.Right);
            ui.Text(EventInfo.Format(r.Kind, r.RivalMark), colR, ry, 7, UiColors.TextDim, UiWeight.SemiBold, UiAlign.Right);
            ui.Text(r.RivalPoints + "", colRp, ry, 7, UiColors.Bad, UiWeight.Bold, UiAlign.Right);
            ry += 11;
        }
        ui.Fill(x + 12, ry + 1, w - 24, 0.8f, UiColors.Line);
        ry += 6;
        ui.Text("TOTAL", x + 12, ry, 8, UiColors.Text, UiWeight.Bold);
        ui.Text(meet.Points + "", colP, ry, 8, UiColors.Gold, UiWeight.Bold, UiAlign.Right);
        ui.Text(meet.RivalPoints + "", colRp, ry, 8, UiColors.Bad, UiWeight.Bold, UiAlign.Right);
        return height;
    }
}

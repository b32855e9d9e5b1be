using PelveRen.Arcade.Engine;
using PelveRen.Arcade.Online;

namespace PelveRen.Arcade.Hud;

/// <summary>A single sponsor banner card, rotating through the place's sponsors by
/// <see cref="AdBoards.Turn"/>. Each sponsor shown is reported once when <c>count</c> is set.</summary>
public sealed class SponsorStrip(string place = "app", bool count = true)
{
    private readonly string _place = place;
    private readonly bool _count = count;
    /// <summary>
    /// Sponsor ids this strip has already reported; each is reported at most once per instance.
    /// </summary>
    private readonly HashSet<string> _seen = [];

    /// <summary>Draws the current banner in (x, y, w, h) — a small "SPONSOR" tile then the logo. Returns
    /// false when there is no sponsor or no picture for it (the caller then draws nothing).</summary>
    public bool Draw(UiCanvas ui, ArcadeContext ctx, float x, float y, float w, float h, float alpha = 1f)
    {
        var sponsor = AdBoards.Turn(_place, ctx.Time);
        Microsoft.Xna.Framework.Graphics.Texture2D image;
        if (sponsor is null || (image = AdBoards.Picture(ui.Device, sponsor)!) is null) return false;
        // HashSet.Add is true only the first time, which is what limits the report to once.
        if (_count && _seen.Add(sponsor.Id)) ctx.Ads.Seen(_place, [sponsor.Id]);

        var pad = 10f;
        // 32 px are reserved for the "SPONSOR" tile. The plate shrinks to the logo's width and is
        // centred within w.
        var (iw, ih) = SponsorCard.Fit(image, w - 32 - pad, h - pad);
        var plate = 32f + iw + pad;
        var cx = x + (w - plate) / 2;
        ui.Shadow(cx, y, plate, h, 7);
        ui.Round(cx, y, plate, h, 7, UiColors.Glass * alpha);
        ui.Text("SPONSOR", cx + 5 + 1, y + h / 2 - 3.2f, 5.5f, UiColors.TextDim * alpha, UiWeight.Bold, UiAlign.Left);
        var ix = cx + 32 + 5;
        var iy = y + (h - ih) / 2;
        ui.Fill(ix - 0.5f, iy - 0.5f, iw + 1, ih + 1, Microsoft.Xna.Framework.Color.White * 0.35f * alpha);
        ui.Image(image, ix, iy, iw, ih, AdBoards.Shown(image.Width, image.Height), Microsoft.Xna.Framework.Color.White * alpha);
        return true;
    }
}

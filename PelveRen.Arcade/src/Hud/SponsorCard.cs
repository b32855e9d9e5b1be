using PelveRen.Arcade.Engine;
using PelveRen.Arcade.Online;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace PelveRen.Arcade.Hud;

/// <summary>The results screen's sponsor card: a glass placard with the sponsor's logo, drawn at its own
/// aspect ratio.</summary>
public static class SponsorCard
{
    public const float RaceY = 90f;
    public const float RaceWidth = 176f;

    /// <summary>The tallest a sponsor's banner is drawn.</summary>
    public const float TallestBanner = 224f / 8f;

    /// <summary>
    /// Estimates the banner at width/8, capped at TallestBanner, plus a 17 px header and 7 px
    /// bottom. At w = 176 that is 17 + 20 + 7 = 44.
    /// </summary>
    public static float Height(float w) => 17f + MathF.Min((w - 16f) / 8f, TallestBanner) + 7f;

    /// <summary>The size a sponsor's picture is drawn at: the widest the card allows, without letting the
    /// height climb past the ceiling. The logo keeps its aspect ratio.</summary>
    public static (float Width, float Height) Fit(Texture2D picture, float bw, float tallest = TallestBanner)
    {
        // The height is limited by both the width and the ceiling. With bw 160 and an aspect of 4,
        // the height is min(40, 28) = 28, so the logo is 112×28.
        var a = AdBoards.Aspect(picture.Width, picture.Height);
        var h = MathF.Min(bw / a, tallest);
        return (h * a, h);
    }

    /// <param name="alpha">Multiplies the whole card.</param>
    /// <param name="past">"THIS RACE WAS SPONSORED BY" rather than "IS".</param>
    public static bool Draw(UiCanvas ui, string place, float cx, float y, float w = RaceWidth, float alpha = 1f,
        bool past = false)
    {
        AdBanner? sponsor;
        Texture2D image;
        // Short-circuit order matters: the picture is only fetched once a sponsor exists. A zero
        // alpha, no sponsor or no picture means nothing is drawn.
        if (alpha <= 0f || (sponsor = AdBoards.Sponsor(place)) is null
            || (image = AdBoards.Picture(ui.Device, sponsor)!) is null) return false;

        var (iw, ih) = Fit(image, w - 16);

        var x = cx - w / 2;
        var h = 17 + ih + 7;
        ui.Shadow(x, y, w, h, 7);
        ui.Round(x, y, w, h, 7, UiColors.Glass * alpha);
        ui.Text(past ? "THIS RACE WAS SPONSORED BY" : "THIS RACE IS SPONSORED BY", cx, y + 5.5f, 5.5f,
            UiColors.TextDim * alpha, UiWeight.Bold, UiAlign.Center);

        var ix = cx - iw / 2;
        // A half-pixel-larger pale rectangle behind the logo frames it on the dark glass.
        ui.Fill(ix - 0.5f, y + 16.5f, iw + 1, ih + 1, Color.White * 0.35f * alpha);  // the border, on dark
        ui.Image(image, ix, y + 17, iw, ih, AdBoards.Shown(image.Width, image.Height), Color.White * alpha);
        return true;
    }

    /// <summary>A one-line tile: "SPONSORED BY" beside the bare logo over a glass tile, like the other stat
    /// tiles. <see cref="PresentedBy"/> has the text form.</summary>
    public static bool DrawLine(UiCanvas ui, string place, float x, float y, float bannerW = 120)
    {
        AdBanner? sponsor;
        Texture2D image;
        if ((sponsor = AdBoards.Sponsor(place)) is null || (image = AdBoards.Picture(ui.Device, sponsor)!) is null)
            return false;

        var (iw, ih) = Fit(image, bannerW, 22);
        var h = ih + 8;
        var badge = 44f;
        // The tile width follows bannerW, not the logo, so tiles line up; the logo is centred in
        // that slot.
        var w = 8 + badge + bannerW + 4;
        ui.Shadow(x, y, w, h, 6);
        ui.Round(x, y, w, h, 6, UiColors.Glass);
        ui.Text("SPONSORED", x + 8, y + h / 2 - 6.5f, 5.5f, UiColors.TextDim, UiWeight.Bold, UiAlign.Left);
        ui.Text("BY", x + 8, y + h / 2 + 0.5f, 5.5f, UiColors.TextDim, UiWeight.Bold, UiAlign.Left);
        ui.Image(image, x + 8 + badge + (bannerW - iw) / 2, y + 4, iw, ih, AdBoards.Shown(image.Width, image.Height));
        return true;
    }

    /// <summary>The sponsor's credit as text, or empty when the place has no named sponsor.</summary>
    public static string PresentedBy(string place)
    {
        var sponsor = AdBoards.Sponsor(place);
        // Returns an empty string when there is no sponsor or its name is null or empty.
        return sponsor is { Name.Length: > 0 } ? $"PRESENTED BY {sponsor.Name!.ToUpperInvariant()}" : "";
    }

    public static string WithSponsor(string line, string place)
    {
        var credit = PresentedBy(place);
        if (credit.Length == 0) return line;
        // An empty line yields the credit alone, so no stray separator is added.
        return line.Length == 0 ? credit : $"{line}  ·  {credit}";
    }
}

using System.Security.Cryptography;

namespace PelveRen.Arcade.Online;

/// <summary>
/// FitRace's side of an invite: six capital-letters-and-digits a rider tells the other one, a link
/// built from it, and picking it back out again.
/// </summary>
public static class Invites
{
    /// <summary>FitRace's side of a link, there for when a link meant first for the website reaches it.</summary>
    public const string Scheme = "fitrace";

    private const string Letters = "ABCDEFGHJKLMNPQRSTUVWXYZ23456789";

    /// <summary>A fresh random code.</summary>
    public static string NewCode() => string.Create(6, 0, (span, _) =>
    {
        for (int i = 0; i < span.Length; i++)
            span[i] = Letters[RandomNumberGenerator.GetInt32(Letters.Length)];
    });

    /// <summary>The link a rider shares, for them to paste somewhere the other one reads it from.</summary>
    public static string Link(string server, string code, string name)
        => $"{OnlineConfig.Clean(server)}/join/{code}{(name.Length > 0 ? "?from=" + Uri.EscapeDataString(name) : "")}";

    /// <summary>The code inside a link, whichever of the two forms of it was shared, or null for anything else.</summary>
    public static string? CodeFrom(string? link)
    {
        link = link?.Trim();
        if (string.IsNullOrEmpty(link))
            return null;
        // A bare code or any other kind of text gives null; only the scheme or an http(s) link is
        // read.
        if (!link.StartsWith($"{Scheme}:", StringComparison.OrdinalIgnoreCase)
            && !link.StartsWith("https://", StringComparison.OrdinalIgnoreCase)
            && !link.StartsWith("http://", StringComparison.OrdinalIgnoreCase))
            return null;

        int at = link.IndexOf("/join/", StringComparison.OrdinalIgnoreCase);
        if (at < 0)
            return null;

        string rest = link[(at + "/join/".Length)..];
        // The code stops at a query, a fragment or a trailing slash. Example:
        // ".../join/AB12CD?from=..." gives "AB12CD".
        int end = rest.IndexOfAny(['?', '#', '/']);
        if (end >= 0)
            rest = rest[..end];

        // Anything that doesn't clean up to a code of its own length isn't one the server issued.
        var code = PlayerProfile.CleanGroup(rest);
        // Cleaning must leave every character, so a code with anything stripped out is rejected.
        return code.Length > 0 && code.Length == rest.Length ? code : null;
    }
}

using System.Globalization;

namespace PelveRen.Arcade.Games.Coop;

/// <summary>Small shared bits of wording for the co-op screens.</summary>
internal static class CoopText
{
    /// <summary>A title as a title reads, whatever caps the caller typed it in.</summary>
    public static string TitleCase(string title)
        => CultureInfo.InvariantCulture.TextInfo.ToTitleCase(title.ToLowerInvariant());
}

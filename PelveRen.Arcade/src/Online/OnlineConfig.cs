namespace PelveRen.Arcade.Online;

/// Where online scores go
public static class OnlineConfig
{
    /// Default address scores are sent to, where none is chosen
    public const string DefaultServer = "https://scores.example";

    /// The project's publishable anon key
    public const string AnonKey = "YOUR_ANON_KEY";

    /// The address actually used: the one typed in, cleaned, else the
    /// baked-in default
    public static string ServerFor(string chosen)
    {
        // Null, blank or slash-only input falls back to DefaultServer.
        string clean = Clean(chosen);
        return string.IsNullOrEmpty(clean) ? DefaultServer : clean;
    }

    /// A typed address trimmed, its trailing slashes cut off, and a
    /// scheme added where none was typed
    public static string Clean(string address)
    {
        // Null counts as empty. For example, " scores.example// " becomes "scores.example", and
        // "/" becomes "".
        string server = (address ?? "").Trim().TrimEnd('/');
        if (server.Length == 0) return "";
        return server.Contains("://", StringComparison.Ordinal) ? server : "https://" + server;
    }

    /// True when this build carries both a default server and a key
    public static bool IsConfigured => DefaultServer.Length > 0 && AnonKey.Length > 0;

    /// <summary>
    /// The version the app reports with a score: the running assembly's
    /// own, as major.minor.build.
    /// </summary>
    public static string AppVersion { get; } =
        typeof(OnlineConfig).Assembly.GetName().Version?.ToString(3) ?? "1.0.0";
}

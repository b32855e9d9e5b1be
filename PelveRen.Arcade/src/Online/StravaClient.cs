namespace PelveRen.Arcade.Online;

/// <summary>
/// Whether ride upload is enabled and connected, and as which athlete.
/// </summary>
public sealed record StravaStatus(bool Enabled, bool Connected, string? Athlete);

public sealed record StravaResult(string Status, string? Url, string? Message = null);
